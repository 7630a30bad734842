/*
 * Declares the callbacks for a CalDAV client. It adds event details and free-busy ranges to the
 * HTTP connection, status, header, cookie, redirect, transfer, error and log callbacks, and
 * inherits those of ISSLEvents.
 */
namespace nsoftware.core {
	public interface ICaldavEvents : ISSLEvents {
		/// <summary>
		/// calendarData arrives as one string, with the resource URI, response status and ETag
		/// alongside.
		/// </summary>
		void FireEventDetails(string resourceURI, string responseStatus, string ETag, string calendarData);
		/// <summary>
		/// busyType and busyRange are plain strings for the receiver to parse.
		/// </summary>
		void FireFreeBusy(string busyType, string busyRange);
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireHeader(string field, string value);

		/// <summary>
		/// accept is an array for the receiver's decision on following the redirect.
		/// </summary>
		void FireRedirect(string location, bool[] accept);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		void FireStatus(string HTTPVersion, int statusCode, string description);

		void FireStartTransfer(int direction);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireLog(int logLevel, string message, string logType);
	}
}
