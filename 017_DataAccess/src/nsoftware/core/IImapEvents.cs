namespace nsoftware.core {
	/// <summary>
	/// Mail-client callbacks: mailbox lists and ACLs, message info and parts, headers, protocol
	/// trail, idle notices, connection status, transfer start, progress and end, and errors. The
	/// SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface IImapEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireHeader(string field, string value);
		void FireMailboxACL(string mailbox, string user, string rights);
		void FireMailboxList(string mailbox, string separator, string flags);
		void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size);
		void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		/// <summary>
		/// Unlike most transfer callbacks in this namespace, the chunk arrives here as a string
		/// rather than as bytes.
		/// </summary>
		void FireTransfer(int direction, long bytesTransferred, int percentDone, string text);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		/// <summary>
		/// cancel is an array, so the firing code can read back what the handler writes into it.
		/// </summary>
		void FireIdleInfo(string message, bool[] cancel);
	}
}
