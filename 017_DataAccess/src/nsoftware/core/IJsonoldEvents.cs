namespace nsoftware.core {
	/// <summary>
	/// Combines HTTP client callbacks (connection, status, headers, cookies, redirects, transfer
	/// start, progress and end, errors) with parser callbacks for elements, text and whitespace.
	/// The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IJsonoldEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		/// <summary>
		/// accept is an array, so a handler's write to it is visible to the firing code after the
		/// call returns.
		/// </summary>
		void FireRedirect(string location, bool[] accept);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStatus(string HTTPVersion, int statusCode, string description);
		void FireCharacters(string text);
		void FireEndElement(string element);
		void FireIgnorableWhitespace(string text);
		void FireStartElement(string element);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
