namespace nsoftware.IPWorks {
	/// <summary>
	///   The default implementation of the ESOAPEvents interface.
	/// </summary>
	/// <remarks>
	///   When you subclass a component that has an event interface (EventObject), you can extend this
	///   implementation to receive the events.
	/// </remarks>
	public abstract class DefaultESOAPEvents : IESOAPEvents {
		/// <summary>
		/// Every handler is empty, so a subclass overrides only the events it needs.
		/// </summary>
		public virtual void FireConnected(int statusCode, string description) { }
		public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
		public virtual void FireDisconnected(int statusCode, string description) { }
		public virtual void FireEndTransfer(int direction) { }
		public virtual void FireError(int errorCode, string description) { }
		public virtual void FireHeader(string field, string value) { }
		public virtual void FireLog(int logLevel, string message, string logType) { }
		/// <summary>
		/// accept is a one-element array used as an out flag; since this handler writes nothing,
		/// whatever value the caller placed in accept[0] before raising the event stands.
		/// </summary>
		public virtual void FireRedirect(string location, bool[] accept) { }
		public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }
		/// <summary>
		/// Leaves accept untouched, so the caller's preset decision on the server certificate
		/// applies; override to set accept[0] from the certificate details.
		/// </summary>
		public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
		public virtual void FireSSLStatus(string message) { }
		public virtual void FireStartTransfer(int direction) { }
		public virtual void FireStatus(string HTTPVersion, int statusCode, string description) { }
		public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone) { }
	}
}
