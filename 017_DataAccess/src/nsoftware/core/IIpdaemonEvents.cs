namespace nsoftware.core {
	/// <summary>
	/// Server callbacks keyed by connection id: connection requests, connect, incoming data,
	/// readiness to send, disconnect and errors. SSL client callbacks come from ISSLServerEvents.
	/// </summary>
	public interface IIpdaemonEvents : ISSLServerEvents {
		void FireConnected(string connectionId, int statusCode, string description);
		void FireConnectionRequest(string address, int port, bool[] accept);
		void FireDataIn(string connectionId, byte[] text, bool EOL);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireError(string connectionId, int errorCode, string description);
		void FireReadyToSend(string connectionId);
	}
}
