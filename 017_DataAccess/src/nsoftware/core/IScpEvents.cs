namespace nsoftware.core {
	/// <summary>
	/// Secure copy callbacks built on ISSHEvents: connect, status and disconnect, plus errors and
	/// the start, progress and end of a transfer. Each of these last callbacks names the local
	/// file, the remote file and the remote path.
	/// </summary>
	public interface IScpEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description, string localFile, string remoteFile, string remotePath);
		/// <summary>
		/// filePermissions is an array, so a permissions value the handler writes into it can be
		/// read by the firing code after the call returns.
		/// </summary>
		void FireStartTransfer(int direction, string localFile, string remoteFile, string remotePath,
			string[] filePermissions);
		void FireTransfer(int direction, string localFile, string remoteFile, string remotePath,
			long bytesTransferred, int percentDone, byte[] text);
		void FireEndTransfer(int direction, string localFile, string remoteFile, string remotePath);
	}
}
