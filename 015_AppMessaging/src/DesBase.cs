namespace App.Messaging
{
	/// <summary>
	/// DES of the CipherAlgorithmBase family: a 64-bit key and block, CBC without padding by
	/// default; keys that are weak or semi-weak are refused (CheckWeakKey checks the 8 key bytes at an
	/// offset, as the triple-DES key's parts are checked).
	/// </summary>
	internal class DesBase : CipherAlgorithmBase
	{
		public DesBase()
		{
			legalKeySizes = new KeySizes[] { new KeySizes(64, 64, 0) };
			legalBlockSizes = new KeySizes[] { new KeySizes(64, 64, 0) };
			blockSize = 64;
			feedbackSize = 64;
			keySize = 64;
			mode = CipherMode2.CBC;
			padding = CacheLevel.None;
		}

		public static bool IsWeakKey(byte[] key)
		{
			return WeakKeyCipher.IsWeakKey(key);
		}

		public static bool IsSemiWeakKey(byte[] key)
		{
			return WeakKeyCipher.IsSemiWeakKey(key);
		}

		/// <summary>
		/// Throws when the 8 key bytes at offset make a weak or semi-weak DES key.
		/// </summary>
		public static void CheckWeakKey(byte[] key, int offset)
		{
			if (WeakKeyCipher.IsWeakKeyAt(key, offset) || WeakKeyCipher.IsSemiWeakKeyAt(key, offset))
			{
				throw new CipherException("Invalid key: too weak.");
			}
		}

		public override void SetKey(byte[] value)
		{
			CheckWeakKey(value, 0);
			base.SetKey(value);
		}

		public override void GenerateKey()
		{
			byte[] key;
			do
			{
				key = CryptographyHelper.GenerateRandomBytes(keySize / 8);
			}
			while (IsWeakKey(key) || IsSemiWeakKey(key));
			SetKey(key);
		}

		public override void GenerateIV()
		{
			SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
		}

		public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv)
		{
			return new DesDecryptor2(key, iv, mode, padding, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv)
		{
			return new DesEncryptor2(key, iv, mode, padding, feedbackSize);
		}
	}

	internal sealed class DesEncryptor2 : EncryptModeBase
	{
		private readonly uint[] keySchedule = new uint[32];

		internal DesEncryptor2(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			DesAlgorithm.ExpandKey(key, 0, keySchedule);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			DesAlgorithm.EncryptBlock(workBlock, keySchedule);
		}
	}

	internal sealed class DesDecryptor2 : DecryptModeBase
	{
		private readonly uint[] keySchedule = new uint[32];

		internal DesDecryptor2(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
			: base(iv, 8, 8, mode, padding, feedbackSize)
		{
			DesAlgorithm.ExpandKey(key, 0, keySchedule);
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
				DesAlgorithm.EncryptBlock(workBlock, keySchedule);
				return;
			}
			DesAlgorithm.DecryptBlock(workBlock, keySchedule);
		}
	}
}
