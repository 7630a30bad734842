namespace nsoftware.core {
	/// <summary>
	/// Feed client callbacks: the HTTP set of connection, status, headers, cookies, redirects,
	/// logging, transfer start, progress and end, and errors, plus outline header and outline
	/// callbacks. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IRssEvents : ISSLEvents {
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
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireOPMLHeader(string field, string value);
		/// <summary>
		/// Matches IOpmlEvents.FireOPMLOutline except for the casing of the URL parameter names.
		/// </summary>
		void FireOPMLOutline(int level, string text, string typeName, string title, string URL, string XMLURL, string HTMLURL, string created, string description, string otherAttrs);
	}
}
