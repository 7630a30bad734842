namespace nsoftware.core {
	/// <summary>
	/// Mail-sending callbacks: connection status, address expansion results, protocol trail,
	/// errors, and transfer start, progress and end, where progress carries no data bytes. The SSL
	/// callbacks come from ISSLEvents.
	/// </summary>
	public interface ISmtpEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireExpand(string address);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
	}
}
