namespace MelmeTro.Formatters
{
	partial class md5hash
	{
		internal static byte[] ComputeDigest<T0>(T0 hash, byte[] buffer, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer);
		}

		internal static byte[] Compute<T0>(T0 hash, byte[] buffer, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer);
		}

		internal static byte[] HashBytes<T0>(T0 hash, byte[] buffer, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer);
		}

		internal static byte[] ComputeHash<T0>(T0 hash, byte[] buffer, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer);
		}
	}
}
