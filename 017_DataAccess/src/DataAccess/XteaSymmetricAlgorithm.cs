/*
 * Configures a cipher with 16- or 24-byte keys, default 128 bits. Encryption goes through
 * XteaBlockEncryptor and decryption through TripleDesTransform. Every 8-byte key slice is
 * validated when a key is applied.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal class XteaSymmetricAlgorithm : DesAlgorithm3
	{
		public XteaSymmetricAlgorithm()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 192, 64)
			};
			this.KeySizeValue = 128;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new TripleDesTransform(key, iv, this.ModeValue, this.PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new XteaBlockEncryptor(key, iv, this.ModeValue, this.PaddingValue);
		}

		public override void ApplyKeyBytes(byte[] key)
		{
			base.ApplyKeyBytes(key);
			// Checks each 8-byte slice, and the third slice only when the key is 24 bytes.
			DesAlgorithm3.ValidateKey(this.KeyValue, 0);
			DesAlgorithm3.ValidateKey(this.KeyValue, 8);
			if (this.KeyValue.Length == 24)
			{
				DesAlgorithm3.ValidateKey(this.KeyValue, 16);
			}
		}
	}
}
