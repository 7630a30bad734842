// Stand-in for the TLS channel over the Windows secure channel (SChannel, SSPI) that BufferedDataStream
// sets up in legacy mode (on Windows, with a certificate from a system store); the class is not part of
// this tree, and SChannel does not exist on this machine. Opening it fails with an error saying so; the
// settings it is handed are not used.
namespace DataAccess
{
	internal sealed class SChannelSession : ChannelBase2
	{
		private object owner;
		private ProtocolException exception;

		public SChannelSession(bool isDeclared, bool isStandalone, int certPort, string certName, int certLimit, bool isSecure, int retryCount, bool allowRedirect)
		{
		}

		public void SetLabel(string value) { }

		public ProtocolException GetException() { return exception; }

		/// <summary>The negotiated session's description; none, as no session is made here.</summary>
		public string GetResult() { return null; }

		public void Open(IStreamBuffer channel)
		{
			exception = new ProtocolException(301, "The Windows secure channel (SChannel) is not available on this machine.");
			throw exception;
		}

		public void Write(byte[] data, int offset, int count) { throw new ProtocolException(301, "The channel is not open."); }

		public void Send(byte[] data, int offset, int count, int flags) { throw new ProtocolException(301, "The channel is not open."); }

		public void CloseChannel() { }

		public object GetOwner() { return owner; }

		public void SetOwner(object value) { owner = value; }

		public void SetStream(IMessageSender value) { }

		public void SetCompletionHandler(Certificate value) { }

		public void SetSecure(bool value) { }

		public void SetProgressHandler(EntryCache2 value) { }

		public void SetFlags(int value) { }

		public void SetHost(string value) { }

		public void SetIsReady(bool value) { }

		public void SetIsClosed(bool value) { }

		public void SetKey(string value) { }

		public void SetEnabled(bool value) { }
	}

	/// <summary>A session of the Windows secure channel, kept for reuse; none is made here.</summary>
	internal sealed class SessionHandle
	{
	}
}
