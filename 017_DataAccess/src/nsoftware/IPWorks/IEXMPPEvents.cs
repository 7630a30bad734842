/*
 * Declares the callbacks for an XMPP client: connection events, buddy and presence updates,
 * incoming messages and IQ stanzas, subscription requests, file transfers, SSL checks and sync
 * signals. Several callbacks take one-element-style arrays (ignore, accept, cancel, filename) that
 * the receiver writes into, so its answer can be read back by the caller after the call returns.
 */
namespace nsoftware.IPWorks {
	public interface IEXMPPEvents {
		/// <summary>
		/// Passes only an index, so the receiver has to look the buddy up elsewhere.
		/// </summary>
		void FireBuddyUpdate(int buddyIdx);

		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireEndTransfer(int direction, string fileId, string filename, bool success);

		void FireError(int errorCode, string description);

		/// <summary>
		/// ignore is an array the receiver can set so the caller knows whether to skip its own
		/// handling of the IQ.
		/// </summary>
		void FireIQ(string iq, string id, string from, string iqType, bool[] ignore);

		void FireMessageIn(string messageId, string from, string domain, string resource, 
			int messageType, string subject, string messageThread, string messageText, 
			string messageHTML, string other);

		void FirePITrail(int direction, string pi);

		void FirePresence(string user, string domain, string resource, int availability, 
			string status);

		void FireReadyToSend();

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

		/// <summary>
		/// filename is an array, so the receiver can replace the target file name, and accept
		/// carries its yes or no back.
		/// </summary>
		void FireStartTransfer(int direction, string fileId, string user, string domain, 
			string resource, string[] filename, string datetime, long size, bool[] accept);

		void FireSubscriptionRequest(string from, string domain, bool[] accept);

		void FireSync();

		/// <summary>
		/// cancel is an array the receiver can set to ask the caller to stop this transfer.
		/// </summary>
		void FireTransfer(int direction, string fileId, string filename, long bytesTransferred, 
			int percentDone, byte[] text, bool[] cancel);

	}

}
