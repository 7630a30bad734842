/*
 * Sets up a symmetric algorithm whose encryptor and decryptor both XOR data with output of an
 * Rc4RandomGenerator keyed by the given key.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal class BlockCipherAlgorithm2 : SymmetricCipherBase
	{
		public BlockCipherAlgorithm2()
		{
			LegalKeySizesValue = new KeySizes[1];
			// Keys of 8 to 2048 bits in 8-bit steps, that is 1 to 256 bytes, are accepted.
			LegalKeySizesValue[0] = new KeySizes(8, 2048, 8);
			LegalBlockSizesValue = new KeySizes[1] { new KeySizes(8, 2048, 8) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			// With the 128-bit default, GenerateKey yields 16 random bytes, and the 64-bit block
			// size gives GenerateIV 8 bytes.
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] A_0, byte[] A_1)
		{
			return new CipherDecryptor(A_0, A_1, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] A_0, byte[] A_1)
		{
			ICryptoTransform result = new CipherEncryptor(A_0, A_1, ModeValue, PaddingValue);
			return result;
		}
	}
}
