namespace App.Messaging
{
	/// <summary>
	/// CAST-128 (CAST5) of the CipherAlgorithmBase family: keys of 40 to 128 bits, a 64-bit block,
	/// CBC without padding by default; Cast5Algorithm's block functions do the work.
	/// </summary>
	internal sealed class Cast5Algorithm2 : CipherAlgorithmBase
	{
		public Cast5Algorithm2()
		{
			legalKeySizes = new KeySizes[] { new KeySizes(40, 128, 8) };
			legalBlockSizes = new KeySizes[] { new KeySizes(64, 64, 0) };
			blockSize = 64;
			feedbackSize = 64;
			keySize = 128;
			mode = CipherMode2.CBC;
			padding = CacheLevel.None;
		}

		public override void GenerateKey()
		{
			SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
		}

		public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Cast5Decryptor2(key, iv, mode, padding, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Cast5Encryptor2(key, iv, mode, padding, feedbackSize);
		}
	}

	internal sealed class Cast5Encryptor2 : EncryptModeBase
	{
		private readonly uint[] schedule = new uint[33];

		internal Cast5Encryptor2(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			Cast5Algorithm.ExpandKey(key, schedule);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			Cast5Algorithm.EncryptBlock(workBlock, schedule);
		}
	}

	internal sealed class Cast5Decryptor2 : DecryptModeBase
	{
		private readonly uint[] schedule = new uint[33];

		internal Cast5Decryptor2(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			Cast5Algorithm.ExpandKey(key, schedule);
			reusable = true;
			multiBlock = true;
		}

		/// <summary>
		/// CFB and OFB run the cipher forward in both directions.
		/// </summary>
		protected override void DecryptBlock()
		{
			if (cipherMode == CipherMode2.CFB || cipherMode == CipherMode2.OFB)
			{
				Cast5Algorithm.EncryptBlock(workBlock, schedule);
				return;
			}
			Cast5Algorithm.DecryptBlock(workBlock, schedule);
		}
	}
}
