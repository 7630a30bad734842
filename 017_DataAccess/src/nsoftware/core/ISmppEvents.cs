namespace nsoftware.core {
	/// <summary>
	/// Short-message client callbacks: connect, status, disconnect, readiness to send, errors,
	/// incoming messages with part numbering, delivery status, and a protocol trail that carries
	/// each raw PDU with its command fields. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface ISmppEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireConnected(int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireReadyToSend();
		void FireError(int errorCode, string description);
		/// <summary>
		/// responseErrorCode is an array the handler can write into; the firing code reads it after
		/// the call returns.
		/// </summary>
		void FireMessageIn(string sourceAddress, string scheduleDeliveryTime, string validityPeriod, string message, int messagePart, int messagePartCount, int messagePartReference, string destinationAddress, int[] responseErrorCode);
		void FireMessageStatus(string messageId, int messageState, int messageError, string finalDate);
		void FirePITrail(int direction, byte[] PDU, int commandLength, int commandId, string commandDescription, string commandStatus, int sequenceNumber);
	}
}
