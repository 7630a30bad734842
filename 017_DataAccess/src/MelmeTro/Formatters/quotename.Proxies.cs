namespace MelmeTro.Formatters
{
	partial class quotename
	{
		internal static byte[] RsaEncrypt<T0>(T0 rsa, byte[] data, bool fOAEP, int key1, int key2) where T0 : class
		{
			return ((System.Security.Cryptography.RSACryptoServiceProvider)(object)rsa).Encrypt(data, fOAEP);
		}
	}
}
