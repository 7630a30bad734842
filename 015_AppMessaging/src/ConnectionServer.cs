/*
 * Parses parenthesized token text that can hold quoted strings and {n} literals, runs a TCP server
 * that accepts sockets, filters clients, configures and tracks one ChannelHost per connection and
 * forwards their events to its owner, and adds line-based command and reply exchange plus file or
 * stream transfer on a connection. SExpressionReader keeps a cursor over one string, and each
 * ReadToken call consumes one token and its trailing space. HandleAcceptedSocket copies the
 * server's settings onto each new connection, stores it in connections under an id built from the
 * socket hash code, and starts it on a task. Later calls find the connection by that id and throw
 * when it is missing, while shutdown through GetState stops listening and waits on the connections
 * and pendingRemovals collections, which OnConnectionClosed and CloseAndRemove update.
 * TransferConnection gathers incoming bytes in lineBuffer, and ReceiveUntilLine blocks until
 * ProcessBytes or an already buffered line sets received.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Cursor-based tokenizer over one string: position moves forward on each read and end marks
    /// the exclusive limit, so HasMore turns false once a read moves position to end or past it.
    /// </summary>
    internal sealed class SExpressionReader {
        public const string NewLine = "\r\n";
        private const char OpenParen = '(';
        private const char CloseParen = ')';
        private const char Space = ' ';
        private const char OpenBrace = '{';
        private const char CloseBrace = '}';
        private const char Quote = '"';
        private const char Backslash = '\\';
        /// <summary>
        /// Drops at most one leading '(' and one trailing ')'. For "(a b)" it returns "a b", and
        /// for ")" the start stays 0 and stop drops to 0, giving "". StringUtil2.Substring is
        /// called here with start and end indices, not a length.
        /// </summary>
        private static string StripParentheses(string value) {
            int start = 0;
            if (start < value.Length && value[start] == '(') {
                ++start;
            }
            int stop = value.Length;
            if (stop > start && value[stop - 1] == ')') {
                --stop;
            }
            return StringUtil2.Substring(value, start, stop);
        }
        /// <summary>
        /// The full source string, kept whole even when the constructor strips the outer
        /// parentheses; only position and end change.
        /// </summary>
        private string text;
        private int position;
        /// <summary>
        /// Exclusive end of the readable range, one less than text.Length when a trailing ')' was
        /// stripped.
        /// </summary>
        private int end;
        internal SExpressionReader(string text)
            : this(text, false) {
        }
        /// <summary>
        /// With stripParentheses, an outer "(...)" is skipped by moving the cursor bounds rather
        /// than copying the string. An empty text skips the checks, so HasMore is false from the
        /// start.
        /// </summary>
        internal SExpressionReader(string text, bool stripParentheses) {
            this.text = text;
            this.end = text.Length;
            if (stripParentheses && this.end > 0) {
                if (text[0] == '(') {
                    ++this.position;
                }
                if (text[this.end - 1] == ')') {
                    --this.end;
                }
            }
        }
        internal string ReadValue() {
            return this.ReadToken(true);
        }
        /// <summary>
        /// Reads the next token: a {n} literal, a quoted string (unescaped), a balanced
        /// parenthesized group (returned raw with its parentheses), or a bare word up to the next
        /// space. Any exception during the scan, such as an index past the string, moves the cursor
        /// to end and returns "". The strict argument is not read in this method.
        /// </summary>
        internal string ReadToken(bool strict) {
            if (!this.HasMore()) {
                return "";
            }
            try {
                int tokenEnd;
                // start marks where the token begins and is used below to cut the raw token text.
                int start = this.position;
                char ch = this.text[this.position++];
                // Leading spaces are skipped, but start still points at the first space, so the
                // parenthesized and bare-word branches return those spaces as part of the token.
                while (ch == ' ') {
                    ch = this.text[this.position++];
                }
                string token;
                // Literal form "{n}" followed by CRLF and then n characters. For "{5}\r\nhello
                // rest", closeBrace is 2, length is 5 and position becomes 2+1+2+5 = 10; the space
                // there is skipped and the token is "hello".
                if (ch == '{') {
                    int closeBrace = this.text.IndexOf('}', this.position);
                    // ParseIntSafe turns the digits between the braces into the literal length.
                    int length = ImapClient.ParseIntSafe(StringUtil2.Substring(this.text, start + 1, closeBrace));
                    this.position = closeBrace + 1 + SExpressionReader.NewLine.Length + length;
                    tokenEnd = this.position;
                    // One separating space after the token is consumed so the next read starts on
                    // the next token.
                    if (this.position < this.end && this.text[this.position] == ' ') {
                        ++this.position;
                    }
                    token = StringUtil2.Substring(this.text, closeBrace + 1 + SExpressionReader.NewLine.Length, tokenEnd);
                } else if (ch == '"') {
                    TextBuffer2 builder = new TextBuffer2();
                    this.position = SExpressionReader.UnescapeInto(this.text, this.position, builder) + 2;
                    token = builder.ToString();
                } else if (ch == '(') {
                    int depth = 1;
                    while (this.position < this.end) {
                        char current = this.text[this.position++];
                        switch (current) {
                            case '"':
                                // Jumps to the next quote, then checks whether that quote is
                                // escaped.
                                this.position = this.text.IndexOf('"', this.position);
                                while (this.text[this.position - 1] == '\\') {
                                    if (this.text[this.position - 1] == '\\') {
                                        int backslashes = 1;
                                        // Counts the run of backslashes before the quote. An even
                                        // count means the backslashes escape each other, so the
                                        // quote really closes the string; an odd count means the
                                        // quote is escaped and the search moves to the next quote.
                                        while (this.text[this.position - 1 - backslashes] == '\\') {
                                            ++backslashes;
                                        }
                                        if (backslashes % 2 == 0) {
                                            break;
                                        }
                                        this.position = this.text.IndexOf('"', this.position + 1);
                                    }
                                }
                                // Steps past the closing quote of the nested string.
                                ++this.position;
                                break;
                            // A nested literal is skipped using the same "{n}" CRLF n-characters
                            // layout as the top-level literal branch.
                            case '{':
                                int literalEnd = this.text.IndexOf('}', this.position);
                                int literalLength = ImapClient.ParseIntSafe(StringUtil2.Substring(this.text, this.position, literalEnd));
                                this.position = literalEnd + 1 + SExpressionReader.NewLine.Length + literalLength;
                                break;
                            case '(':
                                ++depth;
                                break;
                            case ')':
                                --depth;
                                break;
                        }
                        // The loop stops right after the ')' that balances the opening one, so
                        // position is just past the group.
                        if (depth == 0) {
                            break;
                        }
                    }
                    tokenEnd = this.position;
                    if (this.position < this.end && this.text[this.position] == ' ') {
                        ++this.position;
                    }
                    token = StringUtil2.Substring(this.text, start, tokenEnd);
                } else {
                    // Bare word: the token runs to the next space. When there is none, IndexOf
                    // gives -1, position becomes 0, and the fallback sets it to end+1 so the token
                    // runs to end and HasMore turns false.
                    this.position = this.text.IndexOf(' ', this.position) + 1;
                    if (this.position == 0) {
                        this.position = this.end + 1;
                    }
                    token = StringUtil2.Substring(this.text, start, this.position - 1);
                }
                return token;
            } catch (Exception) {
                this.position = this.end;
                return "";
            }
        }
        /// <summary>
        /// Returns the text between the last two unescaped quotes in the whole string, whatever the
        /// cursor position is; the cursor only decides whether anything is read at all. Any
        /// exception gives "".
        /// </summary>
        internal string ReadLastQuoted() {
            if (!this.HasMore()) {
                return "";
            }
            try {
                int last = this.text.LastIndexOf('"');
                int first = this.text.LastIndexOf('"', last - 1);
                // Walks back over quotes that are preceded by a backslash until it finds an
                // opening quote that has no backslash before it.
                for (; this.text[first - 1] == '\\'; first = this.text.LastIndexOf('"', first - 1)) {
                }
                return StringUtil2.Substring(this.text, first + 1, last);
            } catch (Exception) {
                return "";
            }
        }
        /// <summary>
        /// Appends the characters of a quoted string starting at index to builder and returns the
        /// index of the closing quote, or value.Length when there is none. The pairs \" and \\
        /// become the plain second character, while any other backslash pair is kept as both
        /// characters; for a\qb the builder gets a\qb, and for a\"b it gets a"b.
        /// </summary>
        internal static int UnescapeInto(string value, int index, TextBuffer2 builder) {
            for (; index < value.Length; ++index) {
                char ch = value[index];
                if (ch == '"') {
                    break;
                }
                // A trailing backslash at the very end of value is not treated as an escape and is
                // appended as is.
                if (ch == '\\' && index < value.Length - 1) {
                    ++index;
                    char next = value[index];
                    switch (next) {
                        case '"':
                            break;
                        case '\\':
                            break;
                        default:
                            builder.Append(ch);
                            break;
                    }
                    ch = next;
                }
                builder.Append(ch);
            }
            return index;
        }
        /// <summary>
        /// Wraps value in quotes, prefixing each backslash and quote with a backslash. With
        /// skipEnds, a backslash or quote in the first or last position is dropped rather than
        /// escaped, so the input "ab" (with its own quotes) comes out as "ab" and not as "\"ab\"".
        /// </summary>
        internal static string QuoteString(string value, bool skipEnds) {
            TextBuffer2 builder = new TextBuffer2();
            for (int index = 0; index < value.Length; ++index) {
                char ch = value[index];
                if (ch == '\\' || ch == '"') {
                    if (skipEnds && (index == 0 || index + 1 == value.Length)) {
                        continue;
                    }
                    builder.Append('\\');
                }
                builder.Append(ch);
            }
            return "\"" + builder.ToString() + "\"";
        }
        internal bool HasMore() {
            return this.position < this.end;
        }
    }
    /// <summary>
    /// Listening server that keeps each accepted connection in connections under a string id and
    /// routes connection callbacks to the owner's IServerEventSink or IServerEvents.
    /// </summary>
    internal class ConnectionServer : TcpListenerBase {
        public const int InvalidConnectionCode = 126;
        public const int ConnectedState = 105;
        public const int ClosedState = 108;
        /// <summary>
        /// Set while GetState is shutting down, so a second call made during shutdown returns at
        /// once instead of running the shutdown again.
        /// </summary>
        private bool stopping;
        protected internal bool active;
        protected internal IServerEvents listener;
        private bool secureFlag;
        /// <summary>
        /// Read back through GetDestinationStream and handed to each new connection through OnLock.
        /// </summary>
        private int activeCount;
        private int timeout;
        private int queueLimit;
        private IServerEventSink eventSink;
        /// <summary>
        /// Upper limit that CanAcceptConnection compares against the number of tracked connections.
        /// </summary>
        protected internal int maxConnections = 100000;
        /// <summary>
        /// One session store shared by every connection made in CreateConnection.
        /// </summary>
        protected internal ISessionStore options = new ISessionStore();
        /// <summary>
        /// Applied to each new connection as DhKeySize; set through the PreferredDHGroupBits
        /// setting.
        /// </summary>
        private int preferredDhGroupBits = 1024;
        /// <summary>
        /// Maps connection id strings to their ChannelHost objects; entries are added in
        /// HandleAcceptedSocket and removed in OnConnectionClosed and CloseAndRemove.
        /// </summary>
        public CloneableDictionary connections = new CloneableDictionary();
        /// <summary>
        /// Ids of connections that reported a close with code 0 and are still in connections;
        /// GetState waits on this list during shutdown.
        /// </summary>
        public ObjectList pendingRemovals = new ObjectList();
        /// <summary>
        /// Handed to each new connection through SetLineTerminator.
        /// </summary>
        private byte[] buffer = AuthenticatorSettings.EmptyBytes;
        private int maxLineLength = 2048;
        /// <summary>
        /// "*" admits every client; otherwise a comma-separated list of patterns checked by
        /// IsAllowedClient.
        /// </summary>
        private string allowedClients = "*";
        /// <summary>
        /// An owner that implements IServerEventSink receives the connection events. An owner that implements
        /// IServerEvents receives the message and file notifications and switches the server off client-side
        /// TLS mode.
        /// </summary>
        public ConnectionServer(object owner, object syncRoot)
            : base(owner, syncRoot) {

            // eventSink stays null when the owner does not implement IServerEventSink, and every
            // Raise method then does nothing.
            if (owner is IServerEventSink) {
                this.eventSink = (IServerEventSink)owner;
            }
            this.ResetDefaults();
            if (owner is IServerEvents) {
                this.listener = (IServerEvents)owner;
                this.SetSslClientMode(false);
                try {
                    // A CodedException from SetPort is ignored, so the constructor still finishes.
                    this.SetPort(3);
                } catch (CodedException) {
                }
            }
        }
        public override void Reinitialize() {
            this.ResetDefaults();
        }
        /// <summary>
        /// Restores the settings the constructor applies. The connections map and the
        /// pendingRemovals list are replaced with empty ones, while allowedClients, queueLimit,
        /// listener and eventSink keep their current values.
        /// </summary>
        private void ResetDefaults() {
            this.maxConnections = 100000;
            this.stopping = false;
            this.active = false;
            this.options = new ISessionStore();
            this.preferredDhGroupBits = 1024;
            this.connections = new CloneableDictionary();
            this.pendingRemovals = new ObjectList();
            this.buffer = AuthenticatorSettings.EmptyBytes;
            this.secureFlag = false;
            this.activeCount = 0;
            this.timeout = 0;
            this.maxLineLength = 2048;
            this.OnLock(0);
            // Larger default write and read sizes (65536 and 16384) are applied only when
            // EmptyArrays.PlatformLevel() reports 6 or more.
            if (EmptyArrays.PlatformLevel() >= 6) {
                this.OnLockWrite(65536);
                this.OnLockRead(16384);
            }
            this.useDefaultAddress = false;
            base.useAnyAddressFallback = true;
        }
        /// <summary>
        /// Shuts down all connections through GetState before base disposal, and only on the first
        /// explicit dispose.
        /// </summary>
        public override void Dispose(bool disposing) {
            if (disposing && !base.disposed) {
                this.GetState();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Each Send method resolves the id through GetConnection, so an unknown id throws the
        /// invalid-connection error before anything is sent.
        /// </summary>
        public void SendString(object connectionId, string text) {
            this.GetConnection(connectionId).SetHttpVersion(text);
        }
        public void SendStream(object connectionId, ByteStream stream) {
            this.GetConnection(connectionId).SendStream(stream);
        }
        public void SendBytes(object connectionId, byte[] data) {
            this.GetConnection(connectionId).SendData(data);
        }
        public void SendFileStream(object connectionId, ByteStream stream) {
            this.GetConnection(connectionId).SendStream(stream);
        }
        /// <summary>
        /// The line is turned into bytes by ArticleFormatter.GetBytes with CRLF appended.
        /// </summary>
        public void SendLine(object connectionId, string line) {
            this.GetConnection(connectionId).SendData(ArticleFormatter.GetBytes(line + "\r\n"));
        }
        public void CloseConnection(object connectionId) {
            this.GetConnection(connectionId).SetConnected(false);
        }
        public void Disconnect(string connectionId) {
            this.GetConnection(connectionId).CloseSocketOverride();
        }
        public void GetResponse() {
            this.GetState();
        }
        /// <summary>
        /// Shuts the server down: stops listening under the lock, waits until pendingRemovals holds
        /// as many ids as there are connections, tells each still-present connection to close, and
        /// then waits until connections is empty. The stopping flag is cleared in finally even when
        /// a wait throws.
        /// </summary>
        public virtual void GetState() {
            lock (base.a) {
                // A concurrent or nested call returns at once while a shutdown is under way.
                if (this.stopping) {
                    return;
                }
                this.stopping = true;
                try {
                    // Only CodedException is ignored, so a failure to stop listening does not
                    // prevent closing the connections.
                    this.SetListening(false);
                } catch (CodedException) {
                }
            }
            try {
                // Each WaitForTimeout call gives connections time to report their close through
                // OnConnectionClosed or CloseAndRemove.
                while (this.pendingRemovals.Size() < Platform.Count(this.connections)) {
                    this.WaitForTimeout();
                }
                // Iterates over a clone because closing a connection can remove its entry from
                // connections during the loop; the ContainsKey check skips entries that are
                // already gone.
                System.Collections.IEnumerator keys = Platform.GetKeysEnumerator((System.Collections.IDictionary)this.connections.Clone());
                while (keys.MoveNext()) {
                    object key = keys.Current;
                    if (this.connections.ContainsKey(key)) {
                        this.GetConnection(key).ChangeConnection(false, false);
                    }
                }
                // The shutdown ends only after every entry has been removed, which happens through
                // OnConnectionClosed with a nonzero code or through CloseAndRemove.
                while (Platform.Count(this.connections) > 0) {
                    this.WaitForTimeout();
                }
                this.pendingRemovals.Clear();
            } finally {
                this.stopping = false;
            }
        }
        /// <summary>
        /// Starts TLS on the connection, passing the result of its BaseCodec IsFinished as the
        /// argument.
        /// </summary>
        public void ResumeConnection(object connectionId) {
            ChannelHost connection = this.GetConnection(connectionId);
            connection.StartSsl(((BaseCodec)connection).IsFinished());
        }
        public void ReleaseConnection(object connectionId) {
            this.GetConnection(connectionId).UnbindSsl();
        }
        public override void SetActive(bool value) {
            this.active = value;
        }
        public override bool IsActive() {
            return this.active;
        }
        /// <summary>
        /// Handles named configuration settings. When request.IsRead() is true, the current value is
        /// returned as text. Otherwise the value is set and "" is returned. Unknown names go to the
        /// base class.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request) {
            // Each branch reads through the getter and writes through the setter of one field.
            // MaxConnections reads through IsIntermediateNotification, which returns
            // maxConnections under the lock.
            if (request.IsNamed("MaxConnections")) {
                if (request.IsRead()) {
                    return "" + this.IsIntermediateNotification();
                }
                this.SetMaxConnections(request.GetInt());
            } else if (request.IsNamed("MaxLineLength") || request.IsNamed("DefaultMaxLineLength")) {
                if (request.IsRead()) {
                    return "" + this.GetDecryptedKeyName();
                }
                this.SetMaxLineLength(request.GetInt());
            } else if (request.IsNamed("PreferredDHGroupBits")) {
                if (request.IsRead()) {
                    return "" + this.preferredDhGroupBits;
                }
                // Stored only on the server; connections accepted after the change get the new
                // value as DhKeySize.
                this.preferredDhGroupBits = request.GetInt();
            } else if (request.IsNamed("SSLProvider")) {
                if (request.IsRead()) {
                    return this.GetSslProvider() ?? "";
                }
                this.SetSslProvider(request.GetRawValue());
            } else if (request.IsNamed("SSLCipherStrength")) {
                if (request.IsRead()) {
                    return "" + this.GetCipherStrength();
                }
                this.SetCipherStrength(request.GetInt());
            } else if (request.IsNamed("SSLEnabledProtocols")) {
                if (request.IsRead()) {
                    return "" + this.GetEnabledProtocols();
                }
                this.SetEnabledProtocols(request.GetInt());
            } else if (request.IsNamed("SSLEnabledCipherSuites")) {
                if (request.IsRead()) {
                    return this.GetMessageInSourceNpi();
                }
                base.SetCipherSuites(request.GetValue());
            } else if (request.IsNamed("SSLSecurityFlags")) {
                if (request.IsRead()) {
                    return "" + this.GetSslSecurityFlags();
                }
                this.SetSslSecurityFlags(request.GetInt());
            } else if (request.IsNamed("SSLClientMode")) {
                if (request.IsRead()) {
                    return this.GetSslClientMode() + "";
                }
                this.SetSslClientMode(request.GetBool());
            } else if (request.IsNamed("KeepAlive")) {
                if (request.IsRead()) {
                    return this.GetTcpKeepAlive() + "";
                }
                this.SetTcpKeepAlive(request.GetBool());
            } else if (request.IsNamed("Linger")) {
                if (request.IsRead()) {
                    return this.GetLinger() + "";
                }
                this.SetLinger(request.GetBool());
            } else if (request.IsNamed("DefaultConnectionTimeout")) {
                if (request.IsRead()) {
                    return "" + this.GetTimeout2();
                }
                this.ExecuteAction(request.GetInt());
            } else if (request.IsNamed("AllowedClients")) {
                if (request.IsRead()) {
                    return this.GetAllowedClients();
                }
                this.SetAllowedClients(request.GetRawValue());
            } else {
                return base.GetContentText(request);
            }
            return "";
        }
        public byte[] GetText() {
            return this.buffer;
        }
        public void SetBuffer(byte[] value) {
            this.buffer = value;
        }
        public bool GetLevel() {
            return this.secureFlag;
        }
        public void SetSecureFlag(bool value) {
            this.secureFlag = value;
        }
        public string GetAllowedClients() {
            return this.allowedClients;
        }
        public void SetAllowedClients(string value) {
            this.allowedClients = value;
        }
        public int GetDestinationStream() {
            return this.activeCount;
        }
        /// <summary>
        /// Besides storing the count, a value above 0 turns on SetBindAsTransmitter, and 0 or less
        /// turns it off.
        /// </summary>
        public virtual void SetActiveCount(int value) {
            this.activeCount = value;
            this.SetBindAsTransmitter(value > 0);
        }
        public int GetTimeout2() {
            return this.timeout;
        }
        public void ExecuteAction(int value) {
            this.timeout = value;
        }
        public int GetTargetFilePath() {
            return this.queueLimit;
        }
        public virtual void SetQueueLimit(int value) {
            this.queueLimit = value;
        }
        public int GetDecryptedKeyName() {
            return this.maxLineLength;
        }
        public void SetMaxLineLength(int value) {
            this.maxLineLength = value;
        }
        /// <summary>
        /// Refuses new connections once the tracked count reaches maxConnections; with the default
        /// of 100000, the 100000th tracked connection blocks the next one.
        /// </summary>
        protected internal override bool CanAcceptConnection() {
            return Platform.Count(this.connections) < this.maxConnections;
        }
        /// <summary>
        /// Turning listening on with SSL enabled needs a certificate, otherwise code 282 is thrown,
        /// and the configured cipher suites are checked before the base class starts listening.
        /// Turning it off skips both checks.
        /// </summary>
        public override void SetListening(bool listening) {
            if (listening && this.GetUseSsl()) {
                if (this.GetClientCertificate() == null) {
                    string message = "A valid certificate is required before the server can be activated.";
                    throw new CodedException(282, message);
                }
                ChannelHost.ValidateCipherSuites(base.w(), this.GetMessageInSourceNpi());
            }
            base.SetListening(listening);
        }
        /// <summary>
        /// Decides whether to keep an accepted socket and, if so, builds and registers its
        /// connection. Returns the final accept decision.
        /// </summary>
        protected internal override bool HandleAcceptedSocket(System.Net.Sockets.Socket socket) {
            bool[] accept = { this.connections.Count < this.maxConnections };
            // The address allow-list sets the decision, and CheckClient can then change it because
            // the event sink gets the same one-element array and may write to it.
            accept[0] = this.IsAllowedClient(Platform.GetRemoteAddress(socket));
            this.CheckClient(Platform.GetRemoteAddress(socket), Platform.GetRemotePort(socket), accept);
            if (accept[0]) {
                ConnectionStarter starter = new ConnectionStarter();
                starter.Server = this;
                // The id is the socket's hash code as text; the event methods cast it back from
                // object to string.
                string id = socket.GetHashCode() + "";
                ChannelHost connection = this.CreateConnection(socket, id);
                starter.Connection = connection;
                connection.SetPendingComma(false);
                // Server settings are copied once, at accept time, so changing them later does not
                // touch existing connections, except for values passed on through
                // UpdateConnections.
                connection.OnLock(this.GetDestinationStream());
                connection.EncodeGsm7Char(this.GetTimeout2());
                connection.SetLineTerminator(this.GetText());
                connection.SetSingleLineMode(this.GetLevel());
                connection.SetMaxLineLength(this.GetDecryptedKeyName());
                connection.SetLinger(this.GetLinger());
                connection.SetLogLevel(this.GetLingerTime());
                connection.SetKeepAliveTime(this.GetKeepAliveTime());
                connection.SetKeepAliveInterval(this.GetKeepAliveInterval());
                connection.SetTcpKeepAlive(this.GetTcpKeepAlive());
                connection.OnLockRead(this.CloseStreams());
                connection.OnLockWrite(this.GetInBufferSize());
                connection.SetTcpNoDelay(this.GetTcpNoDelay());
                connection.SetUseHttpPolicyFileMethod(this.GetUseHttpPolicyFileMethod());
                connection.XX(this.O());
                connection.k(this.GetCharset());
                ((BaseCodec)connection).SetRecipientCertPath(((BaseCodec)this).GetLevel());
                connection.ReadText(((BaseCodec)this).IsOaepEnabled());
                connection.SetBindAsTransmitter(base.GetResponse());
                connection.SetConnectionFlags(this.connectionFlags);
                connection.SetSslProvider(this.GetSslProvider());
                connection.SetCipherStrength(this.GetCipherStrength());
                connection.SetCipherSuites(this.GetMessageInSourceNpi());
                connection.SetEnabledProtocols(this.GetEnabledProtocols());
                connection.SetRecipientCertPath(((ChannelHost)this).GetEncryptionAlgorithmName());
                connection.SetCallName(this.GetTls13SupportedGroups());
                connection.UseProxyScheme(this.GetTls13KeyShareGroups());
                connection.SetTargetFile(base.IsIntermediateNotification());
                connection.SetSslSecurityFlags(this.GetSslSecurityFlags());
                connection.SendCommand(((ChannelHost)this).GetDestinationStream());
                connection.SetPort(this.GetSslStartMode());
                connection.SetSslProvider(this.GetSslProvider());
                // Accepted connections are always set to server-side TLS, whatever the server's
                // own SSLClientMode is.
                connection.SetSslClientMode(false);
                connection.SetClientCertificate(this.GetClientCertificate());
                connection.SetActive(this.IsActive());
                connection.CopyIncludeCertChain(this);
                connection.SetAllowWeakDhKeys(this.GetAllowWeakDhKeys());
                connection.DhKeySize = this.preferredDhGroupBits;
                connection.ExecuteAction(this.GetTargetFilePath());
                connection.SetEnableRenegotiation(this.GetEnableRenegotiation());
                connection.SetPostDataAfterNegotiate(this.ResetState());
                connection.SetAllowPlatformAes(this.GetAllowPlatformAes());
                // The connection is registered before its start task runs, so callbacks raised
                // during startup already find the id in connections.
                Platform.SetValue(this.connections, id, connection);
                // CompleteConnection runs on a thread-pool task, so the accepting thread returns
                // without waiting for the connection to come up.
                System.Threading.Tasks.Task.Run(new System.Action(starter.Run));
            }
            return accept[0];
        }
        /// <summary>
        /// Called from the start task; it brings the connection up under the connection's own lock.
        /// </summary>
        protected internal virtual void CompleteConnection(object value) {
            SocketConnection connection = (SocketConnection)value;
            lock (connection.SyncRoot) {
                connection.ChangeConnection(true, false);
            }
        }
        /// <summary>
        /// Overridable factory. Every connection shares the server's lock object base.a and its
        /// session store.
        /// </summary>
        protected internal virtual ChannelHost CreateConnection(System.Net.Sockets.Socket socket, string id) {
            SocketConnection connection = new SocketConnection(this, socket, base.a, id);
            connection.SetSessionStore(this.options);
            return connection;
        }
        public void SetMaxConnections(int value) {
            lock (base.a) {
                this.maxConnections = value;
            }
        }
        public int IsIntermediateNotification() {
            lock (base.a) {
                return this.maxConnections;
            }
        }
        public CloneableDictionary GetConnections() {
            return this.connections;
        }
        /// <summary>
        /// The lookup runs under the server lock, but the returned connection is used outside it. A
        /// missing id throws CodedException with InvalidConnectionCode.
        /// </summary>
        protected internal ChannelHost GetConnection(object connectionId) {
            object connection = null;
            lock (base.a) {
                connection = Platform.GetValue((System.Collections.IDictionary)this.connections, connectionId);
            }
            if (connection == null) {
                throw new CodedException(ConnectionServer.InvalidConnectionCode, "Invalid connectionID.");
            }
            return (ChannelHost)connection;
        }
        public bool IsHostName(string value) {
            if (value.Contains(":")) {
                return false;
            }
            for (int i = 0; i < value.Length; ++i) {
                if (value[i] >= 'a' && value[i] <= 'z' || value[i] >= 'A' && value[i] <= 'Z' || value[i] == '-') {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A null, "*" or blank allowedClients admits every address. Otherwise the comma-separated
        /// patterns are trimmed and tried in order, and the first match admits the address.
        /// </summary>
        public bool IsAllowedClient(string address) {
            if (this.allowedClients == null) {
                return true;
            }
            if (this.allowedClients.Equals("*")) {
                return true;
            }
            if (this.allowedClients.Trim().Equals("")) {
                return true;
            }
            // SplitNonEmpty drops empty items, so a list such as "a,,b" is checked as "a" and "b".
            foreach (string item in StringUtil2.SplitNonEmpty(this.allowedClients, ",")) {
                string pattern = item.Trim();
                if (WildcardMatcher.Match(address, pattern)) {
                    return true;
                }
                // Host-name patterns are also compared, as exact strings, against each value that
                // Platform.SingleEmptyArray returns for the pattern.
                if (this.IsHostName(pattern)) {
                    foreach (string entry in Platform.SingleEmptyArray(pattern)) {
                        if (entry.ToString().Equals(address)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The sink receives the accept array and may change its first element to refuse or admit
        /// the client.
        /// </summary>
        protected internal virtual void CheckClient(string address, int port, bool[] accept) {
            if (this.eventSink != null) {
                this.eventSink.OnAccepted(address, port, accept);
            }
        }
        /// <summary>
        /// Does nothing for an unknown id. A code of 0 records the id in pendingRemovals and keeps
        /// the entry in connections; any other code removes the entry after the sink has been
        /// notified, so the sink can still look the connection up during the callback.
        /// </summary>
        public void OnConnectionClosed(object connectionId, int code, string description) {
            if (this.connections.ContainsKey(connectionId)) {
                if (code == 0) {
                    this.pendingRemovals.Add(connectionId);
                }
                this.RaiseClosed((string)connectionId, code, description);
                if (code != 0 && this.connections.ContainsKey(connectionId)) {
                    this.connections.Remove(connectionId);
                }
            }
        }
        /// <summary>
        /// Forwards the close to the sink's OnConnected callback with the same code and
        /// description.
        /// </summary>
        protected internal virtual void RaiseClosed(string connectionId, int code, string description) {
            if (this.eventSink != null) {
                this.eventSink.OnConnected(connectionId, code, description);
            }
        }
        /// <summary>
        /// Passes received data, with its final flag, straight to the sink's OnDataReceived.
        /// </summary>
        public void SendRaw(object connectionId, byte[] data, bool final) {
            this.RaiseDataReceived((string)connectionId, data, final);
        }
        protected internal virtual void RaiseDataReceived(string connectionId, byte[] data, bool final) {
            if (this.eventSink != null) {
                this.eventSink.OnDataReceived(connectionId, data, final);
            }
        }
        /// <summary>
        /// Notifies the sink, then removes the id from both pendingRemovals and connections under
        /// the lock, which lets a waiting GetState make progress.
        /// </summary>
        public void CloseAndRemove(object connectionId, int code, string description) {
            if (this.connections.ContainsKey(connectionId)) {
                this.RaiseDisconnected((string)connectionId, code, description);
                lock (base.a) {
                    if (this.pendingRemovals.Contains(connectionId)) {
                        this.pendingRemovals.Remove(connectionId);
                    }
                    this.connections.Remove(connectionId);
                }
            }
        }
        protected internal virtual void RaiseDisconnected(string connectionId, int code, string description) {
            if (this.eventSink != null) {
                this.eventSink.OnClosed(connectionId, code, description);
            }
        }
        /// <summary>
        /// Despite the method's name, this only raises the sink's OnIdle for the given id.
        /// </summary>
        public void SetCipherSuites(object connectionId) {
            this.RaiseStop((string)connectionId);
        }
        public virtual void RaiseStop(string connectionId) {
            if (this.eventSink != null) {
                this.eventSink.OnIdle(connectionId);
            }
        }
        public void Log(object connectionId, int level, string message) {
            this.RaiseLog((string)connectionId, level, message);
        }
        /// <summary>
        /// Prefixes the message with the id, so id "123" and message "x" give "123: x".
        /// </summary>
        protected internal virtual void RaiseLog(string connectionId, int level, string message) {
            if (this.eventSink != null) {
                this.eventSink.OnError(connectionId, level, connectionId + ": " + message);
            }
        }
        /// <summary>
        /// Server-level status messages use "0" as their connection id.
        /// </summary>
        public override void OnStatus(int level, string message) {
            this.RaiseLog("0", level, message);
        }
        /// <summary>
        /// NotifyMessage and NotifyFile go to the IServerEvents listener instead of the event sink,
        /// and do nothing when the owner does not implement that interface.
        /// </summary>
        public virtual void NotifyMessage(object connectionId, string message) {
            if (this.listener != null) {
                this.listener.OnDebugMessage((string)connectionId, message);
            }
        }
        public virtual void NotifyFile(object connectionId, byte[] data, string first, string second, string third, bool[] flags) {
            if (this.listener != null) {
                this.listener.OnCertificateReceived((string)connectionId, data, first, second, third, flags);
            }
        }
        /// <summary>
        /// After the base update, the value is passed on to each connection whose
        /// GetIgnoreExtraChars is above 0. A cloned snapshot is enumerated so that connections
        /// added or removed meanwhile do not disturb the loop.
        /// </summary>
        internal override void UpdateConnections(int value) {
            base.UpdateConnections(value);
            CloneableDictionary snapshot = (CloneableDictionary)this.connections.Clone();
            System.Collections.IEnumerator keys = Platform.GetKeysEnumerator((System.Collections.IDictionary)snapshot);
            while (keys.MoveNext()) {
                object key = keys.Current;
                ChannelHost connection = (ChannelHost)Platform.GetValue((System.Collections.IDictionary)snapshot, key);
                if (connection != null && connection.GetIgnoreExtraChars() > 0) {
                    connection.UpdateConnections(value);
                }
            }
        }
        /// <summary>
        /// Holds the server and the new connection so Task.Run can call CompleteConnection without
        /// a closure.
        /// </summary>
        private sealed class ConnectionStarter {
            public ChannelHost Connection;
            public ConnectionServer Server;
            internal void Run() {
                this.Server.CompleteConnection(this.Connection);
            }
        }
    }
    /// <summary>
    /// Two mode constants, 0 and 1.
    /// </summary>
    internal sealed class ServerModes {
        internal const int StartMode = 0;
        internal const int NormalMode = 1;
    }
    /// <summary>
    /// Connection used for command and reply exchanges and data transfer. Received bytes collect in
    /// lineBuffer until a terminator yields a line in received, and the data comes from, or goes
    /// to, either a stream or a file path.
    /// </summary>
    internal class TransferConnection : ChannelHost {
        protected internal const int ModeNone = 0;
        protected internal const int ModeFile = 1;
        /// <summary>
        /// The last line decoded from the peer; null while a receive is waiting.
        /// </summary>
        protected internal string received;
        protected internal ByteStream sourceStream;
        /// <summary>
        /// How OpenTargetFile reports an open failure: 0 throws, 1 passes the error to y, and any
        /// other value drops it. BeginReceive sets it to 1.
        /// </summary>
        protected internal int errorAction;
        protected internal ByteStream destinationStream;
        private StreamSource targetFileStream;
        /// <summary>
        /// Plain value held for subclasses through GetState and SetState.
        /// </summary>
        protected internal int state;
        /// <summary>
        /// Running total of bytes reported through OnSend while base.o is null.
        /// </summary>
        internal long bytesTransferred;
        /// <summary>
        /// Compared with GetMailboxSize in ComputeMode to pick the TLS mode.
        /// </summary>
        internal int role;
        internal TransferConnection(object owner, object syncRoot)
            : this(owner, (System.Net.Sockets.Socket)null, syncRoot) {
        }
        /// <summary>
        /// Holds bytes received but not yet split into lines; TryParseLine removes each consumed
        /// line with its terminator.
        /// </summary>
        protected internal ByteBuffer4 lineBuffer = new ByteBuffer4();
        protected internal string sourceFilePath = "";
        protected internal string targetFilePath = "";
        /// <summary>
        /// Two progress trackers, each with its own total and percent.
        /// </summary>
        protected internal ProgressTracker[] progressTrackers = new ProgressTracker[] { new ProgressTracker(), new ProgressTracker() };
        internal TransferConnection(object owner, System.Net.Sockets.Socket socket, object syncRoot)
            : base(owner, socket, syncRoot) {
            // Every transfer connection starts with OnLock(60) and content caching turned on.
            this.OnLock(60);
            this.SetCacheContent(true);
        }
        internal static string CombinePath(string first, string second) {
            return StringUtil2.CombinePath(first, second);
        }
        /// <summary>
        /// An explicit SSL start mode is used as it is. For 0, the mode becomes 2 when
        /// GetMailboxSize equals role and 1 otherwise.
        /// </summary>
        internal override void ComputeMode() {
            this.effectiveSslMode = this.GetSslStartMode();
            if (this.effectiveSslMode == 0) {
                this.effectiveSslMode = this.GetMailboxSize() == this.role ? 2 : 1;
            }
        }
        public int GetState() {
            return this.state;
        }
        public virtual void SetState(int value) {
            this.state = value;
        }
        /// <summary>
        /// Returns "" instead of null when no line has been received.
        /// </summary>
        public string GetResponse() {
            if (this.received == null) {
                return "";
            }
            return this.received;
        }
        public string GetTargetFilePath() {
            return this.targetFilePath;
        }
        /// <summary>
        /// The path and destinationStream are alternatives: a non-empty path clears any stream,
        /// while an empty path leaves the stream as it is.
        /// </summary>
        public void SetTargetFile(string path) {
            this.targetFilePath = StringUtil2.Normalize(path);
            if (this.targetFilePath.Length != 0) {
                this.destinationStream = null;
            }
        }
        public ByteStream GetDestinationStream() {
            return this.destinationStream;
        }
        public void SetDestinationStream(ByteStream stream) {
            this.destinationStream = stream;
        }
        public string GetHashAlgorithm() {
            return this.sourceFilePath;
        }
        /// <summary>
        /// Like SetTargetFile, a non-empty source path clears sourceStream.
        /// </summary>
        public void SetSourceFilePath(string path) {
            this.sourceFilePath = StringUtil2.Normalize(path);
            if (this.sourceFilePath.Length != 0) {
                this.sourceStream = null;
            }
        }
        public ByteStream GetSourceStream() {
            return this.sourceStream;
        }
        public void SetSourceStream(ByteStream stream) {
            this.sourceStream = stream;
        }
        /// <summary>
        /// After this call, OpenTargetFile failures go to y instead of being thrown.
        /// </summary>
        internal void BeginReceive() {
            this.GetDate();
            this.errorAction = 1;
        }
        /// <summary>
        /// Sends data in mode 1 and then blocks until a reply line arrives.
        /// </summary>
        internal void SendAndWait(byte[] data) {
            this.Send(data, 1);
            this.ReceiveUntilLine();
        }
        internal void SendCommand(string command, string terminator) {
            this.SendCommandLine(command, null, terminator);
        }
        /// <summary>
        /// With a null command nothing is sent and only the reply is awaited. An empty or null
        /// argument is left out, so "NOOP", "" and CRLF send "NOOP" plus CRLF, while "USER", "abc"
        /// and CRLF send "USER abc" plus CRLF.
        /// </summary>
        internal void SendCommandLine(string command, string argument, string terminator) {
            if (command != null) {
                if (argument != null && argument.Length > 0) {
                    command = command + " " + argument;
                }
                this.SendLine(command + terminator);
            }
            this.ReceiveUntilLine();
        }
        internal void SendEncodedText(string text, int mode) {
            this.Send(ArticleFormatter.GetBytes(text), mode);
        }
        internal void SendLine(string line) {
            this.SendLineStream(line, null);
        }
        internal void SendLineStream(string line, ByteStream output) {
            this.SendBytesWith(ArticleFormatter.GetBytes(line), 1, output);
        }
        internal void SendBytes(byte[] data) {
            this.Send(data, 1);
        }
        /// <summary>
        /// These send helpers all end in WriteChunk over the whole array; only SendBytesWith and
        /// SendLineStream can direct the bytes to a stream instead of the socket.
        /// </summary>
        protected internal void Send(byte[] data, int mode) {
            this.WriteChunk(data, 0, data.Length, mode, null);
        }
        internal void SendBytesWith(byte[] data, int mode, ByteStream output) {
            this.WriteChunk(data, 0, data.Length, mode, output);
        }
        /// <summary>
        /// With an output stream the bytes go to that stream, and for modes other than 1 they are
        /// also counted through OnSend; an IOException becomes code 304. Without an output stream
        /// the bytes go to the connection through SendInChunks.
        /// </summary>
        internal void WriteChunk(byte[] data, int offset, int count, int mode, ByteStream output) {
            if (output != null) {
                try {
                    output.Write(data, offset, count);
                    if (mode != 1) {
                        this.OnSend(count, data);
                    }
                } catch (System.IO.IOException ex) {
                    throw new CodedException(304, ex.Message);
                }
            } else {
                this.SendInChunks(data, offset, count, mode);
            }
        }
        /// <summary>
        /// Does nothing if GetSourceAddress() reports true. Otherwise it drops any partially
        /// received line and connects, waiting until the connection is up.
        /// </summary>
        internal void Abort() {
            lock (base.a) {
                if (this.GetSourceAddress()) {
                    return;
                }
                this.SetUsePlatformClient(false);
                // Dropping the buffered bytes keeps a partial line from an earlier exchange from
                // being read as the next reply.
                this.lineBuffer.Reset();
                this.ChangeConnection(true, true);
            }
        }
        /// <summary>
        /// Holds the lock while WaitForTimeout runs repeatedly, until GetSourceAddress reports
        /// false.
        /// </summary>
        internal void WaitForClose() {
            lock (base.a) {
                this.SetUsePlatformClient(true);
                do {
                    this.WaitForTimeout();
                } while (this.GetSourceAddress());
            }
        }
        /// <summary>
        /// Returns the text up to and including the CRLF before the first blank line. A terminator
        /// is appended first so IndexOf always finds one. "A: 1" CRLF "B: 2" gives index 10 and
        /// returns "A: 1" CRLF "B: 2" CRLF. Null or empty text gives "".
        /// </summary>
        protected internal static string ExtractHeader(string text) {
            if (text == null || text.Length == 0) {
                return "";
            }
            // Text that already ends in CR only needs LF CR LF to complete the blank-line
            // terminator.
            string terminated = text.EndsWith("\r") ? text + "\n\r\n" : text + "\r\n\r\n";
            int index = terminated.IndexOf("\r\n\r\n");
            return StringUtil2.Substring(terminated, 0, index + 2);
        }
        /// <summary>
        /// Base64-decodes the challenge, hashes it with an Md5Digest keyed by the secret's Latin-1
        /// bytes, and returns the Base64 of "user", a space and the lowercase hex digest, without
        /// line breaks.
        /// </summary>
        internal byte[] ComputeHmac(byte[] challenge, string user, string secret) {
            Base64Codec codec = new Base64Codec(null, base.a);
            codec.Format = 1;
            codec.SetLineBreaks(false);
            codec.SetEncoded(challenge);
            codec.DecodeEncoded();
            byte[] digest = new Md5Digest(StringUtil2.GetLatin1Bytes(secret)).ComputeHash(codec.GetPlain());
            string hex = "";
            for (int i = 0; i < digest.Length; ++i) {
                // Each byte is masked to 0 to 255 and written as lowercase hex; a single-digit
                // result gets a leading zero, so every byte gives exactly two characters.
                string part = StringUtil2.ToHex(digest[i] & 255).ToLower();
                hex += part.Length == 1 ? "0" + part : part;
            }
            // The same codec is reused for encoding, so the decoding settings above also apply to
            // the encoded reply.
            codec.SetPlain(StringUtil2.GetLatin1Bytes(user + " " + hex));
            codec.EncodePlain();
            return codec.GetEncoded();
        }
        /// <summary>
        /// True when received data has somewhere to go: either a destination stream or a non-empty
        /// target path.
        /// </summary>
        protected internal bool HasPendingData() {
            if (this.destinationStream == null) {
                return this.targetFilePath.Length != 0;
            }
            return true;
        }
        /// <summary>
        /// Prefers the remaining length of the underlying stream. When that fails with an IO error,
        /// Available() is used. Any other failure counts as 0. A missing source file throws code 303.
        /// </summary>
        protected internal long GetRemainingLength() {
            if (this.sourceStream != null) {
                try {
                    try {
                        // Length and Position of the underlying System.IO.Stream give the bytes
                        // left.
                        System.IO.Stream stream = this.sourceStream.baseStream;
                        return stream.Length - stream.Position;
                    } catch (System.IO.IOException) {
                    }
                    // Reached only after an IOException from the direct calculation.
                    return this.sourceStream.Available();
                } catch (Exception) {
                    return 0L;
                }
            } else {
                // With no stream and no path there is nothing to send, so the result is 0.
                if (this.sourceFilePath != null && this.sourceFilePath.Length > 0) {
                    FileHandle file = new FileHandle(this.sourceFilePath);
                    if (!file.Exists()) {
                        throw new CodedException(303, "Specified file does not exist.");
                    }
                    return file.Length;
                }
                return 0L;
            }
        }
        /// <summary>
        /// Opens the target file so writing starts at offset. Offset 0 deletes any existing file
        /// first for a fresh start; offset 1000 keeps the file, cuts it to 1000 bytes and seeks
        /// there, so new data follows the first 1000 bytes.
        /// </summary>
        protected internal virtual void OpenTargetFile(long offset) {
            try {
                if (offset == 0L) {
                    FileHandle file = new FileHandle(this.targetFilePath);
                    if (file.Exists()) {
                        file.Delete();
                    }
                }
                this.targetFileStream = new StreamSource(this.targetFilePath, "w");
                // SetLength drops anything beyond the resume point left over from an earlier,
                // longer write.
                this.targetFileStream.SetLength(offset);
                if (offset > 0L) {
                    this.targetFileStream.Seek(offset);
                }
            } catch (System.IO.IOException) {
                // Only IOException is turned into code 304; errorAction then decides whether it is
                // thrown.
                CodedException error = new CodedException(304, "Cannot open/write file \"" + this.targetFilePath + "\".");
                switch (this.errorAction) {
                    case 0:
                        throw error;
                    case 1:
                        this.y(error);
                        break;
                }
            }
        }
        /// <summary>
        /// The suffix must not be null, because WriteData reads its Length.
        /// </summary>
        protected internal void WriteChunkWithSuffix(byte[] data, byte[] suffix) {
            this.WriteData(data, 0, data.Length, suffix);
        }
        /// <summary>
        /// Writes to destinationStream when one is set, otherwise to the open target file. When
        /// neither is set the data is not written anywhere. A write failure closes the streams
        /// before code 304 is thrown.
        /// </summary>
        protected internal void WriteData(byte[] data, int offset, int count, byte[] suffix) {
            if (this.destinationStream != null) {
                try {
                    this.destinationStream.Write(data, offset, count);
                    if (suffix.Length != 0) {
                        this.destinationStream.WriteBytes(suffix);
                    }
                } catch (System.IO.IOException) {
                    this.CloseStreams();
                    throw new CodedException(304, "Cannot write to local stream.");
                }
            } else if (this.targetFileStream != null) {
                try {
                    this.targetFileStream.WriteRange(data, offset, count);
                    if (suffix.Length != 0) {
                        this.targetFileStream.Write(suffix);
                    }
                } catch (System.IO.IOException) {
                    this.CloseStreams();
                    throw new CodedException(304, "Cannot write file \"" + this.targetFilePath + "\".");
                }
            }
        }
        /// <summary>
        /// destinationStream belongs to the caller and is closed only when
        /// GetCloseStreamAfterTransfer allows it. The target file stream is opened by this class
        /// and is always closed. Both fields are cleared in finally even when Close fails.
        /// </summary>
        protected internal void CloseStreams() {
            if (this.destinationStream != null && this.GetCloseStreamAfterTransfer()) {
                try {
                    this.destinationStream.Close();
                } catch (System.IO.IOException) {
                } finally {
                    this.destinationStream = null;
                }
            }
            if (this.targetFileStream != null) {
                try {
                    this.targetFileStream.Close();
                } catch (System.IO.IOException) {
                } finally {
                    this.targetFileStream = null;
                }
            }
        }
        protected internal void ReadFileData(string path, int mode, int encoding, bool flag) {
            this.ReadFromSource(path, mode, encoding, flag, null);
        }
        /// <summary>
        /// A caller-supplied sourceStream takes precedence over path.
        /// </summary>
        protected internal void ReadFromSource(string path, int mode, int encoding, bool flag, ByteStream output) {
            if (this.sourceStream == null) {
                this.OpenAndSendFile(path, mode, encoding, flag, output);
            } else {
                this.SendAndClose(this.sourceStream, mode, encoding, flag, output);
            }
        }
        protected internal void ReadFileStream(string path, int mode, int encoding, bool flag) {
            this.OpenAndSendFile(path, mode, encoding, flag, null);
        }
        /// <summary>
        /// Sends a file: opens it buffered, with encoding 1 adding a DotUnstuffingStream layer, and
        /// copies it out through SendAndClose. An IOException raised anywhere in the try becomes
        /// code 303.
        /// </summary>
        protected internal void OpenAndSendFile(string path, int mode, int encoding, bool flag, ByteStream output) {
            ByteStream input = null;
            try {
                input = new BufferedInput(new FileInputStream(path));
                if (encoding == 1) {
                    input = new DotUnstuffingStream(input);
                }
                this.SendAndClose(input, mode, encoding, flag, output);
            } catch (System.IO.IOException) {
                throw new CodedException(303, "Cannot open file \"" + path + "\".");
            } finally {
                // The catch-all also covers a null input when opening the file failed, since Close
                // is then called on null.
                try {
                    input.Close();
                } catch (Exception) {
                }
            }
        }
        protected internal void SendStream(ByteStream input, int mode, int encoding, bool flag) {
            this.SendAndClose(input, mode, encoding, flag, null);
        }
        /// <summary>
        /// Copies input to the connection or to output and then closes input when it did not come
        /// from sourceStream, or when GetCloseStreamAfterTransfer allows closing it.
        /// </summary>
        protected internal void SendAndClose(ByteStream input, int mode, int encoding, bool flag, ByteStream output) {
            try {
                this.CopyStream(input, mode, output);
            } finally {
                if (this.sourceStream == null || this.GetCloseStreamAfterTransfer()) {
                    try {
                        input.Close();
                    } catch (Exception) {
                    }
                }
            }
        }
        /// <summary>
        /// Copies until ReadOrMinusOne returns -1. The chunk size is the int returned by
        /// base.CloseStreams(), or 65536 when that is 0.
        /// </summary>
        private void CopyStream(ByteStream input, int mode, ByteStream output) {
            byte[] chunk = new byte[base.CloseStreams() != 0 ? base.CloseStreams() : 65536];
            while (true) {
                int count;
                try {
                    // Read failures become code 305, so they are told apart from write failures,
                    // which become code 304.
                    count = input.ReadOrMinusOne(chunk, 0, chunk.Length);
                } catch (System.IO.IOException ex) {
                    throw new CodedException(305, ex.Message);
                }
                if (count == -1) {
                    break;
                }
                this.WriteChunk(chunk, 0, count, mode, output);
            }
        }
        internal bool TryReadLine() {
            return this.TryParseLine(true);
        }
        /// <summary>
        /// Looks for the terminator from GetAddressRange in lineBuffer. With consume, the bytes
        /// before it become received and the line plus its terminator leave the buffer: "OK" CRLF
        /// "NEXT" with a CRLF terminator sets received to "OK" and leaves "NEXT". An empty
        /// terminator never finds a line.
        /// </summary>
        internal bool TryParseLine(bool consume) {
            int index = -1;
            int terminatorLength = 0;
            byte[] terminator = this.GetAddressRange();
            if (terminator.Length != 0) {
                index = this.lineBuffer.IndexOfAll(terminator);
                terminatorLength = terminator.Length;
            }
            if (index != -1 && consume) {
                byte[] data = this.lineBuffer.GetBuffer();
                this.received = this.DecodeText(data, 0, index);
                this.lineBuffer.RemoveRange(0, index + terminatorLength);
            }
            return index != -1;
        }
        /// <summary>
        /// Clears received, returns at once when a complete line is already buffered, and otherwise
        /// waits until ProcessBytes sets received. When GetSourceAddress turns false first, base.o
        /// is thrown if set, otherwise a "Connection closed." CodedException.
        /// </summary>
        internal virtual void ReceiveUntilLine() {
            this.y();
            this.received = null;
            if (this.lineBuffer.GetLength() > 0 && this.TryReadLine()) {
                return;
            }
            this.SetUsePlatformClient(true);
            this.UpdateConnections(0);
            // received is null until a line has been parsed, so it alone decides when the wait
            // ends.
            while (this.received == null) {
                if (!this.GetSourceAddress()) {
                    throw base.o ?? new CodedException(ErrorGeneral, "Connection closed.");
                }
                this.WaitForTimeout();
            }
        }
        /// <summary>
        /// Like ReceiveUntilLine but waits only once, under the lock, so received can still be null
        /// afterwards and GetResponse then returns "".
        /// </summary>
        internal virtual void ReceiveOnce() {
            lock (base.a) {
                this.y();
                this.received = null;
                if (this.lineBuffer.GetLength() > 0 && this.TryReadLine()) {
                    return;
                }
                this.SetUsePlatformClient(true);
                this.WaitForTimeout();
                this.SetUsePlatformClient(false);
            }
        }
        /// <summary>
        /// Decodes as Latin-1, one character per byte; overridable for other encodings.
        /// </summary>
        protected internal virtual string DecodeText(byte[] data, int offset, int count) {
            return StringUtil2.ToLatin1String(data, offset, count);
        }
        /// <summary>
        /// When nothing is buffered and the data is final, the whole block becomes received without
        /// a terminator search. Otherwise bytes are buffered, and final data gets the terminator
        /// appended so the last partial line still completes. SetUsePlatformClient(false) runs only
        /// when a line was produced.
        /// </summary>
        public override void ProcessBytes(byte[] data, bool final) {
            if (this.lineBuffer.GetLength() == 0 & final) {
                this.received = this.DecodeText(data, 0, data.Length);
            } else {
                this.lineBuffer.AppendOrAssign(data);
                if (final) {
                    this.lineBuffer.AppendString(StringUtil2.ToLatin1String(this.GetAddressRange()));
                }
                if (!this.TryReadLine()) {
                    return;
                }
            }
            this.SetUsePlatformClient(false);
        }
        /// <summary>
        /// Bytes are counted only while base.o is null, and each call reports the new running total
        /// through OnChunk with direction 0.
        /// </summary>
        public override void OnSend(int count, byte[] data) {
            if (base.o == null) {
                this.bytesTransferred += count;
                this.OnChunk(0, this.bytesTransferred, data);
            }
        }
        /// <summary>
        /// Returns -1 when current exceeds total. A total of 0 with current 0 counts as complete and
        /// gives 100.
        /// </summary>
        internal static int ComputePercent(long current, long total) {
            if (current > total) {
                return -1;
            }
            if (total == 0L) {
                return 100;
            }
            // current 1 and total 3 give 33, since the multiplication comes before the integer
            // division; current 50 and total 200 give 25.
            return (int)(current * 100L / total);
        }
        /// <summary>
        /// These empty virtual hooks are called by transfer code and do nothing unless a subclass
        /// overrides them.
        /// </summary>
        public override void OnStatus(int level, string message) {
        }
        public virtual void OnStatusText(int code, string text) {
        }
        public virtual void OnProgressStep(int percent) {
        }
        /// <summary>
        /// Copies the given range first, so OnChunk receives an array of exactly count bytes.
        /// </summary>
        public virtual void ReportChunk(int direction, long total, byte[] data, int offset, int count) {
            this.OnChunk(direction, total, StringUtil2.CopyRange(data, offset, count));
        }
        public virtual void OnChunk(int direction, long total, byte[] data) {
        }
        public virtual void OnFinished(int code) {
        }
        /// <summary>
        /// Latin-1 bytes of a single space and of a single dash, shared by all instances.
        /// </summary>
        protected internal static byte[] SpaceBytes = StringUtil2.GetLatin1Bytes(" ");
        protected internal static byte[] DashBytes = StringUtil2.GetLatin1Bytes("-");
    }
    /// <summary>
    /// Tracks a transfer total and the last computed percent. The percent is -1 until a valid
    /// update and again after Reset.
    /// </summary>
    internal class ProgressTracker {
        public void SetTotal(long value) {
            this.total = value;
        }
        public void Reset() {
            this.total = 0L;
            this.percent = -1;
        }
        /// <summary>
        /// Recomputes only when both total and current are above 0 and otherwise returns the
        /// previous value; total 400 and current 100 give 25, while total 0 keeps -1 after a Reset.
        /// </summary>
        internal int UpdatePercent(long current) {
            if (this.total > 0L && current > 0L) {
                this.percent = (int)(100L * current / this.total);
            }
            return this.percent;
        }
        internal long total;
        private int percent = -1;
    }
}
