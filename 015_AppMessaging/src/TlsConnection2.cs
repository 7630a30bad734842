/*
 * Runs the SSL/TLS record layer and handshake for one connection, in client or server role, from
 * SSL 3.0 to TLS 1.3. ProcessIncoming cuts bytes into records, DecryptRecord opens protected ones,
 * and ProcessRecord dispatches them by content type. Outgoing messages pass through SendHandshake,
 * SendRecord and WriteRecord to EncryptAndSend or SendRaw, and then on to the IRecordHandler.
 * handshakeContext holds what is being negotiated and activeContext what protects records, while
 * handshakeMessages keeps the transcript hashed for Finished, CertificateVerify and TLS 1.3 keys.
 * The state field orders the handshake, and setters must be called before Start.
 */
using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>
    /// Every method works on the fields below. Only the input assembly in ProcessIncoming and the
    /// body of WriteApplicationData take a lock, so handshake processing itself runs without one.
    /// </summary>
    internal sealed class TlsConnection2 : TlsProtocolBase
    {
        /// <summary>
        /// Values the state field takes; the code assigns them as literals. 0 follows a sent
        /// ClientHello and 1 a pre-1.3 ServerHello. 2 means a server is waiting for ClientHello. 3
        /// follows a sent or received CertificateRequest, and 4 a received Certificate. 8 means a
        /// Finished is awaited, 10 that the handshake is done and 20 that the connection is closed.
        /// 30 and 31 mark a TLS 1.3 client after ServerHello and after EncryptedExtensions.
        /// </summary>
        public const int StateStart = 0;

        public const int StateClientHello = 1;

        public const int StateServerHello = 2;

        public const int StateCertificate = 3;

        public const int StateKeyExchange = 4;

        public const int FlagSsl3 = 8;

        public const int StateDone = 10;

        public const int StateClosed = 20;

        public const int StateFinished = 30;

        public const int StateAppData = 31;

        /// <summary>
        /// Largest plaintext per record. WriteRecords splits application data into chunks of this
        /// size, BeginBuffering sizes its buffer with it, and SendCertificateRequest stops adding
        /// authorities before a message would pass it.
        /// </summary>
        public const int MaxRecordSize = 16384;

        public const int MaxFragmentFlags = 19456;

        /// <summary>
        /// Error codes passed as the first argument of MailException and ReportError. They are
        /// separate from the alert descriptions that SendAlert writes into records.
        /// </summary>
        public const int AlertBadRecord = 276;

        public const int AlertProtocol = 278;

        public const int AlertRecord = 279;

        public const int AlertInternal = 280;

        public const int AlertDecode = 286;

        /// <summary>
        /// The Has* methods below test protocolFlags against these values. The default
        /// protocolFlags of 65535 sets every bit they test.
        /// </summary>
        public const int ProtocolSsl3Flag = 12;

        public const int ProtocolTls10Flag = 48;

        public const int ProtocolTls11Flag = 192;

        public const int ProtocolTls12Flag = 768;

        public const int ProtocolTls13Flag = 3072;

        /// <summary>
        /// ProcessClientHello treats protocolFlags equal to exactly this value as TLS 1.3 only and
        /// refuses any lower version.
        /// </summary>
        public const int ProtocolMaskFlag = 12288;

        /// <summary>
        /// Comma-separated hash-signature pairs in the form that ParseSignatureAlgorithms and
        /// HasSignatureAlgorithm read. This is also the default of signatureAlgorithms.
        /// </summary>
        public const string Sha2SignatureSchemes = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";

        /// <summary>
        /// Default TLS 1.3 signature scheme names. TlsConstants2.GetSignatureSchemeId turns them
        /// into ids both when a client offers them and when a server or client matches the peer's
        /// list.
        /// </summary>
        public const string Tls13SignatureSchemes = "rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512";

        /// <summary>
        /// Default for dheGroups. A client sends key shares for these groups, and a server keeps
        /// only these groups from a peer's supported_groups.
        /// </summary>
        public const string DefaultGroups = "ffdhe_2048,ffdhe_3072";

        /// <summary>
        /// A client lists every one of these groups in supported_groups. They are also the only
        /// groups a HelloRetryRequest may select.
        /// </summary>
        public const string ExtendedGroups = "ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

        /// <summary>
        /// Role chosen at construction. It decides whether Start sends a ClientHello, which hello
        /// messages are accepted and which side sends Finished first.
        /// </summary>
        private bool isClient = true;

        /// <summary>
        /// Held for a whole WriteApplicationData call, so the records of one write are not
        /// interleaved with those of another write.
        /// </summary>
        private object writeLock = new object();

        /// <summary>
        /// Guards only the joining of pendingData with newly arrived bytes in ProcessIncoming. The
        /// records themselves are processed after the lock is released.
        /// </summary>
        private object readLock = new object();

        /// <summary>
        /// Tail of an earlier input that did not yet form a whole record. ExtractRecord saves it
        /// through SavePendingData, and ProcessIncoming puts it in front of the next input.
        /// </summary>
        private byte[] pendingData;

        /// <summary>
        /// Context whose cipher states protect records on the wire. EncryptAndSend seals with its
        /// ReadState and DecryptRecord opens with its WriteState. While it is null or reports t()
        /// false, WriteRecord sends records unencrypted.
        /// </summary>
        private TlsContext2 activeContext;

        /// <summary>
        /// Context being negotiated; handshake messages are built and parsed against it. Its cipher
        /// states move into activeContext at ChangeCipherSpec or when TLS 1.3 keys are derived.
        /// </summary>
        private TlsContext2 handshakeContext;

        /// <summary>
        /// Progress of the handshake, using the literals listed with the state constants. CanWrite,
        /// ProcessIncoming and every Process method read it to reject messages that arrive out of
        /// order.
        /// </summary>
        private int state;

        /// <summary>
        /// Transcript of handshake message bytes in the order sent and received. A new ClientHello
        /// resets it, and LogNegotiatedParameters sets it to null when the handshake ends.
        /// </summary>
        private ByteReader handshakeMessages;

        /// <summary>
        /// Server side: a pre-1.3 handshake sends a CertificateRequest, and ProcessCertificate
        /// fails when the client sends no certificate. The flag is also passed to CipherSuite.c
        /// when a suite is chosen.
        /// </summary>
        private bool requireClientCert;

        /// <summary>
        /// CreateContext checks this before a cached session's values are reused in a new
        /// handshake.
        /// </summary>
        private bool allowResumption = true;

        /// <summary>
        /// Our own certificate. SendCertificate sends it, SendCertificateVerify does nothing
        /// without it, and a server passes it to CipherSuite.c when choosing a suite.
        /// </summary>
        private Certificate2 localCertificate;

        /// <summary>
        /// On a client, the session created at ChangeCipherSpec. CreateContext uses it to reuse
        /// earlier values, and ProcessServerHello uses it to detect that the server agreed to
        /// resume.
        /// </summary>
        private TlsSession session;

        /// <summary>
        /// When false, ProcessCertificate stops after the first certificate in the peer's list, so
        /// only that one is collected and validated.
        /// </summary>
        private bool requestCertificate;

        /// <summary>
        /// True when the current handshake reuses a session. Together with isClient, it decides
        /// which side sends ChangeCipherSpec and Finished after the peer's Finished arrives.
        /// </summary>
        private bool resumed;

        /// <summary>
        /// Bit set of enabled versions. The value 65535 enables every version the Has* methods
        /// test.
        /// </summary>
        private int protocolFlags = 65535;

        /// <summary>
        /// Server-side cache: SendChangeCipherSpec stores each new session through StoreSession,
        /// and FindSession looks up the id a ClientHello offers. When this is null, no server
        /// session is ever resumed.
        /// </summary>
        private ISessionStore sessionStore;

        /// <summary>
        /// Host the client connects to. It is sent in the server_name extension, matched against
        /// the server certificate, and passed to the cached session when one is made or reused.
        /// </summary>
        private string serverName;

        /// <summary>
        /// While non-null, SendRaw appends records here instead of passing them on, so a whole
        /// flight leaves in one write when FlushBuffer runs.
        /// </summary>
        private ByteReader outputBuffer;

        /// <summary>
        /// Application data the record handler has not taken yet. ProcessApplicationData delivers
        /// it before newer data, and ReadUnreadData lets the caller drain it.
        /// </summary>
        private byte[] unreadData;

        /// <summary>
        /// Upper-cased filter handed to CipherSuite when building or choosing suites. "*" is the
        /// default.
        /// </summary>
        private string cipherFilter = "*";

        /// <summary>
        /// Bytes of a handshake message that continues in the next record. ProcessRecord joins them
        /// with that record's body before dispatching.
        /// </summary>
        private byte[] partialHandshake;

        /// <summary>
        /// Collects handshake messages when bufferHandshake is on, so FlushHandshakeBuffer can send
        /// them as one handshake record.
        /// </summary>
        private ByteReader handshakeBuffer;

        private bool bufferHandshake;

        private bool allowRenegotiation = true;

        /// <summary>
        /// Flags from the constructor. Only the top bit (2147483648) is read here: when it is set,
        /// a client skips matching the server name against the certificate.
        /// </summary>
        private int options;

        /// <summary>
        /// Allows Diffie-Hellman moduli under 1024 bits in a ServerKeyExchange. It is also passed
        /// to CipherSuite when suites are built or chosen.
        /// </summary>
        private bool allowWeakKeys;

        /// <summary>
        /// Gates LogDebug and LogBytes, which write transcripts, keys and secrets to the log when
        /// on.
        /// </summary>
        private bool debugLogging;

        /// <summary>
        /// Set once the negotiated version is a TLS 1.3 code. It switches record framing, nonce
        /// building, the Certificate format and the order of messages.
        /// </summary>
        private bool isTls13;

        private string signatureAlgorithms = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";

        private string alpnProtocols = "";

        /// <summary>
        /// Protocol the peer chose through ALPN. Start resets it to empty.
        /// </summary>
        private string negotiatedAlpn = "";

        /// <summary>
        /// Modulus size passed to InitializeGroup when a server generates Diffie-Hellman
        /// parameters.
        /// </summary>
        private int dhKeySize = 1024;

        /// <summary>
        /// Versions the client put in supported_versions. A TLS 1.3 ServerHello must name one of
        /// them.
        /// </summary>
        private ObjectList3 offeredVersions = new ObjectList3();

        /// <summary>
        /// Cipher suites from the last ClientHello. A TLS 1.3 ServerHello must pick one of them.
        /// </summary>
        private ObjectList3 offeredCipherSuites = new ObjectList3();

        private string tls13SignatureSchemes = "rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512";

        private string dheGroups = "ffdhe_2048,ffdhe_3072";

        /// <summary>
        /// KeyAgreement2 objects whose public shares the client sent. ProcessServerHello picks the
        /// one whose group matches the server's share.
        /// </summary>
        private ObjectList3 keyShares = new ObjectList3();

        private ObjectList3 offeredGroups = new ObjectList3();

        private long bytesPending;

        private static long MaxBufferedBytes = 1073741824L;

        /// <summary>
        /// Passed as the caPaths argument of ChainVerifier.ValidateChain when a peer certificate is
        /// validated.
        /// </summary>
        private string trustedHost = "";

        private long bufferLimit = MaxBufferedBytes;

        /// <summary>
        /// Set to the error given to CompleteHandshake when the listener is a ProxySocketClient,
        /// and to null on success.
        /// </summary>
        protected internal MailException lastException;

        /// <summary>
        /// Receives outgoing records through DP and decrypted data through fX. Most paths check it
        /// for null before calling it.
        /// </summary>
        private IRecordHandler recordHandler;

        /// <summary>
        /// Optional listener. Log, ReportError and certificate confirmation go through it, and
        /// ProxySocketClient and PlatformInfo subtypes receive extra calls.
        /// </summary>
        private ChallengeBase connectionEvents;

        /// <summary>
        /// Sets the role and options. Every other field keeps its default until a setter runs.
        /// </summary>
        public TlsConnection2(bool isClient, int options)
        {
            this.isClient = isClient;
            this.options = options;
        }

        public bool IsClientMode()
        {
            return this.isClient;
        }

        public void SetLocalCertificate(Certificate2 certificate)
        {
            this.localCertificate = certificate;
        }

        public void SetRequireClientCert(bool value)
        {
            this.requireClientCert = value;
        }

        public object GetSession()
        {
            return this.session;
        }

        /// <summary>
        /// Values that are not TlsSession instances, including null, are ignored and leave the
        /// current session in place.
        /// </summary>
        public void SetSession(object value)
        {
            if (value is TlsSession)
            {
                this.session = (TlsSession)value;
            }
        }

        public void SetSessionStore(ISessionStore store)
        {
            this.sessionStore = store;
        }

        public void SetProtocolFlags(int flags)
        {
            this.protocolFlags = flags;
        }

        public string GetSignatureAlgorithms()
        {
            return this.signatureAlgorithms;
        }

        public void SetSignatureAlgorithms(string value)
        {
            this.signatureAlgorithms = value;
        }

        public string GetTls13SignatureSchemes()
        {
            return this.tls13SignatureSchemes;
        }

        public void SetTls13SignatureSchemes(string value)
        {
            this.tls13SignatureSchemes = value;
        }

        public string GetDheGroups()
        {
            return this.dheGroups;
        }

        public void SetDheGroups(string value)
        {
            this.dheGroups = value;
        }

        public string GetAlpnProtocols()
        {
            return this.alpnProtocols;
        }

        public void SetAlpnProtocols(string value)
        {
            this.alpnProtocols = value;
        }

        public string GetNegotiatedAlpn()
        {
            return this.negotiatedAlpn;
        }

        public bool GetAllowWeakKeys()
        {
            return this.allowWeakKeys;
        }

        public void SetAllowWeakKeys(bool value)
        {
            this.allowWeakKeys = value;
        }

        public int GetDhKeySize()
        {
            return this.dhKeySize;
        }

        public void SetDhKeySize(int value)
        {
            this.dhKeySize = value;
        }

        public string GetTrustedHost()
        {
            return this.trustedHost;
        }

        public void SetTrustedHost(string value)
        {
            this.trustedHost = value;
        }

        /// <summary>
        /// Each Has* method tests one mask of protocolFlags and reports whether any bit in it is
        /// set.
        /// </summary>
        public bool HasSsl3()
        {
            return (this.protocolFlags & 48) != 0;
        }

        public bool HasTls10()
        {
            return (this.protocolFlags & 192) != 0;
        }

        public bool HasTls11()
        {
            return (this.protocolFlags & 768) != 0;
        }

        public bool HasTls12()
        {
            return (this.protocolFlags & 3072) != 0;
        }

        public bool HasTls13()
        {
            return (this.protocolFlags & 12288) != 0;
        }

        public void SetServerName(string name)
        {
            this.serverName = name;
        }

        public string GetCipherFilter()
        {
            return this.cipherFilter;
        }

        /// <summary>
        /// Null or empty becomes "*". The stored filter is upper-cased, so "aes" is kept as "AES".
        /// </summary>
        public void SetCipherFilter(string filter)
        {
            if (filter == null || filter.Length == 0)
            {
                filter = "*";
            }
            this.cipherFilter = filter.ToUpper();
        }

        public bool GetAllowResumption()
        {
            return this.allowResumption;
        }

        public void SetAllowResumption(bool value)
        {
            this.allowResumption = value;
        }

        public bool GetRequestCertificate()
        {
            return this.requestCertificate;
        }

        public void SetRequestCertificate(bool value)
        {
            this.requestCertificate = value;
        }

        public void SetAllowRenegotiation(bool value)
        {
            this.allowRenegotiation = value;
        }

        public bool GetAllowRenegotiation()
        {
            return this.allowRenegotiation;
        }

        public bool IsResumed()
        {
            return this.resumed;
        }

        /// <summary>
        /// True while state is neither 10 (handshake done) nor 20 (closed). The write paths loop on
        /// WaitForHandshake until it turns false.
        /// </summary>
        public bool CanWrite()
        {
            return this.state != 10 && this.state != 20;
        }

        public object GetLocalCertificate()
        {
            return null;
        }

        /// <summary>
        /// Begins a handshake. Both contexts are dropped so negotiation starts from scratch. A
        /// client sends its hello at once; a server only moves to state 2 and waits for
        /// ProcessIncoming to deliver a ClientHello. Any failure goes through HandleException
        /// before being rethrown as MailException.
        /// </summary>
        public void Start(IRecordHandler handler)
        {
            this.recordHandler = handler;
            try
            {
                this.activeContext = (this.handshakeContext = null);
                this.negotiatedAlpn = "";
                if (this.isClient)
                {
                    this.StartClientHandshake();
                }
                else
                {
                    this.state = 2;
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// The first call sends a warning close_notify, ignoring any send error, and marks the
        /// connection closed. Only a later call, made when state is already 20, drops the record
        /// handler.
        /// </summary>
        public void Close()
        {
            if (this.state != 20)
            {
                try
                {
                    this.SendAlert(1, 0);
                }
                catch (Exception)
                {
                }
                this.state = 20;
                return;
            }
            this.recordHandler = null;
        }

        public bool HasUnreadData()
        {
            return this.unreadData != null;
        }

        /// <summary>
        /// Requires unreadData to be non-null (see HasUnreadData). count is clamped to the room
        /// left in buffer and to the stored bytes. With 10 stored bytes and count 4, four are
        /// copied and the other 6 stay for the next call; copying all 10 sets unreadData to null.
        /// </summary>
        public int ReadUnreadData(byte[] buffer, int offset, int count)
        {
            count = Math.Min(buffer.Length - offset, count);
            count = Math.Min(this.unreadData.Length, count);
            ArrayUtil.Copy(this.unreadData, 0, buffer, offset, count);
            if (count < this.unreadData.Length)
            {
                this.unreadData = StringUtilities.CopyRange(this.unreadData, count, this.unreadData.Length - count);
            }
            else
            {
                this.unreadData = null;
            }
            return count;
        }

        /// <summary>
        /// Entry point for bytes from the transport; empty input is ignored. The saved partial
        /// record is joined with the new bytes under readLock, then ProcessRecords consumes as many
        /// whole records as it can. A failure goes through HandleException and is rethrown as
        /// MailException. If processing ended in the closed state, the handler is told through RDG.
        /// </summary>
        public void ProcessIncoming(byte[] data, int offset, int count)
        {
            if (count == 0)
            {
                return;
            }
            Exception failure = null;
            ByteReader input = null;
            lock (this.readLock)
            {
                // A partial record left from the previous call must come first, so that its header
                // and body stay contiguous with the bytes that complete it.
                int pendingLength = (this.pendingData != null) ? this.pendingData.Length : 0;
                input = new ByteReader(pendingLength + count);
                if (pendingLength > 0)
                {
                    input.F(this.pendingData);
                }
                input.p(data, offset, count);
            }
            try
            {
                this.ProcessRecords(input);
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            if (failure != null)
            {
                this.HandleException(failure);
                if (failure is MailException)
                {
                    throw (MailException)failure;
                }
                throw new MailException(failure);
            }
            else if (this.state == 20 && this.recordHandler != null)
            {
                this.recordHandler.RDG(true);
            }
        }

        /// <summary>
        /// Sends application data. Once the connection is closed, the bytes pass straight to the
        /// handler's DP without encryption. Otherwise the caller waits in WaitForHandshake until
        /// the handshake finishes, and the data is then cut into records. Errors are reported and
        /// surfaced as MailException.
        /// </summary>
        public void WriteApplicationData(byte[] data, int offset, int count, int mode)
        {
            lock (this.writeLock)
            {
                if (this.state == 20 && this.recordHandler != null)
                {
                    this.recordHandler.DP(data, offset, count, mode, count);
                }
                else
                {
                    while (this.CanWrite())
                    {
                        this.WaitForHandshake();
                    }
                    try
                    {
                        this.WriteRecords(data, offset, count, mode);
                    }
                    catch (Exception ex)
                    {
                        this.HandleException(ex);
                        if (!(ex is MailException))
                        {
                            throw new MailException(ex);
                        }
                        throw;
                    }
                }
            }
        }

        public void SetConnectionEvents(ChallengeBase events)
        {
            this.connectionEvents = events;
        }

        public void SetBufferHandshake(bool value)
        {
            this.bufferHandshake = value;
        }

        /// <summary>
        /// Picks the hash helper used for key exchange signatures. CreateTlsHashAlgorithm is used
        /// when a context reports c() and is neither SSL 3.0 nor TLS 1.2; otherwise
        /// CreateHashAlgorithm. activeContext is checked first, and handshakeContext only when that
        /// check gives false.
        /// </summary>
        private DigestBase CreateHash(string algorithm)
        {
            bool useTlsHash = this.activeContext != null && this.activeContext.c() && !this.activeContext.IsSsl30() && !this.activeContext.IsTls12();
            if (!useTlsHash)
            {
                useTlsHash = (this.handshakeContext != null && this.handshakeContext.c() && !this.handshakeContext.IsSsl30() && !this.handshakeContext.IsTls12());
            }
            if (useTlsHash)
            {
                return CryptoHelper.CreateTlsHashAlgorithm(algorithm);
            }
            return CryptoHelper.CreateHashAlgorithm(algorithm);
        }

        /// <summary>
        /// Reports an error without throwing: the handler receives a MailException, and a
        /// PlatformInfo listener receives the code and text.
        /// </summary>
        private void ReportError(int code, string message)
        {
            if (this.recordHandler != null)
            {
                this.recordHandler.RDJ(new MailException(code, message));
            }
            if (this.connectionEvents != null)
            {
                PlatformInfo sink = this.connectionEvents as PlatformInfo;
                if (sink != null)
                {
                    sink.CC(code, message);
                }
            }
        }

        /// <summary>
        /// Central failure path. It wraps errors that are not MailException and notifies handler
        /// and listener. Unless the handshake had already completed (state 10), it ends the
        /// handshake through CompleteHandshake, so a ProxySocketClient listener gets the error and
        /// the handler's Sb is called.
        /// </summary>
        private void HandleException(Exception exception)
        {
            MailException error;
            if (exception is MailException)
            {
                error = (MailException)exception;
            }
            else
            {
                error = new MailException(exception);
            }
            if (this.recordHandler != null)
            {
                this.recordHandler.RDJ(error);
            }
            if (this.connectionEvents != null)
            {
                PlatformInfo sink = this.connectionEvents as PlatformInfo;
                if (sink != null)
                {
                    sink.CC(error.ErrorCodeValue(), exception.Message);
                }
            }
            if (this.state != 10)
            {
                this.CompleteHandshake(error);
            }
        }

        private void Log(string message)
        {
            if (this.connectionEvents != null)
            {
                this.connectionEvents.RRl(message);
            }
        }

        /// <summary>
        /// Lets the listener overrule certificate validation. The one-element array starts true
        /// only when errorCode is zero, and the listener may change it; a non-zero code is put in
        /// front of the message in hex. Without a listener, the result is simply whether errorCode
        /// is zero.
        /// </summary>
        private bool ConfirmCertificate(byte[] certificateData, Certificate2 certificate, uint errorCode, string message)
        {
            if (this.connectionEvents != null)
            {
                bool[] accept = new bool[]
                {
                    errorCode == TlsConstants2.ErrorCodeZero
                };
                if (errorCode != TlsConstants2.ErrorCodeZero)
                {
                    message = "[" + StringUtilities.ToHexUpper((int)errorCode) + "] " + message;
                }
                this.connectionEvents.DK(certificateData, certificate.GetSubjectName(), certificate.GetRawDistinguishedName(), message, accept);
                return accept[0];
            }
            return errorCode == TlsConstants2.ErrorCodeZero;
        }

        /// <summary>
        /// Signals the end of the handshake, which succeeded when error is null. A
        /// ProxySocketClient listener gets the error, which is also kept in lastException, and the
        /// handler's Sb is called.
        /// </summary>
        private void CompleteHandshake(MailException error)
        {
            if (this.connectionEvents != null && this.connectionEvents is ProxySocketClient)
            {
                ProxySocketClient client = (ProxySocketClient)this.connectionEvents;
                this.lastException = error;
                client.OnSslHandshakeComplete(error);
            }
            if (this.recordHandler != null)
            {
                this.recordHandler.Sb();
            }
        }

        /// <summary>
        /// Delegates the wait to the handler's SS; nothing happens when no handler is set.
        /// </summary>
        private void WaitForHandshake()
        {
            if (this.recordHandler != null)
            {
                this.recordHandler.SS();
            }
        }

        /// <summary>
        /// Starts collecting raw records. It is paired with FlushBuffer, placed in a finally block
        /// by its callers, so a flight that fails midway still sends what was built.
        /// </summary>
        private void BeginBuffering()
        {
            this.outputBuffer = new ByteReader(16384);
        }

        /// <summary>
        /// The field is cleared before SendRaw runs; otherwise SendRaw would append the buffer to
        /// itself instead of passing it to the handler.
        /// </summary>
        private void FlushBuffer()
        {
            ByteReader buffered = this.outputBuffer;
            this.outputBuffer = null;
            this.SendRaw(buffered);
        }

        /// <summary>
        /// Used only when bufferHandshake is on. SendHandshake then appends each message here
        /// instead of sending a record.
        /// </summary>
        private void BeginHandshakeBuffering()
        {
            this.handshakeBuffer = new ByteReader();
        }

        /// <summary>
        /// Sends all collected handshake messages as one record of content type 22 (handshake) with
        /// the negotiated version. Clearing the field first lets SendHandshake send directly again.
        /// </summary>
        private void FlushHandshakeBuffer()
        {
            ByteReader buffered = this.handshakeBuffer;
            this.handshakeBuffer = null;
            this.SendRecord(22, this.handshakeContext.ProtocolVersion, buffered);
        }

        /// <summary>
        /// Splits data into records of at most 16384 bytes: 40000 bytes go out as 16384, 16384 and
        /// 7232. Each chunk checks CanWrite again before it is written. Mode 2 passes a copy of
        /// each chunk to RDX and mode 3 passes null; other modes report nothing.
        /// </summary>
        private void WriteRecords(byte[] data, int offset, int count, int mode)
        {
            int remaining = count;
            while (remaining > 0)
            {
                int chunk = Math.Min(16384, remaining);
                while (this.CanWrite())
                {
                    this.WaitForHandshake();
                }
                this.WriteRecord(23, this.activeContext.ProtocolVersion, data, offset, chunk);
                if (mode == 2 && this.recordHandler != null)
                {
                    byte[] sent = StringUtilities.CopyRange(data, offset, chunk);
                    this.recordHandler.RDX(sent);
                }
                else if (mode == 3 && this.recordHandler != null)
                {
                    this.recordHandler.RDX(null);
                }
                offset += chunk;
                remaining -= chunk;
            }
        }

        /// <summary>
        /// Sends the whole content of payload, from offset 0, as one record of the given type and
        /// version.
        /// </summary>
        private void SendRecord(byte contentType, short version, ByteReader payload)
        {
            this.WriteRecord(contentType, version, payload.w(), 0, payload.i());
        }

        /// <summary>
        /// Builds the 5-byte record header and the body. It then encrypts through EncryptAndSend
        /// once activeContext reports t(), or sends the record in clear. TLS 1.3 always writes
        /// version 769 in the record header.
        /// </summary>
        private void WriteRecord(byte contentType, short version, byte[] data, int offset, int count)
        {
            if (this.isTls13)
            {
                version = 769;
            }
            ByteReader record = this.CreateRecord(contentType, version);
            record.p(count);
            record.p(data, offset, count);
            if (this.activeContext != null && this.activeContext.t())
            {
                record.c();
                this.EncryptAndSend(record);
                return;
            }
            this.SendRaw(record);
        }

        /// <summary>
        /// Fills in the length, then appends the message to the transcript before sending, so every
        /// later hash (Finished, CertificateVerify, TLS 1.3 keys) includes it. With bufferHandshake
        /// on and handshakeBuffer open, the message is only collected.
        /// </summary>
        private void SendHandshake(ByteReader message)
        {
            this.SetHandshakeLength(message);
            this.handshakeMessages.F(message.y());
            if (this.bufferHandshake && this.handshakeBuffer != null)
            {
                this.handshakeBuffer.F(message.y());
                return;
            }
            this.SendRecord(22, this.handshakeContext.ProtocolVersion, message);
        }

        /// <summary>
        /// A handshake message starts with a one-byte type and a three-byte length that excludes
        /// those four header bytes, so a 40-byte message gets 36. CreateHandshake reserved this
        /// field, which is written at offset 1.
        /// </summary>
        private void SetHandshakeLength(ByteReader message)
        {
            int length = message.i() - 4;
            message.c(1, length);
        }

        /// <summary>
        /// Sends a fatal alert (level 2) and throws, so the code after a call to it does not run.
        /// </summary>
        private void FailWithAlert(int alert, string message)
        {
            this.SendAlert(2, alert);
            throw new MailException(message);
        }

        /// <summary>
        /// Encrypts one plaintext record built by WriteRecord and sends it. The header is read back
        /// first. For TLS 1.3 the outer header always says application data (23) with version 769,
        /// and the real type travels inside the ciphertext. Suites reporting OO() take the AEAD
        /// path; the others get an explicit IV, a MAC and block padding before encryption.
        /// </summary>
        private void EncryptAndSend(ByteReader record)
        {
            byte contentType = record.p();
            byte innerType = contentType;
            short version = record.M();
            if (this.isTls13)
            {
                version = 769;
                contentType = 23;
            }
            int length = (int)record.M();
            ByteReader plain = new ByteReader();
            int blockSize = this.activeContext.ReadState.L.H();
            if (this.activeContext.ReadState.L.OO())
            {
                ByteReader nonce = new ByteReader();
                ByteReader additionalData = new ByteReader();
                // Sequence number of the outgoing state. It feeds the nonce, and before TLS 1.3
                // also the additional data and the MAC.
                long sequence = this.activeContext.ReadState.O();
                // The TLS 1.3 nonce is the state's IV with the sequence number XORed into its last
                // 8 bytes (see ComputeNonce). Earlier versions build the nonce from ReadState.j()
                // followed by the 8-byte sequence, which also goes in clear in front of the
                // ciphertext. Their additional data is sequence, type, version and length.
                if (this.isTls13)
                {
                    byte[] iv = this.activeContext.ReadState.j();
                    nonce.F(this.ComputeNonce(iv, sequence));
                }
                else
                {
                    nonce.F(this.activeContext.ReadState.j());
                    nonce.bO(sequence);
                    additionalData.bO(sequence);
                    additionalData.L(contentType);
                    additionalData.bA(version);
                    additionalData.p(length);
                }
                this.activeContext.ReadState.L.y(nonce.y(), additionalData.y(), null);
                this.LogBytes("AEAD encrypt Nonce", nonce.y());
                this.LogBytes("AEAD encrypt additional_data", additionalData.y());
                this.LogBytes("AEAD encrypt Key", this.activeContext.ReadState.L.Q());
                byte[] content = record.bt(length);
                // TLS 1.3 inner plaintext is the content, then the real content type, then
                // paddingLength zero bytes. With paddingLength 0, a 100-byte body becomes 101
                // bytes ending in the type. DecryptRecord reverses this by stripping trailing
                // zeros.
                if (this.isTls13)
                {
                    this.LogBytes("AEAD plainText", content);
                    int paddingLength = 0;
                    byte[] padded = new byte[content.Length + 1 + paddingLength];
                    ArrayUtil.Copy(content, 0, padded, 0, content.Length);
                    padded[content.Length] = innerType;
                    for (int i = 0; i < paddingLength; i++)
                    {
                        padded[content.Length + i + 1] = 0;
                    }
                    content = padded;
                    this.LogBytes("AEAD plainTextWithPadding", padded);
                }
                byte[] encrypted = this.activeContext.ReadState.L.c(content);
                this.LogBytes("AEAD encrypted data+tag", encrypted);
                ByteReader output = this.CreateRecord(contentType, version);
                // TLS 1.3 sends only the sealed bytes. Earlier versions put the 8-byte sequence in
                // front as an explicit nonce, so the record length is 8 plus the sealed size.
                if (this.isTls13)
                {
                    output.p(encrypted.Length);
                    output.F(encrypted);
                }
                else
                {
                    output.p(8 + encrypted.Length);
                    output.bO(sequence);
                    output.F(encrypted);
                }
                this.SendRaw(output);
                return;
            }
            // When ReadState.L.Ou() is false, TLS 1.1 and later put a random explicit IV of one
            // block in front of the data. The MAC below does not cover it.
            if (!this.activeContext.ReadState.L.Ou() && this.activeContext.IsTls11OrLater())
            {
                byte[] explicitIv = CryptoHelper.GenerateRandomBytes(blockSize);
                plain.F(explicitIv);
            }
            byte[] body = record.bt(length);
            plain.F(body);
            long recordSequence = this.activeContext.ReadState.O();
            // The MAC covers only the body, together with the sequence number and the outer
            // content type.
            this.AppendMac(body, plain, recordSequence, contentType);
            // Block padding: padding+1 bytes, each holding the value padding, bring the length to
            // a block multiple. With blockSize 16 and 37 bytes, (37+1)%16 is 6, so padding is 10
            // and 11 bytes make 48. With 31 bytes the result is 16, which equals blockSize and
            // becomes 0, adding a single byte.
            if (!this.activeContext.ReadState.L.Ou())
            {
                int plainLength = plain.i();
                int padding = blockSize - (plainLength + 1) % blockSize;
                if (padding == blockSize)
                {
                    padding = 0;
                }
                for (int j = 0; j < padding; j++)
                {
                    plain.v(padding);
                }
                plain.v(padding);
            }
            byte[] cipherText = this.activeContext.ReadState.L.c(plain.y());
            ByteReader result = this.CreateRecord(contentType, version);
            result.p(cipherText.Length);
            result.F(cipherText);
            this.SendRaw(result);
        }

        /// <summary>
        /// Hands a finished record to the handler, or appends it to outputBuffer while buffering is
        /// on. With neither a buffer nor a handler, nothing is sent.
        /// </summary>
        private void SendRaw(ByteReader record)
        {
            byte[] data = record.w();
            int length = record.i();
            if (this.outputBuffer == null)
            {
                if (this.recordHandler != null)
                {
                    this.recordHandler.DP(data, 0, length, 1, length);
                    return;
                }
            }
            else
            {
                this.outputBuffer.p(data, 0, length);
            }
        }

        /// <summary>
        /// Starts a record with content type and version; the caller appends the length and the
        /// body.
        /// </summary>
        private ByteReader CreateRecord(byte contentType, short version)
        {
            ByteReader record = new ByteReader();
            record.L(contentType);
            record.bA(version);
            return record;
        }

        /// <summary>
        /// Starts a handshake message with its type and a three-byte length of 0.
        /// SetHandshakeLength overwrites that length once the body is complete.
        /// </summary>
        private ByteReader CreateHandshake(byte messageType)
        {
            ByteReader message = new ByteReader();
            message.L(messageType);
            message.bw(0);
            return message;
        }

        /// <summary>
        /// Reads a length-prefixed list of integers into values. sizeBytes (1 to 4) is the width of
        /// the total length and intSize (1 to 4) the width of each item; any other width throws.
        /// Returns the bytes consumed: sizeBytes 1, intSize 2 and total 4 give two values and
        /// return 5. Callers compare the result with the data length to detect stray bytes.
        /// </summary>
        private static int ReadIntList(ByteReader reader, int sizeBytes, int intSize, ObjectList3 values)
        {
            int read = 0;
            int total = 0;
            switch (sizeBytes)
            {
                case 1:
                    total = (int)reader.p();
                    break;
                case 2:
                    total = (int)reader.M();
                    break;
                case 3:
                    total = reader.Ti();
                    break;
                case 4:
                    total = reader.Td();
                    break;
                default:
                    throw new MailException("Invalid sizeBytes=" + sizeBytes);
            }
            while (read < total)
            {
                int value;
                switch (intSize)
                {
                    case 1:
                        value = (int)reader.p();
                        break;
                    case 2:
                        value = (int)reader.M();
                        break;
                    case 3:
                        value = reader.Ti();
                        break;
                    case 4:
                        value = reader.Td();
                        break;
                    default:
                        throw new MailException("Invalid intSize=" + intSize);
                }
                values.Add(value);
                read += intSize;
            }
            return read + sizeBytes;
        }

        /// <summary>
        /// Reads a length-prefixed block of extensions. Each has a type of typeSize bytes (0 means
        /// no type is read), an item length of itemLengthSize bytes, and that many data bytes;
        /// types and data go to types and items. Returns bytes consumed including the prefix: with
        /// sizeBytes 2 and one extension of 2-byte type, 2-byte length and 5 data bytes, total is 9
        /// and the result 11.
        /// </summary>
        private static int ReadExtensions(ByteReader reader, int sizeBytes, int typeSize, int itemLengthSize, ObjectList3 types, ObjectList3 items)
        {
            int read = 0;
            int total = 0;
            switch (sizeBytes)
            {
                case 1:
                    total = (int)reader.p();
                    break;
                case 2:
                    total = (int)reader.M();
                    break;
                case 3:
                    total = reader.Ti();
                    break;
                case 4:
                    total = reader.Td();
                    break;
                default:
                    throw new MailException("Invalid sizeBytes=" + sizeBytes);
            }
            read += sizeBytes;
            while (read < total + sizeBytes)
            {
                switch (typeSize)
                {
                    case 0:
                        break;
                    case 1:
                        types.Add((int)reader.p());
                        break;
                    case 2:
                        types.Add((int)reader.M());
                        break;
                    case 3:
                        types.Add(reader.Ti());
                        break;
                    case 4:
                        types.Add(reader.Td());
                        break;
                    default:
                        throw new MailException("Invalid typeSize=" + typeSize);
                }
                read += typeSize;
                int itemLength = 0;
                switch (itemLengthSize)
                {
                    case 1:
                        itemLength = (int)reader.p();
                        break;
                    case 2:
                        itemLength = (int)reader.M();
                        break;
                    case 3:
                        itemLength = reader.Ti();
                        break;
                    case 4:
                        itemLength = reader.Td();
                        break;
                    default:
                        throw new MailException("Invalid itemLenSize=" + itemLengthSize);
                }
                read += itemLengthSize;
                byte[] item = reader.bt(itemLength);
                read += itemLength;
                items.Add(item);
            }
            return read;
        }

        /// <summary>
        /// Client side, TLS 1.3: checks the server's EncryptedExtensions. server_name (0) is
        /// skipped and supported_groups (10) must parse exactly. ALPN (16) is accepted only if the
        /// client offered protocols, and it sets negotiatedAlpn. Every other type ends the
        /// handshake with alert 47. On success the state becomes 31, in which CertificateRequest or
        /// Certificate is accepted; the caller checks the returned size against the message length.
        /// </summary>
        private int ReadEncryptedExtensions(ByteReader reader)
        {
            ObjectList3 types = new ObjectList3();
            ObjectList3 values = new ObjectList3();
            int read = TlsConnection2.ReadExtensions(reader, 2, 2, 2, types, values);
            for (int i = 0; i < types.Size(); i++)
            {
                int extensionType = (int)types.Get(i);
                switch (extensionType)
                {
                    case 0:
                        {
                            byte[] data = (byte[])values.Get(i);
                            if (data.Length != 0)
                            {
                                ByteReader nameReader = new ByteReader(data);
                                nameReader.M();
                                nameReader.p();
                                int nameLength = (int)nameReader.M();
                                nameReader.bt(nameLength);
                            }
                            break;
                        }
                    case 1:
                        this.FailWithAlert(47, "Not supported extension: EXT_MAX_FRAGMENT_LENGTH");
                        break;
                    case 10:
                        {
                            byte[] data = (byte[])values.Get(i);
                            ByteReader groupReader = new ByteReader(data);
                            ObjectList3 groups = new ObjectList3();
                            if (TlsConnection2.ReadIntList(groupReader, 2, 2, groups) != data.Length)
                            {
                                this.FailWithAlert(50, "Invalid EXT_SUPPORTED_GROUPS size.");
                            }
                            break;
                        }
                    case 14:
                        this.FailWithAlert(47, "Not supported extension: EXT_USE_SRTP");
                        break;
                    case 15:
                        this.FailWithAlert(47, "Not supported extension: EXT_HEARTBEAT");
                        break;
                    case 16:
                        {
                            if (StringUtilities.IsNullOrEmpty(this.alpnProtocols))
                            {
                                this.FailWithAlert(47, "Not supported extension: EXT_ALPN");
                            }
                            // The ALPN body is a two-byte list length followed by one-byte-length
                            // names. Only the first name is taken.
                            ByteReader alpnReader = new ByteReader((byte[])values.Get(i));
                            alpnReader.M();
                            this.negotiatedAlpn = StringUtilities.ToText(alpnReader.bt((int)alpnReader.p()));
                            break;
                        }
                    case 19:
                        this.FailWithAlert(47, "Not supported extension: EXT_CLIENT_CERTIFICATE_TYPE");
                        break;
                    case 42:
                        this.FailWithAlert(47, "Not supported extension: EXT_EARLY_DATA");
                        break;
                    default:
                        this.FailWithAlert(47, "Not supported extension: " + extensionType);
                        break;
                }
            }
            this.state = 31;
            return read;
        }

        /// <summary>
        /// Parses a NewSessionTicket only to check its length; the ticket itself is discarded. A
        /// one-byte-length nonce is present only when the handshake version code is 32533. Returns
        /// the bytes read so the caller can compare them with the message length.
        /// </summary>
        private int ReadNewSessionTicket(ByteReader reader)
        {
            int read = 0;
            reader.Td();
            read += 4;
            reader.Td();
            read += 4;
            if (this.handshakeContext.ProtocolVersion == 32533)
            {
                int nonceLength = (int)reader.p();
                read++;
                reader.bt(nonceLength);
                read += nonceLength;
            }
            int ticketLength = (int)reader.M();
            read += 2;
            byte[] ticket = reader.bt(ticketLength);
            read += ticket.Length;
            ObjectList3 types = new ObjectList3();
            ObjectList3 values = new ObjectList3();
            read += TlsConnection2.ReadExtensions(reader, 2, 2, 2, types, values);
            return read;
        }

        /// <summary>
        /// Handles one whole record. After close, the raw bytes go straight to the handler.
        /// Otherwise the record is decrypted when activeContext uses AEAD for incoming data. Under
        /// TLS 1.3 only records with outer type 23 are decrypted, so plaintext records of other
        /// types still pass. The record is then dispatched on its content type.
        /// </summary>
        private void ProcessRecord(ByteReader record)
        {
            ByteReader data = record;
            if (this.state == 20)
            {
                this.DeliverData(data.w(), 0, data.i());
                return;
            }
            byte contentType = data.N(0);
            if (this.activeContext != null && this.activeContext.WriteUsesAead() && (!this.isTls13 || contentType == 23))
            {
                data = this.DecryptRecord(data);
            }
            // Before any context exists, this only checks that some version is enabled, since
            // GetHighestVersion throws otherwise; its result is not kept.
            if (this.activeContext == null && this.handshakeContext == null)
            {
                this.GetHighestVersion();
            }
            int length = 0;
            // A handshake message split across records: the saved bytes are joined with this
            // record's body, skipping its 5-byte header, and the whole is treated as handshake
            // data.
            if (this.partialHandshake != null)
            {
                byte[] combined = TlsConstants2.ConcatTwoArrays(this.partialHandshake, data.H(5));
                data = new ByteReader(combined);
                contentType = 22;
                length = combined.Length;
                this.partialHandshake = null;
            }
            else
            {
                contentType = data.p();
                data.M();
                length = (int)data.M();
            }
            switch (contentType)
            {
                case 20:
                    this.ProcessChangeCipherSpec();
                    return;
                case 21:
                    this.ProcessAlert(data);
                    return;
                case 22:
                    this.ProcessHandshakeRecord(data, length);
                    return;
                case 23:
                    this.ProcessApplicationData(data, length);
                    return;
            }
            // An unknown content type is accepted only by a server waiting for ClientHello (state
            // 2), which tries to parse an SSL 2.0-format hello. Anywhere else it is an error.
            if (this.state != 2)
            {
                throw new MailException(278, "SSL data packet with unknown Content Type");
            }
            this.ProcessSsl2Record(record);
        }

        /// <summary>
        /// Parses an SSL 2.0-format record. The top bit of the two-byte header is masked off to get
        /// the length: 0x80 0x2E gives 46. Only message type 1 (ClientHello) is accepted. It starts
        /// a new transcript with the body after the header, which later hashes need.
        /// </summary>
        private void ProcessSsl2Record(ByteReader record)
        {
            record.c();
            int length = (int)(record.M() & 32767);
            byte messageType = record.p();
            if (messageType != 1)
            {
                throw new MailException(278, "SSL 2.0 not supported");
            }
            this.handshakeMessages = new ByteReader();
            this.AppendHandshakeMessage(messageType, record, 2, length);
            this.ProcessSsl2ClientHello(record);
        }

        /// <summary>
        /// Appends bytes to the transcript; type 0 (HelloRequest) is never included.
        /// </summary>
        private void AppendHandshakeMessage(byte messageType, ByteReader source, int offset, int count)
        {
            if (messageType == 0)
            {
                return;
            }
            this.handshakeMessages.p(source.w(), offset, count);
        }

        /// <summary>
        /// TLS 1.3 per-record nonce: copies iv and XORs the 64-bit sequence number, most
        /// significant byte first, into its last 8 bytes. If those bytes end 0x10 0x20 and the
        /// sequence is 258, they become 0x11 0x22. The IV must be at least 8 bytes long.
        /// </summary>
        internal byte[] ComputeNonce(byte[] iv, long sequence)
        {
            byte[] result = StringUtilities.CloneBytes(iv);
            for (int i = 0; i < 8; i++)
            {
                result[result.Length - i - 1] ^= (byte)(sequence >> i * 8 & 255L);
            }
            return result;
        }

        /// <summary>
        /// Opens one protected record with activeContext.WriteState and returns a plaintext record
        /// with the same header layout. A record too short for its tag sends alert 50. A failed
        /// AEAD open, bad padding or a bad MAC sends alert 20. Each case then throws MailException
        /// 286, with details only in the debug log.
        /// </summary>
        private ByteReader DecryptRecord(ByteReader record)
        {
            ByteReader result = new ByteReader();
            byte contentType = record.p();
            short version = record.M();
            int length = (int)record.M();
            if (this.activeContext.WriteState.L.OO())
            {
                ByteReader nonce = new ByteReader();
                ByteReader additionalData = new ByteReader();
                byte[] encrypted = PlatformInfo.EmptyBytes;
                byte[] tag = PlatformInfo.EmptyBytes;
                // A TLS 1.3 record must be longer than the tag, since at least the inner content
                // type is sealed. The nonce comes from ComputeNonce, and the last L.i() bytes of
                // the body are taken as the tag.
                if (this.isTls13)
                {
                    if (length <= this.activeContext.WriteState.L.i())
                    {
                        this.SendAlert(2, 50);
                        throw new MailException(286, "AEAD encrypted packet is too short.");
                    }
                    byte[] iv = this.activeContext.WriteState.j();
                    long sequence = this.activeContext.WriteState.O();
                    nonce.F(this.ComputeNonce(iv, sequence));
                    encrypted = record.bt(record.O() - this.activeContext.WriteState.L.i());
                    tag = record.bt(this.activeContext.WriteState.L.i());
                }
                else
                {
                    // Earlier versions carry an 8-byte explicit nonce before the ciphertext;
                    // length 40 with a 16-byte tag leaves dataLength 16. The full nonce is L.F()
                    // followed by the explicit part. The additional data is sequence, type,
                    // version and dataLength.
                    if (length < 8 + this.activeContext.WriteState.L.i())
                    {
                        this.SendAlert(2, 50);
                        throw new MailException(286, "AEAD encrypted packet is too short.");
                    }
                    long sequence = this.activeContext.WriteState.O();
                    byte[] explicitNonce = record.bt(8);
                    int dataLength = length - 8 - this.activeContext.WriteState.L.i();
                    nonce.F(this.activeContext.WriteState.L.F());
                    nonce.F(explicitNonce);
                    additionalData.bO(sequence);
                    additionalData.L(contentType);
                    additionalData.bA(version);
                    additionalData.p(dataLength);
                    encrypted = record.bt(dataLength);
                    tag = record.bt(this.activeContext.WriteState.L.i());
                }
                try
                {
                    this.activeContext.WriteState.L.y(nonce.y(), additionalData.y(), tag);
                    this.LogBytes("AEAD decrypt Nonce", nonce.y());
                    this.LogBytes("AEAD decrypt additional_data", additionalData.y());
                    this.LogBytes("AEAD decrypt tag", tag);
                    this.LogBytes("AEAD encrypt Key", this.activeContext.WriteState.L.Q());
                    this.LogBytes("AEAD encrypted data", encrypted);
                    byte[] plain = this.activeContext.WriteState.L.x(encrypted);
                    // Strips TLS 1.3 padding: trailing zero bytes are dropped and the last
                    // non-zero byte is the real content type. For plaintext ending in data, 22, 0,
                    // 0, zeroCount is 2, the type is 22 and only the data is kept.
                    if (this.isTls13)
                    {
                        int zeroCount = 0;
                        for (int i = plain.Length - 1; i >= 0; i--)
                        {
                            if (plain[i] != 0)
                            {
                                break;
                            }
                            zeroCount++;
                        }
                        byte realContentType = plain[plain.Length - zeroCount - 1];
                        this.LogDebug("Data realContentType:" + realContentType);
                        plain = StringUtilities.CopyRange(plain, 0, plain.Length - zeroCount - 1);
                        result.L(realContentType);
                    }
                    else
                    {
                        result.L(contentType);
                    }
                    result.bA(version);
                    this.LogBytes("AEAD decrypt plaintext", plain);
                    result.p(plain.Length);
                    result.F(plain);
                }
                catch (Exception ex)
                {
                    this.LogDebug("AEAD decrypt failed. (" + MailException.GetMessage(ex) + ")");
                    this.SendAlert(2, 20);
                    throw new MailException(286, "AEAD decrypt failed.");
                }
            }
            else
            {
                result.L(contentType);
                result.bA(version);
                byte[] cipherText = record.bt(length);
                byte[] decrypted = this.activeContext.WriteState.L.x(cipherText);
                int decryptedLength = decrypted.Length;
                int padding = 0;
                int dataStart = 0;
                // When L.Ou() is false, the last byte gives the padding count and must be smaller
                // than the whole record. TLS 1.1 and later also skip the explicit IV block at the
                // start.
                if (!this.activeContext.WriteState.L.Ou())
                {
                    padding = decrypted[decryptedLength - 1];
                    if (padding < 0 || padding >= decryptedLength)
                    {
                        this.SendAlert(2, 20);
                        throw new MailException(286, "Invalid padding found in encrypted packet");
                    }
                    if (this.activeContext.IsTls11OrLater())
                    {
                        dataStart += this.activeContext.WriteState.L.H();
                    }
                }
                // The layout is [IV][data][MAC][padding][pad count]. For 64 decrypted bytes, a
                // 16-byte IV, a 20-byte MAC and a last byte of 7, dataEnd is 64-20-8 = 36, so the
                // data is bytes 16 to 35. The MAC is recomputed over that data with the incoming
                // sequence number.
                int macLength = this.activeContext.WriteState.L.j();
                int dataEnd = decryptedLength - macLength - (this.activeContext.WriteState.L.Ou() ? 0 : (padding + 1));
                long recordSequence = this.activeContext.WriteState.O();
                byte[] mac = this.ComputeMac(this.activeContext.WriteState, decrypted, dataStart, dataEnd - dataStart, recordSequence, contentType);
                // When activeContext reports c(), every padding byte must equal the padding count.
                // The loop walks back from the second-last byte.
                if (!this.activeContext.WriteState.L.Ou() && this.activeContext.c())
                {
                    for (int j = decryptedLength - 2; j > decryptedLength - 1 - padding; j--)
                    {
                        if (decrypted[j] != (byte)padding)
                        {
                            this.SendAlert(2, 20);
                            throw new MailException(286, "Invalid padding found in encrypted packet");
                        }
                    }
                }
                // The MAC is compared byte by byte, and the first difference rejects the record.
                for (int k = 0; k < macLength; k++)
                {
                    if (decrypted[dataEnd + k] != mac[k])
                    {
                        this.SendAlert(2, 20);
                        throw new MailException(286, "Invalid MAC found in encrypted packet");
                    }
                }
                result.p(dataEnd - dataStart);
                result.p(decrypted, dataStart, dataEnd - dataStart);
            }
            result.c();
            return result;
        }

        /// <summary>
        /// Keeps the unread tail from offset for the next ProcessIncoming call. An empty tail
        /// clears pendingData, so old bytes are not prepended later.
        /// </summary>
        private void SavePendingData(ByteReader data, int offset)
        {
            if (data.i() - offset == 0)
            {
                this.pendingData = null;
                return;
            }
            this.pendingData = data.H(offset);
        }

        /// <summary>
        /// Returns a view over exactly one complete record starting at offset, or saves the tail
        /// and returns null when the record is not complete. A normal record needs its 5-byte
        /// header plus the body length read at offset+3, so a body length of 300 needs 305 bytes.
        /// An unknown first byte is fatal for a client and read as an SSL 2.0 header by a server.
        /// </summary>
        private ByteReader ExtractRecord(ByteReader data, int offset)
        {
            int available = data.i() - offset;
            if (available < 5)
            {
                this.SavePendingData(data, offset);
                return null;
            }
            if (TlsConstants2.IsValidContentType(data.N(offset)))
            {
                int bodyLength = (int)data.w(offset + 3);
                if (available < bodyLength + 5)
                {
                    this.SavePendingData(data, offset);
                    return null;
                }
                int recordLength = bodyLength + 5;
                return new ByteReader(data.w(), offset, recordLength);
            }
            else
            {
                if (this.isClient)
                {
                    throw new MailException(276, "Unrecognized SSL packet data received.");
                }
                int ssl2Length = (int)(data.w(0) & 32767);
                if (available < ssl2Length + 2)
                {
                    this.SavePendingData(data, offset);
                    return null;
                }
                return new ByteReader(data.w(), offset, ssl2Length + 2);
            }
        }

        /// <summary>
        /// Extracts and processes records until the input runs out. When the last record ends
        /// exactly at the end of the input, ExtractRecord sees 0 bytes left and clears pendingData.
        /// </summary>
        private void ProcessRecords(ByteReader data)
        {
            int offset = 0;
            bool more = true;
            while (more)
            {
                ByteReader record = this.ExtractRecord(data, offset);
                if (record != null && record.i() != 0)
                {
                    offset += record.i();
                    this.ProcessRecord(record);
                }
                else
                {
                    more = false;
                }
            }
        }

        /// <summary>
        /// Delivers decrypted application data, oldest first. Stored unreadData goes first; if the
        /// handler takes only part of it, the new bytes are queued behind the rest and nothing new
        /// is delivered. Otherwise the new data is delivered and any part not taken is stored: with
        /// length 100 and 60 taken, 40 bytes wait in unreadData. Without a handler the data is
        /// dropped.
        /// </summary>
        private void ProcessApplicationData(ByteReader record, int length)
        {
            if (this.recordHandler == null)
            {
                return;
            }
            int delivered = 0;
            int position = record.d();
            byte[] buffer = record.w();
            if (this.unreadData != null)
            {
                delivered = this.DeliverData(this.unreadData, 0, this.unreadData.Length);
                if (delivered < this.unreadData.Length)
                {
                    ByteReader remaining = new ByteReader(this.unreadData.Length - delivered + length);
                    remaining.p(this.unreadData, delivered, this.unreadData.Length - delivered);
                    remaining.p(buffer, position, length);
                    this.unreadData = remaining.w();
                    return;
                }
            }
            delivered = this.DeliverData(buffer, position, length);
            if (delivered < length)
            {
                this.unreadData = StringUtilities.CopyRange(buffer, position + delivered, length - delivered);
                return;
            }
            this.unreadData = null;
        }

        /// <summary>
        /// Returns how many bytes the handler took; without a handler, all of them count as taken.
        /// </summary>
        private int DeliverData(byte[] data, int offset, int count)
        {
            if (this.recordHandler != null)
            {
                return this.recordHandler.fX(data, offset, count);
            }
            return count;
        }

        private void DeliverUnreadData()
        {
            if (this.recordHandler != null && this.unreadData != null)
            {
                this.DeliverData(this.unreadData, 0, this.unreadData.Length);
            }
        }

        private void AppendAlert(ByteReader alert)
        {
            this.AppendHandshakeMessage(21, alert, 0, alert.i());
        }

        /// <summary>
        /// Handles an alert record. close_notify (0) delivers pending data, answers with
        /// close_notify once and marks the connection closed. Any other alert at level 2 goes
        /// through HandleException, which does not throw, and lower levels are only logged. Under
        /// TLS 1.3 an alert with description 1 is added to the transcript.
        /// </summary>
        private void ProcessAlert(ByteReader alert)
        {
            byte level = alert.p();
            byte description = alert.p();
            string alertName = TlsConstants2.GetAlertName(description, this.isTls13);
            if (this.isTls13 && description == 1)
            {
                this.AppendAlert(alert);
            }
            if (description == 0)
            {
                this.DeliverUnreadData();
                this.Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
                if (this.state != 20)
                {
                    try
                    {
                        this.SendAlert(1, 0);
                    }
                    catch (MailException)
                    {
                    }
                }
                this.state = 20;
                return;
            }
            if (level == 2)
            {
                this.HandleException(new MailException(286, "Received fatal alert: " + alertName));
                return;
            }
            this.Log("Warning Alert: " + alertName);
        }

        /// <summary>
        /// Incoming ChangeCipherSpec: the negotiated incoming cipher state moves into
        /// activeContext, then the rest of handshakeContext is copied. activeContext must already
        /// exist. On a client, SendChangeCipherSpec or the resumption branch of ProcessServerHello
        /// sets it; on a server, SendServerHandshake or SendChangeCipherSpec does.
        /// </summary>
        private void ProcessChangeCipherSpec()
        {
            this.activeContext.WriteState = this.handshakeContext.WriteState;
            this.activeContext.WriteState.v();
            this.Log("ChangeCipherSpec message received. Switching read context");
            this.activeContext.CopyFrom(this.handshakeContext);
            this.activeContext.InitCipherAlgorithm();
        }

        /// <summary>
        /// Splits a handshake record into messages, each sized as its three-byte length plus 4. A
        /// record holding exactly one message is passed whole, a longer record is sliced, and a
        /// message running past the record is saved from its start in partialHandshake. For
        /// example, a 100-byte body whose first message declares 60 is sliced to 64, leaving 36. If
        /// the next message declares 50, its 54 bytes do not fit and the 36 are saved.
        /// </summary>
        private void ProcessHandshakeRecord(ByteReader record, int length)
        {
            while (length > 0)
            {
                int start = record.d();
                int messageLength = (int)(record.u(start + 1) + 4L);
                if (messageLength == length)
                {
                    this.ProcessHandshakeMessage(record);
                    this.partialHandshake = null;
                    length -= messageLength;
                }
                else if (messageLength < length)
                {
                    ByteReader message = new ByteReader(record.bt(messageLength));
                    this.ProcessHandshakeMessage(message);
                    this.partialHandshake = null;
                    length -= messageLength;
                }
                else
                {
                    this.partialHandshake = record.H(start);
                    length = 0;
                }
            }
        }

        /// <summary>
        /// Dispatches one handshake message by type and keeps the transcript. Most types are
        /// appended before processing, so key derivation inside the handler includes them.
        /// CertificateVerify and Finished are appended after processing, because their checks must
        /// cover only earlier messages. NewSessionTicket is not added. A ClientHello starts a new
        /// transcript unless it answers a TLS 1.3 HelloRetryRequest.
        /// </summary>
        private void ProcessHandshakeMessage(ByteReader message)
        {
            int start = message.d();
            byte messageType = message.p();
            int length = message.Ti();
            int totalLength = length + 4;
            switch (messageType)
            {
                case 0:
                    this.ProcessHelloRequest(message, length);
                    return;
                case 1:
                    if (!this.isTls13 || this.handshakeContext == null || !this.handshakeContext.job)
                    {
                        this.handshakeMessages = new ByteReader();
                    }
                    this.LogBytes("ClientHello", message.B(start, totalLength));
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessClientHello(message, length);
                    return;
                case 2:
                    this.LogBytes("ServerHello", message.B(start, totalLength));
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessServerHello(message, length);
                    return;
                case 4:
                    this.LogBytes("NEW_SESSION_TICKET", message.B(start, totalLength));
                    if (this.ReadNewSessionTicket(message) != length)
                    {
                        this.FailWithAlert(50, "Invalid NEW_SESSION_TICKET length");
                    }
                    return;
                case 6:
                    this.LogBytes("Tls_1_3_HELLO_RETRY_REQUEST", message.B(start, totalLength));
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessHelloRetryRequest(message, length);
                    return;
                case 8:
                    this.LogBytes("EncryptedExtensions", message.B(start, totalLength));
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    if (this.ReadEncryptedExtensions(message) != length)
                    {
                        this.FailWithAlert(50, "Invalid EE length");
                    }
                    return;
                case 11:
                    this.LogBytes("CERTIFICATE", message.B(start, totalLength));
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessCertificate(message, length);
                    return;
                case 12:
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessServerKeyExchange(message, length);
                    return;
                case 13:
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    if (this.isTls13)
                    {
                        this.ProcessTls13CertificateRequest(message, length);
                        return;
                    }
                    this.ProcessCertificateRequest(message, length);
                    return;
                case 14:
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessServerHelloDone(length);
                    return;
                case 15:
                    this.LogBytes("CERTIFICATE_VERIFY", message.B(start, totalLength));
                    this.ProcessCertificateVerify(message, length);
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    return;
                case 16:
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    this.ProcessClientKeyExchange(message, length);
                    this.DeriveKeys(this.handshakeContext);
                    return;
                // After the peer's Finished under TLS 1.3, the client derives application traffic
                // keys, sends its certificate and CertificateVerify if they were requested, then
                // its own Finished; both sides then switch to the traffic keys. In older versions,
                // the side that has not yet sent Finished sends it now: a client on a resumed
                // session, or a server on a full handshake.
                case 20:
                    this.LogBytes("FINISHED", message.B(start, totalLength));
                    this.ProcessFinished(message, length);
                    this.AppendHandshakeMessage(messageType, message, start, totalLength);
                    if (this.isTls13)
                    {
                        if (this.handshakeContext.IsClient)
                        {
                            this.DeriveTls13TrafficKeys(false);
                            if (this.handshakeContext.IsResumed)
                            {
                                this.SendCertificate();
                                this.SendCertificateVerify();
                            }
                            this.SendFinished(this.handshakeContext);
                        }
                        this.ActivateTls13TrafficKeys(this.handshakeContext);
                    }
                    else if ((this.isClient && this.resumed) || (!this.isClient && !this.resumed))
                    {
                        if (this.bufferHandshake)
                        {
                            this.BeginBuffering();
                        }
                        this.SendChangeCipherSpec();
                        this.SendFinished(this.handshakeContext);
                        if (this.bufferHandshake)
                        {
                            this.FlushBuffer();
                        }
                    }
                    this.LogNegotiatedParameters();
                    return;
                default:
                    this.Log("Unexpected Handshake message: " + messageType);
                    return;
            }
        }

        /// <summary>
        /// Derives TLS 1.3 application traffic secrets from the master secret kept in
        /// activeContext.ServerRandom and the hash of the transcript through the server Finished.
        /// Version code 32530 selects the draft labels and prefix. The log labels show where each
        /// result goes: ClientWriteKey gets the client key, ServerWriteKey the client IV, ClientIv
        /// the server key and ServerIv the server IV. ActivateTls13TrafficKeys reads them back in
        /// those pairs.
        /// </summary>
        private void DeriveTls13TrafficKeys(bool isLocal)
        {
            byte[] messages = this.GetHandshakeMessages();
            this.LogBytes("data for h4, hsMessages", messages);
            byte[] transcriptHash = this.activeContext.ComputeHash(messages);
            this.LogBytes("h4", transcriptHash);
            bool draft = this.activeContext.ProtocolVersion == 32530;
            CipherSuite parameters = this.activeContext.GetSecurityParameters(isLocal);
            byte[] clientSecret = CipherSuite.O(parameters.Om(), this.activeContext.ServerRandom, draft ? TlsConstants2.ClientAppTrafficLabel : TlsConstants2.ClientAppLabel, transcriptHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ClientTrafficSecret", clientSecret);
            byte[] serverSecret = CipherSuite.O(parameters.Om(), this.activeContext.ServerRandom, draft ? TlsConstants2.ServerAppTrafficLabel : TlsConstants2.ServerAppLabel, transcriptHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ServerTrafficSecret", serverSecret);
            this.activeContext.ServerMacKey = CipherSuite.O(parameters.Om(), this.activeContext.ServerRandom, TlsConstants2.ExporterMasterLabel, transcriptHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ExportSecret", this.activeContext.ServerMacKey);
            this.activeContext.ClientWriteKey = CipherSuite.y(parameters.Om(), clientSecret, StringUtilities.ToBytes("key"), PlatformInfo.EmptyBytes, parameters.x(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ClientTrafficKey", this.activeContext.ClientWriteKey);
            this.activeContext.ServerWriteKey = CipherSuite.y(parameters.Om(), clientSecret, StringUtilities.ToBytes("iv"), PlatformInfo.EmptyBytes, parameters.H(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ClientTrafficIV", this.activeContext.ServerWriteKey);
            this.activeContext.ClientIv = CipherSuite.y(parameters.Om(), serverSecret, StringUtilities.ToBytes("key"), PlatformInfo.EmptyBytes, parameters.x(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ServerTrafficKey", this.activeContext.ClientIv);
            this.activeContext.ServerIv = CipherSuite.y(parameters.Om(), serverSecret, StringUtilities.ToBytes("iv"), PlatformInfo.EmptyBytes, parameters.H(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("context.Tls13_ServerTrafficIV", this.activeContext.ServerIv);
        }

        /// <summary>
        /// Client side: a HelloRequest is ignored until the handshake has finished (state 10).
        /// After that, a warning no_renegotiation (100) is sent when renegotiation is off;
        /// otherwise a new ClientHello starts a new handshake.
        /// </summary>
        private void ProcessHelloRequest(ByteReader message, int length)
        {
            this.Log("HelloRequest message received; server wants to renegotiate connection");
            if (this.state != 10)
            {
                return;
            }
            if (!this.GetAllowRenegotiation())
            {
                this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                this.SendAlert(1, 100);
                return;
            }
            this.SendClientHello();
        }

        /// <summary>
        /// Client side, TLS 1.3. Only one HelloRetryRequest is allowed per handshake, and job
        /// records that it arrived. After a two-byte field the rest must be exactly one extension
        /// block. The first two bytes of its key_share (40) entry are the group id, so 0x01 0x02
        /// gives 258, and the group must be one of ExtendedGroups. It is stored in VerifyCount;
        /// with job set, SendClientHello keeps context and transcript and offers a share only for
        /// that group.
        /// </summary>
        private void ProcessHelloRetryRequest(ByteReader message, int length)
        {
            if (this.handshakeContext.job)
            {
                this.FailWithAlert(10, "HELLO_RETRY_REQUEST can only be sent once.");
            }
            this.handshakeContext.job = true;
            message.M();
            int read = 2;
            ObjectList3 types = new ObjectList3();
            ObjectList3 values = new ObjectList3();
            if (read + TlsConnection2.ReadExtensions(message, 2, 2, 2, types, values) != length)
            {
                this.FailWithAlert(50, "Invalid length of HELLO_RETRY_REQUEST");
            }
            int groupId = 0;
            for (int i = 0; i < types.Size(); i++)
            {
                if ((int)types.Get(i) == 40)
                {
                    byte[] data = (byte[])values.Get(i);
                    groupId = (int)(data[0] & 255);
                    groupId <<= 8;
                    groupId |= (int)(data[1] & byte.MaxValue);
                    break;
                }
            }
            if (groupId == 0)
            {
                this.FailWithAlert(50, "Can not find group id in HELLO_RETRY_REQUEST");
            }
            bool found = false;
            string[] groups = StringUtilities.Split(TlsConnection2.ExtendedGroups, ",", true, false);
            foreach (string name in groups)
            {
                if (TlsConstants2.GetGroupId(name) == groupId)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.FailWithAlert(50, "Can not find a matched group id in HELLO_RETRY_REQUEST, the selected groupid is: " + groupId);
            }
            this.handshakeContext.VerifyCount = groupId;
            this.SendClientHello();
        }

        /// <summary>
        /// Server side: parses a ClientHello and picks version, session, suite, compression and,
        /// for TLS 1.3, signature scheme and key share. It then answers through SendServerHandshake
        /// or SendHelloRetryRequest. The client's legacy version is kept in the CipherSuite field,
        /// which the RSA pre-master check reads later, and ProtocolVersion gets the negotiated
        /// version. The client random goes into SessionId, and the field named ClientRandom ends up
        /// holding the session id that is sent back.
        /// </summary>
        private void ProcessClientHello(ByteReader message, int length)
        {
            this.Log("ClientHello message received");
            if (this.state == 10 && !this.GetAllowRenegotiation())
            {
                this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                this.SendAlert(1, 100);
                return;
            }
            if (this.state != 10 && this.state != 2)
            {
                this.UnexpectedMessage("ClientHello");
            }
            this.Log(this.FormatEnabledVersions());
            // A second ClientHello after HelloRetryRequest keeps the existing context, so the
            // retry state is preserved.
            if (!this.isTls13 || this.handshakeContext == null || !this.handshakeContext.job)
            {
                this.handshakeContext = this.CreateContext();
            }
            short version = message.M();
            this.handshakeContext.CipherSuite = version;
            version = this.NegotiateVersion(version);
            this.handshakeContext.ProtocolVersion = version;
            this.handshakeContext.SessionId = message.bt(32);
            // The offered session id is looked up in the session store. Without a hit, a fresh
            // 32-byte id is used and resumedSession stays null.
            byte[] sessionId = message.bt((int)message.p());
            TlsSession resumedSession = this.FindSession(sessionId);
            if (resumedSession == null)
            {
                sessionId = this.GenerateRandom();
            }
            int suiteCount = (int)(message.M() / 2);
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = (int)(message.M() & 65535);
            }
            this.Log(TlsConnection2.FormatCipherSuites(suites));
            // The null compression method (0) must be offered; otherwise the handshake ends with
            // handshake_failure (40).
            byte[] compressions = message.bt((int)message.p());
            int compression = -1;
            for (int j = 0; j < compressions.Length; j++)
            {
                if (compressions[j] == 0)
                {
                    compression = (int)compressions[j];
                    break;
                }
            }
            if (compression != 0)
            {
                this.SendAlert(2, 40);
                throw new MailException(278, "Could not agree on a compression method");
            }
            ObjectList3 extensionTypes = new ObjectList3();
            ObjectList3 extensionData = new ObjectList3();
            // Extensions are optional. When present, the parsed size must equal what remains in
            // the message, or the handshake ends with decode_error (50).
            int extensionsLength = message.O();
            if (extensionsLength > 0 && TlsConnection2.ReadExtensions(message, 2, 2, 2, extensionTypes, extensionData) != extensionsLength)
            {
                this.FailWithAlert(50, "invalid Extensions");
            }
            ObjectList3 keyShareGroups = new ObjectList3();
            ObjectList3 keyShareKeys = new ObjectList3();
            ObjectList3 supportedGroups = new ObjectList3();
            for (int k = 0; k < extensionTypes.Size(); k++)
            {
                int extensionType = (int)extensionTypes.Get(k);
                byte[] data = (byte[])extensionData.Get(k);
                switch (extensionType)
                {
                    case 0:
                    case 16:
                        break;
                    // supported_versions: the first listed version wins if it is a TLS 1.3 code
                    // with TLS 1.3 enabled, or if NegotiateVersion accepts it. Versions that make
                    // NegotiateVersion throw are skipped. The result also sets isTls13.
                    case 43:
                        {
                            ObjectList3 versions = new ObjectList3();
                            TlsConnection2.ReadIntList(new ByteReader(data), 1, 2, versions);
                            for (int m = 0; m < versions.Size(); m++)
                            {
                                int offered = (int)versions.Get(m);
                                try
                                {
                                    if (TlsContext2.IsTls13Version((short)(offered & 65535)) && this.HasTls13())
                                    {
                                        version = (short)(offered & 65535);
                                    }
                                    else
                                    {
                                        version = this.NegotiateVersion((short)(offered & 65535));
                                    }
                                    this.isTls13 = TlsContext2.IsTls13Version(version);
                                    this.handshakeContext.ProtocolVersion = version;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                                break;
                            }
                            break;
                        }
                    // supported_groups: keeps, in the client's order, the groups whose names
                    // appear in dheGroups.
                    case 10:
                        {
                            ObjectList3 groups = new ObjectList3();
                            if (TlsConnection2.ReadIntList(new ByteReader(data), 2, 2, groups) != data.Length)
                            {
                                this.FailWithAlert(50, "invalid EXT_SUPPORTED_GROUPS");
                            }
                            string[] enabledGroups = StringUtilities.Split(this.dheGroups, ",", true, false);
                            for (int m = 0; m < groups.Size(); m++)
                            {
                                int group = (int)groups.Get(m);
                                for (int n = 0; n < enabledGroups.Length; n++)
                                {
                                    if (TlsConstants2.GetGroupId(enabledGroups[n]) == group)
                                    {
                                        supportedGroups.Add(group);
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    // key_share: group ids and public keys are collected in parallel lists for the
                    // selection below.
                    case 40:
                        if (TlsConnection2.ReadExtensions(new ByteReader(data), 2, 2, 2, keyShareGroups, keyShareKeys) != data.Length)
                        {
                            this.FailWithAlert(50, "invalid EXT_KEY_SHARE");
                        }
                        break;
                    // psk_key_exchange_modes: the one-byte count must account for exactly the
                    // bytes that follow.
                    case 45:
                        {
                            ByteReader modes = new ByteReader(data);
                            for (int count = (int)modes.p(); count > 0; count--)
                            {
                                modes.p();
                            }
                            if (modes.O() != 0)
                            {
                                this.FailWithAlert(50, "invalid EXT_PSK_KEY_EXCHANGE_MODES");
                            }
                            break;
                        }
                    // signature_algorithms: the first client scheme that also appears in
                    // tls13SignatureSchemes is stored in both ClientVerifyHashId and
                    // ServerVerifyHashId.
                    case 13:
                        {
                            ObjectList3 schemes = new ObjectList3();
                            if (TlsConnection2.ReadIntList(new ByteReader(data), 2, 2, schemes) != data.Length)
                            {
                                this.FailWithAlert(50, "invalid EXT_SIG_ALG");
                            }
                            string[] enabledSchemes = StringUtilities.Split(this.tls13SignatureSchemes, ",", true, false);
                            int selected = 0;
                            for (int m = 0; m < schemes.Size(); m++)
                            {
                                int scheme = (int)schemes.Get(m);
                                for (int n = 0; n < enabledSchemes.Length; n++)
                                {
                                    if (scheme == TlsConstants2.GetSignatureSchemeId(enabledSchemes[n]))
                                    {
                                        this.handshakeContext.ClientVerifyHashId = scheme;
                                        selected = scheme;
                                        break;
                                    }
                                }
                                if (selected != 0)
                                {
                                    this.handshakeContext.ServerVerifyHashId = selected;
                                    break;
                                }
                            }
                            break;
                        }
                }
            }
            // With protocolFlags exactly 12288 (TLS 1.3 only), any lower version is refused with
            // handshake_failure.
            if (this.protocolFlags == 12288 && !this.isTls13)
            {
                this.SendAlert(2, 40);
                throw new MailException(278, "Could not agree on tls version. Only tls 1.3 is accepted.");
            }
            CipherSuite suite = CipherSuite.c(suites, this.localCertificate, this.cipherFilter, this.requireClientCert, this.allowWeakKeys, this.isTls13);
            if (suite == null)
            {
                this.SendAlert(2, 40);
                throw new MailException(278, "Could not agree on a cipher suite");
            }
            this.Log(TlsConnection2.FormatTlsVersion((int)version));
            this.Log("Selected Cipher Suite: " + suite);
            // When TLS 1.3 is enabled but a lower version was chosen, the end of the server random
            // (kept in SessionTicket) is overwritten with a marker that a client checks in
            // ProcessServerHello. 771 uses DowngradeTls13Marker, 770 uses DowngradeTls12Marker,
            // and older versions get no marker.
            if (this.HasTls13() && !TlsContext2.IsTls13Version(version) && !this.isTls13)
            {
                byte[] marker = null;
                if (version == 771)
                {
                    marker = TlsConstants2.DowngradeTls13Marker;
                }
                else if (version == 770)
                {
                    marker = TlsConstants2.DowngradeTls12Marker;
                }
                if (marker != null)
                {
                    ArrayUtil.Copy(marker, 0, this.handshakeContext.SessionTicket, this.handshakeContext.SessionTicket.Length - marker.Length, marker.Length);
                }
            }
            // TLS 1.3 key share: the first client share whose group is in supportedGroups is used.
            // Without one, a HelloRetryRequest naming the first supported group is sent if none
            // was sent yet. A second miss ends with decode_error.
            if (this.isTls13)
            {
                byte[] keyShare = null;
                int groupId = 0;
                for (int i = 0; i < keyShareKeys.Size(); i++)
                {
                    int group = (int)keyShareGroups.Get(i);
                    for (int j = 0; j < supportedGroups.Size(); j++)
                    {
                        if ((int)supportedGroups.Get(j) == group)
                        {
                            keyShare = (byte[])keyShareKeys.Get(i);
                            groupId = group;
                            break;
                        }
                    }
                    if (keyShare != null)
                    {
                        break;
                    }
                }
                this.Log("Selected Group: " + TlsConstants2.GetGroupName(groupId));
                if (keyShare == null)
                {
                    if (supportedGroups.Size() > 0 && !this.handshakeContext.job)
                    {
                        this.SendHelloRetryRequest(this.handshakeContext, suite.Oc(), (int)supportedGroups.Get(0));
                        return;
                    }
                    this.FailWithAlert(50, "invalid key share for dhe group");
                }
                // The server's own group key is created here, and the client's share is passed to
                // SetPrivateBytes. DeriveTls13HandshakeKeys then combines the two.
                KeyAgreement2 agreement = KeyAgreement2.CreateAlternate();
                agreement.InitializeGroup(false, groupId, true);
                this.handshakeContext.PskContext = agreement;
                this.LogBytes("selectedKeyShare", keyShare);
                this.handshakeContext.PskContext.SetPrivateBytes(keyShare);
            }
            // ReadState gets suite.OH() while WriteState gets the suite itself; both get the
            // compression value 0 found above.
            this.handshakeContext.ClientRandom = sessionId;
            this.handshakeContext.WriteState.y(suite);
            this.handshakeContext.WriteState.B(compression);
            this.handshakeContext.ReadState.y(suite.OH());
            this.handshakeContext.ReadState.B(compression);
            this.handshakeContext.InitCipherAlgorithm();
            this.SendServerHandshake(resumedSession);
        }

        /// <summary>
        /// Sends a HelloRetryRequest carrying the version and one key_share extension that names
        /// groupId. Going through SendHandshake puts it in the transcript, and setting job makes
        /// the client's second ClientHello reuse this context.
        /// </summary>
        private void SendHelloRetryRequest(TlsContext2 context, int cipherSuite, int groupId)
        {
            ByteReader message = this.CreateHandshake(6);
            message.bA(context.ProtocolVersion);
            ByteReader extension = new ByteReader();
            extension.p(40);
            extension.p(2);
            extension.p(groupId);
            message.p(extension.i());
            message.F(extension.y());
            this.SendHandshake(message);
            this.Log("HelloRetryRequest message sent");
            context.job = true;
        }

        /// <summary>
        /// Server side: parses an SSL 2.0-format ClientHello; versions below 768 are refused.
        /// Cipher specs are three bytes each, so their count is the byte length divided by 3. The
        /// challenge must be at least 16 bytes and is fitted to 32: a shorter one is right-aligned
        /// behind zeros, a longer one keeps its last 32 bytes. It becomes the client random, and
        /// the session id is read but never resumed.
        /// </summary>
        private void ProcessSsl2ClientHello(ByteReader message)
        {
            this.Log("ClientHello (SSL2) message received");
            short version = message.M();
            if ((int)version < 768)
            {
                throw new MailException(278, "SSL2 not supported");
            }
            this.handshakeContext = this.CreateContext();
            this.handshakeContext.CipherSuite = version;
            version = this.NegotiateVersion(version);
            this.handshakeContext.ProtocolVersion = version;
            int suiteCount = (int)(message.M() / 3);
            int sessionIdLength = (int)message.M();
            int challengeLength = (int)message.M();
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = message.Ti();
            }
            this.Log(TlsConnection2.FormatCipherSuites(suites));
            CipherSuite suite = CipherSuite.c(suites, this.localCertificate, this.cipherFilter, this.requireClientCert, this.allowWeakKeys, false);
            if (suite == null)
            {
                this.SendAlert(2, 40);
                throw new MailException(278, "Could not agree on a cipher suite");
            }
            this.Log(TlsConnection2.FormatTlsVersion((int)version));
            this.Log("Selected Cipher Suite: " + suite);
            message.bt(sessionIdLength);
            byte[] sessionId = this.GenerateRandom();
            byte[] challenge = message.bt(challengeLength);
            if (challengeLength < 16)
            {
                throw new MailException(278, "SSL2 ClientHello challenge too short");
            }
            if (challengeLength >= 16 && challengeLength < 32)
            {
                byte[] padded = new byte[32];
                ArrayUtil.Copy(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
                challenge = padded;
            }
            else if (challengeLength > 32)
            {
                byte[] truncated = new byte[32];
                ArrayUtil.Copy(challenge, challenge.Length - truncated.Length, truncated, 0, truncated.Length);
                challenge = truncated;
            }
            this.handshakeContext.ClientRandom = sessionId;
            this.handshakeContext.SessionId = challenge;
            this.handshakeContext.WriteState.y(suite);
            this.handshakeContext.ReadState.y(suite);
            this.handshakeContext.WriteState.B(0);
            this.handshakeContext.ReadState.B(0);
            this.handshakeContext.InitCipherAlgorithm();
            this.SendServerHandshake(null);
        }

        /// <summary>
        /// TLS 1.3 EncryptedExtensions with an empty extension list.
        /// </summary>
        private void SendEncryptedExtensions(TlsContext2 context)
        {
            ByteReader message = this.CreateHandshake(8);
            ByteReader extensions = new ByteReader();
            message.p(extensions.i());
            message.F(extensions.y());
            this.SendHandshake(message);
            this.Log("Encrypted Extensions message sent");
        }

        /// <summary>
        /// Sends the server's first flight. TLS 1.3 sends ServerHello and derives handshake keys so
        /// the rest is encrypted. It then sends EncryptedExtensions, an optional
        /// CertificateRequest, Certificate, CertificateVerify and Finished, derives application
        /// keys, and sets state 8 to wait for the client's Finished. Older versions either resume a
        /// session, sending ChangeCipherSpec and Finished at once, or send Certificate,
        /// ServerKeyExchange, an optional CertificateRequest and ServerHelloDone in one buffered
        /// write.
        /// </summary>
        private void SendServerHandshake(TlsSession resumedSession)
        {
            if (this.bufferHandshake)
            {
                this.BeginHandshakeBuffering();
            }
            try
            {
                this.SendServerHello(this.handshakeContext);
                if (this.isTls13)
                {
                    this.DeriveTls13HandshakeKeys();
                    this.SendEncryptedExtensions(this.handshakeContext);
                    if (this.handshakeContext.IsResumed)
                    {
                        this.SendCertificateRequest();
                    }
                    this.SendCertificate();
                    this.SendCertificateVerify();
                    this.SendFinished(this.handshakeContext);
                    this.DeriveTls13TrafficKeys(true);
                    this.state = 8;
                }
                else
                {
                    this.state = 8;
                    if (this.activeContext == null)
                    {
                        this.activeContext = this.CreateContext();
                    }
                    // Resumption: resumedSession.A() is put in ServerRandom, the field key
                    // derivation reads as master secret. Keys are derived and the server sends its
                    // Finished first; the client answers through ProcessHandshakeMessage.
                    if (resumedSession != null)
                    {
                        this.handshakeContext.ServerRandom = resumedSession.A();
                        this.resumed = true;
                        this.DeriveKeys(this.handshakeContext);
                        this.SendChangeCipherSpec();
                        this.SendFinished(this.handshakeContext);
                    }
                    else
                    {
                        // outputBuffer is used only when handshake buffering is off, since
                        // otherwise handshakeBuffer already groups the messages.
                        if (this.handshakeBuffer == null)
                        {
                            this.BeginBuffering();
                        }
                        try
                        {
                            // A certificate is sent unless the suite reports Ox(); the same test
                            // gates the CertificateRequest below.
                            if (this.localCertificate != null && !this.handshakeContext.WriteState.L.Ox())
                            {
                                this.SendCertificate();
                            }
                            this.SendServerKeyExchange();
                            if (this.requireClientCert && !this.handshakeContext.WriteState.L.Ox())
                            {
                                this.SendCertificateRequest();
                            }
                            this.SendServerHelloDone();
                        }
                        finally
                        {
                            if (this.handshakeBuffer == null)
                            {
                                this.FlushBuffer();
                            }
                        }
                    }
                }
            }
            finally
            {
                if (this.bufferHandshake)
                {
                    this.FlushHandshakeBuffer();
                }
            }
        }

        /// <summary>
        /// Derives TLS 1.3 handshake keys once both key shares are known and ServerHello is in the
        /// transcript. ClientMacKey serves as the pre-shared key. It is cleared first, so zeroKey,
        /// whose length is the suite's j(), always takes its place. The chain runs early secret,
        /// derived secret (skipped for draft code 32530), handshake secret from the DH secret, then
        /// client and server handshake traffic secrets from the transcript hash, each giving a key
        /// and an IV. The master secret goes to ServerRandom.
        /// </summary>
        private void DeriveTls13HandshakeKeys()
        {
            this.handshakeContext.ClientMacKey = null;
            this.handshakeContext.PskContext.ComputeSecret();
            byte[] dhSecret = this.handshakeContext.PskContext.GetSharedSecretPadded();
            this.LogBytes("dhSecret", dhSecret);
            this.handshakeContext.InitCipherAlgorithm();
            CipherSuite suite = this.handshakeContext.WriteState.L;
            byte[] zeroKey = new byte[suite.j()];
            if (this.handshakeContext.ClientMacKey == null)
            {
                this.handshakeContext.ClientMacKey = zeroKey;
            }
            this.LogBytes("PSK", this.handshakeContext.ClientMacKey);
            byte[] earlySecret = CipherSuite.H(suite.Om(), this.handshakeContext.ClientMacKey, zeroKey);
            this.LogBytes("Tls13_EarlySecret", earlySecret);
            byte[] emptyHash = CryptoHelper.CreateHashAlgorithm(suite.Oj()).ComputeHash(PlatformInfo.EmptyBytes);
            this.LogBytes("h0", emptyHash);
            byte[] preHandshakeSecret = earlySecret;
            bool draft = this.handshakeContext.ProtocolVersion == 32530;
            if (!draft)
            {
                preHandshakeSecret = CipherSuite.O(suite.Om(), earlySecret, TlsConstants2.DerivedLabel, emptyHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            }
            this.LogBytes("preHandshakeSecret", preHandshakeSecret);
            byte[] handshakeSecret = CipherSuite.H(suite.Om(), preHandshakeSecret, dhSecret);
            this.LogBytes("Tls13_HandshakeSecret", handshakeSecret);
            this.LogBytes("h2 bytes:", this.handshakeMessages.y());
            byte[] transcriptHash = this.handshakeContext.ComputeHash(this.handshakeMessages.y());
            this.LogBytes("h2", transcriptHash);
            byte[] clientTrafficSecret = CipherSuite.O(suite.Om(), handshakeSecret, draft ? TlsConstants2.ClientHandshakeTrafficLabel : TlsConstants2.ClientHandshakeLabel, transcriptHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ClientHandshakeTrafficSecret", clientTrafficSecret);
            byte[] serverTrafficSecret = CipherSuite.O(suite.Om(), handshakeSecret, draft ? TlsConstants2.ServerHandshakeTrafficLabel : TlsConstants2.ServerHandshakeLabel, transcriptHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ServerHandshakeTrafficSecret", serverTrafficSecret);
            byte[] clientKey = CipherSuite.y(suite.Om(), clientTrafficSecret, StringUtilities.ToBytes("key"), PlatformInfo.EmptyBytes, suite.x(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ClientHandshakeKey", clientKey);
            byte[] clientIv = CipherSuite.y(suite.Om(), clientTrafficSecret, StringUtilities.ToBytes("iv"), PlatformInfo.EmptyBytes, suite.H(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ClientHandshakeIV", clientIv);
            byte[] serverKey = CipherSuite.y(suite.Om(), serverTrafficSecret, StringUtilities.ToBytes("key"), PlatformInfo.EmptyBytes, suite.x(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ServerHandshakeKey", serverKey);
            byte[] serverIv = CipherSuite.y(suite.Om(), serverTrafficSecret, StringUtilities.ToBytes("iv"), PlatformInfo.EmptyBytes, suite.H(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("Tls13_ServerHandshakeIV", serverIv);
            byte[] derivedSecret = CipherSuite.O(suite.Om(), handshakeSecret, TlsConstants2.DerivedLabel, emptyHash, draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.handshakeContext.ServerRandom = CipherSuite.H(suite.Om(), draft ? handshakeSecret : derivedSecret, zeroKey);
            this.LogBytes("MasterSecret", this.handshakeContext.ServerRandom);
            // The client handshake key and IV go to UpdateReadKeys, and the server's go to
            // UpdateWriteKeys. The finished keys are then passed to SwapSequenceKeys, the two IVs
            // to SwapCipherKeys, and both states get v().
            this.handshakeContext.UpdateReadKeys(clientKey, clientIv);
            this.handshakeContext.UpdateWriteKeys(serverKey, serverIv);
            byte[] clientFinishedKey = CipherSuite.y(suite.Om(), clientTrafficSecret, TlsConstants2.FinishedLabel, PlatformInfo.EmptyBytes, suite.j(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("client_finished_key", clientFinishedKey);
            byte[] serverFinishedKey = CipherSuite.y(suite.Om(), serverTrafficSecret, TlsConstants2.FinishedLabel, PlatformInfo.EmptyBytes, suite.j(), draft ? TlsConstants2.Tls13PrefixLabel : TlsConstants2.EmptyLabel);
            this.LogBytes("server_finished_key", serverFinishedKey);
            this.handshakeContext.SwapSequenceKeys(clientFinishedKey, serverFinishedKey);
            this.handshakeContext.SwapCipherKeys(clientIv, serverIv);
            this.handshakeContext.WriteState.v();
            this.handshakeContext.ReadState.v();
            // The first derivation makes handshakeContext the active context; later ones copy into
            // the existing activeContext.
            if (this.activeContext == null)
            {
                this.activeContext = this.handshakeContext;
                return;
            }
            this.activeContext.CopyFrom(this.handshakeContext);
        }

        /// <summary>
        /// Client side: parses a ServerHello, accepted only in state 0; the server random is kept
        /// in SessionTicket. Under TLS 1.3 the version and suite must be ones offered, key_share is
        /// the only extension allowed, handshake keys are derived at once, and the state becomes
        /// 30. For older versions the downgrade marker is checked, then session id (kept in
        /// ClientRandom), suite, compression and extensions are taken. A session id matching the
        /// cached session resumes that session.
        /// </summary>
        private void ProcessServerHello(ByteReader message, int length)
        {
            this.Log("ServerHello message received");
            if (this.state != 0)
            {
                this.UnexpectedMessage("ServerHello");
            }
            short version = message.M();
            if (!this.IsVersionEnabled(version))
            {
                throw new MailException(276, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
            }
            length -= 2;
            this.handshakeContext.SessionTicket = message.bt(32);
            this.LogBytes("ServerRandom", this.handshakeContext.SessionTicket);
            length -= 32;
            this.handshakeContext.ProtocolVersion = version;
            byte[] sessionId = null;
            this.isTls13 = TlsContext2.IsTls13Version(version);
            if (this.isTls13)
            {
                bool versionOffered = false;
                for (int i = 0; i < this.offeredVersions.Size(); i++)
                {
                    if ((int)version == (int)this.offeredVersions.Get(i))
                    {
                        versionOffered = true;
                        break;
                    }
                }
                if (!versionOffered)
                {
                    this.FailWithAlert(70, "Invalid version.");
                }
                short cipherSuite = message.M();
                length -= 2;
                bool suiteOffered = false;
                for (int j = 0; j < this.offeredCipherSuites.Size(); j++)
                {
                    if ((int)cipherSuite == (int)this.offeredCipherSuites.Get(j))
                    {
                        suiteOffered = true;
                        break;
                    }
                }
                if (!suiteOffered)
                {
                    this.FailWithAlert(47, "cipher suite invalid.");
                }
                this.handshakeContext.WriteState.H(cipherSuite);
                this.handshakeContext.ReadState.H(cipherSuite);
                if (length > 0)
                {
                    int extensionsLength = (int)message.M();
                    byte[] groupKey = null;
                    while (extensionsLength > 0)
                    {
                        int extensionType = (int)message.M();
                        int extensionLength = (int)message.M();
                        // Only one key_share entry is allowed. Its group must match one of the
                        // KeyAgreement2 objects created for the ClientHello, and that object
                        // becomes the handshake's PskContext.
                        if (extensionType == 40)
                        {
                            if (this.handshakeContext.PskContext != null)
                            {
                                this.FailWithAlert(47, "The server sends more than one server_share entry.");
                            }
                            short groupId = message.M();
                            short keyLength = message.M();
                            groupKey = message.bt((int)keyLength);
                            this.LogBytes("group_key", groupKey);
                            for (int k = 0; k < this.keyShares.Size(); k++)
                            {
                                KeyAgreement2 agreement = (KeyAgreement2)this.keyShares.Get(k);
                                if ((int)agreement.GetRequestedBits() == (int)groupId)
                                {
                                    this.handshakeContext.PskContext = agreement;
                                    break;
                                }
                            }
                            if (this.handshakeContext.PskContext == null)
                            {
                                this.FailWithAlert(47, "No matched group found.");
                            }
                        }
                        else if (extensionType == 41)
                        {
                            message.M();
                            this.FailWithAlert(47, "Not supported EXT_PRE_SHARED_KEY.");
                        }
                        else
                        {
                            this.FailWithAlert(47, "Invalid server extension, only accept EXT_KEY_SHARE and EXT_PRE_SHARED_KEY");
                        }
                        // Each extension consumes a 4-byte header plus its body from the running
                        // total.
                        extensionsLength -= 4 + extensionLength;
                    }
                    this.LogBytes("group_key", groupKey);
                    this.handshakeContext.PskContext.SetPrivateBytes(groupKey);
                    this.DeriveTls13HandshakeKeys();
                }
                this.state = 30;
                return;
            }
            // With TLS 1.3 enabled, a server using TLS 1.2 or older must not end its random with
            // the marker ProcessClientHello writes. 771 is checked against DowngradeTls13Marker
            // and any other version against DowngradeTls12Marker. A full match, compared from the
            // last byte back, ends the handshake with illegal_parameter (47).
            if (this.HasTls13())
            {
                byte[] marker = null;
                string attackMessage = "";
                if (version == 771)
                {
                    marker = TlsConstants2.DowngradeTls13Marker;
                    attackMessage = "tls 1.2 downgrade attack detected.";
                }
                else
                {
                    marker = TlsConstants2.DowngradeTls12Marker;
                    attackMessage = "tls 1.1 downgrade attack detected.";
                }
                if (marker != null)
                {
                    int markerOffset = this.handshakeContext.SessionTicket.Length - marker.Length;
                    int index;
                    for (index = marker.Length - 1; index >= 0; index--)
                    {
                        if (marker[index] != this.handshakeContext.SessionTicket[markerOffset + index])
                        {
                            break;
                        }
                    }
                    if (index < 0)
                    {
                        this.FailWithAlert(47, attackMessage);
                    }
                }
            }
            sessionId = message.bt((int)message.p());
            length -= sessionId.Length + 1;
            int selectedSuite = (int)message.M();
            byte compression = message.p();
            length -= 3;
            this.handshakeContext.ClientRandom = sessionId;
            this.handshakeContext.WriteState.H(selectedSuite);
            this.handshakeContext.WriteState.B((int)compression);
            this.handshakeContext.ReadState.H(selectedSuite);
            this.handshakeContext.ReadState.B((int)compression);
            this.handshakeContext.InitCipherAlgorithm();
            if (length > 0)
            {
                int extensionsLength = (int)message.M();
                this.ProcessServerHelloExtensions(message, extensionsLength);
            }
            this.Log(TlsConnection2.FormatTlsVersion((int)this.handshakeContext.ProtocolVersion));
            this.Log("Selected " + this.handshakeContext.WriteState.L + " cipher suite");
            this.state = 1;
            this.resumed = false;
            // Resumption: the server echoed the cached session's id, so keys come from the
            // ServerRandom value CreateContext took from that session. State 8 then waits directly
            // for the server's ChangeCipherSpec and Finished.
            if (this.session != null && sessionId.Length != 0 && this.session.v(sessionId))
            {
                this.state = 8;
                this.DeriveKeys(this.handshakeContext);
                if (this.activeContext == null)
                {
                    this.activeContext = this.handshakeContext;
                }
                else
                {
                    this.activeContext.CopyFrom(this.handshakeContext);
                }
                this.resumed = true;
                this.Log("Resuming previous SSL session.");
            }
        }

        /// <summary>
        /// Parses ServerHello extensions before TLS 1.3. Only ALPN (16) is read; other extensions
        /// are skipped by their length. Each name read replaces negotiatedAlpn, so the last name in
        /// the list is the one kept.
        /// </summary>
        private void ProcessServerHelloExtensions(ByteReader message, int length)
        {
            while (length > 0)
            {
                int extensionType = (int)message.M();
                int extensionLength = (int)message.M();
                if (extensionType == 16)
                {
                    int listLength = (int)message.M();
                    while (listLength > 0)
                    {
                        int nameLength = (int)message.p();
                        if (this.negotiatedAlpn.Length > 0)
                        {
                            this.negotiatedAlpn += ",";
                        }
                        this.negotiatedAlpn = StringUtilities.ToText(message.bt(nameLength));
                        listLength -= nameLength + 1;
                    }
                }
                else
                {
                    message.bt(extensionLength);
                }
                length -= 4 + extensionLength;
            }
        }

        /// <summary>
        /// Parses the peer's Certificate message. Under TLS 1.3 it is accepted in state 3 or 31 and
        /// starts with a request context. Before TLS 1.3, a client expects it in state 1 and a
        /// server in state 3. Each entry has a three-byte length, plus an extension block under TLS
        /// 1.3. The first certificate is stored in handshakeContext.LocalCertificate and validated.
        /// The state then moves to 4, except for a pre-1.3 client, which stays in 1 for
        /// ServerKeyExchange.
        /// </summary>
        private void ProcessCertificate(ByteReader message, int length)
        {
            this.Log("Certificate message received");
            if (this.isTls13)
            {
                if (this.state != 3 && this.state != 31)
                {
                    this.UnexpectedMessage("Certificate");
                }
            }
            else if ((this.isClient && this.state != 1) || (!this.isClient && this.state != 3))
            {
                this.UnexpectedMessage("Certificate");
            }
            int read = 0;
            if (this.isTls13)
            {
                byte contextLength = message.p();
                read++;
                message.bt((int)contextLength);
                read += (int)contextLength;
            }
            ObjectList3 certificates = new ObjectList3();
            int listLength = message.Ti();
            read += 3;
            int position = 0;
            while (position < listLength)
            {
                int certificateLength = message.Ti();
                position += 3;
                if (certificateLength > 0)
                {
                    byte[] certificate = message.bt(certificateLength);
                    certificates.Add(certificate);
                    position += certificateLength;
                    if (this.isTls13)
                    {
                        int extensionsLength = (int)message.M();
                        position += 2;
                        if (extensionsLength > 0)
                        {
                            ObjectList3 types = new ObjectList3();
                            ObjectList3 values = new ObjectList3();
                            int extensionsRead = TlsConnection2.ReadExtensions(message, 2, 2, 2, types, values);
                            position += extensionsRead;
                            if (extensionsLength != extensionsRead)
                            {
                                this.FailWithAlert(50, "invalid contentLen");
                            }
                        }
                    }
                    if (!this.GetRequestCertificate())
                    {
                        break;
                    }
                }
            }
            if (certificates.Size() > 0)
            {
                this.handshakeContext.LocalCertificate = new Certificate2((byte[])certificates.Get(0));
            }
            if (this.handshakeContext.LocalCertificate == null && !this.isClient && this.requireClientCert)
            {
                throw new MailException(276, "Client did not send any certificates and SSLAuthenticateClients is true");
            }
            this.ValidateCertificate(this.handshakeContext.LocalCertificate, certificates);
            if (!this.isClient || this.isTls13)
            {
                this.state = 4;
            }
        }

        /// <summary>
        /// Checks a received CertificateVerify in state 4, against the transcript up to but not
        /// including this message. The hash is MD5SHA1 for an RSA key (key type 1) and SHA1
        /// otherwise, raised to SHA256 or SHA384 for PrfAlgorithm 1 or 2. SSL 3.0 uses
        /// ComputeSsl3Hash, and contexts reporting N() use the scheme sent in the message. Success
        /// moves to state 8, where Finished is expected.
        /// </summary>
        private void ProcessCertificateVerify(ByteReader message, int length)
        {
            this.Log("CertificateVerify message received");
            if (this.state != 4)
            {
                this.UnexpectedMessage("CertificateVerify");
            }
            if (this.handshakeContext.IsTls12() || this.handshakeContext.N())
            {
                this.handshakeContext.ClientVerifyHashId = message.M();
            }
            byte[] signature = message.bt(message.M());
            this.LogBytes("signature", signature);
            byte[] messages = this.GetHandshakeMessages();
            this.LogBytes("data for h2 : hsMessages", messages);
            bool isRsa = this.handshakeContext.LocalCertificate.GetKeyType() == 1;
            string hashName = isRsa ? "MD5SHA1" : "SHA1";
            if (isRsa && this.handshakeContext.PrfAlgorithm == 1)
            {
                hashName = "SHA256";
            }
            if (isRsa && this.handshakeContext.PrfAlgorithm == 2)
            {
                hashName = "SHA384";
            }
            byte[] toVerify = null;
            if (this.handshakeContext.IsSsl30())
            {
                toVerify = this.ComputeSsl3Hash(null, this.handshakeContext.ServerRandom, messages);
            }
            else
            {
                if (this.handshakeContext.N())
                {
                    hashName = TlsConstants2.GetSignatureHashName(this.handshakeContext.ClientVerifyHashId);
                    toVerify = this.handshakeContext.ComputeCertificateVerify(messages, false);
                }
                else
                {
                    toVerify = ((this.handshakeContext.LocalCertificate.GetKeyType() == 1) ? this.handshakeContext.ComputeHash(messages) : CryptoHelper.CreateTlsHashAlgorithm("SHA1").ComputeHash(messages));
                }
                this.LogBytes("toVerify", toVerify);
            }
            if (!this.handshakeContext.VerifySignatureLocal(toVerify, signature, hashName))
            {
                this.Log("Could not validate client certificate verify message");
                throw new MailException(276, "Could not verify certificate verify signature");
            }
            this.state = 8;
        }

        /// <summary>
        /// Client side: accepted only in state 1. Key exchange kinds 1 and 2 carry RSA parameters,
        /// and all other kinds carry Diffie-Hellman parameters.
        /// </summary>
        private void ProcessServerKeyExchange(ByteReader message, int length)
        {
            this.Log("ServerKeyExchange message received");
            if (this.state != 1)
            {
                this.UnexpectedMessage("ServerKeyExchange");
            }
            int exchange = this.handshakeContext.WriteState.L.k();
            if (exchange == 1 || exchange == 2)
            {
                this.ProcessRsaServerKeyExchange(message, length);
                return;
            }
            this.ProcessDhServerKeyExchange(message, length);
        }

        /// <summary>
        /// Client side, TLS 1.3: accepted after EncryptedExtensions (state 31). The request context
        /// is kept in KeyBlock for SendCertificate to echo. selected ends as the last scheme in the
        /// server's list that is also enabled, because matching runs through the whole list;
        /// finding none gives missing_extension (109). Up to two extension blocks may follow, and
        /// no bytes may remain. IsResumed then tells the Finished step to send a certificate and
        /// CertificateVerify.
        /// </summary>
        private void ProcessTls13CertificateRequest(ByteReader message, int length)
        {
            this.Log("CertificateRequest message received");
            if (this.state != 31)
            {
                this.UnexpectedMessage("CertificateRequest");
            }
            byte contextLength = message.p();
            length--;
            this.handshakeContext.KeyBlock = message.bt((int)contextLength);
            length -= (int)contextLength;
            ObjectList3 schemes = new ObjectList3();
            int read = TlsConnection2.ReadIntList(message, 2, 2, schemes);
            length -= read;
            int selected = 0;
            string[] enabledSchemes = StringUtilities.Split(this.tls13SignatureSchemes, ",", true, false);
            ObjectList3 enabledIds = new ObjectList3();
            for (int i = 0; i < enabledSchemes.Length; i++)
            {
                enabledIds.Add(TlsConstants2.GetSignatureSchemeId(enabledSchemes[i]));
            }
            for (int j = 0; j < schemes.Size(); j++)
            {
                int scheme = (int)schemes.Get(j);
                for (int k = 0; k < enabledIds.Size(); k++)
                {
                    if (scheme == (int)enabledIds.Get(k))
                    {
                        selected = scheme;
                        break;
                    }
                }
            }
            if (selected == 0)
            {
                this.FailWithAlert(109, "No matched signature scheme.");
            }
            this.handshakeContext.ServerVerifyHashId = selected;
            if (length > 0)
            {
                ObjectList3 types = new ObjectList3();
                ObjectList3 values = new ObjectList3();
                read = TlsConnection2.ReadExtensions(message, 2, 0, 2, types, values);
                length -= read;
            }
            if (length > 0)
            {
                ObjectList3 types = new ObjectList3();
                ObjectList3 values = new ObjectList3();
                read = TlsConnection2.ReadExtensions(message, 2, 2, 2, types, values);
                length -= read;
            }
            if (length > 0)
            {
                this.FailWithAlert(50, "Invalid ServerCertRequest size.");
            }
            this.state = 3;
            this.handshakeContext.IsResumed = true;
        }

        /// <summary>
        /// Client side, before TLS 1.3: certificate types and authority names are read and
        /// discarded. IsResumed tells ProcessServerHelloDone to send Certificate and
        /// CertificateVerify.
        /// </summary>
        private void ProcessCertificateRequest(ByteReader message, int length)
        {
            this.Log("CertificateRequest message received");
            if (this.state != 1)
            {
                this.UnexpectedMessage("CertificateRequest");
            }
            int typeCount = (int)(message.p() & 255);
            int[] types = new int[typeCount];
            for (int i = 0; i < typeCount; i++)
            {
                types[i] = (int)message.p();
            }
            int authoritiesLength = (int)message.M();
            message.bt(authoritiesLength);
            this.handshakeContext.IsResumed = true;
        }

        /// <summary>
        /// Reads the server's Diffie-Hellman modulus, generator and public value. Moduli under 1024
        /// bits are refused unless allowWeakKeys is set; a 96-byte modulus is 768 bits. The exact
        /// parameter bytes are taken again for the signature check, which is skipped when the suite
        /// reports Ox(). In TLS 1.2 a two-byte algorithm pair comes next; 513 is the pair {2, 1}
        /// that ParseSignatureAlgorithms gives for "sha1-rsa", and it forces SHA1.
        /// </summary>
        private void ProcessDhServerKeyExchange(ByteReader message, int length)
        {
            KeyAgreement2 agreement = KeyAgreement2.Create();
            int start = message.d();
            agreement.SetModulus(message.bt((int)message.M()));
            agreement.SetGenerator(message.bt((int)message.M()));
            agreement.SetPrivateBytes(message.bt((int)message.M()));
            if (!this.allowWeakKeys && agreement.GetModulusBytes().Length * 8 < 1024)
            {
                this.SendAlert(2, 47);
                throw new MailException(286, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
            }
            int paramsLength = message.d() - start;
            byte[] parameters = message.B(start, paramsLength);
            if (!this.handshakeContext.WriteState.L.Ox())
            {
                string hashName = this.handshakeContext.WriteState.L.Oa() ? "MD5SHA1" : "SHA1";
                if (this.handshakeContext.IsTls12())
                {
                    short algorithm = message.M();
                    if (this.handshakeContext.WriteState.L.Oa())
                    {
                        hashName = "SHA256";
                        if (this.handshakeContext.PrfAlgorithm == 2)
                        {
                            hashName = "SHA384";
                        }
                    }
                    if (algorithm == 513)
                    {
                        hashName = "SHA1";
                    }
                }
                this.VerifyKeyExchangeSignature(parameters, message, hashName);
            }
            this.handshakeContext.PskContext = agreement;
        }

        /// <summary>
        /// Reads an ephemeral RSA modulus and exponent and verifies the signature over them, with
        /// the same hash choice as the Diffie-Hellman case. The parameters are then handed to
        /// SetRsaParameters.
        /// </summary>
        private void ProcessRsaServerKeyExchange(ByteReader message, int length)
        {
            RSAParameters publicKey = default(RSAParameters);
            int start = message.d();
            publicKey.Modulus = message.bt((int)message.M());
            publicKey.Exponent = message.bt((int)message.M());
            int end = message.d();
            byte[] parameters = message.B(start, end - start);
            string hashName = this.handshakeContext.WriteState.L.Oa() ? "MD5SHA1" : "SHA1";
            if (this.handshakeContext.IsTls12())
            {
                short algorithm = message.M();
                if (this.handshakeContext.WriteState.L.Oa())
                {
                    hashName = "SHA256";
                    if (this.handshakeContext.PrfAlgorithm == 2)
                    {
                        hashName = "SHA384";
                    }
                }
                if (algorithm == 513)
                {
                    hashName = "SHA1";
                }
            }
            this.VerifyKeyExchangeSignature(parameters, message, hashName);
            this.handshakeContext.SetRsaParameters(publicKey);
        }

        /// <summary>
        /// Client side: sends the second flight in one buffered write: Certificate if requested,
        /// ClientKeyExchange, CertificateVerify if requested, ChangeCipherSpec and Finished.
        /// FlushBuffer runs in finally, so records already built still go out when a step throws.
        /// State 8 then waits for the server's Finished.
        /// </summary>
        private void ProcessServerHelloDone(int length)
        {
            this.Log("ServerHelloDone message received");
            this.state = 8;
            this.BeginBuffering();
            try
            {
                if (this.handshakeContext.IsResumed)
                {
                    this.SendCertificate();
                }
                this.SendClientKeyExchange();
                if (this.handshakeContext.IsResumed)
                {
                    this.SendCertificateVerify();
                }
                this.SendChangeCipherSpec();
                this.SendFinished(this.handshakeContext);
            }
            finally
            {
                this.FlushBuffer();
            }
        }

        /// <summary>
        /// Checks the peer's Finished in state 8. The expected value is computed from activeContext
        /// with the peer's label, before this message joins the transcript. A mismatch sends
        /// handshake_failure (40) and throws.
        /// </summary>
        private void ProcessFinished(ByteReader message, int length)
        {
            if (this.state != 8)
            {
                this.UnexpectedMessage("Finished");
            }
            byte[] theirVerify = message.bt(length);
            this.LogBytes("theirVerify", theirVerify);
            byte[] label = this.activeContext.GetFinishedLabel(false);
            this.LogBytes("label", label);
            byte[] ourVerify = this.ComputeFinished(this.activeContext, label, false);
            this.LogBytes("ourVerify", ourVerify);
            bool verified = StringUtilities.AreEqual(ourVerify, theirVerify);
            if (!verified)
            {
                this.SendAlert(2, 40);
                throw new MailException(286, "Could not verify the Finished message received");
            }
            this.Log("Finished message received and verified successfully");
        }

        /// <summary>
        /// Server side: accepted in state 8, or in state 4 right after a client certificate. Kinds
        /// 1 and 2 are RSA and the rest Diffie-Hellman.
        /// </summary>
        private void ProcessClientKeyExchange(ByteReader message, int length)
        {
            if (this.state != 8 && this.state != 4)
            {
                this.UnexpectedMessage("ClientKeyExchange");
            }
            int exchange = this.handshakeContext.WriteState.L.k();
            if (exchange == 1 || exchange == 2)
            {
                this.ProcessRsaClientKeyExchange(message, length);
                return;
            }
            this.ProcessDhClientKeyExchange(message, length);
        }

        /// <summary>
        /// Decrypts the client's RSA pre-master secret. For contexts reporting c() the ciphertext
        /// has a two-byte length; otherwise it fills the message. The first two bytes must equal
        /// the version the client offered, kept in CipherSuite. If they do not, a random 48-byte
        /// secret is used instead of failing here, so the mismatch only shows as a Finished that
        /// does not verify. The secret is wiped once the master secret exists.
        /// </summary>
        private void ProcessRsaClientKeyExchange(ByteReader message, int length)
        {
            this.Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");
            int secretLength = length;
            if (this.handshakeContext.c())
            {
                secretLength = (int)message.M();
            }
            byte[] encrypted = message.bt(secretLength);
            byte[] preMasterSecret = this.handshakeContext.EncryptWithPeerKey(encrypted);
            byte major = (byte)(this.handshakeContext.CipherSuite >> 8);
            byte minor = (byte)(this.handshakeContext.CipherSuite & 255);
            if (preMasterSecret[0] != major || preMasterSecret[1] != minor)
            {
                preMasterSecret = CryptoHelper.GenerateRandomBytes(48);
                this.Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
            }
            this.GenerateMasterSecret(preMasterSecret);
            this.ClearBytes(preMasterSecret);
        }

        /// <summary>
        /// Installs the client's Diffie-Hellman public value and derives the master secret from the
        /// shared secret with its leading zero stripped, then wipes that secret. An empty public
        /// value is refused with one of two errors, depending on whether a client certificate
        /// arrived.
        /// </summary>
        private void ProcessDhClientKeyExchange(ByteReader message, int length)
        {
            this.Log("ClientKeyExchange with client's diffie-hellman public key received");
            byte[] publicValue = message.bt((int)message.M());
            if (publicValue.Length != 0)
            {
                this.handshakeContext.PskContext.SetPrivateBytes(publicValue);
            }
            else
            {
                if (this.handshakeContext.LocalCertificate == null)
                {
                    throw new MailException(276, "Client has no certificate and didn't provide DH keys");
                }
                throw new MailException(278, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
            }
            byte[] sharedSecret = this.handshakeContext.PskContext.GetSharedSecretBytes();
            this.GenerateMasterSecret(TlsContext2.StripLeadingZero(sharedSecret));
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// Logs the negotiated parameters and marks the handshake done. The transcript is dropped
        /// and state becomes 10, which ends the CanWrite wait. The retry flag is reset, and
        /// CompleteHandshake reports success. TLS 1.3 version codes get no protocol name in the
        /// text.
        /// </summary>
        private void LogNegotiatedParameters()
        {
            string text = "Negotiated SSL parameters:";
            text += " Protocol: ";
            switch (this.activeContext.ProtocolVersion)
            {
                case 768:
                    text += "SSL3";
                    break;
                case 769:
                    text += "TLS1";
                    break;
                case 770:
                    text += "TLS1.1";
                    break;
                case 771:
                    text += "TLS1.2";
                    break;
            }
            CipherSuite suite = this.activeContext.WriteState.L;
            text = text + " Cipher: " + suite.y() + " Cipher strength: " + suite.x() * 8;
            if (!suite.OO())
            {
                text = text + " Hash: " + suite.Oj();
                text = text + " Hash Strength: " + StringUtilities.ToPaddedDecimal(suite.j(), 4);
            }
            text = text + " Key exchange: " + suite.L();
            text = text + " Key exchange strength: " + this.activeContext.GetRsaKeyBits();
            this.Log(text);
            this.handshakeMessages = null;
            this.state = 10;
            this.activeContext.job = false;
            this.CompleteHandshake(null);
        }

        /// <summary>
        /// Sends unexpected_message (10) and throws, so callers need no code after it.
        /// </summary>
        private void UnexpectedMessage(string messageName)
        {
            this.SendAlert(2, 10);
            this.Log("Unexpected " + messageName + " message received from peer. Aborting.");
            throw new MailException(276, messageName);
        }

        /// <summary>
        /// An SSL 2.0-format hello is sent only when SSL 3.0 is enabled and TLS 1.3 is not;
        /// otherwise a normal ClientHello is sent.
        /// </summary>
        private void StartClientHandshake()
        {
            if (this.HasSsl3() && !this.HasTls13())
            {
                this.SendSsl2ClientHello();
                return;
            }
            this.SendClientHello();
        }

        /// <summary>
        /// Builds an SSL 2.0-format ClientHello carrying the highest enabled version, with
        /// three-byte cipher specs. The challenge is the last 16 bytes of the client random, whose
        /// first 16 bytes are zeroed. This matches the server side, which right-aligns a 16-byte
        /// challenge behind zeros. The two-byte header holds the body length with the top bit set,
        /// so 46 gives 0x802E. The body after the header starts the transcript, and the record is
        /// sent unencrypted.
        /// </summary>
        private void SendSsl2ClientHello()
        {
            this.state = 0;
            this.partialHandshake = null;
            this.handshakeMessages = new ByteReader();
            this.handshakeContext = this.CreateContext();
            ByteReader message = new ByteReader();
            message.p(0);
            message.L(1);
            this.handshakeContext.CipherSuite = this.GetHighestVersion();
            message.bA(this.handshakeContext.CipherSuite);
            this.Log(this.FormatEnabledVersions());
            int[] suites = CipherSuite.u(this.cipherFilter, (int)this.handshakeContext.CipherSuite, this.allowWeakKeys, this.protocolFlags);
            byte[] sessionId = this.handshakeContext.ClientRandom;
            if (sessionId == null)
            {
                sessionId = PlatformInfo.EmptyBytes;
            }
            message.p(suites.Length * 3);
            message.p(sessionId.Length);
            message.p(16);
            for (int i = 0; i < suites.Length; i++)
            {
                message.bw(suites[i]);
            }
            this.Log(TlsConnection2.FormatCipherSuites(suites));
            message.F(sessionId);
            for (int j = 0; j < 16; j++)
            {
                this.handshakeContext.SessionId[j] = 0;
            }
            message.p(this.handshakeContext.SessionId, 16, 16);
            int recordLength = message.i() - 2;
            recordLength &= 32767;
            recordLength |= 32768;
            message.u(0, (long)recordLength);
            this.handshakeMessages.p(message.w(), 2, message.i() - 2);
            this.SendRaw(message);
            this.Log("ClientHello (SSL2) message sent");
        }

        /// <summary>
        /// Sends a ClientHello and moves to state 0. A new transcript and context are made unless
        /// this answers a TLS 1.3 HelloRetryRequest, where both must continue. The legacy version
        /// field is at most 771; with TLS 1.3 enabled, suites are chosen for 772 and the real
        /// versions go in supported_versions. The suites are kept in offeredCipherSuites for the
        /// ServerHello check, and compression offers only the null method.
        /// </summary>
        private void SendClientHello()
        {
            this.state = 0;
            this.partialHandshake = null;
            if (this.handshakeMessages == null || !this.HasTls13() || (this.handshakeContext != null && !this.handshakeContext.job))
            {
                this.handshakeMessages = new ByteReader();
                this.handshakeContext = this.CreateContext();
            }
            ByteReader message = this.CreateHandshake(1);
            this.handshakeContext.CipherSuite = this.GetHighestVersion();
            this.handshakeContext.ProtocolVersion = this.handshakeContext.CipherSuite;
            message.bA(this.handshakeContext.CipherSuite);
            message.F(this.handshakeContext.SessionId);
            this.Log(this.FormatEnabledVersions());
            if (this.handshakeContext.ClientRandom != null)
            {
                message.v(this.handshakeContext.ClientRandom.Length);
                message.F(this.handshakeContext.ClientRandom);
            }
            else
            {
                message.v(0);
            }
            int suiteVersion;
            if (!this.HasTls13())
            {
                suiteVersion = this.handshakeContext.CipherSuite;
            }
            else
            {
                suiteVersion = 772;
            }
            int[] suites = CipherSuite.u(this.cipherFilter, suiteVersion, this.allowWeakKeys, this.protocolFlags);
            message.p(suites.Length * 2);
            this.offeredCipherSuites.Clear();
            for (int i = 0; i < suites.Length; i++)
            {
                message.p(suites[i]);
                this.offeredCipherSuites.Add(suites[i]);
            }
            this.Log(TlsConnection2.FormatCipherSuites(suites));
            message.v(1);
            message.v(0);
            ByteReader extensions = this.BuildClientExtensions();
            if (extensions.i() > 0)
            {
                message.p(extensions.i());
                message.F(extensions.y());
            }
            this.LogBytes("ClientHello", message.y());
            this.SendHandshake(message);
            this.Log("ClientHello message sent");
        }

        /// <summary>
        /// Writes one extension whose body is itself length-prefixed with lengthSize bytes (1 or
        /// 2). For an 8-byte version list with lengthSize 1, the extension length is 9.
        /// </summary>
        private void WriteExtension(ByteReader output, int extensionType, byte[] data, int lengthSize)
        {
            output.p(extensionType);
            output.p(data.Length + lengthSize);
            if (lengthSize == 1)
            {
                output.v(data.Length);
            }
            else
            {
                output.p(data.Length);
            }
            output.F(data);
        }

        /// <summary>
        /// Builds the ClientHello extensions. With TLS 1.3 enabled these are supported_versions
        /// (codes 32533 to 32530, then enabled older versions) and supported_groups listing every
        /// extended group. Then key_share, with a fresh key for each group named in dheGroups, or
        /// only the requested group after a HelloRetryRequest, and psk_key_exchange_modes.
        /// server_name, signature algorithms and ALPN follow.
        /// </summary>
        private ByteReader BuildClientExtensions()
        {
            ByteReader extensions = new ByteReader();
            if (this.HasTls13())
            {
                ByteReader versions = new ByteReader();
                this.offeredVersions.Clear();
                versions.p(32533);
                this.offeredVersions.Add(32533);
                versions.p(32532);
                this.offeredVersions.Add(32532);
                versions.p(32531);
                this.offeredVersions.Add(32531);
                versions.p(32530);
                this.offeredVersions.Add(32530);
                if (this.HasTls12())
                {
                    versions.p(771);
                    this.offeredVersions.Add(771);
                }
                if (this.HasTls11())
                {
                    versions.p(770);
                    this.offeredVersions.Add(770);
                }
                if (this.HasTls10())
                {
                    versions.p(769);
                    this.offeredVersions.Add(769);
                }
                if (this.HasSsl3())
                {
                    versions.p(768);
                    this.offeredVersions.Add(768);
                }
                this.WriteExtension(extensions, 43, versions.y(), 1);
                ByteReader groups = new ByteReader();
                ByteReader shares = new ByteReader();
                string[] groupNames = StringUtilities.Split("ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
                this.keyShares.Clear();
                this.offeredGroups.Clear();
                for (int i = 0; i < groupNames.Length; i++)
                {
                    string groupName = groupNames[i];
                    int groupId = TlsConstants2.GetGroupId(groupName);
                    this.offeredGroups.Add(groupId);
                    groups.p(groupId);
                    // A substring test on dheGroups decides whether a share is sent for this
                    // group.
                    bool sendShare = this.dheGroups.Contains(groupName);
                    if (this.handshakeContext.job)
                    {
                        sendShare = (groupId == this.handshakeContext.VerifyCount);
                    }
                    if (sendShare)
                    {
                        KeyAgreement2 agreement = KeyAgreement2.Create();
                        agreement.InitializeGroup(false, groupId, true);
                        this.keyShares.Add(agreement);
                        shares.p(groupId);
                        byte[] publicValue = agreement.GetPublicBytesPadded();
                        shares.p(publicValue.Length);
                        shares.F(publicValue);
                        if (this.handshakeContext.job)
                        {
                            break;
                        }
                    }
                }
                this.WriteExtension(extensions, 10, groups.y(), 2);
                this.WriteExtension(extensions, 40, shares.y(), 2);
                ByteReader pskModes = new ByteReader();
                pskModes.v(1);
                this.WriteExtension(extensions, 45, pskModes.y(), 1);
            }
            // server_name is sent when IsIpAddress returns true, which happens only for a
            // non-empty serverName that IPAddress.Parse rejects. The list length is the name
            // length plus 3 (name type byte and two-byte name length), and the extension length is
            // two more.
            if (TlsConnection2.IsIpAddress(this.serverName))
            {
                byte[] hostName = StringUtilities.GetUtf8Bytes(this.serverName);
                extensions.p(0);
                extensions.p(hostName.Length + 1 + 2 + 2);
                extensions.p(hostName.Length + 1 + 2);
                extensions.v(0);
                extensions.p(hostName.Length);
                extensions.F(hostName);
            }
            // TLS 1.3 sends scheme ids from tls13SignatureSchemes. Otherwise TLS 1.2 sends the
            // hash-signature pairs from signatureAlgorithms, and the extension is left out when
            // none of them parse.
            if (this.HasTls13())
            {
                ByteReader schemes = new ByteReader();
                string[] schemeNames = StringUtilities.Split(this.tls13SignatureSchemes, ",", true, false);
                for (int j = 0; j < schemeNames.Length; j++)
                {
                    schemes.p(TlsConstants2.GetSignatureSchemeId(schemeNames[j]));
                }
                this.WriteExtension(extensions, 13, schemes.y(), 2);
            }
            else if (this.HasTls12() && !StringUtilities.IsNullOrEmpty(this.signatureAlgorithms))
            {
                byte[] algorithms = TlsConnection2.ParseSignatureAlgorithms(this.signatureAlgorithms);
                if (algorithms.Length != 0)
                {
                    extensions.p(13);
                    extensions.p(algorithms.Length + 2);
                    extensions.p(algorithms.Length);
                    extensions.F(algorithms);
                }
            }
            // ALPN: each name gets a one-byte length, and names longer than 255 characters are
            // left out.
            if (!StringUtilities.IsNullOrEmpty(this.alpnProtocols))
            {
                string[] protocols = StringUtilities.Split(this.alpnProtocols, ",");
                if (protocols.Length != 0)
                {
                    ByteReader protocolList = new ByteReader();
                    for (int k = 0; k < protocols.Length; k++)
                    {
                        if (protocols[k].Length <= 255)
                        {
                            protocolList.L((byte)(protocols[k].Length & 255));
                            protocolList.F(StringUtilities.ToBytes(protocols[k]));
                        }
                    }
                    byte[] protocolBytes = protocolList.y();
                    extensions.p(16);
                    extensions.p(protocolBytes.Length + 2);
                    extensions.p(protocolBytes.Length);
                    extensions.F(protocolBytes);
                }
            }
            return extensions;
        }

        /// <summary>
        /// Writes the ServerHello from context: version, server random, session id (not in TLS 1.3)
        /// and suite. It ends with either a key_share extension holding the server's public value
        /// or the compression method.
        /// </summary>
        private void SendServerHello(TlsContext2 context)
        {
            ByteReader message = this.CreateHandshake(2);
            message.bA(context.ProtocolVersion);
            message.F(context.SessionTicket);
            if (!this.isTls13)
            {
                message.v(context.ClientRandom.Length);
                message.F(context.ClientRandom);
            }
            message.p((int)context.WriteState.L.Oc());
            if (this.isTls13)
            {
                ByteReader extensions = new ByteReader();
                extensions.p(40);
                ByteReader keyShare = new ByteReader();
                keyShare.p((int)context.PskContext.GetRequestedBits());
                byte[] publicValue = context.PskContext.GetPublicBytesPadded();
                keyShare.p(publicValue.Length);
                keyShare.F(publicValue);
                extensions.p(keyShare.i());
                extensions.F(keyShare.y());
                message.p(extensions.i());
                message.F(extensions.y());
            }
            else
            {
                message.v(context.WriteState.y());
            }
            this.SendHandshake(message);
            this.Log("ServerHello message sent");
        }

        private void SendServerHelloDone()
        {
            ByteReader message = this.CreateHandshake(14);
            this.SendHandshake(message);
            this.Log("ServerHelloDone message sent");
        }

        /// <summary>
        /// Server side: requests a client certificate. The certificate type list holds 1 and 2, and
        /// TLS 1.2 adds the pairs for "sha256-rsa,sha1-dsa", i.e. {4, 1, 2, 2}. Authority names
        /// come from the root store and stop before the message would pass 16384 bytes; their total
        /// is then written into the reserved length. The state moves to 3, so a Certificate is
        /// expected next.
        /// </summary>
        private void SendCertificateRequest()
        {
            ByteReader message = this.CreateHandshake(13);
            message.v(2);
            message.v(1);
            message.v(2);
            if (this.handshakeContext.IsTls12())
            {
                byte[] algorithms = TlsConnection2.ParseSignatureAlgorithms("sha256-rsa,sha1-dsa");
                message.p(algorithms.Length);
                message.F(algorithms);
            }
            TlsConnection2.ChainVerifier verifier = new TlsConnection2.ChainVerifier();
            ObjectList3 authorities = verifier.GetRootCertificates();
            int lengthOffset = message.d();
            message.p(0);
            int total = 0;
            for (int i = 0; i < authorities.Size(); i++)
            {
                byte[] authority = (byte[])authorities.Get(i);
                if (message.d() + authority.Length + 2 > 16384)
                {
                    this.Log("CA certificates list exceeds 16K. The list will be truncated.");
                    break;
                }
                message.p(authority.Length);
                message.F(authority);
                total += authority.Length + 2;
            }
            message.u(lengthOffset, (long)total);
            this.SendHandshake(message);
            this.state = 3;
            this.Log("CertificateRequest message sent");
        }

        /// <summary>
        /// Sends ChangeCipherSpec (type 20 with the single byte 1), then switches the outgoing
        /// cipher state. Because the new state is installed only after the send, this record itself
        /// leaves under the previous state. The session is saved here: a client keeps the new
        /// object in the session field, and a server passes it to StoreSession.
        /// </summary>
        private void SendChangeCipherSpec()
        {
            ByteReader message = new ByteReader();
            message.v(1);
            this.SendRecord(20, this.handshakeContext.ProtocolVersion, message);
            if (this.isClient)
            {
                this.session = this.handshakeContext.CreateRandomPair();
                this.session.M(this.serverName);
            }
            else
            {
                this.StoreSession(this.handshakeContext.CreateRandomPair());
            }
            if (!this.isClient || this.activeContext == null)
            {
                this.activeContext = this.handshakeContext;
            }
            this.activeContext.ReadState = this.handshakeContext.ReadState;
            this.activeContext.ReadState.v();
            this.Log("ChangeCipherSpec message sent. Switching write context");
        }

        /// <summary>
        /// Sends our Finished with this side's label. ComputeFinished covers the transcript up to
        /// this message.
        /// </summary>
        private void SendFinished(TlsContext2 context)
        {
            byte[] label = context.GetFinishedLabel(true);
            ByteReader message = this.CreateHandshake(20);
            message.F(this.ComputeFinished(context, label, true));
            this.SendHandshake(message);
            this.Log("Finished message sent");
        }

        /// <summary>
        /// Switches a TLS 1.3 context to the application keys from DeriveTls13TrafficKeys. The
        /// suite is reinstalled on both states. UpdateReadKeys then gets the client key and IV and
        /// UpdateWriteKeys the server's, matching the order DeriveTls13HandshakeKeys uses. Finally
        /// both states get v().
        /// </summary>
        private void ActivateTls13TrafficKeys(TlsContext2 context)
        {
            context.WriteState.H(context.WriteState.L.Oc());
            context.ReadState.H(context.ReadState.L.Oc());
            context.UpdateReadKeys(context.ClientWriteKey, context.ServerWriteKey);
            context.UpdateWriteKeys(context.ClientIv, context.ServerIv);
            context.SwapCipherKeys(context.ServerWriteKey, context.ServerIv);
            context.WriteState.v();
            context.ReadState.v();
        }

        /// <summary>
        /// Sends an alert with level 1 (warning) or 2 (fatal). The record version comes from
        /// handshakeContext when it exists, otherwise from activeContext.
        /// </summary>
        private void SendAlert(int level, int description)
        {
            ByteReader alert = new ByteReader(2);
            alert.v(level);
            alert.v(description);
            short version = (this.handshakeContext != null) ? this.handshakeContext.ProtocolVersion : this.activeContext.ProtocolVersion;
            this.SendRecord(21, version, alert);
        }

        private byte[] GetHandshakeMessages()
        {
            return this.handshakeMessages.y();
        }

        /// <summary>
        /// Sends our certificate chain; under TLS 1.3 it starts with the request context from
        /// KeyBlock. Without a certificate the list is empty. When the chain has more than one
        /// entry the last one is left out, so a chain of three sends two. If the chain cannot be
        /// built, only our own certificate is sent and error 279 is reported. Under TLS 1.3 each
        /// entry ends with an empty extension block.
        /// </summary>
        private void SendCertificate()
        {
            ByteReader message = this.CreateHandshake(11);
            if (this.isTls13)
            {
                message.v((this.handshakeContext.KeyBlock == null) ? 0 : this.handshakeContext.KeyBlock.Length);
                if (this.handshakeContext.KeyBlock != null)
                {
                    message.F(this.handshakeContext.KeyBlock);
                }
            }
            if (this.localCertificate == null)
            {
                message.bw(0);
            }
            else
            {
                ByteReader certificates = new ByteReader();
                Certificate2[] chain = null;
                try
                {
                    chain = this.localCertificate.GetChain();
                }
                catch (MailException)
                {
                    this.ReportError(279, "Could not get certificate chain for our certificate");
                    chain = new Certificate2[]
                    {
                        this.localCertificate
                    };
                }
                for (int i = 0; i < chain.Length; i++)
                {
                    if (i == chain.Length - 1 && i > 0)
                    {
                        break;
                    }
                    byte[] encoded = chain[i].HasNames();
                    if (encoded != null && encoded.Length != 0)
                    {
                        certificates.bw(encoded.Length);
                        certificates.F(encoded);
                        if (this.isTls13)
                        {
                            int extensionsLength = 0;
                            certificates.p(extensionsLength);
                        }
                    }
                }
                message.bw(certificates.i());
                message.p(certificates.w(), 0, certificates.i());
            }
            this.SendHandshake(message);
            this.Log("Certificate sent to peer");
        }

        /// <summary>
        /// Server side: kind 2 sends an ephemeral RSA key only when IsRsaKeyLargeEnough is true.
        /// Kinds 5 to 10 send Diffie-Hellman parameters, and other kinds send no ServerKeyExchange.
        /// </summary>
        private void SendServerKeyExchange()
        {
            int exchange = this.handshakeContext.WriteState.L.k();
            if (exchange == 2)
            {
                if (this.handshakeContext.IsRsaKeyLargeEnough())
                {
                    this.SendRsaServerKeyExchange();
                }
                return;
            }
            if (exchange >= 5 && exchange <= 10)
            {
                this.SendDhServerKeyExchange();
            }
        }

        /// <summary>
        /// Sends freshly generated RSA parameters with leading zero bytes removed, signed over both
        /// hello randoms and the parameter bytes. TLS 1.2 names the hash-signature pair in front of
        /// the signature. The hash follows PrfAlgorithm, as in the other signing paths.
        /// </summary>
        private void SendRsaServerKeyExchange()
        {
            RSAParameters rsaParameters = TlsContext2.GetGeneratedRsaParameters();
            byte[] modulus = TlsContext2.StripLeadingZero(rsaParameters.Modulus);
            byte[] exponent = TlsContext2.StripLeadingZero(rsaParameters.Exponent);
            this.handshakeContext.SetRsaParameters(rsaParameters);
            ByteReader parameters = new ByteReader(modulus.Length + exponent.Length + 4);
            parameters.p(modulus.Length);
            parameters.F(modulus);
            parameters.p(exponent.Length);
            parameters.F(exponent);
            byte[] parameterBytes = parameters.y();
            ByteReader message = this.CreateHandshake(12);
            message.F(parameterBytes);
            bool isRsa = this.handshakeContext.WriteState.L.Oa();
            string hashName = isRsa ? "MD5SHA1" : "SHA1";
            if (this.handshakeContext.IsTls12())
            {
                string algorithm = "sha1";
                if (isRsa && this.handshakeContext.PrfAlgorithm == 1)
                {
                    algorithm = "sha256";
                    hashName = "SHA256";
                }
                if (isRsa && this.handshakeContext.PrfAlgorithm == 2)
                {
                    algorithm = "sha384";
                    hashName = "SHA384";
                }
                message.F(TlsConnection2.ParseSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
            }
            byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
            message.p(signature.Length);
            message.F(signature);
            this.SendHandshake(message);
            this.Log("ServerKeyExchange message with ephemeral RSA keys sent");
        }

        /// <summary>
        /// Creates server Diffie-Hellman parameters of dhKeySize bits and sends modulus, generator
        /// and public value, signed unless the suite reports Ox(). The agreement is kept in
        /// PskContext so ProcessDhClientKeyExchange can complete it.
        /// </summary>
        private void SendDhServerKeyExchange()
        {
            KeyAgreement2 agreement = KeyAgreement2.CreateAlternate();
            agreement.InitializeGroup(this.handshakeContext.WriteState.L.OP(), (int)this.dhKeySize, false);
            byte[] modulus = TlsContext2.StripLeadingZero(agreement.GetModulusBytes());
            byte[] generator = agreement.GetGeneratorBytes();
            byte[] publicValue = TlsContext2.StripLeadingZero(agreement.GetPublicBytes());
            ByteReader parameters = new ByteReader(modulus.Length + generator.Length + publicValue.Length + 6);
            parameters.p(modulus.Length);
            parameters.F(modulus);
            parameters.p(generator.Length);
            parameters.F(generator);
            parameters.p(publicValue.Length);
            parameters.F(publicValue);
            byte[] parameterBytes = parameters.y();
            ByteReader message = this.CreateHandshake(12);
            message.F(parameterBytes);
            if (!this.handshakeContext.WriteState.L.Ox())
            {
                bool isRsa = this.handshakeContext.WriteState.L.Oa();
                string hashName = isRsa ? "MD5SHA1" : "SHA1";
                if (this.handshakeContext.IsTls12())
                {
                    string algorithm = "sha1";
                    if (isRsa && this.handshakeContext.PrfAlgorithm == 1)
                    {
                        algorithm = "sha256";
                        hashName = "SHA256";
                    }
                    if (isRsa && this.handshakeContext.PrfAlgorithm == 2)
                    {
                        algorithm = "sha384";
                        hashName = "SHA384";
                    }
                    message.F(TlsConnection2.ParseSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
                }
                byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
                message.p(signature.Length);
                message.F(signature);
            }
            this.handshakeContext.PskContext = agreement;
            this.SendHandshake(message);
            this.Log("ServerKeyExchange message with Diffie-Hellman keys sent");
        }

        /// <summary>
        /// Client side: sends the key exchange for the suite kind found in ReadState, then derives
        /// record keys from the new master secret.
        /// </summary>
        private void SendClientKeyExchange()
        {
            int exchange = this.handshakeContext.ReadState.L.k();
            if (exchange == 1 || exchange == 2)
            {
                this.SendRsaClientKeyExchange();
            }
            else
            {
                this.SendDhClientKeyExchange();
            }
            this.DeriveKeys(this.handshakeContext);
        }

        /// <summary>
        /// RSA pre-master secret: 48 random bytes whose first two carry the client's offered
        /// version, which the server checks. The master secret is made before the secret is
        /// encrypted into the message, and the plaintext is wiped after sending.
        /// </summary>
        private void SendRsaClientKeyExchange()
        {
            byte[] preMasterSecret = CryptoHelper.GenerateRandomBytes(48);
            preMasterSecret[0] = (byte)(this.handshakeContext.CipherSuite >> 8);
            preMasterSecret[1] = (byte)(this.handshakeContext.CipherSuite & 255);
            this.GenerateMasterSecret(preMasterSecret);
            ByteReader message = this.CreateHandshake(16);
            this.handshakeContext.EncryptPublicKey(preMasterSecret, message);
            this.SendHandshake(message);
            this.Log("ClientKeyExchange message with encrypted pre-master-secret sent");
            this.ClearBytes(preMasterSecret);
        }

        /// <summary>
        /// Sends the client's Diffie-Hellman public value. When its length is odd, the first byte
        /// is dropped, so 257 bytes go out as 256 from offset 1. The master secret comes from the
        /// shared secret with its leading zero stripped, and the secret is wiped afterwards.
        /// </summary>
        private void SendDhClientKeyExchange()
        {
            this.handshakeContext.PskContext.GeneratePrivateValue();
            byte[] publicValue = this.handshakeContext.PskContext.GetPublicBytes();
            ByteReader message = this.CreateHandshake(16);
            if ((publicValue.Length & 1) != 0)
            {
                message.p(publicValue.Length - 1);
                message.p(publicValue, 1, publicValue.Length - 1);
            }
            else
            {
                message.p(publicValue.Length);
                message.F(publicValue);
            }
            this.SendHandshake(message);
            this.Log("ClientKeyExchange message with Diffie-Hellman public key sent");
            byte[] sharedSecret = this.handshakeContext.PskContext.GetSharedSecretBytes();
            this.GenerateMasterSecret(TlsContext2.StripLeadingZero(sharedSecret));
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// Signs the transcript so far with our certificate's key; without a certificate nothing is
        /// sent. The data signed depends on the version, as in ProcessCertificateVerify. TLS 1.2
        /// puts the hash-signature pair in front of the signature, and contexts reporting N() put
        /// the scheme id from ServerVerifyHashId.
        /// </summary>
        private void SendCertificateVerify()
        {
            if (this.localCertificate == null)
            {
                return;
            }
            ByteReader message = this.CreateHandshake(15);
            byte[] messages = this.GetHandshakeMessages();
            this.LogBytes("Calc certificate verify, hsMessages:", messages);
            byte[] toSign;
            if (this.handshakeContext.IsSsl30())
            {
                toSign = this.ComputeSsl3Hash(null, this.handshakeContext.ServerRandom, messages);
            }
            else if (this.handshakeContext.N())
            {
                toSign = this.handshakeContext.ComputeCertificateVerify(messages, true);
            }
            else
            {
                toSign = ((this.handshakeContext.PeerCertificate.GetKeyType() == 1) ? this.handshakeContext.ComputeHash(messages) : CryptoHelper.CreateTlsHashAlgorithm("SHA1").ComputeHash(messages));
            }
            this.LogBytes("Calc certificate verify, toVerify:", toSign);
            byte[] signature = this.handshakeContext.SignHash(toSign);
            this.LogBytes("Calc certificate verify, signature:", signature);
            if (this.handshakeContext.IsTls12())
            {
                bool isRsa = this.handshakeContext.PeerCertificate.GetKeyType() == 1;
                string algorithm = "sha1";
                if (isRsa && this.handshakeContext.PrfAlgorithm == 1)
                {
                    algorithm = "sha256";
                }
                if (isRsa && this.handshakeContext.PrfAlgorithm == 2)
                {
                    algorithm = "sha384";
                }
                message.F(TlsConnection2.ParseSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
            }
            else if (this.handshakeContext.N())
            {
                message.p(this.handshakeContext.ServerVerifyHashId);
            }
            message.p(signature.Length);
            message.F(signature);
            this.SendHandshake(message);
        }

        /// <summary>
        /// Computes Finished verify data over the transcript. SSL 3.0 uses ComputeSsl3Hash with
        /// label and master secret. Contexts reporting N() take the parameter set for isLocal and
        /// apply its j() to the transcript hash. Others run activeContext.ComputePrf over master
        /// secret, label and transcript hash, with the output length taken from the read suite, or
        /// from the write suite when that is null.
        /// </summary>
        private byte[] ComputeFinished(TlsContext2 context, byte[] label, bool isLocal)
        {
            byte[] masterSecret = context.ServerRandom;
            byte[] messages = this.GetHandshakeMessages();
            this.LogBytes("masterSecret", masterSecret);
            this.LogBytes("data for hsMessages", messages);
            if (context.IsSsl30())
            {
                return this.ComputeSsl3Hash(label, masterSecret, messages);
            }
            if (context.N())
            {
                byte[] transcriptHash = context.ComputeHash(messages);
                this.LogBytes("hash", transcriptHash);
                CipherSuite parameters = context.GetSecurityParameters(isLocal);
                this.LogBytes("cipher hmac base key", parameters.Z());
                return parameters.j(transcriptHash);
            }
            byte[] messagesHash = context.ComputeHash(messages);
            CipherSuite suite = context.ReadState.L;
            if (suite == null)
            {
                suite = context.WriteState.L;
            }
            return this.activeContext.ComputePrf(masterSecret, label, messagesHash, suite.ON());
        }

        /// <summary>
        /// SSL 3.0 hash, computed once with MD5 and once with SHA1. The inner hash covers
        /// transcript, optional sender label, master secret and inner pad; the outer hash covers
        /// master secret, outer pad and inner hash. The MD5 result is followed by the SHA1 result.
        /// </summary>
        private byte[] ComputeSsl3Hash(byte[] sender, byte[] masterSecret, byte[] messages)
        {
            DigestBase md5 = DigestBase.CreateByName("MD5");
            DigestBase sha1 = DigestBase.CreateByName("SHA1");
            ByteReader data = new ByteReader();
            data.F(messages);
            if (sender != null)
            {
                data.F(sender);
            }
            data.F(masterSecret);
            byte[] md5Hash = this.ComputeOuterHash(md5, masterSecret, CipherSuite.jhp, this.ComputeInnerHash(md5, data.y(), CipherSuite.P));
            byte[] sha1Hash = this.ComputeOuterHash(sha1, masterSecret, CipherSuite.jhu, this.ComputeInnerHash(sha1, data.y(), CipherSuite.q));
            return TlsConstants2.ConcatTwoArrays(md5Hash, sha1Hash);
        }

        /// <summary>
        /// The master secret is stored in handshakeContext.ServerRandom, the field DeriveKeys and
        /// ComputeFinished read it from.
        /// </summary>
        private void GenerateMasterSecret(byte[] preMasterSecret)
        {
            this.LogBytes("pre-master-secret", preMasterSecret);
            this.handshakeContext.ServerRandom = (this.handshakeContext.c() ? this.DeriveMasterSecret(preMasterSecret) : this.DeriveSsl3MasterSecret(preMasterSecret));
            this.LogBytes("master-secret", this.handshakeContext.ServerRandom);
            this.Log("Master Secret Key generated");
        }

        /// <summary>
        /// TLS master secret: 48 bytes derived from the pre-master secret and a seed of label,
        /// client random (SessionId) and server random (SessionTicket).
        /// </summary>
        private byte[] DeriveMasterSecret(byte[] preMasterSecret)
        {
            byte[] label = TlsConstants2.MasterSecretLabel;
            byte[] clientRandom = this.handshakeContext.SessionId;
            this.LogBytes("client-random", clientRandom);
            byte[] serverRandom = this.handshakeContext.SessionTicket;
            this.LogBytes("server-random", serverRandom);
            byte[] seed = TlsConstants2.ConcatThreeArrays(label, clientRandom, serverRandom);
            return this.handshakeContext.ComputePrfInternal(preMasterSecret, seed, 48);
        }

        /// <summary>
        /// SSL 3.0 variant: the seed is the client random followed by the server random, with no
        /// label.
        /// </summary>
        private byte[] DeriveSsl3MasterSecret(byte[] preMasterSecret)
        {
            byte[] clientRandom = this.handshakeContext.SessionId;
            this.LogBytes("client-random", clientRandom);
            byte[] serverRandom = this.handshakeContext.SessionTicket;
            this.LogBytes("server-random", serverRandom);
            byte[] seed = TlsConstants2.ConcatTwoArrays(clientRandom, serverRandom);
            return this.handshakeContext.ComputePrfInternal(preMasterSecret, seed, 48);
        }

        /// <summary>
        /// The digest is reset first, so the same MD5 and SHA1 objects serve both the inner and the
        /// outer hash.
        /// </summary>
        private byte[] ComputeInnerHash(DigestBase digest, byte[] data, byte[] pad)
        {
            digest.Reset();
            digest.Transform(data, 0, data.Length, data, 0);
            digest.ProcessBlock(pad, 0, pad.Length);
            return CryptoHelper.GetHash(digest);
        }

        private byte[] ComputeOuterHash(DigestBase digest, byte[] secret, byte[] pad, byte[] innerHash)
        {
            digest.Reset();
            digest.Transform(secret, 0, secret.Length, secret, 0);
            digest.Transform(pad, 0, pad.Length, pad, 0);
            digest.ProcessBlock(innerHash, 0, innerHash.Length);
            return CryptoHelper.GetHash(digest);
        }

        /// <summary>
        /// Makes a new context for a handshake, with version 769 until negotiation and our
        /// certificate in PeerCertificate. When an active context exists, its session id, peer
        /// certificate and master secret are carried over. A cached session with i() and
        /// F(serverName) true, with allowResumption on, overrides session id and master secret. The
        /// hello random, current time in seconds followed by by(28), goes to SessionId for a client
        /// and SessionTicket for a server.
        /// </summary>
        private TlsContext2 CreateContext()
        {
            TlsContext2 context = new TlsContext2();
            context.IsClient = this.isClient;
            context.ProtocolVersion = 769;
            context.PeerCertificate = this.localCertificate;
            if (this.activeContext != null)
            {
                context.ClientRandom = this.activeContext.ClientRandom;
                context.LocalCertificate = this.activeContext.LocalCertificate;
                context.ServerRandom = this.activeContext.ServerRandom;
            }
            if (this.session != null && this.session.i() && this.allowResumption && this.session.F(this.serverName))
            {
                context.ClientRandom = this.session.y();
                context.ServerRandom = this.session.A();
            }
            ByteReader random = new ByteReader();
            random.bu(Clock.CurrentTimeMillis() / 1000L);
            random.by(28);
            if (this.isClient)
            {
                context.SessionId = random.y();
            }
            else
            {
                context.SessionTicket = random.y();
            }
            return context;
        }

        /// <summary>
        /// Expands the master secret into record keys, with a seed of server random followed by
        /// client random. AEAD suites take 2*(keyLength+4) bytes, two keys and two 4-byte salts, so
        /// 40 bytes for 16-byte keys. Other suites take a 256-byte block of two MAC keys, two
        /// cipher keys and two IVs; 20-byte MACs with 16-byte keys and blocks use 104 bytes. Suites
        /// reporting OP() derive the final keys and IVs again with the export labels.
        /// </summary>
        private void DeriveKeys(TlsContext2 context)
        {
            byte[] masterSecret = context.ServerRandom;
            CipherSuite suite = context.WriteState.L;
            byte[] label = context.IsSsl30() ? PlatformInfo.EmptyBytes : TlsConstants2.KeyExpansionLabel;
            byte[] seed = TlsConstants2.ConcatTwoArrays(context.SessionTicket, context.SessionId);
            if (suite.OO())
            {
                byte[] aeadKeyBlock = context.ComputePrf(masterSecret, label, seed, 2 * (suite.x() + 4));
                this.LogBytes("Key Block", aeadKeyBlock);
                ByteReader aeadReader = new ByteReader(aeadKeyBlock);
                byte[] clientWriteKey = aeadReader.bt(suite.x());
                byte[] serverWriteKey = aeadReader.bt(suite.x());
                byte[] clientSalt = aeadReader.bt(4);
                byte[] serverSalt = aeadReader.bt(4);
                context.UpdateReadKeys(clientWriteKey, PlatformInfo.EmptyBytes);
                context.UpdateWriteKeys(serverWriteKey, PlatformInfo.EmptyBytes);
                context.SwapCipherKeys(clientSalt, serverSalt);
                return;
            }
            byte[] keyBlock = context.ComputePrf(masterSecret, label, seed, 256);
            this.LogBytes("Key Block", keyBlock);
            ByteReader reader = new ByteReader(keyBlock);
            byte[] clientMac = reader.bt(suite.j());
            this.LogBytes("Client MAC Key", clientMac);
            byte[] serverMac = reader.bt(suite.j());
            this.LogBytes("Server MAC Key", serverMac);
            byte[] clientKey = reader.bt(suite.x());
            byte[] serverKey = reader.bt(suite.x());
            if (suite.OP())
            {
                seed = TlsConstants2.ConcatTwoArrays(context.SessionId, context.SessionTicket);
                clientKey = context.ComputePrf(clientKey, TlsConstants2.ClientWriteKeyLabel, seed, suite.N());
                serverKey = context.ComputePrf(serverKey, TlsConstants2.ServerWriteKeyLabel, seed, suite.N());
                reader = new ByteReader(context.ComputePrf(PlatformInfo.EmptyBytes, TlsConstants2.IvBlockLabel, seed, 2 * suite.H()));
            }
            byte[] clientIv = reader.bt(suite.H());
            byte[] serverIv = reader.bt(suite.H());
            this.LogBytes("Client Encryption Key", clientKey);
            this.LogBytes("Server Encryption Key", serverKey);
            this.LogBytes("Client IV", clientIv);
            this.LogBytes("server IV", serverIv);
            context.SwapSequenceKeys(clientMac, serverMac);
            context.UpdateReadKeys(clientKey, clientIv);
            context.UpdateWriteKeys(serverKey, serverIv);
        }

        /// <summary>
        /// TLS 1.3 draft and final codes count when TLS 1.3 is enabled; each older version needs
        /// its own flag.
        /// </summary>
        private bool IsVersionEnabled(short version)
        {
            return (version == 768 && this.HasSsl3()) || (version == 769 && this.HasTls10()) || (version == 770 && this.HasTls11()) || (version == 771 && this.HasTls12()) || (this.HasTls13() && TlsContext2.IsTls13Version(version));
        }

        /// <summary>
        /// Validates the peer's first certificate and decides whether to continue. It checks the
        /// validity period, chain validation against trustedHost and, on a client, the host name
        /// and the TLS 1.2 signature algorithm. When several checks fail, the last one sets the
        /// error. An error is logged and reported, then ConfirmCertificate lets the listener accept
        /// or reject; rejection sends alert 46 and throws.
        /// </summary>
        private bool ValidateCertificate(Certificate2 certificate, ObjectList3 chain)
        {
            uint errorCode = TlsConstants2.ErrorCodeZero;
            string message = "OK";
            if (certificate.CompareValidity() != 0)
            {
                message = "A required certificate is not within its validity period.";
                errorCode = TlsConstants2.ErrorCodeFirst;
            }
            string pem = "";
            for (int i = 0; i < chain.Size(); i++)
            {
                byte[] encoded = (byte[])chain.Get(i);
                if (pem.Length > 0)
                {
                    pem += "\r\n";
                }
                pem += StringUtilities.ToText(StringUtilities.ToPem(encoded, "CERTIFICATE"));
            }
            try
            {
                TlsConnection2.ChainVerifier verifier = new TlsConnection2.ChainVerifier();
                Certificate2 target = certificate;
                // With more than one certificate, the certificate passed to the verifier is
                // rebuilt (type 9) from the joined PEM text of the whole chain rather than the
                // first certificate alone.
                if (chain.Size() > 1 && pem.Length > 0)
                {
                    target = new Certificate2(9, pem, "", certificate.GetSubjectName());
                }
                if (verifier.ValidateChain(target, this.trustedHost) != 0)
                {
                    errorCode = TlsConstants2.ErrorCodeSecond;
                    message = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                }
            }
            catch (Exception ex)
            {
                this.ReportError(280, "Error verifying certificate chain: " + ex);
                errorCode = TlsConstants2.ErrorCodeSecond;
                message = "A certification chain could not be built to a trusted root authority.";
            }
            if (this.isClient)
            {
                // Name matching is skipped when the top bit of options is set. Otherwise either
                // the common name or a subject alternative name must match serverName.
                if ((this.options & 2147483648L) == 0L && !TlsConstants2.MatchesCommonName(certificate.GetSubjectName(), this.serverName) && !TlsConstants2.MatchesSubjectAltName(certificate.GetSubjectAltNameString(), this.serverName))
                {
                    errorCode = 275U;
                    message = "Server name does not match server certificate";
                }
                // Each known algorithm name maps to a hash-signature pair that must appear in
                // signatureAlgorithms. An unknown name throws at once.
                if (!StringUtilities.IsNullOrEmpty(this.signatureAlgorithms) && this.handshakeContext.IsTls12() && certificate != null && certificate.GetPublicKeyAlgorithm() != null)
                {
                    string algorithm = certificate.GetPublicKeyAlgorithm().Trim();
                    bool supported = true;
                    if (StringHelper.EqualsIgnoreCase(algorithm, "sha1RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha1", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "DATA_STRUCTURE"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha1", "dsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "dsa-with-sha256"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha256", "dsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_MD5"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "md5", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_MD5RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "md5", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA1RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha1", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA256RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha256", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA384RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha384", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA512RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha512", "rsa");
                    }
                    else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA224RSA"))
                    {
                        supported = TlsConnection2.HasSignatureAlgorithm(this.signatureAlgorithms, "sha224", "rsa");
                    }
                    else
                    {
                        message = "Unrecognized server certificate signature algorithm (" + algorithm + ").";
                        this.Log(message);
                        throw new MailException(280, message);
                    }
                    if (!supported)
                    {
                        message = "Unsupported certificate signature algorithm (" + algorithm + "). Supported signature algorithms: " + this.signatureAlgorithms;
                        this.Log(message);
                        throw new MailException(280, message);
                    }
                }
            }
            string peer = this.isClient ? "Server" : "Client";
            if (errorCode != TlsConstants2.ErrorCodeZero)
            {
                string error = string.Concat(new string[]
                {
                    "Error verifying ",
                    peer,
                    " certificate: ",
                    StringUtilities.ToHex((long)errorCode, 4, true),
                    " ",
                    message
                });
                this.Log(error);
                this.ReportError(280, error);
            }
            bool accepted = this.ConfirmCertificate(StringUtilities.ToBytes(pem), certificate, errorCode, message);
            if (!accepted)
            {
                this.SendAlert(2, 46);
                this.Log(peer + " certificate validation failed. Aborting connection...");
                throw new MailException(280, peer + " certificate validation failed. Connection aborted.");
            }
            return accepted;
        }

        /// <summary>
        /// Appends the MAC computed with the outgoing state to output.
        /// </summary>
        private void AppendMac(byte[] data, ByteReader output, long sequence, byte contentType)
        {
            byte[] mac = this.ComputeMac(this.activeContext.ReadState, data, 0, data.Length, sequence, contentType);
            output.F(mac);
        }

        private byte[] ComputeMac(TlsRecordCipher cipher, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            if (this.activeContext.c())
            {
                return this.ComputeTlsMac(cipher, data, offset, count, sequence, contentType);
            }
            return this.ComputeSsl3Mac(cipher, data, offset, count, sequence, contentType);
        }

        /// <summary>
        /// TLS MAC input is an 8-byte sequence, type, version and length, 13 bytes in all, followed
        /// by the data. The suite's j() computes the MAC.
        /// </summary>
        private byte[] ComputeTlsMac(TlsRecordCipher cipher, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            ByteReader input = new ByteReader(13 + count);
            input.bO(sequence);
            input.L(contentType);
            input.bA(this.activeContext.ProtocolVersion);
            input.p(count);
            input.p(data, offset, count);
            return cipher.L.j(input.y());
        }

        /// <summary>
        /// SSL 3.0 MAC: an inner hash over MAC secret, pad1, sequence, type, length and data (with
        /// no version), then an outer hash over the secret, the suite's OD() and the inner hash.
        /// </summary>
        private byte[] ComputeSsl3Mac(TlsRecordCipher cipher, byte[] data, int offset, int count, long sequence, byte contentType)
        {
            CipherSuite suite = cipher.L;
            byte[] macSecret = suite.Z();
            byte[] pad1 = suite.Oy();
            ByteReader input = new ByteReader(macSecret.Length + 8 + 1 + 2 + count + pad1.Length);
            input.F(macSecret);
            input.F(pad1);
            input.bO(sequence);
            input.L(contentType);
            input.p(count);
            input.p(data, offset, count);
            string hashName = suite.Oj();
            byte[] innerHash = TlsConnection2.Hash(hashName, input.y());
            byte[] outerInput = TlsConstants2.ConcatThreeArrays(macSecret, suite.OD(), innerHash);
            return TlsConnection2.Hash(hashName, outerInput);
        }

        private static byte[] Hash(string algorithm, byte[] data)
        {
            return DigestBase.CreateByName(algorithm).ComputeHash(data);
        }

        /// <summary>
        /// Checks a ServerKeyExchange signature over client random, server random and the parameter
        /// bytes; the length-prefixed signature follows the parameters. Failure sends alert 40 at
        /// level 1 and throws.
        /// </summary>
        private void VerifyKeyExchangeSignature(byte[] parameters, ByteReader message, string hashName)
        {
            byte[] hash = TlsConstants2.ConcatThreeArrays(this.handshakeContext.SessionId, this.handshakeContext.SessionTicket, parameters);
            hash = this.CreateHash(hashName).ComputeHash(hash);
            byte[] signature = message.bt(message.M());
            if (!this.handshakeContext.VerifySignatureLocal(hash, signature, hashName))
            {
                this.SendAlert(1, 40);
                throw new MailException(276, "Failed to verify key exchange signature");
            }
        }

        /// <summary>
        /// Signs exactly the data that VerifyKeyExchangeSignature checks on the other side.
        /// </summary>
        private byte[] SignKeyExchange(byte[] parameters, string hashName)
        {
            byte[] hash = TlsConstants2.ConcatThreeArrays(this.handshakeContext.SessionId, this.handshakeContext.SessionTicket, parameters);
            hash = this.CreateHash(hashName).ComputeHash(hash);
            return this.handshakeContext.SignHash(hash);
        }

        private byte[] GenerateRandom()
        {
            return CryptoHelper.GenerateRandomBytes(32);
        }

        /// <summary>
        /// Overwrites secrets in place once they are no longer needed.
        /// </summary>
        private void ClearBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0;
            }
        }

        private void StoreSession(TlsSession value)
        {
            if (this.sessionStore != null)
            {
                this.sessionStore.O(value);
            }
        }

        private TlsSession FindSession(byte[] sessionId)
        {
            if (this.sessionStore != null)
            {
                return this.sessionStore.y(sessionId);
            }
            return null;
        }

        /// <summary>
        /// Legacy version for hellos. With TLS 1.3 enabled the result is still 771, because TLS 1.3
        /// is negotiated through supported_versions. Throws when no version is enabled.
        /// </summary>
        private short GetHighestVersion()
        {
            if (this.HasTls12() || this.HasTls13())
            {
                return 771;
            }
            if (this.HasTls11())
            {
                return 770;
            }
            if (this.HasTls10())
            {
                return 769;
            }
            if (this.HasSsl3())
            {
                return 768;
            }
            throw new MailException(278, "No supported protocol versions enabled");
        }

        /// <summary>
        /// Lowers the client's version to the highest enabled one not above it. With client 771 and
        /// only TLS 1.0 enabled, 771 drops to 770 (no TLS 1.2 or 1.3), then to 769 (no TLS 1.1),
        /// and stays there because TLS 1.0 is on. Versions below 768 throw. Landing on 768 with SSL
        /// 3.0 disabled sends handshake_failure and throws.
        /// </summary>
        private short NegotiateVersion(short version)
        {
            if ((int)version < 768)
            {
                throw new MailException(278, "SSL 2.0 not supported");
            }
            if (version > 771)
            {
                version = 771;
            }
            if (version > 770 && !this.HasTls12() && !this.HasTls13())
            {
                version = 770;
            }
            if (version > 769 && !this.HasTls11() && !this.HasTls12() && !this.HasTls13())
            {
                version = 769;
            }
            if (version > 768 && !this.HasTls10() && !this.HasTls11() && !this.HasTls12() && !this.HasTls13())
            {
                version = 768;
            }
            if (version == 768 && !this.HasSsl3())
            {
                this.SendAlert(2, 40);
                throw new MailException(276, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
            }
            return version;
        }

        /// <summary>
        /// Returns true only for a non-empty host that IPAddress.Parse cannot parse; null, empty or
        /// parseable input gives false.
        /// </summary>
        internal static bool IsIpAddress(string host)
        {
            if (host == null || host.Length == 0)
            {
                return false;
            }
            try
            {
                IPAddress.Parse(host);
                return false;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Turns "hash-signature" names into two-byte pairs, dropping entries not of that form or
        /// with an unknown name. Names are trimmed and compared in lower case. For example,
        /// "sha256-rsa,sha1-dsa" gives {4, 1, 2, 2}.
        /// </summary>
        internal static byte[] ParseSignatureAlgorithms(string algorithms)
        {
            string[] entries = StringUtilities.Split(algorithms, ",", true, true);
            ByteBuffer5 buffer = new ByteBuffer5();
            string[] list = entries;
            for (int i = 0; i < list.Length; i++)
            {
                string[] parts = StringUtilities.Split(list[i], "-", true, true);
                if (parts.Length == 2)
                {
                    int hashId = -1;
                    int signatureId = -1;
                    string hashName = parts[0].Trim().ToLower();
                    string signatureName = parts[1].Trim().ToLower();
                    if (hashName.Equals("none"))
                    {
                        hashId = 0;
                    }
                    else if (hashName.Equals("md5"))
                    {
                        hashId = 1;
                    }
                    else if (hashName.Equals("sha1"))
                    {
                        hashId = 2;
                    }
                    else if (hashName.Equals("sha224"))
                    {
                        hashId = 3;
                    }
                    else if (hashName.Equals("sha256"))
                    {
                        hashId = 4;
                    }
                    else if (hashName.Equals("sha384"))
                    {
                        hashId = 5;
                    }
                    else if (hashName.Equals("sha512"))
                    {
                        hashId = 6;
                    }
                    else if (hashName.Equals("all"))
                    {
                        hashId = 255;
                    }
                    if (signatureName.Equals("anonymous"))
                    {
                        signatureId = 0;
                    }
                    else if (signatureName.Equals("rsa"))
                    {
                        signatureId = 1;
                    }
                    else if (signatureName.Equals("dsa"))
                    {
                        signatureId = 2;
                    }
                    else if (signatureName.Equals("ecdsa"))
                    {
                        signatureId = 3;
                    }
                    else if (signatureName.Equals("all"))
                    {
                        signatureId = 255;
                    }
                    if (hashId >= 0 && signatureId >= 0)
                    {
                        buffer.AppendBytes(new byte[]
                        {
                            (byte)hashId,
                            (byte)signatureId
                        });
                    }
                }
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// True when some entry matches both hash and signature, with "all" matching anything.
        /// "all-rsa" accepts ("sha384", "rsa") but not ("sha384", "dsa"). hash and signature must
        /// already be in lower case.
        /// </summary>
        internal static bool HasSignatureAlgorithm(string algorithms, string hash, string signature)
        {
            string[] entries = StringUtilities.Split(algorithms, ",", true, true);
            string[] list = entries;
            for (int i = 0; i < list.Length; i++)
            {
                string[] parts = StringUtilities.Split(list[i], "-", true, true);
                if (parts.Length == 2)
                {
                    string hashName = parts[0].Trim().ToLower();
                    string signatureName = parts[1].Trim().ToLower();
                    bool hashFound = false;
                    if (hashName.Equals("none") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("md5") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("sha1") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("sha224") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("sha256") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("sha384") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("sha512") && hashName.Equals(hash))
                    {
                        hashFound = true;
                    }
                    else if (hashName.Equals("all"))
                    {
                        hashFound = true;
                    }
                    bool signatureFound = false;
                    if (signatureName.Equals("anonymous") && signatureName.Equals(signature))
                    {
                        signatureFound = true;
                    }
                    else if (signatureName.Equals("rsa") && signatureName.Equals(signature))
                    {
                        signatureFound = true;
                    }
                    else if (signatureName.Equals("dsa") && signatureName.Equals(signature))
                    {
                        signatureFound = true;
                    }
                    else if (signatureName.Equals("ecdsa") && signatureName.Equals(signature))
                    {
                        signatureFound = true;
                    }
                    else if (signatureName.Equals("all"))
                    {
                        signatureFound = true;
                    }
                    if (hashFound && signatureFound)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists one suite name per line, indented, separated by semicolons.
        /// </summary>
        internal static string FormatCipherSuites(int[] suites)
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("Cipher Suites:\r\n    ");
            for (int i = 0; i < suites.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(";\r\n    ");
                }
                builder.Append(CipherSuite.u(suites[i]));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Unknown values print as "Unknown (n)", and every TLS 1.3 code prints as TLS1.3.
        /// </summary>
        internal static string FormatTlsVersion(int version)
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("Selected TLS Version: ");
            switch (version)
            {
                case 768:
                    builder.Append("SSL3.0");
                    break;
                case 769:
                    builder.Append("TLS1.0");
                    break;
                case 770:
                    builder.Append("TLS1.1");
                    break;
                case 771:
                    builder.Append("TLS1.2");
                    break;
                default:
                    if (TlsContext2.IsTls13Version((short)(version & 65535)))
                    {
                        builder.Append("TLS1.3");
                    }
                    else
                    {
                        builder.Append("Unknown (" + version + ")");
                    }
                    break;
            }
            return builder.ToString();
        }

        internal string FormatEnabledVersions()
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("Enabling TLS versions: ");
            if (this.HasTls13())
            {
                builder.Append("TLS1.3 ");
            }
            if (this.HasTls12())
            {
                builder.Append("TLS1.2 ");
            }
            if (this.HasTls11())
            {
                builder.Append("TLS1.1 ");
            }
            if (this.HasTls10())
            {
                builder.Append("TLS1.0 ");
            }
            if (this.HasSsl3())
            {
                builder.Append("SSL3.0");
            }
            return builder.ToString();
        }

        internal void LogDebug(string message)
        {
            if (!this.debugLogging)
            {
                return;
            }
            this.Log("==" + message);
        }

        /// <summary>
        /// Hex dump of data when debugLogging is on: 16 bytes per line, each line followed by its
        /// printable characters, with '.' for bytes outside 32 to 126. A short last line is padded
        /// with three spaces per missing byte so the text column lines up; 20 bytes give one full
        /// line and a line of 4 bytes padded by 36 spaces.
        /// </summary>
        internal void LogBytes(string label, byte[] data)
        {
            if (!this.debugLogging)
            {
                return;
            }
            string text = string.Concat(new object[]
            {
                "==",
                label,
                "==(",
                data.Length,
                " bytes)\r\n"
            });
            string hexDigits = "0123456789ABCDEF";
            string printable = "";
            for (int i = 0; i < data.Length; i++)
            {
                text = text + hexDigits[(int)(data[i] & byte.MaxValue) >> 4] + hexDigits[(int)(data[i] & 15)] + " ";
                if (data[i] < 32 || data[i] > 126)
                {
                    printable += ".";
                }
                else
                {
                    printable += ((char)data[i]).ToString();
                }
                if ((i + 1) % 16 == 0)
                {
                    text = text + "    " + printable + "\r\n";
                    printable = "";
                }
            }
            if (printable.Length > 0)
            {
                for (int j = 0; j < 16 - printable.Length; j++)
                {
                    text += "   ";
                }
                text = text + "    " + printable;
            }
            this.Log(text);
        }

        /// <summary>
        /// Certificate helper on X509ChainBase. It validates a chain through CertificateHandler
        /// callbacks and collects DER-encoded root subject names for CertificateRequest.
        /// </summary>
        private sealed class ChainVerifier : X509ChainBase
        {
            /// <summary>
            /// Status from the last OnChainCertificate callback. ValidateChain returns it, and
            /// ValidateCertificate treats any non-zero value as a failed chain.
            /// </summary>
            private int validationResult;

            /// <summary>
            /// Maps each root subject to its encoded name; GetRootCertificates fills it once.
            /// </summary>
            private PropertyMap rootCertificates;

            /// <summary>
            /// Maps short attribute names such as CN to OIDs, for ResolveOid.
            /// </summary>
            private PropertyMap oidMap;

            public const int Version3 = 22;

            public const string OidCommonName = "2.5.4.3";

            public const string OidSerialNumber = "2.5.4.5";

            public const string OidCountry = "2.5.4.6";

            public const string OidLocality = "2.5.4.7";

            public const string OidState = "2.5.4.8";

            public const string OidStreet = "2.5.4.9";

            public const string OidOrganization = "2.5.4.10";

            public const string OidOrganizationalUnit = "2.5.4.11";

            public const string OidTitle = "2.5.4.12";

            public const string OidPostalCode = "2.5.4.17";

            public const string OidUserId = "0.9.2342.19200300.100.1.1";

            public const string OidMail = "0.9.2342.19200300.100.1.3";

            public const string OidEmail = "1.2.840.113549.1.9.1";

            public const string OidDomainComponent = "0.9.2342.19200300.100.1.25";

            public const string OidUnstructuredName = "1.2.840.113549.1.9.2";

            public const string OidUnstructuredAddress = "1.2.840.113549.1.9.8";

            /// <summary>
            /// Validates against a fixed, semicolon-separated list of common CA bundle file paths.
            /// </summary>
            public int GetDefaultRoots(Certificate2 certificate)
            {
                return this.ValidateChain(certificate, "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem");
            }

            /// <summary>
            /// Runs the handler over the certificate with the given CA paths. The callbacks update
            /// validationResult, which is then returned.
            /// </summary>
            public int ValidateChain(Certificate2 certificate, string caPaths)
            {
                CertificateHandler handler = new CertificateHandler(this, this, true);
                handler.SetCaCertFilePaths(caPaths);
                handler.SetCertificate(certificate);
                handler.ListCertificates();
                return this.validationResult;
            }

            /// <summary>
            /// Builds the root name list once, from the store named "Root" under store types 1 and
            /// 0; OnRootCertificate adds each subject while ExportStoreText runs. Later calls reuse
            /// the cached map and return its values in enumeration order.
            /// </summary>
            public ObjectList3 GetRootCertificates()
            {
                if (this.rootCertificates == null)
                {
                    this.InitializeOidMap();
                    CertificateHandler handler = new CertificateHandler(this, this);
                    this.rootCertificates = new PropertyMap();
                    handler.SkipInitialization = true;
                    handler.SetStoreData(StringUtilities.ToBytes("Root"));
                    handler.SetStoreType(1);
                    handler.ExportStoreText();
                    handler.Clear();
                    handler.SetStoreData(StringUtilities.ToBytes("Root"));
                    handler.SetStoreType(0);
                    handler.ExportStoreText();
                }
                ObjectList3 result = new ObjectList3();
                IEnumerator enumerator = PlatformUtils.GetDictionaryEnumerator(this.rootCertificates);
                while (enumerator.MoveNext())
                {
                    result.Add(PlatformUtils.GetEntry(this.rootCertificates, enumerator.Current));
                }
                return result;
            }

            public void OnChainCertificate(byte[] certificate, string subject, string issuer, string message, int status, int depth)
            {
                this.validationResult = status;
            }

            /// <summary>
            /// Keeps the first encoding per subject, so duplicates across the two stores are
            /// ignored.
            /// </summary>
            public void OnRootCertificate(byte[] certificate, string subject, string issuer, string serial, bool trusted)
            {
                if (!this.rootCertificates.ContainsKey(subject))
                {
                    PlatformUtils.SetEntry(this.rootCertificates, subject, this.EncodeDistinguishedName(subject));
                }
            }

            public void OnChainError(int code, string message)
            {
            }

            public void OnChainStatus(string subject, int code, string message, int depth)
            {
            }

            public void OnChainMessage(string message)
            {
            }

            /// <summary>
            /// Encodes a name such as CN=Test, O="A, B" as a DER Name: a SEQUENCE (tag 48) of SETs,
            /// each holding one attribute. Spaces in keys are dropped, double quotes let a value
            /// contain commas, and an unquoted comma ends a pair. A pair also ends at the last
            /// character, so CN=Test yields one attribute. Keys are mapped to OIDs through oidMap.
            /// </summary>
            private byte[] EncodeDistinguishedName(string name)
            {
                Asn1Buffer sequence = new Asn1Buffer();
                TextBuilder key = new TextBuilder();
                TextBuilder value = new TextBuilder();
                bool readingKey = true;
                bool quoted = false;
                bool complete = false;
                for (int i = 0; i < name.Length; i++)
                {
                    char c = name[i];
                    if (readingKey)
                    {
                        if (c == '=')
                        {
                            readingKey = false;
                        }
                        else if (c != ' ')
                        {
                            key.Append(c);
                        }
                    }
                    else
                    {
                        if (quoted)
                        {
                            if (c == '"')
                            {
                                quoted = false;
                            }
                            else
                            {
                                value.Append(c);
                            }
                        }
                        else if (c == '"')
                        {
                            quoted = true;
                        }
                        else if (c == ',')
                        {
                            readingKey = true;
                            complete = true;
                        }
                        else
                        {
                            value.Append(c);
                        }
                        if (i == name.Length - 1)
                        {
                            complete = true;
                        }
                        if (complete)
                        {
                            Asn1Buffer attribute = this.EncodeAttribute(key.ToString(), value.ToString());
                            Asn1Buffer set = this.WrapInSet(attribute);
                            sequence.WriteBuffer(set);
                            value.SetLength(0);
                            key.SetLength(0);
                            complete = false;
                        }
                    }
                }
                sequence.SetEncodingTag(48);
                return sequence.GetEncodedBytes();
            }

            private Asn1Buffer WrapInSet(Asn1Buffer content)
            {
                Asn1Buffer set = new Asn1Buffer();
                set.SetEncodingTag(49);
                set.WriteBuffer(content);
                return set;
            }

            /// <summary>
            /// Builds one attribute: the OID (tag 6), then the UTF-8 value with the string tag
            /// GetStringTag picks, wrapped as a sequence.
            /// </summary>
            private Asn1Buffer EncodeAttribute(string key, string value)
            {
                Asn1Buffer attribute = new Asn1Buffer();
                string oid = this.ResolveOid(key);
                attribute.WriteObjectIdentifierTagged(oid, 6);
                attribute.WriteBytes(StringUtilities.GetUtf8Bytes(value), this.GetStringTag(oid));
                attribute.SetSequenceTag();
                return attribute;
            }

            /// <summary>
            /// Keys not found in oidMap are used as given, so a dotted OID can be written directly.
            /// </summary>
            private string ResolveOid(string key)
            {
                string oid = (string)PlatformUtils.GetEntry(this.oidMap, key);
                if (oid == null)
                {
                    oid = key;
                }
                return oid;
            }

            /// <summary>
            /// ASN.1 string tag for a value. 19 (PrintableString) is used for country, serial
            /// number and the unstructured-address OID, and 22 (IA5String) for e-mail, domain
            /// component, mail and unstructured name. Everything else gets 12 (UTF8String).
            /// </summary>
            private int GetStringTag(string oid)
            {
                if (oid.Equals(OidCountry) || oid.Equals("2.5.4.5") || oid.Equals(OidUnstructuredAddress))
                {
                    return 19;
                }
                if (oid.Equals(OidEmail) || oid.Equals(OidDomainComponent) || oid.Equals(OidMail) || oid.Equals(OidUnstructuredName))
                {
                    return 22;
                }
                return 12;
            }

            /// <summary>
            /// Maps the usual short attribute names to their OIDs.
            /// </summary>
            private void InitializeOidMap()
            {
                this.oidMap = new PropertyMap();
                PlatformUtils.SetEntry(this.oidMap, "E", OidEmail);
                PlatformUtils.SetEntry(this.oidMap, "DC", OidDomainComponent);
                PlatformUtils.SetEntry(this.oidMap, "CN", OidCommonName);
                PlatformUtils.SetEntry(this.oidMap, "C", OidCountry);
                PlatformUtils.SetEntry(this.oidMap, "L", OidLocality);
                PlatformUtils.SetEntry(this.oidMap, "S", OidState);
                PlatformUtils.SetEntry(this.oidMap, "STREET", "2.5.4.9");
                PlatformUtils.SetEntry(this.oidMap, "O", OidOrganization);
                PlatformUtils.SetEntry(this.oidMap, "OU", OidOrganizationalUnit);
                PlatformUtils.SetEntry(this.oidMap, "T", OidTitle);
                PlatformUtils.SetEntry(this.oidMap, "PostalCode", OidPostalCode);
                PlatformUtils.SetEntry(this.oidMap, "SERIALNUMBER", "2.5.4.5");
                PlatformUtils.SetEntry(this.oidMap, "UNSTRUCTUREDNAME", OidUnstructuredName);
                PlatformUtils.SetEntry(this.oidMap, "UNSTRUCTUREDADDRESS", OidUnstructuredName);
            }
        }
    }
}
