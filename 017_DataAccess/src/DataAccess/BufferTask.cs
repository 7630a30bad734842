namespace DataAccess
{
	/// <summary>
	/// The MySQL reply to a statement prepare: the statement id with its column and parameter
	/// counts, then the parameter and column definitions, in the client's charset.
	/// </summary>
	internal sealed class BufferTask : IAckReader
	{
		private readonly SessionConnectorBase session;
		private readonly ItemCollection items;
		private long length = -1;

		public BufferTask(SessionConnectorBase session, ItemCollection items)
		{
			this.session = session;
			this.items = items;
		}

		public void Acknowledge()
		{
			byte[] packets = PacketSerializer.BuildExecutePacket(session.ReadStatusCode(), items, false, session.ResolveClientEncoding(), session.GetCharsetId());
			session.GetSession().Process(packets, 0, packets.Length);
			length = packets.Length;
		}

		public long GetAckId()
		{
			return length;
		}
	}
}
