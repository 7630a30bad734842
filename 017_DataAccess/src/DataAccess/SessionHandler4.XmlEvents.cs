namespace DataAccess {
    internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents {

        /// <summary>
        /// Walks the value one character at a time and replaces each of ", ', &amp;, &lt; and &gt;
        /// with the string returned by its lookup call, copying every other character unchanged; an
        /// empty value yields the text of an empty buffer.
        /// </summary>
        private string ParseValue(string value) {
            TextBuffer css = new TextBuffer();
            int index = 0;
            while (index < value.Length) {
                if (value[index] == '"') {
                    css.Append(DaemonDataSourceFactory.ResolveName('f', 6, 1485130347, typeof(DistinctValueSet)));
                }
                else {
                    if (value[index] == '\'') {
                        css.Append(MelmeTro.Formatters.toitalic.Ⴃ(991553623, '\u00AD', 5));
                    }
                    else {
                        if (value[index] == '&') {
                            css.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 0, 675263375));
                        }
                        else {
                            if (value[index] == '<') {
                                css.Append(ResponseParser.DecodeStringAlternate(8, 333519788, '\u0018'));
                            }
                            else {
                                if (value[index] == '>') {
                                    css.Append(ReturnValueCommand.DecodeTableEntry(1079458707, 28, 3, 4L));
                                }
                                else {
                                    css.Append(value[index]);
                                }
                            }
                        }
                    }
                }
                index = index + 1;
            }
            return css.ToText();
        }

        /// <summary>
        /// Null buffers are skipped, so either cache in state may be absent without failing the
        /// event handlers.
        /// </summary>
        private static void WriteString(TextBuffer buffer, string text) {
            if (buffer != null) {
                buffer.Append(text);
            }
        }

        private static void WriteChar(TextBuffer buffer, char value) {
            if (buffer != null) {
                buffer.Append(value);
            }
        }

        public void FireCharacters(string text) {
            // Seeded from the last character of lastError, so a space or newline there makes
            // leading whitespace in text produce nothing in SecondaryCache.
            bool lastWasSpace = false;
            if (lastError.Length > 0) {
                char last = lastError[lastError.Length - 1];
                if (last == ' ' || last == '\n') {
                    lastWasSpace = true;
                }
            }
            for (int index = 0; index < text.Length; index++) {
                char current = text[index];
                switch (current) {
                    case '\u0001':
                        WriteChar(state.SecondaryCache, '<');
                        lastWasSpace = false;
                        WriteString(state.BackupCache, ResponseParser.DecodeStringAlternate(4, 333519776, '\u0004'));
                        break;
                    case '\u0002':
                        WriteChar(state.SecondaryCache, '>');
                        lastWasSpace = false;
                        WriteString(state.BackupCache, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675263369));
                        break;
                    case '\u0003':
                        WriteChar(state.SecondaryCache, '&');
                        lastWasSpace = false;
                        WriteString(state.BackupCache, ReturnValueCommand.DecodeTableEntry(1079458710, 19, 6, 0L));
                        break;
                    case '\u0004':
                        WriteChar(state.SecondaryCache, '"');
                        lastWasSpace = false;
                        WriteString(state.BackupCache, DaemonDataSourceFactory.ResolveName('6', 3, 1485130350, typeof(MelmeTro.FileOps.Write)));
                        break;
                    case '\u0005':
                        WriteChar(state.SecondaryCache, ' ');
                        // The space marker counts as whitespace, so a following run of real
                        // whitespace is not given a second space.
                        lastWasSpace = true;
                        WriteString(state.BackupCache, ResponseParser.DecodeStringFromTable(4, 851953674, '\u000B'));
                        break;
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        // Raw whitespace always goes to BackupCache. For SecondaryCache, Hidden
                        // keeps it verbatim; otherwise a run collapses to one space. Example: "a
                        // \t\nb" with Hidden false and lastError ending in 'x' gives "a b" in
                        // SecondaryCache and "a \t\nb" in BackupCache.
                        WriteChar(state.BackupCache, current);
                        if (Hidden) {
                            WriteChar(state.SecondaryCache, current);
                            lastWasSpace = true;
                        }
                        else if (!lastWasSpace) {
                            WriteChar(state.SecondaryCache, ' ');
                            lastWasSpace = true;
                        }
                        break;
                    default:
                        WriteChar(state.SecondaryCache, current);
                        lastWasSpace = false;
                        WriteChar(state.BackupCache, current);
                        break;
                }
            }
        }

        /// <summary>
        /// Prefix mapping events are accepted and ignored.
        /// </summary>
        public void FireStartPrefixMapping(string prefix, string uri) {
        }

        public void FireEndPrefixMapping(string prefix) {
        }

        public void FireIgnorableWhitespace(string text) {
            // Adds one separating space to SecondaryCache only when lastError is non-empty and
            // does not already end in a space or newline; the whitespace itself goes only to
            // BackupCache.
            if (lastError.Length > 0) {
                char ch = lastError[lastError.Length - 1];
                if (ch != ' ' && ch != '\n') {
                    WriteChar(state.SecondaryCache, ' ');
                }
            }
            WriteString(state.BackupCache, text);
        }

        /// <summary>
        /// Compares name case-insensitively against five looked-up names and stores the matching
        /// marker text in evdefenTags[0], which must exist whenever a name matches. The checks are
        /// separate ifs, so a name matching more than one would keep the last result.
        /// </summary>
        public void FireEvalEntity(string name, string[] evdefenTags) {
            if (StringDecoder.EqualsIgnoreCase(name, StringResolver.DecodeString(12L, null, 994162524, 7))) {
                evdefenTags[0] = SubExpressionWrapper.ToText<object>((object) '\x0001', 'Ε', 982);
            }
            if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringAlternate(2, 333519580, '\x0005'))) {
                evdefenTags[0] = SubExpressionWrapper.ToText<object>((object) '\x0002', 'ɂ', 513);
            }
            if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringFromTable(1, 851953664, 'û'))) {
                evdefenTags[0] = SubExpressionWrapper.ToText<object>((object) '\x0003', 'ǻ', 440);
            }
            if (StringDecoder.EqualsIgnoreCase(name, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 1, 675246289))) {
                evdefenTags[0] = SubExpressionWrapper.ToText<object>((object) '\x0004', 'ʩ', 746);
            }
            if (StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Í', 278968281))) {
                evdefenTags[0] = string.Concat((object) '\x0005');
            }
        }
    }
}
