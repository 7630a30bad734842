/*
 * Declares the callbacks for an SNPP client: connection status, errors, protocol trail lines and
 * SSL server checks with a writable accept array.
 */
namespace nsoftware.IPWorks {
	public interface IESNPPEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireError(int errorCode, string description);

		void FirePITrail(int direction, string message);

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

	}

}
