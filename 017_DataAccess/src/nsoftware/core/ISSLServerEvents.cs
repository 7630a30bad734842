namespace nsoftware.core {
	/// <summary>
	/// Server-side SSL callbacks keyed by connection id: client certificate authentication and
	/// status messages.
	/// </summary>
	public interface ISSLServerEvents {
		void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, 
		string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string connectionId, string message);

}
}
