using System;
using System.Collections;

namespace DataAccess
{
	internal sealed partial class FeedSession : IEventSink
	{
		MelmeTro.MIRORELCallback callback;

		bool started;

		QueryBuilder queryBuilder;

		ListenerState state;

		static FeedSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public FeedSession(MelmeTro.MIRORELCallback cb)
		{
			state = new ListenerState();
			callback = null;
			started = false;

			state.Error = null;
			state.Listener = null;
			state.Items = null;

			queryBuilder = null;

			callback = cb;
		}

		/// <summary>
		/// Collecting is off unless asked for; GetResults then returns null.
		/// </summary>
		public void InitializeResults(bool b)
		{
			if (b) state.Items = new MelmeTro.core.j2cs.JavaVector();
		}

		public MelmeTro.core.j2cs.JavaVector GetResults()
		{
			return state.Items;
		}

		public void OnEvent(FeedContext context, ConfigNode node)
		{
			// The first event starts the session: a writer is picked only when no callback is set,
			// and Prepare runs once, before any row is written.
			if (!started)
			{
				if (callback == null)
				{
					SelectListener(context);
				}
				else
				{
					// With a callback, the first event's pool entry may name a query builder in
					// the result state, which then receives the metadata. A missing name or
					// builder is skipped.
					object entry = context.PopPoolEntry();
					string name = (entry as ConfigNode).TryGetValue(DaemonDataSourceFactory.ResolveName('^', 0, 1485127335, typeof(SettingsLoader)), false) as string;
					if (name != null)
						queryBuilder = (QueryBuilder)context.ResultState.Queries.Get(name);
					if (queryBuilder != null)
						queryBuilder.WriteMetadata(entry as ConfigNode);
				}

				// With a callback, no listener is ever picked here, so started stays false and
				// this block runs again on each event.
				if (state.Listener != null)
				{
					started = true;
					state.Listener.Prepare(context);
				}
			}

			object copy = null;
			// When this flag is set, the row is copied before its values are cleared, and the copy
			// is what gets collected or passed to the callback.
			if (context.ResultState.CopyRows)
			{
				copy = ConfigNode.ShallowCopy(node, false);
				node.ClearValues(ResponseParser.DecodeStringFromTable(1, 851956681, 'ø'));
			}

			if (state.Items != null)
			{
				if (copy != null)
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(state.Items, copy as ConfigNode, 781, 828);
				}
				else
				{
					// Without a copy, collected rows get their own node with the same children,
					// because the live node may be reused for later rows.
					ConfigNode row = new ConfigNode();
					if (node.IsUnlocked())
						row.SetMode(true);
					row.CopyChildrenFrom(node, false);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(state.Items, new VectorMirorelItem(row), 339, 354);
				}
			}

			if (callback == null)
			{
				if (state.Listener != null)
					state.Listener.OnEvent(context, node);
			}
			else
			{
				VectorMirorelItem item = null;
				if (copy != null)
					item = new VectorMirorelItem(copy as ConfigNode);
				else
					item = new VectorMirorelItem(node);
				callback.FireItem(item);
			}
		}

		/// <summary>
		/// Ends the batch, and starts the session first if no row came in. A recorded format error
		/// is written before the closing output.
		/// </summary>
		public void ProcessBatch(FeedContext context)
		{
			if (!started)
			{
				if (callback == null)
					SelectListener(context);
				if (state.Listener != null)
				{
					started = true;
					state.Listener.Prepare(context);
				}
			}

			// Only a listener can report the error; with no listener the recorded error is dropped
			// here.
			if (state.Error != null && state.Listener != null)
				HandleError(context, state.Error);

			if (state.Listener != null)
				state.Listener.WriteClosing(context);
		}

		private void SelectListener(FeedContext context)
		{
			// Runs once per session at most in effect: an existing listener is kept, and with no
			// input stream no listener is picked, so later steps skip writing.
			if (state.Listener != null || context.InputStream == null)
				return;

			object value = context.ResultState.Format;
			string format = value as string;

			// One format name means no writer at all: the method returns before the fallback and
			// before connection settings are applied, so the listener stays null.
			if (value is string && SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('\u0014', 1, 1485114822, typeof(CodecOptions)), 'Ę', 'Ŷ'))
				return;

			// A null format or this name leaves the listener unset here, so it falls through to
			// the default writer below.
			if (format == null || SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringAlternate(7, 333513045, '\u000B'), 'Ɇ', 'Ȩ'))
			{
			}
			else if (SmpSessionTable.KeysEqual<string, string>(format, TDS.Core.TDS_Token.DecodeCachedString(typeof(StringTable), 8, 1094182808), 'X', '6'))
				state.Listener = new HtmlDetailFormatter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.MemPage), 6, 1094158593), 'ķ', 'ř'))
				state.Listener = new ResultExporter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.Formatters.toitalic.Ⴃ(991531080, '\u001A', 8), '\u0085', 'ë'))
				state.Listener = new QueryWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675280834), 'Ů', 'Ā'))
				state.Listener = new ReportExporter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.IEPBKDFEvents), 2, 1094182887), 'ɺ', 'Ȕ'))
				state.Listener = new SessionWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringFromTable(7, 851948192, 'n'), '͂', '̬'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('x', 7, 1485127610, typeof(MultiQueryPageProvider)), 'w', '\u0019'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.Formatters.toitalic.Ⴃ(991536079, 'á', 7), 'ʶ', '˘'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.ConnectionOption.DecodeString(0, 1116042884, 0), 'η', 'ϙ'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, TDS.Core.TDS_Token.DecodeCachedString(typeof(StringIndexHelper), 2, 1094186339), 'Ɲ', 'ǳ'))
				state.Listener = new BatchWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.ConnectionOption.DecodeString(12, 1116040115, 3), 'ȕ', 'ɻ'))
				state.Listener = new CommandScriptRunner();
			else if (SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('á', 0, 1485127559, typeof(MelmeTro.core.CacheWatcher)), 'ˊ', 'ʤ'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675269186), 'Ο', 'ϱ'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ReturnValueCommand.DecodeTableEntry(1079471038, 7, 7, 8L), 'ʏ', 'ˡ')
				|| SmpSessionTable.KeysEqual<string, string>(format, ReturnValueCommand.DecodeTableEntry(1079494384, 5, 1, 1L), 'Ǳ', 'Ɵ'))
				state.Listener = new SqlCommandWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, StringResolver.DecodeString(4L, null, 994165582, 1), 'Ǉ', 'Ʃ'))
				state.Listener = new ReportWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'M', 278984572), '̬', '͂'))
				state.Listener = new TemplateWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringFromTable(6, 851948186, '3'), '͞', '̰'))
				state.Listener = new FormPostWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringAlternate(8, 333533263, '^'), '\u008A', 'ä'))
				state.Listener = new ReportBuilder();
			else if (SmpSessionTable.KeysEqual<string, string>(format, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675280881), 'Ɉ', 'Ȧ'))
				state.Listener = new RecordWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('¡', 7, 1485127532, typeof(ContainerWriter)), 'Ǔ', 'ƽ'))
				state.Listener = new ReportExporter2();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'þ', 278984555), 'Ň', 'ĩ'))
				state.Listener = new SessionRowLoader();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ReturnValueCommand.DecodeTableEntry(1079494364, 8, 1, 1L), 'v', '\u0018'))
				state.Listener = new SqlCommandWriter2();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringFromTable(4, 851948183, '\u0081'), 'é', '\u0087')
				|| SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringFromTable(1, 851952761, '~'), 'Ĝ', 'Ų'))
				state.Listener = new ConnectionEventHandler();
			else if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringAlternate(8, 333537989, '²'), '̎', '͠'))
				state.Listener = new ScriptWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Þ', 278980451), '&', 'H'))
				state.Listener = new FeedJsonWriter();
			else if (SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('e', 8, 1485114428, typeof(BitBuffer)), 'Ô', 'º'))
				state.Listener = new JsonSchemaWriter();
			else
			{
				// Any format not matched above is offered to the context as a custom formatter; a
				// throw from the factory is swallowed and treated as no formatter.
				object formatter = null;
				try
				{
					formatter = context.CreateFeedFormatter(format);
				}
				catch (Exception)
				{
				}

				if (formatter is MelmeTro.MIRORELFeedFormatter)
				{
					state.Listener = new FeedFormatterAdapter(formatter as MelmeTro.MIRORELFeedFormatter);
				}
				else
				{
					// The error is only recorded here, not thrown; it is written out later through
					// the default writer when the batch is processed.
					state.Error = new MelmeTro.MIRORELException(
						TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxPC_Destroy), 0, 1094187646),
						ResponseParser.DecodeStringFromTable(5, 851944040, 'D') + format + DaemonDataSourceFactory.ResolveName('B', 6, 1485114420, typeof(ConnectionOptions2)));
				}
			}

			// Every path that reaches this point ends with a listener, and the stored format name
			// is overwritten so later readers see the default format.
			if (state.Listener == null)
			{
				state.Listener = new SessionWriter();
				context.ResultState.Format = TDS.Core.TDS_Token.DecodeCachedString(typeof(ProxyFormula), 6, 1094182883);
			}

			ConfigParser.ApplyConnectionSettings(context);
		}

		/// <summary>
		/// Starts the session if needed so the error goes through the chosen writer.
		/// </summary>
		public void HandleError(FeedContext context, MelmeTro.MIRORELException error)
		{
			if (!started)
			{
				if (callback == null)
					SelectListener(context);
				if (state.Listener != null)
				{
					started = true;
					state.Listener.Prepare(context);
				}
			}

			// Without a writer the error is rethrown to the caller instead of being lost.
			if (state.Listener == null)
				throw error;

			state.Listener.WriteError(context, error);
		}

		sealed class ListenerState
		{
			internal MelmeTro.MIRORELException Error;

			internal IOperationListener Listener;

			internal MelmeTro.core.j2cs.JavaVector Items;
		}

	}
}
