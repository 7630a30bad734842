namespace nsoftware.core {
	/// <summary>
	/// SFTP client callbacks on top of ISSHEvents: connect, status, disconnect and directory
	/// entries, plus errors and the start, progress and end of a transfer, where each names the
	/// local and the remote file.
	/// </summary>
	public interface ISftpEvents : ISSHEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction, string localFile, string remoteFile);
		void FireError(int errorCode, string description, string localFile, string remoteFile);
		void FireStartTransfer(int direction, string localFile, string remoteFile);
		/// <summary>
		/// cancel is an array the handler can write into during a transfer; the firing code reads
		/// it after the call returns.
		/// </summary>
		void FireTransfer(int direction, string localFile, string remoteFile,
			long bytesTransferred, int percentDone, byte[] text, bool[] cancel);
	}
}
