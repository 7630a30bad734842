/*
 * Declares the callbacks for a POP mail client: connection status, errors, message headers, the
 * listing of messages by number, UID and size, protocol trail lines, SSL checks and transfer
 * start, progress and end.
 */
namespace nsoftware.IPWorks {
	public interface IEPOPEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireHeader(string field, string value);

		void FireMessageList(int messageNumber, string messageUID, int messageSize);

		void FirePITrail(int direction, string message);

		/// <summary>
		/// accept is an array so the receiver's decision on the certificate can be written back to
		/// the caller.
		/// </summary>
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		void FireStartTransfer(int direction);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, 
			byte[] text, bool EOL);

	}

}
