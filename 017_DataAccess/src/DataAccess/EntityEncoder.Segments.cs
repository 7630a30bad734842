/*
 * Turns buffered character data and entity references into handler callbacks. Text collects in
 * state.KeyBuffer through the Append helpers. FlushSegment then hands it to HandleCharacters and
 * HandleIgnorableWhitespace, and also copies it to ActiveCursor.buffer when hasPendingData is set
 * and a cursor exists. WriteEntityReference flushes any pending text first, so the entity's output
 * follows the text before it, and then resolves the name held in state.ValueBuffer.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using TDS.Core;

    internal sealed partial class EntityEncoder : DataSourceSettings
    {
        /// <summary>
        /// Accepts the BMP ranges of the XML NameStartChar production; a C# char is 16-bit, so
        /// supplementary-plane starters cannot pass. For example, 233 falls in 216..246 and is
        /// accepted, while 215 and all digits are rejected.
        /// </summary>
        protected internal bool IsNameStartChar(char a)
        {
            return a == ':'
                || (a >= 'A' && a <= 'Z')
                || a == '_'
                || (a >= 'a' && a <= 'z')
                || (a >= 192 && a <= 214)
                || (a >= 216 && a <= 246)
                || (a >= 248 && a <= 767)
                || (a >= 880 && a <= 893)
                || (a >= 895 && a <= 8191)
                || (a >= 8204 && a <= 8205)
                || (a >= 8304 && a <= 8591)
                || (a >= 11264 && a <= 12271)
                || (a >= 12289 && a <= 55295)
                || (a >= 63744 && a <= 64975)
                || (a >= 65008 && a <= 65533);
        }

        /// <summary>
        /// Returns true when no tokens are configured (null or size zero) or when the buffer's text
        /// matches any token; otherwise false.
        /// </summary>
        private bool IsEmptyValue(MelmeTro.core.j2cs.ByteBuffer a)
        {
            if (state.Tokens == null || state.Tokens.Size() <= 0)
            {
                return true;
            }
            string value = ObjectHelper.GetValueOr<object>(a, 443, 'ƌ');
            IEnumerator tokens = (IEnumerator)JavaVectorQuery.GetIterator<ArrayList>(state.Tokens, 723, 'ʂ');
            try
            {
                while (tokens.MoveNext())
                {
                    string token = (string)tokens.Current;
                    if (StringMatcher2.Matches<string, string>(value, token, '˸', 'ʘ'))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, even when the loop
                // returns early.
                IDisposable disposable = tokens as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return false;
        }

        private void AppendChar2(char a)
        {
            state.KeyBuffer.Append(a);
        }

        /// <summary>
        /// Both append helpers write only to KeyBuffer; nothing reaches a handler until
        /// FlushSegment runs.
        /// </summary>
        private void AppendString(string a)
        {
            state.KeyBuffer.Append(a);
        }

        /// <summary>
        /// The mode in a decides how trailing whitespace is reported: 0 sends everything as
        /// characters, 1 splits it off as ignorable, 2 sends everything as ignorable, and 3 keeps
        /// it buffered. An empty buffer is a no-op, and a mode outside 0..3 just clears the buffer.
        /// </summary>
        private void FlushSegment(int a)
        {
            if (state.KeyBuffer.Length == 0)
            {
                return;
            }
            string text;
            int end;
            switch (a)
            {
                case 0:
                    text = ObjectHelper.GetValueOr<object>(state.KeyBuffer, 906, 'ν');
                    HandleCharacters(text);
                    if (hasPendingData && ActiveCursor != null)
                    {
                        ActiveCursor.buffer.Append(text);
                    }
                    break;
                case 1:
                    // Scans back from the end to find where trailing whitespace starts; for "ab
                    // ", end becomes 2.
                    end = state.KeyBuffer.Length;
                    while (end > 0 && IsWhitespace(ByteConverter.CharAtBuffer(state.KeyBuffer, end - 1)))
                    {
                        end--;
                    }
                    // When IsDirty is set, nothing is treated as trailing whitespace and the whole
                    // buffer goes out as characters.
                    if (IsDirty)
                    {
                        end = state.KeyBuffer.Length;
                    }
                    // A buffer made only of whitespace is reported entirely as ignorable
                    // whitespace.
                    if (end <= 0)
                    {
                        HandleIgnorableWhitespace(ObjectHelper.GetValueOr<object>(state.KeyBuffer, 293, 'Ē'));
                        break;
                    }
                    text = ByteConverter.SubstringBuffer(state.KeyBuffer, 0, end);
                    HandleCharacters(text);
                    if (hasPendingData && ActiveCursor != null)
                    {
                        ActiveCursor.buffer.Append(text);
                    }
                    // Whatever follows end, such as the "  " in "ab  ", is reported separately as
                    // ignorable.
                    if (end < state.KeyBuffer.Length)
                    {
                        HandleIgnorableWhitespace(ByteConverter.ReadBufferTail(state.KeyBuffer, end));
                    }
                    break;
                case 2:
                    HandleIgnorableWhitespace(ObjectHelper.GetValueOr<object>(state.KeyBuffer, 293, 'Ē'));
                    break;
                case 3:
                    // Mode 3 emits the text before the trailing whitespace but keeps that
                    // whitespace, so "ab  " sends "ab" and leaves "  " in a new KeyBuffer.
                    end = state.KeyBuffer.Length;
                    while (end > 0 && IsWhitespace(ByteConverter.CharAtBuffer(state.KeyBuffer, end - 1)))
                    {
                        end--;
                    }
                    if (end > 0)
                    {
                        text = ByteConverter.SubstringBuffer(state.KeyBuffer, 0, end);
                        HandleCharacters(text);
                        if (hasPendingData && ActiveCursor != null)
                        {
                            ActiveCursor.buffer.Append(text);
                        }
                    }
                    state.KeyBuffer = new MelmeTro.core.j2cs.ByteBuffer(ByteConverter.ReadBufferTail(state.KeyBuffer, end));
                    // Returns early, because the common reset below would discard the whitespace
                    // just kept.
                    return;
            }
            state.KeyBuffer.SetLength(0);
        }

        private void WriteEntityReference(char a)
        {
            // Pending text is flushed first so handlers receive it before the entity's
            // replacement.
            FlushSegment(0);
            state.Buffer.SetLength(0);
            string name = ObjectHelper.GetValueOr<object>(state.ValueBuffer, 934, 'Α');
            // Names are resolved only while hasPendingData is set; otherwise Buffer stays empty
            // and the literal fallback below is used.
            if (hasPendingData)
            {
                // Each branch compares the name with a fixed key and appends that key's
                // replacement text; only the first match applies.
                if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(6L, null, 994162525, 6), 'Ȓ', 'ɼ'))
                {
                    state.Buffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675264713));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(4, 333519578, ','), 'ͱ', '̟'))
                {
                    state.Buffer.Append(TDS_Token.DecodeCachedString(typeof(ProxyRouter), 8, 1094168019));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(0, 851953665, 'j'), '͔', '̺'))
                {
                    state.Buffer.Append(TDS_Token.DecodeCachedString(typeof(HeaderFilter), 6, 1094166769));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(13, 1116021934, 8), 'ʊ', 'ˤ'))
                {
                    state.Buffer.Append(StringResolver.DecodeString(1L, null, 994161534, 6));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeString(null, 5, a, 278968281), 'ν', 'ϓ'))
                {
                    state.Buffer.Append(StringResolver.DecodeString(15L, null, 994163254, 0));
                }
                else if (StringMatcher2.Matches<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079453600, 14, 2, 9L), '˥', 'ʅ'))
                {
                    try
                    {
                        char c;
                        if (StringMatcher2.Matches<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079389973, 20, 6, 3L), '\'', 'G'))
                        {
                            c = (char)ByteConverter.ParseHexLong(ByteConverter.TrimToLength(name, 2));
                        }
                        else
                        {
                            c = (char)execmodel.ExistsExecutor.ParseNumber<string>(ByteConverter.TrimToLength(name, 1), 'ώ', 'ϻ');
                        }
                        // If parsing throws, the exception is caught before anything is appended,
                        // so Buffer stays empty and the literal fallback takes over.
                        state.Buffer.Append(c);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // An unresolved name is written back as '&' plus the name, with ';' added only when a
            // was ';'.
            if (state.Buffer.Length == 0)
            {
                state.Buffer.Append('&');
                state.Buffer.Append(name);
                if (a == ';')
                {
                    state.Buffer.Append(a);
                }
            }
            // The handler receives the name and either its replacement or the literal text, and
            // ValueBuffer is then cleared for the next reference.
            HandleEvalEntity(name, state.Buffer);
            state.ValueBuffer.SetLength(0);
        }
    }
}
