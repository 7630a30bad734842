namespace nsoftware.core {
	/// <summary>
	/// Declares the same callbacks as ISexecEvents: connect, status, disconnect, errors, and raw
	/// stdout and stderr chunks without an end-of-line flag.
	/// </summary>
	public interface ISshellEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireStderr(byte[] text);
		void FireStdout(byte[] text);
		}
	}
