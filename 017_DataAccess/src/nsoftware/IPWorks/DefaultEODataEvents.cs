namespace nsoftware.IPWorks {
	/// <summary>
	/// Every member is an empty virtual method, so a subclass overrides only the notifications it
	/// handles; the rest are silently ignored. Being abstract, the class exists only as a base and
	/// never as a do-nothing handler on its own.
	/// </summary>
	public abstract class DefaultEODataEvents : IEODataEvents {
		/// <param name="statusCode">A numeric value indicating the numeric result of network connection.</param>
		/// <param name="description">A description of the result. This may be a description of error.</param>
		public virtual void FireConnected(int statusCode, string description) {
		}

		/// <param name="statusCode">Status code indicating the reason for the disconnection.</param>
		/// <param name="description">Text describing the reason for the disconnection.</param>
		public virtual void FireDisconnected(int statusCode, string description) {
		}

		/// <param name="direction">The direction of the session: send or receive.</param>
		public virtual void FireEndTransfer(int direction) {
		}

		/// <param name="name">Entity name.</param>
		public virtual void FireEntity(string name) {
		}

		/// <param name="id">The entry id.</param>
		/// <param name="title">The title of this entry.</param>
		/// <param name="summary">A summary of the entry.</param>
		/// <param name="ETag">An entity tag that the server may send to the client.</param>
		public virtual void FireEntry(string id, string title, string summary, string ETag) {
		}

		/// <summary>
		/// The default ignores errors entirely, so a handler that must react to failures has to
		/// override this method; nothing here rethrows or logs the code.
		/// </summary>
		public virtual void FireError(int errorCode, string description) {
		}

		/// <param name="field">A response header.</param>
		/// <param name="value">The value associated with the header.</param>
		public virtual void FireHeader(string field, string value) {
		}

		/// <param name="logLevel">This indicates the type of information being logged</param>
		/// <param name="message">String containing logged information.</param>
		/// <param name="logType">A type identifier for the information logged.</param>
		public virtual void FireLog(int logLevel, string message, string logType) {
		}

		/// <param name="name">Property name.</param>
		/// <param name="typeName">Type name.</param>
		/// <param name="nullable">Whether or not the property accepts a null value.</param>
		public virtual void FireProperty(string name, string typeName, bool nullable) {
		}

		/// <param name="name">The name of the cookie.</param>
		/// <param name="value">Value of the cookie.</param>
		/// <param name="expires">Expiration date of the cookie.</param>
		/// <param name="domain">Domain of the cookie.</param>
		/// <param name="path">Path of the cookie.</param>
		/// <param name="secure">Whether or not the cookie is secure.</param>
		public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
		}

		/// <param name="certEncoded">Certificate in DER encoding.</param>
		/// <param name="certSubject">Certificate subject.</param>
		/// <param name="certIssuer">Certificate issuer.</param>
		/// <param name="status">Status of the certificate.</param>
		/// <param name="accept">Whether to accept the certificate authentication.</param>
		public virtual void FireSSLServerAuthentication(
				byte[] certEncoded,
				string certSubject,
				string certIssuer,
				string status,
				bool[] accept) {
		}

		/// <param name="message">Descriptive message about the status of the connection.</param>
		public virtual void FireSSLStatus(string message) {
		}

		/// <param name="direction">The direction of the session: send or receive.</param>
		public virtual void FireStartTransfer(int direction) {
		}

		/// <param name="HTTPVersion">The HTTP version returned in the response.</param>
		/// <param name="statusCode">The status code returned by the server.</param>
		/// <param name="description">The status description returned by the server.</param>
		public virtual void FireStatus(string HTTPVersion, int statusCode, string description) {
		}

		/// <param name="direction">The direction of the session: send or receive.</param>
		/// <param name="bytesTransferred">Total number of bytes transferred.</param>
		/// <param name="percentDone">Percent of transfer completed.</param>
		/// <param name="text">A chunk of text that was just sent or received.</param>
		public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
		}

		/// <summary>
		/// Protected because the class is abstract and meant to be constructed only through a
		/// derived handler; it holds no state to initialise.
		/// </summary>
		protected DefaultEODataEvents() {
		}
	}
}
