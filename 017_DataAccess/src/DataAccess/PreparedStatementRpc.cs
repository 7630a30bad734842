/*
 * Runs an RPC that executes a previously prepared statement, found in the session by the first
 * parameter's value, and writes the results or any error into the writer supplied at construction.
 */
using System;
using MelmeTro;  
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class PreparedStatementRpc: TdsCommandHandler
	{
		private TdsPacketWriter writer;
		public PreparedStatementRpc(IDaemonHost rClient, TdsPacketWriter clt, IDaemonLogger logger): base (rClient, System.Convert.ToInt16(8), logger)
		{
			writer = clt;
        }

		static PreparedStatementRpc()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] pd)
		{
			// pd must be non-empty and its first value a boxed int, or this lookup throws before
			// any error is written.
			RecordEntry tmpcmd = Session.GetSessionB((int)pd[0].Value) as RecordEntry;
			// An unknown handle, or one that is not a RecordEntry, is written to the writer as an
			// error instead of being thrown.
			if (tmpcmd == null)
			{
				ExecuteAndReport(Utilities.FormatString(TDSErrors.ERR_NO_PREPARED_STATEMENT, new string[] { SubExpressionWrapper.ToText<object>(pd[0].Value, '¥', 230) }), Session, writer);
				return writer;
			}

			// Execution failures also go to the writer, so every path returns it.
			try
			{
                tmpcmd.QueryHandler.Execute(pd, writer);
            }
			catch (Exception ex)
			{
                ReportError(ex, Session, writer);
			}
			return writer;
		}

		internal sealed class RpcOptions
		{
			internal string Name;
			internal bool IsEnabled;
			internal bool IsCached;

			internal RpcOptions()
			{
			}
		}
	}
}
