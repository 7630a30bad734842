namespace EvdeFen.Functions
{
	partial class MOD
	{
		internal static void SetHashKey<T0>(T0 hash, byte[] key, int key1, int key2) where T0 : System.Security.Cryptography.KeyedHashAlgorithm
		{
			hash.Key = key;
		}
	}
}
