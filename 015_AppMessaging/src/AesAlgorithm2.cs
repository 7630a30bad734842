namespace App.Messaging
{
	/// <summary>
	/// AES of the SymmetricCipher2 family: 128, 192 or 256-bit keys and a 128-bit block, with the
	/// block functions the GCM code calls (ExpandKey expands a key into encryption and decryption round
	/// keys and returns the rounds, EncryptBlock encrypts a block in place); AesKeySchedule does the work.
	/// </summary>
	internal sealed class AesAlgorithm2 : SymmetricCipherBase
	{
		private const int BlockBytes = 16;

		public AesAlgorithm2()
		{
			legalKeySizes = new KeySizeRange[] { new KeySizeRange(128, 256, 64) };
			legalBlockSizes = new KeySizeRange[] { new KeySizeRange(128, 128, 0) };
			blockSize = 128;
			feedbackSize = 128;
			keySize = 256;
			cipherMode = ReportKind.Summary;
			paddingMode = ResultState.Pending;
		}

		internal static int ExpandKey(byte[] key, uint[] encryptKeys, uint[] decryptKeys)
		{
			return AesKeySchedule.ExpandKey(key, BlockBytes, encryptKeys, decryptKeys);
		}

		internal static void EncryptBlock(byte[] block, uint[] encryptKeys, int rounds)
		{
			AesKeySchedule.EncryptBlock(block, encryptKeys, rounds, BlockBytes);
		}

		public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new AesDecryptor3(key, iv, cipherMode, paddingMode);
		}

		public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new AesEncryptor3(key, iv, cipherMode, paddingMode);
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

	internal sealed class AesEncryptor3 : StreamTransformBase
	{
		private readonly uint[] encryptKeys = new uint[64];
		private readonly int rounds;

		internal AesEncryptor3(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 16, 16, mode, padding)
		{
			rounds = AesAlgorithm2.ExpandKey(key, encryptKeys, new uint[64]);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void ProcessKeystream()
		{
			AesAlgorithm2.EncryptBlock(WorkBlock, encryptKeys, rounds);
		}
	}

	internal sealed class AesDecryptor3 : BlockTransformBase
	{
		private readonly uint[] encryptKeys = new uint[64];
		private readonly uint[] decryptKeys = new uint[64];
		private readonly int rounds;

		internal AesDecryptor3(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 16, 16, mode, padding)
		{
			rounds = AesAlgorithm2.ExpandKey(key, encryptKeys, decryptKeys);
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
				AesAlgorithm2.EncryptBlock(WorkBlock, encryptKeys, rounds);
				return;
			}
			AesKeySchedule.DecryptBlock(WorkBlock, decryptKeys, rounds, 16);
		}
	}
}
