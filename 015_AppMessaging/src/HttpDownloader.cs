/*
 * Implements an HTTP client that sends GET, POST, PUT, HEAD and DELETE requests and stores the
 * reply in memory or in a local file. A request can go over the component's own socket code,
 * through the System.Net.Http client, or over an HTTP/2 session. Each public verb sets the URL and
 * calls DoAction. PerformAction then loops: it builds authorization, sends through SendRequest,
 * and retries when a redirect or an authentication challenge allows it. For HTTP/1.x, received
 * lines and blocks enter RaiseDataReceived, which moves responseState from status line to headers,
 * body and done. ProcessHeader turns response headers into shared fields that CheckStatus,
 * TryRedirect and TryAuthenticate read after each attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace App.Messaging {
    /// <summary>
    /// Holds all request, connection and response state for one client. Only one action can run at
    /// a time, because PerformAction refuses a second call while currentAction is nonzero. Field
    /// initializers run only at construction, so a field that must go back to its default on Reset
    /// also has to be assigned in Initialize.
    /// </summary>
    internal class HttpDownloader : HttpClientBase {
        /// <summary>
        /// Sent as the User-Agent header and passed to the firewall settings. SetUserAgent with an
        /// empty string stops BuildHeaders from sending any User-Agent line.
        /// </summary>
        public const string DefaultUserAgent = "IPWorks HTTP Component - www.nsoftware.com";
        /// <summary>
        /// Error numbers carried by MailException. PerformAction treats 151 and 157 (and 32000) as
        /// failures that may still be retried through TryRedirect or TryAuthenticate. The other
        /// codes end the action.
        /// </summary>
        public const int ErrorProtocol = 151;
        public const int ErrorNoServer = 152;
        public const int ErrorInvalidScheme = 153;
        public const int ErrorBusy = 143;
        public const int ErrorCode155 = 155;
        public const int ErrorInvalidCookieIndex = 156;
        public const int ErrorProxy = 157;
        public const int ErrorAuthentication = 160;
        public const int ErrorHttp2Unsupported = 161;
        public const int ErrorCode162 = 162;
        /// <summary>
        /// Stored by TryRedirect when a Location header arrives after the maxRedirectAttempts
        /// budget has run out.
        /// </summary>
        public const int ErrorTooManyRedirects = 310;
        protected internal const int DefaultHttpPort = 80;
        protected internal const int DefaultHttpsPort = 443;
        /// <summary>
        /// Same values as the literals that responseState takes in the HTTP/1 reader: 0 waits for a
        /// status line, 1 reads header lines, 2 reads the body and 3 marks the reply as complete.
        /// The HTTP/2 path also uses 4 for end of stream, which has no named constant.
        /// </summary>
        protected internal const int ParseStateStatus = 0;
        protected internal const int ParseStateHeaders = 1;
        protected internal const int ParseStateBody = 2;
        protected internal const int ParseStateDone = 3;
        /// <summary>
        /// Same values as the literals in transferMode: 0 means the body framing is not known yet
        /// and 1 counts down a Content-Length. 2 waits for a chunk-size line, 3 reads chunk data
        /// and 4 reads trailer lines after the zero-size chunk.
        /// </summary>
        protected internal const int TransferUnknown = 0;
        protected internal const int TransferContentLength = 1;
        protected internal const int TransferChunkHeader = 2;
        protected internal const int TransferChunkData = 3;
        protected internal const int TransferTrailer = 4;
        /// <summary>
        /// Same values as outputMode: 1 appends body bytes to transferredData and 2 writes them to
        /// the local file. 0 drops them, which happens after a local file write has failed
        /// mid-transfer.
        /// </summary>
        public const int OutputNone = 0;
        public const int OutputMemory = 1;
        public const int OutputFile = 2;
        /// <summary>
        /// Same values as currentAction and the argument to DoAction. The verb methods pass these
        /// numbers as literals. PerformAction disconnects when given 0, and for 4 it only calls
        /// ResetProperties without sending anything.
        /// </summary>
        internal const int ActionNone = 0;
        internal const int ActionGet = 1;
        internal const int ActionPost = 2;
        internal const int ActionHead = 3;
        internal const int ActionReset = 4;
        internal const int ActionPut = 5;
        internal const int ActionDelete = 6;
        /// <summary>
        /// Values returned by proxy.GetScheme() in ProcessHeader, TryAuthenticate and
        /// BuildProxyAuthorization. The proxy scale puts automatic at 6, while the server scale
        /// below uses 6 for OAuth and 7 for automatic, so the two sets cannot be swapped.
        /// </summary>
        internal const int ProxyAuthBasic = 0;
        internal const int ProxyAuthDigest = 1;
        internal const int ProxyAuthProprietary = 2;
        internal const int ProxyAuthNone = 3;
        internal const int ProxyAuthNtlm = 4;
        internal const int ProxyAuthNegotiate = 5;
        internal const int ProxyAuthAutomatic = 6;
        /// <summary>
        /// Values of authScheme. BuildAuthorization builds headers for 0, 1, 4 and 5 only. 2 means
        /// the caller supplied a raw Authorization value, which BuildAuthorization leaves as it is.
        /// </summary>
        public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOAuth = 6;
        public const int AuthAutomatic = 7;
        /// <summary>
        /// Values of followRedirects as TryRedirect reads them: 1 follows any Location and 2
        /// follows only when the scheme stays the same. Every other value, including 3, follows
        /// none there. ApplyUrl also treats 1 specially when it decides whether to keep
        /// credentials.
        /// </summary>
        public const int RedirectNever = 0;
        public const int RedirectAlways = 1;
        public const int RedirectSameScheme = 2;
        public const int RedirectCustom = 3;
        /// <summary>
        /// WriteLog passes a message on only when its level is at or below logLevel. With the
        /// default of 1, only LogInfo and LogStatus messages reach OnLog.
        /// </summary>
        public const int DefaultLogLevel = 1;
        /// <summary>
        /// Category strings passed with each log line, so a listener can tell request and response
        /// traffic, headers and bodies, and proxy and firewall exchanges apart.
        /// </summary>
        public const string LogTypeInfo = "Info";
        public const string LogTypeRequestHeaders = "RequestHeaders";
        public const string LogTypeResponseHeaders = "ResponseHeaders";
        public const string LogTypeRequestBody = "RequestBody";
        public const string LogTypeResponseBody = "ResponseBody";
        public const string LogTypeProxyRequest = "ProxyRequest";
        public const string LogTypeProxyResponse = "ProxyResponse";
        public const string LogTypeFirewallRequest = "FirewallRequest";
        public const string LogTypeFirewallResponse = "FirewallResponse";
        internal const int VersionIndex10 = 0;
        internal const int VersionIndex11 = 1;
        internal const int VersionIndex20 = 2;
        /// <summary>
        /// SendRequest, BuildHeaders, RaiseDataReceived and SetHttpVersion compare httpVersion with
        /// these exact strings. ValidateHttpVersion rejects any other value with error 202.
        /// </summary>
        internal const string HttpVersion10 = "1.0";
        internal const string HttpVersion11 = "1.1";
        internal const string HttpVersion20 = "2.0";
        internal const int ProxyModeNone = 0;
        internal const int ProxyModeHttp = 1;
        internal const int ProxyModeHttps = 2;
        internal const int ProxyModeSocks = 3;
        internal const string ProxyHeaderPrefix = "x-nsproxy-";
        /// <summary>
        /// Levels used by WriteLog: LogInfo writes at 1, LogVerbose at 2 and LogDebug at 3. Raw
        /// header and body dumps are written only when logLevel is 3 or more.
        /// </summary>
        public const int LogLevelNone = 0;
        public const int LogLevelInfo = 1;
        public const int LogLevelVerbose = 2;
        public const int LogLevelDebug = 3;

        /// <summary>
        /// Nonzero while PerformAction runs, so a second call fails with 143. CheckStatus changes
        /// it to 1 (GET) after a 303, or after a 302 with GetOn302Redirect, so that the redirected
        /// retry is sent without a body.
        /// </summary>
        private int currentAction;
        /// <summary>
        /// Shared between the send methods, which busy-wait on DoEvents, and the receive callbacks
        /// RaiseDataReceived and OnHttp2Event, which advance it as data arrives.
        /// </summary>
        protected internal int responseState;
        /// <summary>
        /// How the response body is framed. ProcessHeader sets it from Content-Length or
        /// Transfer-Encoding, and the chunk parser in RaiseDataReceived and UpdateReadMode moves it
        /// between the size-line, data and trailer states.
        /// </summary>
        private int transferMode;
        protected internal int outputMode;
        /// <summary>
        /// Bytes still expected, either for the whole Content-Length body or for the current chunk.
        /// When it reaches zero, UpdateReadMode ends the body or goes back to reading a chunk-size
        /// line.
        /// </summary>
        private long bytesRemaining;
        /// <summary>
        /// Counts received body bytes before decompression, so with gzip it tracks wire bytes
        /// rather than the inflated size. It drives progress events and the BytesTransferred
        /// option.
        /// </summary>
        private long bytesTransferred;
        private bool keepAlive;
        /// <summary>
        /// Stops BuildHeaders from sending Connection: close. It is set whenever NTLM or Negotiate
        /// is the scheme, and by ParseAuthChallenge on any challenge, so that a multi-leg handshake
        /// can stay on one socket.
        /// </summary>
        private bool connectionPersistent;
        private bool useChunkedEncoding;
        private TransferEncoder urlEncoder;
        private bool encodeUrl;
        private bool encodeRedirectLocation;
        private bool getOn302Redirect;
        private int followRedirects;
        private bool usePlatformHttpClient;
        private bool interrupted;
        /// <summary>
        /// True while reading the body of a 401 or 407 reply. Progress events are not raised for
        /// that body, because a retry is expected to replace it.
        /// </summary>
        private bool authChallengeResponse;
        private bool append;
        /// <summary>
        /// Counts authentication retries within one DoAction. HasRequestBody holds back the Digest
        /// body until this is above zero, and DoAction sets it back to zero when the action
        /// finishes.
        /// </summary>
        private int authAttempts;
        private bool keepCookiesOnUrlChange;
        private Http2Session http2Session;
        /// <summary>
        /// Upper limit on the bytes kept in transferredData when output goes to memory; 0 means
        /// there is no limit. Bytes past the limit are still counted and passed to progress events.
        /// </summary>
        private long maxTransferredData;
        /// <summary>
        /// The last request header block as encoded bytes. The SentHeaders option returns it with
        /// the fields named in secureHeaderFields masked.
        /// </summary>
        protected internal byte[] sentHeaders;
        /// <summary>
        /// Null unless the TransferredRequest option is on. When it is on, it collects request
        /// bytes that pass through RaiseReserved and the platform-client body path.
        /// </summary>
        protected internal ByteBuffer5 transferredRequest;
        private IHttpEvents events;
        /// <summary>
        /// Decompression state. ProcessHeader creates it when Content-Encoding names gzip or
        /// deflate, Decompress uses it, and ResetDecompression clears it before every attempt and
        /// at the end of an action.
        /// </summary>
        private DeflateInflateEngine inflater;
        private MemoryStreamBuffer inflatedData;
        private bool gzipHeaderParsed;
        /// <summary>
        /// When set, the request line and the HTTP/2 :path carry the whole url instead of urlPath,
        /// and BuildHeaders adds no Host line.
        /// </summary>
        private bool absoluteUri;
        private bool allowIdenticalRedirectUrl;
        private bool negotiateComplete;
        /// <summary>
        /// When set, a Negotiate setup accepts an NTLM challenge, and BuildAuthorization then
        /// builds an NTLM header for it. The AllowNTLMFallback option also copies this value into
        /// authenticateAfterHeader.
        /// </summary>
        private bool allowNtlmFallback;
        /// <summary>
        /// Gates both the Accept-Encoding request header and the handling of Content-Encoding in
        /// replies, so a reply is decompressed only when the request offered compression.
        /// </summary>
        private bool allowCompression = true;
        private string url = "";
        private string urlScheme = "";
        private string urlServer = "";
        private string urlPath = "";
        private bool encodeQueryString = true;
        private string redirectLocation = "";
        private string user = "";
        private string password = "";
        private string authorization = "";
        private string accept = "";
        private string acceptEncoding = "gzip, deflate";
        private string from = "";
        private string ifModifiedSince = "";
        private string referer = "";
        private string pragma = "";
        private string otherHeaders = "";
        private string statusLine = "";
        private string httpVersion = "1.1";
        private string userAgent = DefaultUserAgent;
        private string negotiatedHttpVersion = "";
        private string wwwAuthenticate = "";
        private string proxyAuthenticate = "";
        /// <summary>
        /// Scheme word from the last NTLM or Negotiate challenge. BuildAuthorization and
        /// BuildProxyAuthorization put it in front of the NTLM token they send back.
        /// </summary>
        private string authSchemeName = "NTLM";
        /// <summary>
        /// Token that follows the scheme word in the last challenge. It is empty before the first
        /// round trip, and TryAuthenticate and HasRequestBody read it to tell whether a handshake
        /// is still going on.
        /// </summary>
        private string authChallenge = "";
        /// <summary>
        /// When true, NTLM and Negotiate headers are built only after a WWW-Authenticate challenge
        /// has arrived. When false, the first request already carries a token.
        /// </summary>
        private bool authenticateAfterHeader = true;
        /// <summary>
        /// When true, the body is held back during Digest, NTLM and Negotiate handshakes and
        /// Content-Length: 0 is sent instead. HasRequestBody applies this rule.
        /// </summary>
        private bool postDataAfterNegotiate = true;
        private bool proxyAuthenticateAfterHeader = true;
        /// <summary>
        /// Digest state kept apart for the server and the proxy, so their nonces and counters do
        /// not mix. ApplyUrl and ClearRequestState clear both sessions.
        /// </summary>
        private DigestAuthenticator2 digestAuth = new DigestAuthenticator2();
        private DigestAuthenticator2 proxyDigestAuth = new DigestAuthenticator2();
        /// <summary>
        /// Port of the current URL. defaultPort is used when a URL gives no port and is switched
        /// between 80 and 443 by ApplyUrl from the scheme prefix.
        /// </summary>
        private int urlPort = 80;
        private int defaultPort = 80;
        protected internal string defaultScheme = "http";
        /// <summary>
        /// Bytes sent before any upload stream or attached file. An empty array means there is no
        /// inline body.
        /// </summary>
        private byte[] postData = PlatformInfo.EmptyBytes;
        private string range = "";
        private string contentType = "";
        private string returnedContentType = "";
        private string proxyScheme = "";
        private string httpMethod = "";
        private string requestMethod = "";
        private ObjectList3 cookies = new ObjectList3();
        /// <summary>
        /// A one-shot Cookie value set through the HttpCookies option. BuildHeaders sends it
        /// instead of the stored cookies and then empties it, so it applies to one header build
        /// only.
        /// </summary>
        private string httpCookies = "";
        private ByteBuffer5 transferredHeaders = new ByteBuffer5();
        private ByteBuffer5 transferredData = new ByteBuffer5();
        protected internal CredentialSettings proxy = new CredentialSettings();
        /// <summary>
        /// -1 means no limit. Otherwise StoreCookie stops appending new cookies once the list holds
        /// this many, although a cookie equal to one already stored still replaces it.
        /// </summary>
        private int maxHttpCookies = -1;
        /// <summary>
        /// -1 means no limit. Otherwise AddResponseHeader keeps only the first maxHeaders entries
        /// in parsedHeaders, but still raises OnHeader for every header.
        /// </summary>
        private int maxHeaders = -1;
        /// <summary>
        /// Remembers whether the last named header went past maxHeaders, so that its continuation
        /// lines are left out as well.
        /// </summary>
        private bool headerDropped;
        protected internal ObjectList3 parsedHeaders = new ObjectList3();
        /// <summary>
        /// -1 when the reply is not compressed. Otherwise it holds the format that ProcessHeader
        /// chose from Content-Encoding, and Decompress checks it to decide whether a gzip header
        /// must be skipped first.
        /// </summary>
        private int compressionFormat = -1;
        private byte[] inflateBuffer = PlatformInfo.EmptyBytes;
        private ByteBuffer5 gzipHeaderBuffer = new ByteBuffer5();
        /// <summary>
        /// Number of Location hops PerformAction will follow in one action before TryRedirect
        /// stores error 310.
        /// </summary>
        private int maxRedirectAttempts = 20;
        /// <summary>
        /// Buffer size for each outgoing chunk when chunked encoding is on. Setting it through the
        /// ChunkSize option also changes the HTTP/2 maximum frame size, which in turn sizes
        /// SendHttp2Body's buffer.
        /// </summary>
        private int chunkSize = 16384;
        /// <summary>
        /// URL scheme names compared without regard to case. PrepareConnection accepts only these
        /// two, and subclasses can rename them.
        /// </summary>
        protected internal string httpSchemeName = "HTTP";
        protected internal string httpsSchemeName = "HTTPS";
        /// <summary>
        /// Comma-separated header names whose values the SentHeaders option replaces with
        /// asterisks.
        /// </summary>
        private string secureHeaderFields = "";
        /// <summary>
        /// When false, SendHttp2Request fails with 161 instead of falling back to HTTP/1.1 if the
        /// server does not choose h2.
        /// </summary>
        private bool allowHttpFallback = true;
        private int logLevel = 1;

        /// <summary>
        /// Events are delivered only when the owner implements IHttpEvents; otherwise every Raise
        /// method below does nothing. Initialize runs after the base constructor because it builds
        /// an encoder that needs ownerComponent.
        /// </summary>
        public HttpDownloader(object owner, object sink) : base(owner, sink) {
            if (owner is IHttpEvents) {
                events = (IHttpEvents)owner;
            }
            Initialize();
        }

        /// <summary>
        /// Restores every field to its default, then builds a new URL encoder and HTTP/2 session.
        /// ClearRequestState comes after them because it resets the session and would fail if the
        /// session were still null.
        /// </summary>
        public void Initialize() {
            currentAction = 0;
            responseState = 0;
            transferMode = 0;
            outputMode = 0;
            bytesRemaining = 0L;
            bytesTransferred = 0L;
            keepAlive = false;
            connectionPersistent = false;
            allowCompression = true;
            useChunkedEncoding = false;
            url = "";
            urlScheme = "";
            urlServer = "";
            urlPath = "";
            urlEncoder = null;
            encodeUrl = false;
            encodeQueryString = true;
            encodeRedirectLocation = false;
            getOn302Redirect = false;
            followRedirects = 0;
            redirectLocation = "";
            user = "";
            password = "";
            authorization = "";
            accept = "";
            acceptEncoding = "gzip, deflate";
            from = "";
            ifModifiedSince = "";
            referer = "";
            pragma = "";
            otherHeaders = "";
            statusLine = "";
            httpVersion = "1.1";
            userAgent = DefaultUserAgent;
            usePlatformHttpClient = false;
            interrupted = false;
            authChallengeResponse = false;
            append = false;
            authAttempts = 0;
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            authSchemeName = "NTLM";
            authChallenge = "";
            authenticateAfterHeader = true;
            postDataAfterNegotiate = true;
            keepCookiesOnUrlChange = false;
            proxyAuthenticateAfterHeader = true;
            digestAuth = new DigestAuthenticator2();
            proxyDigestAuth = new DigestAuthenticator2();
            http2Session = null;
            urlPort = 80;
            defaultPort = 80;
            defaultScheme = "http";
            postData = PlatformInfo.EmptyBytes;
            range = "";
            contentType = "";
            returnedContentType = "";
            proxyScheme = "";
            httpMethod = "";
            requestMethod = "";
            maxTransferredData = 0L;
            sentHeaders = null;
            transferredRequest = null;
            cookies = new ObjectList3();
            httpCookies = "";
            transferredHeaders = new ByteBuffer5();
            transferredData = new ByteBuffer5();
            proxy = new CredentialSettings();
            maxHttpCookies = -1;
            maxHeaders = -1;
            parsedHeaders = new ObjectList3();
            inflater = null;
            compressionFormat = -1;
            inflatedData = null;
            inflateBuffer = PlatformInfo.EmptyBytes;
            gzipHeaderParsed = false;
            gzipHeaderBuffer = new ByteBuffer5();
            absoluteUri = false;
            maxRedirectAttempts = 20;
            chunkSize = 16384;
            httpSchemeName = "HTTP";
            httpsSchemeName = "HTTPS";
            allowIdenticalRedirectUrl = false;
            negotiateComplete = false;
            secureHeaderFields = "";
            // Shared encoder for URL paths and queries. '&' is escaped, and EncodeUrlPart changes
            // the '/' and '=' settings on each call.
            urlEncoder = new TransferEncoder(null, ownerComponent);
            urlEncoder.SetFormat(3);
            urlEncoder.SetEscape('&', true);
            // Must exist before ClearRequestState runs below, because that method calls
            // http2Session.Reset().
            http2Session = new Http2Session(this);
            // Kept off while no reply is being read. ReadResponse and SendHttp2Request switch it
            // on while they wait for data, and ReadResponse switches it off again in its finally
            // block.
            SetSendEnabled(false);
            defaultRemotePort = 80;
            ClearRequestState();
            logLevel = 1;
        }

        /// <summary>
        /// A full reset: all settings, credentials and cookies go back to their defaults, not only
        /// the per-request state.
        /// </summary>
        public override void Reset() {
            Initialize();
        }

        /// <summary>
        /// Disposes the URL encoder before the base class releases its own resources.
        /// </summary>
        public override void DisposeResources(bool disposing) {
            if (urlEncoder != null) {
                urlEncoder.Dispose();
            }
            base.DisposeResources(disposing);
        }

        /// <summary>
        /// Turning keep-alive off closes a live connection at once, so the next request starts on a
        /// new socket.
        /// </summary>
        public void SetKeepAlive(bool value) {
            keepAlive = value;
            if (!value && IsConnected()) {
                Disconnect();
            }
        }

        public bool GetKeepAlive() {
            return keepAlive;
        }

        /// <summary>
        /// The value follows 'bytes=' in a Range header, for example '0-499', and is sent only for
        /// HTTP 1.1 and 2.0. Once it is set, CheckStatus fails any reply that is not 206.
        /// </summary>
        public void SetRange(string value) {
            range = value != null ? value : "";
        }

        public string GetRange() {
            return range;
        }

        public string GetRawAuthorization() {
            return authorization;
        }

        /// <summary>
        /// Sets the raw value without changing authScheme. SetAuthorization, by contrast, also
        /// switches the scheme to 2.
        /// </summary>
        public void SetRawAuthorization(string value) {
            authorization = value;
        }

        /// <summary>
        /// See the authenticateAfterHeader field. BuildAuthorization reads this value for NTLM and
        /// Negotiate.
        /// </summary>
        public void SetAuthenticateAfterHeader(bool value) {
            authenticateAfterHeader = value;
        }

        public bool GetAuthenticateAfterHeader() {
            return authenticateAfterHeader;
        }

        /// <summary>
        /// See HasRequestBody, which is the only place this setting is read.
        /// </summary>
        public void SetPostDataAfterNegotiate(bool value) {
            postDataAfterNegotiate = value;
        }

        public bool GetPostDataAfterNegotiate() {
            return postDataAfterNegotiate;
        }

        /// <summary>
        /// When true, a download to a local file starts writing at the file's current length (see
        /// GetLocalFileOffset), so an earlier partial download is continued.
        /// </summary>
        public void SetAppend(bool value) {
            append = value;
        }

        public bool GetAppend() {
            return append;
        }

        /// <summary>
        /// Sets the URL and runs the action to completion on the calling thread. Setting the URL
        /// can drop the connection or clear cookies when the origin changes.
        /// </summary>
        public virtual void Delete(string value) {
            SetUrl(value);
            DoAction(6);
        }

        /// <summary>
        /// Sends GET. Any post data, upload stream or attached file is left out of the request
        /// headers, because BuildHeaders skips body headers for action 1.
        /// </summary>
        public virtual void Get(string value) {
            SetUrl(value);
            DoAction(1);
        }

        public void Head(string value) {
            SetUrl(value);
            DoAction(3);
        }

        /// <summary>
        /// Sets the interrupted flag before the base class does its own handling.
        /// </summary>
        public override void Dispose7() {
            interrupted = true;
            base.Dispose7();
        }

        /// <summary>
        /// Sends POST. Post data goes first, followed by the upload stream or else the attached
        /// file, as one body.
        /// </summary>
        public virtual void Post(string value) {
            SetUrl(value);
            DoAction(2);
        }

        public virtual void Put(string value) {
            SetUrl(value);
            DoAction(5);
        }

        /// <summary>
        /// Runs action 4. PerformAction skips authorization and sending for it and only calls
        /// ResetProperties, which clears URL, headers, body, credentials and cookies.
        /// </summary>
        public void ResetRequest() {
            DoAction(4);
        }

        /// <summary>
        /// Searches the list from the start using HttpCookieEntry.Equals and returns the index of
        /// the first match, or -1 when no entry matches.
        /// </summary>
        public int FindCookie(HttpCookieEntry cookie) {
            for (int index = 0; index < cookies.GetCount(); index++) {
                if (cookie.Equals(cookies.GetAt(index))) {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Keeps only the entries whose IsUserDefined is true and drops the rest. It does nothing
        /// when DontClearCookiesOnUrlChange is on or the list is empty. SetUrlServer, SetUrlPort
        /// and ApplyUrl call it when the server or port changes.
        /// </summary>
        public void ClearCookies() {
            if (keepCookiesOnUrlChange || cookies.GetCount() == 0) {
                return;
            }
            ObjectList3 kept = new ObjectList3();
            for (int index = 0; index < cookies.GetCount(); index++) {
                HttpCookieEntry cookie = (HttpCookieEntry)cookies.GetItem(index);
                if (cookie.IsUserDefined()) {
                    kept.Append(cookie);
                }
            }
            cookies = kept;
        }

        /// <summary>
        /// Builds a cookie from the name and value. If FindCookie finds an equal entry, that entry
        /// is replaced in place; otherwise the cookie is appended. Unlike StoreCookie, the
        /// MaxHTTPCookies limit does not apply here.
        /// </summary>
        public void SetCookie(string name, string value) {
            HttpCookieEntry cookie = new HttpCookieEntry(name, value, "", "", "", false, true);
            int index = FindCookie(cookie);
            if (index == -1) {
                cookies.Append(cookie);
                return;
            }
            cookies.SetAt(cookie, index);
        }

        /// <summary>
        /// Passing a stream clears the attached file name, so that only one upload source is in
        /// effect.
        /// </summary>
        public void SetUploadStream(ByteStream2 stream) {
            AttachUploadStream(stream);
            if (stream != null) {
                base.attachedFile = "";
            }
        }

        /// <summary>
        /// Passing a stream clears the local file name, so that HasLocalFile in the base class does
        /// not still point at a file path.
        /// </summary>
        public void SetDownloadStream(ByteStream2 stream) {
            AttachDownloadStream(stream);
            if (stream != null) {
                base.localFile = "";
            }
        }

        /// <summary>
        /// Reads the system proxy entry for the scheme through GetProxyHostFor and GetProxyPortFor
        /// and maps it to a firewall kind: 7 for http, 1 for https and 3 for socks. A missing host
        /// or a zero port gives kind 0. Switching from a configured proxy scheme to an empty one
        /// first resets the request properties.
        /// </summary>
        private void ConfigureProxy(string scheme) {
            if (proxyScheme.Length != 0 && scheme.Length == 0) {
                ResetProperties();
            }
            proxyScheme = scheme;
            if (base.firewallSettings == null) {
                base.firewallSettings = new ProxyFirewall();
            }
            base.firewallSettings.SetHost(GetProxyHostFor(scheme));
            base.firewallSettings.SetPort(GetProxyPortFor(scheme));
            string host = base.firewallSettings.GetHost();
            int port = base.firewallSettings.GetPort();
            if (host.Length == 0 || port == 0) {
                base.firewallSettings.SetKind(0);
                return;
            }
            if (scheme.Equals("http")) {
                base.firewallSettings.SetKind(7);
                return;
            }
            if (scheme.Equals("https")) {
                base.firewallSettings.SetKind(1);
                return;
            }
            if (scheme.Equals("socks")) {
                base.firewallSettings.SetKind(3);
                return;
            }
            base.firewallSettings.SetKind(0);
        }

        private string GetProxyHostFor(string scheme) {
            if (!CredentialSettings.IsDelegationAllowed(raiseProxyReadErrors)) {
                return "";
            }
            PathTokenizer tokens = new PathTokenizer(CredentialSettings.GetProxyChallenge(raiseProxyReadErrors), ";");
            while (tokens.HasMoreTokens()) {
                string entry = tokens.NextToken();
                int separator = entry.IndexOf("=");
                if (separator < 0) {
                    separator = entry.IndexOf("://");
                    if (separator >= 0) {
                        separator += 2;
                    }
                }
                int colon = entry.LastIndexOf(":");
                if (separator < 0 && colon > -1 && !scheme.Equals("socks")) {
                    return StringUtilities.Slice(entry, 0, colon);
                }
                if (colon > -1 && entry.StartsWith(scheme + "=")) {
                    return StringUtilities.Slice(entry, separator + 1, colon);
                }
                if (colon > 0 && entry.StartsWith(scheme + "://")) {
                    return StringUtilities.Slice(entry, separator + 1, colon);
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the same entries and parses the digits after the last colon; for example
        /// 'https=p1:8443' gives 8443 for https. An entry with no '=' gives its port to any scheme
        /// except socks. Text after the colon that is not a number makes int.Parse throw.
        /// </summary>
        private int GetProxyPortFor(string scheme) {
            if (!CredentialSettings.IsDelegationAllowed(raiseProxyReadErrors)) {
                return 0;
            }
            PathTokenizer tokens = new PathTokenizer(CredentialSettings.GetProxyChallenge(raiseProxyReadErrors), ";");
            int port = 0;
            while (tokens.HasMoreTokens()) {
                string entry = tokens.NextToken();
                int separator = entry.IndexOf("=");
                int colon = entry.LastIndexOf(":");
                if (colon > -1) {
                    if (separator < 0 && !scheme.Equals("socks") || entry.StartsWith(scheme + "=")) {
                        return int.Parse(StringUtilities.SliceFrom(entry, colon + 1).Trim());
                    }
                }
            }
            return port;
        }

        /// <summary>
        /// Tries the proxy for the given scheme and falls back to a socks entry when none is found.
        /// For http and https, a proxy that was found is moved into the proxy settings and the
        /// firewall kind is set back to 0. After that, PrepareConnection connects to the proxy
        /// directly and BuildHeaders writes absolute request URIs.
        /// </summary>
        public void ApplySystemProxy(string scheme) {
            ConfigureProxy(scheme);
            if (base.firewallSettings.GetKind() == 0) {
                ConfigureProxy("socks");
                return;
            }
            if (scheme.Equals("http") || scheme.Equals("https")) {
                proxy.SetDomain(base.firewallSettings.GetHost());
                proxy.SetPort(base.firewallSettings.GetPort());
                base.firewallSettings.SetKind(0);
            }
        }

        /// <summary>
        /// Runs only before a new connection is opened. It checks the URL, chooses a direct
        /// connection, a forwarding proxy or a tunnelling firewall, sets the remote host and port
        /// to match, and logs one summary line with the password masked.
        /// </summary>
        private void PrepareConnection(string method) {
            // An empty server means that no URL was set or that the URL had no host part; this is
            // error 152.
            if (urlServer.Length == 0) {
                throw new MailException(152, "No server specified in URL.");
            }
            if (!StringHelper.EqualsIgnoreCase(urlScheme, httpSchemeName) && !StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName)) {
                throw new MailException(153, "Specified URLScheme (" + urlScheme + ") is invalid.");
            }
            string message = "Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetUrl();
            string proxyInfo = "";
            // With automatic proxy detection, a cached credential for this endpoint means no
            // system proxy is applied, and any proxy host left from an earlier request is cleared.
            if (proxy.IsAutoProxyDetection()) {
                if (!CredentialSettings.IsCredentialCached(urlServer, urlPort, urlScheme)) {
                    ApplySystemProxy(urlScheme);
                } else {
                    if (base.firewallSettings != null) {
                        base.firewallSettings.SetKind(0);
                    }
                    if (proxy.GetDomain().Length > 0) {
                        proxy.SetDomain("");
                    }
                }
            }
            // When the endpoint matches the proxy exception list, both the firewall and proxy
            // pre-authentication are turned off for this connection.
            bool bypassed = CredentialSettings.IsProxyBypassed(GetProxyExceptions(), urlServer, urlPort, urlScheme);
            if (base.firewallSettings != null) {
                base.firewallSettings.SetEnabled(!bypassed);
            }
            if (proxy != null) {
                proxy.SetPreAuthenticate(!bypassed);
            }
            // Forwarding proxy (impersonation setting other than 3): the TCP connection goes to
            // the proxy itself, and BuildHeaders later writes the absolute URL in the request
            // line.
            if (proxy.GetDomain().Length > 0 && proxy.GetImpersonationFor(StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName)) != 3 && !bypassed) {
                base.firewallSettings.SetKind(0);
                SetRemoteHost(proxy.GetDomain());
                SetRemotePort(proxy.GetPort());
                proxyInfo = string.Concat(new object[] { " via proxy server '", proxy.GetDomain(), ":", proxy.GetPort(), "' with credentials '", proxy.GetUserName(), "\\", MaskPassword(proxy.GetPassword()), "' (", proxy.SchemeName(), ")" });
            } else {
                SetRemoteHost(urlServer);
                SetRemotePort(urlPort);
            }
            if (!StringUtilities.IsNullOrEmpty(userAgent)) {
                base.firewallSettings.SetUserAgent(userAgent);
            }
            // Chooses the base connection type from the URL scheme. The proxy impersonation
            // setting below can override it.
            if (StringHelper.EqualsIgnoreCase(urlScheme, httpSchemeName)) {
                SetFirewallType(3);
            } else if (StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName)) {
                SetFirewallType(1);
            } else {
                throw new MailException(153, "Specified URLScheme is invalid.");
            }
            if (proxy.GetDomain().Length > 0 && !bypassed) {
                // Impersonation settings 1 and 2 force the https or the plain connection type.
                // Setting 3 sets up a tunnelling firewall whose kind follows the proxy auth
                // scheme; for Digest, the request path is passed along as well.
                switch (proxy.GetImpersonationFor(StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName))) {
                case 1:
                    SetFirewallType(1);
                    break;
                case 2:
                    SetFirewallType(3);
                    break;
                case 3:
                    switch (proxy.GetScheme()) {
                    case 0:
                    case 3:
                        base.firewallSettings.SetKind(1);
                        break;
                    case 1:
                        base.firewallSettings.SetKind(8);
                        base.firewallSettings.SetRequestPath(GetUrlPath());
                        break;
                    case 4:
                        base.firewallSettings.SetKind(4);
                        break;
                    case 5:
                        base.firewallSettings.SetKind(5);
                        break;
                    }
                    base.firewallSettings.SetHost(proxy.GetDomain());
                    base.firewallSettings.SetPort(proxy.GetPort());
                    base.firewallSettings.SetUser(proxy.GetUserName());
                    base.firewallSettings.SetPassword(proxy.GetPassword());
                    break;
                }
            }
            // The log line names the firewall host only when a firewall kind is active and the
            // endpoint is not on the bypass list.
            if (base.firewallSettings.GetKind() != 0 && !bypassed) {
                proxyInfo = string.Concat(new object[] { " via proxy server '", base.firewallSettings.GetHost(), ":", base.firewallSettings.GetPort(), "'" });
            }
            LogStatus(message + proxyInfo);
        }

        /// <summary>
        /// Virtual hook that returns the complete HTTP/1 header text, request line included.
        /// EncodeRequestHeaders turns it into the bytes that are sent.
        /// </summary>
        public virtual string BuildRequestHeaders(string method) {
            return BuildHeaders(method, true);
        }

        /// <summary>
        /// Builds the header block as text ending with a blank line. The request line is optional
        /// so that the HTTP/2 and platform-client paths can reuse the header lines. As side effects
        /// it records requestMethod for Digest and uses up the one-shot httpCookies string.
        /// </summary>
        public string BuildHeaders(string method, bool includeRequestLine) {
            requestMethod = method;
            // Decides whether ':port' is written. The default port is 80 for the plain connection
            // type (3) and 443 for any other type, so https on 8443 gives 'Host: srv:8443'.
            bool defaultPortUsed = urlPort == 80;
            if (GetFirewallType() != 3) {
                defaultPortUsed = urlPort == 443;
            }
            TextBuilder headers = new TextBuilder();
            if (includeRequestLine) {
                headers.Append(method + " ");
                if (proxy.GetDomain().Length > 0 && proxy.GetImpersonationFor(StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName)) != 3) {
                    headers.Append(urlScheme + "://" + urlServer);
                    if (!defaultPortUsed) {
                        headers.Append(":" + urlPort);
                    }
                }
                if (absoluteUri) {
                    headers.Append(url);
                } else {
                    headers.Append(urlPath);
                }
                // negotiatedHttpVersion takes precedence when it is set. SendHttp2Request sets it
                // to 1.1 before falling back, so the HTTP/1 request line does not claim version
                // 2.0.
                headers.Append(" HTTP/" + (StringUtilities.IsNullOrEmpty(negotiatedHttpVersion) ? httpVersion : negotiatedHttpVersion) + "\r\n");
            }
            // No Host line is added when OtherHeaders begins with 'host:' in any letter case,
            // which lets the caller supply their own. Only the first five characters of
            // OtherHeaders are checked.
            if (!StringHelper.EqualsIgnoreCase(otherHeaders.Length > 4 ? StringHelper.Substring(otherHeaders, 0, 5) : "", "host:") && !absoluteUri) {
                headers.Append("Host: " + urlServer);
                if (!defaultPortUsed) {
                    headers.Append(":" + urlPort);
                }
                headers.Append("\r\n");
            }
            if (authorization.Length > 0) {
                headers.Append("Authorization: " + authorization + "\r\n");
            }
            if (proxy.GetAuthorizationHeader().Length > 0) {
                headers.Append("Proxy-Authorization: " + proxy.GetAuthorizationHeader() + "\r\n");
            }
            if (accept.Length > 0) {
                headers.Append("Accept: " + accept + "\r\n");
            }
            if (allowCompression && acceptEncoding.Length > 0) {
                headers.Append("Accept-Encoding: " + acceptEncoding + "\r\n");
            }
            if (from.Length > 0) {
                headers.Append("From: " + from + "\r\n");
            }
            if (userAgent.Length > 0) {
                headers.Append("User-Agent: " + userAgent + "\r\n");
            }
            if (ifModifiedSince.Length > 0) {
                headers.Append("If-Modified-Since: " + ifModifiedSince + "\r\n");
            }
            if (referer.Length > 0) {
                headers.Append("Referer: " + referer + "\r\n");
            }
            if (pragma.Length > 0) {
                headers.Append("Pragma: " + pragma + "\r\n");
            }
            // Range and Connection: close are sent for 1.1 and 2.0 only. A 1.0 request asks for a
            // persistent connection with Keep-Alive instead. No close is sent while a proxy is set
            // or while connectionPersistent is on for an NTLM or Negotiate handshake.
            if (httpVersion.Equals("1.1") || httpVersion.Equals("2.0")) {
                if (range.Length > 0) {
                    headers.Append("Range: bytes=" + range + "\r\n");
                }
                if (!keepAlive && !connectionPersistent && proxy.GetDomain().Length == 0) {
                    headers.Append("Connection: close\r\n");
                }
            } else if (httpVersion.Equals("1.0") && keepAlive) {
                headers.Append("Connection: Keep-Alive\r\n");
            }
            // The one-shot HttpCookies string, when present, replaces the stored cookies and is
            // emptied. Otherwise every stored cookie's ToString output is joined with '; ' on one
            // Cookie line, so two cookies produce 'Cookie: first; second'.
            if (httpCookies.Length > 0) {
                headers.Append("Cookie: ").Append(httpCookies).Append("\r\n");
                httpCookies = "";
            } else if (cookies.GetCount() > 0) {
                headers.Append("Cookie: ").Append(GetCookie(0).ToString());
                for (int count = cookies.GetCount(), index = 1; index < count; index++) {
                    headers.Append("; ").Append(GetCookie(index).ToString());
                }
                headers.Append("\r\n");
            }
            // Subclass headers go after cookies and before the body headers.
            AppendExtraHeaders(headers);
            // Body headers are considered when there is post data or an upload source, or when the
            // verb is POST or PUT, but never for GET, HEAD or DELETE. While HasRequestBody holds
            // the body back, Content-Length: 0 is sent. Otherwise the length is the post data plus
            // the upload size, so 10 bytes of post data and a 90-byte file give Content-Length:
            // 100.
            if (postData != null && postData.Length != 0 || (uploadStream != null || (base.attachedFile != null && base.attachedFile.Length > 0 || (currentAction == 2 || currentAction == 5)))) {
                if (currentAction != 1 && currentAction != 3 && currentAction != 6) {
                    if (!HasRequestBody()) {
                        headers.Append("Content-Length: 0\r\n");
                    } else {
                        if (contentType.Length > 0) {
                            headers.Append("Content-Type: " + contentType + "\r\n");
                        }
                        if (useChunkedEncoding) {
                            headers.Append("Transfer-Encoding: chunked\r\n");
                        } else {
                            long length = postData.Length + GetUploadSize();
                            headers.Append("Content-Length: " + length + "\r\n");
                        }
                    }
                }
            }
            // OtherHeaders go last, in the form SetOtherHeaders stored them, just before the blank
            // line that ends the block.
            if (otherHeaders.Length > 0) {
                headers.Append(otherHeaders);
            }
            headers.Append("\r\n");
            return headers.ToString();
        }

        /// <summary>
        /// Decides whether this attempt carries the body. With PostDataAfterNegotiate on (the
        /// default), Digest sends it only on a retry (authAttempts above 0). NTLM and Negotiate
        /// send it once a challenge token has arrived, or once Negotiate has produced its last
        /// token. Every other scheme, and the platform client, always sends it.
        /// </summary>
        private bool HasRequestBody() {
            if (!postDataAfterNegotiate) {
                return true;
            }
            if (usePlatformHttpClient) {
                return true;
            }
            int scheme = authScheme;
            if (scheme == 1) {
                return authAttempts > 0;
            }
            if (scheme == 4 || scheme == 5) {
                if (authScheme == 5 && negotiateComplete) {
                    return true;
                }
                if (authChallenge != null) {
                    return authChallenge.Length > 0;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the header text with the values of the named headers replaced by asterisks, for
        /// logs and the SentHeaders option. The names are a comma-separated list checked with
        /// HeaderEntry2.HasName. If nothing matches or parsing throws, the original text is
        /// returned unchanged; the text is rebuilt only when something was masked.
        /// </summary>
        private string MaskSecureHeaders(string headers, string fields) {
            if (StringUtilities.IsNullOrEmpty(fields)) {
                return headers;
            }
            try {
                string[] names = StringUtilities.Split(fields, ",", true);
                if (names.Length == 0) {
                    return headers;
                }
                int lineEnd = headers.IndexOf("\r\n");
                int colon = headers.IndexOf(":");
                string requestLine = "";
                string headerText = headers;
                // The first CRLF comes before the first colon only when line one is a request or
                // status line, for example 'GET /a HTTP/1.1'. That line is then kept apart and
                // copied back unchanged.
                if (lineEnd < colon) {
                    requestLine = StringHelper.Substring(headers, 0, lineEnd + "\r\n".Length);
                    headerText = StringHelper.Substring(headers, lineEnd + "\r\n".Length);
                }
                ObjectList3 entries = new ObjectList3();
                HeaderParser2.ParseInto(entries, headerText);
                bool masked = false;
                for (int index = 0; index < entries.GetCount(); index++) {
                    HeaderEntry2 entry = (HeaderEntry2)entries.GetItem(index);
                    for (int nameIndex = 0; nameIndex < names.Length; nameIndex++) {
                        if (entry.HasName(names[nameIndex])) {
                            entry.SetValue("******");
                            masked = true;
                            break;
                        }
                    }
                }
                if (!masked) {
                    return headers;
                }
                TextBuilder builder = new TextBuilder();
                builder.Append(requestLine);
                for (int index = 0; index < entries.GetCount(); index++) {
                    HeaderEntry2 entry = (HeaderEntry2)entries.GetItem(index);
                    builder.Append(entry.GetName());
                    builder.Append(": ");
                    builder.Append(entry.GetValue());
                    builder.Append("\r\n");
                }
                builder.Append("\r\n");
                return builder.ToString();
            } catch (Exception) {
                return headers;
            }
        }

        /// <summary>
        /// Produces a flat list that alternates names and values. The four pseudo-headers come
        /// first, then each line of the HTTP/1 header block built without a request line. Host is
        /// left out because :authority carries it. The same pairs are stored as text in sentHeaders
        /// for logging and the SentHeaders option.
        /// </summary>
        private ObjectList3 BuildHttp2Headers(string method) {
            ObjectList3 headers = new ObjectList3();
            headers.Add(":method");
            headers.Add(method.ToUpper());
            headers.Add(":scheme");
            headers.Add(urlScheme);
            headers.Add(":path");
            if (absoluteUri) {
                headers.Add(url);
            } else {
                headers.Add(urlPath);
            }
            headers.Add(":authority");
            // The port is left out of :authority only when it is 80, so https on 443 sends
            // 'srv:443'.
            if (urlPort == 80) {
                headers.Add(urlServer);
            } else {
                headers.Add(urlServer + ":" + urlPort);
            }
            // The HTTP/1 build clears a one-shot HttpCookies string, so it is kept for the header
            // list that is sent.
            string oneShotCookies = httpCookies;
            sentHeaders = EncodeRequestHeaders(method);
            httpCookies = oneShotCookies;
            // Each 'Name: value' line is split at its first colon and both parts are trimmed. The
            // empty line that ends the block, and any line without a colon, are skipped.
            foreach (string line in StringUtilities.Tokenize(BuildHeaders(method, false), "\r\n")) {
                int colon = line.IndexOf(":");
                if (colon >= 0) {
                    string name = StringHelper.Substring(line, 0, colon).Trim();
                    string value = StringHelper.Substring(line, colon + 1).Trim();
                    if (!StringHelper.EqualsIgnoreCase(name, "Host")) {
                        headers.Add(name);
                        headers.Add(value);
                    }
                }
            }
            string text = "";
            // Steps through the list two items at a time, one name and one value, to rebuild a
            // readable header text.
            for (int index = 0; index < headers.GetCount(); index += 2) {
                text = text + (string)headers.GetItem(index) + ": " + (string)headers.GetItem(index + 1) + "\r\n";
            }
            sentHeaders = textEncoding.Encode(text);
            return headers;
        }

        /// <summary>
        /// Encodes the header text with the component's text encoding. The result is what
        /// SendHttp1Request writes to the socket and keeps in sentHeaders.
        /// </summary>
        protected internal byte[] EncodeRequestHeaders(string method) {
            return textEncoding.Encode(BuildRequestHeaders(method));
        }

        /// <summary>
        /// Extension point for subclasses. It receives the builder after the cookie line and before
        /// the body headers; here it adds nothing.
        /// </summary>
        protected internal virtual void AppendExtraHeaders(TextBuilder headers) {
        }

        /// <summary>
        /// Performs the whole exchange with System.Net.Http instead of the socket code. It copies
        /// the settings onto an HttpClientHandler and the request headers, and sends post data
        /// followed by the upload source as one body. It then copies the status, headers and body
        /// back into the same fields and events the socket path uses, and ends with CheckStatus.
        /// Client, handler and request are created for each call and disposed in the outer finally.
        /// </summary>
        private void SendWithPlatformClient(string method, bool withBody) {
            // The base timeout times timeoutMultiplier, used as milliseconds for
            // HttpClient.Timeout and for each Task wait.
            int timeout = base.GetTimeout() * timeoutMultiplier;
            string requestUrl = string.Concat(new object[] { urlScheme, "://", urlServer, ":", urlPort, urlPath });
            HttpClientHandler handler = new HttpClientHandler();
            HttpClient client = new HttpClient(handler);
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), requestUrl);
            try {
                // Scheme 2 hands the caller's raw Authorization value to the request if it parses.
                // A user name goes to the handler as NetworkCredential with domainName. NTLM or
                // Negotiate without a user falls back to the process's default credentials.
                if (authScheme == 2) {
                    AuthenticationHeaderValue parsedAuthorization = null;
                    if (AuthenticationHeaderValue.TryParse(authorization, out parsedAuthorization)) {
                        request.Headers.Authorization = parsedAuthorization;
                    }
                } else if (!StringUtilities.IsNullOrEmpty(GetUser())) {
                    handler.Credentials = new NetworkCredential(GetUser(), GetPassword(), domainName);
                } else if (authScheme == 4 || authScheme == 5) {
                    handler.UseDefaultCredentials = true;
                }
                // Any nonzero FollowRedirects lets the handler follow redirects itself instead of
                // going through TryRedirect.
                handler.AllowAutoRedirect = followRedirects != 0;
                request.Headers.TransferEncodingChunked = useChunkedEncoding;
                request.Headers.ConnectionClose = keepAlive;
                handler.PreAuthenticate = !authenticateAfterHeader;
                if (allowCompression) {
                    handler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                }
                client.Timeout = TimeSpan.FromMilliseconds(timeout);
                long contentLength = 0L;
                // BuildHeaders uses up the one-shot cookie string, so it is saved and put back
                // around the first build. The second build below can then include it.
                string oneShotCookies = httpCookies;
                sentHeaders = EncodeRequestHeaders(method);
                httpCookies = oneShotCookies;
                ObjectList3 headerList = new ObjectList3();
                // Copies the header block, without its request line, into the HttpRequestMessage.
                // Typed headers are converted, while Host, Connection, Transfer-Encoding and the
                // two authorization headers are skipped, since the handler or the code above sets
                // them. Content-Type and Content-Length are kept for the content object instead.
                HeaderParser2.ParseInto(headerList, BuildHeaders(method, false));
                foreach (HeaderEntry2 header in headerList) {
                    switch (header.GetName()) {
                    case "Authorization":
                        continue;
                    case "Accept":
                        string accepted = header.GetValue().Trim();
                        if (accepted == null || accepted == "") {
                            continue;
                        }
                        // Each comma-separated media type becomes its own entry, so 'text/html,
                        // application/json' adds two. A malformed entry makes
                        // MediaTypeWithQualityHeaderValue.Parse throw.
                        string[] mediaTypes = accepted.Split(new char[] { ',' });
                        for (int index = 0; index < mediaTypes.Length; index++) {
                            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse(mediaTypes[index].Trim()));
                        }
                        continue;
                    case "Content-Type":
                        contentType = header.GetValue();
                        continue;
                    case "Content-Length":
                        contentLength = long.Parse(header.GetValue());
                        continue;
                    case "If-Modified-Since":
                        // DateTime.Parse reads the value with the current culture and throws when
                        // it cannot parse it.
                        request.Headers.IfModifiedSince = new DateTimeOffset(DateTime.Parse(header.GetValue()));
                        continue;
                    case "Referer":
                        request.Headers.Referrer = new Uri(header.GetValue());
                        continue;
                    case "User-Agent":
                        request.Headers.Add(header.GetName(), header.GetValue());
                        continue;
                    case "Connection":
                    case "Host":
                    case "Proxy-Authorization":
                    case "Transfer-Encoding":
                        continue;
                    default:
                        request.Headers.Add(header.GetName(), header.GetValue());
                        continue;
                    }
                }
                bool closeSource = closeStreamAfterTransfer;
                Stream source = null;
                string sourceName = "";
                ConcatenatedStream body = new ConcatenatedStream();
                StreamContent content = null;
                // The body is post data first, then the upload stream, or else the attached file
                // opened for reading. A file opened here is always closed afterwards, whatever
                // CloseStreamAfterTransfer says.
                if (withBody) {
                    source = (Stream)uploadStream;
                    sourceName = "UploadStream";
                    if (source == null && base.attachedFile != null && base.attachedFile.Length > 0) {
                        try {
                            source = CommandDetector.OpenFile(base.attachedFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                            sourceName = "AttachedFile";
                            closeSource = true;
                        } catch (IOException ex) {
                            throw new MailException((Exception)ex, 151, "Cannot open AttachedFile: " + MailException.GetMessage(ex));
                        }
                    }
                    // The upload total is the sum of both parts, so 100 bytes of post data and a
                    // 4,000-byte file give a progress total of 4,100.
                    bytesUploaded = 0L;
                    base.progress[0].Total = 0L;
                    if (postData != null) {
                        base.progress[0].Total += postData.Length;
                    }
                    if (source != null) {
                        base.progress[0].Total += source.Length;
                    }
                    if (postData != null) {
                        body.AddStream(new MemoryStream(postData));
                        bytesUploaded += postData.Length;
                        if (transferredRequest != null) {
                            transferredRequest.Append(postData, 0, postData.Length);
                        }
                    }
                    if (source != null) {
                        // When the TransferredRequest capture is on, the source is read once into
                        // both the capture buffer and a memory copy. The copy is sent, because
                        // reading the original has consumed it.
                        if (transferredRequest != null) {
                            MemoryStream copy = new MemoryStream();
                            byte[] buffer = new byte[4096];
                            int read = 0;
                            while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
                                transferredRequest.Append(buffer, 0, read);
                                copy.Write(buffer, 0, read);
                            }
                            if (closeSource) {
                                source.Dispose();
                            }
                            source = copy;
                            closeSource = false;
                        }
                        body.AddStream(source);
                        bytesUploaded += source.Length;
                    }
                    // Content-Length comes from the value BuildHeaders produced for this request.
                    // With chunked encoding it is left off.
                    content = new StreamContent((Stream)body);
                    if (contentType != null && contentType != "") {
                        content.Headers.Add("Content-Type", contentType);
                    }
                    if (!useChunkedEncoding) {
                        content.Headers.Add("Content-Length", contentLength.ToString());
                    }
                    request.Content = content;
                }
                try {
                    // Waits on the send task synchronously. Wait reports a failure as an
                    // AggregateException, so its inner exception is thrown instead and the
                    // original error type reaches the catch blocks below.
                    Task<HttpResponseMessage> sendTask = client.SendAsync(request);
                    try {
                        sendTask.Wait(timeout);
                    } catch (Exception ex) {
                        throw ex.InnerException;
                    }
                    HttpResponseMessage response = sendTask.Result;
                    int statusCode = 0;
                    string reason = "";
                    using (response) {
                        statusCode = (int)response.StatusCode;
                        reason = response.ReasonPhrase;
                        RaiseStatusLine(GetHttpVersion(), statusCode, reason);
                        statusLine = string.Concat(new object[] { "HTTP/", GetHttpVersion(), " ", statusCode, " ", reason });
                        headerList.Clear();
                        transferredHeaders.Clear();
                        // Replays the reply headers one line per value, both into
                        // transferredHeaders and through ProcessHeader, which updates cookies,
                        // challenges, redirect location and content information.
                        foreach (KeyValuePair<string, IEnumerable<string>> pair in response.Headers) {
                            string name = pair.Key;
                            foreach (string value in pair.Value) {
                                transferredHeaders.Write(StringUtilities.EncodeString(string.Concat(name, ": ", value, "\r\n"), textEncoding.GetEncoding()));
                                ProcessHeader(name, value);
                            }
                        }
                        try {
                            try {
                                Task<Stream> readTask = response.Content.ReadAsStreamAsync();
                                readTask.Wait(timeout);
                                using (Stream responseStream = readTask.Result) {
                                    // Output goes to the local file (mode 2, starting at the
                                    // Append offset) when the base class has one configured, and
                                    // to memory (mode 1) otherwise.
                                    CloseLocalFile();
                                    transferredData.Clear();
                                    if (base.HasLocalFile()) {
                                        outputMode = 2;
                                        if (base.localFile != null && base.localFile.Length > 0) {
                                            OpenLocalFile(GetLocalFileOffset());
                                        }
                                    } else {
                                        outputMode = 1;
                                    }
                                    int read = 0;
                                    byte[] buffer = new byte[4096];
                                    while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0) {
                                        bytesTransferred += read;
                                        if (outputMode == 1) {
                                            // Limit example: with a limit of 10,000, 8,000 bytes
                                            // counted earlier and a 4,096-byte read,
                                            // bytesTransferred becomes 12,096. The read is cut to
                                            // min(4,096, max(0, 10,000 − 8,000)), which is 2,000
                                            // bytes kept.
                                            if (maxTransferredData > 0L) {
                                                read = (int)Math.Min((long)read, Math.Max(0L, maxTransferredData - (bytesTransferred - read)));
                                            }
                                            if (read > 0) {
                                                transferredData.Append(buffer, 0, read);
                                            }
                                            RaiseProgress(1, bytesTransferred, StringUtilities.CopyRange(buffer, 0, read));
                                        } else if (outputMode == 2) {
                                            try {
                                                WriteLocalFile(buffer, 0, read, PlatformInfo.EmptyBytes);
                                                RaiseProgress(1, bytesTransferred, PlatformInfo.EmptyBytes);
                                            } catch (MailException ex) {
                                                outputMode = 0;
                                                SetLastError(ex);
                                                NotifyError(ex);
                                            }
                                        }
                                    }
                                }
                            } catch (Exception ex) {
                                throw new MailException(ex, 151, "HTTP protocol error. Cannot read reply: " + MailException.GetMessage(ex));
                            }
                        } finally {
                            // CheckStatus runs even when reading the body failed, so an error
                            // status still becomes the exception the caller sees.
                            CheckStatus();
                        }
                    }
                } catch (IOException ex) {
                    // I/O failures from the upload source are reported as error 151 naming that
                    // source.
                    throw new MailException((Exception)ex, 151, "Cannot upload " + sourceName + ": " + MailException.GetMessage(ex));
                } finally {
                    if (closeSource && source != null) {
                        source.Dispose();
                    }
                    if (content != null) {
                        content.Dispose();
                    }
                }
            } finally {
                client.Dispose();
                handler.Dispose();
                request.Dispose();
            }
        }

        /// <summary>
        /// Entry point for one attempt. It checks httpVersion, sets negotiatedHttpVersion to match,
        /// clears the error text, and hands off to the HTTP/2 or HTTP/1 path.
        /// </summary>
        protected internal void SendRequest(string method, bool withBody) {
            ValidateHttpVersion(httpVersion);
            LogVerbose("HTTP Method: " + method, "Info");
            LogVerbose("HTTP Version: " + httpVersion, "Info");
            negotiatedHttpVersion = httpVersion;
            SetErrorText("");
            LogDebug("UsePlatformHTTPClient: " + usePlatformHttpClient.ToString(), "Info");
            LogDebug("UseInternalSecurityAPI: " + UsesInternalSecurityApi().ToString(), "Info");
            if (httpVersion.Equals("2.0")) {
                SendHttp2Request(method, withBody);
                return;
            }
            SendHttp1Request(method, withBody);
        }

        /// <summary>
        /// Clears the per-attempt reply state, connects if needed and writes the header block. It
        /// then writes the body: post data, then the upload stream or else the attached file.
        /// ReadResponse runs in finally, so a failure while sending still picks up any reply the
        /// server has already sent; the send error is thrown only after that.
        /// </summary>
        protected internal void SendHttp1Request(string method, bool withBody) {
            base.progress[1].Total = 0L;
            statusLine = "";
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            parsedHeaders.Clear();
            transferredHeaders.Clear();
            // PrepareConnection runs only for a new connection. A kept-alive socket keeps the
            // endpoint that was chosen earlier.
            if (!IsConnected()) {
                PrepareConnection(method);
            }
            // HttpMethod replaces the verb only after PrepareConnection, so its log line still
            // shows the action's own verb.
            if (httpMethod.Length > 0) {
                method = httpMethod;
            }
            if (usePlatformHttpClient) {
                interrupted = false;
                SendWithPlatformClient(method, withBody);
                return;
            }
            if (!IsConnected()) {
                base.OpenConnection();
            }
            sentHeaders = EncodeRequestHeaders(method);
            LogDebug("Sending Headers", "Info");
            // At debug level the header dump masks Authorization and Proxy-Authorization, whatever
            // secureHeaderFields says.
            if (logLevel >= 3) {
                LogDebug(MaskSecureHeaders(StringUtilities.ToText(sentHeaders), "Authorization,Proxy-Authorization"), "RequestHeaders");
            }
            Exception failure = null;
            try {
                SendBuffer(sentHeaders, 1);
                if (useChunkedEncoding) {
                    SetClosedFlag(true);
                }
                long uploadSize = 0L;
                if (withBody && HasRequestBody()) {
                    uploadSize = GetUploadSize() + postData.Length;
                }
                // The body step runs when there are bytes to send, or for a chunked upload stream
                // whose size may be reported as 0.
                if (uploadSize > 0L || useChunkedEncoding && uploadStream != null) {
                    LogVerbose("Upload Size: " + uploadSize, "Info");
                    base.progress[0].Total = uploadSize;
                    bytesUploaded = 0L;
                    if (redirectLocation.Length == 0) {
                        RaiseStartTransfer(0);
                    }
                    if (postData.Length != 0) {
                        LogVerbose("Preparing PostData", "Info");
                        SendBody(new ByteInputStream(postData), "PostData", true);
                    }
                    // The upload stream takes precedence over the attached file. With
                    // CloseStreamAfterTransfer, the stream is closed by SendBody and the reference
                    // is dropped.
                    if (uploadStream != null) {
                        SendBody(uploadStream, "UploadStream", closeStreamAfterTransfer);
                        if (closeStreamAfterTransfer) {
                            uploadStream = null;
                        }
                    } else if (base.attachedFile != null && base.attachedFile.Length > 0) {
                        try {
                            SendBody(new FileContentStream(base.attachedFile), "AttachedFile", true);
                        } catch (IOException ex) {
                            throw new MailException((Exception)ex, 151, "Cannot open AttachedFile: " + MailException.GetMessage(ex));
                        }
                    }
                    // A zero-size chunk followed by an empty line ends the chunked body.
                    if (useChunkedEncoding) {
                        SendString("0\r\n\r\n", 1);
                        LogVerbose("Sending Chunk: 0\r\n\r\n", "Info");
                    }
                    if (redirectLocation.Length == 0) {
                        RaiseEndTransfer(0);
                    }
                }
                LogVerbose("Request Sent", "Info");
            } catch (Exception ex) {
                failure = ex;
            } finally {
                // Runs whether or not sending succeeded, so a reply such as a 401 sent before the
                // upload finished is still read and judged.
                ReadResponse(failure);
                SetClosedFlag(false);
            }
            // The send failure is wrapped and thrown only after the reply was read. ReadResponse
            // may already have thrown for a reply without a status line.
            if (failure != null) {
                throw new MailException(failure);
            }
        }

        /// <summary>
        /// Connects with ALPN required and checks whether the server chose h2; if not, it falls
        /// back to HTTP/1.1 when that is allowed. Over h2 it starts the session and sends HEADERS,
        /// ending the stream when there is no body. It then sends DATA frames and an empty closing
        /// frame, and runs DoEvents until OnHttp2Event sets responseState to 4.
        /// </summary>
        protected internal void SendHttp2Request(string method, bool withBody) {
            parsedHeaders.Clear();
            transferredHeaders.Clear();
            if (!IsConnected()) {
                PrepareConnection(method);
            }
            if (httpMethod.Length > 0) {
                method = httpMethod;
            }
            bool h2Negotiated;
            if (!IsConnected()) {
                // The earlier ALPN setting is restored even when connecting throws.
                bool previous = alpnRequired;
                SetAlpnRequired(true);
                try {
                    base.OpenConnection();
                } finally {
                    SetAlpnRequired(previous);
                }
            }
            h2Negotiated = false;
            // The protocol list returned by GetNtlmSpn is split on commas and searched for an
            // exact 'h2' token.
            if (GetNtlmSpn().Length > 0) {
                LogVerbose("Received ALPN: " + GetNtlmSpn(), "Info");
                foreach (string protocol in StringUtilities.Tokenize(GetNtlmSpn(), ",")) {
                    if (protocol.Equals("h2")) {
                        h2Negotiated = true;
                        break;
                    }
                }
            }
            // Fallback needs AllowHTTPFallback and happens only when IsFirewallEnabled is true.
            // Otherwise error 161 ends the request.
            if (!h2Negotiated) {
                if (!allowHttpFallback) {
                    throw new MailException(161, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
                }
                if (IsFirewallEnabled()) {
                    RaiseStatus("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
                } else {
                    throw new MailException(161, "Plaintext URLs are not supported over HTTP/2.");
                }
                // Setting 1.1 here makes the request line say HTTP/1.1 and makes RaiseDataReceived
                // use the HTTP/1 parser instead of the session.
                negotiatedHttpVersion = "1.1";
                SendHttp1Request(method, withBody);
                return;
            }
            try {
                http2Session.Start();
                if (useChunkedEncoding) {
                    SetClosedFlag(true);
                }
                long uploadSize = 0L;
                if (withBody && HasRequestBody()) {
                    uploadSize = GetUploadSize() + postData.Length;
                }
                ObjectList3 headers = BuildHttp2Headers(method);
                // When there is nothing to upload, the HEADERS frame carries end-of-stream, so no
                // DATA frames follow.
                http2Session.SendHeaders(headers, uploadSize == 0L);
                if (uploadSize > 0L || useChunkedEncoding && uploadStream != null) {
                    LogVerbose("Upload Size: " + uploadSize, "Info");
                    base.progress[0].Total = uploadSize;
                    bytesUploaded = 0L;
                    if (redirectLocation.Length == 0) {
                        RaiseStartTransfer(0);
                    }
                    if (postData.Length != 0) {
                        LogVerbose("Preparing PostData", "Info");
                        SendHttp2Body(new ByteInputStream(postData), "PostData", true);
                    }
                    if (uploadStream != null) {
                        SendHttp2Body(uploadStream, "UploadStream", closeStreamAfterTransfer);
                        if (closeStreamAfterTransfer) {
                            uploadStream = null;
                        }
                    } else if (base.attachedFile != null && base.attachedFile.Length > 0) {
                        try {
                            SendHttp2Body(new FileContentStream(base.attachedFile), "AttachedFile", true);
                        } catch (IOException ex) {
                            throw new MailException((Exception)ex, 151, "Cannot open AttachedFile: " + MailException.GetMessage(ex));
                        }
                    }
                    // An empty DATA frame with end-of-stream closes the request side after the
                    // body.
                    http2Session.SendData(new byte[0], 0, 0, true);
                }
                LogVerbose("Request Sent", "Info");
                SetSendEnabled(true);
                // The reply arrives through OnHttp2Event while DoEvents runs. State 4 marks the
                // end of the stream, and a disconnect also ends the wait.
                while (IsConnected() && responseState != 4) {
                    DoEvents();
                }
            } catch (Exception ex) {
                throw new MailException(ex);
            }
            // CheckStatus turns a status that is not 2xx into an exception. The end-of-transfer
            // event is raised either way.
            try {
                http2Session.Finish();
                CheckStatus();
            } finally {
                RaiseEndTransfer(0);
            }
        }

        /// <summary>
        /// Copies a source to the socket using buffers of chunkSize bytes (when chunked) or 8,192
        /// bytes. With chunked framing each read is sent as its size in hex, the data, then CRLF,
        /// so a 16,384-byte read is prefixed '4000'. Any failure becomes error 151 naming the
        /// source, and the source is closed afterwards when asked, with close errors ignored.
        /// </summary>
        private void SendBody(ByteStream2 source, string sourceName, bool closeSource) {
            try {
                int read = 0;
                byte[] buffer = null;
                // A ChunkSize of 0 or less falls back to the 8,192-byte buffer.
                if (useChunkedEncoding && chunkSize > 0) {
                    buffer = new byte[chunkSize];
                } else {
                    buffer = new byte[8192];
                }
                LogVerbose("Sending Body: ", "Info");
                while ((read = source.ReadBytes(buffer, 0, buffer.Length)) > 0) {
                    if (useChunkedEncoding) {
                        if (logLevel >= 3) {
                            LogDebug(StringUtilities.ToHex(read) + "\r\n", "RequestBody");
                        }
                        // The hex size is the byte count of this read, so a short final read, for
                        // example 100 bytes, gets its own '64' header.
                        SendString(StringUtilities.ToHex(read) + "\r\n", 1);
                    }
                    if (logLevel >= 3) {
                        LogDebug(StringUtilities.GetString(buffer, 0, read), "RequestBody");
                    }
                    SendBuffer(buffer, 0, read, 2);
                    if (useChunkedEncoding) {
                        if (logLevel >= 3) {
                            LogDebug("\r\n", "RequestBody");
                        }
                        SendBuffer(PlatformInfo.CrLf, 1);
                    }
                }
            } catch (Exception ex) {
                string message = "Cannot upload " + sourceName + ": " + MailException.GetMessage(ex);
                throw new MailException(ex, 151, message);
            } finally {
                if (closeSource) {
                    try {
                        source.CloseStream();
                    } catch (IOException) {
                    }
                }
            }
        }

        /// <summary>
        /// Works like SendBody but writes HTTP/2 DATA frames sized to the session's maximum frame
        /// size and never ends the stream. SendHttp2Request sends the closing frame.
        /// </summary>
        private void SendHttp2Body(ByteStream2 source, string sourceName, bool closeSource) {
            try {
                LogVerbose("Sending Body: ", "Info");
                int read = 0;
                byte[] buffer = null;
                // ChunkSize also sets this maximum frame size through the option handler, so the
                // two values stay the same.
                buffer = new byte[http2Session.GetSettings().GetMaxFrameSize()];
                while ((read = source.ReadBytes(buffer, 0, buffer.Length)) > 0) {
                    if (logLevel >= 3) {
                        LogDebug(StringUtilities.ToText(StringUtilities.ConvertBytes(8, buffer, 0, read, true)), "RequestBody");
                    }
                    http2Session.SendData(buffer, 0, read, false);
                }
            } catch (Exception ex) {
                string message = "Cannot upload " + sourceName + ": " + MailException.GetMessage(ex);
                throw new MailException(ex, 151, message);
            } finally {
                if (closeSource) {
                    try {
                        source.CloseStream();
                    } catch (IOException) {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the second token, so 'HTTP/1.1 404 Not Found' gives '404'. Null or a line with
        /// fewer tokens becomes error 151 that quotes the line.
        /// </summary>
        protected internal string GetStatusCode(string line) {
            try {
                PathTokenizer tokens = new PathTokenizer(line);
                tokens.NextToken();
                return tokens.NextToken();
            } catch (Exception) {
                string message = "Http protocol error. Cannot parse status line";
                if (line != null) {
                    message = message + " \"" + line + "\"";
                }
                message += ".";
                throw new MailException(151, message);
            }
        }

        /// <summary>
        /// Returns the text after the code and one separator, so 'HTTP/1.1 404 Not Found' gives
        /// 'Not Found'. It finds the code by its first occurrence in the line, and any failure
        /// gives an empty string.
        /// </summary>
        protected internal string GetStatusDescription(string line) {
            try {
                PathTokenizer tokens = new PathTokenizer(line);
                tokens.NextToken();
                string code = tokens.NextToken();
                return StringHelper.Substring(line, line.IndexOf(code) + code.Length + 1);
            } catch (Exception) {
                return "";
            }
        }

        /// <summary>
        /// True only for a 2xx status. A line that cannot be parsed counts as not successful.
        /// </summary>
        protected internal bool IsSuccess() {
            try {
                return GetStatusCode(statusLine).StartsWith("2");
            } catch (MailException) {
                return false;
            }
        }

        /// <summary>
        /// True once the Content-Length body or the current chunk has been fully read.
        /// </summary>
        protected internal bool IsBodyComplete() {
            return bytesRemaining == 0L;
        }

        /// <summary>
        /// Reads the HTTP/1 reply. In line mode it takes a status line, raises OnStatus, then lets
        /// DoEvents feed header lines to RaiseDataReceived until the blank line changes
        /// responseState. A 1xx other than 101 sets the state back to 0, so the outer loop reads
        /// the next status line. It then runs until the body is done, or straight after the headers
        /// for HEAD, and calls CheckStatus.
        /// </summary>
        private void ReadResponse(Exception failure) {
            try {
                connectionImpl.SetProcessing(true);
                responseState = 0;
                SetReadMode(true, 0L);
                // Repeats while the state is 0, so an interim reply such as 100 Continue is read
                // and skipped before the final status line.
                while (IsConnected() && responseState == 0) {
                    LogVerbose("Response Received", "Info");
                    statusLine = ReceiveResponse(0, GetHttpErrorEncoding());
                    try {
                        string code = GetStatusCode(statusLine);
                        string description = GetStatusDescription(statusLine);
                        RaiseStatusLine(GetHttpVersion(), int.Parse(code.Trim()), description);
                        LogVerbose("Status Line: " + statusLine, "Info");
                    } catch (FormatException) {
                        // A status code that is not a number is reported with the raw responseText
                        // in the message.
                        string message = "Http protocol error. Cannot parse response code in \"" + responseText + "\".";
                        throw new MailException(151, message);
                    }
                    statusLine = responseText;
                    transferredHeaders.Clear();
                    parsedHeaders.Clear();
                    responseState = 1;
                    SetSendEnabled(true);
                    while (IsConnected() && responseState == 1) {
                        DoEvents();
                    }
                }
                // An error stored while parsing headers, such as a bad Content-Length, ends the
                // read here. A send failure passed in takes priority over it.
                if (failure == null && lastError != null) {
                    throw lastError;
                }
                while (IsConnected()) {
                    // A HEAD reply has no body, so the headers being done (state 2) is enough.
                    if (responseState == 3 || currentAction == 3 && responseState == 2) {
                        break;
                    }
                    DoEvents();
                }
                LogVerbose("Transfer Complete", "Info");
                LogStatus(string.Concat(new object[] { "Response: ", statusLine, ", ", bytesTransferred, " Bytes Transferred" }));
                // The send failure is thrown here only when no status line arrived. Otherwise
                // CheckStatus judges the server's reply first.
                if (failure != null && StringUtilities.IsNullOrEmpty(statusLine)) {
                    throw new MailException(failure);
                }
                CheckStatus();
            } finally {
                SetSendEnabled(false);
                connectionImpl.SetProcessing(false);
            }
            // While a redirect is pending, the end event is not raised, so listeners see one start
            // and end pair for the final reply only.
            if (redirectLocation.Length == 0) {
                RaiseEndTransfer(1);
            }
        }

        /// <summary>
        /// Turns the stored status line into exceptions. A challenge while the scheme is none gives
        /// 160, and a Range request without a 206 gives 151. Any status that is not 2xx or 101
        /// gives 151, or 157 for a 407. A 303, or a 302 with GetOn302Redirect, first switches the
        /// action to GET and drops the body, so the redirected retry has no body.
        /// </summary>
        private void CheckStatus() {
            string code = GetStatusCode(statusLine);
            if (wwwAuthenticate.Length > 0 && authScheme == 3) {
                throw new MailException(160, "Server requires authentication and AuthScheme was set to authNone.");
            }
            if (proxyAuthenticate.Length > 0 && proxy.GetScheme() == 3) {
                throw new MailException(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
            }
            // Once a Range is set, even a 200 counts as a failure, because the reply is not the
            // requested part.
            if (range.Length > 0 && !code.Equals("206")) {
                string message = "HTTP protocol error. " + code + " " + GetStatusDescription(statusLine);
                throw new MailException(151, message);
            }
            // 101 Switching Protocols counts as success, like any 2xx.
            if (!code.StartsWith("2") && !code.Equals("101")) {
                if (currentAction == 1 || currentAction == 3) {
                    if (code.Equals("304") || code.Equals("305")) {
                        redirectLocation = "";
                    }
                }
                // The upload stream is closed only when CloseStreamAfterTransfer is on, but the
                // reference is always dropped.
                if (code.Equals("303") || code.Equals("302") && getOn302Redirect) {
                    currentAction = 1;
                    postData = PlatformInfo.EmptyBytes;
                    if (closeStreamAfterTransfer && uploadStream != null) {
                        try {
                            uploadStream.CloseStream();
                        } catch (IOException) {
                        }
                    }
                    uploadStream = null;
                }
                // The message keeps the code and reason, for example 'HTTP protocol error. 404 Not
                // Found.' TryRedirect and TryAuthenticate later look at the stored fields to
                // decide whether error 151 can be retried.
                string error = "HTTP protocol error. " + StringHelper.Substring(statusLine, statusLine.IndexOf(' ') + 1) + ".";
                if (code.Equals("407")) {
                    throw new MailException(157, "Proxy error: " + error);
                }
                throw new MailException(151, error);
            }
        }

        /// <summary>
        /// Parses a decimal Content-Length or a hex chunk size. For example, '1a' in base 16 gives
        /// 26. Negative values, overflow and malformed text all become error 151.
        /// </summary>
        private long ParseLength(string text, int radix) {
            try {
                long value = radix != 10 ? Convert.ToInt64(text, radix) : long.Parse(text);
                if (value >= 0L) {
                    return value;
                }
            } catch (Exception) {
            }
            string message = "HTTP protocol error. Value " + text + " not valid.";
            throw new MailException(151, message);
        }

        /// <summary>
        /// Any challenge marks the connection as persistent. For NTLM or Negotiate the value is
        /// split at whitespace, so 'Negotiate abc' sets authSchemeName to 'Negotiate' and
        /// authChallenge to 'abc'. A bare 'NTLM' clears the challenge, so the first handshake token
        /// is built next.
        /// </summary>
        private void ParseAuthChallenge(string challenge) {
            if (challenge.Length == 0) {
                return;
            }
            connectionPersistent = true;
            string lower = challenge.ToLower();
            if (lower.StartsWith("ntlm") || lower.StartsWith("negotiate")) {
                PathTokenizer tokens = new PathTokenizer(challenge);
                authSchemeName = tokens.NextToken();
                if (tokens.HasMoreTokens()) {
                    authChallenge = tokens.NextToken();
                    return;
                }
                authChallenge = "";
            }
        }

        /// <summary>
        /// Records one reply header and then acts on it, matching names by lower-case prefix.
        /// :status comes from HTTP/2. Location is kept only for a 3xx while redirects are on.
        /// Challenges are taken only for schemes the configuration allows, with automatic (7 or 6)
        /// allowing all of them. Content-Encoding sets up inflation, Content-Length and chunked
        /// select the framing, Content-Type is trimmed, and Set-Cookie goes through StoreCookie.
        /// </summary>
        private void ProcessHeader(string name, string value) {
            AddResponseHeader(name, value);
            name = name.ToLower();
            if (name.Equals(":status")) {
                int code = int.Parse(value.Trim());
                string reason = Http2Session.GetReasonPhrase(code);
                statusLine = "HTTP/" + GetHttpVersion() + " " + value + " " + reason;
                RaiseStatusLine(GetHttpVersion(), code, reason);
                return;
            }
            // StatusLine is already set when headers arrive, so only 3xx replies fill
            // redirectLocation. A Location on a 201, for example, is ignored.
            if (name.StartsWith("location") && followRedirects != 0) {
                try {
                    if (GetStatusCode(statusLine).StartsWith("3")) {
                        redirectLocation = value;
                    }
                } catch (MailException) {
                }
            } else if (name.StartsWith("www-authenticate")) {
                string lower = value.ToLower();
                // Schemes are tested in the order basic, digest, ntlm, negotiate. Under the
                // automatic setting, 'Negotiate, NTLM' in one header is therefore taken as NTLM,
                // and a later header in the same reply replaces an earlier one.
                if (authScheme == 7 || authScheme == 0) {
                    if (lower.IndexOf("basic") > -1) {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (authScheme == 7 || authScheme == 1) {
                    if (lower.IndexOf("digest") > -1) {
                        wwwAuthenticate = value;
                        digestAuth.ParseChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (authScheme == 7 || authScheme == 4) {
                    if (lower.IndexOf("ntlm") > -1) {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (authScheme == 7 || authScheme == 5) {
                    if (lower.IndexOf("negotiate") > -1) {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                // Negotiate with NTLM fallback accepts an NTLM challenge only when no challenge
                // was taken earlier in this reply.
                if (allowNtlmFallback && authScheme == 5 && StringUtilities.IsNullOrEmpty(wwwAuthenticate) && lower.IndexOf("ntlm") > -1) {
                    wwwAuthenticate = value;
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
            } else if (name.StartsWith("proxy-authenticate")) {
                int scheme = proxy.GetScheme();
                string lower = value.ToLower();
                if (scheme == 6 || scheme == 0) {
                    if (lower.IndexOf("basic") > -1) {
                        proxyAuthenticate = value;
                        ParseAuthChallenge(proxyAuthenticate);
                        return;
                    }
                }
                if (scheme == 6 || scheme == 1) {
                    if (lower.IndexOf("digest") > -1) {
                        proxyAuthenticate = value;
                        proxyDigestAuth.ParseChallenge(proxyAuthenticate);
                        return;
                    }
                }
                if ((scheme == 6 || scheme == 4) && (lower.IndexOf("ntlm") > -1 || lower.IndexOf("negotiate") > -1)) {
                    proxyAuthenticate = value;
                    ParseAuthChallenge(proxyAuthenticate);
                    return;
                }
            } else if (allowCompression && name.StartsWith("content-encoding")) {
                // Only reached when compression is allowed, which is also the only case where
                // Accept-Encoding was sent. A new inflater and fresh buffers are created for each
                // encoding header.
                if (value.IndexOf("gzip") > -1) {
                    compressionFormat = CompressionStreamWrapper.FormatAes;
                } else if (value.IndexOf("deflate") > -1) {
                    compressionFormat = CompressionStreamWrapper.FormatRaw;
                }
                if (compressionFormat != -1) {
                    inflater = new DeflateInflateEngine();
                    inflatedData = new MemoryStreamBuffer();
                    inflateBuffer = new byte[PlatformInfo.DefaultBufferSize];
                    gzipHeaderParsed = false;
                    return;
                }
            } else if (name.StartsWith("content-length") && transferMode == 0) {
                // Content-Length applies only while the framing is still unknown. A chunked
                // Transfer-Encoding takes over whichever header comes first. A bad value is
                // reported and stored as the last error, which ReadResponse then throws.
                try {
                    bytesRemaining = ParseLength(value.Trim(), 10);
                    base.progress[1].Total = bytesRemaining;
                    transferMode = 1;
                } catch (MailException ex) {
                    NotifyError(ex);
                    try {
                        Open(false);
                    } catch (MailException) {
                    }
                    SetLastError(ex);
                }
            } else if (name.StartsWith("transfer-encoding")) {
                // Only the exact value 'chunked' (ignoring case and surrounding spaces) switches
                // to chunked framing.
                if (StringUtilities.EqualsIgnoreCase(value.Trim(), "chunked")) {
                    transferMode = 2;
                    return;
                }
            } else {
                if (name.StartsWith("content-type")) {
                    // Parameters are dropped, so 'text/html; charset=utf-8' gives 'text/html'.
                    int semicolon = value.IndexOf(";");
                    if (semicolon == -1) {
                        semicolon = value.Length;
                    }
                    returnedContentType = StringHelper.Substring(value, 0, semicolon);
                    return;
                }
                // A Set-Cookie that HttpCookieEntry.Parse cannot read (a null result) is skipped.
                if (name.StartsWith("set-cookie")) {
                    HttpCookieEntry cookie = HttpCookieEntry.Parse(value);
                    if (cookie != null) {
                        StoreCookie(cookie);
                    }
                }
            }
        }

        /// <summary>
        /// Base callback for each received line (line mode) or block (length mode). Once HTTP/2 has
        /// been negotiated, the bytes go to the session instead. Otherwise state 1 handles header
        /// lines until the blank line, which decides whether a body follows and how to read it.
        /// State 2 handles chunk-size lines, trailers and body bytes.
        /// </summary>
        public override void RaiseDataReceived(byte[] data, bool endOfLine) {
            if (httpVersion.Equals("2.0") && negotiatedHttpVersion.Equals("2.0")) {
                http2Session.ProcessData(data, endOfLine);
                return;
            }
            int state = responseState;
            if (state == 1) {
                // Each header line is stored with its CRLF added back, so transferredHeaders reads
                // like the raw header block.
                if (data.Length != 0) {
                    transferredHeaders.Write(data).Append(PlatformInfo.CrLf);
                    string line = StringUtilities.ToText(data);
                    string headerName = HeaderParser2.ParseName(line);
                    string headerValue = HeaderParser2.ParseValue(line);
                    LogDebug(line, "ResponseHeaders");
                    ProcessHeader(headerName, headerValue);
                    return;
                }
                try {
                    // A blank line after a 1xx other than 101, or with no status at all, returns
                    // to state 0 so ReadResponse reads the next status line.
                    if (statusLine.Length == 0 || GetStatusCode(statusLine).StartsWith("1") && !GetStatusCode(statusLine).StartsWith("101")) {
                        transferMode = 0;
                        responseState = 0;
                        SetSendEnabled(false);
                        return;
                    }
                } catch (MailException ex) {
                    NotifyError(ex);
                }
                int statusCode = int.Parse(GetStatusCode(statusLine).Trim());
                authChallengeResponse = statusCode == 401 || statusCode == 407;
                // There is no body for Content-Length: 0, 204, 304 or 101, so the reply is
                // complete and the reader goes back to line mode.
                if (transferMode == 1 && bytesRemaining == 0L || statusCode == 204 || statusCode == 304 || statusCode == 101) {
                    responseState = 3;
                    SetReadMode(true, 0L);
                    return;
                }
                responseState = 2;
                // The body goes to the local file only for 200, 201 or 206, or whenever a Range
                // was requested. Any other status goes to memory, so an error page is not written
                // into the file.
                if (redirectLocation.Length == 0) {
                    bool toFile = base.HasLocalFile();
                    if (statusCode != 200 && statusCode != 201 && statusCode != 206 && range.Length == 0) {
                        toFile = false;
                    }
                    if (toFile) {
                        outputMode = 2;
                        if (base.localFile.Length != 0) {
                            try {
                                OpenLocalFile(GetLocalFileOffset());
                            } catch (MailException ex) {
                                SetLastError(ex);
                                NotifyError(ex);
                            }
                        }
                    } else {
                        outputMode = 1;
                    }
                    RaiseStartTransfer(1);
                }
                // Chunked framing stays in line mode to read the size line. A known length smaller
                // than the maximum line length is read in one block of that size; anything else is
                // read in blocks of the maximum line length.
                if (transferMode == 2) {
                    return;
                }
                if (transferMode == 1 && bytesRemaining < GetMaxLineLength()) {
                    SetReadMode(false, bytesRemaining);
                    return;
                }
                SetReadMode(false, (long)GetMaxLineLength());
                return;
            }
            if (state != 2) {
                return;
            }
            if (transferMode == 2 & endOfLine) {
                if (data.Length != 0) {
                    try {
                        string chunkHeader = StringUtilities.ToText(data).Trim();
                        if (logLevel >= 3) {
                            LogDebug(chunkHeader, "ResponseBody");
                        }
                        // Chunk extensions after ';' are ignored, so '1f;x=y' means 31 bytes. A
                        // size of 0 moves on to reading trailers. The empty line that follows
                        // chunk data reaches this branch with no data and is ignored.
                        int semicolon = chunkHeader.IndexOf(";");
                        if (semicolon > 0) {
                            chunkHeader = StringHelper.Substring(chunkHeader, 0, semicolon);
                        }
                        bytesRemaining = ParseLength(chunkHeader, 16);
                        if (bytesRemaining == 0L) {
                            transferMode = 4;
                        } else {
                            transferMode = 3;
                            SetReadMode(false, bytesRemaining);
                        }
                    } catch (MailException ex) {
                        // A bad size line is stored as error 151 after Process(false, false) is
                        // called.
                        try {
                            Process(false, false);
                        } catch (MailException) {
                        }
                        SetLastError(ex);
                    }
                }
            } else if (transferMode == 4) {
                // Trailer lines after the final chunk are logged, added to transferredHeaders and,
                // unless a redirect is pending, recorded as headers. The blank line then ends the
                // reply.
                if (data.Length != 0) {
                    transferredHeaders.Write(data).Append(PlatformInfo.CrLf);
                    string trailer = StringUtilities.ToText(data);
                    string trailerName = HeaderParser2.ParseName(trailer);
                    string trailerValue = HeaderParser2.ParseValue(trailer);
                    LogDebug("Header: " + trailer, "ResponseHeaders");
                    if (redirectLocation.Length == 0) {
                        AddResponseHeader(trailerName, trailerValue);
                    }
                } else {
                    responseState = 3;
                }
            } else {
                // Body bytes are cut to what the length or the current chunk still allows,
                // counted, decompressed, and then sent to memory or to the file. While a redirect
                // is pending, the body is only counted and logged.
                if (redirectLocation.Length == 0) {
                    int length = data.Length;
                    if (transferMode == 3 || transferMode == 1) {
                        length = (int)Math.Min((long)length, bytesRemaining);
                        bytesRemaining -= length;
                    }
                    bool[] complete = new bool[] { true };
                    int received = length;
                    // While the gzip header is still incomplete, Decompress keeps the bytes
                    // itself. This call then only updates the read mode, and those bytes are left
                    // out of bytesTransferred.
                    data = Decompress(data, complete);
                    if (!complete[0]) {
                        UpdateReadMode();
                        return;
                    }
                    length = data.Length;
                    // Limit example: with a limit of 1,000 and 900 counted, only 100 bytes of the
                    // inflated data are kept. bytesTransferred still grows by the bytes received.
                    if (outputMode == 1 && maxTransferredData > 0L) {
                        length = Math.Min(length, (int)(maxTransferredData - bytesTransferred));
                    }
                    bytesTransferred += received;
                    if (logLevel >= 3) {
                        LogDebug(StringUtilities.ToText(data), "ResponseBody");
                    }
                    if (outputMode == 1) {
                        if (length > 0) {
                            transferredData.Append(data, 0, length);
                        }
                        // The body of a 401 or 407 is not reported through progress events.
                        if (!authChallengeResponse) {
                            RaiseProgress(1, bytesTransferred, data);
                        }
                    } else if (outputMode == 2) {
                        try {
                            WriteLocalFile(data, 0, length, PlatformInfo.EmptyBytes);
                            if (!authChallengeResponse) {
                                RaiseProgress(1, bytesTransferred, PlatformInfo.EmptyBytes);
                            }
                        } catch (MailException ex) {
                            outputMode = 0;
                            SetLastError(ex);
                            NotifyError(ex);
                        }
                    }
                } else {
                    bytesTransferred += data.Length;
                    if (logLevel >= 3) {
                        LogDebug(StringUtilities.ToText(data), "ResponseBody");
                    }
                }
                UpdateReadMode();
            }
        }

        /// <summary>
        /// Inflates body bytes once ProcessHeader has set up an inflater, and returns them
        /// unchanged otherwise. For gzip, the header is first collected across calls in
        /// gzipHeaderBuffer and skipped field by field; complete[0] is set to false while more
        /// bytes are needed. After the header, the input is inflated and all output collected so
        /// far is returned.
        /// </summary>
        private byte[] Decompress(byte[] data, bool[] complete) {
            bool canReport = complete != null && complete.Length != 0;
            if (inflater != null) {
                int inflated;
                if (compressionFormat == CompressionStreamWrapper.FormatAes && !gzipHeaderParsed) {
                    gzipHeaderBuffer.Append(data);
                    int offset = 0;
                    byte[] header = gzipHeaderBuffer.ToArray();
                    if (offset + 3 > header.Length) {
                        if (canReport) {
                            complete[0] = false;
                        }
                        return data;
                    }
                    // The gzip magic bytes 31 and 139 and compression method 8 (deflate) must
                    // start the stream; anything else is error 102.
                    if (header[offset++] != 31 || (header[offset++] != 139 || header[offset++] != 8)) {
                        throw new MailException(102, "The GZIP header is invalid.");
                    }
                    // Flags, the 4-byte modification time, XFL and OS take 7 bytes from here, and
                    // they must all be present before the optional fields are read.
                    if (offset + 7 > header.Length) {
                        if (canReport) {
                            complete[0] = false;
                        }
                        return data;
                    }
                    int flags = header[offset++];
                    // The three highest flag bits are reserved and must be zero.
                    if ((flags & 224) != 0) {
                        throw new MailException(102, "The GZIP header is invalid.");
                    }
                    offset += 4;
                    offset++;
                    offset++;
                    // FEXTRA is a 2-byte little-endian length followed by that many bytes. For
                    // example, bytes 5 and 1 give 5 + 256 = 261 bytes to skip.
                    if ((flags & 4) != 0) {
                        if (offset + 2 > header.Length) {
                            if (canReport) {
                                complete[0] = false;
                            }
                            return data;
                        }
                        byte lowByte = header[offset++];
                        if (lowByte == -1) {
                            throw new MailException(102, "The GZIP header is invalid.");
                        }
                        byte low = (byte)(lowByte & 255);
                        byte highByte = header[offset++];
                        if (highByte == -1) {
                            throw new MailException(102, "The GZIP header is invalid.");
                        }
                        int high = (byte)(highByte & 255);
                        int extraLength = low + (high << 8);
                        if (offset + extraLength > header.Length) {
                            if (canReport) {
                                complete[0] = false;
                            }
                            return data;
                        }
                        for (int index = 0; index < extraLength; index++) {
                            offset++;
                        }
                    }
                    // FNAME and FCOMMENT end with a zero byte. Until that byte has arrived, the
                    // header is treated as incomplete and read again once more data is buffered.
                    if ((flags & 8) != 0) {
                        while (offset < header.Length && header[offset++] != 0) {
                        }
                        if (offset >= header.Length) {
                            if (canReport) {
                                complete[0] = false;
                            }
                            return data;
                        }
                    }
                    if ((flags & 16) != 0) {
                        while (offset < header.Length && header[offset++] != 0) {
                        }
                        if (offset >= header.Length) {
                            if (canReport) {
                                complete[0] = false;
                            }
                            return data;
                        }
                    }
                    // FHCRC adds a 2-byte header checksum, which is skipped without being checked.
                    if ((flags & 2) != 0) {
                        if (offset + 2 > header.Length) {
                            if (canReport) {
                                complete[0] = false;
                            }
                            return data;
                        }
                        offset++;
                        offset++;
                    }
                    gzipHeaderParsed = true;
                    // What follows the header is the first piece of compressed input, and the
                    // buffer is emptied so it is not parsed a second time.
                    data = StringUtilities.CopyRange(header, offset, header.Length - offset);
                    gzipHeaderBuffer.Clear();
                }
                inflater.SetInput(data, 0, data.Length);
                inflated = 0;
                // Inflates until the engine has used all its input, collecting each output buffer.
                // inflatedData is then reset, so each call returns only its own output.
                do {
                    inflated = inflater.Inflate(inflateBuffer, 0, inflateBuffer.Length);
                    inflatedData.Write(inflateBuffer, 0, inflated);
                } while (inflater.RemainingInput() > 0);
                data = inflatedData.GetBytes();
                inflatedData.Reset();
            }
            return data;
        }

        /// <summary>
        /// Callback from Http2Session. Event 0 delivers one header as a name and value pair, 1
        /// marks the end of the headers and chooses the output, 2 delivers a DATA payload, and 3
        /// ends the stream by setting responseState to 4, which SendHttp2Request waits for.
        /// </summary>
        public void OnHttp2Event(int eventType, object data) {
            if (eventType == 0) {
                string name = (string)((ObjectList3)data).GetItem(0);
                string value = (string)((ObjectList3)data).GetItem(1);
                byte[] line = StringUtilities.ToBytes(name + ":" + value);
                transferredHeaders.Write(line).Append(PlatformInfo.CrLf);
                if (logLevel >= 3) {
                    LogDebug(StringUtilities.ToText(line), "ResponseHeaders");
                }
                ProcessHeader(name, value);
                return;
            }
            // Works like the blank-line step of the HTTP/1 parser: it checks whether a body is
            // expected, marks 401 and 407 replies, and picks memory or file.
            if (eventType == 1) {
                LogVerbose("Response: " + statusLine, "Info");
                int statusCode = int.Parse(GetStatusCode(statusLine).Trim());
                authChallengeResponse = statusCode == 401 || statusCode == 407;
                if (transferMode == 1 && bytesRemaining == 0L || statusCode == 204 || statusCode == 304 || statusCode == 101) {
                    responseState = 3;
                }
                // The body goes to the file only for 200 or 206, or whenever a Range was
                // requested; everything else goes to memory.
                if (redirectLocation.Length == 0) {
                    bool toFile = base.HasLocalFile();
                    if (statusCode != 200 && statusCode != 206 && range.Length == 0) {
                        toFile = false;
                    }
                    if (toFile) {
                        outputMode = 2;
                        if (base.localFile.Length != 0) {
                            try {
                                OpenLocalFile(GetLocalFileOffset());
                            } catch (MailException ex) {
                                SetLastError(ex);
                                NotifyError(ex);
                            }
                        }
                    } else {
                        outputMode = 1;
                    }
                    RaiseStartTransfer(1);
                    return;
                }
            } else if (eventType == 2) {
                // Each payload is decompressed, cut to the memory limit and delivered like an
                // HTTP/1 body. While a redirect is pending it is only counted.
                byte[] chunk = (byte[])data;
                if (redirectLocation.Length == 0) {
                    int received = chunk.Length;
                    chunk = Decompress(chunk, null);
                    int length = chunk.Length;
                    if (outputMode == 1 && maxTransferredData > 0L) {
                        length = Math.Min(length, (int)(maxTransferredData - bytesTransferred));
                    }
                    if (logLevel >= 3) {
                        LogDebug(StringUtilities.ToText(chunk), "ResponseBody");
                    }
                    bytesTransferred += received;
                    if (outputMode == 1) {
                        if (length > 0) {
                            transferredData.Append(chunk, 0, length);
                        }
                        if (!authChallengeResponse) {
                            RaiseProgress(1, bytesTransferred, chunk);
                            return;
                        }
                    } else if (outputMode == 2) {
                        try {
                            WriteLocalFile(chunk, 0, length, PlatformInfo.EmptyBytes);
                            if (!authChallengeResponse) {
                                RaiseProgress(1, bytesTransferred, PlatformInfo.EmptyBytes);
                            }
                        } catch (MailException ex) {
                            outputMode = 0;
                            SetLastError(ex);
                            NotifyError(ex);
                        }
                    }
                } else {
                    bytesTransferred += chunk.Length;
                    return;
                }
            } else if (eventType == 3) {
                // Marks the end of the stream that SendHttp2Request is waiting for and logs the
                // number of body bytes kept in memory.
                responseState = 4;
                LogVerbose("Response Received", "Info");
                LogStatus(string.Concat(new object[] { "Response:", statusLine, ", ", GetTransferredData().Length, " Bytes Transferred" }));
            }
        }

        /// <summary>
        /// Chooses the next read after body bytes. For Content-Length, zero remaining completes the
        /// reply, and a remainder below the maximum line length is read exactly. For chunk data,
        /// zero remaining goes back to the size-line state in line mode. For example, 300 bytes
        /// left with a 2,048-byte maximum line length are read as one 300-byte block.
        /// </summary>
        private void UpdateReadMode() {
            int mode = transferMode;
            if (mode != 1) {
                if (mode == 3) {
                    if (bytesRemaining == 0L) {
                        transferMode = 2;
                        SetReadMode(true, 0L);
                        return;
                    }
                    if (bytesRemaining < GetMaxLineLength()) {
                        SetReadMode(false, bytesRemaining);
                        return;
                    }
                }
            } else {
                if (bytesRemaining == 0L) {
                    responseState = 3;
                    SetReadMode(true, 0L);
                } else if (bytesRemaining < GetMaxLineLength()) {
                    SetReadMode(false, bytesRemaining);
                }
                // While a redirect is pending, the reply is also treated as complete once the
                // bytes received reach the remaining count.
                if (redirectLocation.Length > 0 && bytesTransferred >= bytesRemaining) {
                    responseState = 3;
                }
            }
        }

        /// <summary>
        /// Switches the base reader between CRLF-delimited lines and fixed-length blocks. The
        /// send-enabled flag is turned off during the change and restored afterwards. The length is
        /// converted to int.
        /// </summary>
        protected internal void SetReadMode(bool lineMode, long length) {
            bool sendEnabled = GetSendEnabled();
            SetSendEnabled(false);
            SetSingleLineMode(lineMode);
            SetSendBuffer(lineMode ? PlatformInfo.CrLf : PlatformInfo.EmptyBytes);
            connectionImpl.SetReadLength((int)length);
            SetSendEnabled(sendEnabled);
        }

        /// <summary>
        /// Virtual so that subclasses can clear their own request fields when ResetRequest or a
        /// proxy change calls this.
        /// </summary>
        protected internal virtual void ResetProperties() {
            ClearRequestState();
        }

        /// <summary>
        /// Append resumes at the existing file length. A missing file, or any error while checking
        /// it, gives 0, and without Append writing always starts at 0.
        /// </summary>
        private long GetLocalFileOffset() {
            CommandDetector file;
            long offset;
            if (append) {
                try {
                    file = new CommandDetector(base.localFile);
                    offset = file.Exists() ? file.Length : 0L;
                } catch (Exception) {
                    offset = 0L;
                }
            } else {
                return 0L;
            }
            return offset;
        }

        /// <summary>
        /// Returns the URL, headers, body, attached and local file names, credentials, cookies
        /// (user-defined ones included), parsed headers, Digest sessions, HTTP/2 state and
        /// decompression state to their defaults. connectionPersistent stays on for NTLM and
        /// Negotiate.
        /// </summary>
        private void ClearRequestState() {
            urlPort = defaultPort;
            urlScheme = defaultScheme;
            postData = PlatformInfo.EmptyBytes;
            url = urlServer = urlPath = contentType = returnedContentType = accept = from = ifModifiedSince = referer = pragma = otherHeaders = statusLine = base.attachedFile = base.localFile = httpMethod = redirectLocation = range = requestMethod = "";
            digestAuth.ClearSession();
            proxyDigestAuth.ClearSession();
            connectionPersistent = authScheme == 4 || authScheme == 5;
            authChallenge = wwwAuthenticate = proxyAuthenticate = "";
            authAttempts = 0;
            proxy.SetUserName("");
            proxy.SetPassword("");
            proxy.AuthorizationHeader = "";
            user = password = authorization = "";
            cookies.Clear();
            parsedHeaders.Clear();
            http2Session.Reset();
            ResetDecompression();
        }

        /// <summary>
        /// Runs before each attempt and after each action, so Content-Encoding from one reply does
        /// not carry over to the next.
        /// </summary>
        private void ResetDecompression() {
            inflater = null;
            compressionFormat = -1;
            inflatedData = null;
            inflateBuffer = PlatformInfo.EmptyBytes;
            gzipHeaderParsed = false;
            gzipHeaderBuffer.Clear();
        }

        public int GetCurrentAction() {
            return currentAction;
        }

        /// <summary>
        /// Resets the counters and modes used while reading a body before each attempt, and empties
        /// the request capture if it is on.
        /// </summary>
        internal void ResetTransfer() {
            ResetTransferState();
            bytesRemaining = 0L;
            bytesTransferred = 0L;
            transferMode = 0;
            outputMode = 0;
            if (transferredRequest != null) {
                transferredRequest.Clear();
            }
        }

        /// <summary>
        /// Lets the base or a subclass mark the component as idle without going through
        /// PerformAction's finally block.
        /// </summary>
        internal void ClearAction() {
            currentAction = 0;
        }

        public bool IsIdle() {
            return currentAction == 0;
        }

        /// <summary>
        /// Decides whether to retry at redirectLocation. Policy 1 follows any location, and policy
        /// 2 only one that keeps the current scheme. The OnRedirect handler can refuse. When the
        /// redirect is accepted, the error is cleared and the URL applied as a redirect. With no
        /// budget left, error 310 is stored. A 3xx other than 304 or 305 that arrived without a
        /// Location stores a missing-header error instead.
        /// </summary>
        private bool TryRedirect(int redirectsLeft) {
            if (redirectLocation.Length != 0) {
                bool follow = false;
                switch (followRedirects) {
                case 1:
                    follow = true;
                    break;
                case 2:
                    string[] schemeOut = new string[] { urlScheme };
                    string[] serverOut = new string[] { urlServer };
                    int[] portOut = new int[] { urlPort };
                    string[] pathOut = new string[] { urlPath };
                    string[] userOut = new string[] { user };
                    string[] passwordOut = new string[] { password };
                    // Parses into scratch arrays that start from the current URL, so a relative
                    // location can be resolved; only the scheme is compared.
                    ParseUrl(redirectLocation, schemeOut, serverOut, pathOut, userOut, passwordOut, portOut, true);
                    follow = StringHelper.EqualsIgnoreCase(urlScheme, schemeOut[0]);
                    break;
                default:
                    follow = false;
                    break;
                }
                // redirectsLeft is checked before the handler is asked, so when the budget is used
                // up OnRedirect is not raised at all.
                if (follow) {
                    if (redirectsLeft > 0) {
                        bool[] accepted = new bool[] { true };
                        RaiseRedirect(redirectLocation, accepted);
                        if (accepted[0]) {
                            SetLastError(null);
                            ApplyUrl(redirectLocation, true);
                        }
                        return accepted[0];
                    }
                    SetLastError(null);
                    SetLastError(new MailException(310, "There were too many redirects."));
                    return false;
                }
            } else {
                // No Location was stored. This branch only turns a 3xx without one into a clearer
                // error and never asks for a retry.
                string code = "";
                try {
                    code = GetStatusCode(statusLine);
                } catch (Exception) {
                }
                if (followRedirects != 0) {
                    if (currentAction == 1 || currentAction == 3 || currentAction == 2) {
                        if (code.StartsWith("3") && !code.Equals("304") && !code.Equals("305")) {
                            SetLastError(null);
                            SetLastError(new MailException(151, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether an authentication failure can be retried, with the server challenge
        /// taking precedence over the proxy one. Digest retries only on the first attempt. NTLM and
        /// Negotiate retry while no header has been sent yet or while the server sent a
        /// continuation token. Clearing lastError is what makes it return true; otherwise the
        /// original error stays.
        /// </summary>
        private bool TryAuthenticate(bool[] closeConnection) {
            if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0) {
                bool isProxy = wwwAuthenticate.Length == 0;
                string challenge = isProxy ? proxyAuthenticate.ToLower() : wwwAuthenticate.ToLower();
                switch (isProxy ? proxy.GetScheme() : authScheme) {
                case 1:
                    if (challenge.StartsWith("digest") && authAttempts == 0) {
                        SetLastError(null);
                    }
                    break;
                case 4:
                case 5:
                    if (challenge.StartsWith("ntlm") || challenge.StartsWith("negotiate")) {
                        // For a proxy handshake, a 'Proxy-Connection: close' reply asks for the
                        // socket to be closed before the next leg. For the server, the connection
                        // is kept so the handshake stays on one socket.
                        if (isProxy) {
                            if (proxy.AuthorizationHeader.Length == 0 || authChallenge.Length != 0) {
                                SetLastError(null);
                            }
                            HeaderEntry2 proxyConnection = HeaderParser2.FindHeader(parsedHeaders, "Proxy-Connection");
                            closeConnection[0] = proxyConnection != null && StringUtilities.EqualsIgnoreCase(proxyConnection.GetValue(), "close");
                        } else if (authorization.Length == 0 || authChallenge.Length != 0) {
                            SetLastError(null);
                            closeConnection[0] = false;
                        }
                    }
                    break;
                }
            }
            return lastError == null;
        }

        /// <summary>
        /// authAttempts is set back to zero even when the action throws, so the next DoAction
        /// starts its own handshake count.
        /// </summary>
        public void DoAction(int action) {
            try {
                PerformAction(action);
            } finally {
                authAttempts = 0;
            }
        }

        /// <summary>
        /// Runs one request with retries. Each pass clears the reply state, builds server and proxy
        /// authorization, and fails early with 160 when a challenge is pending but no credential
        /// could be built; otherwise it sends. Errors are stored, not thrown, and codes 151, 157
        /// and 32000 may lead to a redirect or an authentication retry. After the loop the
        /// per-action state is cleared and ThrowPendingError raises any stored error.
        /// </summary>
        public void PerformAction(int action) {
            if (action == 0) {
                Disconnect();
                return;
            }
            // A second call while an action is running fails at once with 143 and leaves the
            // running action untouched.
            if (currentAction != 0) {
                throw new MailException(143, "Busy performing other action.");
            }
            LogVerbose("URL: " + GetUrl(), "Info");
            currentAction = action;
            // The budget counts down with each redirect that is followed. With the default of 20,
            // twenty hops succeed and the twenty-first Location produces error 310.
            int redirectsLeft = maxRedirectAttempts;
            try {
                bool keepConnection;
                bool[] closeConnection;
                bool retry;
                do {
                    ResetTransfer();
                    parsedHeaders.Clear();
                    ResetDecompression();
                    statusLine = "";
                    redirectLocation = "";
                    returnedContentType = "";
                    responseState = 0;
                    transferredHeaders.Clear();
                    transferredData.Clear();
                    bool authRetry, waitForClose;
                    try {
                        // Reset (action 4) skips authorization, because it sends nothing and only
                        // clears properties.
                        if (currentAction != 4) {
                            BuildAuthorization(true);
                            BuildProxyAuthorization();
                        }
                        // A challenge from the previous attempt with no header to answer it ends
                        // the loop with 160 instead of sending the same request again.
                        if (currentAction != 4 && wwwAuthenticate.Length > 0 && authorization.Length == 0) {
                            string message = "Server requires authentication but valid authorization credentials could not be found.";
                            SetLastError(new MailException(160, message));
                        } else if (currentAction != 4 && proxyAuthenticate.Length > 0 && proxy.AuthorizationHeader.Length == 0) {
                            string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                            SetLastError(new MailException(160, message));
                        } else {
                            switch (currentAction) {
                            case 1:
                                SendRequest("GET", false);
                                break;
                            case 2:
                                SendRequest("POST", true);
                                break;
                            case 5:
                                SendRequest("PUT", true);
                                break;
                            case 3:
                                SendRequest("HEAD", false);
                                break;
                            case 6:
                                SendRequest("DELETE", false);
                                break;
                            case 4:
                                ResetProperties();
                                return;
                            }
                        }
                    } catch (MailException ex) {
                        SetLastError(new MailException((Exception)ex));
                    }
                    // Keep-alive holds only when it is enabled and the reply did not say
                    // Connection: close.
                    keepConnection = keepAlive;
                    if (keepConnection) {
                        HeaderEntry2 connection = HeaderParser2.FindHeader(parsedHeaders, "Connection");
                        keepConnection = connection == null || !StringUtilities.EqualsIgnoreCase(connection.GetValue(), "close");
                    }
                    // Starts as true when the connection is not being kept. TryAuthenticate may
                    // change it during a handshake.
                    closeConnection = new bool[] { !keepConnection };
                    retry = false;
                    authRetry = false;
                    // Only protocol, proxy and error 32000 failures are checked for retries. Error
                    // 201 forces the connection closed.
                    if (lastError != null) {
                        switch (lastError.ErrorCodeValue()) {
                        case 151:
                        case 157:
                        case 32000:
                            if (TryRedirect(redirectsLeft)) {
                                redirectsLeft--;
                                authAttempts = 0;
                                retry = true;
                            } else if (TryAuthenticate(closeConnection)) {
                                authAttempts++;
                                retry = true;
                                authRetry = true;
                            }
                            break;
                        case 201:
                            closeConnection[0] = true;
                            break;
                        }
                    }
                    // Waits for the server to close only when neither keep-alive, an explicit
                    // close, nor an authentication retry applies. An explicit close is started at
                    // once and then also waited for. With keep-alive on and no close, the socket
                    // stays open for the next request.
                    waitForClose = !((keepConnection || closeConnection[0]) | authRetry);
                    if (closeConnection[0]) {
                        Process(false, false);
                        waitForClose = true;
                    }
                    // The wait covers a firewall connection that is still being set up, as well as
                    // an open socket.
                    if (waitForClose) {
                        while (IsConnected() || base.firewallSettings != null && base.firewallSettings.IsConnecting()) {
                            DoEvents();
                        }
                    }
                } while (retry);
            } finally {
                // Cleared even after an exception, so the component is idle again, the local file
                // is closed, and challenge and redirect state do not leak into the next action.
                currentAction = 0;
                FireEvents();
                redirectLocation = "";
                wwwAuthenticate = "";
                proxyAuthenticate = "";
                ResetDecompression();
                CloseLocalFile();
            }
            // Errors stored during the loop, including those from retries that were given up, are
            // raised here after the cleanup.
            ThrowPendingError();
        }

        public string GetUrl() {
            return url;
        }

        /// <summary>
        /// Applies the URL as a direct setting, not as a redirect, so relative paths are not
        /// resolved against the current URL.
        /// </summary>
        public void SetUrl(string value) {
            ApplyUrl(value, false);
        }

        /// <summary>
        /// Parses a URL into scheme, server, port, path and credentials. For a redirect, parsing
        /// starts from the current parts so relative locations can be resolved, and a location
        /// equal to the current url ends with 151 unless AllowIdenticalRedirectURL is on. A change
        /// of scheme, server or port drops the connection. Digest sessions are cleared, and
        /// authorization is rebuilt without logging.
        /// </summary>
        private void ApplyUrl(string value, bool isRedirect) {
            int[] portOut = new int[1];
            string[] schemeOut = new string[] { "" };
            string[] serverOut = new string[] { "" };
            string[] pathOut = new string[] { "" };
            string[] userOut = new string[] { "" };
            string[] passwordOut = new string[] { "" };
            string previousScheme = urlScheme;
            string previousServer = urlServer;
            int previousPort = urlPort;
            // An empty value resets the URL parts to their defaults and also clears the user and
            // password, but leaves cookies and the connection as they are.
            if (value.Length == 0) {
                url = "";
                urlScheme = defaultScheme;
                urlServer = "";
                urlPort = defaultPort;
                urlPath = "";
                user = "";
                password = "";
                return;
            }
            // Seeding the out values with the current parts lets ParseUrl resolve 'next.html' or
            // '/b' against the page that issued the redirect.
            if (isRedirect) {
                if (!allowIdenticalRedirectUrl && value.Equals(url)) {
                    Process(false, false);
                    string message = "Attempting to redirect to identical URL.  Aborting connection.";
                    throw new MailException(151, message);
                }
                schemeOut[0] = urlScheme;
                serverOut[0] = urlServer;
                portOut[0] = urlPort;
                pathOut[0] = urlPath;
            } else {
                // Sets defaultPort from the scheme prefix, so a URL without a port uses 80 or 443
                // and later relative settings keep that default.
                string upper = value.ToUpper();
                if (upper.StartsWith(httpSchemeName + ":")) {
                    defaultPort = 80;
                } else if (upper.StartsWith(httpsSchemeName + ":")) {
                    defaultPort = 443;
                }
                portOut[0] = defaultPort;
                schemeOut[0] = defaultScheme;
            }
            url = value;
            ParseUrl(value, schemeOut, serverOut, pathOut, userOut, passwordOut, portOut, isRedirect);
            urlPath = pathOut[0];
            if (!StringHelper.EqualsIgnoreCase(urlScheme, schemeOut[0]) || !StringHelper.EqualsIgnoreCase(urlServer, serverOut[0]) || urlPort != portOut[0]) {
                Process(false, false);
            }
            if (schemeOut[0].Length > 0) {
                urlScheme = schemeOut[0];
            }
            if (serverOut[0].Length > 0) {
                urlServer = serverOut[0];
            }
            if (portOut[0] != 0) {
                urlPort = portOut[0];
            }
            digestAuth.ClearSession();
            proxyDigestAuth.ClearSession();
            urlScheme = schemeOut[0];
            urlServer = serverOut[0];
            urlPort = portOut[0];
            bool sameOrigin = StringHelper.EqualsIgnoreCase(urlScheme, previousScheme) && StringHelper.EqualsIgnoreCase(urlServer, previousServer) && urlPort == previousPort;
            // Credentials in the URL always replace the stored ones. A redirect also replaces
            // them, with empty values when the location has none, unless it is a same-origin hop
            // under policy 1.
            if (isRedirect && (followRedirects != 1 || !sameOrigin) || (userOut[0].Length > 0 || passwordOut[0].Length > 0)) {
                user = userOut[0];
                password = passwordOut[0];
            }
            // Cookies are cleared only for a direct URL change to another server or port.
            // Redirects keep them.
            if (!isRedirect) {
                if (urlPort != previousPort || !StringHelper.EqualsIgnoreCase(urlServer, previousServer)) {
                    ClearCookies();
                }
            }
            // Authorization is rebuilt for the new URL without logging, and the retry count starts
            // again.
            BuildAuthorization(false);
            authAttempts = 0;
        }

        private void ParseUrl(string value, string[] schemeOut, string[] serverOut, string[] pathOut, string[] userOut, string[] passwordOut, int[] portOut, bool relative) {
            string query = "";
            string ipv6Host = null;
            int index = value.IndexOf("[");
            if (index > -1) {
                string prefix = StringHelper.Substring(value, 0, index).Trim();
                if (prefix.EndsWith("://") || prefix.Length == 0) {
                    int close = value.IndexOf("]", index);
                    ipv6Host = StringHelper.Substring(value, index, close + 1);
                    value = StringHelper.Substring(value, 0, index) + StringHelper.Substring(value, close + 1);
                }
            }
            // The query is cut off before the host and port are split, so a '/' or ':' inside it
            // cannot be taken as a path or port separator.
            index = value.IndexOf("?");
            if (index > -1) {
                query = StringHelper.Substring(value, index + 1);
                value = StringHelper.Substring(value, 0, index);
            }
            // An explicit scheme also resets the port to that scheme's default and clears the path
            // that came from the current URL.
            index = value.IndexOf("://");
            if (index > -1) {
                string scheme = schemeOut[0] = StringHelper.Substring(value, 0, index);
                if (StringHelper.EqualsIgnoreCase(scheme, httpSchemeName)) {
                    portOut[0] = 80;
                } else if (StringHelper.EqualsIgnoreCase(scheme, httpsSchemeName)) {
                    portOut[0] = 443;
                }
                value = StringHelper.Substring(value, index + 3);
                pathOut[0] = "";
            }
            // Relative location (redirects only): '/b' replaces the path. 'c' or './c' replaces
            // the last segment, so '/a/b' with 'c' becomes '/a/c', and a path without any '/'
            // becomes '/c'.
            if (index < 0 & relative) {
                if (value[0] == '/') {
                    pathOut[0] = value;
                } else {
                    if (value[0] == '.' && value[1] == '/') {
                        value = StringHelper.Substring(value, 2);
                    }
                    int end = pathOut[0].Length;
                    while (end > 0 && pathOut[0][end - 1] != '/') {
                        end--;
                    }
                    if (end == 0) {
                        pathOut[0] = "/" + value;
                    } else {
                        pathOut[0] = pathOut[0].Substring(0, end) + value;
                    }
                }
            } else {
                // Everything from the first '/' is the path. What comes before it is the
                // authority, which may hold user, password, host and port.
                index = value.IndexOf("/");
                if (index > -1) {
                    pathOut[0] = StringHelper.Substring(value, index);
                    value = StringHelper.Substring(value, 0, index);
                }
                index = value.IndexOf(":");
                // A colon that comes before an '@' separates user and password, so the port colon
                // is looked for after it. For example, 'u:p@srv:8080' gives port 8080.
                if (index > -1 && value.IndexOf("@", index) > -1) {
                    index = value.IndexOf(":", index + 1);
                }
                if (index > -1) {
                    portOut[0] = int.Parse(StringHelper.Substring(value, index + 1).Trim());
                    value = StringHelper.Substring(value, 0, index);
                }
                serverOut[0] = value;
                // Text before '@' is credentials, split at its first colon into user and password.
                // Without a colon, the whole text is the user name.
                index = value.IndexOf("@");
                if (index > -1) {
                    serverOut[0] = StringHelper.Substring(value, index + 1);
                    value = StringHelper.Substring(value, 0, index);
                    index = value.IndexOf(":");
                    if (index > -1) {
                        passwordOut[0] = StringHelper.Substring(value, index + 1);
                        value = StringHelper.Substring(value, 0, index);
                    }
                    userOut[0] = value;
                }
            }
            // The bracketed host replaces whatever was parsed as the server, and IPv6 is turned on
            // for the connection.
            if (ipv6Host != null) {
                serverOut[0] = ipv6Host;
                SetUseIPv6Flag(true);
            }
            // Redirects use EncodeRedirectLocation and direct settings use EncodeURL. An empty
            // path becomes '/' before encoding.
            bool encode = relative ? encodeRedirectLocation : encodeUrl;
            if (pathOut[0].Length == 0) {
                pathOut[0] = "/";
            }
            if (encode) {
                if (pathOut[0].Length > 0) {
                    pathOut[0] = EncodeUrlPart(pathOut[0], false);
                }
                if (query.Length > 0 && encodeQueryString) {
                    query = EncodeUrlPart(query, true);
                }
            }
            if (query.Length > 0) {
                pathOut[0] = pathOut[0] + "?" + query;
            }
        }

        /// <summary>
        /// Changes the shared encoder for the part being encoded, with the '/' and '=' settings
        /// reversed between path and query mode. Because both settings are set on every call,
        /// earlier calls do not affect the result.
        /// </summary>
        protected internal string EncodeUrlPart(string text, bool isQuery) {
            urlEncoder.SetEscape('/', !isQuery);
            urlEncoder.SetEscape('=', isQuery);
            urlEncoder.SetInput(StringUtilities.ToBytes(text));
            urlEncoder.Encode();
            return StringUtilities.ToText(urlEncoder.GetOutput());
        }

        public string GetUrlScheme() {
            return urlScheme;
        }

        public void SetUrlScheme(string value) {
            urlScheme = StringUtilities.NullToEmpty(value);
        }

        public string GetUrlServer() {
            return urlServer;
        }

        /// <summary>
        /// A server change, ignoring case, clears the cookies learned from responses; user-defined
        /// ones are kept by ClearCookies.
        /// </summary>
        public void SetUrlServer(string value) {
            string previous = urlServer;
            urlServer = value != null ? value : "";
            if (!StringHelper.EqualsIgnoreCase(previous, urlServer)) {
                ClearCookies();
            }
        }

        public int GetUrlPort() {
            return urlPort;
        }

        /// <summary>
        /// Cookies are cleared only when the port actually changes.
        /// </summary>
        public void SetUrlPort(int value) {
            if (urlPort != value) {
                urlPort = value;
                ClearCookies();
            }
        }

        public string GetUrlPath() {
            return urlPath;
        }

        public void SetUrlPath(string value) {
            urlPath = StringUtilities.NullToEmpty(value);
        }

        public CredentialSettings GetProxy() {
            return proxy;
        }

        public void SetProxy(CredentialSettings value) {
            proxy = value;
        }

        public byte[] GetPostData() {
            return postData;
        }

        /// <summary>
        /// Stores the result of StringUtilities.CloneBytes. A null value may need special handling,
        /// because BuildHeaders and the send paths read postData.Length.
        /// </summary>
        public void SetPostData(byte[] value) {
            postData = StringUtilities.CloneBytes(value);
        }

        public void SetPostData(byte[] value, int offset, int length) {
            postData = StringUtilities.CopyRange(value, offset, length);
        }

        public string GetContentType() {
            return contentType;
        }

        /// <summary>
        /// Content-Type is sent only when the request has a body that is not being held back during
        /// a handshake.
        /// </summary>
        public void SetContentType(string value) {
            contentType = value != null ? value : "";
        }

        public string GetReturnedContentType() {
            return returnedContentType;
        }

        public bool GetTransferredRequestEnabled() {
            return transferredRequest != null;
        }

        /// <summary>
        /// Turning the capture on starts a new buffer, and turning it off throws the buffer away.
        /// </summary>
        public void SetTransferredRequestEnabled(bool value) {
            if (value) {
                transferredRequest = new ByteBuffer5();
                return;
            }
            transferredRequest = null;
        }

        /// <summary>
        /// Returns the captured bytes as text, or an empty string when capture is off.
        /// </summary>
        public string GetTransferredRequest() {
            if (transferredRequest == null) {
                return "";
            }
            return StringUtilities.ToText(transferredRequest.ToArray());
        }

        public bool GetAllowHttpCompression() {
            return allowCompression;
        }

        public void SetAllowHttpCompression(bool value) {
            allowCompression = value;
        }

        public bool GetUseChunkedEncoding() {
            return useChunkedEncoding;
        }

        public void SetUseChunkedEncoding(bool value) {
            useChunkedEncoding = value;
        }

        /// <summary>
        /// Rebuilds the header before returning it, so the value reflects the current credentials
        /// and challenge.
        /// </summary>
        public string GetAuthorization() {
            BuildAuthorization(false);
            return authorization;
        }

        /// <summary>
        /// Replaces each character with 'x' and keeps only the length, so 'secret' becomes
        /// 'xxxxxx'.
        /// </summary>
        private string MaskPassword(string value) {
            TextBuilder masked = new TextBuilder();
            for (int index = 0; index < value.Length; index++) {
                masked.Append('x');
            }
            return masked.ToString();
        }

        /// <summary>
        /// Sets proxy.AuthorizationHeader for the proxy scheme. Basic is built whenever a user or
        /// password is set. Digest is built only after a Proxy-Authenticate challenge. NTLM is
        /// built once a challenge has arrived, or at once when ProxyAuthenticateAfterHeader is off.
        /// Other schemes leave the header as it was, for example a value set through the
        /// ProxyAuthorization option.
        /// </summary>
        private void BuildProxyAuthorization() {
            string schemeName = "";
            switch (proxy.GetScheme()) {
            case 0:
                proxy.AuthorizationHeader = "";
                if (proxy.GetUserName().Length != 0 || proxy.GetPassword().Length != 0) {
                    schemeName = proxy.SchemeName();
                    LogVerbose("Proxy AuthScheme: " + schemeName, "Info");
                    proxy.AuthorizationHeader = "Basic " + StringUtilities.Encode(1, proxy.GetUserName() + ":" + proxy.GetPassword());
                }
                break;
            case 1:
                proxy.AuthorizationHeader = "";
                if (proxy.GetUserName().Length != 0 || proxy.GetPassword().Length != 0) {
                    if (proxyAuthenticate.Length > 0) {
                        schemeName = proxy.SchemeName();
                        LogVerbose("Proxy AuthScheme: " + schemeName, "Info");
                        proxyDigestAuth.SetCredentials(proxy.GetUserName(), proxy.GetPassword());
                        proxyDigestAuth.SetRequest(requestMethod, GetUrlPath(), GetPostData());
                        proxy.AuthorizationHeader = proxyDigestAuth.BuildAuthorizationHeader();
                    }
                }
                break;
            case 4:
                proxy.AuthorizationHeader = "";
                // The proxy NTLM token uses the same authSchemeName and authChallenge that
                // ParseAuthChallenge fills for server challenges.
                if (!proxyAuthenticateAfterHeader || proxyAuthenticate.Length != 0) {
                    schemeName = proxy.SchemeName();
                    LogVerbose("Proxy AuthScheme: " + schemeName, "Info");
                    proxy.AuthorizationHeader = authSchemeName + " " + CreateNtlmResponse(authSchemeName, proxy.GetUserName(), proxy.GetPassword(), urlServer, authChallenge);
                    LogVerbose(GetKerberosLog(), "ProxyRequest");
                }
                break;
            }
            if (!StringUtilities.IsNullOrEmpty(schemeName)) {
                LogVerbose("Proxy Authorization: " + MaskPassword(proxy.AuthorizationHeader), "Info");
                string message = string.Concat(new object[] { "Authenticating to Proxy: Server '", proxy.GetDomain(), "' on port ", proxy.GetPort(), " with AuthScheme ", schemeName, ". User:'", proxy.GetUserName(), "', Password:'", MaskPassword(proxy.GetPassword()), "'" });
                LogVerbose(message, "Info");
            }
        }

        /// <summary>
        /// Rebuilds authorization from authScheme, credentials and the last challenge: Basic,
        /// Digest (only after a challenge), NTLM, or Negotiate. Schemes 2, 3, 6 and 7 leave the
        /// current value untouched, which keeps a raw header set through SetAuthorization.
        /// negotiateComplete is cleared first and set again only by the Negotiate branch.
        /// </summary>
        private void BuildAuthorization(bool log) {
            negotiateComplete = false;
            int scheme = authScheme;
            // With Negotiate, AllowNTLMFallback and a challenge such as 'NTLM', an NTLM header is
            // built for this attempt instead.
            if (allowNtlmFallback && scheme == 5 && wwwAuthenticate.ToLower().IndexOf("ntlm") > -1) {
                scheme = 4;
            }
            switch (scheme) {
            case 0:
                authorization = "";
                if (user.Length != 0 || password.Length != 0) {
                    if (log) {
                        LogVerbose("AuthScheme: Basic", "Info");
                    }
                    authorization = "Basic " + StringUtilities.Encode(1, user + ":" + password);
                }
                break;
            case 1:
                authorization = "";
                if (user.Length != 0 || password.Length != 0) {
                    if (wwwAuthenticate.Length > 0) {
                        if (log) {
                            LogVerbose("AuthScheme: Digest", "Info");
                        }
                        digestAuth.SetCredentials(user, password);
                        digestAuth.SetRequest(requestMethod, GetUrlPath(), GetPostData());
                        authorization = digestAuth.BuildAuthorizationHeader();
                    }
                }
                break;
            case 4:
                authorization = "";
                if (!authenticateAfterHeader || wwwAuthenticate.Length > 0) {
                    if (log) {
                        LogVerbose("AuthScheme: NTLM", "Info");
                    }
                    authorization = authSchemeName + " " + CreateNtlmResponse(authSchemeName, user, password, urlServer, authChallenge);
                    if (log) {
                        LogVerbose(GetKerberosLog(), "Info");
                    }
                }
                break;
            case 5:
                authorization = "";
                if (!authenticateAfterHeader || wwwAuthenticate.Length > 0) {
                    if (log) {
                        LogVerbose("AuthScheme: Negotiate", "Info");
                    }
                    // When no Kerberos SPN is configured, it is formed from the host, for example
                    // 'HTTP/srv'.
                    string spn = GetKerberosSpn();
                    if (spn == null || spn.Length == 0) {
                        spn = "HTTP/" + urlServer;
                    }
                    authorization = CreateNtlmResponse("Negotiate", user, password, spn, authChallenge);
                    if (log) {
                        LogVerbose(GetKerberosLog(), "Info");
                    }
                    // negotiateComplete lets HasRequestBody send the body together with the final
                    // Negotiate token.
                    negotiateComplete = NegotiateContext.IsLastToken(authorization);
                    authorization = "Negotiate " + authorization;
                }
                break;
            }
            if (log) {
                LogVerbose("Authorization: " + MaskPassword(authorization), "Info");
            }
        }

        public string GetUser() {
            return user;
        }

        public void SetUser(string value) {
            user = StringUtilities.NullToEmpty(value);
        }

        public string GetPassword() {
            return password;
        }

        public void SetPassword(string value) {
            password = StringUtilities.NullToEmpty(value);
        }

        /// <summary>
        /// Setting a raw value switches authScheme to 2 unless it is already 2 or 6, so that
        /// BuildAuthorization leaves the value alone.
        /// </summary>
        public void SetAuthorization(string value) {
            authorization = StringUtilities.NullToEmpty(value);
            if (authScheme != 2 && authScheme != 6) {
                authScheme = 2;
            }
        }

        public int GetAuthScheme() {
            return authScheme;
        }

        /// <summary>
        /// Changing the scheme clears user, password and authorization. The KerberosToken option
        /// therefore calls this before SetAuthorization, so the token is not wiped.
        /// </summary>
        public void SetAuthScheme(int value) {
            if (authScheme != value) {
                authScheme = value;
                user = password = authorization = "";
            }
            connectionPersistent = authScheme == 4 || authScheme == 5;
        }

        public string GetAccept() {
            return accept;
        }

        public void SetAccept(string value) {
            accept = value != null ? value : "";
        }

        public string GetFrom() {
            return from;
        }

        public void SetFrom(string value) {
            from = value != null ? value : "";
        }

        public string GetUserAgent() {
            return userAgent;
        }

        public void SetUserAgent(string value) {
            userAgent = value != null ? value : "";
        }

        public string GetIfModifiedSince() {
            return ifModifiedSince;
        }

        public void SetIfModifiedSince(string value) {
            ifModifiedSince = value != null ? value : "";
        }

        public string GetReferer() {
            return referer;
        }

        public void SetReferer(string value) {
            referer = value != null ? value : "";
        }

        public string GetPragma() {
            return pragma;
        }

        public void SetPragma(string value) {
            pragma = value != null ? value : "";
        }

        public string GetOtherHeaders() {
            return otherHeaders;
        }

        public void SetOtherHeaders(string value) {
            otherHeaders = HttpClientBase.NormalizeHeaders(value);
        }

        public string GetStatusLine() {
            return statusLine;
        }

        public bool GetUsePlatformHttpClient() {
            return usePlatformHttpClient;
        }

        public void SetUsePlatformHttpClient(bool value) {
            usePlatformHttpClient = value;
        }

        public string GetHttpVersion() {
            return httpVersion;
        }

        public void ValidateHttpVersion(string value) {
            // Accepts only the exact strings '1.0', '1.1' and '2.0'. Null, empty and any other
            // text give 202.
            if (StringUtilities.IsNullOrEmpty(value) || !"1.0".Equals(value) && !"1.1".Equals(value) && !"2.0".Equals(value)) {
                throw new MailException(202, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0).");
            }
        }

        /// <summary>
        /// Choosing 2.0 also asks the base class, through Config, to offer h2 in the TLS ALPN
        /// extension.
        /// </summary>
        public void SetHttpVersion(string value) {
            httpVersion = value != null ? value : "";
            ValidateHttpVersion(value);
            if (httpVersion.Equals("2.0")) {
                Config("ALPNExtension=h2");
            }
        }

        public int GetFollowRedirects() {
            return followRedirects;
        }

        public void SetFollowRedirects(int value) {
            followRedirects = value;
        }

        public long GetMaxTransferredData() {
            return maxTransferredData;
        }

        /// <summary>
        /// Negative values become 0, which means no limit.
        /// </summary>
        public void SetMaxTransferredData(long value) {
            maxTransferredData = value >= 0L ? value : 0L;
        }

        public ObjectList3 GetCookies() {
            return cookies;
        }

        public int GetCookieCount() {
            return cookies.GetCount();
        }

        /// <summary>
        /// Goes through EnsureCookie, so an index out of range throws 156 instead of returning
        /// null.
        /// </summary>
        public HttpCookieEntry GetCookie(int index) {
            EnsureCookie(index);
            return (HttpCookieEntry)cookies.GetAt(index);
        }

        /// <summary>
        /// A null slot is filled with an empty cookie, so callers always get an entry back.
        /// </summary>
        internal void EnsureCookie(int index) {
            if (index < 0 || index >= cookies.GetCount()) {
                throw new MailException(156, "Invalid cookie index.");
            }
            if (cookies.GetAt(index) == null) {
                cookies.SetAt(new HttpCookieEntry(), index);
            }
        }

        /// <summary>
        /// Appends without the duplicate check and limit that StoreCookie applies.
        /// </summary>
        public void AddCookie(HttpCookieEntry cookie) {
            cookies.Add(cookie);
        }

        /// <summary>
        /// Removes by position and shifts later entries down, so any index held for them changes.
        /// </summary>
        public void RemoveCookie(int index) {
            cookies.RemoveAt(index);
        }

        public ObjectList3 GetParsedHeaders() {
            return parsedHeaders;
        }

        public int GetParsedHeaderCount() {
            return parsedHeaders.GetCount();
        }

        public string GetHttpMethod() {
            return httpMethod;
        }

        public void SetHttpMethod(string value) {
            httpMethod = StringUtilities.NullToEmpty(value);
        }

        /// <summary>
        /// Returns the bytes collected in memory mode. In file mode, or after a discard, this holds
        /// only what was collected before.
        /// </summary>
        public byte[] GetTransferredData() {
            return transferredData.ToArray();
        }

        /// <summary>
        /// Replaces the collected body. ClearTransferredData empties it instead.
        /// </summary>
        public void SetTransferredData(byte[] value) {
            transferredData.SetBytes(value);
        }

        /// <summary>
        /// Holds the raw reply header lines, including HTTP/2 headers and chunked trailers, each
        /// ending in CRLF.
        /// </summary>
        public string GetTransferredHeaders() {
            return transferredHeaders.GetText();
        }

        public int GetLogLevel() {
            return logLevel;
        }

        public void SetLogLevel(int value) {
            logLevel = value;
        }

        protected internal void ClearTransferredData() {
            transferredData.Clear();
        }

        /// <summary>
        /// Runs a two-step NTLM exchange wrapped in WS-Trust SOAP POSTs to the current URL. The
        /// first POST carries an NTLM token created with an empty challenge; the server's
        /// BinaryExchange holds the challenge, which the second POST answers. From the final reply
        /// it unwraps the encrypted proof key, then appends several token attributes, the
        /// identifier and the expiry time, all separated by ';'.
        /// </summary>
        private string GetSpnegoSecurityData() {
            NegotiateContext context = new NegotiateContext(false, false, false);
            context.SetUseNtlmV2(GetUseNtlmV2());
            context.SetRawTokens(true);
            MarkupParser parser = new MarkupParser(null, ownerComponent);
            parser.SetBuildDom(true);
            string negotiateToken = StringUtilities.ToBase64(context.CreateToken("NTLM", user, "", password, "", PlatformInfo.EmptyBytes, null));
            // Each message gets a new message GUID, while contextId is shared by both POSTs so the
            // server can match the two steps.
            string messageId = StringUtilities.NewGuid();
            string contextId = StringUtilities.NewGuid();
            string issueRequest = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + negotiateToken + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
            // Each step replaces postData and runs a blocking POST through DoAction. An HTTP
            // failure is thrown from there before any parsing happens.
            SetPostData(textEncoding.Encode(issueRequest));
            DoAction(2);
            string challengeResponse = textEncoding.Decode(GetTransferredData());
            parser.FeedChars(challengeResponse);
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
            // SelectOrThrow throws when the expected element is missing, so a reply in the wrong
            // shape ends the exchange here.
            byte[] challenge = StringUtilities.DecodeBase64(parser.GetNodeSourceText());
            string authenticateToken = StringUtilities.ToBase64(context.CreateToken("NTLM", user, "", password, "", challenge, null));
            messageId = StringUtilities.NewGuid();
            string responseRequest = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + authenticateToken + "</t:BinaryExchange>    </t:RequestSecurityTokenResponse>  </s:Body></s:Envelope>";
            SetPostData(textEncoding.Encode(responseRequest));
            DoAction(2);
            string tokenResponse = textEncoding.Decode(GetTransferredData());
            parser.ResetParser();
            parser.FeedChars(tokenResponse);
            bool[] secure = new bool[] { StringHelper.EqualsIgnoreCase(urlScheme, httpsSchemeName) };
            // The second reply is parsed from a reset parser, and each value below is read by its
            // full element path.
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            byte[] encryptedKey = StringUtilities.DecodeBase64(parser.GetNodeSourceText());
            string result = StringUtilities.ToBase64(context.UnwrapKey(encryptedKey, 0, secure));
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            result = result + ";" + ((AttributeNode)parser.GetAttributeList().GetItem(0)).GetValue();
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            result = result + ";" + parser.GetNodeSourceText();
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            result = result + ";" + parser.GetNodeSourceText();
            parser.SelectOrThrow("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            return result + ";" + ((AttributeNode)parser.GetAttributeList().GetItem(0)).GetValue();
        }

        /// <summary>
        /// Status lines are written at level 1, so they appear with the default log level.
        /// </summary>
        public void LogStatus(string message) {
            LogInfo(message, "Info");
        }

        public void LogInfo(string message, string logType) {
            WriteLog(1, message, logType);
        }

        private void LogDebug(string message, string logType) {
            WriteLog(3, message, logType);
        }

        public void LogVerbose(string message, string logType) {
            WriteLog(2, message, logType);
        }

        /// <summary>
        /// Messages above logLevel are dropped before any event is raised.
        /// </summary>
        private void WriteLog(int level, string message, string logType) {
            if (level > logLevel) {
                return;
            }
            RaiseLog(level, message, logType);
        }

        /// <summary>
        /// Firewall traffic is logged at info level after the base class handles it. A failure
        /// while formatting is ignored so that it does not break the connection.
        /// </summary>
        protected override void OnFirewallData(byte[] data) {
            base.OnFirewallData(data);
            try {
                LogInfo(FormatFirewallData(data), "FirewallResponse");
            } catch (Exception) {
            }
        }

        protected override void SendFirewallBytes(byte[] data) {
            base.SendFirewallBytes(data);
            try {
                LogInfo(FormatFirewallData(data), HttpDownloader.LogTypeFirewallRequest);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Renders bytes as characters, showing control bytes other than CR and LF as '0x' followed
        /// by their hex value, so binary handshake bytes stay readable in the log.
        /// </summary>
        private string FormatFirewallData(byte[] data) {
            TextBuilder text = new TextBuilder();
            for (int index = 0; index < data.Length; index++) {
                byte value = data[index];
                if (value < 32 && value != 13 && value != 10) {
                    text.Append("0x" + StringUtilities.ByteToHex(value, 1));
                } else {
                    text.Append((char)value);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Handles named settings. A query returns the current value as text; otherwise the value
        /// is applied and an empty string returned. Names that can only be read fall through to the
        /// base class when someone tries to set them. Unknown names also go to the base class.
        /// </summary>
        protected internal override string GetSetOption(ConfigParser option) {
            if (option.Matches("UsePlatformHTTPClient")) {
                if (option.IsQuery()) {
                    return GetUsePlatformHttpClient().ToString();
                }
                SetUsePlatformHttpClient(option.GetBool());
            } else if (option.Matches("HttpVersion")) {
                if (option.IsQuery()) {
                    return GetHttpVersion();
                }
                SetHttpVersion(option.GetString());
            } else if (option.Matches("UseChunkedEncoding")) {
                if (option.IsQuery()) {
                    return GetUseChunkedEncoding().ToString();
                }
                SetUseChunkedEncoding(option.GetBool());
            } else if (option.Matches("IgnoreInvalidChunkHeaders")) {
                return "";
            } else if (option.Matches("AllowHTTPCompression")) {
                if (option.IsQuery()) {
                    return GetAllowHttpCompression().ToString();
                }
                SetAllowHttpCompression(option.GetBool());
            } else if (option.Matches("UserAgent")) {
                if (option.IsQuery()) {
                    return GetUserAgent();
                }
                SetUserAgent(option.GetString());
            } else if (option.Matches("Authorization")) {
                if (option.IsQuery()) {
                    return GetAuthorization();
                }
                SetAuthorization(option.GetString());
            } else if (option.Matches("TransferredDataLimit") || option.Matches("MaxTransferredData")) {
                if (option.IsQuery()) {
                    return maxTransferredData.ToString();
                }
                maxTransferredData = option.GetLong();
            } else if (option.Matches("TransferredData") && option.IsQuery()) {
                return StringUtilities.ToText(GetTransferredData());
            } else if (option.Matches("TransferredHeaders") && option.IsQuery()) {
                return GetTransferredHeaders();
            } else if (option.Matches("StatusLine") && option.IsQuery()) {
                return GetStatusLine();
            } else if (option.Matches("TransferredRequest")) {
                if (option.IsQuery()) {
                    return GetTransferredRequest() ?? "";
                }
                // Any value other than 'On' (in any letter case) turns the capture off and throws
                // away what was captured.
                SetTransferredRequestEnabled(StringUtilities.EqualsIgnoreCase(option.GetRawValue(), "On"));
            } else if (option.Matches("SentHeaders") && option.IsQuery()) {
                // Masks the headers listed in SecureHeaderFields; when that list is empty, the
                // headers are returned unmasked.
                if (sentHeaders != null) {
                    return MaskSecureHeaders(StringUtilities.ToText(sentHeaders), secureHeaderFields);
                }
                return "";
            } else if (option.Matches("SecureHeaderFields")) {
                if (option.IsQuery()) {
                    return secureHeaderFields;
                }
                secureHeaderFields = option.GetRawValue();
            } else if (option.Matches("ReturnedContentType") && option.IsQuery()) {
                return GetReturnedContentType();
            } else if (option.Matches("KeepAlive")) {
                if (option.IsQuery()) {
                    return GetKeepAlive().ToString();
                }
                SetKeepAlive(option.GetBool());
            } else if (option.Matches("ProxyAuthScheme")) {
                if (option.IsQuery()) {
                    return proxy.GetScheme().ToString();
                }
                proxy.SetScheme(option.GetInt());
            } else if (option.Matches("ProxyAuthorization")) {
                if (option.IsQuery()) {
                    return proxy.GetAuthorizationHeader();
                }
                proxy.SetAuthorizationHeader(option.GetString());
            } else if (option.Matches("ProxyPassword")) {
                if (option.IsQuery()) {
                    return proxy.GetPassword();
                }
                proxy.SetPassword(option.GetString());
            } else if (option.Matches("ProxyUser")) {
                if (option.IsQuery()) {
                    return proxy.GetUserName();
                }
                proxy.SetUserName(option.GetString());
            } else if (option.Matches("ProxyServer")) {
                if (option.IsQuery()) {
                    return proxy.GetDomain();
                }
                proxy.SetDomain(option.GetString());
            } else if (option.Matches("ProxyPort")) {
                if (option.IsQuery()) {
                    return proxy.GetPort().ToString();
                }
                proxy.SetPort(option.GetInt());
            } else if (option.Matches("ProxySSL")) {
                if (option.IsQuery()) {
                    return proxy.GetImpersonationLevel().ToString();
                }
                proxy.SetImpersonationLevel(option.GetInt());
            } else if (option.Matches("IfModifiedSince")) {
                if (option.IsQuery()) {
                    return GetIfModifiedSince();
                }
                SetIfModifiedSince(option.GetRawValue());
            } else if (option.Matches("LocalFile")) {
                if (option.IsQuery()) {
                    return GetLocalFile();
                }
                SetLocalFile(option.GetRawValue());
            } else if (option.Matches("MaxHTTPCookies")) {
                if (option.IsQuery()) {
                    return maxHttpCookies.ToString();
                }
                maxHttpCookies = option.GetInt();
            } else if (option.Matches("MaxHeaders")) {
                if (option.IsQuery()) {
                    return maxHeaders.ToString();
                }
                maxHeaders = option.GetInt();
            } else if (option.Matches("AcceptEncoding")) {
                if (option.IsQuery()) {
                    return acceptEncoding ?? "";
                }
                acceptEncoding = option.GetString();
            } else if (option.Matches("EncodeURL")) {
                if (option.IsQuery()) {
                    return encodeUrl.ToString();
                }
                encodeUrl = option.GetBool();
            } else if (option.Matches("EncodeQueryString")) {
                if (option.IsQuery()) {
                    return encodeQueryString.ToString();
                }
                encodeQueryString = option.GetBool();
            } else if (option.Matches("EncodeRedirectLocation")) {
                if (option.IsQuery()) {
                    return encodeRedirectLocation.ToString();
                }
                encodeRedirectLocation = option.GetBool();
            } else if (option.Matches("GetOn302Redirect")) {
                if (option.IsQuery()) {
                    return getOn302Redirect.ToString();
                }
                getOn302Redirect = option.GetBool();
            } else if (option.Matches("AbsoluteURI")) {
                if (option.IsQuery()) {
                    return absoluteUri.ToString();
                }
                absoluteUri = option.GetBool();
            } else if (option.Matches("AuthenticateAfterHeader")) {
                if (option.IsQuery()) {
                    return authenticateAfterHeader.ToString();
                }
                authenticateAfterHeader = option.GetBool();
            } else if (option.Matches("Append")) {
                if (option.IsQuery()) {
                    return append.ToString();
                }
                append = option.GetBool();
            } else if (option.Matches("PostDataAfterNegotiate")) {
                if (option.IsQuery()) {
                    return postDataAfterNegotiate.ToString();
                }
                postDataAfterNegotiate = option.GetBool();
            } else if (option.Matches("DontClearCookiesOnUrlChange")) {
                if (option.IsQuery()) {
                    return keepCookiesOnUrlChange.ToString();
                }
                keepCookiesOnUrlChange = option.GetBool();
            } else if (option.Matches("FollowRedirects")) {
                if (option.IsQuery()) {
                    return GetFollowRedirects().ToString();
                }
                SetFollowRedirects(option.GetInt());
            } else if (option.Matches("MaxRedirectAttempts")) {
                if (option.IsQuery()) {
                    return maxRedirectAttempts.ToString();
                }
                maxRedirectAttempts = option.GetInt();
            } else if (option.Matches("HttpCookies")) {
                if (option.IsQuery()) {
                    return httpCookies ?? "";
                }
                httpCookies = option.GetString();
            } else if (option.Matches("BytesTransferred") && option.IsQuery()) {
                return bytesTransferred.ToString();
            } else if (option.Matches("ChunkSize")) {
                if (option.IsQuery()) {
                    return chunkSize.ToString();
                }
                chunkSize = option.GetInt();
                // The new size also becomes the HTTP/2 maximum frame size, so SendHttp2Body's
                // buffer follows it.
                http2Session.GetSettings().SetMaxFrameSize(chunkSize);
            } else if (option.Matches("AllowIdenticalRedirectURL")) {
                if (option.IsQuery()) {
                    return allowIdenticalRedirectUrl.ToString();
                }
                allowIdenticalRedirectUrl = option.GetBool();
            } else if (option.Matches("ProxyAuthenticateAfterHeader")) {
                if (option.IsQuery()) {
                    return proxyAuthenticateAfterHeader.ToString();
                }
                proxyAuthenticateAfterHeader = option.GetBool();
            } else if (option.Matches("SpnegoSecurityData") && option.IsQuery()) {
                return GetSpnegoSecurityData();
            } else if (option.Matches("OtherHeaders")) {
                if (option.IsQuery()) {
                    return GetOtherHeaders() ?? "";
                }
                SetOtherHeaders(option.GetString());
            } else if (option.Matches("KerberosToken") && !option.IsQuery()) {
                // Stores the token as a raw 'Negotiate ' header under scheme 2, so
                // BuildAuthorization does not replace it.
                SetAuthScheme(2);
                SetAuthorization("Negotiate " + option.GetRawValue());
            } else if (option.Matches("NegotiatedHTTPVersion") && option.IsQuery()) {
                return negotiatedHttpVersion;
            } else if (option.Matches("LogLevel")) {
                if (option.IsQuery()) {
                    return GetLogLevel().ToString();
                }
                SetLogLevel(option.GetInt());
            } else if (option.Matches("AllowNTLMFallback")) {
                if (option.IsQuery()) {
                    return allowNtlmFallback.ToString();
                }
                // Turning fallback on also delays authentication until a challenge header has
                // arrived, and turning it off sends a token with the first request.
                allowNtlmFallback = option.GetBool();
                SetAuthenticateAfterHeader(allowNtlmFallback);
            } else if (option.Matches("AllowHTTPFallback")) {
                if (option.IsQuery()) {
                    return allowHttpFallback.ToString();
                }
                allowHttpFallback = option.GetBool();
            } else {
                return base.GetSetOption(option);
            }
            return "";
        }

        /// <summary>
        /// Each event method below forwards to the owner's IHttpEvents when there is one, and does
        /// nothing otherwise.
        /// </summary>
        public override void RaiseConnected(int code, string description) {
            if (events != null) {
                events.OnConnected(code, description);
            }
        }

        public override void RaiseLogEvent(string status, int code, string description, string extra) {
            if (events != null) {
                events.OnConnectionStatus(status, code, description);
            }
        }

        public override void RaiseDisconnected(int code, string description) {
            if (events != null) {
                events.OnDisconnected(code, description);
            }
        }

        public override void RaiseStartTransfer(int direction) {
            if (events != null) {
                events.OnStartTransfer(direction);
            }
        }

        /// <summary>
        /// The percentage comes from the progress total set for that direction. Direction 0 is
        /// upload and 1 is download in this class.
        /// </summary>
        public override void RaiseProgress(int direction, long bytes, byte[] data) {
            RaiseTransfer(direction, bytes, base.progress[direction].GetPercent(bytes), data);
        }

        public virtual void RaiseTransfer(int direction, long bytes, int percent, byte[] data) {
            if (events != null) {
                events.OnTransfer(direction, bytes, percent, data);
            }
        }

        /// <summary>
        /// Copies the data into the TransferredRequest capture, when it is on, before the base
        /// class handles it.
        /// </summary>
        public override void RaiseReserved(int code, byte[] data) {
            if (transferredRequest != null) {
                transferredRequest.Append(data, 0, data.Length);
            }
            base.RaiseReserved(code, data);
        }

        public override void RaiseEndTransfer(int direction) {
            if (events != null) {
                events.OnEndTransfer(direction);
            }
        }

        public override void RaiseError(int code, string description) {
            if (events != null) {
                events.OnError(code, description);
            }
        }

        /// <summary>
        /// Records a reply header and raises OnHeader. An empty name marks a continuation line that
        /// is appended to the previous entry. With MaxHeaders set to 2, the first two headers are
        /// kept and the third is flagged as dropped; OnHeader is still raised for it.
        /// </summary>
        public void AddResponseHeader(string name, string value) {
            // A continuation is dropped with its header when that header was past the limit.
            if (name.Length == 0) {
                if (!headerDropped && (maxHeaders == -1 || parsedHeaders.GetCount() <= maxHeaders)) {
                    ((HeaderEntry2)parsedHeaders.GetLast()).AppendValue(value);
                }
            } else {
                headerDropped = maxHeaders != -1 && parsedHeaders.GetCount() >= maxHeaders;
                if (!headerDropped) {
                    parsedHeaders.Append(new HeaderEntry2(name, value));
                }
            }
            RaiseHeader(name, value);
        }

        /// <summary>
        /// Not raised once an error has been stored, so listeners do not see headers from a reply
        /// that is already failing.
        /// </summary>
        public virtual void RaiseHeader(string name, string value) {
            if (events != null && lastError == null) {
                events.OnHeader(name, value);
            }
        }

        public virtual void RaiseStatusLine(string version, int statusCode, string description) {
            if (events != null) {
                events.OnStatus(version, statusCode, description);
            }
        }

        public virtual void RaiseLog(int level, string message, string logType) {
            if (events != null) {
                events.OnLog(level, message, logType);
            }
        }

        /// <summary>
        /// Replaces an equal cookie; otherwise appends unless the MaxHTTPCookies limit has been
        /// reached. OnSetCookie fires in both cases, even when the cookie was not stored.
        /// </summary>
        public void StoreCookie(HttpCookieEntry cookie) {
            int index = FindCookie(cookie);
            if (index != -1) {
                cookies.SetAt(cookie, index);
            } else if (maxHttpCookies == -1 || cookies.GetCount() < maxHttpCookies) {
                cookies.Append(cookie);
            }
            RaiseSetCookie(cookie.GetName(), cookie.GetValue(), cookie.GetExpires(), cookie.GetDomain(), cookie.GetPath(), cookie.IsSecure());
        }

        /// <summary>
        /// Like RaiseHeader, this stays silent once an error has been stored.
        /// </summary>
        public virtual void RaiseSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
            if (events != null && lastError == null) {
                events.OnSetCookie(name, value, expires, domain, path, secure);
            }
        }

        /// <summary>
        /// accept[0] starts as true, so without a listener every redirect that TryRedirect allows
        /// is followed.
        /// </summary>
        public virtual void RaiseRedirect(string location, bool[] accept) {
            if (events != null) {
                events.OnRedirect(location, accept);
            }
        }
    }
}
