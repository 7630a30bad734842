/*
 * Parses a separated list of entries, each optionally a display name followed by a value in angle
 * brackets, and stores them in an ItemList grouped by a level number. AppendRecord replaces every
 * entry of one level with the tokens a TagScanner yields from new text, and BuildText joins that
 * level's entries back into one string. ScanToken is a character state machine whose cursor and
 * state live in fields, so successive calls continue where the previous one stopped; GetTagName
 * and GetTokenText report the last token.
 */
#pragma warning disable 109

namespace DataAccess {
using System.Collections;

internal sealed class TagScanner
{
    /// <summary>
    /// Scanner state: 0 skips separators before a token, 1 reads a name or a bare value, and 2
    /// reads the part after a '&lt;'.
    /// </summary>
    private int state;

    private int length;

    private char[] chars;

    private string tokenText;

    private string tagName;

    /// <summary>
    /// Read cursor into chars; it persists between ScanToken calls and equals length once the input
    /// is used up.
    /// </summary>
    private NetworkUtilities.ParseState position;

    public static void AppendRecord(ItemList list, string text, int level)
    {
        // Walks backwards so that removing an item does not shift the indices still to be visited.
        for (int index = list.CountItems() - 1; index >= 0; index--)
        {
            if (((App.Messaging.ObjectReference)list.GetValueAt(index)).GetScope() == level)
            {
                list.RemoveIndex(index);
            }
        }

        TagScanner scanner = new TagScanner(text);
        // Each successful scan becomes one entry tagged with this level, carrying any name read
        // before the '<'.
        while (scanner.ScanToken())
        {
            MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, new App.Messaging.ObjectReference(scanner
                .GetTagName(), scanner.GetTokenText(), ResponseParser.DecodeStringAlternate(2, 333513040, '¾'), level), 779, 826
                );
        }
    }

    public static string BuildText(ItemList list, int level)
    {
        TextBuffer buffer = new TextBuffer();
        for (int index = 0; index < list.CountItems(); index++)
        {
            App.Messaging.ObjectReference options = (App.Messaging.ObjectReference)list.GetItem(index);
            if (options.GetScope() != level)
            {
                continue;
            }

            // The separator goes only between entries, never before the first.
            if (buffer.GetLength() != 0)
            {
                buffer.Append(ResponseParser.DecodeStringAlternate(3, 333517661, '\u0008'));
            }

            buffer.Append(options.ToDisplayString());
        }

        return buffer.ToText();
    }

    internal TagScanner(string text)
    {
        state = 0;
        position.Value = 0;
        length = 0;
        chars = null;
        tokenText = ResponseParser.DecodeStringAlternate(2, 333513040, '«');
        tagName = ResponseParser.DecodeStringAlternate(1, 333513043, 'V');
        chars = prirolor.RedShiftDataAccess.ToCharArray<string>(text, 312, 336);
        length = chars.Length;
    }

    public bool ScanToken()
    {
        if (position.Value == length)
        {
            return false;
        }

        string empty = ResponseParser.DecodeStringAlternate(4, 333513046, '!');
        tokenText = empty;
        tagName = empty;
        // start and end bound the current slice; end advances only where a branch below accepts
        // the character, so rejected trailing characters are left out of the slice.
        int start = position.Value;
        int end = position.Value;
        bool inQuotes = false;

        while (position.Value < length)
        {
            char ch = chars[position.Value++];

            if (state == 0)
            {
                if (ch == ',' || ch == ';')
                {
                    continue;
                }

                start = position.Value - 1;
                state = 1;
            }

            if (state == 1)
            {
                // An unquoted '<' after some content closes the name: one surrounding quote is
                // trimmed on each side, so a slice holding "Ann" in quotes becomes Ann, and the
                // slice restarts at the '<'.
                if (ch == '<' && end > start && !inQuotes)
                {
                    if (chars[start] == '"')
                    {
                        start++;
                    }

                    if (chars[end - 1] == '"')
                    {
                        end--;
                    }

                    tagName = new string(chars, start, end - start);
                    start = position.Value - 1;
                    state = 2;
                    end = position.Value;
                }
                else if (ch == '<')
                {
                    if (TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(ch, 274, 'ă'))
                    {
                        end = position.Value;
                    }
                }
                else
                {
                    if (ch == '"')
                    {
                        inQuotes = !inQuotes;
                    }

                    // A comma ends the token only outside quotes, but a semicolon ends it even
                    // inside quotes.
                    if ((!inQuotes && ch == ',') || ch == ';')
                    {
                        // One leading '<' and one trailing '>' are stripped, so <x> yields x, and
                        // state returns to 0 for the next call.
                        if (chars[start] == '<')
                        {
                            start++;
                        }

                        if (chars[end - 1] == '>')
                        {
                            end--;
                        }

                        tokenText = new string(chars, start, end - start);
                        state = 0;
                        return true;
                    }

                    // A backslash takes the following character into the slice without examining
                    // it, and never steps the cursor past the end of input.
                    if (ch == '\\')
                    {
                        if (position.Value < length)
                        {
                            position.Value = position.Value + 1;
                        }

                        end = position.Value;
                    }
                    else if (inQuotes)
                    {
                        end = position.Value;
                    }
                    else if (TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(ch, 274, 'ă'))
                    {
                        end = position.Value;
                    }
                }
            }
            else if (state == 2)
            {
                // After '<', characters that ClassifyCharacter accepts extend the slice and the
                // next comma or semicolon ends the token; quotes and backslashes get no special
                // handling in this state.
                if (TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(ch, 1009, 'Ϡ'))
                {
                    end = position.Value;
                }
                else if (ch == ',' || ch == ';')
                {
                    if (chars[start] == '<')
                    {
                        start++;
                    }

                    if (chars[end - 1] == '>')
                    {
                        end--;
                    }

                    tokenText = new string(chars, start, end - start);
                    state = 0;
                    return true;
                }
            }
        }

        // Input ran out without a separator: an empty slice means no token, otherwise it is
        // trimmed as above and returned. State is not reset here, but the cursor now equals
        // length, so the next call returns false at once.
        if (start == end)
        {
            return false;
        }

        if (chars[start] == '<')
        {
            start++;
        }

        if (chars[end - 1] == '>')
        {
            end--;
        }

        tokenText = new string(chars, start, end - start);
        return start != end;
    }

    public string GetTokenText()
    {
        return tokenText;
    }

    public string GetTagName()
    {
        return tagName;
    }

    static TagScanner()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    internal sealed class NameList
    {
        internal MelmeTro.core.j2cs.JavaArrayList<string> Items;

        internal NameList()
        {
        }
    }
}
}
