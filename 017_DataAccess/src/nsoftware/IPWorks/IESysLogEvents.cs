/*
 * Declares the callbacks for a syslog receiver: errors, and one call per incoming packet with its
 * parsed fields and its raw bytes.
 */
namespace nsoftware.IPWorks {
	public interface IESysLogEvents {
		void FireError(int errorCode, string description);
		/// <summary>
		/// Facility and severity come both as numbers and as text. conforms is a flag passed next
		/// to the parsed fields and the raw packet.
		/// </summary>
		void FirePacketIn(int facilityCode, string facility, int severityCode, 
			string severity, string timestamp, string hostname, string message, 
			bool conforms, byte[] packet, string sourceAddress, int sourcePort);
	}
	
}
