/*
 * Configures a symmetric block cipher with 128-bit blocks, keys of 128, 192 or 256 bits, and
 * defaults of a 256-bit key, CBC mode and no padding. Key and IV generation draw random bytes
 * sized from these settings. The two factory methods pass the key, the IV and the current mode,
 * padding and feedback size to separate encrypt and decrypt transforms.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal class BlockCipherAlgorithm : CipherAlgorithmBase
	{
		public BlockCipherAlgorithm()
		{
			// A step of 64 allows 128, 192 and 256 bits.
			base.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 256, 64)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.BlockSizeValue = 128;
			this.FeedbackSizeValue = 128;
			this.KeySizeValue = 256;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// The size is in bits, so the default of 256 asks for 32 bytes.
			this.SetKey(RandomBytesSource.GetBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// A 128-bit block gives a 16-byte IV.
			this.SetIV(RandomBytesSource.GetBytes(this.BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new DecryptorTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new EncryptorTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
		}
	}
}
