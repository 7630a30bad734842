/*
 * Walks a nested structure of clauses read by SqlArgumentParser and reports each leaf part through
 * RaiseMessagePart. ExecuteCommand recurses into container clauses, giving each child a prefix
 * built from its parent's prefix and a running index. For a leaf it derives a name, and when
 * needed looks one up in the disposition tokens; UnescapeValue percent-decodes that name in a
 * charset taken from its own prefix. InitializeFromBase feeds base.DecodedText into
 * ApplyConnectionString, which hands the inner clause to ReadRecords or ApplyRecord.
 */
using System;

namespace DataAccess
{
	sealed partial class ColumnReader2 : SocketTransfer
	{
		/// <summary>
		/// Parses clause text a under prefix b with inherited value c; it either recurses into each
		/// child clause or reports one leaf part, and every path ends in a recursive call or a
		/// RaiseMessagePart call.
		/// </summary>
		void ExecuteCommand(string a, string b, string c)
		{
			SqlArgumentParser parser = new SqlArgumentParser(a, true);
			string clause = parser.ParseClause(false);
			if (StringMatcher3.Matches<string, string>(clause, ReturnValueCommand.DecodeTableEntry(1079457832, 12, 5, 5L), '\u0010', 'p'))
			{
				// The value read here is passed as c to every child, so all siblings share it.
				string subtype = this.ReadValue(a);
				int index = 1;
				// Children are consumed until a clause no longer matches; each one is re-read from
				// the same parser at the end of the loop body.
				while (StringMatcher3.Matches<string, string>(clause, ReturnValueCommand.DecodeTableEntry(1079457836, 29, 1, 7L), 'ʌ', 'ˬ'))
				{
					// A non-empty parent prefix gets a separator appended, while an empty one is
					// used as is, so top-level children get just their index; the first child is
					// numbered 1, the second 2, and so on.
					string prefix = execmodel.ExistsExecutor.ParseOrLength<string>(b, 'ǐ', 'Ǥ') != 0
						? QueryPreparationStatement.ConcatenateValues<string, string>(b, TDS.Core.TDS_Token.DecodeCachedString(typeof(IColumnComparer), 2, 1094158636), 13, 27)
						: b;
					this.ExecuteCommand(clause, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(prefix, index++, 'Ʊ', 483), subtype);
					clause = parser.ParseClause(false);
				}
				return;
			}
			// The first two tokens are each passed through ToLowerOrFullPath and joined with '/'
			// to form the content type; the reads that follow depend on this fixed token order.
			string contentType = SqlExpression2.JoinStrings<object, object, object>(StringConverter2.ToLowerOrFullPath<string>(clause, '¢', '¸'), '/', StringConverter2.ToLowerOrFullPath<string>(parser.ReadText(), 'Ġ', 'ĺ'), 763, 748) as string;
			string parameters = parser.ReadText();
			string id = this.NormalizeText(parser.ReadText());
			// This token is read only to advance the parser past it.
			parser.ReadText();
			string encoding = parser.ReadText();
			long size = ParseLongOrZero(parser.ReadText());
			string disposition = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0017');
			// This content type carries a nested body clause, which is reported first as its own
			// part and then parsed recursively.
			if (StringDecoder.EqualsIgnoreCase(contentType, ResponseParser.DecodeStringAlternate(8, 333559620, 'Ð')))
			{
				parser.ReadText();
				string body = parser.ParseClause(false);
				parser.ReadText();
				if (parser.HasMore())
				{
					parser.ReadText();
					if (parser.HasMore())
					{
						disposition = this.NormalizeText(parser.ReadText());
					}
				}
				this.RaiseMessagePart(b, size, contentType, ResponseParser.DecodeStringAlternate(0, 333513042, '¶'), encoding, parameters, c, id, disposition);
				// An empty nested body produces no further parts.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(body, 'Ĭ', 'Ę') == 0)
				{
					return;
				}
				string partPrefix;
				if (execmodel.ExistsExecutor.ParseOrLength<string>(body, 'ˈ', '˼') <= 1
					|| EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(body, 1, 'í', 131) == EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(ReturnValueCommand.DecodeTableEntry(1079457836, 22, 1, 4L), 0, 'ͻ', 789))
				{
					partPrefix = b;
				}
				else
				{
					partPrefix = QueryPreparationStatement.ConcatenateValues<string, string>(b, MelmeTro.Formatters.toitalic.Ⴃ(991505112, 'H', 5), 402, 388);
				}
				this.ExecuteCommand(body, partPrefix, ResponseParser.DecodeStringAlternate(2, 333513040, 'ð'));
				return;
			}
			// If the substring call below throws, for example on empty parameters, the exception
			// is swallowed and names keeps this initial value.
			string names = ResponseParser.DecodeStringAlternate(0, 333513042, '}');
			try
			{
				names = StringDecoder.Substring(parameters, 1, execmodel.ExistsExecutor.ParseOrLength<string>(parameters, 'ɲ', 'Ɇ') - 1);
			}
			catch (Exception)
			{
			}
			if (StringMatcher3.Matches<string, string>(contentType, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Ä', 278953161), 'ʊ', '˪'))
			{
				parser.ReadText();
			}
			if (parser.HasMore())
			{
				parser.ReadText();
				if (parser.HasMore())
				{
					disposition = this.NormalizeText(parser.ReadText());
				}
			}
			string fileName = BuildPath(names, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675252322));
			// A name is looked up in the disposition either whenever IsClosed3 is false, or when
			// no file name was built but disposition text exists.
			bool lookup = !this.IsClosed3
				|| (execmodel.ExistsExecutor.ParseOrLength<string>(fileName, 'ʚ', 'ʮ') == 0 && execmodel.ExistsExecutor.ParseOrLength<string>(disposition, 'Ι', 'έ') > 0);
			if (lookup)
			{
				string value = ResponseParser.DecodeStringAlternate(5, 333513047, '¹');
				bool extended = false;
				// This loop makes at most two passes over the disposition tokens: the plain key
				// first, then the extended key. It stops at the first non-empty match.
				while (true)
				{
					SqlArgumentParser dispositionParser = new SqlArgumentParser(disposition, true);
					while (dispositionParser.HasMore() && execmodel.ExistsExecutor.ParseOrLength<string>(value, '˕', 'ˡ') == 0)
					{
						value = BuildPath(dispositionParser.ReadText(), QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(7, 1116067284, 8), extended ? ResponseParser.DecodeStringFromTable(0, 851956680, '¨') : ResponseParser.DecodeStringAlternate(8, 333513050, '\u0002'), 920, 910));
					}
					if (execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ϓ', 'ϧ') > 0)
					{
						// Only a value found on the extended pass is unescaped, and only when
						// IsSynchronous is set.
						if (extended && this.IsSynchronous)
						{
							value = this.UnescapeValue(value);
						}
						break;
					}
					if (extended)
					{
						break;
					}
					extended = true;
				}
				// An empty lookup result leaves the earlier fileName in place.
				if (value.Length > 0)
				{
					fileName = value;
				}
			}
			this.RaiseMessagePart(b, size, contentType, fileName, encoding, parameters, c, id, disposition);
		}
		string UnescapeValue(string a)
		{
			if (StringDecoder.IsNullOrEmpty(a))
			{
				return a;
			}
			int first = IndexEncoder.IndexOfSequence<string, string>(a, StringResolver.DecodeString(10L, null, 994161520, 8), 520, 535);
			int last = BufferEncoder.FindLastIndex<string, string>(a, StringResolver.DecodeString(14L, null, 994161528, 0), 41, 10);
			string charset = ResponseParser.DecodeStringAlternate(2, 333513040, 'ô');
			// Text before the first delimiter becomes the charset and text after the last
			// delimiter is kept. This applies only when both delimiters are found at different
			// positions.
			if (first != last && first != -1 && last != -1)
			{
				charset = StringDecoder.Substring(a, 0, first);
				a = StringDecoder.SubstringFrom(a, last + 1);
			}
			if (StringDecoder.IsNullOrEmpty(a))
			{
				return a;
			}
			byte[] bytes = StringDecoder.EncodeWithCharset(a, StringUtil.ႠႨ());
			ByteBuffer7 buffer = new ByteBuffer7();
			for (int index = 0; index < bytes.Length; index++)
			{
				byte value = bytes[index];
				// A '%' (byte 37) followed by two more bytes is read as a hex pair, so "%41"
				// becomes the single byte 0x41.
				if (value == 37 && index + 2 < bytes.Length)
				{
					buffer.WriteByte((byte)(StringDecoder.ParseHexLong(StringUtil.ႭႭ(bytes, index + 1, 2)) & 255L));
					index += 2;
				}
				else
				{
					buffer.WriteByte(value);
				}
			}
			return StringDecoder.DecodeWithCharset(buffer.ToArray(), charset);
		}
		void InitializeFromBase()
		{
			ApplyConnectionString(base.DecodedText);
		}
		void ApplyConnectionString(string a)
		{
			// When ValidateHeader returns true, the text is neither stored nor parsed.
			if (this.ValidateHeader())
			{
				return;
			}
			this.state.Label = a;
			SqlArgumentParser parser = new SqlArgumentParser(a);
			// The first and third tokens are skipped; the second is kept as the record name.
			parser.ReadText();
			string name = parser.ReadText();
			parser.ReadText();
			SqlArgumentParser recordParser = new SqlArgumentParser(parser.ParseClause(false), true);
			// A state.IdeaCipher value of 50 selects ReadRecords; otherwise ApplyRecord runs only
			// when both Url and the text pass the checks below.
			if (this.state.IdeaCipher == 50)
			{
				this.ReadRecords(recordParser);
				return;
			}
			if (!EvdeFen.Functions.ACOS.Contains<string, string>(Url, ReturnValueCommand.DecodeTableEntry(1079327638, 16, 2, 8L), 'Ν', 1001)
				|| EvdeFen.Functions.ACOS.Contains<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079327632, 9, 4, 0L), '¤', 208))
			{
				ApplyRecord(name, recordParser);
			}
		}
	}
}
