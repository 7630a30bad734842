/*
 * Branches on the mode in base.cdj: for CFB and OFB, FZt.mq receives the kept table as its second
 * argument and blocks go through FZt.mr; for other modes it receives it as the third argument and
 * blocks go through FZt.ml.
 */
using System.Security.Cryptography;
namespace Aggregation
{
	internal sealed class ModeSwitchingCipher : BufferedTransformBase
	{
		private uint[] roundKeys;
		private int rounds;
		internal ModeSwitchingCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 64 / 4, 64 / 4, mode, padding)
		{
			this.roundKeys = new uint[64];
			this.rounds = 10;
			bool flag = base.cdj != CipherMode.CFB && base.cdj != CipherMode.OFB;
			if (!flag)
			{
				this.rounds = FZt.mq(key, this.roundKeys, new uint[64]);
			}
			else
			{
				this.rounds = FZt.mq(key, new uint[64], this.roundKeys);
			}
			base.cde = true;
			base.cdf = true;
		}
		protected override void ProcessBlock()
		{
			// Same test as the constructor, so each routine gets the table that was passed in the
			// matching argument slot.
			bool flag = base.cdj != CipherMode.CFB && base.cdj != CipherMode.OFB;
			if (!flag)
			{
				FZt.mr(base.cdh, this.roundKeys, this.rounds);
			}
			else
			{
				FZt.ml(base.cdh, this.roundKeys, this.rounds);
			}
		}
	}
}
