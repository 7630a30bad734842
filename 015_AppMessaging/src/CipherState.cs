namespace App.Messaging
{
	/// <summary>
	/// One direction of a TLS connection's record layer: its cipher suite (c, with the keys) once
	/// it is chosen, the compression method, the record sequence number and whether the keys are
	/// in force (after g()).
	/// </summary>
	internal sealed class CipherState
	{
		public CipherStateFactory c;

		private int compression;

		private bool active;

		private long sequence;

		private bool integrityChecks = true;

		public CipherStateFactory Factory
		{
			get { return c; }
		}

		/// <summary>Takes a copy of the suite (without keys).</summary>
		public void Q(CipherStateFactory suite)
		{
			c = suite == null ? null : suite.Clone();
		}

		/// <summary>Takes a fresh copy of the suite with the id.</summary>
		public void L(int suiteId)
		{
			c = CipherStateFactory.Create(suiteId);
		}

		/// <summary>The compression method.</summary>
		public void g(int method)
		{
			compression = method;
		}

		public int F()
		{
			return compression;
		}

		/// <summary>Puts the keys in force and starts the sequence numbers again at 0.</summary>
		public void g()
		{
			active = true;
			sequence = 0L;
		}

		public bool IsWriteCipher()
		{
			return active;
		}

		/// <summary>The sequence number of the next record (then counts on).</summary>
		public long y()
		{
			return sequence++;
		}

		/// <summary>The IV the AEAD nonces are made from.</summary>
		public byte[] M()
		{
			return c.GetSalt();
		}

		/// <summary>Whether records are checked (MAC and tag).</summary>
		public void r(bool value)
		{
			integrityChecks = value;
		}

		public bool GetIntegrityChecks()
		{
			return integrityChecks;
		}

		public void SetKeys(byte[] key, byte[] iv)
		{
			c.SetKeys(key, iv);
		}

		/// <summary>The MAC key (the finished key in TLS 1.3).</summary>
		public void SetVerifyData(byte[] macKey)
		{
			c.SetMacKey(macKey);
		}

		/// <summary>The implicit AEAD nonce (the IV in TLS 1.3).</summary>
		public void SetFinishedHash(byte[] iv)
		{
			c.SetSalt(iv);
		}
	}
}
