namespace DataAccess
{
	internal static class SmimeWrapper
	{
		internal static bool VerifyHash<T0, T1>(T1 dsa, byte[] hash, T0 hashAlgorithm, byte[] signature, int key1, int key2) where T0 : class where T1 : class
		{
			return ((System.Security.Cryptography.DSACryptoServiceProvider)(object)dsa).VerifyHash(hash, (string)(object)hashAlgorithm, signature);
		}
	}
}
