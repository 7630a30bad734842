/*
 * Holds a report-signing session's state in one options object (a report writer, a text buffer, an
 * item list, input and output descriptors and an optional listener) and exposes getters and
 * setters over it, including keyed reads and writes through RenderValue. RunSessionWithCleanup
 * writes a summary, builds rows from the input descriptor and hands everything to a
 * DatabaseSession. ExecuteWithProgress loads commands into the formatter, then for each one
 * renders and writes a report and checks it with an RSA, DSA or hash-only step chosen by the Title
 * text. ResetState rebuilds the shared parts, and the constructor calls it. Events reach the owner
 * only when it implements IXmlsigEvents.
 */
using nsoftware.core;
using System.Collections;

namespace DataAccess
{
		internal sealed class ProtocolSession4 : QueryExecutor4
		{
			/// <summary>
			/// Filled by LoadCommands and cleared by ResetState; ExecuteWithProgress reads its size
			/// and one value per command.
			/// </summary>
			private ObjectFormatter formatter;
			/// <summary>
			/// Bytes added by WriteBytes; GetFlag reads them back, VerifyResult uses them as hash
			/// scratch when any exist, and RunDatabaseSession passes the writer on.
			/// </summary>
			private ByteWriter byteWriter;
			/// <summary>
			/// Written only through RenderValue, zeroed by ResetState, and passed to
			/// DatabaseSession.Initialize.
			/// </summary>
			private int sessionFlags;
			/// <summary>
			/// Shared state that every accessor and workflow reads; count is 1 after reset, 2 or 1
			/// while a workflow runs, and 0 once its finally block has run.
			/// </summary>
			private GroupedValuesResultSet.ExtendedOptions options;

			/// <summary>
			/// The listener stays null unless the owner implements IXmlsigEvents, and then every
			/// Fire method does nothing.
			/// </summary>
			public ProtocolSession4(object owner, object context) : base(owner, context)
			{
				options = new GroupedValuesResultSet.ExtendedOptions();
				options.name = new ReportWriter3();
				formatter = new ObjectFormatter();
				options.buffer = new ByteBuffer6();
				byteWriter = new ByteWriter();
				options.mode = new ItemList();
				options.listener = null;
				if (owner is IXmlsigEvents)
				{
					options.listener = (IXmlsigEvents)owner;
				}
				try
				{
					// An AppException from the reset is swallowed, so construction still succeeds;
					// isEnabled is then forced to false whatever the reset did.
					ResetState();
				}
				catch (AppException)
				{
				}
				options.isEnabled = false;
			}

			public ItemList ConnectSource()
			{
				// The as-cast yields null when Pages is not an ItemList.
				return options.name.Pages as ItemList;
			}

			public ConnectionDescriptor GetBaseText()
			{
				// Null until SetOutputStream or a matched ProcessCommand stores a descriptor;
				// VerifyResult uses it as the peer key.
				return options.outputDescriptor as ConnectionDescriptor;
			}

			public void SetOutputStream(ConnectionDescriptor descriptor)
			{
				options.outputDescriptor = descriptor;
			}

			public ConnectionDescriptor GetTarget()
			{
				return options.inputDescriptor as ConnectionDescriptor;
			}

			public void SetInputStream(ConnectionDescriptor descriptor)
			{
				options.inputDescriptor = descriptor;
			}

			public byte[] GetFlag()
			{
				return byteWriter.ReadBytes();
			}

			/// <summary>
			/// Each branch matches one key; with no separator it returns the current value,
			/// otherwise it stores the parser's source and returns one fixed reply string;
			/// unmatched keys go to the base class.
			/// </summary>
			protected internal override string RenderValue(QueryParser parser)
			{
				if (parser.ContainsValue(StringResolver.DecodeString(13L, null, 994108784, 8)))
				{
					if (parser.HasNoSeparator())
					{
						return GetRecordText();
					}
					ParseIsolationLevel(parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(0, 333513042, '@');
				}
				if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u0013', 279025198)))
				{
					if (parser.HasNoSeparator())
					{
						return CloseWriter();
					}
					ParseEntries(parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(0, 333513042, '@');
				}
				if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(StdevPFunction), 1, 1094152013)))
				{
					if (parser.HasNoSeparator())
					{
						return options.name.Writer.FirstSetting.GetText();
					}
					options.name.Writer.FirstSetting.SetText(parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(0, 333513042, '@');
				}
				if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeBridge), 7, 1094151854)))
				{
					if (parser.HasNoSeparator())
					{
						return options.name.Writer.SecondSetting.GetText();
					}
					options.name.Writer.SecondSetting.SetText(parser.GetSourceText());
					return ResponseParser.DecodeStringAlternate(0, 333513042, '@');
				}
				if (parser.ContainsValue(StringResolver.DecodeString(0L, null, 994108778, 4)))
				{
					if (parser.HasNoSeparator())
					{
						return SubExpressionWrapper.ToText<object>(sessionFlags, 'ß', 156);
					}
					// The write stores the parser's GetCharCount result, not its source text.
					sessionFlags = parser.GetCharCount();
					return ResponseParser.DecodeStringAlternate(0, 333513042, '@');
				}
				// This key and the next are read-only; a request that carries a separator falls
				// through to later checks and finally to the base class.
				if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079312587, 21, 5, 4L)) && parser.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(options.name.Writer.Entries.GetCount(), 'M', 14);
				}
				if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(3, 333563651, '³')) && parser.HasNoSeparator())
				{
					int index = parser.GetIndex();
					// An out-of-range index returns a fixed string instead of throwing; with 3
					// entries, both -1 and 3 take that path.
					if (index >= 0 && index < options.name.Writer.Entries.GetCount())
					{
						return options.name.Writer.Entries.GetItem(index);
					}
					return ResponseParser.DecodeStringAlternate(3, 333513041, '{');
				}
				return base.RenderValue(parser);
			}

			/// <summary>
			/// This and the other Fire methods forward to the listener and are silent when it is
			/// null.
			/// </summary>
			public override void FireError(int code, string description)
			{
				if (options.listener != null)
				{
					options.listener.FireError(code, description);
				}
			}

			public void FireSignatureInfo(string text, bool matched)
			{
				if (options.listener != null)
				{
					options.listener.FireSignatureInfo(text, matched);
				}
			}

			public override void FireStatus(string message)
			{
				if (options.listener != null)
				{
					options.listener.FireStatus(message);
				}
			}

			public override void FireProgress(long position, int percent, int phase, bool[] cancel)
			{
				if (options.listener != null)
				{
					options.listener.FireProgress(position, percent, phase, cancel);
				}
			}

			public int GetPathText()
			{
				// Feeds the Footer text, the text SetProgressPercent stores, through Reset and
				// returns the integer result.
				return Reset(options.name.Footer.GetText());
			}

			public string OnReset()
			{
				return options.name.Title.GetText();
			}

			public string GetRecordText()
			{
				return options.name.Header.GetText();
			}

			public string CloseWriter()
			{
				return options.name.Body.GetText();
			}

			public string GetNameText()
			{
				return options.buffer.GetText();
			}

			public void SetProgressPercent(int mode)
			{
				// ParseModeOption fills Keys from the mode first, so the Footer receives text
				// derived from that mode.
				ParseModeOption(mode, Keys);
				options.name.Footer.SetText(Keys.GetText());
			}

			public void SetPathText(string text)
			{
				options.name.Title.SetText(text);
			}

			public void ParseIsolationLevel(string text)
			{
				options.name.Header.SetText(text);
			}

			public void ParseEntries(string text)
			{
				options.name.Body.SetText(text);
			}

			public void SetValue(string text)
			{
				options.buffer.SetText(text);
			}

			public void WriteBytes(byte[] data)
			{
				byteWriter.WriteFrame(data);
			}

			public override void ResetState()
			{
				// The base reset runs first; missing parts are then recreated so the calls after
				// them never meet a null.
				base.ResetState();
				options.count = 1;
				sessionFlags = 0;
				if (options.name == null)
				{
					options.name = new ReportWriter3();
				}
				if (formatter == null)
				{
					formatter = new ObjectFormatter();
				}
				if (byteWriter == null)
				{
					byteWriter = new ByteWriter();
				}
				if (options.buffer == null)
				{
					options.buffer = new ByteBuffer6();
				}
				// Clears the commands and bytes left over from an earlier run.
				formatter.Reset();
				byteWriter.Flush();
				((QueryExecutor4)this).SetPosition(2);
				options.name.LoadRecord();
				options.name.SetTarget(((OptionParser)this).GetTarget());
				// The buffer restarts from one fixed default text, which RunDatabaseSession later
				// passes on.
				options.buffer.SetText(ResponseParser.DecodeStringAlternate(1, 333515553, 'Ä'));
			}

			public void RunSessionWithCleanup()
			{
				// The finally block restores the caller's state even when a step throws.
				options.count = 2;
				((OptionParser)this).ForwardOptionOne(nsoftware.IPWorks.ECertMgr.DecodeString(9, 3, 675241716));
				// Declared outside the try so the finally block can see it; if CountItems throws,
				// it stays false and nothing is removed.
				bool addedPlaceholder = false;
				try
				{
					addedPlaceholder = options.name.Pages.CountItems() == 0;
					// A placeholder is added only when Pages is empty, and the finally block runs
					// its removal only in that case.
					if (addedPlaceholder)
					{
						CachedStatement placeholder = new CachedStatement();
						MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(options.name.Pages, placeholder, 742, 727);
					}
					if (((FileSession)this).Source != null || base.IsDirty)
					{
						ByteBuffer6 token = new ByteBuffer6();
						ReadCurrentToken(token);
						// Calls the base ParseIsolationLevel, not this class's Header setter.
						base.ParseIsolationLevel(token.GetText());
					}
					// This call and the one after RunDatabaseSession bracket the run with 0 and
					// then 100 in the third argument.
					ForwardIntQuad(0, 100, 0, 0);
					WriteSummaryList();
					BuildContent();
					RunDatabaseSession();
					ForwardIntQuad(0, 100, 100, 0);
				}
				finally
				{
					((OptionParser)this).ForwardOptionOne(nsoftware.IPWorks.ECertMgr.DecodeString(12, 8, 675241703));
					// These steps run on success and on failure alike.
					options.count = 0;
					if (addedPlaceholder)
					{
						NextMonthRange2.ClearList<ArrayList>(options.name.Pages, 'Ϻ', 907);
					}
					ValidateOptionText(((FileSession)this).GetNameText());
					base.ParseIsolationLevel(ResponseParser.DecodeStringAlternate(6, 333513044, '_'));
				}
			}

			public void ExecuteWithProgress()
			{
				options.count = 1;
				((OptionParser)this).ForwardOptionOne(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxRollbackTo), 4, 1094151958));
				base.ConnectSource();
				try
				{
					if (((FileSession)this).Source != null || base.IsDirty)
					{
						ByteBuffer6 token = new ByteBuffer6();
						ReadCurrentToken(token);
						base.ParseIsolationLevel(token.GetText());
					}
					ForwardIntQuad(0, 100, 0, 0);
					LoadCommands();
					ForwardIntQuad(50, 95, 0, 0);
					// LoadCommands throws when no command was loaded, so this loop runs at least
					// once.
					for (int index = 0; index < formatter.ReadSize(); index++)
					{
						// Multiplying before dividing spreads 50..95 across the commands; with 3
						// commands the ranges are 50-65, 65-80 and 80-95, and each range starts
						// where the one before ended.
						int rangeStart = 50 + 45 * index / formatter.ReadSize();
						int rangeEnd = 50 + 45 * (index + 1) / formatter.ReadSize();
						((OptionParser)this).ForwardOptionOne(ReadIdOption(MelmeTro.core.ConnectionOption.DecodeString(3, 1116070028, 0), index));
						SetRangeStart(rangeStart);
						SetRangeEnd(rangeEnd);
						ProcessCommand(formatter.FormatValue(index));
					}
					ForwardIntQuad(50, 95, 100, 0);
					ForwardIntQuad(0, 100, 100, 0);
				}
				finally
				{
					((OptionParser)this).ForwardOptionOne(ReturnValueCommand.DecodeTableEntry(1079312667, 13, 4, 6L));
					options.count = 0;
					ValidateOptionText(((FileSession)this).GetNameText());
					base.ParseIsolationLevel(ResponseParser.DecodeStringAlternate(6, 333513044, '»'));
				}
			}

			/// <summary>
			/// The handler gets this session's target and copied state, then fills the formatter.
			/// </summary>
			private void LoadCommands()
			{
				SessionCommandHandler handler = new SessionCommandHandler();
				((OptionParser)this).CreateNode(5);
				((OptionParser)this).ResetMode(45);
				((OptionParser)handler).SetTarget(((OptionParser)this).GetTarget());
				handler.CopyStateFrom(this);
				handler.Run(formatter);
				if (formatter.ReadSize() == 0)
				{
					// An empty command list is rejected with code 606.
					throw new AppException(606, ResponseParser.DecodeStringFromTable(8, 851905181, 'å'));
				}
			}

			private void ProcessCommand(string command)
			{
				// The current range bounds, which the sub-ranges below are derived from.
				int progressStart = ((OptionParser)this).GetFlag();
				int progressEnd = ((OptionParser)this).OnReset();
				// Ensures an output descriptor exists even when no command matches.
				if (options.outputDescriptor == null)
				{
					options.outputDescriptor = new ConnectionDescriptor();
				}
				// Each command writes into a fresh descriptor, which replaces the output only when
				// the writer reports a match.
				ConnectionDescriptor descriptor = new ConnectionDescriptor();
				options.name.Render(true);
				base.ReadValue2(ResponseParser.DecodeStringAlternate(2, 333513040, '¶'));
				// The command text becomes the report body before the report is written.
				options.name.Body.SetText(command);
				ForwardIntPair(10, 0);
				options.name.WriteReport(this, descriptor);
				ForwardIntPair(30, 0);
				if (options.name.Writer.IsMatched)
				{
					options.outputDescriptor = descriptor;
				}
				((OptionParser)this).ForwardOptionTwo(ResponseParser.DecodeStringAlternate(0, 333563708, '!'));
				FireSignatureInfo(GetRecordText(), options.name.Writer.IsMatched);
				((OptionParser)this).ForwardOptionTwo(TDS.Core.TDS_Token.DecodeCachedString(typeof(FileTransferState), 8, 1094151999));
				options.name.AppendPageRows();
				((OptionParser)this).CreateNode(progressStart + (progressEnd - progressStart) * 35 / 100);
				((OptionParser)this).ResetMode(progressStart + (progressEnd - progressStart) * 65 / 100);
				WriteRecordList();
				((OptionParser)this).CreateNode(progressStart);
				((OptionParser)this).ResetMode(progressEnd);
				VerifyResult();
			}

			private void WriteRecordList()
			{
				((OptionParser)this).ForwardOptionOne(DaemonDataSourceFactory.ResolveName('ó', 6, 1485159761, typeof(UpsertQueryHandler)));
				ItemWriter itemWriter = new ItemWriter();
				((OptionParser)itemWriter).SetTarget(((OptionParser)this).GetTarget());
				itemWriter.CopyStateFrom(this);
				itemWriter.WriteRecords(options.name, base.GetPathText(), base.GetFlag());
				((OptionParser)this).ForwardOptionOne(DaemonDataSourceFactory.ResolveName('T', 4, 1485159840, typeof(AddressResolver)));
			}

			/// <summary>
			/// Builds a key from the report's Footer, path, flag, Notes and Body, then picks a
			/// check from the Title text: two names select RSA with key length 2 or 0, one selects
			/// DSA, one selects hash-only, and anything else throws 602.
			/// </summary>
			private void VerifyResult()
			{
				((OptionParser)this).ForwardOptionOne(ResponseParser.DecodeStringFromTable(7, 851905151, '\u001C'));
				RsaSession rsa = new RsaSession(null, new object());
				DsaDataStream dsa = new DsaDataStream(null, new object());
				HashStream hash = new HashStream(null, new object());
				ByteBuffer6 keyText = new ByteBuffer6();
				ResultCache cache = new ResultCache();
				// The value -1 never reaches the later checks, because an unmatched Title throws
				// first.
				int algorithm = -1;
				ForwardIntPair(70, 0);
				cache.SetTarget(((OptionParser)this).GetTarget());
				cache.AddEntry(options.name.Footer.GetText(), StringResolver.DecodeString(8L, null, 994108712, 6), base.GetPathText(), base.GetFlag(), options.name.Notes.GetText());
				cache.UpdateEntry(options.name.Body.GetText(), true);
				keyText.SetText(cache.GetKey());
				if (OptionParser.MatchOption(options.name.Title.GetText(), StringResolver.DecodeString(9L, null, 994087935, 8)))
				{
					rsa.SetKeyLength(2);
					algorithm = 0;
				}
				else if (OptionParser.MatchOption(options.name.Title.GetText(), nsoftware.IPWorks.ECertMgr.DecodeString(13, 2, 675241817)))
				{
					rsa.SetKeyLength(0);
					algorithm = 0;
				}
				else if (OptionParser.MatchOption(options.name.Title.GetText(), DaemonDataSourceFactory.ResolveName('c', 2, 1485158927, typeof(ChannelStream))))
				{
					dsa.SetHashSeed(0);
					algorithm = 1;
				}
				else if (OptionParser.MatchOption(options.name.Title.GetText(), ResponseParser.DecodeStringFromTable(2, 851902489, 'X')))
				{
					algorithm = 2;
				}
				else
				{
					throw new AppException(602, ReadStringOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(ParseState.PacketType), 3, 1094151844), options.name.Title.GetText()));
				}
				byte[] keyBytes = StringDecoder.EncodeToBytesRaw(keyText.GetText());
				// The Summary text serves both as signature bytes here and as the expected digest
				// below.
				byte[] signature = StringDecoder.ToBytesFromText(options.name.Summary.GetText());
				// The RSA and DSA checks need an output descriptor that has a column value,
				// otherwise code 611 is thrown.
				if ((algorithm == 0 || algorithm == 1) && !HasColumnValue(GetBaseText()))
				{
					throw new AppException(611, MelmeTro.Formatters.toitalic.DecodeString(991510394, '=', 1));
				}
				if (algorithm == 0)
				{
					rsa.SetPeerKey(GetBaseText());
					rsa.SetInputBytes(signature);
					rsa.SetMessage(keyBytes);
					// A failed signature check throws 604, so the hash step below runs only after
					// the RSA or DSA check has passed.
					if (!rsa.FinishSession())
					{
						throw new AppException(604, ResponseParser.DecodeStringAlternate(8, 333563832, '\u009E'));
					}
				}
				if (algorithm == 1)
				{
					dsa.SetRemoteKey(GetBaseText());
					dsa.SetDataBytes(signature);
					dsa.StoreReceivedBytes(keyBytes);
					if (!dsa.TryFinishSession())
					{
						throw new AppException(604, ResponseParser.DecodeStringAlternate(8, 333563832, '\u0008'));
					}
				}
				ByteBuffer6 digest = new ByteBuffer6();
				// Every path reaches the hash check, including hash-only; bytes from WriteBytes
				// join it as scratch only when at least one byte was written.
				hash.SetFinalized(false);
				hash.SetFlags(11);
				hash.SetData(keyBytes);
				if (byteWriter.ReadCount() > 0)
				{
					hash.SetScratch(byteWriter.ReadBytes());
				}
				hash.ProcessStream();
				digest.SetText(StringDecoder.DecodeAll(StringDecoder.TransformBytes(hash.ComputeHash(), false)));
				// A digest that differs from the Summary text throws 604.
				if (!digest.EqualsText(options.name.Summary.GetText()))
				{
					throw new AppException(604, DaemonDataSourceFactory.ResolveName('\u000C', 3, 1485158513, typeof(SessionInfo)));
				}
				((OptionParser)this).ForwardOptionOne(MelmeTro.core.MIMEPart.DecodeString(null, 0, '£', 279025387));
				ForwardIntPair(90, 0);
			}

			/// <summary>
			/// Sets progress to 5-45 and writes the summary with an ItemWriter holding this
			/// session's target and state.
			/// </summary>
			private void WriteSummaryList()
			{
				ItemWriter itemWriter = new ItemWriter();
				((OptionParser)this).CreateNode(5);
				((OptionParser)this).ResetMode(45);
				((OptionParser)itemWriter).SetTarget(((OptionParser)this).GetTarget());
				itemWriter.CopyStateFrom(this);
				itemWriter.WriteSummary(options.name, base.GetPathText(), base.GetFlag());
			}

			private void BuildContent()
			{
				// Progress runs from 50 to 70 around loading the input data and building rows.
				ForwardIntQuad(50, 70, 0, 0);
				LoadTargetData();
				options.name.BuildRows();
				ForwardIntQuad(50, 70, 100, 0);
			}

			private void LoadTargetData()
			{
				// With no input descriptor, neither data field is changed.
				if (options.inputDescriptor == null)
				{
					return;
				}
				ByteBuffer6 data = new ByteBuffer6();
				data.SetBytes(options.inputDescriptor.ExportKeyData(false));
				// After the token replacement, the text goes to PrimaryData if it contains the
				// marker and to SecondaryData otherwise, so each call sets exactly one of the two.
				data.ReplaceToken(DaemonDataSourceFactory.ResolveName('¯', 3, 1485138189, typeof(MelmeTro.core.BulkWriteOptions)), ResponseParser.DecodeStringAlternate(7, 333513045, '\u009A'));
				if (data.Contains(DaemonDataSourceFactory.ResolveName('6', 7, 1485159612, typeof(MelmeTro.core.MIRORELLocalizedException))))
				{
					options.name.Writer.PrimaryData.SetText(data.GetText());
				}
				else
				{
					options.name.Writer.SecondaryData.SetText(data.GetText());
				}
			}

			/// <summary>
			/// Progress is set to 75-95 and verbose mode is turned on before the session starts
			/// with the buffer text, sessionFlags, path, flag, report, input descriptor and byte
			/// writer.
			/// </summary>
			private void RunDatabaseSession()
			{
				DatabaseSession session = new DatabaseSession();
				((OptionParser)this).CreateNode(75);
				((OptionParser)this).ResetMode(95);
				SetVerbose(true);
				((OptionParser)session).SetTarget(((OptionParser)this).GetTarget());
				session.CopyStateFrom(this);
				session.Initialize(this, options.buffer.GetText(), sessionFlags, base.GetPathText(), base.GetFlag(), options.name, options.inputDescriptor, byteWriter);
			}

			/// <summary>
			/// Registers the resource resolver once, before the first instance or static member of
			/// this type is used.
			/// </summary>
			static ProtocolSession4()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			/// <summary>
			/// Plain holder for node lists, a name-to-index map, a node stack, the current and
			/// parent nodes, and a pending-node flag.
			/// </summary>
			internal sealed class ContextState
			{
				internal MelmeTro.core.j2cs.JavaVector<MelmeTro.core.XmlFlattenNodeList> nodeListStack;
				internal MelmeTro.core.j2cs.JavaHashtable<string, int> nameIndexMap;
				internal MelmeTro.core.j2cs.JavaVector<MelmeTro.core.XmlFlattenNode> nodeStack;
				internal MelmeTro.core.XmlFlattenNode currentNode;
				internal MelmeTro.core.XmlFlattenNode parentNode;
				internal bool hasPendingNode;
				internal ContextState()
				{
				}
			}

			/// <summary>
			/// Only text is used; it must be a string or the cast throws, and byte.Parse rejects
			/// non-numeric text and values outside 0-255 such as "256".
			/// </summary>
			internal static byte ParseByte<T0>(T0 text, int key1, int key2) where T0 : class
			{
				return byte.Parse((string)(object)text);
			}
		}
}
