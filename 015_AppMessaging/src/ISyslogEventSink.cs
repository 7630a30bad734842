namespace App.Messaging
{
	/// <summary>Receives the messages a SyslogClient reads off the wire.</summary>
	internal interface ISyslogEventSink
	{
		void R(int facility, string facilityName, int severity, string severityName, string timestamp, string hostname, string message, bool conformant, byte[] packet, string sourceAddress, int sourcePort);
	}
}
