/*
 * Block transform over 16-byte blocks: the constructor expands the key with NZJ.vH, and Bv runs
 * NZJ.vN on bvz with those round keys.
 */
using System.Security.Cryptography;

namespace sm190w
{
	internal sealed class NZP : NZE
	{
		private uint[] roundKeys = new uint[64];

		private int rounds = 10;

		internal NZP(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			rounds = NZJ.vH(key, this.roundKeys, new uint[64]);
			bvv = true;
			bvw = true;
		}

		protected override void Bv()
		{
			NZJ.vN(bvz, this.roundKeys, this.rounds);
		}
	}
}
