using Remote.Common;

namespace TDS.Core
{
	/// <summary>
	/// The session multiplexing protocol's header: SMID 0x53, flags, session id (2 bytes), total
	/// length, sequence number and window (4 bytes each), all little-endian.
	/// </summary>
	public class SMPProtocol
	{
		public const int SMP_HEADER_SIZE = 16;
		public const byte SMP_ID = 0x53;
		public const int SMP_CONTROL_FLAGS_SYN = 0x01;
		public const int SMP_CONTROL_FLAGS_ACK = 0x02;
		public const int SMP_CONTROL_FLAGS_FIN = 0x04;
		public const int SMP_CONTROL_FLAGS_DATA = 0x08;

		/// <summary>
		/// Reads the header at the start of data; the packet's data is left for the caller.
		/// </summary>
		public static SMPPacket ParseHeader(byte[] data)
		{
			SMPPacket packet = new SMPPacket();
			packet.Flags = data[1];
			packet.SID = CoreReader._2Bytes2Int_LE(data, 2);
			packet.Length = CoreReader._4Bytes2Int_LE(data, 4) & 0xFFFFFFFFL;
			packet.SeqNum = CoreReader._4Bytes2Int_LE(data, 8) & 0xFFFFFFFFL;
			packet.WndW = CoreReader._4Bytes2Int_LE(data, 12) & 0xFFFFFFFFL;
			return packet;
		}

		public static void WriteHeader(byte[] buf, int length, byte flags, short sid, int seqNum, int wndw)
		{
			buf[0] = SMP_ID;
			buf[1] = flags;
			CoreWriter.Write2Bytes_LE(buf, 2, sid);
			CoreWriter.Write4Bytes_LE(buf, 4, length);
			CoreWriter.Write4Bytes_LE(buf, 8, seqNum);
			CoreWriter.Write4Bytes_LE(buf, 12, wndw);
		}
	}
}
