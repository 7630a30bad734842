namespace DataAccess
{
	partial class EncryptorFactory
	{
		internal static System.Security.Cryptography.ICryptoTransform CreateEncryptor<T0>(T0 algorithm, char key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.CreateEncryptor();
		}
	}
}
