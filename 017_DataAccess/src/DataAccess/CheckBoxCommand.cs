/*
 * Looks up the RecordEntry stored in the session under the int id in the first parameter, and has
 * its query handler build batch statements into the constructor's writer. A missing entry or a
 * thrown exception is written to that writer as an error, and the writer is returned on every
 * path.
 */
using System;
using System.Windows.Forms;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class CheckBoxCommand : TdsCommandHandler
	{
		private XorMaskHelper.MaskState replyState = new XorMaskHelper.MaskState();

		public CheckBoxCommand(IDaemonHost host, TdsPacketWriter writer, IDaemonLogger logger)
			: base(host, 1, logger)
		{
			replyState.state = writer;
		}

		static CheckBoxCommand()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			RecordEntry entry = Session.GetSessionB((int)parameters[0].Value) as RecordEntry;
			if (entry == null)
			{
				ExecuteAndReport(MelmeTro.core.Utilities.FormatString(TDSErrors.ERR_NO_PREPARED_STATEMENT, new string[1] { SubExpressionWrapper.ToText<object>(parameters[0].Value, 'Ȼ', 632) }), Session, replyState.state);
				return replyState.state;
			}
			try
			{
				entry.QueryHandler.BuildBatchStatements(parameters, replyState.state);
			}
			catch (Exception ex)
			{
				ReportError(ex, Session, replyState.state);
			}
			return replyState.state;
		}

		internal static void SetChecked<T0>(T0 checkBox, bool isChecked, char key, char salt) where T0 : CheckBox
		{
			// Checked changes only when key XOR salt is 101; any other pair leaves the box as it
			// is.
			if ((key ^ salt) == 101)
			{
				checkBox.Checked = isChecked;
			}
		}
	}
}
