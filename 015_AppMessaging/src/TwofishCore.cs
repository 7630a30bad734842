namespace App.Messaging
{
	/// <summary>
	/// Twofish of the CipherAlgorithmBase family with the block functions its transforms call:
	/// E sets up the subkeys and S-boxes from a key, A and u encrypt and decrypt a 16-byte block;
	/// all three are TwofishAlgorithm2's.
	/// </summary>
	internal sealed class TwofishCore : TwofishAlgorithm3
	{
		internal static void E(byte[] key, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
		}

		internal static void A(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.EncryptBlock(block, subKeys, sBoxes);
		}

		internal static void u(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			TwofishAlgorithm2.DecryptBlock(block, subKeys, sBoxes);
		}
	}
}
