namespace nsoftware.core {
	/// <summary>
	/// Callbacks for incoming data and outgoing SSL data as buffer, offset and length slices, for
	/// SSL connect and disconnect, client authentication and errors, plus those of ISSLEvents.
	/// </summary>
	public interface ISslfilterEvents : ISSLEvents {
		void FireDataIn(byte[] data, int offset, int length);
		void FireSSLDataOut(byte[] data, int offset, int length);
		void FireSSLConnected();
		void FireSSLDisconnected();
		void FireError(int errorCode, string description);
		void FireSSLClientAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
	}
}
