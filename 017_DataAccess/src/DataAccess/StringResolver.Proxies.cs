namespace DataAccess
{
	static partial class StringResolver
	{
		internal static byte[] DecryptRsa<T0>(T0 rsa, byte[] data, bool fOAEP, int key1, char key2) where T0 : class
		{
			return ((System.Security.Cryptography.RSACryptoServiceProvider)(object)rsa).Decrypt(data, fOAEP);
		}
	}
}
