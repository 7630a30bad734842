/*
 * Declares the callbacks for an SFTP client: connection events, directory entries, transfer start,
 * progress and end per local and remote file, errors naming those files, SSH authentication
 * prompts and host key checks.
 */
namespace nsoftware.IPWorksSSH {
	public interface IESFTPEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		/// <summary>
		/// The directory entry arrives both as a raw line and as parsed name, type, size and time,
		/// with fileTime kept as a string.
		/// </summary>
		void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize,
			string fileTime);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction, string localFile, string remoteFile);
		void FireError(int errorCode, string description, string localFile, string remoteFile);
		void FireSSHCustomAuth(string[] packet);
		void FireSSHKeyboardInteractive(string name, string instructions, 
			string prompt, string[] response, bool echoResponse);
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, 
			string keyAlgorithm, string certSubject, string certIssuer, 
			string status, bool[] accept);
		void FireSSHStatus(string message);
		void FireStartTransfer(int direction, string localFile, string remoteFile);
		/// <summary>
		/// cancel is an array the receiver can set to ask the caller to stop this transfer.
		/// </summary>
		void FireTransfer(int direction, string localFile, string remoteFile,
			long bytesTransferred, int percentDone, byte[] text, bool[] cancel);

	}

}
