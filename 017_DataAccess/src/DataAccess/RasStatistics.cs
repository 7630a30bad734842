using System.Runtime.InteropServices;

namespace DataAccess
{
	/// <summary>
	/// The native RAS_STATS structure that RasGetConnectionStatistics fills (HandlerKeys): the
	/// structure's size, then the link's byte, frame and error counters, the compression ratios,
	/// the speed and the connection time, each a DWORD.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct RasStatistics
	{
		public int Size;
		public int BytesSent;
		public int BytesReceived;
		public int FramesSent;
		public int FramesReceived;
		public int CrcErrors;
		public int TimeoutErrors;
		public int AlignmentErrors;
		public int HardwareOverrunErrors;
		public int FramingErrors;
		public int BufferOverrunErrors;
		public int CompressionRatioIn;
		public int CompressionRatioOut;
		public int Bps;
		public int ConnectDuration;
	}
}
