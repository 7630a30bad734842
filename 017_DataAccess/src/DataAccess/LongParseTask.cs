namespace DataAccess
{
	/// <summary>
	/// A MySQL end-of-data (EOF) reply to the session's current command, with the warning count
	/// and status the range gives (start and end).
	/// </summary>
	internal sealed partial class LongParseTask : IAckReader
	{
		private readonly RangeInfo range;
		private readonly SessionConnectorBase session;
		private long length = -1;

		public LongParseTask(RangeInfo range, SessionConnectorBase session)
		{
			this.range = range;
			this.session = session;
		}

		public void Acknowledge()
		{
			byte[] packet = PacketSerializer.BuildStatementHeader(new Remote.Common.BytesWriter(), session.ReadStatusCode(), range.GetStart(), range.GetEnd(), false);
			session.GetSession().Process(packet, 0, packet.Length);
			length = packet.Length;
		}

		public long GetAckId()
		{
			return length;
		}
	}
}
