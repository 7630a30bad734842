/*
 * Symmetric algorithm fixed to a 128-bit key and 64-bit block, CBC mode and no padding by default.
 * Encryption uses CipherTransform3 and decryption uses IdeaCryptoTransform, and both get the
 * current mode and padding.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal class SymmetricCipher2 : CipherAlgorithmBase
	{
		public SymmetricCipher2()
		{
			// Only one key size and one block size are legal, so setting any other size is
			// rejected.
			LegalKeySizesValue = new KeySizes[1]
			{
				new KeySizes(128, 128, 0)
			};
			LegalBlockSizesValue = new KeySizes[1]
			{
				new KeySizes(64, 64, 0)
			};
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;

		}

		public override ICryptoTransform CreateDecryptor(byte[] A_0, byte[] A_1)
		{
			return new IdeaCryptoTransform(A_0, A_1, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] A_0, byte[] A_1)
		{
			return new CipherTransform3(A_0, A_1, ModeValue, PaddingValue);
		}

		public override void GenerateKey()
		{
			// 128 / 8 gives 16 random key bytes.
			ApplyKeyBytes(CryptoHelper.CreateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV is sized from FeedbackSizeValue: 64 / 8 gives 8 bytes, one block.
			ApplyIvBytes(CryptoHelper.CreateRandomBytes(FeedbackSizeValue / 8));
		}

		public override void ApplyKeyBytes(byte[] A_0)
		{
			base.ApplyKeyBytes(A_0);
		}
		static SymmetricCipher2(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
