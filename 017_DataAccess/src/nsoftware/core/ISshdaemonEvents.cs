namespace nsoftware.core {
	/// <summary>
	/// SSH server callbacks keyed by connection id, and for channel events also by channel id. They
	/// cover connection requests, connect and disconnect, errors, service and user-auth requests,
	/// and status. They also cover the channel lifecycle of open request, open, data in, requests,
	/// readiness to send, EOF and close. Its SSH status callback is declared here rather than
	/// inherited from ISSHEvents.
	/// </summary>
	public interface ISshdaemonEvents {
		/// <summary>
		/// accept is an array, so the handler's decision reaches the firing code after the call
		/// returns; the same holds for every other bool[] and string[] parameter here.
		/// </summary>
		void FireConnectionRequest(string address, int port, bool[] accept);
		void FireConnected(string connectionId, int statusCode, string description);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireError(string connectionId, int errorCode, string description);
		void FireSSHChannelClosed(string connectionId, string channelId) ;
		void FireSSHChannelDataIn(string connectionId, string channelId, byte[] data) ;
		void FireSSHChannelOpened(string connectionId, string channelId) ;
		void FireSSHChannelOpenRequest(string connectionId, string channelId, string service, byte[] parameters, bool[] accept) ;
		void FireSSHChannelRequest(string connectionId, string channelId, string requestType, byte[] packet, bool[] success) ;
		void FireSSHChannelRequested(string connectionId, string channelId, string requestType, byte[] packet) ;
		void FireSSHChannelReadyToSend(string connectionId, string channelId) ;
		void FireSSHChannelEOF(string connectionId, string channelId) ;
		void FireSSHServiceRequest(string connectionId, string service, bool[] accept) ;
		void FireSSHStatus(string connectionId, string message) ;
		/// <summary>
		/// Unlike the user-auth callback in ISftpserverEvents, this one has no homeDir array.
		/// </summary>
		void FireSSHUserAuthRequest(string connectionId, string user, string service, string authMethod, string authParam,  bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm) ;
	}
}
