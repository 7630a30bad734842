/*
 * An abstract writer that builds text in a ByteBuffer, tracking an indentation depth and a
 * per-name counter table used to produce distinct identifiers. Append methods return the writer
 * itself, so calls can be chained. EndBlock raises the depth, TrimTrailing lowers it, and
 * AppendNewLine writes one indent unit per level. Enter, ResolveName and Leave keep the counter
 * table, where a name must be entered before it can be resolved. Static helpers pick a subclass by
 * format name and turn a separated path into normalized segments.
 */
using System;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal abstract class BufferedWriter
	{
		/// <summary>
		/// Protected internal so subclasses can write to it directly; ToString returns its current
		/// contents.
		/// </summary>
		protected internal ByteBuffer Output;
		/// <summary>
		/// Number of indent units written after each line separator; TrimTrailing clamps it at
		/// zero, while EndBlock has no upper limit.
		/// </summary>
		private int indent;
		/// <summary>
		/// While this is null, GetFlag and GetAttrOr return their supplied defaults.
		/// </summary>
		private MIRORELItem item;
		/// <summary>
		/// Counts maps a name to its nesting count: -1 means left as often as entered, 0 means
		/// entered once, and higher values mean repeated entries.
		/// </summary>
		private MelmeTro.core.CAST.NameTable names;

		public abstract string Describe();

		/// <summary>
		/// Runs the resolver registration once, before the type is first used.
		/// </summary>
		static BufferedWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BufferedWriter()
		{
			names = new MelmeTro.core.CAST.NameTable();
			Output = new ByteBuffer();
			indent = 0;
			names.Counts = new JavaHashtable<string, int>();
			item = null;
			try
			{
				// Enters one decoded name at construction so it can be resolved at once; a
				// MIRORELException from Enter is swallowed, so construction still succeeds.
				Enter(StringResolver.DecodeString(8L, null, 994165389, 1));
			}
			catch (MIRORELException)
			{
			}
		}

		public override string ToString()
		{
			return Output.ToString();
		}

		public BufferedWriter EndBlock()
		{
			// The depth rises before the decoded text is appended, so the next AppendNewLine
			// indents one more level.
			indent++;
			Output.Append(ResponseParser.DecodeStringAlternate(6, 333518266, 'Ò'));
			return this;
		}

		public BufferedWriter TrimTrailing()
		{
			indent--;
			if (indent < 0)
			{
				indent = 0;
			}
			// The length guard keeps the start index passed to GetSubstring from going negative;
			// when the output's tail matches the decoded text, the buffer is shortened by a
			// decoded length.
			if (Output.Length >= ResponseParser.DecodeStringAlternate(6, 333518266, '\u0082').Length
				&& string.Equals(ResponseParser.DecodeStringAlternate(0, 333518268, '\u001F'),
					MelmeTro.core.j2cs.Converter.GetSubstring(Output, Output.Length - ResponseParser.DecodeStringAlternate(5, 333518265, '\u008A').Length)))
			{
				Output.SetLength(Output.Length - ResponseParser.DecodeStringAlternate(2, 333518270, '\\').Length);
			}
			return this;
		}

		public BufferedWriter AppendNewLine()
		{
			Output.Append(Utilities.SYS_LINESEPARATOR);
			// Writes one unit per level, so at depth 2 two units follow the separator.
			for (int i = indent; i > 0; i--)
			{
				Output.Append(ResponseParser.DecodeStringAlternate(7, 333518267, 'J'));
			}
			return this;
		}

		public BufferedWriter BeginLine()
		{
			return Append2(ReturnValueCommand.DecodeTableEntry(1079453878, 1, 7, 10L)).AppendNewLine();
		}

		public BufferedWriter Append2(string text)
		{
			// Null text appends nothing here, whereas AppendEscaped writes a decoded placeholder
			// for null.
			if (text != null)
			{
				Output.Append(text);
			}
			return this;
		}

		public BufferedWriter AppendQuoted(string text)
		{
			// Delegates to AppendEscaped with decoded opening, line-start and closing strings.
			AppendEscaped(text,
				StringResolver.DecodeString(12L, null, 994161477, 6),
				StringResolver.DecodeString(5L, null, 994161483, 8),
				ResponseParser.DecodeStringAlternate(2, 333513040, 'æ'));
			return this;
		}

		public BufferedWriter AppendNode(TreeNode node)
		{
			// Quotes the string the node's navigator reads at the node's level and row count.
			return AppendQuoted(node.navigator.ReadString(node.level, node.rowCount));
		}

		public BufferedWriter AppendFormat(string format, params string[] args)
		{
			Output.Append(Utilities.FormatString(format, args));
			return this;
		}

		public BufferedWriter AppendTagged(string text)
		{
			// Uses the same escaping as AppendQuoted, with different decoded delimiters.
			return AppendEscaped(text,
				StringResolver.DecodeString(3L, null, 994163255, 1),
				MelmeTro.Formatters.toitalic.DecodeString(991531157, '\u0003', 5),
				StringResolver.DecodeString(10L, null, 994163252, 2));
		}

		public BufferedWriter RemoveChars(int count)
		{
			// Count must not exceed Output.Length, because no bounds check is made before
			// SetLength.
			Output.SetLength(Output.Length - count);
			return this;
		}

		public string ResolveName(string name)
		{
			// A name resolves only after Enter and while its count is not negative; an empty,
			// unknown or fully left name throws.
			if (Utilities.IsNullOrEmpty(name) || !names.Counts.ContainsKey(name) || names.Counts.Get(name) < 0)
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(4, 333533500, '('),
					string.Concat(ResponseParser.DecodeStringFromTable(7, 851948441, '\u0016'), name,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessThanGreaterThan), 5, 1094158635)));
			}
			int count = names.Counts.Get(name);
			// A count of 0 returns the bare name, so entering "x" three times resolves to "x",
			// then "x1", then "x2".
			if (count > 0)
			{
				name = string.Concat(name, count);
			}
			return name;
		}

		public string Enter(string name)
		{
			if (Utilities.IsNullOrEmpty(name))
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(7, 333533503, 'ô'),
					MelmeTro.core.MIMEPart.DecodeString(null, 1, '§', 278984404));
			}
			// An unseen name starts from -1, so its first Enter stores 0.
			int count = -1;
			if (names.Counts.ContainsKey(name))
			{
				count = names.Counts.Get(name);
			}
			names.Counts.Put(name, count + 1);
			return ResolveName(name);
		}

		public string Leave(string name)
		{
			if (Utilities.IsNullOrEmpty(name))
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(6, 333533502, 'F'),
					MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0012', 278984407));
			}
			// The name is resolved before the decrement, so Leave returns the same identifier its
			// matching Enter produced; after the last Leave the count is -1 and ResolveName throws
			// until the name is entered again.
			string result = ResolveName(name);
			names.Counts.Put(name, names.Counts.Get(name) - 1);
			return result;
		}

		public string ReadToken()
		{
			// ReadToken, Current and Pop each wrap Enter, ResolveName or Leave on a fixed decoded
			// name.
			return Enter(StringResolver.DecodeString(0L, null, 994165385, 5));
		}

		public string Current()
		{
			return ResolveName(StringResolver.DecodeString(5L, null, 994165385, 5));
		}

		public string Pop()
		{
			return Leave(StringResolver.DecodeString(4L, null, 994165380, 8));
		}

		public BufferedWriter AppendCurrent()
		{
			return Append2(Current());
		}

		public bool GetFlag(string name, bool defaultValue)
		{
			// Returns true only when the attribute equals the decoded text, ignoring case; a
			// missing name or attribute falls back to the default.
			if (item != null && !ConfigParser.IsMissingValue(name) && !ConfigParser.IsMissingValue(item.GetAttr(name)))
			{
				return ConfigParser.EqualsInvariantIgnoreCase(item.GetAttr(name), ReturnValueCommand.DecodeTableEntry(1079452913, 11, 8, 11L));
			}
			return defaultValue;
		}

		public string GetAttrOr(string name, string defaultValue)
		{
			if (item != null && !ConfigParser.IsMissingValue(name) && !ConfigParser.IsMissingValue(item.GetAttr(name)))
			{
				return item.GetAttr(name);
			}
			return defaultValue;
		}

		protected internal BufferedWriter AppendEscaped(string text, string open, string lineStart, string close)
		{
			if (text == null)
			{
				// Null text gets a decoded placeholder and no delimiters.
				return Append2(ResponseParser.DecodeStringFromTable(6, 851952766, '&'));
			}
			Output.Append(open);
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				switch (ch)
				{
					case '\b':
						Output.Append(DaemonDataSourceFactory.ResolveName('Î', 8, 1485130350, typeof(BufferTask)));
						break;
					case '\t':
						Output.Append(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u009A', 278968248));
						break;
					case '\n':
						// A newline closes the current segment, starts a new indented line and
						// reopens it with lineStart, so multi-line text becomes one delimited
						// piece per line.
						Output.Append(nsoftware.IPWorks.ECertMgr.DecodeString(7, 1, 675263415)).Append(close);
						AppendNewLine();
						Output.Append(lineStart);
						break;
					case '\f':
						Output.Append(ResponseParser.DecodeStringFromTable(6, 851953808, 'z'));
						break;
					case '\r':
						Output.Append(ReturnValueCommand.DecodeTableEntry(1079458717, 12, 0, 6L));
						break;
					case '"':
					case '\\':
						// Quote and backslash characters are prefixed with a backslash; the other
						// listed control characters map to decoded escapes.
						Output.Append('\\').Append(ch);
						break;
					default:
						Output.Append(ch);
						break;
				}
			}
			Output.Append(close);
			return this;
		}

		protected internal static string NormalizeText(string text)
		{
			// The three replacements run in order, and each one sees the text produced by the one
			// before it.
			text = Utilities.ReplaceString(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.CURRENT_TIME), 2, 1094158636), ResponseParser.DecodeStringAlternate(8, 333518617, 'ÿ'));
			text = Utilities.ReplaceString(text, ResponseParser.DecodeStringFromTable(0, 851956694, '\u007F'), ResponseParser.DecodeStringAlternate(0, 333518609, '\u001A'));
			text = Utilities.ReplaceString(text, ConnectionOption.DecodeString(0, 1116017350, 5), ResponseParser.DecodeStringAlternate(2, 333518611, 'J'));
			return text;
		}

		public void Fail(string message)
		{
			// Always throws, with Describe() appended to the message so the error identifies the
			// writer.
			throw new MIRORELException(ResponseParser.DecodeStringAlternate(1, 333533497, '¥'),
				string.Concat(message, ResponseParser.DecodeStringFromTable(2, 851948365, '\u000C'), Describe(),
					TDS.Core.TDS_Token.DecodeCachedString(typeof(HmacAlgorithm), 8, 1094158630)));
		}

		public static BufferedWriter Create(string format)
		{
			// A null or empty format selects QueryFormatter; the other names are matched
			// case-insensitively, and an unmatched name throws.
			if (Utilities.IsNullOrEmpty(format))
			{
				return new QueryFormatter();
			}
			if (Utilities.EqualIgnoreCaseInvariant(format, DaemonDataSourceFactory.ResolveName('k', 0, 1485126879, typeof(ColumnNameNormalizer)))
				|| Utilities.EqualIgnoreCaseInvariant(format, StringResolver.DecodeString(10L, null, 994165385, 8)))
			{
				return new RadioButtonConfigurator();
			}
			if (Utilities.EqualIgnoreCaseInvariant(format, MelmeTro.core.MIMEPart.DecodeString(null, 4, '*', 278984461)))
			{
				return new SequenceLabelProvider();
			}
			throw new MIRORELException(ResponseParser.DecodeStringAlternate(3, 333533499, '\u0085'),
				string.Concat(ResponseParser.DecodeStringAlternate(4, 333533640, '-'), format,
					TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IMimeEvents), 4, 1094158634)));
		}

		public static string ParseName(string path)
		{
			return SplitAndJoin(path, false);
		}

		public static string SplitAndJoin(string path, bool alternateRoot)
		{
			// Rewrites one decoded separator form into another before splitting, so both forms
			// split the same way.
			path = Utilities.ReplaceString(path, ResponseParser.DecodeStringAlternate(8, 333515560, ':'), TDS.Core.TDS_Token.DecodeCachedString(typeof(ExistsSubQuery), 5, 1094167586));
			string[] parts = (string[])Utilities.SplitString(path, true, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IETelnetEvents), 1, 1094167590));
			JavaVector segments = new JavaVector();
			if (alternateRoot)
			{
				segments.Add(StringResolver.DecodeString(13L, null, 994165419, 2));
			}
			else
			{
				segments.Add(ResponseParser.DecodeStringFromTable(7, 851948386, 'µ'));
			}
			// Stops before the last part, leaving the final segment out of the joined result;
			// FormatList returns that final segment instead.
			for (int i = 0; i < parts.Length - 1; i++)
			{
				// One decoded part removes the previous segment, which can include the root entry,
				// and another decoded part is skipped; every other part is normalized and kept.
				if (string.Equals(parts[i], ResponseParser.DecodeStringFromTable(5, 851954060, '\u0083')))
				{
					if (segments.Size() > 0)
					{
						segments.SetSize(segments.Size() - 1);
					}
				}
				else if (!string.Equals(parts[i], ResponseParser.DecodeStringFromTable(8, 851952772, '\u008C')))
				{
					segments.Add(NormalizeText(parts[i]));
				}
			}
			return Utilities.Join(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxCommit), 2, 1094158636), (string[])segments.ToArray(typeof(string)));
		}

		public static string FormatList(string path)
		{
			path = Utilities.ReplaceString(path, ResponseParser.DecodeStringAlternate(8, 333515560, 'Ù'), TDS.Core.TDS_Token.DecodeCachedString(typeof(StringResultList), 4, 1094167587));
			string[] parts = (string[])Utilities.SplitString(path, true, TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock15), 6, 1094167585));
			// An empty split throws; otherwise the last part is normalized and returned.
			if (parts.Length <= 0)
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(8, 333513050, 'S'),
					string.Concat(ConnectionOption.DecodeString(8, 1116040053, 3), path));
			}
			return NormalizeText(parts[parts.Length - 1]);
		}

		/// <summary>
		/// Holds four independent switches, each false until it is set.
		/// </summary>
		internal sealed class Flags2
		{
			internal bool Verbose;
			internal bool Strict;
			internal bool Quoted;
			internal bool Compact;

			internal Flags2()
			{
			}
		}
	}
}
