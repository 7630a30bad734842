namespace MelmeTro.Formatters
{
	partial class def
	{
		internal static int GetKeySize<T0>(T0 algorithm, int key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.KeySize;
		}
	}
}
