namespace DataAccess
{
	/// <summary>
	/// 017's name for the TLS client's session cache (SecureSession hands it to each connection,
	/// ChannelSession4 stores and finds its sessions): it is 015's ISessionStore, as NodeWalker is
	/// on the server side.
	/// </summary>
	internal sealed class EntryCache2 : App.Messaging.ISessionStore
	{
		public void Store(CacheEntry2 session)
		{
			Add(session);
		}

		public object Find(byte[] sessionId)
		{
			return Get(sessionId);
		}
	}
}
