/*
 * Reads and writes an ASCII-armored text format: a begin line carrying a type label, key/value
 * header lines, a blank line, an optional clear-text section, base64 body lines, a checksum line
 * and an end line. WriteRecord and SerializeRecord work on a whole in-memory buffer.
 * ReadFromSource with ReadInto or ReadNext, and FillFrom with WriteBytes, WriteByte and Flush,
 * stream instead through two 1.5 MiB buffers (1572864 bytes). Both directions share ParseLine's
 * state in state, the header lists and a running 24-bit checksum, so a session starts with
 * WriteRecord, ReadFromSource or FillFrom, which set up that state. An armor type of 99 makes the
 * streaming calls pass bytes through untouched.
 */
using System;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// Holds one armored record: headers, optional clear text and body, plus the buffers and parser
    /// state used while streaming it in or out.
    /// </summary>
    internal sealed class PagedStreamBuffer : RecordBase, IBufferReader, CommandHandle
    {
        /// <summary>
        /// Header names, index-aligned with headerValues; GetLength counts the entries here.
        /// </summary>
        private ObjectFormatter headerNames;
        private ObjectFormatter headerValues;
        private ByteBuffer6 body;
        /// <summary>
        /// Clear-text section with its lines joined by NewLine, used only by armor type 6.
        /// </summary>
        private ByteBuffer6 clearText;
        /// <summary>
        /// Values of the single header allowed inside a type-6 clear-text header, joined by a
        /// separator and written back as one header line.
        /// </summary>
        private ByteBuffer6 hashNames;
        /// <summary>
        /// On read, holds parsed bytes that did not fit into dataBuffer. On write, holds either a
        /// partial clear-text line or encoded body characters short of a full line.
        /// </summary>
        private ByteBuffer6 pending;
        /// <summary>
        /// 0 = waiting for the begin line, 1 = header lines, 2 = clear text, 3 = body lines, 4 =
        /// after the checksum line, 5 = end line seen or output finished.
        /// </summary>
        private int state;
        /// <summary>
        /// Maximum characters per encoded body line and per wrapped header line; Reset sets 64.
        /// </summary>
        private int lineWidth;
        /// <summary>
        /// Suppresses the NewLine before the first clear-text line; once cleared it also tells
        /// ParseLine, at the end line, that a clear-text section was seen.
        /// </summary>
        private bool firstTextLine;
        private bool wrapHeaderLines;
        /// <summary>
        /// Reading: bytes waiting to be handed out between dataPosition and dataLength. Writing:
        /// raw body bytes not yet encoded.
        /// </summary>
        private byte[] dataBuffer;
        private int dataPosition;
        private int dataLength;
        /// <summary>
        /// Reading: the raw input chunk that ReadLine scans for LF. Writing: buffered clear text.
        /// </summary>
        private byte[] lineBuffer;
        private int linePosition;
        private int lineLength;
        /// <summary>
        /// Running checksum; the streaming calls seed it with 11994318, the same seed
        /// ComputeChecksum uses.
        /// </summary>
        private int checksum;
        /// <summary>
        /// Index passed to GetArmorLabel (0–6), or 99 when the input is not armored and bytes pass
        /// straight through.
        /// </summary>
        private int armorType;
        private ByteStream input;
        private ByteStream output;
        private IChunkReporter reporter;

        /// <summary>
        /// Both buffers are allocated once at 1572864 bytes, and every capacity check in the class
        /// uses that size. If ReadTextBuffer returns text, one header is preloaded with it; because
        /// Reset runs first, that header lasts only until the next Reset, which WriteRecord and
        /// ReadFromSource call but FillFrom does not.
        /// </summary>
        public PagedStreamBuffer()
        {
            headerNames = new ObjectFormatter();
            headerValues = new ObjectFormatter();
            body = new ByteBuffer6();
            hashNames = new ByteBuffer6();
            clearText = new ByteBuffer6();
            dataBuffer = new byte[1572864];
            pending = new ByteBuffer6();
            lineBuffer = new byte[1572864];
            Reset();
            string version = CryptoHelpers2.ReadTextBuffer();
            if (!StringDecoder.IsNullOrEmpty(version))
            {
                headerNames.WriteName(DaemonDataSourceFactory.ResolveName('>', 3, 1485123346, typeof(ModuleLoader)));
                headerValues.WriteName(version);
            }
            dataPosition = 0;
            dataLength = 0;
            linePosition = 0;
            lineLength = 0;
            checksum = 0;
            input = null;
            output = null;
            reporter = null;
        }

        /// <summary>
        /// Number of header entries.
        /// </summary>
        public int GetLength()
        {
            return headerNames.ReadSize();
        }

        /// <summary>
        /// Resizes the name and value lists together so index i refers to the same header in both;
        /// ParseLine passes count + 1 to make room for a new key.
        /// </summary>
        public void Truncate(int a)
        {
            headerNames.ResetTo(a);
            headerValues.ResetTo(a);
        }

        public string ReadKey(int a)
        {
            return headerNames.FormatValue(a) as string;
        }

        public void InsertKey(int a, string b)
        {
            headerNames.WriteTagged(a, b);
        }

        public string ReadValue(int a)
        {
            return headerValues.FormatValue(a) as string;
        }

        public void WriteValue(int a, string b)
        {
            headerValues.WriteTagged(a, b);
        }

        /// <summary>
        /// Returns the armor type index, not a position.
        /// </summary>
        public int GetPosition()
        {
            return armorType;
        }

        public void SetPosition(int a)
        {
            armorType = a;
        }

        /// <summary>
        /// When false, WriteArmorHeader writes each header on one line however long it is.
        /// </summary>
        public void SetBypass(bool a)
        {
            wrapHeaderLines = a;
        }

        public string ReadText()
        {
            return clearText.GetText();
        }

        public void WriteText(string a)
        {
            clearText.SetText(a);
        }

        public string ReadName()
        {
            return hashNames.GetText();
        }

        public void WriteName(string a)
        {
            hashNames.SetText(a);
        }

        /// <summary>
        /// After a completed WriteRecord this holds the decoded body bytes.
        /// </summary>
        public byte[] ReadBlob()
        {
            return body.GetBytes();
        }

        public int ReadLength()
        {
            return body.GetLength();
        }

        public void WriteBlob(byte[] a, int b)
        {
            body.SetBytes(a, b);
        }

        public int GetFlags()
        {
            return 0;
        }

        /// <summary>
        /// Parses armored text from a segment by segment, feeding ParseLine and routing each
        /// segment's output by the state it leaves: clear text to clearText, base64 text to body.
        /// Empty input raises 101.
        /// </summary>
        public void WriteRecord(ByteBuffer6 a, bool b)
        {
            if (a.GetLength() <= 0)
                throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

            Reset();
            ByteBuffer6 line = new ByteBuffer6();
            ByteBuffer6 data = new ByteBuffer6();
            int end = 0;
            int start = 0;
            string text = a.GetText();
            do
            {
                end = FormulaAliasRewriter.IndexOfFrom<string, string>(text, DaemonDataSourceFactory.ResolveName('ö', 5, 1485138573, typeof(EncryptorFactory)), start, 990, 931);
                // Without another separator, the last segment runs to the end of the text.
                end = end < 0 ? a.GetLength() : end;
                line.SetText(StringDecoder.Substring(text, start, end));
                CryptoHelpers2.WriteCommandBlock(line);
                data.Clear();
                // Kept so case 5 can tell whether the end line came straight after body lines.
                int previous = state;
                ParseLine(line, data);
                switch (state)
                {
                    case 2:
                        clearText.Append(data.GetBytes(), data.GetLength());
                        break;
                    case 3:
                        body.Append(data.GetBytes(), data.GetLength());
                        break;
                    case 4:
                        ByteBuffer6 expected = new ByteBuffer6();
                        // The body is base64-decoded in place once the checksum line (or, without one, the end marker) arrives.
                        // After this point ReadBlob returns the decoded bytes.
                        body.DecodeBase64();
                        ComputeChecksum(body, expected);
                        // A mismatch between the checksum line and the decoded body raises 103.
                        if (!expected.EqualsText(data.GetText()))
                            throw new AppException(103, CryptoHelpers2.LookupTypeName(103));
                        break;
                    case 5:
                        // An end line right after body lines means there was no checksum line, so
                        // the body is decoded here without a check.
                        if (previous == 3)
                            body.DecodeBase64();
                        break;
                }
                // Skips the separator so the next segment starts after it.
                end++;
                start = end;
            }
            while (end <= a.GetLength() && state != 5);

            // On success, or when b is false and the text held only empty lines, the consumed part
            // is removed from a so a following record can be parsed from the rest. With b true any
            // unfinished parse raises 101; with b false a partly parsed record returns and leaves
            // a as it was.
            if (state == 5 || (!b && state == 0))
            {
                a.Remove(end);
                return;
            }
            if (b)
                throw new AppException(101, CryptoHelpers2.LookupTypeName(101));
        }

        /// <summary>
        /// Appends the armored form of body to a. For type 6 the clear text comes first, each line
        /// escaped, and the body block is then labelled with type 5. The checksum covers the raw
        /// body bytes.
        /// </summary>
        public void SerializeRecord(ByteBuffer6 a)
        {
            ByteBuffer6 sum = new ByteBuffer6();
            int type = armorType;
            // Type 6 writes a clear-text header that carries only the hash-name line, followed by
            // the text.
            if (type == 6)
            {
                WriteArmorHeader(type, a, true);
                int end = 0;
                int start;
                do
                {
                    start = end;
                    end = clearText.IndexOf(DaemonDataSourceFactory.ResolveName('B', 2, 1485138570, typeof(execmodel.VariableBoundary)), start);
                    end = end < 0 ? clearText.GetLength() : end;
                    ByteBuffer6 line = new ByteBuffer6();
                    line.AppendText(clearText.Substring(start), end - start);
                    EscapeLine(line);
                    a.AppendText(line.GetText());
                    end++;
                }
                while (end <= clearText.GetLength());
                // From here on the block is written as type 5, so the following header and the end
                // line use label 5.
                type = 5;
            }

            WriteArmorHeader(type, a, false);
            a.AppendBase64(body.GetBytes(), body.GetLength());
            // Makes sure the checksum line starts on its own line, whatever AppendBase64 ended
            // with.
            if (a.CharAt(a.GetLength() - 1) != '\n')
                a.AppendText(TextFormatSettings.NewLine);
            a.AppendText(ResponseParser.DecodeStringAlternate(2, 333513745, '\u009F'));
            ComputeChecksum(body, sum);
            a.AppendText(sum.GetText());
            a.AppendText(TextFormatSettings.NewLine);
            a.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0016', 278925443));
            a.AppendText(GetArmorLabel(type));
            a.AppendText(ResponseParser.DecodeStringFromTable(8, 851946120, 'Ö'));
            a.AppendText(TextFormatSettings.NewLine);
        }

        /// <summary>
        /// Linear scan of the header names that returns the index of the first key KeysEqual
        /// matches, or -1; ParseLine uses it to merge repeated keys.
        /// </summary>
        public int ComputeHash(string a)
        {
            if (CryptoHelpers2.IsNonEmptyString(a))
                return -1;

            for (int i = 0; i < GetLength(); i++)
            {
                if (SmpSessionTable.KeysEqual<string, string>(a, ReadKey(i), '-', 'C'))
                    return i;
            }
            return -1;
        }

        public void SetSink(IChunkReporter a)
        {
            reporter = a;
        }

        /// <summary>
        /// Starts a streaming read by resetting all state, seeding the checksum and reading one
        /// byte to choose the mode. A missing first byte, or one that fails IsSevenBitByte,
        /// switches to pass-through (type 99) and keeps that byte as the first data byte; with b
        /// false an empty source raises 141 instead. Otherwise lines are parsed until the
        /// clear-text, body or checksum state, so headers are available before any data is read.
        /// </summary>
        public void ReadFromSource(ByteStream a, bool b)
        {
            Reset();
            input = a;
            checksum = 11994318;

            byte[] first = new byte[1];
            try
            {
                int read = input.Read(first, 0, 1);
                if (!b && read < 1)
                    throw new AppException(141, CryptoHelpers2.LookupTypeName(141));

                ReportProgress(read);
                if (read < 1 || !CryptoHelpers2.IsSevenBitByte((byte)(first[0] & 255)))
                {
                    if (read > 0)
                        dataBuffer[dataLength++] = (byte)(first[0] & 255);
                    armorType = 99;
                    return;
                }
            }
            catch (IOException ex)
            {
                throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'å', 279023687), AppException.GetMessage(ex), 596, 578));
            }

            ByteBuffer6 line = new ByteBuffer6();
            // The probe byte begins the first line, since ReadLine appends to line rather than
            // clearing it.
            line.SetBytes(first, 1);
            ByteBuffer6 data = new ByteBuffer6();
            while (true)
            {
                if (ReadLine(line) < 0)
                    throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                ParseLine(line, data);
                line.Clear();
                data.Clear();
                if (state == 2 || state == 3 || state == 4)
                    return;
            }
        }

        public int ReadInto(byte[] a, int b)
        {
            return ReadCore(a, b, false);
        }

        /// <summary>
        /// Fills a with up to b bytes; c true reads the clear-text section and false the decoded
        /// body. The first byte goes through ReadBuffered so -1 comes back only when nothing is
        /// available; after that a refill that yields no data ends the copy with a short count.
        /// Example: with 10 bytes buffered and b = 25, one byte comes from ReadBuffered, nine are
        /// copied, and a refill supplies the other 15.
        /// </summary>
        public int ReadCore(byte[] a, int b, bool c)
        {
            int value = ReadBuffered(c);
            if (value == -1)
                return -1;

            a[0] = (byte)value;
            int count = 1;
            b--;
            while (b > 0)
            {
                if (dataPosition < dataLength)
                {
                    int chunk = b < dataLength - dataPosition ? b : dataLength - dataPosition;
                    CryptoHelpers2.CopyBytes(dataBuffer, dataPosition, a, count, chunk);
                    b -= chunk;
                    dataPosition += chunk;
                    count += chunk;
                }
                else
                {
                    FillReadBuffer(c);
                    if (dataLength == 0)
                        return count;
                }
            }
            return count;
        }

        public int ReadNext()
        {
            return ReadBuffered(false);
        }

        /// <summary>
        /// Returns the next byte as 0–255, refilling when the buffer is used up, or -1 when a
        /// refill yields nothing.
        /// </summary>
        public int ReadBuffered(bool a)
        {
            int value = -1;
            if (dataPosition >= dataLength)
            {
                FillReadBuffer(a);
                if (dataLength == 0)
                    return value;
            }
            value = dataBuffer[dataPosition++] & 255;
            return value;
        }

        /// <summary>
        /// Starts a streaming write to a: clears the buffers, seeds the checksum and, unless in
        /// pass-through mode, writes the begin line and headers at once. Type 6 starts in the
        /// clear-text state with the hash-name header; other types start in the body state. Armor
        /// type and headers must be set before this call.
        /// </summary>
        public void FillFrom(ByteStream a)
        {
            output = a;
            pending.Clear();
            dataPosition = 0;
            dataLength = 0;
            linePosition = 0;
            lineLength = 0;
            checksum = 11994318;
            if (armorType != 99)
            {
                state = armorType == 6 ? 2 : 3;
                ByteBuffer6 header = new ByteBuffer6();
                WriteArmorHeader(armorType, header, armorType == 6);
                WriteOutput(header.GetBytes(), 0, header.GetLength());
            }
        }

        /// <summary>
        /// Ends a streaming write by flushing all buffered clear text and body, the final short
        /// encoded line, the checksum line and the end line. A type-6 stream closes with label 5,
        /// matching the header FlushPending wrote when the body began. State becomes 5 in every
        /// mode.
        /// </summary>
        public void Flush(bool a)
        {
            if (armorType != 99)
            {
                FlushPending(false);
                if (pending.GetLength() > 0)
                {
                    // pending now holds fewer than lineWidth encoded characters, the tail that
                    // FlushPending left over.
                    pending.AppendText(TextFormatSettings.NewLine);
                    WriteOutput(pending.GetBytes(), 0, pending.GetLength());
                    pending.Clear();
                }

                ByteBuffer6 trailer = new ByteBuffer6();
                ByteBuffer6 sum = new ByteBuffer6();
                trailer.AppendText(ResponseParser.DecodeStringAlternate(8, 333513755, 'ê'));
                FormatChecksum(checksum, sum);
                trailer.AppendText(sum.GetText());
                trailer.AppendText(TextFormatSettings.NewLine);
                trailer.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 6, '(', 278925441));
                trailer.AppendText(GetArmorLabel(armorType == 6 ? 5 : armorType));
                trailer.AppendText(ResponseParser.DecodeStringFromTable(3, 851946115, 'Û'));
                trailer.AppendText(TextFormatSettings.NewLine);
                WriteOutput(trailer.GetBytes(), 0, trailer.GetLength());
            }
            state = 5;
        }

        public void WriteBytes(byte[] a, int b)
        {
            WriteCore(a, b, false);
        }

        /// <summary>
        /// In pass-through mode bytes go straight to output. Otherwise they are copied into
        /// lineBuffer (c true, clear text) or dataBuffer (c false, body), with a flush whenever the
        /// chosen buffer is full; nothing is encoded until FlushPending runs. Example: with 1572800
        /// bytes buffered and b = 100, 64 bytes fill the buffer, it is flushed, and the other 36
        /// start the emptied buffer.
        /// </summary>
        public void WriteCore(byte[] a, int b, bool c)
        {
            if (armorType == 99)
            {
                WriteOutput(a, 0, b);
                return;
            }

            int offset = 0;
            while (b > 0)
            {
                if ((c ? lineLength : dataLength) >= 1572864)
                    FlushPending(c);

                int chunk = CryptoHelpers2.MinInt(b, 1572864 - (c ? lineLength : dataLength));
                CryptoHelpers2.CopyBytes(a, offset, c ? lineBuffer : dataBuffer, c ? lineLength : dataLength, chunk);
                if (c)
                    lineLength += chunk;
                else
                    dataLength += chunk;
                offset += chunk;
                b -= chunk;
            }
        }

        public void WriteByte(int a)
        {
            WriteBuffered(a, false);
        }

        /// <summary>
        /// Same buffering as WriteCore for a single byte; the int keeps only its low 8 bits.
        /// </summary>
        public void WriteBuffered(int a, bool b)
        {
            if (armorType == 99)
            {
                WriteOutputByte(a);
                return;
            }

            if ((b ? lineLength : dataLength) >= 1572864)
                FlushPending(b);

            if (b)
                lineBuffer[lineLength++] = (byte)a;
            else
                dataBuffer[dataLength++] = (byte)a;
        }

        /// <summary>
        /// Flushes the body buffer only when it is full, so partial encoded lines are not emitted
        /// early, then flushes output; an IOException becomes error 116.
        /// </summary>
        public void Flush()
        {
            if (dataLength >= 1572864)
                FlushPending(false);

            try
            {
                output.Flush();
            }
            catch (IOException ex)
            {
                ByteBuffer6 message = new ByteBuffer6();
                message.SetText(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u009E', 279023683));
                message.AppendText(AppException.GetMessage(ex));
                throw new AppException(ex, 116, message.GetText());
            }
        }

        /// <summary>
        /// Restores the defaults for both directions: no headers, type 0, state 0, lineWidth 64 and
        /// header wrapping on.
        /// </summary>
        private void Reset()
        {
            headerNames.Reset();
            headerValues.Reset();
            body.Clear();
            hashNames.Clear();
            clearText.Clear();
            armorType = 0;
            state = 0;
            lineWidth = 64;
            firstTextLine = true;
            wrapHeaderLines = true;
            pending.Clear();
            dataPosition = 0;
            dataLength = 0;
            linePosition = 0;
            lineLength = 0;
            checksum = 0;
        }

        /// <summary>
        /// Refills dataBuffer from the source. Armored input first drains pending, then parses
        /// lines until the buffer is full, the end line is seen, or the parser enters the section a
        /// does not ask for, so clear text and body never share a buffer. Body text is then
        /// base64-decoded as a whole, folded into the running checksum, and compared with any
        /// checksum line read during this refill.
        /// </summary>
        private void FillReadBuffer(bool a)
        {
            dataPosition = 0;
            dataLength = 0;

            if (armorType == 99)
            {
                try
                {
                    // Pass-through reads at most 101 raw bytes per refill.
                    dataLength = input.Read(dataBuffer, 0, 101);
                    // A negative count from Read means end of stream and leaves the buffer empty.
                    if (dataLength >= 0)
                        ReportProgress(dataLength);
                    else
                        dataLength = 0;
                }
                catch (IOException ex)
                {
                    throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\0', 279023684), AppException.GetMessage(ex), 1010, 996));
                }
                return;
            }

            if (input == null)
                throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

            // Overflow of a full buffer's size is handed out alone, without reading more lines.
            if (pending.GetLength() >= 1572864)
            {
                CryptoHelpers2.CopyBytes(pending.GetBytes(), 0, dataBuffer, dataLength, 1572864);
                dataLength += 1572864;
                pending.Remove(dataLength);
                return;
            }

            if (pending.GetLength() > 0)
            {
                CryptoHelpers2.CopyBytes(pending.GetBytes(), 0, dataBuffer, dataLength, pending.GetLength());
                dataLength += pending.GetLength();
                pending.Clear();
            }

            ByteBuffer6 line = new ByteBuffer6();
            ByteBuffer6 data = new ByteBuffer6();
            ByteBuffer6 expected = new ByteBuffer6();
            while (state != 5 && dataLength < 1572864)
            {
                // Stops at the boundary between sections; the caller must switch c to read the
                // other part.
                if ((state == 2 || state == 3) && state != (a ? 2 : 3))
                    break;

                line.Clear();
                data.Clear();
                if (ReadLine(line) < 0)
                {
                    // Running out of input before the end line raises 101.
                    if (state != 5)
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));
                    break;
                }

                ParseLine(line, data);
                if (state == 2 || state == 3)
                {
                    int room = 1572864 - dataLength;
                    // Bytes beyond the free room go to pending, and the next refill returns them
                    // first. Example: with 4 bytes free and a 64-byte line, 4 are copied and 60
                    // are saved.
                    if (data.GetLength() <= room)
                    {
                        room = data.GetLength();
                    }
                    else
                    {
                        pending.SetBytes(data.GetBytesFrom(room), data.GetLength() - room);
                    }
                    CryptoHelpers2.CopyBytes(data.GetBytes(), 0, dataBuffer, dataLength, room);
                    dataLength += room;
                }
                else if (state == 4)
                {
                    // The checksum characters are kept for comparison once this refill's body
                    // bytes are decoded.
                    expected.Append(data);
                }
            }

            // Only body data is decoded; clear text is handed out as read.
            if (!a && dataLength > 0)
            {
                ByteBuffer6 decoded = new ByteBuffer6();
                decoded.SetBytes(dataBuffer, dataLength);
                decoded.DecodeBase64();
                checksum = UpdateChecksum(decoded, checksum);
                CryptoHelpers2.CopyBytes(decoded.GetBytes(), 0, dataBuffer, 0, decoded.GetLength());
                dataLength = decoded.GetLength();
            }

            if (expected.GetLength() > 0)
            {
                ByteBuffer6 actual = new ByteBuffer6();
                FormatChecksum(checksum, actual);
                if (!expected.EqualsText(actual.GetText()))
                    throw new AppException(103, CryptoHelpers2.LookupTypeName(103));
            }
        }

        /// <summary>
        /// Appends the next line from lineBuffer to a without its LF, reading a new chunk from
        /// input whenever the buffer runs out, so a line can span chunks. Returns a's length, or -1
        /// at end of input when nothing was gathered; a last line without an LF is still returned.
        /// </summary>
        private int ReadLine(ByteBuffer6 a)
        {
            int result = -1;
            while (true)
            {
                // Lines end at LF (10). A CR before it is left for WriteCommandBlock and TrimEnd
                // to handle.
                while (linePosition < lineLength && lineBuffer[linePosition] != 10)
                {
                    a.AppendByte(lineBuffer[linePosition]);
                    linePosition++;
                }

                if (linePosition < lineLength)
                {
                    linePosition++;
                    CryptoHelpers2.WriteCommandBlock(a);
                    return a.GetLength();
                }

                // The buffer is used up, so a full chunk is read; lineLength is set to the
                // capacity first to serve as the read count.
                linePosition = 0;
                lineLength = 1572864;
                try
                {
                    lineLength = input.Read(lineBuffer, 0, lineLength);
                    ReportProgress(lineLength);
                }
                catch (IOException ex)
                {
                    throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u001B', 279023684), AppException.GetMessage(ex), 180, 162));
                }

                if (lineLength <= 0)
                {
                    if (a.GetLength() > 0)
                        result = a.GetLength();
                    return result;
                }
            }
        }

        /// <summary>
        /// Advances the state machine by one line and puts any payload for the caller into b.
        /// Outside clear text the line first goes through TrimEnd. The begin line chooses
        /// armorType; header lines fill the header lists, or hashNames for type 6; clear-text lines
        /// are joined; body lines are passed through; the end line must carry the begin line's
        /// label.
        /// </summary>
        private void ParseLine(ByteBuffer6 a, ByteBuffer6 b)
        {
            if (state != 2)
                a.TrimEnd();

            switch (state)
            {
                case 0:
                    // Empty lines before the begin line are skipped; any other line without the
                    // begin prefix raises 101.
                    if (a.GetLength() <= 0)
                        break;
                    if (!a.StartsWith(DaemonDataSourceFactory.ResolveName('õ', 7, 1485112017, typeof(ResultSetCursor))))
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                    a.Remove(CryptoHelpers2.ParseIntegerToken(DaemonDataSourceFactory.ResolveName('g', 1, 1485112023, typeof(EvdeFen.Sql.IQueryEvaluation))));
                    // The first label that is a prefix of the rest wins, and labels 3 and 4 are
                    // then told apart by whether a second marker appears after position 0. If
                    // nothing matches, armorType is left at 7 and the code raises 102.
                    for (armorType = 0; armorType < 7; armorType++)
                    {
                        if (a.StartsWith(GetArmorLabel(armorType)))
                        {
                            if (armorType == 3 || armorType == 4)
                                armorType = a.IndexOf(ResponseParser.DecodeStringAlternate(5, 333515557, '\u0096')) > 0 ? 3 : 4;
                            break;
                        }
                    }
                    if (armorType >= 7)
                        throw new AppException(102, CryptoHelpers2.LookupTypeName(102));
                    state = 1;
                    break;

                case 1:
                    // The blank line ends the headers: type 6 moves to clear text, the others to
                    // body.
                    if (a.GetLength() <= 0)
                    {
                        state = armorType == 6 ? 2 : 3;
                        break;
                    }

                    int colon = a.IndexOf(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'Â', 278957402));
                    if (colon < 0)
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                    ByteBuffer6 key = new ByteBuffer6();
                    ByteBuffer6 value = new ByteBuffer6();
                    key.AppendText(a.GetText(), colon);
                    // The value starts two characters past the separator index.
                    value.SetText(a.Substring(colon + 2));

                    // A clear-text header accepts only one key (otherwise error 104), and repeated
                    // values are joined in hashNames.
                    if (armorType == 6)
                    {
                        if (!key.EqualsText(nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675240188)))
                            throw new AppException(104, CryptoHelpers2.LookupTypeName(104));
                        if (hashNames.GetLength() > 0)
                            hashNames.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(10, 4, 675265678));
                        hashNames.AppendText(value.GetText());
                        break;
                    }

                    // A repeated key gets the new value appended to its stored one; a new key is
                    // added at the end of the lists.
                    int index = ComputeHash(key.GetText());
                    if (index < 0)
                    {
                        index = GetLength();
                        Truncate(index + 1);
                    }
                    else
                    {
                        ByteBuffer6 combined = new ByteBuffer6();
                        combined.SetText(ReadValue(index));
                        combined.AppendText(value.GetText());
                        value.SetText(combined.GetText());
                    }
                    InsertKey(index, key.GetText());
                    WriteValue(index, value.GetText());
                    break;

                case 2:
                    if (armorType != 6)
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                    // A begin line inside the clear text starts the body block, which must carry
                    // label 5, and parsing returns to headers.
                    if (a.StartsWith(DaemonDataSourceFactory.ResolveName('\u0013', 8, 1485112030, typeof(HandlerRegistry.MailHandler))))
                    {
                        a.Remove(CryptoHelpers2.ParseIntegerToken(DaemonDataSourceFactory.ResolveName('Ä', 8, 1485112030, typeof(Callback))));
                        if (!a.StartsWith(GetArmorLabel(5)))
                            throw new AppException(104, CryptoHelpers2.LookupTypeName(104));
                        armorType = 5;
                        state = 1;
                        break;
                    }

                    // The prefix is stripped before the line is kept.
                    if (a.StartsWith(nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675282099)))
                        a.Remove(CryptoHelpers2.ParseIntegerToken(nsoftware.IPWorks.ECertMgr.DecodeString(10, 3, 675282097)));

                    if (firstTextLine)
                        firstTextLine = false;
                    else
                        b.AppendText(TextFormatSettings.NewLine);
                    b.Append(a.GetBytes(), a.GetLength());
                    break;

                case 3:
                    // A five-character line starting with the checksum marker carries four base64
                    // characters, the length FormatChecksum produces from three bytes.
                    if (a.StartsWith(ResponseParser.DecodeStringAlternate(4, 333513751, 'W')) && a.GetLength() == 5)
                    {
                        b.Append(a.GetBytesFrom(1), 4);
                        state = 4;
                    }
                    else if (a.StartsWith(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'b', 278925447)))
                    {
                        state = 4;
                        ParseLine(a, b);
                    }
                    else
                    {
                        b.Append(a.GetBytes(), a.GetLength());
                    }
                    break;

                case 4:
                    if (a.GetLength() <= 0)
                        break;
                    if (!a.StartsWith(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'b', 278925447)))
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                    a.Remove(CryptoHelpers2.ParseIntegerToken(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'ÿ', 278925447)));
                    if (!a.StartsWith(GetArmorLabel(armorType)))
                        throw new AppException(101, CryptoHelpers2.LookupTypeName(101));

                    state = 5;
                    // For a clear-text message the end line names label 5, but armorType is set
                    // back to 6 so that SerializeRecord and GetPosition see the clear-text form.
                    if (!firstTextLine)
                        armorType = 6;
                    break;
            }
        }

        /// <summary>
        /// Writes the begin line for label a, then either only the hash-name line (c true) or every
        /// header, and ends the block with a blank line.
        /// </summary>
        private void WriteArmorHeader(int a, ByteBuffer6 b, bool c)
        {
            b.AppendText(DaemonDataSourceFactory.ResolveName('Û', 6, 1485112016, typeof(MelmeTro.core.BaseHTTPReceiver)));
            b.AppendText(GetArmorLabel(a));
            b.AppendText(ResponseParser.DecodeStringFromTable(1, 851946113, 'q'));
            b.AppendText(TextFormatSettings.NewLine);

            if (c)
            {
                if (hashNames.GetLength() > 0)
                {
                    b.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(a, 3, 675240183));
                    b.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 3, '¯', 278957393));
                    b.AppendText(hashNames.GetText());
                    if (b.CharAt(b.GetLength() - 1) != '\n')
                        b.AppendText(TextFormatSettings.NewLine);
                }
            }
            else
            {
                for (int i = 0; i < GetLength(); i++)
                {
                    ByteBuffer6 key = new ByteBuffer6();
                    ByteBuffer6 value = new ByteBuffer6();
                    key.SetText(ReadKey(i));
                    value.SetText(ReadValue(i));

                    // A key/value line longer than lineWidth is split, each pass writing the key,
                    // a continuation separator and as much of the value as fits, then dropping
                    // that part. Example: with lineWidth 64 and a 10-character key, each pass
                    // takes 54 characters less the count from ParseIntegerToken.
                    while (wrapHeaderLines && value.GetLength() + key.GetLength() + CryptoHelpers2.ParseIntegerToken(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u009B', 278957394)) > lineWidth)
                    {
                        b.AppendText(key.GetText());
                        b.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'E', 278957397));
                        b.AppendPrefix(value.GetText(), lineWidth - key.GetLength() - CryptoHelpers2.ParseIntegerToken(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ó', 278957398)));
                        if (b.CharAt(b.GetLength() - 1) != '\n')
                            b.AppendText(TextFormatSettings.NewLine);
                        value.Remove(lineWidth - key.GetLength() - CryptoHelpers2.ParseIntegerToken(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'ð', 278957392)));
                    }

                    b.AppendText(key.GetText());
                    b.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'ê', 278957396));
                    b.AppendText(value.GetText());
                    if (b.CharAt(b.GetLength() - 1) != '\n')
                        b.AppendText(TextFormatSettings.NewLine);
                }
            }

            b.AppendText(TextFormatSettings.NewLine);
        }

        /// <summary>
        /// Writes to output and wraps an IOException as error 116 with the cause attached.
        /// </summary>
        private void WriteOutput(byte[] a, int b, int c)
        {
            try
            {
                output.Write(a, b, c);
            }
            catch (IOException ex)
            {
                ByteBuffer6 message = new ByteBuffer6();
                message.SetText(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'Ú', 279023682));
                message.AppendText(AppException.GetMessage(ex));
                throw new AppException(ex, 116, message.GetText());
            }
        }

        private void WriteOutputByte(int a)
        {
            try
            {
                output.WriteByte(a);
            }
            catch (IOException ex)
            {
                ByteBuffer6 message = new ByteBuffer6();
                message.SetText(MelmeTro.core.MIMEPart.DecodeString(null, 3, '<', 279023685));
                message.AppendText(AppException.GetMessage(ex));
                throw new AppException(ex, 116, message.GetText());
            }
        }

        /// <summary>
        /// Clear text in the buffer is emitted one complete line at a time, escaped and joined to
        /// any partial line left in pending; a trailing partial line is kept in pending when a is
        /// true and written when it is false. With a false, the method then closes a clear-text
        /// section with the type-5 body header, folds the raw body bytes into the checksum, adds
        /// their encoding to pending and writes as many full lineWidth lines as it holds. Example:
        /// 150 encoded characters with lineWidth 64 give two lines and leave 22 in pending.
        /// </summary>
        private void FlushPending(bool a)
        {
            if (lineLength > 0)
            {
                ByteBuffer6 line = new ByteBuffer6();
                line.Append(pending);
                pending.Clear();
                for (int i = 0; i < lineLength; i++)
                {
                    line.AppendByte(lineBuffer[i]);
                    if (lineBuffer[i] == 10)
                    {
                        EscapeLine(line);
                        WriteOutput(line.GetBytes(), 0, line.GetLength());
                        line.Clear();
                    }
                }
                lineLength = 0;

                if (line.GetLength() > 0)
                {
                    if (!a)
                    {
                        EscapeLine(line);
                        WriteOutput(line.GetBytes(), 0, line.GetLength());
                    }
                    else
                    {
                        pending.Append(line);
                    }
                }
                else if (!a)
                {
                    // When the text ended on an LF, the clear-text section still gets a closing
                    // line break.
                    WriteOutput(TextFormatSettings.CrLfBytes, 0, 2);
                }
            }

            // Intermediate clear-text flushes leave the body untouched.
            if (a)
                return;

            if (state == 2)
            {
                ByteBuffer6 header = new ByteBuffer6();
                WriteArmorHeader(5, header, false);
                WriteOutput(header.GetBytes(), 0, header.GetLength());
                state = 3;
            }

            // The checksum covers raw bytes before encoding, like ComputeChecksum on the record
            // path.
            if (dataLength > 0)
                checksum = UpdateChecksum(dataBuffer, dataLength, checksum);

            pending.AppendBytes(StringDecoder.ProcessBytes(dataBuffer, 0, dataLength, false));
            dataLength = 0;
            int offset = 0;
            int remaining = pending.GetLength();
            byte[] encoded = pending.GetBytes();
            while (remaining >= lineWidth)
            {
                WriteOutput(encoded, offset, lineWidth);
                WriteOutput(TextFormatSettings.CrLfBytes, 0, 2);
                offset += lineWidth;
                remaining -= lineWidth;
            }
            pending.Remove(offset);
        }

        /// <summary>
        /// Applies WriteCommandBlock, puts a prefix in front of lines that start with a marker, and
        /// ends the line with NewLine.
        /// </summary>
        private void EscapeLine(ByteBuffer6 a)
        {
            CryptoHelpers2.WriteCommandBlock(a);
            if (a.StartsWith(MelmeTro.core.ConnectionOption.DecodeString(15, 1116017355, 8)))
            {
                ByteBuffer6 escaped = new ByteBuffer6();
                escaped.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675282106));
                escaped.AppendText(a.GetText());
                a.SetText(escaped.GetText());
            }
            a.AppendText(TextFormatSettings.NewLine);
        }

        /// <summary>
        /// Does nothing when no sink has been set through SetSink.
        /// </summary>
        private void ReportProgress(long a)
        {
            if (reporter != null)
                reporter.ReportChunk(a);
        }

        /// <summary>
        /// Labels 0–3, 5 and 6 have their own text; 4 and any other value share the default.
        /// </summary>
        private static string GetArmorLabel(int a)
        {
            switch (a)
            {
                case 0:
                    return MelmeTro.Formatters.toitalic.DecodeString(991509619, 'ª', 8);
                case 1:
                    return ResponseParser.DecodeStringAlternate(0, 333564191, '\u0007');
                case 2:
                    return DaemonDataSourceFactory.ResolveName('\u0091', 1, 1485160379, typeof(nsoftware.IPWorksEncrypt.EDSA));
                case 3:
                    return nsoftware.IPWorks.ECertMgr.DecodeString(a, 0, 675240772);
                case 5:
                    return ReturnValueCommand.DecodeTableEntry(1079313058, 12, 5, 3L);
                case 6:
                    return MelmeTro.Formatters.toitalic.DecodeString(991507231, '\u000E', 5);
                default:
                    return ResponseParser.DecodeStringAlternate(3, 333513041, '=');
            }
        }

        private static int UpdateChecksum(ByteBuffer6 a, int b)
        {
            return UpdateChecksum(a.GetBytes(), a.GetLength(), b);
        }

        /// <summary>
        /// Table-driven update: each byte is combined with bits 16–23 of the running value, which
        /// then shifts left by 8; only the low 24 bits matter, since FormatChecksum masks off the
        /// rest.
        /// </summary>
        private static int UpdateChecksum(byte[] a, int b, int c)
        {
            int crc = c;
            for (int i = 0; i < b; i++)
                crc = crc << 8 ^ CryptoHelpers2.lookupTable[(crc >> 16 ^ a[i]) & 255];
            return crc;
        }

        /// <summary>
        /// Keeps 24 bits, writes them as three bytes with WriteRandomBytes and base64-encodes
        /// those, which gives four characters.
        /// </summary>
        private static void FormatChecksum(int a, ByteBuffer6 b)
        {
            a &= 16777215;
            ByteBuffer6 raw = new ByteBuffer6();
            CryptoHelpers2.WriteRandomBytes(raw, (long)a, 3);
            b.Clear();
            b.AppendBase64(raw.GetBytes(), 3);
        }

        /// <summary>
        /// Whole-buffer form that uses the same seed as the streaming path.
        /// </summary>
        private static void ComputeChecksum(ByteBuffer6 a, ByteBuffer6 b)
        {
            FormatChecksum(UpdateChecksum(a, 11994318), b);
        }

        /// <summary>
        /// One-shot helper that armors the first c bytes of b with type d and appends the result to
        /// a, using a fresh instance so no state is shared.
        /// </summary>
        public static void CopyStream(ByteBuffer6 a, byte[] b, int c, int d)
        {
            PagedStreamBuffer buffer = new PagedStreamBuffer();
            buffer.WriteBlob(b, c);
            buffer.SetPosition(d);
            buffer.SerializeRecord(a);
        }

        /// <summary>
        /// Runs RegisterResourceResolver once before the type is first used.
        /// </summary>
        static PagedStreamBuffer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
