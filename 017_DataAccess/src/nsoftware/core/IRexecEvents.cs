namespace nsoftware.core {
	/// <summary>
	/// Callbacks for connect, status, disconnect and errors, and for standard output and standard
	/// error chunks, each with an end-of-line flag.
	/// </summary>
	public interface IRexecEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireStderr(byte[] text, bool EOL);
		void FireStdout(byte[] text, bool EOL);
	}
}
