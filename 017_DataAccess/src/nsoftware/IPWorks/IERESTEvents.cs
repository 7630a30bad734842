/*
 * Declares the callbacks for a REST client, which combine two groups. The HTTP group covers
 * connection, status, headers, cookies, redirects, logging and transfer progress. The XML group
 * covers element start and end, characters, comments, processing instructions, namespace prefixes
 * and entities. An implementer must supply a body for every member, even for callbacks it ignores.
 */
namespace nsoftware.IPWorks {
	public interface IERESTEvents {
		void FireCharacters(string text);

		void FireComment(string text);

		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireEndElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireEndPrefixMapping(string prefix);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		/// <summary>
		/// value is an array so the receiver can write a string back for the caller to read after
		/// the call returns.
		/// </summary>
		void FireEvalEntity(string entity, string[] value);

		void FireHeader(string field, string value);

		void FireIgnorableWhitespace(string text);

		void FireLog(int logLevel, string message, string logType);

		void FireMeta(string text);

		void FirePI(string text);

		/// <summary>
		/// accept is an array the receiver writes into, so the caller can read whether the redirect
		/// to location may be followed.
		/// </summary>
		void FireRedirect(string location, bool[] accept);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		void FireSpecialSection(string sectionId, string text);

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		/// <summary>
		/// Start and end element callbacks carry the same four parameters, so a receiver can match
		/// each end to its start by namespace, name and QName.
		/// </summary>
		void FireStartElement(string nameSpace, string element, string QName, bool isEmpty);

		void FireStartPrefixMapping(string prefix, string URI);

		void FireStartTransfer(int direction);

		void FireStatus(string HTTPVersion, int statusCode, string description);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);

	}

}
