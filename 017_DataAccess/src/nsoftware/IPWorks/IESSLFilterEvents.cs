/*
 * Declares the callbacks for an SSL filter that passes bytes in both directions: incoming data,
 * outgoing SSL data, session connect and disconnect, and certificate checks on both the client and
 * server side.
 */
namespace nsoftware.IPWorks {
	public interface IESSLFilterEvents {
		/// <summary>
		/// The receiver should read only data[offset] through data[offset + length - 1], not the
		/// whole array.
		/// </summary>
		void FireDataIn(byte[] data, int offset, int length);

		void FireError(int errorCode, string description);

		void FireSSLClientAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLConnected();

		void FireSSLDataOut(byte[] data, int offset, int length);

		void FireSSLDisconnected();

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

	}

}
