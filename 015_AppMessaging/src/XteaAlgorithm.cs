namespace App.Messaging
{
	/// <summary>
	/// XTEA of the SymmetricCipher2 family: 128-bit key, 64-bit block, 64 cycles like the TEA class
	/// beside it; the block functions are XteaSymmetric's.
	/// </summary>
	internal sealed class XteaAlgorithm : SymmetricCipherBase
	{
		private int rounds;

		public XteaAlgorithm()
		{
			this.legalKeySizes = new KeySizeRange[] { new KeySizeRange(128, 128, 0) };
			this.legalBlockSizes = new KeySizeRange[] { new KeySizeRange(64, 64, 0) };
			this.rounds = 64;
			this.blockSize = 64;
			this.feedbackSize = 64;
			this.keySize = 128;
			this.cipherMode = ReportKind.Summary;
			this.paddingMode = ResultState.Pending;
		}

		public override void GenerateKey()
		{
			this.SetKey(CryptoHelper.GenerateRandomBytes(this.keySize / 8));
		}

		public override void GenerateIV()
		{
			this.SetIV(CryptoHelper.GenerateRandomBytes(this.feedbackSize / 8));
		}

		public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new XteaDecryptor2(key, iv, this.cipherMode, this.paddingMode, this.rounds);
		}

		public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new XteaEncryptor2(key, iv, this.cipherMode, this.paddingMode, this.rounds);
		}
	}

	internal sealed class XteaEncryptor2 : StreamTransformBase
	{
		private uint[] keyWords;
		private int rounds;

		internal XteaEncryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int rounds) : base(iv, 8, 8, mode, padding)
		{
			this.keyWords = XteaSymmetric.LoadKey(key);
			this.rounds = rounds;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}

		protected override void ProcessKeystream()
		{
			XteaSymmetric.EncryptBlock(this.WorkBlock, this.keyWords, this.rounds, 0);
		}
	}

	internal sealed class XteaDecryptor2 : BlockTransformBase
	{
		private uint[] keyWords;
		private int rounds;

		internal XteaDecryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int rounds) : base(iv, 8, 8, mode, padding)
		{
			this.keyWords = XteaSymmetric.LoadKey(key);
			this.rounds = rounds;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}

		/// <summary>
		/// OFB and CFB run the cipher forward in both directions.
		/// </summary>
		protected override void ProcessBlockCipher()
		{
			if (this.Mode == ReportKind.Errors || this.Mode == ReportKind.Totals)
			{
				XteaSymmetric.EncryptBlock(this.WorkBlock, this.keyWords, this.rounds, 0);
				return;
			}
			XteaSymmetric.DecryptBlock(this.WorkBlock, this.keyWords, this.rounds, 0);
		}
	}
}
