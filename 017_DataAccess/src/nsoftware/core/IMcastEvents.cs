namespace nsoftware.core {
	/// <summary>
	/// Callbacks for each received datagram with its source, for readiness to send, and for errors.
	/// </summary>
	public interface IMcastEvents {
		void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
	}
}
