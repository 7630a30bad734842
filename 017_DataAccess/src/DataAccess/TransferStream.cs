/*
 * Computes a MAC tag over input taken from a caller-supplied stream, a named file or an in-memory
 * byte buffer, and can hand the tag back raw or re-encoded. CopyStream picks the source through
 * OpenInput, reads it in 256 KiB pieces and feeds each piece to WriteChunk, then sends a final
 * empty chunk that produces the tag. Advance counts the bytes and reports progress to the
 * listener. WriteChunk runs a small key-then-update-then-finish state machine in macState, and
 * CloseOutput closes the input only when the UseSsl flag set by OpenInput allows it. Initialize
 * clears all of this state and sets paused back to true.
 */
using System;
using System.Linq;
using System.Text;

namespace DataAccess {
    #pragma warning disable
    internal sealed class TransferStream : DataChannelBase {
        protected internal nsoftware.core.IPoly1305Events Listener;

        protected internal ByteStream Output;

        protected internal ByteBuffer6 NameBuffer;

        protected internal ByteWriter DataBuffer;

        private ByteWriter keyBuffer;

        /// <summary>
        /// The MAC state is 0 before the key is loaded, 1 while data is being added and 2 once a
        /// tag has been produced.
        /// </summary>
        private int macState;

        /// <summary>
        /// This is the expected input size used for percentages. It is 0 before input is opened and
        /// -1 when the size could not be read.
        /// </summary>
        private long totalLength;

        private bool paused;

        /// <summary>
        /// This holds the MAC endpoint and the Binding buffer that receives output. UseSsl decides
        /// whether CloseOutput closes Output, Retry is copied into UseSsl for caller-set streams,
        /// and Timeout serves as the running count of bytes processed.
        /// </summary>
        private TDS.Core.TDS_FEDINFO.FedInfoState context = new TDS.Core.TDS_FEDINFO.FedInfoState();

        static TransferStream() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The listener is kept only if it implements the event interface; otherwise it stays null
        /// and errors and progress are dropped. Initialize runs last, after every buffer exists,
        /// because it clears them all.
        /// </summary>
        public TransferStream(object listener, object owner) : base(owner) {
            object mac = new Poly1305();
            context.Endpoint = mac as Poly1305;
            Listener = null;
            Output = null;
            NameBuffer = new ByteBuffer6();
            DataBuffer = new ByteWriter();
            object binding = new ByteBuffer6();
            context.Binding = (ByteBuffer6)binding;
            keyBuffer = new ByteWriter();
            bool useSsl = false;
            context.UseSsl = useSsl;
            bool retry = true;
            context.Retry = retry;
            if (listener is nsoftware.core.IPoly1305Events) {
                Listener = (nsoftware.core.IPoly1305Events)listener;
            }

            this.Initialize();
        }

        /// <summary>
        /// Returns null when ReadBytes yields something other than a byte array.
        /// </summary>
        public byte[] GetDataBytes() {
            object value = DataBuffer.ReadBytes();
            object result = null;
            if (value is byte[]) {
                result = (byte[])value;
            }

            return (byte[])result;
        }

        public void SetDataBytes(byte[] data) {
            DataBuffer.WriteFrame(data);
        }

        public string GetName() {
            object value = NameBuffer.GetText();
            object result = null;
            if (value is string) {
                result = (string)value;
            }

            return (string)result;
        }

        public void ParseNumber(string name) {
            NameBuffer.SetText(name);
        }

        /// <summary>
        /// A Binding of exactly 16 bytes (128 / 8) is treated as a raw tag. When paused with a raw
        /// tag, the bytes are replaced by WriteEncodedBytes output. When not paused with any other
        /// length, the content's text goes through WriteEncodedString. In the other two cases
        /// Binding is returned unchanged. The copy is needed because Binding is cleared before it
        /// is refilled from that copy.
        /// </summary>
        public byte[] ComputeResult() {
            ByteBuffer6 copy = null;
            bool isRawLength = context.Binding.GetLength() == this.GetBlockSize() / 8;

            if (this.paused || !isRawLength) {
                copy = new ByteBuffer6();
                copy.SetBytes(context.Binding.GetBytes(), context.Binding.GetLength());
            }

            if (this.paused && isRawLength) {
                context.Binding.Clear();

                RecordWriter6.WriteEncodedBytes(copy.GetBytes() as byte[], copy.GetLength(), context.Binding);
            }

            if (!this.paused && !isRawLength) {
                context.Binding.Clear();

                RecordWriter6.WriteEncodedString(copy.GetText(), context.Binding);
            }

            return context.Binding.GetBytes() as byte[];
        }

        public void SetDigest(byte[] data) {
            keyBuffer.WriteFrame(data);
        }

        public byte[] GetDigest() {
            object value = keyBuffer.ReadBytes();
            object result = null;
            if (value is byte[]) {
                result = (byte[])value;
            }

            return (byte[])result;
        }

        public void SetPaused(bool value) {
            this.paused = value;
        }

        public bool IsPaused() {
            return this.paused;
        }

        public int GetBlockSize() {
            return 128;
        }

        /// <summary>
        /// Binding is cleared first, so a failed read leaves no stale tag. The finally block closes
        /// the input even when reading throws.
        /// </summary>
        public void CopyStream() {
            object buffer = new byte[262144];

            int count = 0;

            context.Binding.Clear();

            this.OpenInput();

            try {
                try {
                    do {
                        // Each read is sliced to its count so WriteChunk never sees the unused
                        // tail of the 262144-byte buffer.
                        count = Output.Read(buffer as byte[]);
                        if (count > 0) {
                            this.WriteChunk(StringDecoder.SliceBytes(buffer as byte[], 0, count), false);
                        }

                        // This is called with 0 at end of input as well, and Advance ignores that.
                        Advance(count);
                    } while (count > 0);

                    // The empty final chunk adds no data but triggers Finish and appends the tag.
                    this.WriteChunk(DataChannelBase.EmptyBytes, true);
                } catch (System.IO.IOException ex) {
                    throw new AppException(104, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'û', 279023694), AppException.GetMessage(ex), 563, 549));
                }
            } finally {
                this.CloseOutput();
            }
        }

        /// <summary>
        /// Binding is cleared on entry, so only a final call returns the tag; other calls return an
        /// empty buffer. After a finished tag (state 2), the next call reinitializes the MAC and
        /// must load the key again.
        /// </summary>
        public byte[] WriteChunk(byte[] data, bool isFinal) {
            int length = data.Length;

            context.Binding.Clear();

            if (macState == 2) {
                context.Endpoint.Reinitialize();

                macState = 0;
            }

            if (macState == 0) {
                // The key must be exactly 32 bytes when the first chunk arrives; any other length
                // fails with error 108 before any data is processed.
                if (keyBuffer.ReadCount() != 32) {
                    throw new AppException(108, DaemonDataSourceFactory.ResolveName('´', 1, 1485158576, typeof(NodeStack)));
                }

                context.Endpoint.SetKey(keyBuffer.ReadBytes() as byte[]);

                macState = 1;
            }

            if (isFinal) {
                try {
                    if (macState == 1) {
                        context.Endpoint.Update(data, length);
                        context.Endpoint.Finish();
                        // The tag is appended as its 128 / 8 = 16 bytes, the length that
                        // ComputeResult uses to tell raw output from encoded output.
                        context.Binding.Append(context.Endpoint.GetTag(), this.GetBlockSize() / 8);
                        macState = 2;
                    }
                } catch (System.Exception ex) {
                    // Any failure in the MAC endpoint is rewrapped as AppException code 0 with the
                    // original message.
                    throw new AppException(0, AppException.GetMessage(ex));
                }
            } else {
                try {
                    if (macState == 1) {
                        context.Endpoint.Update(data, length);
                    }
                } catch (System.Exception ex) {
                    throw new AppException(0, AppException.GetMessage(ex));
                }
            }

            return (byte[])context.Binding.GetBytes();
        }

        public void Reset() {
            this.Initialize();
        }

        public void SetOutput(ByteStream stream) {
            Output = stream;
        }

        /// <summary>
        /// Two query values are handled here and all others go to the base class. For the first,
        /// with no separator, the reply is the block size as text. For the second, with no
        /// separator, the reply is Retry; with a separator, Retry is set from ValidateTokens.
        /// </summary>
        protected internal override string ReadValue(QueryParser query) {
            object result = null;

            if (query.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0013', 279024424)) && query.HasNoSeparator()) {
                result = SubExpressionWrapper.ToText<object>(this.GetBlockSize(), '\u0383', 960);
            } else if (!query.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851902769, 'þ'))) {
                result = base.ReadValue(query);
            } else if (query.HasNoSeparator()) {
                result = SubExpressionWrapper.ToText<object>(context.Retry, '\u0098', 219);
            } else {
                context.Retry = query.ValidateTokens();

                result = ResponseParser.DecodeStringAlternate(8, 333513050, 'P');
            }

            return (string)result;
        }

        /// <summary>
        /// CloseOutput runs before the counters reset, so a stream this class opened is closed
        /// while UseSsl still marks it as owned.
        /// </summary>
        protected internal void Initialize() {
            keyBuffer.Flush();

            DataBuffer.Flush();

            NameBuffer.Clear();

            context.Binding.Clear();

            this.CloseOutput();

            totalLength = 0;

            context.Timeout = 0;

            macState = 0;

            paused = true;

            context.Endpoint.Reset();
        }

        /// <summary>
        /// A stream set through SetOutput wins, then a non-empty name opens a file, otherwise the
        /// DataBuffer bytes are wrapped in memory. Streams opened here set UseSsl so CloseOutput
        /// will close them. A caller's stream is closed only if Retry is true.
        /// </summary>
        private void OpenInput() {
            bool fromFile = false;

            totalLength = context.Timeout = 0;

            context.UseSsl = false;

            if (Output != null) {
                context.UseSsl = context.Retry;
            } else {
                context.UseSsl = true;

                if (NameBuffer.GetLength() <= 0) {
                    Output = new MemoryWrapper(DataBuffer.ReadBytes());
                } else {
                    fromFile = true;

                    try {
                        Output = new FileBuffer(NameBuffer.GetText());
                    } catch (System.IO.FileNotFoundException ex) {
                        throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'E', 279023683), AppException.GetMessage(ex), 532, 514));
                    }
                }
            }

            try {
                if (fromFile) {
                    // A file's size comes from the file system rather than Available, which may
                    // not report the whole length.
                    totalLength = RecordWriter6.GetFileSize(NameBuffer.GetText());
                } else {
                    totalLength = Output.Available();
                }
            } catch (System.IO.IOException) {
                // An unknown size turns percentages off, because Advance computes them only for a
                // positive total.
                totalLength = -1;
            }
        }

        private void CloseOutput() {
            try {
                if (context.UseSsl && Output != null) {
                    Output.CloseStream();

                    Output = null;
                }
            } catch (System.IO.IOException) {
                throw new AppException(304, ResponseParser.DecodeStringAlternate(0, 333562478, '\u0091'));
            }
        }

        /// <summary>
        /// For example, with totalLength 1000 and 250 bytes counted so far, percent is 250 * 100 /
        /// 1000 = 25. Values above 100 are capped, and with an unknown or zero total the percent
        /// stays -1.
        /// </summary>
        public void Advance(long count) {
            int percent = -1;

            if (count > 0) {
                context.Timeout += count;

                if (totalLength > 0) {
                    percent = (int)(context.Timeout * 100 / totalLength);

                    if (percent > 100) {
                        percent = 100;
                    }
                }

                ReportProgress(context.Timeout, percent);
            }
        }

        public override void FireError(int code, string description) {
            if (Listener != null) {
                Listener.FireError(code, description);
            }
        }

        public void ReportProgress(long bytesProcessed, int percent) {
            if (Listener != null) {
                Listener.FireProgress(bytesProcessed, percent);
            }
        }
    }
    #pragma warning restore
}
