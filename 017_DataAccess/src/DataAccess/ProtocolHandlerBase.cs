/*
 * Builds protocol replies for a feed request by accumulating text in OutputBuffer and then writing
 * it as ASCII bytes to a stream. Prepare runs first: it calls ReadPayload to turn request options
 * into the numeric level CurrentValue and the TargetName, then fills entries of the FeedContext
 * and picks CurrentEntry. Most later output depends on that level: the getter methods and
 * ReportFailure branch on it against the Threshold constants. WriteError may adjust a status code,
 * then calls ReportFailure, which appends an error body through the AppendField/WriteFieldTo chain
 * and ends with FlushPayload, which writes the buffer and clears it.
 */
using System;
using System.Text;
using DataAccess;

namespace DataAccess
{
	internal abstract partial class ProtocolHandlerBase : IOperationListener, IEventSink
	{
		/// <summary>
		/// Levels that CurrentValue is compared against; ThresholdTwo and ThresholdFour are used
		/// the same way but are not assigned in this class body.
		/// </summary>
		public static double ThresholdOne;
		public static double ThresholdThree;
		protected internal static string ReplyPrefixA;
		protected internal static string ReplyPrefixB;
		protected internal static string ReplyPrefixC;
		protected internal static string ReplyPrefixD;
		protected internal static string ReplySuffixA;
		protected internal static string ReplySuffixB;
		protected internal static string CommandVerbA;
		protected internal static string CommandVerbB;
		protected internal static string CommandVerbC;
		protected internal static string CommandVerbD;
		protected internal static string FieldNameA;
		protected internal static string FieldNameB;
		protected internal static string FieldNameC;
		protected internal static string FieldNameD;
		protected internal static string FieldNameE;
		protected internal static string FieldNameF;
		protected internal static string FieldNameG;
		protected internal static string FieldNameH;
		protected internal static string FieldNameI;
		protected internal static string FieldNameJ;
		protected internal static string FieldNameK;
		protected internal static string FieldNameL;
		/// <summary>
		/// Tick count of the Unix epoch (100-nanosecond units), subtracted in FormatDateValue to
		/// get milliseconds since the epoch.
		/// </summary>
		private static long UnixEpochTicks;

		/// <summary>
		/// Preferred output stream; FlushPayload falls back to the context's InputStream when this
		/// is not a CoreStream, which includes while it is still null.
		/// </summary>
		public MelmeTro.core.j2cs.CoreStream TransportStream = null;
		/// <summary>
		/// Starts at the highest level and keeps it unless ReadPayload finds a version option in
		/// the request.
		/// </summary>
		protected internal double CurrentValue = ThresholdFour;
		protected internal string TargetName = ResponseParser.DecodeStringAlternate(6, 333513044, 'î');
		/// <summary>
		/// Shared reply text; ReportFailure and WriteFieldTo append to it, and FlushPayload empties
		/// it after a successful write.
		/// </summary>
		protected internal MelmeTro.core.j2cs.ByteBuffer OutputBuffer = new MelmeTro.core.j2cs.ByteBuffer();
		protected internal bool IsCompleted = false;
		/// <summary>
		/// Chosen by WriteError: true gives status 500, false gives 400, before any override from
		/// the request.
		/// </summary>
		protected internal bool ShouldRetry = false;
		protected internal string DefaultLabel = nsoftware.IPWorks.ECertMgr.DecodeString(8, 0, 675280623);
		protected internal string ActiveMode = ResponseParser.DecodeStringAlternate(3, 333513041, '§');
		protected internal QueryBuilder CurrentEntry = null;
		/// <summary>
		/// Date format pattern passed by WriteFieldTo to FormatDateValue through GetIdentity;
		/// Prepare replaces it with a non-empty request value and also writes it into an entry.
		/// </summary>
		private string IdentityText = MelmeTro.core.ConnectionOption.DecodeString(9, 1116039243, 7);

		static ProtocolHandlerBase()
		{
			// Called before any string field is assigned, so every later decode in this
			// constructor runs after this registration.
			QueryNormalizer2.RegisterResourceResolver();
			ThresholdOne = 1d;
			ThresholdThree = 3d;
			ReplyPrefixA = ResponseParser.DecodeStringAlternate(1, 333534006, 'A');
			ReplyPrefixB = ResponseParser.DecodeStringAlternate(6, 333533990, 'å');
			ReplyPrefixC = ResponseParser.DecodeStringAlternate(3, 333534160, '6');
			ReplyPrefixD = ResponseParser.DecodeStringAlternate(5, 333534170, 'ø');
			ReplySuffixA = ResponseParser.DecodeStringAlternate(0, 333534153, '\u008A');
			ReplySuffixB = ResponseParser.DecodeStringAlternate(1, 333534203, '\u009A');
			CommandVerbA = ResponseParser.DecodeStringAlternate(5, 333534177, '\u0082');
			CommandVerbB = ResponseParser.DecodeStringAlternate(7, 333534102, '±');
			CommandVerbC = ReturnValueCommand.DecodeTableEntry(1079448894, 16, 7, 8L);
			CommandVerbD = ResponseParser.DecodeStringAlternate(8, 333534100, '\u001A');
			FieldNameA = ResponseParser.DecodeStringAlternate(3, 333532461, 'ÿ');
			FieldNameB = ResponseParser.DecodeStringAlternate(8, 333534085, 'ñ');
			FieldNameC = ResponseParser.DecodeStringAlternate(4, 333534129, 't');
			FieldNameD = ResponseParser.DecodeStringAlternate(3, 333534112, '\u0003');
			FieldNameE = ResponseParser.DecodeStringAlternate(7, 333534127, '\u001A');
			FieldNameF = ResponseParser.DecodeStringAlternate(0, 333533782, 't');
			FieldNameG = TDS.Core.TDS_Token.DecodeCachedString(typeof(ICounterSource), 1, 1094181163);
			FieldNameH = ResponseParser.DecodeStringAlternate(4, 333518264, 'ç');
			// FieldNameI to FieldNameK are each built from the previous field and FieldNameH, and
			// FieldNameL appends FieldNameH to FieldNameK, so their order here matters.
			FieldNameI = QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameH, FieldNameH, 828, 810);
			FieldNameJ = QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameI, FieldNameH, 182, 160);
			FieldNameK = QueryPreparationStatement.ConcatenateValues<string, string>(FieldNameJ, FieldNameH, 475, 461);
			FieldNameL = FieldNameK + FieldNameH;
			UnixEpochTicks = 621355968000000000L;
		}

		protected ProtocolHandlerBase()
		{
		}

		public abstract void WriteClosing(FeedContext p0);

		public abstract void OnEvent(FeedContext p0, ConfigNode p1);

		/// <summary>
		/// ReadPayload must run first because the TargetName test below and the level-dependent
		/// getters rely on what it sets.
		/// </summary>
		public virtual void Prepare(FeedContext a)
		{
			ReadPayload(a);

			// Each later option in this method is read from this first entry.
			ConfigNode command = a.GetFirstEntry();
			// An empty or missing option keeps the existing IdentityText, so a blank request value
			// cannot clear the date pattern.
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(command.TryGetValue(nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675280457), true)))
			{
				IdentityText = command.TryGetValue(nsoftware.IPWorks.ECertMgr.DecodeString(11, 5, 675280452), true);
			}

			// All three tests must pass: the entry exists, the context is in mode 7, and the
			// boolean option, which counts as true when absent or unreadable, is set.
			if (a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(15, 1116040073, 8)) != null
				&& a.IsMode(7)
				&& MelmeTro.core.Utilities.GetValueAsBoolSilent(command.TryGetValue(ResponseParser.DecodeStringFromTable(7, 851947975, 'Û'), true), true))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(13, 1116040068, 5)).SetValue(StringResolver.DecodeString(12L, null, 994165719, 8), nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675280506));

				string compressionProps = command.TryGetValue(DaemonDataSourceFactory.ResolveName('¢', 7, 1485127250, typeof(Community.CsharpSqlite.Sqlite3.FuncDestructor)), true);
				// A case-insensitive match on one fixed value writes a fixed replacement; any
				// other value, including null, is passed through as given.
				if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(MelmeTro.Formatters.toitalic.DecodeString(991532979, '\u009B', 4), compressionProps))
				{
					a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(2, 1116040069, 4)).SetValue(StringResolver.DecodeString(15L, null, 994165724, 3), StringResolver.DecodeString(8L, null, 994165707, 5));
				}
				else
				{
					a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(2, 1116040069, 4)).SetValue(StringResolver.DecodeString(14L, null, 994165727, 0), compressionProps);
				}
			}

			// The value depends on ShouldSkipBody through ResolveValue, so a subclass that skips
			// bodies changes this entry as well.
			a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040067, 2)).SetValue(ResponseParser.DecodeStringFromTable(4, 851952687, '3'), this.ResolveValue(a));

			a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(12, 1116040068, 5)).SetValue(DaemonDataSourceFactory.ResolveName('Ü', 5, 1485127232, typeof(MessageBuilder3)), IdentityText);

			// An empty TargetName or one that matches a fixed name takes the first suffix; any
			// other name takes the second, written under a different key.
			if (MelmeTro.core.Utilities.IsNullOrEmpty(TargetName) || SmpSessionTable.KeysEqual(TargetName, ResponseParser.DecodeStringAlternate(1, 333533354, 'ø'), 'ˮ', 'ʀ'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040066, 3)).SetValue(StringResolver.DecodeString(10L, null, 994165755, 2), QueryPreparationStatement.ConcatenateValues<string, string>(TargetName, ReturnValueCommand.DecodeTableEntry(1079453878, 28, 7, 8L), 471, 449));
			}
			else
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040069, 4)).SetValue(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'µ', 278984662), QueryPreparationStatement.ConcatenateValues<string, string>(TargetName, ReturnValueCommand.DecodeTableEntry(1079453879, 25, 6, 4L), 68, 82));
			}

			ActiveMode = command.GetString(DaemonDataSourceFactory.ResolveName('\u0081', 6, 1485127351, typeof(ExpressionSource)));
			DefaultLabel = command.GetString(MelmeTro.core.MIMEPart.DecodeString(null, 0, '3', 278984740));

			// When pages exist, the top one is only peeked, not removed, so the page stack stays
			// intact for later steps.
			if (a.ResultState.Pages.Size() > 0)
			{
				PageNode page = (PageNode)a.ResultState.Pages.Peek();
				if (page != null)
				{
					CurrentEntry = page.GetPage();
				}
			}
			else
			{
				// Passing false to TryGetValue here, unlike the other reads in this method, lets a
				// null result skip the property lookup and leave CurrentEntry unchanged.
				string entryName = command.TryGetValue(DaemonDataSourceFactory.ResolveName('Î', 4, 1485127331, typeof(nsoftware.core.IXmlEvents)), false);
				if (entryName != null)
				{
					CurrentEntry = (QueryBuilder)a.ResultState.Properties.Get(entryName);
				}
			}
		}

		/// <summary>
		/// Runs ReportFailure whether or not the status code could be set.
		/// </summary>
		public virtual void WriteError(FeedContext a, MelmeTro.MIRORELException b)
		{
			object e = NullFactory.CreateNullValue();
			if (e is IProviderContext)
			{
				int size;
				try
				{
					// Only a status code below 400 is replaced, so a code that already marks an
					// error is kept; for example, 200 with ShouldRetry false becomes 400 unless
					// the request option supplies another integer.
					if ((e as IProviderContext).GetStore().GetCode() < 400)
					{
						if (ShouldRetry)
						{
							size = 500;
						}
						else
						{
							size = 400;
						}

						// The request option wins when it parses as an integer; otherwise the 500
						// or 400 chosen above is used.
						size = MelmeTro.core.Utilities.GetValueAsInt(a.GetFirstEntry().GetString(ReturnValueCommand.DecodeTableEntry(1079494491, 11, 8, 2L)), size);

						(e as IProviderContext).GetStore().WriteCode(size);
					}
				}
				catch (Exception)
				{
					//DO NOTHING
				}
			}
			ReportFailure(a, b);
		}

		/// <summary>
		/// Always false here; subclasses can override it to make ReportFailure omit its first
		/// section and to change ResolveValue.
		/// </summary>
		protected internal virtual bool ShouldSkipBody()
		{
			bool result;

			result = false;

			return result;
		}

		protected internal virtual string ResolveValue(FeedContext a)
		{
			string temp;

			if (!(ShouldSkipBody()))
			{
				temp = ResponseParser.DecodeStringFromTable(4, 851948010, '\u0094');
			}
			else
			{
				temp = nsoftware.IPWorks.ECertMgr.DecodeString(5, 5, 675280870);
			}

			return temp as string;
		}

		protected internal string ReadValueText()
		{
			object temp;

			// The test is strictly greater, so a level of exactly 3 takes the second branch and
			// only levels above 3 take the first; the three getters below use the same rule.
			if (CurrentValue > ThresholdThree)
			{
				temp = MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Æ', 278984715);
			}
			else
			{
				temp = nsoftware.IPWorks.ECertMgr.DecodeString(5, 4, 675280514);
			}


			string protocolVersion = (string)temp;

			return protocolVersion;
		}

		protected internal string GetLabel()
		{
			object temp;

			if (CurrentValue > ThresholdThree)
			{
				temp = MelmeTro.Formatters.toitalic.DecodeString(991532932, '\n', 5);
			}
			else
			{
				temp = ResponseParser.DecodeStringFromTable(3, 851948346, 'Õ');
			}


			return (string)temp;
		}

		protected internal string GetStatusText()
		{
			object temp;

			if (CurrentValue > ThresholdThree)
			{
				temp = StringResolver.DecodeString(13L, null, 994165739, 2);
			}
			else
			{
				temp = ResponseParser.DecodeStringAlternate(6, 333533355, '7');
			}


			return temp as string;
		}

		protected internal string GetTitle()
		{
			object temp;

			if (CurrentValue > ThresholdThree)
			{
				temp = DaemonDataSourceFactory.ResolveName('t', 7, 1485127326, typeof(BufferedConnectionWriter));
			}
			else
			{
				temp = MelmeTro.core.MIMEPart.DecodeString(null, 5, 'é', 278984800);
			}


			string w = (object)temp as string;

			return w;
		}

		protected internal string GetIdentity()
		{
			object temp;

			temp = IdentityText;



			string temp2 = (string)(temp);

			return temp2;
		}

		/// <summary>
		/// The buffer content is converted to ASCII bytes, written only when non-empty, and then
		/// the stream is flushed even when nothing was written.
		/// </summary>
		protected internal virtual void FlushPayload(FeedContext a)
		{
			try
			{
				object x = TransportStream;
				byte[] y = ByteConverter.EncodeAsciiBytes(ObjectHelper.GetValueOr<object>(OutputBuffer, 26, '-'));

				// A non-stream TransportStream, including null, is replaced by the context's input
				// stream when one exists.
				if (!(x is MelmeTro.core.j2cs.CoreStream) && a.InputStream != null)
				{
					x = a.InputStream;
				}

				if (x is MelmeTro.core.j2cs.CoreStream)
				{
					if (y != null)
					{
						if (y.Length > 0)
						{
							(x as MelmeTro.core.j2cs.CoreStream).Write(y);
						}
					}

					((MelmeTro.core.j2cs.CoreStream)x).Flush();
				}

				// Runs even when neither stream is available, so buffered text is dropped rather
				// than carried into the next reply; after an exception the buffer is left as it
				// was.
				OutputBuffer.SetLength(0);
			}
			catch (Exception ex53)
			{
				// Any write or flush failure surfaces as an MIRORELException carrying the formatted
				// original exception.
				throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringAlternate(5, 333534057, '²'), QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(8, 851947917, 'I'), ProtocolException.FormatException((Exception)ex53), 611, 629));

			}
		}

		/// <summary>
		/// Every exception, including the one FlushPayload throws on a failed write, is swallowed,
		/// so reporting a failure never throws to the caller.
		/// </summary>
		protected internal virtual void ReportFailure(FeedContext a, MelmeTro.MIRORELException b)
		{
			try
			{
				// This first section escapes the code and message with ConfigParser.EscapeText,
				// while the second section below uses JSON escaping.
				if (!ShouldSkipBody())
				{
					if (SessionHelper.IsKnownCode(0))
					{
						a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040070, 7)).SetValue(ResponseParser.DecodeStringFromTable(0, 851952683, '='), ResponseParser.DecodeStringFromTable(8, 851948282, 'Ç'));
					}

					OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.toupper), 6, 1094182709));
					OutputBuffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.DecodeString(991533021, '£', 3), ReadValueText(), MelmeTro.core.ConnectionOption.DecodeString(10, 1116039183, 5), '\u001E', 116));
					OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockEncoder3), 5, 1094187213)).Append(ConfigParser.EscapeText(b.GetCode())).Append(ResponseParser.DecodeStringFromTable(5, 851947879, 'Ð'));
					OutputBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079494518, 2, 0, 6L));

					// This extra piece is added only at levels up to and including 3.
					if (CurrentValue <= ThresholdThree)
					{
						OutputBuffer.Append(MelmeTro.core.ConnectionOption.DecodeString(5, 1116039217, 4));
					}

					OutputBuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.SMPProtocolException), 2, 1094168025)).Append(ConfigParser.EscapeText(b.GetMessage())).Append(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u008C', 278984792));
					OutputBuffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675280578));
				}

				string errorCode = JsonEscaper.EscapeJson(b.GetCode());
				string errorMessage = JsonEscaper.EscapeJson(b.GetMessage());

				OutputBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079494478, 26, 8, 11L));

				// Exact equality, so only a level of exactly 3 takes this opening; 2 and 4 both
				// take the other.
				if (CurrentValue == ThresholdThree)
				{
					OutputBuffer.Append(ResponseParser.DecodeStringAlternate(6, 333533956, '*'));
				}
				else
				{
					OutputBuffer.Append(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'Ç', 278984783));
				}

				this.AppendField(DaemonDataSourceFactory.ResolveName('\u0095', 1, 1485127305, typeof(EvdeFen.Functions.LAST_MONTH)), errorCode);
				AppendTerminatorToOutput();

				// At ThresholdFour or above the message is written as one field; below it the
				// message is written inside a nested part that also holds a fixed field.
				if (CurrentValue >= ThresholdFour)
				{
					this.AppendField(ReturnValueCommand.DecodeTableEntry(1079494477, 20, 1, 15L), errorMessage);
				}
				else
				{
					OutputBuffer.Append(DaemonDataSourceFactory.ResolveName('\u0084', 3, 1485127300, typeof(EvdeFen.Sql.SqlExecStatement)));
					this.AppendField(MelmeTro.Formatters.toitalic.DecodeString(991533018, '>', 3), MelmeTro.core.MIMEPart.DecodeString(null, 4, 'G', 278984769));
					AppendTerminatorToOutput();
					this.AppendField(MelmeTro.core.ConnectionOption.DecodeString(6, 1116022930, 6), errorMessage);
					OutputBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079452826, 14, 1, 3L));
				}

				OutputBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079452827, 12, 0, 5L));
				OutputBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079452828, 6, 7, 15L));

				// Writing the reply happens only here; any text appended before an exception above
				// stays in OutputBuffer.
				this.FlushPayload(a);
			}
			catch (Exception)
			{
			}
		}

		protected internal void AppendTerminator(MelmeTro.core.j2cs.ByteBuffer a)
		{
			a.Append(ResponseParser.DecodeStringAlternate(3, 333517661, '&'));
		}

		protected internal void AppendTerminatorToOutput()
		{
			this.AppendTerminator((OutputBuffer));
		}

		/// <summary>
		/// Writes a field using one fixed type, so the value is formatted by that type's branch in
		/// WriteFieldTo.
		/// </summary>
		protected internal void AppendField(string a, string b)
		{
			this.WriteField(a, MelmeTro.Formatters.toitalic.DecodeString(991554490, 'p', 1), b);
		}

		protected internal void WriteField(string a, string b, string c)
		{
			WriteFieldTo(a, b, c, OutputBuffer);
		}

		/// <summary>
		/// Writes the name a, then the value c formatted according to the type b, into buffer d.
		/// </summary>
		protected internal void WriteFieldTo(string a, string b, string c, MelmeTro.core.j2cs.ByteBuffer d)
		{
			// A missing type falls back to a default, and the type is lower-cased with the
			// invariant culture before any comparison, so type matching ignores case.
			if (ConfigParser.IsMissingValue(b))
			{
				b = MelmeTro.Formatters.toitalic.DecodeString(991554488, '^', 3);
			}

			b = MelmeTro.core.Utilities.ToLowerCaseInvariant(b);
			// A null name writes nothing at all, not even a null value.
			if (a == null)
			{
				return;
			}

			d.Append(StringResolver.DecodeString(5L, null, 994163252, 2)).Append(a).Append(MelmeTro.core.ConnectionOption.DecodeString(14, 1116039209, 8));

			// One particular value is written as null for every type but one, which keeps it as
			// given.
			if (SmpSessionTable.KeysEqual(ResponseParser.DecodeStringAlternate(1, 333513043, '\u0090'), c, '\u009A', 'ô')
				&& !SmpSessionTable.KeysEqual(b, MelmeTro.Formatters.toitalic.DecodeString(991554488, '¹', 3), 'ď', 'š'))
			{
				c = null;
			}

			if (c == null)
			{
				d.Append(ResponseParser.DecodeStringFromTable(6, 851952766, '\t'));
				return;
			}

			// Date types are formatted by FormatDateValue using the current level and IdentityText
			// as the pattern, then placed between two fixed pieces.
			if (SmpSessionTable.KeysEqual(b, ReturnValueCommand.DecodeTableEntry(1079457948, 1, 5, 12L), 'ί', 'ρ')
				|| SmpSessionTable.KeysEqual(b, MelmeTro.core.ConnectionOption.DecodeString(14, 1116023044, 5), 'µ', 'Û'))
			{
				d.Append(StringResolver.DecodeString(3L, null, 994163248, 6)).Append(FormatDateValue(c, b, CurrentValue, GetIdentity())).Append(StringResolver.DecodeString(3L, null, 994163252, 2));
			}
			else if (SmpSessionTable.KeysEqual(b, ResponseParser.DecodeStringFromTable(3, 851954508, 'º'), '©', 'Ç')
				|| SmpSessionTable.KeysEqual(b, TDS.Core.TDS_Token.DecodeCachedString(typeof(RpcRequestDispatcher), 5, 1094170420), 'þ', '\u0090')
				|| SmpSessionTable.KeysEqual(b, StringResolver.DecodeString(7L, null, 994161720, 0), 'ǿ', 'Ƒ')
				|| SmpSessionTable.KeysEqual(b, ResponseParser.DecodeStringAlternate(6, 333518533, '['), 'ͮ', '̀')
				|| SmpSessionTable.KeysEqual(b, DaemonDataSourceFactory.ResolveName('F', 4, 1485141685, typeof(execmodel.UnionStatement.NestedState)), 'ό', '\u03A2')
				|| SmpSessionTable.KeysEqual(b, ReturnValueCommand.DecodeTableEntry(1079457925, 6, 1, 3L), '\u001B', 'u'))
			{
				// These types are appended exactly as given, with no escaping or surrounding text.
				d.Append(c);
			}
			else if (SmpSessionTable.KeysEqual(b, DaemonDataSourceFactory.ResolveName('W', 2, 1485141610, typeof(EvdeFen.Functions.MONTH)), 'ϥ', '\u038B')
				|| SmpSessionTable.KeysEqual(b, StringResolver.DecodeString(14L, null, 994161667, 5), 'ƌ', 'Ǣ'))
			{
				// The value is read as a boolean with false as the fallback, so unreadable text
				// writes the second literal.
				if (MelmeTro.core.Utilities.GetValueAsBool(c, false))
				{
					c = ReturnValueCommand.DecodeTableEntry(1079452921, 24, 0, 8L);
				}
				else
				{
					c = TDS.Core.TDS_Token.DecodeCachedString(typeof(HeaderParser2), 8, 1094166859);
				}
				d.Append(c);
			}
			else if (SmpSessionTable.KeysEqual(b, nsoftware.IPWorks.ECertMgr.DecodeString(15, 1, 675252556), '͖', '̸')
				|| SmpSessionTable.KeysEqual(b, ResponseParser.DecodeStringAlternate(5, 333518559, 'È'), 'ŧ', 'ĉ'))
			{
				// These types are wrapped like the default case but not escaped.
				d.Append(StringResolver.DecodeString(10L, null, 994163251, 5)).Append(c).Append(StringResolver.DecodeString(13L, null, 994163248, 6));
			}
			else if (SmpSessionTable.KeysEqual(b, MelmeTro.core.MIMEPart.DecodeString(null, 8, 'Y', 278969570), '͆', '̨')
				|| SmpSessionTable.KeysEqual(b, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.EOpenPGP), 6, 1094187201), 'Σ', 'ύ')
				|| SmpSessionTable.KeysEqual(b, ReturnValueCommand.DecodeTableEntry(1079494505, 6, 8, 0L), 'τ', 'Ϊ'))
			{
				// These types are escaped but not wrapped.
				JsonEscaper.AppendEscaped(c, d);
			}
			else
			{
				// Any type not matched above is escaped and wrapped between two fixed pieces.
				d.Append(StringResolver.DecodeString(7L, null, 994163253, 3));
				JsonEscaper.AppendEscaped(c, d);
				d.Append(StringResolver.DecodeString(13L, null, 994163255, 1));
			}
		}

		/// <summary>
		/// Sets CurrentValue from the request and then TargetName from CurrentValue; Prepare relies
		/// on both.
		/// </summary>
		public void ReadPayload(FeedContext a)
		{

			object command = a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(7, 1116040069, 4));

			if (!(MelmeTro.core.Utilities.IsNullOrEmpty(a.GetFirstEntry().TryGetValue(nsoftware.IPWorks.ECertMgr.DecodeString(7, 7, 675280589), true))))
			{
				// A version option on the first entry starts from ThresholdFour as its fallback.
				CurrentValue = ParseVersion(a.GetFirstEntry().TryGetValue(nsoftware.IPWorks.ECertMgr.DecodeString(7, 7, 675280589), true), ThresholdFour);
			}

			// A named entry, when present, can replace that value; its four keys are tried in
			// order and only the first non-empty one is parsed, using the current value as
			// fallback.
			if (!((command as ConfigNode) == null))
			{
				if (!MelmeTro.core.Utilities.IsNullOrEmpty((command as ConfigNode).GetString(MelmeTro.core.ConnectionOption.DecodeString(11, 1116039209, 2))))
				{
					CurrentValue = ParseVersion((command as ConfigNode).GetString(MelmeTro.core.ConnectionOption.DecodeString(4, 1116039211, 0)), CurrentValue);
				}
				else if (!MelmeTro.core.Utilities.IsNullOrEmpty((command as ConfigNode).GetString(StringResolver.DecodeString(11L, null, 994165821, 3))))
				{
					CurrentValue = ParseVersion(((ConfigNode)command).GetString(StringResolver.DecodeString(15L, null, 994165821, 3)), CurrentValue);
				}
				else if (!MelmeTro.core.Utilities.IsNullOrEmpty((command as ConfigNode).GetString(StringResolver.DecodeString(7L, null, 994165753, 0))))
				{
					CurrentValue = ParseVersion(((ConfigNode)command).GetString(StringResolver.DecodeString(14L, null, 994165753, 0)), CurrentValue);
				}
				else if (!MelmeTro.core.Utilities.IsNullOrEmpty((command as ConfigNode).GetString(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\\', 278984667))))
				{
					CurrentValue = ParseVersion(((ConfigNode)command).GetString(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0084', 278984658)), CurrentValue);
				}
			}

			// Tiers run from the highest down, so each level gets the first tier it reaches; for
			// example, 3.5 fails the first test and passes the second.
			if ((CurrentValue >= ThresholdFour))
			{
				TargetName = ResponseParser.DecodeStringAlternate(3, 333533352, 'M');
			}
			else if (CurrentValue >= ThresholdThree)
			{
				TargetName = MelmeTro.core.MIMEPart.DecodeString(null, 0, '0', 278984876);
			}
			else if (CurrentValue >= ThresholdTwo)
			{
				TargetName = ResponseParser.DecodeStringFromTable(5, 851953128, '°');
			}
			else
			{
				TargetName = MelmeTro.Formatters.toitalic.DecodeString(991547727, 'Æ', 4);
			}
		}

		/// <summary>
		/// Returns true only when some column's Password equals a fixed value; a null builder or an
		/// empty column list gives false.
		/// </summary>
		public static bool HasWildcardSelect(QueryBuilder a)
		{

			int i;
			object temp;

			if (a == null)
			{
				return false;
			}

			for (i = 0; i < (a.ColumnValues.Size()); i++)
			{

				temp = (SessionOptions)(a.ColumnValues.Get(i));

				if (SmpSessionTable.KeysEqual(((SessionOptions)temp).Password, ResponseParser.DecodeStringFromTable(4, 851956684, '|'), 'ͩ', '̇') == true)
				{
					break;
				}
			}

			// The loop index stays below the size only when the loop broke on a match.
			if (i >= a.ColumnValues.Size())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Formats the date text a by level c: at or below ThresholdTwo as epoch milliseconds, at
		/// ThresholdThree or above as a formatted date, and otherwise unchanged.
		/// </summary>
		public static string FormatDateValue(string a, string b, double c, string d)
		{

			object outvalue;
			long vallong;

			if (c <= ThresholdTwo)
			{
				vallong = 0L;

				try
				{
					object dt = MelmeTro.core.MIRORELDateTime.Parse(a);
					// Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds; for
					// example, 15,000,000 ticks after the epoch gives 1500.
					long ms = ((MelmeTro.core.MIRORELDateTime)dt).GetTicks() - UnixEpochTicks;

					vallong = (ms / 10000);
				}
				catch (Exception)
				{
				}

				outvalue = SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.ConnectionOption.DecodeString(2, 1116039236, 2), (object)vallong, nsoftware.IPWorks.ECertMgr.DecodeString(1, 2, 675280615), 257, 278);
			}
			else if (c >= ThresholdThree)
			{
				try
				{
					// Parsing uses the invariant culture; the fixed pattern is used only at
					// ThresholdFour or above for one type, otherwise the caller's pattern d.
					object dt = MelmeTro.core.MIRORELDateTime.Parse(a, false, MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(980, 960));
					outvalue = ((MelmeTro.core.MIRORELDateTime)dt).ToString(c >= ThresholdFour && SmpSessionTable.KeysEqual(b, MelmeTro.core.ConnectionOption.DecodeString(8, 1116023042, 3), 'ź', 'Ĕ') ? DaemonDataSourceFactory.ResolveName('L', 6, 1485140743, typeof(IBlockStreamReader)) : d);
				}
				catch (Exception)
				{
					// Text that cannot be parsed is returned as given.
					outvalue = a;
				}
			}
			else
			{
				outvalue = a;

			}
			return outvalue as string;
		}

		/// <summary>
		/// Some fixed names map straight to levels 2, 3 or 4; any other text is parsed as a number
		/// with the invariant culture, and b is returned when that fails.
		/// </summary>
		private double ParseVersion(string a, double b)
		{

			double version = 0;

			if (SmpSessionTable.KeysEqual(StringResolver.DecodeString(11L, null, 994165795, 5), a, 'Ǔ', 'ƽ'))
			{
				version = 2d;
			}
			else if (SmpSessionTable.KeysEqual(MelmeTro.Formatters.toitalic.DecodeString(991533031, '\u0085', 6), a, '\u0006', 'h')
				|| SmpSessionTable.KeysEqual(TDS.Core.TDS_Token.DecodeCachedString(typeof(DaemonCommand), 4, 1094187252), a, 'ô', '\u009A'))
			{
				version = 3d;
			}
			else if (SmpSessionTable.KeysEqual(StringResolver.DecodeString(9L, null, 994165852, 6), a, 'Ƈ', 'ǩ'))
			{
				version = 4d;
			}
			else if (SmpSessionTable.KeysEqual(DaemonDataSourceFactory.ResolveName('Ç', 1, 1485127409, typeof(BufferBackend)), a, 'Δ', 'Ϻ')
				|| SmpSessionTable.KeysEqual(ResponseParser.DecodeStringFromTable(4, 851947890, 'Ø'), a, 'ħ', 'ŉ'))
			{
				version = 3d;
			}
			else
			{
				version = MelmeTro.core.Utilities.GetValueAsDouble(a, b, MelmeTro.core.Utilities.INVARIANT_CULTURE);

			}

			return version;
		}

	}

}
