/*
 * Builds a 64-entry round-key table and a round count from the key once, then passes them with
 * base.cdh to FZt.mr for every block.
 */
using System.Security.Cryptography;
namespace Aggregation
{
	internal sealed class KeyedEncryptor : BlockTransformBase
	{
		private uint[] roundKeys;
		private int rounds;
		internal KeyedEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 64 / 4, 64 / 4, mode, padding)
		{
			this.roundKeys = new uint[64];
			// Overwritten by the value that FZt.mq returns on the next line.
			this.rounds = 10;
			this.rounds = FZt.mq(key, this.roundKeys, new uint[64]);
			base.cde = true;
			base.cdf = true;
		}
		protected override void EncryptBlock()
		{
			FZt.mr(base.cdh, this.roundKeys, this.rounds);
		}
	}
}
