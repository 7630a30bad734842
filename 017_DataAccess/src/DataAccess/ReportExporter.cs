using System;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ReportExporter : IOperationListener, IEventSink
	{
		public CoreStream OutputStream;

		public bool IsEnabled;

		private CommandBuilder commandBuilder;

		private QueryBuilder query;

		private ValueExtractor.ExtractionState state;

		private void Initialize(FeedContext a, ConfigNode b)
		{
			// IsReady is set before any output is built, so the nested ApplyParameters calls and
			// any re-entry see the exporter as started; the callers set it again afterwards.
			state.IsReady = true;
			state.Buffer.Append(ResponseParser.DecodeStringFromTable(2, 851947669, '8'));
			state.Buffer.Append(ResponseParser.DecodeStringAlternate(7, 333534541, '°'));
			state.Buffer.Append(MIMEPart.DecodeString(null, 4, '*', 278984921));
			state.Buffer.Append(ConnectionOption.DecodeString(9, 1116039504, 1));
			state.Buffer.Append(StringResolver.DecodeString(3L, null, 994166323, 6));
			state.Table.Put(ReturnValueCommand.DecodeTableEntry(1079471457, 8, 2, 7L), DaemonDataSourceFactory.ResolveName('\u0002', 0, 1485124079, typeof(DonePacketHandler)));
			state.Table.Put(nsoftware.IPWorks.ECertMgr.DecodeString(12, 4, 675263088), DaemonDataSourceFactory.ResolveName('7', 2, 1485127459, typeof(EntryExporter)));
			state.Table.Put(ConnectionOption.DecodeString(7, 1116038677, 6), ReturnValueCommand.DecodeTableEntry(1079498918, 18, 1, 2L));

			// The source node is filled in from the context only once. Later calls keep whichever
			// node was found first, including one set by Prepare or WriteError.
			if (a != null && state.Source == null)
			{
				state.Source = a.GetFirstEntry() as ConfigNode;
			}

			if (state.Source != null)
			{
				state.Source.TrySetValue(TDS_Token.DecodeCachedString(typeof(UserForm.FieldEntry), 1, 1094187599), ConfigParser.EscapeText(DaemonDataSourceFactory.ResolveName('p', 5, 1485123644, typeof(Community.CsharpSqlite.Sqlite3.smdxSync))));
				JavaHashtable attributes = (JavaHashtable)state.Source.EnsureAttributes();
				JavaEnumeration keys = (JavaEnumeration)ConfigParser.GetKeyEnumerator(attributes);
				while (keys.HasMoreElements())
				{
					string key = (string)keys.NextElement();
					string value = (string)attributes.Get(key);
					commandBuilder.BuildCommand(key, value);
					// An attribute key already in the table keeps its first value. Duplicates are
					// still run through the command builder but add nothing to the buffer.
					if (state.Table.Get(key) == null)
					{
						state.Table.Put(key, commandBuilder.Result);
						state.Buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079453765, 0, 2, 3L), commandBuilder.Result, 270, 280));
					}
				}
				// The source node's parameters are applied before the caller's node. Because
				// existing table entries are never overwritten, the source wins whenever both name
				// the same parameter.
				ApplyParameters(state.Source);
			}

			if (b != null)
			{
				ApplyParameters(b);
			}
			state.Buffer.Append(TDS_Token.DecodeCachedString(typeof(StringDecoder), 2, 1094168025));

			// A query resolved by Prepare takes precedence. Without one and without a source node,
			// a fixed fallback is written. Otherwise the script is generated from the table.
			if (query != null)
			{
				state.Buffer.Append(query.BuildCommand());
			}
			else if (state.Source == null)
			{
				state.Buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('8', 5, 1485123705, typeof(EvdeFen.Sql.SqlSelectUnionStatement)), ConfigParser.EscapeText(DaemonDataSourceFactory.ResolveName('\u001C', 0, 1485123641, typeof(execmodel.GroupValue))), TDS_Token.DecodeCachedString(typeof(CacheStatement), 5, 1094187551), '¨', 194));
			}
			else
			{
				ScriptGenerator generator = new ScriptGenerator(state.Table, true, state.Source);
				generator.IsLegacyMode = true;
				generator.UseTransactions = false;
				state.Buffer.Append(generator.GetScript());
			}
		}

		/// <summary>
		/// Adds each "name:..." entry of the node to the table unless that name is already present.
		/// Entries without a colon are skipped.
		/// </summary>
		private void ApplyParameters(ConfigNode a)
		{
			JavaVector values = (JavaVector)a.BuildValueList(null, false);
			for (int index = 0; index < values.Size(); index++)
			{
				string entry = (string)values.ElementAt(index);
				// Only the text before the first colon is used as the parameter name, so "id:5"
				// yields "id".
				int separator = Sha256Variant.IndexOfChar<string>(entry, ':', 911, 1017);
				if (separator == -1)
				{
					continue;
				}
				string name = Converter.GetSubstring(entry, 0, separator);
				if (SmpSessionTable.KeysEqual<string, string>(name, TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.DoubleSum), 4, 1094182881), 'µ', 'Û'))
				{
					continue;
				}
				if (state.Table.Get(name) != null)
				{
					continue;
				}
				string value = a.LookupString(name);
				// A parameter with no string value still gets a table entry, built from its name,
				// so later lookups treat it as present and it is not processed twice.
				if (value == null)
				{
					state.Table.Put(name, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333533636, 'B'), name, DaemonDataSourceFactory.ResolveName('P', 2, 1485126868, typeof(Community.CsharpSqlite.Sqlite3.dxCollNeeded)), 'Ř', 306));
					state.Buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453624, 15, 0, 12L), name, DaemonDataSourceFactory.ResolveName('\u0098', 2, 1485126868, typeof(LookupTables.FixedBlock1024)), '{', 17));
				}
				else
				{
					commandBuilder.BuildCommand(name, value);
					state.Table.Put(name, commandBuilder.Result);
					state.Buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079453761, 19, 6, 4L), commandBuilder.Result, 348, 330));
				}
			}

			// A default is added only when the key is still absent, so a value from the attributes
			// or parameters is never replaced.
			if (state.Table.Get(nsoftware.IPWorks.ECertMgr.DecodeString(15, 4, 675263088)) == null)
			{
				state.Table.Put(nsoftware.IPWorks.ECertMgr.DecodeString(12, 5, 675263089), DaemonDataSourceFactory.ResolveName('9', 7, 1485127462, typeof(ConnPropCollection)));
			}
			state.Buffer.Append(MelmeTro.Formatters.toitalic.DecodeString(991531009, 'h', 6));
		}

		/// <summary>
		/// The first event triggers initialization, so the preamble is written exactly once before
		/// any per-event script.
		/// </summary>
		public void OnEvent(FeedContext a, ConfigNode b)
		{
			if (!state.IsReady)
			{
				this.Initialize(a, b);
				this.state.IsReady = true;
			}
			// Unlike the script in Initialize, this generator is built over the caller's node
			// rather than the source node.
			ScriptGenerator generator = new ScriptGenerator(state.Table, false, b);
			generator.IsLegacyMode = true;
			state.Buffer.Append(generator.GetScript());
			Flush(a);
		}

		public void WriteClosing(FeedContext a)
		{
			if (!state.IsReady)
			{
				this.Initialize(a, null);
				this.state.IsReady = true;
			}
			state.Buffer.Append(TDS_Token.DecodeCachedString(typeof(ExceptionHelper), 8, 1094187104));
			Flush(a);
		}

		/// <summary>
		/// Sends the whole buffer as ASCII and then empties it. If neither the assigned stream nor
		/// the context's stream is a CoreStream, the text is dropped but the buffer is still
		/// cleared.
		/// </summary>
		private void Flush(FeedContext a)
		{
			try
			{
				object stream = this.OutputStream;
				byte[] bytes = ByteConverter.EncodeAsciiBytes(ObjectHelper.ToText<object>(this.state.Buffer, 700, 'ʋ'));
				// An assigned OutputStream always takes priority over the context's stream.
				if (stream == null && a.InputStream != null)
				{
					stream = a.InputStream;
				}
				CoreStream coreStream = stream as CoreStream;
				if (coreStream != null)
				{
					coreStream.Write(bytes);
					coreStream.Flush();
				}
				// The buffer is replaced only after a successful write. On failure the text stays
				// in the buffer and the error is rethrown wrapped.
				this.state.Buffer = new ByteBuffer();
			}
			catch (Exception innerException)
			{
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(10, 2, 675279682), QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(2, 851947911, '\x001A'), ProtocolException.FormatException(innerException), 3, 21));
			}
		}

		public void WriteError(FeedContext a, MIRORELException b)
		{
			string message = ResponseParser.DecodeStringAlternate(4, 333513046, '+');
			message = QueryPreparationStatement.ConcatenateValues<string, string>(message, b.GetMessage(), 261, 275);

			// When an error occurs before initialization, the error message is stored on the
			// source node first, so that Initialize emits it together with the other attributes.
			if (!state.IsReady)
			{
				IProviderContext provider = (IProviderContext)NullFactory.CreateNullValue();
				if (provider != null)
				{
					try
					{
						// Logging is best effort. A failure here must not stop the error report
						// from being written.
						provider.GetStore().WriteStatus(501, message);
					}
					catch (Exception)
					{
					}
				}

				if (a != null && state.Source == null)
				{
					state.Source = a.GetFirstEntry() as ConfigNode;
				}
				if (state.Source != null)
				{
					state.Source.SetValue(ResponseParser.DecodeStringAlternate(3, 333518783, '¦'), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('l', 2, 1485123747, typeof(AesCore)), b.GetMessage(), 537, 527));
					state.Source.SetValue(MelmeTro.Formatters.toitalic.DecodeString(991548578, 'E', 3), QueryPreparationStatement.ConcatenateValues<string, string>(TDS_Token.DecodeCachedString(typeof(ClusterDataContext), 1, 1094187934), b.GetMessage(), 301, 315));
				}

				this.Initialize(a, null);
				this.state.IsReady = true;
			}

			state.Buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('¦', 8, 1485123736, typeof(ExpressionRewriter)), ConfigParser.EscapeText(b.GetCode()), StringResolver.DecodeString(0L, null, 994166434, 7), 'ǰ', 410));
			state.Buffer.Append(DaemonDataSourceFactory.ResolveName('\u00A0', 2, 1485123716, typeof(PipelineBase)) + ConfigParser.EscapeText(message) + nsoftware.IPWorks.ECertMgr.DecodeString(1, 4, 675279736));
			Flush(a);
		}

		/// <summary>
		/// The page on top of the result state's stack decides the query. Only when there are no
		/// pages is a named query looked up from the source node. This path assumes the source node
		/// is not null.
		/// </summary>
		public void Prepare(FeedContext a)
		{
			if (state.Source == null)
			{
				this.state.Source = a.GetFirstEntry() as ConfigNode;
			}

			if (a.ResultState.Pages.Count() > 0)
			{
				PageNode page = (PageNode)a.ResultState.Pages.Peek();
				if (page != null)
				{
					this.query = page.GetPage();
				}
				return;
			}

			string name = state.Source.TryGetValue(DaemonDataSourceFactory.ResolveName('Ì', 6, 1485127329, typeof(SqlExpressionRewriter2)), false) as string;
			if (name != null)
			{
				query = (QueryBuilder)a.ResultState.Queries.Get(name);
			}
		}

		public ReportExporter()
		{
			state = new ValueExtractor.ExtractionState();
			state.Buffer = new ByteBuffer();
			state.IsReady = false;
			state.Source = null;
			OutputStream = null;
			IsEnabled = true;
			commandBuilder = new CommandBuilder();
			state.Table = new JavaHashtable();
			query = null;
		}

		static ReportExporter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
