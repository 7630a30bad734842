/*
 * Commits the batch of the RecordEntry stored under the int id in the first parameter, writing
 * into the writer given at construction, and then resets that session slot. An id with no
 * RecordEntry is reported to the writer and returns before any reset. A commit failure is
 * reported, but the reset still runs.
 */
using System;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class DateOffsetCommand : TdsCommandHandler
	{
		private XorMaskHelper.MaskState replyState = new XorMaskHelper.MaskState();

		public DateOffsetCommand(IDaemonHost host, TdsPacketWriter writer, IDaemonLogger logger)
			: base(host, 9, logger)
		{
			replyState.state = writer;
		}

		static DateOffsetCommand()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			RecordEntry entry = Session.GetSessionB((int)parameters[0].Value) as RecordEntry;
			if (entry == null)
			{
				ExecuteAndReport(MelmeTro.core.Utilities.FormatString(TDSErrors.ERR_NO_PREPARED_STATEMENT, new string[1] { SubExpressionWrapper.ToText<object>(parameters[0].Value, '˸', 699) }), Session, replyState.state);
				return replyState.state;
			}
			try
			{
				entry.QueryHandler.CommitBatch(replyState.state);
			}
			catch (Exception ex)
			{
				ReportError(ex, Session, replyState.state);
			}
			Session.ResetSession((int)parameters[0].Value);
			return replyState.state;
		}

		internal static DateTime AddOffset(ref DateTime value, double amount, int key, char salt)
		{
			// The XOR result minus 88 picks the unit: 88 adds days, 89 adds minutes, and any other
			// value yields default(DateTime) rather than value with an offset.
			switch ((key ^ salt) - 88)
			{
			case 0:
				return value.AddDays(amount);
			case 1:
				return value.AddMinutes(amount);
			default:
				return default(DateTime);
			}
		}

		internal sealed class ExecutionState
		{
			internal ItemList context;

			internal int index;

			internal string label;

			internal ExecutionState()
			{
			}
		}
	}
}
