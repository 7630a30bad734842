using System;

namespace App.Messaging
{
    /// <summary>
    /// Charset handling for message headers and bodies: encodes and decodes
    /// RFC 2047 encoded-words and converts between text and bytes.
    /// </summary>
    internal sealed class MimeCodec : StringUtil2
    {
        /// <summary>
        /// Charsets shared by every codec; the static constructor fills them once, in the same
        /// order as mode 0 uses.
        /// </summary>
        private static ObjectList DefaultCharsets = new ObjectList();
        private int mode = 0;
        private string charsetName, language;

        static MimeCodec() {
            DefaultCharsets.Put("");
            DefaultCharsets.Put(StringUtil2.UsAscii);
        }

        /// <summary>
        /// The charsets known in the current mode.
        /// </summary>
        private ObjectList charsets = new ObjectList();

        /// <summary>
        /// Creates a codec, optionally choosing the mode from the system's default encoding.
        /// </summary>
        /// <param name="useSystemDefault">
        /// Whether the mode is chosen from the system's default encoding.
        /// </param>
        public MimeCodec(bool useSystemDefault) {
            if (useSystemDefault) {
                // Only code page 932 selects mode 1; every other system encoding falls back to
                // mode 0.
                if (StringUtil2.GetDefaultEncoding().CodePage == 932) // NB: hardcoded to Shift_JIS
                    SetMode(1);
                else
                    SetMode(0);
            }
        }

        public MimeCodec() : this(true) {}

        /// <summary>
        /// Sets the mode; values out of range select mode 0.
        /// </summary>
        /// <param name="newMode">The mode to use.</param>
        internal void SetMode(int newMode) {
            // Only modes 0 and 1 exist, so any other value, negative or not, maps to 0 rather than
            // failing.
            this.mode = (newMode < 0 || newMode >= 2) ? 0 : newMode;
            // The list is rebuilt rather than cleared, so a list obtained before the call keeps
            // its old contents.
            charsets = new ObjectList();
            switch (this.mode) {
                case 0:
                    // In mode 0 both fields are null, which the getters report as empty strings.
                    language = charsetName = null;
                    charsets.Put("");
                    charsets.Put(StringUtil2.UsAscii);
                    break;
                case 1:
                    // In mode 1 the language comes from StringUtil2.Iso2022Jp and is also added as a third
                    // known charset.
                    language = StringUtil2.Iso2022Jp;
                    charsetName = "";
                    charsets.Put("");
                    charsets.Put(StringUtil2.UsAscii);
                    charsets.Put(StringUtil2.Iso2022Jp);
                    break;
            }
        }

        /// <summary>
        /// Returns the current mode.
        /// </summary>
        /// <returns>The mode.</returns>
        internal int GetMode() {
            return this.mode;
        }

        /// <summary>
        /// Resets the settings of the current mode.
        /// </summary>
        internal void Reset() {
            SetMode(this.mode);
        }

        /// <summary>
        /// Returns the charset and the language joined by "/".
        /// </summary>
        /// <returns>The complete charset specification.</returns>
        internal string GetFullCharset() {
            string result = (charsetName == null) ? "" : charsetName;
            // The language is appended only when it differs from the charset, so "x" with language
            // "x" yields "x", not "x/x".
            if (language != null && language.Length > 0 && !result.Equals(language)) {
                if (result.Length > 0)
                    result += "/";
                result += language;
            }
            return result;
        }

        /// <summary>
        /// Sets the charset and the language from a "charset/language" specification.
        /// </summary>
        /// <param name="spec">The complete charset specification.</param>
        internal void ParseCharsetSpec(string spec) {
            if (spec == null)
                spec = "";
            int slash = spec.IndexOf("/");
            // Without a slash, the whole spec becomes both charset and language; "a/b" gives
            // charset "a" and language "b".
            charsetName = (slash == -1) ? spec : StringUtil2.Substring(spec, 0, slash);
            language = (slash == -1) ? spec : StringUtil2.Substring(spec, slash + 1);
        }

        /// <summary>
        /// Returns the charset name, or an empty string.
        /// </summary>
        /// <returns>The charset name.</returns>
        internal string GetCharsetName() {
            return (charsetName == null) ? "" : charsetName;
        }

        /// <summary>
        /// Sets the charset name.
        /// </summary>
        /// <param name="name">The charset name.</param>
        internal void SetCharsetName(string name) {
            charsetName = name;
        }

        /// <summary>
        /// Sets the language.
        /// </summary>
        /// <param name="name">The language.</param>
        internal void SetLanguage(string name) {
            // Null is stored as an empty string, unlike SetCharsetName, which keeps null as given.
            language = (name == null) ? "" : name;
        }

        /// <summary>
        /// Returns the language, or an empty string.
        /// </summary>
        /// <returns>The language.</returns>
        internal string GetLanguage() {
            return (language == null) ? "" : language;
        }

        /// <summary>
        /// Returns the charset needed for a character: an empty string for
        /// ASCII characters, otherwise "UTF-8".
        /// </summary>
        /// <param name="ch">The character.</param>
        /// <returns>The charset name.</returns>
        private static string GetCharsetForChar(char ch) {
            // Any bit above the low seven set means non-ASCII; e.g. 'é' (0xE9) has bit 0x80 set
            // and needs UTF-8.
            if ((ch & ~0x7f) == 0)
                return "";
            else
                return "UTF-8";
        }

        /// <summary>
        /// Encodes a text into an RFC 2047 header value.
        /// </summary>
        /// <param name="text">The text to be encoded.</param>
        /// <param name="maxLength">The maximum line length.</param>
        /// <returns>The encoded value to be used in headers.</returns>
        internal string EncodeHeader(string text, int maxLength) {
            return EncodeHeaderValue("", text, maxLength, "");
        }

        /// <summary>
        /// Encodes a text into an RFC 2047 header value using the language
        /// of this codec as header charset.
        /// </summary>
        /// <param name="prefix">The text written before the value.</param>
        /// <param name="text">The text to be encoded.</param>
        /// <param name="maxLength">The maximum line length.</param>
        /// <returns>The encoded value to be used in headers.</returns>
        internal string EncodeWithLanguage(string prefix, string text, int maxLength) {
            return EncodeHeaderValue(prefix, text, maxLength, (language == null) ? "" : language);
        }

        /// <summary>
        /// Appends a word and, once the line passes maxLength, moves the text after the last space
        /// or tab onto a new line; returns the new line length.
        /// </summary>
        private static int AppendWord(ByteBuffer4 buffer, byte[] word, int lineLength, int maxLength) {
            buffer.Append(word);
            lineLength += word.Length;
            if (lineLength > maxLength) {
                int breakAt = Math.Max(buffer.LastIndexOfAll(EmptyArrays.Space), buffer.LastIndexOfAll(EmptyArrays.Tab));
                if (breakAt < 0)
                    return lineLength;
                // Looks back over whitespace before the break; if it reaches CR or LF the line
                // already ends there, so no fold is added.
                for (int pos = breakAt - 1; pos > 0; pos--) {
                    byte current = buffer.ByteAt(pos);
                    if (current == 10 || current == 13)
                        return lineLength;
                    if (current != 9 && current != 32)
                        break;
                }
                byte[] tail = buffer.GetRangeFrom(breakAt);
                // Inserts the line separator before the tail, so the new line length is just the
                // tail's length.
                buffer.RemoveFrom(breakAt).Append(EmptyArrays.CrLfBytes).Append(tail);
                lineLength = tail.Length;
            }
            return lineLength;
        }

        private static void EncodeSegment(ByteBuffer4 buffer, string text, string charset, string previousCharset, int maxLength) {
            // Finds where the current line starts; when no separator exists the search yields -1,
            // and -1 + 2 = 1 is mapped back to 0.
            int lineStart = buffer.LastIndexOfAll(EmptyArrays.CrLfBytes) + 2;
            if (lineStart == 1)
                lineStart = 0;
            int lineLength = buffer.GetLength() - lineStart;
            // Plain ASCII text is copied word by word, splitting before each whitespace character
            // so folding can only break there.
            if (charset.Equals("") || charset.Equals(StringUtil2.UsAscii)) {
                TextBuffer2 word = new TextBuffer2();
                for (int index = 0; index < text.Length; index++) {
                    char ch = text[index];
                    if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n') {
                        lineLength = AppendWord(buffer, StringUtil2.GetLatin1Bytes(word.ToString()), lineLength, maxLength);
                        // The whitespace character starts the next word, so it stays at the front
                        // of a folded line.
                        word = new TextBuffer2(ch.ToString() ?? "");
                    } else {
                        word.Append(ch);
                    }
                }
                // now, the leftover
                AppendWord(buffer, StringUtil2.GetLatin1Bytes(word.ToString()), lineLength, maxLength);
                return;
            }

            // do RFC 2047 encoding
            ByteBuffer4 encoded = new ByteBuffer4();
            Base64Codec codec = new Base64Codec(null, new object());
            codec.SetFormat(1);
            codec.SetLineBreaks(false);
            int position = 0;

            // A leading space or tab after plain text is written raw, outside the encoded-word;
            // after an encoded segment the buffer starts with a separator instead.
            if (previousCharset.Equals("")) {
                char first = text[position];
                if (first == ' ' || first == '\t') {
                    position++;
                    lineLength = AppendWord(buffer, new byte[]{(byte)first}, lineLength, maxLength);
                }
            } else
                encoded.AssignAll(EmptyArrays.Space);

            byte[] wordStart = StringUtil2.GetLatin1Bytes("=?" + charset + "?B?");
            byte[] wordEnd = StringUtil2.GetLatin1Bytes("?=");
            int overhead = wordStart.Length + wordEnd.Length;
            // Converts the line limit from encoded characters to raw bytes: base64 makes 3 bytes
            // into 4, so 76 minus 4 minus the word overhead, times 3/4.
            maxLength = (maxLength - 4 - overhead) * 3 / 4;
            while (position < text.Length) {
                try {
                    int room = maxLength - lineLength;
                    // With fewer than 16 bytes of room, the room is measured from the last space
                    // or tab; if still short, a nearly full line is assumed.
                    if (room < 16) {
                        int lastBreak = Math.Max(buffer.LastIndexOfAll(EmptyArrays.Space), buffer.LastIndexOfAll(EmptyArrays.Tab));
                        room = maxLength - (buffer.GetLength() - lastBreak);
                    }
                    if (room < 16)
                        room = maxLength - 1;
                    // Characters taken per word: room*3/4/2 leaves space for multi-byte
                    // characters; two are kept back unless the text ends here.
                    int end = position + room * 3 / 4 / 2;
                    if (end > text.Length)
                        end = text.Length;
                    else
                        end -= 2;
                    codec.SetPlain(StringUtil2.GetBytes(StringUtil2.Substring(text, position, end), charset));
                    codec.EncodePlain();
                    byte[] data = codec.GetEncoded();
                    encoded.AppendRange(wordStart, 0, wordStart.Length);
                    encoded.AppendRange(data, 0, data.Length);
                    encoded.AppendRange(wordEnd, 0, wordEnd.Length);
                    // Only words followed by more text get a separator, so the last word ends the
                    // value cleanly.
                    if (end < text.Length)
                        encoded.AppendRange(EmptyArrays.CrLfBytes, 0, EmptyArrays.CrLfBytes.Length);
                    lineLength = AppendWord(buffer, encoded.ToArray(), lineLength, maxLength);
                    position = end;
                    encoded.AssignAll(EmptyArrays.Space);
                }
                catch (Exception) { break; }
            }
        }

        /// <summary>
        /// Encodes a text into an RFC 2047 header value, folding long lines.
        /// Non-ASCII runs are written as encoded-words; SPACE, TAB and '"'
        /// characters are kept outside of them.
        /// </summary>
        /// <param name="prefix">The text written before the value.</param>
        /// <param name="text">The text to be encoded.</param>
        /// <param name="maxLength">The maximum line length.</param>
        /// <param name="headerCharset">
        /// The charset used for encoded-words; if empty, the charset is
        /// chosen per character.
        /// </param>
        /// <returns>The encoded value to be used in headers.</returns>
        public static string EncodeHeaderValue(string prefix, string text, int maxLength, string headerCharset) {
            ByteBuffer4 buffer = new ByteBuffer4();
            buffer.AppendString(prefix);
            string pending = "";
            string word = "";
            string currentCharset = "";
            string charset = "";
            string previousCharset = "";
            for (int index = 0; index < text.Length; index++) {
                char ch = text[index];
                // look for CR or LF and replace with SPACE
                if (ch == '\r' || ch == '\n')
                    ch = ' ';
                // A space or tab ends the current word; pending text is flushed only when the
                // charset changes, so spaces join the encoded run.
                if (ch == ' ' || ch == '\t') {
                    pending += word;
                    word = ch.ToString() ?? "";
                    currentCharset = "";
                } else if (ch == '"') {
                    // An unescaped quote flushes the pending run and is written as plain text, so
                    // quotes never end up inside encoded-words.
                    if (!word.ToString().EndsWith("\\")) {
                        pending += word;
                        if (pending.Length > 0)
                            EncodeSegment(buffer, pending.ToString(), charset, previousCharset, maxLength);
                        pending = "";
                        EncodeSegment(buffer, "\"", "", charset, maxLength);
                        string empty = "";
                        previousCharset = empty;
                        charset = empty;
                        currentCharset = empty;
                        word = "";
                    } else {
                        // A quote after a backslash is escaped and stays part of the current word.
                        word += ch.ToString();
                    }
                } else {
                    //
                    // this is a character to encode
                    //
                    string next = GetCharsetForChar(ch);
                    if (!next.Equals(currentCharset)) {
                        if (next.Equals(charset)) {
                            currentCharset = next;
                        } else if (!charset.Equals(headerCharset) && headerCharset.Length > 0) {
                            if (pending.Length > 0)
                                EncodeSegment(buffer, pending.ToString(), charset, previousCharset, maxLength);
                            pending = "";
                            previousCharset = charset;
                            currentCharset = charset = headerCharset;
                        } else if (!next.Equals("") && headerCharset.Length == 0) {
                            if (pending.Length > 0)
                                EncodeSegment(buffer, pending.ToString(), charset, previousCharset, maxLength);
                            pending = "";
                            previousCharset = charset;
                            currentCharset = charset = next;
                        }
                    }
                    word += ch.ToString();
                }
            }
            pending += word;
            // The final segment is always encoded, even when empty, so the prefix alone still
            // passes through folding.
            EncodeSegment(buffer, pending.ToString(), charset, previousCharset, maxLength);
            return StringUtil2.ToLatin1String(buffer.ToArray());
        }

        /// <summary>
        /// Decodes an RFC 2047 encoded header value into plain text.
        /// </summary>
        /// <param name="text">The value to be decoded.</param>
        /// <returns>The decoded plain text.</returns>
        internal string DecodeHeader(string text) {
            return DecodeHeaderValue(text);
        }

        /// <summary>
        /// Decodes an RFC 2047 encoded header value into plain text; raw
        /// ISO-2022-JP sequences are decoded as well.
        /// </summary>
        /// <param name="text">The value to be decoded.</param>
        /// <returns>The decoded plain text.</returns>
        public static string DecodeHeaderValue(string text) {
            string result = "";
            int start;
            int charsetEnd, encodingEnd;
            int position = 0;
            Base64Codec codec = new Base64Codec(null, new object());
            for (;;) {
                // Each loop handles one encoded-word "=?charset?enc?data?="; text before it is
                // copied, except whitespace alone between two encoded-words.
                start = text.IndexOf("=?", position);
                if (start == -1) {
                    break;
                }
                start += 2;
                if (text.IndexOf("?=", start) == -1) {
                    break;
                }
                string plain = StringUtil2.Substring(text, position, start - 2);
                result += (result.Length > 0 && plain.Trim().Length == 0) ? "" : plain;
                charsetEnd = text.IndexOf("?", start);
                if (charsetEnd == -1) {
                    break;
                }
                string charset = StringUtil2.Substring(text, start, charsetEnd);
                charsetEnd++;
                encodingEnd = text.IndexOf("?", charsetEnd);
                if (encodingEnd == -1) {
                    break;
                }
                string encoding = StringUtil2.Substring(text, charsetEnd, encodingEnd);
                encodingEnd += 1;
                position = text.IndexOf("?=", encodingEnd);
                if (position == -1) {
                    // An unterminated word rewinds to its "=?" so the remainder is copied as plain
                    // text.
                    position = start - 2;
                    break;
                }
                string data = StringUtil2.Substring(text, encodingEnd, position);
                try {
                    // Any encoding other than "b" or "B" is treated as quoted-printable, where '_'
                    // stands for a space.
                    int codecMode = StringUtil2.EqualsIgnoreCase(encoding, "b") ? 1 : 2;
                    if (codecMode == 2)
                        data = data.Replace('_', ' ');
                    codec.SetEncoded(StringUtil2.GetLatin1Bytes(data));
                    codec.SetFormat(codecMode);
                    codec.Perform(1);
                    result += StringUtil2.GetString(codec.GetPlain(), charset);
                } catch (Exception) {}
                position += 2;
                // One space between two encoded-words is skipped, joining adjacent words.
                if (text.IndexOf(" ", position) == position && text.IndexOf("=?", position) == position + 1)
                    position++;
            }
            result += StringUtil2.Substring(text, position);
            int segmentEnd = 0;
            string decoded = "";
            for (;;) {
                // Raw ISO-2022-JP runs, from an ESC $@ or ESC $B to an ESC (B or ESC (J, are
                // decoded with StringUtil2.Iso2022Jp; an unterminated run stops the scan.
                start = result.IndexOf("\x001b$@", segmentEnd);
                if (start == -1)
                    start = result.IndexOf("\x001b$B", segmentEnd);
                if (start == -1) {
                    break;
                }
                int end = result.IndexOf("\x001b(B", start);
                if (end == -1)
                    end = result.IndexOf("\x001b(J", start);
                if (end == -1) {
                    break;
                }
                decoded += StringUtil2.Substring(result, segmentEnd, start);
                // The three-byte closing escape is included in the decoded run.
                end += 3;
                try {
                    decoded += StringUtil2.GetString(StringUtil2.GetLatin1Bytes(StringUtil2.Substring(result, start, end)), StringUtil2.Iso2022Jp);
                } catch (Exception) {}
                segmentEnd = end;
            }
            if (segmentEnd > -1 && segmentEnd < result.Length)
                decoded += StringUtil2.Substring(result, segmentEnd);
            // The result is trimmed on both ends.
            return decoded.Trim();
        }

        internal string GetString(byte[] data, int offset, int length) {
            // Without a charset name, bytes are converted with the default conversion.
            if (charsetName == null || charsetName.Length == 0)
                return StringUtil2.ToLatin1String(data, offset, length);
            return StringUtil2.GetString(data, offset, length, charsetName);
        }

        internal string DecodeBytes(byte[] data) {
            if (charsetName == null || charsetName.Length == 0)
                return StringUtil2.ToLatin1String(data);
            return StringUtil2.GetString(data, charsetName);
        }

        internal byte[] GetBytes(string text) {
            // Encoding to bytes uses the language, not the charset name.
            if (language == null || language.Length == 0)
                return StringUtil2.GetLatin1Bytes(text);
            return StringUtil2.GetBytes(text, language);
        }

        internal void ApplyContentTypeCharset(string contentType) {
            // A null charset name, as in mode 0, means the Content-Type charset is ignored.
            if (charsetName == null) return;
            int index = contentType.ToLower().IndexOf("charset");
            if (index == -1) return;
            index = contentType.IndexOf("=", index);
            if (index == -1) return;
            int valueStart = index + 1;
            index = contentType.IndexOf(";", valueStart);
            // The value runs from '=' to the next ';' or the end, then loses surrounding quotes.
            charsetName = (index == -1) ? StringUtil2.Substring(contentType, valueStart) : StringUtil2.Substring(contentType, valueStart, index);
            charsetName = charsetName.Trim();
            if (charsetName.StartsWith("\"") || charsetName.StartsWith("'"))
                charsetName = StringUtil2.Substring(charsetName, 1);
            if (charsetName.EndsWith("\"") || charsetName.EndsWith("'"))
                charsetName = StringUtil2.Substring(charsetName, 0, charsetName.Length-1);
            charsetName = StringUtil2.NormalizeEncodingName(charsetName);
        }

        /// <summary>
        /// Doubles a dot at the start of the data and after every LF, so "a\n.b" becomes "a\n..b".
        /// </summary>
        internal static ByteBuffer4 DotStuff(ByteBuffer4 source) {
            int position = 0;
            int found;
            byte[] dot = StringUtil2.GetLatin1Bytes(".");
            byte[] lineDot = StringUtil2.GetLatin1Bytes("\n.");
            ByteBuffer4 result = new ByteBuffer4();
            if (source.IndexOfAll(dot) == 0) {
                result.Append(dot).Append(dot);
                position = 1;
            }
            while ((found = source.IndexOfFrom(lineDot, position)) >= 0) {
                result.Append(source.GetRange(position, found)).Append(lineDot).Append(dot);
                position = found + 2;
            }
            return result.Append(source.GetRange(position, source.GetLength()));
        }
    }
}
