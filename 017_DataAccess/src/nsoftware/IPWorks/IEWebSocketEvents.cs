/*
 * Declares the callbacks for a WebSocket client: connection events, incoming data frames, headers,
 * cookies, redirects, SSL checks and a ready-to-send signal.
 */
namespace nsoftware.IPWorks {
	public interface IEWebSocketEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		/// <summary>
		/// dataFormat is a bare int; its values are not defined in this interface.
		/// </summary>
		void FireDataIn(int dataFormat, byte[] text, bool EOM);

		void FireDisconnected(int statusCode, string description);

		void FireError(int errorCode, string description);

		void FireHeader(string field, string value);

		void FireReadyToSend();

		void FireRedirect(string location, bool[] accept);

		void FireSetCookie(string name, string value, string expires, string domain, 
			string path, bool secure);

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

	}

}
