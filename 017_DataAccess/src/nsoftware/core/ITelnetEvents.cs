namespace nsoftware.core {
	/// <summary>
	/// Telnet client callbacks: connect, status, disconnect, incoming data, readiness to send,
	/// errors, and option negotiation through the command, do, don't, will, won't and suboption
	/// callbacks. Also includes those of ISSLEvents.
	/// </summary>
	public interface ITelnetEvents : ISSLEvents {
		void FireCommand(int commandCode);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDataIn(byte[] text);
		void FireDisconnected(int statusCode, string description);
		void FireDo(int optionCode);
		void FireDont(int optionCode);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
		void FireSubOption(byte[] subOption);
		void FireWill(int optionCode);
		void FireWont(int optionCode);
	}
}
