namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors and for each received packet, with facility and severity as code and
	/// text, header fields, a conformance flag, raw bytes and the source.
	/// </summary>
	public interface ISyslogEvents {
		void FireError(int errorCode, string description);
		void FirePacketIn(int facilityCode, string facility, int severityCode, string severity, string timestamp, string hostname, string message, bool conforms, byte[] packet, string sourceAddress, int sourcePort);
	}
}
