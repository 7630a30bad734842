namespace DataAccess
{
	/// <summary>
	/// 017's name for a TLS session kept for resumption (HandshakeSession, the session cache
	/// NodeWalker): it is 015's TlsSession, the session id and master secret with the host it was
	/// made for and its age.
	/// </summary>
	internal sealed class ChallengeToken : App.Messaging.TlsSession
	{
		public ChallengeToken(byte[] sessionId, byte[] masterSecret) : base(sessionId, masterSecret)
		{
		}

		public byte[] GetKey()
		{
			return GetEncoded();
		}

		public byte[] GetNonce()
		{
			return GetDigest();
		}

		public void SetLabel(string value)
		{
			SetAlias(value);
		}

		public bool MatchesLabel(string value)
		{
			return HasAlias(value);
		}

		public string GetKeyString()
		{
			return ToText();
		}

		/// <summary>
		/// True while the session may still be resumed: the cache drops a session for which it is
		/// false, and the handshake resumes only one for which it is true.
		/// </summary>
		public bool IsExpired()
		{
			return IsFresh();
		}

		public bool EqualsOther(ChallengeToken other)
		{
			return IsOlderThan(other);
		}

		public static string ToEncodedString(byte[] sessionId)
		{
			return EncodeText(sessionId);
		}
	}
}
