/*
 * Runs the reverse pass of CipherCore over the block buffer of CipherTransformBase, whatever the
 * cipher mode, using tables built once from the key at construction.
 */
using System.Security.Cryptography;

namespace Aggregation
{
	internal sealed class KeyedBlockDecryptor : CipherTransformBase
	{
		internal KeyedBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			// Must run before any block is processed, because ProcessBlocks passes these arrays to
			// every reverse pass.
			CipherCore.ExpandKey(key, this.subkeys, this.sbox0, this.sbox1, this.sbox2, this.sbox3);
			this.canReuseTransform = true;
			this.canTransformMultipleBlocks = true;
		}

		protected override void ProcessBlocks()
		{
			CipherCore.ProcessReverse(this.blockBuffer, this.subkeys, this.sbox0, this.sbox1, this.sbox2, this.sbox3);
		}

		private uint[] subkeys = new uint[18];

		private uint[] sbox0 = new uint[256];

		private uint[] sbox1 = new uint[256];

		private uint[] sbox2 = new uint[256];

		private uint[] sbox3 = new uint[256];
	}
}
