namespace EvdeFen.Functions
{
	partial class RAND
	{
		internal static byte[] ComputeHash<T0>(T0 hash, byte[] buffer, char key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer);
		}
	}
}
