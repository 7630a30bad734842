/*
 * Callbacks for an FTP client's connection status, protocol trail, directory listing entries,
 * transfer start, progress and end, and errors. Implementers must also supply the SSL callbacks
 * inherited from ISSLEvents.
 */
namespace nsoftware.core {
	public interface IFtpEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
	}
}
