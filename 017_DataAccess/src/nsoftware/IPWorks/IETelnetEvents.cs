/*
 * Declares the callbacks for a Telnet client: connection events, incoming data, commands, option
 * negotiation, sub-options, SSL checks and a ready-to-send signal.
 */
namespace nsoftware.IPWorks {
	public interface IETelnetEvents {
		void FireCommand(int commandCode);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDataIn(byte[] text);
		void FireDisconnected(int statusCode, string description);
		/// <summary>
		/// Do, Dont, Will and Wont mirror the four Telnet negotiation verbs, and each passes only
		/// the option code.
		/// </summary>
		void FireDo(int optionCode);
		void FireDont(int optionCode);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);
		void FireSSLStatus(string message);
		void FireSubOption(byte[] subOption);
		void FireWill(int optionCode);
		void FireWont(int optionCode);

	}

}
