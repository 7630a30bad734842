namespace DataAccess
{
	/// <summary>
	/// A MySQL OK reply to the session's current command: affected rows, last insert id, warnings
	/// and info text as the result gives them, with the next sequence number, in the client's
	/// charset, sent through the session's packet processor.
	/// </summary>
	internal sealed class StreamWriteTask : IAckReader
	{
		private readonly SessionConnectorBase session;
		private readonly LabelValue result;
		private readonly bool moreResults;
		private long length = -1;

		public StreamWriteTask(SessionConnectorBase session, LabelValue result, bool moreResults)
		{
			this.session = session;
			this.result = result;
			this.moreResults = moreResults;
		}

		public void Acknowledge()
		{
			byte[] packet = PacketSerializer.BuildStmtExecutePacket(session.ReadStatusCode(), result.GetFirstValue(), result.GetSecondValue(), result.GetThirdValue(), result.GetText(), moreResults, session.ResolveClientEncoding());
			session.GetSession().Process(packet, 0, packet.Length);
			length = packet.Length;
		}

		/// <summary>
		/// The length sent, -1 before Acknowledge.
		/// </summary>
		public long GetAckId()
		{
			return length;
		}
	}
}
