namespace nsoftware.core {
	/// <summary>
	/// Declares the same callbacks as IRexecEvents: connect, status, disconnect, errors, and output
	/// and error chunks, each with an end-of-line flag.
	/// </summary>
	public interface IRshellEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireStderr(byte[] text, bool EOL);
		void FireStdout(byte[] text, bool EOL);
	}
}
