/*
 * Looks up the RecordEntry stored under the int id in the first parameter and has its query
 * handler write a row result into the writer held in RequestMessage. A missing entry or a thrown
 * exception is reported to that writer, which is returned on every path.
 */
using System;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ForwardingCommand : TdsCommandHandler
	{
		public ForwardingCommand(IDaemonHost host, TdsPacketWriter writer, IDaemonLogger logger)
			: base(host, 7, logger)
		{
			RequestMessage = writer;
		}

		static ForwardingCommand()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			RecordEntry entry = Session.GetSessionB((int)parameters[0].Value) as RecordEntry;
			if (entry == null)
			{
				ExecuteAndReport(MelmeTro.core.Utilities.FormatString(TDSErrors.ERR_NO_PREPARED_STATEMENT, new string[1] { SubExpressionWrapper.ToText<object>(parameters[0].Value, 'Ƚ', 638) }), Session, RequestMessage);
				return RequestMessage;
			}
			try
			{
				entry.QueryHandler.WriteRowResult(parameters, RequestMessage);
			}
			catch (Exception ex)
			{
				ReportError(ex, Session, RequestMessage);
			}
			return RequestMessage;
		}
	}
}
