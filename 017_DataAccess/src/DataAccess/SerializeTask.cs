namespace DataAccess
{
	/// <summary>
	/// The MySQL reply to a field list: one definition packet per column, then end of data, in
	/// the client's charset.
	/// </summary>
	internal sealed class SerializeTask : IAckReader
	{
		private readonly SessionConnectorBase session;
		private readonly ColumnList2 columns;
		private long length = -1;

		public SerializeTask(SessionConnectorBase session, ColumnList2 columns)
		{
			this.session = session;
			this.columns = columns;
		}

		public void Acknowledge()
		{
			byte[] packets = PacketSerializer.BuildBatchPackets(session.ReadStatusCode(), columns, false, session.ResolveClientEncoding(), session.GetCharsetId());
			session.GetSession().Process(packets, 0, packets.Length);
			length = packets.Length;
		}

		public long GetAckId()
		{
			return length;
		}
	}
}
