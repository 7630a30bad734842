namespace TDS.Core
{
	/// <summary>
	/// One client message: the header of its first packet and the bytes of all its packets.
	/// </summary>
	public class TDSPacket
	{
		public TDSPacketHeader header;
		public byte[] body;

		public TDSPacket(TDSPacketHeader header, byte[] body)
		{
			this.header = header;
			this.body = body;
		}

		/// <summary>
		/// The client asks for its session to be reset before this request runs.
		/// </summary>
		public bool IsRESETCONNECTION()
		{
			return (header.status & TDSProtocol.PACKET_STATUS_RESET_CONNECTION) != 0;
		}
	}
}
