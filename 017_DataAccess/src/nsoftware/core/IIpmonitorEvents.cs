namespace nsoftware.core {
	/// <summary>
	/// Callbacks for each IP address seen, for each captured packet with its header fields and
	/// payload, and for errors.
	/// </summary>
	public interface IIpmonitorEvents {
		void FireIPAddress(string ipAddress);
		void FireError(int errorCode, string description);
		void FireIPPacket(string sourceAddress, int sourcePort, string destAddress, int destPort, int ipVersion, int TOS, int ID, int flags, int offset, int TTL, int checksum, int ipProtocol, byte[] payload);
	}
}
