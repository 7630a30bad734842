namespace nsoftware.core {
	/// <summary>
	/// Mail retrieval callbacks: message list entries with number, UID and size, headers, protocol
	/// trail, connection status, errors, and transfer start, progress and end, where each chunk has
	/// an end-of-line flag. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IPopEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireHeader(string field, string value);
		void FireMessageList(int messageNumber, string messageUID, int messageSize);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
	}
}
