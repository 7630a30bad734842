namespace App.Messaging
{
	/// <summary>
	/// RC2 of the SymmetricCipher2 family: keys of 8 to 128 bits (as many effective bits as the
	/// key has) and a 64-bit block; Rc2KeySchedule does the work.
	/// </summary>
	internal sealed class Rc2Algorithm2 : SymmetricCipherBase
	{
		public Rc2Algorithm2()
		{
			legalKeySizes = new KeySizeRange[] { new KeySizeRange(8, 128, 8) };
			legalBlockSizes = new KeySizeRange[] { new KeySizeRange(64, 64, 0) };
			blockSize = 64;
			feedbackSize = 64;
			keySize = 128;
			cipherMode = ReportKind.Summary;
			paddingMode = ResultState.Pending;
		}

		public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Rc2Decryptor3(key, iv, cipherMode, paddingMode);
		}

		public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Rc2Encryptor3(key, iv, cipherMode, paddingMode);
		}

		public override void GenerateKey()
		{
			SetKey(CryptoHelper.GenerateRandomBytes(keySize / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(blockSize / 8));
		}
	}

	internal sealed class Rc2Encryptor3 : StreamTransformBase
	{
		private readonly int[] expandedKey;

		internal Rc2Encryptor3(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
		{
			expandedKey = Rc2KeySchedule.ExpandKey(key);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void ProcessKeystream()
		{
			Rc2KeySchedule.EncryptBlock(WorkBlock, expandedKey);
		}
	}

	internal sealed class Rc2Decryptor3 : BlockTransformBase
	{
		private readonly int[] expandedKey;

		internal Rc2Decryptor3(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
		{
			expandedKey = Rc2KeySchedule.ExpandKey(key);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		/// <summary>
		/// OFB and CFB run the cipher forward in both directions.
		/// </summary>
		protected override void ProcessBlockCipher()
		{
			if (Mode == ReportKind.Errors || Mode == ReportKind.Totals)
			{
				Rc2KeySchedule.EncryptBlock(WorkBlock, expandedKey);
				return;
			}
			Rc2KeySchedule.DecryptBlock(WorkBlock, expandedKey);
		}
	}
}
