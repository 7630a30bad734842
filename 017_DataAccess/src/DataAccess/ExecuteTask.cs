using MelmeTro.core;
using Remote.Common;

namespace DataAccess
{
	/// <summary>
	/// A MySQL result set reply: the column count, the column definitions and end of data, one
	/// packet a row (binary rows when the cursor is flagged so, text rows otherwise), and end of
	/// data; the cursor is closed once sent. The length sent is the ack id.
	/// </summary>
	internal sealed class ExecuteTask : IAckReader
	{
		private readonly SessionConnectorBase session;
		private readonly ResultSetCursor cursor;
		private readonly bool moreResults;
		private long length = -1;

		public ExecuteTask(IDaemonLogger logger, SessionConnectorBase session, ResultSetCursor cursor, bool moreResults)
		{
			this.session = session;
			this.cursor = cursor;
			this.moreResults = moreResults;
		}

		public void Acknowledge()
		{
			System.Text.Encoding encoding = session.ResolveClientEncoding();
			BytesWriter result = new BytesWriter();
			BytesWriter packet = new BytesWriter();
			try
			{
				byte sequence = session.ReadStatusCode();
				int count = cursor.GetColumnCount();
				result.WriteBytes(PacketSerializer.WriteLongDataPacket(packet, sequence++, count, null));
				packet.Reset();
				ColumnDefinition[] columns = new ColumnDefinition[count];
				for (int index = 0; index < count; index++)
				{
					columns[index] = cursor.GetColumn(index);
				}
				result.WriteBytes(PacketSerializer.BuildBatchPackets(sequence, new ColumnList2(columns), false, encoding, session.GetCharsetId()));
				// The definitions and their end of data took one sequence number each.
				sequence = (byte)(sequence + count + 1);
				while (cursor.Advance())
				{
					PacketSerializer.WriteNullBitmapRow(packet, cursor, -1, encoding);
					result.WriteBytes(PacketSerializer.WrapPacketWithHeader(packet, sequence++));
					packet.Reset();
				}
				result.WriteBytes(PacketSerializer.BuildStatementHeader(packet, sequence, 0, 0, moreResults));
				byte[] packets = result.GetBytes();
				session.GetSession().Process(packets, 0, packets.Length);
				length = packets.Length;
			}
			finally
			{
				cursor.Close();
			}
		}

		public long GetAckId()
		{
			return length;
		}
	}
}
