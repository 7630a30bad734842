namespace DataAccess
{
	/// <summary>
	/// RC4 for the PKCS#12 password-based ciphers (40- and 128-bit RC4 with SHA-1): 015's
	/// Rc4Unavailable under 017's name, whose every call throws.
	/// </summary>
	internal sealed class UnsupportedCipher
	{
		internal static byte[] ThrowUnsupportedHash(byte[] data, byte[] key)
		{
			return App.Messaging.Rc4Unavailable.Decrypt(data, key);
		}

		internal static byte[] ThrowUnsupportedVerify(byte[] data, byte[] key)
		{
			return App.Messaging.Rc4Unavailable.Decrypt(data, key);
		}
	}
}
