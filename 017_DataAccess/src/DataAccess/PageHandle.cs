namespace DataAccess
{
	/// <summary>
	/// One direction of the TLS client's record layer (CryptoKeyStore.ReadCipher and WriteCipher):
	/// 015's CipherState under 017's names over 017's suite CacheEntry. Current (also Ⴐ, Suite,
	/// Entry and Cipher) is its copy of the chosen suite with the keys; SetSuite takes a fresh copy by
	/// id, Activate puts the keys in force and starts the sequence numbers again, IsDirty
	/// tells it; WriteKeyValue, WriteData and WriteFooter set the key and IV, the MAC key and the
	/// fixed IV the AEAD nonces are made from (GetFixedIV).
	/// </summary>
	internal partial class PageHandle
	{
		public CacheEntry Current;

		private bool active;

		private long sequence;

		public CacheEntry Ⴐ
		{
			get { return Current; }
		}

		public CacheEntry Suite
		{
			get { return Current; }
		}

		public CacheEntry Cipher
		{
			get { return Current; }
		}

		public object Entry
		{
			get { return Current; }
		}

		/// <summary>Takes a fresh copy of the suite with the id.</summary>
		public void SetSuite(int suiteId)
		{
			Current = CacheEntry.FindByKey(suiteId);
		}

		/// <summary>The compression method: none, as nothing chooses another.</summary>
		public int GetCompression()
		{
			return 0;
		}

		public void Activate()
		{
			active = true;
			sequence = 0L;
		}

		public bool IsDirty()
		{
			return active;
		}

		/// <summary>The sequence number of the next record (then counts on).</summary>
		public long NextSequenceNumber()
		{
			return sequence++;
		}

		public byte[] GetFixedIV()
		{
			return Current.GetIv();
		}

		public void WriteKeyValue(byte[] key, byte[] iv)
		{
			Current.SetKeyMaterial(iv, key);
		}

		/// <summary>The MAC key.</summary>
		public void WriteData(byte[] macKey)
		{
			Current.SetHashKey(macKey);
		}

		public void WriteFooter(byte[] fixedIv)
		{
			Current.SetIv(fixedIv);
		}
	}
}
