using MySQL.Core;

namespace DataAccess
{
	/// <summary>
	/// A MySQL error reply to the session's current command: the ERR packet with the next
	/// sequence number, in the client's charset, sent through the session's packet processor.
	/// </summary>
	internal sealed class ErrorResponseTask : IAckReader
	{
		private readonly SessionConnectorBase session;
		private readonly MySqlError error;
		private long length = -1;

		public ErrorResponseTask(SessionConnectorBase session, MySqlError error)
		{
			this.session = session;
			this.error = error;
		}

		public void Acknowledge()
		{
			byte[] packet = PacketSerializer.BuildErrorPacket(session.ReadStatusCode(), error, session.ResolveClientEncoding());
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
