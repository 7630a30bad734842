/*
 * Transform that CipherAlgorithm.CreateDecryptor returns for 16-byte blocks. Its constructor fills
 * roundKeys and rounds through CipherCore.e, and DecryptBlock applies one CipherCore call to
 * ChainBuffer.
 */
using System.Security.Cryptography;

namespace App.Errors
{
	// AES decryption as outlined in FIPS PUB 197.

	internal sealed class Decryptor : DecryptorBase
	{
		private uint[] roundKeys = new uint[64];
		private int rounds = 10;

		internal Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 128/8, 128/8, mode, padding, feedbackSize)
		{
			// CFB and OFB use the same key arrangement and CipherCore.f call as Encryptor, because
			// in those modes decryption needs the same block outputs the encryptor produced.
			bool works = CurrentMode != CipherMode.CFB && CurrentMode != CipherMode.OFB;
			if(works)
			{
				rounds = CipherCore.e(key, new uint[64], roundKeys);
			}
			else
			{
				rounds = CipherCore.e(key, roundKeys, new uint[64]);
			}
			ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void DecryptBlock()
        {
			bool works = CurrentMode != CipherMode.CFB && CurrentMode != CipherMode.OFB;
			if(works)
			{
				CipherCore.x(ChainBuffer, roundKeys, rounds);
			}
			else
			{
				CipherCore.f(ChainBuffer, roundKeys, rounds);
			}
		}
	}
}
