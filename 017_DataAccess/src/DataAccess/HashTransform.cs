namespace DataAccess
{
	/// <summary>
	/// One direction of a TLS server connection's record layer (TlsSessionState.ReadCipher and
	/// WriteCipher): its copy of the chosen cipher suite with the keys, the compression method and
	/// whether the keys are in force, and the record sequence number. The flag set by SetPreferFull
	/// goes to every copy of the suite it makes.
	/// </summary>
	internal sealed class HashTransform
	{
		public CryptoContext2 Inner;

		private bool preferFull;

		private int compression;

		private bool active;

		private long sequence;

		public void SetPreferFull(bool value)
		{
			preferFull = value;
		}

		/// <summary>Takes a copy of the suite (without keys).</summary>
		public void SetSuite(CryptoContext2 suite)
		{
			Inner = suite == null ? null : suite.Duplicate(preferFull);
		}

		/// <summary>Takes a fresh copy of the suite with the id.</summary>
		public void SetSuite(int suiteId)
		{
			Inner = CryptoContext2.LookupByKey(suiteId, preferFull);
		}

		/// <summary>The compression method.</summary>
		public void SetCompression(int method)
		{
			compression = method;
		}

		public int GetCompression()
		{
			return compression;
		}

		/// <summary>Puts the keys in force and starts the sequence numbers again at 0.</summary>
		public void Activate()
		{
			active = true;
			sequence = 0L;
		}

		public bool IsFinished()
		{
			return active;
		}

		/// <summary>The sequence number of the next record (then counts on).</summary>
		public long NextSequenceNumber()
		{
			return sequence++;
		}

		/// <summary>The IV the AEAD nonces are made from.</summary>
		public byte[] GetFixedIV()
		{
			return Inner.GetSalt();
		}

		public void WriteBlock(byte[] key, byte[] iv)
		{
			Inner.SetKeyAndIv(iv, key);
		}

		/// <summary>The MAC key.</summary>
		public void Write(byte[] macKey)
		{
			Inner.SetInitVector(macKey);
		}

		/// <summary>The implicit nonce of an AEAD suite.</summary>
		public void Read(byte[] iv)
		{
			Inner.SetSalt(iv);
		}
	}
}
