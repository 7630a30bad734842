/*
 * Transform that CipherAlgorithm.CreateEncryptor returns for 16-byte blocks. It fills roundKeys
 * and rounds through CipherCore.e, and EncryptBlock applies CipherCore.f to ChainBuffer.
 */
using System.Security.Cryptography;

namespace App.Errors
{
	// AES encryption as outlined in FIPS PUB 197.

	internal sealed class Encryptor : EncryptorBase
	{
		private uint[] roundKeys = new uint[64];
		private int rounds = 10;

		internal Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 128/8, 128/8, mode, padding, feedbackSize)
		{
			rounds = CipherCore.e(key, roundKeys, new uint[64]);
			ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void EncryptBlock()
        {
			CipherCore.f(ChainBuffer, roundKeys, rounds);
		}
	}
}
