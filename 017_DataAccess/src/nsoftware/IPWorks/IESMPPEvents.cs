/*
 * Declares the callbacks for an SMPP client: connection state, incoming messages, delivery status
 * of sent messages, raw PDU traces, SSL checks and a signal that it can send again.
 */
namespace nsoftware.IPWorks {
	public interface IESMPPEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireError(int errorCode, string description);

		/// <summary>
		/// A message can arrive split. messagePart, messagePartCount and messagePartReference let
		/// the receiver group the parts. responseErrorCode is an array so the receiver can write
		/// back a code for the caller to use.
		/// </summary>
		void FireMessageIn(string sourceAddress, string scheduleDeliveryTime, 
			string validityPeriod, string message, int messagePart, int messagePartCount,
			int messagePartReference, string destinationAddress, int[] responseErrorCode);

		void FireMessageStatus(string messageId, int messageState, int messageError, 
			string finalDate);

		/// <summary>
		/// Carries the raw PDU bytes alongside header fields already pulled out of them: length,
		/// command id, status and sequence number.
		/// </summary>
		void FirePITrail(int direction, byte[] PDU, int commandLength, int commandId, 
			string commandDescription, string commandStatus, int sequenceNumber);

		/// <summary>
		/// Takes no arguments; it only signals a state change that the receiver must track itself.
		/// </summary>
		void FireReadyToSend();

		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, 
			string certIssuer, string status, bool[] accept);

		void FireSSLStatus(string message);

	}

}
