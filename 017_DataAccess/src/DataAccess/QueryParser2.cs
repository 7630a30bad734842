/*
 * Splits a dotted name into tokens and then hands them out one at a time through a cursor. The
 * cursor's Kind holds the token list and its Index holds the next position to read. Parse replaces
 * both, so a second call restarts on the new text. A separate static check decides whether a name
 * counts as qualified from its prefix, from two decoded substrings, or from the character after
 * its first dot.
 */
using System;

namespace DataAccess
{
    internal sealed class QueryParser2
    {
        private ConnectionSetting.Descriptor m_cursor;

        public QueryParser2()
        {
            m_cursor = new ConnectionSetting.Descriptor();
            m_cursor.Kind = null;
            m_cursor.Index = 0;
        }

        public void Parse(string text)
        {
            // Tokenizing happens once per Parse call, and the cursor index is reset so that
            // reading restarts at the first token.
            m_cursor.Kind = Tokenize(text);
            m_cursor.Index = 0;
        }

        public string NextToken()
        {
            // Returns null both before any Parse call and after the last token, so callers can
            // loop until they get null.
            if (m_cursor.Kind == null || !HasNext())
            {
                return null;
            }
            ItemList tokens = m_cursor.Kind;
            int index = m_cursor.Index;
            // The index is advanced before the read, so each call consumes exactly one token.
            m_cursor.Index = index + 1;
            return (string)tokens.GetValueAt(index);
        }

        public bool HasNext()
        {
            if (m_cursor.Kind == null)
            {
                return false;
            }
            return m_cursor.Index < m_cursor.Kind.CountItems();
        }

        public static bool IsQualifiedName(string name)
        {
            if (StringDecoder.IsNullOrEmpty(name))
            {
                return false;
            }
            // A leading '$' or '/' makes the name qualified with no further checks.
            if (name[0] == '$')
            {
                return true;
            }
            if (name[0] == '/')
            {
                return true;
            }
            if (name.IndexOf(TDS.Core.TDS_Token.DecodeCachedString(typeof(StringMatcher2), 0, 1094147321)) >= 0
                && name.IndexOf(StringResolver.DecodeString(1L, null, 994087309, 1)) > 0)
            {
                return true;
            }

            // Only the first dot is inspected. For example, "a.b" and "a..b" are qualified, while
            // ".a", "a.", "a./b" and "ab" are not.
            int iDotIndex = name.IndexOf('.');
            if (iDotIndex <= 0)
            {
                return false;
            }
            if (name.Length <= iDotIndex + 1)
            {
                return false;
            }
            if (name[iDotIndex + 1] == '.')
            {
                return true;
            }
            return name[iDotIndex + 1] != '/';
        }

        /// <summary>
        /// Splits on dots outside quotes, and emits a bracketed segment up to and including ']' as
        /// its own token. A dot inside brackets still splits, so "x.[a.b].c" yields "x", "[a", "b]"
        /// and "c".
        /// </summary>
        private static ItemList Tokenize(string text)
        {
            ItemList tokens = new ItemList();
            int iStart = 0;
            int iLength = text.Length;
            // The starting value only needs to differ from '.', so a dot at position 0 is not
            // taken as a double dot.
            char chrPrevious = '0';
            int iPosition = 0;

            while (iPosition < iLength)
            {
                char chrCurrent = text[iPosition];
                if (chrCurrent == '\'')
                {
                    // Jumps to the closing quote so dots inside quotes do not split. With no
                    // closing quote, iPosition is left unchanged and the following characters are
                    // scanned normally.
                    int iClosing = iPosition + 1;
                    while (iClosing < iLength)
                    {
                        if (text[iClosing] == '\'')
                        {
                            iPosition = iClosing;
                            break;
                        }
                        iClosing++;
                    }
                }
                else if (chrCurrent == '.')
                {
                    // Two consecutive dots still emit a token for the zero-length gap between
                    // them, while a dot directly after a ']' or at the start adds nothing.
                    if (chrPrevious == '.' || iPosition - iStart > 0)
                    {
                        tokens.Add(StringDecoder.Substring(text, iStart, iPosition));
                    }
                    iStart = iPosition + 1;
                }
                else if (chrCurrent == '[')
                {
                    if (iPosition - iStart > 0)
                    {
                        tokens.Add(StringDecoder.Substring(text, iStart, iPosition));
                    }
                    // The segment restarts at the '[' itself, so the bracket is kept in the next
                    // token.
                    iStart = iPosition;
                }
                else if (chrCurrent == ']')
                {
                    tokens.Add(StringDecoder.Substring(text, iStart, iPosition + 1));
                    iStart = iPosition + 1;
                }

                chrPrevious = chrCurrent;
                iPosition++;
            }

            // Whatever follows the last separator becomes the final token, and nothing is added
            // when the text ends on a separator.
            if (iStart < iLength)
            {
                tokens.Add(StringDecoder.SubstringFrom(text, iStart));
            }
            return tokens;
        }
    }
}
