/*
 * Keeps a stack of mode states with a per-state cursor, plus a fallback value used when the stack
 * is empty, and offers two string formatters that share one StringBuilder. The stack's top is
 * cached in a field that push, pop and reset keep in step with the list. EscapeString strips
 * leading zeros and sign characters from a trimmed numeric string, and QuoteString
 * backslash-escapes quote-sensitive characters, control characters and, optionally, extended
 * characters.
 */
using System;
using System.Text;

namespace DataAccess
{
    internal sealed class EscapingWriter
    {
        private ItemList states;
        private StringBuilder builder;
        private ParseState2 current;
        /// <summary>
        /// Holds the value read and written by GetCurrentValue and SetCurrentValue while no state
        /// is on the stack.
        /// </summary>
        private NetworkUtilities.ParseState defaultState;

        public EscapingWriter()
        {
            states = new ItemList();
            builder = new StringBuilder();
            current = null;
            defaultState.Value = 0;
        }

        public void PushState(int mode)
        {
            // Any mode other than 0 or 1 is ignored, leaving the stack and current unchanged.
            if (mode == 0 || mode == 1)
            {
                states.Add(new ParseState2(mode));
                current = (ParseState2)states.GetValueAt(states.CountItems() - 1);
            }
        }

        public void UnwindStates()
        {
            if (states.CountItems() <= 0)
            {
                return;
            }
            states.RemoveIndex(states.CountItems() - 1);
            current = states.CountItems() > 0 ? (ParseState2)states.GetValueAt(states.CountItems() - 1) : null;
            if (current == null)
            {
                // Popping the last state sets the fallback to 4, so IsCursorAtStart stays false
                // until ResetCursor restores 0.
                defaultState.Value = 4;
            }
        }

        /// <summary>
        /// Needs a pushed state, because current is dereferenced without a null check.
        /// </summary>
        public void AdvanceCursor()
        {
            current.Position++;
        }

        public int GetCursorPosition()
        {
            int res = current.Position;
            return res;
        }

        public int GetStateCount()
        {
            int res = states.CountItems();
            return res;
        }

        public bool HasCurrentState()
        {
            bool res = current != null;
            return res;
        }

        public bool IsCursorAtStart()
        {
            bool res = current == null && states.CountItems() == 0 && defaultState.Value == 0;
            return res;
        }

        public void ResetCursor()
        {
            states.Clear();
            current = null;
            defaultState.Value = 0;
        }

        public int GetCurrentValue()
        {
            // With an empty stack this returns the fallback, which is 0 after construction or
            // reset and 4 after the last pop.
            int res = current != null ? current.Mode : defaultState.Value;
            return res;
        }

        public void SetCurrentValue(int value)
        {
            if (current == null)
            {
                defaultState.Value = value;
            }
            else
            {
                current.Mode = value;
            }
        }

        public string EscapeString(string text)
        {
            // The builder is cleared on entry, so each returned string holds only this call's
            // output, and calls on one instance must not overlap.
            builder.Length = 0;
            ByteBuffer6 buffer = new ByteBuffer6();
            buffer.SetText(text);
            buffer.Trim();
            if (buffer.GetLength() == 0)
            {
                return buffer.GetText() as string;
            }

            bool negative = false;
            bool leading = true;
            int index = 0;
            // Every '-' and '0' before the first other character is skipped, and any '-' marks the
            // result negative. For example, "0-5" becomes "-5".
            while (index < buffer.GetLength() && leading)
            {
                char ch = buffer.CharAt(index);
                if (ch == '-')
                {
                    negative = true;
                    index++;
                }
                else if (ch == '0')
                {
                    index++;
                }
                else
                {
                    leading = false;
                    // Steps back one place so that a zero before '.', 'e' or 'E' is kept. For
                    // example, "-00.5" stops at index 3, backs up to 2, and yields "-0.5".
                    if ((ch == '.' || ch == 'e' || ch == 'E') && index > 0 && buffer.CharAt(index - 1) == '0')
                    {
                        index--;
                    }
                }
            }

            // Reached when the trimmed text holds only zeros and minus signs, such as "000" or
            // "-".
            if (leading)
            {
                builder.Append(MelmeTro.core.ConnectionOption.DecodeString(15, 1116023732, 4));
                return builder.ToString();
            }

            if (negative)
            {
                builder.Append('-');
            }
            builder.Append(buffer.Substring(index));
            return builder.ToString();
        }

        public string QuoteString(string text, bool escapeExtended)
        {
            builder.Length = 0;
            string hexDigits = ResponseParser.DecodeStringAlternate(0, 333551975, 'z');
            for (int index = 0; index < text.Length; index++)
            {
                char ch = text[index];
                // After the backslash, these three characters also reach the final else and are
                // appended unchanged.
                if (ch == '"' || ch == '\\' || ch == '/')
                {
                    builder.Append('\\');
                }

                if (ch == '\b')
                {
                    builder.Append(DaemonDataSourceFactory.ResolveName('Û', 8, 1485130350, typeof(CertificateHandler)));
                }
                else if (ch == '\f')
                {
                    builder.Append(ResponseParser.DecodeStringFromTable(8, 851953822, '\u009F'));
                }
                else if (ch == '\n')
                {
                    builder.Append(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675263413));
                }
                else if (ch == '\r')
                {
                    builder.Append(ReturnValueCommand.DecodeTableEntry(1079458719, 22, 2, 4L));
                }
                else if (ch == '\t')
                {
                    builder.Append(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'Ò', 278968249));
                }
                else if (ch < 32 || (escapeExtended && ch > 126 && ch < 255))
                {
                    builder.Append(DaemonDataSourceFactory.ResolveName('t', 2, 1485154450, typeof(MelmeTro.Formatters.xmlencode)));
                    builder.Append(hexDigits[(ch & 255) >> 4]);
                    builder.Append(hexDigits[ch & 15]);
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }
    }
}
