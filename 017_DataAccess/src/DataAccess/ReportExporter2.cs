/*
 * Streams records into the inherited OutputBuffer and flushes it in batches through FlushPayload.
 * The first OnEvent writes one leading block and sets IsFinished, and each event then appends one
 * record through WriteFields. WriteClosing appends a trailing block only if at least one event
 * arrived, may set status 204, and flushes whatever is still buffered. SetResponseCode writes a
 * status only when a provider context exists and its current code is below 400.
 */
using System.Text.RegularExpressions;

namespace DataAccess
{
	internal sealed class ReportExporter2 : ProtocolHandlerBase
	{
		/// <summary>
		/// Runs once, before the first instance is created or any static member is used, so the
		/// resolver is registered before any output is written.
		/// </summary>
		static ReportExporter2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override void WriteClosing(FeedContext A_0)
		{
			// IsFinished is true only after at least one OnEvent, so an empty run gets no trailing
			// block.
			if (this.IsFinished)
			{
				this.WriteTitle();
			}
			// The 204 depends on whether the current entry has any items, not on how many records
			// were written.
			if (this.CurrentEntry == null || this.CurrentEntry.Items.Size() <= 0)
			{
				this.SetResponseCode(204);
			}
			// Flushes any records left after the last batch of 151.
			this.FlushPayload(A_0);
		}

		public override void OnEvent(FeedContext A_0, ConfigNode A_1)
		{
			// The leading block is written exactly once, on the first event.
			if (!this.IsFinished)
			{
				this.WriteFooter();
				this.IsFinished = true;
			}
			this.WriteFields(A_1);
			int num = this.RecordCount;
			this.RecordCount = num + 1;
			// The count goes from 0 to 151 before the test passes, so each flush carries 151
			// records, for example records 1 to 151 and then 152 to 302.
			if (this.RecordCount > 150)
			{
				this.FlushPayload(A_0);
				this.RecordCount = 0;
			}
		}

		protected internal void WriteFooter()
		{
			this.OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionKey), 1, 1094182706));
			this.OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeText(4, 0, 675264705), this.ActiveMode, nsoftware.IPWorks.ECertMgr.DecodeText(3, 7, 675279125), 'Ͳ', 792));
			this.OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333533788, '~'), this.ReadValueText(), MelmeTro.core.MIMEPart.DecodeText(null, 5, ')', 278984867), '̵', 863));
		}

		/// <summary>
		/// Appends one record: a header built from five joined parts, then one element per field,
		/// then a closing piece.
		/// </summary>
		protected internal void WriteFields(ConfigNode A_0)
		{
			string[] parts = new string[5];
			parts[0] = StringResolver.DecodeString(5L, null, 994163249, 7);
			parts[1] = this.DefaultLabel;
			parts[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.SQLBroker.WindowsServiceCommand), 4, 1094158634);
			parts[3] = this.ActiveMode;
			parts[4] = DaemonDataSourceFactory.ResolveName('ÿ', 0, 1485127407, typeof(ISettingsValidator));
			string header = (string)(object)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 337, 370);
			this.OutputBuffer.Append(EvdeFen.Functions.MINUTE.JoinParts<string, string, string, string>(ProtocolHandlerBase.FieldNameH, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ReNameColumnAction), 5, 1094187241), header, MelmeTro.core.ConnectionOption.DecodeString(15, 1116025318, 8), 'ʶ', 'ʪ'));
			// For a wildcard select, field names come from the node's own value list. Otherwise
			// they come from the Password property of each item in the current entry.
			if (ProtocolHandlerBase.HasWildcardSelect(this.CurrentEntry))
			{
				MelmeTro.core.j2cs.JavaVector values = (MelmeTro.core.j2cs.JavaVector)A_0.BuildValueList(ResponseParser.DecodeStringFromTable(3, 851956683, '\u0083'), false);
				for (int i = 0; i < values.Size(); i++)
				{
					string name = (string)values.Get(i);
					// Names that match this pattern are skipped and produce no output.
					if (!StringMatcher3.IsMatch<string, string>(name, DaemonDataSourceFactory.ResolveName('7', 2, 1485127395, typeof(MelmeTro.core.XmlColumnUtilities)), 'Ȝ', 'ɽ'))
					{
						string value = A_0.GetString(name);
						// A null value gets a separate one-piece form. A non-null value is written
						// between an opening piece and a closing piece that both contain the field
						// name.
						if (value == null)
						{
							this.OutputBuffer.Append(EvdeFen.Functions.MINUTE.JoinParts<string, string, string, string>(ProtocolHandlerBase.FieldNameI, nsoftware.IPWorks.ECertMgr.DecodeText(10, 8, 675264713), name, ResponseParser.DecodeStringAlternate(8, 333533763, 'x'), '͢', ';'));
						}
						else
						{
							this.OutputBuffer.Append(EvdeFen.Functions.MINUTE.JoinParts<string, string, string, string>(ProtocolHandlerBase.FieldNameI, nsoftware.IPWorks.ECertMgr.DecodeText(0, 3, 675264706), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultETEAEvents), 7, 1094168028), 'ʻ', 'ʧ'));
							// The value is appended as it is, with no further transformation here.
							this.OutputBuffer.Append(value);
							this.OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453575, 13, 4, 7L), name, MelmeTro.core.ConnectionOption.DecodeString(8, 1116025325, 3), 'ē', 377));
						}
					}
				}
			}
			else
			{
				for (int j = 0; j < this.CurrentEntry.Items.Size(); j++)
				{
					string name = ((SessionOptions)this.CurrentEntry.Items.Get(j)).Password;
					string value = A_0.GetString(name);
					if (value == null)
					{
						this.OutputBuffer.Append(EvdeFen.Functions.MINUTE.JoinParts<string, string, string, string>(ProtocolHandlerBase.FieldNameI, nsoftware.IPWorks.ECertMgr.DecodeText(12, 7, 675264710), name, ResponseParser.DecodeStringAlternate(7, 333533772, 'n'), 'Q', 'M'));
					}
					else
					{
						this.OutputBuffer.Append(EvdeFen.Functions.MINUTE.JoinParts<string, string, string, string>(ProtocolHandlerBase.FieldNameI, nsoftware.IPWorks.ECertMgr.DecodeText(3, 5, 675264708), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(ManagedStorage), 2, 1094168025), 'I', 'U'));
						this.OutputBuffer.Append(value);
						this.OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453571, 2, 0, 6L), name, MelmeTro.core.ConnectionOption.DecodeString(3, 1116025320, 6), 'ö', 156));
					}
				}
			}
			this.OutputBuffer.Append(ProtocolHandlerBase.FieldNameH + ResponseParser.DecodeStringFromTable(4, 851947787, 's'));
		}

		protected internal void WriteTitle()
		{
			this.OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453572, 26, 7, 14L), this.ActiveMode, TDS.Core.TDS_Token.DecodeCachedString(typeof(WrappedResultSet), 7, 1094168028), 'Ŀ', 341));
		}

		protected internal void SetResponseCode(int A_0)
		{
			// If the created value is not an IProviderContext, the "as" cast yields null and
			// nothing is written.
			IProviderContext context = NullFactory.CreateNullValue() as IProviderContext;
			// A code of 400 or more that is already stored is kept, so an earlier error status is
			// not replaced by the one passed in.
			if (context != null && context.GetStore().GetCode() < 400)
			{
				context.GetStore().WriteCode(A_0);
			}
		}

		internal static MatchCollection MatchAll<T0, T1>(T0 A_0, T1 A_1, short A_2, char A_3) where T0 : Regex where T1 : class
		{
			// A_1 is passed through an "as string" cast, so any non-string argument becomes null,
			// and Regex.Matches throws ArgumentNullException for null input.
			return A_0.Matches(A_1 as string);
		}

		/// <summary>
		/// Set once by the first OnEvent and never reset here.
		/// </summary>
		protected internal bool IsFinished = false;

		/// <summary>
		/// Counts the records appended since the last batch flush.
		/// </summary>
		protected internal int RecordCount = 0;
	}
}
