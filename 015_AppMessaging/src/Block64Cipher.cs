/*
 * Describes a cipher with a fixed 128-bit key and 64-bit block, and builds Block64Encryptor and
 * Block64Decryptor objects that take the key, IV, current mode, padding and round count at the
 * moment they are created.
 */
using App.Messaging;

namespace App.Messaging
{
	internal class Block64Cipher : SymmetricCipherBase
	{
		private int rounds;

		public Block64Cipher()
		{
			this.legalKeySizes = new KeySizeRange[]
			{
				new KeySizeRange(128, 128, 0)
			};
			this.legalBlockSizes = new KeySizeRange[]
			{
				new KeySizeRange(64, 64, 0)
			};
			// This default of 64 replaces the codecs' own field default of 32, because each codec
			// always receives this value through its constructor.
			this.rounds = 64;
			this.blockSize = 64;
			this.feedbackSize = 64;
			this.keySize = 128;
			this.cipherMode = ReportKind.Summary;
			this.paddingMode = ResultState.Pending;
		}

		public override void GenerateKey()
		{
			// keySize is 128 bits here, so 16 random bytes are made, and SetKey checks that length
			// again against legalKeySizes.
			this.SetKey(CryptoHelper.GenerateRandomBytes(this.keySize / 8));
		}

		public override void GenerateIV()
		{
			// 64 / 8 gives an 8-byte IV, one block; SetIV then sets feedbackSize again from that
			// length.
			this.SetIV(CryptoHelper.GenerateRandomBytes(this.feedbackSize / 8));
		}

		/// <summary>
		/// There is no range check, and codecs copy the count when they are created, so codecs that
		/// already exist keep their old count.
		/// </summary>
		public void SetRounds(int value)
		{
			this.rounds = value;
		}

		public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Block64Decryptor(key, iv, this.cipherMode, this.paddingMode, this.rounds);
		}

		public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Block64Encryptor(key, iv, this.cipherMode, this.paddingMode, this.rounds);
		}
	}
}
