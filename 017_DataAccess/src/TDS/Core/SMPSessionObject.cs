using System.Collections.Generic;

namespace TDS.Core
{
	/// <summary>
	/// One multiplexed session of a connection: the sequence numbers and windows of both
	/// directions, its closing state, and the data held back while the peer's window is full.
	/// </summary>
	public class SMPSessionObject
	{
		public int SID;
		public int SeqNumForSend;
		public int HighWaterForSend;
		public int SeqNumForRecv;
		public int HighWaterForRecv;
		public int LastHighWaterForRecv;
		public List<byte[]> SendPacketQueue;
		private SmpSessionState state;

		public void Initialize()
		{
			SeqNumForSend = 0;
			HighWaterForSend = 0;
			SeqNumForRecv = 0;
			HighWaterForRecv = 0;
			LastHighWaterForRecv = 0;
			SendPacketQueue = new List<byte[]>();
			state = SmpSessionState.SESSION_ESTABLISHED;
		}

		public SmpSessionState GetSessionState()
		{
			return state;
		}

		public void SetSessionState(SmpSessionState value)
		{
			state = value;
		}

		public override string ToString()
		{
			return "SID " + SID + ", send " + SeqNumForSend + "/" + HighWaterForSend + ", receive " + SeqNumForRecv + "/" + HighWaterForRecv + ", " + state;
		}
	}
}
