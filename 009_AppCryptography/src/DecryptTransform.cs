/*
 * Builds a 16-byte-block decryption transform whose round keys are computed once in the
 * constructor and applied to the base class's bti buffer on each ApplyDecryptKeys call.
 */
using System.Runtime.CompilerServices;


namespace App.Cryptography
{
	internal sealed class DecryptTransform : ModeCipherTransformBase
	{
		private uint[] roundKeys = new uint[64];

		private int rounds = 10;

		internal DecryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			// CFB and OFB mirror EncryptTransform, taking the second key array from KeySchedule.a
			// and then the C routine; other modes keep the third array and use u.
			bool flag = X != System.Security.Cryptography.CipherMode.CFB && X != System.Security.Cryptography.CipherMode.OFB;
			if (!flag)
			{
				this.rounds = KeySchedule.a(key, this.roundKeys, new uint[64]);
			}
			else
			{
				this.rounds = KeySchedule.a(key, new uint[64], this.roundKeys);
			}
			q = true;
			btf = true;
		}

		protected override void ApplyDecryptKeys()
		{
			bool flag = X != System.Security.Cryptography.CipherMode.CFB && X != System.Security.Cryptography.CipherMode.OFB;
			if (!flag)
			{
				KeySchedule.C(bti, this.roundKeys, this.rounds);
			}
			else
			{
				KeySchedule.u(bti, this.roundKeys, this.rounds);
			}
		}
	}
}
