/*
 * Buffers bytes written to it and passes each full or flushed block both, unchanged, to an
 * optional next stream and, after optional decoding, to a destination. The constructor parses the
 * part's header text to pick a decoder, content type and file name, then picks the destination: a
 * caller's target, a newly created file with a unique name under a folder, or an in-memory buffer.
 * WriteByte and Write fill State.data, FlushBuffer empties it, and CloseStream must be called last
 * so the final block is written and in-memory output is copied into Contents. A handler is told
 * the chosen name and flags before any data arrives; if it rejects them, the file is removed.
 */
using System;
using System.IO;

namespace DataAccess
{
    internal sealed class SmimeDecryptStream : ByteStream
    {
        /// <summary>
        /// Receives the decoded bytes; stays null until the constructor picks the target, the file
        /// or the memory buffer.
        /// </summary>
        private ByteStream Destination;
        /// <summary>
        /// Number of valid bytes at the start of State.data; reset to zero by each FlushBuffer.
        /// </summary>
        private int BufferCount;
        private string ContentType;
        /// <summary>
        /// Set only when a file is created, so the cleanup path deletes only a file this stream
        /// made.
        /// </summary>
        private string FilePath;
        private string FileName;
        /// <summary>
        /// Empty until CloseStream, which fills it only when Destination is the memory buffer.
        /// </summary>
        private byte[] Contents;
        private MessageCodec.ReaderState State;

        public SmimeDecryptStream(string folder, string headers, bool allowAlternateDecoding, ByteStream next, ByteStream target, nsoftware.core.ISmimeEvents receiver, string extraHeaders, int mode)
        {
            State = new MessageCodec.ReaderState();
            State.header = null;
            Destination = null;
            BufferCount = 0;
            State.data = new byte[65536];				//set the buffer size to 64KB
            ContentType = ResponseParser.DecodeStringAlternate(3, 333513041, 'P');
            FilePath = ResponseParser.DecodeStringAlternate(8, 333513050, 'É');
            FileName = ResponseParser.DecodeStringAlternate(7, 333513045, 'N');
            State.options = null;
            State.metadata = null;
            Contents = new byte[0];
            // The next stream gets the raw, undecoded bytes, while Destination gets the decoded
            // ones.
            State.header = next;

            ItemList headerList = new ItemList();
            QueryParser3.Parse(headerList, headers);
            // The lowercased header value picks the decoder: the first match wins, and the second
            // decoder is used only when allowAlternateDecoding is true, so at most one of options
            // and metadata is set.
            string encoding = StringConverter2.ToLowerOrFullPath<string>(QueryParser3.FindValue(headerList, ResponseParser.DecodeStringFromTable(0, 851906642, '/')), '͜', '͆');
            if (SmpSessionTable.KeysEqual<string, string>(encoding, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxExprTreeFunction_NC), 7, 1094141028), 's', '\u001D'))
            {
                State.options = new Base64Decoder2();
            }
            else if (allowAlternateDecoding && SmpSessionTable.KeysEqual<string, string>(encoding, DaemonDataSourceFactory.ResolveName('\u009F', 0, 1485166029, typeof(Community.CsharpSqlite.Sqlite3.dxDlSym)), '˝', 'ʳ'))
            {
                State.metadata = new Base64Decoder();
            }

            ContentType = StringConverter2.ToLowerOrFullPath<string>(QueryParser3.FindValue(headerList, ResponseParser.DecodeStringFromTable(8, 851952675, 'k')), 'ύ', 'ϗ');
            bool nameMissing = false;
            bool nameChanged = false;
            bool fileRenamed = false;

            // The name is first read from one header parameter; the fallbacks below run only while
            // it is still empty.
            string name = GetFileName(QueryParser3.FindValue(headerList, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 3, 675278910)));
            nameMissing = StringDecoder.IsNullOrEmpty(name);
            // Mode 2 or -1 enables this header-based fallback; mode 1 or -1 enables the
            // extraHeaders fallback below, so -1 tries both in turn. An exception leaves name and
            // nameMissing as they were.
            if (nameMissing && (mode == 2 || mode == -1))
            {
                try
                {
                    name = GetFileName(QueryParser3.FindValue(headerList, ResponseParser.DecodeStringFromTable(1, 851952682, 'ú')));
                    if (StringDecoder.IsNullOrEmpty(name))
                    {
                        name = GetParameter(QueryParser3.FindValue(headerList, ResponseParser.DecodeStringFromTable(5, 851952686, 'ì')), ResponseParser.DecodeStringFromTable(5, 851954567, 'ú'));
                    }
                    nameMissing = StringDecoder.IsNullOrEmpty(name);
                }
                catch (Exception)
                {
                }
            }

            if (nameMissing && !StringDecoder.IsNullOrEmpty(extraHeaders) && (mode == 1 || mode == -1))
            {
                try
                {
                    ItemList extraList = new ItemList();
                    QueryParser3.Parse(extraList, extraHeaders);
                    name = GetFileName(QueryParser3.FindValue(extraList, nsoftware.IPWorks.ECertMgr.Ⴍ(4, 6, 675278907)));
                    if (StringDecoder.IsNullOrEmpty(name))
                    {
                        name = GetParameter(QueryParser3.FindValue(extraList, ResponseParser.DecodeStringFromTable(6, 851952685, 'µ')), ResponseParser.DecodeStringFromTable(6, 851954564, '¥'));
                    }
                    nameMissing = StringDecoder.IsNullOrEmpty(name);
                }
                catch (Exception)
                {
                }
            }

            // nameChanged is computed only for a name that was found, by comparing it before and
            // after sanitizing.
            string originalName = name;
            name = SanitizeFileName(name);
            if (!nameMissing)
            {
                nameChanged = !SmpSessionTable.KeysEqual<string, string>(originalName, name, '\'', 'I');
            }

            // The folder is created only when the computed value is positive; otherwise no
            // directory work is done.
            if (execmodel.ExistsExecutor.ParseOrLength<string>(folder, 'ͫ', '͟') > 0)
            {
                FileLocator directory = new FileLocator(folder);
                directory.TryEnsureDirectory();
            }

            string extension = ResponseParser.DecodeStringAlternate(5, 333513047, '>');
            string basePath = ResponseParser.DecodeStringAlternate(8, 333513050, 'Ç');
            // Content-type checks run in order and the first match sets the extension; the last
            // branch is the default.
            if (IndexEncoder.IndexOfSequence<string, string>(ContentType, ResponseParser.DecodeStringFromTable(1, 851905671, 'ü'), 241, 238) > -1)
            {
                extension = StringResolver.DecodeString(15L, null, 994114593, 6);
            }
            else if (IndexEncoder.IndexOfSequence<string, string>(ContentType, MelmeTro.core.ConnectionOption.DecodeString(mode, 1116076822, 5), 528, 527) > -1)
            {
                extension = ResponseParser.DecodeStringFromTable(8, 851905684, '\u0001');
            }
            else if (IndexEncoder.IndexOfSequence<string, string>(ContentType, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0083', 278958194), 836, 859) > -1)
            {
                extension = StringResolver.DecodeString(14L, null, 994172639, 2);
            }
            else
            {
                extension = StringResolver.DecodeString(2L, null, 994114649, 7);
            }

            // A name that is present splits at the found position: the text before it becomes the
            // base under folder, and the text from that position on replaces the content-type
            // extension. Without that position the whole name is the base with a fixed extension.
            if (name != null && !SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(4, 333513046, '\u0082'), 'ə', 'ȷ'))
            {
                int index = IndexEncoder.IndexOfSequence<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(LongDataHandler), 1, 1094158639), 491, 500);
                if (index != -1)
                {
                    basePath = KeyEncoding.CombinePath<string, string>(folder, StringDecoder.Substring(name, 0, index), 86, 51);
                    extension = StringDecoder.SubstringFrom(name, index);
                }
                else
                {
                    basePath = KeyEncoding.CombinePath<string, string>(folder, name, 744, 653);
                    extension = ResponseParser.DecodeStringAlternate(7, 333513045, 'ø');
                }
            }
            else
            {
                // Without a usable name, the base name comes from a formatted value under folder.
                basePath = KeyEncoding.CombinePath<string, string>(folder, DateValue.FormatValue(ReturnValueCommand.DecodeTableEntry(1079314242, 21, 3, 0L)), 691, 726);
            }

            FileName = name;
            // For this content type the name and folder are replaced and receiver and target
            // cleared, so no event fires and the replaced folder alone decides the destination.
            if (IndexEncoder.IndexOfSequence<string, string>(StringConverter2.ToLowerOrFullPath<string>(ContentType, 'ß', 'Å'), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.IESFTPServerEvents), 0, 1094149524), 874, 885) > -1)
            {
                FileName = ResponseParser.DecodeStringAlternate(0, 333513042, 'P');
                folder = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0017');
                receiver = null;
                target = null;
            }

            // A caller-supplied target takes precedence over a file. Without a target or a folder,
            // the content goes to an in-memory buffer that CloseStream copies into Contents.
            if (target != null)
            {
                Destination = target;
            }
            else if (!SmpSessionTable.KeysEqual<string, string>(folder, ResponseParser.DecodeStringAlternate(6, 333513044, 'n'), '\u008E', 'à'))
            {
                try
                {
                    FilePath = CreateUniqueFile(basePath, extension);
                    Destination = new FileInputStream(FilePath);
                    // fileRenamed is true when CreateUniqueFile had to fall back to a numbered
                    // path instead of base plus extension.
                    fileRenamed = !SmpSessionTable.KeysEqual<string, string>(FilePath, QueryPreparationStatement.ConcatenateValues<string, string>(basePath, extension, 392, 414), 'Ό', 'Ϣ');
                }
                catch (Exception ex)
                {
                    // Any failure while creating or opening the file surfaces as AppException code
                    // 304.
                    throw new AppException(304, AppException.GetMessage(ex));
                }
            }
            else
            {
                Destination = new MemoryBuffer();
            }

            try
            {
                // Only receivers implementing ISmimeAllEvents get the name, content type and the
                // three flags.
                if (receiver != null && (receiver is nsoftware.core.ISmimeAllEvents))
                {
                    ((nsoftware.core.ISmimeAllEvents)receiver).FireEDIDataInfoInner(FileName, ContentType, nameMissing, nameChanged, fileRenamed);
                }
            }
            catch (AppException ex)
            {
                // When the handler raises AppException, the destination is closed and a file this
                // constructor created is deleted before the exception is rethrown; close and
                // delete failures are ignored so the original error reaches the caller.
                try
                {
                    Destination.CloseStream();
                }
                catch (System.IO.IOException)
                {
                }

                try
                {
                    if (!StringDecoder.IsNullOrEmpty(FilePath))
                    {
                        FileLocator file = new FileLocator(FilePath);
                        if (file.HasFile())
                        {
                            file.TryDelete();
                        }
                    }
                }
                catch (Exception)
                {
                }
                throw ex;
            }
        }

        /// <summary>
        /// Write a single unsigned byte to the buffer
        /// </summary>
        public override void WriteByte(int b)
        {
            // Flushing happens before storing, so a full buffer never loses a byte: after 65536
            // bytes the next call flushes and stores at index 0.
            if (!(BufferCount < State.data.Length))
            {
                this.FlushBuffer();
            }

            State.data[BufferCount++] = (byte)b;
        }

        /// <summary>
        /// Write a buffer of bytes to the stream
        /// </summary>
        public override void Write(byte[] buffer)
        {
            this.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Write method override
        /// </summary>
        /// <param name="buffer" type="byte[]">buffer</param>
        /// <param name="offset" type="int">offset</param>
        /// <param name="count" type="int">count</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Bytes are only copied into the buffer; they reach the other streams when it fills or
            // on Flush and CloseStream.
            int written = 0;
            while (written < count)
            {
                // Checking at the top of each pass empties a full buffer before the next copy.
                if (!(BufferCount < State.data.Length))
                {
                    this.FlushBuffer();
                }

                // copy as many bytes as possible - because of buffer size limit
                int n = TableBuilder.ComputeSlot(State.data.Length - BufferCount, count - written, 405, 'Ǵ');
                TimeHelper.CopyBlock(buffer, offset, State.data, BufferCount, n);
                // update indexes
                BufferCount += n;
                offset += n;
                written += n;
            }
        }

        // Writes the buffered bytes to the next stream and, decoded if needed, to the destination
        private void FlushBuffer()
        {
            // Every block goes to the next stream first, then to Destination.
            if (State.header != null)
            {
                State.header.Write(State.data, 0, BufferCount);
            }

            // options takes priority over metadata; with neither set the block is written as is.
            if (State.options != null)
            {
                Destination.Write(State.options.Decode(State.data, 0, BufferCount));
            }
            else if (State.metadata != null)
            {
                Destination.Write(State.metadata.Decode(State.data, 0, BufferCount));
            }
            else
            {
                Destination.Write(State.data, 0, BufferCount);
            }

            BufferCount = 0;
        }

        /// <summary>
        /// Flush the buffer to the next stream and the destination
        /// </summary>
        public override void Flush()
        {
            // The buffered block is pushed out before the next stream and Destination are flushed,
            // so both see every byte.
            this.FlushBuffer();
            if (State.header != null)
            {
                State.header.Flush();
            }
            Destination.Flush();
        }

        /// <summary>
        /// Clean up the stream
        /// </summary>
        public override void CloseStream()
        {
            // Flush errors are ignored so both streams still get closed.
            try
            {
                this.Flush();
            }
            catch (Exception)
            {
            }

            // The memory buffer is read before it is closed, keeping its bytes in Contents.
            if (Destination is MemoryBuffer)
            {
                Contents = ((MemoryBuffer)Destination).ToArray();
            }

            if (State.header != null)
            {
                State.header.CloseStream();
            }
            Destination.CloseStream();
        }

        private string GetFileName(string header)
        {
            return this.GetParameter(header, DaemonDataSourceFactory.ResolveName('g', 3, 1485135765, typeof(MelmeTro.core.SqlNormalization)));
        }

        /// <summary>
        /// Text after the found position is parsed into segments and searched for the named
        /// parameter; a position of 0 or -1 leaves the header whole.
        /// </summary>
        private string GetParameter(string header, string name)
        {
            int index = IndexEncoder.IndexOfSequence<string, string>(header, ReturnValueCommand.DecodeTableEntry(1079453875, 13, 2, 13L), 895, 864);
            if (index > 0)
            {
                header = StringDecoder.SubstringFrom(header, index + 1);
            }
            object segments = NameValueEntry.ParseSegments(header);
            return NameValueEntry.LookupValue(segments as ItemList, name);
        }

        private string CreateUniqueFile(string basePath, string extension)
        {
            // The plain base plus extension is tried first; an existing file or a failed create
            // moves to numbered candidates.
            string path = QueryPreparationStatement.ConcatenateValues<string, string>(basePath, extension, 882, 868);
            FileLocator file = new FileLocator(path);
            if (file.HasFile() || !file.TryCreateNew())
            {
                int index = 1;
                // Each candidate joins basePath, a fixed separator, the counter and the extension;
                // the first one that does not exist and is created wins. After 1000 failed tries
                // the loop ends and the last candidate path is returned.
                while (index <= 1000)
                {
                    object[] parts = new object[4];
                    parts[0] = basePath;
                    parts[1] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultSetExporter2), 1, 1094149453);
                    parts[2] = index;
                    parts[3] = extension;
                    path = ArrayJoiner.JoinValues(parts, 'Ƹ', 'ǒ');
                    file = new FileLocator(path);
                    if (!file.HasFile() && file.TryCreateNew())
                    {
                        break;
                    }
                    index++;
                }
            }
            return path;
        }

        private string SanitizeFileName(string name)
        {
            ByteBuffer6 builder = new ByteBuffer6();
            builder.AppendText(name);
            // The later of the last backslash and the last slash decides where to cut: for
            // a\b/c.txt the slash is at 3, so Remove gets 4.
            int backslash = builder.LastIndexOf('\\');
            int slash = builder.LastIndexOf('/');
            int separator = backslash > slash ? backslash : slash;
            if (separator >= 0)
            {
                builder.Remove(separator + 1);
            }

            // Seven fixed token replacements run in order, so later ones see the output of earlier
            // ones.
            builder.ReplaceToken(ReturnValueCommand.DecodeTableEntry(1079453043, 23, 8, 14L), ResponseParser.DecodeStringAlternate(7, 333513045, 'w'));
            builder.ReplaceToken(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 4, 675264709), ResponseParser.DecodeStringAlternate(3, 333513041, '\u009A'));
            builder.ReplaceToken(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.STRTODATE), 2, 1094168025), ResponseParser.DecodeStringAlternate(4, 333513046, '\u0007'));
            builder.ReplaceToken(ResponseParser.DecodeStringFromTable(3, 851956693, '\u0002'), ResponseParser.DecodeStringAlternate(3, 333513041, 's'));
            builder.ReplaceToken(ResponseParser.DecodeStringFromTable(8, 851956672, '§'), ResponseParser.DecodeStringAlternate(8, 333513050, '\u0097'));
            builder.ReplaceToken(ResponseParser.DecodeStringFromTable(6, 851951764, 'r'), ResponseParser.DecodeStringAlternate(8, 333513050, '\u0016'));
            builder.ReplaceToken(StringResolver.DecodeString(13L, null, 994163254, 0), ResponseParser.DecodeStringAlternate(4, 333513046, '\u00AD'));
            return builder.GetText() as string;
        }

        static SmimeDecryptStream()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
