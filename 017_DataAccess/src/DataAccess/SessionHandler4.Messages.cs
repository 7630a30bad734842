/*
 * Reads the current profile element's attributes, matches its kind case-insensitively against the
 * ႷႭ table and, for kind 4, reports an error and may stop there. Each child element is then
 * visited in turn and sorted into text fields, a subtree, the comment, the catalog, an output
 * reply, or a buffer of unmatched subtrees. The collected values are passed to OnMessageIn between
 * a QueryParser3.Release call on SyncRoot and a Monitor.Exit on it in a finally block. Suffix,
 * Comment and Catalog are reset after the handler returns.
 */
using System;

namespace DataAccess
{
	internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents
	{
		private void ProcessIncomingMessage()
		{
			string sSource = state.Profile.GetAttribute(DaemonDataSourceFactory.ResolveName('g', 8, 1485114080, typeof(MelmeTro.core.SpParameterCollection)));
			string sReference = state.Profile.GetAttribute(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEDNSEvents), 8, 1094186544));
			string sTarget = state.Profile.GetAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675257945));
			string sKind = state.Profile.GetAttribute(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.QueryResultSet), 8, 1094170415));
			// Stays 0 when no table entry matches; the first matching index wins.
			int intCurrentKind = 0;
			for (int intKindCheck = 0; intKindCheck < ႷႭ.Length; intKindCheck++)
			{
				if (StringDecoder.EqualsIgnoreCase(sKind, ႷႭ[intKindCheck]))
				{
					intCurrentKind = intKindCheck;
					break;
				}
			}
			if (intCurrentKind == 4)
			{
				state.Profile.SetPath(DaemonDataSourceFactory.ResolveName('Î', 2, 1485127263, typeof(nsoftware.IPWorksSSH.IESFTPServerEvents)));
				// If Evaluate throws FormatException, the catch leaves this at 700, so 700 is the
				// code FireError reports.
				int intErrorCode = 700;
				try
				{
					intErrorCode = execmodel.ExistsExecutor.Evaluate<string>(state.Profile.GetAttribute(DaemonDataSourceFactory.ResolveName('[', 5, 1485127309, typeof(TripleDesDecryptor))), 'Ϥ', 'ϑ');
				}
				catch (FormatException)
				{
				}
				// FireError runs before the continue check, so the error is raised even when the
				// method then returns.
				FireError(intErrorCode, state.Profile.GetText());
				string sErrorKey = SqlExpression2.JoinStrings<object, object, object>(nsoftware.IPWorks.ECertMgr.DecodeString(5, 7, 675265677), intErrorCode, nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675265678), 362, 381);
				// Processing goes on past an error only when the joined key is positive and also
				// appears in state.Password. If either check fails, the method returns.
				if (execmodel.ExistsExecutor.Evaluate<string>(sErrorKey, '\u0084', '°') <= 0 || IndexEncoder.IndexOfSequence<string, string>(state.Password, sErrorKey, 860, 835) < 0)
				{
					return;
				}
			}
			// These are the defaults; a matching child overwrites them, and if an element name
			// repeats, the last child wins.
			string sText1 = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ç');
			string sText2 = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0095');
			string sText3 = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ì');
			string sSubtree = ResponseParser.DecodeStringAlternate(7, 333513045, 'y');
			TextBuffer sbOther = new TextBuffer();
			int intChildCount = state.Profile.GetChildren().GetCount();
			// Children are addressed 1-based and the bound is inclusive, so with 3 children
			// SetPath is given paths built from 1, 2 and 3.
			for (int intChild = 1; intChild <= intChildCount; intChild++)
			{
				state.Profile.SetPath(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.ConnectionOption.DecodeString(5, 1116072351, 8), intChild, StringResolver.DecodeString(12L, null, 994157583, 2), 538, 525));
				string sElement = state.Profile.GetElementName();
				if (StringDecoder.EqualsIgnoreCase(sElement, StringResolver.DecodeString(7L, null, 994171249, 6)))
				{
					sText1 = state.Profile.GetElementText();
				}
				else if (StringDecoder.EqualsIgnoreCase(sElement, ResponseParser.DecodeStringAlternate(1, 333562650, 'P')))
				{
					sText2 = state.Profile.GetElementText();
				}
				else if (StringDecoder.EqualsIgnoreCase(sElement, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlOffsetFetch), 7, 1094182807)))
				{
					sSubtree = state.Profile.GetSubtree();
				}
				else if (StringDecoder.EqualsIgnoreCase(sElement, ReturnValueCommand.DecodeTableEntry(1079324752, 11, 3, 12L)))
				{
					sText3 = state.Profile.GetElementText();
				}
				else if (IsEnabled && this.MatchesValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ReversedIntOperand), 1, 1094150168), DaemonDataSourceFactory.ResolveName('é', 2, 1485154163, typeof(MetadataValueFormula))))
				{
					// This branch and the reply branch below run only when IsEnabled; otherwise
					// the element goes on to the later checks and can end up in sbOther.
					state.Comment = state.Profile.GetAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675257949));
				}
				else if (IsEnabled && this.MatchesValue(MelmeTro.core.ConnectionOption.DecodeString(13, 1116072350, 6), DaemonDataSourceFactory.ResolveName('À', 6, 1485154167, typeof(ConnectionContext))))
				{
					string[] p =
					{
						ResponseParser.DecodeStringAlternate(1, 333562625, 'W'),
						sReference,
						nsoftware.IPWorks.ECertMgr.DecodeString(3, 5, 675235524),
						sSource,
						nsoftware.IPWorks.ECertMgr.DecodeString(7, 3, 675234303),
						this.GenerateMessageId(),
						ReturnValueCommand.DecodeTableEntry(1079315072, 5, 8, 7L),
						sTarget,
						MelmeTro.core.MIMEPart.DecodeString(null, 1, '\0', 278949812)
					};
					// The nine parts are joined in array order, embedding sReference, sSource and
					// sTarget read before the loop and a newly generated message id.
					this.WriteOutput(nsoftware.IPWorksSSH.ESExec.ConcatStrings(p, 307, 272));
				}
				else if (this.MatchesValue(ReturnValueCommand.DecodeTableEntry(1079315155, 16, 6, 2L), MelmeTro.core.ConnectionOption.DecodeString(7, 1116072330, 4)))
				{
					// Unlike the two branches above, this one does not check IsEnabled.
					state.Catalog = state.Profile.GetAttribute(MelmeTro.core.ConnectionOption.DecodeString(14, 1116072383, 0));
				}
				else
				{
					// Unmatched subtrees are appended in child order and reach OnMessageIn as its
					// last argument.
					sbOther.Append(state.Profile.GetSubtree());
				}
			}
			object tmpObject = SyncRoot;
			QueryParser3.Release<object>(tmpObject, 76, 104);
			try
			{
				// Suffix is set only around the handler call; if OnMessageIn throws, the resets
				// below are skipped but the finally block still runs.
				Suffix = base.DecodedText;
				OnMessageIn(sTarget, sSource, intCurrentKind, sText1, sText2, sText3, sSubtree, sbOther.ToText());
				Suffix = ResponseParser.DecodeStringAlternate(5, 333513047, 'þ');
				state.Comment = ResponseParser.DecodeStringAlternate(1, 333513043, 'E');
				state.Catalog = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0082');
			}
			finally
			{
				// Runs in finally so SyncRoot's monitor is exited even when OnMessageIn throws.
				System.Threading.Monitor.Exit(tmpObject);
			}
		}
	}
}
