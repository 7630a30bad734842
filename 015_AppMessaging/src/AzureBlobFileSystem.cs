/*
 * Maps names with the mscs and mscss schemes onto HTTP and HTTPS blob-storage addresses and serves
 * them as streams. OpenRead and OpenWrite check the mode and parse the name into an
 * AzureBlobLocation. They then either return the body of a GET from an AzureBlobRequest or return
 * a ChunkedRequestStream built on the location. AzureBlobLocation splits host, path and query into
 * an account, a path, a content type and a required shared key. AzureBlobRequest wraps one
 * HttpWebRequest, stamps an x-ms-date header, signs with HMAC-SHA256 and turns XML error bodies
 * into MirorelException; the methods here build a new request object per call.
 */
using System.Security.Cryptography;

namespace App.Messaging { 
	using System;
	using System.IO;
	using System.Net;
	using System.Text;
    using System.Xml;
    /// <summary> Provides access to a Windows Azure Blob as if it were a local file. Current
	/// implementation provides only stream based read and write access (atomic write of the entire blob).
	/// Also provides file level delete and simple meta data.
	/// </summary>
    internal sealed partial class AzureBlobFileSystem : FileService {

        public const char ReadMode = 'r';
        public const char WriteMode = 'w';
        public const char AppendMode = '+';
        public const char OverwriteMode = 'f';

        /// <summary> This scheme is a type of proxy for using a true http scheme. </summary>
        public const String AzureScheme = "mscs";
        /// <summary> This scheme is a type of proxy for using a true https scheme. </summary>
        public const String AzureSecureScheme = "mscss";
        static internal Char[] PathSeparators;

        /// <summary>
		/// Opens the specified file for reading or writing.
		/// </summary>
		public Stream OpenRead(String name, String mode, bool shared) {
            ValidateMode(mode);
            // Throws MirorelException when the name's query carries no SharedKey, because the
            // AzureBlobLocation constructor requires one.
            var location = ToBlobLocation(name);
            // With 'f', a container-create PUT goes to the location one level up (see GetParent)
            // before any stream is opened, and its failure is ignored.
            if (mode.IndexOf('f') >= 0) {
                DeleteQuietly(location.GetParent());
            }
            // The GET response stays open behind the returned stream until the caller disposes it.
            if (mode.IndexOf('r') >= 0) {
                var request = new AzureBlobRequest(location);
                return request.OpenReadStream();
            }
            // Any other mode, including an empty string or plain "w", yields the
            // ChunkedRequestStream for the location.
            return new ChunkedRequestStream(location);
		}


		/// <summary>
		/// Opens the specified file for writing with <code>mode[w OR a]</code>
		/// </summary>
		public Stream OpenWrite(String name, String mode, bool shared) {
			// Because "w" is appended, a mode holding 'r' fails ValidateMode. For example, "f"
			// becomes "fw", which tries the parent container PUT and then returns a write stream.
			return OpenRead(name, mode + "w", shared);
		}

		/// <summary>
		/// Copies one file to another local or remote file
		/// </summary>
		public void Move(String source, String target) {
            // Copies in 4096-byte chunks, then deletes the source blob.
            var sourceLocation = ToBlobLocation(source);
            var targetLocation = ToBlobLocation(target);

            var request = new AzureBlobRequest(sourceLocation);
            using (Stream Stm = request.OpenReadStream()) {
                using (Stream output = new ChunkedRequestStream(targetLocation)) {
                    var buffer = new byte[4096];
                    int read;
                    while ((read = Stm.Read(buffer, 0, buffer.Length)) > 0) {
                        output.Write(buffer, 0, read);
                    }
                }
            }
            // Reached only after both streams are disposed, so the target stream is closed first.
            // If reading or writing throws, this delete is skipped and the source blob stays.
            new AzureBlobRequest(sourceLocation).Delete();
		}


		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="name">File name.
		/// </param>
		public void Delete(String name) {
            var request = new AzureBlobRequest(ToBlobLocation(name));
            // Failures surface as MirorelException built from the service's XML error body.
            request.Delete();
		}
        public void CreateDirectory(string name) {
            var request = new AzureBlobRequest(ToBlobLocation(name));
            // The container is created with the public-access header set to "false".
            request.CreateContainer();
        }


		/// <summary>
		/// Takes the last segment of the URI path: a path of /c/dir/f.txt gives f.txt, and a path
		/// ending in '/' gives an empty string. The name must parse as an absolute Uri.
		/// </summary>
		public String GetFileName(String name) {
            var file = new Uri(name);
			return Path.GetFileName(file.AbsolutePath);
		}

		/// <summary>
		/// Retrieves the last modified time stamp of the specified path.
		/// </summary>
		public long GetFileSize(String name) {
            // The value returned is the blob's Last-Modified time from a HEAD request, not its
            // length.
            var request = new AzureBlobRequest(ToBlobLocation(name));
            DateTime dt;
            // Disposed before the timestamp is used. A HEAD failure surfaces as the raw
            // WebException, because Send does not parse error bodies for HEAD.
            using (var resp = request.Head()) {
                dt = resp.LastModified;
            }
            // Converted to local time before the ticks go to FlagConverter.ToUnixMillis, so the
            // result depends on the host's time zone.
            dt = dt.ToLocalTime();
            return (FlagConverter.ToUnixMillis(dt.Ticks));
		}

        /// <summary>
        /// Sends a container-create PUT for the given location and discards whatever exception it
        /// throws, including network and service errors.
        /// </summary>
        private void DeleteQuietly(AzureBlobLocation query) {
            try {
                var request = new AzureBlobRequest(query);
                request.CreateContainer();
            }
            catch (Exception) {
                // swallow the exc.
            }
        }

        private AzureBlobLocation ToBlobLocation(string name) {
            var uri = new UriBuilder(name);
            if (uri.Scheme == AzureScheme) {
                uri.Scheme = Uri.UriSchemeHttp;
            }
            else if (uri.Scheme == AzureSecureScheme) {
                uri.Scheme = Uri.UriSchemeHttps;
            }
            return new AzureBlobLocation(uri.ToString());
        }

        /// <summary>
        /// Rejects a mode holding both 'r' and 'w', and any mode holding '+'; other letters pass
        /// unchecked.
        /// </summary>
        private void ValidateMode(string mode) {
            if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0) {
                throw new MirorelException("mscs:FileService", "Opening a file in Read/Write mode is not supported.");
            }
            else if (mode.IndexOf('+') >= 0) {
                throw new MirorelException("mscs:FileService", "Append mode is not supported at this time.");
            }
        }


        /// <summary>
        /// Scheme, host and port are copied from the URI. The account comes from the host name or,
        /// failing that, from the first path segment. ContentType and SharedKey come from the
        /// query.
        /// </summary>
        internal sealed class AzureBlobLocation {
            private String scheme;
            private String host;
            private int port;
            private String account;

            private String sharedKey;
            private String component;

            private String contentType;
            private bool isAccountHost;

            private const String StorageDomain = ".core.windows.net";
            private String path = "";

            public AzureBlobLocation(String url) {
                var uri = new Uri(url);
                scheme = uri.Scheme;
                host = uri.Host;
                port = uri.Port;
                SetPath(uri.AbsolutePath);
                ParseQuery(uri);
            }

            public AzureBlobLocation() { }

            public String Account {
                get {
                    return account;
                }
            }
            public String SharedKey {
                get {
                    return sharedKey;
                }
            }

            public String Path {
                get {
                    return path;
                }
            }
            public String Component {
                get {
                    return component;
                }
                set {
                    component = value;
                }
            }
            public String ContentType {
                get {
                    return this.contentType;
                }
            }
            /// <summary>
            /// The same text is appended to the request URI by ToUri and to the signed resource, so
            /// the two stay in step; Component "list" gives "?comp=list".
            /// </summary>
            public String BuildQuery() {
                if (!string.IsNullOrEmpty(component)) {
                    return "?comp=" + Component;
                }
                return "";
            }

            /// <summary>
            /// Cuts the path at its last '/': "/c/f" gives "/c", while "/c" or "" gives an empty
            /// path. Content type, component and the account-host flag are not copied.
            /// </summary>
            public AzureBlobLocation GetParent() {
                var parent = new AzureBlobLocation();
                parent.account = account;
                parent.port = port;
                parent.sharedKey = sharedKey;
                parent.host = host;
                parent.scheme = scheme;
                int n = path.LastIndexOf('/');
                if (n > 0) {
                    parent.path = path.Substring(0, (n) - (0));
                }
                else {
                    parent.path = "";
                }
                return parent;
            }


            public Uri ToUri() {
                return new UriBuilder() { Scheme = scheme, Host = host, Port = port, Path = path, Query = BuildQuery() }.Uri;
            }

            /// <summary>
            /// Runs after the host is stored, since DetectAccountFromHost reads it. The field keeps
            /// the full path; only the local copy loses its leading '/'. Without an account host,
            /// "/acct/c/f" sets account "acct", but a single segment such as "/acct" sets none.
            /// </summary>
            private void SetPath(String path) {
                isAccountHost = this.DetectAccountFromHost();
                this.path = path;
                if (!isAccountHost) {
                    if (path.StartsWith("/")) {
                        path = path.Substring(1);
                    }
                    int n = path.IndexOf('/');
                    if (n > 0) {
                        account = path.Substring(0, (n) - (0));
                    }
                }
            }


            /// <summary>
            /// The suffix is matched ignoring case and stripped, and the text before the first dot
            /// becomes the account. A leftover of "acct.blob" gives "acct"; a leftover with no dot,
            /// or one starting with a dot, sets nothing and returns false.
            /// </summary>
            private bool DetectAccountFromHost() {
                if (host.EndsWith(".core.windows.net", StringComparison.CurrentCultureIgnoreCase)) {
                    String a = host.Substring(0, (host.Length) - (".core.windows.net".Length));
                    int n = a.IndexOf('.');
                    if (n > 0) {
                        account = a.Substring(0, (n) - (0));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Only ContentType and SharedKey pairs are kept. Spaces in the key are turned back
            /// into '+', so a base64 key whose plus signs arrive as spaces still decodes in
            /// ComputeSignature. A missing or empty key throws MirorelException.
            /// </summary>
            private void ParseQuery(Uri parms) {
                foreach (NameValuePair parm in NameValuePair.ParseAll(parms.Query, '&')) {
                    if (parm.MatchesName("ContentType")) {
                        contentType = parm.GetValue();
                    }
                    else if (parm.MatchesName("SharedKey")) {
                        sharedKey = parm.GetValue();
                    }
                }
                if (!string.IsNullOrEmpty(sharedKey)) {
                    sharedKey = sharedKey.Replace(' ', '+');
                }
                else {
                    throw new MirorelException("mscs:FileService", "The Azure SharedKey is required on the query string");
                }
            }
        }

        /// <summary>
        /// Holds one HttpWebRequest built from the location's URI. Each verb method sets Method and
        /// calls Send, and the response is either handed to the caller or closed at once.
        /// </summary>
        private sealed class AzureBlobRequest {
            private HttpWebRequest request;
            private HttpWebResponse response;
            private AzureBlobLocation location;
            
            public const string AuthorizationHeader = "Authorization";
            public const string SharedKeyScheme = "SharedKey";
            public const String MsHeaderPrefix = "x-ms-";
            public const string PublicAccessHeader = "x-ms-prop-publicaccess";
            public const string DateHeader = "x-ms-date";

            public AzureBlobRequest(AzureBlobLocation q) {
                location = q;
                CreateRequest();
            }
            private void CreateRequest() {
                request = (HttpWebRequest) WebRequest.Create(location.ToUri());
                // 500000 ms, about 8.3 minutes.
                request.Timeout = 500000;
            }

            public Stream OpenReadStream() {
                request.Method = "GET";
                Send();
                return response.GetResponseStream();
            }
            /// <summary>
            /// Does not call Send. The content type must be set before GetRequestStream, after
            /// which request headers can no longer change, and is set only when the query supplied
            /// one.
            /// </summary>
            public Stream GetWriteStream() {
                request.Method = "PUT";
                if (!String.IsNullOrEmpty(location.ContentType)) {
                    request.ContentType = location.ContentType;
                }
                return request.GetRequestStream();
            }
            public HttpWebResponse Head() {
                request.Method = "HEAD";
                Send();
                return response;
            }
            public void Delete() {
                request.Method = "DELETE";
                Send();
                response.Close();
            }
            /// <summary>
            /// The public-access header is added before Send, so it lands among the x-ms- headers
            /// that get signed. ContentLength 0 makes the PUT body empty.
            /// </summary>
            public void CreateContainer() {
                request.Method = "PUT";
                request.Headers[PublicAccessHeader] = "false";
                request.ContentLength = 0;
                Send();
                response.Close();
            }

            /// <summary>
            /// The date is stamped in RFC 1123 form just before signing, so every Send signs a
            /// fresh date.
            /// </summary>
            public void Send() { 
                request.Headers[AzureBlobFileSystem.AzureBlobRequest.DateHeader] = DateTime.UtcNow.ToString("R");
                SignRequest();
                try { 
                    response = (HttpWebResponse) request.GetResponse();
                }
                catch (WebException e) {
                    // A WebException without a response, as on network failure, or one from a
                    // HEAD, which returns no body, is rethrown unchanged. Otherwise the XML body
                    // becomes a MirorelException.
                    if (e.Response == null || request.Method == "HEAD") {
                        throw;
                    }
                    throw this.ParseError(e.Response);
                }
            }

            /// <summary>
            /// The string to sign is the method, an empty line, the content type, another empty
            /// line, then the canonical headers and resource. A DELETE of "/c/f" on account "acct"
            /// signs "DELETE\n\n\n\nx-ms-date:&lt;date&gt;\n/acct/c/f", and the header becomes
            /// "SharedKey acct:" plus the signature.
            /// </summary>
            private void SignRequest() {
                if (!String.IsNullOrEmpty(location.SharedKey)) {
                    var sb = new StringBuilder();
                    sb.Append(request.Method).Append('\n')
                        .Append('\n')
                        .Append(request.ContentType).Append('\n')
                        .Append('\n')
                        .Append(BuildCanonicalizedHeaders()).Append(this.BuildCanonicalizedResource());
                    request.Headers[AzureBlobRequest.AuthorizationHeader] = AzureBlobRequest.SharedKeyScheme + " " + location.Account + ":" + this.ComputeSignature(sb.ToString());
                }
            }
            /// <summary>
            /// Names are matched against "x-ms-" case-sensitively and sorted. Each header is
            /// written as its lowercased name, ':', its value with leading whitespace removed and
            /// line breaks turned into spaces, and '\n'. The date header sorts before the
            /// public-access header because "d" precedes "p".
            /// </summary>
            private string BuildCanonicalizedHeaders() {
                // build a canonical list of all x-ms-* headers on the request and join them together
                var headers = new System.Collections.Generic.List<string>();
                foreach (string key in request.Headers.Keys) {
                    if (key.StartsWith(AzureBlobRequest.MsHeaderPrefix)) {
                        headers.Add(key);
                    }
                }
                headers.Sort();
                var sb = new StringBuilder();
                for (var j = 0; j < headers.Count; j++) {
                    var value = request.Headers[headers[j]];
                    sb.Append(headers[j].ToLower()).Append(':');
                    value = value.TrimStart();
                    value = value.Replace("\r\n", " ");
                    value = value.Replace("\r", " ");
                    value = value.Replace("\n", " ");
                    sb.Append(value).Append('\n');
                }
                return sb.ToString();
            }

            /// <summary>
            /// A '/' is added between account and path only when the path lacks one. Account
            /// "acct", path "/c/f" and no component give "/acct/c/f"; an empty path gives "/acct".
            /// </summary>
            private string BuildCanonicalizedResource() {
                // build the canonical resource path and join the parts
                string CanonicalResource = "/" + location.Account;
                string p = location.Path;
                if (!(String.IsNullOrEmpty(p))) {
                    if (!(p.StartsWith("/"))) {
                        CanonicalResource = CanonicalResource + "/";
                    }
                    CanonicalResource = CanonicalResource + p;
                }
                CanonicalResource = CanonicalResource + location.BuildQuery();
                return CanonicalResource;
            }
            /// <summary>
            /// The shared key is base64-decoded into the HMAC-SHA256 key, and the UTF-8 bytes of
            /// the string to sign are hashed and returned as base64. A key that is not valid base64
            /// throws FormatException.
            /// </summary>
            private String ComputeSignature(string a) {
                using (var hmac = new HMACSHA256(Convert.FromBase64String(location.SharedKey))) {
                    var bytes = Encoding.UTF8.GetBytes(a);
                    return Convert.ToBase64String(hmac.ComputeHash(bytes));
                }
            }

            /// <summary>
            /// Finds an element named code or Code and reads its text. It then reads the next
            /// element as the message, first skipping to a Message sibling when whitespace follows.
            /// DTDs are ignored and no resolver is set, so nothing outside the body is fetched.
            /// With no code element the message is "() ".
            /// </summary>
            private Exception ParseError(WebResponse resp) {
                string code = null, message = null;
                using (var s = resp.GetResponseStream()) {
                    using (XmlReader r = new XmlTextReader(s) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }) {
                        while (r.Read()) {
                            if (r.NodeType == XmlNodeType.Element) {
                                String localName = r.LocalName;
                                if (localName == "code" || localName == "Code") {
                                    code = r.ReadElementContentAsString();
                                    if (r.NodeType != XmlNodeType.Element) {
                                        r.ReadToNextSibling("Message");
                                    }
                                    message = r.ReadElementContentAsString();
                                }
                            }
                        }
                    }
                }
                return new MirorelException("rd:FileService", String.Format("({0}) {1}", code, message));
            }
        }


    }
}
