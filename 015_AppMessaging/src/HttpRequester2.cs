/*
 * Drives HTTP requests over the inherited transfer connection. Each verb method stores the URL
 * through ApplyUrl and calls Perform. Perform's ExecuteAction2 loop computes Authorization headers
 * and sends through SendHttp1Request, SendHttp2Request or the platform HttpClient path. It then
 * uses the recorded error to decide whether to redirect or retry with new credentials. Response
 * bytes come back through ProcessBytes for HTTP/1.x and HandleStreamEvent for HTTP/2; both feed
 * HandleResponseHeader and advance responseState, which the send methods poll in wait loops.
 * Per-pass fields are cleared at the top of each loop pass, connection-level fields by
 * ResetConnectionState, and defaults are restored by IsFinished.
 */
using System;
using System.IO;
using System.Security;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace App.Messaging
{
    /*
     * HTTP client supporting proxies, firewalls, redirection, client-side cookies and
     * Basic, Digest, NTLM and Negotiate authentication over HTTP/1.x and HTTP/2.
     */
    internal class HttpRequester2 : TransferConnection
	{
        /// <summary>
        /// Sent as the User-Agent header and also handed to the firewall object by
        /// PrepareConnection. Both places skip an empty value, so setting the user agent to an
        /// empty string removes the header entirely rather than sending a blank one.
        /// </summary>
        public const string DefaultUserAgent = "IPWorks HTTP Component - www.component-vendor.example";

        /// <summary>
        /// Codes carried by CodedException. ErrorHttpProtocol is raised for non-success statuses,
        /// malformed lengths and upload failures. ExecuteAction2 treats it, together with
        /// ErrorProxy, as the trigger for trying a redirect first and an authentication retry
        /// second.
        /// </summary>
        public const int ErrorHttpProtocol = 151;

        /// <summary>
        /// Thrown by PrepareConnection when the parsed URL produced an empty host, before any
        /// connection or proxy setup is attempted.
        /// </summary>
        public const int ErrorNoServer = 152;

        /// <summary>
        /// Thrown when the scheme matches neither schemeHttp nor schemeHttps; the comparison
        /// ignores case, so "https" and "HTTPS" are both accepted.
        /// </summary>
        public const int ErrorInvalidScheme = 153;

        /// <summary>
        /// Thrown by ExecuteAction2 whenever currentAction is not ActionNone, so a second action
        /// cannot start while one is running, including one started from inside a listener
        /// callback.
        /// </summary>
        public const int ErrorBusy = 143;

        public const int ErrorInvalidValue = 155;

        /// <summary>
        /// Raised by EnsureCookie for an index below zero or at or beyond the current cookie count.
        /// </summary>
        public const int ErrorInvalidCookieIndex = 156;

        /// <summary>
        /// Used by CheckResponseStatus for a 407 status in place of ErrorHttpProtocol.
        /// ExecuteAction2 still treats it as a retry candidate, so a proxy challenge can be
        /// answered on the next pass.
        /// </summary>
        public const int ErrorProxy = 157;

        /// <summary>
        /// Raised when a challenge arrives while the matching scheme is set to none. ExecuteAction2
        /// also records it when a challenge is pending but no authorization value could be
        /// computed, in which case no request is sent.
        /// </summary>
        public const int ErrorAuthRequired = 160;

        /// <summary>
        /// Raised by SendHttp2Request when the server did not select h2 and fallback is disabled,
        /// or when the URL is plaintext and fallback would otherwise be needed.
        /// </summary>
        public const int ErrorHttp2Unsupported = 161;

        public const int ErrorProtocolAbort = 162;

        /// <summary>
        /// Replaces ErrorHttpProtocol for status-line parse failures only when separateHttpErrors
        /// is set, letting callers tell a malformed reply apart from an ordinary error status.
        /// </summary>
        public const int ErrorHttpParse = 163;

        /// <summary>
        /// Recorded by TryRedirect once attemptsLeft, which starts at maxRedirects and drops by one
        /// per followed redirect, has reached zero.
        /// </summary>
        public const int ErrorTooManyRedirects = 310;

        /// <summary>
        /// Restored into port and initialPort by IsFinished. BuildRequestHeaders and
        /// BuildHttp2Headers compare against the literals 80 and 443 rather than these constants.
        /// </summary>
        protected internal const int DefaultHttpPort = 80;

        protected internal const int DefaultHttpsPort = 443;

        /// <summary>
        /// Values compared with the inherited state field. The public AuthNtlm through
        /// AuthAutomatic constants continue this numbering from 4 to 7, so state holds a single
        /// value between 0 and 7.
        /// </summary>
        protected internal const int AuthBasic = 0;

        protected internal const int AuthDigest = 1;

        protected internal const int AuthCustom = 2;

        protected internal const int AuthNone = 3;

        /// <summary>
        /// Values compared with proxy.GetAuthScheme(). They mirror AuthBasic through AuthNone, and
        /// ProxyAuthNtlm equals AuthNtlm, which lets the shared switch in PrepareAuthRetry serve
        /// both server and proxy schemes.
        /// </summary>
        protected internal const int ProxyAuthBasic = 0;

        protected internal const int ProxyAuthDigest = 1;

        protected internal const int ProxyAuthCustom = 2;

        protected internal const int ProxyAuthNone = 3;

        protected internal const int ProxyAuthNtlm = 4;

        public const int FirewallNone = 0;

        public const int FirewallTunnel = 1;

        public const int FirewallSocks = 2;

        /// <summary>
        /// Values of currentAction. ActionNone marks the client idle, and ExecuteAction2 maps Get,
        /// Post, Put, Head and Delete to verbs. Only Post and Put pass isUpload to SendRequest, and
        /// ActionReset runs OnReset without sending any request.
        /// </summary>
        internal const int ActionNone = 0;

        internal const int ActionGet = 1;

        internal const int ActionPost = 2;

        internal const int ActionHead = 3;

        internal const int ActionReset = 4;

        internal const int ActionPut = 5;

        internal const int ActionDelete = 6;

        /// <summary>
        /// Values of responseState. StateStatus waits for a status line and StateHeaders consumes
        /// header lines up to the blank line. StateBody reads the entity, StateDone ends the HTTP/1
        /// wait loops, and StateStreamDone is set only by the HTTP/2 end-of-stream event.
        /// </summary>
        internal const int StateStatus = 0;

        internal const int StateHeaders = 1;

        internal const int StateBody = 2;

        internal const int StateDone = 3;

        internal const int StateStreamDone = 4;

        internal const int StateClosed = 5;

        internal const int StateFailed = 6;

        public const int PostMethod = 0;

        public const int AuthDigestScheme = 1;

        public const int AuthCustomScheme = 2;

        public const int AuthNoneScheme = 3;

        /// <summary>
        /// AuthAutomatic makes HandleResponseHeader accept any Basic, Digest, NTLM or Negotiate
        /// challenge. AuthProprietary keeps SetAuthorizationHeader from switching state to
        /// AuthCustom, and as a proxy scheme it accepts every proxy challenge type.
        /// </summary>
        public const int AuthNtlm = 4;

        public const int AuthNegotiate = 5;

        public const int AuthProprietary = 6;

        public const int AuthAutomatic = 7;

        /// <summary>
        /// Values of lengthMode. LengthUnknown reads blocks until the connection ends, and
        /// LengthKnown counts remainingLength down from Content-Length. LengthChunked waits for a
        /// chunk size line and LengthChunkData counts down one chunk. LengthChunkFooter reads
        /// trailer lines after the zero-size chunk.
        /// </summary>
        public const int LengthUnknown = 0;

        public const int LengthKnown = 1;

        public const int LengthChunked = 2;

        public const int LengthChunkData = 3;

        private const int LengthChunkFooter = 4;

        public const int TransferDirectionIn = 1;

        // log types

        public const string LogInfoLevel = "Info";

        /// <summary>
        /// Log type names passed with each message to the listener's OnLog, so it can separate raw
        /// header and body dumps from ordinary informational lines.
        /// </summary>
        public const string RequestHeaders = "RequestHeaders";

        public const string ResponseHeaders = "ResponseHeaders";

        public const string RequestBody = "RequestBody";

        public const string ResponseBody = "ResponseBody";

        public const string ProxyRequest = "ProxyRequest";

        public const string ProxyResponse = "ProxyResponse";

        public const string FirewallRequest = "FirewallRequest";

        public const string FirewallResponse = "FirewallResponse";

        /// <summary>
        /// Values of bodyMode. BodyMemory appends to responseBody and BodyFile writes through
        /// WriteData. BodyNone discards data, which is also how a failed file write stops every
        /// later write in the same response.
        /// </summary>
        internal const int BodyNone = 0;

        internal const int BodyMemory = 1;

        internal const int BodyFile = 2;
		
		/// <summary>
		/// Compared against httpVersion and negotiatedVersion. ValidateHttpVersion accepts exactly
		/// these three strings, so "1.1" is valid but "1" or "HTTP/1.1" is rejected.
		/// </summary>
		internal const string Http10Version = "1.0";

		internal const string Http11Version = "1.1";

        internal const string Http20Version = "2.0";

        /// <summary>
        /// Values of followRedirects. RedirectNever ignores Location headers, RedirectAlways
        /// follows any, and RedirectSameScheme follows only when the new URL keeps the current
        /// scheme. RedirectManual reaches the default case of TryRedirect, so the Location is
        /// captured but not followed.
        /// </summary>
        internal const int RedirectNever = 0;

        internal const int RedirectAlways = 1;

        internal const int RedirectSameScheme = 2;

        internal const int RedirectManual = 3;

        internal const string SecureHeaderPrefix = "x-nsproxy-";

        /// <summary>
        /// Values returned by proxy.GetProxyTypeOrDefault. With ProxyDefault, PrepareConnection
        /// copies the proxy into the firewall object. The other types connect straight to the proxy
        /// host, and BuildRequestHeaders puts scheme, host and port into the request line.
        /// </summary>
        public const int ProxyNone = 0;

        public const int ProxyTunnel = 1;

        public const int ProxyHttp = 2;

        public const int ProxyDefault = 3;

        /// <summary>
        /// Non-zero only while ExecuteAction2 runs, and cleared in its finally block.
        /// CheckResponseStatus may change it to ActionGet after a 303 so the redirected request
        /// goes out without a body.
        /// </summary>
        private int currentAction;

        /// <summary>
        /// Written by ProcessBytes and HandleStreamEvent from connection callbacks. It is read by
        /// the polling loops in ReceiveResponse and SendHttp2Request, which stop once it reaches
        /// the state they wait for.
        /// </summary>
        protected internal int responseState;

        /// <summary>
        /// Reset to LengthUnknown by ResetTransfer at each pass. HandleResponseHeader moves it to
        /// LengthKnown or LengthChunked, and ProcessBytes steps it through the chunk states.
        /// </summary>
        private int lengthMode;

        /// <summary>
        /// Chosen when the header block ends. File output is used only when HasPendingData() is
        /// true and the status is a success or a range was requested; every other response is
        /// buffered in memory.
        /// </summary>
        protected internal int bodyMode;

        /// <summary>
        /// Remaining length of the current entity or chunk.
        /// </summary>
        private long remainingLength;

        /// <summary>
        /// Total Data Transferred
        /// </summary>
        private long transferredBytes;

        /// <summary>
        /// Controls the Connection request header and the platform ConnectionClose flag. It also
        /// decides whether ExecuteAction2 waits for the connection to close after each exchange.
        /// </summary>
        private bool keepAlive;

        /// <summary>
        /// While true, HTTP/1.1 and 2.0 requests omit "Connection: close" so the socket stays open
        /// for the next leg of a handshake. ResetConnectionState and SetAuthScheme set it for NTLM
        /// and Negotiate, and ParseAuthChallenge sets it for any non-empty challenge.
        /// </summary>
        private bool authInProgress;

        /// <summary>
        /// Selects Transfer-Encoding: chunked instead of Content-Length, and makes SendBody frame
        /// each buffer with a hex size line. It also allows an upload from sourceStream when the
        /// computed size is zero.
        /// </summary>
        private bool useChunked;

        /// <summary>
        /// When true, ResetConnectionState keeps port, scheme and host, so a reset does not forget
        /// which server the client talks to.
        /// </summary>
        private bool preserveConnection;

        /// <summary>
        /// Forces start and end transfer events even when there is no upload or a redirect is being
        /// followed.
        /// </summary>
        private bool alwaysFireStartTransfer;

        private bool separateHttpErrors;

        /// <summary>
        /// Created in IsFinished and reconfigured by EncodeUrlPart on every call, because the
        /// characters left unencoded differ between path and query.
        /// </summary>
        private Base64Codec urlEncoder;

        /// <summary>
        /// ParseUrl uses encodeUrl for URLs set by the caller and encodeRedirectLocation for
        /// Location values, so each kind can be encoded or passed through independently.
        /// </summary>
        private bool encodeUrl;

        private bool encodeRedirectLocation;

        /// <summary>
        /// When true, a 302 is handled like a 303: the redirected request becomes a GET, and
        /// postData and sourceStream are dropped.
        /// </summary>
        private bool getOn302Redirect;

        private int followRedirects;

        /// <summary>
        /// Selects SendPlatformRequest inside SendHttp1Request. This field is separate from the
        /// base SetUsePlatformClient calls that are toggled around the read loops.
        /// </summary>
        private bool usePlatformClient;

        /// <summary>
        /// Set by ResetSession and cleared just before a platform request starts.
        /// </summary>
        private bool interrupted;

        /// <summary>
        /// True while the current response has status 401 or 407. OnChunk events are then withheld,
        /// because the challenge body will be replaced by the retried response.
        /// </summary>
        private bool authChallenged;

        private bool appendToFile;

        /// <summary>
        /// Number of authentication retries within the current Perform. Digest sends its body only
        /// once this is above zero, and PrepareAuthRetry clears a Digest error only at zero.
        /// Redirects, ApplyUrl and Perform itself reset it.
        /// </summary>
        private int authAttempt;

        /// <summary>
        /// When true, RemoveExpiredCookies returns at once, so host and port changes keep every
        /// stored cookie.
        /// </summary>
        private bool keepCookiesOnUrlChange;

        private Http2Session http2;

        /// <summary>
        /// Maximum number of bytes kept in responseBody, where 0 means no limit. Only memory
        /// buffering is capped; file output and OnChunk still receive every byte.
        /// </summary>
        private long transferLimit;

        /// <summary>
        ///   The bytes of the last request headers sent.
        /// </summary>
        protected internal byte[] requestBytes;

        /// <summary>
        /// Null disables capture. When set, OnSend appends every sent buffer and the platform path
        /// appends the body bytes. ResetTransfer empties it at each pass, so it holds only the
        /// latest attempt.
        /// </summary>
        protected internal ByteBuffer4 transferLog;

        /// <summary>
        /// Set only when the owner implements IHttpEvents; otherwise every notification method
        /// finds it null and returns without doing anything.
        /// </summary>
        private IHttpEvents listener;

        /// <summary>
        /// Created by HandleResponseHeader when a gzip or deflate Content-Encoding arrives and
        /// cleared by ResetDecompression. While it is non-null, Decompress runs on every body
        /// block.
        /// </summary>
        private Inflater inflater;

        /// <summary>
        /// Holds only the output of the most recent Decompress call, because it is cleared before
        /// each inflate loop.
        /// </summary>
        private ByteBuffer4 decodedBuffer;

        /// <summary>
        /// False until Decompress has consumed the complete gzip header; until then the incoming
        /// body bytes collect in gzipHeaderBuffer.
        /// </summary>
        private bool gzipHeaderParsed;

        /// <summary>
        /// When true, the whole url replaces path in the request line and in :path, and no Host
        /// header is generated.
        /// </summary>
        private bool absoluteUri;

        private bool allowIdenticalRedirect;

        /// <summary>
        /// Set by ComputeAuthorization when the Negotiate token carries the NTLM identifier.
        /// ShouldSendPostData then sends the body immediately instead of waiting for a challenge
        /// token.
        /// </summary>
        private bool spnegoNtlm;

        /// <summary>
        /// Allows a client configured for Negotiate to accept an NTLM challenge and build NTLM
        /// authorization in its place.
        /// </summary>
        private bool allowNtlmFallback;

        private bool useInternalKerberos;

        private KerberosLogAdapter kerberos;

        /// <summary>
        /// Updated only when ReduceMemoryAllocation is set, to the length of the last block passed
        /// to OnChunk, since the array length does not then describe the valid bytes.
        /// </summary>
        private int lastChunkLength;

        /// <summary>
        /// Gates both the Accept-Encoding request header and Content-Encoding handling, so a false
        /// value leaves any compressed body undecoded.
        /// </summary>
        private bool allowCompression = true;

        /// <summary>
        /// url is the full location as given. path holds the path with any query that ParseUrl
        /// appended, and is what the request line carries.
        /// </summary>
        private string url = "";

        private string scheme = "";

        private string host = "";

        private string path = "";

        private bool encodeQueryString = true;

        /// <summary>
        /// Set from a Location header only when the status is 3xx and redirects are enabled. While
        /// non-empty, the body is read but discarded, and TryRedirect follows the location after
        /// the pass.
        /// </summary>
        private string redirectLocation = "";

        private string user = "";

        private string password = "";

        /// <summary>
        /// The Authorization value for the next request, recomputed by ComputeAuthorization before
        /// each pass; an empty value omits the header.
        /// </summary>
        private string authorization = "";

        private string accept = "";

        private string acceptEncoding = "gzip, deflate";

        private string fromAddress = "";

        private string ifModifiedSince = "";

        private string referer = "";

        private string pragma = "";

        /// <summary>
        /// Appended verbatim after every generated header and before the final blank line. When it
        /// starts with "host:", the generated Host header is left out.
        /// </summary>
        private string extraHeaders = "";

        /// <summary>
        /// Status line of the last response, synthesized on the platform and HTTP/2 paths. Empty
        /// means none was received, which makes ParseStatusCode throw.
        /// </summary>
        private string statusLine = "";

        /// <summary>
        /// The requested version. SendRequest copies it into negotiatedVersion, which becomes "1.1"
        /// when HTTP/2 falls back; the request line then uses the negotiated value.
        /// </summary>
        private string httpVersion = "1.1";

        private string userAgent = DefaultUserAgent;

        private string negotiatedVersion = "";

        /// <summary>
        /// Challenge values accepted from the last response. Non-empty values drive
        /// ComputeAuthorization, the missing-credentials check and PrepareAuthRetry. They are
        /// cleared when ExecuteAction2 finishes or the host changes.
        /// </summary>
        private string wwwAuthenticate = "";

        private string proxyAuthenticate = "";

        /// <summary>
        /// First token of an NTLM or Negotiate challenge, used as the scheme word of NTLM
        /// authorization. authChallengeToken holds the second token, and an empty token marks the
        /// first leg of the handshake.
        /// </summary>
        private string authPackage = "NTLM";

        private string authChallengeToken = "";

        /// <summary>
        /// When true, NTLM and Negotiate credentials are built only after a challenge arrives;
        /// false builds a first token at once. The PreAuthenticate setting is its inverse, and the
        /// platform handler's PreAuthenticate follows it too.
        /// </summary>
        private bool authenticateAfterHeader = true;

        /// <summary>
        /// When true, ShouldSendPostData withholds the body, announced as Content-Length: 0, until
        /// the authentication handshake has advanced far enough.
        /// </summary>
        private bool postDataAfterNegotiate = true;

        private bool proxyAuthenticateAfterHeader = true;

        /// <summary>
        /// Separate Digest state for the server and the proxy. ApplyUrl and ResetConnectionState
        /// reinitialize both on every URL change or reset.
        /// </summary>
        private DigestAuthenticator digest = new DigestAuthenticator();

        private DigestAuthenticator proxyDigest = new DigestAuthenticator();

        /// <summary>
        /// The port currently in use; it is replaced by the port parsed from each URL.
        /// </summary>
        private int port = 80;

        /// <summary>
        /// Set from the scheme prefix of a caller-supplied URL (80 for http, 443 for https) and
        /// used as the default when the URL names no port.
        /// </summary>
        private int initialPort = 80;

        protected internal string defaultScheme = "http";

        private byte[] postData = AuthenticatorSettings.EmptyBytes;

        /// <summary>
        /// Sent as "Range: bytes=" plus this value, for HTTP 1.1 and 2.0 only. While non-empty,
        /// CheckResponseStatus demands a 206 status, and a response of any status may be written to
        /// the target file.
        /// </summary>
        private string range = "";

        private string contentType = "";

        /// <summary>
        /// Media type of the response without parameters: "text/html; charset=utf-8" is stored as
        /// "text/html".
        /// </summary>
        private string responseContentType = "";

        /// <summary>
        /// Scheme last used to look up an auto-detected proxy. Changing from a non-empty scheme to
        /// an empty one triggers OnReset.
        /// </summary>
        private string proxyScheme = "";

        /// <summary>
        /// Replaces the verb on the wire once PrepareConnection has run; currentAction still
        /// decides which body and headers are sent.
        /// </summary>
        private string overrideMethod = "";

        /// <summary>
        /// Verb of the last built request, needed by the Digest computations for server and proxy.
        /// </summary>
        private string lastMethod = "";

        private ObjectList cookies = new ObjectList();

        /// <summary>
        /// One-shot Cookie header value from the HttpCookies setting. When non-empty it replaces
        /// the stored cookies for a single request, and BuildRequestHeaders then clears it.
        /// </summary>
        private string cookieHeader = "";

        /// <summary>
        /// Raw response header lines, each followed by CRLF, returned by GetResponseHeaders and the
        /// TransferredHeaders setting.
        /// </summary>
        private ByteBuffer4 responseHeaderBytes = new ByteBuffer4();

        private ByteBuffer4 responseBody = new ByteBuffer4();

        protected internal ProxySettings proxy = new ProxySettings();

        /// <summary>
        /// -1 means unlimited. When set, StoreCookie stops adding new cookies once this many are
        /// stored, but replacements of existing ones still go through.
        /// </summary>
        private int maxCookies = -1;

        /// <summary>
        /// -1 means unlimited. When set, AddResponseHeader stops storing headers once this many are
        /// held, though listeners are still notified.
        /// </summary>
        private int maxHeaders = -1;

        /// <summary>
        /// Remembers whether the last named header was dropped at the maxHeaders limit, so its
        /// continuation lines are dropped with it.
        /// </summary>
        private bool headerDropped;

        /// <summary>
        /// Despite its name, this list holds the headers received in the response.
        /// AddResponseHeader fills it, and ExecuteAction2 and PrepareAuthRetry search it for
        /// Connection and Proxy-Connection.
        /// </summary>
        protected internal ObjectList requestHeaders = new ObjectList();

        /// <summary>
        /// -1 means no decompression; otherwise it holds the CompressionCodec format chosen from
        /// Content-Encoding.
        /// </summary>
        private int compressionFormat = -1;

        private byte[] decodeBuffer = AuthenticatorSettings.EmptyBytes;

        private ByteBuffer4 gzipHeaderBuffer = new ByteBuffer4();

        /// <summary>
        /// Starting redirect budget for each action. With the default 20, twenty redirects are
        /// followed, and the twenty-first records ErrorTooManyRedirects.
        /// </summary>
        private int maxRedirects = 20;

        /// <summary>
        /// Upload buffer size when chunked encoding is on, so each chunk carries at most this many
        /// bytes. The ChunkSize setting also passes it to the HTTP/2 session as its maximum frame
        /// size.
        /// </summary>
        private int chunkSize = 16384;

        /// <summary>
        /// Scheme names matched without regard to case against the parsed scheme, and against the
        /// upper-cased URL prefix in ApplyUrl.
        /// </summary>
        protected internal string schemeHttp = "HTTP";

        protected internal string schemeHttps = "HTTPS";

        /// <summary>
        /// Comma-separated header names whose values the SentHeaders setting shows as "******".
        /// </summary>
        private string secureHeaderFields = "";

        /// <summary>
        /// Permits an HTTP/1.1 fallback when the server did not select h2. It is also required
        /// before retryErrorCodes can switch a Negotiate client to NTLM.
        /// </summary>
        private bool allowHttpFallback = true;

        /// <summary>
        /// Status codes that switch the next attempt of a Negotiate client to an NTLM challenge.
        /// Matching is a substring test: "401,500" matches a status of "500".
        /// </summary>
        private string retryErrorCodes = "";

        /// <summary>
        /// WriteLog drops any message whose level exceeds this. LogInfo and LogEntry use level 1,
        /// LogDetail 2 and LogVerbose 3, and raw header and body dumps are produced only at 3.
        /// </summary>
        private int logLevel = 1;

        public HttpRequester2(object owner, object context)
            : base(owner, context)
        {
            // The listener must be assigned before IsFinished runs, because IsFinished passes it
            // to the KerberosLogAdapter it creates.
            if (owner is IHttpEvents)
            {
                listener = (IHttpEvents)owner;
            }
            IsFinished();
        }

        /// <summary>
        /// Restores the field defaults and rebuilds the URL encoder, HTTP/2 session and Kerberos
        /// adapter; called from the constructor and from Reinitialize.
        /// </summary>
        public void IsFinished()
        {
            currentAction = ActionNone;
            responseState = StateStatus;
            lengthMode = LengthUnknown;
            bodyMode = BodyNone;
            remainingLength = 0;
            transferredBytes = 0;
            keepAlive = false;
            authInProgress = false;
            allowCompression = true;
            useChunked = false;
            preserveConnection = false;
            url = "";
            scheme = "";
            host = "";
            path = "";
            urlEncoder = null;
            encodeUrl = false;
            encodeQueryString = true;
            encodeRedirectLocation = false;
            getOn302Redirect = false;
            followRedirects = RedirectNever;
            redirectLocation = "";
            user = "";
            password = "";
            authorization = "";
            accept = "";
            acceptEncoding = "gzip, deflate";
            fromAddress = "";
            ifModifiedSince = "";
            referer = "";
            pragma = "";
            extraHeaders = "";
            statusLine = "";
            httpVersion = "1.1";
            userAgent = DefaultUserAgent;
            usePlatformClient = false;
            interrupted = false;
            authChallenged = false;
            appendToFile = false;
            authAttempt = 0;
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            authPackage = "NTLM";
            authChallengeToken = "";
            authenticateAfterHeader = true;
            postDataAfterNegotiate = true;
            keepCookiesOnUrlChange = false;
            proxyAuthenticateAfterHeader = true;
            digest = new DigestAuthenticator();
            proxyDigest = new DigestAuthenticator();
            http2 = null;
            port = DefaultHttpPort;
            initialPort = DefaultHttpPort;
            defaultScheme = "http";
            postData = AuthenticatorSettings.EmptyBytes;
            range = "";
            contentType = "";
            responseContentType = "";
            proxyScheme = "";
            overrideMethod = "";
            lastMethod = "";
            transferLimit = 0;
            requestBytes = null;
            transferLog = null;
            cookies = new ObjectList();
            cookieHeader = "";
            responseHeaderBytes = new ByteBuffer4();
            responseBody = new ByteBuffer4();
            proxy = new ProxySettings();
            maxCookies = -1;
            maxHeaders = -1;
            requestHeaders = new ObjectList();
            inflater = null;
            compressionFormat = -1;
            decodedBuffer = null;
            decodeBuffer = AuthenticatorSettings.EmptyBytes;
            gzipHeaderParsed = false;
            gzipHeaderBuffer = new ByteBuffer4();
            absoluteUri = false;
            maxRedirects = 20;
            chunkSize = 16384;
            schemeHttp = "HTTP";
            schemeHttps = "HTTPS";
            allowIdenticalRedirect = false;
            spnegoNtlm = false;
            secureHeaderFields = "";
            // The encoder gets format 3 and leaves '&' unencoded here; EncodeUrlPart afterwards
            // changes only how '/' and '=' are handled.
            urlEncoder = new Base64Codec(null, ((AuthenticatorSettings)this).a);
            urlEncoder.SetFormat(3);
            urlEncoder.SetUrlSafe('&', true);
            // The HTTP/2 session must exist before ResetConnectionState runs two lines later,
            // because that method calls http2.Reset().
            http2 = new Http2Session(this);
            base.SetUsePlatformClient(false);
            base.role = 80;
            // Clears the connection-level strings and credentials and sets authInProgress from the
            // current state value.
            ResetConnectionState();
            kerberos = new KerberosLogAdapter(listener, ((AuthenticatorSettings)this).a, this);
            logLevel = 1;
            lastChunkLength = 0;
        }

        /// <summary>
        ///   Resets the client to its initial state.
        /// </summary>
        public override void Reinitialize()
		{
			IsFinished();
		}
		
		/// <summary>
		///   Releases the URL encoder and the base resources.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			// Only the URL encoder is released here; everything else is left to base.Dispose.
			if (urlEncoder != null)
				urlEncoder.Dispose();
			base.Dispose(disposing);
		}

        /// <summary>
        ///   <para>If this property is set to true, the client will attempt to keep the connection to the server open.</para>
        /// </summary>
        public void SetKeepAlive(bool value)
        {
            keepAlive = value;
            // Turning keep-alive off calls CloseSocketOverride at once when GetSourceAddress() is
            // true, rather than waiting for the next exchange.
            if (!value && GetSourceAddress())
            {
                CloseSocketOverride();
            }
        }

        /// <summary>
        ///   <para>If this property is set to true, the client will attempt to keep the connection to the server open.</para>
        /// </summary>
        public bool ResetState()
        {
            // Returns keepAlive; the KeepAlive setting reads it through this method.
            return keepAlive;
        }

        /// <summary>
        ///   <para>Specifies a range of bytes to request from the server.</para>
        /// </summary>
        public void SetSourceFilePath(string value)
        {
            // Stores the Range value. Null becomes empty, which omits the Range header and drops
            // the 206 requirement in CheckResponseStatus.
            range = value != null ? value : "";
        }

        /// <summary>
        ///   <para>Specifies a range of bytes to request from the server.</para>
        /// </summary>
        public string IsWrapped()
        {
            // Returns the stored range.
            return range;
        }

        /// <summary>
        ///   <para>Returns the authorization string used in the request.</para>
        /// </summary>
        public string GetDestinationStream()
        {
            // Returns the stored Authorization value without recomputing it, unlike
            // GetAuthorizationHeader.
            return authorization;
        }

        public void SetAuthorizationValue(string value)
        {
            // Stores the value as given, without normalizing it or changing state, unlike
            // SetAuthorizationHeader.
            authorization = value;
        }

        public void SetAuthenticateAfterHeader(bool value)
        {
            this.authenticateAfterHeader = value;
        }

        public bool GetAuthenticateAfterHeader()
        {
            return this.authenticateAfterHeader;
        }

        /// <summary>
        ///   <para>Controls whether post data is sent only after authentication has been negotiated.</para>
        /// </summary>
        public void SetPostDataAfterNegotiate(bool value)
        {
            postDataAfterNegotiate = value;
        }

        /// <summary>
        ///   <para>Controls whether post data is sent only after authentication has been negotiated.</para>
        /// </summary>
        public bool GetPostDataAfterNegotiate()
        {
            return postDataAfterNegotiate;
        }

        /// <summary>
        ///   <para>Controls whether a downloaded file is appended to.</para>
        /// </summary>
        public void SetBindAsTransmitter(bool value)
        {
            // Sets appendToFile, which makes GetAppendOffset open the target file at its current
            // size.
            appendToFile = value;
        }

        /// <summary>
        ///   <para>Controls whether a downloaded file is appended to.</para>
        /// </summary>
        public bool GetPort()
        {
            // Returns appendToFile.
            return appendToFile;
        }

        /// <summary>
        ///   <para>Performs a DELETE to the specified URL.</para>
        /// </summary>
        public virtual void Delete(string location)
        {
            // SetUrl runs first. It may close a connection to a different server and prune cookies
            // on a host change before the action starts.
            SetUrl(location);
            Perform(ActionDelete);
        }

        /// <summary>
        ///   <para>Gets the specified URL.</para>
        /// </summary>
        public virtual void Get(string location)
        {
            SetUrl(location);
            Perform(ActionGet);
        }

        /// <summary>
        ///   <para>Sends an HTTP HEAD, retrieving the HTTP response header without transferring the data from the server.</para>
        /// </summary>
        public virtual void Head(string location)
        {
            SetUrl(location);
            Perform(ActionHead);
        }

        /// <summary>
        ///   Interrupts the action currently in progress.
        /// </summary>
        public override void ResetSession()
		{
			// The flag is set before the base interrupt so it is already true when base code
			// reacts.
			interrupted = true;
			base.ResetSession();
		}

        /// <summary>
        ///   <para>Posts the PostData to the specified URL.</para>
        /// </summary>
        public virtual void Post(string location)
        {
            SetUrl(location);
            Perform(ActionPost);
        }

        /// <summary>
        ///   <para>Sends an HTTP PUT to the specified URL.</para>
        /// </summary>
        public virtual void Put(string location)
        {
            SetUrl(location);
            Perform(ActionPut);
        }

        /// <summary>
        ///   Resets the connection state through the action loop.
        /// </summary>
        public void IsIntermediateNotification()
        {
            // Runs the reset through Perform, so it gets the busy check and the cleanup in
            // ExecuteAction2's finally block; no request is sent.
            Perform(ActionReset);
        }

        /// <summary>
        /// Returns the index of the HTTP cookie or -1 if it does not exist.
        /// </summary>
        public int IndexOfCookie(HttpCookieEntry cookie)
        {
            // Linear search using HttpCookieEntry.Equals; the index of the first equal cookie is
            // returned.
            for (int index = 0; index < cookies.Size(); index++)
            {
                if (cookie.Equals(cookies.Get(index)))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        ///   Keeps only the cookies that are still valid.
        /// </summary>
        public void RemoveExpiredCookies()
        {
            // Called when host or port changes. Unless keepCookiesOnUrlChange is set, it builds a
            // new list holding only the cookies whose IsUserDefined() is true, dropping all
            // others.
            if (keepCookiesOnUrlChange || cookies.Size() == 0)
            {
                return;
            }
            ObjectList kept = new ObjectList();
            for (int index = 0; index < cookies.Size(); index++)
            {
                HttpCookieEntry cookie = (HttpCookieEntry)cookies.Get(index);
                if (cookie.IsUserDefined())
                {
                    kept.Put((object)cookie);
                }
            }
            cookies = kept;
        }

        /// <summary>
        ///   Adds or replaces the cookie with the given name and value.
        /// </summary>
        public void CombinePath(string name, string value)
        {
            // Builds a cookie with empty expiry, domain and path. An equal stored cookie is
            // overwritten in place; otherwise the cookie is appended without the maxCookies limit
            // that StoreCookie applies.
            HttpCookieEntry cookie = new HttpCookieEntry(name, value, "", "", "", false, true);
            int index = IndexOfCookie(cookie);
            if (index == -1)
            {
                cookies.Put((object)cookie);
            }
            else
            {
                cookies.Put((object)cookie, index);
            }
        }

        /// <summary>
        ///   Sets the input stream you want to send in the request.
        /// </summary>
        /// <param name="stream">The stream to send.</param>
        public void SetUploadStream(ByteStream stream)
        {
            this.SetSourceStream(stream);
            // A stream upload clears sourceFilePath, so the send methods read the stream and do
            // not open the attached file.
            if (stream != null)
            {
                sourceFilePath = "";
            }
        }

        /// <summary>
        ///   Sets the output stream to receive the response from the host.
        /// </summary>
        /// <param name="stream">The stream to receive the file.</param>
        public void SetUploadSource(ByteStream stream)
        {
            // Despite the name, this sets the destination stream for the response body.
            SetDestinationStream(stream);
            // targetFilePath is cleared so the stream, not a file, receives the body.
            if (stream != null)
            {
                base.targetFilePath = "";
            }
        }

        /// <summary>
        /// Sets the proxy type based on the proxy configured for the given scheme.
        /// </summary>
        private void ConfigureProxyForScheme(string urlScheme)
        {
            // If changing away from socks and had used socks previously,
            // reset the proxy state
            if (proxyScheme.Length > 0 && urlScheme.Length == 0)
            {
                // OnReset runs ResetConnectionState, so dropping a previously used proxy scheme
                // also clears the URL parts and credentials.
                OnReset();
            }
            proxyScheme = urlScheme;
            // The firewall object is created on first use and then reused for every later scheme
            // lookup.
            if (firewall == null)
            {
                firewall = new ProxySettings2();
            }
            firewall.SetHost(GetAutoProxyHost(urlScheme));
            firewall.SetPort(GetAutoProxyPort(urlScheme));
            string proxyHost = firewall.GetHost();
            int proxyPort = firewall.GetPort();
            // Without both an auto-detected host and a non-zero port, firewall type 0 is set,
            // which disables the firewall for this scheme.
            if (proxyHost.Length == 0 || proxyPort == 0)
            {
                firewall.SetFirewallType(0);
                return;
            }
            // The firewall type is chosen by scheme name. Scheme names other than http, https and
            // socks also end with type 0.
            if (urlScheme.Equals("http"))
            {
                firewall.SetFirewallType(7);
                return;
            }
            if (urlScheme.Equals("https"))
            {
                firewall.SetFirewallType(1);
                return;
            }
            if (urlScheme.Equals("socks"))
            {
                firewall.SetFirewallType(3);
                return;
            }
            firewall.SetFirewallType(0);
        }

        /// <summary>
        /// Return the proxy host for the given url scheme.
        /// </summary>
        private string GetAutoProxyHost(string urlScheme)
        {
            if (!ProxySettings.IsAutoDetectAvailable(AuthenticatorSettings.IsWindows))
            {
                return "";
            }
            PathSplitter entries = new PathSplitter(ProxySettings.GetAutoConfigUrl(AuthenticatorSettings.IsWindows), ";");
            while (entries.HasMoreTokens())
            {
                string entry = entries.NextToken();
                int start = entry.IndexOf("=");
                if (start < 0)
                {
                    //If socks is not specified, check if URL scheme is specified.
                    start = entry.IndexOf("://");
                    if (start >= 0)
                        start += 2;
                }
                int colon = entry.LastIndexOf(":");
                // A bare entry such as "proxy:8080" has neither '=' nor "://" and returns "proxy"
                // for any non-socks scheme.
                if (start < 0 && colon > -1 && !urlScheme.Equals("socks"))
                {
                    return StringUtil2.Substring(entry, 0, colon);
                }
                // For "http=proxy1:8080" and scheme "http", '=' sits at index 4 and the last ':'
                // at 11, so the text between them, "proxy1", is returned.
                if (colon > -1 && entry.StartsWith(urlScheme + "="))
                {
                    return StringUtil2.Substring(entry, start + 1, colon);
                }
                if (colon > 0 && entry.StartsWith(urlScheme + "://"))
                {
                    return StringUtil2.Substring(entry, start + 1, colon);
                }
            }
            // No matching entry gives an empty host, which ConfigureProxyForScheme treats as no
            // proxy.
            return "";
        }

        /// <summary>
        /// Return the proxy port for the given url scheme.
        /// </summary>
        private int GetAutoProxyPort(string urlScheme)
        {
            if (!ProxySettings.IsAutoDetectAvailable(AuthenticatorSettings.IsWindows))
            {
                return 0;
            }
            // Same entries as GetAutoProxyHost; the port is the text after the last ':' of the
            // first matching entry.
            PathSplitter entries = new PathSplitter(ProxySettings.GetAutoConfigUrl(AuthenticatorSettings.IsWindows), ";");
            int result = 0;
            while (entries.HasMoreTokens())
            {
                string entry = entries.NextToken();
                int equals = entry.IndexOf("=");
                int colon = entry.LastIndexOf(":");
                if (colon > -1)
                {
                    // A bare entry matches any non-socks scheme; otherwise the entry must start
                    // with "scheme=". For "http=p1:8080;socks=s1:1080" with scheme "socks", the
                    // second entry gives 1080.
                    if ((equals < 0 && !urlScheme.Equals("socks")) || entry.StartsWith(urlScheme + "="))
                    {
                        // int.Parse throws if the text after the last colon is not a number, and
                        // that exception leaves this method.
                        return int.Parse(StringUtil2.Substring(entry, colon + 1).Trim());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Configure either a proxy shared between all schemes or scheme specific proxy.
        /// </summary>
        public void UseProxyScheme(string urlScheme)
        {
            // First tries the entry for the given scheme.
            ConfigureProxyForScheme(urlScheme);

            // Set a socks proxy if it exists since it is not scheme specific.
            if (firewall.GetFirewallType() == 0)
            {
                // When nothing was found for the scheme, the socks entry is tried, since a socks
                // proxy applies to every scheme.
                ConfigureProxyForScheme("socks");
                return;
            }

            // An http or https proxy is moved into the proxy settings and the firewall is
            // disabled, so the request goes out through the HTTP proxy handling in
            // PrepareConnection and BuildRequestHeaders.
            if (urlScheme.Equals("http") || urlScheme.Equals("https"))
            {
                proxy.SetHost(firewall.GetHost());
                proxy.SetPort(firewall.GetPort());
                firewall.SetFirewallType(0);
            }
        }

        public int GetLastChunkLength()
        {
            // Only meaningful when ReduceMemoryAllocation is set; see lastChunkLength.
            return lastChunkLength;
        }

        /// <summary>
        /// Validates the URL and configures the connection and proxy for the request.
        /// </summary>
        private void PrepareConnection(string method)
        {
            // Runs only when GetSourceAddress() is false, so a reused connection keeps the routing
            // chosen when it was opened.
            if (host.Length == 0)
            {
                throw new CodedException(ErrorNoServer, "No server specified in URL.");
            }
            if (!StringUtil2.EqualsIgnoreCase(scheme, schemeHttp) && !StringUtil2.EqualsIgnoreCase(scheme, schemeHttps))
            {
                throw new CodedException(ErrorInvalidScheme, "Specified URLScheme (" + scheme + ") is invalid.");
            }

            // The log line uses the verb passed in, which is the original verb even when
            // overrideMethod later replaces it on the wire.
            string requestInfo = "Sending Request: " + method + " (HTTP " + httpVersion + ") to " + this.GetUrl();

            string proxyInfo = "";
            // When proxy.IsPreAuthenticate() is true, the auto-detected proxy is consulted for
            // hosts that are not bypassed. For bypassed hosts, any firewall type and proxy host
            // left from an earlier request are cleared.
            if (proxy.IsPreAuthenticate())
            {
                if (!ProxySettings.IsBypassedForHost(host, port, scheme))
                {
                    UseProxyScheme(scheme);
                }
                else
                {
                    // Scheme specific so clear previous data
                    if (firewall != null)
                        firewall.SetFirewallType(0);
                    if (proxy.GetHost().Length > 0)
                        proxy.SetHost("");
                }
            }

            // tunnel is true when the host matches the list from GetProxyExceptionsList(). Then
            // the firewall is disabled, default proxy credentials are turned off, and the branches
            // below connect straight to the host.
            bool tunnel = ProxySettings.IsBypassedByList(GetProxyExceptionsList(), host, port, scheme);
            if (firewall != null)
            {
                firewall.SetEnabled(!tunnel);
            }
            if (proxy != null)
            {
                proxy.SetUseDefaultCredentials(!tunnel);
            }

            // For a proxy whose type is not ProxyDefault, the connection goes to the proxy's host
            // and port, and the firewall is disabled. The host passed to base.SetIfModifiedSince
            // is the proxy host here and the target host otherwise.
            if (proxy.GetHost().Length > 0 && proxy.GetProxyTypeOrDefault(StringUtil2.EqualsIgnoreCase(scheme, schemeHttps)) != ProxyDefault && !tunnel)
            {
                firewall.SetFirewallType(0);
                base.SetIfModifiedSince(proxy.GetHost());
                SetRemotePort(proxy.GetPort());
                // Passwords appear in the log only as a run of 'x' characters of the same length.
                proxyInfo = " via proxy server '" + proxy.GetHost() + ":" + proxy.GetPort() + "' with credentials '" +
					proxy.GetUserName() + "\\" + this.MaskPassword(proxy.GetPassword()) + "' (" + proxy.GetAuthSchemeName() + ")";
            }
            else
            {
                base.SetIfModifiedSince(host);
                SetRemotePort(port);
            }

            if (!StringUtil2.IsNullOrEmpty(userAgent))
            {
                firewall.SetUserAgent(userAgent);
            }

            // The value given to base.SetPort depends on the scheme; the proxy switch below can
            // change it, with ProxyTunnel taking the https value and ProxyHttp the http value.
            if (StringUtil2.EqualsIgnoreCase(scheme, schemeHttp))
            {
                base.SetPort(3);
            }
            else if (StringUtil2.EqualsIgnoreCase(scheme, schemeHttps))
            {
                base.SetPort(1);
            }
            else
            {
                throw new CodedException(ErrorInvalidScheme, "Specified URLScheme is invalid.");
            }

            if (proxy.GetHost().Length > 0 && !tunnel)
            {
                switch (proxy.GetProxyTypeOrDefault(StringUtil2.EqualsIgnoreCase(scheme, schemeHttps)))
                {
                    case ProxyTunnel:
                        base.SetPort(1);
                        break;

                    case ProxyHttp:
                        base.SetPort(3);
                        break;

                    // ProxyDefault routes through the firewall object. The proxy auth scheme
                    // selects the firewall type, and host, port and credentials are copied across.
                    case ProxyDefault:
                        switch (proxy.GetAuthScheme())
                        {
                            case ProxyAuthBasic:
                            case ProxyAuthNone:
                                firewall.SetFirewallType(1);
                                break;

                            // Digest additionally needs the request path as the connect target.
                            case ProxyAuthDigest:
                                firewall.SetFirewallType(8);
                                firewall.SetConnectTarget(GetPath());
                                break;

                            case ProxyAuthNtlm:
                                firewall.SetFirewallType(4);
                                break;

                            // Proxy auth schemes without a case here, such as ProxyAuthCustom,
                            // leave the firewall type unchanged; host, port and credentials are
                            // still copied.
                            case AuthNegotiate:
                                firewall.SetFirewallType(5);
                                break;
                        }
                        firewall.SetHost(proxy.GetHost());
                        firewall.SetPort(proxy.GetPort());
                        firewall.SetUser(proxy.GetUserName());
                        firewall.SetPassword(proxy.GetPassword());
                        break;
                }
            }
            // When a firewall is in use, the log text is rebuilt from the firewall's values, since
            // those are what the connection will use.
            if (firewall.GetFirewallType() != 0 && !tunnel)
            {
                proxyInfo = " via proxy server '" + firewall.GetHost() + ":" + firewall.GetPort() + "' with credentials '" +
					firewall.GetUser() + "\\" + MaskPassword(firewall.GetPassword()) + "' (" + proxy.GetAuthSchemeName() + ")";
            }
            LogInfo(requestInfo + proxyInfo);
        }

        /// <summary>
        ///   Builds the request string.
        /// </summary>
        public virtual string GetRequestText(string method)
        {
            // Virtual so a subclass can build a different request text; GetRequestBytes encodes
            // whatever this returns.
            return BuildRequestHeaders(method, true);
        }

        public string BuildRequestHeaders(string method, bool withRequestLine)
        {
            // Recorded for the Digest computations, which need the verb of the request being
            // answered.
            lastMethod = method;
            // The port is left out of the request line and Host only when it is the default port
            // for the connection type: 80, or 443 when GetSslStartMode() is not 3.
            bool defaultPort = (port == 80);
            // The default port decides whether ":port" is added to the request line and to the
            // Host header.
            if (GetSslStartMode() != 3)
            {
                defaultPort = (port == 443);
            }
            TextBuffer2 headers = new TextBuffer2();
            if (withRequestLine)
            {
                headers.Append(method + " "); // VERB RequestURI
                // Through a proxy whose type is not ProxyDefault, the request target is absolute:
                // scheme, "://", host and any non-default port come before the path.
                if (proxy.GetHost().Length > 0 && proxy.GetProxyTypeOrDefault(StringUtil2.EqualsIgnoreCase(scheme, schemeHttps)) != ProxyDefault)
                {
                    headers.Append(scheme + "://" + host);
                    if (!defaultPort)
                    {
                        headers.Append(":" + port);
                    }
                }
                // absoluteUri sends the full url as given instead of path.
                if (absoluteUri)
                {
                    headers.Append(url);
                }
                else
                {
                    headers.Append(path);
                }
                // negotiatedVersion wins when set, so after an HTTP/2 fallback the request line
                // says HTTP/1.1.
                headers.Append(" HTTP/" + (StringUtil2.IsNullOrEmpty(negotiatedVersion) ? httpVersion : negotiatedVersion) + "\r\n");
            }
            // Only the first five characters of extraHeaders are compared. A leading "Host:" there
            // suppresses the generated Host line, but a Host line later in extraHeaders does not.
            if (!StringUtil2.EqualsIgnoreCase(extraHeaders.Length > 4 ? StringUtil2.Substring(extraHeaders, 0, 5) : "", "host:") && !absoluteUri)
            {
                headers.Append("Host: " + host);
                if (!defaultPort)
                {
                    headers.Append(":" + port);
                }
                headers.Append("\r\n");
            }
            if (authorization.Length > 0)
            {
                headers.Append("Authorization: " + authorization + "\r\n");
            }
            if (proxy.GetAuthorizationHeader().Length > 0)
            {
                headers.Append("Proxy-Authorization: " + proxy.GetAuthorizationHeader() + "\r\n");
            }
            if (accept.Length > 0)
            {
                headers.Append("Accept: " + accept + "\r\n");
            }
            // Accept-Encoding is sent only while compression is allowed, matching the
            // Content-Encoding check in HandleResponseHeader.
            if (allowCompression && acceptEncoding.Length > 0)
            {
                headers.Append("Accept-Encoding: " + acceptEncoding + "\r\n");
            }
            if (fromAddress.Length > 0)
            {
                headers.Append("From: " + fromAddress + "\r\n");
            }
            if (userAgent.Length > 0)
            {
                headers.Append("User-Agent: " + userAgent + "\r\n");
            }
            if (ifModifiedSince.Length > 0)
            {
                headers.Append("If-Modified-Since: " + ifModifiedSince + "\r\n");
            }
            if (referer.Length > 0)
            {
                headers.Append("Referer: " + referer + "\r\n");
            }
            if (pragma.Length > 0)
            {
                headers.Append("Pragma: " + pragma + "\r\n");
            }
            // Range and "Connection: close" are only written for HTTP 1.1 and 2.0. Close is sent
            // only when keep-alive is off, no handshake is in progress and no proxy host is set.
            if (httpVersion.Equals(Http11Version) || httpVersion.Equals(Http20Version))
            {
                if (range.Length > 0)
                {
                    headers.Append("Range: bytes=" + range + "\r\n");
                }
                if (!keepAlive && !authInProgress && proxy.GetHost().Length == 0)
                {
                    headers.Append("Connection: close\r\n");
                }
            }
            else if (httpVersion.Equals(Http10Version) && keepAlive)
            {
                // HTTP/1.0 closes by default, so only the keep-alive case needs a header.
                headers.Append("Connection: Keep-Alive\r\n");
            }
            // A one-shot HttpCookies value replaces the stored cookies for this request and is
            // cleared, so the next request sends the stored cookies again.
            if (cookieHeader.Length > 0)
            {
                headers.Append("Cookie: ").Append(cookieHeader).Append("\r\n");
                cookieHeader = "";
            }
            else if (cookies.Size() > 0)
            {
                // Stored cookies are joined with "; " into a single Cookie header; GetCookie fills
                // any null slot with an empty entry first.
                headers.Append("Cookie: ").Append(this.GetCookie(0).ToString());
                for (int count = cookies.Size(), index = 1; index < count; index++)
                {
                    headers.Append("; ").Append(this.GetCookie(index).ToString());
                }
                headers.Append("\r\n");
            }
            // allow descendant http client to add their specific headers
            this.AppendHeaders(headers);
            // Body headers are considered when any body source exists or the action is POST or
            // PUT, but never for GET, HEAD or DELETE.
            if ((postData != null && postData.Length != 0) ||
                    sourceStream != null || ((sourceFilePath != null && sourceFilePath.Length > 0)) || (currentAction == ActionPost || currentAction == ActionPut))
            {
                if (currentAction != ActionGet && currentAction != ActionHead && currentAction != ActionDelete)
                {
                    // While the handshake is pending, Content-Length: 0 is announced, matching
                    // SendHttp1Request, which then sends no body.
                    if (!this.ShouldSendPostData())
                    {
                        headers.Append("Content-Length: 0\r\n");
                    }
                    else
                    {
                        if (contentType.Length > 0)
                        {
                            headers.Append("Content-Type: " + contentType + "\r\n");
                        }
                        if (useChunked)
                        {
                            headers.Append("Transfer-Encoding: chunked\r\n");
                        }
                        else
                        {
                            // The length is postData plus GetRemainingLength(): 100 bytes of post
                            // data and 900 remaining give "Content-Length: 1000".
                            long length = postData.Length + GetRemainingLength();
                            headers.Append("Content-Length: " + length + "\r\n");
                        }
                    }
                }
            }
            // extraHeaders goes after every generated header and before the blank line that ends
            // the block.
            if (extraHeaders.Length > 0)
            {
                headers.Append(extraHeaders);
            }
            headers.Append("\r\n");
            return headers.ToString();
        }

        /// <summary>
        /// Determines whether the request body should be sent with the current request,
        /// which is not the case while an authentication handshake is still pending.
        /// </summary>
        private bool ShouldSendPostData()
        {
            // postDataAfterNegotiate false and the platform client both send the body at once,
            // since neither waits for a handshake here.
            if (!postDataAfterNegotiate)
                return true;

            if (usePlatformClient)
                return true;

            // The switch is on the server scheme state.
            switch (state)
            {
                // Digest sends the body only on a retry, after the server's challenge has been
                // answered.
                case AuthDigest:
                    return authAttempt > 0;
                // NTLM and Negotiate send the body once the server has returned a challenge token.
                // For example, the first POST goes out with Content-Length: 0, and the leg
                // answering "NTLM <token>" carries the body.
                case AuthNtlm:
                case AuthNegotiate:
                    // A Negotiate token that fell back to NTLM also sends the body at once.
                    if (state == AuthNegotiate && spnegoNtlm)
                        return true;
                    if (authChallengeToken != null)
                        return authChallengeToken.Length > 0;
                    return false;
                default:
                    // Basic, custom and every other scheme send the body with the first request.
                    return true;
            }
        }

        private string MaskSecureHeaders(string headerText, string secureFields)
        {
            // Masks the values of the named headers in a header block before it is shown; with no
            // field names the text is returned unchanged.
            if (StringUtil2.IsNullOrEmpty(secureFields))
            {
                return headerText;
            }
            try
            {
                string[] fields = StringUtil2.Split(secureFields, ",", true);
                if (fields.Length == 0)
                {
                    return headerText;
                }
                int lineEnd = headerText.IndexOf("\r\n");
                int colon = headerText.IndexOf(":");
                string firstLine = "";
                string headerLines = headerText;
                // A first line is split off only when its CRLF comes before the first colon, so a
                // request or status line is kept verbatim while a bare header block is parsed
                // whole.
                if (lineEnd < colon)
                {
                    firstLine = StringUtil2.Substring(headerText, 0, lineEnd + "\r\n".Length);
                    headerLines = StringUtil2.Substring(headerText, lineEnd + "\r\n".Length);
                }
                ObjectList parsed = new ObjectList();
                HeaderParser.ParseInto(parsed, headerLines);
                bool masked = false;
                TextBuffer2 result;
                for (int index = 0; index < parsed.Size(); index++)
                {
                    CertificateEntry2 header = (CertificateEntry2)parsed.Get(index);
                    for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
                    {
                        // NameEquals decides the match. With fields
                        // "Authorization,Proxy-Authorization", "Authorization: Basic abc" becomes
                        // "Authorization: ******".
                        if (header.NameEquals(fields[fieldIndex]))
                        {
                            header.SetValue("******");
                            masked = true;
                            break;
                        }
                    }
                }
                // The text is rebuilt only when something was masked, since rebuilding normalizes
                // each line to "Name: value".
                if (!masked)
                {
                    return headerText;
                }
                result = new TextBuffer2();
                result.Append(firstLine);
                for (int index = 0; index < parsed.Size(); index++)
                {
                    CertificateEntry2 header = (CertificateEntry2)parsed.Get(index);
                    result.Append(header.GetName());
                    result.Append(": ");
                    result.Append(header.GetValue());
                    result.Append("\r\n");
                }
                result.Append("\r\n");
                return result.ToString();
            }
            catch (System.Exception)
            {
                // Any parse failure returns the original text unmasked.
                return headerText;
            }
        }

        private ObjectList BuildHttp2Headers(string method)
        {
            // The list alternates names and values; BuildHttp2Headers's caller passes it to
            // http2.SendHeaders as pairs.
            ObjectList headerList = new ObjectList();

            // Add Pseudo Header Fields
            headerList.Add(":method");
            headerList.Add(method.ToUpper());

            headerList.Add(":scheme");
            headerList.Add(scheme);

            headerList.Add(":path");
            if (absoluteUri)
            {
                headerList.Add(url);
            }
            else
            {
                headerList.Add(path);
            }

            headerList.Add(":authority");
            // The port is added to :authority whenever it is not 80.
            if (port == 80)
            {
                headerList.Add(host);
            }
            else
            {
                headerList.Add(host + ":" + port);
            }

            // The HTTP/1 build clears a one-shot HttpCookies string, so it is kept for the header
            // list that is sent.
            string oneShotCookies = cookieHeader;
            // GetRequestBytes runs the HTTP/1 build, which clears a one-shot cookie value, so the
            // value is restored for the header-only build below.
            this.requestBytes = GetRequestBytes(method);
            cookieHeader = oneShotCookies;

            // Add all headers in HTTP query
            string headerText;
            // Each "Name: value" line of the HTTP/1 header block becomes a pair; lines without a
            // colon are skipped, and Host is dropped because :authority carries it.
            foreach (string line in StringUtil2.SplitNonEmpty(this.BuildRequestHeaders(method, false), "\r\n"))
            {
                int colon = line.IndexOf(":");
                if (colon >= 0)
                {
                    string name = StringUtil2.Substring(line, 0, colon).Trim();
                    string value = StringUtil2.Substring(line, colon + 1).Trim();
                    if (!StringUtil2.EqualsIgnoreCase(name, "Host")) // :authority reserved for host
                    {
                        headerList.Add(name);
                        headerList.Add(value);
                    }
                }
            }

            {
                headerText = "";
                // The stored request text is replaced by the pseudo and regular headers rendered
                // as lines, which is what the SentHeaders setting then shows.
                for (int index = 0; index < headerList.Size(); index = index + 2)
                {
                    headerText = headerText + (string)headerList.Get(index) + ": " + (string)headerList.Get(index + 1) + "\r\n";
                }
                this.requestBytes = ArticleFormatter.GetBytes(headerText);
                return headerList;
            }
        }

        protected internal byte[] GetRequestBytes(string method)
        {
            // The request text is turned into bytes by ArticleFormatter.GetBytes.
            return ArticleFormatter.GetBytes(GetRequestText(method));
        }

        /// <summary>
        ///   <para>Allows descendant http clients to add their specific headers.</para>
        /// </summary>
        protected internal virtual void AppendHeaders(TextBuffer2 headers)
        {
        }

        /// <summary>
        /// Performs the request through the platform's HttpClient.
        /// </summary>
        private void SendPlatformRequest(string method, bool isUpload)
        {
            // The timeout in milliseconds is the value from BaseCodec's IsFinished() multiplied by
            // timeoutUnit; for example 60 and 1000 give 60000 ms. It bounds both the client and
            // each wait below.
            int timeout = ((BaseCodec)this).IsFinished() * this.timeoutUnit;
            // The URL is rebuilt with an explicit port on every request; path already holds any
            // query.
            string requestUrl = scheme + "://" + host + ":" + port + path;
            System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler();
            System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(handler);
            System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), requestUrl);
            bool addAuthorizationHeader = false;
            try
            {
                long contentLength;
                // A custom scheme parses the stored authorization into the request header and
                // sends none if parsing fails. Otherwise explicit credentials go to the handler,
                // and NTLM or Negotiate without a user name uses default credentials.
                if (state == AuthCustom)
                {
                    System.Net.Http.Headers.AuthenticationHeaderValue header = null;
                    if (System.Net.Http.Headers.AuthenticationHeaderValue.TryParse(authorization, out header))
                    {
                        request.Headers.Authorization = header;
                    }
                }
                else if (!StringUtil2.IsNullOrEmpty(this.GetUserName()))
                {
                    System.Net.NetworkCredential credential = new System.Net.NetworkCredential(this.GetUserName(), this.GetPassword(), domain);
                    handler.Credentials = credential;
                }
                else if (state == AuthNtlm || state == AuthNegotiate)
                {
                    handler.UseDefaultCredentials = true;
                }
                // Redirects, keep-alive, pre-authentication and decompression are delegated to the
                // handler instead of this class's own logic.
                handler.AllowAutoRedirect = (followRedirects != RedirectNever);
                request.Headers.TransferEncodingChunked = useChunked;
                request.Headers.ConnectionClose = !keepAlive;
                handler.PreAuthenticate = !authenticateAfterHeader;
                if (allowCompression)
                {
                    handler.AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;
                }

                client.Timeout = System.TimeSpan.FromMilliseconds(timeout);
                contentLength = 0;
                // Add the headers from the query we support
                string oneShotCookies = cookieHeader;
                // The first build clears a one-shot cookie value, so it is restored before the
                // header-only build at the next step uses it.
                this.requestBytes = GetRequestBytes(method);
                cookieHeader = oneShotCookies;
                ObjectList headerList = new ObjectList();
                HeaderParser.ParseInto(headerList, this.BuildRequestHeaders(method, false));
                // Each generated header is mapped onto the typed request properties, or added raw
                // when no typed property is used.
                foreach (CertificateEntry2 field in headerList)
                {
                    switch (field.GetName())
                    {
                        case "Authorization":
                            if (addAuthorizationHeader)
                                request.Headers.Add(field.GetName(), field.GetValue());
                            break;
                        case "Accept":
                            string acceptValue = field.GetValue().Trim();
                            // An empty Accept value skips to the next header.
                            if (acceptValue == null || acceptValue == "") continue;
                            string[] mediaTypes = acceptValue.Split(',');
                            for (int index = 0; index < mediaTypes.Length; index++)
                            {
                                request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(mediaTypes[index].Trim()));
                            }
                            break;
                        // Content-Type and Content-Length are captured here because HttpClient
                        // requires them on the content object, not on the request headers.
                        case "Content-Type":
                            contentType = field.GetValue();
                            break;
                        case "Content-Length":
                            contentLength = long.Parse(field.GetValue());
                            break;
                        case "If-Modified-Since":
                            // DateTime.Parse and the Uri constructor throw on values they cannot
                            // read; the Uri constructor also requires an absolute referer.
                            request.Headers.IfModifiedSince = new System.DateTimeOffset(System.DateTime.Parse(field.GetValue()));
                            break;
                        case "Referer":
                            request.Headers.Referrer = new System.Uri(field.GetValue());
                            break;
                        case "User-Agent":
                            request.Headers.Add(field.GetName(), field.GetValue());
                            break;
                        // The handler manages connection, host, proxy and transfer-encoding
                        // headers itself, so the generated ones are skipped.
                        case "Connection":
                        case "Host":
                        case "Proxy-Authorization":
                        case "Transfer-Encoding":
                            // ignore these headers
                            break;
                        default:
                            request.Headers.Add(field.GetName(), field.GetValue());
                            break;
                    }
                }
                // Tracks stream ownership: a stream opened here from sourceFilePath is always
                // closed, and a caller's stream only when closeStreamAfterTransfer is set.
                bool closeStream = closeStreamAfterTransfer;
                Stream uploadStream = null;
                string streamName = "";
                ConcatenatedStream body = new ConcatenatedStream();
                System.Net.Http.StreamContent content = null;
                if (isUpload)
                {
                    uploadStream = (Stream)sourceStream;
                    streamName = "UploadStream";
                    if (uploadStream == null && (sourceFilePath != null && sourceFilePath.Length > 0))
                    {
                        try
                        {
                            uploadStream = FileHandle.OpenByteStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                            streamName = "AttachedFile";
                            closeStream = true;
                        }
                        catch (System.IO.IOException ex)
                        {
                            throw new CodedException(ex, ErrorHttpProtocol,
                                "Cannot open AttachedFile: " + CodedException.GetMessage(ex));
                        }
                    }
                    // Write the body payload to the stream
                    base.bytesTransferred = 0;
                    // Progress is measured against postData plus the stream length;
                    // bytesTransferred is set to the full size up front because HttpClient sends
                    // the body in one call.
                    progressTrackers[0].total = 0;
                    if (postData != null)
                    {
                        progressTrackers[0].total += postData.Length;
                    }
                    if (uploadStream != null)
                    {
                        progressTrackers[0].total += uploadStream.Length;
                    }
                    // The body is postData followed by the stream, concatenated in that order.
                    if (postData != null)
                    {
                        body.Append(new System.IO.MemoryStream(postData));
                        base.bytesTransferred = base.bytesTransferred + postData.Length;
                        if (transferLog != null)
                        {
                            transferLog.AssignOrAppendRange(postData, 0, postData.Length);
                        }
                    }
                    if (uploadStream != null)
                    {
                        // With a transfer log, the stream is copied into memory so it can be
                        // logged and still sent. An owned original is disposed, and the copy is
                        // not marked for closing.
                        if (transferLog != null)
                        {
                            System.IO.MemoryStream copy = new MemoryStream();
                            byte[] buffer = new byte[4096];
                            int read = 0;
                            while ((read = uploadStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                transferLog.AssignOrAppendRange(buffer, 0, read);
                                copy.Write(buffer, 0, read);
                            }
                            if (closeStream)
                            {
                                uploadStream.Dispose();
                            }
                            uploadStream = copy;
                            closeStream = false;
                        }
                        body.Append(uploadStream);
                        base.bytesTransferred = base.bytesTransferred + uploadStream.Length;
                    }
                    // Prepare content to be sent
                    content = new System.Net.Http.StreamContent(body);
                    if (contentType != null && contentType != "")
                    {
                        content.Headers.Add("Content-Type", contentType);
                    }
                    // Without chunking, Content-Length comes from the generated header, which
                    // counts postData plus GetRemainingLength().
                    if (!useChunked)
                    {
                        content.Headers.Add("Content-Length", contentLength.ToString());
                    }
                    request.Content = content;
                }

                try
                {
                    // Task.Wait wraps failures in an AggregateException, so its InnerException is
                    // rethrown to keep the original type for the catch blocks below.
                    System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> sendTask = client.SendAsync(request);
                    try
                    {
                        sendTask.Wait(timeout);
                    }
                    catch (Exception err)
                    {
                        throw err.InnerException;
                    }
                    System.Net.Http.HttpResponseMessage response = sendTask.Result;
                    int statusCode = 0;
                    string reason = "";
                    using (response)
                    {
                        statusCode = (int)response.StatusCode;
                        reason = response.ReasonPhrase;
                        // The synthesized status line uses the configured httpVersion, not the
                        // version the server answered with.
                        NotifyResponseStatus(GetHttpVersion(), statusCode, reason);
                        statusLine = "HTTP/" + GetHttpVersion() + " " + statusCode + " " + reason;
                        headerList.Clear();
                        responseHeaderBytes.Reset();
                        // Response headers go through HandleResponseHeader, so Location, cookies,
                        // challenges and Content-Type are handled as on the HTTP/1 path.
                        foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>> header in response.Headers)
                        {
                            string name = header.Key;
                            foreach (string value in header.Value)
                            {
                                responseHeaderBytes.AppendOrAssign(StringUtil2.GetBytes(name + ": " + value + "\r\n", ArticleFormatter.GetEncodingName()));
                                HandleResponseHeader(name, value);
                            }
                        }
                        try
                        {
                            try
                            {
                                System.Threading.Tasks.Task<Stream> readTask = response.Content.ReadAsStreamAsync();
                                readTask.Wait(timeout);
                                using (System.IO.Stream responseStream = readTask.Result)
                                {
                                    CloseStreams();

                                    responseBody.Reset();
                                    // File output when HasPendingData() is true, opened at the
                                    // append offset if a target path is set; memory otherwise.
                                    if (HasPendingData())
                                    {
                                        bodyMode = BodyFile;
                                        if (base.targetFilePath != null && base.targetFilePath.Length > 0)
                                        {
                                            OpenTargetFile(this.GetAppendOffset());
                                        }
                                    }
                                    else
                                    {
                                        bodyMode = BodyMemory;
                                    }

                                    int read = 0;
                                    byte[] buffer = new byte[4096];
                                    while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        transferredBytes += read;
                                        if (bodyMode == BodyMemory)
                                        {
                                            // The memory copy stops at transferLimit: with a limit
                                            // of 10000, 9000 bytes stored and 4096 read, only 1000
                                            // are appended, and a zero or negative count appends
                                            // nothing.
                                            if (transferLimit > 0)
                                            {
                                                read = Math.Min(read, (int)(transferLimit - responseBody.GetLength()));
                                            }
                                            if (read > 0)
                                            {
                                                responseBody.AssignOrAppendRange(buffer, 0, read);
                                            }
                                            this.OnChunk(1, transferredBytes, StringUtil2.CopyRange(buffer, 0, read));
                                        }
                                        else if (bodyMode == BodyFile)
                                        {
                                            try
                                            {
                                                WriteData(buffer, 0, read, AuthenticatorSettings.EmptyBytes);
                                                this.OnChunk(1, transferredBytes, AuthenticatorSettings.EmptyBytes);
                                            }
                                            catch (CodedException ex)
                                            {
                                                // After a write failure, later blocks are still read
                                                // but dropped, and the error is recorded with
                                                // SetLastError.
                                                bodyMode = BodyNone; // stop writing
                                                SetLastError(ex);
                                                y(ex);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new CodedException(ex, ErrorHttpProtocol, "HTTP protocol error. Cannot read reply: " + CodedException.GetMessage(ex));
                            }
                        }
                        finally
                        {
                            // CheckResponseStatus runs in finally, so an error status is reported
                            // even after a read failure, and its exception replaces the read
                            // error.
                            this.CheckResponseStatus();
                        }
                    }
                    return;
                }
                catch (System.IO.IOException ex)
                {
                    throw new CodedException(ex, ErrorHttpProtocol, "Cannot upload " + streamName + ": " + CodedException.GetMessage(ex));
                }
                finally
                {
                    // Owned upload streams and the content object are released whether or not the
                    // send succeeded.
                    if (closeStream && uploadStream != null)
                    {
                        uploadStream.Dispose();
                    }
                    if (content != null)
                        content.Dispose();
                }
            }
            finally
            {
                client.Dispose();
                handler.Dispose();
                request.Dispose();
            }
        }

        private void OnRequestCompleted(System.IAsyncResult result)
        {
            (result.AsyncState as AsyncState).Completed = true;
        }

        protected internal void SendRequest(string method, bool isUpload)
        {
            // The version is validated again before every request, since the value can be set
            // through configuration.
            ValidateHttpVersion(httpVersion);
            LogDetail("HTTP Method: " + method, LogInfoLevel);
            LogDetail("HTTP Version: " + httpVersion, LogInfoLevel);
            // Starting each request at the requested version lets an earlier fallback to 1.1 be
            // retried as HTTP/2.
            negotiatedVersion = httpVersion;

            if (!GetSourceAddress()) {
                ((ChannelHost)this).ExtractHeader("");
            }

            LogVerbose("UsePlatformHTTPClient: " + usePlatformClient.ToString(), LogInfoLevel);
            LogVerbose("UseInternalSecurityAPI: " + ((AuthenticatorSettings)this).w().ToString(), LogInfoLevel);

            // The HTTP/2 path may itself fall back to SendHttp1Request when h2 is not negotiated.
            if (httpVersion.Equals(Http20Version))
            {
                SendHttp2Request(method, isUpload);
            }
            else
            {
                SendHttp1Request(method, isUpload);
            }
        }

        protected internal void SendHttp1Request(string method, bool isUpload)
        {
            // Clears status, challenges and response headers left from the previous pass so checks
            // on this pass see only the new response.
            progressTrackers[1].total = 0;
            statusLine = "";
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            requestHeaders.Clear();
            responseHeaderBytes.Reset();

            if (!GetSourceAddress()) {
                this.PrepareConnection(method);
            }

            // The override is applied after PrepareConnection, so only the request line carries
            // it.
            if (overrideMethod.Length > 0) {
                method = overrideMethod;
            }

            if (usePlatformClient)
            {
                interrupted = false;
                SendPlatformRequest(method, isUpload);
            }
            else
            {
                if (!GetSourceAddress()) {
                    Abort();
                }

                // Kept for the SentHeaders setting; the verbose log shows it with both
                // authorization headers masked.
                this.requestBytes = GetRequestBytes(method);

                LogVerbose("Sending Headers", LogInfoLevel);
                if (logLevel >= 3) {
                    LogVerbose(MaskSecureHeaders(StringUtil2.ToLatin1String(this.requestBytes), "Authorization,Proxy-Authorization"), RequestHeaders);
                }

                Exception sendError = null;
                try
                {
                    Send(this.requestBytes, 1);
                    // The flag is set after the header block is sent and cleared in finally, so it
                    // covers only the body.
                    if (useChunked) {
                        SetOptionFlag(true);
                    }

                    long uploadSize = 0;
                    // The size is zero while ShouldSendPostData is false, so no body follows the
                    // Content-Length: 0 header built for the handshake.
                    if (isUpload && ShouldSendPostData())
                    {
                        uploadSize = GetRemainingLength() + postData.Length;
                    }
                    // A chunked stream upload proceeds even when the computed size is zero,
                    // because its length need not be known.
                    if (uploadSize > 0 || (useChunked && sourceStream != null))
                    {
                        LogDetail("Upload Size: " + uploadSize, LogInfoLevel);
                        progressTrackers[0].total = uploadSize;
                        base.bytesTransferred = 0;
                        // Start transferring
                        if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
                        {
                            OnProgressStep(0);
                        }
                        if (postData.Length > 0)
                        {
                            LogDetail("Preparing PostData", LogInfoLevel);
                            // postData always goes first, followed by either the upload stream or
                            // the attached file, never both.
                            this.SendBody(new MemoryByteInputStream(postData), "PostData", true);
                        }
                        if (sourceStream != null)
                        {
                            SendBody(sourceStream, "UploadStream", closeStreamAfterTransfer);
                            // A stream closed by SendBody is dropped so a retry does not try to
                            // read it again.
                            if (closeStreamAfterTransfer)
                            {
                                sourceStream = null;
                            }
                        }
                        else if (sourceFilePath != null && sourceFilePath.Length > 0)
                        {
                            try
                            {
                                SendBody((ByteStream)(Stream)new BufferedInput(new FileInputStream(sourceFilePath)), "AttachedFile", true);
                            }
                            catch (System.IO.IOException ex)
                            {
                                throw new CodedException(ex, ErrorHttpProtocol,
                                    "Cannot open AttachedFile: " + CodedException.GetMessage(ex));
                            }
                        }
                        if (useChunked) {
                            // The zero-size chunk ends a chunked body.
                            SendEncodedText("0\r\n\r\n", 1);  // we're done, so tell server
                            LogDetail("Sending Chunk: 0\r\n\r\n", LogInfoLevel);
                        }
                        if (redirectLocation.Length == 0 || alwaysFireStartTransfer) {
                            OnFinished(0);
                        }
                    }
                    else if (alwaysFireStartTransfer) {
                        OnProgressStep(0);
                        OnFinished(0);
                    }
                    LogDetail("Request Sent", LogInfoLevel);
                }
                catch (System.Exception ex)
                {
                    // A send failure is held so ReceiveResponse still reads whatever response the
                    // server already sent.
                    sendError = ex;
                }
                finally
                {
                    // Needs to stop chunking whether or not an error occurs
                    ReceiveResponse(sendError);
                    this.SetOptionFlag(false);
                }
                // The held send error is rethrown once the response has been processed.
                if (sendError != null)
                {
                    throw new CodedException(sendError);
                }
            }
        }

        protected internal void SendHttp2Request(string method, bool isUpload)
        {
            requestHeaders.Clear();
            responseHeaderBytes.Reset();

            // Routing is set up only when no connection is open.
            if (!GetSourceAddress()) {
                PrepareConnection(method);
            }

            if (overrideMethod.Length > 0)
            {
                method = overrideMethod;
            }

            if (!GetSourceAddress())
            {
                // Bit 4 of connectionFlags is set only while connecting.
                connectionFlags |= 4;
                try {
                    Abort();
                    if (keepAlive)
                        http2.Close();
                }
                finally {
                    // -5 equals ~4, so the AND clears only the flag set above; doing it in finally
                    // clears it even if Abort or Close throws.
                    connectionFlags &= -5;
                }
            }

            bool h2Selected = false;
            bool uploading;
            // GetState() holds the comma-separated ALPN result, and h2 must appear in it for
            // HTTP/2 to proceed.
            if (((ChannelHost)this).GetState().Length > 0)
            {
                LogDetail("Received ALPN: " + ((ChannelHost)this).GetState(), LogInfoLevel);
                foreach (string protocol in StringUtil2.SplitNonEmpty(((ChannelHost)this).GetState(), ","))
                {
                    if (protocol.Equals("h2"))
                    {
                        h2Selected = true;
                        break;
                    }
                }
            }
            if (!h2Selected)
            {
                // The server did not select h2 in the TLS handshake, so we will not use HTTP 2.
                if (!allowHttpFallback)
                {
                    throw new CodedException(ErrorHttp2Unsupported, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
                }
                // Fallback is possible only over TLS; a plaintext URL throws instead.
                if (this.GetUseSsl())
                {
                    OnDebugMessage("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
                }
                else
                {
                    throw new CodedException(ErrorHttp2Unsupported, "Plaintext URLs are not supported over HTTP/2.");
                }
                // With negotiatedVersion at 1.1, ProcessBytes takes the HTTP/1 branch and the
                // request line says HTTP/1.1.
                negotiatedVersion = "1.1";
                SendHttp1Request(method, isUpload);
                return;
            }

            // Raw mode with no line terminator hands unsplit bytes to ProcessBytes, which forwards
            // them to http2.ProcessData.
            base.SetSingleLineMode(false);

            SetLineTerminator(AuthenticatorSettings.EmptyBytes);

            uploading = false;
            try
            {
                // start a new connection if one does not already exist.
                if (!http2.IsStarted()) {
                    http2.Start();
                }

                if (useChunked) {
                    SetOptionFlag(true);
                }

                long uploadSize = 0;
                if (isUpload && ShouldSendPostData())
                {
                    uploadSize = GetRemainingLength() + postData.Length;
                }

                // write the headers out to the connection
                ObjectList headerList = BuildHttp2Headers(method);
                // With no body, the HEADERS frame itself ends the stream.
                http2.SendHeaders(headerList, uploadSize == 0);

                uploading = uploadSize > 0 || (useChunked && sourceStream != null);
                if (uploading)
                {
                    LogDetail("Upload Size: " + uploadSize, LogInfoLevel);
                    progressTrackers[0].total = uploadSize;
                    base.bytesTransferred = 0;

                    // Start transferring
                    if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
                    {
                        OnProgressStep(0);
                    }
                    if (postData.Length > 0)
                    {
                        LogDetail("Preparing PostData", LogInfoLevel);
                        SendHttp2Body(new MemoryByteInputStream(postData), "PostData", true);
                    }
                    if (sourceStream != null)
                    {
                        SendHttp2Body(sourceStream, "UploadStream", closeStreamAfterTransfer);
                        if (closeStreamAfterTransfer)
                        {
                            sourceStream = null;
                        }
                    }
                    else if (sourceFilePath != null && sourceFilePath.Length > 0)
                    {
                        try
                        {
                            SendHttp2Body((ByteStream)(Stream)new BufferedInput(new FileInputStream(sourceFilePath)), "AttachedFile", true);
                        }
                        catch (System.IO.IOException ex)
                        {
                            throw new CodedException(ex, ErrorHttpProtocol,
                                "Cannot open AttachedFile: " + CodedException.GetMessage(ex));
                        }
                    }
                    // An empty DATA frame with the end flag closes the request stream after the
                    // body.
                    http2.SendData(null, 0, 0, true); // end stream

                }
                else if (alwaysFireStartTransfer) {
                    OnProgressStep(0);
                }

                LogDetail("Request Sent", LogInfoLevel);

                // The session's callbacks then call HandleStreamEvent, and the loop waits until
                // event 3 sets StateStreamDone or the connection drops.
                base.SetUsePlatformClient(true);

                // the callbacks do the work; wait here until the response is received
                while (GetSourceAddress() && responseState != StateStreamDone)
                {
                    WaitForTimeout();
                }

            }
            catch (Exception ex)
            {
                throw new CodedException(ex);
            }

            try
            {
                // The session is finished and closed unless keep-alive is on, then the status is
                // checked.
                http2.Finish();
                if (!keepAlive)
                    http2.Close();
                CheckResponseStatus();
            }
            finally
            {
                // && binds tighter than ||, so the end event fires for an upload with no redirect,
                // or whenever alwaysFireStartTransfer is set.
                if (uploading && redirectLocation.Length == 0 || alwaysFireStartTransfer)
                {
                    OnFinished(0);
                }
            }
        }

        /// <summary>
        ///  Sends the body stream to the server, chunked if chunked encoding is enabled.
        /// </summary>
        private void SendBody(ByteStream input, string name, bool closeInput)
        {
            // Send the buffer in chunks.
            try
            {
                int read = 0;
                byte[] buffer = null;
                // A chunked upload uses chunkSize-byte buffers so each read becomes one chunk;
                // other uploads use 8192 bytes.
                if (useChunked && chunkSize > 0)
                {
                    buffer = new byte[chunkSize];
                }
                else
                {
                    buffer = new byte[8192];
                }
                LogDetail("Sending Body: ", LogInfoLevel);
                while ((read = input.ReadOrMinusOne(buffer, 0, buffer.Length)) > 0)
                {
                    if (useChunked)
                    {
                        if (logLevel >= 3)
                        {
                            LogVerbose(StringUtil2.ToHex(read) + "\r\n", RequestBody);
                        }
                        // Each chunk starts with its size in hex and CRLF: a full 16384-byte
                        // buffer is preceded by "4000\r\n". The terminating zero chunk is sent by
                        // the caller.
                        SendEncodedText(StringUtil2.ToHex(read) + "\r\n", 1);
                    }
                    if (logLevel >= 3)
                    {
                        LogVerbose(StringUtil2.ToLatin1String(buffer, 0, read), RequestBody);
                    }
                    SendInChunks(buffer, 0, read, 2);
                    if (useChunked)
                    {
                        // Send a \r\n to complete the chunk.
                        if (logLevel >= 3)
                        {
                            LogVerbose("\r\n", RequestBody);
                        }
                        // Each chunk's data ends with CRLF.
                        Send(AuthenticatorSettings.CrLf, 1);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                string message = "Cannot upload " + name + ": " + CodedException.GetMessage(ex);
                // Any failure becomes ErrorHttpProtocol naming the source, such as "PostData" or
                // "AttachedFile".
                throw new CodedException(ex, ErrorHttpProtocol, message);
            }
            finally
            {
                // The input is closed only when this call owns it, and IOException on close is
                // ignored so it cannot mask the outcome.
                if (closeInput)
                {
                    try
                    {
                        input.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }
        private void SendHttp2Body(ByteStream input, string name, bool closeInput)
        {
            // Send the buffer in frames.
            try
            {
                LogDetail("Sending Body: ", LogInfoLevel);
                int read = 0;
                byte[] buffer = null;
                // Buffers match the session's maximum frame size so each read fits in one DATA
                // frame; the end-of-stream frame is sent by the caller.
                buffer = new byte[http2.GetMaxFrameSize()];
                while ((read = input.ReadOrMinusOne(buffer, 0, buffer.Length)) > 0)
                {
                    if (logLevel >= 3)
                    {
                        LogVerbose(StringUtil2.DecodeUtf8(StringUtil2.Encode(8, buffer, 0, read, true)), RequestBody);
                    }
                    http2.SendData(buffer, 0, read, false); 
                }
                return;
            }
            catch (Exception ex)
            {
                string message = "Cannot upload " + name + ": " + CodedException.GetMessage(ex);
                throw new CodedException(ex, ErrorHttpProtocol, message);
            }
            finally
            {
                if (closeInput)
                {
                    try
                    {
                        input.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Parses the status code out of a status line such as "HTTP/1.0 200 OK".
        /// </summary>
        /// <return>The response code</return>
        protected internal string ParseStatusCode(string line)
        {
            // Returns the second token, so "HTTP/1.1 404 Not Found" yields "404".
            try
            {
                PathSplitter tokens = new PathSplitter(line);
                tokens.NextToken();
                return tokens.NextToken();
            }
            catch (Exception)
            {
                string message = "Http protocol error. Cannot parse status line";
                if (line != null)
                    message = message + " \"" + line + "\"";
                message += ".";
                // A null line or one with fewer than two tokens ends here, with the error code
                // chosen by separateHttpErrors.
                throw new CodedException(separateHttpErrors ? ErrorHttpParse : ErrorHttpProtocol, message);
            }
        }

        protected internal string ParseStatusText(string line)
        {
            try
            {
                PathSplitter tokens = new PathSplitter(line);
                tokens.NextToken();
                string code = tokens.NextToken();
                // Returns the text after the code and one space: "HTTP/1.1 404 Not Found" gives
                // "Not Found". Any failure returns an empty string.
                return StringUtil2.Substring(line, line.IndexOf(code) + code.Length + 1);
            }
            catch (Exception)
            {
                return "";
            }
        }

        protected internal bool IsSuccessStatus()
        {
            try
            {
                // A parse failure counts as not successful instead of throwing.
                return ParseStatusCode(statusLine).StartsWith("2");
            }
            catch (CodedException)
            {
                return false;
            }
        }

        protected internal bool HasNoPendingBytes()
        {
            return remainingLength == 0;
        }

        private void ReceiveResponse(System.Exception sendError)
        {
            try {
                // Async mode lets the connection deliver data through ProcessBytes while the loops
                // below poll responseState.
                connection.SetIsAsync(true);

                responseState = StateStatus;
                SetReadMode(true, 0);
                // The loop repeats for interim 1xx responses, because ProcessBytes sets
                // StateStatus again at the blank line after a 1xx header block.
                while (GetSourceAddress() && responseState == StateStatus)
                {
                    LogDetail("Response Received", LogInfoLevel);
                    // Reads one line as the status line.
                    statusLine = this.ReadResponse(0, this.GetErrorEncoding()); // text of status line
                    try
                    {
                        string code = ParseStatusCode(statusLine);
                        string text = ParseStatusText(statusLine);
                        NotifyResponseStatus(GetHttpVersion(), int.Parse(code.Trim()), text);
                        LogDetail("Status Line: " + statusLine, LogInfoLevel);
                    }
                    catch (System.Exception) // an invalid status line is reported as an error
                    {
                        // An unreadable status line is treated as the start of the body: it is fed
                        // back through ProcessBytes with its CRLF, and the rest is read before the
                        // protocol error is raised.
                        responseState = StateBody;
                        bodyMode = BodyMemory;
                        base.SetSingleLineMode(false);
                        ProcessBytes(StringUtil2.GetBytes(statusLine + "\r\n", GetErrorEncoding()), false);
                        SetLineTerminator(AuthenticatorSettings.EmptyBytes);
                        base.SetUsePlatformClient(true);
                        while (GetSourceAddress() && responseState == StateBody)
                        {
                            WaitForTimeout();
                        }
                        throw new CodedException(separateHttpErrors ? ErrorHttpParse : ErrorHttpProtocol,
                            "Http protocol error. Cannot parse response code in \"" + response + "\".");
                    }
                    statusLine = response;
                    responseHeaderBytes.Reset();
                    requestHeaders.Clear();
                    // ProcessBytes takes over from here and moves the state on when the blank line
                    // ends the headers.
                    responseState = StateHeaders;
                    base.SetUsePlatformClient(true);
                    while (GetSourceAddress() && responseState == StateHeaders)
                    { // Consume headers.
                        WaitForTimeout();
                    }
                }
                if (sendError == null && ((AuthenticatorSettings)this).o != null)
                {
                    throw ((AuthenticatorSettings)this).o;
                }
                // Waits for the body to finish; a HEAD response stops as soon as the headers are
                // done, because no body follows.
                while (GetSourceAddress())
                {
                    if (responseState == StateDone || currentAction == ActionHead && responseState == StateBody)
                    {
                        break;
                    }
                    WaitForTimeout();
                }
                LogDetail("Transfer Complete", LogInfoLevel);
                LogInfo("Response: " + statusLine + ", " + transferredBytes + " Bytes Transferred");

                // if an error occurs after the exchange is complete, ignore it and return the data
                if (sendError != null && StringUtil2.IsNullOrEmpty(statusLine))
                {
                    throw new CodedException(sendError);
                }
                // An error status, a missing required 206 or an unanswerable challenge becomes an
                // exception here, which ExecuteAction2 turns into the recorded error.
                CheckResponseStatus();
            }
            finally
            {
                base.SetUsePlatformClient(false);
                connection.SetIsAsync(false);
            }
            // The end-of-transfer event for the response is skipped while a redirect is pending.
            if (redirectLocation.Length == 0)
            {
                OnFinished(1);
            }
        }

        private void CheckResponseStatus()
        {
            string code = ParseStatusCode(statusLine);
            // The checks run in a fixed order: challenges that cannot be answered, then the range
            // requirement, then any non-success status.
            if (wwwAuthenticate.Length > 0 && state == AuthNone)
            {
                throw new CodedException(ErrorAuthRequired, "Server requires authentication and AuthScheme was set to authNone.");
            }
            if (proxyAuthenticate.Length > 0 && proxy.GetAuthScheme() == ProxyAuthNone)
            {
                throw new CodedException(ErrorAuthRequired, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
            }
            // A range request must get 206: a 200 carrying the whole entity is reported as an
            // error.
            if (range.Length > 0 && !code.Equals("206"))
            {
                string message = "HTTP protocol error. " + code + " " + ParseStatusText(statusLine);
                throw new CodedException(ErrorHttpProtocol, message);
            }
            // Any status other than 2xx or 101 throws, after the side effects below.
            if (!code.StartsWith("2") && !code.Equals("101")) // 101 upgrade
            {
                if (currentAction == ActionGet || currentAction == ActionHead)
                {
                    // 304 and 305 on GET or HEAD cancel any redirect, since they carry no location
                    // to follow.
                    if (code.Equals("304") || code.Equals("305"))
                    {
                        redirectLocation = "";
                    }
                }

                // 303, or 302 with getOn302Redirect, turns the redirected request into a GET: post
                // data is dropped, and an owned upload stream is closed and dropped.
                if (code.Equals("303") || (code.Equals("302") && getOn302Redirect))
                {
                    currentAction = ActionGet;
                    postData = AuthenticatorSettings.EmptyBytes;
                    if (closeStreamAfterTransfer && sourceStream != null)
                    {
                        try
                        {
                            sourceStream.Close();
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                    sourceStream = null;
                }
                // The message uses the status line after the first space: "HTTP/1.1 404 Not Found"
                // gives "HTTP protocol error. 404 Not Found.".
                string message = "HTTP protocol error. " + StringUtil2.Substring(statusLine, statusLine.IndexOf(' ') + 1) + ".";
                if (code.Equals("407"))
                {
                    throw new CodedException(ErrorProxy, "Proxy error: " + message);
                }
                else
                {
                    throw new CodedException(ErrorHttpProtocol, message);
                }
            }
        }

        /// <summary>
        /// Converts and validates the string representation of a
        /// non-negative number in the given base.
        /// </summary>
        private long ParseLength(string value, int fromBase)
        {
            string message;
            try
            {
                // Base 10 uses long.Parse and other bases Convert.ToInt64: the chunk header "1A"
                // in base 16 gives 26.
                long result = (fromBase != 10 ? System.Convert.ToInt64(value, fromBase) : long.Parse(value));
                if (result >= 0)
                {
                    return result;
                }
            }
            catch (System.Exception)
            {
                // handled below
            }
            // Negative values and unparsable text end here: "-5" fails even though it parses.
            message = "HTTP protocol error. Value " + value + " not valid.";
            throw new CodedException(ErrorHttpProtocol, message);
        }

        private void ParseAuthChallenge(string challenge)
        {
            // An empty challenge changes nothing.
            if (challenge.Length == 0 )
            {
                return;
            }
            // Any accepted challenge keeps the connection open for the retry by setting
            // authInProgress.
            authInProgress = true;
            string lower = challenge.ToLower();
            // For NTLM and Negotiate, "NTLM" alone sets an empty token, meaning the first leg,
            // while "Negotiate abc==" sets package "Negotiate" and token "abc==". Basic and other
            // schemes only set authInProgress.
            if (lower.StartsWith("ntlm") || lower.StartsWith("negotiate")){
                PathSplitter tokens = new PathSplitter(challenge);
                authPackage = tokens.NextToken();
                if (tokens.HasMoreTokens())
                {
                    authChallengeToken = tokens.NextToken();
                }
                else
                {
                    authChallengeToken = "";
                }
            }
        }

        private void HandleResponseHeader(string name, string value)
        {
            // The header is stored and reported before any processing; the name is then
            // lower-cased, and matching uses prefixes.
            AddResponseHeader(name, value);
            name = name.ToLower();
            // The HTTP/2 :status pseudo header becomes a synthetic status line with a reason
            // phrase from Http2Session.
            if (name.Equals(":status"))
            {   // Http/2 pseudo status header
                int code = int.Parse(value.Trim());
                string reason = Http2Session.GetReasonPhrase(code);
                statusLine = "HTTP/" + GetHttpVersion() + " " + value + " " + reason;
                NotifyResponseStatus(GetHttpVersion(), code, reason);
                return;
            }
            // Location is kept only for 3xx statuses and only when redirects are enabled; before a
            // status line exists, the parse exception is swallowed.
            if (name.StartsWith("location") && followRedirects != RedirectNever)
            { // we ignore redirect otherwise
                try
                {
                    if (ParseStatusCode(statusLine).StartsWith("3") )
                    {
                        redirectLocation = value;
                    }
                }
                catch (CodedException)
                {
                    // no status line yet
                }
            }
            else if (name.StartsWith("www-authenticate"))
            {
                string lower = value.ToLower();
                // A challenge is accepted when its scheme word appears anywhere in the value,
                // ignoring case, and matches the configured scheme or AuthAutomatic. Each accepted
                // header overwrites the previous one.
                if (state == AuthAutomatic || state == AuthBasic)
                {
                    if (lower.IndexOf("basic") > -1)
                    {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (state == AuthAutomatic || state == AuthDigest)
                {
                    if (lower.IndexOf("digest") > -1)
                    {
                        wwwAuthenticate = value;
                        // Digest challenges are parsed by the Digest helper instead of
                        // ParseAuthChallenge.
                        digest.ParseChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (state == AuthAutomatic || state == AuthNtlm)
                {
                    if (lower.IndexOf("ntlm") > -1)
                    {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                if (state == AuthAutomatic || state == AuthNegotiate)
                {
                    if (lower.IndexOf("negotiate") > -1)
                    {
                        wwwAuthenticate = value;
                        ParseAuthChallenge(wwwAuthenticate);
                        return;
                    }
                }
                // With NTLM fallback allowed, a Negotiate client takes an NTLM challenge only if
                // nothing else was accepted. A Negotiate authorization is cleared so the next pass
                // builds NTLM.
                if (allowNtlmFallback && state == AuthNegotiate && StringUtil2.IsNullOrEmpty(wwwAuthenticate) && lower.IndexOf("ntlm") > -1)
                {
                    wwwAuthenticate = value;
                    if (authorization.ToLower().StartsWith("negotiate"))
                    {
                        authorization = "";
                    }
                    ParseAuthChallenge(wwwAuthenticate);
                    return;
                }
            }
            else if (name.StartsWith("proxy-authenticate"))
            {
                int proxyAuthScheme = proxy.GetAuthScheme();
                string lower = value.ToLower();
                // Proxy challenges follow the same pattern against the proxy scheme, with
                // AuthProprietary accepting every type.
                if (proxyAuthScheme == AuthProprietary || proxyAuthScheme == ProxyAuthBasic)
                {
                    if (lower.IndexOf("basic") > -1)
                    {
                        proxyAuthenticate = value;
                        ParseAuthChallenge(proxyAuthenticate);
                        return;
                    }
                }
                if (proxyAuthScheme == AuthProprietary || proxyAuthScheme == ProxyAuthDigest)
                {
                    if (lower.IndexOf("digest") > -1)
                    {
                        proxyAuthenticate = value;
                        proxyDigest.ParseChallenge(proxyAuthenticate);
                        return;
                    }
                }
                // A proxy configured for NTLM accepts both NTLM and Negotiate challenges.
                if ((proxyAuthScheme == AuthProprietary || proxyAuthScheme == ProxyAuthNtlm) && (lower.IndexOf("ntlm") > -1 || lower.IndexOf("negotiate") > -1))
                {
                    proxyAuthenticate = value;
                    ParseAuthChallenge(proxyAuthenticate);
                    return;
                }
            }
            else if (allowCompression && name.StartsWith("content-encoding"))
            {
                // gzip selects the gzip format, which needs its header skipped first, and deflate
                // selects the raw format. Unknown encodings leave compression off and the body is
                // passed through as received.
                if (value.IndexOf("gzip") > -1)
                {
                    compressionFormat = CompressionCodec.Gzip;
                }
                else if (value.IndexOf("deflate") > -1)
                {
                    compressionFormat = CompressionCodec.Raw;
                }
                if (compressionFormat != -1)
                {
                    inflater = new Inflater();
                    decodedBuffer = new ByteBuffer4();
                    // A fresh inflater and a 64 KiB output buffer are created for each compressed
                    // response.
                    decodeBuffer = new byte[65536];
                    gzipHeaderParsed = false;
                    return;
                }
            }
            else if (name.StartsWith("content-length") && lengthMode == LengthUnknown)
            {
                // Content-Length is taken only while the length mode is unknown; a later
                // Transfer-Encoding: chunked still switches to chunked.
                try
                {
                    remainingLength = ParseLength(value.Trim(), 10);
                    progressTrackers[1].total = remainingLength;
                    lengthMode = LengthKnown;
                }
                catch (CodedException ex)
                {
                    // An invalid length drops the connection and records the error instead of
                    // throwing from inside the callback.
                    y(ex);
                    try
                    {
                        SetConnected(false);
                    }
                    catch (CodedException)
                    {
                    }
                    SetLastError(ex);
                }
            }
            else if (name.StartsWith("transfer-encoding"))
            {
                // Only the exact value "chunked" is recognized, ignoring case and surrounding
                // spaces.
                if (StringUtil2.EqualsIgnoreCase(value.Trim(), "chunked"))
                {
                    lengthMode = LengthChunked;
                    return;
                }
            }
            else if (name.StartsWith("content-type"))
            {
                int separator = value.IndexOf(";");
                if (separator == -1) {
                    separator = value.Length;
                }
                // Parameters after ';' are removed.
                responseContentType = StringUtil2.Substring(value, 0, separator);
                return;
            }
            else if (name.StartsWith("set-cookie"))
            {
                HttpCookieEntry cookie = HttpCookieEntry.Parse(value);
                // Set-Cookie values that HttpCookieEntry.Parse rejects are ignored.
                if (cookie != null) {
                    StoreCookie(cookie);
                }
            }
        }

        public override void ProcessBytes(byte[] data, bool isLine)
        {
            // When ReduceMemoryAllocation is set, only the first eA bytes of the buffer are valid, so the array
            // length cannot be used.
            int length = ReduceMemoryAllocation ? TimeoutValue : data.Length;
            // Once HTTP/2 has been negotiated, every byte goes to the session, which calls back
            // into HandleStreamEvent.
            if (httpVersion.Equals(Http20Version) && negotiatedVersion.Equals(Http20Version)) {
				http2.ProcessData(data, length, isLine);
				return;
			}

            switch (responseState)
            {
                case StateHeaders:
                    // A non-empty line is a header; headers are processed one line at a time in
                    // arrival order.
                    if (length > 0)
                    {
                        responseHeaderBytes.AssignOrAppendRange(data, 0, length).Append(AuthenticatorSettings.CrLf);
                        string headerLine = StringUtil2.ToLatin1String(data, 0, length);
                        string headerName = HeaderParser.ExtractName(headerLine);
                        string headerValue = HeaderParser.ExtractValue(headerLine);
                        LogVerbose(headerLine, ResponseHeaders);
                        HandleResponseHeader(headerName, headerValue);
                        return;
                    }
                    try
                    {
                        // An interim 1xx response, other than 101, returns to StateStatus. For
                        // example, after "HTTP/1.1 100 Continue" and its blank line,
                        // ReceiveResponse reads the next status line.
                        if (statusLine.Length == 0 || ParseStatusCode(statusLine).StartsWith("1") && !ParseStatusCode(statusLine).StartsWith("101"))
                        {
                            // 100 status header
                            lengthMode = LengthUnknown;
                            responseState = StateStatus;
                            base.SetUsePlatformClient(false);
                            return;
                        }
                    }
                    catch (CodedException ex)
                    {
                        y(ex);
                    }
                    int statusCode = int.Parse(ParseStatusCode(statusLine).Trim());
                    authChallenged = statusCode == 401 || statusCode == 407;
                    // No body follows Content-Length: 0, 204, 304 or 101, so the response is done
                    // and line mode is restored for the next response.
                    if (lengthMode == LengthKnown && remainingLength == 0 ||
                            statusCode == 204 || statusCode == 304 || statusCode == 101)
                    {
                        responseState = StateDone;
						SetReadMode(true, 0);
						return;
                    }
                    responseState = StateBody;
                    // During a redirect, bodyMode stays as ResetTransfer left it and the body is
                    // discarded.
                    if (redirectLocation.Length == 0)
                    {
                        bool toFile = HasPendingData();
                        // Only 200, 201 and 206 go to the file unless a range was requested, so an
                        // error page does not overwrite the target file.
                        if (statusCode != 200 && statusCode != 201 && statusCode != 206 && range.Length == 0)
                        {
                            toFile = false; // no range request specified
                        }

                        if (toFile)
                        {
                            bodyMode = BodyFile;
                            if (base.targetFilePath.Length != 0)
                            {
                                try
                                {
                                    OpenTargetFile(this.GetAppendOffset());
                                }
                                catch (CodedException ex)
                                {
                                    SetLastError(ex);
                                    y(ex);
                                }
                            }
                        }
                        else
                        {
                            // store response in buffer
                            bodyMode = BodyMemory;
                        }
                        OnProgressStep(1);
                    }
                    // A chunked body stays in line mode to read the first chunk size line.
                    if (lengthMode == LengthChunked)
                    {
                        return;
                    }
                    // A known length smaller than the block size from GetProtocolId() is read
                    // exactly: 500 bytes remaining with a 4096-byte block reads 500.
                    if (lengthMode == LengthKnown && remainingLength < this.GetProtocolId())
                    {
                        SetReadMode(false, remainingLength);
                        return;
                    }
                    SetReadMode(false, this.GetProtocolId());
                    return;
                case StateBody:
                    // In chunked mode a line is a chunk size line. The blank line after each
                    // chunk's data arrives with length 0 and is skipped.
                    if (lengthMode == LengthChunked & isLine)
                    {
                        if (length > 0)
                        {
                            try
                            {
                                // Ignore chunk extensions
                                string chunkHeader = StringUtil2.ToLatin1String(data, 0, length).Trim();
                                if (logLevel >= 3)
                                {
                                    LogVerbose(chunkHeader, ResponseBody);
                                }
                                // Chunk extensions are dropped: "1a;name=v" becomes "1a", which
                                // parses to 26.
                                int extension = chunkHeader.IndexOf(";");
                                if (extension > 0)
                                {
                                    chunkHeader = StringUtil2.Substring(chunkHeader, 0, extension);
                                }
                                remainingLength = ParseLength(chunkHeader, 16);
                                // A zero size starts the trailer section; any other size switches
                                // to reading exactly that many bytes of data.
                                if (remainingLength == 0)
                                {
                                    lengthMode = LengthChunkFooter;
                                }
                                else
                                {
                                    lengthMode = LengthChunkData;
                                    SetReadMode(false, remainingLength);
                                }
                            }
                            catch (CodedException ex)
                            {
                                try
                                {
                                    // A bad chunk size drops the connection and records the error.
                                    this.ChangeConnection(false, false);
                                }
                                catch (CodedException)
                                {
                                } 
                                SetLastError(ex);
                            }
                        }
                    }
                    else if (lengthMode == LengthChunkFooter)
                    {
                        if (length > 0)
                        {
                            // Trailer lines are added to the response headers unless a redirect is
                            // pending; the blank line ends the response.
                            responseHeaderBytes.AssignOrAppendRange(data, 0, length).Append(AuthenticatorSettings.CrLf);
                            string footerLine = StringUtil2.ToLatin1String(data, 0, length);
                            string footerName = HeaderParser.ExtractName(footerLine);
                            string footerValue = HeaderParser.ExtractValue(footerLine);
                            LogVerbose("Header: " + footerLine, ResponseHeaders);
                            if (redirectLocation.Length == 0)
                            {
                                AddResponseHeader(footerName, footerValue);
                                return;
                            }
                        }
                        else
                        {
                            responseState = StateDone;
                            return;
                        }
                    }
                    else
                    {
                        if (redirectLocation.Length == 0)
                        {
                            int count = length;
                            if (lengthMode == LengthChunkData || lengthMode == LengthKnown)
                            {
                                // For known lengths and chunk data, remainingLength drops by the
                                // bytes that belong to the body.
                                count = (int)Math.Min(count, remainingLength);
                                remainingLength -= count;
                            }
                            // The raw count is kept so transferredBytes counts received bytes even
                            // when decompression changes the size.
                            int consumed = count;
                            // decompress incoming buffer from gzip/deflate into the decoded buffer
                            if (inflater != null)
                            {
                                // A negative result means the gzip header is still incomplete; the
                                // bytes are kept for the next block and nothing is emitted yet.
                                if (Decompress(data, length) < 0)
                                {
                                    this.ContinueReading();
                                    return;
                                }
                                // From here on, data and length describe the decompressed output.
                                data = decodedBuffer.GetBuffer();
                                length = decodedBuffer.GetLength();
                                // The decoded buffer may be larger than its content. Unless the
                                // length is passed separately through ReduceMemoryAllocation, the bytes are copied to
                                // an array of exactly that length.
                                if (!ReduceMemoryAllocation && data.Length != length)
                                {
                                    data = decodedBuffer.ToArray();
                                }
                            }
                            transferredBytes += consumed;
                            if (logLevel >= 3)
                            {
                                LogVerbose(StringUtil2.ToLatin1String(data, length), ResponseBody);
                            }
                            if (bodyMode == BodyMemory)
                            {
                                count = length;
                                if (transferLimit > 0)
                                {
                                    // Memory buffering stops at transferLimit, but OnChunk still
                                    // receives the whole block.
                                    count = Math.Min(count, (int)(transferLimit - responseBody.GetLength()));
                                }
                                if (count > 0)
                                {
                                    responseBody.AssignOrAppendRange(data, 0, count);
                                }
                                if (ReduceMemoryAllocation)
                                {
                                    lastChunkLength = length;
                                }
                                // OnChunk is withheld for a 401 or 407 body, since that body
                                // belongs to a challenge that will be retried.
                                if (!authChallenged)
                                {
                                    this.OnChunk(1, transferredBytes, data);
                                }
                            }
                            else if (bodyMode == BodyFile)
                            {
                                try
                                {
                                    WriteData(data, 0, length, AuthenticatorSettings.EmptyBytes);
                                    if (!authChallenged)
                                    {
                                        // do not fire data-in when challenged for authentication
                                        this.OnChunk(1, transferredBytes, AuthenticatorSettings.EmptyBytes);
                                    }
                                }
                                catch (CodedException ex)
                                {
                                    // A write failure stops all further writes for this response
                                    // and records the error.
                                    bodyMode = BodyNone; // stop writing
                                    SetLastError(ex);
                                    y(ex);
                                }
                            }
                        }
                        else
                        {
                            // While redirecting, the body is only counted, never kept or reported.
                            if (lengthMode == LengthChunkData || lengthMode == LengthKnown)
                            {
                                remainingLength -= (int)Math.Min(length, remainingLength);
                            }
                            transferredBytes += length;
                            if (logLevel >= 3)
                            {
                                LogVerbose(StringUtil2.ToLatin1String(data, length), ResponseBody);
                            }
                        }
                        // ContinueReading decides whether the body is finished and how many bytes
                        // to read next.
                        this.ContinueReading();
                    }
                    break;
            }
        }

		private int Decompress(byte[] data, int length)
		{
            // Returns -1 while the gzip header is incomplete, the decoded length once inflating,
            // and 0 when no decompression is active.
            if (inflater != null) {
				if (compressionFormat == CompressionCodec.Gzip && !this.gzipHeaderParsed ) {
					// Push data through GZIP header
                    gzipHeaderBuffer.AppendRange(data, 0, length);
                    // The header is re-parsed from the start of the accumulated bytes on every
                    // call until it is complete.
                    int pos = 0;
                    byte[] header = gzipHeaderBuffer.ToArray();
					// Verify ID1, ID2, and CM
					if (pos + 3 > header.Length) return -1;
					if (header[pos++] != 0x1F || header[pos++] != 0x8B || header[pos++] != 0x8) {
						throw new CodedException(102, "The GZIP header is invalid.");
                    }
					// Fixed header is 10 bytes
					if (pos + 7 > header.Length) return -1;
                    // The flags byte follows the three identification bytes. With a ten-byte
                    // header and flags 0, pos reaches 10 after skipping MTIME, XFL and OS, and
                    // everything from index 10 goes to the inflater.
                    int flags = header[pos++];
					// Verify the header does not specify any reserved fields
					if ((flags & 0xE0) != 0) {
						throw new CodedException(102, "The GZIP header is invalid.");
                    }
					// Skip over MTIME, XFL, and OS fields
					pos += 4;
					pos++;
					pos++;
					if ((flags & 4) != 0) { // extra field set
						if (pos + 2 > header.Length) return -1;
                        int lowByte = header[pos++] & 0xFF;
                        int highByte = header[pos++] & 0xFF;
						// Determine length, and skip over the extra field
                        int extraLength = lowByte + (highByte << 8);
						// The extra field length is little-endian: bytes 0x05 and 0x00 give 5
						// bytes to skip.
						if (pos + extraLength > header.Length) return -1;
						for (int index = 0; index < extraLength; index++) {
							pos++;
						}
					}
					if ((flags & 8) != 0) { // original file name set
						// Skip original filename - ends in \0
						while (pos < header.Length && header[pos++] != 0) {
						}
						// At least one byte must follow the terminator before parsing continues;
						// with the name "a.txt" and its zero byte, pos moves on by 6.
						if (pos >= header.Length) return -1;
					}
					if ((flags & 16) != 0) { // comment set
						// Skip comment - ends in \0
						while (pos < header.Length && header[pos++] != 0) {
						}
						if (pos >= header.Length) return -1;
					}
					if ((flags & 2) != 0) { // header CRC set
						if (pos + 2 > header.Length) return -1;
						pos++;
						pos++;
					}
					// Header parsing complete, decompress the rest
					this.gzipHeaderParsed = true;
                    // Only the bytes after the header go to the inflater, and the header buffer is
                    // emptied for the next response.
                    data = StringUtil2.CopyRange(header, pos, header.Length - pos);
                    length = data.Length;
                    gzipHeaderBuffer.Reset();
				}
                inflater.AppendInput(data, 0, length);
                int produced = 0;
                // The output buffer is cleared first, so each call returns only the output of the
                // bytes passed to it.
                decodedBuffer.Clear();
				do {
                    // The loop repeats while inflater.GetWindowBytes() is positive, draining the
                    // inflater into decodedBuffer in 64 KiB steps.
                    produced = inflater.Inflate(decodeBuffer, 0, decodeBuffer.Length);
                    decodedBuffer.AppendRange(decodeBuffer, 0, produced);
				} while (inflater.GetWindowBytes() > 0);
                return decodedBuffer.GetLength();
			}
			return 0;
		}

        /// <summary>
        ///   Handles HTTP/2 stream events: 0 header, 1 headers complete, 2 content, 3 done.
        /// </summary>
        public void HandleStreamEvent(int eventType, object eventData)
        {
            // Event 0 carries one header as a name/value list; it is stored as a UTF-8
            // "name:value" line and processed like an HTTP/1 header.
            if (eventType == 0)
            { // headers
                string name = (string)((ObjectList)eventData).Get(0);
                string value = (string)((ObjectList)eventData).Get(1);
                byte[] headerBytes = StringUtil2.GetUtf8Bytes(name + ":" + value);
                responseHeaderBytes.AppendOrAssign(headerBytes).Append(AuthenticatorSettings.CrLf);
                if (logLevel >= 3) {
                    LogVerbose((StringUtil2.DecodeUtf8(headerBytes)), ResponseHeaders);
                }
                HandleResponseHeader(name, value);
            }
            else if (eventType == 1)
            {
                LogDetail("Response: " + statusLine, LogInfoLevel);
                // Event 1 means the header block is complete, and it applies the same no-body
                // statuses and file-or-memory choice as the HTTP/1 path.
                int statusCode = int.Parse(ParseStatusCode(statusLine).Trim());
                authChallenged = statusCode == 401 || statusCode == 407;
                if (lengthMode == LengthKnown && remainingLength == 0 ||
                    statusCode == 204 || statusCode == 304 || statusCode == 101)
                {
                    responseState = StateDone;
                }
                if (redirectLocation.Length == 0)
                {
                    bool toFile = HasPendingData();
                    // Here only 200 and 206 go to the file unless a range was requested.
                    switch (statusCode)
                    {
                        case 200:
                            break;
                        case 206:
                            break;
                        default:
                            if (range.Length == 0)
                            {
                                toFile = false;
                            }
                            break;
                    }

                    if (toFile)
                    {
                        bodyMode = BodyFile;
                        if (base.targetFilePath.Length != 0)
                        {
                            try
                            {
                                OpenTargetFile(this.GetAppendOffset());
                            }
                            catch (CodedException ex)
                            {
                                SetLastError(ex);
                                y(ex);
                            }
                        }
                    }
                    else
                    {
                        bodyMode = BodyMemory;
                    }
                    OnProgressStep(1);
                    return;
                }
            }
            else if (eventType == 2) // Content
            {
                byte[] content = (byte[])(eventData);
                if (redirectLocation.Length == 0)
                {
                    // received counts the bytes as they arrived, before decompression, and is what
                    // transferredBytes accumulates.
                    int received = content.Length;
                    int length = content.Length;
                    if (inflater != null)
                    {
                        Decompress(content, content.Length);
                        content = decodedBuffer.GetBuffer();
                        length = decodedBuffer.GetLength();
                    }
                    if (logLevel >= 3)
                    {
                        LogVerbose(StringUtil2.ToLatin1String(content, length), ResponseBody);
                    }
                    transferredBytes += received;
                    if (bodyMode == BodyMemory)
                    {
                        int count = length;
                        // Memory buffering stops at transferLimit while OnChunk still gets the
                        // block, except for 401 and 407 bodies.
                        if (transferLimit > 0)
                        {
                            count = Math.Min(count, (int)(transferLimit - responseBody.GetLength()));
                        }
                        if (count > 0)
                        {
                            responseBody.AssignOrAppendRange(content, 0, count);
                        }
                        if (ReduceMemoryAllocation)
                        {
                            lastChunkLength = length;
                        }
                        if (!authChallenged)
                        {
                            this.OnChunk(1, transferredBytes, content);
                        }
                    }
                    else if (bodyMode == BodyFile)
                    {
                        try
                        {
                            WriteData(content, 0, length, AuthenticatorSettings.EmptyBytes);
                            if (!authChallenged)
                            {
                                // do not fire data-in when challenged for authentication
                                this.OnChunk(1, transferredBytes, AuthenticatorSettings.EmptyBytes);
                            }
                        }
                        catch (CodedException ex)
                        {
                            bodyMode = BodyNone; // stop writing
                            SetLastError(ex);
                            y(ex);
                        }
                    }
                }
                else
                {
                    // While a redirect is pending, content is only counted.
                    transferredBytes += content.Length;
                    return;
                }
            }
            else if (eventType == 3) // DONE
            {
                // Event 3 ends the stream, which releases the wait loop in SendHttp2Request.
                responseState = StateStreamDone;
                LogDetail("Response Received", LogInfoLevel);
                LogInfo("Response:" + statusLine + ", " + GetResponseBody().Length + " Bytes Transferred");
            }
        }

        /// <summary>
        ///   Decides how much data to read next for the current body.
        /// </summary>
        private void ContinueReading()
        {
            // Runs after each body block; only known lengths and chunk data need a decision, while
            // other modes keep reading.
            switch (lengthMode)
            {
                case LengthKnown:
                    // At zero the known-length body is complete, and line mode is restored for a
                    // following response.
                    if (remainingLength == 0)
                    {
                        responseState = StateDone;
                        SetReadMode(true, 0);
                        return;
                    }
                    else if (remainingLength < GetProtocolId())
                    {
                        // Near the end, the read size shrinks to exactly what remains, so no bytes
                        // of a following response are consumed.
                        SetReadMode(false, remainingLength);
                    }
                    break;

                case LengthChunkData:
                    if (remainingLength == 0)
                    {
                        // A finished chunk returns to line mode to read the CRLF and the next size
                        // line.
                        lengthMode = LengthChunked; // ready for next chunk
                        SetReadMode(true, 0);
                        return;
                    }
                    else if (remainingLength < GetProtocolId())
                    {
                        SetReadMode(false, remainingLength);
                    }
                    break;
            }
        }

        protected internal void SetReadMode(bool lineMode, long count)
        {
            // The GetLastResponse value is saved and restored around the mode change, with
            // base.SetUsePlatformClient(false) held while line mode, terminator and read length
            // are set.
            bool lastResponse = GetLastResponse();
            base.SetUsePlatformClient(false);
            base.SetSingleLineMode(lineMode);
            SetLineTerminator(lineMode ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
            // In line mode the count is 0; otherwise it caps the next read, cast to int.
            connection.SetMaxReadLength((int)count);
            base.SetUsePlatformClient(lastResponse);
        }

        /// <summary>
        /// Default to just performing the connection state reset.
        /// </summary>
        protected internal virtual void OnReset()
        {
            // Subclasses can extend the reset; the default only calls ResetConnectionState.
            ResetConnectionState();
        }

        /// <summary>
        ///   <para>Returns the size of the existing target file when appending, otherwise 0.</para>
        /// </summary>
        private long GetAppendOffset()
        {
            FileHandle file;
            long offset;

            // Appending starts at the existing file size, 0 for a missing file; any failure to
            // read the size gives 0, and appending off gives 0.
            if (appendToFile)
            {
                try {
                    file = new FileHandle(base.targetFilePath);
                    offset = file.Exists() ? file.Length : 0;
                }
                catch (System.Exception) {
                    offset = 0;
                }
            }
            else
            {
                return 0;
            }
            return offset;
        }

        private void ResetConnectionState()
        {
            // preserveConnection keeps the server identity; everything else below is cleared
            // regardless.
            if (!preserveConnection)
            {
				port = initialPort;
				scheme = defaultScheme;
				host = "";
			}
            postData = AuthenticatorSettings.EmptyBytes;
            url = path = contentType = responseContentType = accept = fromAddress = ifModifiedSince = referer = pragma = extraHeaders = statusLine = sourceFilePath = base.targetFilePath = overrideMethod = redirectLocation = range = lastMethod = "";
            digest.Initialize();
            proxyDigest.Initialize();
            // NTLM and Negotiate start with authInProgress set so their first request does not ask
            // the server to close the connection.
            authInProgress = (state == AuthNtlm || state == AuthNegotiate);
            authChallengeToken = wwwAuthenticate = proxyAuthenticate = "";
            authAttempt = 0;
            // Proxy credentials and the computed proxy header are cleared along with the server
            // credentials.
            proxy.SetUserName("");
            proxy.SetPasswordValue("");
            proxy.authorizationHeader = "";
            user = password = authorization = "";
            cookies.Clear();
            requestHeaders.Clear();
            // HTTP/2 session state and any decompression state are reset too.
            http2.Reset();
            ResetDecompression();
        }

        private void ResetDecompression()
        {
            // Each response starts without an inflater; HandleResponseHeader creates one only when
            // Content-Encoding asks for it.
            inflater = null;
            compressionFormat = -1;
            decodedBuffer = null;
            decodeBuffer = AuthenticatorSettings.EmptyBytes;
            gzipHeaderParsed = false;
            gzipHeaderBuffer.Reset();
        }

        /// <summary>
        ///   <para>Returns the HTTP action currently in progress.</para>
        /// </summary>
        public int GetCurrentAction4()
        {
            // Returns currentAction; ActionNone means idle.
            return currentAction;
        }

        internal void ResetTransfer()
        {
            // Runs at the top of every ExecuteAction2 pass so counts, length mode, body mode and
            // the transfer log describe only the current attempt.
            BeginReceive();
            remainingLength = 0;
            transferredBytes = 0;
            lengthMode = LengthUnknown;
            bodyMode = BodyNone;
            if (transferLog != null)
            {
                transferLog.Reset();
            }
        }

        internal void ClearAction()
        {
            // Marks the client idle without the cleanup done by ExecuteAction2.
            currentAction = ActionNone;
        }

        /// <summary>
        ///   <para>Determines whether no HTTP action is currently underway.</para>
        /// </summary>
        public bool IsIdle()
        {
            // True exactly when currentAction is ActionNone, the same test ExecuteAction2 uses for
            // its busy check.
            return currentAction == ActionNone;
        }

        private bool TryRedirect(int attemptsLeft)
        {
            // Returns true when a redirect will be followed, making ExecuteAction2 run another
            // pass.
            if (redirectLocation.Length != 0)
            {
                bool follow = false;
                switch (followRedirects)
                {
                    case RedirectAlways:
                        follow = true;
                        break;
                    // For same-scheme redirects the location is parsed with the current URL parts
                    // as defaults, so a relative location keeps the current scheme and is
                    // followed.
                    case RedirectSameScheme:
                        string[] newScheme = new string[1] { scheme };
                        string[] newHost = new string[1] { host };
                        int[] newPort = new int[1] { port };
                        string[] newPath = new string[1] { path };
                        string[] newUser = new string[1] { user };
                        string[] newPassword = new string[1] { password };
                        this.ParseUrl(redirectLocation, newScheme, newHost, newPath, newUser, newPassword, newPort, true);
                        follow = StringUtil2.EqualsIgnoreCase(scheme, newScheme[0]);
                        break;
                    default:
                        follow = false;
                        break;
                }
                if (follow)
                {
                    if (attemptsLeft > 0)
                    {
                        // The listener may set the flag to false to cancel; without a listener it
                        // stays true.
                        bool[] proceed = new bool[1] { true };
                        NotifyRedirect(redirectLocation, proceed);
                        if (proceed[0])
                        {
                            // The 3xx error is cleared before the new URL is applied so the next
                            // pass starts clean.
                            SetLastError(null);
                            ApplyUrl(redirectLocation, true);
                            WaitForTimeout();
                        }
                        return proceed[0];
                    }
                    else
                    {
                        // With no redirects left, the 3xx error is replaced by
                        // ErrorTooManyRedirects and the loop stops.
                        SetLastError(null);
                        SetLastError(new CodedException(ErrorTooManyRedirects, "There were too many redirects."));
                        return false;
                    }
                }
            }
            else
            {
                string code = "";
                try {
                    code = ParseStatusCode(statusLine);
                }
                catch (Exception) {
                }
                // With redirects enabled, a 3xx other than 304 or 305 on GET, HEAD or POST without
                // a Location header is reported as a missing header instead of the bare status
                // error.
                if (followRedirects != RedirectNever)
                {
                    if (currentAction == ActionGet || currentAction == ActionHead || currentAction == ActionPost)
                    {
                        if (code.StartsWith("3"))
                        {
                            if (!code.Equals("304") && !code.Equals("305"))
                            {
                                SetLastError(null); // clear intermediate errors
                                SetLastError(new CodedException(ErrorHttpProtocol, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool PrepareAuthRetry(bool[] closeConnection)
        {
            // If an authentication error occurred, get ready to auto-retry using the newly received challenge.
            if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0)
            {
                // A server challenge takes precedence; the proxy challenge is used only when no
                // server challenge was accepted.
                bool retryProxy = wwwAuthenticate.Length == 0;
                string challenge = retryProxy ? proxyAuthenticate.ToLower() : wwwAuthenticate.ToLower();
                switch (retryProxy ? proxy.GetAuthScheme() : state)
                {
					case AuthDigest:
                        // Digest clears the error only on the first attempt, so a second 401 with
                        // a Digest challenge stops the retries.
                        if (challenge.StartsWith("digest") && authAttempt == 0)
                        {
                            SetLastError(null);
                        }
                        break;

                    case AuthNtlm:
                    case AuthNegotiate:
                        // Basic and the other schemes have no case here, so nothing is cleared for
                        // them.
                        if (challenge.StartsWith("ntlm") || challenge.StartsWith("negotiate"))
                        {
                            if (retryProxy)
                            {
                                // NTLM and Negotiate continue while no authorization was sent yet
                                // or the server returned a token for the next leg; a bare
                                // challenge after a full exchange ends the retries.
                                if (proxy.authorizationHeader.Length == 0 || authChallengeToken.Length != 0)
                                {
                                    SetLastError(null);
                                }
                                // For the proxy, the connection is closed before the retry when
                                // the proxy answered with Proxy-Connection: close.
                                CertificateEntry2 connectionHeader = HeaderParser.FindHeader(requestHeaders, "Proxy-Connection");
                                closeConnection[0] = (connectionHeader != null && StringUtil2.EqualsIgnoreCase(connectionHeader.GetValue(), "close"));
                            }
                            else
                            {
                                if (authorization.Length == 0 || authChallengeToken.Length != 0)
                                {
                                    SetLastError(null);
                                    closeConnection[0] = false;
                                }
                            }
                        }
                        break;
               }
            }
            return ((AuthenticatorSettings)this).o == null;
        }

        /// <summary>
        ///   <para>Performs the given HTTP action.</para>
        /// </summary>
        public void Perform(int action)
        {
            // authAttempt is reset in finally, so the next action starts counting from zero even
            // after an exception.
            try
            {
                ExecuteAction2(action);
            }
            finally
            {
                authAttempt = 0;
            }
        }

        /// <summary>
        ///   <para>Performs the given HTTP action, following redirects and authentication challenges.</para>
        /// </summary>
        public void ExecuteAction2(int action)
        {
            if (action == ActionNone)
            {
                // ActionNone performs no request and only closes the socket.
                CloseSocketOverride();
                return;
            }
            if (currentAction != ActionNone)
            {
                throw new CodedException(ErrorBusy, "Busy performing other action.");
            }
            LogDetail("URL: " + this.GetUrl(), LogInfoLevel);
            currentAction = action;
            // Each action gets a fresh redirect budget.
            int attemptsLeft = maxRedirects;
            bool closeAfter = false;
            try
            {
                bool connectionKept;
                bool[] closeConnection;
                bool retry;
                do
                {
                    // Per-pass state is cleared before each attempt, so a retry never sees
                    // headers, body or status from the previous response.
                    ResetTransfer();
                    requestHeaders.Clear();
                    ResetDecompression();

                    statusLine = "";
                    redirectLocation = "";
                    responseContentType = "";

                    responseState = StateStatus;
                    responseHeaderBytes.Reset();
                    responseBody.Reset();
                    bool authRetry;
                    try
                    {
                        if (currentAction != ActionReset)
                        {
                            // Authorization values are computed before every pass, using any
                            // challenge accepted on the previous pass; ActionReset skips this.
                            ComputeAuthorization(true);
                            ComputeProxyAuthorization();
                        }
                        // A pending challenge with no usable credentials is recorded as
                        // ErrorAuthRequired and no request is sent.
                        if (currentAction != ActionReset && wwwAuthenticate.Length > 0 && authorization.Length == 0)
                        {
                            string message = "Server requires authentication but valid authorization credentials could not be found.";
                            SetLastError(new CodedException(ErrorAuthRequired, message));
                        }
                        else if (currentAction != ActionReset && proxyAuthenticate.Length > 0 && proxy.authorizationHeader.Length == 0)
                        {
                            string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                            SetLastError(new CodedException(ErrorAuthRequired, message));
                        }
                        else
                        {
                            switch (currentAction)
                            {
                                case ActionGet:
                                    SendRequest("GET", false);
                                    break;
                                case ActionPost:
                                    SendRequest("POST", true);
                                    break;
                                case ActionPut:
                                    SendRequest("PUT", true);
                                    break;
                                case ActionHead:
                                    SendRequest("HEAD", false);
                                    break;
                                case ActionDelete:
                                    SendRequest("DELETE", false);
                                    break;
                                case ActionReset:
                                    // The reset returns from inside the loop; the finally block
                                    // below still restores the idle state.
                                    OnReset();
                                    return;
                            }
                        }
                    }
                    catch (CodedException ex)
                    {
                        // Exceptions from sending are recorded instead of thrown, so the redirect
                        // and retry logic below can inspect them.
                        SetLastError(new CodedException(ex));
                    }

                    // For Negotiate, a status listed in retryErrorCodes clears a Negotiate
                    // authorization and fakes an "NTLM" challenge, so ComputeAuthorization can
                    // fall back to NTLM on the next pass when allowNtlmFallback is set.
                    if (retryErrorCodes.Length > 0 &&
                            retryErrorCodes.Contains(ParseStatusCode(statusLine)) &&
                            allowHttpFallback && GetAuthScheme() == AuthNegotiate)
                    {
                        if (authorization.ToLower().StartsWith("negotiate"))
                        {
                            authorization = "";
                        }
                        wwwAuthenticate = "NTLM";
                    }

                    // The connection is kept only with keep-alive on and no "Connection: close" in
                    // the response headers.
                    connectionKept = keepAlive;
                    if (connectionKept)
                    {
                        CertificateEntry2 connectionHeader = HeaderParser.FindHeader(requestHeaders, "Connection");
                        connectionKept = !(connectionHeader != null && StringUtil2.EqualsIgnoreCase(connectionHeader.GetValue(), "close"));
                    }
                    closeConnection = new bool[1] { !connectionKept };
                    retry = false;
                    authRetry = false;
                    if (((AuthenticatorSettings)this).o != null)
                    {
                        switch (((AuthenticatorSettings)this).o.GetCode())
                        {
                            // For these recorded codes, a redirect is tried first; if none is
                            // followed, PrepareAuthRetry decides whether to retry with
                            // authentication.
                            case ErrorHttpProtocol:
                            case ErrorProxy:
                            case 32000:
                                // try to redirect
                                if (TryRedirect(attemptsLeft))
                                {
                                    attemptsLeft--;
                                    authAttempt = 0;
                                    retry = true;
                                    break;
                                }
                                if (!PrepareAuthRetry(closeConnection))
                                {
                                    break;
                                }
                                // if not redirecting - retry with the authentication information
                                authAttempt++;
                                // An authentication retry keeps the connection open even if
                                // keep-alive is off, since NTLM and Negotiate need the same
                                // connection across legs.
                                retry = true;
                                authRetry = true;
                                break;

                            case 201:
                                closeConnection[0] = true;
                                break;
                        }
                    }
                    // The connection is closed after the pass unless it is kept, an explicit close
                    // was requested, or an authentication retry follows.
                    closeAfter = !(connectionKept || closeConnection[0] || authRetry);
                    if (closeConnection[0])
                    {
                        ChangeConnection(false, false);
                        closeAfter = true;
                    }
                    if (closeAfter)
                    {
                        // Waits until both the connection and any firewall connection have closed,
                        // so the next pass opens a fresh one.
                        while (GetSourceAddress() || (firewall != null && firewall.IsConnected()))
                        {
                            WaitForTimeout();
                        }
                    }
                }
                while (retry); // keep trying while redirects or authentication retries are pending
            }
            finally
            {
                if (closeAfter)
                {
                    GetServiceType();
                }
                // Always returns to idle and clears redirect, challenge and decompression state,
                // whether the loop ended normally or by an exception.
                currentAction = ActionNone;
                FinishTimeout();
                redirectLocation = "";
                wwwAuthenticate = "";
                proxyAuthenticate = "";
                ResetDecompression();
                CloseStreams();
            }
            ((AuthenticatorSettings)this).y();
        }

        /// <summary>
        ///   <para>The URL specified on the most recent request.</para>
        ///   <para>This will be an empty string if no action has been performed.</para>
        /// </summary>
        public string GetUrl()
        {
            // Empty until a URL has been set.
            return url;
        }

        /// <summary>
        ///   <para>Sets the URL for the next request.</para>
        /// </summary>
        public void SetUrl(string location)
        {
            // Caller-set URLs use encodeUrl and never count as redirects.
            ApplyUrl(location, false);
        }

        private void ApplyUrl(string location, bool isRedirect)
        {
            int[] newPort = new int[1];
            string[] newScheme = new string[1] { "" };
            string[] newHost = new string[1] { "" };
            string[] newPath = new string[1] { "" };
            string[] newUser = new string[1] { "" }; // user - optional
            string[] newPassword = new string[1] { "" }; // pwd
            string previousHost = host;
            int previousPort = port;

            // An empty location resets the URL parts to defaults and clears the credentials.
            if (location.Length == 0)
            {
                // resets the URL and clears credentials
                url = "";
                scheme = defaultScheme;
                host = "";
                port = initialPort;
                path = "";
                user = "";
                password = "";
                return;
            }

            if (isRedirect)
            {
                // Redirecting to the same URL closes the connection and throws unless
                // allowIdenticalRedirect is set.
                if (!allowIdenticalRedirect && location.Equals(url))
                {
                    this.ChangeConnection(false, false);
                    string message = "Attempting to redirect to identical URL.  Aborting connection.";
                    throw new CodedException(ErrorHttpProtocol, message);
                }

                // Redirects start from the current parts so a relative location resolves against
                // them.
                newScheme[0] = scheme;
                newHost[0] = host;
                newPort[0] = port;
                newPath[0] = path;
            }
            else
            {
                string upper = location.ToUpper();
                if(upper.StartsWith(schemeHttp + ":")) {
                    // Port is auto set here so the user does not have to change the port when initially setting the URL.
                    initialPort = 80;
                }
                else if(upper.StartsWith(schemeHttps + ":")) {
                    initialPort = 443;
                }
                newPort[0] = initialPort;
                newScheme[0] = defaultScheme;
            }
            url = location;
            this.ParseUrl(location, newScheme, newHost, newPath, newUser, newPassword, newPort, isRedirect);
            path = newPath[0];
            // A change of scheme, host or port closes the connection, since it cannot be reused
            // for another server.
            if (!StringUtil2.EqualsIgnoreCase(scheme, newScheme[0]) || !StringUtil2.EqualsIgnoreCase(host, newHost[0]) || port != newPort[0])
			{
				// they're different - we cannot re-use the connection
                ChangeConnection(false, false);
            }
            if (newScheme[0].Length > 0)
            {
				scheme = newScheme[0];
			}
			if (newHost[0].Length > 0)
            {
				host = newHost[0];
			}
			if (newPort[0] != 0)
            {
				port = newPort[0];
			}
            digest.Initialize();
            proxyDigest.Initialize();
            scheme = newScheme[0];
            host = newHost[0];
            port = newPort[0];
            // Credentials are replaced on a redirect unless RedirectAlways stays on the same
            // server, or when the URL carries its own user information; otherwise values set
            // through SetUserName and SetPassword stay.
            bool sameServer = port == previousPort && StringUtil2.EqualsIgnoreCase(host, previousHost);
            if (isRedirect && (followRedirects != RedirectAlways || !sameServer) ||
                    (newUser[0].Length > 0 || newPassword[0].Length > 0)) // keep credentials set via SetUserName() and SetPassword()
            {
                user = newUser[0];
                password = newPassword[0];
            }
            // Only caller URLs prune cookies on a server change; redirects keep them.
            if (!isRedirect)
            {
                if (port != previousPort || !StringUtil2.EqualsIgnoreCase(host, previousHost))
                {
                    RemoveExpiredCookies();
                }
            }

            // Clear authentication when switching to a different host
            if (port != previousPort || !StringUtil2.EqualsIgnoreCase(host, previousHost)) {
                // Challenges and tokens from another server are dropped so they are not answered
                // on the new one.
                authChallengeToken = wwwAuthenticate = proxyAuthenticate = "";
            }

            // The Authorization value is refreshed for the new credentials and URL, without
            // logging.
            ComputeAuthorization(false);

            authAttempt = 0;
        }

        /// <summary>
        ///   Splits a URL into scheme, host, path (with query), user, password and port.
        ///   Relative redirect locations are resolved against the current path.
        /// </summary>
        private void ParseUrl(string location, string[] urlScheme, string[] urlHost, string[] urlPath, string[] urlUser, string[] urlPassword, int[] urlPort, bool isRedirect)
        {
            string query = "";
            string bracketHost = null;
            // A bracketed IPv6 host is removed first so its colons are not taken as the port
            // separator; the brackets are kept with the host.
            int index = location.IndexOf("[");
            if (index > -1)
            {
                string prefix = StringUtil2.Substring(location, 0, index).Trim();
                if (prefix.EndsWith("://") || prefix.Length == 0)
                {
                    int end = location.IndexOf("]", index);
                    bracketHost = StringUtil2.Substring(location, index, end + 1);
                    location = StringUtil2.Substring(location, 0, index) + StringUtil2.Substring(location, end + 1);
                }
            }
            // The query is split off at the first '?' and appended again after the path is
            // encoded.
            index = location.IndexOf("?");
            if (index > -1)
            {
                query = StringUtil2.Substring(location, index + 1);
                location = StringUtil2.Substring(location, 0, index);
            }
            index = location.IndexOf("://");
            if (index > -1)
            {
                // A known scheme sets its default port, 80 or 443, which an explicit port later
                // overrides; the path is reset because the URL is absolute.
                string parsedScheme = urlScheme[0] = StringUtil2.Substring(location, 0, index);
                if (StringUtil2.EqualsIgnoreCase(parsedScheme, schemeHttp))
                {
                    urlPort[0] = 80;
                }
                else if (StringUtil2.EqualsIgnoreCase(parsedScheme, schemeHttps))
                {
                    urlPort[0] = 443;
                }
                location = StringUtil2.Substring(location, index + 3);
                urlPath[0] = "";
            }
            // A relative redirect is resolved against the current path.
            if (index < 0 && isRedirect)
            {
                if (location[0] == '/')
                {
                    urlPath[0] = location;
                }
                else
                {
                    if (location[0] == '.' && location[1] == '/')
                    {
                        location = StringUtil2.Substring(location, 2);
                    }
                    // A relative location replaces the last path segment: "/a/b.html" with
                    // "c.html" gives "/a/c.html", and a path without '/' gives "/c.html".
                    int end = urlPath[0].Length;
                    while (end > 0 && urlPath[0][end - 1] != '/')
                    {
                        end--;
                    }
                    if (end == 0)
                    {
                        urlPath[0] = "/" + location;
                    }
                    else
                    {
                        urlPath[0] = urlPath[0].Substring(0, end) + location;
                    }
                }
            }
            else
            {
                // Everything from the first '/' after the authority is the path.
                index = location.IndexOf("/");
                if (index > -1)
                {
                    urlPath[0] = StringUtil2.Substring(location, index);
                    location = StringUtil2.Substring(location, 0, index);
                }
                index = location.IndexOf(":");
                // A ':' followed later by '@' belongs to the user information, so the next ':' is
                // the port separator: "u:p@h:8080" gives port 8080, host "h", user "u" and
                // password "p".
                if (index > -1 && location.IndexOf("@", index) > -1)
                {
                    index = location.IndexOf(":", index + 1);
                }
                if (index > -1)
                {
                    // int.Parse throws when the port text is not a number.
                    urlPort[0] = int.Parse(StringUtil2.Substring(location, index + 1).Trim());
                    location = StringUtil2.Substring(location, 0, index);
                }
                urlHost[0] = location;
                index = location.IndexOf("@");
                if (index > -1)
                {
                    urlHost[0] = StringUtil2.Substring(location, index + 1);
                    location = StringUtil2.Substring(location, 0, index);
                    index = location.IndexOf(":");
                    if (index > -1)
                    {
                        urlPassword[0] = StringUtil2.Substring(location, index + 1);
                        location = StringUtil2.Substring(location, 0, index);
                    }
                    urlUser[0] = location;
                }
            }
            if (bracketHost != null)
            {
                urlHost[0] = bracketHost;
                // A bracketed host turns on IPv6 for the connection.
                SetUseIPv6(true);
            }
            bool encode = isRedirect ? encodeRedirectLocation : encodeUrl;
            // An empty path becomes "/".
            if (urlPath[0].Length == 0)
            {
                urlPath[0] = "/";
            }
            if (encode)
            {
                if (urlPath[0].Length > 0)
                {
                    // The path keeps '/' unencoded; the query is encoded only when
                    // encodeQueryString is set, and keeps '='.
                    urlPath[0] = EncodeUrlPart(urlPath[0], false);
                }
                if (query.Length > 0 && encodeQueryString)
                {
                    query = EncodeUrlPart(query, true);
                }
            }
            if (query.Length > 0)
            {
                urlPath[0] = urlPath[0] + "?" + query;
            }
        }

        protected internal string EncodeUrlPart(string value, bool isQuery)
        {
            // '/' stays plain in paths and '=' in queries; the '&' setting from IsFinished applies
            // to both.
            urlEncoder.SetUrlSafe('/', !isQuery);
            urlEncoder.SetUrlSafe('=', isQuery);
            // The text is converted with GetCharset() before encoding.
            urlEncoder.SetPlain(StringUtil2.GetBytes(value, GetCharset()));
            urlEncoder.EncodePlain();
            return StringUtil2.ToLatin1String(urlEncoder.GetEncoded());
        }

        /// <summary>
        ///   <para>The scheme of the current URL.</para>
        /// </summary>
        public string GetScheme()
        {
            return scheme;
        }

        /// <summary>
        ///   <para>The scheme of the current URL.</para>
        /// </summary>
        public void SetScheme(string value)
        {
            // Stored through StringUtil2.Normalize; PrepareConnection rejects any scheme other
            // than schemeHttp or schemeHttps.
            scheme = StringUtil2.Normalize(value);
        }

        /// <summary>
        ///   <para>The host portion of the current URL.</para>
        /// </summary>
        public string GetHost()
        {
            return host;
        }

        /// <summary>
        ///   <para>The host portion of the current URL.</para>
        /// </summary>
        public void SetHost(string value)
        {
            string previous = host;
            host = value != null ? value : "";
            // Changing the host, ignoring case, prunes cookies the same way ApplyUrl does.
            if (!StringUtil2.EqualsIgnoreCase(previous, host))
            {
                RemoveExpiredCookies();
            }
        }

        /// <summary>
        ///   <para>The remote port, which defaults to the port specified in the URL.</para>
        /// </summary>
        public int GetPort4()
        {
            return port;
        }

        public void SetPort(int value)
        {
            // Changing the port prunes cookies too; setting the same port keeps them.
            if (port != value)
            {
                port = value;
                RemoveExpiredCookies();
            }
        }

        /// <summary>
        ///   <para>The path portion of the current URL.</para>
        /// </summary>
        public string GetPath()
        {
            return path;
        }

        /// <summary>
        ///   <para>The path portion of the current URL.</para>
        /// </summary>
        public void SetPath(string value)
        {
            path = StringUtil2.Normalize(value);
        }

        /// <summary>
        ///   <para>The proxy settings.</para>
        /// </summary>
        public ProxySettings GetProxy()
        {
            return proxy;
        }

        /// <summary>
        ///   <para>The proxy settings.</para>
        /// </summary>
        public void SetProxy(ProxySettings value)
        {
            // Replaces the whole proxy settings object that PrepareConnection and the header
            // builders read.
            proxy = value;
        }

        /// <summary>
        ///   <para>The data sent in the body of a POST or PUT.</para>
        /// </summary>
        public byte[] GetPostData()
        {
            return postData;
        }

        public void SetPostData(byte[] value)
        {
            // Stored through StringUtil2.CloneBytes.
            postData = StringUtil2.CloneBytes(value);
        }

        public void SetPostDataRange(byte[] value, int offset, int count)
        {
            // Keeps count bytes starting at offset through StringUtil2.CopyRange.
            postData = StringUtil2.CopyRange(value, offset, count);
        }

        /// <summary>
        ///   <para>The content type sent with the request body.</para>
        /// </summary>
        public string GetContentType()
        {
            return contentType;
        }

        /// <summary>
        ///   <para>The content type sent with the request body.</para>
        /// </summary>
        public void SetContentType(string value)
        {
            contentType = value != null ? value : "";
        }

        /// <summary>
        ///   <para>The content type of the last HTTP response.</para>
        /// </summary>
        public string GetResponseContentType()
        {
            return responseContentType;
        }

        /// <summary>
        ///   <para>Whether capture of the transferred request is enabled.</para>
        /// </summary>
        public bool HasTransferLog()
        {
            // True while transfer capture is enabled.
            return transferLog != null;
        }

        /// <summary>
        ///   <para>Enables capture of the transferred request.</para>
        /// </summary>
        public void EnableTransferLog(bool enable)
        {
            // Enabling creates a new buffer, so an earlier capture is discarded.
            if (enable)
            {
                transferLog = new ByteBuffer4();
            }
            else
            {
                transferLog = null;
            }
        }

        public string GetTransferredRequest()
        {
            if (transferLog == null)
            {
                return "";
            }
            // Captured bytes are returned as Latin-1 text.
            return StringUtil2.ToLatin1String(transferLog.ToArray());
        }

        /// <summary>
        ///   <para>Whether compressed content is requested from the server.</para>
        /// </summary>
        public bool GetAllowCompression()
        {
            return allowCompression;
        }

        /// <summary>
        ///   <para>Whether compressed content is requested from the server.</para>
        /// </summary>
        public void SetAllowCompression(bool value)
        {
            // Also controls Content-Encoding handling and automatic decompression on the platform
            // path.
            allowCompression = value;
        }

        public bool GetUseChunked()
        {
            return useChunked;
        }

        public void SetUseChunked(bool value)
        {
            // Takes effect on the next request built.
            useChunked = value;
        }

        public string GetAuthorizationHeader()
        {
            // compute the authorization from the current credentials
            ComputeAuthorization(false);
            // Recomputed from the current credentials without logging, so the returned value
            // matches what the next request would send.
            return authorization;
        }

        private string MaskPassword(string value)
        {
            // Every character becomes 'x': "secret" is logged as "xxxxxx".
            ByteBuffer2 masked = new ByteBuffer2();
            masked.AppendRepeated(value.Length, 'x');
            return masked.GetText();
        }

        private void ComputeProxyAuthorization()
        {
            // Authenticate to the proxy.
            string schemeName = "";
            // Each case clears the proxy header first, so a scheme that cannot build one sends
            // none.
            switch (proxy.GetAuthScheme())
            {
                case ProxyAuthBasic:
                    proxy.authorizationHeader = "";
                    // Basic is sent preemptively whenever a proxy user or password is set.
                    if (proxy.GetUserName().Length != 0 || proxy.GetPassword().Length != 0)
                    {
                        schemeName = proxy.GetAuthSchemeName();
                        LogDetail("Proxy AuthScheme: " + schemeName, LogInfoLevel);
                        proxy.authorizationHeader = "Basic " + StringUtil2.Encode(1, proxy.GetUserName() + ":" + proxy.GetPassword());
                    }

                    break;

                case ProxyAuthDigest:
                    proxy.authorizationHeader = "";
                    if (proxy.GetUserName().Length != 0 || proxy.GetPassword().Length != 0)
                    {
                        // Digest needs a proxy challenge before a header can be built.
                        if (proxyAuthenticate.Length > 0)
                        {
                            schemeName = proxy.GetAuthSchemeName();
                            LogDetail("Proxy AuthScheme: " + schemeName, LogInfoLevel);
                            proxyDigest.SetCredentials(proxy.GetUserName(), proxy.GetPassword());
                            proxyDigest.SetRequest(lastMethod, GetPath(), GetPostData());
                            proxy.authorizationHeader = proxyDigest.BuildAuthorizationHeader();
                        }
                    }
                    break;

                case ProxyAuthNtlm:
                    proxy.authorizationHeader = "";
                    // && binds tighter than ||: NTLM builds a header before any challenge only
                    // when proxyAuthenticateAfterHeader is off and no token is held, and always
                    // once a proxy challenge is present.
                    if (!proxyAuthenticateAfterHeader && authChallengeToken.Length == 0 || proxyAuthenticate.Length != 0)
                    {
                        schemeName = proxy.GetAuthSchemeName();
                        LogDetail("Proxy AuthScheme: " + schemeName, LogInfoLevel);
                        proxy.authorizationHeader = authPackage + " " + this.NotifyGroupEntry(authPackage, proxy.GetUserName(), proxy.GetPassword(), host, authChallengeToken);
                        LogDetail(GetText(), ProxyRequest);
                    }
                    break;

				case AuthNegotiate:
					proxy.authorizationHeader = "";
					if (!proxyAuthenticateAfterHeader || proxyAuthenticate.Length != 0)
					{
						schemeName = proxy.GetAuthSchemeName();
						LogDetail("Proxy AuthScheme: " + schemeName, LogInfoLevel);
						// The Kerberos service name comes from the proxy settings, or defaults to
						// "HTTP/" plus the target host.
						string spn = proxy.GetProxyServerUri();
						if (StringUtil2.IsNullOrEmpty(spn)) {
							spn = "HTTP/" + host;
						}
						proxy.authorizationHeader = "Negotiate " + this.NotifyGroupEntry("Negotiate", proxy.GetUserName(), proxy.GetPassword(), spn, authChallengeToken);
						LogDetail(GetText(), ProxyRequest);
					}
					break;
            }
            // The proxy header and password appear in the log only masked.
            if (!StringUtil2.IsNullOrEmpty(schemeName))
            {
                LogDetail("Proxy Authorization: " + MaskPassword(proxy.authorizationHeader), LogInfoLevel);
                string message = "Authenticating to Proxy: Server '" + proxy.GetHost() +
                        "' on port " + proxy.GetPort() + " with AuthScheme " + schemeName + ". User:'" +
                        proxy.GetUserName() + "', Password:'" + MaskPassword(proxy.GetPassword()) + "'";
                LogDetail(message, LogInfoLevel);
            }
        }

        private void ComputeAuthorization(bool log)
        {
            spnegoNtlm = false;
			// Works on a local copy of state so an NTLM fallback does not change the configured
			// scheme.
			int authScheme = state;

            // Fall back to NTLM when the server only offers it
            if (allowNtlmFallback && authScheme == AuthNegotiate && wwwAuthenticate.ToLower().IndexOf("ntlm") > -1) {
                // Negotiate switches to NTLM for this computation when fallback is allowed and the
                // accepted challenge mentions NTLM.
                authScheme = AuthNtlm;
            }
            switch (authScheme)
            {
                case AuthBasic:
                    authorization = "";
                    // Basic is built preemptively whenever a user or password is set.
                    if (user.Length != 0 || password.Length != 0)
                    {
                        if (log)
                        {
                            LogDetail("AuthScheme: Basic", LogInfoLevel);
                        }
                        authorization = "Basic " + StringUtil2.Encode(1, user + ":" + password);
                    }
                    break;

                case AuthDigest:
                    authorization = "";
                    if (user.Length != 0 || password.Length != 0)
                    {
                        // Digest needs a challenge; before one arrives, no Authorization header is
                        // sent.
                        if (wwwAuthenticate.Length > 0)
                        {
                            if (log)
                            {
                                LogDetail("AuthScheme: Digest", LogInfoLevel);
                            }
                            digest.SetCredentials(user, password);
                            digest.SetRequest(lastMethod, GetPath(), GetPostData());
                            authorization = digest.BuildAuthorizationHeader();
                        }
                    }
                    break;

                case AuthNtlm:
                    authorization = "";
                    // NTLM builds its first token before any challenge only when
                    // authenticateAfterHeader is off and no token is held. For example, a 401 with
                    // "NTLM" then yields the first message, and "NTLM <token>" yields the final
                    // response.
                    if (!authenticateAfterHeader && authChallengeToken.Length == 0 || wwwAuthenticate.Length > 0)
                    {
                        if (log)
                        {
                            LogDetail("AuthScheme: NTLM", LogInfoLevel);
                        }
						authorization = authPackage + " " + this.NotifyGroupEntry(authPackage, user, password, host, authChallengeToken);
                        if (log)
                        {
						    LogDetail(GetText(), LogInfoLevel);
                        }
                    }
                    break;

                case AuthNegotiate:
                    authorization = "";

                    // Negotiate builds a token before a challenge only when
                    // authenticateAfterHeader is off.
                    if (!authenticateAfterHeader || wwwAuthenticate.Length > 0)
                    {
                        if (log)
                        {
                            LogDetail("AuthScheme: Negotiate", LogInfoLevel);
                        }
                        // The service name comes from GetKerberosSpn(), or defaults to "HTTP/"
                        // plus the host.
                        string spn = GetKerberosSpn();
                        if (spn == null || spn.Length == 0)
                        {
                            spn = "HTTP/" + host;
                        }
                        if (useInternalKerberos || !StringUtil2.IsNullOrEmpty(kerberos.k()))
                        {
                            if (StringUtil2.IsNullOrEmpty(kerberos.k()))
                            {
                                kerberos.r(password);
                            }
                            kerberos.A(spn);
                            kerberos.L(user);
                            // The KDC is the configured kerberosKdc when set, otherwise the target
                            // host.
                            if (!StringUtil2.IsNullOrEmpty(kerberosKdc))
                            {
                                kerberos.g(kerberosKdc);
                            }
                            else
                            {
                                kerberos.g(host);
                            }
                            kerberos.v(true);
                            kerberos.E();
                            authorization = StringUtil2.ToLatin1String(kerberos.g());
                        }
                        else
                        {
						    // Without the internal Kerberos path, NotifyGroupEntry builds the
						    // Negotiate token.
						    authorization = this.NotifyGroupEntry("Negotiate", user, password, spn, authChallengeToken);
                            if (log)
                            {
						        LogDetail(GetText(), LogInfoLevel);
                            }
                        }

                        // A token carrying the NTLM identifier sets spnegoNtlm, which lets
                        // ShouldSendPostData send the body at once; the value then gets its
                        // "Negotiate " prefix.
                        spnegoNtlm = NtlmAuthenticator.IsNtlmOid(authorization);
                        authorization = "Negotiate " + authorization;
                    }
                    break;
            }
            if (log)
            {
                LogDetail("Authorization: " + MaskPassword(authorization), LogInfoLevel);
            }
        }

        public string GetUserName()
        {
            return user;
        }

        /// <summary>
        ///   <para>Specifies the user name used to respond to an authorization challenge.</para>
        /// </summary>
        public void SetUserName(string value)
        {
            // Stored through StringUtil2.Normalize; ComputeAuthorization uses it on the next pass.
            user = StringUtil2.Normalize(value);
        }

        public string GetPassword()
        {
            return password;
        }

        /// <summary>
        ///   <para>Specifies the password used to respond to an authorization challenge.</para>
        /// </summary>
        public void SetPassword(string value)
        {
            password = StringUtil2.Normalize(value);
        }

        /// <summary>
        ///   <para>Specifies the authorization string to use in the request.</para>
        /// </summary>
        public void SetAuthorizationHeader(string value)
        {
            // Setting an explicit header switches state to AuthCustom, unless it is already custom
            // or proprietary, so ComputeAuthorization does not overwrite the value.
            authorization = StringUtil2.Normalize(value);
            if (state != AuthCustom && state != AuthProprietary)
            {
                state = AuthCustom;
            }
        }

        public int GetAuthScheme()
        {
            return state;
        }

        /// <summary>
        ///   <para>Specifies the type of authentication to perform when an authorization challenge is received.</para>
        /// </summary>
        public void SetAuthScheme(int value)
        {
            // Changing the scheme clears user, password and authorization, since they belonged to
            // the previous scheme; setting the same value keeps them.
            if (state != value)
            {
                state = value;
                user = password = authorization = "";
            }
            // authInProgress is recomputed even when the scheme is unchanged.
            authInProgress = (state == AuthNtlm || state == AuthNegotiate);
        }

        /// <summary>
        ///   <para>Specifies what content types the client understands.</para>
        /// </summary>
        public string GetAccept()
        {
            return accept;
        }

        /// <summary>
        ///   <para>Specifies what content types the client understands.</para>
        /// </summary>
        public void SetAccept(string value)
        {
            accept = value != null ? value : "";
        }

        /// <summary>
        ///   <para>Specifies the user of the client component.</para>
        /// </summary>
        public string GetFrom()
        {
            return fromAddress;
        }

        /// <summary>
        ///   <para>Specifies the user of the client component.</para>
        /// </summary>
        public void SetFrom(string value)
        {
            fromAddress = value != null ? value : "";
        }

        public string GetUserAgent()
        {
            return userAgent;
        }

        public void SetUserAgent(string value)
        {
            userAgent = value != null ? value : "";
        }

        /// <summary>
        ///   <para>Sends an "If-Modified-Since" header so that the object is only returned if it has been modified since the date.</para>
        /// </summary>
        public string GetIfModifiedSince()
        {
            return ifModifiedSince;
        }

        /// <summary>
        ///   <para>Sends an "If-Modified-Since" header so that the object is only returned if it has been modified since the date.</para>
        /// </summary>
        public void SetIfModifiedSince(string value)
        {
            ifModifiedSince = value != null ? value : "";
        }

        public string GetReferer()
        {
            return referer;
        }

        /// <summary>
        ///   <para>Specifies the Referer header.</para>
        /// </summary>
        public void SetReferer(string value)
        {
            referer = value != null ? value : "";
        }

        public string GetPragma()
        {
            return pragma;
        }

        /// <summary>
        ///   <para>Specifies the Pragma header.</para>
        /// </summary>
        public void SetPragma(string value)
        {
            pragma = value != null ? value : "";
        }

        public string GetExtraHeaders()
        {
            return extraHeaders;
        }

        /// <summary>
        ///   <para>Additional headers that should be sent along to the server.</para>
        /// </summary>
        public void SetExtraHeaders(string value)
        {
            // The value goes through TransferConnection.ExtractHeader before it is stored.
            extraHeaders = TransferConnection.ExtractHeader(value);
        }

        public string GetStatusLine()
        {
            return statusLine;
        }

        public bool GetUsePlatformClient()
        {
            return usePlatformClient;
        }

        /// <summary>
        ///   <para>True to use the platform's implementation of the HTTP Client.</para>
        /// </summary>
        public void SetUsePlatformClient(bool value)
        {
            usePlatformClient = value;
        }

        public string GetHttpVersion()
        {
            return httpVersion;
        }

        public void ValidateHttpVersion(string version)
        {
            // Anything other than exactly "1.0", "1.1" or "2.0", including null or empty, raises
            // code 202.
            if (StringUtil2.IsNullOrEmpty(version) || !Http10Version.Equals(version) && !Http11Version.Equals(version) && !Http20Version.Equals(version))
                throw new CodedException(202, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0).");
        }

        /// <summary>
        ///   <para>Specifies the HTTP version to use for requests.</para>
        /// </summary>
        public void SetHttpVersion(string version)
        {
            // The value is stored before validation; SendRequest validates it again before each
            // request.
            httpVersion = version != null ? version : "";
            ValidateHttpVersion(version);
            // Asking for 2.0 also sets the ALPN extension so the TLS handshake offers h2.
            if (httpVersion.Equals(Http20Version)) {
                // Force ALPN to attempt to negotiate h2.
                ((AuthenticatorSettings)this).L("ALPNExtension=h2");
            }
        }

        /// <summary>
        ///   <para>Specifies whether and how redirects are followed.</para>
        /// </summary>
        public int GetFollowRedirects()
        {
            return followRedirects;
        }

        /// <summary>
        ///   <para>Specifies whether and how redirects are followed.</para>
        /// </summary>
        public void SetFollowRedirects(int value)
        {
            followRedirects = value;
        }

        /// <summary>
        ///   <para>Specifies the maximum amount of response data kept in memory.</para>
        /// </summary>
        public long GetTransferLimit()
        {
            return transferLimit;
        }

        /// <summary>
        ///   <para>Specifies the maximum amount of response data kept in memory.</para>
        /// </summary>
        public void SetTransferLimit(long value)
        {
            // Negative limits become 0, which means unlimited.
            transferLimit = value >= 0 ? value : 0;
        }

        public ObjectList GetCookies()
        {
            return cookies;
        }

        public int GetCookieCount()
        {
            return cookies.Size();
        }

        /// <summary>
        ///   <para>Returns the cookie at the given index.</para>
        /// </summary>
        public HttpCookieEntry GetCookie(int index)
        {
            // A valid index holding null gets an empty cookie entry first, so the cast never
            // returns null for a valid index.
            EnsureCookie(index);
            return (HttpCookieEntry)cookies.Get(index);
        }

        internal void EnsureCookie(int index)
        {
            if (index < 0 || index >= cookies.Size())
            {
                throw new CodedException(ErrorInvalidCookieIndex, "Invalid cookie index.");
            }
            if (cookies.Get(index) == null)
            {
                cookies.Put(new HttpCookieEntry(), index);
            }
        }

        /// <summary>
        ///   <para>Adds a cookie that will be sent with future requests.</para>
        /// </summary>
        public void AddCookie(HttpCookieEntry cookie)
        {
            // Appends without the maxCookies limit or the duplicate check that StoreCookie
            // applies.
            cookies.Add(cookie);
        }

        public void RemoveCookie(int index)
        {
            cookies.RemoveAt(index);
        }

        public ObjectList GetRequestHeaderList()
        {
            // Holds the received response headers.
            return requestHeaders;
        }

        public int GetRequestHeaderCount()
        {
            return requestHeaders.Size();
        }

        public string GetOverrideMethod()
        {
            return overrideMethod;
        }

        /// <summary>
        ///   <para>Overrides the HTTP method used for the request.</para>
        /// </summary>
        public void SetOverrideMethod(string value)
        {
            overrideMethod = StringUtil2.Normalize(value);
        }

		public byte[] GetResponseBody()
		{
			// Returns the bytes buffered in memory; when the body went to a file, this holds only
			// what was buffered.
			return responseBody.ToArray();
		}

		public void AppendResponseBody(byte[] data)
		{
			// Passes data to responseBody.AssignAll.
			responseBody.AssignAll(data);
		}

		public string GetResponseHeaders()
		{
			// Raw header bytes returned as text by ToRawString.
			return responseHeaderBytes.ToRawString();
		}

		public int GetLogLevel()
		{
			return logLevel;
		}

		public void SetLogLevel(int value)
		{
			logLevel = value;
			// Level 2 and above also turn on Kerberos packet logging in the adapter; lower levels
			// turn it off.
			if (logLevel >= 2) {
				((AuthenticatorSettings)kerberos).L("LogKerberosPackets=true");
			}
			else {
				((AuthenticatorSettings)kerberos).L("LogKerberosPackets=false");
            }
        }

        protected internal void ClearResponseBody()
		{
			// Empties the memory buffer; the ResetTransferredData setting uses it.
			responseBody.Reset();
		}
						
        private byte[] ExtractSpnegoToken(byte[] response)
        {
            // grab the underlying token off of the ASN.1 NegTokenResp structure
            Asn1Writer token = new Asn1Writer(response);
            token.ParseRecursive();
            // The integer at the first child path must be 0, which the code treats as accepted;
            // any other value raises code 202.
            if (token.GetChild(0).GetChild(0).GetChild(0).ReadInteger() != 0) // Ensure that accepted has been selected (zero).
            {
                throw new CodedException(202,
                            "The target dosen't accept the preferred security mechanism.");
            }
            // The inner token is read from the third child of the response, parsed, and its third
            // child's buffer is returned.
            Asn1Writer inner = token.GetChild(0).GetChild(2).GetChild(0).ReadChild();
            inner.ParseRecursive();
            return inner.GetChild(2).GetBuffer();
        }
        private byte[] WrapSpnegoToken(byte[] mechToken)
        {
            // Builds an application 0 wrapper holding the SPNEGO identifier and a context 0
            // sequence whose mechanism list names only Kerberos. A context 2 field carries the
            // token, and each End call closes the most recently opened header.
            Asn1Writer token = new Asn1Writer();
            token.WriteIndefiniteHeader(96); // application 0
            token.WriteObjectId("1.3.6.1.5.5.2"); // SPNEGO OID
            token.WriteIndefiniteHeader(160); // context 0
            token.BeginIndefiniteSequence(); // sequence of
            token.WriteIndefiniteHeader(160); // context 0
            token.BeginIndefiniteSequence(); // sequence of
            token.WriteObjectId("1.2.840.113554.1.2.2"); // kerberos v5
            token.EndSequence();
            token.EndExplicit();
            token.WriteIndefiniteHeader(162); // context 2
            token.WriteOctetString(mechToken);
            token.EndExplicit();
            token.EndSequence();
            token.EndExplicit();
            token.EndExplicit();
            return token.GetEncodedBytes();
        }

        private string GetKerberosSecurityData()
        {
			XmlMarkupParser parser = new XmlMarkupParser(null, ((AuthenticatorSettings)this).a);
			parser.SetBuildDom(true);

			// Sets contentType and, through SetPostData, replaces postData for the request;
			// Perform inside this method throws ErrorBusy if an action is already running.
			contentType = " application/soap+xml; charset=utf-8";
            KerberosClient kerberosClient = new KerberosClient(null, new object());
			string spn = this.GetKerberosSpn();
            if (StringUtil2.IsNullOrEmpty(spn))
            {
                spn = "HTTP/" + host;
            }
            kerberosClient.A(spn);
			if (!StringUtil2.IsNullOrEmpty(kerberosKdc)) {
				kerberosClient.g(kerberosKdc);
			}
			else {
				kerberosClient.g(host);
            }
			kerberosClient.L(user);
			kerberosClient.r(password);
			// The 24-byte checksum holds 16 as a little-endian value in its first four bytes and
			// the flags in its last four: 2|4|8|16|32 gives 62, written at offset 20.
			byte[] checksum = new byte[24];
			StringUtil2.WriteLittleEndian(16, checksum, 0, 4);
			int delegFlag = 2;
			int mutualFlag = 4;
			int replayFlag = 8;
			int sequenceFlag = 16;
			int confFlag = 32;
			StringUtil2.WriteLittleEndian(delegFlag | mutualFlag | replayFlag | sequenceFlag | confFlag, checksum, 20, 4);
			((AuthenticatorSettings)kerberosClient).L("GSSChecksum=" + StringUtil2.BytesToHex(checksum));
			kerberosClient.E();
			// The Kerberos token is wrapped in SPNEGO, then encoded as Base64 text for the
			// BinaryExchange element.
			string token = StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(WrapSpnegoToken(kerberosClient.g()), false));
		
			// New message and context identifiers are generated for each exchange.
			string messageId = StringUtil2.NewGuid();
			string contextId = StringUtil2.NewGuid();

			string envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
					"  <s:Header>" +
					"    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
					"    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
					"    <a:ReplyTo>" +
					"      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
					"    </a:ReplyTo>" +
					"    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
					"  </s:Header>" +
					"  <s:Body>" +
					"    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
					"      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
					"      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
					"      <t:KeySize>256</t:KeySize>" +
					"      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\"" +
					" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" +
					token + "</t:BinaryExchange>" +
					"    </t:RequestSecurityToken>" +
					"  </s:Body>" +
					"</s:Envelope>";

			SetPostData(ArticleFormatter.GetBytes(envelope));
			// The envelope is posted to the current URL, and the reply body is parsed as XML.
			Perform(ActionPost);

			string responseText = ArticleFormatter.GetString(GetResponseBody());
            parser.AppendText(responseText);
            // Each ValidateXPath moves the parser to a node whose text or first attribute is read
            // next.
            parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
            byte[] exchange = StringUtil2.DecodeBase64(parser.GetCurrentNodeName());
            ((AuthenticatorSettings)kerberosClient).L("ParseAPRep=" + StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(ExtractSpnegoToken(exchange) ,false)));
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            // The result joins five values with ';': the reply of the DecryptIssuedKey setting,
            // the SecurityContextToken attribute, its Identifier, the Expires time and the
            // response attribute.
            string result = ((AuthenticatorSettings)kerberosClient).L("DecryptIssuedKey=" + parser.GetCurrentNodeName());
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
			result = result + ";" + ((XmlAttribute2)parser.GetAttributeList().Get(0)).GetRawValue();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
			result = result + ";" + parser.GetCurrentNodeName();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
			result = result + ";" + parser.GetCurrentNodeName();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
			return result + ";" + ((XmlAttribute2)parser.GetAttributeList().Get(0)).GetRawValue();
        }

		private string GetNtlmSecurityData()
        {
			// Runs an NTLM exchange in two POSTs: negotiate, then authenticate, with sealing
			// requested so the issued key can be unsealed.
			NtlmAuthenticator ntlm = new NtlmAuthenticator(false, false, false);
			ntlm.SetNtlm2Session(GetUseNtlmV2());
			ntlm.SetSealRequested(true);
			XmlMarkupParser parser = new XmlMarkupParser(null, ((AuthenticatorSettings)this).a);
			parser.SetBuildDom(true);

			// The first token is built with no challenge bytes.
			string negotiateToken = StringUtil2.ToBase64(ntlm.GenerateToken("NTLM", user, "", password, "", AuthenticatorSettings.EmptyBytes, (object)null));

			string messageId = StringUtil2.NewGuid();
			string contextId = StringUtil2.NewGuid();

			string request = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
					"  <s:Header>" +
					"    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
					"    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
					"    <a:ReplyTo>" +
					"      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
					"    </a:ReplyTo>" +
					"    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
					"  </s:Header>" +
					"  <s:Body>" +
					"    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
					"      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
					"      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
					"      <t:KeySize>256</t:KeySize>" +
					"      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\"" +
					" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" +
					negotiateToken + "</t:BinaryExchange>" +
					"    </t:RequestSecurityToken>" +
					"  </s:Body>" +
				"</s:Envelope>";

			SetPostData(ArticleFormatter.GetBytes(request));
			Perform(ActionPost);

			string challengeText = ArticleFormatter.GetString(GetResponseBody());
			parser.AppendText(challengeText);
			// The server's challenge is the Base64 text of BinaryExchange, and it feeds the second
			// token.
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
            byte[] challenge = StringUtil2.DecodeBase64(parser.GetCurrentNodeName());
			string authenticateToken = StringUtil2.ToBase64(ntlm.GenerateToken("NTLM", user, "", password, "", challenge, (object)null));

			messageId = StringUtil2.NewGuid();
			// The second message reuses contextId so the server links both legs; only the message
			// identifier is new.
			string response = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
					"  <s:Header>" +
					"    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>" +
					"    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
					"    <a:ReplyTo>" +
					"      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
					"    </a:ReplyTo>" +
					"    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
					"  </s:Header>" +
					"  <s:Body>" +
					"    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">" +
					"      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\"" +
					" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" +
					authenticateToken + "</t:BinaryExchange>" +
					"    </t:RequestSecurityTokenResponse>" +
					"  </s:Body>" +
				"</s:Envelope>";

			SetPostData(ArticleFormatter.GetBytes(response));
			Perform(ActionPost);

			string resultText = ArticleFormatter.GetString(GetResponseBody());
			// The parser is reset before reading the second reply.
			parser.FinishDocument();
			parser.AppendText(resultText);
			// The unseal call receives whether the URL uses the https scheme, in a one-element
			// array.
			bool[] secure = new bool[1] { StringUtil2.EqualsIgnoreCase(scheme, schemeHttps) };
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            byte[] cipher = StringUtil2.DecodeBase64(parser.GetCurrentNodeName());
            // The result joins the unsealed key in Base64, the SecurityContextToken attribute, its
            // Identifier, the Expires time and the response attribute with ';'.
            string result = StringUtil2.ToBase64(ntlm.UnsealMessage(cipher, 0, secure));

			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
			result = result + ";" + ((XmlAttribute2)parser.GetAttributeList().Get(0)).GetRawValue();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
			result = result + ";" + parser.GetCurrentNodeName();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
			result = result + ";" + parser.GetCurrentNodeName();
			parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            return result + ";" + ((XmlAttribute2)parser.GetAttributeList().Get(0)).GetRawValue();
        }

        public void LogInfo(string message)
        {
            // Level 1, written unless logLevel is below 1.
            LogEntry(message, LogInfoLevel);
        }

        public void LogEntry(string message, string logType)
        {
            WriteLog(1, message, logType);
        }

		private void LogVerbose(string message, string logType)
        {
			// Level 3, used for raw header and body dumps.
			WriteLog(3, message, logType);
		}
		
        public void LogDetail(string message, string logType)
        {
            // Level 2, used for step-by-step progress messages.
            WriteLog(2, message, logType);
        }

        public void WriteLog(int level, string message, string logType)
        {
            // A message above the configured level is dropped before it reaches the listener: with
            // logLevel 2, verbose dumps never reach the listener.
            if (level > logLevel)
            {
                return;
            }
            NotifyDebug(level, message, logType);
        }

		protected override void OnFirewallResponse(byte[] data)
		{
			// The base handler runs first; a logging failure is swallowed so it cannot break the
			// firewall exchange.
			base.OnFirewallResponse(data);
			try
			{
				LogEntry(FormatFirewallBytes(data), FirewallResponse);
			}
            catch (Exception)
            {
            }
		}
		
		protected override void OnFirewallRequest(byte[] data)
		{
			base.OnFirewallRequest(data);
			try
			{
				LogEntry(FormatFirewallBytes(data), FirewallRequest);
			}
            catch (Exception)
            {
            }
		}
		
        private string FormatFirewallBytes(byte[] data)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int index = 0; index < data.Length; index++)
            {
                byte value = data[index];
                // Control bytes other than CR and LF are shown as "0x" followed by
                // StringUtil2.ToHex(value, 1); every other byte is cast straight to a char.
                if (value < 32 && value != 13 && value != 10)
				{
					text.Append("0x" + StringUtil2.ToHex(value, 1));
				}
				else
				{
					text.Append((char)(value));
				}
			}
			return text.ToString();
		}

        /// <summary>
        /// Handles one named setting: reads return the value as text, writes apply it and return an
        /// empty string. Names not listed go to the base class, including writes to names handled
        /// here only for reads.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request)
        {
            if (request.IsNamed("UsePlatformHTTPClient"))
            {
                if (request.IsRead())
                    return GetUsePlatformClient() + "";
                SetUsePlatformClient(request.GetBool());
            }
            else if (request.IsNamed("HttpVersion"))
            {
                if (request.IsRead())
                    return GetHttpVersion();
                SetHttpVersion(request.GetValue());
            }
            else if (request.IsNamed("UseChunkedEncoding"))
            {
                if (request.IsRead())
                    return GetUseChunked() + "";
                SetUseChunked(request.GetBool());
            }
            else if (request.IsNamed("IgnoreInvalidChunkHeaders"))
            {
            }
            else if (request.IsNamed("AllowHTTPCompression"))
            {
                if (request.IsRead())
                    return GetAllowCompression() + "";
                SetAllowCompression(request.GetBool());
            }
            else if (request.IsNamed("UserAgent"))
            {
                if (request.IsRead())
                    return GetUserAgent();
                SetUserAgent(request.GetValue());
            }
            else if (request.IsNamed("Authorization"))
            {
                if (request.IsRead())
                    return GetAuthorizationHeader();
                SetAuthorizationHeader(request.GetValue());
            }
            else if (request.IsNamed("TransferredDataLimit") || request.IsNamed("MaxTransferredData"))
            {
                if (request.IsRead())
                    return transferLimit + "";
                // This write stores the value directly, so negative values are kept.
                transferLimit = request.GetLong();
            }
            else if (request.IsNamed("TransferredData") && request.IsRead())
            {
                return StringUtil2.ToLatin1String(GetResponseBody());
            }
            else if (request.IsNamed("ResetTransferredData") && request.IsRead())
            {
                ClearResponseBody();
            }
            else if (request.IsNamed("TransferredHeaders") && request.IsRead())
            {
                return GetResponseHeaders();
            }
            else if (request.IsNamed("StatusLine") && request.IsRead())
            {
                return GetStatusLine();
            }
            else if (request.IsNamed("TransferredRequest"))
            {
                if (request.IsRead())
                    return GetTransferredRequest() + "";
                // Writing "On", ignoring case, enables capture; any other value disables it.
                EnableTransferLog(StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "On"));
            }
            else if (request.IsNamed("SentHeaders") && request.IsRead())
            {
                if (requestBytes != null)
                {
                    return MaskSecureHeaders(StringUtil2.ToLatin1String(requestBytes), secureHeaderFields);
                }
                return "";
            }
            else if (request.IsNamed("SecureHeaderFields"))
            {
                if (request.IsRead())
                    return secureHeaderFields;
                secureHeaderFields = request.GetRawValue();
            }
            else if (request.IsNamed("ReturnedContentType") && request.IsRead())
            {
                return GetResponseContentType();
            }
            else if (request.IsNamed("KeepAlive"))
            {
                if (request.IsRead())
                    return ResetState() + "";
                SetKeepAlive(request.GetBool());
            }
            else if (request.IsNamed("ProxyAuthScheme"))
            {
                if (request.IsRead())
                    return proxy.GetAuthScheme() + "";
                proxy.SetAuthScheme(request.GetInt());
            }
            else if (request.IsNamed("ProxyAuthorization"))
            {
                if (request.IsRead())
                    return proxy.GetAuthorizationHeader();
                proxy.SetAuthorizationHeader(request.GetValue());
            }
            else if (request.IsNamed("ProxyPassword"))
            {
                if (request.IsRead())
                    return proxy.GetPassword();
                proxy.SetPasswordValue(request.GetValue());
            }
            else if (request.IsNamed("ProxyUser"))
            {
                if (request.IsRead())
                    return proxy.GetUserName();
                proxy.SetUserName(request.GetValue());
            }
            else if (request.IsNamed("ProxyServer"))
            {
                if (request.IsRead())
                    return proxy.GetHost();
                proxy.SetHost(request.GetValue());
            }
            else if (request.IsNamed("ProxyPort"))
            {
                if (request.IsRead())
                    return proxy.GetPort() + "";
                proxy.SetPort(request.GetInt());
            }
            else if (request.IsNamed("ProxySSL"))
            {
                if (request.IsRead())
                    return proxy.GetProxyType() + "";
                proxy.SetProxyType(request.GetInt());
            }
            else if (request.IsNamed("ProxyKerberosSPN"))
            {
                if (request.IsRead())
                    return proxy.GetProxyServerUri();
                proxy.SetProxyServerUri(request.GetValue());
            }
            else if (request.IsNamed("IfModifiedSince"))
            {
                if (request.IsRead())
                    return GetIfModifiedSince();
                SetIfModifiedSince(request.GetRawValue());
            }
            else if (request.IsNamed("LocalFile"))
            {
                if (request.IsRead())
                    return GetTargetFilePath();
                base.SetTargetFile(request.GetRawValue());
            }
            else if (request.IsNamed("MaxHTTPCookies"))
            {
                if (request.IsRead())
                    return maxCookies + "";
                maxCookies = request.GetInt();
            }
            else if (request.IsNamed("MaxHeaders"))
            {
                if (request.IsRead())
                    return maxHeaders + "";
                maxHeaders = request.GetInt();
            }
            else if (request.IsNamed("AcceptEncoding"))
            {
                if (request.IsRead())
                    return acceptEncoding + "";
                acceptEncoding = request.GetValue();
            }
            else if (request.IsNamed("EncodeURL"))
            {
                if (request.IsRead())
                    return encodeUrl + "";
                encodeUrl = request.GetBool();
            }
            else if (request.IsNamed("EncodeQueryString"))
            {
                if (request.IsRead())
                    return encodeQueryString + "";
                encodeQueryString = request.GetBool();
            }
            else if (request.IsNamed("EncodeRedirectLocation"))
            {
                if (request.IsRead())
                    return encodeRedirectLocation + "";
                encodeRedirectLocation = request.GetBool();
            }
            else if (request.IsNamed("GetOn302Redirect"))
            {
                if (request.IsRead())
                    return getOn302Redirect + "";
                getOn302Redirect = request.GetBool();
            }
            else if (request.IsNamed("AbsoluteURI"))
            {
                if (request.IsRead())
                    return absoluteUri + "";
                absoluteUri = request.GetBool();
            }
            else if (request.IsNamed("AuthenticateAfterHeader"))
            {
                if (request.IsRead())
                    return authenticateAfterHeader + "";
                authenticateAfterHeader = request.GetBool();

            }
            else if (request.IsNamed("PreAuthenticate"))
            {
                if (request.IsRead())
                    return (!this.authenticateAfterHeader) + "";
                // PreAuthenticate is the inverse of authenticateAfterHeader.
                this.authenticateAfterHeader = !request.GetBool();
            }
            else if (request.IsNamed("Append"))
            {
                if (request.IsRead())
                    return appendToFile + "";
                appendToFile = request.GetBool();

            }
            else if (request.IsNamed("PostDataAfterNegotiate"))
            {
                if (request.IsRead())
                    return postDataAfterNegotiate + "";
                postDataAfterNegotiate = request.GetBool();

            }
            else if (request.IsNamed("DontClearCookiesOnUrlChange"))
            {
                if (request.IsRead())
                    return keepCookiesOnUrlChange + "";
                keepCookiesOnUrlChange = request.GetBool();
            }
            else if (request.IsNamed("FollowRedirects"))
            {
                if (request.IsRead())
                    return GetFollowRedirects() + "";
                SetFollowRedirects(request.GetInt());
            }
            else if (request.IsNamed("MaxRedirectAttempts"))
            {
                if (request.IsRead())
                    return maxRedirects + "";
                maxRedirects = request.GetInt();
            }
            else if (request.IsNamed("HttpCookies"))
            {
                if (request.IsRead())
                    return cookieHeader + "";
                cookieHeader = request.GetValue();
            }
            else if (request.IsNamed("BytesTransferred") && request.IsRead())
            {
                return transferredBytes + "";
            }
            else if (request.IsNamed("ChunkSize"))
            {
                if (request.IsRead())
                    return chunkSize + "";
                chunkSize = request.GetInt();
                // The chunk size also becomes the HTTP/2 maximum frame size.
                http2.SetMaxFrameSize(chunkSize);
            }
            else if (request.IsNamed("AllowIdenticalRedirectURL"))
            {
                if (request.IsRead())
                    return allowIdenticalRedirect + "";
                allowIdenticalRedirect = request.GetBool();
            }
            else if (request.IsNamed("ProxyAuthenticateAfterHeader"))
            {
                if (request.IsRead())
                    return proxyAuthenticateAfterHeader + "";
                proxyAuthenticateAfterHeader = request.GetBool();

            }
            else if (request.IsNamed("SpnegoSecurityData"))
            {
                // Only a write with the value "kerberos" runs the Kerberos exchange; every other
                // use, including a read, runs the NTLM exchange and returns its result.
                if (!request.IsRead() && StringUtil2.EqualsIgnoreCase(request.GetValue(), "kerberos"))
                {
                    return GetKerberosSecurityData();
                }
                return GetNtlmSecurityData();
            }
            else if (request.IsNamed("OtherHeaders"))
            {
                if (request.IsRead())
                    return GetExtraHeaders() + "";
                SetExtraHeaders(request.GetValue());

            }
            else if (request.IsNamed("KerberosToken") && !request.IsRead())
            {
                // A supplied Kerberos token switches to the custom scheme and is sent as
                // "Negotiate " plus the token.
                SetAuthScheme(AuthCustom);
                SetAuthorizationHeader("Negotiate " + request.GetRawValue());
            }
            else if (request.IsNamed("NegotiatedHTTPVersion") && request.IsRead())
            {
                return negotiatedVersion;
            }
            else if (request.IsNamed("LogLevel"))
            {
                if (request.IsRead())
                    return GetLogLevel() + "";
                SetLogLevel(request.GetInt());
            }
            else if (request.IsNamed("AllowNTLMFallback"))
            {
                if (request.IsRead())
                    return allowNtlmFallback + "";
                allowNtlmFallback = request.GetBool();
            }
            else if (request.IsNamed("AllowHTTPFallback"))
            {
                if (request.IsRead())
                    return allowHttpFallback + "";
                allowHttpFallback = request.GetBool();
            }
            else if (request.IsNamed("HTTP2HeadersWithoutIndexing"))
            {
                if (request.IsRead())
                    return http2.GetHeadersWithoutIndexing();
                http2.SetHeadersWithoutIndexing(request.GetValue());
            }
            else if (request.IsNamed("UseInternalKerberos"))
            {
                if (request.IsRead())
                    return useInternalKerberos + "";
                useInternalKerberos = request.GetBool();
            }
            else if (request.IsNamed("KerberosKeytabFile"))
            {
                // Kerberos key settings are handed to the adapter, which returns the result.
                return kerberos.lq(request);
            }
            else if (request.IsNamed("KerberosEncryptionTypes"))
            {
                return kerberos.lq(request);
            }
            else if (request.IsNamed("RetryErrorCodes"))
            {
                if (request.IsRead())
                    return retryErrorCodes;
                retryErrorCodes = request.GetRawValue();
            }
            else if (request.IsNamed("PreserveConnection"))
            {
                if (request.IsRead())
                    return preserveConnection + "";
                preserveConnection = request.GetBool();
            }
            else if (request.IsNamed("AlwaysFireStartTransfer"))
            {
                if (request.IsRead())
                    return alwaysFireStartTransfer + "";
                alwaysFireStartTransfer = request.GetBool();
            }
            else if (request.IsNamed("SeparateHTTPErrors"))
            {
                if (request.IsRead())
                    return separateHttpErrors + "";
                separateHttpErrors = request.GetBool();
            }
            else
            {
                return base.GetContentText(request);
            }
            return "";
        }

        /// <summary>
        ///   Forwards the bound notification to the listener.
        /// </summary>
        public override void OnBound(int code, string description)
        {
            if (listener != null)
            {
                // Each notification is forwarded only when a listener exists.
                listener.OnConnected(code, description);
            }
        }

        /// <summary>
        ///   Forwards the delivered message notification to the listener.
        /// </summary>
        public override void OnDeliverSm(string source, int code, string text, string extra)
        {
            if (listener != null)
            {
                listener.OnConnectionStatus(source, code, text);
            }
        }

        /// <summary>
        ///   <para>Fires when the connection is closed.</para>
        /// </summary>
        public override void OnDisconnected(int code, string description)
        {
            if (listener != null)
            {
                listener.OnDisconnected(code, description);
            }
        }

        /// <summary>
        ///   Fires to indicate that a data transfer is about to start.
        /// </summary>
        public override void OnProgressStep(int direction)
        {
            if (listener != null)
            {
                listener.OnStartTransfer(direction);
            }
        }

        /// <summary>
        ///   <para>Returns feedback on transferred data.</para>
        /// </summary>
        public override void OnChunk(int direction, long transferred, byte[] data)
        {
            // The percentage comes from the progress tracker for the direction, updated with the
            // new byte count.
            NotifyTransferData(direction, transferred, progressTrackers[direction].UpdatePercent(transferred), data);
        }

        /// <summary>
        ///   <para>Returns feedback on transferred data.</para>
        /// </summary>
        public virtual void NotifyTransferData(int direction, long transferred, int percentDone, byte[] data)
        {
            if (listener != null)
            {
                listener.OnTransfer(direction, transferred, percentDone, data);
            }
        }

        /// <summary>
        ///   Records sent data in the transfer log before sending it.
        /// </summary>
        public override void OnSend(int connectionId, byte[] data)
        {
            if (transferLog != null)
            {
                // Sent bytes are captured before the base class sends them.
                transferLog.AssignOrAppendRange(data, 0, data.Length);
            }
            base.OnSend(connectionId, data);
        }

        /// <summary>
        ///   <para>Fires to indicate that a data transfer has completed.</para>
        /// </summary>
        public override void OnFinished(int direction)
        {
            if (listener != null)
            {
                listener.OnEndTransfer(direction);
            }
        }

        /// <summary>
        ///   <para>Forwards status notifications to the listener.</para>
        /// </summary>
        public override void OnStatus(int code, string description)
        {
            if (listener != null)
            {
                listener.OnError(code, description);
            }
        }

        /// <summary>
        ///   <para>Stores a received header and fires the header event.</para>
        /// </summary>
        public void AddResponseHeader(string name, string value)
        {
            // A header with no name continues the previous one, so its value is added to the last
            // entry, unless that header was dropped at the limit. MaxHeaders -1 means no limit.
            if (name.Length == 0)
			{
                // A continuation line without a name extends the last stored header, unless that
                // header was dropped or the limit is exceeded.
                if (!headerDropped && (maxHeaders == -1 || requestHeaders.Size() <= maxHeaders))
				{
                    ((CertificateEntry2)requestHeaders.GetLast()).AppendValue(value);
				}
			}
			else
			{
                // With maxHeaders 2, the third named header is not stored and headerDropped stays
                // true for its continuation lines.
                headerDropped = maxHeaders != -1 && requestHeaders.Size() >= maxHeaders;
                if (!headerDropped)
				{
                    requestHeaders.Put((object)new CertificateEntry2(name, value));
				}
			}
            // The listener is notified for every header, including ones dropped at the limit.
            NotifyHeader(name, value);
        }

        /// <summary>
        ///   <para>Fires for each header received from the server.</para>
        /// </summary>
        public virtual void NotifyHeader(string name, string value)
        {
            if (listener != null)
            {
                if (((AuthenticatorSettings)this).o == null)
                {
                    listener.OnHeader(name, value);
                }
            }
        }

        /// <summary>
        ///   <para>Fires when a complete status line has been received from the server.</para>
        /// </summary>
        public virtual void NotifyResponseStatus(string version, int statusCode, string description)
        {
            if (listener != null)
            {
                listener.OnStatus(version, statusCode, description);
            }
        }

        /// <summary>
        ///   <para>Forwards log messages to the listener.</para>
        /// </summary>
        public override void NotifyDebug(int level, string message, string logType)
        {
            if (listener != null)
            {
                listener.OnLog(level, message, logType);
            }
        }

        /// <summary>
        ///   <para>Stores a cookie received in a "Set-Cookie" header.</para>
        /// </summary>
        public void StoreCookie(HttpCookieEntry cookie)
        {
            int index = IndexOfCookie(cookie);
            // An equal cookie is replaced in place even at the limit; a new cookie is added only
            // below maxCookies.
            if (index != -1)
            {
                cookies.Put((object)cookie, index);
            }
            else if (maxCookies == -1 || cookies.Size() < maxCookies)
            {
                cookies.Put((object)cookie);
            }

            // The set-cookie notification fires even when the cookie was not stored.
            NotifyCookie(cookie.GetName(), cookie.GetValue(), cookie.GetExpires(), cookie.GetDomain(), cookie.GetPath(), cookie.IsSecure());
        }

        /// <summary>
        ///   <para>Fires to report when a site sets a cookie.</para>
        /// </summary>
        public virtual void NotifyCookie(string name, string value, string expires, string domain, string cookiePath, bool secure)
        {
            if (listener != null)
            {
                if (((AuthenticatorSettings)this).o == null)
                {
                    listener.OnSetCookie(name, value, expires, domain, cookiePath, secure);
                }
            }
        }

        /// <summary>
        ///   <para>Fires before a redirect is followed; setting the flag to false cancels it.</para>
        /// </summary>
        public virtual void NotifyRedirect(string location, bool[] accept)
        {
            if (listener != null)
            {
                // The listener can set accept[0] to false to stop TryRedirect from following the
                // location.
                listener.OnRedirect(location, accept);
            }
        }

	}
}
