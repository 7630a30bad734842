namespace DataAccess
{
	/// <summary>
	/// A TLS channel over a socket (ChannelSession4): BufferedDataStream sets it up and hands it to
	/// the socket channel, which opens it on itself, passes it the bytes it receives, sends the
	/// caller's data through it and closes it; the session it made is then reused.
	/// </summary>
	internal interface ChannelBase2
	{
		void Open(IStreamBuffer channel);

		void Write(byte[] data, int offset, int count);

		void Send(byte[] data, int offset, int count, int flags);

		void CloseChannel();

		object GetOwner();

		void SetStream(IMessageSender value);

		void SetCompletionHandler(Certificate value);

		void SetSecure(bool value);

		void SetOwner(object value);

		void SetProgressHandler(EntryCache2 value);

		void SetFlags(int value);

		void SetHost(string value);

		void SetIsReady(bool value);

		void SetIsClosed(bool value);

		void SetKey(string value);

		void SetEnabled(bool value);
	}
}
