/*
 * Fills per-instance key tables from the key once at construction, then sends each block in dej
 * through one of two CipherCore routines, chosen by the mode in del on every call.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal sealed class BlockCipherFeedbackTransform : BlockCipherFeedbackBase
	{
		internal BlockCipherFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode penum) : base(iv, 8, 8, mode, penum)
		{
			CipherCore.p(key, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			this.def = true;
			this.deg = true;
		}

		protected override void ProcessCore()
		{
			// flag is true for any mode other than CFB or OFB, so CBC, for example, gives true and
			// takes the O branch.
			bool flag = this.del != CipherMode.CFB && this.del != CipherMode.OFB;
			if (!flag)
			{
				CipherCore.S(this.dej, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			}
			else
			{
				CipherCore.O(this.dej, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			}
		}

		private uint[] subkeys = new uint[18];

		private uint[] sBox1 = new uint[256];

		private uint[] sBox2 = new uint[256];

		private uint[] sBox3 = new uint[256];

		private uint[] sBox4 = new uint[256];
	}
}
