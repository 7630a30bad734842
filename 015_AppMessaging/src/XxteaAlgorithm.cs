namespace App.Messaging
{
	/// <summary>
	/// XXTEA of the SymmetricCipher2 family: 128-bit key, a block of two or more 32-bit words
	/// (64 bits by default); the block functions are XxteaSymmetric's.
	/// </summary>
	internal sealed class XxteaAlgorithm : SymmetricCipherBase
	{
		public XxteaAlgorithm()
		{
			this.legalKeySizes = new KeySizeRange[] { new KeySizeRange(128, 128, 0) };
			this.legalBlockSizes = new KeySizeRange[] { new KeySizeRange(64, 65536, 32) };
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
			this.SetIV(CryptoHelper.GenerateRandomBytes(this.blockSize / 8));
		}

		public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new XxteaDecryptor2(key, iv, this.cipherMode, this.paddingMode, this.blockSize / 8);
		}

		public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new XxteaEncryptor2(key, iv, this.cipherMode, this.paddingMode, this.blockSize / 8);
		}
	}

	internal sealed class XxteaEncryptor2 : StreamTransformBase
	{
		private uint[] keyWords;

		internal XxteaEncryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int blockBytes) : base(iv, blockBytes, blockBytes, mode, padding)
		{
			this.keyWords = XteaSymmetric.LoadKey(key);
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}

		protected override void ProcessKeystream()
		{
			XxteaSymmetric.EncryptBlock(this.WorkBlock, this.keyWords);
		}
	}

	internal sealed class XxteaDecryptor2 : BlockTransformBase
	{
		private uint[] keyWords;

		internal XxteaDecryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int blockBytes) : base(iv, blockBytes, blockBytes, mode, padding)
		{
			this.keyWords = XteaSymmetric.LoadKey(key);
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
				XxteaSymmetric.EncryptBlock(this.WorkBlock, this.keyWords);
				return;
			}
			XxteaSymmetric.DecryptBlock(this.WorkBlock, this.keyWords);
		}
	}
}
