/*
 * Splits a block of header text into a list of KeyValueEntry name/value pairs. Physical lines are
 * split at a resolved terminator, and a following line that starts with a space or tab is folded
 * into the one before it. The first colon outside double quotes separates name from value, and an
 * empty name appends its value to the previous entry. ExtractHeaderName and ExtractHeaderValue
 * split a single line on their own, and FindHeader returns the first entry whose name matches.
 */
using System;
using MelmeTro.core.j2cs;
using MelmeTro.core;

namespace DataAccess
{
    sealed class HeaderParser2
    {
        /// <summary>
        /// Only space and tab count here, so a line starting with either is treated as a
        /// continuation line.
        /// </summary>
        private static bool IsWhitespace(char c)
        {
            bool result;
            if (c == ' ' || c == '\t')
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Each instance creates its own list, but the static methods work on the list the caller
        /// passes in, not on this field.
        /// </summary>
        JavaVector headers;
        /// <summary>
        /// Stores a decoded string in the holder and starts with an empty header list.
        /// </summary>
        internal HeaderParser2()
        {
            holder = new FeedSession.StringHolder();
            string text = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0095');
            holder.Text = text;
            headers = new MelmeTro.core.j2cs.JavaVector();
        }

        FeedSession.StringHolder holder;

        /// <summary>
        /// Runs once, before the type is first used, so the resolver is registered before any
        /// decoded string is needed.
        /// </summary>
        static HeaderParser2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns the text before the first ':' or the whole line if there is none; for example
        /// "Host: a" gives "Host". A null, empty or continuation line gets a decoded constant
        /// instead.
        /// </summary>
        internal static string ExtractHeaderName(string line)
        {
            int end;
            bool valid;
            if (line != null)
            {
                valid = line.Length > 0;
            }
            else
            {
                valid = false;
            }
            // When line is null, valid is false, so line[0] is never read.
            if (!valid || IsWhitespace(line[0]))
            {
                return ResponseParser.DecodeStringAlternate(3, 333513041, '\u008C');
            }
            end = Sha256Variant.IndexOfChar<string>(line, ':', 752, 646);
            if (end == -1)
            {
                end = line.Length;
            }
            return MelmeTro.core.j2cs.Converter.GetSubstring(line, 0, end);
        }

        /// <summary>
        /// Checks for a two-character separator first and skips both characters, then falls back to
        /// a bare ':'; for example "Host:a" has no separator, so the result is "a". A continuation
        /// line is returned whole.
        /// </summary>
        internal static string ExtractHeaderValue(string line)
        {
            int index;
            bool valid;
            if (line != null)
            {
                valid = line.Length > 0;
            }
            else
            {
                valid = false;
            }
            if (!valid || IsWhitespace(line[0]))
            {
                return MelmeTro.core.j2cs.Converter.GetSubstring(line, 0);
            }
            index = IndexEncoder.IndexOfSequence<string, string>(line, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0011', 278957392), 443, 420);
            if (index != -1)
            {
                return MelmeTro.core.j2cs.Converter.GetSubstring(line, index + 2);
            }
            index = Sha256Variant.IndexOfChar<string>(line, ':', 573, 587);
            if (index != -1)
            {
                return MelmeTro.core.j2cs.Converter.GetSubstring(line, index + 1);
            }
            return ResponseParser.DecodeStringAlternate(8, 333513050, '/');
        }

        /// <summary>
        /// Passes no error array, so lines without a colon are dropped silently.
        /// </summary>
        public static void AddHeader(JavaVector headers, String text)
        {
            ParseAndAddHeader(headers, text, null);
        }

        /// <summary>
        /// Only errors[0] is written, and each bad line overwrites it, so it describes the last bad
        /// line.
        /// </summary>
        public static void ParseAndAddHeader(JavaVector headers, string text, string[] errors)
        {
            NextMonthRange2.ClearList<System.Collections.ArrayList>(headers, 'ǥ', 404);
            if (text == null || text.Length == 0)
            {
                return;
            }
            int position = 0;
            while (position < text.Length)
            {
                string line = ResponseParser.DecodeStringAlternate(1, 333513043, '×');
                while (true)
                {
                    // The search starts at position, and position moves two characters past each
                    // match, so the terminator is taken as two characters long.
                    int lineEnd = FormulaAliasRewriter.IndexOfFrom<string, string>(text, DaemonDataSourceFactory.ResolveName('¼', 1, 1485138191, typeof(nsoftware.IPWorks.DefaultEHTMLMailerEvents)), position, 255, 130);
                    if (lineEnd == -1)
                    {
                        int start = position;
                        position = text.Length;
                        line = QueryPreparationStatement.ConcatenateValues<string, string>(line, MelmeTro.core.j2cs.Converter.GetSubstring(text, start), 824, 814);
                        break;
                    }
                    line = QueryPreparationStatement.ConcatenateValues<string, string>(line, MelmeTro.core.j2cs.Converter.GetSubstring(text, position, lineEnd), 738, 756);
                    position = lineEnd + 2;
                    // If the next physical line starts with a space or tab, it is joined to this
                    // one with a resolved string between them. Its leading whitespace stays,
                    // because the substring starts at position.
                    if (position == text.Length || !IsWhitespace(text[position]))
                    {
                        break;
                    }
                    line = QueryPreparationStatement.ConcatenateValues<string, string>(line, DaemonDataSourceFactory.ResolveName('¬', 5, 1485138187, typeof(TimeHelper)), 709, 723);
                }
                // Position has already moved past this text, so skipping a blank line cannot loop
                // forever.
                if (line.Length == 0)
                {
                    continue;
                }
                int index = 0;
                bool quoted = false;
                // Each double quote toggles quoted, so in the line "a:b": c the first colon is
                // skipped and the name is "a:b" with its quotes.
                while (index < line.Length)
                {
                    char current = line[index];
                    if (current == '"')
                    {
                        quoted = !quoted;
                    }
                    else if (current == ':' && !quoted)
                    {
                        break;
                    }
                    index++;
                }
                // Index is below the length only when an unquoted colon was found.
                if (index < line.Length)
                {
                    // Index++ moves past the colon once the name has been cut off.
                    string name = EvdeFen.Functions.UPPER.TrimText<string>(MelmeTro.core.j2cs.Converter.GetSubstring(line, 0, index++), 566, 630);
                    while (index < line.Length && IsWhitespace(line[index]))
                    {
                        index++;
                    }
                    // Leading spaces and tabs are skipped first, then Trim removes any remaining
                    // surrounding whitespace.
                    string value = MelmeTro.core.j2cs.Converter.GetSubstring(line, index).Trim();
                    // An empty name adds the value to the previous entry; with no entry yet the
                    // line is skipped.
                    if (name.Length != 0)
                    {
                        headers.AddElement(new KeyValueEntry(name, value));
                    }
                    else if (headers.Size() > 0)
                    {
                        ((KeyValueEntry) headers.LastElement()).AppendValue(value);
                    }
                }
                else if (errors != null)
                {
                    // Builds the error text from the line that had no unquoted colon.
                    errors[0] = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(5, 333549589, '\u0099'), line, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675254010), '\u0018', 114);
                }
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose MatchesName accepts the name.
        /// It returns null for a null list or when nothing matches, and every element must be a
        /// KeyValueEntry for the cast to succeed.
        /// </summary>
        public static KeyValueEntry FindHeader(JavaVector headers, string name)
        {
            if (headers == null)
            {
                return null;
            }
            KeyValueEntry entry;
            for (int index = 0; index < headers.Size(); index++)
            {
                entry = (KeyValueEntry) headers.ElementAt(index);
                if (entry.MatchesName(name))
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
