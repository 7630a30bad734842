using System;
using nsoftware.core;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess {
	/// <summary>
	/// Sits between a HandshakeSession and an optional ISslfilterEvents listener. Settings are held
	/// in fields and in config until ConfigureSession copies them onto the session. The session's
	/// codec callbacks come back into this object and are passed on to the listener as SSL events.
	/// </summary>
	internal sealed class SslEventForwarder : ConnectionHandler2, IBlockCodec, ISSLEvents {
        /// <summary>
        /// Stays null until StartNegotiation runs ConfigureSession. Until then ForwardData and
        /// ForwardPayload throw through EnsureSession, and ReleaseEngine returns without doing
        /// anything.
        /// </summary>
        private HandshakeSession session;
        private bool isClient;
        private String certificateSubject;
        private String hostName;
        private String clientCertFile;
        private int streamSize;
        /// <summary>
        /// Changed only by FireSSLConnected and FireSSLDisconnected, which the session reaches
        /// through ResetCodec and SetCodecFlag; InitializeState resets it to false.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set only when the constructor's eventSink implements ISslfilterEvents. If it does not,
        /// this stays null and every Fire method returns without notifying anyone.
        /// </summary>
        private ISslfilterEvents events;
        private bool logEnabled;
        private bool streamOpen;
        private bool streamRead;
        private bool renegotiating;
        private bool startFlag;
        private int sessionOption;
        private String cipherSuite;
        private MelmeTro.core.WinAdminTaskExecutorFactory.ExecutorConfig config;
        /// <summary>
        /// Sets defaults for the values that ReadValue exposes, then calls InitializeState for the
        /// property-backed values. Because eventSink is tested with "is" before the cast, a sink of
        /// any other type leaves events null instead of throwing.
        /// </summary>
        public SslEventForwarder(Object eventSink, Object owner)
            : base(owner) {
            config = new MelmeTro.core.WinAdminTaskExecutorFactory.ExecutorConfig();
            events = null;
            logEnabled = true;
            config.useSsl = false;
            streamOpen = false;
            streamRead = false;
            renegotiating = false;
            config.isActive = false;
            startFlag = true;
            // Passed to session.SetBufferSize by ConfigureSession; ReadValue can replace it with a
            // parsed integer.
            config.retryCount = 1024;
            sessionOption = 0;
            config.domain = (String)ResponseParser.DecodeStringAlternate(6, 333513044, '\\');
            config.host = (String)ResponseParser.DecodeStringAlternate(5, 333513047, 'È');
            cipherSuite = ResponseParser.DecodeStringAlternate(5, 333513047, 'W');
            config.description = ResponseParser.DecodeStringAlternate(4, 333513046, '¤') as String;
            ContentType = ResponseParser.DecodeStringAlternate(3, 333513041, '\u001E');
            if (eventSink is ISslfilterEvents) {
                events = (ISslfilterEvents)eventSink;
            }
            InitializeState();
        }
        /// <summary>
        /// Returns isClient. ConfigureSession passes that value to the HandshakeSession
        /// constructor, and FireSSLServerAuthentication uses it to choose between the server and
        /// client authentication events.
        /// </summary>
        public bool StopThreads() {
            return isClient;
        }
        /// <summary>
        /// Writes isClient. The session is built only once, so a change made after the first
        /// StartNegotiation never reaches it. It still switches which authentication event
        /// FireSSLServerAuthentication raises.
        /// </summary>
        public void SetUseSsl(bool value) {
            isClient = value;
        }
        public bool GetKeepAlive() {
            return config.isEnabled;
        }
        /// <summary>
        /// config.isEnabled starts false in InitializeState and is applied through
        /// session.SetStreamMode on every ConfigureSession call.
        /// </summary>
        public void SetRequireClientCert(bool value) {
            config.isEnabled = value;
        }
        public String GetStatusDetail() {
            var value = config.serverName;
            return value as String;
        }
        /// <summary>
        /// config.serverName is applied through session.SetStreamName.
        /// </summary>
        public void SetSettingsPath(String value) {
            config.serverName = value;
        }
        public String GetStopRequested() {
            var value = config.userName;
            return value as String;
        }
        /// <summary>
        /// config.userName is applied through session.SetCertificatePath.
        /// </summary>
        public void ParseNumber(String value) {
            config.userName = value;
        }
        public String GetStatusMessage() {
            var value = certificateSubject;
            return value as String;
        }
        /// <summary>
        /// certificateSubject is applied through session.SetCertificateSubject.
        /// </summary>
        public void SetHostName(String value) {
            certificateSubject = value;
        }
        public String GetStatusText() {
            var value = hostName;
            return value as String;
        }
        /// <summary>
        /// hostName is applied through session.SetHostName.
        /// </summary>
        public void GetValueLength(String value) {
            hostName = value;
        }
        public String GetActive() {
            var value = clientCertFile;
            return value as String;
        }
        /// <summary>
        /// clientCertFile is applied through session.SetClientCertFile.
        /// </summary>
        public void SetCertificatePath(String value) {
            clientCertFile = value;
        }
        public String GetWorkerThread() {
            var value = config.password;
            return value as String;
        }
        /// <summary>
        /// config.password is applied through session.SetServerCertFile.
        /// </summary>
        public void SetServerName(String value) {
            config.password = value;
        }
        public int PumpWorker() {
            return streamSize;
        }
        /// <summary>
        /// streamSize defaults to 65535 and is applied through session.SetStreamSize.
        /// </summary>
        public void SetErrorCode(int value) {
            streamSize = value;
        }
        /// <summary>
        /// Using "as" here means ConnectionDescriptor is a reference type, so the default set in
        /// InitializeState is null.
        /// </summary>
        public ConnectionDescriptor GetCounter() {
            var value = config.options;
            return value as ConnectionDescriptor;
        }
        public void SetCertificateInfo(ConnectionDescriptor value) {
            config.options = value;
        }
        public bool IsSslConnected() {
            return connected;
        }
        /// <summary>
        /// Resets isClient, the config fields it names, the paths, streamSize, connected and
        /// options. It does not touch the values assigned directly in the constructor, such as
        /// logEnabled, useSsl or retryCount, and it leaves any existing session in place.
        /// </summary>
        public void InitializeState() {
			this.isClient = true;
			config.isEnabled = false;
			config.serverName = ResponseParser.DecodeStringFromTable(4, 851956684, 'I') as String;
			config.userName = nsoftware.IPWorks.ECertMgr.Ⴍ(7, 7, 675248336) as String;
			certificateSubject = MelmeTro.Formatters.toitalic.Ⴃ(991501421, 'K', 5);
			hostName = ReturnValueCommand.DecodeTableEntry(1079322008, 13, 8, 6L);
			clientCertFile = DaemonDataSourceFactory.ResolveName('K', 5, 1485168194, typeof(NativeSocketMethods));
			config.password = nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675249010) as String;
			// 0x0000FFFF is 65535.
			streamSize = 0x0000FFFF;
			connected = false;
			config.options = default(ConnectionDescriptor);
		}
        /// <summary>
        /// ConfigureSession must run first so the session exists before AttachStreamCodec registers
        /// this object on it. A repeat call reuses the same session and reapplies every setting
        /// except the two used by its constructor.
        /// </summary>
        public void StartNegotiation() {
            ConfigureSession();
            session.AttachStreamCodec(this);
        }
        /// <summary>
        /// Unlike the Forward methods, this tolerates a missing session and returns silently.
        /// </summary>
        public void ReleaseEngine() {
            if (session == default(HandshakeSession)) {
                return;
            }
            session.StartStream();
        }
        /// <summary>
        /// Needs StartNegotiation to have run first, otherwise EnsureSession throws. The flags are
        /// passed to WriteStreamBlock unchanged.
        /// </summary>
        public void ForwardData(byte[] buffer, int offset, int count, int flags) {
            EnsureSession();
            session.WriteStreamBlock(buffer, offset, count, flags);
        }
        /// <summary>
        /// Same precondition as ForwardData, but writes through WriteStream without flags.
        /// </summary>
        public void ForwardPayload(byte[] buffer, int offset, int count) {
            EnsureSession();
            session.WriteStream(buffer, offset, count);
        }
        /// <summary>
        /// Each branch tests the parser against one key. If HasNoSeparator is true, the current
        /// value is returned as text; otherwise a new value is parsed, stored, and a fixed string
        /// is returned. Boolean values are parsed with ValidateTokens, integers with GetCharCount
        /// and strings with GetSourceText. Any key not matched here goes to base.ReadValue. A value
        /// stored here reaches an existing session only the next time StartNegotiation runs
        /// ConfigureSession.
        /// </summary>
        protected internal override String ReadValue(QueryParser parser) {
            object result;
            if (parser.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991499039, '}', 5))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)logEnabled, 'Õ', 150);
                } else {
                    logEnabled = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675232913))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)config.useSsl, 'ǘ', 411);
                } else {
                    config.useSsl = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'õ', 278922909))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)streamOpen, 'ǋ', 392);
                } else {
                    streamOpen = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851919205, 'ã'))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)streamRead, 'ʢ', 737);
                } else {
                    streamRead = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('D', 1, 1485164931, typeof(EmptyTextFormatterH)))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)renegotiating, 'U', 22);
                } else {
                    renegotiating = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(StringResolver.DecodeString(14L, null, 994088903, 8))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)config.isActive, 'ɱ', 562);
                } else {
                    config.isActive = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.INDEXOF), 3, 1094144307))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)startFlag, 'Ȳ', 625);
                } else {
                    startFlag = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(JoinFlattener), 5, 1094129441))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)config.retryCount, 'ʆ', 709);
                } else {
                    config.retryCount = parser.GetCharCount();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333547327, '-'))) {
                if (parser.HasNoSeparator()) {
                    result = SubExpressionWrapper.ToText<object>((object)sessionOption, 'Ɣ', 471);
                } else {
                    // sessionOption is passed only to the HandshakeSession constructor, so setting
                    // it after the session exists has no effect on that session.
                    sessionOption = parser.GetCharCount();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '3', 278922827))) {
                if (parser.HasNoSeparator()) {
                    result = config.domain;
                } else {
                    config.domain = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(StringResolver.DecodeString(15L, null, 994088958, 0)) && parser.HasNoSeparator()) {
                if (session == default(HandshakeSession)) {
                    result = ResponseParser.DecodeStringAlternate(7, 333513045, 'ò');
                } else {
                    result = session.GetRemoteAddress();
                }
            } else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675233406))) {
                if (parser.HasNoSeparator()) {
                    result = config.host;
                } else {
                    config.host = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991498985, '\u0012', 3))) {
                if (parser.HasNoSeparator()) {
                    result = cipherSuite;
                } else {
                    cipherSuite = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Crc32), 0, 1094139959))) {
                if (parser.HasNoSeparator()) {
                    result = config.description;
                } else {
                    config.description = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079326118, 14, 8, 14L))) {
                if (parser.HasNoSeparator()) {
                    result = ContentType;
                } else {
                    ContentType = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(1, 333513043, ' ');
                }
            } else {
                result = base.ReadValue(parser);
            }
            return result as String;
        }
        /// <summary>
        /// Guards the Forward methods. It throws AppException when StartNegotiation has not yet
        /// created the session.
        /// </summary>
        private void EnsureSession() {
            if (session == default(HandshakeSession)) {
                throw new AppException(StringResolver.DecodeString(5L, null, 994109447, 5));
            }
        }
        /// <summary>
        /// Creates the session only once, using isClient and sessionOption, and registers this
        /// object with SetStreamEvents so the session's callbacks come back here. Every call pushes
        /// all of the remaining settings again, so later changes made through the setters or
        /// ReadValue take effect on the next call.
        /// </summary>
        private void ConfigureSession() {
            if (session == default(HandshakeSession)) {
                session = new HandshakeSession(this.isClient, sessionOption);
                session.SetStreamEvents(this);
            }
            session.SetStreamMode(this.config.isEnabled);
            session.SetStreamName(this.config.serverName);
            session.SetCertificatePath(this.config.userName);
            session.SetCertificateSubject(certificateSubject);
            session.SetHostName(hostName);
            session.SetClientCertFile(clientCertFile);
            session.SetServerCertFile(this.config.password);
            session.SetStreamSize(streamSize);
            session.SetStreamType(this.config.options);
            session.SetLogEnabled(logEnabled);
            session.SetEncrypted(this.config.useSsl);
            session.SetStreamOpen(streamOpen);
            session.SetStreamRead(streamRead);
            session.SetRenegotiating(renegotiating);
            session.SetClosing(this.config.isActive);
            session.StartStreamFlag(startFlag);
            session.SetBufferSize(this.config.retryCount);
            session.SetProxyHost(this.config.domain);
            session.SetKeyFile(this.config.host);
            session.SetCipherSuite(cipherSuite);
            session.SetCipherList(this.config.description);
            session.SetStreamPath(ContentType);
        }
        /// <summary>
        /// Like every Fire method here, this does nothing when no listener is attached.
        /// </summary>
        public void FireError2(int code, String description) {
            if (events != default(ISslfilterEvents)) {
                events.FireError(code, description);
            }
        }
        public void FireDataIn(byte[] buffer, int offset, int count) {
            if (events != default(ISslfilterEvents)) {
                events.FireDataIn(buffer, offset, count);
            }
        }
        public void FireSSLDataOut(byte[] buffer, int offset, int count) {
            if (events != default(ISslfilterEvents)) {
                events.FireSSLDataOut(buffer, offset, count);
            }
        }
        /// <summary>
        /// The connected flag is updated even when no listener is attached, so IsSslConnected stays
        /// accurate.
        /// </summary>
        public void FireSSLConnected() {
            connected = true;
            if (events != default(ISslfilterEvents)) {
                events.FireSSLConnected();
            }
        }
        public void FireSSLDisconnected() {
            // Cleared before the listener is notified, so IsSslConnected already returns false
            // when it is called from inside the event.
            connected = false;
            if (events != default(ISslfilterEvents)) {
                events.FireSSLDisconnected();
            }
        }
        /// <summary>
        /// The accept array lets the listener record its decision. With no listener, the method
        /// returns without touching accept, so whatever value the caller placed in it stands. When
        /// isClient is true the peer is a server and the server authentication event is raised;
        /// otherwise the client authentication event is raised.
        /// </summary>
        public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
            if (events == default(ISslfilterEvents)) {
                return;
            }
            if (this.isClient) {
                events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
            } else {
                events.FireSSLClientAuthentication(certEncoded, certSubject, certIssuer, status, accept);
            }
        }
        public void FireSSLStatus(string message) {
            if (events != default(ISslfilterEvents)) {
                events.FireSSLStatus(message);
            }
        }
        /// <summary>
        /// Reports the incoming block to the listener and returns count, which reports the whole
        /// block as consumed. For example, a count of 512 returns 512, whatever the offset is.
        /// </summary>
        public int ReadCodec(byte[] buffer, int offset, int count) {
            FireDataIn(buffer, offset, count);
            int length = count;
            var result = length;
            return result;
        }
        /// <summary>
        /// Reports the outgoing block to the listener; flags and reserved are not used.
        /// </summary>
        public void WriteCodec(byte[] buffer, int offset, int count, int flags, int reserved) {
            FireSSLDataOut(buffer, offset, count);
        }
        public void WriteCodecBytes(byte[] buffer) {
        }
        /// <summary>
        /// Breaks the AppException into its code and description for FireError2. The error argument
        /// is dereferenced, so it must not be null.
        /// </summary>
        public void AttachCodec(AppException error) {
            FireError2(error.GetCode(), error.GetDescription());
        }
        /// <summary>
        /// The session signals a completed connection through this callback, and it sets connected
        /// through FireSSLConnected.
        /// </summary>
        public void ResetCodec() {
            FireSSLConnected();
        }
        /// <summary>
        /// The value argument is ignored; any call marks the connection closed through
        /// FireSSLDisconnected.
        /// </summary>
        public void SetCodecFlag(bool value) {
            FireSSLDisconnected();
        }
        /// <summary>
        /// Passes completion on to ScheduleCheck, inherited from the base class.
        /// </summary>
        public void FinishCodec() {
            ScheduleCheck();
        }
        /// <summary>
        /// The runtime runs this once, before the first instance is created or a static member is
        /// used, so RegisterResourceResolver is called before any constructor runs.
        /// </summary>
        static SslEventForwarder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
	}
}
