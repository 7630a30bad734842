namespace App.Messaging
{
	/// <summary>
	/// One direction of a TLS connection's record layer: its cipher suite (cipherSuite, with the keys) once
	/// it is chosen, the compression method, the record sequence number and whether the keys are
	/// in force (after Activate()).
	/// </summary>
	internal sealed class CipherState
	{
		public CipherStateFactory cipherSuite;

		private int compression;

		private bool active;

		private long sequence;

		private bool integrityChecks = true;

		public CipherStateFactory Factory
		{
			get { return cipherSuite; }
		}

		/// <summary>Takes a copy of the suite (without keys).</summary>
		public void SetSuite(CipherStateFactory suite)
		{
			cipherSuite = suite == null ? null : suite.Clone();
		}

		/// <summary>Takes a fresh copy of the suite with the id.</summary>
		public void SetSuiteId(int suiteId)
		{
			cipherSuite = CipherStateFactory.Create(suiteId);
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

		public bool IsWriteCipher()
		{
			return active;
		}

		/// <summary>The sequence number of the next record (then counts on).</summary>
		public long NextSequenceNumber()
		{
			return sequence++;
		}

		/// <summary>The IV the AEAD nonces are made from.</summary>
		public byte[] GetIv()
		{
			return cipherSuite.GetSalt();
		}

		/// <summary>Whether records are checked (MAC and tag).</summary>
		public void SetIntegrityChecks(bool value)
		{
			integrityChecks = value;
		}

		public bool GetIntegrityChecks()
		{
			return integrityChecks;
		}

		public void SetKeys(byte[] key, byte[] iv)
		{
			cipherSuite.SetKeys(key, iv);
		}

		/// <summary>The MAC key (the finished key in TLS 1.3).</summary>
		public void SetMacKey(byte[] macKey)
		{
			cipherSuite.SetMacKey(macKey);
		}

		/// <summary>The implicit AEAD nonce (the IV in TLS 1.3).</summary>
		public void SetIv(byte[] iv)
		{
			cipherSuite.SetSalt(iv);
		}
	}
}
