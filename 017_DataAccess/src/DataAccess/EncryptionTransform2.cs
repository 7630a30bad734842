/*
 * Binds the block-cipher modes to `AesCore`, using 16-byte blocks and feedback and a key schedule
 * expanded when the object is constructed.
 */
namespace DataAccess
{
	using System.Security.Cryptography;

	internal sealed class EncryptionTransform2 : BlockCipherTransform
	{
		internal EncryptionTransform2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int options)
			: base(iv, 16, 16, mode, padding, options)
		{
			this.RoundKeys = new uint[64];
			this.RoundCount = 10;
			// `RoundCount` ends up as the value `ExpandKey` returns, which replaces the 10 set
			// just before.
			this.RoundCount = AesCore.ExpandKey(key, this.RoundKeys, new uint[64]);
			this.ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void EncryptBlock()
		{
			AesCore.EncryptBlock(this.InputBuffer, this.RoundKeys, this.RoundCount);
		}

		static EncryptionTransform2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
