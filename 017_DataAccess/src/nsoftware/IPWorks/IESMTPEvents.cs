/*
 * Declares the callbacks for an SMTP client: connection status, errors, address expansion results,
 * protocol trail, SSL checks and transfer progress.
 */
namespace nsoftware.IPWorks {
	public interface IESMTPEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireExpand(string address);

		void FirePITrail(int direction, string message);

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		void FireStartTransfer(int direction);

		/// <summary>
		/// Unlike most transfer callbacks in this document, this one passes no data bytes, only
		/// counts and a percentage.
		/// </summary>
		void FireTransfer(int direction, long bytesTransferred, int percentDone);

	}

}
