/*
 * Block transform over 16-byte blocks that picks its key schedule and block routine from the
 * cipher mode, set once in the constructor and reused by Bs.
 */
using System.Security.Cryptography;

namespace sm190w
{
	internal sealed class NZu : NZB
	{
		private uint[] roundKeys = new uint[64];

		private int rounds = 10;

		internal NZu(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			// CFB and OFB run the same block function in both directions, so those modes keep vH's
			// first schedule as NZP does; other modes keep the second.
			bool flag = bwb != System.Security.Cryptography.CipherMode.CFB && bwb != System.Security.Cryptography.CipherMode.OFB;
			if (flag)
			{
				this.rounds = NZJ.vH(key, new uint[64], this.roundKeys);
			}
			else
			{
				this.rounds = NZJ.vH(key, this.roundKeys, new uint[64]);
			}
			bvv = true;
			bvw = true;
		}

		protected override void Bs()
		{
			bool flag = bwb != System.Security.Cryptography.CipherMode.CFB && bwb != System.Security.Cryptography.CipherMode.OFB;
			if (flag)
			{
				// This must match the constructor's choice: vd pairs with the second schedule and
				// vN with the first.
				NZJ.vd(bvz, this.roundKeys, this.rounds);
			}
			else
			{
				NZJ.vN(bvz, this.roundKeys, this.rounds);
			}
		}
	}
}
