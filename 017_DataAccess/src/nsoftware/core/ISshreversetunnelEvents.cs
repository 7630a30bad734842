namespace nsoftware.core {
	/// <summary>
	/// Reverse-tunnel callbacks on top of ISSHEvents: connect, status, disconnect and errors, plus
	/// per-channel open requests, data, requests, EOF, close and readiness to send, and reconnect
	/// attempts.
	/// </summary>
	public interface ISshreversetunnelEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireSSHChannelClosed(string channelId);
		void FireSSHChannelData(string channelId, byte[] channelData);
		void FireSSHChannelOpened(string channelId);
		/// <summary>
		/// Unlike ISshclientEvents, the open request carries connected and origin addresses and
		/// ports in place of a raw parameter buffer.
		/// </summary>
		void FireSSHChannelOpenRequest(string channelId, string service, string connectedAddress, int connectedPort, string originAddress, int originPort, bool[] accept);
		void FireSSHChannelRequest(string channelId, string requestType, byte[] packet, bool[] success);
		void FireSSHChannelRequested(string channelId, string requestType, byte[] packet);
		void FireSSHChannelEOF(string channelId);
		/// <summary>
		/// Reports the retry count, the remaining and maximum retries, the interval, the type and
		/// the listening port; cancel is an array the handler can write into.
		/// </summary>
		void FireReconnectAttempt(string host, int port, int retryCount, int retriesRemaining, int maxRetryCount, int retryInterval, int retryType, int remoteListeningPort, bool[] cancel);
		void FireSSHChannelReadyToSend(string channelId);
	}
}
