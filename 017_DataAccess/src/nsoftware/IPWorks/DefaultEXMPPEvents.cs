/*
 * Gives every XMPP client event an empty virtual handler, so a subclass overrides only the events
 * it cares about and every other event is dropped. None of these methods writes to its arguments.
 * Any outcome the caller reads back afterwards therefore keeps whatever value the caller put there
 * before the call.
 */
namespace nsoftware.IPWorks {
    /// <summary>
    ///   Provides a base implementation for EXMPPEvents.
    /// </summary>
    public abstract class DefaultEXMPPEvents : IEXMPPEvents {
 		public virtual void FireBuddyUpdate(int buddyIdx) {}
 		public virtual void FireConnected(int statusCode, string description) {}
 		public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
 		public virtual void FireDisconnected(int statusCode, string description) {}
 		public virtual void FireEndTransfer(int direction, string fileId, string filename, bool success) {}
 		public virtual void FireError(int errorCode, string description) {}
 		/// <summary>
 		/// Leaving ignore untouched means the caller's preset value decides what happens to the IQ
 		/// stanza.
 		/// </summary>
 		public virtual void FireIQ(string iq, string id, string from, string iqType, bool[] ignore) {}
 		public virtual void FireMessageIn(string messageId, string from, string domain, string resource, int messageType, string subject, string messageThread, string messageText, string messageHTML, string other) {}
 		public virtual void FirePITrail(int direction, string pi) {}
 		public virtual void FirePresence(string user, string domain, string resource, int availability, string status) {}
 		public virtual void FireReadyToSend() {}
 		/// <summary>
 		/// With no override, accept keeps the caller's value, so certificate acceptance falls to
 		/// the caller's default.
 		/// </summary>
 		public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}
 		public virtual void FireSSLStatus(string message) {}
 		public virtual void FireStartTransfer(int direction, string fileId, string user, string domain, string resource, string[] filename, string datetime, long size, bool[] accept) {}
 		public virtual void FireSubscriptionRequest(string from, string domain, bool[] accept) {}
 		public virtual void FireSync() {}
 		/// <summary>
 		/// The cancel flag is only read back by the caller, so this empty body never stops a
 		/// transfer.
 		/// </summary>
 		public virtual void FireTransfer(int direction, string fileId, string filename, long bytesTransferred, int percentDone, byte[] text, bool[] cancel) {}
	}
}
