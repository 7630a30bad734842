/*
 * Builds a 16-byte-block encryption transform: KeySchedule.a fills roundKeys and returns the round
 * count once, and ApplyEncryptKeys passes both with the base class's bti buffer to KeySchedule.C.
 */
using System.Runtime.CompilerServices;


namespace App.Cryptography
{
	internal sealed class EncryptTransform : BlockCipherTransformBase
	{
		private uint[] roundKeys = new uint[64];

		private int rounds = 10;

		internal EncryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			this.rounds = KeySchedule.a(key, this.roundKeys, new uint[64]);
			q = true;
			btf = true;
		}

		protected override void ApplyEncryptKeys()
		{
			KeySchedule.C(bti, this.roundKeys, this.rounds);
		}
	}
}
