namespace App.Messaging
{
	/// <summary>
	/// Twofish of the CipherAlgorithmBase family with the block functions its transforms call:
	/// ExpandKey sets up the subkeys and S-boxes from a key, EncryptBlock and DecryptBlock encrypt
	/// and decrypt a 16-byte block; all three are TwofishAlgorithm2's.
	/// </summary>
	internal sealed class TwofishCore : TwofishAlgorithm3
	{
		internal static void ExpandKey(byte[] key, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
		}

		internal static void EncryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.EncryptBlock(block, subKeys, sBoxes);
		}

		internal static void DecryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.DecryptBlock(block, subKeys, sBoxes);
		}
	}
}
