namespace nsoftware.core {
	/// <summary>
	/// Authorization client callbacks: a returned URL with its query string and a browser-launch
	/// request, together with the HTTP set of connection, status, header, cookie, redirect, log,
	/// transfer and error callbacks. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IOauthEvents : ISSLEvents {
		/// <summary>
		/// responseHeaders and responseBody are arrays, so what the handler writes into them can be
		/// read by the firing code after the call returns.
		/// </summary>
		void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody);
		/// <summary>
		/// URL and command are arrays as well, so a handler's changes to them are visible to the
		/// caller after the call returns.
		/// </summary>
		void FireLaunchBrowser(string[] URL, string[] command);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireRedirect(string location, bool[] accept);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStatus(string HTTPVersion, int statusCode, string description);
		void FireLog(int logLevel, string message, string logType);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
