namespace nsoftware.core {
	/// <summary>
	/// SSH client callbacks on top of ISSHEvents: connect, status, disconnect and errors, plus
	/// per-channel callbacks keyed by channel id for open requests, openings, data, channel
	/// requests, readiness to send, EOF and close.
	/// </summary>
	public interface ISshclientEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireSSHChannelClosed(string channelId );
		void FireSSHChannelData(string channelId, byte[] channelData );
		/// <summary>
		/// accept here, and success in FireSSHChannelRequest, are arrays the handler can write into
		/// for the firing code to read back.
		/// </summary>
		void FireSSHChannelOpenRequest(string channelId, string service, byte[] parameters, bool[] accept );
		void FireSSHChannelOpened(string channelId );
		void FireSSHChannelRequest(string channelId, string requestType, byte[] packet, bool[] success );
		void FireSSHChannelRequested(string channelId, string requestType, byte[] packet );
		void FireSSHChannelReadyToSend(string channelId );
		void FireSSHChannelEOF(string channelId );
	}
}
