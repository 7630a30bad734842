namespace nsoftware.core {
	/// <summary>
	/// Client socket callbacks: connect, connection status, incoming data with an end-of-line flag,
	/// readiness to send, disconnect and errors, plus those of ISSLEvents.
	/// </summary>
	public interface IIpportEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDataIn(byte[] text, bool EOL);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
	}
}
