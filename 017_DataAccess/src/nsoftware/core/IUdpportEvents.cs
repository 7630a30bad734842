namespace nsoftware.core {
	/// <summary>
	/// Declares the same callbacks as IMcastEvents: received datagrams with their source, readiness
	/// to send, and errors.
	/// </summary>
	public interface IUdpportEvents {
		void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
	}
}
