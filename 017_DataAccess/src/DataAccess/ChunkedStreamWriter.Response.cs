/*
 * Handles the events of a response as it arrives and inflates gzip bodies. HandleResponse
 * dispatches on an event kind: kind 0 writes out a header line and parses its options, kind 1
 * reads the status from reader.Footer and picks a BatchSize mode, kind 2 routes a body chunk, and
 * kind 3 reports completion. When reader.Escape is set, body chunks pass through ReadGzipHeader,
 * which leaves their inflated bytes in OutputStream. The BatchSize chosen in kind 1 decides
 * whether kind 2 sends chunks to reader.Quote or to WriteBlock.
 */
using System;

namespace DataAccess
{
    internal partial class ChunkedStreamWriter : SocketTransfer
    {
        /// <summary>
        /// Returns the number of inflated bytes in OutputStream, 0 when no inflater is set, or -1
        /// while the gzip header is incomplete; the bytes so far then stay in reader.Delimiter, and
        /// the next call appends to them and parses again from the start.
        /// </summary>
        private int ReadGzipHeader(byte[] data, int count)
        {
            if (reader.Escape == null)
            {
                return 0;
            }

            // The header is parsed only once, because ExtractValue becomes true afterwards and
            // later chunks go straight to the inflater.
            if (MaxRetries == ZipStreamCodec.StateDone && !ExtractValue)
            {
                reader.Delimiter.InsertBytes(data, 0, count);
                int position = 0;
                byte[] header = reader.Delimiter.ToArray();
                if (position + 3 > header.Length)
                {
                    return -1;
                }

                // A gzip stream must open with the ID bytes 31 and 139 and compression method 8
                // (deflate); anything else throws.
                if (header[position++] != 31 || header[position++] != 139 || header[position++] != 8)
                {
                    throw new AppException(102, StringResolver.DecodeString(11L, null, 994091241, 0));
                }

                if (position + 7 > header.Length)
                {
                    return -1;
                }

                int flags = header[position++];
                // Mask 224 covers flag bits 5, 6 and 7, which are reserved in the gzip format; a
                // set reserved bit is treated as an error.
                if ((flags & 224) != 0)
                {
                    throw new AppException(102, StringResolver.DecodeString(3L, null, 994091244, 5));
                }

                // Skips the four modification-time bytes, the extra-flags byte and the OS byte;
                // with no flags set, the header ends here at 10 bytes.
                position += 6;

                // FEXTRA is a little-endian two-byte length followed by that many bytes; for
                // example, low 16 and high 1 give 16 + 256 = 272 bytes skipped.
                if ((flags & 4) != 0)
                {
                    if (position + 2 > header.Length)
                    {
                        return -1;
                    }

                    int low = header[position++] & 255;
                    int high = header[position++] & 255;
                    int extraLength = low + (high << 8);
                    if (position + extraLength > header.Length)
                    {
                        return -1;
                    }

                    position += extraLength;
                }

                // FNAME here and FCOMMENT below are zero-terminated; reaching the buffer's end
                // without the terminator means more bytes are needed.
                if ((flags & 8) != 0)
                {
                    while (position < header.Length && header[position++] != 0)
                    {
                    }

                    if (position >= header.Length)
                    {
                        return -1;
                    }
                }

                if ((flags & 16) != 0)
                {
                    while (position < header.Length && header[position++] != 0)
                    {
                    }

                    if (position >= header.Length)
                    {
                        return -1;
                    }
                }

                // FHCRC adds a two-byte header checksum, which is skipped without being checked.
                if ((flags & 2) != 0)
                {
                    if (position + 2 > header.Length)
                    {
                        return -1;
                    }

                    position += 2;
                }

                ExtractValue = true;
                // Only the bytes after the header go on to the inflater.
                data = StringDecoder.SliceBytes(header, position, header.Length - position);
                count = data.Length;
                reader.Delimiter.Trim();
            }

            reader.Escape.SetInput(data, 0, count);
            // OutputStream is reset on each call, so it holds only this chunk's inflated output.
            OutputStream.Reset();
            int read;
            do
            {
                // Inflates through Payload3 one slice at a time and appends each slice, looping
                // while ThrowPendingError returns a positive value.
                read = reader.Escape.Inflate(Payload3, 0, Payload3.Length);
                OutputStream.InsertBytes(Payload3, 0, read);
            }
            while (reader.Escape.ThrowPendingError() > 0);

            return OutputStream.GetPosition();
        }

        /// <summary>
        /// Handles one response event; value is an ItemList for kind 0 and a byte array for kind 2.
        /// </summary>
        public void HandleResponse(int kind, object value)
        {
            if (kind == 0)
            {
                string name = (string)((ItemList)value).GetValueAt(0);
                string content = (string)((ItemList)value).GetValueAt(1);
                byte[] line = StringDecoder.EncodeToBytesRaw(ConditionNormalizer2.ConcatOrReplace<string, string, string>(name, ResponseParser.DecodeStringFromTable(3, 851956693, '£'), content, '̒', 888));
                // The joined line goes to Buffer6 followed by CRLF, and it is logged only when
                // Port4 is 3 or more.
                Buffer6.WriteAll(line).WriteBuffer(DataChannelBase.CrLfBytes);
                if (Port4 >= 3)
                {
                    LogDetail(StringDecoder.BytesToUtf8(line), DaemonDataSourceFactory.ResolveName('0', 1, 1485143228, typeof(nsoftware.IPWorksSSL.ESMTPS)));
                }

                ParseConnectionOptions(name, content);
                return;
            }

            if (kind == 1)
            {
                LogInfo(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079428852, 21, 3, 13L), reader.Footer, 909, 923), MelmeTro.core.ConnectionOption.DecodeString(kind, 1116035858, 4));
                int status = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(ExtractText(reader.Footer), 794, 858), '͕', '͠');
                // 401 and 407 are HTTP authentication challenges; such a response counts as
                // retryable unless reader.TrimValues is set, and its body chunks are then kept
                // from OnData.
                IsRetryable = (status == 401 || status == 407) && !reader.TrimValues;

                // 204, 304 and 101 are HTTP statuses without a message body; these and the other
                // listed cases set Attempts2 to 3.
                if (base.Attempts == 1 || Position2 == 0L || status == 204 || status == 304 || status == 101)
                {
                    Attempts2 = 3;
                }

                // A non-zero result for Command returns before BatchSize and OnProgress are set.
                if (execmodel.ExistsExecutor.ParseOrLength<string>(Command, 'Ŵ', 'ŀ') != 0)
                {
                    return;
                }

                bool stopRequested = base.GetStopRequested();
                // A 200 status cancels the stop request when Label4 gives zero.
                if (status == 200 && execmodel.ExistsExecutor.ParseOrLength<string>(base.Label4, 'Ύ', 'κ') == 0)
                {
                    stopRequested = false;
                }

                if (!stopRequested)
                {
                    BatchSize = 1;
                }
                else
                {
                    BatchSize = 2;
                    if (execmodel.ExistsExecutor.ParseOrLength<string>(HostName2, 'k', '_') != 0)
                    {
                        // A failure while reading the length is reported and stored instead of
                        // thrown, so OnProgress still runs.
                        try
                        {
                            SetStreamLength(ReadLength());
                        }
                        catch (AppException ex)
                        {
                            ReportException(ex);
                            AssignError(ex);
                        }
                    }
                }

                OnProgress(1);
                return;
            }

            if (kind == 2)
            {
                byte[] data = (byte[])value;
                // When Command gives non-zero, the chunk is only counted and is neither inflated
                // nor delivered.
                if (execmodel.ExistsExecutor.ParseOrLength<string>(Command, 'Ņ', 'ű') != 0)
                {
                    TotalBytes += data.Length;
                    return;
                }

                // length keeps the received size for TotalBytes, while count becomes the inflated
                // size.
                int length = data.Length;
                int count = data.Length;

                if (reader.Escape != null)
                {
                    ReadGzipHeader(data, data.Length);
                    data = OutputStream.GetBuffer();
                    count = OutputStream.GetPosition();
                    // The buffer may be longer than its filled part, so an exact copy is taken
                    // unless IsEncrypted2 is set; in that case count alone marks where the data
                    // ends.
                    if (!base.IsEncrypted2 && data.Length != count)
                    {
                        data = OutputStream.ToArray();
                    }
                }

                if (Port4 >= 3)
                {
                    LogDetail(StringDecoder.DecodeCount(data, count), ResponseParser.DecodeStringAlternate(5, 333550993, 'K'));
                }

                TotalBytes += length;

                if (BatchSize == 1)
                {
                    int toWrite = count;
                    // With a positive reader.Offset, the room left before it (reader.Offset minus
                    // the Quote position) goes to ComputeSlot together with toWrite to decide how
                    // much is written.
                    if (reader.Offset > 0L)
                    {
                        toWrite = TableBuilder.ComputeSlot(toWrite, (int)(reader.Offset - reader.Quote.GetPosition()), 454, 'Ƨ');
                    }

                    if (toWrite > 0)
                    {
                        reader.Quote.WriteAt(data, 0, toWrite);
                    }

                    if (base.IsEncrypted2)
                    {
                        reader.Count = count;
                    }

                    if (!IsRetryable && count > 0)
                    {
                        OnData(1, TotalBytes, data);
                    }
                }
                else if (BatchSize == 2)
                {
                    try
                    {
                        WriteBlock(data, 0, count, DataChannelBase.EmptyBytes);
                        if (!IsRetryable && count > 0)
                        {
                            OnData(1, TotalBytes, DataChannelBase.EmptyBytes);
                        }
                    }
                    catch (AppException ex)
                    {
                        // Setting BatchSize to 0 makes later chunks match neither branch, so they
                        // are only counted.
                        BatchSize = 0;
                        ReportException(ex);
                        AssignError(ex);
                    }
                }

                return;
            }

            if (kind == 3)
            {
                // Marks completion with Attempts2 set to 4, then reports a status built from
                // reader.Footer and the length of GetRetryCount().
                Attempts2 = 4;
                LogInfo(MelmeTro.Formatters.toitalic.Ⴃ(991516258, '\u0001', 2), MelmeTro.core.ConnectionOption.DecodeString(11, 1116035861, 3));
                object[] parts = new object[5];
                parts[0] = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675223717);
                parts[1] = reader.Footer;
                parts[2] = ResponseParser.DecodeStringAlternate(0, 333517662, 'Ù');
                parts[3] = GetRetryCount().Length;
                parts[4] = MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'e', 278934658);
                ReportStatus(string.Concat(parts));
            }
        }
    }
}
