namespace nsoftware.core {
	/// <summary>
	/// SSH command callbacks: connect, status, disconnect, errors, and stdout and stderr chunks
	/// that, unlike those of IRexecEvents, carry no end-of-line flag.
	/// </summary>
	public interface ISexecEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireStderr(byte[] text);
		void FireStdout(byte[] text);
}
}
