/*
 * Transform over 64-byte blocks that seeds a HashState2 from the key, IV and counter at
 * construction, then passes each block to Absorb.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class BlockEncryptor64 : BlockCipherTransform
	{
		internal BlockEncryptor64(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : base(iv, 64, 64, mode, padding, 64)
		{
			this.engine.Compress(key, iv, counter);
			this.FinalBlockPending = true;
			this.ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void EncryptBlock()
		{
			this.engine.Absorb(this.InputBuffer);
		}

		/// <summary>
		/// The field initializer creates the engine before the constructor body calls Compress on
		/// it.
		/// </summary>
		private HashState2 engine = new HashState2();

		internal sealed class KeySchedule
		{
			internal uint[] roundKeys;

			internal int rounds;

			internal int keyWords;
		}
	}
}
