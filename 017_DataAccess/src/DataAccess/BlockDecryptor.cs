/*
 * Decrypts data with an 8-byte-block cipher, taking the IV, mode, padding and feedback size
 * through the base class. The constructor expands the key once through KeyScheduler, and
 * ProcessBlock runs the cipher over InputBuffer with that expanded key.
 */
using System.Security.Cryptography;

namespace DataAccess;

internal sealed class BlockDecryptor : ModeTransformBase
{
	private int[] expandedKey;

	internal BlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize)
		: base(iv, 8, 8, mode, padding, feedbackSize)
	{
		bool flag = ((Mode == CipherMode.CFB || Mode == CipherMode.OFB) ? true : false);
		if (!flag)
		{
			expandedKey = KeyScheduler.ExpandKey(key);
		}
		else
		{
			expandedKey = KeyScheduler.ExpandKey(key);
		}
		ReuseEnabled = true;
		MultiBlockEnabled = true;
	}

	protected override void ProcessBlock()
	{
		bool flag = Mode != CipherMode.CFB && Mode != CipherMode.OFB;
		// CFB and OFB only run the forward cipher to make a keystream, so decryption in those
		// modes calls EncryptBlock, while other modes such as CBC invert the cipher with
		// DecryptBlock.
		if (!flag)
		{
			KeyScheduler.EncryptBlock(InputBuffer, expandedKey);
		}
		else
		{
			KeyScheduler.DecryptBlock(InputBuffer, expandedKey);
		}
	}

	static BlockDecryptor()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
