/*
 * Turns configuration nodes into delimited text records and streams them out. The delimiter is a
 * comma or a tab. ParseValues must run first: it picks the delimiter, the quoting flag and an
 * optional column list. The first WriteBody call then builds the header, and that header fixes
 * which fields every later row holds. WriteBody and WriteError add text to the shared buffer in
 * state, and FlushToStream writes that buffer to the context stream and then empties it.
 */
using System;

namespace DataAccess
{
	internal sealed class SqlCommandWriter : FormatterBase
	{
		/// <summary>
		/// Put between records. The header ends with it, and every body or error record after the
		/// first starts with it.
		/// </summary>
		private string lineTerminator;
		/// <summary>
		/// Counts the bodies written. When it is not zero, the next record starts with
		/// lineTerminator.
		/// </summary>
		private int rowCount;
		/// <summary>
		/// Holds the delimiter, the pending buffer and the quoting flag. It also holds the ordered
		/// field names taken from the header, which stay null until the header is built.
		/// </summary>
		private ScriptGenerator.ParseState state;

		/// <summary>
		/// Builds the header line and fills state.Values with the names of the columns it keeps, so
		/// BuildRow later emits fields in the same order. Skipped columns leave no empty slot.
		/// </summary>
		private string BuildHeader(ConfigNode node)
		{
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			// The column list comes either from the node or from the other member, depending on
			// the inherited flag.
			if (!Ⴐ)
			{
				base.Ⴍ = node.BuildValueList(null, false);
			}
			else
			{
				base.Ⴍ = this.ႭႤ();
			}
			bool first = true;
			for (int index = 0; index < base.Ⴍ.Size(); index++)
			{
				string name = (string)base.Ⴍ.ElementAt(index);
				ConnectionState2 column = ConfigParser.FindHandler(name) as ConnectionState2;
				// Names with no matching ConnectionState2 handler are dropped from both the header
				// and the rows.
				if (column == null)
				{
					continue;
				}
				if (column.Suffix != null && SmpSessionTable.KeysEqual<string, string>(column.Suffix, TDS.Core.TDS_Token.DecodeCachedString(typeof(AuthSettings), 2, 1094182887), 'é', '\u0087') && state.IsQuoted)
				{
					continue;
				}
				// If the filter table has entries, a column stays only when its prefix or the
				// fixed key is among them. An empty table keeps every column.
				if (Ⴈ.Size() > 0 && !ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(Ⴈ, column.Prefix, 870, 884) && !ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(Ⴈ, ResponseParser.DecodeStringFromTable(5, 851956685, '¸'), 974, 988))
				{
					continue;
				}
				// The first-column test uses a flag instead of index == 0, because skipped entries
				// would otherwise leave a leading delimiter.
				if (first)
				{
					first = false;
				}
				else
				{
					buffer.Append(state.Delimiter);
				}
				MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(state.Values, name, 612, 597);
				this.AppendColumn(buffer, column, index);
			}
			buffer.Append(lineTerminator);
			return buffer.ToString();
		}

		/// <summary>
		/// Writes a column's header text, starting from its Prefix. The index is the column's
		/// position in the full list, so the special case below applies only when the column at
		/// position 0 was kept.
		/// </summary>
		private void AppendColumn(MelmeTro.core.j2cs.ByteBuffer buffer, ConnectionState2 column, int index)
		{
			string value = column.Prefix as string;
			// When the inherited flag is set, the text goes through a lookup on the prefix before
			// it is used.
			if (base.Ⴀ)
			{
				value = MelmeTro.core.Utilities.GetValueAsString(ႠႠ(column.Prefix), value);
			}
			if (index == 0 && (SmpSessionTable.KeysEqual<string, string>(value, DaemonDataSourceFactory.ResolveName('\r', 7, 1485128312, typeof(MelmeTro.core.CacheQueryStatement.ႳႣ)), 'ɺ', 'Ȕ') || StringMatcher3.Matches<string, string>(value, StringResolver.DecodeString(12L, null, 994166756, 5), 'k', '\u000B')))
			{
				value = StringConverter2.ToLowerOrFullPath<string>(value, 'ė', 'č');
			}
			buffer.Append(this.QuoteValue(value));
		}

		/// <summary>
		/// Emits one field per name in state.Values, with delimiters only between fields. With
		/// three names you get v1, delimiter, v2, delimiter, v3. This keeps the row aligned with
		/// the header.
		/// </summary>
		private string BuildRow(ConfigNode node)
		{
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			for (int index = 0; index < state.Values.Size(); index++)
			{
				if (index != 0)
				{
					buffer.Append(state.Delimiter);
				}
				string value = FormatField(node, (string)state.Values.ElementAt(index));
				buffer.Append(value);
			}
			return ObjectHelper.GetValueOr<object>(buffer, 292, 'ē');
		}

		/// <summary>
		/// Joins all values found under the name. It applies the name's format only when both the
		/// format and the joined value are present, and then quotes the result.
		/// </summary>
		private string FormatField(ConfigNode node, string name)
		{
			string format = this.ႠႨ(name);
			string value = this.JoinValues(node.FindNodes(name, true));
			if (!ConfigParser.IsMissingValue(format) && !ConfigParser.IsMissingValue(value))
			{
				value = FormatterBase.ႣႨ(value, format);
			}
			return this.QuoteValue(value);
		}

		/// <summary>
		/// Wraps the value in a fixed prefix and suffix only when it holds the delimiter or a
		/// double quote. Each double quote is replaced by a fixed string, and CR and LF characters
		/// are dropped, so one record never spans lines.
		/// </summary>
		private string QuoteValue(string value)
		{
			string result = ResponseParser.DecodeStringAlternate(1, 333513043, '\\');
			bool hasDelimiter = false;
			bool hasQuote = false;
			if (Sha256Variant.IndexOfChar<string>(value, state.Delimiter, 48, 70) != -1)
			{
				hasDelimiter = true;
			}
			if (Sha256Variant.IndexOfChar<string>(value, '"', 216, 174) != -1)
			{
				hasQuote = true;
			}
			if (hasDelimiter || hasQuote)
			{
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, StringResolver.DecodeString(11L, null, 994163252, 2), 585, 607);
			}
			for (int index = 0; index < execmodel.ExistsExecutor.ParseOrLength<string>(value, 'Ǫ', 'Ǟ'); index++)
			{
				char ch = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(value, index, 'ɩ', 519);
				if (ch == '"')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ResponseParser.DecodeStringFromTable(4, 851953282, '\u00AD'), 845, 859);
				}
				else if (ch != '\r' && ch != '\n')
				{
					result = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(result, ch, '\u000C', 94);
				}
			}
			if (hasDelimiter || hasQuote)
			{
				result = result + StringResolver.DecodeString(4L, null, 994163250, 4);
			}
			return result;
		}

		/// <summary>
		/// The header is written once, the first time state.Values is null. That makes the first
		/// output header, terminator, row 1, and each later call adds terminator, row.
		/// </summary>
		public override void WriteBody(FeedContext context, ConfigNode node)
		{
			if (rowCount != 0)
			{
				state.Buffer.Append(lineTerminator);
			}
			if (state.Values == null)
			{
				state.Values = new MelmeTro.core.j2cs.JavaVector();
				state.Buffer.Append(this.BuildHeader(node));
			}
			state.Buffer.Append(this.BuildRow(node));
			rowCount++;
			this.FlushToStream(context);
		}

		/// <summary>
		/// Does nothing, so the buffer, row count and header state carry over.
		/// </summary>
		public override void Reset(FeedContext context)
		{
		}

		/// <summary>
		/// Encodes the buffer, writes it and flushes. The buffer is replaced only after those steps
		/// succeed. If a stream is missing, the text is dropped. On failure the buffer is kept and
		/// the exception is wrapped with its details.
		/// </summary>
		protected internal void FlushToStream(FeedContext context)
		{
			try
			{
				byte[] data = ByteConverter.EncodeAsciiBytes(ObjectHelper.GetValueOr<object>(state.Buffer, 503, 'ǀ'));
				if (context.InputStream != null)
				{
					context.InputStream.Write(data);
					context.InputStream.Flush();
				}
				state.Buffer = new MelmeTro.core.j2cs.ByteBuffer();
			}
			catch (System.Exception ex)
			{
				throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(7, 851948952, 'á'), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('½', 8, 1485124519, typeof(AssemblyCatalog.EntryEnumerator)), ProtocolException.FormatException(ex), 559, 569));
			}
		}

		/// <summary>
		/// Returns the starting string for null input. A single element is returned unchanged,
		/// without that starting string. Two or more elements are appended to it with a separator
		/// between them.
		/// </summary>
		private string JoinValues(MelmeTro.core.j2cs.JavaVector values)
		{
			string result = ResponseParser.DecodeStringAlternate(7, 333513045, 'Ç');
			if (values == null)
			{
				return result;
			}
			if (values.Size() == 1)
			{
				return (string)values.ElementAt(0);
			}
			for (int index = 0; index < values.Size(); index++)
			{
				if (index != 0)
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ReturnValueCommand.DecodeTableEntry(1079453760, 23, 7, 0L), 222, 200);
				}
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, (string)values.ElementAt(index), 893, 875);
			}
			return result;
		}

		/// <summary>
		/// Writes the error code and the message as two quoted fields joined by the delimiter, then
		/// flushes. It does not increment rowCount, so the next record is not preceded by a
		/// terminator unless a body was written before.
		/// </summary>
		public override void WriteError(FeedContext context, MelmeTro.MIRORELException error)
		{
			if (rowCount != 0)
			{
				state.Buffer.Append(lineTerminator);
			}
			state.Buffer.Append(this.QuoteValue(QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IIpinfoEvents), 2, 1094188133), error.GetCode(), 869, 883)));
			state.Buffer.Append(state.Delimiter);
			state.Buffer.Append(this.QuoteValue(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('^', 4, 1485124566, typeof(ConnectionState3)), error.GetMessage(), 884, 866)));
			this.FlushToStream(context);
		}

		/// <summary>
		/// Runs the base parsing first, then reads the result state to set quoting, the delimiter,
		/// the header value and an optional column list.
		/// </summary>
		public override void ParseValues(FeedContext context)
		{
			base.ParseValues(context);
			string format = context.ResultState.Format;
			if (ConfigParser.ContainsValue(DaemonDataSourceFactory.ResolveName('è', 6, 1485124112, typeof(SeekableCursor)), context.ResultState))
			{
				state.IsQuoted = true;
			}
			string requestedType = null;
			string configuredType = null;
			if (ConfigParser.ContainsValue(DaemonDataSourceFactory.ResolveName('x', 6, 1485135760, typeof(MelmeTro.Formatters.sqlescape)), context.ResultState))
			{
				string source = context.ResultState.avs;
				// The requested type runs from 9 characters past the marker up to the next tab.
				// When no tab follows, the search result is at or before start and the rest of the
				// string is taken.
				int start = IndexEncoder.IndexOfSequence<string, string>(source, DaemonDataSourceFactory.ResolveName('$', 8, 1485135774, typeof(VariancePopFunction)), 229, 250) + 9;
				int end = UploadSession.FindIndex<string>(source, '\t', start, 'ƫ', 443);
				if (end <= start)
				{
					requestedType = MelmeTro.core.j2cs.Converter.GetSubstring(source, start);
				}
				else
				{
					requestedType = MelmeTro.core.j2cs.Converter.GetSubstring(source, start, end);
				}
			}
			else
			{
				// The configured type is read only when the requested-type key is absent, so at
				// most one of the two is set.
				configuredType = ((ConfigNode)context.GetFirstEntry()).GetString(ResponseParser.DecodeStringAlternate(1, 333518781, 'ß'));
			}
			string headerValue;
			// Of the header candidates, the configured type with its suffix wins over the
			// requested type, which wins over the default, because each later assignment
			// overwrites the one before. The branch also sets the delimiter: a tab for this format
			// and a comma for any other.
			if (SmpSessionTable.KeysEqual<string, string>(format, ReturnValueCommand.DecodeTableEntry(1079471033, 14, 0, 7L), 'Ϸ', 'Ι'))
			{
				headerValue = ReturnValueCommand.DecodeTableEntry(1079499621, 27, 5, 6L);
				if (requestedType != null)
				{
					headerValue = requestedType;
				}
				if (configuredType != null)
				{
					headerValue = QueryPreparationStatement.ConcatenateValues<string, string>(configuredType, DaemonDataSourceFactory.ResolveName('·', 7, 1485124264, typeof(ValueSet.ValueComparer2)), 10, 28);
				}
				if (context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040070, 7)) != null)
				{
					context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(12, 1116040068, 5)).SetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675278904), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(13L, null, 994166388, 8), headerValue, 815, 825));
				}
				state.Delimiter = '\t';
			}
			else
			{
				headerValue = nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675279599);
				if (requestedType != null)
				{
					headerValue = requestedType;
				}
				if (configuredType != null)
				{
					headerValue = QueryPreparationStatement.ConcatenateValues<string, string>(configuredType, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 7, 675258229), 119, 97);
				}
				if (context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(12, 1116040070, 7)) != null)
				{
					context.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040066, 3)).SetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 7, 675278906), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(13L, null, 994166395, 7), headerValue, 876, 890));
				}
				state.Delimiter = ',';
			}
			string columns = null;
			if (ConfigParser.ContainsValue(StringResolver.DecodeString(11L, null, 994170903, 8), context.ResultState))
			{
				string source = context.ResultState.avs;
				// The column list starts one character past the end of its marker and runs to the
				// next tab, or to the end of the string when no tab follows.
				int start = IndexEncoder.IndexOfSequence<string, string>(source, StringResolver.DecodeString(8L, null, 994170906, 5), 67, 92) + execmodel.ExistsExecutor.ParseOrLength<string>(StringResolver.DecodeString(12L, null, 994170906, 5), 'Õ', 'á') + 1;
				int end = UploadSession.FindIndex<string>(source, '\t', start, '̽', 813);
				if (end <= start)
				{
					columns = MelmeTro.core.j2cs.Converter.GetSubstring(source, start);
				}
				else
				{
					columns = MelmeTro.core.j2cs.Converter.GetSubstring(source, start, end);
				}
			}
			// A non-empty list replaces the inherited columns with lowercased names, and
			// BuildHeader then uses them when its flag selects that source.
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(columns))
			{
				base.Ⴍ = new MelmeTro.core.j2cs.JavaVector();
				string[] parts = MelmeTro.core.Utilities.SplitString(columns, true, ',') as string[];
				for (int index = 0; index < parts.Length; index++)
				{
					base.Ⴍ.Add(parts[index].ToLower());
				}
			}
		}

		/// <summary>
		/// Starts with a comma delimiter, an empty buffer, quoting off and no rows. state.Values
		/// stays null so the first WriteBody writes the header.
		/// </summary>
		public SqlCommandWriter()
		{
			state = new ScriptGenerator.ParseState();
			state.Delimiter = ',';
			state.Buffer = new MelmeTro.core.j2cs.ByteBuffer();
			state.IsQuoted = false;
			state.Values = null;
			lineTerminator = DaemonDataSourceFactory.ResolveName('c', 3, 1485138189, typeof(AttributeMapHandler));
			rowCount = 0;
		}

		/// <summary>
		/// Runs the resource registration once, before the type is first used.
		/// </summary>
		static SqlCommandWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
