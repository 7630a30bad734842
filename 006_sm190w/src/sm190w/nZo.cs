/*
 * Works on 8-byte blocks with the same NZZ.l key schedule; Bs chooses the block function from the
 * cipher mode held in bwb.
 */
using System.Security.Cryptography;
namespace sm190w
{
	internal sealed class NZo : NZB
	{
		private uint[] maskingKeys = new uint[16];
		private byte[] rotationKeys = new byte[16];
		private int rounds = 16;
		internal NZo(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 8, 8, cipherMode, paddingMode)
		{
			this.rounds = NZZ.l(key, this.maskingKeys, this.rotationKeys);
			this.bvv = true;
			this.bvw = true;
		}
		protected override void Bs()
		{
			// CFB and OFB apply the block function the same way in both directions, so these modes
			// use NZZ.r; every other mode uses NZZ.t.
			bool flag = this.bwb == System.Security.Cryptography.CipherMode.CFB || this.bwb == System.Security.Cryptography.CipherMode.OFB;
			if (flag)
			{
				NZZ.r(this.bvz, this.maskingKeys, this.rotationKeys, this.rounds);
			}
			else
			{
				NZZ.t(this.bvz, this.maskingKeys, this.rotationKeys, this.rounds);
			}
		}
	}
}
