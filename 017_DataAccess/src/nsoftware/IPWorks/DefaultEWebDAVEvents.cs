/*
 * Supplies empty virtual bodies for the IEWebDAVEvents callbacks, so a subclass overrides only the
 * events it needs and the rest do nothing.
 */
namespace nsoftware.IPWorks {
	/// <summary>
	/// Being abstract, it can only be used through a derived class; each method here can be
	/// overridden independently.
	/// </summary>
	public abstract class DefaultEWebDAVEvents : IEWebDAVEvents {

		public virtual void FireConnected(int statusCode, string description) { }

		public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }

		public virtual void FireDirList(string resourceURI, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified) { }

		public virtual void FireDisconnected(int statusCode, string description) { }

		public virtual void FireEndTransfer(int direction) { }

		public virtual void FireError(int errorCode, string description) { }

		public virtual void FireHeader(string field, string value) { }

		public virtual void FireLog(int logLevel, string message, string logType) { }

		/// <summary>
		/// The base body leaves the accept array untouched, so whatever value the caller placed in
		/// it stands unless an override writes to it.
		/// </summary>
		public virtual void FireRedirect(string location, bool[] accept) { }

		public virtual void FireResourceProperties(string resourceURI, string resourceProperties) { }

		public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }

		/// <summary>
		/// As with redirects, accept is left unchanged here, and the certificate bytes and status
		/// are ignored.
		/// </summary>
		public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }

		public virtual void FireSSLStatus(string message) { }

		public virtual void FireStartTransfer(int direction) { }

		public virtual void FireStatus(string HTTPVersion, int statusCode, string description) { }

		public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }

		/// <summary>
		/// Protected, so only derived classes can construct this base.
		/// </summary>
		protected DefaultEWebDAVEvents() { }

	}
}
