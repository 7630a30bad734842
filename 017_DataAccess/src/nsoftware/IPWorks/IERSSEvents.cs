/*
 * Declares the callbacks for an RSS client. Besides the HTTP connection, status, header, cookie,
 * redirect, log and transfer callbacks, it reports OPML header fields and one call per outline
 * entry.
 */
namespace nsoftware.IPWorks {
	public interface IERSSEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireHeader(string field, string value);

		void FireLog(int logLevel, string message, string logType);

		void FireOPMLHeader(string field, string value);

		/// <summary>
		/// Each outline arrives flat in a single call. level gives its depth, so a receiver that
		/// wants the tree must rebuild nesting from successive level values. Attributes without
		/// their own parameter come packed in otherAttrs.
		/// </summary>
		void FireOPMLOutline(int level, string text, string typeName, string title, 
			string URL, string XMLURL, string HTMLURL, string created, string description,
			string otherAttrs);

		/// <summary>
		/// accept is an array so the receiver's choice about the redirect can be read back by the
		/// caller.
		/// </summary>
		void FireRedirect(string location, bool[] accept);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		void FireStartTransfer(int direction);

		void FireStatus(string HTTPVersion, int statusCode, string description);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);

	}

}
