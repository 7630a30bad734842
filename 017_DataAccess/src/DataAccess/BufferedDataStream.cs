namespace DataAccess {
    using System;

    internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender {
        protected internal int ActiveSession;
        protected internal string CurrentToken;
        protected internal bool TokenPending;
        protected internal string HostName;
        protected internal bool UseSsl;
        protected internal bool Verbose2;
        protected internal int timeout;
        protected internal ConnectionConfig5 reader;
        public string Alias;
        private Certificate clientCertificate;
        public int Flags;
        public int Mode;
        private object PendingRequest;
        protected internal bool IsConnected3;
        internal int Port2;
        internal int BufferSize;
        internal int RetryCount;
        private string ResultText;
        public string Banner;
        protected internal Certificate Payload;
        protected internal Certificate ConnectionOptions;
        protected internal int State;
        protected internal int MaxPacketSize;
        protected internal bool useCompression;
        private static string[] KnownNames;
        private static string[] FullNames;
        private static byte[] CachedBytes;
        private int Stage;
        private byte[] buffer;
        private int RowCount;
        private bool IsClosed;
        private int PacketId;
        private string PendingInput;
        private string CurrentText;
        protected ISettingsStore transport;
        private App.Messaging.NtlmAuthenticator session;
        private bool keepAlive;
        private bool autoFlush;
        private App.Messaging.DigestAuthenticator outbox;
        private string localAddress;
        private ByteBuffer2 TokenReader;
        private int ExpectedLength;
        private int BytesRead;
        private bool IsFinal;
        private QueryExecution callbacks;
        private MelmeTro.core.j2cs.CoreStream coreStream;
        private bool isLocked;
        private int bytesRead;
        private string SessionToken;
        private string ServerName;
        private Certificate serverCertificate;
        private bool IsSecure;
        private bool AllowRedirect;
        private bool IsCompressed;
        private IMessageSender Listener;
        protected internal string LastToken;
        private IConnectionObserver connectionObserver;
        private QualifiedName.ParseState state;

        /// <summary>
        /// This overload passes a null socket, so no endpoint details are read and the transport
        /// gets no existing socket.
        /// </summary>
        public BufferedDataStream(object dummy1, object dummy2) : this(dummy1, null, dummy2) { }
        public BufferedDataStream(object dummy1, System.Net.Sockets.Socket clientsock, object dummy2) : base(dummy2) {
            state = new QualifiedName.ParseState();
            Stage = 0;
            state.Position = 0;
            state.Length = 0;
            state.IsComplete = true;
            buffer = DeferredResult.EmptyBytes;
            RowCount = 2048;
            PacketId = 0;
            PendingInput = ResponseParser.DecodeStringAlternate(2, 333513040, 'Ô');
            ActiveSession = 0;
            CurrentToken = ResponseParser.DecodeStringAlternate(1, 333513043, '_');
            TokenPending = false;
            CurrentText = ResponseParser.DecodeStringAlternate(8, 333513050, '¥');
            transport = null;
            HostName = ResponseParser.DecodeStringAlternate(1, 333513043, 'z');
            session = null;
            keepAlive = true;
            UseSsl = false;
            Verbose2 = false;
            timeout = 0;
            state.Name = ResponseParser.DecodeStringAlternate(6, 333513044, 'G');
            reader = new ConnectionConfig5();
            state.Data = DeferredResult.EmptyBytes;
            autoFlush = false;
            state.Buffer = DeferredResult.EmptyBytes;
            outbox = new App.Messaging.DigestAuthenticator();
            localAddress = ResponseParser.DecodeStringAlternate(3, 333513041, ')');
            TokenReader = new ByteBuffer2();
            state.CurrentToken = new ByteBuffer2();
            ExpectedLength = 0;
            BytesRead = 0;
            state.IsClosed = false;
            state.Scratch = DeferredResult.EmptyBytes;
            IsFinal = false;
            callbacks = null;
            state.IsEscaped = false;
            coreStream = null;
            IsConnected3 = true;
            Reading = true;
            Writing = false;
            isLocked = false;
            bytesRead = 0;
            state.Depth = 0;
            Port2 = 40;
            BufferSize = 0;
            RetryCount = 0;
            state.HasValue = false;
            state.Value = null;
            Alias = ResponseParser.DecodeStringFromTable(1, 851956681, 'Q');
            Flags = 4032;
            Mode = 1024;
            clientCertificate = null;
            state.Attributes = null;
            PendingRequest = null;
            state.Prefix = (string)ReturnValueCommand.DecodeTableEntry(1079442634, 3, 0, 6L);
            SessionToken = ResponseParser.DecodeStringAlternate(6, 333513044, 'i');
            ResultText = ResponseParser.DecodeStringAlternate(0, 333513042, ';');
            state.IsEmpty = false;
            ServerName = MelmeTro.Formatters.toitalic.Ⴃ(991512045, 'õ', 8);
            state.Text = ResponseParser.DecodeStringAlternate(7, 333547389, 'é');
            Banner = ResponseParser.DecodeStringFromTable(3, 851956683, 'ð');
            serverCertificate = null;
            Payload = null;
            ConnectionOptions = null;
            State = 0;
            Retries = 3;
            MaxPacketSize = 3;
            state.IsDeclared = true;
            state.IsStandalone = false;
            IsSecure = false;
            AllowRedirect = false;
            Verbose = true;
            Secure = false;
            IsCompressed = true;
            Listener = null;
            LastToken = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0002');
            UserName = null;
            connectionObserver = null;
            useCompression = true;
            state.IsResolved = false;
            Port = 0;
            ChunkSize = 0;
            state.PendingToken = new ByteBuffer2();
            Compressed = false;
            state.Encoding = (string)DaemonDataSourceFactory.ResolveName('Ã', 7, 1485140384, typeof(Subsystem.ႷႨႼ));
            state.Version = (string)DaemonDataSourceFactory.ResolveName('G', 8, 1485171872, typeof(ManagedStorage));
            state.HasDoctype = false;
            // Handlers are wired only after every field has its starting value, and the transport
            // is built only after that, so nothing reached from either step sees a half-set
            // connection.
            SetHandlers(dummy1);
            // Retries is set to 3 a second time after SetHandlers, which leaves it at 3 even if
            // anything during handler wiring changed it.
            Retries = 3;
            callbacks = new QueryExecution(this);
            // The transport is created last and takes this instance and the socket, which may be
            // null when the two-argument constructor is used.
            transport = new SocketTransportHandler(this, clientsock, dummy2);

            // With no socket, the address label and port keep the defaults set above instead of
            // being read from the endpoint.
            if (clientsock != null) {
                PendingInput = NetworkHelper.GetAddressLabel(clientsock);
                PacketId = NetworkHelper.GetEndpointPort(clientsock);
            }

            // The duplex flag is set only on Windows NT with a version above 6.0, so 6.1 and later
            // qualify while 6.0 and anything off NT keep the false value set earlier in this
            // constructor.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0)) {
                Verbose2 = true;
            }
        }
        /// <summary>
        /// Reset puts the connection fields back to the starting values the constructor uses, but
        /// it leaves the handlers, the callbacks object and the transport alone, so the same
        /// observer and transport remain in use afterward.
        /// </summary>
        public virtual void Reset() {
            state.Position = 0;
            Stage = 0;
            state.Length = 0;
            state.IsComplete = true;
            buffer = DeferredResult.EmptyBytes;
            RowCount = 2048;
            IsClosed = false;
            PacketId = 0;
            PendingInput = ResponseParser.DecodeStringAlternate(7, 333513045, '·');
            ActiveSession = 0;
            CurrentToken = ResponseParser.DecodeStringAlternate(7, 333513045, '\u009E');
            TokenPending = false;
            CurrentText = ResponseParser.DecodeStringAlternate(5, 333513047, '¯');
            HostName = ResponseParser.DecodeStringAlternate(6, 333513044, 'j');
            session = null;
            keepAlive = true;
            UseSsl = false;
            // Reset clears the duplex flag and does not check the operating system again, so after
            // a Reset it stays false even on a system where the constructor set it.
            Verbose2 = false;
            timeout = 0;
            state.Name = ResponseParser.DecodeStringAlternate(2, 333513040, 'R');
            reader = new ConnectionConfig5();
            state.Data = DeferredResult.EmptyBytes;
            autoFlush = false;
            state.Buffer = DeferredResult.EmptyBytes;
            outbox = new App.Messaging.DigestAuthenticator();
            localAddress = ResponseParser.DecodeStringAlternate(3, 333513041, 'q');
            TokenReader = new ByteBuffer2();
            state.CurrentToken = new ByteBuffer2();
            ExpectedLength = 0;
            BytesRead = 0;
            state.IsClosed = false;
            state.Scratch = DeferredResult.EmptyBytes;
            IsFinal = false;
            state.IsEscaped = false;
            coreStream = null;
            IsConnected3 = true;
            Reading = true;
            Writing = false;
            isLocked = false;
            bytesRead = 0;
            state.Depth = 0;
            // Index and Start2 are cleared here but are not assigned in the constructor, where
            // they keep whatever the base class gave them.
            Index = 0;
            Start2 = 0L;
            Port2 = 40;
            BufferSize = 0;
            RetryCount = 0;
            state.HasValue = false;
            state.Value = null;
            Alias = ResponseParser.DecodeStringFromTable(5, 851956685, 'h');
            Flags = 4032;
            Mode = 1024;
            clientCertificate = null;
            state.Attributes = null;
            PendingRequest = null;
            state.Prefix = (string)ReturnValueCommand.DecodeTableEntry(1079442634, 28, 0, 11L);
            SessionToken = ResponseParser.DecodeStringAlternate(6, 333513044, 'G');
            ResultText = ResponseParser.DecodeStringAlternate(2, 333513040, 'Z');
            state.IsEmpty = false;
            ServerName = MelmeTro.Formatters.toitalic.Ⴃ(991512034, 'I', 7);
            state.Text = ResponseParser.DecodeStringAlternate(4, 333547390, '\u0098');
            Banner = ResponseParser.DecodeStringFromTable(6, 851956686, 'õ');
            serverCertificate = null;
            Payload = null;
            ConnectionOptions = null;
            State = 0;
            Retries = 3;
            MaxPacketSize = 3;
            state.IsDeclared = true;
            state.IsStandalone = false;
            IsSecure = false;
            AllowRedirect = false;
            Verbose = true;
            Secure = false;
            IsCompressed = true;
            LastToken = ResponseParser.DecodeStringAlternate(4, 333513046, 'ú');
            UserName = null;
            useCompression = true;
            state.IsResolved = false;
            Port = 0;
            ChunkSize = 0;
            state.PendingToken = new ByteBuffer2();
            state.Encoding = (string)DaemonDataSourceFactory.ResolveName('\u0091', 4, 1485140387, typeof(MelmeTro.core.DerbyDialect));
            state.Version = (string)DaemonDataSourceFactory.ResolveName('\u0085', 7, 1485171887, typeof(AggregateOperator.SumAccumulator));
            state.HasDoctype = false;
        }
        /// <summary>
        /// An argument can fill both roles when it implements both interfaces; one that implements
        /// neither changes nothing, and an earlier handler is never cleared by this call.
        /// </summary>
        public virtual void SetHandlers(object dummy1) {
            if (dummy1 is IConnectionObserver) {
                connectionObserver = (IConnectionObserver)dummy1;
            }

            if (dummy1 is IMessageSender) {
                Listener = (IMessageSender)dummy1;
            }
        }
        /// <summary>
        /// This only detaches the observer and the sender, so later notifications have no target;
        /// the transport is left as it is.
        /// </summary>
        public virtual void ThrowPending() {
            connectionObserver = null;
            Listener = null;
        }

        /// <summary>
        /// The Load call runs only on an explicit dispose that has not already happened, and any
        /// exception from it is swallowed so the transport and value below are still released.
        /// </summary>
        public override void DisposeManaged(bool disposing) {
            if (disposing && !IsDisposed) {
                try {
                    Load(false, false);
                }
                catch (Exception) {
                }
            }

            // The transport and the parsed value are disposed on every call, whether or not
            // disposing is true, each only if it implements IDisposable.
            if (transport is IDisposable) {
                ((IDisposable)transport).Dispose();
            }

            if (state.Value is IDisposable) {
                ((IDisposable)state.Value).Dispose();
            }

            // The base class is called last, after this class has released its own resources.
            base.DisposeManaged(disposing);
        }

        /// <summary>
        /// The argument is stored directly in Reading and nothing else is changed.
        /// </summary>
        public void SetConnected(bool vInternalHalfopenCloseTimeout) {
            Reading = vInternalHalfopenCloseTimeout;
        }
        /// <summary>
        /// The host is kept in ResultText, which the constructor and Reset give a starting value,
        /// so GetHost returns that value until this is called.
        /// </summary>
        public void SetHost(string vOtherIdentificationString) {
            ResultText = vOtherIdentificationString;
        }
        public string GetHost() {
            return ResultText;
        }
        /// <summary>
        /// This reads from session, which the constructor and Reset set to null, so calling it
        /// before a session is assigned throws a NullReferenceException.
        /// </summary>
        public string UpdateTimeout() {
            return session.GetLog();
        }
    }
}
