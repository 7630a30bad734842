/*
 * Callbacks for connection status, protocol trail, the start, progress and end of a transfer, and
 * errors; implementers must also supply the SSL callbacks of ISSLEvents.
 */
namespace nsoftware.core {
	public interface IHtmlmailerEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireError(int errorCode, string description);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone);
		void FireEndTransfer(int direction);
	}
}
