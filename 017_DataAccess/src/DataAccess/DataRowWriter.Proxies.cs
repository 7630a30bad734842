namespace DataAccess
{
	partial class DataRowWriter
	{
		internal static void ConfigureCipher<T0>(T0 algorithm, int value, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			if ((key1 ^ key2) == 47)
			{
				algorithm.BlockSize = value;
				return;
			}
			algorithm.KeySize = value;
		}
	}
}
