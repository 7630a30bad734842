/*
 * Parses delimited key=value text into a vector of ConfigEntry objects, each holding its key,
 * value and an encoded flag in a ConnectionValues record. ParseEntries first scans the characters
 * with a small state machine and trims each key and value through TrimText. It then runs a pass
 * that shortens marked keys, splits charset'language'value forms and joins follow-on entries into
 * the entry before them. A last pass runs DecodeEscapes on every entry still flagged as encoded.
 * ContainsKey and LookupValue search the resulting vector by key, ignoring case.
 */
namespace DataAccess
{
    using System;

    internal sealed class ConfigEntry
    {
        /// <summary>
        /// Holds the key, the value, the charset, the language and the encoded flag that
        /// DecodeValue reads.
        /// </summary>
        private ConnectionValues values;

        private static string TrimText(char[] chars, int start, int end, bool trimSpace, bool trimQuotes)
        {
            // Characters that the classifier accepts are skipped from each end, and end never
            // passes start, so an all-skipped span yields an empty string.
            if (trimSpace)
            {
                while (start < chars.Length && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[start], 65, 'P'))
                {
                    start++;
                }
                while (end > start && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[end - 1], 206, 'ß'))
                {
                    end--;
                }
            }
            // At most one quote is removed at each end. A lone quote is removed once, because the
            // second check sees start equal to end.
            if (trimQuotes)
            {
                if (start < end && chars[start] == '"')
                {
                    start++;
                }
                if (start < end && chars[end - 1] == '"')
                {
                    end--;
                }
            }
            return new string(chars, start, end - start);
        }

        public static MelmeTro.core.j2cs.JavaVector SplitPairs(string text)
        {
            return ParseEntries(text, ';');
        }

        private static string DecodeEscapes(string text, string encoding, string language)
        {
            // The text is handled as bytes so that each %XX pair becomes one raw byte, and
            // ToEncodedText then reads the bytes back as text in the named encoding.
            byte[] bytes = ByteConverter.LoadDefaultBytes(text);
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetEncodingName(encoding);
            int index = 0;
            while (index < bytes.Length)
            {
                byte current = bytes[index++];
                // A '%' consumes the next two bytes as a hex pair; the index moves past them
                // only when both exist, otherwise the '%' is kept as is.
                if (current == '%' && index + 1 < bytes.Length)
                {
                    current = ArchiveReader2.ReadHexByte(bytes, index);
                    index += 2;
                }
                buffer.SetInt(current);
            }
            return buffer.ToEncodedText();
        }

        /// <summary>
        /// Null or empty text leaves chars empty, so the result is an empty vector.
        /// </summary>
        public static MelmeTro.core.j2cs.JavaVector ParseEntries(string text, char delimiter)
        {
            MelmeTro.core.j2cs.JavaVector entries = new MelmeTro.core.j2cs.JavaVector();
            int state = 0;
            int start = 0;
            int index = 0;
            bool inQuotes = false;
            char[] chars = new char[0];
            string key = null;
            string value;

            if (text != null && execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ʶ', 'ʂ') > 0)
            {
                chars = prirolor.RedShiftDataAccess.ToCharArray<string>(text, 913, 1017) as char[];
            }

            for (index = 0; index < chars.Length; index++)
            {
                char ch = chars[index];
                if (state == 0)
                {
                    // While a key is being read, only a literal ';' resets start, so a segment
                    // that has no '=' yields no entry.
                    if (ch == ';')
                    {
                        start = index + 1;
                    }
                    else if (ch == '=')
                    {
                        key = TrimText(chars, start, index, true, false);
                        start = index + 1;
                        state = 1;
                    }
                }
                else if (state == 1)
                {
                    // Quotes toggle inQuotes, so a delimiter inside quotes does not end the value.
                    // With delimiter ';', in a=1;b="x;y" the second value spans "x;y" including
                    // its quotes, and TrimText then drops the outer quotes.
                    if (ch == '"')
                    {
                        inQuotes = !inQuotes;
                    }
                    else if (ch == delimiter && !inQuotes)
                    {
                        value = TrimText(chars, start, index, true, true);
                        entries.AddElement(new ConfigEntry(key, value));
                        start = index + 1;
                        state = 0;
                    }
                }
            }
            // A value still open at the end runs to chars.Length. A key left without '=' at the
            // end is dropped.
            if (state == 1)
            {
                value = TrimText(chars, start, index, true, true);
                entries.AddElement(new ConfigEntry(key, value));
            }

            string prefix = null;
            ConfigEntry previous = null;
            for (int position = 0; position < entries.Size(); position++)
            {
                ConfigEntry entry = (ConfigEntry)entries.ElementAt(position);
                string name = entry.GetKey();
                string content = entry.GetValue();
                int marker = IndexEncoder.IndexOfSequence<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079440799, 6, 3, 2L), 26, 5);
                // A marked key is cut before the marker. Its prefix keeps one extra character, and
                // the entry becomes the one that later unmarked entries are tested against.
                if (marker > 0)
                {
                    prefix = MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, marker + 1);
                    previous = entry;
                    entry.SetKey(MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, marker));
                }
                if (StringMatcher2.Ⴀ<string, string>(name, ResponseParser.DecodeStringFromTable(8, 851956672, delimiter), 'ļ', 'ŝ') && marker < 0)
                {
                    entry.SetKey(MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, execmodel.ExistsExecutor.ParseOrLength<string>(name, 'ʠ', 'ʔ') - 1));
                }

                int first = UploadSession.FindIndex<string>(content, '\'', 0, '\u034F', 863);
                int second = UploadSession.FindIndex<string>(content, '\'', first + 1, '\u035E', 846);
                // The split happens only when the first quote is past index 0 and a second one
                // follows it. The text before the first quote becomes the charset, the text
                // between the quotes becomes the language, and the rest is kept as the value.
                if (first > 0 && second > first)
                {
                    string charset = MelmeTro.core.j2cs.Converter.GetSubstring(content, 0, first);
                    string language = MelmeTro.core.j2cs.Converter.GetSubstring(content, first + 1, second);
                    content = MelmeTro.core.j2cs.Converter.GetSubstring(content, second + 1);
                    entry.values.charset = charset;
                    entry.values.language = language;
                    entry.values.encoded = true;
                    entry.SetValue(content);
                }

                if (previous != null && marker < 0)
                {
                    // A matching entry's content is appended to the previous value and the entry
                    // is removed. The position is then stepped back so the entry that moved into
                    // this slot is not skipped.
                    if (StringMatcher2.Ⴀ<string, string>(name, prefix, 'Υ', 'υ'))
                    {
                        previous.SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(previous.GetValue(), content, 970, 988));
                        entries.RemoveIndex(position);
                        position--;
                    }
                    else
                    {
                        // With no match, the position is stepped back so that this same entry is
                        // examined again with no previous entry.
                        previous = null;
                        position--;
                    }
                }
            }

            // Decoding waits until after the merging pass, so pieces joined onto an encoded entry
            // are decoded together as one value.
            for (int position = 0; position < entries.Size(); position++)
            {
                ConfigEntry entry = (ConfigEntry)entries.ElementAt(position);
                if (entry.values.encoded)
                {
                    entry.DecodeValue();
                }
            }
            return entries;
        }

        /// <summary>
        /// Returns true at the first key that matches, ignoring case.
        /// </summary>
        public static bool ContainsKey(MelmeTro.core.j2cs.JavaVector entries, string key)
        {
            for (int index = 0; index < entries.Size(); index++)
            {
                ConfigEntry entry = (ConfigEntry)entries.ElementAt(index);
                if (entry.KeyEquals(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first match wins, so duplicate keys later in the vector are never returned. When no
        /// key matches, a fixed decoded string is returned instead of null.
        /// </summary>
        public static string LookupValue(MelmeTro.core.j2cs.JavaVector entries, string key)
        {
            for (int index = 0; index < entries.Size(); index++)
            {
                ConfigEntry entry = (ConfigEntry)entries.ElementAt(index);
                if (entry.KeyEquals(key))
                {
                    return entry.GetValue();
                }
            }
            return ResponseParser.DecodeStringAlternate(4, 333513046, 'L');
        }

        /// <summary>
        /// New entries start as not encoded. ParseEntries sets the flag only after finding a
        /// charset'language' form.
        /// </summary>
        public ConfigEntry(string key, string value)
        {
            values = new ConnectionValues();
            values.encoded = false;
            values.key = key;
            values.value = value;
        }

        public void SetKey(string key)
        {
            values.key = key;
        }

        public string GetKey()
        {
            return values.key;
        }

        public void SetValue(string value)
        {
            values.value = value;
        }

        public string GetValue()
        {
            return values.value;
        }

        public bool KeyEquals(string key)
        {
            return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(key, values.key);
        }

        public override string ToString()
        {
            // Joins the key, a decoded separator, the value and a second decoded string.
            return EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(values.key, ResponseParser.DecodeStringFromTable(1, 851954675, '\u000E'), values.value, StringResolver.DecodeString(5L, null, 994163252, 2), 'ʷ', 'ʫ') as string;
        }

        private void DecodeValue()
        {
            if (values.encoded)
            {
                values.value = DecodeEscapes(values.value, values.charset, values.language);
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so the resolver is registered before any of
        /// the decode calls above.
        /// </summary>
        static ConfigEntry()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
