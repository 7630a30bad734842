/*
 * Declares the callbacks a class implements to hear from an OData client: connection open and
 * close, HTTP status and headers, cookies, log lines, transfer progress, and the entities, entries
 * and properties it reads.
 */
namespace nsoftware.IPWorks {
	public interface IEODataEvents {
		void FireConnected(int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireEndTransfer(int direction);

		void FireEntity(string name);

		void FireEntry(string id, string title, string summary, string ETag);

		void FireError(int errorCode, string description);

		void FireHeader(string field, string value);

		void FireLog(int logLevel, string message, string logType);

		void FireProperty(string name, string typeName, bool nullable);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		/// <summary>
		/// accept is an array, a reference type, so the receiver can write its verdict on the
		/// server certificate into it and the caller can read it after the call returns.
		/// </summary>
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		void FireStartTransfer(int direction);

		void FireStatus(string HTTPVersion, int statusCode, string description);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);

	}

}
