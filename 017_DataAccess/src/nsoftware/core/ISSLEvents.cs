namespace nsoftware.core {
	/// <summary>
	/// Client SSL callbacks: status messages, and server certificate authentication through a
	/// writable accept array.
	/// </summary>
	public interface ISSLEvents {
		void FireSSLStatus(string message);
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer,
										string status, bool[] accept);
	}
}
