/*
 * Splits text into name/value entries and reads them back. ParseWithOptions walks the text one
 * separator match at a time and joins pieces into one logical line while the next piece starts
 * with a space or tab. It then splits that line at the first colon outside double quotes into a
 * trimmed name and value, stored as a KeyValueEntry. An instance keeps the text in query and the
 * entries in tokens, so SetQuery must run before Tokenize, and the getters read whatever the last
 * Tokenize produced. Static helpers search the list, rebuild text from it and unfold continued
 * text.
 */
using System;
using System.Collections;
using System.Threading;

namespace DataAccess
{
    internal sealed class QueryParser3
    {
        /// <summary>
        /// Only space and tab count as blank, so a line starting with any other character, newline
        /// included, is never treated as a continuation or as empty.
        /// </summary>
        private static bool IsBlank(char c)
        {
            return c == ' ' || c == '\t';
        }

        private string query = ResponseParser.DecodeStringAlternate(7, 333513045, '\u008A');
        private ItemList tokens = new ItemList();

        /// <summary>
        /// Runs once, before the first use of the type, so the resolver is registered before any
        /// decoding helper below is called.
        /// </summary>
        static QueryParser3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal QueryParser3()
        {
        }

        /// <summary>
        /// SetQuery must come before Tokenize because Tokenize reads query, so the assignment just
        /// above is replaced before parsing.
        /// </summary>
        internal QueryParser3(string text)
        {
            this.query = ResponseParser.DecodeStringAlternate(0, 333513042, '>');
            this.tokens = new ItemList();
            this.SetQuery(text);
            this.Tokenize();
        }

        public void SetQuery(string text)
        {
            this.query = text;
        }

        /// <summary>
        /// Stays zero after the parameterless constructor until Tokenize runs on text that holds at
        /// least one colon-bearing line.
        /// </summary>
        public int GetTokenCount()
        {
            int count = this.tokens.CountItems();
            return count;
        }

        /// <summary>
        /// GetValue returns the entry's name, while GetChars returns its value. The names
        /// here do not match what each one returns.
        /// </summary>
        public string GetValue(int index)
        {
            return ((KeyValueEntry)this.tokens.GetItem(index)).GetName();
        }

        /// <summary>
        /// The cast requires every item in tokens to be a KeyValueEntry, which holds for lists
        /// filled by ParseWithOptions.
        /// </summary>
        public string GetChars(int index)
        {
            return ((KeyValueEntry)this.tokens.GetItem(index)).GetValue();
        }

        public void Tokenize()
        {
            Parse(this.tokens, this.query);
        }

        /// <summary>
        /// Null input, input for which ParseOrLength gives 0, and input starting with a blank all
        /// return the same decoded constant.
        /// </summary>
        internal static string Normalize(string line)
        {
            if (line == null
                || execmodel.ExistsExecutor.ParseOrLength<string>(line, '͒', 'ͦ') == 0
                || IsBlank(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(line, 0, 'ϫ', 901)))
            {
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u000C');
            }

            // The name part ends at the first colon, with no quote handling, unlike
            // ParseWithOptions.
            int end = Sha256Variant.IndexOfChar<string>(line, ':', 678, 720);
            if (end == -1)
            {
                end = execmodel.ExistsExecutor.ParseOrLength<string>(line, 'ɍ', 'ɹ');
            }
            return StringDecoder.Substring(line, 0, end);
        }

        /// <summary>
        /// Takes the text after a decoded marker when present, otherwise after the first colon,
        /// otherwise a decoded fallback.
        /// </summary>
        internal static string Unquote(string line)
        {
            if (line == null
                || execmodel.ExistsExecutor.ParseOrLength<string>(line, '͇', 'ͳ') == 0
                || IsBlank(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(line, 0, '̎', 864)))
            {
                return StringDecoder.SubstringFrom(line, 0);
            }

            int index = IndexEncoder.IndexOfSequence<string, string>(line, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ò', 278957393), 568, 551);
            if (index != -1)
            {
                // Skips two characters past the match, so the marker is treated as two characters
                // wide.
                return StringDecoder.SubstringFrom(line, index + 2);
            }

            index = Sha256Variant.IndexOfChar<string>(line, ':', 669, 747);
            if (index == -1)
            {
                return ResponseParser.DecodeStringAlternate(1, 333513043, 'u');
            }
            return StringDecoder.SubstringFrom(line, index + 1);
        }

        public static void Parse(ItemList list, string text)
        {
            ParseWithOptions(list, text, null);
        }

        public static void ParseWithOptions(ItemList list, string text, string[] errors)
        {
            // The list is handed to ClearList before the empty-text check, so even null text
            // leaves the caller's list as ClearList leaves it.
            NextMonthRange2.ClearList<ArrayList>(list, 'Ŵ', 261);
            if (text == null || execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u0381', 'ε') == 0)
            {
                return;
            }

            int position = 0;
            while (position < text.Length)
            {
                string line = ResponseParser.DecodeStringAlternate(4, 333513046, 'ã');
                while (position < execmodel.ExistsExecutor.ParseOrLength<string>(text, '¤', '\u0090'))
                {
                    // Each pass finds the next separator from position and appends the text before
                    // it to the current logical line.
                    int end = FormulaAliasRewriter.IndexOfFrom<string, string>(text, DaemonDataSourceFactory.ResolveName('\u0002', 4, 1485138186, typeof(BlobSessionStore)), position, 664, 741);
                    if (end == -1)
                    {
                        // With no separator left, the rest of the text becomes the final piece and
                        // position is set from ParseOrLength so both loops end.
                        int start = position;
                        position = execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ă', 'ķ');
                        line = QueryPreparationStatement.ConcatenateValues<string, string>(line, StringDecoder.SubstringFrom(text, start), 202, 220);
                        break;
                    }

                    line = QueryPreparationStatement.ConcatenateValues<string, string>(line, StringDecoder.Substring(text, position, end), 150, 128);
                    // The separator is skipped as two characters.
                    position = end + 2;
                    // A piece ends the logical line at the end of the text or when the next
                    // character is not blank; a leading blank marks a continuation, joined with a
                    // decoded string between the parts.
                    if (position == execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ȶ', 'Ȃ')
                        || !IsBlank(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, position, 'ǜ', 434)))
                    {
                        break;
                    }
                    line = QueryPreparationStatement.ConcatenateValues<string, string>(line, DaemonDataSourceFactory.ResolveName('/', 0, 1485138190, typeof(EvdeFen.Functions.NEGATE)), 266, 284);
                }

                // Empty logical lines produce no entry.
                if (execmodel.ExistsExecutor.ParseOrLength<string>(line, 'ƶ', 'Ƃ') == 0)
                {
                    continue;
                }

                int index = 0;
                // A double quote toggles quoted, so a colon between quotes is ignored; for
                // a"b:c":d the colon at index 3 is skipped and the split happens at index 6.
                bool quoted = false;
                bool hasSeparator = false;
                while (index < execmodel.ExistsExecutor.ParseOrLength<string>(line, '˽', 'ˉ'))
                {
                    char current = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(line, index, 'ǭ', 387);
                    if (current == '"')
                    {
                        quoted = !quoted;
                    }
                    if (current == ':' && !quoted)
                    {
                        hasSeparator = true;
                        break;
                    }
                    index++;
                }

                // A logical line with no unquoted colon adds no entry; when errors is given it
                // must have at least one element, and each such line overwrites errors[0], so only
                // the last message remains.
                if (!hasSeparator)
                {
                    if (errors != null)
                    {
                        errors[0] = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(4, 333549588, 'S'), line, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675254013), 'ͼ', 790);
                    }
                    continue;
                }

                // The post-increment moves index past the colon before blanks after it are
                // skipped.
                string key = EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.Substring(line, 0, index++), 836, 772);
                while (index < execmodel.ExistsExecutor.ParseOrLength<string>(line, 'Ɖ', 'ƽ') && IsBlank(line[index]))
                {
                    index++;
                }
                string value = StringDecoder.SubstringFrom(line, index).Trim();

                // An empty name adds its value to the last entry already in the list rather than
                // starting a new one.
                if (key.Length != 0)
                {
                    list.AppendItem(new KeyValueEntry(key, value));
                }
                else
                {
                    ((KeyValueEntry)list.PeekLast()).AppendValue(value);
                }
            }
        }

        /// <summary>
        /// Rebuilds text by writing, for each entry, its name, a decoded separator, the value and a
        /// decoded terminator, in list order.
        /// </summary>
        public static string Join(ItemList list)
        {
            string result = ResponseParser.DecodeStringAlternate(8, 333513050, '\u009F');
            for (int i = 0; i < list.CountItems(); i++)
            {
                KeyValueEntry item = (KeyValueEntry)list.GetItem(i);
                // Entries whose name gives a ParseOrLength result of zero or less are left out of
                // the output.
                if (execmodel.ExistsExecutor.ParseOrLength<string>(item.GetName(), '˵', 'ˁ') <= 0)
                {
                    continue;
                }
                result = ConditionNormalizer2.ConcatOrReplace<string, string, string>(result, item.GetName(), ResponseParser.DecodeStringFromTable(8, 851956702, '¤'), 'è', 130);
                result = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(result, ReturnValueCommand.DecodeTableEntry(1079453762, 30, 5, 3L), item.GetValue(), DaemonDataSourceFactory.ResolveName('¯', 1, 1485138191, typeof(IRecordSetWriter)), 'ĕ', 'ĉ');
            }
            return result;
        }

        /// <summary>
        /// Linear scan; key matching is whatever MatchesName does.
        /// </summary>
        public static bool Contains(ItemList list, string key)
        {
            for (int i = 0; i < list.CountItems(); i++)
            {
                if (((KeyValueEntry)list.GetItem(i)).MatchesName(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null list gives null rather than throwing. Key matching is left to MatchesName, and the
        /// first match wins when names repeat.
        /// </summary>
        public static KeyValueEntry FindToken(ItemList list, string key)
        {
            if (list == null)
            {
                return null;
            }
            for (int i = 0; i < list.CountItems(); i++)
            {
                KeyValueEntry item = (KeyValueEntry)list.GetItem(i);
                if (item.MatchesName(key))
                {
                    return item;
                }
            }
            return null;
        }

        public static string FindValue(ItemList list, string key)
        {
            KeyValueEntry token = FindToken(list, key);
            if (token == null)
            {
                // A missing key gives a decoded fallback string instead of null, so callers cannot
                // tell absence from that value by a null check.
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'Ï');
            }
            return token.GetValue();
        }

        /// <summary>
        /// Joins the pieces of text between separator matches; a piece whose next character is not
        /// blank gets a decoded string appended after it, while blank-led continuations are joined
        /// directly.
        /// </summary>
        public static string Extract(string text)
        {
            string result = ResponseParser.DecodeStringAlternate(7, 333513045, '\u008E');
            int position = 0;
            while (position < text.Length)
            {
                int end = FormulaAliasRewriter.IndexOfFrom<string, string>(text, DaemonDataSourceFactory.ResolveName('\u0002', 7, 1485138185, typeof(ValueStore)), position, 143, 242);
                if (end < 0)
                {
                    result = QueryPreparationStatement.ConcatenateValues<string, string>(result, StringDecoder.SubstringFrom(text, position), 164, 178);
                    // Setting position from ParseOrLength ends the loop after the remaining text
                    // is appended.
                    position = execmodel.ExistsExecutor.ParseOrLength<string>(text, '΅', 'α');
                    continue;
                }

                result = QueryPreparationStatement.ConcatenateValues<string, string>(result, StringDecoder.Substring(text, position, end), 33, 55);
                position = end + 2;
                // No string is appended when the separator ends the text.
                if (position < execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u0003', '7')
                    && !IsBlank(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, position, 'ɰ', 542)))
                {
                    result = result + DaemonDataSourceFactory.ResolveName('R', 4, 1485138186, typeof(PageCursor));
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a loop of numbered states starting at 11; the next state is picked from
        /// constant-table lookups and from (first XOR second) minus 36, XORed with attempt, which
        /// counts passes.
        /// </summary>
        internal static void Release<T0>(T0 target, short first, short second)
        {
            int attempt = 0;
            int state = 11;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 6:
                        attempt++;
                        state = MelmeTro.core.ConnectionStringPrps.Codes[32] - 50003;
                        break;
                    case 1:
                    case 11:
                        switch (((first ^ second) - 36) ^ attempt)
                        {
                            case 0:
                                state = QueryExecutor2.CharTables[129] - 9814;
                                break;
                            case 1:
                                state = RollingFileLogger.Values2[153] - 26436;
                                break;
                            case 2:
                                state = 2;
                                break;
                            default:
                                state = 3;
                                break;
                        }
                        break;
                    case 2:
                        // States 2, 5 and 7 suppress finalization of target, release its monitor
                        // or acquire it; which of them run depends on first, second and the table
                        // values.
                        GC.SuppressFinalize(target);
                        attempt++;
                        state = MelmeTro.core.ConnectionStringPrps.Codes[32] - 50003;
                        break;
                    case 3:
                        state = 0;
                        break;
                    case 5:
                        Monitor.Exit(target);
                        state = 0;
                        break;
                    case 7:
                        Monitor.Enter(target);
                        state = 0;
                        break;
                    // States 8 to 10 are the only exits; any state not listed resets attempt and
                    // returns to state 11.
                    case 8:
                    case 9:
                    case 10:
                        return;
                    default:
                        attempt = 0;
                        state = 11;
                        break;
                }
            }
        }

        /// <summary>
        /// Groups six BigNumber4 settings; the constructor sets none of them, so each keeps its
        /// default value.
        /// </summary>
        internal sealed class ParserOptions
        {
            internal BigNumber4 Delimiters;
            internal BigNumber4 Quotes;
            internal BigNumber4 Escapes;
            internal BigNumber4 Separators;
            internal BigNumber4 Comments;
            internal BigNumber4 Terminators;

            internal ParserOptions()
            {
            }
        }
    }
}
