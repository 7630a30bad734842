/*
 * Encrypts data in 8-byte blocks: the constructor stores the KeyScheduler-expanded key in
 * RoundIndexes, and EncryptBlock applies the forward cipher to InputBuffer with it.
 */
using System.Security.Cryptography;

namespace DataAccess;

internal sealed class BlockEncryptor : BlockCipherTransform
{
	internal BlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
		: base(iv, 8, 8, mode, padding, feedbackSize)
	{
		RoundIndexes = KeyScheduler.ExpandKey(key);
		ReuseEnabled = true;
		MultiBlockEnabled = true;
	}

	static BlockEncryptor()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}

	protected override void EncryptBlock()
	{
		KeyScheduler.EncryptBlock(InputBuffer, RoundIndexes);
	}
}
