namespace App.Messaging
{
	/// <summary>
	/// The block functions of Cipher256Algorithm (Rijndael with 128, 192 or 256-bit blocks):
	/// AesKeySchedule does the work.
	/// </summary>
	internal sealed class Cipher256Core : Cipher256Algorithm
	{
		internal const int DefaultBlockSize = 16;

		/// <summary>
		/// Expands the key for a block of blockBytes into the encryption and decryption round keys
		/// (each array at least 120 words) and returns the number of rounds.
		/// </summary>
		internal static int ExpandKey(byte[] key, int blockBytes, uint[] encryptKeys, uint[] decryptKeys)
		{
			return AesKeySchedule.ExpandKey(key, blockBytes, encryptKeys, decryptKeys);
		}

		internal static void EncryptBlock(byte[] block, uint[] encryptKeys, int rounds, int blockBytes)
		{
			AesKeySchedule.EncryptBlock(block, encryptKeys, rounds, blockBytes);
		}

		internal static void DecryptBlock(byte[] block, uint[] decryptKeys, int rounds, int blockBytes)
		{
			AesKeySchedule.DecryptBlock(block, decryptKeys, rounds, blockBytes);
		}
	}
}
