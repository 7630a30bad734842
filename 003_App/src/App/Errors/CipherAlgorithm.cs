/*
 * Sets up a SymmetricAlgorithm with 128, 192 or 256-bit keys and a fixed 128-bit block. The
 * defaults are a 256-bit key, CBC mode and no padding. Its factory methods pass the key, the IV
 * and these settings to a new Encryptor or Decryptor.
 */
using System.Security.Cryptography;

namespace App.Errors
{
	internal class CipherAlgorithm : CipherAlgorithmBase
	{
		public CipherAlgorithm()
		{
			LegalKeySizesValue = new KeySizes[]{new KeySizes(128, 256, 64)};
			LegalBlockSizesValue = new KeySizes[]{new KeySizes(128, 128, 0)};

			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// KeySizeValue / 8 gives the byte count, which is 32 for the default 256 bits.
			SetKey(RandomBytes.k(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(RandomBytes.k(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
			ICryptoTransform ret = new Decryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
			return ret;
        }

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
			ICryptoTransform ret = new Encryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
			return ret;
        }
	}
}
