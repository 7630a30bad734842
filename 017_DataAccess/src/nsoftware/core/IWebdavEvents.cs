namespace nsoftware.core {
	/// <summary>
	/// Remote-folder client callbacks: the HTTP set of connection, status, headers, cookies,
	/// redirects, logging, transfer start, progress and end, and errors. It adds a directory entry
	/// per resource and resource property text, and the SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IWebdavEvents : ISSLEvents {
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
		void FireLog(int logLevel, string message, string logType);
		/// <summary>
		/// Every listing field, content length included, arrives as a string.
		/// </summary>
		void FireDirList(string resourceURI, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified);
		void FireResourceProperties(string resourceURI, string resourceProperties);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
	}
}
