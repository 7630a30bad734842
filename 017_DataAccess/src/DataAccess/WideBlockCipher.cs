/*
 * Symmetric algorithm front end with a 256-bit key and a 512-bit block, set by default to CBC mode
 * with no padding. SetCounter stores a value that each CreateEncryptor or CreateDecryptor call
 * passes to the new BlockEncryptor64 or BlockDecryptor64, so the counter must be set before the
 * transform is made.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class WideBlockCipher : SymmetricCipherBase
	{
		public WideBlockCipher()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(256, 256, 0)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(512, 512, 0)
			};
			this.BlockSizeValue = 512;
			this.FeedbackSizeValue = 512;
			this.KeySizeValue = 256;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public void SetCounter(long value)
		{
			this.counter = value;
		}

		public override byte[] IV
		{
			get
			{
				object obj = this.GetIVBytes();
				return (byte[])obj;
			}
			set
			{
				this.SetIVBytes(value);
			}
		}

		public override void SetIVBytes(byte[] value)
		{
			// The IV is stored as the output of BlockEncoder.Combine rather than as the given
			// array, so reading IV may not return the bytes that were set.
			this.IVValue = (byte[])BlockEncoder.Combine<Array>(value, 1018, 952);
		}

		public override byte[] GetIVBytes()
		{
			object ivvalue = this.IVValue;
			// The as cast yields null if IVValue holds anything other than a byte array.
			byte[] result = ivvalue as byte[];
			return result;
		}

		public override void GenerateKey()
		{
			this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// BlockSizeValue is 512, so 64 random bytes are drawn by default.
			this.SetIVBytes(CryptoHelpers.CreateRandomBytes(this.BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			IDisposable disposable = new BlockDecryptor64(key, iv, this.ModeValue, this.PaddingValue, this.counter);
			return (ICryptoTransform)disposable;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			object obj = new BlockEncryptor64(key, iv, this.ModeValue, this.PaddingValue, this.counter);
			ICryptoTransform result = obj as ICryptoTransform;
			return result;
		}

		private long counter;
	}
}
