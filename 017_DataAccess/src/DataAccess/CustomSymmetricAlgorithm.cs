/*
 * Describes a cipher with 64-bit blocks and keys of 8 to 128 bits, defaulting to a 64-bit key, CBC
 * and no padding. Its factory methods pass the key and IV on to BlockEncryptor or BlockDecryptor
 * together with the current mode, padding and feedback size.
 */
using System.Security.Cryptography;

namespace DataAccess;

internal class CustomSymmetricAlgorithm : SymmetricCipherBase
{
	public CustomSymmetricAlgorithm()
	{
		// KeySizes(8, 128, 8) allows every multiple of 8 bits from 8 to 128, which is 1 to 16 key
		// bytes.
		base.LegalKeySizesValue = new KeySizes[1]
		{
			new KeySizes(8, 128, 8)
		};
		base.LegalBlockSizesValue = new KeySizes[1]
		{
			new KeySizes(64, 64, 0)
		};
		BlockSizeValue = 64;
		FeedbackSizeValue = 64;
		base.KeySizeValue = 64;
		base.ModeValue = CipherMode.CBC;
		base.PaddingValue = PaddingMode.None;
	}

	static CustomSymmetricAlgorithm()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}

	public override void GenerateKey()
	{
		SetKeyBytes(CryptoHelpers.CreateRandomBytes(base.KeySizeValue / 8));
	}

	public override void GenerateIV()
	{
		SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
	}

	public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
	{
		return new BlockDecryptor(key, iv, base.ModeValue, base.PaddingValue, FeedbackSizeValue);
	}

	public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
	{
		return new BlockEncryptor(key, iv, base.ModeValue, base.PaddingValue, FeedbackSizeValue);
	}
}
