using System;
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	/// <summary>
	/// A client's server-side cursor, kept in its RecordEntry under the id sp_cursoropen hands out:
	/// open runs the statement on its data source and keeps the result, fetch sends the next rows
	/// of it, close closes it. Written from the cursor commands that call it and the prepared
	/// statement commands beside them (BatchQueryCommand, ExecuteStatementCommand); the result is
	/// read forward only, so a fetch sends the next rows whatever its fetch type.
	/// </summary>
	internal sealed class TdsQueryHandler
	{
		private readonly IDaemonHost session;

		private readonly Dialect dialect = new TermReaderDialect();

		private TDSGeneralResult result;

		public TdsQueryHandler(IDaemonHost session)
		{
			this.session = session;
		}

		/// <summary>
		/// sp_cursoropen: parameter 0 is the cursor id (output), parameter 1 the statement. The
		/// reply is the result's columns, then the id as a return value.
		/// </summary>
		public void ExecuteQueryResponse(TDS_ParameterData[] parameters, TdsPacketWriter writer)
		{
			SqlParser parser = SqlParser.Parse((string)parameters[1].Value, dialect);
			string sourceName = session.Describe(parser, false);
			DaemonDataSource source = session.GetDataSource(sourceName);
			if (source == null)
			{
				throw new TDSProtocolException(20, Remote.Common.RemoteExceptions.LocalizedMessage(ConnectionOption.DecodeString(12, 1116058497, 8), new object[] { sourceName }));
			}
			SqlTable table = parser.GetStatement().GetTable();
			result = new TDSGeneralResult(table, source.ExecuteQuery(parser, null, 0), session.GetUptime());
			writer.WriteColumnInfo(session.GetUptime(), session.GetCollation(), TDSTableNameHelper.GetParts(table), result.GetColumns());
			writer.WriteDoneInProc(session.GetUptime(), 17, 193, 0L);
			writer.WriteReturnStatus(0);
			writer.WriteReturnValue(session.GetUptime(), 0, parameters[0].ParamName, 1, 0, 0, parameters[0].TypeInfo, parameters[0].Value);
			writer.WriteDoneProc(session.GetUptime(), 0, 224, 0L);
		}

		/// <summary>
		/// sp_cursorfetch: parameter 3, when given, is the number of rows to send (else 20, the
		/// procedure's default).
		/// </summary>
		public void WriteRowResult(TDS_ParameterData[] parameters, TdsPacketWriter writer)
		{
			int rows = parameters.Length > 3 && parameters[3].Value != null ? Convert.ToInt32(parameters[3].Value) : 20;
			writer.HandleResult(new FetchResult(result, rows));
		}

		/// <summary>
		/// sp_cursoroption: the cursor keeps no options, so the call is answered with success.
		/// </summary>
		public void Execute(TDS_ParameterData[] parameters, TdsPacketWriter writer)
		{
			writer.WriteReturnStatus(0);
			writer.WriteDoneProc(session.GetUptime(), 0, 224, 0L);
		}

		/// <summary>
		/// sp_cursor (an update or delete at a fetched row) is not served by a forward-only result;
		/// the error names the procedure, as NotSupportedRpc's does.
		/// </summary>
		public void BuildBatchStatements(TDS_ParameterData[] parameters, TdsPacketWriter writer)
		{
			throw new TDSProtocolException(20, TDSErrors.GetErrNoSupport(TDS_RPCBatch.GetProcName(1)));
		}

		/// <summary>
		/// sp_cursorclose.
		/// </summary>
		public void CommitBatch(TdsPacketWriter writer)
		{
			if (result != null)
			{
				result.Close();
			}
			writer.WriteReturnStatus(0);
			writer.WriteDoneProc(session.GetUptime(), 0, 224, 0L);
		}

		/// <summary>
		/// The next rows of the cursor's result, at most the fetch's count.
		/// </summary>
		private sealed class FetchResult : ITDSResult
		{
			private readonly ITDSResult inner;

			private int remaining;

			public FetchResult(ITDSResult inner, int rows)
			{
				this.inner = inner;
				this.remaining = rows;
			}

			public bool MoveNext()
			{
				return remaining-- > 0 && inner.MoveNext();
			}

			public object GetValue(int index)
			{
				return inner.GetValue(index);
			}

			public SqlTable GetTableName()
			{
				return inner.GetTableName();
			}

			public TDSFieldInfo[] GetColumns()
			{
				return inner.GetColumns();
			}

			// The cursor stays open until sp_cursorclose.
			public void Close()
			{
			}
		}
	}
}
