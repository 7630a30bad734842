/*
 * Reads a byte stream chunk by chunk and checks whether it begins with an armour header marker.
 * Armoured input, or a first chunk of ASCII-only input, is base64-decoded; other input passes
 * through as is. The bytes go to a PipelineStage parser, and once its composite envelope reports
 * it is done, each recipient's serial number and issuer text are sent to the event sink with the
 * content encryption algorithm identifier. State carried across chunks includes a header/footer
 * buffer, the bytes the parser has not consumed yet, and the armour flag.
 */
using System;
using System.Collections;
using System.IO;
using nsoftware.core;

namespace DataAccess
{
    /// <summary>
    /// Reads an S/MIME stream and reports the recipients of its envelope.
    /// </summary>
    internal sealed class SmimeSession
    {
        /// <summary>
        /// Event sink set by the constructor; ProcessRecipients calls FireRecipientInfo on it once
        /// for each recipient.
        /// </summary>
        private nsoftware.core.ISmimeEvents smimeEvents;
        private PipelineStage parser;
        /// <summary>
        /// Bytes already passed to FeedParser that ParseFrame has not consumed; they are put in
        /// front of the next chunk.
        /// </summary>
        private byte[] pending;
        /// <summary>
        /// Lookup table filled by the constructor; in ProcessRecipients an attribute key found here
        /// is swapped for its mapped value before it goes into the issuer text.
        /// </summary>
        protected internal Hashtable HeaderTable;
        /// <summary>
        /// Set only when the header marker matched; it turns on footer hold-back and base64
        /// decoding for the rest of the stream.
        /// </summary>
        private bool inArmor;
        /// <summary>
        /// Both markers are encoded once by the static constructor and shared by every instance.
        /// </summary>
        private static byte[] HeaderMarker;
        private static byte[] FooterMarker;
        /// <summary>
        /// state.IsNull stays true until the header check has been decided; state.Result first
        /// gathers bytes for that check and later holds bytes that may start the footer.
        /// </summary>
        private DatabaseNameFunction.ValueState state;

        /// <summary>
        /// The event sink must be non-null, because ProcessRecipients calls it without a check.
        /// </summary>
        internal SmimeSession(ISmimeEvents eventSink)
        {
            smimeEvents = null;
            parser = null;
            pending = new byte[] { };
            HeaderTable = new Hashtable();

            state.IsNull = true;
            this.inArmor = false;
            state.Result = new ByteBuffer7();

            smimeEvents = eventSink;
            parser = new PipelineStage();

            // Ten fixed entries are added; ProcessRecipients only reads the table.
            NetworkUtilities.SetDictionaryValue(HeaderTable, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'W', 278923067), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '°', 278964007));
            NetworkUtilities.SetDictionaryValue(HeaderTable, ReturnValueCommand.DecodeTableEntry(1079443442, 25, 7, 0L), MelmeTro.core.ConnectionOption.DecodeString(13, 1116050963, 7));
            NetworkUtilities.SetDictionaryValue(HeaderTable, StringResolver.DecodeString(9L, null, 994137645, 0), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ô', 278979835));
            NetworkUtilities.SetDictionaryValue(HeaderTable, DaemonDataSourceFactory.ResolveName('\u000F', 8, 1485172238, typeof(ReportFormatter)), TDS.Core.TDS_Token.DecodeCachedString(typeof(DesEncryptor2), 0, 1094134029));
            NetworkUtilities.SetDictionaryValue(HeaderTable, ResponseParser.DecodeStringFromTable(5, 851920561, 'c'), MelmeTro.core.ConnectionOption.DecodeString(0, 1116021750, 6));
            NetworkUtilities.SetDictionaryValue(HeaderTable, MelmeTro.Formatters.toitalic.Ⴃ(991517509, '½', 8), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'K', 278923014));
            NetworkUtilities.SetDictionaryValue(HeaderTable, MelmeTro.core.ConnectionOption.DecodeString(5, 1116050967, 6), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '½', 278964029));
            NetworkUtilities.SetDictionaryValue(HeaderTable, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 6, 675233554), StringResolver.DecodeString(0L, null, 994137632, 7));
            NetworkUtilities.SetDictionaryValue(HeaderTable, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessThanGreaterThan), 2, 1094134019), ReturnValueCommand.DecodeTableEntry(1079457973, 20, 2, 14L));
            NetworkUtilities.SetDictionaryValue(HeaderTable, ResponseParser.DecodeStringAlternate(0, 333547928, '¿'), ResponseParser.DecodeStringFromTable(6, 851920456, '\u0089'));
        }

        /// <summary>
        /// Reads the input, decodes it where needed and reports the recipients once the envelope is parsed.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="input"></param>
        public void DecodeStream(string name, ByteStream input)
        {
            // The decoder stays null for input that is neither armoured nor ASCII-only in its
            // first chunk, so such bytes reach the parser undecoded.
            Base64Decoder2 decoder = null;
            bool firstChunk = true;
            int count = 0;
            byte[] data = new byte[4096];

            try
            {
                // Each pass reads up to 4096 bytes; a read of zero or fewer bytes ends the loop.
                while ((count = input.Read(data)) > 0)
                {
                    if (state.IsNull)
                    {
                        state.Result.InsertBytes(data, 0, count);

                        // wait until enough bytes are there to check for the armour header
                        if (state.Result.GetPosition() < HeaderMarker.Length)
                            continue;

                        if (state.Result.MatchesPrefix(HeaderMarker))
                        {
                            // On a match the marker bytes are dropped and firstChunk is cleared,
                            // so the ASCII test below is skipped because the decoder already
                            // exists.
                            data = state.Result.SliceFrom(HeaderMarker.Length);
                            state.IsNull = false;
                            this.inArmor = true;
                            firstChunk = false;
                            decoder = new Base64Decoder2();
                        }
                        else
                        {
                            // Without a marker, all buffered bytes go on as data and firstChunk
                            // stays true, so IsSafeAscii decides whether to decode.
                            data = state.Result.ToArray();
                            this.inArmor = false;
                            state.IsNull = false;
                        }

                        // The buffer is trimmed before it is reused for the footer, and count is
                        // updated to match the replaced data array.
                        state.Result.Trim();
                        count = data.Length;
                    }

                    if (this.inArmor)
                    {
                        // While nothing is held back, the tail of the chunk is scanned for a dash.
                        // From the first dash found, bytes go into the buffer and count is cut, so
                        // a possible footer is not decoded.
                        if (state.Result.GetPosition() <= 0)
                        {
                            /* hold back what may be the start of the closing marker */
                            for (int i = MelmeTro.Formatters.tostring.Max(0, count - FooterMarker.Length, 974, 'Ό'); i < count; i++)
                            {
                                if (data[i] == '-')
                                {
                                    state.Result.InsertBytes(data, i, count);
                                    count = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Once bytes are held back, whole later chunks are appended. Reading
                            // continues while the buffer is shorter than the footer, and more than
                            // the footer length throws code 10000.
                            state.Result.InsertBytes(data, 0, count);

                            if (state.Result.GetPosition() < FooterMarker.Length)
                                continue;

                            if (state.Result.GetPosition() > FooterMarker.Length)
                                throw new AppException(10000, ResponseParser.DecodeStringAlternate(8, 333565360, '©'));
                        }
                    }

                    if (firstChunk)
                    {
                        // Only the first chunk of non-armoured input is tested.
                        if (SmimeProcessor.IsSafeAscii(data, 0, count))
                            decoder = new Base64Decoder2();
                        firstChunk = false;
                    }

                    if (decoder != null)
                    {
                        data = decoder.Decode(data, 0, count);
                        count = data.Length;
                    }

                    // The consumed count FeedParser returns is not used here, because the leftover
                    // bytes stay in pending.
                    FeedParser(data, 0, count);

                    // The check runs after every feed, so recipients are reported once and any
                    // remaining input is left unread.
                    if ((object)parser.Buffer10.Inner is CompositeReader && ((CompositeReader)(object)parser.Buffer10.Inner).Visitor.IsDone)
                    {
                        ProcessRecipients();
                        break;
                    }
                }
            }
            catch (IOException e)
            {
                // I/O failures from reading reach the caller wrapped in AppException.
                throw new AppException(e);
            }
        }

        /// <summary>
        /// Requires the parser's inner object to be a CompositeReader. It rejects a content type
        /// that does not match a fixed value (code 193) and an envelope with no children (code
        /// 192).
        /// </summary>
        private void ProcessRecipients()
        {
            try
            {
                CompositeReader envelope = (CompositeReader)(object)parser.Buffer10.Inner;

                if (!SmpSessionTable.KeysEqual<string, string>(envelope.Reader.ContentType.Title, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'í', 278923137), 'ɺ', 'Ȕ'))
                {
                    throw new AppException(193, MelmeTro.core.ConnectionOption.DecodeString(11, 1116076052, 8));
                }

                if (envelope.Visitor.GetCount() == 0)
                {
                    throw new AppException(192, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '?', 279026953));
                }

                for (int b = 0; b < envelope.Visitor.GetCount(); b++)
                {
                    CompositeWriter recipient = (CompositeWriter)(object)envelope.Visitor.GetChild(b);

                    /* serial number as hex text */
                    byte[] serialBytes = recipient.CipherWriter.SerialNumber.Buffer;
                    // The serial bytes are read as a positive BigNumber and written as uppercase
                    // hex.
                    string serial = MelmeTro.core.InfoConsts.ToUpperText<string>(new BigNumber(1, serialBytes).ToString(16), 1020, 'υ');

                    // When ParseOrLength of the serial text is odd, a fixed string is put in front
                    // of it.
                    if (execmodel.ExistsExecutor.ParseOrLength<string>(serial, 'R', 'f') % 2 == 1)
                    {
                        serial = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(8, 1116023728, 0), serial, 850, 836);
                    }

                    /* issuer name */
                    ItemList names = (ItemList)(object)recipient.CipherWriter.Issuer.Name.Items;
                    // The issuer text starts from a fixed string and grows once for each attribute
                    // of each name entry.
                    string issuer = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0086');

                    for (int g = 0; g < names.CountItems(); g++)
                    {
                        TableWriter entry = (TableWriter)names.GetValueAt(g);
                        ItemList attributes = (ItemList)(object)entry.Items;

                        for (int j = 0; j < attributes.CountItems(); j++)
                        {
                            ConverterSequence attribute = (ConverterSequence)attributes.GetValueAt(j);
                            string key = (object)attribute.Primary.Title as string;
                            string value;

                            // An attribute whose Secondary length is 30 is decoded with a named
                            // charset; any other length uses the default decoding.
                            if (attribute.Secondary.Length == 30)
                                value = (string)(object)StringDecoder.DecodeWithCharset(attribute.Secondary.Buffer, ResponseParser.DecodeStringFromTable(5, 851941826, 'l'));
                            else
                                value = (string)(object)StringDecoder.DecodeDefault(attribute.Secondary.Buffer);

                            if (NetworkUtilities.GetDictionaryValue(HeaderTable, key) != null)
                            {
                                key = (string)NetworkUtilities.GetDictionaryValue(HeaderTable, key);
                            }

                            // Each attribute is written as key, separator and value, placed in
                            // front of the text built so far. A joining string goes between them
                            // when ParseOrLength of that text is positive, so the last attribute
                            // ends up first.
                            issuer = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(key, ResponseParser.DecodeStringAlternate(4, 333513751, '\u001A'), value,
                                execmodel.ExistsExecutor.ParseOrLength<string>(issuer, 'Ź', 'ō') > 0
                                    ? QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('n', 6, 1485138184, typeof(MelmeTro.core.GeneralFunctionResolverExtension)), issuer, 785, 775)
                                    : issuer,
                                'ɶ', 'ɪ');
                        }
                    }

                    // One event per recipient, all with the same algorithm identifier from the
                    // envelope.
                    smimeEvents.FireRecipientInfo(issuer, serial, envelope.Reader.ContentEncryptionAlgorithm.Identifier.Title);
                }
            }
            catch (Exception e)
            {
                // Any failure here, including the 192 and 193 checks, is rethrown as
                // DateTimeParseException with code 192. For an AppException, its code is added to
                // the message.
                string error = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079318663, 28, 2, 4L), AppException.GetMessage(e), 589, 603);

                if (e is AppException)
                {
                    error = string.Concat(new object[] { error, ResponseParser.DecodeStringFromTable(8, 851915225, '®'), ((AppException)e).GetCode(), MelmeTro.core.ConnectionOption.DecodeString(9, 1116023036, 6) });
                }

                throw new DateTimeParseException(192, (string)error);
            }
        }

        /// <summary>
        /// Feeds bytes to the envelope parser and keeps what it has not consumed yet.
        /// </summary>
        /// <param name="a">bytes to feed</param>
        /// <param name="b">starting offset</param>
        /// <param name="c">number of bytes</param>
        private int FeedParser(byte[] a, int b, int c)
        {
            // Joins pending and the new bytes, parses from offset 0 and keeps the unconsumed tail.
            // For example, 3 pending bytes plus c = 10 give 13 bytes; if ParseFrame returns 8,
            // then 5 bytes stay in pending and 8 is returned.
            byte[] d = new byte[pending.Length + c];
            TimeHelper.CopyBlock(pending, 0, d, 0, pending.Length);

            TimeHelper.CopyBlock(a, b, d, pending.Length, c);
            int e = parser.ParseFrame(d, 0);

            pending = new byte[d.Length - e];
            TimeHelper.CopyBlock(d, e, pending, 0, d.Length - e);
            int f = e;

            return f;
        }

        static SmimeSession()
        {
            // Called before the markers are built, since they come from decoded strings.
            QueryNormalizer2.RegisterResourceResolver();
            HeaderMarker = StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(4, 333565049, '\u0093'));
            FooterMarker = StringDecoder.EncodeDefault(ResponseParser.DecodeStringFromTable(5, 851915257, '¤'));
        }
    }
}
