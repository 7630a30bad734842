namespace MelmeTro.Formatters
{
	partial class lfind
	{
		internal static int GetHashSize<T0>(T0 hash, char key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.HashSize;
		}
	}
}
