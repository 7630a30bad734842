/*
 * Encrypts the block buffer of FeedbackCipherTransformBase using tables expanded from the key once
 * at construction. On each call it picks the reverse or forward pass of CipherCore by the
 * configured cipher mode.
 */
using System.Security.Cryptography;

namespace Aggregation
{
	internal sealed class KeyedBlockEncryptor : FeedbackCipherTransformBase
	{
		internal KeyedBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			CipherCore.ExpandKey(key, this.subkeys, this.sbox0, this.sbox1, this.sbox2, this.sbox3);
			this.canReuseTransform = true;
			this.canTransformMultipleBlocks = true;
		}

		protected override void ProcessFeedbackBlocks()
		{
			// CFB and OFB take the reverse pass, and every other mode, such as CBC or ECB, takes
			// the forward pass.
			bool flag = this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB;
			if (flag)
			{
				CipherCore.ProcessReverse(this.blockBuffer, this.subkeys, this.sbox0, this.sbox1, this.sbox2, this.sbox3);
			}
			else
			{
				CipherCore.ProcessForward(this.blockBuffer, this.subkeys, this.sbox0, this.sbox1, this.sbox2, this.sbox3);
			}
		}

		private uint[] subkeys = new uint[18];

		private uint[] sbox0 = new uint[256];

		private uint[] sbox1 = new uint[256];

		private uint[] sbox2 = new uint[256];

		private uint[] sbox3 = new uint[256];
	}
}
