/*
 * Describes the Blowfish cipher's parameters (keys of 1 to 448 bits, fixed 64-bit blocks, CBC with
 * no padding by default) and passes the current key, IV, mode and padding to the matching
 * encryptor or decryptor transform.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal class BlowfishAlgorithm : CipherAlgorithmBase
	{
		public BlowfishAlgorithm()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(1, 448, 1)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new BlowfishDecryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new BlowfishEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
			return result;
		}

		public override void GenerateKey()
		{
			// With the default KeySizeValue of 128, this produces a 16-byte random key.
			this.ApplyKeyBytes(CryptoHelper.CreateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// A FeedbackSizeValue of 64 gives an 8-byte IV, which is exactly one cipher block.
			this.ApplyIvBytes(CryptoHelper.CreateRandomBytes(this.FeedbackSizeValue / 8));
		}

		public override void ApplyKeyBytes(byte[] key)
		{
			base.ApplyKeyBytes(key);
		}
	}
}
