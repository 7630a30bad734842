/*
 * Declares the callbacks for an SCP client. Transfer start, progress, end and errors all carry the
 * local file, remote file and remote path, so a receiver can tell which file each call concerns.
 * The interface also covers SSH authentication prompts, host key checks and connection events.
 */
namespace nsoftware.IPWorksSSH {
	public interface IESCPEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction, string localFile, string remoteFile, string remotePath);
		/// <summary>
		/// Unlike most error callbacks in this document, this one names the files involved.
		/// </summary>
		void FireError(int errorCode, string description, string localFile, string remoteFile,
			string remotePath);
		/// <summary>
		/// packet is an array so the receiver can write a reply packet back for the caller.
		/// </summary>
		void FireSSHCustomAuth(string[] packet);
		void FireSSHKeyboardInteractive(string name, string instructions, 
			string prompt, string[] response, bool echoResponse);
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, 
			string keyAlgorithm, string certSubject, string certIssuer, 
			string status, bool[] accept);
		void FireSSHStatus(string message);
		/// <summary>
		/// filePermissions is an array the receiver can fill to set the permissions used for the
		/// transfer.
		/// </summary>
		void FireStartTransfer(int direction, string localFile, string remoteFile, 
			string remotePath, string[] filePermissions);
		void FireTransfer(int direction, string localFile, string remoteFile, string remotePath,
			long bytesTransferred, int percentDone, byte[] text);

	}

}
