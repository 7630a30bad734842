/*
 * Key derivation and small transfer helpers. SftpHelper copies a ByteStream into a ByteBuffer6 in
 * fixed chunks, feeds each token from a TokenReader to an ObjectFormatter, and builds a
 * DualBufferStream from a connection's session state. CipherStream2 keeps an input buffer, an
 * output buffer and a result buffer with settings in a ScanState. ProcessBlocks first validates
 * those settings, then derives bytes into the result buffer by one of two routes chosen by the
 * mode. Finish then returns the result, re-encoded when the finalized flag is set.
 */
namespace DataAccess {
    internal sealed class SftpHelper {
        public static void OpenRemoteFile(string a, ObjectFormatter b) {
            TokenReader reader = new TokenReader();
            reader.Open(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.ESFTP), 1, 1094158639));
            reader.SetEnabled(false);
            // Every token the reader steps to is passed to WriteName in the order read; the loop
            // ends when Step returns false.
            while (reader.Step()) {
                b.WriteName(reader.ReadToken());
            }
        }
        public static void CopyStream(ByteStream a, ByteBuffer6 b) {
            int count;
            // Each Read call fills at most 131072 bytes, so a large stream is appended in that
            // many pieces.
            byte[] buffer = new byte[131072];
            try {
                // The loop stops at the first Read that gives 0 or less, so a -1 end marker and an
                // empty read both end the copy.
                while ((count = a.Read(buffer)) > 0) {
                    b.Append(buffer, count);
                }
            } catch (System.IO.IOException e) {
                // An IOException from either the read or the append becomes AppException 113,
                // whose message joins fixed text with the exception's own message.
                throw new AppException(113, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ò', 279023686), AppException.GetMessage(e), 324, 338));
            }
        }
        public static DualBufferStream BuildReadRequest(ConnectionDescriptor a) {
            DualBufferStream stream = new DualBufferStream();
            // The new stream starts from the state SecureSession2 builds for the descriptor, not
            // from an empty state.
            stream.RestoreState(SecureSession2.CreateState(a));
            return stream;
        }
        public SftpHelper() { }
        static SftpHelper() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Plain holder of connection settings and handlers with no logic of its own; each field
        /// keeps its default until code sets it.
        /// </summary>
        internal sealed class ConnectionState2 {
            internal bool legacy;
            internal bool verbose;
            internal bool secure;
            internal bool compressed;
            internal bool strict;
            internal bool quiet;
            internal bool recursive;
            internal bool overwrite;
            internal string hostName;
            internal string userName;
            internal string password;
            internal string domain;
            internal string proxyHost;
            internal string proxyUser;
            internal string proxyPassword;
            internal bool enabled;
            internal ItemList sessionOptions;
            internal SmimeCipherStream connectionHandler;
            internal bool keepAlive;
            internal bool compressedTransfer;
            internal bool trace;
            internal int timeout;
            internal nsoftware.core.ISmimeEvents SmimeEvents;
            internal ByteStream owner;
            internal ConnectionState2() { }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ErrorDetail {
            internal string name;
            internal string value;
            internal bool IsEmpty;
            internal string primaryValue;
        }
    }
    internal sealed class CipherStream2 : DataChannelBase {
        private ByteBuffer6 input;
        private ByteBuffer6 output;
        private ByteBuffer6 result;
        private int dataLength;
        protected internal nsoftware.core.IPbkdfEvents PbkdfEvents;
        private bool finalized;
        private bool bypassed;
        private MelmeTro.Formatters.googlemeter.ScanState state;
        /// <summary>
        /// Callers who pass an IPbkdfEvents as the first argument get it stored in PbkdfEvents; any
        /// other object leaves it null. The second argument goes to the base class. Defaults are
        /// algorithm 0, 10000 iterations, a data length of 1024, mode 1 and both flags cleared,
        /// which passes Validate once the input buffer is non-empty.
        /// </summary>
        public CipherStream2(object a, object b) : base(b) {
            state = new MelmeTro.Formatters.googlemeter.ScanState();
            input = new ByteBuffer6();
            this.output = new ByteBuffer6();
            result = new ByteBuffer6();
            PbkdfEvents = null;
            bool c = !(a is nsoftware.core.IPbkdfEvents);
            if (!c) {
                PbkdfEvents = (nsoftware.core.IPbkdfEvents)a;
            }
            int d = 0;
            state.Algorithm = d;
            int e = 10000;
            state.Iterations = e;
            dataLength = 1024;
            int f = 1;
            state.Mode = f;
            finalized = false;
            bypassed = false;
            this.ResetBuffers();
        }
        /// <summary>
        /// Stores into state.Algorithm, the value GetCharBits returns and Validate and
        /// GetAlgorithmName test.
        /// </summary>
        public void SetCharBits(int a) {
            CipherStream2 c = this;
            int b = a;
            c.state.Algorithm = b;
        }
        public int GetCharBits() {
            int a;
            a = state.Algorithm;
            return a;
        }
        /// <summary>
        /// Stores into state.Mode: 1 selects the Pbkdf2Deriver route in ProcessBlocks, any other
        /// value selects PasswordEncoder.
        /// </summary>
        public void SetFlags(int a) {
            CipherStream2 c = this;
            int b = a;
            c.state.Mode = b;
        }
        public int GetMode() {
            int a = state.Mode;
            return a;
        }
        /// <summary>
        /// Stores into state.Iterations, which both derivation routes take as their iteration
        /// count.
        /// </summary>
        public void SetKeyLength(int a) {
            CipherStream2 c = this;
            int b = a;
            c.state.Iterations = b;
        }
        public int GetKeyLength() {
            int a = state.Iterations;
            int c = a;
            return c;
        }
        public void SetDataLength(int a) {
            dataLength = a;
        }
        public int GetDataLength() {
            int a = dataLength;
            int c = a;
            return c;
        }
        public byte[] GetInputBuffer() {
            byte[] a;
            a = input.GetBytes();
            return a;
        }
        public void SetInputBuffer(byte[] a) {
            input.SetBytes(a);
        }
        public void SetOutputBuffer(byte[] a) {
            this.output.SetBytes(a);
        }
        public byte[] GetOutputBuffer() {
            byte[] a = this.output.GetBytes();
            return a;
        }
        /// <summary>
        /// With finalized set, the current result is copied out, cleared and re-written through
        /// RecordWriter6.WriteEncodedBytes. Each such call encodes whatever the result holds at
        /// that moment, so a second call encodes the already encoded bytes.
        /// </summary>
        public byte[] Finish() {
            if (finalized) {
                ByteBuffer6 a = new ByteBuffer6();
                a.Append(result.GetBytes(), result.GetLength());
                result.Clear();
                RecordWriter6.WriteEncodedBytes(a.GetBytes(), a.GetLength(), result);
            }
            return result.GetBytes();
        }
        public bool GetFinalized() {
            bool a;
            a = finalized;
            return a;
        }
        public void SetFinalized(bool a) {
            finalized = a;
        }
        public bool GetBypassed() {
            bool a = bypassed;
            return a;
        }
        public void SetBypassed(bool a) {
            bypassed = a;
        }
        /// <summary>
        /// Clears only the three buffers; algorithm, mode, iterations, data length and both flags
        /// keep their values.
        /// </summary>
        public void Reset() {
            this.ResetBuffers();
        }
        public void ProcessBlocks() {
            this.Validate();
            try {
                // Mode 1 passes dataLength unchanged. The other route passes dataLength / 8, so
                // the default 1024 becomes 128 there.
                if (state.Mode == 1) {
                    Pbkdf2Deriver a = new Pbkdf2Deriver();
                    // A keyed hash chosen by the algorithm's name is combined with the input
                    // bytes, the output buffer's bytes and the iteration count.
                    result.SetBytes(a.DeriveKey(CryptoHelpers.CreateKeyedHash(GetAlgorithmName(state.Algorithm)), input.GetBytes(), this.output.GetBytes(), state.Iterations, dataLength));
                } else {
                    // This route reads the input buffer as text rather than as raw bytes.
                    result.SetBytes(PasswordEncoder.DeriveKey(state.Iterations, GetAlgorithmName(state.Algorithm), input.GetText(), this.output.GetBytes(), dataLength / 8, false));
                }
            } catch (System.Security.Cryptography.CryptographicException b) {
                // Only a CryptographicException is turned into AppException 117; any other
                // exception passes through unchanged.
                throw new AppException(117, prirolor.FileMakerDataAccess.GetErrorText<System.Exception>(b, 'p', 121));
            }
        }
        protected internal override string ReadValue(QueryParser a) {
            object b;
            if (a.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991508797, '\u008E', 4))) {
                // With no separator the call reads the flag's current value as text. Otherwise it
                // sets the flag from ValidateTokens and returns a fixed acknowledgment string.
                if (a.HasNoSeparator()) {
                    b = SubExpressionWrapper.ToText<object>((object)GetFinalized(), 'ʮ', 749);
                } else {
                    SetFinalized(a.ValidateTokens());
                    b = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0093');
                }
            } else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('©', 0, 1485158468, typeof(SqlQueryNormalizer.ClauseRewriter)))) {
                if (a.HasNoSeparator()) {
                    b = SubExpressionWrapper.ToText<object>((object)GetBypassed(), 'ό', 911);
                } else {
                    SetBypassed(a.ValidateTokens());
                    b = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0093');
                }
            } else {
                // Any other name is left to the base class.
                b = base.ReadValue(a);
            }
            // A non-string value yields null.
            return b as string;
        }
        protected internal void ResetBuffers() {
            input.Clear();
            this.output.Clear();
            result.Clear();
        }
        private void Validate() {
            int algorithm = state.Algorithm;
            // An empty input buffer is rejected with code 116 unless bypassed is set.
            if (!(bypassed || input.GetLength() > 0)) {
                throw new AppException(116, nsoftware.IPWorks.ECertMgr.DecodeString(2, 4, 675234520));
            }
            // The data length must be a positive multiple of 8: 8 and 1024 pass, while 0 and 100
            // raise code 108.
            if (!(dataLength % 8 == 0 && dataLength >= 1)) {
                throw new AppException(108, MelmeTro.core.MIMEPart.DecodeString(null, 3, '¾', 279024354));
            }
            // Mode 0 accepts only algorithms 7, 8 and 9, and it caps the data length by algorithm.
            // Algorithm 7 with 160 passes but with 168 fails; algorithms 8 and 9 allow at most
            // 128.
            if (state.Mode == 0) {
                if (!(algorithm == 7 || algorithm == 8 || algorithm == 9)) {
                    throw new AppException(118, ResponseParser.DecodeStringFromTable(3, 851904092, 'Ð'));
                }
                if (!((algorithm != 8 && algorithm != 9) || dataLength <= 128)) {
                    throw new AppException(108, nsoftware.IPWorks.ECertMgr.DecodeString(7, 6, 675234547));
                }
                if (!(algorithm != 7 || dataLength <= 160)) {
                    throw new AppException(108, MelmeTro.Formatters.toitalic.DecodeString(991508785, 'ê', 4));
                }
            } else if (state.Mode == 1) {
                if (algorithm == 7 || algorithm == 8 || algorithm == 9) {
                    throw new AppException(118, StringResolver.DecodeString(7L, null, 994108130, 2));
                }
            }
        }
        /// <summary>
        /// Each of 0 to 9 selects its own name, and every other value falls to the default name
        /// rather than throwing.
        /// </summary>
        private string GetAlgorithmName(int a) {
            string b;
            switch (a) {
                case 0:
                    b = ResponseParser.DecodeStringAlternate(2, 333546607, '·');
                    break;
                case 1:
                    b = DaemonDataSourceFactory.ResolveName('\u0015', 2, 1485167104, typeof(ShellEventRelay));
                    break;
                case 2:
                    b = MelmeTro.core.MIMEPart.DecodeString(null, 3, '~', 278950121);
                    break;
                case 3:
                    b = TDS.Core.TDS_Token.DecodeCachedString(typeof(StringStack), 0, 1094143407);
                    break;
                case 4:
                    b = MelmeTro.core.ConnectionOption.DecodeString(a, 1116062081, 8);
                    break;
                case 5:
                    b = StringResolver.DecodeString(6L, null, 994084047, 4);
                    break;
                case 6:
                    b = MelmeTro.Formatters.toitalic.DecodeString(991501963, '6', 6);
                    break;
                case 7:
                    b = ReturnValueCommand.DecodeTableEntry(1079448485, 20, 6, 2L);
                    break;
                case 8:
                    b = ReturnValueCommand.DecodeTableEntry(1079458853, 14, 8, 3L);
                    break;
                case 9:
                    b = TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherStream2), 2, 1094129458);
                    break;
                default:
                    b = ResponseParser.DecodeStringAlternate(7, 333513045, 'g');
                    break;
            }
            return b;
        }
        static CipherStream2() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// The second and third arguments are not used; only the reader's element content is
        /// returned.
        /// </summary>
        internal static string ReadElementText<T0>(T0 a, int b, short c) where T0 : System.Xml.XmlReader {
            return a.ReadElementContentAsString();
        }
    }
}
