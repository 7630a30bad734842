namespace DataAccess
{
	/// <summary>
	/// RC2 (CBC) decryption of a password-protected payload with the given effective key size:
	/// 015's Rc2Helper2 under 017's name.
	/// </summary>
	internal sealed class SymmetricCipher3
	{
		internal static byte[] AesTransform(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			return App.Messaging.Rc2Helper2.Decrypt(data, key, iv, keySize);
		}
	}
}
