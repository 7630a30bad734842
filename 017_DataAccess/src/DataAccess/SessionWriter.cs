/*
 * Turns feed events into text in the buffer at output.Ⴅ and sends it as ASCII bytes to a stream. A
 * header is written once, by whichever of OnEvent, WriteClosing or WriteError runs first, and
 * headerWritten guards it. Every public write ends with Flush, which writes the buffer and starts
 * a new one. Prepare is meant to run first: it picks Channel and the query builder in output.Ⴓ
 * that WriteHeader appends. The hashtable in output.Ⴐ is shared by the header, the renderers and
 * each ScriptGenerator.
 */
using System;
using System.Collections;
using System.Text;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class SessionWriter : IOperationListener, IEventSink
	{
		/// <summary>
		/// Does nothing for a null config. Otherwise each list entry is split at its first colon,
		/// and its prefix is looked up in config. An entry "a:b", with "a" resolving to "X",
		/// appends X once and "b" twice. Entries with no colon, or whose prefix does not resolve,
		/// are skipped.
		/// </summary>
		private void WriteWarnings(ConfigNode config)
		{
			if (config != null)
			{
				this.output.Ⴅ.Append(TDS_Token.DecodeCachedString(typeof(TDSSqlModifier), 5, 1094125710));
				this.output.Ⴅ.Append(ResponseParser.DecodeStringFromTable(1, 851943918, 'ô'));
				object o = config.GetValueList(ResponseParser.DecodeStringFromTable(1, 851956681, 'ç'));
				// The list value must be a JavaVector; the as-cast is repeated on each pass.
				for (int i = 0; i < (o as JavaVector).Size(); i++)
				{
					string text = (string)(o as JavaVector).ElementAt(i);
					// Only the first colon counts, so "a:b:c" splits into "a" and "b:c".
					int num = text.IndexOf(':');
					if (num != -1)
					{
						string text2 = config.LookupString(Converter.GetSubstring(text, 0, num));
						if (text2 != null)
						{
							text = Converter.GetSubstring(text, num + 1);
							this.output.Ⴅ.Append(string.Concat(new string[]
							{
								ConnectionOption.DecodeString(5, 1116043032, 4),
								text2,
								MelmeTro.Formatters.toitalic.Ⴃ(991535315, '\u0015', 4),
								text,
								ResponseParser.DecodeStringFromTable(7, 851943929, '|'),
								text,
								DaemonDataSourceFactory.ResolveName('\u001B', 3, 1485123656, typeof(AssemblyResolver.ResultHandler))
							}));
						}
					}
				}
				this.output.Ⴅ.Append(ResponseParser.DecodeStringFromTable(3, 851943819, ';'));
			}
		}

		/// <summary>
		/// Four fixed entries go into output.Ⴐ before any channel attribute. Because of the null
		/// check further down, channel attributes with those keys are never stored.
		/// </summary>
		private void WriteHeader(FeedContext context, ConfigNode config)
		{
			this.headerWritten = true;
			this.output.Ⴅ.Append(ResponseParser.DecodeStringFromTable(6, 851947665, '¤'));
			this.output.Ⴅ.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 5, 675268169));
			this.output.Ⴅ.Append(ConnectionOption.DecodeString(0, 1116039509, 4));
			this.output.Ⴅ.Append(ResponseParser.DecodeStringAlternate(8, 333538563, '<'));
			this.output.Ⴅ.Append(MelmeTro.Formatters.toitalic.Ⴃ(991535333, '\u0091', 6));
			this.output.Ⴐ.Put(ReturnValueCommand.DecodeTableEntry(1079471458, 6, 1, 4L), DaemonDataSourceFactory.ResolveName('S', 4, 1485124075, typeof(FormulaColumnRewriter3)));
			this.output.Ⴅ.Append(ResponseParser.DecodeStringAlternate(6, 333534540, '\n'));
			this.output.Ⴐ.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675263093), DaemonDataSourceFactory.ResolveName('\u000F', 6, 1485127463, typeof(ISettingsValidator)));
			this.output.Ⴐ.Put(ResponseParser.DecodeStringAlternate(4, 333538752, 'ô'), ResponseParser.DecodeStringFromTable(4, 851943853, 'G'));
			this.output.Ⴐ.Put(ConnectionOption.DecodeString(15, 1116038676, 7), ReturnValueCommand.DecodeTableEntry(1079498918, 30, 1, 3L));
			// Channel is taken from context only when nothing set it first, such as Prepare or a
			// caller.
			if (context != null && this.Channel == null)
			{
				this.Channel = context.GetFirstEntry();
			}
			if (this.Channel != null)
			{
				this.Channel.TrySetValue(TDS_Token.DecodeCachedString(typeof(KeyExporter), 5, 1094187595), ConfigParser.EscapeText(DaemonDataSourceFactory.ResolveName('y', 1, 1485123640, typeof(ResourceApplier))));
				Hashtable headerParams = this.Channel.EnsureAttributes();
				JavaEnumeration enumeration = (JavaEnumeration)ConfigParser.GetKeyEnumerator(headerParams as JavaHashtable);
				// Each attribute is built into a command, but only keys not yet in output.Ⴐ are
				// stored and appended. The first value for a key wins.
				while (enumeration.HasMoreElements())
				{
					string key = (string)enumeration.NextElement();
					string value = (string)(headerParams as JavaHashtable).Get(key);
					this.commandBuilder.BuildCommand(key, value);
					if (this.output.Ⴐ.Get(key) == null)
					{
						this.output.Ⴐ.Put(key, this.commandBuilder.Result);
						this.output.Ⴅ.Append(ReturnValueCommand.DecodeTableEntry(1079453775, 5, 8, 10L) + this.commandBuilder.Result);
					}
				}
				// Channel is rendered before config, both against the same table.
				this.output.Ⴅ.Append(ConfigParser.RenderNode(this.Channel, this.output.Ⴐ, false));
			}
			if (config != null)
			{
				this.output.Ⴅ.Append(ConfigParser.RenderNode(config, this.output.Ⴐ, false));
			}
			this.output.Ⴅ.Append(TDS_Token.DecodeCachedString(typeof(Sha384Algorithm), 2, 1094168025));
			this.output.Ⴅ.Append(ResponseParser.DecodeStringFromTable(3, 851943786, 'V'));
			// Warnings are written when Channel is null or lacks the named nodes. If the node's
			// value matches the fixed string, warnings are written and the value gets a null
			// appended; any other value writes no warnings.
			if (this.Channel == null || this.Channel.FindNodes(ResponseParser.DecodeStringFromTable(2, 851951478, '%'), false) == null)
			{
				this.WriteWarnings(config);
			}
			else if (string.Equals(this.Channel.TryGetValue(ResponseParser.DecodeStringFromTable(2, 851951478, '\u0090'), false), ConnectionOption.DecodeString(13, 1116044817, 4)))
			{
				this.WriteWarnings(config);
				this.Channel.AppendValue(ResponseParser.DecodeStringFromTable(6, 851951474, '\u0010'), (string)null);
			}
			// Set by Prepare, either from the top page scope or from a named query.
			if (this.output.Ⴓ != null)
			{
				this.output.Ⴅ.Append(this.output.Ⴓ.BuildCommand());
			}
			// With no channel a fixed escaped text stands in for the script. Otherwise the channel
			// script is generated with transactions disabled.
			if (this.Channel == null)
			{
				this.output.Ⴅ.Append(DaemonDataSourceFactory.ResolveName('\u008D', 2, 1485115296, typeof(ResourceHolder)) + ConfigParser.EscapeText(DaemonDataSourceFactory.ResolveName('õ', 6, 1485123647, typeof(ColumnNormalizer))) + TDS_Token.DecodeCachedString(typeof(LineDecodingStream), 2, 1094187544));
			}
			else
			{
				ScriptGenerator generator = new ScriptGenerator(this.output.Ⴐ, true, this.Channel);
				generator.UseTransactions = false;
				this.output.Ⴅ.Append(generator.GetScript());
			}
		}

		/// <summary>
		/// The first call writes the header with this config. A null context leaves the generator's
		/// transaction default in place.
		/// </summary>
		public void OnEvent(FeedContext context, ConfigNode config)
		{
			if (!this.headerWritten)
			{
				this.WriteHeader(context, config);
				this.headerWritten = true;
			}
			ScriptGenerator generator = new ScriptGenerator(this.output.Ⴐ, false, config);
			if (context != null && !context.ResultState.UseTransactions)
			{
				generator.UseTransactions = false;
			}
			this.output.Ⴅ.Append(generator.GetScript());
			this.Flush(context);
		}

		/// <summary>
		/// Writes the header with no config if nothing was written yet, so even an empty feed gets
		/// one before the closing text.
		/// </summary>
		public void WriteClosing(FeedContext context)
		{
			if (!this.headerWritten)
			{
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.output.Ⴅ.Append(StringResolver.DecodeString(2L, null, 994169784, 6));
			this.output.Ⴅ.Append(TDS_Token.DecodeCachedString(typeof(RegistryValueReader2), 2, 1094125595));
			this.Flush(context);
		}

		/// <summary>
		/// The Stream field is used when it is a CoreStream; otherwise context.InputStream is
		/// tried. If neither is a CoreStream, nothing is written, but the buffer is still replaced
		/// and its text is lost. On any exception the buffer is kept and the exception is rethrown
		/// as MIRORELException.
		/// </summary>
		private void Flush(FeedContext context)
		{
			try
			{
				object stream = this.Stream;
				object obj = ByteConverter.EncodeAsciiBytes(this.output.Ⴅ.ToString());
				if (!(stream is CoreStream) && context != null && context.InputStream != null)
				{
					stream = context.InputStream;
				}
				if (stream is CoreStream)
				{
					(stream as CoreStream).Write(obj as byte[]);
					(stream as CoreStream).Flush();
				}
				this.output.Ⴅ = new ByteBuffer();
			}
			catch (Exception e)
			{
				throw new MIRORELException(ConnectionOption.DecodeString(15, 1116043205, 5), ReturnValueCommand.DecodeTableEntry(1079498717, 16, 4, 5L) + ProtocolException.FormatException(e));
			}
		}

		/// <summary>
		/// The text is a fixed prefix plus the error message. Before the header exists, the message
		/// and the code are stored on Channel so the header carries them. This needs Channel
		/// already set, or a context whose first entry is non-null.
		/// </summary>
		public void WriteError(FeedContext context, MIRORELException error)
		{
			string text = ResponseParser.DecodeStringAlternate(7, 333513045, '\u000B');
			text = text + error.GetMessage();
			if (!this.headerWritten)
			{
				if (context != null && this.Channel == null)
				{
					this.Channel = context.GetFirstEntry();
				}
				this.Channel.SetValue(ResponseParser.DecodeStringAlternate(6, 333518778, 'â'), ResponseParser.DecodeStringFromTable(4, 851960671, '\u0089') + text);
				this.Channel.SetValue(MelmeTro.Formatters.toitalic.Ⴃ(991548577, '§', 0), DaemonDataSourceFactory.ResolveName('#', 3, 1485114920, typeof(nsoftware.core.IJsonpEvents)) + error.GetCode() + nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675268196) + text);
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.output.Ⴅ.Append(DaemonDataSourceFactory.ResolveName('\u001F', 2, 1485123730, typeof(MelmeTro.Formatters.fileext)) + ConfigParser.EscapeText(error.GetCode()) + StringResolver.DecodeString(14L, null, 994166434, 7));
			this.output.Ⴅ.Append(DaemonDataSourceFactory.ResolveName('H', 0, 1485123718, typeof(MessageHolder)) + ConfigParser.EscapeText(text) + nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675279736));
			this.Flush(context);
		}

		/// <summary>
		/// context must be non-null. A non-empty scope stack takes precedence and skips the
		/// named-query lookup.
		/// </summary>
		public void Prepare(FeedContext context)
		{
			if (this.Channel == null)
			{
				this.Channel = context.GetFirstEntry();
			}
			if (context.ResultState.Scopes.Count() > 0)
			{
				// Peek leaves the scope on the stack.
				PageNode page = (PageNode)context.ResultState.Scopes.Peek();
				if (page != null)
				{
					this.output.Ⴓ = (QueryBuilder)page.GetPage();
				}
				return;
			}
			// Without this channel value, output.Ⴓ keeps its previous value. A name that maps to a
			// non-QueryBuilder sets it to null.
			string text = this.Channel.TryGetValue(DaemonDataSourceFactory.ResolveName('>', 6, 1485127329, typeof(TextLineFormatter)), false);
			if (text != null)
			{
				this.output.Ⴓ = context.ResultState.Queries.Get(text) as QueryBuilder;
			}
		}

		public SessionWriter() : base()
		{
			this.headerWritten = false;
			this.Channel = null;
			this.Stream = null;
			this.output.Ⴅ = new ByteBuffer();
			this.output.Ⴓ = null;
			this.commandBuilder = new CommandBuilder();
			this.output.Ⴐ = new JavaHashtable();
		}

		/// <summary>
		/// Runs once, before the type is first used.
		/// </summary>
		static SessionWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Set inside WriteHeader, so no later call writes a second header.
		/// </summary>
		private bool headerWritten;

		/// <summary>
		/// Public, so a caller may preset it; otherwise it is taken from the context's first entry.
		/// </summary>
		public ConfigNode Channel;

		/// <summary>
		/// Preferred target in Flush.
		/// </summary>
		public CoreStream Stream;

		private CommandBuilder commandBuilder;

		private EvdeFen.Functions.DAYOFMONTH.da output;
	}
}
