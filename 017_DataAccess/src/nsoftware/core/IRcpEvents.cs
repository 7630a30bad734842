namespace nsoftware.core {
	/// <summary>
	/// Callbacks for connect, connection status, disconnect, errors and percent progress; no SSL or
	/// SSH callbacks are inherited.
	/// </summary>
	public interface IRcpEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireProgress(int percentDone);
	}
}
