/*
 * Runs one SSL 3.0 to TLS 1.3 connection, as client or server, between application bytes and an
 * IBufferedChannel. Incoming bytes pass through ReceiveRecords, ProcessRecords and ExtractRecord
 * to ProcessRecord. ProcessRecord decrypts with activeContext, then dispatches alerts,
 * ChangeCipherSpec, handshake messages and application data. Outgoing data passes through
 * WriteApplicationData, SendRecordBytes, SendEncryptedRecord and WriteRaw. A handshake builds keys
 * in handshakeContext and a transcript in handshakeMessages, then promotes them into
 * activeContext. The integer state decides which message may arrive next. Setters only store
 * fields, which the handshake code reads when it builds or checks messages.
 */
using System;
using System.Net;

namespace App.Messaging
{
    /// <summary>
    /// Handshake methods read and write shared instance fields (state, the two contexts, transcript
    /// and buffers) without locking. writeLock only serialises callers of WriteApplicationData.
    /// readLock only guards the merge of pendingInput with newly received bytes.
    /// </summary>
    internal sealed class TlsConnection : IStreamHandler
    {
        /// <summary>
        /// client picks the role: true means BeginHandshake sends the first ClientHello, false
        /// means it waits for one. options is handed unchanged to the certificate chain validator,
        /// and its top bit (0x80000000) turns off the client's host-name check in
        /// VerifyPeerCertificate.
        /// </summary>
        public TlsConnection(bool client, int options)
        {
            this.clientMode = client;
            this.options = options;
        }

        public bool IsClientMode()
        {
            return this.clientMode;
        }

        /// <summary>
        /// The certificate is sent in Certificate messages and decides which TLS 1.3 signature
        /// schemes are usable. CreateContext also copies it into each new TlsContext as
        /// PeerCertificate. When it is null, SendCertificate sends an empty list and
        /// SendCertificateVerify sends nothing.
        /// </summary>
        public void SetLocalCertificate(CertificateHolder certificate)
        {
            this.localCertificate = certificate;
        }

        /// <summary>
        /// On a server this makes a TLS 1.2-or-lower handshake send a CertificateRequest, for
        /// non-anonymous suites only. It also makes HandleCertificate throw when the client's
        /// Certificate message holds no certificate. The flag is passed to ChooseServerSuite as
        /// well.
        /// </summary>
        public void SetClientAuthRequired(bool required)
        {
            this.clientAuthRequired = required;
        }

        public object GetResumableSession()
        {
            return this.resumableSession;
        }

        /// <summary>
        /// Only a TlsSession is kept. Null or any other object type is ignored, so the session
        /// stored before stays in place.
        /// </summary>
        public void SetResumableSession(object session)
        {
            if (session is TlsSession)
            {
                this.resumableSession = (TlsSession)session;
            }
        }

        /// <summary>
        /// Used only on the server side. LookupSession queries it for the session id in a
        /// ClientHello, and StoreSession adds a new entry when ChangeCipherSpec is sent. Leaving it
        /// null disables server-side resumption.
        /// </summary>
        public void SetSessionStore(ISessionStore store)
        {
            this.sessionStore = store;
        }

        /// <summary>
        /// Each TLS version owns a two-bit mask that the Is*Enabled methods test: 0x30 SSL 3.0,
        /// 0xC0 TLS 1.0, 0x300 TLS 1.1, 0xC00 TLS 1.2, 0x3000 TLS 1.3. The default 65535 sets all
        /// five. A server whose flags equal exactly 12288 refuses every ClientHello that does not
        /// end in TLS 1.3.
        /// </summary>
        public void SetProtocolVersionFlags(int flags)
        {
            this.protocolVersionFlags = flags;
        }

        /// <summary>
        /// Copied into both cipher states of every TlsContext that CreateContext builds afterwards.
        /// Changing it mid-connection does not affect keys that are already in use.
        /// </summary>
        public void SetIntegrityChecks(bool enabled)
        {
            this.integrityChecks = enabled;
        }

        public bool AreIntegrityChecksEnabled()
        {
            return this.integrityChecks;
        }

        public string GetNamedGroups()
        {
            return this.namedGroups;
        }

        /// <summary>
        /// A comma-separated list of group names for TLS 1.2 and earlier. A client offers it as the
        /// supported-groups extension whenever an EC suite is offered. A server intersects it with
        /// the client's list to pick the ECDHE curve.
        /// </summary>
        public void SetNamedGroups(string value)
        {
            this.namedGroups = value;
        }

        public string GetSignatureAlgorithmsTls12()
        {
            return this.signatureAlgorithmsTls12;
        }

        /// <summary>
        /// Entries have the form "hash-sign", for example "sha256-rsa". An empty value drops the
        /// TLS 1.2 signature_algorithms extension and skips the client's check of the server
        /// certificate's signature algorithm. ValidateTls12SignatureAlgorithms checks values of
        /// this form.
        /// </summary>
        public void SetSignatureAlgorithmsTls12(string value)
        {
            this.signatureAlgorithmsTls12 = value;
        }

        public string GetSignatureAlgorithmsTls13()
        {
            return this.signatureAlgorithmsTls13;
        }

        /// <summary>
        /// A list of TLS 1.3 scheme names, mapped through TlsConstants.SignatureSchemeToId. It is
        /// sent by a client and filtered by GetUsableSignatureSchemes against the local
        /// certificate's key type.
        /// </summary>
        public void SetSignatureAlgorithmsTls13(string value)
        {
            this.signatureAlgorithmsTls13 = value;
        }

        public string GetSupportedNamedGroups()
        {
            return this.supportedNamedGroups;
        }

        /// <summary>
        /// The TLS 1.3 groups that a client advertises and a server accepts. In the ClientHello,
        /// every entry is listed in supported groups, even if no key share is generated for it.
        /// </summary>
        public void SetSupportedNamedGroups(string value)
        {
            this.supportedNamedGroups = value;
        }

        public string GetKeyShareGroups()
        {
            return this.keyShareGroups;
        }

        /// <summary>
        /// A ClientHello carries a key share for every supported group whose name occurs as a
        /// substring of this string. After a HelloRetryRequest, only the group the server asked for
        /// gets a share.
        /// </summary>
        public void SetKeyShareGroups(string value)
        {
            this.keyShareGroups = value;
        }

        /// <summary>
        /// When set, TraceRecord logs every record sent or received, both in ciphertext and in
        /// decrypted form, through the event handler's OnDebugMessage.
        /// </summary>
        public void SetRecordTracing(bool enabled)
        {
            this.recordTracing = enabled;
        }

        public void SetCustomHelloExtensions(string value)
        {
            this.customHelloExtensions = value;
        }

        public string GetApplicationProtocols()
        {
            return this.applicationProtocols;
        }

        /// <summary>
        /// A comma-separated ALPN list. An ALPN extension that arrives in TLS 1.3
        /// EncryptedExtensions fails the handshake when this is empty.
        /// </summary>
        public void SetApplicationProtocols(string value)
        {
            this.applicationProtocols = value;
        }

        /// <summary>
        /// BeginHandshake resets this to "". It is set from the peer's ALPN answer in ServerHello
        /// (TLS 1.2) or EncryptedExtensions (TLS 1.3).
        /// </summary>
        public string GetSelectedApplicationProtocol()
        {
            return this.selectedApplicationProtocol;
        }

        public bool IsWeakKeysAllowed()
        {
            return this.weakKeysAllowed;
        }

        /// <summary>
        /// When false, a server DH modulus shorter than 1024 bits is rejected with a fatal alert.
        /// The flag is also passed to suite selection and to the list of offered suites.
        /// </summary>
        public void SetWeakKeysAllowed(bool allowed)
        {
            this.weakKeysAllowed = allowed;
        }

        public int GetDhKeySize()
        {
            return this.dhKeySize;
        }

        /// <summary>
        /// Used only by a server building a DHE ServerKeyExchange, as the size argument to
        /// KeyAgreement.ConfigureGroup. The default is 1024.
        /// </summary>
        public void SetDhKeySize(int size)
        {
            this.dhKeySize = size;
        }

        public string GetTrustStorePath()
        {
            return this.trustStorePath;
        }

        /// <summary>
        /// Passed to CertificateChainValidator.ValidateWithDepth when the peer's chain is checked.
        /// </summary>
        public void SetTrustStorePath(string path)
        {
            this.trustStorePath = path;
        }

        /// <summary>
        /// Each of these tests the version's bit pair, so either bit of the pair enables it. Flags
        /// 0x10 and 0x20 both enable SSL 3.0.
        /// </summary>
        public bool IsSsl3Enabled()
        {
            return (this.protocolVersionFlags & 0x30) != 0;
        }

        public bool IsTls10Enabled()
        {
            return (this.protocolVersionFlags & 0xC0) != 0;
        }

        public bool IsTls11Enabled()
        {
            return (this.protocolVersionFlags & 0x300) != 0;
        }

        /// <summary>
        /// 3072 is 0xC00 and 12288 is 0x3000, the same values as Tls12VersionMask and
        /// Tls13VersionMask.
        /// </summary>
        public bool IsTls12Enabled()
        {
            return (this.protocolVersionFlags & 3072) != 0;
        }

        public bool IsTls13Enabled()
        {
            return (this.protocolVersionFlags & 12288) != 0;
        }

        /// <summary>
        /// The host name is used three ways: as the alias a client stores and matches resumable
        /// sessions under, as the name checked against the server certificate, and as the
        /// server_name extension value in BuildClientHelloExtensions.
        /// </summary>
        public void SetServerName(string name)
        {
            this.serverName = name;
        }

        public string GetCipherSuiteNames()
        {
            return this.cipherSuiteNames;
        }

        /// <summary>
        /// Null or empty becomes "*". The stored value is upper-cased, so "aes" is kept as "AES".
        /// </summary>
        public void SetCipherSuiteNames(string names)
        {
            if (names == null || names.Length == 0)
            {
                names = "*";
            }
            this.cipherSuiteNames = names.ToUpper();
        }

        public bool IsSessionResumptionEnabled()
        {
            return this.sessionResumptionEnabled;
        }

        /// <summary>
        /// When false, CreateContext does not reuse resumableSession, so the client sends no
        /// session id to resume.
        /// </summary>
        public void SetSessionResumptionEnabled(bool enabled)
        {
            this.sessionResumptionEnabled = enabled;
        }

        public bool AllowsMultipleCertificates()
        {
            return this.allowMultipleCertificates;
        }

        /// <summary>
        /// When false, HandleCertificate stops after the first non-empty certificate in the peer's
        /// list. Only that certificate is then passed on for chain validation.
        /// </summary>
        public void SetAllowMultipleCertificates(bool allowed)
        {
            this.allowMultipleCertificates = allowed;
        }

        /// <summary>
        /// Checked when a HelloRequest or ClientHello arrives after a finished handshake (state
        /// 10). When disabled, a warning alert 100 (no_renegotiation) is sent instead of a new
        /// handshake.
        /// </summary>
        public void SetRenegotiationEnabled(bool enabled)
        {
            this.renegotiationEnabled = enabled;
        }

        public bool IsRenegotiationEnabled()
        {
            return this.renegotiationEnabled;
        }

        /// <summary>
        /// True after an abbreviated TLS 1.2-or-lower handshake, either when a server found the
        /// client's session id in its store or when a client saw its resumableSession id echoed.
        /// HandleServerHello resets it at the start of each client handshake.
        /// </summary>
        public bool IsSessionResumed()
        {
            return this.sessionResumed;
        }

        /// <summary>
        /// States used by the handshake: 0 client waiting for ServerHello, 1 after a TLS
        /// 1.2-or-lower ServerHello, 2 server waiting for ClientHello, 3 certificate expected, 4
        /// after Certificate, 8 Finished expected, 10 established, 20 closed, 30 and 31 client TLS
        /// 1.3 after ServerHello and EncryptedExtensions. Only 10 and 20 count as idle. A new
        /// instance starts in 0, so it reports a handshake in progress until one completes.
        /// </summary>
        public bool IsHandshakeInProgress()
        {
            return this.state != 10 && this.state != 20;
        }

        public object GetNoSessionObject()
        {
            return null;
        }

        /// <summary>
        /// Rebinds the channel, so later records go to sink. A client sends its first hello at
        /// once; a server only arms state 2 and waits for bytes to arrive through ReceiveRecords.
        /// Any failure is first reported through HandleError, then rethrown wrapped in a
        /// CodedException.
        /// </summary>
        public void BeginHandshake(IBufferedChannel sink)
        {
            this.channel = sink;
            try
            {
                // Clearing both contexts keeps CreateContext from copying session id, peer
                // certificate and master secret over from an earlier connection.
                this.activeContext = (this.handshakeContext = null);
                this.selectedApplicationProtocol = "";
                if (this.clientMode)
                {
                    this.StartClientHandshake();
                }
                else
                {
                    // State 2 is the only state in which ProcessRecord hands an unknown content
                    // type to the SSL 2 ClientHello parser.
                    this.state = 2;
                }
            }
            catch (Exception innerException)
            {
                this.HandleError(innerException);
                throw new CodedException(innerException);
            }
        }

        /// <summary>
        /// The first call sends a warning close_notify (level 1, description 0) and marks the
        /// connection closed; a send failure is swallowed. A second call, made once state is
        /// already 20, only drops the channel reference.
        /// </summary>
        public void CloseConnection()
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
            this.channel = null;
        }

        public bool HasPendingAppData()
        {
            return this.pendingAppData != null;
        }

        /// <summary>
        /// Copies up to len bytes, limited by the room after offset and by what is pending, and
        /// keeps the rest for the next call. With 100 pending bytes and len 30, 30 are copied and
        /// 70 remain. The caller has to check HasPendingAppData first, because pendingAppData is
        /// read without a null test.
        /// </summary>
        public int ReadPendingAppData(byte[] buf, int offset, int len)
        {
            int count = Math.Min(buf.Length - offset, len);
            count = Math.Min(this.pendingAppData.Length, count);
            ArrayUtil.Copy(this.pendingAppData, 0, buf, offset, count);
            if (count < this.pendingAppData.Length)
            {
                this.pendingAppData = StringUtil2.CopyRange(this.pendingAppData, count, this.pendingAppData.Length - count);
            }
            else
            {
                this.pendingAppData = null;
            }
            return count;
        }

        /// <summary>
        /// Bytes may arrive split anywhere. Bytes left over from an incomplete record are put in
        /// front of the new data, and ProcessRecords saves the new leftover through
        /// SavePendingInput. A zero-length call returns at once, so pendingInput is left as it was.
        /// </summary>
        public void ReceiveRecords(byte[] buf, int offset, int len)
        {
            if (len == 0)
            {
                return;
            }
            Exception ex = null;
            PacketBuffer input = null;
            lock (this.readLock)
            {
                // Only the merge of the leftover bytes with the new buffer is done under readLock.
                // Record processing below runs unlocked.
                int pending = (this.pendingInput != null) ? this.pendingInput.Length : 0;
                input = new PacketBuffer(pending + len);
                if (pending > 0)
                {
                    input.WriteBytes(this.pendingInput);
                }
                input.WriteRange(buf, offset, len);
            }
            try
            {
                // The exception is caught and rethrown only after HandleError has told the channel
                // and the event handler. A CodedException keeps its own code; any other exception
                // is wrapped.
                this.ProcessRecords(input);
            }
            catch (Exception ex2)
            {
                ex = ex2;
            }
            if (ex != null)
            {
                this.HandleError(ex);
                if (ex is CodedException)
                {
                    throw (CodedException)ex;
                }
                throw new CodedException(ex);
            }
            // A close_notify handled during this call leaves state 20. The channel is then reset
            // after every record in the buffer has been processed.
            if (this.state == 20 && this.channel != null)
            {
                this.channel.ResetChannel(true);
            }
        }

        /// <summary>
        /// Once the connection is closed, data bypasses TLS and goes straight to the channel
        /// unencrypted. Otherwise the caller blocks, yielding to the host, until the handshake
        /// leaves states other than 10 or 20. Errors are reported through HandleError before being
        /// rethrown.
        /// </summary>
        public void WriteApplicationData(byte[] buf, int offset, int len, int flags)
        {
            lock (this.writeLock)
            {
                if (this.state == 20 && this.channel != null)
                {
                    this.channel.SendWithId(buf, offset, len, flags, len);
                    return;
                }
                while (this.IsHandshakeInProgress())
                {
                    this.WaitForHandshake();
                }
                try
                {
                    this.WriteApplicationRecords(buf, offset, len, flags);
                }
                catch (Exception innerException)
                {
                    this.HandleError(innerException);
                    if (innerException is CodedException)
                    {
                        throw;
                    }
                    throw new CodedException(innerException);
                }
            }
        }

        public void SetEventHandler(IClientEvents handler)
        {
            this.eventHandler = handler;
        }

        /// <summary>
        /// Picks the TLS hash variant for TLS 1.0 and 1.1 contexts (neither SSL 3.0 nor TLS 1.2),
        /// and the plain hash otherwise. activeContext is checked first and handshakeContext
        /// second, so a renegotiation under an older active version still uses the TLS variant.
        /// </summary>
        private HashAlgorithmBase CreateHash(string name)
        {
            bool useTlsHash = this.activeContext != null && this.activeContext.IsTls10OrLater() && !this.activeContext.IsSsl30() && !this.activeContext.IsTls12();
            if (!useTlsHash)
            {
                useTlsHash = this.handshakeContext != null && this.handshakeContext.IsTls10OrLater() && !this.handshakeContext.IsSsl30() && !this.handshakeContext.IsTls12();
            }
            if (useTlsHash)
            {
                return CryptographyHelper.CreateTlsHashAlgorithm(name);
            }
            return CryptographyHelper.CreateHashAlgorithm(name);
        }

        /// <summary>
        /// Reports a non-fatal status to both listeners. Unlike HandleError, it never calls
        /// NotifyReady, so the handshake continues.
        /// </summary>
        private void ReportStatus(int code, string message)
        {
            if (this.channel != null)
            {
                this.channel.OnError(new CodedException(code, message));
            }
            if (this.eventHandler != null)
            {
                AuthenticatorSettings settings = this.eventHandler as AuthenticatorSettings;
                if (settings != null)
                {
                    settings.CC(code, message);
                }
            }
        }

        /// <summary>
        /// Gives the same CodedException to the channel's OnError and, for an AuthenticatorSettings
        /// handler, to its CC method with the original exception's message. It does not throw;
        /// callers decide whether to rethrow.
        /// </summary>
        private void HandleError(Exception exception)
        {
            CodedException error;
            if (exception is CodedException)
            {
                error = (CodedException)exception;
            }
            else
            {
                error = new CodedException(exception);
            }
            if (this.channel != null)
            {
                this.channel.OnError(error);
            }
            if (this.eventHandler != null)
            {
                AuthenticatorSettings settings = this.eventHandler as AuthenticatorSettings;
                if (settings != null)
                {
                    settings.CC(error.GetCode(), exception.Message);
                }
            }
            // Outside the established state the failure also ends the handshake, so a host waiting
            // in NotifyReady receives the error rather than waiting forever.
            if (this.state != 10)
            {
                this.NotifyReady(error);
            }
        }

        private void Log(string message)
        {
            if (this.eventHandler != null)
            {
                this.eventHandler.OnDebugMessage(message);
            }
        }

        /// <summary>
        /// Without an event handler, the certificate is accepted only when status equals
        /// TlsConstants.SslMacPadZero, the value VerifyPeerCertificate uses for success. With a
        /// handler, that result is the default, and the handler may change it through the
        /// one-element array.
        /// </summary>
        private bool ConfirmCertificate(byte[] certificates, CertificateHolder certificate, uint status, string message)
        {
            if (this.eventHandler != null)
            {
                // A one-element array lets OnCertificateReceived overwrite the decision, for
                // example accepting a certificate whose chain failed to validate.
                bool[] accept = new bool[]
                {
                    status == TlsConstants.SslMacPadZero
                };
                if (status != TlsConstants.SslMacPadZero)
                {
                    // A non-success status is prefixed to the message in hex inside brackets, so
                    // the handler sees the code together with its text.
                    message = "[" + StringUtil2.ToHex((int)status) + "] " + message;
                }
                this.eventHandler.OnCertificateReceived(certificates, certificate.GetSubjectName(), certificate.GetIssuerName(), message, accept);
                return accept[0];
            }
            return status == TlsConstants.SslMacPadZero;
        }

        /// <summary>
        /// A success passes null and a failure passes the error. Only a ChannelHost handler is
        /// told; LastError holds the same value for later reads. The channel's OnClose is then
        /// called in either case.
        /// </summary>
        private void NotifyReady(CodedException error)
        {
            if (this.eventHandler != null && this.eventHandler is ChannelHost)
            {
                ChannelHost host = (ChannelHost)this.eventHandler;
                this.LastError = error;
                host.OnSslHandshakeComplete(error);
            }
            if (this.channel != null)
            {
                this.channel.OnClose();
            }
        }

        /// <summary>
        /// Callers loop on IsHandshakeInProgress, so each call must let the host process incoming
        /// data. Otherwise the state can never reach 10.
        /// </summary>
        private void WaitForHandshake()
        {
            if (this.channel != null)
            {
                this.channel.YieldToHost();
            }
        }

        /// <summary>
        /// While outputBuffer is non-null, WriteRaw appends records to it instead of sending them,
        /// so a whole handshake flight leaves in one channel write.
        /// </summary>
        private void BeginBufferedOutput()
        {
            this.outputBuffer = new PacketBuffer(16384);
        }

        /// <summary>
        /// outputBuffer is cleared before WriteRaw runs, so WriteRaw sends the collected bytes to
        /// the channel instead of appending them to the buffer again.
        /// </summary>
        private void FlushBufferedOutput()
        {
            PacketBuffer buffered = this.outputBuffer;
            this.outputBuffer = null;
            this.WriteRaw(buffered);
        }

        /// <summary>
        /// Splits the data into records of at most 16384 bytes, the TLS plaintext fragment limit.
        /// 40000 bytes become records of 16384, 16384 and 7232. Each chunk waits for any
        /// renegotiation in progress before it is sent as type 23.
        /// </summary>
        private void WriteApplicationRecords(byte[] buf, int offset, int length, int flags)
        {
            while (length > 0)
            {
                int chunk = Math.Min(16384, length);
                while (this.IsHandshakeInProgress())
                {
                    this.WaitForHandshake();
                }
                this.SendRecordBytes(23, this.activeContext.ProtocolVersion, buf, offset, chunk);
                // For flags 2, a copy of each chunk also goes to SendPending. For flags 3,
                // SendPending receives null once per chunk. Other flag values send records only.
                if (flags == 2 && this.channel != null)
                {
                    byte[] data = StringUtil2.CopyRange(buf, offset, chunk);
                    this.channel.SendPending(data);
                }
                else if (flags == 3 && this.channel != null)
                {
                    this.channel.SendPending(null);
                }
                offset += chunk;
                length -= chunk;
            }
        }

        private void SendRecord(byte type, short version, PacketBuffer message)
        {
            this.SendRecordBytes(type, version, message.GetBuffer(), 0, message.GetValidLength());
        }

        /// <summary>
        /// Builds the 5-byte header (type, version, length) and then either encrypts the record or
        /// writes it as is. Which happens depends only on whether activeContext has a write cipher
        /// active.
        /// </summary>
        private void SendRecordBytes(byte type, short version, byte[] buf, int offset, int len)
        {
            if (this.isTls13)
            {
                // TLS 1.3 records always carry 771 (0x0303) as the record-layer version, whatever
                // the negotiated version is.
                version = 771;
            }
            PacketBuffer record = this.CreateRecordHeader(type, version);
            record.AppendUInt16(len);
            record.WriteRange(buf, offset, len);
            if (this.activeContext != null && this.activeContext.ClientIsWriteCipher())
            {
                // SendEncryptedRecord reads the header back from the start of the buffer, so the
                // read offset is reset first.
                record.ResetOffset();
                this.SendEncryptedRecord(record);
                return;
            }
            this.WriteRaw(record);
            if (this.recordTracing)
            {
                this.TraceRecord(record, null, true);
            }
        }

        /// <summary>
        /// Fills in the 24-bit body length, adds the whole message to the transcript, then sends it
        /// as a handshake record (type 22). The transcript is updated before encryption, so
        /// Finished and CertificateVerify computed later cover this message.
        /// </summary>
        private void SendHandshakeMessage(PacketBuffer message)
        {
            this.SetHandshakeLength(message);
            this.handshakeMessages.WriteBytes(message.GetBuffer());
            this.SendRecord(22, this.handshakeContext.ProtocolVersion, message);
        }

        /// <summary>
        /// The 4-byte handshake header counts toward the valid length but not toward the body. A
        /// message with 10 body bytes has 14 valid bytes, and 10 is written at offset 1.
        /// </summary>
        private void SetHandshakeLength(PacketBuffer message)
        {
            int length = message.GetValidLength() - 4;
            message.WriteInt24(1, length);
        }

        /// <summary>
        /// Sends a fatal alert (level 2) with the given description, then throws. Code after a Fail
        /// call in the same branch is therefore not reached.
        /// </summary>
        private void Fail(int description, string message)
        {
            this.SendAlert(2, description);
            throw new CodedException(message);
        }

        /// <summary>
        /// Encrypts one record that SendRecordBytes has already framed, using
        /// activeContext.ServerCipherState as the outgoing state on both client and server. The
        /// sequence number comes from NextSequenceNumber, which each record consumes once. Three
        /// layouts are built: TLS 1.3 AEAD, TLS 1.2 AEAD with an explicit 8-byte nonce, and
        /// MAC-then-encrypt for stream or block ciphers.
        /// </summary>
        private void SendEncryptedRecord(PacketBuffer record)
        {
            byte contentType = record.ReadByte();
            byte innerType = contentType;
            short version = record.ReadInt16Next();
            // TLS 1.3 hides the real type inside the encrypted data, so the outer header always
            // says 23 (application data).
            if (this.isTls13)
            {
                contentType = 23;
            }
            int length = record.ReadInt16Next();
            PacketBuffer plain = new PacketBuffer();
            int blockSize = this.activeContext.ServerCipherState.cipherSuite.GetIvLength();
            byte[] payload = record.ReadExactBytes(length);
            // TLS 1.3 inner plaintext is the payload followed by one byte holding the real content
            // type. No extra zero padding is added, because paddingLength is 0.
            if (this.isTls13)
            {
                this.TraceBytes("AEAD plainText", payload);
                int paddingLength = 0;
                byte[] padded = new byte[payload.Length + 1 + paddingLength];
                ArrayUtil.Copy(payload, 0, padded, 0, payload.Length);
                padded[payload.Length] = innerType;
                for (int i = 0; i < paddingLength; i++)
                {
                    padded[payload.Length + i + 1] = 0;
                }
                payload = padded;
                this.TraceBytes("AEAD plainTextWithPadding", padded);
            }
            PacketBuffer output = this.CreateRecordHeader(contentType, version);
            if (this.activeContext.ServerCipherState.cipherSuite.IsAead())
            {
                PacketBuffer nonce = new PacketBuffer();
                PacketBuffer additionalData = new PacketBuffer();
                long sequence = this.activeContext.ServerCipherState.NextSequenceNumber();
                if (this.isTls13)
                {
                    // The TLS 1.3 nonce is the IV with the 64-bit sequence number XORed into its
                    // last 8 bytes. The additional data is the outer header, whose length includes
                    // the AEAD tag.
                    byte[] iv = this.activeContext.ServerCipherState.GetIv();
                    nonce.WriteBytes(this.ApplySequenceNumber(iv, sequence));
                    additionalData.AppendByte(contentType);
                    additionalData.AppendInt16(version);
                    additionalData.AppendUInt16(payload.Length + this.activeContext.ServerCipherState.cipherSuite.GetTagLength());
                }
                else
                {
                    // The TLS 1.2 AEAD nonce is the IV returned by GetIv followed by the 8-byte
                    // sequence number. The additional data carries the sequence number, type,
                    // version and plaintext length.
                    nonce.WriteBytes(this.activeContext.ServerCipherState.GetIv());
                    nonce.AppendInt64(sequence);
                    additionalData.AppendInt64(sequence);
                    additionalData.AppendByte(contentType);
                    additionalData.AppendInt16(version);
                    additionalData.AppendUInt16(length);
                }
                this.activeContext.ServerCipherState.cipherSuite.SetAeadParameters(nonce.ToArray(), additionalData.ToArray(), null);
                if (this.debugTrace)
                {
                    this.TraceBytes("AEAD encrypt Nonce", nonce.ToArray());
                    this.TraceBytes("AEAD encrypt additional_data", additionalData.ToArray());
                    this.TraceBytes("AEAD encrypt Key", this.activeContext.ServerCipherState.cipherSuite.GetKey());
                }
                byte[] encrypted = this.activeContext.ServerCipherState.cipherSuite.Encrypt(payload);
                this.TraceBytes("AEAD encrypted data+tag", encrypted);
                if (this.isTls13)
                {
                    output.AppendUInt16(encrypted.Length);
                    output.WriteBytes(encrypted);
                }
                else
                {
                    // The 8-byte explicit nonce, equal to the sequence number, goes in front of
                    // the ciphertext and counts toward the record length.
                    output.AppendUInt16(8 + encrypted.Length);
                    output.AppendInt64(sequence);
                    output.WriteBytes(encrypted);
                }
                this.WriteRaw(output);
            }
            else
            {
                // Block ciphers in TLS 1.1 and later get a fresh random explicit IV of one block
                // in front of the plaintext. Older versions and stream ciphers get none.
                if (!this.activeContext.ServerCipherState.cipherSuite.IsStreamCipher())
                {
                    if (this.activeContext.IsTls11OrLater())
                    {
                        byte[] explicitIv = CryptographyHelper.GenerateRandomBytes(blockSize);
                        plain.WriteBytes(explicitIv);
                    }
                }
                plain.WriteBytes(payload);
                long sequenceNumber = this.activeContext.ServerCipherState.NextSequenceNumber();
                // The MAC covers only the plaintext payload, not the explicit IV. It is computed
                // with the same sequence number that was just consumed.
                this.AppendMac(payload, plain, sequenceNumber, contentType);
                if (!this.activeContext.ServerCipherState.cipherSuite.IsStreamCipher())
                {
                    int plainLength = plain.GetValidLength();
                    // Pads to a block boundary, counting the final length byte. For blockSize 16
                    // and 37 bytes of IV, data and MAC: 16 - 38 % 16 = 10, so 10 bytes of value 10
                    // plus a length byte 10 make 48. For 31 bytes the result is 16, which becomes
                    // 0, giving a single 0 byte and 32 bytes.
                    int padding = blockSize - (plainLength + 1) % blockSize;
                    if (padding == blockSize)
                    {
                        padding = 0;
                    }
                    for (int j = 0; j < padding; j++)
                    {
                        plain.WriteByteValue(padding);
                    }
                    plain.WriteByteValue(padding);
                }
                byte[] plainBytes = plain.ToArray();
                this.TraceBytes("Plain", plainBytes);
                byte[] encryptedBytes = this.activeContext.ServerCipherState.cipherSuite.Encrypt(plainBytes);
                this.TraceBytes("Encrypted", encryptedBytes);
                output.AppendUInt16(encryptedBytes.Length);
                output.WriteBytes(encryptedBytes);
                this.WriteRaw(output);
            }
            if (this.recordTracing)
            {
                this.TraceRecord(record, output, true);
            }
        }

        /// <summary>
        /// Sends through the channel, or collects into outputBuffer while a flight is being
        /// buffered. With neither a buffer nor a channel, the bytes are dropped.
        /// </summary>
        private void WriteRaw(PacketBuffer record)
        {
            byte[] data = record.GetBuffer();
            int length = record.GetValidLength();
            if (this.outputBuffer == null)
            {
                if (this.channel != null)
                {
                    this.channel.SendWithId(data, 0, length, 1, length);
                }
            }
            else
            {
                this.outputBuffer.WriteRange(data, 0, length);
            }
        }

        private PacketBuffer CreateRecordHeader(byte type, short version)
        {
            PacketBuffer header = new PacketBuffer();
            header.AppendByte(type);
            header.AppendInt16(version);
            return header;
        }

        /// <summary>
        /// The 24-bit length is written as 0 here and filled in by SetHandshakeLength once the body
        /// is complete.
        /// </summary>
        private PacketBuffer CreateHandshakeMessage(byte type)
        {
            PacketBuffer message = new PacketBuffer();
            message.AppendByte(type);
            message.AppendInt24(0);
            return message;
        }

        /// <summary>
        /// Reads a list whose byte length fits in sizeBytes and whose entries are intSize bytes
        /// each. The return value counts the prefix, so callers can compare it with an extension's
        /// data length. Prefix 2, length 6 and intSize 2 add three values and return 8.
        /// </summary>
        private static int ReadIntList(PacketBuffer input, int sizeBytes, int intSize, ObjectList values)
        {
            int read = 0;
            int total = 0;
            switch (sizeBytes)
            {
                case 1:
                    total = input.ReadByte();
                    break;
                case 2:
                    total = input.ReadInt16Next();
                    break;
                case 3:
                    total = input.ReadInt24Next();
                    break;
                case 4:
                    total = input.ReadInt32Next();
                    break;
                default:
                    throw new CodedException("Invalid sizeBytes=" + sizeBytes);
            }
            // The loop runs until read reaches or passes total. A total that is not a multiple of
            // intSize reads one entry past the list end.
            while (read < total)
            {
                switch (intSize)
                {
                    case 1:
                        values.Add((int)input.ReadByte());
                        read += intSize;
                        break;
                    case 2:
                        values.Add((int)input.ReadInt16Next());
                        read += intSize;
                        break;
                    case 3:
                        values.Add((int)input.ReadInt24Next());
                        read += intSize;
                        break;
                    case 4:
                        values.Add((int)input.ReadInt32Next());
                        read += intSize;
                        break;
                    default:
                        throw new CodedException("Invalid intSize=" + intSize);
                }
            }
            return read + sizeBytes;
        }

        /// <summary>
        /// Reads a length-prefixed list of (type, length, bytes) items into parallel lists. Returns
        /// bytes consumed including the list's own prefix. A 2-byte prefix of 8 covering one 2-byte
        /// type, a 2-byte length 4 and 4 bytes returns 10.
        /// </summary>
        private static int ReadTypedItems(PacketBuffer input, int sizeBytes, int typeSize, int itemLenSize, ObjectList types, ObjectList items)
        {
            int read = 0;
            int total = 0;
            switch (sizeBytes)
            {
                case 1:
                    total = input.ReadByte();
                    break;
                case 2:
                    total = input.ReadInt16Next();
                    break;
                case 3:
                    total = input.ReadInt24Next();
                    break;
                case 4:
                    total = input.ReadInt32Next();
                    break;
                default:
                    throw new CodedException("Invalid sizeBytes=" + sizeBytes);
            }
            read += sizeBytes;
            while (read < total + sizeBytes)
            {
                switch (typeSize)
                {
                    // A typeSize of 0 reads items without a type field, and nothing is added to
                    // types. HandleTls13CertificateRequest uses it that way.
                    case 0:
                        break;
                    case 1:
                        types.Add((int)input.ReadByte());
                        break;
                    case 2:
                        types.Add((int)input.ReadInt16Next());
                        break;
                    case 3:
                        types.Add((int)input.ReadInt24Next());
                        break;
                    case 4:
                        types.Add((int)input.ReadInt32Next());
                        break;
                    default:
                        throw new CodedException("Invalid typeSize=" + typeSize);
                }
                read += typeSize;
                int itemLength = 0;
                switch (itemLenSize)
                {
                    case 1:
                        itemLength = input.ReadByte();
                        break;
                    case 2:
                        itemLength = input.ReadInt16Next();
                        break;
                    case 3:
                        itemLength = input.ReadInt24Next();
                        break;
                    case 4:
                        itemLength = input.ReadInt32Next();
                        break;
                    default:
                        throw new CodedException("Invalid itemLenSize=" + itemLenSize);
                }
                read += itemLenSize;
                byte[] item = input.ReadExactBytes(itemLength);
                read += itemLength;
                items.Add(item);
            }
            return read;
        }

        /// <summary>
        /// Accepts only server_name (0), supported groups (10) and ALPN (16) in a TLS 1.3
        /// EncryptedExtensions message. Every other type ends the handshake with a fatal alert 47.
        /// The return value includes the 2-byte list length, so HandleHandshakeMessage can compare
        /// it with the body length.
        /// </summary>
        private int HandleEncryptedExtensions(PacketBuffer input)
        {
            ObjectList types = new ObjectList();
            ObjectList values = new ObjectList();
            int read = TlsConnection.ReadTypedItems(input, 2, 2, 2, types, values);
            for (int i = 0; i < types.Size(); i++)
            {
                int extensionType = (int)types.Get(i);
                switch (extensionType)
                {
                    // A server_name entry is parsed only to confirm it is well formed; the name
                    // itself is discarded. An empty entry, the usual acknowledgement, is skipped.
                    case 0:
                    {
                        byte[] serverNameData = (byte[])values.Get(i);
                        if (serverNameData.Length == 0)
                        {
                            continue;
                        }
                        PacketBuffer serverNameBuffer = new PacketBuffer(serverNameData);
                        serverNameBuffer.ReadInt16Next();
                        serverNameBuffer.ReadByte();
                        int nameLength = serverNameBuffer.ReadInt16Next();
                        serverNameBuffer.ReadExactBytes(nameLength);
                        continue;
                    }
                    case 1:
                        this.Fail(47, "Unsupported extension: EXT_MAX_FRAGMENT_LENGTH");
                        continue;
                    // The group list must fill the extension exactly. It is checked but not
                    // stored.
                    case 10:
                    {
                        byte[] groupData = (byte[])values.Get(i);
                        PacketBuffer groupBuffer = new PacketBuffer(groupData);
                        ObjectList groups = new ObjectList();
                        if (TlsConnection.ReadIntList(groupBuffer, 2, 2, groups) != groupData.Length)
                        {
                            this.Fail(50, "Invalid EXT_SUPPORTED_GROUPS size.");
                        }
                        continue;
                    }
                    case 14:
                        this.Fail(47, "Unsupported extension: EXT_USE_SRTP");
                        continue;
                    case 15:
                        this.Fail(47, "Unsupported extension: EXT_HEARTBEAT");
                        continue;
                    // Rejected when this side offered no ALPN. Otherwise the first name in the
                    // server's list becomes selectedApplicationProtocol, read as Latin-1.
                    case 16:
                    {
                        if (StringUtil2.IsNullOrEmpty(this.applicationProtocols))
                        {
                            this.Fail(47, "Unsupported extension: EXT_ALPN");
                        }
                        PacketBuffer alpnBuffer = new PacketBuffer((byte[])values.Get(i));
                        alpnBuffer.ReadInt16Next();
                        this.selectedApplicationProtocol = StringUtil2.ToLatin1String(alpnBuffer.ReadExactBytes(alpnBuffer.ReadByte()));
                        continue;
                    }
                    case 19:
                        this.Fail(47, "Unsupported extension: EXT_CLIENT_CERTIFICATE_TYPE");
                        continue;
                    case 42:
                        this.Fail(47, "Unsupported extension: EXT_EARLY_DATA");
                        continue;
                    default:
                        this.Fail(47, "Unsupported extension: " + extensionType);
                        continue;
                }
            }
            // State 31 lets the TLS 1.3 Certificate or CertificateRequest that follows pass its
            // state check.
            this.state = 31;
            return read;
        }

        /// <summary>
        /// Walks a TLS 1.3 NewSessionTicket: two 4-byte fields, a 1-byte-prefixed nonce, a
        /// 2-byte-prefixed ticket and the extensions. Nothing is kept. The byte count lets
        /// HandleHandshakeMessage reject a message whose fields do not fill its body.
        /// </summary>
        private int ReadNewSessionTicket(PacketBuffer input)
        {
            int read = 0;
            input.ReadInt32Next();
            read += 4;
            input.ReadInt32Next();
            read += 4;
            int nonceLength = input.ReadByte();
            read++;
            input.ReadExactBytes(nonceLength);
            read += nonceLength;
            int ticketLength = input.ReadInt16Next();
            read += 2;
            byte[] ticket = input.ReadExactBytes(ticketLength);
            read += ticket.Length;
            ObjectList types = new ObjectList();
            ObjectList values = new ObjectList();
            return read + TlsConnection.ReadTypedItems(input, 2, 2, 2, types, values);
        }

        /// <summary>
        /// Handles one complete record as sliced by ExtractRecord. After close, the raw bytes go to
        /// the application as is. Otherwise the record is decrypted if a read cipher is active,
        /// stitched to any partial handshake, traced and dispatched on its content type.
        /// </summary>
        private void ProcessRecord(PacketBuffer record)
        {
            PacketBuffer input = record;
            PacketBuffer raw = new PacketBuffer();
            if (this.state == 20)
            {
                this.DeliverAppData(input.GetBuffer(), 0, input.GetValidLength());
                return;
            }
            byte contentType = input.ReadByteAt(0);
            // In TLS 1.3, only type-23 records are encrypted. A plain ChangeCipherSpec or alert is
            // processed without decryption even after the keys are active.
            if (this.activeContext != null && this.activeContext.ServerIsWriteCipher() && (!this.isTls13 || contentType == 23))
            {
                if (this.recordTracing)
                {
                    raw.WriteBytes(record.ToArray());
                }
                input = this.DecryptRecord(input);
            }
            // The return value is unused. The call throws CodedException 278 when no protocol
            // version is enabled, which stops the very first record of a connection configured
            // that way.
            if (this.activeContext == null && this.handshakeContext == null)
            {
                this.GetHighestVersion();
            }
            int length = 0;
            // A handshake message split over records is rebuilt by joining the saved bytes with
            // this record's body, skipping its 5-byte header. The joined bytes are then treated as
            // handshake data with no header of their own.
            if (this.partialHandshake != null)
            {
                byte[] combined = TlsConstants.ConcatBytes(this.partialHandshake, input.GetBytesFrom(5));
                input = new PacketBuffer(combined);
                contentType = 22;
                length = combined.Length;
                this.partialHandshake = null;
            }
            else
            {
                contentType = input.ReadByte();
                input.ReadInt16Next();
                length = input.ReadInt16Next();
            }
            if (this.recordTracing)
            {
                this.TraceRecord(input, (raw.GetValidLength() > 0) ? raw : null, false);
            }
            switch (contentType)
            {
                case 20:
                    this.HandleChangeCipherSpec();
                    return;
                case 21:
                    this.HandleAlert(input);
                    return;
                case 22:
                    this.HandleHandshakeRecord(input, length);
                    return;
                case 23:
                    this.HandleApplicationData(input, length);
                    return;
            }
            // A byte that is not a known content type can still be an SSL 2 ClientHello, but only
            // while a server is waiting for its first ClientHello.
            if (this.state == 2)
            {
                this.HandleSsl2Record(record);
                return;
            }
            throw new CodedException(278, "SSL data packet with unknown Content Type");
        }

        /// <summary>
        /// SSL 2 messages have a 2-byte header whose low 15 bits give the length. Only message type
        /// 1 (ClientHello) is accepted. Its bytes after the header start a fresh transcript, so
        /// later Finished hashes include them.
        /// </summary>
        private void HandleSsl2Record(PacketBuffer record)
        {
            record.ResetOffset();
            int length = (int)record.ReadInt16Next() & 32767;
            byte messageType = record.ReadByte();
            if (messageType != 1)
            {
                throw new CodedException(278, "SSL 2.0 not supported");
            }
            this.handshakeMessages = new PacketBuffer();
            this.AppendHandshakeMessage(messageType, record, 2, length);
            this.HandleSsl2ClientHello(record);
        }

        /// <summary>
        /// Type 0 (HelloRequest) is never added to the transcript. Every other type is copied from
        /// the given range of the buffer.
        /// </summary>
        private void AppendHandshakeMessage(byte type, PacketBuffer buffer, int offset, int length)
        {
            if (type != 0)
            {
                this.handshakeMessages.WriteRange(buffer.GetBuffer(), offset, length);
            }
        }

        /// <summary>
        /// Works on a copy of data and XORs the big-endian 64-bit sequence number into its last 8
        /// bytes. With a 12-byte IV and sequence 1, only the final byte changes, XORed with 0x01;
        /// sequence 0x0102 changes the last two bytes.
        /// </summary>
        internal byte[] ApplySequenceNumber(byte[] data, long sequence)
        {
            byte[] result = StringUtil2.CloneBytes(data);
            for (int i = 0; i < 8; i++)
            {
                result[result.Length - i - 1] ^= (byte)((sequence >> i * 8) & 255L);
            }
            return result;
        }

        /// <summary>
        /// Decrypts one incoming record with activeContext.ClientCipherState, which is the incoming
        /// state on both client and server. It returns a new plaintext record with a rebuilt
        /// header, read offset reset. Each record consumes one sequence number. Every failure sends
        /// a fatal alert (50 for short AEAD data, 20 otherwise) before throwing code 286.
        /// </summary>
        private PacketBuffer DecryptRecord(PacketBuffer record)
        {
            PacketBuffer output = new PacketBuffer();
            byte contentType = record.ReadByte();
            short version = record.ReadInt16Next();
            int length = record.ReadInt16Next();
            if (this.activeContext.ClientCipherState.cipherSuite.IsAead())
            {
                PacketBuffer nonce = new PacketBuffer();
                PacketBuffer additionalData = new PacketBuffer();
                byte[] encrypted = AuthenticatorSettings.EmptyBytes;
                byte[] tag = AuthenticatorSettings.EmptyBytes;
                if (this.isTls13)
                {
                    // The ciphertext must be longer than the tag, because at least the inner
                    // content-type byte has to remain.
                    if (length <= this.activeContext.ClientCipherState.cipherSuite.GetTagLength())
                    {
                        this.SendAlert(2, 50);
                        throw new CodedException(286, "AEAD encrypted packet is too short.");
                    }
                    byte[] iv = this.activeContext.ClientCipherState.GetIv();
                    long sequence = this.activeContext.ClientCipherState.NextSequenceNumber();
                    nonce.WriteBytes(this.ApplySequenceNumber(iv, sequence));
                    // Everything after the header except the trailing tag is ciphertext, so the
                    // length comes from the bytes remaining in the record.
                    encrypted = record.ReadExactBytes(record.Remaining() - this.activeContext.ClientCipherState.cipherSuite.GetTagLength());
                    tag = record.ReadExactBytes(this.activeContext.ClientCipherState.cipherSuite.GetTagLength());
                    additionalData.AppendByte(contentType);
                    additionalData.AppendInt16(version);
                    additionalData.AppendUInt16(length);
                }
                else
                {
                    // A TLS 1.2 AEAD record needs at least the 8-byte explicit nonce and the tag.
                    // A record of length 8 plus tag length still passes and decrypts to empty
                    // data.
                    if (length < 8 + this.activeContext.ClientCipherState.cipherSuite.GetTagLength())
                    {
                        this.SendAlert(2, 50);
                        throw new CodedException(286, "AEAD encrypted packet is too short.");
                    }
                    long sequence = this.activeContext.ClientCipherState.NextSequenceNumber();
                    byte[] explicitNonce = record.ReadExactBytes(8);
                    int dataLength = length - 8 - this.activeContext.ClientCipherState.cipherSuite.GetTagLength();
                    // The TLS 1.2 nonce is the 4-byte salt from DeriveKeys followed by the
                    // explicit nonce sent on the wire.
                    nonce.WriteBytes(this.activeContext.ClientCipherState.cipherSuite.GetSalt());
                    nonce.WriteBytes(explicitNonce);
                    additionalData.AppendInt64(sequence);
                    additionalData.AppendByte(contentType);
                    additionalData.AppendInt16(version);
                    additionalData.AppendUInt16(dataLength);
                    encrypted = record.ReadExactBytes(dataLength);
                    tag = record.ReadExactBytes(this.activeContext.ClientCipherState.cipherSuite.GetTagLength());
                }
                try
                {
                    this.activeContext.ClientCipherState.cipherSuite.SetAeadParameters(nonce.ToArray(), additionalData.ToArray(), tag);
                    if (this.debugTrace)
                    {
                        this.TraceBytes("AEAD decrypt Nonce", nonce.ToArray());
                        this.TraceBytes("AEAD decrypt additional_data", additionalData.ToArray());
                        this.TraceBytes("AEAD decrypt tag", tag);
                        this.TraceBytes("AEAD encrypt Key", this.activeContext.ClientCipherState.cipherSuite.GetKey());
                        this.TraceBytes("AEAD encrypted data", encrypted);
                    }
                    byte[] plain = this.activeContext.ClientCipherState.cipherSuite.Decrypt(encrypted);
                    this.TraceBytes("PlainText from Decrypted", plain);
                    if (this.isTls13)
                    {
                        int padding = 0;
                        // Trailing zero bytes are padding, and the last non-zero byte is the real
                        // content type. Plaintext "hello" 0x17 0x00 0x00 gives padding 2, type 23
                        // and data "hello".
                        for (int i = plain.Length - 1; i >= 0; i--)
                        {
                            if (plain[i] != 0)
                            {
                                break;
                            }
                            padding++;
                        }
                        byte realContentType = plain[plain.Length - padding - 1];
                        if (this.debugTrace)
                        {
                            this.TraceDebug("Data realContentType:" + realContentType);
                        }
                        plain = StringUtil2.CopyRange(plain, 0, plain.Length - padding - 1);
                        output.AppendByte(realContentType);
                    }
                    else
                    {
                        output.AppendByte(contentType);
                    }
                    output.AppendInt16(version);
                    this.TraceBytes("AEAD decrypted plaintext", plain);
                    output.AppendUInt16(plain.Length);
                    output.WriteBytes(plain);
                }
                catch (Exception innerException)
                {
                    if (this.debugTrace)
                    {
                        this.TraceDebug("AEAD decrypt failed. (" + CodedException.GetMessage(innerException) + ")");
                    }
                    // Any failure in the AEAD step, including a wrong tag, becomes the same alert
                    // and message, so callers see no detail beyond the debug trace.
                    this.SendAlert(2, 20);
                    throw new CodedException(286, "AEAD decrypt failed.");
                }
            }
            else
            {
                output.AppendByte(contentType);
                output.AppendInt16(version);
                byte[] encryptedData = record.ReadExactBytes(length);
                this.TraceBytes("Encrypted data", encryptedData);
                byte[] decrypted = this.activeContext.ClientCipherState.cipherSuite.Decrypt(encryptedData);
                this.TraceBytes("Decrypted data", decrypted);
                int decryptedLength = decrypted.Length;
                int padding = 0;
                int start = 0;
                if (!this.activeContext.ClientCipherState.cipherSuite.IsStreamCipher())
                {
                    // The last decrypted byte gives the pad length. It must be smaller than the
                    // decrypted size; a byte is never negative, so only the upper bound can fail.
                    padding = (int)decrypted[decryptedLength - 1];
                    if (padding < 0 || padding >= decryptedLength)
                    {
                        this.SendAlert(2, 20);
                        throw new CodedException(286, "Invalid padding found in encrypted packet");
                    }
                    // In TLS 1.1 and later, the first block is the explicit IV and is skipped when
                    // the data and the MAC input are sliced.
                    if (this.activeContext.IsTls11OrLater())
                    {
                        start += this.activeContext.ClientCipherState.cipherSuite.GetIvLength();
                    }
                }
                int macLength = this.activeContext.ClientCipherState.cipherSuite.GetMacLength();
                // The data ends where the MAC starts. 48 decrypted bytes with a 20-byte MAC and
                // pad 10 give dataEnd 17. With a 16-byte IV skipped, 1 byte of data remains.
                int dataEnd = decryptedLength - macLength - (this.activeContext.ClientCipherState.cipherSuite.IsStreamCipher() ? 0 : (padding + 1));
                long seqNo = this.activeContext.ClientCipherState.NextSequenceNumber();
                byte[] mac = this.ComputeMac(this.activeContext.ClientCipherState, decrypted, start, dataEnd - start, seqNo, contentType);
                // Each pad byte must equal the pad length in TLS 1.0 and later. SSL 3.0 skips
                // this, since it sets no rule for pad contents.
                if (!this.activeContext.ClientCipherState.cipherSuite.IsStreamCipher() && this.activeContext.IsTls10OrLater())
                {
                    for (int k = decryptedLength - 2; k > decryptedLength - 1 - padding; k--)
                    {
                        if (decrypted[k] != (byte)padding)
                        {
                            this.SendAlert(2, 20);
                            throw new CodedException(286, "Invalid padding found in encrypted packet");
                        }
                    }
                }
                // The received MAC must match the one computed over the data with the record's
                // sequence number and type.
                for (int l = 0; l < macLength; l++)
                {
                    if (decrypted[dataEnd + l] != mac[l])
                    {
                        this.SendAlert(2, 20);
                        throw new CodedException(286, "Invalid MAC found in encrypted packet");
                    }
                }
                output.AppendUInt16(dataEnd - start);
                output.WriteRange(decrypted, start, dataEnd - start);
            }
            output.ResetOffset();
            return output;
        }

        /// <summary>
        /// Keeps the bytes from recordLength onward for the next ReceiveRecords call, or clears the
        /// leftover when nothing follows.
        /// </summary>
        private void SavePendingInput(PacketBuffer buffer, int recordLength)
        {
            if (buffer.GetValidLength() - recordLength == 0)
            {
                this.pendingInput = null;
                return;
            }
            this.pendingInput = buffer.GetBytesFrom(recordLength);
        }

        /// <summary>
        /// Returns the next complete record starting at offset, as a view of the same buffer.
        /// Returns null when it is cut short, and then saves all bytes from offset as pending
        /// input. Needs the 5-byte header first: with 10 bytes available and a declared length 20,
        /// nothing is returned until at least 25 bytes are there.
        /// </summary>
        private PacketBuffer ExtractRecord(PacketBuffer input, int offset)
        {
            int available = input.GetValidLength() - offset;
            if (available < 5)
            {
                this.SavePendingInput(input, offset);
                return null;
            }
            if (TlsConstants.IsRecordContentType(input.ReadByteAt(offset)))
            {
                // The record length is the 2-byte field at header offset 3, after the type and
                // version.
                int length = input.ReadInt16(offset + 3);
                if (available < length + 5)
                {
                    this.SavePendingInput(input, offset);
                    return null;
                }
                int recordLength = length + 5;
                return new PacketBuffer(input.GetBuffer(), offset, recordLength);
            }
            else
            {
                // A byte that is not a content type ends a client connection. A server may be
                // receiving an SSL 2 ClientHello, framed by a 2-byte header whose low 15 bits are
                // the body length.
                if (this.clientMode)
                {
                    throw new CodedException(276, "Unrecognized SSL packet data received.");
                }
                int ssl2Length = input.ReadInt16(0) & 32767;
                if (available < ssl2Length + 2)
                {
                    this.SavePendingInput(input, offset);
                    return null;
                }
                return new PacketBuffer(input.GetBuffer(), offset, ssl2Length + 2);
            }
        }

        /// <summary>
        /// Feeds each complete record in the buffer to ProcessRecord in order. It stops at the
        /// first incomplete record, which ExtractRecord has already saved for the next call.
        /// </summary>
        private void ProcessRecords(PacketBuffer buffer)
        {
            int offset = 0;
            bool more = true;
            while (more)
            {
                PacketBuffer record = this.ExtractRecord(buffer, offset);
                if (record == null || record.GetValidLength() == 0)
                {
                    more = false;
                    continue;
                }
                offset += record.GetValidLength();
                this.ProcessRecord(record);
            }
        }

        /// <summary>
        /// Application data is delivered in arrival order. Bytes the channel refused earlier go
        /// first, and new data is appended behind them if some are still refused. With 10 pending
        /// bytes of which 4 are accepted, the other 6 plus the whole new record become the new
        /// pending data.
        /// </summary>
        private void HandleApplicationData(PacketBuffer buffer, int length)
        {
            if (this.channel != null)
            {
                int delivered = 0;
                int offset = buffer.GetReadOffset();
                byte[] data = buffer.GetBuffer();
                if (this.pendingAppData != null)
                {
                    delivered = this.DeliverAppData(this.pendingAppData, 0, this.pendingAppData.Length);
                    if (delivered < this.pendingAppData.Length)
                    {
                        PacketBuffer remaining = new PacketBuffer(this.pendingAppData.Length - delivered + length);
                        remaining.WriteRange(this.pendingAppData, delivered, this.pendingAppData.Length - delivered);
                        remaining.WriteRange(data, offset, length);
                        this.pendingAppData = remaining.GetBuffer();
                        return;
                    }
                }
                delivered = this.DeliverAppData(data, offset, length);
                if (delivered < length)
                {
                    this.pendingAppData = StringUtil2.CopyRange(data, offset + delivered, length - delivered);
                    return;
                }
                this.pendingAppData = null;
            }
        }

        /// <summary>
        /// Without a channel, the data counts as fully consumed and is discarded.
        /// </summary>
        private int DeliverAppData(byte[] data, int offset, int length)
        {
            if (this.channel != null)
            {
                return this.channel.WriteBuffer(data, offset, length);
            }
            return length;
        }

        private void FlushPendingAppData()
        {
            if (this.channel != null && this.pendingAppData != null)
            {
                this.DeliverAppData(this.pendingAppData, 0, this.pendingAppData.Length);
            }
        }

        private void AppendAlertMessage(PacketBuffer buffer)
        {
            this.AppendHandshakeMessage(21, buffer, 0, buffer.GetValidLength());
        }

        /// <summary>
        /// close_notify (description 0) flushes pending data, answers with close_notify unless
        /// already closed, and marks the connection closed. Any other fatal alert (level 2) goes to
        /// HandleError without throwing. Warnings are only logged.
        /// </summary>
        private void HandleAlert(PacketBuffer buffer)
        {
            byte level = buffer.ReadByte();
            byte description = buffer.ReadByte();
            string alertName = TlsConstants.AlertName(description, this.isTls13);
            // In TLS 1.3 an alert with description 1 is also appended to the handshake transcript.
            if (this.isTls13 && description == 1)
            {
                this.AppendAlertMessage(buffer);
            }
            if (description == 0)
            {
                this.FlushPendingAppData();
                this.Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
                if (this.state != 20)
                {
                    try
                    {
                        this.SendAlert(1, 0);
                    }
                    catch (CodedException)
                    {
                    }
                }
                this.state = 20;
                return;
            }
            if (level == 2)
            {
                this.HandleError(new CodedException(286, "Received fatal alert: " + alertName));
                return;
            }
            this.Log("Warning Alert: " + alertName);
        }

        /// <summary>
        /// Receiving ChangeCipherSpec switches only the read direction to the pending keys. The
        /// write side switches in SendChangeCipherSpec. activeContext must already exist here,
        /// which SendServerHandshake or SendChangeCipherSpec ensures in the handshakes this class
        /// runs.
        /// </summary>
        private void HandleChangeCipherSpec()
        {
            this.activeContext.ClientCipherState = this.handshakeContext.ClientCipherState;
            this.activeContext.ClientCipherState.Activate();
            this.Log("ChangeCipherSpec message received. Switching read context");
            this.activeContext.CopyFrom(this.handshakeContext);
            this.activeContext.SelectPrfVersion();
        }

        /// <summary>
        /// A record may hold several handshake messages or only part of one. Complete messages are
        /// handled one by one, each sized by its 24-bit length plus the 4-byte header. An
        /// incomplete tail is saved in partialHandshake for ProcessRecord to join with the next
        /// record.
        /// </summary>
        private void HandleHandshakeRecord(PacketBuffer input, int length)
        {
            while (length > 0)
            {
                int offset = input.GetReadOffset();
                int messageLength = input.ReadInt24(offset + 1) + 4;
                if (messageLength == length)
                {
                    // When the message fills the rest of the record, it is handled in place. A
                    // shorter message is copied out first, so the handler cannot read past its own
                    // end.
                    this.HandleHandshakeMessage(input);
                    this.partialHandshake = null;
                    length -= messageLength;
                }
                else if (messageLength < length)
                {
                    PacketBuffer message = new PacketBuffer(input.ReadExactBytes(messageLength));
                    this.HandleHandshakeMessage(message);
                    this.partialHandshake = null;
                    length -= messageLength;
                }
                else
                {
                    this.partialHandshake = input.GetBytesFrom(offset);
                    length = 0;
                }
            }
        }

        /// <summary>
        /// Dispatches on the handshake type and keeps the transcript in step. Most messages are
        /// appended before they are handled. CertificateVerify and Finished are appended after
        /// handling, because their check must cover the transcript without themselves.
        /// </summary>
        private void HandleHandshakeMessage(PacketBuffer input)
        {
            int offset = input.GetReadOffset();
            byte messageType = input.ReadByte();
            int bodyLength = input.ReadInt24Next();
            int messageLength = bodyLength + 4;
            switch (messageType)
            {
                case 0:
                    this.HandleHelloRequest(input, messageLength);
                    return;
                case 1:
                    // A ClientHello starts a new transcript, except for the second ClientHello
                    // after a TLS 1.3 HelloRetryRequest. That transcript already holds the
                    // message_hash of the first one.
                    if (!this.isTls13 || this.handshakeContext == null || !this.handshakeContext.IsResumed)
                    {
                        this.handshakeMessages = new PacketBuffer();
                    }
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    if (this.debugTrace)
                    {
                        this.TraceBytes("ClientHello", input.ReadBytesAt(offset, messageLength));
                    }
                    this.HandleClientHello(input, bodyLength);
                    return;
                case 2:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("ServerHello", input.ReadBytesAt(offset, messageLength));
                    }
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleServerHello(input, bodyLength);
                    return;
                case 4:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("NEW_SESSION_TICKET", input.ReadBytesAt(offset, messageLength));
                    }
                    // The ticket must account for every byte of the body, or the handshake fails
                    // with decode_error (50).
                    if (this.ReadNewSessionTicket(input) != bodyLength)
                    {
                        this.Fail(50, "Invalid NEW_SESSION_TICKET length.");
                        return;
                    }
                    return;
                case 6:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("Tls_1_3_HELLO_RETRY_REQUEST", input.ReadBytesAt(offset, messageLength));
                    }
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleHelloRetryRequest(input, bodyLength);
                    return;
                case 8:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("EncryptedExtensions", input.ReadBytesAt(offset, messageLength));
                    }
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    if (this.HandleEncryptedExtensions(input) != bodyLength)
                    {
                        this.Fail(50, "Invalid Encrypted Extensions length.");
                        return;
                    }
                    return;
                case 11:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("CERTIFICATE", input.ReadBytesAt(offset, messageLength));
                    }
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleCertificate(input, bodyLength);
                    return;
                case 12:
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleServerKeyExchange(input, bodyLength);
                    return;
                case 13:
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    if (this.isTls13)
                    {
                        this.HandleTls13CertificateRequest(input, bodyLength);
                        return;
                    }
                    this.HandleCertificateRequest(input, bodyLength);
                    return;
                case 14:
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleServerHelloDone(bodyLength);
                    return;
                case 15:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("CERTIFICATE_VERIFY", input.ReadBytesAt(offset, messageLength));
                    }
                    this.HandleCertificateVerify(input, bodyLength);
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    return;
                case 16:
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    this.HandleClientKeyExchange(input, bodyLength);
                    // A server derives the record keys as soon as the ClientKeyExchange has
                    // produced the master secret, before the client's ChangeCipherSpec arrives.
                    this.DeriveKeys(this.handshakeContext);
                    return;
                case 20:
                    if (this.debugTrace)
                    {
                        this.TraceBytes("FINISHED", input.ReadBytesAt(offset, messageLength));
                    }
                    this.HandleFinished(input, bodyLength);
                    this.AppendHandshakeMessage(messageType, input, offset, messageLength);
                    if (this.isTls13)
                    {
                        // A TLS 1.3 client that has checked the server's Finished derives the
                        // application keys from the transcript including that Finished. It answers
                        // with its Certificate and CertificateVerify if a certificate was
                        // requested, then its own Finished. Both sides then switch to the
                        // application keys.
                        if (this.handshakeContext.UseClientKeys)
                        {
                            this.DeriveTls13TrafficKeys(false);
                            if (this.handshakeContext.IsExtendedMasterSecret)
                            {
                                this.SendCertificate();
                                this.SendCertificateVerify();
                            }
                            this.SendFinished(this.handshakeContext);
                        }
                        this.ActivateTls13TrafficKeys(this.handshakeContext);
                    }
                    else if ((this.clientMode && this.sessionResumed) || (!this.clientMode && !this.sessionResumed))
                    {
                        this.SendChangeCipherSpec();
                        this.SendFinished(this.handshakeContext);
                    }
                    this.CompleteHandshake();
                    return;
                default:
                    this.Log("Unexpected Handshake message: " + messageType);
                    return;
            }
        }

        /// <summary>
        /// Derives the TLS 1.3 client and server application traffic secrets, and the exporter
        /// secret, from the master secret in SessionHash and the transcript hash. The results are
        /// parked in context fields that ActivateTls13TrafficKeys reads later: ClientWriteIv holds
        /// the client key, ServerWriteIv the client IV, PreMasterSecret the server key and
        /// MasterSecret the server IV.
        /// </summary>
        private void DeriveTls13TrafficKeys(bool client)
        {
            byte[] messages = this.GetHandshakeMessages();
            this.TraceBytes("data for h4, hsMessages", messages);
            byte[] transcriptHash = this.activeContext.DigestPrf(messages);
            this.TraceBytes("h4", transcriptHash);
            // client chooses which cipher state supplies the key-schedule hash. A server calls
            // this with true before the client's Finished arrives, a client with false after the
            // server's Finished.
            CipherStateFactory cipher = this.activeContext.GetCipherState(client);
            byte[] clientSecret = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), this.activeContext.SessionHash, TlsConstants.ClientAppTrafficLabel, transcriptHash, TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ClientTrafficSecret", clientSecret);
            byte[] serverSecret = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), this.activeContext.SessionHash, TlsConstants.ServerAppTrafficLabel, transcriptHash, TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ServerTrafficSecret", serverSecret);
            // ServerWriteMac is overwritten with the exporter secret. It is no longer needed as a
            // MAC key once TLS 1.3 keys are in use.
            this.activeContext.ServerWriteMac = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), this.activeContext.SessionHash, TlsConstants.ExporterMasterLabel, transcriptHash, TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ExportSecret", this.activeContext.ServerWriteMac);
            this.activeContext.ClientWriteIv = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), clientSecret, StringUtil2.GetLatin1Bytes("key"), AuthenticatorSettings.EmptyBytes, cipher.GetKeyLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ClientTrafficKey", this.activeContext.ClientWriteIv);
            this.activeContext.ServerWriteIv = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), clientSecret, StringUtil2.GetLatin1Bytes("iv"), AuthenticatorSettings.EmptyBytes, cipher.GetIvLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ClientTrafficIV", this.activeContext.ServerWriteIv);
            this.activeContext.PreMasterSecret = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), serverSecret, StringUtil2.GetLatin1Bytes("key"), AuthenticatorSettings.EmptyBytes, cipher.GetKeyLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ServerTrafficKey", this.activeContext.PreMasterSecret);
            this.activeContext.MasterSecret = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), serverSecret, StringUtil2.GetLatin1Bytes("iv"), AuthenticatorSettings.EmptyBytes, cipher.GetIvLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("context.Tls13_ServerTrafficIV", this.activeContext.MasterSecret);
        }

        /// <summary>
        /// Ignored while a handshake is running. Once established, it either starts a new client
        /// handshake or refuses with warning alert 100 when renegotiation is disabled.
        /// </summary>
        private void HandleHelloRequest(PacketBuffer input, int length)
        {
            this.Log("HelloRequest message received; server wants to renegotiate connection");
            if (this.state != 10)
            {
                return;
            }
            if (!this.IsRenegotiationEnabled())
            {
                this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                this.SendAlert(1, 100);
                return;
            }
            this.SendClientHello();
        }

        /// <summary>
        /// Handles handshake type 6, the TLS 1.3 HelloRetryRequest form. A second one on the same
        /// handshake fails with alert 10. Otherwise the group named by the key_share extension (51)
        /// is checked against the fixed list of the eight groups this code can build. It is then
        /// stored in handshakeContext.KeyLength, so the new ClientHello sends a share for that
        /// group only.
        /// </summary>
        private void HandleHelloRetryRequest(PacketBuffer input, int length)
        {
            if (this.handshakeContext.IsResumed)
            {
                this.Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
            }
            // IsResumed doubles as the "retry already seen" marker for the TLS 1.3 handshake.
            this.handshakeContext.IsResumed = true;
            input.ReadInt16Next();
            int read = 2;
            ObjectList types = new ObjectList();
            ObjectList values = new ObjectList();
            if (read + TlsConnection.ReadTypedItems(input, 2, 2, 2, types, values) != length)
            {
                this.Fail(50, "Invalid length of HELLO_RETRY_REQUEST");
            }
            int groupId = 0;
            for (int i = 0; i < types.Size(); i++)
            {
                if ((int)types.Get(i) == 51)
                {
                    byte[] keyShare = (byte[])values.Get(i);
                    // The group id is the first two bytes of the key_share data, big-endian. Bytes
                    // 0x00 0x17 give 23.
                    groupId = ((int)keyShare[0] & 255);
                    groupId <<= 8;
                    groupId |= ((int)keyShare[1] & 255);
                    break;
                }
            }
            if (groupId == 0)
            {
                this.Fail(50, "Cannot find group id in HELLO_RETRY_REQUEST");
            }
            bool found = false;
            string[] groups = StringUtil2.Split("ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
            for (int j = 0; j < groups.Length; j++)
            {
                if (TlsConstants.GroupNameToId(groups[j]) == groupId)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + groupId);
            }
            this.handshakeContext.KeyLength = groupId;
            this.SendClientHello();
        }

        /// <summary>
        /// Server side of a ClientHello. It negotiates the version (including supported_versions
        /// for TLS 1.3), reads the client random and session id, and requires the null compression
        /// method. It then collects extensions and picks a cipher suite, a group and a TLS 1.3
        /// signature scheme, and stores them all in handshakeContext. SendServerHandshake then
        /// answers. When no key share matches, it sends a HelloRetryRequest instead and returns.
        /// </summary>
        private void HandleClientHello(PacketBuffer input, int length)
        {
            this.Log("ClientHello message received");
            // A ClientHello after the handshake is a renegotiation. When renegotiation is
            // disabled, a warning alert 100 refuses it and the old session carries on.
            if (this.state == 10 && !this.IsRenegotiationEnabled())
            {
                this.Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                this.SendAlert(1, 100);
                return;
            }
            if (this.state != 10 && this.state != 2)
            {
                this.UnexpectedMessage("ClientHello");
            }
            this.Log(this.DescribeEnabledVersions());
            // After a HelloRetryRequest, the existing context and its transcript are kept so both
            // ClientHellos are covered.
            if (!this.isTls13 || this.handshakeContext == null || !this.handshakeContext.IsResumed)
            {
                this.handshakeContext = this.CreateContext();
            }
            short version = input.ReadInt16Next();
            this.handshakeContext.ServerVersion = version;
            // The legacy version field is clamped to what this server enables. It may be replaced
            // below by supported_versions.
            version = this.NegotiateVersion(version);
            this.handshakeContext.ProtocolVersion = version;
            this.handshakeContext.ClientRandom = input.ReadExactBytes(32);
            // A session id found in the store later selects the abbreviated handshake. Unknown ids
            // return null, and a new id is generated.
            byte[] sessionId = input.ReadExactBytes((int)input.ReadByte());
            TlsSession session = this.LookupSession(sessionId);
            // The suite list length is in bytes, two per suite: 6 bytes mean 3 suites.
            int suiteCount = input.ReadInt16Next() / 2;
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = (int)(input.ReadInt16Next() & 65535);
            }
            this.Log(TlsConnection.DescribeCipherSuites(suites));
            byte[] compressionMethods = input.ReadExactBytes((int)input.ReadByte());
            int compression = -1;
            // Only the null method (0) is accepted. If the list lacks it, compression stays -1 and
            // the handshake fails with handshake_failure (40).
            for (int j = 0; j < compressionMethods.Length; j++)
            {
                if (compressionMethods[j] == 0)
                {
                    compression = (int)compressionMethods[j];
                    break;
                }
            }
            if (compression != 0)
            {
                this.SendAlert(2, 40);
                throw new CodedException(278, "Could not agree on a compression method");
            }
            ObjectList extensionTypes = new ObjectList();
            ObjectList extensionData = new ObjectList();
            int remaining = input.Remaining();
            // The extension block, when present, must fill the rest of the message exactly.
            if (remaining > 0 && TlsConnection.ReadTypedItems(input, 2, 2, 2, extensionTypes, extensionData) != remaining)
            {
                this.Fail(50, "Invalid Extensions.");
            }
            ObjectList keyShareGroupIds = new ObjectList();
            ObjectList keyShareValues = new ObjectList();
            ObjectList tls13Groups = new ObjectList();
            ObjectList ecdheGroups = new ObjectList();
            int signatureScheme = 0;
            for (int k = 0; k < extensionTypes.Size(); k++)
            {
                int extensionType = (int)extensionTypes.Get(k);
                byte[] data = (byte[])extensionData.Get(k);
                switch (extensionType)
                {
                    case 43:
                    {
                        ObjectList versions = new ObjectList();
                        // The first listed version that this server can use wins. TLS 1.3 is taken
                        // as is when enabled; any other version is clamped by NegotiateVersion,
                        // and one it rejects is skipped by the catch.
                        TlsConnection.ReadIntList(new PacketBuffer(data), 1, 2, versions);
                        for (int l = 0; l < versions.Size(); l++)
                        {
                            version = (short)((int)versions.Get(l) & 65535);
                            try
                            {
                                if (!TlsContext.IsTls13Version((int)version) || !this.IsTls13Enabled())
                                {
                                    version = this.NegotiateVersion(version);
                                }
                                this.isTls13 = TlsContext.IsTls13Version((int)version);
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
                    case 10:
                    {
                        ObjectList groups = new ObjectList();
                        if (TlsConnection.ReadIntList(new PacketBuffer(data), 2, 2, groups) != data.Length)
                        {
                            this.Fail(50, "Invalid EXT_SUPPORTED_GROUPS");
                        }
                        string[] supported = StringUtil2.Split(this.supportedNamedGroups, ",", true, false);
                        string[] ecdhe = StringUtil2.Split(this.namedGroups, ",", true, false);
                        // Each offered group is sorted into the TLS 1.3 list, the ECDHE list or
                        // both, depending on which configured list (supportedNamedGroups or
                        // namedGroups) names it. The client's order is kept, so index 0 is the
                        // client's first usable choice.
                        for (int m = 0; m < groups.Size(); m++)
                        {
                            int groupId = (int)groups.Get(m);
                            for (int n = 0; n < supported.Length; n++)
                            {
                                if (TlsConstants.GroupNameToId(supported[n]) == groupId)
                                {
                                    tls13Groups.Add(groupId);
                                    break;
                                }
                            }
                            for (int n = 0; n < ecdhe.Length; n++)
                            {
                                if (TlsConstants.GroupNameToId(ecdhe[n]) == groupId)
                                {
                                    ecdheGroups.Add(groupId);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    case 51:
                        if (TlsConnection.ReadTypedItems(new PacketBuffer(data), 2, 2, 2, keyShareGroupIds, keyShareValues) != data.Length)
                        {
                            this.Fail(50, "Invalid EXT_KEY_SHARE");
                        }
                        break;
                    case 45:
                    {
                        PacketBuffer modes = new PacketBuffer(data);
                        // PSK key-exchange modes are only checked for exact size. Their values are
                        // not used.
                        for (int count = modes.ReadByte(); count > 0; count--)
                        {
                            modes.ReadByte();
                        }
                        if (modes.Remaining() != 0)
                        {
                            this.Fail(50, "Invalid EXT_PSK_KEY_EXCHANGE_MODES");
                        }
                        break;
                    }
                    case 13:
                    {
                        ObjectList offeredSchemes = new ObjectList();
                        if (TlsConnection.ReadIntList(new PacketBuffer(data), 2, 2, offeredSchemes) != data.Length)
                        {
                            this.Fail(50, "Invalid EXT_SIG_ALG");
                        }
                        ObjectList usableSchemes = TlsConnection.GetUsableSignatureSchemes(this.localCertificate, this.signatureAlgorithmsTls13);
                        // The first client scheme that the local certificate can sign with is kept
                        // both as the peer's scheme and as this side's own scheme.
                        for (int m = 0; m < offeredSchemes.Size(); m++)
                        {
                            int scheme = (int)offeredSchemes.Get(m);
                            for (int n = 0; n < usableSchemes.Size(); n++)
                            {
                                if (scheme == (int)usableSchemes.Get(n))
                                {
                                    this.handshakeContext.SignatureAlgorithm = scheme;
                                    signatureScheme = scheme;
                                    break;
                                }
                            }
                            if (signatureScheme != 0)
                            {
                                this.handshakeContext.HashAlgorithmId = signatureScheme;
                                break;
                            }
                        }
                        if (this.debugTrace)
                        {
                            this.TraceDebug("Selected Tls13_PeerSignatureScheme:" + TlsConstants.SignatureSchemeName(this.handshakeContext.SignatureAlgorithm));
                            this.TraceDebug("Selected Tls13_OurSignatureScheme:" + TlsConstants.SignatureSchemeName(this.handshakeContext.HashAlgorithmId));
                        }
                        break;
                    }
                }
            }
            // With only the TLS 1.3 bits set, a client that did not negotiate TLS 1.3 is refused
            // with handshake_failure.
            if (this.protocolVersionFlags == 12288 && !this.isTls13)
            {
                this.SendAlert(2, 40);
                throw new CodedException(278, "Could not agree on tls version. Only tls 1.3 is accepted.");
            }
            if (this.isTls13 && signatureScheme == 0)
            {
                this.Fail(40, "Cannot find a matching signature scheme.");
            }
            CipherStateFactory cipher = CipherStateFactory.ChooseServerSuite(suites, this.localCertificate, this.isTls13 ? tls13Groups : ecdheGroups, this.cipherSuiteNames, this.clientAuthRequired, this.weakKeysAllowed, this.isTls13);
            if (cipher == null)
            {
                this.SendAlert(2, 40);
                throw new CodedException(278, "Could not agree on a cipher suite");
            }
            this.Log(TlsConnection.DescribeSelectedVersion((int)version));
            this.Log("Selected Cipher Suite: " + cipher);
            // When TLS 1.3 is enabled but a lower version is chosen, the end of ServerRandom is
            // overwritten with the downgrade marker for 771 or 770. A TLS 1.3 client can check
            // those bytes, as HandleServerHello does.
            if (this.IsTls13Enabled() && !TlsContext.IsTls13Version((int)version) && !this.isTls13)
            {
                byte[] marker = null;
                if (version == 771)
                {
                    marker = TlsConstants.DowngradeTlsOneThree;
                }
                else if (version == 770)
                {
                    marker = TlsConstants.DowngradeTlsOneTwo;
                }
                if (marker != null)
                {
                    ArrayUtil.Copy(marker, 0, this.handshakeContext.ServerRandom, this.handshakeContext.ServerRandom.Length - marker.Length, marker.Length);
                }
            }
            if (this.isTls13)
            {
                byte[] selectedKeyShare = null;
                int selectedGroup = 0;
                // Picks the first client key share whose group is in tls13Groups, in the client's
                // order.
                for (int p = 0; p < keyShareValues.Size(); p++)
                {
                    int groupId = (int)keyShareGroupIds.Get(p);
                    for (int q = 0; q < tls13Groups.Size(); q++)
                    {
                        if ((int)tls13Groups.Get(q) == groupId)
                        {
                            selectedKeyShare = (byte[])keyShareValues.Get(p);
                            selectedGroup = groupId;
                            break;
                        }
                    }
                    if (selectedKeyShare != null)
                    {
                        break;
                    }
                }
                this.Log("Selected Group: " + TlsConstants.GroupIdToName(selectedGroup));
                if (selectedKeyShare == null)
                {
                    // If no share matched but a common group exists, and no retry has happened
                    // yet, the first client ClientHello is replaced in the transcript by a
                    // message_hash entry. That entry is type 254, a 3-byte length and the hash.
                    // The server then asks for tls13Groups[0] and waits for the second
                    // ClientHello.
                    if (tls13Groups.Size() > 0 && !this.handshakeContext.IsResumed)
                    {
                        this.handshakeContext.SessionId = sessionId;
                        this.handshakeContext.ClientCipherState.SetSuite(cipher);
                        this.handshakeContext.ClientCipherState.SetCompression(compression);
                        this.handshakeContext.SelectPrfVersion();
                        byte[] messageHash = this.handshakeContext.DigestPrf(this.handshakeMessages.GetBuffer());
                        this.handshakeMessages.Reset();
                        this.handshakeMessages.WriteByteValue(254);
                        this.handshakeMessages.WriteBytes(new byte[2]);
                        this.handshakeMessages.WriteByteValue(messageHash.Length);
                        this.handshakeMessages.WriteBytes(messageHash);
                        this.SendHelloRetryRequest(this.handshakeContext, cipher.GetId(), (int)tls13Groups.Get(0));
                        return;
                    }
                    this.Fail(50, "Invalid key share for DHE group.");
                }
                KeyAgreement agreement;
                // Groups 23, 24 and 25 are elliptic curves and get an EcdhKeyExchange. Any other
                // group is configured as a finite-field group.
                if (TlsConnection.IsEcNamedGroup(selectedGroup))
                {
                    agreement = KeyAgreement.CreateStandardAgreement();
                    EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
                    ecdh.SelectCurve(selectedGroup, true);
                    ecdh.GetExactSizeBits();
                }
                else
                {
                    agreement = KeyAgreement.CreateSwappedAgreement();
                    agreement.ConfigureGroup(false, selectedGroup, true);
                }
                this.handshakeContext.SecurityParameters = agreement;
                this.TraceBytes("selectedKeyShare", selectedKeyShare);
                this.handshakeContext.SecurityParameters.SetRemoteValueBytes(selectedKeyShare);
            }
            else if (cipher.IsEcKeyExchange())
            {
                int curve;
                // Fixed ECDH suites must use the curve of the server certificate's key. ECDHE uses
                // the client's first acceptable curve, which requires ecdheGroups to be non-empty.
                if (cipher.IsFixedEcdh())
                {
                    curve = EcdhKeyExchange.ToWireCurveId(((DsaPublicKey)KeyCodec.GetPublicKey(this.localCertificate)).curveId);
                }
                else
                {
                    curve = (int)ecdheGroups.Get(0);
                }
                this.Log("Selected Group: " + TlsConstants.GroupIdToName(curve));
                KeyAgreement ecdhAgreement = KeyAgreement.CreateStandardAgreement();
                ((EcdhKeyExchange)ecdhAgreement).SelectCurve(curve, false);
                this.handshakeContext.SecurityParameters = ecdhAgreement;
            }
            // TLS 1.3 echoes the client's session id. Older versions keep the id only when the
            // store found it, and otherwise issue a new random 32-byte id.
            if (!this.isTls13 && session == null)
            {
                sessionId = this.GenerateSessionId();
            }
            this.handshakeContext.SessionId = sessionId;
            this.handshakeContext.ClientCipherState.SetSuite(cipher);
            this.handshakeContext.ClientCipherState.SetCompression(compression);
            this.handshakeContext.ServerCipherState.SetSuite(cipher);
            this.handshakeContext.ServerCipherState.SetCompression(compression);
            this.handshakeContext.SelectPrfVersion();
            this.SendServerHandshake(session);
        }

        /// <summary>
        /// Maps the configured TLS 1.3 scheme names to ids and keeps those that fit the
        /// certificate's key. Key type 1, treated as RSA elsewhere in this class, admits 1025,
        /// 1281, 1537, 2052, 2053 and 2054. Key type 3 admits 1027, 1283 or 1539 for curve id 0, 1
        /// or 2, plus 2055 and 2056. Any other key type, or a null certificate, yields an empty
        /// list.
        /// </summary>
        private static ObjectList GetUsableSignatureSchemes(CertificateHolder certificate, string schemes)
        {
            string[] names = StringUtil2.Split(schemes, ",", true, false);
            int[] schemeIds = new int[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                schemeIds[i] = TlsConstants.SignatureSchemeToId(names[i]);
            }
            ObjectList result = new ObjectList();
            int keyType = 0;
            if (certificate != null)
            {
                keyType = certificate.GetKeyType();
            }
            if (keyType == 1)
            {
                for (int j = 0; j < schemeIds.Length; j++)
                {
                    int scheme = schemeIds[j];
                    switch (scheme)
                    {
                        case 1025:
                        case 1281:
                        case 1537:
                        case 2052:
                        case 2053:
                        case 2054:
                            result.Add(scheme);
                            break;
                    }
                }
            }
            else if (keyType == 3)
            {
                int curve = ((DsaPublicKey)KeyCodec.GetPublicKey(certificate)).curveId;
                for (int k = 0; k < schemeIds.Length; k++)
                {
                    int scheme = schemeIds[k];
                    if (curve == 0 && scheme == 1027)
                    {
                        result.Add(scheme);
                    }
                    else if (curve == 1 && scheme == 1283)
                    {
                        result.Add(scheme);
                    }
                    else if (curve == 2 && scheme == 1539)
                    {
                        result.Add(scheme);
                    }
                    if (scheme == 2055 || scheme == 2056)
                    {
                        result.Add(scheme);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The message is built as a ServerHello with version 771 and TlsConstants.EmptyBytes as
        /// the random. That random is the value HandleServerHello compares against to detect a
        /// retry. The extensions are key_share, carrying only the wanted group, and
        /// supported_versions. IsResumed is set so a second retry is refused.
        /// </summary>
        private void SendHelloRetryRequest(TlsContext context, int cipherSuite, int keyShareGroup)
        {
            PacketBuffer message = this.CreateHandshakeMessage(2);
            message.AppendUInt16(771);
            message.WriteBytes(TlsConstants.EmptyBytes);
            message.WriteByteValue(context.SessionId.Length);
            message.WriteBytes(context.SessionId);
            message.AppendUInt16(cipherSuite);
            message.WriteByteValue(context.ClientCipherState.GetCompression());
            PacketBuffer extensions = new PacketBuffer();
            extensions.AppendUInt16(51);
            extensions.AppendUInt16(2);
            extensions.AppendUInt16(keyShareGroup);
            extensions.AppendUInt16(43);
            extensions.AppendUInt16(2);
            extensions.AppendInt16(context.ProtocolVersion);
            message.AppendUInt16(extensions.GetValidLength());
            message.WriteBytes(extensions.ToArray());
            this.SendHandshakeMessage(message);
            this.Log("HelloRetryRequest message sent");
            context.IsResumed = true;
        }

        /// <summary>
        /// Turns an SSL 2 ClientHello into a TLS handshake. Cipher specs are 3 bytes each, the
        /// client's session id is discarded in favour of a new one, and the challenge becomes the
        /// 32-byte client random. Versions below 768 are rejected, because only SSL 3.0 and later
        /// can be answered.
        /// </summary>
        private void HandleSsl2ClientHello(PacketBuffer input)
        {
            this.Log("ClientHello (SSL2) message received");
            short version = input.ReadInt16Next();
            if (version < 768)
            {
                throw new CodedException(278, "SSL2 not supported");
            }
            this.handshakeContext = this.CreateContext();
            this.handshakeContext.ServerVersion = version;
            version = this.NegotiateVersion(version);
            this.handshakeContext.ProtocolVersion = version;
            int suiteCount = input.ReadInt16Next() / 3;
            int sessionIdLength = input.ReadInt16Next();
            int challengeLength = input.ReadInt16Next();
            int[] suites = new int[suiteCount];
            for (int i = 0; i < suiteCount; i++)
            {
                suites[i] = input.ReadInt24Next();
            }
            this.Log(TlsConnection.DescribeCipherSuites(suites));
            CipherStateFactory cipher = CipherStateFactory.ChooseServerSuite(suites, this.localCertificate, null, this.cipherSuiteNames, this.clientAuthRequired, this.weakKeysAllowed, false);
            if (cipher == null)
            {
                this.SendAlert(2, 40);
                throw new CodedException(278, "Could not agree on a cipher suite");
            }
            this.Log(TlsConnection.DescribeSelectedVersion((int)version));
            this.Log("Selected Cipher Suite: " + cipher);
            byte[] sessionId = input.ReadExactBytes(sessionIdLength);
            sessionId = this.GenerateSessionId();
            byte[] challenge = input.ReadExactBytes(challengeLength);
            if (challengeLength < 16)
            {
                throw new CodedException(278, "SSL2 ClientHello challenge too short");
            }
            // Challenges of 16 to 31 bytes are right-aligned in 32 zero bytes, and longer ones
            // keep their last 32 bytes. A 16-byte challenge gives 16 zeros followed by it,
            // matching the zeroed first half that SendSsl2ClientHello puts in its own random.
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
            this.handshakeContext.SessionId = sessionId;
            this.handshakeContext.ClientRandom = challenge;
            this.handshakeContext.ClientCipherState.SetSuite(cipher);
            this.handshakeContext.ServerCipherState.SetSuite(cipher);
            this.handshakeContext.ClientCipherState.SetCompression(0);
            this.handshakeContext.ServerCipherState.SetCompression(0);
            this.handshakeContext.SelectPrfVersion();
            this.SendServerHandshake(null);
        }

        /// <summary>
        /// Sends an EncryptedExtensions message with an empty extension list, just the 2-byte zero
        /// length.
        /// </summary>
        private void SendEncryptedExtensions(TlsContext context)
        {
            PacketBuffer message = this.CreateHandshakeMessage(8);
            PacketBuffer extensions = new PacketBuffer();
            message.AppendUInt16(extensions.GetValidLength());
            message.WriteBytes(extensions.ToArray());
            this.SendHandshakeMessage(message);
            this.Log("Encrypted Extensions message sent");
        }

        /// <summary>
        /// Sends the server's flight after ServerHello. TLS 1.3 derives handshake keys, sends the
        /// encrypted messages, Finished and the application keys at once, then waits in state 8.
        /// Older versions either resume (ChangeCipherSpec and Finished straight away) or send
        /// Certificate, ServerKeyExchange, optional CertificateRequest and ServerHelloDone as one
        /// buffered write.
        /// </summary>
        private void SendServerHandshake(TlsSession session)
        {
            this.SendServerHello(this.handshakeContext);
            if (this.isTls13)
            {
                this.DeriveTls13HandshakeKeys();
                this.SendEncryptedExtensions(this.handshakeContext);
                if (this.handshakeContext.IsExtendedMasterSecret)
                {
                    this.SendCertificateRequest();
                }
                this.SendCertificate();
                this.SendCertificateVerify();
                this.SendFinished(this.handshakeContext);
                this.DeriveTls13TrafficKeys(true);
                this.state = 8;
                return;
            }
            this.state = 8;
            // activeContext must exist before the resumed branch's ChangeCipherSpec and the later
            // ChangeCipherSpec from the client reach it.
            if (this.activeContext == null)
            {
                this.activeContext = this.CreateContext();
            }
            if (session != null)
            {
                // A resumed session reuses the stored master secret and only derives fresh record
                // keys from the new randoms.
                this.handshakeContext.SessionHash = session.GetDigest();
                this.sessionResumed = true;
                this.DeriveKeys(this.handshakeContext);
                this.SendChangeCipherSpec();
                this.SendFinished(this.handshakeContext);
                return;
            }
            // The finally block flushes even when a message fails, so records already built are
            // sent before the exception propagates.
            this.BeginBufferedOutput();
            try
            {
                if (this.localCertificate != null && !this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
                {
                    this.SendCertificate();
                }
                this.SendServerKeyExchange();
                if (this.clientAuthRequired && !this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
                {
                    this.SendCertificateRequest();
                }
                this.SendServerHelloDone();
            }
            finally
            {
                this.FlushBufferedOutput();
            }
        }

        /// <summary>
        /// Runs the TLS 1.3 key schedule up to the handshake traffic keys. The chain is: early
        /// secret from an all-zero PSK, "derived", handshake secret mixed with the ECDHE or DHE
        /// shared secret, client and server handshake secrets over the transcript hash, then keys,
        /// IVs and finished keys. The master secret for DeriveTls13TrafficKeys is left in
        /// SessionHash. Both cipher states are activated, so every later record is encrypted.
        /// </summary>
        private void DeriveTls13HandshakeKeys()
        {
            this.handshakeContext.ClientWriteMac = null;
            this.handshakeContext.SecurityParameters.ComputeSharedSecret();
            byte[] sharedSecret = this.handshakeContext.SecurityParameters.GetSharedSecretPadded();
            this.TraceBytes("dhSecret", sharedSecret);
            this.handshakeContext.SelectPrfVersion();
            CipherStateFactory cipher = this.handshakeContext.ClientCipherState.cipherSuite;
            // The all-zero value of MAC length serves both as the PSK when none is set and as the
            // extract input for the master secret.
            byte[] zeros = new byte[cipher.GetMacLength()];
            if (this.handshakeContext.ClientWriteMac == null)
            {
                this.handshakeContext.ClientWriteMac = zeros;
            }
            this.TraceBytes("PSK", this.handshakeContext.ClientWriteMac);
            byte[] earlySecret = CipherStateFactory.HkdfExtract(cipher.GetKeyScheduleHash(), this.handshakeContext.ClientWriteMac, zeros);
            this.TraceBytes("Tls13_EarlySecret", earlySecret);
            byte[] emptyHash = CryptographyHelper.CreateHashAlgorithm(cipher.GetMacHash()).ComputeHash(AuthenticatorSettings.EmptyBytes);
            this.TraceBytes("h0", emptyHash);
            byte[] derivedSecret = earlySecret;
            derivedSecret = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), earlySecret, TlsConstants.DerivedLabel, emptyHash, TlsConstants.EmptyLabel);
            this.TraceBytes("preHandshakeSecret", derivedSecret);
            byte[] handshakeSecret = CipherStateFactory.HkdfExtract(cipher.GetKeyScheduleHash(), derivedSecret, sharedSecret);
            this.TraceBytes("Tls13_HandshakeSecret", handshakeSecret);
            if (this.debugTrace)
            {
                this.TraceBytes("h2 bytes:", this.handshakeMessages.ToArray());
            }
            byte[] transcriptHash = this.handshakeContext.DigestPrf(this.handshakeMessages.ToArray());
            this.TraceBytes("h2", transcriptHash);
            byte[] clientSecret = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), handshakeSecret, TlsConstants.ClientHandshakeTrafficLabel, transcriptHash, TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ClientHandshakeTrafficSecret", clientSecret);
            byte[] serverSecret = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), handshakeSecret, TlsConstants.ServerHandshakeTrafficLabel, transcriptHash, TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ServerHandshakeTrafficSecret", serverSecret);
            byte[] clientKey = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), clientSecret, StringUtil2.GetLatin1Bytes("key"), AuthenticatorSettings.EmptyBytes, cipher.GetKeyLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ClientHandshakeKey", clientKey);
            byte[] clientIv = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), clientSecret, StringUtil2.GetLatin1Bytes("iv"), AuthenticatorSettings.EmptyBytes, cipher.GetIvLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ClientHandshakeIV", clientIv);
            byte[] serverKey = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), serverSecret, StringUtil2.GetLatin1Bytes("key"), AuthenticatorSettings.EmptyBytes, cipher.GetKeyLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ServerHandshakeKey", serverKey);
            byte[] serverIv = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), serverSecret, StringUtil2.GetLatin1Bytes("iv"), AuthenticatorSettings.EmptyBytes, cipher.GetIvLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("Tls13_ServerHandshakeIV", serverIv);
            byte[] masterDerived = CipherStateFactory.DeriveSecret(cipher.GetKeyScheduleHash(), handshakeSecret, TlsConstants.DerivedLabel, emptyHash, TlsConstants.EmptyLabel);
            this.handshakeContext.SessionHash = CipherStateFactory.HkdfExtract(cipher.GetKeyScheduleHash(), masterDerived, zeros);
            this.TraceBytes("MasterSecret", this.handshakeContext.SessionHash);
            this.handshakeContext.ApplyClientKeys(clientKey, clientIv);
            this.handshakeContext.ApplyServerKeys(serverKey, serverIv);
            byte[] clientFinishedKey = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), clientSecret, TlsConstants.FinishedLabel, AuthenticatorSettings.EmptyBytes, cipher.GetMacLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("client_finished_key", clientFinishedKey);
            byte[] serverFinishedKey = CipherStateFactory.HkdfExpandLabel(cipher.GetKeyScheduleHash(), serverSecret, TlsConstants.FinishedLabel, AuthenticatorSettings.EmptyBytes, cipher.GetMacLength(), TlsConstants.EmptyLabel);
            this.TraceBytes("server_finished_key", serverFinishedKey);
            this.handshakeContext.SetMacKeys(clientFinishedKey, serverFinishedKey);
            this.handshakeContext.SetIvs(clientIv, serverIv);
            this.handshakeContext.ClientCipherState.Activate();
            this.handshakeContext.ServerCipherState.Activate();
            // A client's first handshake has no activeContext, so the handshake context becomes
            // the active one. Otherwise its keys are copied in.
            if (this.activeContext == null)
            {
                this.activeContext = this.handshakeContext;
                return;
            }
            this.activeContext.CopyFrom(this.handshakeContext);
        }

        /// <summary>
        /// Client side of ServerHello. It checks that the version is enabled and reads the random,
        /// which may mark a HelloRetryRequest. It then follows supported_versions into TLS 1.3 or
        /// continues the TLS 1.2-or-lower path. TLS 1.3 ends in state 30 with handshake keys
        /// active, or resends ClientHello after a retry. The older path ends in state 1, or in
        /// state 8 when the server resumed this client's session.
        /// </summary>
        private void HandleServerHello(PacketBuffer input, int length)
        {
            bool helloRetry = false;
            this.Log("ServerHello message received");
            if (this.state != 0)
            {
                this.UnexpectedMessage("ServerHello");
            }
            short version = input.ReadInt16Next();
            if (!this.IsVersionEnabled(version))
            {
                throw new CodedException(276, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
            }
            length -= 2;
            this.handshakeContext.ServerRandom = input.ReadExactBytes(32);
            this.TraceBytes("ServerRandom", this.handshakeContext.ServerRandom);
            // A random equal to TlsConstants.EmptyBytes marks this ServerHello as a
            // HelloRetryRequest. Only one is allowed per handshake.
            if (StringUtil2.BytesEqual(this.handshakeContext.ServerRandom, TlsConstants.EmptyBytes))
            {
                if (this.handshakeContext.IsResumed)
                {
                    this.Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
                }
                helloRetry = true;
                this.handshakeContext.IsResumed = true;
            }
            length -= 32;
            this.handshakeContext.ProtocolVersion = version;
            byte[] sessionId = null;
            // Only a legacy version of 771 can hide TLS 1.3. The supported_versions extension is
            // looked up without moving the read position.
            if (version == 771)
            {
                int[] supportedVersion = new int[]
                {
                    (int)version
                };
                if (this.FindSupportedVersion(input, supportedVersion))
                {
                    version = (short)supportedVersion[0];
                    this.handshakeContext.ProtocolVersion = version;
                }
            }
            this.isTls13 = TlsContext.IsTls13Version((int)version);
            if (this.isTls13)
            {
                bool versionOffered = false;
                // The server may pick only a version and a suite that this client offered.
                // Anything else fails with protocol_version (70) or illegal_parameter (47).
                for (int i = 0; i < this.offeredVersions.Size(); i++)
                {
                    if (version == (int)this.offeredVersions.Get(i))
                    {
                        versionOffered = true;
                        break;
                    }
                }
                if (!versionOffered)
                {
                    this.Fail(70, "Invalid version.");
                }
                this.handshakeContext.SessionId = input.ReadExactBytes(input.ReadByte());
                length -= this.handshakeContext.SessionId.Length + 1;
                short cipherSuite = input.ReadInt16Next();
                length -= 2;
                bool suiteOffered = false;
                for (int j = 0; j < this.offeredCipherSuites.Size(); j++)
                {
                    if (cipherSuite == (int)this.offeredCipherSuites.Get(j))
                    {
                        suiteOffered = true;
                        break;
                    }
                }
                if (!suiteOffered)
                {
                    this.Fail(47, "Cipher suite invalid.");
                }
                this.handshakeContext.ClientCipherState.SetSuiteId(cipherSuite);
                this.handshakeContext.ServerCipherState.SetSuiteId(cipherSuite);
                byte compression = input.ReadByte();
                length--;
                this.handshakeContext.ClientCipherState.SetCompression((int)compression);
                this.handshakeContext.ServerCipherState.SetCompression((int)compression);
                if (length > 0)
                {
                    int extensionsLength = input.ReadInt16Next();
                    byte[] groupKey = null;
                    int extensionLength = 0;
                    // Each pass consumes a 4-byte extension header plus its body. extensionLength
                    // is reset from the wire on every pass, so the loop ends when the declared
                    // total is used up.
                    for (; extensionsLength > 0; extensionsLength -= 4 + extensionLength)
                    {
                        int extensionType = input.ReadInt16Next();
                        extensionLength = input.ReadInt16Next();
                        if (extensionType == 41)
                        {
                            input.ReadInt16Next();
                            this.Fail(47, "Unsupported EXT_PRE_SHARED_KEY.");
                            continue;
                        }
                        if (extensionType == 44)
                        {
                            // Extension 44 (cookie) is kept in ExportedBlock and echoed by
                            // BuildClientHelloExtensions in the retried ClientHello.
                            this.handshakeContext.ExportedBlock = input.ReadExactBytes(input.ReadInt16Next());
                            continue;
                        }
                        if (extensionType == 51)
                        {
                            if (helloRetry)
                            {
                                bool groupFound = false;
                                int groupId = input.ReadInt16Next();
                                string[] groups = StringUtil2.Split("ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
                                for (int k = 0; k < groups.Length; k++)
                                {
                                    if (groupId == TlsConstants.GroupNameToId(groups[k]))
                                    {
                                        groupFound = true;
                                        break;
                                    }
                                }
                                if (!groupFound)
                                {
                                    this.Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + groupId);
                                }
                                this.handshakeContext.KeyLength = groupId;
                            }
                            else
                            {
                                if (this.handshakeContext.SecurityParameters != null)
                                {
                                    this.Fail(47, "The server sent more than one server_share entry.");
                                }
                                short selectedGroup = input.ReadInt16Next();
                                this.Log("Selected Group: " + TlsConstants.GroupIdToName(selectedGroup));
                                short keyLength = input.ReadInt16Next();
                                groupKey = input.ReadExactBytes((int)keyLength);
                                this.TraceBytes("group_key", groupKey);
                                // The server's share is paired with the KeyAgreement this client
                                // generated for the same group. An agreement matches when its
                                // GetExactSizeBits() equals the group id. A group this client sent
                                // no share for fails.
                                for (int l = 0; l < this.keyShareAgreements.Size(); l++)
                                {
                                    KeyAgreement agreement = (KeyAgreement)this.keyShareAgreements.Get(l);
                                    if ((int)agreement.GetExactSizeBits() == selectedGroup)
                                    {
                                        this.handshakeContext.SecurityParameters = agreement;
                                        break;
                                    }
                                }
                                if (this.handshakeContext.SecurityParameters == null)
                                {
                                    this.Fail(47, "No matching group found.");
                                }
                            }
                        }
                        else
                        {
                            input.ReadExactBytes(extensionLength);
                        }
                    }
                    if (!helloRetry)
                    {
                        this.TraceBytes("group_key", groupKey);
                        this.handshakeContext.SecurityParameters.SetRemoteValueBytes(groupKey);
                        this.DeriveTls13HandshakeKeys();
                    }
                }
                // After a retry, the first ClientHello in the transcript is replaced by a
                // message_hash entry: type 254, a 3-byte length and the hash. The
                // HelloRetryRequest bytes are kept after it, and a new ClientHello is sent.
                if (helloRetry)
                {
                    this.handshakeContext.SessionId = null;
                    this.handshakeContext.SelectPrfVersion();
                    byte[] messages = this.handshakeMessages.GetBuffer();
                    int firstLength = messages.Length - (input.GetValidLength() - 4 - 1);
                    byte[] messageHash = this.handshakeContext.DigestPrf(this.handshakeMessages.ReadBytesAt(0, firstLength));
                    this.handshakeMessages.Reset();
                    this.handshakeMessages.WriteByteValue(254);
                    this.handshakeMessages.WriteBytes(new byte[2]);
                    this.handshakeMessages.WriteByteValue(messageHash.Length);
                    this.handshakeMessages.WriteBytes(messageHash);
                    this.handshakeMessages.WriteRange(messages, firstLength, messages.Length - firstLength);
                    this.SendClientHello();
                    return;
                }
                this.state = 30;
                return;
            }
            // With TLS 1.3 enabled, a server that answered 771 or lower must not have placed the
            // matching downgrade marker at the end of its random. Finding it aborts with alert 47.
            if (this.IsTls13Enabled())
            {
                byte[] marker = null;
                string message = "";
                if (version == 771)
                {
                    marker = TlsConstants.DowngradeTlsOneThree;
                    message = "tls 1.2 downgrade attack detected.";
                }
                else
                {
                    marker = TlsConstants.DowngradeTlsOneTwo;
                    message = "tls 1.1 downgrade attack detected.";
                }
                if (marker != null)
                {
                    int start = this.handshakeContext.ServerRandom.Length - marker.Length;
                    int index = marker.Length - 1;
                    for (; index >= 0; index--)
                    {
                        if (marker[index] != this.handshakeContext.ServerRandom[start + index])
                        {
                            break;
                        }
                    }
                    if (index < 0)
                    {
                        this.Fail(47, message);
                    }
                }
            }
            sessionId = input.ReadExactBytes((int)input.ReadByte());
            length -= sessionId.Length + 1;
            int suite = (int)input.ReadInt16Next() & 65535;
            byte compressionMethod = input.ReadByte();
            length -= 3;
            this.handshakeContext.SessionId = sessionId;
            this.handshakeContext.ClientCipherState.SetSuiteId(suite);
            this.handshakeContext.ClientCipherState.SetCompression((int)compressionMethod);
            this.handshakeContext.ServerCipherState.SetSuiteId(suite);
            this.handshakeContext.ServerCipherState.SetCompression((int)compressionMethod);
            this.handshakeContext.SelectPrfVersion();
            if (length > 0)
            {
                int extensionsTotal = input.ReadInt16Next();
                this.ReadServerHelloExtensions(input, extensionsTotal);
            }
            this.Log(TlsConnection.DescribeSelectedVersion((int)this.handshakeContext.ProtocolVersion));
            this.Log("Selected " + this.handshakeContext.ClientCipherState.cipherSuite + " cipher suite");
            this.state = 1;
            this.sessionResumed = false;
            // Resumption is recognised only when the server echoes a non-empty session id equal to
            // this client's saved session. Keys then come from the saved master secret, and the
            // server's ChangeCipherSpec and Finished are expected next.
            if (this.resumableSession != null && sessionId.Length != 0 && this.resumableSession.EqualsEncoded(sessionId))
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
                this.sessionResumed = true;
                this.Log("Resuming previous SSL session.");
            }
        }

        /// <summary>
        /// Walks the TLS 1.2 ServerHello extensions, skipping all but ALPN (16). ALPN entries are
        /// 1-byte-length-prefixed names read as Latin-1 into selectedApplicationProtocol.
        /// </summary>
        private void ReadServerHelloExtensions(PacketBuffer buf, int length)
        {
            while (length > 0)
            {
                int extensionType = buf.ReadInt16Next();
                int extensionLength = buf.ReadInt16Next();
                if (extensionType != 16)
                {
                    buf.ReadExactBytes(extensionLength);
                }
                else
                {
                    int listLength = buf.ReadInt16Next();
                    while (listLength > 0)
                    {
                        int nameLength = (int)buf.ReadByte();
                        if (this.selectedApplicationProtocol.Length > 0)
                        {
                            this.selectedApplicationProtocol += ",";
                        }
                        this.selectedApplicationProtocol = StringUtil2.ToLatin1String(buf.ReadExactBytes(nameLength));
                        listLength -= nameLength + 1;
                    }
                }
                length -= 4 + extensionLength;
            }
        }

        /// <summary>
        /// Looks ahead past session id, cipher suite and compression to find supported_versions
        /// (43) in the ServerHello. The read offset is restored in finally, so HandleServerHello
        /// then parses those fields itself. A malformed block counts as not found.
        /// </summary>
        private bool FindSupportedVersion(PacketBuffer input, int[] supportedVersions)
        {
            int offset = input.GetReadOffset();
            try
            {
                input.ReadExactBytes(input.ReadByte());
                input.ReadInt16Next();
                input.ReadByte();
                if (input.Remaining() > 2)
                {
                    int end = input.ReadInt16Next() + input.GetReadOffset();
                    while (input.GetReadOffset() < end)
                    {
                        short extensionType = input.ReadInt16Next();
                        int extensionLength = input.ReadInt16Next();
                        if (extensionType == 43)
                        {
                            supportedVersions[0] = input.ReadInt16Next();
                            return true;
                        }
                        input.ReadExactBytes(extensionLength);
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                input.SetReadOffset(offset);
            }
        }

        /// <summary>
        /// Reads a Certificate message, in TLS 1.3 format with a request context and per-entry
        /// extensions when negotiated. The first certificate becomes
        /// handshakeContext.LocalCertificate, the peer's certificate. The chain is checked by
        /// VerifyPeerCertificate, which throws when it is refused. Fixed ECDH suites (key exchange
        /// 13 or 14) take the peer's public point from the certificate.
        /// </summary>
        private void HandleCertificate(PacketBuffer input, int length)
        {
            this.Log("Certificate message received");
            if (this.isTls13)
            {
                if (this.state != 3 && this.state != 31)
                {
                    this.UnexpectedMessage("Certificate");
                }
            }
            else if ((this.clientMode && this.state != 1) || (!this.clientMode && this.state != 3))
            {
                this.UnexpectedMessage("Certificate");
            }
            if (this.isTls13)
            {
                int contextLength = input.ReadByte();
                input.ReadExactBytes(contextLength);
            }
            ObjectList certificates = new ObjectList();
            int listLength = input.ReadInt24Next();
            int position = 0;
            while (position < listLength)
            {
                int certificateLength = input.ReadInt24Next();
                position += 3;
                // A zero-length entry adds only its 3-byte length to the position and is skipped.
                if (certificateLength > 0)
                {
                    byte[] item = input.ReadExactBytes(certificateLength);
                    certificates.Add(item);
                    position += certificateLength;
                    if (this.isTls13)
                    {
                        int extensionsLength = input.ReadInt16Next();
                        position += 2;
                        if (extensionsLength > 0)
                        {
                            ObjectList types = new ObjectList();
                            ObjectList values = new ObjectList();
                            int read = TlsConnection.ReadTypedItems(input, 2, 2, 2, types, values);
                            position += read;
                            if (extensionsLength != read)
                            {
                                this.Fail(50, "Invalid contentLen");
                            }
                        }
                    }
                    if (!this.AllowsMultipleCertificates())
                    {
                        break;
                    }
                }
            }
            if (certificates.Size() > 0)
            {
                this.handshakeContext.LocalCertificate = new CertificateHolder((byte[])certificates.Get(0));
            }
            // A server that requires client authentication fails when no certificate arrived and
            // none was carried over from an earlier handshake.
            if (this.handshakeContext.LocalCertificate == null && !this.clientMode && this.clientAuthRequired)
            {
                throw new CodedException(276, "Client did not send any certificates and SSLAuthenticateClients is true");
            }
            this.VerifyPeerCertificate(this.handshakeContext.LocalCertificate, certificates);
            if (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange() == 13 || this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange() == 14)
            {
                KeyAgreement agreement = KeyAgreement.CreateStandardAgreement();
                EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
                DsaPublicKey key = (DsaPublicKey)KeyCodec.GetPublicKey(this.handshakeContext.LocalCertificate);
                ecdh.SetCurve(key.curveId);
                ecdh.SetPublicPoint(key.publicX, key.publicY);
                this.handshakeContext.SecurityParameters = agreement;
            }
            // A TLS 1.2-or-lower client stays in state 1, since the server's key exchange and
            // ServerHelloDone still follow. A server and a TLS 1.3 client move to 4 to await
            // CertificateVerify.
            if (!this.clientMode || this.isTls13)
            {
                this.state = 4;
            }
        }

        /// <summary>
        /// Checks the peer's signature over the transcript before this message, which is why the
        /// caller appends CertificateVerify only afterwards. TLS 1.2 and 1.3 carry the scheme id in
        /// front of the signature. RSA keys default to MD5SHA1 and other keys to SHA1, with SHA256
        /// or SHA384 picked by handshakeContext.CipherSuite. Success moves to state 8.
        /// </summary>
        private void HandleCertificateVerify(PacketBuffer input, int length)
        {
            this.Log("CertificateVerify message received");
            if (this.state != 4)
            {
                this.UnexpectedMessage("CertificateVerify");
            }
            if (this.handshakeContext.IsTls12() || this.handshakeContext.IsTls13())
            {
                this.handshakeContext.SignatureAlgorithm = input.ReadInt16Next();
                if (this.debugTrace)
                {
                    this.TraceDebug("Selected Tls13_PeerSignatureScheme:" + TlsConstants.SignatureSchemeName(this.handshakeContext.SignatureAlgorithm));
                }
            }
            byte[] signature = input.ReadExactBytes(input.ReadInt16Next());
            this.TraceBytes("signature", signature);
            byte[] messages = this.GetHandshakeMessages();
            this.TraceBytes("data for h2 : hsMessages", messages);
            bool isRsa = this.handshakeContext.LocalCertificate.GetKeyType() == 1;
            string algorithm = isRsa ? "MD5SHA1" : "SHA1";
            if (isRsa && this.handshakeContext.CipherSuite == 1)
            {
                algorithm = "SHA256";
            }
            if (isRsa && this.handshakeContext.CipherSuite == 2)
            {
                algorithm = "SHA384";
            }
            byte[] toVerify = null;
            if (this.handshakeContext.IsSsl30())
            {
                toVerify = this.Ssl3FinishedHash(null, this.handshakeContext.SessionHash, messages);
            }
            else
            {
                if (this.handshakeContext.IsTls13())
                {
                    algorithm = TlsConstants.HashAlgorithmName(this.handshakeContext.SignatureAlgorithm);
                    toVerify = this.handshakeContext.CertificateVerifyHash(messages, false);
                }
                else
                {
                    toVerify = ((this.handshakeContext.LocalCertificate.GetKeyType() != 1) ? CryptographyHelper.CreateTlsHashAlgorithm("SHA1").ComputeHash(messages) : this.handshakeContext.DigestPrf(messages));
                }
                this.TraceBytes("toVerify", toVerify);
            }
            if (!this.handshakeContext.VerifySignature(toVerify, signature, algorithm))
            {
                this.Log("Could not validate client certificate verify message");
                throw new CodedException(276, "Could not verify certificate verify signature");
            }
            this.state = 8;
        }

        /// <summary>
        /// Dispatches on the suite's key exchange: 1 and 2 RSA, 11, 12 and 15 ECDHE, and 13 and 14
        /// (fixed ECDH) are refused because those suites send no ServerKeyExchange. Everything else
        /// is parsed as DHE.
        /// </summary>
        private void HandleServerKeyExchange(PacketBuffer input, int length)
        {
            this.Log("ServerKeyExchange message received");
            if (this.state != 1)
            {
                this.UnexpectedMessage("ServerKeyExchange");
            }
            switch (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange())
            {
                case 1:
                case 2:
                    this.HandleRsaServerKeyExchange(input, length);
                    return;
                case 11:
                case 12:
                case 15:
                    this.HandleEcdhServerKeyExchange(input, length);
                    return;
                case 13:
                case 14:
                    this.UnexpectedMessage("ServerKeyExchange");
                    return;
                default:
                    this.HandleDhServerKeyExchange(input, length);
                    return;
            }
        }

        /// <summary>
        /// Reads a TLS 1.3 CertificateRequest. The request context is kept in ExporterSecret so
        /// SendCertificate can echo it. A scheme is chosen that this certificate can sign, then the
        /// remaining length-prefixed blocks are read until none are left. Setting
        /// IsExtendedMasterSecret marks the client certificate as requested for the Finished
        /// handling.
        /// </summary>
        private void HandleTls13CertificateRequest(PacketBuffer input, int length)
        {
            this.Log("CertificateRequest message received");
            if (this.state != 31)
            {
                this.UnexpectedMessage("CertificateRequest");
            }
            byte contextLength = input.ReadByte();
            length--;
            this.handshakeContext.ExporterSecret = input.ReadExactBytes((int)contextLength);
            length -= (int)contextLength;
            ObjectList offeredSchemes = new ObjectList();
            int read = TlsConnection.ReadIntList(input, 2, 2, offeredSchemes);
            length -= read;
            int selectedScheme = 0;
            ObjectList usableSchemes = TlsConnection.GetUsableSignatureSchemes(this.localCertificate, this.signatureAlgorithmsTls13);
            if (usableSchemes.Size() == 0)
            {
                this.Fail(40, "Invalid signature schemes: " + this.signatureAlgorithmsTls13);
            }
            // The outer loop does not stop at a match, so selectedScheme ends as the last offered
            // scheme that is also usable.
            for (int i = 0; i < offeredSchemes.Size(); i++)
            {
                int scheme = (int)offeredSchemes.Get(i);
                for (int j = 0; j < usableSchemes.Size(); j++)
                {
                    if (scheme == (int)usableSchemes.Get(j))
                    {
                        selectedScheme = scheme;
                        break;
                    }
                }
            }
            if (selectedScheme == 0)
            {
                this.Fail(109, "No matching signature scheme.");
            }
            if (this.debugTrace)
            {
                this.TraceDebug("Selected Tls13_OurSignatureScheme:" + TlsConstants.SignatureSchemeName(selectedScheme));
            }
            this.handshakeContext.HashAlgorithmId = selectedScheme;
            if (length > 0)
            {
                ObjectList types = new ObjectList();
                ObjectList values = new ObjectList();
                read = TlsConnection.ReadTypedItems(input, 2, 0, 2, types, values);
                length -= read;
            }
            if (length > 0)
            {
                ObjectList types = new ObjectList();
                ObjectList values = new ObjectList();
                read = TlsConnection.ReadTypedItems(input, 2, 2, 2, types, values);
                length -= read;
            }
            if (length > 0)
            {
                this.Fail(50, "Invalid ServerCertRequest size.");
            }
            this.state = 3;
            this.handshakeContext.IsExtendedMasterSecret = true;
        }

        /// <summary>
        /// Reads the TLS 1.2-or-lower certificate types and the authorities list without keeping
        /// them. It only flags that the client must send Certificate and CertificateVerify after
        /// ServerHelloDone.
        /// </summary>
        private void HandleCertificateRequest(PacketBuffer input, int length)
        {
            this.Log("CertificateRequest message received");
            if (this.state != 1)
            {
                this.UnexpectedMessage("CertificateRequest");
            }
            int typeCount = (int)((int)input.ReadByte() & 65535);
            int[] certificateTypes = new int[typeCount];
            for (int i = 0; i < typeCount; i++)
            {
                certificateTypes[i] = input.ReadByte();
            }
            int authoritiesLength = input.ReadInt16Next();
            input.ReadExactBytes(authoritiesLength);
            this.handshakeContext.IsExtendedMasterSecret = true;
        }

        /// <summary>
        /// Parses ECDHE parameters: curve type 3 (named curve), a 2-byte curve id and a
        /// 1-byte-prefixed point. The signature covers those exact bytes, copied from the start
        /// offset. Anonymous suites carry no signature.
        /// </summary>
        private void HandleEcdhServerKeyExchange(PacketBuffer input, int length)
        {
            KeyAgreement agreement = KeyAgreement.CreateStandardAgreement();
            int start = input.GetReadOffset();
            byte curveType = input.ReadByte();
            if (curveType != 3)
            {
                throw new CodedException("Unsupported curve type: " + curveType);
            }
            int curve = (int)(input.ReadInt16Next() & 65535);
            this.Log("Selected Group: " + TlsConstants.GroupIdToName(curve));
            byte[] publicPoint = input.ReadExactBytes((int)(input.ReadByte() & 255));
            EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
            ecdh.SelectCurve(curve, false);
            ecdh.SetRemoteValueBytes(publicPoint);
            int paramsLength = input.GetReadOffset() - start;
            byte[] parameters = input.ReadBytesAt(start, paramsLength);
            if (!this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
            {
                string algorithm = this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated() ? "MD5SHA1" : "SHA1";
                // TLS 1.2 prefixes the signature with a hash byte and a signature byte. Hash bytes
                // 1 to 6 map to MD5, SHA1, SHA224, SHA256, SHA384 and SHA512; other values keep
                // the default.
                if (this.handshakeContext.IsTls12())
                {
                    int hash = (int)input.ReadByte();
                    input.ReadByte();
                    if (hash == 1)
                    {
                        algorithm = "MD5";
                    }
                    else if (hash == 2)
                    {
                        algorithm = "SHA1";
                    }
                    else if (hash == 3)
                    {
                        algorithm = "SHA224";
                    }
                    else if (hash == 4)
                    {
                        algorithm = "SHA256";
                    }
                    else if (hash == 5)
                    {
                        algorithm = "SHA384";
                    }
                    else if (hash == 6)
                    {
                        algorithm = "SHA512";
                    }
                }
                this.VerifyKeyExchangeSignature(parameters, input, algorithm);
            }
            this.handshakeContext.SecurityParameters = agreement;
        }

        /// <summary>
        /// Parses DHE prime, generator and server public value, each with a 2-byte length. The raw
        /// parameter bytes are what the signature covers.
        /// </summary>
        private void HandleDhServerKeyExchange(PacketBuffer input, int length)
        {
            KeyAgreement agreement = KeyAgreement.CreateDirectAgreement();
            int start = input.GetReadOffset();
            agreement.SetModulus(input.ReadExactBytes((int)input.ReadInt16Next()));
            agreement.SetGenerator(input.ReadExactBytes((int)input.ReadInt16Next()));
            agreement.SetRemoteValueBytes(input.ReadExactBytes((int)input.ReadInt16Next()));
            // The bit size is the byte length times 8. A 128-byte prime (1024 bits) passes, a
            // 96-byte prime (768 bits) is rejected with illegal_parameter.
            if (!this.weakKeysAllowed && agreement.GetModulusBytes().Length * 8 < 1024)
            {
                this.SendAlert(2, 47);
                throw new CodedException(286, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
            }
            int paramsLength = input.GetReadOffset() - start;
            byte[] parameters = input.ReadBytesAt(start, paramsLength);
            if (!this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
            {
                string algorithm = this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated() ? "MD5SHA1" : "SHA1";
                if (this.handshakeContext.IsTls12())
                {
                    // In TLS 1.2 the 2-byte signature and hash pair overrides the default digest.
                    // 513 selects SHA1, 1025 SHA256 and 1537 SHA512; other pairs keep the
                    // suite-based choice.
                    short signatureAlgorithm = input.ReadInt16Next();
                    if (this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated())
                    {
                        algorithm = "SHA256";
                        if (this.handshakeContext.CipherSuite == 2)
                        {
                            algorithm = "SHA384";
                        }
                    }
                    if (signatureAlgorithm == 513)
                    {
                        algorithm = "SHA1";
                    }
                    if (signatureAlgorithm == 1025)
                    {
                        algorithm = "SHA256";
                    }
                    if (signatureAlgorithm == 1537)
                    {
                        algorithm = "SHA512";
                    }
                }
                this.VerifyKeyExchangeSignature(parameters, input, algorithm);
            }
            this.handshakeContext.SecurityParameters = agreement;
        }

        /// <summary>
        /// Reads ephemeral RSA modulus and exponent, checks their signature the same way as the DHE
        /// case, then stores them for encrypting the pre-master secret.
        /// </summary>
        private void HandleRsaServerKeyExchange(PacketBuffer input, int length)
        {
            System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
            int start = input.GetReadOffset();
            parameters.Modulus = input.ReadExactBytes((int)input.ReadInt16Next());
            parameters.Exponent = input.ReadExactBytes((int)input.ReadInt16Next());
            int end = input.GetReadOffset();
            byte[] signedParams = input.ReadBytesAt(start, end - start);
            string algorithm = this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated() ? "MD5SHA1" : "SHA1";
            if (this.handshakeContext.IsTls12())
            {
                short signatureAlgorithm = input.ReadInt16Next();
                if (this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated())
                {
                    algorithm = "SHA256";
                    if (this.handshakeContext.CipherSuite == 2)
                    {
                        algorithm = "SHA384";
                    }
                }
                if (signatureAlgorithm == 513)
                {
                    algorithm = "SHA1";
                }
                if (signatureAlgorithm == 1025)
                {
                    algorithm = "SHA256";
                }
                if (signatureAlgorithm == 1537)
                {
                    algorithm = "SHA512";
                }
            }
            this.VerifyKeyExchangeSignature(signedParams, input, algorithm);
            this.handshakeContext.SetPrivateRsaParameters(parameters);
        }

        /// <summary>
        /// Sends the client's whole second flight as one buffered write: Certificate if requested,
        /// ClientKeyExchange, CertificateVerify if requested and a certificate is set, then
        /// ChangeCipherSpec and Finished. State 8 then waits for the server's Finished.
        /// </summary>
        private void HandleServerHelloDone(int length)
        {
            this.Log("ServerHelloDone message received");
            this.state = 8;
            this.BeginBufferedOutput();
            try
            {
                if (this.handshakeContext.IsExtendedMasterSecret)
                {
                    this.SendCertificate();
                }
                this.SendClientKeyExchange();
                if (this.handshakeContext.IsExtendedMasterSecret)
                {
                    this.SendCertificateVerify();
                }
                this.SendChangeCipherSpec();
                this.SendFinished(this.handshakeContext);
            }
            finally
            {
                this.FlushBufferedOutput();
            }
        }

        /// <summary>
        /// The peer's verify data is computed with the peer's sender label over the transcript
        /// before this message and compared byte for byte. A mismatch sends handshake_failure.
        /// </summary>
        private void HandleFinished(PacketBuffer input, int length)
        {
            if (this.state != 8)
            {
                this.UnexpectedMessage("Finished");
            }
            byte[] theirVerify = input.ReadExactBytes(length);
            this.TraceBytes("theirVerify", theirVerify);
            byte[] label = this.activeContext.SenderLabelFor(false);
            this.TraceBytes("label", label);
            byte[] ourVerify = this.ComputeFinishedVerifyData(this.activeContext, label, false);
            this.TraceBytes("ourVerify", ourVerify);
            if (!StringUtil2.BytesEqual(ourVerify, theirVerify))
            {
                this.SendAlert(2, 40);
                throw new CodedException(286, "Could not verify the Finished message received");
            }
            this.Log("Finished message received and verified successfully");
        }

        /// <summary>
        /// Accepted only in state 8, reached by a server after ServerHelloDone, or in state 4,
        /// after a client Certificate. Dispatches on the suite's key exchange like
        /// HandleServerKeyExchange.
        /// </summary>
        private void HandleClientKeyExchange(PacketBuffer input, int length)
        {
            if (this.state != 8 && this.state != 4)
            {
                this.UnexpectedMessage("ClientKeyExchange");
            }
            switch (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange())
            {
                case 1:
                case 2:
                    this.HandleRsaClientKeyExchange(input, length);
                    return;
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    this.HandleEcdhClientKeyExchange(input);
                    return;
                default:
                    this.HandleDhClientKeyExchange(input, length);
                    return;
            }
        }

        /// <summary>
        /// TLS 1.0 and later wrap the encrypted secret in a 2-byte length. SSL 3.0 uses the whole
        /// body. The first two decrypted bytes must equal the version the client first offered.
        /// </summary>
        private void HandleRsaClientKeyExchange(PacketBuffer input, int length)
        {
            this.Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");
            int encryptedLength = length;
            if (this.handshakeContext.IsTls10OrLater())
            {
                encryptedLength = input.ReadInt16Next();
            }
            byte[] data = input.ReadExactBytes(encryptedLength);
            byte[] preMasterSecret = this.handshakeContext.DecryptPublicKey(data);
            short major = (byte)(this.handshakeContext.ServerVersion >> 8);
            short minor = (byte)(this.handshakeContext.ServerVersion & 255);
            // A version mismatch does not throw here. A random 48-byte secret is used instead, so
            // the master secret differs and the Finished check fails later.
            if (preMasterSecret[0] != major || preMasterSecret[1] != minor)
            {
                preMasterSecret = CryptographyHelper.GenerateRandomBytes(48);
                this.Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
            }
            this.GenerateMasterSecret(preMasterSecret);
            this.ClearBytes(preMasterSecret);
        }

        /// <summary>
        /// The client's DH public value completes the agreement. An empty value, meaning a fixed DH
        /// certificate, is refused. The shared secret's leading zero byte is stripped before it
        /// becomes the pre-master secret, and the copy is then zeroed.
        /// </summary>
        private void HandleDhClientKeyExchange(PacketBuffer input, int length)
        {
            this.Log("ClientKeyExchange with client's diffie-hellman public key received");
            byte[] data = input.ReadExactBytes(input.ReadInt16Next());
            if (data.Length != 0)
            {
                this.handshakeContext.SecurityParameters.SetRemoteValueBytes(data);
            }
            else
            {
                if (this.handshakeContext.LocalCertificate == null)
                {
                    throw new CodedException(276, "Client has no certificate and didn't provide DH keys");
                }
                throw new CodedException(278, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
            }
            byte[] sharedSecret = this.handshakeContext.SecurityParameters.GetSharedSecretBytes();
            this.GenerateMasterSecret(TlsContext.StripLeadingZero(sharedSecret));
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// The client's point has a 1-byte length. For fixed ECDH suites (13 and 14), the server's
        /// own key pair is taken from its certificate before the shared secret is computed.
        /// </summary>
        private void HandleEcdhClientKeyExchange(PacketBuffer input)
        {
            this.Log("ClientKeyExchange with client's Elliptic Curve Diffie-Hellman public key received");
            int pointLength = (int)((int)input.ReadByte() & 255);
            byte[] data = input.ReadExactBytes(pointLength);
            if (data.Length != 0)
            {
                this.handshakeContext.SecurityParameters.SetRemoteValueBytes(data);
            }
            else
            {
                if (this.handshakeContext.LocalCertificate == null)
                {
                    throw new CodedException(276, "Client has no certificate and didn't provide ECDH keys");
                }
                throw new CodedException(278, "Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time");
            }
            if (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange() == 14 || this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange() == 13)
            {
                DsaPublicKey key = (DsaPublicKey)KeyCodec.GetPublicKey(this.localCertificate);
                ((EcdhKeyExchange)this.handshakeContext.SecurityParameters).SetKeyPair(key);
            }
            byte[] sharedSecret = this.handshakeContext.SecurityParameters.GetSharedSecretBytes();
            this.GenerateMasterSecret(sharedSecret);
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// Logs a one-line summary of the negotiated parameters and frees the transcript. It then
        /// enters state 10, which releases writers waiting in WriteApplicationData, and reports
        /// success through NotifyReady(null).
        /// </summary>
        private void CompleteHandshake()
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
                case 772:
                    text += "TLS1.3";
                    break;
            }
            CipherStateFactory cipher = this.activeContext.ClientCipherState.cipherSuite;
            text = string.Concat(new object[]
            {
                text,
                " Cipher: ",
                cipher.GetCipherName(),
                " Cipher strength: ",
                cipher.GetKeyLength() * 8
            });
            if (!cipher.IsAead())
            {
                text = text + " Hash: " + cipher.GetMacHash();
                text = text + " Hash Strength: " + StringUtil2.ToHex(cipher.GetMacLength(), 4);
            }
            if (this.isTls13)
            {
                text = text + " Key exchange: " + TlsConstants.GroupIdToName(this.activeContext.SecurityParameters.ExactSizeBits);
            }
            else
            {
                text = text + " Key exchange: " + cipher.GetKeyExchangeName();
            }
            text = string.Concat(new object[]
            {
                text,
                " Key exchange strength: ",
                this.activeContext.GetRsaKeyBits()
            });
            if (this.isTls13)
            {
                string prefix = text;
                text = string.Concat(new string[]
                {
                    prefix,
                    " Local Signature scheme: ",
                    (this.activeContext.HashAlgorithmId == 0) ? "None" : TlsConstants.SignatureSchemeName(this.activeContext.HashAlgorithmId)
                });
                prefix = text;
                text = string.Concat(new string[]
                {
                    prefix,
                    " Remote Signature scheme: ",
                    (this.activeContext.SignatureAlgorithm == 0) ? "None" : TlsConstants.SignatureSchemeName(this.activeContext.SignatureAlgorithm)
                });
            }
            this.Log(text);
            this.handshakeMessages = null;
            this.state = 10;
            // Clearing IsResumed lets a later TLS 1.3 renegotiation send its own HelloRetryRequest
            // again.
            this.activeContext.IsResumed = false;
            this.NotifyReady(null);
        }

        /// <summary>
        /// Every out-of-order message gets the same handling: fatal unexpected_message (10), a log
        /// line, and a CodedException whose message is only the message name.
        /// </summary>
        private void UnexpectedMessage(string messageName)
        {
            this.SendAlert(2, 10);
            this.Log("Unexpected " + messageName + " message received from peer. Aborting.");
            throw new CodedException(276, messageName);
        }

        /// <summary>
        /// An SSL 2-format hello is sent only when SSL 3.0 is enabled and TLS 1.3 is not. Any other
        /// setting starts with a normal ClientHello.
        /// </summary>
        private void StartClientHandshake()
        {
            if (this.IsSsl3Enabled() && !this.IsTls13Enabled())
            {
                this.SendSsl2ClientHello();
                return;
            }
            this.SendClientHello();
        }

        /// <summary>
        /// Builds an SSL 2 ClientHello carrying SSL 3.0-or-later version and suites, 3 bytes each.
        /// The challenge is the last 16 bytes of the client random, whose first 16 bytes are
        /// zeroed. A server that right-aligns the challenge into 32 bytes therefore recovers the
        /// same random. The transcript starts with the message without its 2-byte header.
        /// </summary>
        private void SendSsl2ClientHello()
        {
            this.state = 0;
            this.partialHandshake = null;
            this.handshakeMessages = new PacketBuffer();
            this.handshakeContext = this.CreateContext();
            PacketBuffer message = new PacketBuffer();
            message.AppendUInt16(0);
            message.AppendByte(1);
            this.handshakeContext.ServerVersion = this.GetHighestVersion();
            message.AppendInt16(this.handshakeContext.ServerVersion);
            this.Log(this.DescribeEnabledVersions());
            int[] suites = CipherStateFactory.GetOfferedSuiteIds(this.cipherSuiteNames, (int)this.handshakeContext.ServerVersion, this.weakKeysAllowed, this.protocolVersionFlags);
            byte[] sessionId = this.handshakeContext.SessionId;
            if (sessionId == null)
            {
                sessionId = AuthenticatorSettings.EmptyBytes;
            }
            message.AppendUInt16(suites.Length * 3);
            message.AppendUInt16(sessionId.Length);
            message.AppendUInt16(16);
            for (int i = 0; i < suites.Length; i++)
            {
                message.AppendInt24(suites[i]);
            }
            this.Log(TlsConnection.DescribeCipherSuites(suites));
            message.WriteBytes(sessionId);
            for (int j = 0; j < 16; j++)
            {
                this.handshakeContext.ClientRandom[j] = 0;
            }
            message.WriteRange(this.handshakeContext.ClientRandom, 16, 16);
            // The header holds the length after the header, with the top bit set. For two suites
            // the message is 33 bytes, so 31 is written as 0x801F.
            int length = message.GetValidLength() - 2;
            length &= 32767;
            length |= 32768;
            message.WriteInt16(0, (long)length);
            this.handshakeMessages.WriteRange(message.GetBuffer(), 2, message.GetValidLength() - 2);
            this.WriteRaw(message);
            this.Log("ClientHello (SSL2) message sent");
        }

        /// <summary>
        /// Builds and sends a ClientHello and records the offered suites, which HandleServerHello
        /// later checks against. A new context and transcript are made unless this is the retry
        /// after a TLS 1.3 HelloRetryRequest. In that case the message_hash transcript and the
        /// chosen group must survive.
        /// </summary>
        private void SendClientHello()
        {
            this.state = 0;
            this.partialHandshake = null;
            if (this.handshakeMessages == null || !this.IsTls13Enabled() || (this.handshakeContext != null && !this.handshakeContext.IsResumed))
            {
                this.handshakeMessages = new PacketBuffer();
                this.handshakeContext = this.CreateContext();
            }
            PacketBuffer message = this.CreateHandshakeMessage(1);
            // The legacy version is 771 whenever TLS 1.2 or 1.3 is enabled. TLS 1.3 is offered
            // only through supported_versions.
            this.handshakeContext.ServerVersion = this.GetHighestVersion();
            if (!this.isTls13 && !this.handshakeContext.IsResumed)
            {
                this.handshakeContext.ProtocolVersion = this.handshakeContext.ServerVersion;
            }
            message.AppendInt16(this.handshakeContext.ServerVersion);
            message.WriteBytes(this.handshakeContext.ClientRandom);
            this.Log(this.DescribeEnabledVersions());
            if (this.handshakeContext.SessionId != null)
            {
                message.WriteByteValue(this.handshakeContext.SessionId.Length);
                message.WriteBytes(this.handshakeContext.SessionId);
            }
            else
            {
                message.WriteByteValue(0);
            }
            string suiteNames = this.cipherSuiteNames;
            int maxVersion;
            if (!this.IsTls13Enabled())
            {
                maxVersion = (int)this.handshakeContext.ServerVersion;
            }
            else
            {
                maxVersion = 772;
            }
            // With TLS 1.3 enabled, suites up to version 772 are offered even though the legacy
            // version field says 771.
            int[] suites = CipherStateFactory.GetOfferedSuiteIds(suiteNames, maxVersion, this.weakKeysAllowed, this.protocolVersionFlags);
            message.AppendUInt16(suites.Length * 2);
            this.offeredCipherSuites.Clear();
            for (int i = 0; i < suites.Length; i++)
            {
                message.AppendUInt16(suites[i]);
                this.offeredCipherSuites.Add(suites[i]);
            }
            this.Log(TlsConnection.DescribeCipherSuites(suites));
            // Exactly one compression method is offered: 0, no compression.
            message.WriteByteValue(1);
            message.WriteByteValue(0);
            PacketBuffer extensions = this.BuildClientHelloExtensions();
            message.AppendUInt16(extensions.GetValidLength());
            if (extensions.GetValidLength() > 0)
            {
                message.WriteBytes(extensions.ToArray());
            }
            if (this.debugTrace)
            {
                this.TraceBytes("ClientHello", message.ToArray());
            }
            this.SendHandshakeMessage(message);
            this.Log("ClientHello message sent");
        }

        /// <summary>
        /// Writes type, total length, an inner length of 1 or 2 bytes, then the value. Versions 772
        /// and 771 with lengthBytes 1 give 00 2B 00 05 04 03 04 03 03.
        /// </summary>
        private void WriteExtension(PacketBuffer buffer, int type, byte[] rawValue, int lengthBytes)
        {
            buffer.AppendUInt16(type);
            buffer.AppendUInt16(rawValue.Length + lengthBytes);
            if (lengthBytes == 1)
            {
                buffer.WriteByteValue(rawValue.Length);
            }
            else
            {
                buffer.AppendUInt16(rawValue.Length);
            }
            buffer.WriteBytes(rawValue);
        }

        /// <summary>
        /// Builds the ClientHello extension block in this order: the TLS 1.3 set
        /// (supported_versions, groups, key shares, cookie, PSK modes), server_name, signature
        /// algorithms (or, without TLS 1.3, EC groups and point formats), then ALPN. An empty
        /// result leaves a zero extension length.
        /// </summary>
        private PacketBuffer BuildClientHelloExtensions()
        {
            PacketBuffer extensions = new PacketBuffer();
            if (this.IsTls13Enabled())
            {
                PacketBuffer versions = new PacketBuffer();
                // offeredVersions and keyShareAgreements are rebuilt on every ClientHello, so a
                // retry replaces the first hello's key pairs.
                this.offeredVersions.Clear();
                versions.AppendUInt16(772);
                this.offeredVersions.Add(772);
                if (this.IsTls12Enabled())
                {
                    versions.AppendUInt16(771);
                    this.offeredVersions.Add(771);
                }
                if (this.IsTls11Enabled())
                {
                    versions.AppendUInt16(770);
                    this.offeredVersions.Add(770);
                }
                if (this.IsTls10Enabled())
                {
                    versions.AppendUInt16(769);
                    this.offeredVersions.Add(769);
                }
                if (this.IsSsl3Enabled())
                {
                    versions.AppendUInt16(768);
                    this.offeredVersions.Add(768);
                }
                this.WriteExtension(extensions, 43, versions.ToArray(), 1);
                PacketBuffer groupList = new PacketBuffer();
                PacketBuffer keyShares = new PacketBuffer();
                string[] groups = StringUtil2.Split(this.supportedNamedGroups, ",", true, false);
                this.keyShareAgreements.Clear();
                this.offeredGroupIds.Clear();
                bool shareSent = false;
                for (int i = 0; i < groups.Length; i++)
                {
                    string groupName = groups[i];
                    int groupId = TlsConstants.GroupNameToId(groupName);
                    this.offeredGroupIds.Add(groupId);
                    groupList.AppendUInt16(groupId);
                    bool sendShare = this.keyShareGroups.Contains(groupName);
                    // After a retry, only one share is sent, for the group the server asked for,
                    // even if keyShareGroups names others.
                    if (this.handshakeContext.IsResumed)
                    {
                        sendShare = !shareSent && (groupId == this.handshakeContext.KeyLength);
                    }
                    if (sendShare)
                    {
                        KeyAgreement agreement;
                        if (TlsConnection.IsEcNamedGroup(groupId))
                        {
                            agreement = KeyAgreement.CreateStandardAgreement();
                            EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
                            ecdh.SelectCurve(groupId, true);
                            ecdh.GetExactSizeBits();
                        }
                        else
                        {
                            agreement = KeyAgreement.CreateDirectAgreement();
                            agreement.ConfigureGroup(false, groupId, true);
                        }
                        this.keyShareAgreements.Add(agreement);
                        keyShares.AppendUInt16(groupId);
                        byte[] publicValue = agreement.GetPublicValuePadded();
                        keyShares.AppendUInt16(publicValue.Length);
                        keyShares.WriteBytes(publicValue);
                        this.TraceBytes("send keyshare pbk", publicValue);
                        if (this.handshakeContext.IsResumed)
                        {
                            shareSent = true;
                        }
                    }
                }
                this.WriteExtension(extensions, 10, groupList.ToArray(), 2);
                this.WriteExtension(extensions, 51, keyShares.ToArray(), 2);
                if (this.IsTls13Enabled() && this.handshakeContext.IsResumed && this.handshakeContext.ExportedBlock != null)
                {
                    this.WriteExtension(extensions, 44, this.handshakeContext.ExportedBlock, 2);
                }
                PacketBuffer pskModes = new PacketBuffer();
                pskModes.WriteByteValue(1);
                this.WriteExtension(extensions, 45, pskModes.ToArray(), 1);
            }
            // IsIpAddress returns true when the name does not parse as an IP address, so the
            // server_name extension is written for host names.
            if (TlsConnection.IsIpAddress(this.serverName))
            {
                byte[] hostBytes = StringUtil2.GetUtf8Bytes(this.serverName);
                extensions.AppendUInt16(0);
                extensions.AppendUInt16(hostBytes.Length + 1 + 2 + 2);
                extensions.AppendUInt16(hostBytes.Length + 1 + 2);
                extensions.WriteByteValue(0);
                extensions.AppendUInt16(hostBytes.Length);
                extensions.WriteBytes(hostBytes);
            }
            if (this.IsTls13Enabled())
            {
                PacketBuffer schemes = new PacketBuffer();
                string[] schemeNames = StringUtil2.Split(this.signatureAlgorithmsTls13, ",", true, false);
                for (int j = 0; j < schemeNames.Length; j++)
                {
                    schemes.AppendUInt16(TlsConstants.SignatureSchemeToId(schemeNames[j]));
                }
                this.WriteExtension(extensions, 13, schemes.ToArray(), 2);
            }
            else
            {
                if (CipherStateFactory.AnyEcSuite(this.offeredCipherSuites))
                {
                    PacketBuffer curves = new PacketBuffer();
                    string[] groupNames = StringUtil2.Split(this.namedGroups, ",", true, false);
                    for (int k = 0; k < groupNames.Length; k++)
                    {
                        string groupName = groupNames[k];
                        int value = TlsConstants.GroupNameToId(groupName);
                        curves.AppendUInt16(value);
                    }
                    this.WriteExtension(extensions, 10, curves.ToArray(), 2);
                    curves.Reset();
                    // ClientCertificateTypes has one element, 0, written as extension 11, the EC
                    // point-formats list.
                    for (int l = 0; l < TlsConnection.ClientCertificateTypes.Length; l++)
                    {
                        curves.WriteByteValue(TlsConnection.ClientCertificateTypes[l]);
                    }
                    this.WriteExtension(extensions, 11, curves.ToArray(), 1);
                }
                if (this.IsTls12Enabled() && !StringUtil2.IsNullOrEmpty(this.signatureAlgorithmsTls12))
                {
                    byte[] algorithms = TlsConnection.ParseSignatureAlgorithms(this.signatureAlgorithmsTls12);
                    if (algorithms.Length != 0)
                    {
                        extensions.AppendUInt16(13);
                        extensions.AppendUInt16(algorithms.Length + 2);
                        extensions.AppendUInt16(algorithms.Length);
                        extensions.WriteBytes(algorithms);
                    }
                }
            }
            if (!StringUtil2.IsNullOrEmpty(this.applicationProtocols))
            {
                string[] protocols = StringUtil2.SplitNonEmpty(this.applicationProtocols, ",");
                if (protocols.Length != 0)
                {
                    PacketBuffer protocolList = new PacketBuffer();
                    for (int m = 0; m < protocols.Length; m++)
                    {
                        // Names longer than 255 characters are skipped, because their length must
                        // fit in one byte.
                        if (protocols[m].Length <= 255)
                        {
                            protocolList.AppendByte((byte)(protocols[m].Length & 255));
                            protocolList.WriteBytes(StringUtil2.GetLatin1Bytes(protocols[m]));
                        }
                    }
                    byte[] protocolBytes = protocolList.ToArray();
                    extensions.AppendUInt16(16);
                    extensions.AppendUInt16(protocolBytes.Length + 2);
                    extensions.AppendUInt16(protocolBytes.Length);
                    extensions.WriteBytes(protocolBytes);
                }
            }
            return extensions;
        }

        /// <summary>
        /// Builds ServerHello from the context. TLS 1.3 writes legacy version 771 and adds
        /// key_share (group and public value) and supported_versions. Older versions add the
        /// point-formats extension for EC suites. The extension block is omitted entirely when
        /// empty.
        /// </summary>
        private void SendServerHello(TlsContext context)
        {
            bool tls13 = TlsContext.IsTls13Version((int)context.ProtocolVersion);
            PacketBuffer message = this.CreateHandshakeMessage(2);
            if (tls13)
            {
                message.AppendUInt16(771);
            }
            else
            {
                message.AppendInt16(context.ProtocolVersion);
            }
            message.WriteBytes(context.ServerRandom);
            message.WriteByteValue(context.SessionId.Length);
            message.WriteBytes(context.SessionId);
            int cipherSuite = context.ClientCipherState.cipherSuite.GetId();
            message.AppendUInt16(cipherSuite);
            PacketBuffer extensions = new PacketBuffer();
            if (this.isTls13)
            {
                message.WriteByteValue(context.ClientCipherState.GetCompression());
                extensions.AppendUInt16(51);
                PacketBuffer keyShare = new PacketBuffer();
                keyShare.AppendUInt16((int)context.SecurityParameters.GetExactSizeBits());
                byte[] publicValue = context.SecurityParameters.GetPublicValuePadded();
                keyShare.AppendUInt16(publicValue.Length);
                keyShare.WriteBytes(publicValue);
                extensions.AppendUInt16(keyShare.GetValidLength());
                extensions.WriteBytes(keyShare.ToArray());
                keyShare.Reset();
                keyShare.AppendInt16(context.ProtocolVersion);
                extensions.AppendUInt16(43);
                extensions.AppendUInt16(keyShare.GetValidLength());
                extensions.WriteBytes(keyShare.ToArray());
            }
            else
            {
                message.WriteByteValue(context.ClientCipherState.GetCompression());
                if (CipherStateFactory.IsEcSuite(cipherSuite))
                {
                    PacketBuffer formats = new PacketBuffer();
                    for (int i = 0; i < TlsConnection.ClientCertificateTypes.Length; i++)
                    {
                        formats.WriteByteValue(TlsConnection.ClientCertificateTypes[i]);
                    }
                    this.WriteExtension(extensions, 11, formats.ToArray(), 1);
                }
            }
            int extensionsLength = extensions.GetValidLength();
            if (extensionsLength > 0)
            {
                message.AppendUInt16(extensionsLength);
                message.WriteBytes(extensions.ToArray());
            }
            this.SendHandshakeMessage(message);
            if (this.debugTrace)
            {
                this.TraceBytes("ServerHello", message.ToArray());
            }
            this.Log("ServerHello message sent");
        }

        private void SendServerHelloDone()
        {
            PacketBuffer message = this.CreateHandshakeMessage(14);
            this.SendHandshakeMessage(message);
            this.Log("ServerHelloDone message sent");
        }

        /// <summary>
        /// Asks the client for a certificate of type 1 or 2, plus TLS 1.2 signature pairs, plus the
        /// distinguished names the validator's GetCertificates returns. The names list stops before
        /// it would pass 16384 bytes, and its total is written into the reserved 2-byte field.
        /// </summary>
        private void SendCertificateRequest()
        {
            PacketBuffer message = this.CreateHandshakeMessage(13);
            message.WriteByteValue(2);
            message.WriteByteValue(1);
            message.WriteByteValue(2);
            if (this.handshakeContext.IsTls12())
            {
                byte[] algorithms = TlsConnection.ParseSignatureAlgorithms("sha256-rsa,sha1-dsa");
                message.AppendUInt16(algorithms.Length);
                message.WriteBytes(algorithms);
            }
            CertificateChainValidator validator = new CertificateChainValidator();
            ObjectList authorities = validator.GetCertificates();
            int lengthOffset = message.GetReadOffset();
            message.AppendUInt16(0);
            int total = 0;
            for (int i = 0; i < authorities.Size(); i++)
            {
                byte[] authority = (byte[])authorities.Get(i);
                if (message.GetReadOffset() + authority.Length + 2 > 16384)
                {
                    this.Log("CA certificates list exceeds 16K. The list will be truncated.");
                    break;
                }
                message.AppendUInt16(authority.Length);
                message.WriteBytes(authority);
                total += authority.Length + 2;
            }
            message.WriteInt16(lengthOffset, (long)total);
            this.SendHandshakeMessage(message);
            this.state = 3;
            this.Log("CertificateRequest message sent");
        }

        /// <summary>
        /// The ChangeCipherSpec record is sent under the old write keys, and only afterwards does
        /// the write side switch to handshakeContext.ServerCipherState. At this point a client
        /// keeps the session for resuming with the same serverName, and a server adds it to its
        /// store.
        /// </summary>
        private void SendChangeCipherSpec()
        {
            PacketBuffer message = new PacketBuffer();
            message.WriteByteValue(1);
            this.SendRecord(20, this.handshakeContext.ProtocolVersion, message);
            if (this.clientMode)
            {
                this.resumableSession = this.handshakeContext.CreateSessionKeys();
                this.resumableSession.SetAlias(this.serverName);
            }
            else
            {
                this.StoreSession(this.handshakeContext.CreateSessionKeys());
            }
            // A server always makes the handshake context active here. A client only does so on
            // its first handshake; during renegotiation it switches just the write state.
            if (!this.clientMode || this.activeContext == null)
            {
                this.activeContext = this.handshakeContext;
            }
            this.activeContext.ServerCipherState = this.handshakeContext.ServerCipherState;
            this.activeContext.ServerCipherState.Activate();
            this.Log("ChangeCipherSpec message sent. Switching write context");
        }

        /// <summary>
        /// Sends this side's Finished, computed with this side's label over the transcript so far.
        /// </summary>
        private void SendFinished(TlsContext context)
        {
            byte[] label = context.SenderLabelFor(true);
            PacketBuffer message = this.CreateHandshakeMessage(20);
            message.WriteBytes(this.ComputeFinishedVerifyData(context, label, true));
            this.SendHandshakeMessage(message);
            this.Log("Finished message sent");
        }

        /// <summary>
        /// Moves the parked TLS 1.3 application keys from DeriveTls13TrafficKeys into the cipher
        /// states. Re-setting the suite ids first resets each state for the new keys. Both
        /// directions become active at once.
        /// </summary>
        private void ActivateTls13TrafficKeys(TlsContext context)
        {
            context.ClientCipherState.SetSuiteId(context.ClientCipherState.cipherSuite.GetId());
            context.ServerCipherState.SetSuiteId(context.ServerCipherState.cipherSuite.GetId());
            context.ApplyClientKeys(context.ClientWriteIv, context.ServerWriteIv);
            context.ApplyServerKeys(context.PreMasterSecret, context.MasterSecret);
            context.SetIvs(context.ServerWriteIv, context.MasterSecret);
            context.ClientCipherState.Activate();
            context.ServerCipherState.Activate();
        }

        /// <summary>
        /// Uses the handshake context's version while one exists, and activeContext's otherwise.
        /// Calling this before either exists throws NullReferenceException.
        /// </summary>
        private void SendAlert(int level, int description)
        {
            PacketBuffer message = new PacketBuffer(2);
            message.WriteByteValue(level);
            message.WriteByteValue(description);
            short version;
            if (this.handshakeContext != null)
            {
                version = this.handshakeContext.ProtocolVersion;
            }
            else
            {
                version = this.activeContext.ProtocolVersion;
            }
            this.SendRecord(21, version, message);
        }

        private byte[] GetHandshakeMessages()
        {
            return this.handshakeMessages.ToArray();
        }

        /// <summary>
        /// In TLS 1.3 the request context from the CertificateRequest is echoed, or a zero length
        /// when there was none. A null certificate sends an empty list. If the chain cannot be
        /// read, only the leaf is sent after a status report. In a chain of two or more, the last
        /// entry is left out.
        /// </summary>
        private void SendCertificate()
        {
            PacketBuffer message = this.CreateHandshakeMessage(11);
            if (this.isTls13)
            {
                message.WriteByteValue((this.handshakeContext.ExporterSecret == null) ? 0 : this.handshakeContext.ExporterSecret.Length);
                if (this.handshakeContext.ExporterSecret != null)
                {
                    message.WriteBytes(this.handshakeContext.ExporterSecret);
                }
            }
            if (this.localCertificate == null)
            {
                message.AppendInt24(0);
                if (this.handshakeContext.UseClientKeys && this.handshakeContext.IsExtendedMasterSecret)
                {
                    this.Log("Client certificate is not specified.");
                }
            }
            else
            {
                PacketBuffer chainBuffer = new PacketBuffer();
                CertificateHolder[] chain = null;
                try
                {
                    chain = this.localCertificate.GetChain();
                }
                catch (CodedException)
                {
                    this.ReportStatus(279, "Could not get certificate chain for our certificate");
                    chain = new CertificateHolder[]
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
                    byte[] certificateBytes = chain[i].GetRawCertBytes();
                    if (certificateBytes != null && certificateBytes.Length != 0)
                    {
                        chainBuffer.AppendInt24(certificateBytes.Length);
                        chainBuffer.WriteBytes(certificateBytes);
                        if (this.isTls13)
                        {
                            int extensionsLength = 0;
                            chainBuffer.AppendUInt16(extensionsLength);
                        }
                    }
                }
                message.AppendInt24(chainBuffer.GetValidLength());
                message.WriteRange(chainBuffer.GetBuffer(), 0, chainBuffer.GetValidLength());
            }
            this.SendHandshakeMessage(message);
            this.Log("Certificate sent to peer");
        }

        /// <summary>
        /// Only RSA export (2) with a large RSA key, the DHE kinds 5 to 10 and the ECDHE kinds 11,
        /// 12 and 15 send this message. Other kinds send nothing.
        /// </summary>
        private void SendServerKeyExchange()
        {
            switch (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange())
            {
                case 2:
                    if (this.handshakeContext.IsLargeRsaKey())
                    {
                        this.SendRsaServerKeyExchange();
                    }
                    return;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    this.SendDhServerKeyExchange();
                    return;
                case 11:
                case 12:
                case 15:
                    this.SendEcdhServerKeyExchange();
                    return;
            }
        }

        /// <summary>
        /// Sends cached ephemeral RSA parameters signed by the server key, and keeps them to
        /// decrypt the client's pre-master secret.
        /// </summary>
        private void SendRsaServerKeyExchange()
        {
            System.Security.Cryptography.RSAParameters parameters = TlsContext.GetCachedRsaParameters();
            byte[] modulus = TlsContext.StripLeadingZero(parameters.Modulus);
            byte[] exponent = TlsContext.StripLeadingZero(parameters.Exponent);
            this.handshakeContext.SetPrivateRsaParameters(parameters);
            PacketBuffer paramsBuffer = new PacketBuffer(modulus.Length + exponent.Length + 4);
            paramsBuffer.AppendUInt16(modulus.Length);
            paramsBuffer.WriteBytes(modulus);
            paramsBuffer.AppendUInt16(exponent.Length);
            paramsBuffer.WriteBytes(exponent);
            byte[] serverParams = paramsBuffer.ToArray();
            PacketBuffer message = this.CreateHandshakeMessage(12);
            message.WriteBytes(serverParams);
            bool isRsa = this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated();
            string algorithm = isRsa ? "MD5SHA1" : "SHA1";
            if (this.handshakeContext.IsTls12())
            {
                string hashName = "sha1";
                if (isRsa && this.handshakeContext.CipherSuite == 1)
                {
                    hashName = "sha256";
                    algorithm = "SHA256";
                }
                if (isRsa && this.handshakeContext.CipherSuite == 2)
                {
                    hashName = "sha384";
                    algorithm = "SHA384";
                }
                message.WriteBytes(TlsConnection.ParseSignatureAlgorithms(hashName + (isRsa ? "-rsa" : "-dsa")));
            }
            byte[] signature = this.SignKeyExchange(serverParams, algorithm);
            message.AppendUInt16(signature.Length);
            message.WriteBytes(signature);
            this.SendHandshakeMessage(message);
            this.Log("ServerKeyExchange message with ephemeral RSA keys sent");
        }

        /// <summary>
        /// Creates a fresh DH group of dhKeySize for this handshake. Prime and public value lose
        /// any leading zero byte. Anonymous suites send no signature. The agreement is kept for
        /// HandleDhClientKeyExchange.
        /// </summary>
        private void SendDhServerKeyExchange()
        {
            KeyAgreement agreement = KeyAgreement.CreateSwappedAgreement();
            agreement.ConfigureGroup(this.handshakeContext.ClientCipherState.cipherSuite.IsExportCipher(), this.dhKeySize, false);
            byte[] prime = TlsContext.StripLeadingZero(agreement.GetModulusBytes());
            byte[] generator = agreement.GetGeneratorBytes();
            byte[] publicValue = TlsContext.StripLeadingZero(agreement.ExportPublicValue());
            PacketBuffer paramsBuffer = new PacketBuffer(prime.Length + generator.Length + publicValue.Length + 6);
            paramsBuffer.AppendUInt16(prime.Length);
            paramsBuffer.WriteBytes(prime);
            paramsBuffer.AppendUInt16(generator.Length);
            paramsBuffer.WriteBytes(generator);
            paramsBuffer.AppendUInt16(publicValue.Length);
            paramsBuffer.WriteBytes(publicValue);
            byte[] serverParams = paramsBuffer.ToArray();
            PacketBuffer message = this.CreateHandshakeMessage(12);
            message.WriteBytes(serverParams);
            if (!this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
            {
                bool isRsa = this.handshakeContext.ClientCipherState.cipherSuite.IsRsaAuthenticated();
                string algorithm = isRsa ? "MD5SHA1" : "SHA1";
                if (this.handshakeContext.IsTls12())
                {
                    string hashName = "sha1";
                    if (isRsa && this.handshakeContext.CipherSuite == 1)
                    {
                        hashName = "sha256";
                        algorithm = "SHA256";
                    }
                    if (isRsa && this.handshakeContext.CipherSuite == 2)
                    {
                        hashName = "sha384";
                        algorithm = "SHA384";
                    }
                    message.WriteBytes(TlsConnection.ParseSignatureAlgorithms(hashName + (isRsa ? "-rsa" : "-dsa")));
                }
                byte[] signature = this.SignKeyExchange(serverParams, algorithm);
                message.AppendUInt16(signature.Length);
                message.WriteBytes(signature);
            }
            this.handshakeContext.SecurityParameters = agreement;
            this.SendHandshakeMessage(message);
            this.Log("ServerKeyExchange message with Diffie-Hellman keys sent");
        }

        /// <summary>
        /// Uses the EcdhKeyExchange set up in HandleClientHello. It writes curve type 3, the curve,
        /// and the point with a 1-byte length. In TLS 1.2, the hash byte follows
        /// handshakeContext.CipherSuite (4, 5 or 2) and the signature byte is 3 for key exchange
        /// 11, 1 otherwise.
        /// </summary>
        private void SendEcdhServerKeyExchange()
        {
            EcdhKeyExchange ecdh = (EcdhKeyExchange)this.handshakeContext.SecurityParameters;
            ecdh.GetExactSizeBits();
            byte[] publicValue = ecdh.ExportPublicValue();
            PacketBuffer paramsBuffer = new PacketBuffer();
            paramsBuffer.WriteByteValue(3);
            paramsBuffer.AppendUInt16(ecdh.GetGeneratorBytes());
            paramsBuffer.WriteByteValue(publicValue.Length);
            paramsBuffer.WriteBytes(publicValue);
            byte[] serverParams = paramsBuffer.ToArray();
            PacketBuffer message = this.CreateHandshakeMessage(12);
            message.WriteBytes(serverParams);
            if (!this.handshakeContext.ClientCipherState.cipherSuite.IsAnonymous())
            {
                string algorithm = "MD5SHA1";
                if (this.handshakeContext.IsTls12())
                {
                    int hash;
                    if (this.handshakeContext.CipherSuite == 1)
                    {
                        hash = 4;
                        algorithm = "sha256";
                    }
                    else if (this.handshakeContext.CipherSuite == 2)
                    {
                        hash = 5;
                        algorithm = "sha384";
                    }
                    else
                    {
                        hash = 2;
                        algorithm = "sha1";
                    }
                    int signatureType;
                    if (this.handshakeContext.ClientCipherState.cipherSuite.GetKeyExchange() == 11)
                    {
                        signatureType = 3;
                    }
                    else
                    {
                        signatureType = 1;
                    }
                    message.WriteByteValue(hash);
                    message.WriteByteValue(signatureType);
                }
                byte[] signature = this.SignKeyExchange(serverParams, algorithm);
                message.AppendUInt16(signature.Length);
                message.WriteBytes(signature);
            }
            this.SendHandshakeMessage(message);
            this.Log("ServerKeyExchange message with Elliptic Curve Diffie-Hellman keys sent");
        }

        /// <summary>
        /// Sends the kind of key exchange the suite needs, then derives record keys from the master
        /// secret it produced. That is why ChangeCipherSpec may follow at once.
        /// </summary>
        private void SendClientKeyExchange()
        {
            int keyExchange = this.handshakeContext.ServerCipherState.cipherSuite.GetKeyExchange();
            if (keyExchange == 1 || keyExchange == 2)
            {
                this.SendRsaClientKeyExchange();
            }
            else if (keyExchange >= 11 && keyExchange <= 15)
            {
                this.SendEcdhClientKeyExchange();
            }
            else
            {
                this.SendDhClientKeyExchange();
            }
            this.DeriveKeys(this.handshakeContext);
        }

        /// <summary>
        /// The 48-byte pre-master secret starts with the version offered in ClientHello, which the
        /// server checks after decrypting. The plaintext is zeroed once it has been encrypted.
        /// </summary>
        private void SendRsaClientKeyExchange()
        {
            byte[] preMasterSecret = CryptographyHelper.GenerateRandomBytes(48);
            preMasterSecret[0] = (byte)(this.handshakeContext.ServerVersion >> 8);
            preMasterSecret[1] = (byte)(this.handshakeContext.ServerVersion & 255);
            this.GenerateMasterSecret(preMasterSecret);
            PacketBuffer message = this.CreateHandshakeMessage(16);
            this.handshakeContext.EncryptPublicKey(preMasterSecret, message);
            this.SendHandshakeMessage(message);
            this.Log("ClientKeyExchange message with encrypted pre-master-secret sent");
            this.ClearBytes(preMasterSecret);
        }

        private void SendEcdhClientKeyExchange()
        {
            this.handshakeContext.SecurityParameters.RegenerateKeyPair();
            byte[] publicValue = this.handshakeContext.SecurityParameters.ExportPublicValue();
            int publicLength = publicValue.Length;
            PacketBuffer message = this.CreateHandshakeMessage(16);
            message.WriteByteValue(publicLength);
            message.WriteBytes(publicValue);
            this.SendHandshakeMessage(message);
            this.Log("ClientKeyExchange message with Elliptic Curve Diffie-Hellman public key sent");
            byte[] sharedSecret = this.handshakeContext.SecurityParameters.GetSharedSecretBytes();
            this.GenerateMasterSecret(sharedSecret);
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// When the padded public value has an odd length, its first byte is dropped. A 257-byte
        /// value goes out as 256 bytes. The shared secret then loses its leading zero byte before
        /// becoming the pre-master secret.
        /// </summary>
        private void SendDhClientKeyExchange()
        {
            this.handshakeContext.SecurityParameters.RegenerateKeyPair();
            byte[] publicValue = this.handshakeContext.SecurityParameters.GetPublicValuePadded();
            PacketBuffer message = this.CreateHandshakeMessage(16);
            if ((publicValue.Length & 1) != 0)
            {
                message.AppendUInt16(publicValue.Length - 1);
                message.WriteRange(publicValue, 1, publicValue.Length - 1);
            }
            else
            {
                message.AppendUInt16(publicValue.Length);
                message.WriteBytes(publicValue);
            }
            this.SendHandshakeMessage(message);
            this.Log("ClientKeyExchange message with Diffie-Hellman public key sent");
            byte[] sharedSecret = this.handshakeContext.SecurityParameters.GetSharedSecretBytes();
            this.GenerateMasterSecret(TlsContext.StripLeadingZero(sharedSecret));
            this.ClearBytes(sharedSecret);
        }

        /// <summary>
        /// Signs the transcript so far with the local key. TLS 1.3 signs CertificateVerifyHash and
        /// writes the scheme chosen earlier, and TLS 1.2 writes the hash and signature pair. With
        /// no local certificate, the message is not sent.
        /// </summary>
        private void SendCertificateVerify()
        {
            if (this.localCertificate == null)
            {
                return;
            }
            PacketBuffer message = this.CreateHandshakeMessage(15);
            byte[] messages = this.GetHandshakeMessages();
            this.TraceBytes("Calc certificate verify, hsMessages:", messages);
            byte[] toVerify = null;
            if (this.handshakeContext.IsSsl30())
            {
                toVerify = this.Ssl3FinishedHash(null, this.handshakeContext.SessionHash, messages);
            }
            else if (this.handshakeContext.IsTls13())
            {
                toVerify = this.handshakeContext.CertificateVerifyHash(messages, true);
            }
            else
            {
                toVerify = ((this.handshakeContext.PeerCertificate.GetKeyType() == 1) ? this.handshakeContext.DigestPrf(messages) : CryptographyHelper.CreateTlsHashAlgorithm("SHA1").ComputeHash(messages));
            }
            this.TraceBytes("Calc certificate verify, toVerify:", toVerify);
            byte[] signature = this.handshakeContext.SignHash(toVerify);
            this.TraceBytes("Calc certificate verify, signature:", signature);
            if (this.handshakeContext.IsTls12())
            {
                bool isRsa = this.handshakeContext.PeerCertificate.GetKeyType() == 1;
                string hashName = "sha1";
                if (isRsa && this.handshakeContext.CipherSuite == 1)
                {
                    hashName = "sha256";
                }
                if (isRsa && this.handshakeContext.CipherSuite == 2)
                {
                    hashName = "sha384";
                }
                message.WriteBytes(TlsConnection.ParseSignatureAlgorithms(hashName + (isRsa ? "-rsa" : "-dsa")));
            }
            else if (this.handshakeContext.IsTls13())
            {
                message.AppendUInt16(this.handshakeContext.HashAlgorithmId);
            }
            message.AppendUInt16(signature.Length);
            message.WriteBytes(signature);
            this.SendHandshakeMessage(message);
        }

        /// <summary>
        /// Computes Finished verify data over the current transcript. SSL 3.0 uses the nested MD5
        /// and SHA1 construction. TLS 1.3 uses HMAC under the finished key of the side chosen by
        /// client. Other versions use the PRF of the master secret, label and transcript digest,
        /// trimmed to the suite's verify-data length.
        /// </summary>
        private byte[] ComputeFinishedVerifyData(TlsContext context, byte[] extra, bool client)
        {
            byte[] masterSecret = context.SessionHash;
            byte[] messages = this.GetHandshakeMessages();
            this.TraceBytes("masterSecret", masterSecret);
            this.TraceBytes("data for hsMessages", messages);
            if (context.IsSsl30())
            {
                return this.Ssl3FinishedHash(extra, masterSecret, messages);
            }
            if (context.IsTls13())
            {
                byte[] hash = context.DigestPrf(messages);
                this.TraceBytes("hash", hash);
                CipherStateFactory cipher = context.GetCipherState(client);
                this.TraceBytes("cipher hmac base key", cipher.GetMacKey());
                return cipher.ComputeMac(hash);
            }
            byte[] digest = context.DigestPrf(messages);
            CipherStateFactory suite = context.ServerCipherState.cipherSuite;
            if (suite == null)
            {
                suite = context.ClientCipherState.cipherSuite;
            }
            int verifyLength = suite.GetVerifyDataLength();
            return context.PrfWithSeed(masterSecret, extra, digest, verifyLength);
        }

        /// <summary>
        /// Returns 36 bytes, the 16-byte MD5 and 20-byte SHA1 results. Each is an outer hash of the
        /// master secret and pad2 over an inner hash of transcript, optional sender label, master
        /// secret and pad1.
        /// </summary>
        private byte[] Ssl3FinishedHash(byte[] extra, byte[] masterSecret, byte[] data)
        {
            HashAlgorithmBase md5 = HashAlgorithmBase.Create("MD5");
            HashAlgorithmBase sha1 = HashAlgorithmBase.Create("SHA1");
            PacketBuffer inner = new PacketBuffer();
            inner.WriteBytes(data);
            if (extra != null)
            {
                inner.WriteBytes(extra);
            }
            inner.WriteBytes(masterSecret);
            byte[] md5Hash = TlsConnection.Ssl3OuterHash(md5, masterSecret, CipherStateFactory.Ssl3Pad2Md5, this.Ssl3InnerHash(md5, inner.ToArray(), CipherStateFactory.Ssl3Pad1Md5));
            byte[] sha1Hash = TlsConnection.Ssl3OuterHash(sha1, masterSecret, CipherStateFactory.Ssl3Pad2Sha1, this.Ssl3InnerHash(sha1, inner.ToArray(), CipherStateFactory.Ssl3Pad1Sha1));
            return TlsConstants.ConcatBytes(md5Hash, sha1Hash);
        }

        /// <summary>
        /// The result, stored in SessionHash, is always 48 bytes. TLS uses the labelled PRF and SSL
        /// 3.0 the unlabelled one.
        /// </summary>
        private void GenerateMasterSecret(byte[] preMasterSecret)
        {
            this.TraceBytes("pre-master-secret", preMasterSecret);
            if (this.handshakeContext.IsTls10OrLater())
            {
                this.handshakeContext.SessionHash = this.ComputeTlsMasterSecret(preMasterSecret);
            }
            else
            {
                this.handshakeContext.SessionHash = this.ComputeSsl3MasterSecret(preMasterSecret);
            }
            this.TraceBytes("master-secret", this.handshakeContext.SessionHash);
            this.Log("Master Secret Key generated");
        }

        private byte[] ComputeTlsMasterSecret(byte[] preMasterSecret)
        {
            byte[] label = TlsConstants.MasterSecretLabel;
            byte[] clientRandom = this.handshakeContext.ClientRandom;
            this.TraceBytes("client-random", clientRandom);
            byte[] serverRandom = this.handshakeContext.ServerRandom;
            this.TraceBytes("server-random", serverRandom);
            byte[] seed = TlsConstants.ConcatBytesThree(label, clientRandom, serverRandom);
            // The seed is the label followed by the client random and then the server random. Key
            // expansion in DeriveKeys uses the reverse order.
            return this.handshakeContext.PrfForVersion(preMasterSecret, seed, 48);
        }

        private byte[] ComputeSsl3MasterSecret(byte[] preMasterSecret)
        {
            byte[] clientRandom = this.handshakeContext.ClientRandom;
            this.TraceBytes("client-random", clientRandom);
            byte[] serverRandom = this.handshakeContext.ServerRandom;
            this.TraceBytes("server-random", serverRandom);
            byte[] seed = TlsConstants.ConcatBytes(clientRandom, serverRandom);
            return this.handshakeContext.PrfForVersion(preMasterSecret, seed, 48);
        }

        private byte[] Ssl3InnerHash(HashAlgorithmBase digest, byte[] data, byte[] label)
        {
            digest.Initialize();
            digest.Transform(data, 0, data.Length, data, 0);
            digest.Process(label, 0, label.Length);
            return CryptographyHelper.GetHashDigestBytes(digest);
        }

        private static byte[] Ssl3OuterHash(HashAlgorithmBase digest, byte[] data, byte[] label, byte[] innerHash)
        {
            digest.Initialize();
            digest.Transform(data, 0, data.Length, data, 0);
            digest.Transform(label, 0, label.Length, label, 0);
            digest.Process(innerHash, 0, innerHash.Length);
            return CryptographyHelper.GetHashDigestBytes(digest);
        }

        /// <summary>
        /// Starts a context at TLS 1.0 with this role's key flag and the local certificate. It
        /// carries over id, peer certificate and master secret from an active connection, or from a
        /// saved session that is fresh, enabled and stored under the current serverName. Only this
        /// side's random is filled: a 4-byte value from ArrayUtil.y() divided by 1000, then 28
        /// random bytes, 32 in all.
        /// </summary>
        private TlsContext CreateContext()
        {
            TlsContext context = new TlsContext();
            context.ClientCipherState.SetIntegrityChecks(this.integrityChecks);
            context.ServerCipherState.SetIntegrityChecks(this.integrityChecks);
            context.UseClientKeys = this.clientMode;
            context.ProtocolVersion = 769;
            context.PeerCertificate = this.localCertificate;
            if (this.activeContext != null)
            {
                context.SessionId = this.activeContext.SessionId;
                context.LocalCertificate = this.activeContext.LocalCertificate;
                context.SessionHash = this.activeContext.SessionHash;
            }
            if (this.resumableSession != null && this.resumableSession.IsFresh() && this.sessionResumptionEnabled && this.resumableSession.HasAlias(this.serverName))
            {
                context.SessionId = this.resumableSession.GetEncoded();
                context.SessionHash = this.resumableSession.GetDigest();
            }
            PacketBuffer random = new PacketBuffer();
            random.AppendUInt32((long)(ArrayUtil.y() / 1000));
            random.WriteBytes(CryptographyHelper.GenerateRandomBytes(28));
            if (this.clientMode)
            {
                context.ClientRandom = random.ToArray();
            }
            else
            {
                context.ServerRandom = random.ToArray();
            }
            return context;
        }

        /// <summary>
        /// Expands the master secret with the server random before the client random into record
        /// keys. AEAD suites need keys and 4-byte salts: 2 × (16 + 4) = 40 bytes for a 16-byte key.
        /// Other suites take MAC keys, write keys and IVs in that order from a 256-byte block.
        /// Export suites then rework the keys and IVs with the randoms in client-first order.
        /// </summary>
        private void DeriveKeys(TlsContext context)
        {
            byte[] masterSecret = context.SessionHash;
            CipherStateFactory cipher = context.ClientCipherState.cipherSuite;
            byte[] label = context.IsSsl30() ? AuthenticatorSettings.EmptyBytes : TlsConstants.KeyExpansionLabel;
            byte[] seed = TlsConstants.ConcatBytes(context.ServerRandom, context.ClientRandom);
            if (cipher.IsAead())
            {
                byte[] aeadKeyBlock = context.PrfWithSeed(masterSecret, label, seed, 2 * (cipher.GetKeyLength() + 4));
                this.TraceBytes("Key Block", aeadKeyBlock);
                PacketBuffer aeadBlock = new PacketBuffer(aeadKeyBlock);
                byte[] clientKey = aeadBlock.ReadExactBytes(cipher.GetKeyLength());
                byte[] serverKey = aeadBlock.ReadExactBytes(cipher.GetKeyLength());
                byte[] clientSalt = aeadBlock.ReadExactBytes(4);
                byte[] serverSalt = aeadBlock.ReadExactBytes(4);
                context.ApplyClientKeys(clientKey, AuthenticatorSettings.EmptyBytes);
                context.ApplyServerKeys(serverKey, AuthenticatorSettings.EmptyBytes);
                context.SetIvs(clientSalt, serverSalt);
                return;
            }
            byte[] keyBlock = context.PrfWithSeed(masterSecret, label, seed, 256);
            this.TraceBytes("Key Block", keyBlock);
            PacketBuffer block = new PacketBuffer(keyBlock);
            byte[] clientMacKey = block.ReadExactBytes(cipher.GetMacLength());
            this.TraceBytes("Client MAC Key", clientMacKey);
            byte[] serverMacKey = block.ReadExactBytes(cipher.GetMacLength());
            this.TraceBytes("Server MAC Key", serverMacKey);
            byte[] clientEncryptionKey = block.ReadExactBytes(cipher.GetKeyLength());
            byte[] serverEncryptionKey = block.ReadExactBytes(cipher.GetKeyLength());
            if (cipher.IsExportCipher())
            {
                seed = TlsConstants.ConcatBytes(context.ClientRandom, context.ServerRandom);
                clientEncryptionKey = context.PrfWithSeed(clientEncryptionKey, TlsConstants.ClientWriteKeyLabel, seed, cipher.GetKeyLength());
                serverEncryptionKey = context.PrfWithSeed(serverEncryptionKey, TlsConstants.ServerWriteKeyLabel, seed, cipher.GetKeyLength());
                block = new PacketBuffer(context.PrfWithSeed(AuthenticatorSettings.EmptyBytes, TlsConstants.IvBlockLabel, seed, 2 * cipher.GetIvLength()));
            }
            byte[] clientIv = block.ReadExactBytes(cipher.GetIvLength());
            byte[] serverIv = block.ReadExactBytes(cipher.GetIvLength());
            this.TraceBytes("Client Encryption Key", clientEncryptionKey);
            this.TraceBytes("Server Encryption Key", serverEncryptionKey);
            this.TraceBytes("Client IV", clientIv);
            this.TraceBytes("server IV", serverIv);
            context.SetMacKeys(clientMacKey, serverMacKey);
            context.ApplyClientKeys(clientEncryptionKey, clientIv);
            context.ApplyServerKeys(serverEncryptionKey, serverIv);
        }

        /// <summary>
        /// With TLS 1.3 enabled, 771 is always accepted, since a TLS 1.3 ServerHello carries 771 as
        /// its legacy version.
        /// </summary>
        private bool IsVersionEnabled(short version)
        {
            return (version == 768 && this.IsSsl3Enabled()) || (version == 769 && this.IsTls10Enabled()) || (version == 770 && this.IsTls11Enabled()) || (version == 771 && this.IsTls12Enabled()) || (this.IsTls13Enabled() && (TlsContext.IsTls13Version((int)version) || version == 771));
        }

        /// <summary>
        /// Validates the peer's leaf and chain, builds a status and message, and lets
        /// ConfirmCertificate make the final decision. A refusal sends certificate_unknown (46) and
        /// throws. A client also checks the server name, unless the top bit of options is set, and,
        /// under TLS 1.2, the certificate's signature algorithm against signatureAlgorithmsTls12.
        /// </summary>
        private bool VerifyPeerCertificate(CertificateHolder cert, ObjectList rawCertificates)
        {
            uint status = TlsConstants.SslMacPadZero;
            string message = "OK";
            if (cert.GetValidityState() != 0)
            {
                message = "A required certificate is not within its validity period.";
                status = TlsConstants.TlsSecpFlagA;
            }
            string pem = "";
            for (int i = 0; i < rawCertificates.Size(); i++)
            {
                byte[] rawCertificate = (byte[])rawCertificates.Get(i);
                if (pem.Length > 0)
                {
                    pem += "\r\n";
                }
                pem += StringUtil2.ToLatin1String(StringUtil2.ToPem(rawCertificate, "CERTIFICATE"));
            }
            try
            {
                CertificateChainValidator validator = new CertificateChainValidator();
                CertificateHolder chain = cert;
                // With more than one certificate, the whole PEM bundle is validated as one chain
                // under the leaf's subject name.
                if (rawCertificates.Size() > 1 && pem.Length > 0)
                {
                    chain = new CertificateHolder(9, pem, "", cert.GetSubjectName());
                }
                if (validator.ValidateWithDepth(chain, this.trustStorePath, this.options) != 0)
                {
                    status = TlsConstants.TlsSecpFlagB;
                    message = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                }
            }
            catch (Exception ex)
            {
                this.ReportStatus(280, "Error verifying certificate chain: " + ex);
                status = TlsConstants.TlsSecpFlagB;
                message = "Error verifying certificate chain: " + ex.Message;
            }
            if (this.clientMode)
            {
                if ((this.options & 2147483648L) == 0L && !TlsConstants.MatchesCommonName(cert.GetSubjectName(), this.serverName) && !TlsConstants.MatchesSubjectAltName(cert.GetSubjectAltNameText(), this.serverName))
                {
                    status = 275u;
                    message = "Server name does not match server certificate";
                }
                // A signature algorithm name outside the known set throws at once, without passing
                // through ConfirmCertificate.
                if (!StringUtil2.IsNullOrEmpty(this.signatureAlgorithmsTls12) && this.handshakeContext.IsTls12() && cert != null && cert.GetSignatureAlgorithm() != null)
                {
                    string algorithm = cert.GetSignatureAlgorithm().Trim();
                    bool supported = true;
                    if (StringUtil2.EqualsIgnoreCase(algorithm, "sha1RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha1", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "DATA_STRUCTURE"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha1", "dsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "dsa-with-sha256"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha256", "dsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_MD5"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "md5", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_MD5RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "md5", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_SHA1RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha1", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_SHA256RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha256", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_SHA384RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha384", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_SHA512RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha512", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "RSA_SHA224RSA"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha224", "rsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "ECDSA_SHA1"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha1", "ecdsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "ECDSA_SHA224"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha224", "ecdsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "ECDSA_SHA256"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha256", "ecdsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "ECDSA_SHA384"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha384", "ecdsa");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "ECDSA_SHA512"))
                    {
                        supported = TlsConnection.SupportsSignatureAlgorithm(this.signatureAlgorithmsTls12, "sha512", "ecdsa");
                    }
                    else
                    {
                        message = "Unrecognized server certificate signature algorithm (" + algorithm + ").";
                        this.Log(message);
                        throw new CodedException(280, message);
                    }
                    if (!supported)
                    {
                        message = string.Concat(new string[]
                        {
                            "Unsupported certificate signature algorithm (",
                            algorithm,
                            "). Supported signature algorithms: ",
                            this.signatureAlgorithmsTls12
                        });
                        this.Log(message);
                        throw new CodedException(280, message);
                    }
                }
            }
            string peer = this.clientMode ? "Server" : "Client";
            if (status != TlsConstants.SslMacPadZero)
            {
                string error = string.Concat(new string[]
                {
                    "Error verifying ",
                    peer,
                    " certificate: ",
                    StringUtil2.ToHex((long)((ulong)status), 4, true),
                    " ",
                    message
                });
                this.Log(error);
                this.ReportStatus(280, error);
            }
            bool accepted = this.ConfirmCertificate(StringUtil2.GetLatin1Bytes(pem), cert, status, message);
            if (!accepted)
            {
                this.SendAlert(2, 46);
                this.Log(peer + " certificate validation failed. Aborting connection...");
                throw new CodedException(280, peer + " certificate validation failed. Connection aborted.");
            }
            return accepted;
        }

        /// <summary>
        /// Outgoing MACs use activeContext.ServerCipherState, the write state on both client and
        /// server.
        /// </summary>
        private void AppendMac(byte[] record, PacketBuffer output, long sequenceNumber, byte type)
        {
            byte[] mac = this.ComputeMac(this.activeContext.ServerCipherState, record, 0, record.Length, sequenceNumber, type);
            output.WriteBytes(mac);
        }

        private byte[] ComputeMac(CipherState state, byte[] input, int inOff, int length, long sequenceNumber, byte type)
        {
            if (this.activeContext.IsTls10OrLater())
            {
                return this.ComputeTlsMac(state, input, inOff, length, sequenceNumber, type);
            }
            return this.ComputeSsl3Mac(state, input, inOff, length, sequenceNumber, type);
        }

        /// <summary>
        /// The TLS MAC input is the 8-byte sequence number, type, version and 2-byte length (13
        /// bytes) followed by the data. For 5 data bytes the input is 18 bytes.
        /// </summary>
        private byte[] ComputeTlsMac(CipherState state, byte[] input, int inOff, int length, long sequenceNumber, byte type)
        {
            PacketBuffer macInput = new PacketBuffer(13 + length);
            macInput.AppendInt64(sequenceNumber);
            macInput.AppendByte(type);
            macInput.AppendInt16(this.activeContext.ProtocolVersion);
            macInput.AppendUInt16(length);
            macInput.WriteRange(input, inOff, length);
            return state.cipherSuite.ComputeMac(macInput.ToArray());
        }

        /// <summary>
        /// The SSL 3.0 MAC is hash(key, pad2, hash(key, pad1, sequence number, type, length,
        /// data)). Unlike TLS, it has no version field.
        /// </summary>
        private byte[] ComputeSsl3Mac(CipherState state, byte[] input, int inOff, int length, long sequenceNumber, byte type)
        {
            CipherStateFactory cipher = state.cipherSuite;
            byte[] macKey = cipher.GetMacKey();
            byte[] pad1 = cipher.GetPad1();
            PacketBuffer macInput = new PacketBuffer(macKey.Length + 8 + 1 + 2 + length + pad1.Length);
            macInput.WriteBytes(macKey);
            macInput.WriteBytes(pad1);
            macInput.AppendInt64(sequenceNumber);
            macInput.AppendByte(type);
            macInput.AppendUInt16(length);
            macInput.WriteRange(input, inOff, length);
            string algorithm = cipher.GetMacHash();
            byte[] innerHash = TlsConnection.HashBytes(algorithm, macInput.ToArray());
            byte[] outer = TlsConstants.ConcatBytesThree(macKey, cipher.GetPad2(), innerHash);
            return TlsConnection.HashBytes(algorithm, outer);
        }

        private static byte[] HashBytes(string algorithm, byte[] value)
        {
            return HashAlgorithmBase.Create(algorithm).ComputeHash(value);
        }

        /// <summary>
        /// The signed value is the hash of the client random, then the server random, then the
        /// parameter bytes. The signature follows in the reader with a 2-byte length. A mismatch
        /// sends alert 40 at warning level (1), then throws.
        /// </summary>
        private void VerifyKeyExchangeSignature(byte[] data, PacketBuffer reader, string algorithm)
        {
            byte[] signed = TlsConstants.ConcatBytesThree(this.handshakeContext.ClientRandom, this.handshakeContext.ServerRandom, data);
            signed = this.CreateHash(algorithm).ComputeHash(signed);
            byte[] signature = reader.ReadExactBytes(reader.ReadInt16Next());
            if (!this.handshakeContext.VerifySignature(signed, signature, algorithm))
            {
                this.SendAlert(1, 40);
                throw new CodedException(276, "Failed to verify key exchange signature");
            }
        }

        private byte[] SignKeyExchange(byte[] data, string algorithm)
        {
            byte[] signed = TlsConstants.ConcatBytesThree(this.handshakeContext.ClientRandom, this.handshakeContext.ServerRandom, data);
            signed = this.CreateHash(algorithm).ComputeHash(signed);
            return this.handshakeContext.SignHash(signed);
        }

        private byte[] GenerateSessionId()
        {
            return CryptographyHelper.GenerateRandomBytes(32);
        }

        /// <summary>
        /// Zeroes the array in place, so later reads of the same reference see only zeros.
        /// </summary>
        private void ClearBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0;
            }
        }

        private void StoreSession(TlsSession session)
        {
            if (this.sessionStore != null)
            {
                this.sessionStore.Add(session);
            }
        }

        private TlsSession LookupSession(byte[] sessionId)
        {
            if (this.sessionStore != null)
            {
                return this.sessionStore.Get(sessionId);
            }
            return null;
        }

        /// <summary>
        /// Returns the ClientHello legacy version. 771 also covers TLS 1.3, which is offered
        /// through supported_versions. It throws when every version is disabled.
        /// </summary>
        private short GetHighestVersion()
        {
            if (this.IsTls12Enabled() || this.IsTls13Enabled())
            {
                return 771;
            }
            if (this.IsTls11Enabled())
            {
                return 770;
            }
            if (this.IsTls10Enabled())
            {
                return 769;
            }
            if (this.IsSsl3Enabled())
            {
                return 768;
            }
            throw new CodedException(278, "No supported protocol versions enabled");
        }

        /// <summary>
        /// Lowers the peer's version to the highest one this side enables and fails for SSL 2 or a
        /// disabled SSL 3.0. A request for 771 with TLS 1.2 and 1.3 off but TLS 1.1 on gives 770.
        /// Because every check also accepts TLS 1.3, a server with only TLS 1.3 enabled keeps 771.
        /// </summary>
        private short NegotiateVersion(short version)
        {
            if (version < 768)
            {
                throw new CodedException(278, "SSL 2.0 not supported");
            }
            if (version > 771)
            {
                version = 771;
            }
            if (version > 770 && !this.IsTls12Enabled() && !this.IsTls13Enabled())
            {
                version = 770;
            }
            if (version > 769 && !this.IsTls11Enabled() && !this.IsTls12Enabled() && !this.IsTls13Enabled())
            {
                version = 769;
            }
            if (version > 768 && !this.IsTls10Enabled() && !this.IsTls11Enabled() && !this.IsTls12Enabled() && !this.IsTls13Enabled())
            {
                version = 768;
            }
            if (version == 768 && !this.IsSsl3Enabled())
            {
                this.SendAlert(2, 40);
                throw new CodedException(276, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
            }
            return version;
        }

        /// <summary>
        /// Returns false for null, empty or any string that parses as an IP address, and true for
        /// everything else.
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
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Turns "hash-sign" pairs into 2-byte entries for the signature_algorithms extension,
        /// using the same name-to-number mapping as HandleEcdhServerKeyExchange.
        /// "sha256-rsa,foo-rsa" gives bytes 4, 1; unknown names and malformed entries are dropped.
        /// </summary>
        internal static byte[] ParseSignatureAlgorithms(string types)
        {
            string[] entries = StringUtil2.Split(types, ",", true, true);
            ByteBuffer4 result = new ByteBuffer4();
            for (int i = 0; i < entries.Length; i++)
            {
                string[] parts = StringUtil2.Split(entries[i], "-", true, true);
                if (parts.Length == 2)
                {
                    int hash = -1;
                    int sign = -1;
                    string hashName = parts[0].Trim().ToLower();
                    string signName = parts[1].Trim().ToLower();
                    if (hashName.Equals("none"))
                    {
                        hash = 0;
                    }
                    else if (hashName.Equals("md5"))
                    {
                        hash = 1;
                    }
                    else if (hashName.Equals("sha1"))
                    {
                        hash = 2;
                    }
                    else if (hashName.Equals("sha224"))
                    {
                        hash = 3;
                    }
                    else if (hashName.Equals("sha256"))
                    {
                        hash = 4;
                    }
                    else if (hashName.Equals("sha384"))
                    {
                        hash = 5;
                    }
                    else if (hashName.Equals("sha512"))
                    {
                        hash = 6;
                    }
                    else if (hashName.Equals("all"))
                    {
                        hash = 255;
                    }
                    if (signName.Equals("anonymous"))
                    {
                        sign = 0;
                    }
                    else if (signName.Equals("rsa"))
                    {
                        sign = 1;
                    }
                    else if (signName.Equals("dsa"))
                    {
                        sign = 2;
                    }
                    else if (signName.Equals("ecdsa"))
                    {
                        sign = 3;
                    }
                    else if (signName.Equals("all"))
                    {
                        sign = 255;
                    }
                    if (hash >= 0 && sign >= 0)
                    {
                        result.Append(new byte[]
                        {
                            (byte)hash,
                            (byte)sign
                        });
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// True when any "hash-sign" entry matches both parts. "all" matches either part, so
        /// "all-rsa" accepts every RSA hash.
        /// </summary>
        internal static bool SupportsSignatureAlgorithm(string signatureWhiteList, string hash, string sign)
        {
            string[] entries = StringUtil2.Split(signatureWhiteList, ",", true, true);
            for (int i = 0; i < entries.Length; i++)
            {
                string[] parts = StringUtil2.Split(entries[i], "-", true, true);
                if (parts.Length == 2)
                {
                    string hashName = parts[0].Trim().ToLower();
                    string signName = parts[1].Trim().ToLower();
                    bool hashMatched = false;
                    if (hashName.Equals("none") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("md5") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("sha1") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("sha224") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("sha256") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("sha384") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("sha512") && hashName.Equals(hash))
                    {
                        hashMatched = true;
                    }
                    else if (hashName.Equals("all"))
                    {
                        hashMatched = true;
                    }
                    bool signMatched = false;
                    if (signName.Equals("anonymous") && signName.Equals(sign))
                    {
                        signMatched = true;
                    }
                    else if (signName.Equals("rsa") && signName.Equals(sign))
                    {
                        signMatched = true;
                    }
                    else if (signName.Equals("dsa") && signName.Equals(sign))
                    {
                        signMatched = true;
                    }
                    else if (signName.Equals("ecdsa") && signName.Equals(sign))
                    {
                        signMatched = true;
                    }
                    else if (signName.Equals("all"))
                    {
                        signMatched = true;
                    }
                    if (hashMatched && signMatched)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static string DescribeCipherSuites(int[] suites)
        {
            TextBuffer2 builder = new TextBuffer2();
            builder.Append("Cipher Suites:\r\n    ");
            for (int i = 0; i < suites.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(";\r\n    ");
                }
                builder.Append(CipherStateFactory.GetCipherSuiteName(suites[i]));
            }
            return builder.ToString();
        }

        internal static string DescribeSelectedVersion(int selectedVersion)
        {
            TextBuffer2 builder = new TextBuffer2();
            builder.Append("Selected TLS Version: ");
            switch (selectedVersion)
            {
                case 771:
                    builder.Append("TLS1.2");
                    break;
                case 770:
                    builder.Append("TLS1.1");
                    break;
                case 769:
                    builder.Append("TLS1.0");
                    break;
                case 768:
                    builder.Append("SSL3.0");
                    break;
                default:
                    if (TlsContext.IsTls13Version((int)(short)(selectedVersion & 65535)))
                    {
                        builder.Append("TLS1.3");
                    }
                    else
                    {
                        builder.Append("Unknown (" + selectedVersion + ")");
                    }
                    break;
            }
            return builder.ToString();
        }

        internal string DescribeEnabledVersions()
        {
            TextBuffer2 builder = new TextBuffer2();
            builder.Append("Enabling TLS versions: ");
            if (this.IsTls13Enabled())
            {
                builder.Append("TLS1.3 ");
            }
            if (this.IsTls12Enabled())
            {
                builder.Append("TLS1.2 ");
            }
            if (this.IsTls11Enabled())
            {
                builder.Append("TLS1.1 ");
            }
            if (this.IsTls10Enabled())
            {
                builder.Append("TLS1.0 ");
            }
            if (this.IsSsl3Enabled())
            {
                builder.Append("SSL3.0");
            }
            return builder.ToString();
        }

        internal void TraceDebug(string text)
        {
            if (!this.debugTrace)
            {
                return;
            }
            this.Log("==" + text);
        }

        /// <summary>
        /// Writes a hex dump of 16 bytes per line with a printable column. Bytes outside 32 to 126
        /// show as dots, and the last line is padded so its column lines up. Nothing is built
        /// unless debug tracing is on.
        /// </summary>
        internal void TraceBytes(string desc, byte[] displayData)
        {
            if (!this.debugTrace)
            {
                return;
            }
            string text = string.Concat(new object[]
            {
                "==",
                desc,
                "==(",
                displayData.Length,
                " bytes)\r\n"
            });
            string hexDigits = "0123456789ABCDEF";
            string printable = "";
            for (int i = 0; i < displayData.Length; i++)
            {
                text = string.Concat(new object[]
                {
                    text,
                    hexDigits[(displayData[i] & 255) >> 4].ToString(),
                    hexDigits[(int)(displayData[i] & 15)].ToString(),
                    " "
                });
                if (displayData[i] < 32 || displayData[i] > 126)
                {
                    printable += ".";
                }
                else
                {
                    printable += ((char)displayData[i]).ToString();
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
        /// Labels the record by content type and, for handshake records, by the message type in
        /// byte 5. When a decrypted copy is given, both are dumped: the plaintext first, then the
        /// original. The byte count shown is the decrypted length when there is one.
        /// </summary>
        internal void TraceRecord(PacketBuffer input, PacketBuffer decryptedInput, bool writing)
        {
            if (!this.recordTracing)
            {
                return;
            }
            byte[] record = input.ToArray();
            byte[] decrypted = (decryptedInput != null) ? decryptedInput.ToArray() : AuthenticatorSettings.EmptyBytes;
            ByteBuffer2 text = new ByteBuffer2();
            ByteBuffer2 description = new ByteBuffer2();
            int contentType = (int)record[0];
            if (contentType == 22)
            {
                int handshakeType = (int)record[5];
                switch (handshakeType)
                {
                    case 0:
                        description.SetText("Handshake Protocol: Hello Request");
                        break;
                    case 1:
                        description.SetText("Handshake Protocol: Client Hello");
                        break;
                    case 2:
                        description.SetText("Handshake Protocol: Server Hello");
                        break;
                    case 4:
                        description.SetText("Handshake Protocol: New Session Ticket");
                        break;
                    case 6:
                        description.SetText("Handshake Protocol: Hello Retry Request");
                        break;
                    case 8:
                        description.SetText("Handshake Protocol: Encrypted Extensions");
                        break;
                    case 11:
                        description.SetText("Handshake Protocol: Certificate");
                        break;
                    case 12:
                        description.SetText("Handshake Protocol: Server Key Exchange");
                        break;
                    case 13:
                        description.SetText("Handshake Protocol: Certificate Request");
                        break;
                    case 14:
                        description.SetText("Handshake Protocol: Server Hello Done");
                        break;
                    case 15:
                        description.SetText("Handshake Protocol: Certificate Verify");
                        break;
                    case 16:
                        description.SetText("Handshake Protocol: Client Key Exchange");
                        break;
                    case 20:
                        description.SetText("Handshake Protocol: Finished");
                        break;
                    default:
                        description.AppendFormat("Handshake Protocol: Unknown (%d)", new object[]
                        {
                            handshakeType
                        });
                        break;
                }
            }
            else if (contentType == 20)
            {
                description.SetText("ChangeCipherSpecProtocol: ChangeCipherSpec");
            }
            else if (contentType == 21)
            {
                description.SetText("Alert");
            }
            else if (contentType == 23)
            {
                description.SetText("Application Data Protocol: Application Data");
            }
            else
            {
                description.AppendFormat("Unknown SSL Content Type (%d)", new object[]
                {
                    contentType
                });
            }
            text.AppendFormat("[TLS] %s %s (%d bytes)\r\n", new object[]
            {
                writing ? "Outgoing" : "Incoming",
                description.GetText(),
                (decrypted.Length != 0) ? decrypted.Length : record.Length
            });
            if (decryptedInput != null)
            {
                text.AppendHex(decrypted);
                text.AppendFormat("\r\n-----Decrypted (%d bytes)-----\r\n", new object[]
                {
                    record.Length
                });
            }
            text.AppendHex(record);
            this.Log(text.GetText());
        }

        /// <summary>
        /// 23, 24 and 25 are the three elliptic-curve groups in the configured group lists. Every
        /// other group id is handled as finite-field DH.
        /// </summary>
        public static bool IsEcNamedGroup(int groupId)
        {
            return groupId == 23 || groupId == 24 || groupId == 25;
        }

        /// <summary>
        /// Null or blank becomes "". Otherwise every comma-separated entry must be a known hash and
        /// a known signature joined by "-", or a CodedException 202 names the first bad entry.
        /// </summary>
        public static string ValidateTls12SignatureAlgorithms(string value)
        {
            if (value == null)
            {
                return "";
            }
            value = value.Trim();
            if (value.Length == 0)
            {
                return "";
            }
            string[] entries = StringUtil2.Split(value, ",", true, false);
            for (int i = 0; i < entries.Length; i++)
            {
                string[] parts = StringUtil2.Split(entries[i], "-", true, false);
                if (parts.Length == 2)
                {
                    string hashName = parts[0].Trim().ToLower();
                    string signName = parts[1].Trim().ToLower();
                    if ((!hashName.Equals("none") && !hashName.Equals("md5") && !hashName.Equals("sha1") && !hashName.Equals("sha224") && !hashName.Equals("sha256") && !hashName.Equals("sha384") && !hashName.Equals("sha512") && !hashName.Equals("all")) || (!signName.Equals("anonymous") && !signName.Equals("rsa") && !signName.Equals("dsa") && !signName.Equals("ecdsa") && !signName.Equals("all")))
                    {
                        throw new CodedException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
                    }
                }
                else
                {
                    throw new CodedException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
                }
            }
            return value;
        }

        /// <summary>
        /// Each entry is checked for occurrence within the list of supported TLS 1.3 scheme names.
        /// Null or blank becomes "".
        /// </summary>
        public static string ValidateTls13SignatureAlgorithms(string value)
        {
            if (value == null)
            {
                return "";
            }
            value = value.Trim();
            if (value.Length == 0)
            {
                return "";
            }
            string[] entries = StringUtil2.Split(value, ",", true, false);
            for (int i = 0; i < entries.Length; i++)
            {
                if (!"rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512".Contains(entries[i]))
                {
                    throw new CodedException(202, "Invalid TLS13SignatureAlgorithms value '" + entries[i] + "'.");
                }
            }
            return value;
        }

        /// <summary>
        /// includeFfdhe chooses whether the finite-field groups are allowed besides the three ECDHE
        /// curves. Null or blank becomes "".
        /// </summary>
        public static string ValidateNamedGroups(string value, bool includeFfdhe)
        {
            if (value == null)
            {
                return "";
            }
            value = value.Trim();
            if (value.Length == 0)
            {
                return "";
            }
            string[] entries = StringUtil2.Split(value, ",", true, false);
            string allowed = includeFfdhe ? "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192" : "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
            for (int i = 0; i < entries.Length; i++)
            {
                if (!allowed.Contains(entries[i]))
                {
                    throw new CodedException(202, "Invalid TLSSupportedGroups value '" + entries[i] + "'.");
                }
            }
            return value;
        }

        /// <summary>
        /// The *VersionMask values match the masks tested by the Is*Enabled methods.
        /// </summary>
        public const int ProtocolVersionNone = 0;

        public const int ClientHelloMessageType = 1;

        public const int ServerHelloMessageType = 2;

        public const int CertificateMessageType = 3;

        public const int NewSessionTicketMessageType = 4;

        public const int EncryptedExtensionsMessageType = 8;

        public const int UnexpectedMessageAlert = 10;

        public const int FinishedMessageType = 20;

        public const int ReadyStateCode = 30;

        public const int ServerHelloStateCode = 31;

        public const int MaxFragmentSize = 16384;

        public const int ExtendedMaskFlag = 19456;

        public const int ProtocolErrorCode = 276;

        public const int InternalErrorCode = 278;

        public const int CertificateErrorCode = 279;

        public const int CertificateVerificationErrorCode = 280;

        public const int EncryptionErrorCode = 286;

        public const int ServerKeyExchangeMessageType = 12;

        public const int Ssl3VersionMask = 48;

        public const int Tls10VersionMask = 192;

        public const int Tls11VersionMask = 768;

        public const int Tls12VersionMask = 3072;

        public const int Tls13VersionMask = 12288;

        public const string SignatureAlgorithmsTls12Default = "sha1-rsa,sha1-dsa,sha1-ecdsa,sha224-rsa,sha224-dsa,sha224-ecdsa,sha256-rsa,sha256-dsa,sha256-ecdsa,sha384-rsa,sha384-dsa,sha384-ecdsa,sha512-rsa,sha512-dsa,sha512-ecdsa";

        public const string SignatureAlgorithmsTls13Default = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512";

        public const string EcdheNamedGroupsDefault = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

        public const string AllNamedGroupsDefault = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

        public const string KeyShareGroupsDefault = "ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

        /// <summary>
        /// Bytes of an incomplete record left after the last ReceiveRecords call, put in front of
        /// the next buffer.
        /// </summary>
        private byte[] pendingInput;

        /// <summary>
        /// The keys and version protecting records now. It is null until the first keys are
        /// installed, and a renegotiation's new keys are copied in when that handshake switches
        /// over.
        /// </summary>
        private TlsContext activeContext;

        /// <summary>
        /// The negotiation in progress: randoms, chosen suite, key agreement, master secret in
        /// SessionHash and pending cipher states. TLS 1.3 also reuses IsResumed to mark a
        /// HelloRetryRequest and KeyLength to hold the retried group.
        /// </summary>
        private TlsContext handshakeContext;

        private int state;

        /// <summary>
        /// The transcript that Finished, CertificateVerify and TLS 1.3 key derivation hash. It is
        /// reset by each new hello and set to null when the handshake completes.
        /// </summary>
        private PacketBuffer handshakeMessages;

        private bool clientAuthRequired;

        private CertificateHolder localCertificate;

        private TlsSession resumableSession;

        private bool allowMultipleCertificates;

        private bool sessionResumed;

        private ISessionStore sessionStore;

        private string serverName;

        /// <summary>
        /// Non-null only between BeginBufferedOutput and FlushBufferedOutput.
        /// </summary>
        private PacketBuffer outputBuffer;

        /// <summary>
        /// Decrypted application data that the channel has not yet accepted, delivered ahead of any
        /// newer data.
        /// </summary>
        private byte[] pendingAppData;

        /// <summary>
        /// The start of a handshake message that continues in the next record.
        /// </summary>
        private byte[] partialHandshake;

        private int options;

        private bool weakKeysAllowed;

        private bool debugTrace;

        private bool recordTracing;

        /// <summary>
        /// Set from the negotiated version during ServerHello or ClientHello handling. It switches
        /// record framing, decryption and message formats to TLS 1.3.
        /// </summary>
        private bool isTls13;

        protected internal CodedException LastError;

        private IBufferedChannel channel;

        private IClientEvents eventHandler;

        private bool clientMode = true;

        private object writeLock = new object();

        private object readLock = new object();

        private bool sessionResumptionEnabled = true;

        /// <summary>
        /// 65535 sets every version bit pair, so all versions from SSL 3.0 to TLS 1.3 start
        /// enabled.
        /// </summary>
        private int protocolVersionFlags = 65535;

        private string cipherSuiteNames = "*";

        private bool renegotiationEnabled = true;

        private string signatureAlgorithmsTls12 = "sha1-rsa,sha1-dsa,sha1-ecdsa,sha224-rsa,sha224-dsa,sha224-ecdsa,sha256-rsa,sha256-dsa,sha256-ecdsa,sha384-rsa,sha384-dsa,sha384-ecdsa,sha512-rsa,sha512-dsa,sha512-ecdsa";

        private string applicationProtocols = "";

        private string selectedApplicationProtocol = "";

        private int dhKeySize = 1024;

        private string namedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

        private bool integrityChecks = true;

        private string customHelloExtensions = "";

        /// <summary>
        /// Versions this client listed in supported_versions, checked against the TLS 1.3 version
        /// the server selects.
        /// </summary>
        private ObjectList offeredVersions = new ObjectList();

        /// <summary>
        /// Suite ids this client sent in its last ClientHello. A TLS 1.3 ServerHello must choose
        /// one of them.
        /// </summary>
        private ObjectList offeredCipherSuites = new ObjectList();

        private string signatureAlgorithmsTls13 = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512";

        private string supportedNamedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

        private string keyShareGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

        /// <summary>
        /// The ephemeral key pairs behind this client's key shares. The one whose group the server
        /// picks becomes handshakeContext.SecurityParameters.
        /// </summary>
        private ObjectList keyShareAgreements = new ObjectList();

        private ObjectList offeredGroupIds = new ObjectList();

        private string trustStorePath = "";

        /// <summary>
        /// One element, 0, used as the EC point-formats list in both ClientHello and ServerHello.
        /// </summary>
        public static int[] ClientCertificateTypes = new int[1];
    }
}
