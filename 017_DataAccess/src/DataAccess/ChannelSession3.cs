/*
 * Signs, verifies or only decodes a message made of a header, a payload and a signature, moving
 * bytes from an input source to an output sink. FlushAll, ProcessAll and Finish each run the same
 * cycle: OpenStreams picks or creates the reader and writer, the input is copied into the header's
 * stores, the message is signed, verified or just parsed, and CloseStreams releases only the
 * streams this object owns. The state field carries the header, the payload and signature buffers,
 * queued parameters and the ownership flags between those steps. ReadValue exposes the settings as
 * named text values, and parsed header parameters, signer details and errors go to an optional
 * event sink.
 */
using System.IO;
using nsoftware.core;

namespace DataAccess
{
    internal sealed class ChannelSession3 : DataChannelBase
    {
        #region Private Fields
        /// <summary>
        /// Source bytes used as input when neither a reader nor an input path has been set.
        /// </summary>
        private ByteBuffer6 inputBuffer;
        /// <summary>
        /// Output path text. When it is non-empty and no writer is set, OpenStreams writes to a
        /// FileReader opened on it; otherwise output goes to memory.
        /// </summary>
        private ByteBuffer6 outputFile;
        /// <summary>
        /// Key bytes for the keyed-hash branch. ComputeSignature and VerifySignature copy them
        /// through RecordWriter6.CopyBlocks with state.Depth before use, and an empty writer gives
        /// error 203.
        /// </summary>
        private ByteWriter keyWriter;
        /// <summary>
        /// Certificate used for the RSA and ECDSA branches. ParseHeader fills it from the first
        /// chain entry only while it is still null, and ResetState clears it.
        /// </summary>
        private ConnectionDescriptor pendingRequest;
        /// <summary>
        /// Whether CloseStreams must close the input stream. OpenStreams sets it to true for a
        /// stream it created, or to state.HasPrefix for a caller-supplied reader.
        /// </summary>
        private bool closeInputStream;
        /// <summary>
        /// Setting copied into state.IsEscaped when the caller supplies a writer. state.IsEscaped
        /// is the flag CloseStreams actually checks for the output.
        /// </summary>
        private bool closeOutputStream;
        /// <summary>
        /// Stays null when the constructor's events object does not implement IJwsEvents, and then
        /// every Fire/Send method does nothing.
        /// </summary>
        protected internal IJwsEvents eventSink;
        /// <summary>
        /// When true, VerifySignature rejects a header whose algorithm number differs from
        /// state.Position (set by SetStatusCode) with error 202, before any key is used.
        /// </summary>
        private bool strictAlgorithm;
        private int blockSize;
        /// <summary>
        /// Shared working state: header stores, token buffers, queued parameters, streams and flags
        /// read and written across the private methods.
        /// </summary>
        private WrappedValue.ParseState state;
        #endregion

        /// <summary>
        /// Runs once before the type is first used, so the resolver registration happens before any
        /// instance exists.
        /// </summary>
        static ChannelSession3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Every buffer must be created before ResetState runs, because ResetState clears each of
        /// them. The settings assigned after ResetState are ones that ResetState leaves alone, so
        /// they survive later ResetAll calls.
        /// </summary>
        public ChannelSession3(object events, object owner) : base(owner)
        {
            state.Header = new CacheWarmer();
            inputBuffer = new ByteBuffer6();
            state.FirstToken = new ByteBuffer6();
            state.SecondToken = new ByteBuffer6();
            outputFile = new ByteBuffer6();
            keyWriter = new ByteWriter();
            pendingRequest = null;
            state.Mode = new ItemList();
            closeInputStream = false;
            state.IsEscaped = false;
            state.LeftOperand = null;
            state.RightOperand = null;
            state.HasPrefix = true;
            closeOutputStream = true;
            eventSink = null;
            if (events is IJwsEvents)
            {
                eventSink = (IJwsEvents)events;
            }
            ResetState();
            state.Length = 0;
            state.Depth = 0;
            // Default read by GetBlockSize and passed to header.WriteBody when ParseHeader meets a
            // certificate-chain entry; ReadValue can change it.
            blockSize = 16;
            strictAlgorithm = false;
            state.IsComplete = true;
        }

        #region Public Interface
        public void SetInputBytes(byte[] value)
        {
            inputBuffer.SetBytes(value);
        }

        public byte[] GetInputBytes()
        {
            return inputBuffer.GetBytes();
        }

        /// <summary>
        /// SecondToken holds an input file path. When it is non-empty and no reader is set,
        /// OpenStreams reads from that file instead of inputBuffer.
        /// </summary>
        public string GetPrimaryText()
        {
            return state.SecondToken.GetText();
        }

        public void SetPrimaryText(string value)
        {
            state.SecondToken.SetText(value);
        }

        public string GetSecondaryText()
        {
            return outputFile.GetText();
        }

        /// <summary>
        /// Sets the output path text in outputFile, despite the method name.
        /// </summary>
        public void ParseNumber(string value)
        {
            outputFile.SetText(value);
        }

        /// <summary>
        /// FirstToken is filled only by CloseStreams, and only when the output went to an owned
        /// in-memory buffer, so this is empty when output went to a file or to a caller's writer.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            return state.FirstToken.GetBytes();
        }

        /// <summary>
        /// The header store is cast to DocumentWriterBase here, so this ReadKey call returns text;
        /// elsewhere the same store's ReadKey is used as a branch test.
        /// </summary>
        public string GetRequestPath()
        {
            return ((DocumentWriterBase)state.Header.PrimaryStore).ReadKey();
        }

        public void SetRequestPath(string value)
        {
            state.Header.PrimaryStore.AppendKey(value);
        }

        public int GetStatusCode()
        {
            return state.Header.PrimaryStore.GetQuoteString();
        }

        /// <summary>
        /// Also stores the value in state.Position, the number VerifySignature compares against the
        /// parsed header when strictAlgorithm is true or when the GetCrLf branch is taken.
        /// </summary>
        public void SetStatusCode(int value)
        {
            state.Position = value;
            state.Header.PrimaryStore.SetCode(value);
        }

        /// <summary>
        /// SetPort and GetLength both go to the header store's flags value, so either one reads
        /// back what the other wrote.
        /// </summary>
        public void SetPort(int value)
        {
            state.Header.PrimaryStore.SetFlags(value);
        }

        public int GetLength()
        {
            return state.Header.PrimaryStore.GetFlags();
        }

        public void SetHost(string value)
        {
            state.Header.PrimaryStore.AppendWithAttribute(value);
        }

        public string GetHost()
        {
            return state.Header.PrimaryStore.Reset();
        }

        public byte[] GetRawBytes()
        {
            return keyWriter.ReadBytes();
        }

        /// <summary>
        /// Key bytes written here feed the keyed-hash branch of both signing and verifying.
        /// </summary>
        public void SetRawBytes(byte[] value)
        {
            keyWriter.WriteFrame(value);
        }

        public bool IsFlagSet2()
        {
            return state.IsQuoted;
        }

        /// <summary>
        /// SetReady and IsFlagSet2 share state.IsQuoted; when it is true, OpenStreams skips the
        /// RecordWriter6.IsNumeric check on the output path that would otherwise raise error 207.
        /// </summary>
        public void SetReady(bool value)
        {
            state.IsQuoted = value;
        }

        public int GetBlockSize()
        {
            return blockSize;
        }

        public bool IsPaused()
        {
            return state.IsComplete;
        }

        public void SetPaused(bool value)
        {
            state.IsComplete = value;
        }

        /// <summary>
        /// Returns the live list, not a copy. ComputeSignature writes its entries into the header,
        /// and ResetState and ParseHeader clear it.
        /// </summary>
        public ItemList GetRequests()
        {
            return state.Mode;
        }

        /// <summary>
        /// Queues a value on the header store directly; ReadValue uses it for its header key, but
        /// only when a value is given.
        /// </summary>
        public void AddHeader(string value)
        {
            state.Header.PrimaryStore.QueueEntry(value);
        }

        public void SetPendingRequest(ConnectionDescriptor value)
        {
            pendingRequest = value;
        }

        public ConnectionDescriptor GetPendingRequest()
        {
            return pendingRequest;
        }

        public void ResetAll()
        {
            ResetState();
        }

        /// <summary>
        /// Signs: the whole input becomes the payload and the signed message is written to the
        /// output.
        /// </summary>
        public void FlushAll()
        {
            SignMessage();
        }

        /// <summary>
        /// Verifies an incoming message and writes its payload to the output; failures surface as
        /// AppException codes 201 to 208.
        /// </summary>
        public void ProcessAll()
        {
            VerifyMessage();
        }

        /// <summary>
        /// Adds a parameter that ComputeSignature copies into the header on the next FlushAll; a
        /// later parse or reset discards it.
        /// </summary>
        public void QueueEntry(string name, string value, int type)
        {
            DocumentWriterBase.AddParameter(state.Mode, name, value, type);
        }

        /// <summary>
        /// Parses the incoming message and writes its payload without checking the signature.
        /// </summary>
        public void Finish()
        {
            DecodeMessage();
        }

        /// <summary>
        /// A reader set here is closed by CloseStreams only when state.HasPrefix is true.
        /// ResetState does not clear it, and CloseStreams sets it back to null only when it closes
        /// it.
        /// </summary>
        public void SetReader(ByteStream value)
        {
            state.LeftOperand = value;
        }

        /// <summary>
        /// A writer set here is closed only when closeOutputStream is true. When it is closed and
        /// it is a MemoryBuffer, its bytes are copied into FirstToken first.
        /// </summary>
        public void SetWriter(ByteStream value)
        {
            state.RightOperand = value;
        }

        /// <summary>
        /// Each recognised key works both ways: with no separator in the query the current value is
        /// returned as text, otherwise the value from the query is stored and the shared text at
        /// the end is returned. Unrecognised keys go to the base class.
        /// </summary>
        protected internal override string ReadValue(QueryParser a)
        {
            if (a.ContainsValue(ResponseParser.DecodeStringAlternate(6, 333563250, '\u009C')))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(state.Length, '\u0319', 858);
                }
                state.Length = a.GetCharCount();
            }
            else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333563224, '\u0083')))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(strictAlgorithm, '\u0095', 214);
                }
                strictAlgorithm = a.ValidateTokens();
            }
            else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('\u0091', 6, 1485158435, typeof(ScalarFunctionBase))))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(IsPaused(), 'ʥ', 742);
                }
                SetPaused(a.ValidateTokens());
            }
            else if (a.ContainsValue(StringResolver.DecodeString(5L, null, 994107924, 4)) && a.HasNoSeparator())
            {
                // This key is read-only. A query carrying a value fails this test and falls
                // through to the later key tests and, if none match, to the base class. A null
                // header value returns the fallback text instead.
                return ValueConverter.GetValueOr<object>(state.Header.PrimaryStore, 696, 'ʏ') ?? ResponseParser.DecodeStringAlternate(3, 333513041, '\0');
            }
            else if (a.ContainsValue(StringResolver.DecodeString(4L, null, 994087234, 2)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(state.HasPrefix, 'V', 21);
                }
                state.HasPrefix = a.ValidateTokens();
            }
            else if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureSession2), 1, 1094146824)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(closeOutputStream, '\u0099', 218);
                }
                closeOutputStream = a.ValidateTokens();
            }
            else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(15, 1116070919, 2)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(state.Depth, 'ˇ', 644);
                }
                state.Depth = a.GetCharCount();
            }
            else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(2, 333547320, '[')))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(GetBlockSize(), 'ȿ', 636);
                }
                blockSize = a.GetCharCount();
            }
            else if (!a.HasNoSeparator() && a.ContainsValue(ResponseParser.DecodeStringFromTable(5, 851904198, '_')))
            {
                // The key is only matched when a value is present, so a read of this key falls
                // through to the later branches.
                AddHeader(a.GetSourceText());
            }
            else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851904234, '^')))
            {
                if (a.HasNoSeparator())
                {
                    return GetHost();
                }
                SetHost(a.GetSourceText());
            }
            else if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079315815, 18, 7, 14L)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(GetLength(), '\u032C', 879);
                }
                SetPort(a.GetCharCount());
            }
            else
            {
                // Keys not handled here are resolved by DataChannelBase.
                return base.ReadValue(a);
            }
            // Every successful set ends here with the same text.
            return ResponseParser.DecodeStringAlternate(0, 333513042, '\u0096');
        }

        /// <summary>
        /// Errors are dropped when no event sink was supplied.
        /// </summary>
        public override void FireError(int errorCode, string description)
        {
            if (eventSink != null)
            {
                eventSink.FireError(errorCode, description);
            }
        }

        public void SendSignerInfo(string signerEmailAddr, string signerName)
        {
            if (eventSink != null)
            {
                eventSink.FireSignerInfo(signerEmailAddr, signerName);
            }
        }

        public void SendHeaderParam(string name, string value, int type)
        {
            if (eventSink != null)
            {
                eventSink.FireHeaderParam(name, value, type);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Clears per-message data only. Settings such as Length, Depth, blockSize,
        /// strictAlgorithm, IsComplete, HasPrefix and closeOutputStream, and any reader or writer
        /// set by the caller, are kept.
        /// </summary>
        private void ResetState()
        {
            inputBuffer.Clear();
            state.FirstToken.Clear();
            state.SecondToken.Clear();
            outputFile.Clear();
            state.Header.InitializeStores();
            keyWriter.Flush();
            // Queued parameters from AddHeader-style calls and from the last parse are dropped
            // here.
            NextMonthRange2.ClearList<System.Collections.ArrayList>(state.Mode, 'ΐ', 993);
            state.Position = 0;
            state.IsQuoted = false;
            state.StartOffset = 0L;
            state.EndOffset = 0L;
            closeInputStream = false;
            state.IsEscaped = false;
            pendingRequest = null;
        }

        /// <summary>
        /// The input is chosen in this order: a caller's reader, then a file named by SecondToken,
        /// then the bytes in inputBuffer. The output is chosen in this order: a caller's writer,
        /// then a file named by outputFile, then a new MemoryBuffer. Each stream created here is
        /// marked as owned so CloseStreams will close it.
        /// </summary>
        private void OpenStreams()
        {
            // Offsets from the previous run are reset before the new input is measured.
            state.EndOffset = state.StartOffset = 0L;
            // Raises 207 before any stream is opened, and only when output would go to a path (no
            // writer, non-empty path) and state.IsQuoted is false.
            if (state.RightOperand == null && outputFile.GetLength() > 0 && !state.IsQuoted && RecordWriter6.IsNumeric(outputFile.GetText()))
            {
                throw new AppException(207, StringResolver.DecodeString(5L, null, 994110501, 5));
            }
            state.IsEscaped = closeInputStream = false;
            if (state.LeftOperand != null)
            {
                // For a caller's reader, ownership follows the HasPrefix setting, which ReadValue
                // can change.
                closeInputStream = state.HasPrefix;
            }
            else
            {
                closeInputStream = true;
                if (state.SecondToken.GetLength() <= 0)
                {
                    // With no input path, the input comes from inputBuffer. An empty buffer gives
                    // an empty stream, and ParseMessage then rejects it with 201.
                    state.LeftOperand = new MemoryWrapper(inputBuffer.GetBytes());
                }
                else
                {
                    try
                    {
                        state.LeftOperand = new FileBuffer(state.SecondToken.GetText());
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'B', 279023683), AppException.GetMessage(ex), 468, 450));
                    }
                }
            }
            // The available count is recorded as the start offset. A stream that cannot report it
            // gives -1 rather than stopping the run.
            try
            {
                state.StartOffset = state.LeftOperand.Available();
            }
            catch (IOException)
            {
                state.StartOffset = -1L;
            }
            if (state.RightOperand != null)
            {
                // For a caller's writer, ownership follows closeOutputStream, which defaults to
                // true.
                state.IsEscaped = closeOutputStream;
            }
            else
            {
                // An output created here is always owned, so an in-memory result is copied to
                // FirstToken when it is closed.
                state.IsEscaped = true;
                if (outputFile.GetLength() <= 0)
                {
                    state.RightOperand = new MemoryBuffer();
                }
                else
                {
                    try
                    {
                        state.RightOperand = new FileReader(outputFile.GetText());
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new AppException(306, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'à', 279023687), AppException.GetMessage(ex), 20, 2));
                    }
                }
            }
        }

        /// <summary>
        /// Releases only the streams marked as owned. The in-memory output must be copied into
        /// FirstToken before CloseStream, or GetOutputBytes would return nothing.
        /// </summary>
        private void CloseStreams()
        {
            // The input is released before the output. An IOException from either is turned into
            // AppException 304.
            try
            {
                if (closeInputStream && state.LeftOperand != null)
                {
                    state.LeftOperand.CloseStream();
                    state.LeftOperand = null;
                }
                if (state.IsEscaped && state.RightOperand != null)
                {
                    if (state.RightOperand is MemoryBuffer)
                    {
                        // Must come before CloseStream: the bytes are taken while the buffer is
                        // still open, which is what GetOutputBytes later returns.
                        state.FirstToken.SetBytes(((MemoryBuffer)state.RightOperand).ToArray());
                    }
                    state.RightOperand.CloseStream();
                    state.RightOperand = null;
                }
            }
            catch (IOException)
            {
                throw new AppException(304, ResponseParser.DecodeStringAlternate(2, 333562476, 'a'));
            }
        }

        /// <summary>
        /// Callers reach this through FlushAll. The finally block closes owned streams even when
        /// signing throws, so a failed run does not leave a created file or stream open.
        /// </summary>
        private void SignMessage()
        {
            OpenStreams();
            try
            {
                // The payload store is cleared first so bytes from a previous run are not signed
                // again.
                state.Header.SecondaryStore.Clear();
                // The whole input is read into the secondary store, which becomes the payload that
                // BuildSigningInput encodes.
                SftpHelper.CopyStream(state.LeftOperand, state.Header.SecondaryStore);
                ComputeSignature(state.Header);
                WriteSignedOutput(state.Header);
            }
            finally
            {
                CloseStreams();
            }
        }

        /// <summary>
        /// Unlike signing, the input is a complete message. It is read as text, split into header,
        /// payload and signature, checked, and only then is the payload written out.
        /// </summary>
        private void VerifyMessage()
        {
            OpenStreams();
            try
            {
                // A fresh buffer per call means a failed parse leaves no partial text behind for
                // the next run.
                ByteBuffer6 message = new ByteBuffer6();
                SftpHelper.CopyStream(state.LeftOperand, message);
                ParseMessage(message.GetText(), state.Header);
                VerifySignature(state.Header);
                // Runs only after VerifySignature returns, so an invalid message writes nothing to
                // the output.
                WritePayload();
            }
            finally
            {
                CloseStreams();
            }
        }

        /// <summary>
        /// Same as VerifyMessage without VerifySignature, so any key and algorithm checks are
        /// skipped.
        /// </summary>
        private void DecodeMessage()
        {
            OpenStreams();
            try
            {
                ByteBuffer6 message = new ByteBuffer6();
                SftpHelper.CopyStream(state.LeftOperand, message);
                ParseMessage(message.GetText(), state.Header);
                WritePayload();
            }
            finally
            {
                CloseStreams();
            }
        }

        /// <summary>
        /// Chooses the signing method from the header's algorithm family: HMAC needs key bytes
        /// (error 203 when empty), ECDSA needs a private key (205), RSA needs a certificate with
        /// a private key (205). Only the family tested by GetCrLf may proceed with no key; anything else
        /// is error 206.
        /// </summary>
        private void ComputeSignature(CacheWarmer message)
        {
            // The certificate and the queued parameters go into the header before the algorithm
            // branch, so they are part of the header text that is signed.
            message.PrimaryStore.SetCurrent(pendingRequest);
            message.PrimaryStore.WriteEntries(state.Mode);
            if (message.PrimaryStore.ReadBytes())
            {
                if (keyWriter.ReadCount() <= 0)
                {
                    throw new AppException(203, ReturnValueCommand.DecodeTableEntry(1079315865, 22, 2, 14L));
                }
                ByteWriter key = new ByteWriter();
                // Depth controls how the stored key bytes are copied into the key actually used
                // for signing.
                RecordWriter6.CopyBlocks(keyWriter, state.Depth, key);
                SignHmac(key.ReadBytes(), message);
            }
            else if (message.PrimaryStore.GetHeaderSeparator())
            {
                DualBufferStream key = LoadKey(pendingRequest, false);
                if (key.HasBuffered())
                {
                    throw new AppException(205, DaemonDataSourceFactory.ResolveName('W', 5, 1485158420, typeof(ItemWriter)));
                }
                SignEcdsa(key, message);
            }
            else if (message.PrimaryStore.ReadKey())
            {
                if (pendingRequest == null || !pendingRequest.HasPrivateKey())
                {
                    throw new AppException(205, DaemonDataSourceFactory.ResolveName('¿', 3, 1485158418, typeof(DeleteQueryHandler)));
                }
                SignRsa(pendingRequest, message);
            }
            else if (!message.PrimaryStore.GetCrLf())
            {
                throw new AppException(206, ResponseParser.DecodeStringAlternate(0, 333563169, 'é'));
            }
        }

        /// <summary>
        /// First the strict check compares the header's algorithm number with state.Position. Then
        /// one branch computes valid from the algorithm family, and any false result ends in error
        /// 202.
        /// </summary>
        private void VerifySignature(CacheWarmer message)
        {
            bool valid = false;
            // Example: strictAlgorithm true, SetStatusCode(1) called, and a header that parses to
            // algorithm 0. Then 0 != 1 and 202 is raised before any key is touched.
            if (strictAlgorithm && message.PrimaryStore.GetQuoteString() != state.Position)
            {
                throw new AppException(202, StringResolver.DecodeString(6L, null, 994108020, 4));
            }
            if (message.PrimaryStore.ReadBytes())
            {
                if (keyWriter.ReadCount() <= 0)
                {
                    throw new AppException(203, ReturnValueCommand.DecodeTableEntry(1079315859, 21, 8, 1L));
                }
                ByteWriter key = new ByteWriter();
                RecordWriter6.CopyBlocks(keyWriter, state.Depth, key);
                // The same key derivation as signing is used, so the key bytes and Depth must
                // match those used when the message was signed.
                valid = VerifyHmac(key.ReadBytes(), message);
            }
            else if (message.PrimaryStore.GetHeaderSeparator())
            {
                if (!HasPendingRequest())
                {
                    throw new AppException(205, ResponseParser.DecodeStringFromTable(2, 851904254, '\u00AD'));
                }
                // Public-only keys are accepted here (allowPublicOnly true), unlike signing, which
                // requires a private key.
                valid = VerifyEcdsa(LoadKey(pendingRequest, true), message);
            }
            else if (message.PrimaryStore.ReadKey())
            {
                if (!HasPendingRequest())
                {
                    throw new AppException(205, ResponseParser.DecodeStringFromTable(7, 851904251, '8'));
                }
                valid = VerifyRsa(pendingRequest, message);
            }
            else if (message.PrimaryStore.GetCrLf())
            {
                // This family carries no key, so the only check is that the header's algorithm
                // number matches state.Position.
                valid = message.PrimaryStore.GetQuoteString() == state.Position;
            }
            else
            {
                throw new AppException(206, ResponseParser.DecodeStringAlternate(2, 333563171, 'N'));
            }
            // One exit for every branch: a false result from any check becomes error 202.
            if (!valid)
            {
                throw new AppException(202, DaemonDataSourceFactory.ResolveName('Þ', 8, 1485158522, typeof(KeyMaterial3)));
            }
        }

        /// <summary>
        /// state.Length picks the layout. With 0, the header, encoded payload and encoded signature
        /// are joined with dots. With 1 or 2, a JSON text is built. Any other value is error 206.
        /// </summary>
        private void WriteSignedOutput(CacheWarmer message)
        {
            ByteBuffer6 output = new ByteBuffer6();
            // Length stays 0 unless ParseMessage or ReadValue changed it, so after verifying a
            // JSON message the next sign on this object writes JSON again.
            if (state.Length == 0)
            {
                message.PrimaryStore.WriteTo(output);
                output.Append('.');
                RecordWriter6.WriteBufferChunks(message.SecondaryStore.GetBytes(), 0, message.SecondaryStore.GetLength(), output);
                output.Append('.');
                RecordWriter6.WriteBufferChunks(message.TertiaryStore.GetBytes(), 0, message.TertiaryStore.GetLength(), output);
            }
            else
            {
                if (state.Length != 2 && state.Length != 1)
                {
                    throw new AppException(206, MelmeTro.core.ConnectionOption.DecodeString(9, 1116070984, 6));
                }
                ByteBuffer6 header = new ByteBuffer6();
                ByteBuffer6 signature = new ByteBuffer6();
                ByteBuffer6 payload = new ByteBuffer6();
                message.PrimaryStore.WriteTo(header);
                RecordWriter6.WriteBufferChunks(message.TertiaryStore.GetBytes(), 0, message.TertiaryStore.GetLength(), signature);
                RecordWriter6.WriteBufferChunks(message.SecondaryStore.GetBytes(), 0, message.SecondaryStore.GetLength(), payload);
                // The payload pair is written in both JSON layouts; only the placement of the
                // header and signature differs.
                JsonpEventRelay json = new JsonpEventRelay(null, new object());
                json.RejectOpenArray();
                json.EmitPair(MelmeTro.core.ConnectionOption.DecodeString(14, 1116071021, 4), payload.GetText(), 2);
                // With Length 1, the header and signature go inside a nested entry whose text is
                // added as one pair of type 6. With Length 2, they sit beside the payload at the
                // top level.
                if (state.Length == 1)
                {
                    JsonpEventRelay entry = new JsonpEventRelay(null, new object());
                    entry.RejectOpenObject();
                    entry.RejectOpenArray();
                    entry.EmitPair(DaemonDataSourceFactory.ResolveName('Ï', 8, 1485158488, typeof(NativeStruct)), header.GetText(), 2);
                    entry.EmitPair(DaemonDataSourceFactory.ResolveName('c', 1, 1485176182, typeof(IEzcryptEvents)), signature.GetText(), 2);
                    entry.RejectCloseArray();
                    entry.RejectCloseObject();
                    json.EmitPair(ReturnValueCommand.DecodeTableEntry(1079315888, 0, 4, 3L), entry.GetStatusMessage(), 6);
                }
                else
                {
                    json.EmitPair(DaemonDataSourceFactory.ResolveName('±', 3, 1485158483, typeof(execmodel.ExecModelOptions)), header.GetText(), 2);
                    json.EmitPair(DaemonDataSourceFactory.ResolveName('\u0018', 4, 1485176179, typeof(SqlDataAccess)), signature.GetText(), 2);
                }
                json.RejectCloseArray();
                output.AppendText(json.GetStatusMessage());
            }
            try
            {
                // The whole result is written in one call, and an IOException becomes AppException
                // 208 with the original exception attached.
                state.RightOperand.Write(output.GetBytes(), 0, output.GetLength());
            }
            catch (IOException ex)
            {
                throw new AppException(ex, 208, ResponseParser.DecodeStringAlternate(8, 333562470, '\u0099'));
            }
        }

        /// <summary>
        /// A text that splits into two or three parts is taken as the dotted form. Anything else is
        /// parsed as JSON and must contain one of two layout keys. Either way the payload ends up
        /// in the secondary store and the signature in the tertiary store.
        /// </summary>
        private void ParseMessage(string text, CacheWarmer message)
        {
            // Empty or missing text is rejected with 201 before any parsing.
            if (GetValueLength(text) <= 0)
            {
                throw new AppException(201, ResponseParser.DecodeStringFromTable(1, 851904174, '¶'));
            }
            ObjectFormatter parts = new ObjectFormatter();
            SftpHelper.OpenRemoteFile(text, parts);
            // Example: "a.b.c" gives three parts, so header, payload and signature are all read.
            // "a.b" gives two, so the tertiary store is left as it is.
            if (parts.ReadSize() == 2 || parts.ReadSize() == 3)
            {
                // Recording the dotted form lets a later sign on this object write the same
                // layout.
                state.Length = 0;
                ParseHeader(parts.FormatValue(0), message.PrimaryStore);
                message.SecondaryStore.Clear();
                RecordWriter6.WriteFileBytes(parts.FormatValue(1), message.SecondaryStore);
                if (parts.ReadSize() == 3)
                {
                    message.TertiaryStore.Clear();
                    RecordWriter6.WriteFileBytes(parts.FormatValue(2), message.TertiaryStore);
                }
                return;
            }
            // This JSON reader is built with this object as both arguments, unlike the other
            // readers in this class.
            JsonpEventRelay json = new JsonpEventRelay(this, this);
            json.ReadText(MelmeTro.core.ConnectionOption.DecodeString(8, 1116023619, 5));
            json.SetSuspended(true);
            json.SetCallbackName(text);
            try
            {
                json.Finish();
            }
            catch (AppException)
            {
                throw new AppException(201, ResponseParser.DecodeStringFromTable(0, 851904175, 't'));
            }
            // The first key test decides between the two JSON layouts; if both keys are present,
            // flattened wins.
            bool flattened = json.HasKey(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0004', 279024306));
            bool general = json.HasKey(TDS.Core.TDS_Token.DecodeCachedString(typeof(ISshdaemonEvents), 1, 1094150934));
            if (!flattened && !general)
            {
                throw new AppException(206, MelmeTro.Formatters.toitalic.DecodeString(991509090, 'ê', 5));
            }
            // 2 for the flattened layout, 1 for the other, matching the values WriteSignedOutput
            // expects.
            state.Length = flattened ? 2 : 1;
            json.SetLabel(nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675234474));
            message.SecondaryStore.Clear();
            RecordWriter6.WriteFileBytes(json.GetSource(), message.SecondaryStore);
            // The signature is read from a different key in each layout.
            json.SetLabel(flattened ? MelmeTro.core.MIMEPart.DecodeString(null, 8, 't', 279024314) : MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Þ', 279024257));
            message.TertiaryStore.Clear();
            RecordWriter6.WriteFileBytes(json.GetSource(), message.TertiaryStore);
            // The header is parsed only when its key exists. Otherwise the header store keeps
            // whatever it held before this call.
            if (json.HasKey(flattened ? StringResolver.DecodeString(8L, null, 994108069, 7) : StringResolver.DecodeString(6L, null, 994108041, 8)))
            {
                ParseHeader(json.GetSource(), message.PrimaryStore);
            }
        }

        /// <summary>
        /// Replaces the queued parameters with those found in the encoded header. Each one is
        /// stored and reported through SendHeaderParam, then dispatched by name to a header setter;
        /// names not listed go to AddNamedValue. The signer details are reported once at the end.
        /// </summary>
        private void ParseHeader(string encoded, TokenReader2 header)
        {
            ByteBuffer6 decoded = new ByteBuffer6();
            // Parameters queued before parsing are discarded, so GetRequests afterwards reflects
            // only the parsed header.
            NextMonthRange2.ClearList<System.Collections.ArrayList>(state.Mode, 'Τ', 981);
            header.GetItems();
            header.AppendRawText(encoded);
            RecordWriter6.WriteFileBytes(encoded, decoded);
            // The first path comes from a fixed text; later paths are built from another prefix
            // with the index and a closing bracket.
            int index = 1;
            ByteBuffer6 path = new ByteBuffer6();
            JsonpEventRelay json = new JsonpEventRelay(null, new object());
            json.SetCallbackName(decoded.GetText());
            json.SetSuspended(true);
            // A small maximum length is set on this reader before Finish parses the decoded
            // header.
            json.SetMaxLength(3);
            json.SetFlagD(true);
            json.Finish();
            path.SetText(StringResolver.DecodeString(7L, null, 994107936, 8));
            // The loop ends at the first missing index, so entries after a gap are never read.
            bool found = json.HasKey(path.GetText());
            while (found)
            {
                ByteBuffer6 name = new ByteBuffer6();
                name.SetText(json.GetCounter());
                string value = json.GetSource();
                int type = json.GetCount();
                // Every entry is queued and reported before its name is checked, including unknown
                // names and the one that raises 206 below.
                DocumentWriterBase.AddParameter(state.Mode, name.GetText(), value, type);
                SendHeaderParam(name.GetText(), value, type);
                if (name.EqualsText(TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptedReadStream2), 6, 1094147399)))
                {
                    header.AppendSeparator(value);
                    // When the header's check fails after the value is applied, parsing stops with
                    // 206 and a message that includes the offending value.
                    if (header.GetOsMajorVersion())
                    {
                        ByteBuffer6 error = new ByteBuffer6();
                        error.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991508960, '`', 3));
                        error.AppendText(value);
                        throw new AppException(206, error.GetText());
                    }
                }
                else if (name.EqualsText(MelmeTro.Formatters.toitalic.DecodeString(991508937, '\u009E', 1)))
                {
                    header.AppendPrimaryName(value);
                }
                else if (name.EqualsText(MelmeTro.core.MIMEPart.DecodeString(null, 5, '`', 279024208)))
                {
                    header.AppendName(value);
                }
                else if (name.EqualsText(MelmeTro.Formatters.toitalic.DecodeString(991508934, 'è', 8)))
                {
                    header.AppendTypeText(value);
                }
                else if (name.EqualsText(MelmeTro.core.MIMEPart.DecodeString(null, 2, '3', 279024302)))
                {
                    header.AppendValue(value);
                }
                else if (name.EqualsText(MelmeTro.Formatters.toitalic.DecodeString(991508934, 'F', 2)))
                {
                    header.AppendKey(value);
                }
                else if (name.EqualsText(TDS.Core.TDS_Token.DecodeCachedString(typeof(PairNode), 6, 1094147401)))
                {
                    ((DocumentWriterBase)header).AppendSeparator(value);
                }
                else if (name.EqualsText(MelmeTro.Formatters.toitalic.DecodeString(991508953, 'ß', 3)))
                {
                    // The first certificate of the chain, when present, is used only when no
                    // certificate has been set by the caller, so a caller-set one is kept for
                    // verification.
                    header.WriteBody(json, state.IsComplete, blockSize);
                    header.AppendText(value);
                    // The first item of the chain just appended is taken as the candidate
                    // certificate.
                    string first = ((ObjectFormatter)((DocumentWriterBase)header).GetItems()).FormatValue(0);
                    // A non-empty first item becomes pendingRequest only when the caller has not
                    // set one.
                    if (GetValueLength(first) > 0 && pendingRequest == null)
                    {
                        pendingRequest = new ConnectionDescriptor(7, first, ResponseParser.DecodeStringAlternate(3, 333513041, '\u001A'), ResponseParser.DecodeStringFromTable(4, 851956684, 'K'));
                    }
                }
                else if (name.EqualsText(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'l', 279024290)))
                {
                    ((DocumentWriterBase)header).AppendAttribute(value);
                }
                else if (name.EqualsText(MelmeTro.Formatters.toitalic.DecodeString(991508948, '£', 4)))
                {
                    header.AppendTextValue(value);
                }
                else if (name.EqualsText(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'I', 279024318)))
                {
                    header.AppendTypeName(value);
                }
                else
                {
                    // Parameters not matched above are kept on the header with their type.
                    header.AddNamedValue(name.GetText(), value, type);
                }
                // The index rises before the next path is built, so the second entry is looked up
                // with index 2.
                index++;
                path.SetText(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.iftrue), 6, 1094147408));
                path.Append(index);
                path.Append(']');
                found = json.HasKey(path.GetText());
            }
            // Reported once per parsed header, after all parameters, whatever branches were taken.
            SendSignerInfo(((DocumentWriterBase)header).ReadKey(), header.ReadRawBytes());
        }

        /// <summary>
        /// Writes only the payload bytes, not the header or signature. Write failures become 208.
        /// </summary>
        private void WritePayload()
        {
            try
            {
                state.RightOperand.Write(state.Header.SecondaryStore.GetBytes(), 0, state.Header.SecondaryStore.GetLength());
            }
            catch (IOException ex)
            {
                throw new AppException(ex, 208, ResponseParser.DecodeStringAlternate(0, 333562478, 'C'));
            }
        }

        private bool HasPendingRequest()
        {
            return pendingRequest != null;
        }

        /// <summary>
        /// Shared signing input for every algorithm family: header text, a dot, then the encoded
        /// payload. Signing and verification must build it the same way or valid signatures fail.
        /// </summary>
        private static void BuildSigningInput(CacheWarmer message, ByteBuffer6 output)
        {
            message.PrimaryStore.WriteTo(output);
            output.Append('.');
            RecordWriter6.WriteBufferChunks(message.SecondaryStore.GetBytes(), 0, message.SecondaryStore.GetLength(), output);
        }

        /// <summary>
        /// Algorithm 0 selects hash flag 13, 1 selects 14, and any other value selects 15. The key
        /// goes in as scratch before the keyed hash is computed over the signing input.
        /// </summary>
        private static byte[] ComputeHmac(CacheWarmer message, byte[] key)
        {
            ByteBuffer6 data = new ByteBuffer6();
            BuildSigningInput(message, data);
            int algorithm = message.PrimaryStore.GetQuoteString();
            HashStream hash = new HashStream(null, new object());
            if (algorithm == 0)
            {
                hash.SetFlags(13);
            }
            else if (algorithm == 1)
            {
                hash.SetFlags(14);
            }
            else
            {
                hash.SetFlags(15);
            }
            hash.SetFinalized(false);
            hash.SetScratch(key);
            return hash.ComputeKeyedHash(data.GetBytes(), true);
        }

        /// <summary>
        /// Rejects a key shorter than the digest size: algorithm 0 needs 32 bytes (256 / 8), 1
        /// needs 48, and any other value needs 64.
        /// </summary>
        private static void SignHmac(byte[] key, CacheWarmer message)
        {
            int algorithm = message.PrimaryStore.GetQuoteString();
            int bits;
            if (algorithm == 0)
            {
                bits = 256;
            }
            else if (algorithm == 1)
            {
                bits = 384;
            }
            else
            {
                bits = 512;
            }
            // Example: a 20-byte key with algorithm 0 gives 20 < 32, so error 204 names 256 bits.
            if (key.Length < bits / 8)
            {
                ByteBuffer6 error = new ByteBuffer6();
                error.AppendText(MelmeTro.core.ConnectionOption.DecodeString(3, 1116071064, 7));
                error.Append(bits);
                error.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991508749, '|', 7));
                throw new AppException(204, error.GetText());
            }
            // The computed hash becomes the signature that WriteSignedOutput encodes.
            message.TertiaryStore.SetBytes(ComputeHmac(message, key));
        }

        /// <summary>
        /// Recomputes the keyed hash over the received header and payload and compares it byte for
        /// byte with the received signature.
        /// </summary>
        private static bool VerifyHmac(byte[] key, CacheWarmer message)
        {
            // Returns false before hashing when the header's GetCrLf test, called through
            // DocumentWriterBase, fails; VerifySignature then raises 202.
            if (!((DocumentWriterBase)message.PrimaryStore).GetCrLf())
            {
                return false;
            }
            byte[] expected = ComputeHmac(message, key);
            return message.TertiaryStore.BytesEqual(expected);
        }

        /// <summary>
        /// Algorithms 3, 4 and 5 use SetOaep(false) with key lengths 2, 3 and 4. Algorithms 9, 10
        /// and 11 use SetOaep(true) with the same lengths. Any other number is error 206.
        /// </summary>
        private static void ConfigureRsa(RsaSession session, int algorithm)
        {
            // The other flag is reset on every call, so each branch only needs to set SetOaep and
            // the length.
            session.SetUseOaepFlag(false);
            if (algorithm == 3)
            {
                session.SetOaep(false);
                session.SetKeyLength(2);
            }
            else if (algorithm == 4)
            {
                session.SetOaep(false);
                session.SetKeyLength(3);
            }
            else if (algorithm == 5)
            {
                session.SetOaep(false);
                session.SetKeyLength(4);
            }
            else if (algorithm == 9)
            {
                session.SetOaep(true);
                session.SetKeyLength(2);
            }
            else if (algorithm == 10)
            {
                session.SetOaep(true);
                session.SetKeyLength(3);
            }
            else if (algorithm == 11)
            {
                session.SetOaep(true);
                session.SetKeyLength(4);
            }
            else
            {
                throw new AppException(206, StringResolver.DecodeString(10L, null, 994108108, 0));
            }
        }

        /// <summary>
        /// Signing uses the certificate as the key handle, while VerifyRsa loads it as the peer
        /// key. The signature read back from the session is stored in the tertiary store.
        /// </summary>
        private static void SignRsa(ConnectionDescriptor certificate, CacheWarmer message)
        {
            ByteBuffer6 data = new ByteBuffer6();
            BuildSigningInput(message, data);
            RsaSession session = new RsaSession(null, new object());
            session.SetKeyHandle(certificate);
            ConfigureRsa(session, message.PrimaryStore.GetQuoteString());
            session.SetMessage(data.GetBytes());
            session.Sign();
            message.TertiaryStore.SetBytes(session.ReadPayload());
        }

        /// <summary>
        /// The received signature is passed as the session's input, and FinishSession's result is
        /// the verification outcome.
        /// </summary>
        private static bool VerifyRsa(ConnectionDescriptor certificate, CacheWarmer message)
        {
            if (!((DocumentWriterBase)message.PrimaryStore).GetCrLf())
            {
                return false;
            }
            ByteBuffer6 data = new ByteBuffer6();
            BuildSigningInput(message, data);
            RsaSession session = new RsaSession(null, new object());
            session.SetPeerKey(certificate);
            ConfigureRsa(session, message.PrimaryStore.GetQuoteString());
            session.SetMessage(data.GetBytes());
            session.SetInputBytes(message.TertiaryStore.GetBytes());
            return session.FinishSession();
        }

        /// <summary>
        /// Turns the certificate into key material. A failure while reading it becomes 205, and
        /// when allowPublicOnly is false a key for which HasBuffered is true is also rejected with
        /// 205.
        /// </summary>
        private static DualBufferStream LoadKey(ConnectionDescriptor certificate, bool allowPublicOnly)
        {
            RecordBase key;
            try
            {
                key = SftpHelper.BuildReadRequest(certificate);
            }
            catch (AppException)
            {
                throw new AppException(205, nsoftware.IPWorks.ECertMgr.DecodeString(8, 8, 675241223));
            }
            if (!allowPublicOnly && ((DualBufferStream)key).HasBuffered())
            {
                throw new AppException(205, DaemonDataSourceFactory.ResolveName('e', 2, 1485158641, typeof(EvdeFen.Sql.SqlUpsertStatement)));
            }
            return (DualBufferStream)key;
        }

        /// <summary>
        /// Algorithms 6, 7 and 8 select timeout values 0, 1 and 2 with lengths 2, 3 and 4. Any
        /// other number is error 206.
        /// </summary>
        private static void ConfigureEcdsa(SecureSession2 session, int algorithm)
        {
            session.SetFlag(false);
            if (algorithm == 6)
            {
                session.SetTimeout(0);
                session.SetLength(2);
            }
            else if (algorithm == 7)
            {
                session.SetTimeout(1);
                session.SetLength(3);
            }
            else if (algorithm == 8)
            {
                session.SetTimeout(2);
                session.SetLength(4);
            }
            else
            {
                throw new AppException(206, StringResolver.DecodeString(9L, null, 994108110, 2));
            }
        }

        /// <summary>
        /// Order matters: the data is sent, then CloseAll completes the session, and only then is
        /// the signature read from it.
        /// </summary>
        private static void SignEcdsa(DualBufferStream key, CacheWarmer message)
        {
            ByteBuffer6 data = new ByteBuffer6();
            BuildSigningInput(message, data);
            SecureSession2 session = new SecureSession2(null, new object());
            ConfigureEcdsa(session, message.PrimaryStore.GetQuoteString());
            session.SetSigningKey(key);
            session.SendChunk(data.GetBytes());
            session.CloseAll();
            message.TertiaryStore.SetBytes(session.ReadBytes());
        }

        /// <summary>
        /// Same session setup as SignEcdsa, but the received signature is written in after the
        /// data, and IsReady gives the result.
        /// </summary>
        private static bool VerifyEcdsa(DualBufferStream key, CacheWarmer message)
        {
            if (!((DocumentWriterBase)message.PrimaryStore).GetCrLf())
            {
                return false;
            }
            ByteBuffer6 data = new ByteBuffer6();
            BuildSigningInput(message, data);
            SecureSession2 session = new SecureSession2(null, new object());
            ConfigureEcdsa(session, message.PrimaryStore.GetQuoteString());
            session.SetVerifyKey(key);
            session.SendChunk(data.GetBytes());
            session.WriteBytes(message.TertiaryStore.GetBytes());
            return session.IsReady();
        }
        #endregion

        /// <summary>
        /// Plain field holder with an empty constructor. Its fields keep their defaults, false and
        /// null, until assigned.
        /// </summary>
        internal sealed class ChannelOptions
        {
            internal bool useCompression;
            internal ValueCache settingsValue;

            internal ChannelOptions()
            {
            }
        }

        /// <summary>
        /// Holds only a segments array, which stays null until assigned.
        /// </summary>
        internal sealed class ChannelBuffers
        {
            internal ColumnDefinition[] segments;

            internal ChannelBuffers()
            {
            }
        }
    }
}
