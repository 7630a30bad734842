/*
 * Reads and writes ASCII-armored PGP blocks: BEGIN/END marker lines, optional "Key: value"
 * headers, a base64 body and an "=" checksum line, plus cleartext-signed messages whose readable
 * text comes before a signature block. Whole blocks held in memory go through ParseArmor and
 * FormatArmor. Streams go through BeginRead and then Read, ReadBlock or ReadByte, or through
 * BeginWrite, the Write methods and finally Close. Every reading path feeds lines to ParseLine,
 * whose state field moves from begin through headers, cleartext or body and checksum to end. The
 * buffers and the running crc are shared by reading and writing, and kind 99 passes bytes through
 * without armor.
 */
namespace App.Messaging {
    using System;
    using System.IO;

    /// <summary>
    /// One instance holds the parsed or to-be-written block (kind, headers, hash list, cleartext,
    /// payload) together with the streaming cursors. Reset, called by ParseArmor and BeginRead,
    /// clears all of it; BeginWrite clears only the cursors and keeps the headers and kind the
    /// caller set.
    /// </summary>
    internal sealed class ArmoredStream :CloneableBase ,IPacketSource ,IPacketSink{
        public ArmoredStream ( )  {
            this.Reset ( );
            // Reset has just emptied the header lists, so a non-empty banner always becomes header
            // 0 under the key "Version". ParseArmor and BeginRead call Reset again, so that header
            // does not survive into a parsed block.
            string  banner = PgpHelper.GetBanner ( );
            if  (!StringUtil2.IsNullOrEmpty (banner))  {
                headerKeys.Append ("Version");
                headerValues.Append (banner);
            }
            readPos = 0;
            dataLength = 0;
            linePos = 0;
            this.lineLength = 0;
            crc = 0;
            input = null;
            output = null;
            observer = null;
        }
        public  int  HeaderCount ( )  {
            return  headerKeys.Size ( );
        }
        /// <summary>
        /// Both lists are resized together so that each key index always has a matching value
        /// index. ParseLine depends on this when it grows the lists by one to add a new header.
        /// </summary>
        public  void  ResizeHeaders (int  count)  {
            headerKeys.SetSize (count);
            headerValues.SetSize (count);
        }
        public  string  GetHeaderKey (int  index)  {
            return  headerKeys.Get (index);
        }
        public  void  SetHeaderKey (int  index,  string  key)  {
            headerKeys.SetText (index,  key);
        }
        public  string  GetHeaderValue (int  index)  {
            return  headerValues.Get (index);
        }
        public  void  SetHeaderValue (int  index,  string  value)  {
            headerValues.SetText (index,  value);
        }
        public int  GetBlockKind ( )  {
            return blockKind;
        }
        public  void  SetBlockKind (int  kind)  {
            blockKind = kind;
        }
        public int  GetLineWidth ( )  {
            return lineWidth;
        }
        public  void  SetLineWidth (int  width)  {
            lineWidth = width;
        }
        public  bool  GetWrapHeaders ( )  {
            return wrapHeaders;
        }
        public  void  SetWrapHeaders (bool  wrap)  {
            wrapHeaders = wrap;
        }
        public  string  GetCleartext ( )  {
            return  cleartext.GetText ( );
        }
        public  void  SetCleartext (string  text)  {
            cleartext.SetText (text);
        }
        public  string  GetHash ( )  {
            return  hashes.GetText ( );
        }
        public  void  SetHash (string  hash)  {
            hashes.SetText (hash);
        }
        public  byte[]  GetPayload ( )  {
            return  payload.GetBuffer ( );
        }
        public  int  GetPayloadLength ( )  {
            return payload.CountBytes ( );
        }
        /// <summary>
        /// Adds bytes to the raw (unencoded) payload that FormatArmor later base64-encodes and
        /// checksums.
        /// </summary>
        public  void  AppendPayload (byte[] data,  int  length)  {
            payload.SetFromStart (data,  length);
        }
        public  int  GetFixedOffset ( )  {
            return 0;
        }
        /// <summary>
        /// Splits the text on "\n" and feeds each line, with line endings trimmed, to ParseLine
        /// until the END line sets state 5. After each line, the new state decides where the
        /// decoded bytes go. With allowTrailing, the consumed part is removed from text so the
        /// caller can parse a following block. Without it, any input that does not reach an END
        /// line throws error 101.
        /// </summary>
        public  void  ParseArmor (ByteBuffer2 text,  bool  allowTrailing)  {
            ByteBuffer2  line;
            ByteBuffer2  decoded;
            int  end = 0;
            int  start = 0;
            string  source;
            // Empty input is rejected before Reset, so a failed call leaves the previous contents
            // untouched.
            if  (text.CountBytes ( ) <= 0)  {
                throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
            }
            this.Reset ( );
            line = new ByteBuffer2 ( );
            decoded = new ByteBuffer2 ( );
            source = text.GetText ( );
            do  {
                start = end;
                // The end index walks the text. For "A\nB" (3 bytes), the first pass reads "A"
                // with end = 1 and then moves to 2. The second pass finds no newline, so end = 3
                // and the line is "B". end becomes 4, which is more than 3, so the loop stops.
                end = source.IndexOf ("\n",  start);
                end = (end < 0) ? text.CountBytes ( ) : end;
                line.SetText (StringUtil2.Substring (source,  start,  end));
                PgpHelper.TrimLineEndings (line);
                decoded.Reset ( );
                // The state before the line is kept because reaching state 5 straight from the
                // body (3) means the block had no checksum line.
                int  previous = state;
                ParseLine (line,  decoded);
                {
                    int   current = state;
                    // State 2 means the line was cleartext; ParseLine has already removed
                    // dash-escaping and put a CRLF before every line except the first.
                    if (current == 2)
                    {
                        cleartext.SetFromStart (decoded.GetBuffer ( ),  decoded.CountBytes ( ));
                    }
                    else if (current == 3)
                    {
                        payload.SetFromStart (decoded.GetBuffer ( ),  decoded.CountBytes ( ));
                    }
                    else if (current == 4)
                    {
                        ByteBuffer2  checksum = new ByteBuffer2 ( );
                        payload.DecodeBase64 ( );
                        AppendChecksum (payload,  checksum);
                        if  (!checksum.TextEquals (decoded.GetText ( )))  {
                            throw new CodedException (103,  PgpHelper.GetPgpPacketError (103));
                        }
                    }
                    else if (current == 5 && previous == 3)
                    {
                        payload.DecodeBase64 ( );
                    }
                }
                end++;
            }
            while  (end <= text.CountBytes ( ) && state != 5);
            if  (state != 5)  {
                // The only way to end without an END line is allowTrailing with no BEGIN line
                // found (state 0), for example when the text held only blank lines.
                if  (!allowTrailing || state != 0)  {
                    throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                }
            }
            if  (allowTrailing)  {
                text.RemoveHead (end);
            }
        }
        /// <summary>
        /// A signed message (kind 6) is written as the cleartext section followed by a kind 5
        /// signature block. Every other kind produces a single block. The payload is
        /// base64-encoded, followed by "=" and a checksum of the raw payload bytes, and closed by
        /// an END line naming the final kind.
        /// </summary>
        public  void  FormatArmor (ByteBuffer2 target)  {
            ByteBuffer2  checksum = new ByteBuffer2 ( );
            int  kind = blockKind;
            // The signed header lists only the Hash values. Each cleartext line split on "\n" is
            // dash-escaped and ends in CRLF. A trailing empty segment still produces a CRLF-only
            // line because the loop runs while end equals the length.
            if  (kind == 6)  {
                int  end,  start;
                AppendArmorHeader (kind,  target,  true);
                end = 0;
                start = 0;
                do  {
                    start = end;
                    end = cleartext.IndexOf ("\n",  start);
                    end = (end < 0) ? cleartext.CountBytes ( ) : end;
                    {
                        ByteBuffer2  line = new ByteBuffer2 ( );
                        line.SetText (cleartext.GetTextFrom (start),  end - start);
                        EscapeLine (line);
                        target.AppendString (line.GetText ( ));
                    }
                    end++;
                }
                while  (end <= cleartext.CountBytes ( ));
                // From here on, the block is formatted as a signature, so the BEGIN line, the
                // headers and the END line all name kind 5.
                kind = 5;
            }
            AppendArmorHeader (kind,  target,  false);
            target.AppendBase64 (payload.GetBuffer ( ),  payload.CountBytes ( ));
            // The checksum must start on its own line. CRLF is added only if the base64 output did
            // not already end with a newline.
            if  (target.CharAt (target.CountBytes ( ) - 1) != '\n')  {
                target.AppendString (EmptyArrays.CrLf);
            }
            target.AppendString ("=");
            AppendChecksum (payload,  checksum);
            target.AppendString (checksum.GetText ( ));
            target.AppendString (EmptyArrays.CrLf);
            target.AppendString (ArmoredStream.EndPrefix);
            target.AppendString (GetKindName (kind));
            target.AppendString (ArmoredStream.Dashes);
            target.AppendString (EmptyArrays.CrLf);
        }
        /// <summary>
        /// The match is case-sensitive and exact, and the first match wins. ParseLine uses this to
        /// detect a repeated header key.
        /// </summary>
        public  int  IndexOfHeaderKey (string  key)  {
            if  (PgpHelper.IsNullOrEmpty (key))  {
                return -1;
            }
            for  (int  index = 0; index < HeaderCount ( ); index++)  {
                if  (key.Equals (this.GetHeaderKey (index)))  {
                    return index;
                }
            }
            return -1;
        }
        public  void  SetProgress (IPgpObserver  listener)  {
            observer = listener;
        }
        /// <summary>
        /// Sets up a stream for reading and consumes lines until the first data section (cleartext
        /// or body) or a checksum line is reached. The header lines are parsed into the header
        /// lists along the way. The crc starts from the same seed that AppendChecksum uses, so the
        /// running check in FillReadBuffer can be compared with the block's checksum line.
        /// </summary>
        public  void  BeginRead (ByteStream  source,  bool  allowEmpty)  {
            ByteBuffer2  line;
            ByteBuffer2  decoded;
            this.Reset ( );
            input = source;
            crc = 11994318;
            {
                byte[] first = new byte[1];
                try  {
                    // One byte is read to choose the mode. With allowEmpty, an empty source is
                    // accepted and falls into raw mode, where the first Read returns -1.
                    int  count = input.ReadOrMinusOne (first,  0,  1);
                    if  (!allowEmpty && count < 1)  {
                        throw new CodedException (141,  PgpHelper.GetPgpPacketError (141));
                    }
                    ReportProgress (count);
                    // If nothing was read or the PgpHelper test on the first byte fails, the
                    // stream is treated as raw (kind 99). The byte already read is stored as the
                    // first buffered data byte, so the first ReadNextByte returns it before
                    // FillReadBuffer reads more.
                    if  (count < 1 || !PgpHelper.IsOldFormatHeader ((byte) (first[0] & 0xff)))  {
                        if  (count > 0)  {
                            dataBuffer[dataLength++] = (byte) (first[0] & 0xff);
                        }
                        blockKind = 99;
                        return;
                    }
                    }
                catch  (System.IO.IOException ex)  {
                    throw new CodedException (115,  "An I/O exception has occurred: " + CodedException.GetMessage (ex));
                }
                line = new ByteBuffer2 ( );
                // The byte already consumed starts the first line, and ReadLine appends the rest
                // of that line after it.
                line.SetFromStart (first,  1);
            }
            decoded = new ByteBuffer2 ( );
            do  {
                // If the input ends before any data section starts, it is reported as malformed
                // (101) and not as end of data.
                if  (ReadLine (line) < 0)  {
                    throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                }
                ParseLine (line,  decoded);
                line.Reset ( );
                decoded.Reset ( );
            }
            while  (state != 2 && state != 3 && state != 4);
        }
        public  int  Read (byte[] buffer,  int  count)  {
            return ReadBlock (buffer,  count,  false);
        }
        /// <summary>
        /// Returns -1 only when no byte at all is available. Otherwise it copies up to count bytes
        /// and returns the number copied, which is less than count when the section or the input
        /// runs out. cleartextPart selects which section the caller is reading. The caller must
        /// drain the cleartext with true before reading the signature body with false.
        /// </summary>
        public  int  ReadBlock (byte[] buffer,  int  count,  bool  cleartextPart)  {
            // The first byte is fetched separately so that end of data is signalled as -1 and not
            // as a zero count.
            int  total = ReadNextByte (cleartextPart);
            if  (total == -1)  {
                return total;
            }
            buffer[0] = (byte) total;
            total = 1;
            count--;
            {
                int  chunk = 0;
                while  (count > 0)  {
                    if  (readPos >= dataLength)  {
                        FillReadBuffer (cleartextPart);
                        if  (dataLength == 0)  {
                            return total;
                        }
                    }
                    // The chunk is the smaller of the bytes still wanted and the bytes left in
                    // dataBuffer. With count = 10 and 4 bytes buffered, 4 are copied and the loop
                    // refills for the remaining 6.
                    chunk = (count < (dataLength - readPos)) ? count : (dataLength - readPos);
                    PgpHelper.CopyBytes (dataBuffer,  readPos,  buffer,  total,  chunk);
                    count -= chunk;
                    readPos += chunk;
                    total += chunk;
                }
            }
            return total;
        }
        public  int  ReadByte ( )  {
            return ReadNextByte (false);
        }
        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 when a refill yields nothing. The &amp; 0xff
        /// keeps bytes of 128 or more from turning into negative ints.
        /// </summary>
        public  int  ReadNextByte (bool  cleartextPart)  {
            int  value = -1;
            if  (readPos >= dataLength)  {
                FillReadBuffer (cleartextPart);
                if  (dataLength == 0)  {
                    return value;
                }
            }
            value = dataBuffer[readPos++] & 0xff;
            return value;
        }
        /// <summary>
        /// Only the cursors, the pending text and the crc are reset. Kind, headers, hashes and
        /// lineWidth must be set before this call. A signed message starts in state 2 so that the
        /// writes that follow are treated as cleartext until FlushBuffers emits the signature
        /// header.
        /// </summary>
        public  void  BeginWrite (ByteStream  target)  {
            ByteBuffer2  header;
            output = target;
            pending.Reset ( );
            readPos = 0;
            dataLength = 0;
            linePos = 0;
            this.lineLength = 0;
            crc = 11994318;
            if  (blockKind == 99)  {
                return;
            }
            state = (blockKind == 6) ? 2 : 3;
            header = new ByteBuffer2 ( );
            AppendArmorHeader (blockKind,  header,  (blockKind == 6));
            WriteOut (header.GetBuffer ( ),  0,  header.CountBytes ( ));
        }
        /// <summary>
        /// Writes out everything still buffered, the checksum line computed from the running crc,
        /// and the END line. A signed message closes with the signature kind (5), because its BEGIN
        /// line for the signature was already written by FlushBuffers.
        /// </summary>
        public  void  Close (bool  closing)  {
            ByteBuffer2  trailer = new ByteBuffer2 ( );
            ByteBuffer2  checksum = new ByteBuffer2 ( );
            if  (blockKind == 99)  {
                return;
            }
            // Passing false makes FlushBuffers write any unfinished cleartext line, switch a
            // signed message to its signature block, and encode the remaining data bytes.
            FlushBuffers (false);
            // After FlushBuffers, pending holds the last base64 characters that did not fill a
            // whole line of lineWidth. They are written here as a final short line.
            if  (pending.CountBytes ( ) > 0)  {
                pending.AppendString (EmptyArrays.CrLf);
                WriteOut (pending.GetBuffer ( ),  0,  pending.CountBytes ( ));
                pending.Reset ( );
            }
            trailer.AppendString ("=");
            AppendCrc (crc,  checksum);
            trailer.AppendString (checksum.GetText ( ));
            trailer.AppendString (EmptyArrays.CrLf);
            trailer.AppendString (ArmoredStream.EndPrefix);
            trailer.AppendString (GetKindName ((blockKind == 6) ? 5 : blockKind));
            trailer.AppendString (ArmoredStream.Dashes);
            trailer.AppendString (EmptyArrays.CrLf);
            WriteOut (trailer.GetBuffer ( ),  0,  trailer.CountBytes ( ));
            state = 5;
        }
        public  void  WriteBytes (byte[] data,  int  count)  {
            WriteBlock (data,  count,  false);
        }
        /// <summary>
        /// cleartextPart routes bytes to lineBuffer (cleartext of a signed message) and otherwise
        /// to dataBuffer (bytes to be base64-encoded). Each buffer holds 1572864 bytes and is
        /// flushed when full. For 2,000,000 bytes into an empty dataBuffer, the first chunk is
        /// 1572864, then a flush, then the remaining 427136. A full data buffer is 3 × 524288
        /// bytes, so flushing it base64-encodes without padding in mid-stream.
        /// </summary>
        public  void  WriteBlock (byte[] data,  int  count,  bool  cleartextPart)  {
            if  (blockKind == 99)  {
                WriteOut (data,  0,  count);
                return;
            }
            {
                int  offset = 0;
                while  (count > 0)  {
                    int  chunk;
                    // The buffer is flushed only when it is completely full, before copying more.
                    // A partly filled buffer is kept so that later bytes continue the same base64
                    // run.
                    if  (((cleartextPart) ? (this.lineLength) : (dataLength)) >= 1572864)  {
                        FlushBuffers (cleartextPart);
                    }
                    chunk = PgpHelper.MinOf (count,  1572864 - ((cleartextPart) ? (this.lineLength) : (dataLength)));
                    PgpHelper.CopyBytes (data,  offset,  (cleartextPart) ? (lineBuffer) : (dataBuffer),  (cleartextPart) ? (this.lineLength) : (dataLength),  chunk);
                    if  (cleartextPart)  {
                        this.lineLength += chunk;
                    }
                    else  {
                        dataLength += chunk;
                    }
                    offset += chunk;
                    count -= chunk;
                }
            }
        }
        public  void  WriteByte (int  value)  {
            WriteByteCore (value,  false);
        }
        /// <summary>
        /// This is the single-byte form of WriteBlock, with the same routing and the same
        /// full-buffer flush.
        /// </summary>
        public  void  WriteByteCore (int  value,  bool  cleartextPart)  {
            if  (blockKind == 99)  {
                WriteOutByte (value);
                return;
            }
            if  (((cleartextPart) ? (this.lineLength) : (dataLength)) >= 1572864)  {
                FlushBuffers (cleartextPart);
            }
            if  (cleartextPart)  {
                lineBuffer[this.lineLength++] = (byte) value;
            }
            else  {
                dataBuffer[dataLength++] = (byte) value;
            }
        }
        /// <summary>
        /// Pushes buffered data to the output only when dataBuffer is full. Smaller amounts stay
        /// buffered until a later flush or Close, because encoding them now would break the base64
        /// stream. Then the output stream itself is flushed.
        /// </summary>
        public  void  Flush ( )  {
            if  (dataLength >= 1572864)  {
                FlushBuffers (false);
            }
            try  {
                output.Flush ( );
            }
            catch  (System.IO.IOException ex)  {
                ByteBuffer2  message = new ByteBuffer2 ( );
                message.SetText ("An I/O exception has occurred: ");
                message.AppendString (CodedException.GetMessage (ex));
                throw new CodedException (ex,  116,  message.GetText ( ));
            }
        }
        private  void  Reset ( )  {
            headerKeys.Clear ( );
            headerValues.Clear ( );
            payload.Reset ( );
            hashes.Reset ( );
            cleartext.Reset ( );
            blockKind = 0;
            state = 0;
            // A line width of 64 is used for both base64 lines and header wrapping unless
            // SetLineWidth changes it after this reset.
            lineWidth = 64;
            // This flag lets ParseLine put a CRLF only between cleartext lines. It also marks,
            // once cleared, that a block contained cleartext, which ParseLine uses at the END
            // line.
            firstCleartextLine = true;
            wrapHeaders = true;
            pending.Reset ( );
            readPos = 0;
            dataLength = 0;
            linePos = 0;
            this.lineLength = 0;
            crc = 0;
        }
        /// <summary>
        /// Refills dataBuffer for reading. In raw mode it reads at most 101 bytes directly. In
        /// armored mode it gathers section text from whole lines until the buffer is full, the
        /// section changes or the END line is reached. For the body, that text is then
        /// base64-decoded in place and added to the running crc.
        /// </summary>
        private  void  FillReadBuffer (bool  cleartextPart)  {
            readPos = 0;
            dataLength = 0;
            if  (blockKind == 99)  {
                try  {
                    dataLength = input.ReadOrMinusOne (dataBuffer,  0,  101);
                    if  (dataLength < 0)  {
                        dataLength = 0;
                    }
                    ReportProgress (dataLength);
                    }
                catch  (System.IO.IOException ex)  {
                    throw new CodedException (115,  "An I/O exception has occurred: " + CodedException.GetMessage (ex));
                }
                return;
            }
            else if  (input == null)  {
                throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
            }
            else if  (pending.CountBytes ( ) >= 1572864)  {
                // The pending overflow from the previous fill is moved in first. If it is larger
                // than the buffer, only a buffer's worth moves, and the rest stays in pending for
                // the next fill.
                PgpHelper.CopyBytes (pending.GetBuffer ( ),  0,  dataBuffer,  dataLength,  1572864);
                dataLength += 1572864;
                pending.RemoveHead (dataLength);
            }
            else if  (pending.CountBytes ( ) > 0)  {
                PgpHelper.CopyBytes (pending.GetBuffer ( ),  0,  dataBuffer,  dataLength,  pending.CountBytes ( ));
                dataLength += pending.CountBytes ( );
                pending.Reset ( );
            }
            {
                ByteBuffer2  line = new ByteBuffer2 ( );
                ByteBuffer2  decoded = new ByteBuffer2 ( );
                ByteBuffer2  checksum = new ByteBuffer2 ( );
                // The loop stops when the parser enters the section the caller is not reading. A
                // cleartext reader stops when the signature body begins, and a body reader gets
                // nothing while the state is still cleartext.
                while  (state != 5 && dataLength < 1572864)  {
                    if  (state == 3 || state == 2)  {
                        if  (state != ((cleartextPart) ? (2) : (3)))  {
                            break;
                        }
                    }
                    line.Reset ( );
                    decoded.Reset ( );
                    if  (ReadLine (line) < 0)  {
                        // End of input after the END line finishes the read normally. End of input
                        // anywhere else means the armor was cut short.
                        if  (state == 5)  {
                            break;
                        }
                        throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                    }
                    ParseLine (line,  decoded);
                    if  (state == 3 || state == 2)  {
                        int  room = 1572864 - dataLength;
                        // A line that does not fit is split. The bytes that fit go into dataBuffer
                        // and the tail waits in pending, so no section text is lost across fills.
                        if  (decoded.CountBytes ( ) > room)  {
                            pending.SetFromStart (decoded.GetTail (room),  decoded.CountBytes ( ) - room);
                        }
                        else  {
                            room = decoded.CountBytes ( );
                        }
                        PgpHelper.CopyBytes (decoded.GetBuffer ( ),  0,  dataBuffer,  dataLength,  room);
                        dataLength += room;
                    }
                    else if  (state == 4)  {
                        // A checksum line seen during this fill is kept here and compared after
                        // the fill's data has been added to the crc.
                        checksum.AppendBuffer (decoded);
                    }
                }
                // Only body text is base64-decoded. Full fills are 1572864 characters, a multiple
                // of 4, so every full chunk decodes on its own. The crc is updated on the decoded
                // bytes before any checksum comparison, so the comparison covers all data up to
                // the checksum line.
                if  (!cleartextPart && dataLength > 0)  {
                    ByteBuffer2  data = new ByteBuffer2 ( );
                    data.SetFromStart (dataBuffer,  dataLength);
                    data.DecodeBase64 ( );
                    crc = UpdateCrc (data,  crc);
                    PgpHelper.CopyBytes (data.GetBuffer ( ),  0,  dataBuffer,  0,  data.CountBytes ( ));
                    dataLength = data.CountBytes ( );
                }
                if  (checksum.CountBytes ( ) > 0)  {
                    ByteBuffer2  expected = new ByteBuffer2 ( );
                    AppendCrc (crc,  expected);
                    if  (!checksum.TextEquals (expected.GetText ( )))  {
                        throw new CodedException (103,  PgpHelper.GetPgpPacketError (103));
                    }
                }
            }
        }
        /// <summary>
        /// Reads one line from lineBuffer, refilling it from input when it runs out. It returns the
        /// line's length with endings trimmed, including 0 for an empty line. It returns -1 only at
        /// end of input with nothing collected. A last line with no newline is returned untrimmed.
        /// lineLength here counts the input bytes held; the writing path uses the same field for
        /// cleartext.
        /// </summary>
        private  int  ReadLine (ByteBuffer2 line)  {
            int  length = -1;
            for  (;;)  {
                while  (linePos < this.lineLength)  {
                    line.AppendByte (lineBuffer[linePos]);
                    if  (lineBuffer[linePos] == 10)  {
                        break;
                    }
                    linePos++;
                }
                // Stopping before the end of the buffered bytes means a "\n" was found. Stepping
                // past it makes the next call start on the following line.
                if  (linePos < this.lineLength)  {
                    linePos++;
                    PgpHelper.TrimLineEndings (line);
                    length = line.CountBytes ( );
                }
                else  {
                    linePos = 0;
                    this.lineLength = 1572864;
                    try  {
                        this.lineLength = input.ReadOrMinusOne (lineBuffer,  0,  this.lineLength);
                        ReportProgress (this.lineLength);
                        }
                    catch  (System.IO.IOException ex)  {
                        throw new CodedException (115,  "An I/O exception has occurred: " + CodedException.GetMessage (ex));
                    }
                    // New bytes arrived, so collection of the same line continues in the refilled
                    // buffer.
                    if  (this.lineLength > 0)  {
                        continue;
                    }
                    if  (line.CountBytes ( ) > 0)  {
                        length = line.CountBytes ( );
                    }
                }
                return length;
            }
        }
        /// <summary>
        /// Advances the state machine by one line and writes any section bytes into decoded. Lines
        /// are trimmed in every state except cleartext, where leading and trailing spaces are part
        /// of the signed text.
        /// </summary>
        private  void  ParseLine (ByteBuffer2  line,  ByteBuffer2  decoded)  {
            if  (state != 2)  {
                line.Trim ( );
            }
            {
                int   current = state;
                if (current == 0)
                {
                    // Blank lines before the BEGIN line are skipped. Anything else must start with
                    // the BEGIN prefix. The kind is the first of kinds 0 to 6 whose name starts
                    // the rest of the line, and no match throws 102.
                    if  (line.CountBytes ( ) > 0)  {
                        if  (!line.StartsWith (ArmoredStream.BeginPrefix))  {
                            throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                        }
                        line.RemoveHead (PgpHelper.GetStringLength (ArmoredStream.BeginPrefix));
                        blockKind = 0;
                        while  (blockKind < 7)  {
                            if  (line.StartsWith (ArmoredStream.GetKindName (blockKind)))  {
                                if  (blockKind != 3 && blockKind != 4)  {
                                    break;
                                }
                                // IndexOf returns the position of "/", so any match after the start
                                // gives kind 3.
                                blockKind = (line.IndexOf ("/") > 0) ? (3) : (4);
                                break;
                            }
                            blockKind++;
                        }
                        if  (blockKind >= 7)  {
                            throw new CodedException (102,  PgpHelper.GetPgpPacketError (102));
                        }
                        state = 1;
                        return;
                    }
                }
                else if  (current == 1)
                {
                    // A blank line ends the headers. A signed message continues with cleartext (2)
                    // and every other kind with the base64 body (3).
                    if  (line.CountBytes ( ) <= 0)  {
                        state = (blockKind == 6) ? 2 : 3;
                        return;
                    }
                    else  {
                        int  separator = line.IndexOf (ArmoredStream.HeaderSeparator);
                        ByteBuffer2  key,  value;
                        if  (separator < 0)  {
                            throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                        }
                        key = new ByteBuffer2 ( );
                        value = new ByteBuffer2 ( );
                        key.SetText (line.GetText ( ),  separator);
                        // The value starts two characters past the separator, skipping ": ".
                        value.SetText (line.GetTextFrom (separator + 2));
                        // A signed message's header section may contain only Hash lines, and their
                        // values are joined with commas. For "Hash: A" followed by "Hash: B",
                        // hashes becomes "A,B".
                        if  (blockKind == 6)  {
                            if  (!key.TextEquals (ArmoredStream.HashHeader))  {
                                throw new CodedException (104,  PgpHelper.GetPgpPacketError (104));
                            }
                            if  (hashes.CountBytes ( ) > 0)  {
                                hashes.AppendString (",");
                            }
                            hashes.AppendString (value.GetText ( ));
                        }
                        else  {
                            int  index = IndexOfHeaderKey (key.GetText ( ));
                            // A repeated key has its value appended with no separator. This puts
                            // back together the continuation lines that AppendArmorHeader writes
                            // when it wraps a long value under the same key.
                            if  (index >= 0)  {
                                ByteBuffer2  joined = new ByteBuffer2 ( );
                                joined.SetText (GetHeaderValue (index));
                                joined.AppendString (value.GetText ( ));
                                value.SetText (joined.GetText ( ));
                            }
                            else  {
                                index = HeaderCount ( );
                                ResizeHeaders (index + 1);
                            }
                            SetHeaderKey (index,  key.GetText ( ));
                            SetHeaderValue (index,  value.GetText ( ));
                        }
                    }
                    return;
                }
                else if  (current == 2)
                {
                    if  (blockKind != 6)  {
                        throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                    }
                    // The signature's BEGIN line ends the cleartext. The block kind switches to 5
                    // and its own header lines follow (state 1).
                    if  (line.StartsWith (ArmoredStream.BeginPrefix))  {
                        line.RemoveHead (PgpHelper.GetStringLength (ArmoredStream.BeginPrefix));
                        if  (!line.StartsWith (ArmoredStream.GetKindName (5)))  {
                            throw new CodedException (104,  PgpHelper.GetPgpPacketError (104));
                        }
                        blockKind = 5;
                        state = 1;
                        return;
                    }
                    else  {
                        // A leading "- " escape is removed, so a cleartext line that starts with a
                        // dash is restored to its original text.
                        if  (line.StartsWith (ArmoredStream.DashEscape))  {
                            line.RemoveHead (PgpHelper.GetStringLength (ArmoredStream.DashEscape));
                        }
                        if  (firstCleartextLine)  {
                            firstCleartextLine = false;
                        }
                        else  {
                            decoded.AppendString (EmptyArrays.CrLf);
                        }
                        decoded.SetFromStart (line.GetBuffer ( ),  line.CountBytes ( ));
                    }
                    return;
                }
                else if  (current == 3)
                {
                    // A line of exactly "=" plus four characters is the checksum, and only those
                    // four characters are passed on. Longer lines starting with "=" stay body
                    // text.
                    if  (line.StartsWith (ArmoredStream.ChecksumPrefix) && line.CountBytes ( ) == 5)  {
                        decoded.SetFromStart (line.GetTail (1),  4);
                        state = 4;
                    }
                    else if  (line.StartsWith (ArmoredStream.EndPrefix))  {
                        state = 4;
                        ParseLine (line,  decoded);
                    }
                    else  {
                        decoded.SetFromStart (line.GetBuffer ( ),  line.CountBytes ( ));
                    }
                    return;
                }
                else if  (current == 4)
                {
                    // Blank lines between the checksum and END are ignored. The END line must name
                    // the same kind as the current block.
                    if  (line.CountBytes ( ) > 0)  {
                        if  (!line.StartsWith (ArmoredStream.EndPrefix))  {
                            throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                        }
                        line.RemoveHead (PgpHelper.GetStringLength (ArmoredStream.EndPrefix));
                        if  (!line.StartsWith (ArmoredStream.GetKindName (blockKind)))  {
                            throw new CodedException (101,  PgpHelper.GetPgpPacketError (101));
                        }
                        state = 5;
                        // A block that contained cleartext is reported as a signed message (6)
                        // again, although its last section was parsed as kind 5.
                        if  (!firstCleartextLine)  {
                            blockKind = 6;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the BEGIN line and the header section, ending with the blank line that separates
        /// headers from the data. signedHeader writes only the collected Hash line. Otherwise every
        /// header is written, wrapped to lineWidth by repeating the key on each continuation line.
        /// </summary>
        private  void  AppendArmorHeader (int  kind,  ByteBuffer2  target,  bool  signedHeader)  {
            target.AppendString (ArmoredStream.BeginPrefix);
            target.AppendString (GetKindName (kind));
            target.AppendString (ArmoredStream.Dashes);
            target.AppendString (EmptyArrays.CrLf);
            if  (signedHeader)  {
                if  (hashes.CountBytes ( ) > 0)  {
                    target.AppendString (ArmoredStream.HashHeader);
                    target.AppendString (ArmoredStream.HeaderSeparator);
                    target.AppendString (hashes.GetText ( ));
                    if  (target.CharAt (target.CountBytes ( ) - 1) != '\n')  {
                        target.AppendString (EmptyArrays.CrLf);
                    }
                }
            }
            else  {
                for  (int  index = 0; index < HeaderCount ( ); index++)  {
                    ByteBuffer2  key = new ByteBuffer2 ( );
                    ByteBuffer2  value = new ByteBuffer2 ( );
                    key.SetText (GetHeaderKey (index));
                    value.SetText (GetHeaderValue (index));
                    // For key "Comment" (7 characters), a separator of 2 and a width of 64, each
                    // wrapped line carries 55 value characters. A 120-character value is written
                    // as 55, 55 and a final 10.
                    while  (wrapHeaders && (value.CountBytes ( ) + key.CountBytes ( ) + PgpHelper.GetStringLength (ArmoredStream.HeaderSeparator) > lineWidth))  {
                        target.AppendString (key.GetText ( ));
                        target.AppendString (ArmoredStream.HeaderSeparator);
                        target.AppendText (value.GetText ( ),  lineWidth - key.CountBytes ( ) - PgpHelper.GetStringLength (ArmoredStream.HeaderSeparator));
                        if  (target.CharAt (target.CountBytes ( ) - 1) != '\n')  {
                            target.AppendString (EmptyArrays.CrLf);
                        }
                        value.RemoveHead (lineWidth - key.CountBytes ( ) - PgpHelper.GetStringLength (ArmoredStream.HeaderSeparator));
                    }
                    target.AppendString (key.GetText ( ));
                    target.AppendString (ArmoredStream.HeaderSeparator);
                    target.AppendString (value.GetText ( ));
                    if  (target.CharAt (target.CountBytes ( ) - 1) != '\n')  {
                        target.AppendString (EmptyArrays.CrLf);
                    }
                }
            }
            target.AppendString (EmptyArrays.CrLf);
        }
        private  void  WriteOut (byte[] data,  int  offset,  int  count)  {
            try  {
                output.Write (data,  offset,  count);
                }
            catch  (System.IO.IOException ex)  {
                ByteBuffer2  message = new ByteBuffer2 ( );
                message.SetText ("An I/O exception has occurred: ");
                message.AppendString (CodedException.GetMessage (ex));
                throw new CodedException (ex,  116,  message.GetText ( ));
            }
        }
        private  void  WriteOutByte (int  value)  {
            try  {
                output.WriteByte (value);
                }
            catch  (System.IO.IOException ex)  {
                ByteBuffer2  message = new ByteBuffer2 ( );
                message.SetText ("An I/O exception has occurred: ");
                message.AppendString (CodedException.GetMessage (ex));
                throw new CodedException (ex,  116,  message.GetText ( ));
            }
        }
        /// <summary>
        /// Writes what the write buffers hold. Complete cleartext lines are dash-escaped and
        /// written. An unfinished cleartext line is kept in pending while cleartext is still being
        /// written, or written as a final line when it is not. The data bytes are then
        /// base64-encoded into lines of lineWidth.
        /// </summary>
        private  void  FlushBuffers (bool  cleartextPart)  {
            ByteBuffer2  line;
            int  index;
            if  (this.lineLength > 0)  {
                line = new ByteBuffer2 ( );
                // pending may hold the start of a cleartext line from an earlier flush, so it is
                // put in front of the new bytes.
                line.AppendBuffer (pending);
                pending.Reset ( );
                for  (index = 0; index < this.lineLength; index++)  {
                    line.AppendByte (lineBuffer[index]);
                    if  (lineBuffer[index] == 10)  {
                        EscapeLine (line);
                        WriteOut (line.GetBuffer ( ),  0,  line.CountBytes ( ));
                        line.Reset ( );
                    }
                }
                this.lineLength = 0;
                if  (line.CountBytes ( ) > 0)  {
                    if  (cleartextPart)  {
                        pending.AppendBuffer (line);
                    }
                    else  {
                        EscapeLine (line);
                        WriteOut (line.GetBuffer ( ),  0,  line.CountBytes ( ));
                    }
                }
                else if  (!cleartextPart)  {
                    WriteOut (EmptyArrays.CrLfBytes,  0,  2);
                }
            }
            // The first flush of data in a signed message writes the signature block's BEGIN line
            // and headers, and moves the state to 3 so this happens only once.
            if  (!cleartextPart && state == 2)  {
                ByteBuffer2  header = new ByteBuffer2 ( );
                AppendArmorHeader (5,  header,  false);
                WriteOut (header.GetBuffer ( ),  0,  header.CountBytes ( ));
                state = 3;
            }
            if  (dataLength > 0)  {
                // The crc covers the raw bytes before encoding, matching what the reader adds
                // after decoding.
                crc = UpdateCrc (dataBuffer,  dataLength,  crc);
                pending.Append (StringUtil2.EncodeBase64 (dataBuffer,  0,  dataLength,  false));
                dataLength = 0;
                {
                    int  offset = 0;
                    int  remaining = pending.CountBytes ( );
                    byte[] encoded = pending.GetBuffer ( );
                    // Only whole lines of lineWidth characters are written. For 100 encoded
                    // characters at width 64, one line goes out and 36 stay in pending for the
                    // next flush or Close.
                    for  (; remaining >= lineWidth; remaining -= lineWidth)  {
                        WriteOut (encoded,  offset,  lineWidth);
                        WriteOut (EmptyArrays.CrLfBytes,  0,  2);
                        offset += lineWidth;
                    }
                    pending.RemoveHead (offset);
                }
            }
        }
        /// <summary>
        /// Normalises a line to end in exactly one CRLF. A line starting with "-" is prefixed with
        /// "- " so it cannot be mistaken for an armor marker; ParseLine removes that prefix again.
        /// </summary>
        private  void  EscapeLine (ByteBuffer2 line)  {
            PgpHelper.TrimLineEndings (line);
            if  (line.StartsWith (ArmoredStream.Dash))  {
                ByteBuffer2  escaped = new ByteBuffer2 ( );
                escaped.SetText (ArmoredStream.DashEscape);
                escaped.AppendString (line.GetText ( ));
                line.SetText (escaped.GetText ( ));
            }
            line.AppendString (EmptyArrays.CrLf);
        }
        private  void  ReportProgress (long  count)  {
            if  (observer != null)  {
                observer.oK (count);
            }
        }
        /// <summary>
        /// Kinds 3 and 4 share the same name, and any unknown kind, including 99, gives an empty
        /// name.
        /// </summary>
        private  static  string  GetKindName (int  kind)  {
            switch  (kind)  {
            case 0:
                return "PGP MESSAGE";
            case 1:
                return "PGP PUBLIC KEY BLOCK";
            case 2:
                return "PGP PRIVATE KEY BLOCK";
            case 3:
            case 4:
                return "PGP MESSAGE, PART ";
            case 5:
                return "PGP SIGNATURE";
            case 6:
                return "PGP SIGNED MESSAGE";
            default:
                return "";
            }
        }
        private  static  int  UpdateCrc (ByteBuffer2  data,  int  seed)  {
            return UpdateCrc (data.GetBuffer ( ),  data.CountBytes ( ),  seed);
        }
        /// <summary>
        /// This table-driven checksum takes its index from bits 16 to 23 of the running value, so
        /// higher bits that build up through the shifts do not affect the result. AppendCrc then
        /// keeps only the low 24 bits. A length of zero or less returns the seed unchanged.
        /// </summary>
        private  static  int  UpdateCrc (byte[]  data,  int  length,  int  seed)  {
            int  value = seed,  index = 0;
            if  (length <= 0)  {
                return value;
            }
            while  (index < length)  {
                value = (value << 8) ^ PgpHelper.CrcTable[((value >> 16) ^ data[index++]) & 0xff];
            }
            return value;
        }
        /// <summary>
        /// The 24-bit value is written as 3 bytes and base64-encoded, which gives the 4 characters
        /// that follow "=" on the checksum line. The target is cleared first, so it holds only the
        /// checksum.
        /// </summary>
        private  static  void  AppendCrc (int  value,  ByteBuffer2  target)  {
            value &= 0xffffff;
            ByteBuffer2  bytes = new ByteBuffer2 ( );
            PgpHelper.AppendLongBytes (bytes,  value,  3);
            target.Reset ( );
            target.AppendBase64 (bytes.GetBuffer ( ),  3);
        }
        /// <summary>
        /// Computes the checksum of a whole buffer at once, starting from the same seed that the
        /// streaming paths set in crc.
        /// </summary>
        private  static  void  AppendChecksum (ByteBuffer2  data,  ByteBuffer2  target)  {
            AppendCrc (UpdateCrc (data,  11994318),  target);
        }
        /// <summary>
        /// A one-call helper that formats a complete armored block of the given kind from raw
        /// bytes. The block includes the Version header when a banner is set.
        /// </summary>
        public  static  void  Armor (ByteBuffer2  target,  byte[]  data,  int  length,  int  kind)  {
            ArmoredStream  stream = new ArmoredStream ( );
            stream.AppendPayload (data,  length);
            stream.SetBlockKind (kind);
            stream.FormatArmor (target);
        }
        private  const  string  Dash = "-";
        private  const  string  Dashes = "-----";
        private const string BeginPrefix = "-----BEGIN ";
        private const string EndPrefix = "-----END ";
        private const string HeaderSeparator = ": ";
        private const string ChecksumPrefix = "=";
        private const string DashEscape = "- ";
        private const string HashHeader = "Hash";
        /// <summary>
        /// The kind and state values here mirror the numeric literals that the methods compare
        /// against directly.
        /// </summary>
        public const int MessageKind = 0;
        public const int PublicKeyKind = 1;
        public const int PrivateKeyKind = 2;
        public const int PartKind = 3;
        public const int SecondPartKind = 4;
        public const int SignatureKind = 5;
        public const int SignedMessageKind = 6;
        private const int StateBegin = 0;
        private const int StateHeaders = 1;
        private const int StateCleartext = 2;
        private const int StateBody = 3;
        private const int StateChecksum = 4;
        private const int StateEnd = 5;
        public const int KindCount = 7;
        public const int RawKind = 99;
        private int blockKind;
        private int state;
        private int lineWidth;
        private  bool  firstCleartextLine;
        private  bool  wrapHeaders;
        private StringList  headerKeys = new StringList ( );
        private StringList  headerValues = new StringList ( );
        private ByteBuffer2  payload = new ByteBuffer2 ( );
        private ByteBuffer2  hashes = new ByteBuffer2 ( );
        private ByteBuffer2  cleartext = new ByteBuffer2 ( );
        /// <summary>
        /// readPos and dataLength describe the data in dataBuffer: the read position and the bytes
        /// held when reading, or the bytes waiting to be encoded when writing.
        /// </summary>
        private int  readPos;
        private int  dataLength;
        /// <summary>
        /// linePos and lineLength describe lineBuffer: the scan position and the input bytes held
        /// when reading, or the buffered cleartext bytes when writing.
        /// </summary>
        private int  linePos;
        private int  lineLength;
        private int  crc;
        private byte[]  dataBuffer = new byte[1572864];
        /// <summary>
        /// When reading, pending holds section text that did not fit in dataBuffer. When writing,
        /// it holds an unfinished cleartext line or base64 characters short of a full line.
        /// </summary>
        private ByteBuffer2  pending = new ByteBuffer2 ( );
        private byte[]  lineBuffer = new byte[1572864];
        private ByteStream  input;
        private ByteStream  output;
        private IPgpObserver  observer;
    }
}
