namespace TDS.Core
{
	/// <summary>
	/// One packet of the session multiplexing protocol (MARS): its 16-byte header and the data that
	/// follows it.
	/// </summary>
	public class SMPPacket
	{
		public byte Flags;
		public int SID;
		public long Length;
		public long SeqNum;
		public long WndW;
		public byte[] data;

		public bool IsSyn()
		{
			return (Flags & SMPProtocol.SMP_CONTROL_FLAGS_SYN) != 0;
		}

		public bool IsAck()
		{
			return (Flags & SMPProtocol.SMP_CONTROL_FLAGS_ACK) != 0;
		}

		public bool IsFin()
		{
			return (Flags & SMPProtocol.SMP_CONTROL_FLAGS_FIN) != 0;
		}

		public bool IsData()
		{
			return (Flags & SMPProtocol.SMP_CONTROL_FLAGS_DATA) != 0;
		}

		public override string ToString()
		{
			return "SID " + SID + ", flags " + Flags + ", length " + Length + ", seq " + SeqNum + ", window " + WndW;
		}
	}
}
