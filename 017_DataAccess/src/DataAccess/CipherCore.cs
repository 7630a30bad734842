namespace DataAccess
{
	/// <summary>
	/// The Rijndael block functions CipherEncryptor3 and CipherDecryptor2 call (Cipher256Core's,
	/// blocks of 16, 24 or 32 bytes): DefaultBlockSize is the default block size, ExpandKey expands
	/// the key into the encryption and decryption round keys and returns the round count,
	/// EncryptBlock and DecryptBlock encrypt and decrypt a block in place.
	/// </summary>
	internal static class CipherCore
	{
		internal const int DefaultBlockSize = App.Messaging.Cipher256Core.DefaultBlockSize;

		internal static int ExpandKey(byte[] key, int blockBytes, uint[] encryptKeys, uint[] decryptKeys)
		{
			return App.Messaging.Cipher256Core.ExpandKey(key, blockBytes, encryptKeys, decryptKeys);
		}

		internal static void EncryptBlock(byte[] block, uint[] encryptKeys, int rounds, int blockBytes)
		{
			App.Messaging.Cipher256Core.EncryptBlock(block, encryptKeys, rounds, blockBytes);
		}

		internal static void DecryptBlock(byte[] block, uint[] decryptKeys, int rounds, int blockBytes)
		{
			App.Messaging.Cipher256Core.DecryptBlock(block, decryptKeys, rounds, blockBytes);
		}
	}
}
