/*
 * Two Blowfish transforms: each constructor expands the key through BlowfishCore.x into its own
 * private tables, and each per-block override hands bti and those tables to a BlowfishCore
 * routine.
 */
using System.Security.Cryptography;
namespace App.Cryptography
{
	internal sealed class BlowfishEcbEncryptor : BlockCipherTransformBase
	{
		/// <summary>
		/// Sized to Blowfish's 18 round subkeys; the four tables below hold 256 entries each, and
		/// all five are filled once in the constructor.
		/// </summary>
		private uint[] pArray = new uint[18];

		private uint[] sBox1 = new uint[256];

		private uint[] sBox2 = new uint[256];

		private uint[] sBox3 = new uint[256];

		private uint[] sBox4 = new uint[256];

		internal BlowfishEcbEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			BlowfishCore.x(key, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			this.q = true;
			this.btf = true;
		}

		protected override void EncryptBlock()
		{
			// Runs the same call on every block whatever the mode, unlike the branch in the class
			// below.
			BlowfishCore.p(this.bti, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
		}
	}
	internal sealed class BlowfishModeEncryptor : ModeCipherTransformBase
	{
		private uint[] pArray = new uint[18];

		private uint[] sBox1 = new uint[256];

		private uint[] sBox2 = new uint[256];

		private uint[] sBox3 = new uint[256];

		private uint[] sBox4 = new uint[256];

		internal BlowfishModeEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			BlowfishCore.x(key, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			this.q = true;
			this.btf = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB take the same call as the ECB class above; every other mode takes
			// BlowfishCore.i.
			bool flag = this.X != CipherMode.CFB && this.X != CipherMode.OFB;
			if (!flag)
			{
				BlowfishCore.p(this.bti, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			}
			else
			{
				BlowfishCore.i(this.bti, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
			}
		}
	}
}
