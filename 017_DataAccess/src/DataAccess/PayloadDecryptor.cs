namespace DataAccess
{
	/// <summary>
	/// Triple DES (CBC) decryption of a password-protected payload: 015's TripleDesHelper under
	/// 017's name.
	/// </summary>
	internal static partial class PayloadDecryptor
	{
		internal static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
		{
			return App.Messaging.TripleDesHelper.Decrypt(data, key, iv);
		}
	}
}
