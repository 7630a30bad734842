/*
 * Converts header text to and from RFC 2047 encoded words, and holds the charset choice for one
 * message. EncodeWords walks the text and groups it into plain and encoded segments. EncodeSegment
 * writes each segment into one ByteBuffer5, and AppendFolded breaks lines before whitespace once a
 * length limit is passed. DecodeWords reverses this and then decodes ISO-2022-style escape spans.
 * The instance side keeps a mode plus a header and a body charset, set through ApplyMode,
 * SetCharsetSpec or a Content-Type charset parameter, and uses them to pick conversions between
 * bytes and text.
 */
using System;

namespace App.Messaging
{
    #region
    sealed class MimeEncoder : StringUtilities
    {
        /// <summary>
        /// Fills the shared DefaultCharsets list with the same two entries that ApplyMode(0) gives
        /// an instance list.
        /// </summary>
        static MimeEncoder()
        {
            DefaultCharsets = new ObjectList3();
            DefaultCharsets.Append("");
            DefaultCharsets.Append(m);
        }

        /// <summary>
        /// Passing false leaves mode at 0, charsets as the empty list from its initializer and both
        /// charset strings null, until ApplyMode is called.
        /// </summary>
        public MimeEncoder(bool applyDefaultMode)
        {
            if (applyDefaultMode)
            {
                // Code page 932 selects mode 1, which adds StringUtilities.Iso2022Jp to the charset list
                // and uses it for the body; every other code page gets mode 0.
                if (B().CodePage == 932)
                {
                    ApplyMode(1);
                }
                else
                {
                    ApplyMode(0);
                }
            }
        }

        public MimeEncoder() : this(true)
        {
        }
        #region Declarations

        static ObjectList3 DefaultCharsets;

        private ObjectList3 charsets = new ObjectList3();
        private int mode;
        /// <summary>
        /// null and "" differ here. Mode 0 sets headerCharset to null, which makes
        /// ParseCharsetParameter ignore Content-Type, while mode 1 sets "" so that a charset
        /// parameter can fill it in. Both null and "" make the byte/text methods fall back to
        /// default conversions.
        /// </summary>
        private string headerCharset;
        private string bodyCharset;
        #endregion
        #region Static Methods

        /// <summary>
        /// Masks with 65408 (0xFF80), so only chars 0 to 127 return "". For example, 'A' (65) gives
        /// "", while 'é' (233) leaves bit 128 set and gives "UTF-8".
        /// </summary>
        private static string GetCharsetForChar(char value)
        {
            if ((value & 65408) == 0)
            {
                return "";
            }

            return "UTF-8";
        }

        /// <summary>
        /// Appends bytes and returns the new length of the last line. Past maxLength, the break
        /// point is the last space or tab in the whole buffer. The line stays long when there is no
        /// such point, or when only whitespace lies between it and an earlier CR or LF, which
        /// avoids a blank line. Example: with maxLength 10, a 10-byte line "Subject:ab" plus " bc"
        /// reaches 13, so it breaks at that space and returns 3.
        /// </summary>
        private static int AppendFolded(ByteBuffer5 buffer, byte[] bytes, int lineLength, int maxLength)
        {
            buffer.AppendBytes(bytes);
            lineLength += bytes.Length;
            if (lineLength > maxLength)
            {
                int breakIndex = System.Math.Max(buffer.FindLast(ByteConstants.Space), buffer.FindLast(ByteConstants.Tab));
                if (breakIndex < 0)
                {
                    return lineLength;
                }

                int index;
                // Walks back over the whitespace run that ends at the break. Index 0 is never
                // examined, so a run reaching the buffer start still folds.
                for (index = breakIndex - 1; index > 0; index--)
                {
                    byte current = buffer.GetByte(index);
                    if (current == 10 || current == 13)
                    {
                        return lineLength;
                    }

                    if (current != 9 && current != 32)
                    {
                        break;
                    }
                }

                byte[] tail = buffer.GetTail(breakIndex);
                // Cuts the buffer at the break, inserts ByteConstants.CrLf, then puts the tail back,
                // so the tail starts the new line and becomes its length.
                buffer.TruncateAt(breakIndex).AppendBytes(ByteConstants.CrLf).AppendBytes(tail);
                lineLength = tail.Length;
            }

            return lineLength;
        }

        /// <summary>
        /// Measures the current line from the buffer itself, so header text already written counts
        /// toward maxLength.
        /// </summary>
        private static void EncodeSegment(ByteBuffer5 buffer, string text, string charset, string previousCharset, int maxLength)
        {
            // Finds the start of the current line as two bytes past the last ByteConstants.CrLf; a
            // result of 1 means no R was found (-1 + 2), so the line starts at 0.
            int lineStart = buffer.FindLast(ByteConstants.CrLf) + 2;
            if (lineStart == 1)
            {
                lineStart = 0;
            }

            int lineLength = buffer.CountBytes() - lineStart;
            // Plain path: each whitespace char starts the next word, so every word carries its
            // leading whitespace and AppendFolded can break in front of it.
            if (charset.Equals("") || charset.Equals(m))
            {
                TextBuilder word = new TextBuilder();
                for (int index = 0; index < text.Length; index++)
                {
                    char current = text[index];
                    if (current == ' ' || current == '\t' || current == '\r' || current == '\n')
                    {
                        lineLength = AppendFolded(buffer, ToBytes(word.ToString()), lineLength, maxLength);
                        word = new TextBuilder(current.ToString() ?? "");
                    }
                    else
                    {
                        word.Append(current);
                    }
                }

                AppendFolded(buffer, ToBytes(word.ToString()), lineLength, maxLength);
                return;
            }

            ByteBuffer5 encoded = new ByteBuffer5();
            TransferEncoder encoder = new TransferEncoder(null, new object());
            encoder.c(1);
            encoder.Wr(false);
            int position = 0;
            // After plain text, a leading space or tab stays outside the encoded word so it still
            // separates words; after another encoded run a ByteConstants.Space byte goes first
            // instead.
            if (previousCharset.Equals(""))
            {
                char first = text[position];
                if (first == ' ' || first == '\t')
                {
                    position++;
                    lineLength = AppendFolded(buffer, new byte[] { (byte)first }, lineLength, maxLength);
                }
            }
            else
            {
                encoded.SetArray(ByteConstants.Space);
            }

            // Wraps each chunk as an RFC 2047 B encoded word of the form =?charset?B?...?=.
            byte[] prefix = ToBytes("=?" + charset + "?B?");
            byte[] suffix = ToBytes("?=");
            int overhead = prefix.Length + suffix.Length;
            // Turns the line limit into a raw byte budget: subtract 4 and the wrapper, then
            // multiply by 3/4, since Base64 writes 4 bytes for every 3. With "UTF-8" and 76, the
            // wrapper is 10 + 2 = 12 bytes, so the budget is (76 - 4 - 12) * 3 / 4 = 45. This
            // reduced value is also what AppendFolded gets below.
            maxLength = (maxLength - 4 - overhead) * 3 / 4;
            while (position < text.Length)
            {
                // When fewer than 16 bytes remain, the room is measured from the last space or tab
                // instead. If that still leaves fewer than 16, a whole line minus one is assumed.
                int available = maxLength - lineLength;
                if (available < 16)
                {
                    int breakIndex = System.Math.Max(buffer.FindLast(ByteConstants.Space), buffer.FindLast(ByteConstants.Tab));
                    available = maxLength - (buffer.CountBytes() - breakIndex);
                }

                if (available < 16)
                {
                    available = maxLength - 1;
                }

                // Chars per chunk are the room times 3/4, halved, then less 2 unless the text ends
                // first. With 45 that is 45 * 3 / 4 = 33, 33 / 2 = 16, then 14 chars, while a
                // 10-char remainder is taken whole.
                int end = position + (available * 3 / 4 / 2);
                if (end > text.Length)
                {
                    end = text.Length;
                }
                else
                {
                    end -= 2;
                }

                encoder.s(Encode(StringHelper.Substring(text, position, end), charset));
                encoder.p();
                byte[] chunk = encoder.d();
                encoded.Append(prefix, 0, prefix.Length);
                encoded.Append(chunk, 0, chunk.Length);
                encoded.Append(suffix, 0, suffix.Length);
                // Each encoded word except the last ends with ByteConstants.CrLf, so later words
                // begin on new lines.
                if (end < text.Length)
                {
                    encoded.Append(ByteConstants.CrLf, 0, ByteConstants.CrLf.Length);
                }

                lineLength = AppendFolded(buffer, encoded.ToArray(), lineLength, maxLength);
                position = end;
                // Later words start with a space byte, so after the CrLf above, each continuation
                // line begins with whitespace as folding needs.
                encoded.SetArray(ByteConstants.Space);
            }
        }

        /// <summary>
        /// CR and LF count as spaces, and a space or tab closes the current word and starts the
        /// next one. A char above 127 switches the segment to encoded, using charset if it is
        /// non-empty and UTF-8 otherwise. From then on ASCII chars stay in that segment, and only
        /// an unescaped double quote returns to plain. Example: for "Hi Jörg", "Hi" is written
        /// plain, and " Jörg" goes to EncodeSegment with UTF-8, which writes its leading space
        /// plain.
        /// </summary>
        public static string EncodeWords(string header, string text, int maxLength, string charset)
        {
            ByteBuffer5 buffer = new ByteBuffer5();
            buffer.AppendString(header);
            string pending = "";
            string word = "";
            string currentCharset = "";
            string activeCharset = "";
            string previousCharset = "";
            for (int index = 0; index < text.Length; index++)
            {
                char current = text[index];
                if (current == '\r' || current == '\n')
                {
                    current = ' ';
                }

                if (current == ' ' || current == '\t')
                {
                    // pending gathers finished words in the active charset; word holds the one
                    // being built, with its leading whitespace.
                    pending += word;
                    word = current.ToString() ?? "";
                    currentCharset = "";
                }
                else if (current == '"')
                {
                    // A quote after a backslash stays in the word. Any other quote flushes
                    // pending, writes the quote as plain text and resets all three charsets, so a
                    // quote never sits inside an encoded word.
                    if (!word.ToString().EndsWith("\\"))
                    {
                        pending += word;
                        if (pending.Length > 0)
                        {
                            EncodeSegment(buffer, pending.ToString(), activeCharset, previousCharset, maxLength);
                        }

                        pending = "";
                        EncodeSegment(buffer, "\"", "", activeCharset, maxLength);
                        previousCharset = activeCharset = currentCharset = word = "";
                    }
                    else
                    {
                        word += current.ToString();
                    }
                }
                else
                {
                    string charCharset = GetCharsetForChar(current);
                    if (!charCharset.Equals(currentCharset))
                    {
                        if (charCharset.Equals(activeCharset))
                        {
                            currentCharset = charCharset;
                        }
                        else if (!activeCharset.Equals(charset) && charset.Length > 0)
                        {
                            if (pending.Length > 0)
                            {
                                EncodeSegment(buffer, pending.ToString(), activeCharset, previousCharset, maxLength);
                            }

                            pending = "";
                            previousCharset = activeCharset;
                            currentCharset = activeCharset = charset;
                        }
                        else if (!charCharset.Equals("") && charset.Length == 0)
                        {
                            if (pending.Length > 0)
                            {
                                EncodeSegment(buffer, pending.ToString(), activeCharset, previousCharset, maxLength);
                            }

                            pending = "";
                            previousCharset = activeCharset;
                            currentCharset = activeCharset = charCharset;
                        }
                    }

                    word += current.ToString();
                }
            }

            pending += word;
            EncodeSegment(buffer, pending.ToString(), activeCharset, previousCharset, maxLength);
            return ToText(buffer.ToArray());
        }

        /// <summary>
        /// Replaces each =?charset?enc?payload?= with its decoded text. "B" selects Base64 and
        /// anything else selects Q, where '_' becomes a space. Whitespace alone between encoded
        /// words is dropped, then any ISO-2022-style escape runs are decoded with
        /// StringUtilities.Iso2022Jp.
        /// </summary>
        public static string DecodeWords(string text)
        {
            string decoded = "";
            int position = 0;
            TransferEncoder decoder = new TransferEncoder(null, new object());
            while (true)
            {
                int start = text.IndexOf("=?", position);
                if (start == -1)
                {
                    break;
                }

                start += 2;
                if (text.IndexOf("?=", start) == -1)
                {
                    break;
                }

                string literal = StringHelper.Substring(text, position, start - 2);
                // This happens only once decoded is non-empty, so text before the first encoded
                // word is kept even when it is pure whitespace.
                decoded += (decoded.Length > 0 && literal.Trim().Length == 0) ? "" : literal;
                int charsetEnd = text.IndexOf("?", start);
                if (charsetEnd == -1)
                {
                    break;
                }

                string charset = StringHelper.Substring(text, start, charsetEnd);
                charsetEnd++;
                int encodingEnd = text.IndexOf("?", charsetEnd);
                if (encodingEnd == -1)
                {
                    break;
                }

                string encoding = StringHelper.Substring(text, charsetEnd, encodingEnd);
                encodingEnd++;
                // Without a closing ?=, the scan stops and position goes back to the "=?", so the
                // unfinished word is copied verbatim below.
                position = text.IndexOf("?=", encodingEnd);
                if (position == -1)
                {
                    position = start - 2;
                    break;
                }

                string payload = StringHelper.Substring(text, encodingEnd, position);
                // A failure to decode drops only this encoded word, and the scan goes on after it.
                try
                {
                    int transferMode = StringHelper.EqualsIgnoreCase(encoding, "b") ? 1 : 2;
                    if (transferMode == 2)
                    {
                        payload = payload.Replace('_', ' ');
                    }

                    decoder.y(ToBytes(payload));
                    decoder.c(transferMode);
                    decoder.Wc(1);
                    decoded += GetString(decoder.M(), charset);
                }
                catch (Exception)
                {
                }

                position += 2;
                // One space between two encoded words is dropped, since it only separated
                // adjacent words.
                if (text.IndexOf(" ", position) == position && text.IndexOf("=?", position) == position + 1)
                {
                    position++;
                }
            }

            decoded += StringHelper.Substring(text, position);
            string result = "";
            int escapeEnd = 0;
            while (true)
            {
                // Looks for a shift-in (ESC $ @ or ESC $ B) and the next shift-out (ESC ( B or ESC
                // ( J); each full span is decoded with StringUtilities.Iso2022Jp.
                int escapeStart = decoded.IndexOf("\u001B$@", escapeEnd);
                if (escapeStart == -1)
                {
                    escapeStart = decoded.IndexOf("\u001B$B", escapeEnd);
                }

                if (escapeStart == -1)
                {
                    break;
                }

                result += StringHelper.Substring(decoded, escapeEnd, escapeStart);
                escapeEnd = decoded.IndexOf("\u001B(B", escapeStart);
                if (escapeEnd == -1)
                {
                    escapeEnd = decoded.IndexOf("\u001B(J", escapeStart);
                }

                if (escapeEnd == -1)
                {
                    // Without a shift-out, the scan stops at the shift-in, so everything from
                    // there on is appended raw after the loop.
                    escapeEnd = escapeStart;
                    break;
                }

                // Moves past the 3-char shift-out so that it is part of the decoded span. A span
                // that fails to decode is left out of the result.
                escapeEnd += 3;
                try
                {
                    result += GetString(ToBytes(StringHelper.Substring(decoded, escapeStart, escapeEnd)), StringUtilities.Iso2022Jp);
                }
                catch (Exception)
                {
                }
            }

            if (escapeEnd >= 0 && escapeEnd < decoded.Length)
            {
                result += StringHelper.Substring(decoded, escapeEnd);
            }

            return result.Trim();
        }

        /// <summary>
        /// Doubles a dot at the body start and after each LF, as SMTP data transfer requires.
        /// Example: ".a\n.b" gives "..a\n..b". The leading dot is doubled and position moves to 1,
        /// the "\n." at index 2 becomes "\n..", and the rest "b" is copied.
        /// </summary>
        internal static ByteBuffer5 DotStuff(ByteBuffer5 body)
        {
            int position = 0;
            byte[] dot = ToBytes(".");
            byte[] lineDot = ToBytes("\n.");
            ByteBuffer5 result = new ByteBuffer5();
            if (body.Find(dot) == 0)
            {
                result.AppendBytes(dot).AppendBytes(dot);
                position = 1;
            }

            int found;
            while ((found = body.FindFrom(lineDot, position)) >= 0)
            {
                result.AppendBytes(body.GetRange(position, found)).AppendBytes(lineDot).AppendBytes(dot);
                position = found + 2;
            }

            return result.AppendBytes(body.GetRange(position, body.CountBytes()));
        }
        #endregion
        #region Methods
        internal int GetMode()
        {
            return mode;
        }

        internal void ReapplyMode()
        {
            ApplyMode(mode);
        }

        internal void ApplyMode(int value)
        {
            // Any value outside 0 and 1 is treated as 0.
            mode = value < 0 || value >= 2 ? 0 : value;
            charsets = new ObjectList3();
            int current = mode;
            switch (current)
            {
                case 0:
                    // Mode 0 clears both charsets to null, so the byte/text methods use default
                    // conversions and ParseCharsetParameter does nothing.
                    bodyCharset = headerCharset = null;
                    charsets.Append("");
                    charsets.Append(m);
                    break;

                case 1:
                    bodyCharset = StringUtilities.Iso2022Jp;
                    headerCharset = "";
                    charsets.Append("");
                    charsets.Append(m);
                    charsets.Append(StringUtilities.Iso2022Jp);
                    break;
            }
        }

        /// <summary>
        /// Joins the two charsets as "header/body", the form SetCharsetSpec reads back. An empty
        /// body charset, or one equal to the header's, is left out. For example, "UTF-8" with
        /// "UTF-8" gives "UTF-8", and "UTF-8" with "ISO-8859-1" gives "UTF-8/ISO-8859-1".
        /// </summary>
        internal string GetCharset()
        {
            string spec = headerCharset == null ? "" : headerCharset;
            if (bodyCharset != null && bodyCharset.Length > 0 && !spec.Equals(bodyCharset))
            {
                if (spec.Length > 0)
                {
                    spec += "/";
                }

                spec += bodyCharset;
            }

            return spec;
        }

        /// <summary>
        /// A spec with no slash sets both charsets to it, and "UTF-8/ISO-8859-1" sets header UTF-8
        /// and body ISO-8859-1. A null spec becomes "", so both end up as "" rather than null.
        /// </summary>
        internal void SetCharsetSpec(string spec)
        {
            if (spec == null)
            {
                spec = "";
            }

            int slash = spec.IndexOf("/");
            headerCharset = slash == -1 ? spec : StringHelper.Substring(spec, 0, slash);
            bodyCharset = slash == -1 ? spec : StringHelper.Substring(spec, slash + 1);
        }

        internal string GetHeaderCharset()
        {
            if (headerCharset != null)
            {
                return headerCharset;
            }

            return "";
        }

        internal void SetHeaderCharset(string charset)
        {
            headerCharset = charset;
        }

        internal void SetBodyCharset(string charset)
        {
            bodyCharset = charset == null ? "" : charset;
        }

        /// <summary>
        /// An empty charset means only runs containing non-ASCII chars are encoded, and those as
        /// UTF-8.
        /// </summary>
        internal string EncodeText(string text, int maxLength)
        {
            return EncodeWords("", text, maxLength, "");
        }

        internal string EncodeWithCharset(string header, string text, int maxLength)
        {
            // Forces the body charset onto every encoded run. A null or empty body charset behaves
            // like EncodeText, but keeps the header prefix.
            return EncodeWords(header, text, maxLength, bodyCharset == null ? "" : bodyCharset);
        }

        internal string GetBodyCharset()
        {
            if (bodyCharset != null)
            {
                return bodyCharset;
            }

            return "";
        }

        internal string DecodeHeader(string text)
        {
            return DecodeWords(text);
        }

        /// <summary>
        /// The header charset decides decoding here and in DecodeToText, while TextToBytes uses the
        /// body charset.
        /// </summary>
        internal string BytesToText(byte[] bytes, int offset, int count)
        {
            if (headerCharset == null || headerCharset.Length <= 0)
            {
                return GetString(bytes, offset, count);
            }

            return d(bytes, offset, count, headerCharset);
        }

        internal string DecodeToText(byte[] bytes)
        {
            if (headerCharset == null || headerCharset.Length <= 0)
            {
                return ToText(bytes);
            }

            return GetString(bytes, headerCharset);
        }

        internal byte[] TextToBytes(string text)
        {
            if (bodyCharset == null || bodyCharset.Length <= 0)
            {
                return ToBytes(text);
            }

            return Encode(text, bodyCharset);
        }

        /// <summary>
        /// Runs only when headerCharset is not null. For text/plain; charset="utf-8";
        /// format=flowed, the value up to the next ';' is "utf-8" with its quotes, which is trimmed
        /// and stripped of one leading and one trailing quote to give utf-8.
        /// </summary>
        internal void ParseCharsetParameter(string contentType)
        {
            if (headerCharset == null)
            {
                return;
            }

            // The lowered copy only locates "charset" case-insensitively; the value itself is read
            // from the original string.
            int index = contentType.ToLower().IndexOf("charset");
            if (index == -1)
            {
                return;
            }

            index = contentType.IndexOf("=", index);
            if (index == -1)
            {
                return;
            }

            int valueStart = index + 1;
            index = contentType.IndexOf(";", valueStart);
            headerCharset = index == -1 ? StringHelper.Substring(contentType, valueStart) : StringHelper.Substring(contentType, valueStart, index);
            headerCharset = headerCharset.Trim();
            if (headerCharset.StartsWith("\"") || headerCharset.StartsWith("'"))
            {
                headerCharset = StringHelper.Substring(headerCharset, 1);
            }

            if (headerCharset.EndsWith("\"") || headerCharset.EndsWith("'"))
            {
                headerCharset = StringHelper.Substring(headerCharset, 0, headerCharset.Length - 1);
            }

            headerCharset = Ti(headerCharset);
        }
        #endregion
    }
    #endregion
}
