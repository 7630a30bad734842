namespace nsoftware.core {
	/// <summary>
	/// Callbacks for each entity, for each entry (id, title, summary, ETag) and for each property
	/// with its type and nullability, next to HTTP connection, status, header, cookie, log,
	/// transfer and error callbacks and those of ISSLEvents.
	/// </summary>
	public interface IOdataEvents : ISSLEvents {
		void FireEntity(string name);
		void FireEntry(string id, string title, string summary, string ETag);
		void FireProperty(string name, string typeName, bool nullable);
		/// <summary>
		/// Unlike IHttpEvents, this set has no redirect callback and no connection-status callback.
		/// </summary>
		void FireConnected(int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStartTransfer(int direction);
		void FireStatus(string HTTPVersion, int statusCode, string description);
		void FireLog(int logLevel, string message, string logType);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
