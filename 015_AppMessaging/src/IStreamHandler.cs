namespace App.Messaging
{
	/// <summary>
	/// A protocol layer bound into a socket channel (the TLS connection): it takes the bytes read
	/// from the socket and the bytes to send, and hands back what it has decoded.
	/// </summary>
	internal interface IStreamHandler
	{
		void BeginHandshake(IBufferedChannel sink);

		void CloseConnection();

		void ReceiveRecords(byte[] buf, int offset, int len);

		void WriteApplicationData(byte[] buf, int offset, int len, int flags);

		bool HasPendingAppData();

		int ReadPendingAppData(byte[] buf, int offset, int len);

		object GetNoSessionObject();

		object GetResumableSession();
	}
}
