namespace nsoftware.core {
	/// <summary>
	/// HTTP-style client callbacks: connect and disconnect, connection status, status line,
	/// headers, cookies, redirects, logging, errors, and a transfer whose progress callback carries
	/// no data bytes. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface ISoapEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireHeader(string field, string value);
		/// <summary>
		/// accept is an array, so the handler's decision is visible to the firing code after the
		/// call returns.
		/// </summary>
		void FireRedirect(string location, bool[] accept);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStatus(string HTTPVersion, int statusCode, string description);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireLog(int logLevel, string message, string logType);
	}
}
