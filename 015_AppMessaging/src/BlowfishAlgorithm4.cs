namespace App.Messaging
{
	/// <summary>
	/// Blowfish of the CipherAlgorithmBase family with the block functions its transforms call:
	/// ExpandKey sets up the P-array and S-boxes from a key, EncryptBlock and DecryptBlock encrypt and decrypt an 8-byte block;
	/// all three are BlowfishAlgorithm2's.
	/// </summary>
	internal sealed class BlowfishAlgorithm4 : BlowfishAlgorithm3
	{
		internal static void ExpandKey(byte[] key, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			BlowfishAlgorithm2.ExpandKey(key, p, s1, s2, s3, s4);
		}

		internal static void EncryptBlock(byte[] block, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			BlowfishAlgorithm2.EncryptBlock(block, p, s1, s2, s3, s4);
		}

		internal static void DecryptBlock(byte[] block, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			BlowfishAlgorithm2.DecryptBlock(block, p, s1, s2, s3, s4);
		}
	}
}
