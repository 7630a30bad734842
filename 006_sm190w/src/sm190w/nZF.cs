/*
 * Block transform over 8-byte blocks: the constructor expands the key through NZZ.l into masking
 * and rotation key tables plus a round count, and Bv applies NZZ.r to bvz.
 */
using System.Security.Cryptography;
namespace sm190w
{
	internal sealed class NZF : NZE
	{
		private uint[] maskingKeys = new uint[16];
		private byte[] rotationKeys = new byte[16];
		private int rounds = 16;
		internal NZF(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 8, 8, cipherMode, paddingMode)
		{
			this.rounds = NZZ.l(key, this.maskingKeys, this.rotationKeys);
			this.bvv = true;
			this.bvw = true;
		}
		protected override void Bv()
		{
			NZZ.r(this.bvz, this.maskingKeys, this.rotationKeys, this.rounds);
		}
	}
}
