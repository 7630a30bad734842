using TDS.Core;

namespace DataAccess
{
	/// <summary>
	/// The tabular reply to a statement or procedure: a result's column metadata and rows, the
	/// DONE of a statement, and the tokens the commands add (errors, return values, procedure
	/// ends), sent in packets of the session's size when SendPacket is called.
	/// </summary>
	internal sealed partial class ResultSetResponse : TdsPacketWriter
	{
		private readonly IDaemonHost host;
		private long rowCount;
		private bool resultOpen;

		public ResultSetResponse(int size, short spid, MelmeTro.core.ISocketWriter writer, IDaemonHost host)
			: base(size, TDSProtocol.PACKET_TYPE_TABULAR_RESULT, spid, writer)
		{
			this.host = host;
		}

		/// <summary>
		/// A result that nothing followed is ended with the DONE of a SELECT and its row count;
		/// then the reply goes out, its last packet marked end of message.
		/// </summary>
		public override void SendPacket()
		{
			if (resultOpen && TdsWriter.GetLength() == 0)
			{
				BeginPacket(TDSProtocol.DONE_COUNT, 0xC1, rowCount);
			}
			resultOpen = false;
			FinishPacket();
		}

		/// <summary>
		/// The DONE token of a statement: status, current command and row count.
		/// </summary>
		public override void BeginPacket(short status, short curCmd, long count)
		{
			TdsWriter.Reset();
			TDSProtocol.WriteDONE(TdsWriter, host.GetUptime(), status, curCmd, count);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
			resultOpen = false;
		}

		/// <summary>
		/// COLMETADATA and a ROW token per row. The writer's buffer is left empty, so SendPacket
		/// can tell that no token followed the rows.
		/// </summary>
		public override void HandleResult(MelmeTro.core.ITDSResult result)
		{
			MelmeTro.core.TDSFieldInfo[] fields = result.GetColumns();
			EvdeFen.Sql.SqlTable table = result.GetTableName();
			TDS_COLLATION collation = host.GetCollation();
			WriteColumnInfo(host.GetUptime(), collation, table == null ? null : TDSTableNameHelper.GetParts(table), fields);
			rowCount = 0;
			while (result.MoveNext())
			{
				TdsWriter.Reset();
				TdsWriter.Write1Byte(TDSProtocol.PACKET_DATA_TOKEN_ROW);
				for (int index = 0; index < fields.Length; index++)
				{
					TDS_TYPE_INFO info = new TDS_TYPE_INFO(fields[index].TDSType, fields[index].ColumnSize & 0xFFFF);
					info.Precision = (byte)fields[index].Precision;
					info.Scale = (byte)fields[index].Scale;
					info.Collation = collation;
					TDSProtocol.WriteTYPE_VARBYTE(TdsWriter, info, result.GetValue(index));
				}
				byte[] row = TdsWriter.GetBytes();
				WriteData(row, 0, row.Length);
				rowCount++;
			}
			TdsWriter.Reset();
			resultOpen = true;
		}

		/// <summary>
		/// The rows of the last result.
		/// </summary>
		public override long GetMessageLength()
		{
			return rowCount;
		}
	}
}
