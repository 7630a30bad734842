/*
 * Declares the callbacks for an Atom client over HTTP: connection events, status, headers,
 * cookies, redirects, log lines and transfer start, progress and end.
 */
namespace nsoftware.core {
	/// <summary>
	/// Inherits the members of ISSLEvents, so an implementer must supply those as well as the ones
	/// listed here.
	/// </summary>
	public interface IAtomEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireHeader(string field, string value);

		void FireLog(int logLevel, string message, string logType);

		/// <summary>
		/// accept is an array so the receiver can tell the caller whether to follow location.
		/// </summary>
		void FireRedirect(string location, bool[] accept);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		void FireStartTransfer(int direction);

		void FireStatus(string HTTPVersion, int statusCode, string description);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
