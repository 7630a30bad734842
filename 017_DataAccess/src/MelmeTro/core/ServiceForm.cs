namespace MelmeTro.core
{
	internal partial class ServiceForm
	{
		internal static System.Security.Cryptography.ICryptoTransform CreateDecryptor<T0>(T0 algorithm, char key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.CreateDecryptor();
		}
	}
}
