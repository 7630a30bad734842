/*
 * Encrypts with IDEA: the constructor expands the key into 52 encryption subkeys held in
 * ShiftOffsets, and each EncryptBlock call transforms InputBuffer in place through
 * IdeaKeyMath.ProcessBlock.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class IdeaEncryptor : BlockCipherTransform
	{
		internal IdeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			this.ShiftOffsets = new ushort[52];
			IdeaKeyMath.ExpandEncryptionKey(key, this.ShiftOffsets);
			this.ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void EncryptBlock()
		{
			IdeaKeyMath.ProcessBlock(this.InputBuffer, this.ShiftOffsets);
		}

		static IdeaEncryptor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static string EncodeBase64(byte[] data, char _, short __)
		{
			return Convert.ToBase64String(data);
		}
	}
}
