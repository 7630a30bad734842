namespace nsoftware.core {
	/// <summary>
	/// Callbacks an HTTP client raises: connect and disconnect, status line, each header and
	/// cookie, redirects, transfer start, progress and end, logging and errors. SSL callbacks come
	/// from ISSLEvents.
	/// </summary>
	public interface IHttpEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireLog(int logLevel, string message, string logType);
		/// <summary>
		/// accept is an array, so a value the handler writes into it is seen by the firing code
		/// after the call returns.
		/// </summary>
		void FireRedirect(string location, bool[] accept);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStatus(string HTTPVersion, int statusCode, string description);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
