using System.Security.Cryptography;

namespace App.Aggregates
{
	internal class ManagedRijndael : CipherBase
	{
		public ManagedRijndael()
		{
			// Key sizes of 128, 192 and 256 bits are allowed, stepping by 64; any other length is
			// outside the legal range.
			this.LegalKeySizesValue = new KeySizes[] {new KeySizes(128, 256, 64)};
			// The block size is fixed at 128 bits, so the IV is always 16 bytes.
			this.LegalBlockSizesValue = new KeySizes[] {new KeySizes(128, 128, 0)};
			this.BlockSizeValue = 128;
			this.FeedbackSizeValue = 128;
			this.KeySizeValue = 256;
			this.ModeValue = CipherMode.CBC;
			// With no padding, input to the transforms must be a whole number of 16-byte blocks.
			this.PaddingValue = PaddingMode.None;
		}

		/// <summary>Generates a random key (Key property) to be used for the algorithm.</summary>
		public override void GenerateKey()
		{
			// Key length in bytes follows the current key size, for example 256 / 8 = 32 bytes.
			this.rj(HAS.m(this.KeySizeValue / 8));
		}

		/// <summary>Generates a random initialization vector (IV) to be used for the algorithm.</summary>
		public override void GenerateIV()
		{
			// IV length matches the block size: 128 / 8 = 16 bytes.
			this.ry(HAS.m(this.BlockSizeValue / 8));
		}

		/// <summary>Creates a symmetric AES (Rijndael) decryptor object with the specified Key property and initialization vector (IV).</summary>
		/// <param name="key">The secret key to use for the symmetric algorithm.</param>
		/// <param name="iv">The initialization vector to use for the symmetric algorithm.</param>
		/// <returns>A symmetric decryptor object.</returns>
		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			ICryptoTransform transform = new RijndaelDecryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
			return transform;
		}

		/// <summary>Creates a symmetric AES (Rijndael) encryptor object using the specified Key property and initialization vector (IV).</summary>
		/// <param name="key">The secret key to use for the symmetric algorithm.</param>
		/// <param name="iv">The initialization vector to use for the symmetric algorithm.</param>
		/// <returns>A symmetric encryptor object.</returns>
		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			ICryptoTransform transform = new RijndaelEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
			return transform;
		}
	}
}
