/*
 * Wraps a block transform whose key tables are filled from the key once at construction and then
 * reused for each block that ProcessCore hands to CipherCore.S.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal sealed class BlockCipherEcbTransform : BlockCipherTransformBase
	{
		internal BlockCipherEcbTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode penum) : base(iv, 8, 8, mode, penum)
		{
			// Field initializers run before this body, so all five arrays already exist when they
			// are passed here.
			CipherCore.p(key, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			this.def = true;
			this.deg = true;
		}

		protected override void ProcessCore()
		{
			CipherCore.S(this.dej, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
		}

		private uint[] subkeys = new uint[18];

		private uint[] sBox1 = new uint[256];

		private uint[] sBox2 = new uint[256];

		private uint[] sBox3 = new uint[256];

		private uint[] sBox4 = new uint[256];
	}
}
