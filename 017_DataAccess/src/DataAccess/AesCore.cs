namespace DataAccess
{
	/// <summary>
	/// The block functions the AES and Twofish transforms call: ExpandKey fills the AES encryption
	/// and decryption round keys and returns the round count, EncryptBlock and DecryptBlock encrypt
	/// and decrypt a 16-byte block (RijndaelCipher's); ExpandTwofishKey sets up the Twofish subkeys
	/// and S-boxes from a key, TwofishEncryptBlock and TwofishDecryptBlock encrypt and decrypt a
	/// 16-byte block (TwofishAlgorithm2's).
	/// </summary>
	internal static class AesCore
	{
		internal static int ExpandKey(byte[] key, uint[] encryptionKey, uint[] decryptionKey)
		{
			return RijndaelCipher.ExpandKey(key, encryptionKey, decryptionKey);
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
		{
			RijndaelCipher.EncryptBlock(block, key, rounds);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
		{
			RijndaelCipher.DecryptBlock(block, key, rounds);
		}

		internal static void ExpandTwofishKey(byte[] key, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
		}

		internal static void TwofishEncryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.EncryptBlock(block, subKeys, sBoxes);
		}

		internal static void TwofishDecryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.DecryptBlock(block, subKeys, sBoxes);
		}
	}
}
