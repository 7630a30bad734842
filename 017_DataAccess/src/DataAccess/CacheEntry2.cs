namespace DataAccess
{
	/// <summary>
	/// 017's name for a TLS session the client (ChannelSession4) keeps for resumption: it is 015's
	/// TlsSession, the session id and master secret with the host it was made for and its age, as
	/// ChallengeToken is on the server side.
	/// </summary>
	internal sealed class CacheEntry2 : App.Messaging.TlsSession
	{
		public CacheEntry2(byte[] sessionId, byte[] masterSecret) : base(sessionId, masterSecret)
		{
		}

		public byte[] GetKeyData()
		{
			return GetEncoded();
		}

		public byte[] GetSessionKey()
		{
			return GetDigest();
		}

		public void SetKey(string host)
		{
			SetAlias(host);
		}

		public bool Matches(string host)
		{
			return HasAlias(host);
		}

		// True while the session may still be resumed.
		public bool IsAvailable()
		{
			return IsFresh();
		}
	}
}
