/*
 * Builds a block transform on ModeTransformBase whose per-block step passes the input buffer to a
 * hash state that the constructor seeds once from the key, IV and counter.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class BlockDecryptor64 : ModeTransformBase
	{
		internal BlockDecryptor64(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : base(iv, 64, 64, mode, padding, 64)
		{
			this.state = new PageCache2.StateHolder();
			this.state.hashState = new HashState2();
			this.state.hashState.Compress(key, iv, counter);
			this.FinalBlockPending = true;
			this.ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void ProcessBlock()
		{
			// The same hash state object receives every block's input, so it keeps what earlier
			// blocks fed it.
			this.state.hashState.AbsorbTail(this.InputBuffer);
		}

		private PageCache2.StateHolder state;
	}
}
