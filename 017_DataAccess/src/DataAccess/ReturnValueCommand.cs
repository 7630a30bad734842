/*
 * Runs a query for a command: it takes a new statement id from the session, puts it in the first
 * parameter, writes the query response into the reply, and on success keeps the handler in the
 * session under that id.
 */
using System;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class ReturnValueCommand : TdsCommandHandler
	{
		public ReturnValueCommand(IDaemonHost host, TdsPacketWriter writer, IDaemonLogger logger)
			: base(host, 2, logger)
		{
			ReplyMessage = writer;
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			int statementId = ((CommandContext2)Session).NextId();
			// Needs at least one parameter; an empty array throws here, before the try block.
			parameters[0].Value = statementId;
			TdsQueryHandler handler = new TdsQueryHandler(Session);
			try
			{
				handler.ExecuteQueryResponse(parameters, ReplyMessage);
			}
			catch (Exception ex)
			{
				ReportError(ex, Session, ReplyMessage);
				// On failure the id stays used up but no entry is stored for it.
				return ReplyMessage;
			}
			RecordEntry entry = new RecordEntry();
			entry.QueryHandler = handler;
			Session.SetSessionB(statementId, entry);
			return ReplyMessage;
		}
	}
}
