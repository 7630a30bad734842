/*
 * Declares the callbacks for a Whois client: connect, connection status, disconnect and errors.
 */
namespace nsoftware.IPWorks {
	public interface IEWhoisEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireError(int errorCode, string description);

	}

}
