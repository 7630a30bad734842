namespace DataAccess {
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using TDS.Core;

    internal sealed class RecordReader2 : ConnectionSession4, IRecordSource {
        protected internal RecordReader2()
        {
        }

        static RecordReader2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// When a is 11, b holds a file path and the file's bytes replace b. Armoured input is then
        /// unwrapped before parsing.
        /// </summary>
        public override void Initialize(int a, byte[] b, string c)
        {
            if (a == 11)
            {
                JavaFile file = new JavaFile(ByteConverter.GetText(b));
                if (!file.Exists())
                {
                    throw new ProtocolException(303, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(8, 333547605, '\u0007'), file.GetPath(), MIMEPart.GetString(null, 6, 'Ù', 278967176), '\u0014', 126));
                }
                ByteBuffer2 content = new ByteBuffer2();
                // Reads in 64 KiB chunks until Read returns zero or less.
                byte[] chunk = new byte[65536];
                int count = 0;
                try
                {
                    FileReadStream stream = new FileReadStream(file);
                    while ((count = stream.Read(chunk)) > 0)
                    {
                        content.WriteRange(chunk, 0, count);
                    }
                    stream.Close();
                }
                catch (Exception)
                {
                    // Any read failure, including a failed open, surfaces as error 305 naming the
                    // file.
                    throw new ProtocolException(305, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.GetString(a, 7, 675225197), file.GetPath(), MIMEPart.GetString(null, 3, 'K', 278967181), 'ƥ', 463));
                }
                b = content.ToArray();
            }

            byte[] header = ByteConverter.LoadDefaultBytes(ResponseParser.DecodeStringFromTable(0, 851922124, '\u00AD'));
            byte[] footer = ByteConverter.LoadDefaultBytes(ConnectionOption.DecodeString(3, 1116061580, 4));
            // Input that does not start with the header is taken as raw and parsed unchanged.
            if (ByteBuffer2.MatchesAt(header, 0, b, 0, header.Length))
            {
                int start = header.Length;
                // Skips CR and LF bytes after the header so the body starts on content.
                while (start < b.Length && (b[start] == 13 || b[start] == 10))
                {
                    start++;
                }
                // The last footer occurrence ends the body. A missing footer is an error rather
                // than a read to the end.
                int end = ByteBuffer2.LastIndexOfFull(b, footer);
                if (end < 0)
                {
                    throw new ProtocolException(0, ResponseParser.DecodeStringAlternate(5, 333550296, '='));
                }
                // Steps back off the footer's first byte, then trims trailing CR and LF. Example:
                // body bytes 10..49 with footer at 52 and "\r\n" at 50..51 give a slice of length
                // 40.
                end--;
                while (end >= 0 && (b[end] == 13 || b[end] == 10))
                {
                    end--;
                }
                b = ByteConverter.ReencodeText(ByteConverter.SliceBytes(b, start, end - start + 1));
            }
            ParseEntries(b);
        }

        private void ParseEntries(byte[] a)
        {
            PipelineEncoder reader = new PipelineEncoder();
            reader.Decode(a);
            // Only a structure holding a certificate list is accepted; anything else is error 271.
            if (!(reader.Secondary.Value is SecureFrameParser))
            {
                throw new ProtocolException(271, TDS_Token.DecodeCachedString(typeof(NCryptKeyStore.KeyDerivationParams), 1, 1094133058));
            }
            SecureFrameParser parser = (SecureFrameParser)reader.Secondary.Value;
            // Adds one entry per certificate, keyed by serial, appended in parsed order.
            for (int i = 0; i < parser.ChannelStage.Size(); i++)
            {
                RecordEntry2 entry = new RecordEntry2();
                entry.Data = (ChainedReader)parser.ChannelStage.Get(i);
                entry.Key = GetSerialText(entry.Data);
                ValueResultSet.Append<object, ArrayList>(Rows, entry, 947, 898);
            }
        }

        /// <summary>
        /// Matches by a special key, exact or field-split serial, substring, or raw bytes. Later
        /// exact and byte matches override earlier ones, so the last hit wins. A substring hit
        /// counts only while nothing has matched yet.
        /// </summary>
        public override ProviderOptions3 CreateMessageBuilder(string a, byte[] b)
        {
            RecordEntry2 match = null;
            for (int i = 0; i < Rows.Size(); i++)
            {
                RecordEntry2 entry = (RecordEntry2)Rows.Get(i);
                string serial = GetSerialText(entry.Data);
                if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(7, 851956687, '\u000B'), 'Ò', '¼'))
                {
                    match = entry;
                }
                else if (ByteConverter.EqualsOrdinalIgnoreCase(serial, a)
                    || ByteConverter.EqualsOrdinalIgnoreCase(ConfigTables.SplitFields(serial), ConfigTables.SplitFields(a)))
                {
                    match = entry;
                }
                else if (match == null
                    && (IndexEncoder.IndexOfSequence<string, string>(StringConverter2.Normalize<string>(serial, '̮', '̴'), StringConverter2.Normalize<string>(a, 'ǹ', 'ǣ'), 63, 32) > -1
                        || IndexEncoder.IndexOfSequence<string, string>(StringConverter2.Normalize<string>(ConfigTables.SplitFields(serial), 'ʚ', 'ʀ'), ConfigTables.SplitFields(StringConverter2.Normalize<string>(a, '˦', '˼')), 997, 1018) > -1))
                {
                    match = entry;
                }
                if (ByteConverter.BytesEqual(b, GetRawBytes(entry.Data)))
                {
                    match = entry;
                }
            }

            ProviderOptions3 options = new ProviderOptions3();
            // No match raises error 272, so a returned result always describes one certificate.
            if (match == null)
            {
                throw new ProtocolException(272, TDS_Token.DecodeCachedString(typeof(PayloadBuffer), 3, 1094133017));
            }
            EncodedValue = GetSerialText(match.Data);
            byte[] raw = GetRawBytes(match.Data);
            options.SetBlob(raw);
            options.SetTitle(GetTimestamp(match.Data));
            options.SetAuthor(this.GetLocalTimestamp(match.Data));
            options.SetTags(GetChildList(match.Data));
            options.SetDescription(this.GetSubjectName(match.Data));
            options.SetSource(match.Key);
            options.SetNotes(GetEncodedName(match.Data));
            options.SetRevision(this.GetVersion(match.Data));
            options.SetLabel(this.GetPublicKeyText(match.Data));
            options.SetOwner(this.GetAlgorithmName(match.Data));
            options.SetCode(EncodedValue);
            // Three fingerprints over the raw certificate bytes, each using a different algorithm
            // name.
            options.SetSummary(ConfigTables.ComputeMd5Text(ReturnValueCommand.DecodeTableEntry(1079458858, 20, 7, 8L), raw));
            options.SetKeyword(ConfigTables.ComputeMd5Text(ReturnValueCommand.DecodeTableEntry(1079448491, 9, 8, 5L), raw));
            options.SetComment(ConfigTables.ComputeMd5Text(ResponseParser.DecodeStringAlternate(2, 333546375, '¡'), raw));
            options.SetName(this.GetKeyUsage(match.Data));
            options.SetPath(match.Text);
            // Keeps the returned blob so later calls see the same bytes.
            KeyBytes = options.GetBlob();
            return options;
        }

        internal static Color ResolveForeColor<T0>(T0 a, char b, int c) where T0 : ListViewItem
        {
            return a.ForeColor;
        }

        internal sealed class ReaderContext
        {
            internal QueryContext2 Input;
            internal ResultSession Output;
            internal ConnectionSettings5 Parts;
            internal ItemList Header;
            internal ItemList Body;
            internal ItemList Footer;
            internal ItemList Trailer;
            internal string Name;
            internal string Label;
            internal int Count;
            internal int Offset;
            internal bool IsComplete;
            internal string Subject;
            internal string Sender;
            internal string Recipient;
            internal string Charset;
            internal string Boundary;
            internal string ContentType;
            internal int Line;
            internal int Column;

            internal ReaderContext()
            {
            }
        }
    }
}
