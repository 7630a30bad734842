/*
 * Maps names with the s3 and s3s schemes onto HTTP and HTTPS object addresses and serves them as
 * streams, in the same shape as the blob service. OpenRead and OpenWrite check the mode and parse
 * the name into a PooledRequestInfo. They then return the body of a signed GET from a
 * PooledSession or a PooledRequestStream on the location. PooledRequestInfo takes the bucket from
 * the host or the first path segment and requires both keys in the query. PooledSession stamps
 * x-amz-date, signs with HMAC-SHA1 under the AWS scheme, and turns XML error bodies into
 * MirorelException.
 */
namespace App.Messaging { 
	using System;
	using System.IO;
	using System.Net;
	using System.Security.Cryptography;
	using System.Text;
    using System.Xml;

    /// <summary> Provides access to an S3 object as if it were a local file. Current
	/// implementation provides only stream based read and write access (atomic write of the entire object).
	/// Also provides file level delete and simple metadata.
	/// </summary>
	internal sealed partial class HttpPooledTransport : FileService {

        public const char ReadMode = 'r';
        public const char WriteMode = 'w';
        public const char AppendMode = '+';
        public const char OverwriteMode = 'f';

        /// <summary> This scheme is a type of proxy for using a true http scheme. </summary>
        public const string S3Scheme = "s3";
        /// <summary> This scheme is a type of proxy for using a true https scheme. </summary>
        public const string S3SecureScheme = "s3s";

		/// <summary>
		/// Opens the specified file for reading or writing.
		/// </summary>
        public Stream OpenRead(string name, string mode, bool shared) {
            // Checked before parsing, so a rejected mode throws before the name is read or any
            // request is made.
            ValidateMode(mode);
            // Throws MirorelException when the query lacks SecretKey (or SharedKey) or AccessKey.
            var location = ParseLocation(name);
            // With 'f', a private ACL PUT is sent to the parent location first, and any
            // failure is ignored.
            if (mode.IndexOf('f') >= 0) {
                this.TryDeleteObject(location.GetParent());
            }
            if (mode.IndexOf('r') >= 0) {
                var session = new PooledSession(location);
                return session.OpenReadStream();
            }
            // Any mode without 'r', such as "w" or "fw", returns the PooledRequestStream.
            return new PooledRequestStream(location);
        }

		/// <summary>
		/// Opens the specified file for writing with <code>mode[w OR a]</code>
		/// </summary>
        public Stream OpenWrite(string name, string mode, bool shared) { return OpenRead(name, mode + "w", shared); }


		/// <summary>
		/// Copies one file to another local or remote file
		/// </summary>
		public void Move(String source, String target) {
            // Copies in 4096-byte chunks, then deletes the source object.
            var sourceLocation = ParseLocation(source);
            var targetLocation = ParseLocation(target);

            // The read and the later delete use separate sessions, because one PooledSession holds
            // a single request and response.
            var session = new PooledSession(sourceLocation);
            using (Stream Stm = session.OpenReadStream()) {
                using (Stream output = new PooledRequestStream(targetLocation)) {
                    var buffer = new byte[4096];
                    int read;
                    while ((read = Stm.Read(buffer, 0, buffer.Length)) > 0) {
                        output.Write(buffer, 0, read);
                    }
                }
            }
            // Runs only after both streams are disposed. An exception while copying skips it, and
            // the source object stays.
            new PooledSession(sourceLocation).Delete();
		}

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="name">File name.
		/// </param>
		public void Delete(String name) {
            var session = new PooledSession(ParseLocation(name));
            // Errors arrive as MirorelException with code "s3:FileService", built from the XML error
            // body.
            session.Delete();
		}

        public void CreateDirectory(string name) {
            var session = new PooledSession(ParseLocation(name));
            // Sends a private ACL PUT with an empty body for this location.
            session.MakePublic();
        }


		/// <summary>
		/// Returns the last path segment: /bucket/dir/f.txt gives f.txt, and a trailing '/' gives
		/// an empty string.
		/// </summary>
		public string GetFileName(string name) {
            var file = new Uri(name);
			return Path.GetFileName(file.AbsolutePath);
		}

		/// <summary>
		/// Retrieves the last modified time stamp of the specified path.
		/// </summary>
		public long GetFileSize(String name) {
            // The result is the object's Last-Modified time from a HEAD request, not its length.
            var session = new PooledSession(ParseLocation(name));
            DateTime dt;
            // A HEAD failure surfaces as the raw WebException, since Send does not parse error
            // bodies for HEAD.
            using (var resp = session.Head()) {
                dt = resp.LastModified;
            }
            // Converted to local time before the conversion to milliseconds, so the result depends on the host's
            // time zone.
            dt = dt.ToLocalTime();
            return (FlagConverter.ToUnixMillis(dt.Ticks));
		}

        /// <summary>
        /// Sends a private ACL PUT and swallows every exception.
        /// </summary>
        private void TryDeleteObject(PooledRequestInfo query) {
            try {
                // GetParent sets the path to "/", so the PUT targets the bucket root for a
                // bucket-named host and the host root otherwise.
                var session = new PooledSession(query);
                session.MakePublic();
            }
            catch (Exception) {
                // swallow the exc.
            }
        }

        /// <summary>
        /// s3 becomes http and s3s becomes https; any other scheme, https included, is kept as
        /// given.
        /// </summary>
        private PooledRequestInfo ParseLocation(string name) {
            var uri = new UriBuilder(name);
            if (uri.Scheme == S3Scheme) {
                uri.Scheme = Uri.UriSchemeHttp;
            }
            else if (uri.Scheme == S3SecureScheme) {
                uri.Scheme = Uri.UriSchemeHttps;
            }
            return new PooledRequestInfo(uri.ToString());
        }

        /// <summary>
        /// Rejects 'r' together with 'w', and any '+'; other letters pass unchecked.
        /// </summary>
        private void ValidateMode(string mode) {
            if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0) {
                throw new MirorelException("s3:FileService", "Opening a file in Read/Write mode is not supported");
            }
            else if (mode.IndexOf('+') >= 0) {
                throw new MirorelException("s3:FileService", "Append mode not supported at this time");
            }
        }


        /// <summary>
        /// Parses connection properties in the form:
        /// <code>s3://s3.amazonaws.com/mybucket/optionalprefix/optionalfilename?AccessKey=blah&amp;SecretKey=blab</code>
        /// </summary>
        internal sealed class PooledRequestInfo {
            private String scheme;
            private String bucketHost;
            private int port;
            private String bucket;

            private String secretKey;

            private String accessKey;
            private String component;
            private String contentType;
            private bool isBucketHost;


            private const String S3Domain = ".s3.amazonaws.com";
            private String path = "";

            /// <summary>
            /// The host is stored before SetPath, which reads it to decide where the bucket comes
            /// from. ParseQuery then throws when a key is missing.
            /// </summary>
            public PooledRequestInfo(string url) {
                var uri = new Uri(url);
                this.scheme = uri.Scheme;
                this.bucketHost = uri.Host;
                this.port = uri.Port;
                SetPath(uri.AbsolutePath);
                this.ParseQuery(uri);
            }
            /// <summary>
            /// Leaves every field unset so GetParent can fill them directly.
            /// </summary>
            public PooledRequestInfo() { }

            public String Bucket {
                get {
                    return bucket;
                }
            }
            public String SecretKey {
                get {
                    return secretKey;
                }
            }
            public String AccessKey {
                get {
                    return accessKey;
                }
            }
            public String Path {
                get {
                    return this.path;
                }
            }
            public String Component {
                get {
                    return this.component;
                }
                set {
                    component = value;
                }
            }
            public String ContentType {
                get {
                    return contentType;
                }
            }
            public bool IsBucketHost {
                get {
                    return isBucketHost;
                }
            }
            /// <summary>
            /// The same text goes into the request URI and the signed resource; Component "list"
            /// gives "?comp=list".
            /// </summary>
            public String BuildQuery() {
                if (!string.IsNullOrEmpty(component)) {
                    return "?comp=" + Component;
                }
                return "";
            }

            /// <summary>
            /// The parent path is "/" whatever the original path was. Bucket, host flag and both
            /// keys are copied; content type and component are not.
            /// </summary>
            public PooledRequestInfo GetParent() {
                var parent = new PooledRequestInfo();
                parent.scheme = this.scheme;
                parent.bucketHost = this.bucketHost;
                parent.bucket = this.bucket;
                parent.isBucketHost = this.isBucketHost;
                parent.port = this.port;
                parent.secretKey = this.secretKey;
                parent.accessKey = this.accessKey;
                parent.path = "/";
                return parent;
            }

            public Uri ToUri() {
                return new UriBuilder() { 
                    Scheme = this.scheme, 
                    Host = this.bucketHost, 
                    Port = this.port, 
                    Path = this.path, 
                    Query = this.BuildQuery() 
                }.Uri;
            }

            /// <summary>
            /// The field keeps the full path. Path-style "/mybucket/f" sets bucket "mybucket",
            /// and "/mybucket" alone sets it too.
            /// </summary>
            private void SetPath(String path) {
                isBucketHost = this.DetectBucketFromHost();
                this.path = path;
                // When the host already named the bucket, the path is not searched for one.
                if (!isBucketHost) {
                    if (path.StartsWith("/")) {
                        path = path.Substring(1);
                    }
                    int i = path.IndexOf('/');
                    if (i > 0) {
                        bucket = path.Substring(0, (i) - (0));
                    }
                    else if (i < 0 && path.Length > 0) {
                        bucket = path;
                    }
                }
            }


            /// <summary>
            /// The whole text before the suffix becomes the bucket, dots included, so a prefix
            /// "a.b" gives bucket "a.b". The suffix match ignores case.
            /// </summary>
            private bool DetectBucketFromHost() {
                if (this.bucketHost.EndsWith(S3Domain, StringComparison.CurrentCultureIgnoreCase)) {
                    String bucketName = this.bucketHost.Substring(0, (this.bucketHost.Length) - (S3Domain.Length));
                    bucket = bucketName;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The leading '?' is trimmed before splitting on '&amp;'. SharedKey and SecretKey both
            /// fill the secret, the last one read winning. The secret is checked first, so a query
            /// missing both keys reports the SecretKey error.
            /// </summary>
            private void ParseQuery(Uri parms) {
                foreach (NameValuePair parm in NameValuePair.ParseAll(parms.Query.TrimStart('?'), '&')) {
                    if (parm.MatchesName("ContentType")) {
                        contentType = parm.GetValue();
                    }
                    else if (parm.MatchesName("SharedKey") || parm.MatchesName("SecretKey")) {
                        secretKey = parm.GetValue();
                    }
                    else if (parm.MatchesName("AccessKey")) {
                        accessKey = parm.GetValue();
                    }
                }
                if (string.IsNullOrEmpty(secretKey)) {
                    throw new MirorelException("s3:FileService", "The AWS SecretKey is required on the query string");
                }
                else if (string.IsNullOrEmpty(accessKey)) {
                    throw new MirorelException("s3:FileService", "The AWS AccessKey is required on the query string");
                }
                // Spaces are turned back into '+' for keys whose plus signs arrive as spaces.
                if (!string.IsNullOrEmpty(secretKey)) {
                    secretKey = secretKey.Replace(' ', '+');
                }             
            }
        }

        /// <summary>
        /// One HttpWebRequest per instance; each verb method sets Method and, except
        /// GetWriteStream, signs and sends it once.
        /// </summary>
        private sealed class PooledSession {

            private HttpWebRequest request;
            private HttpWebResponse response;
            private PooledRequestInfo location;

            internal const string AuthorizationHeader = "Authorization";
            internal const string AwsScheme = "AWS";
            internal const string AmzHeaderPrefix = "x-amz-";
            internal const string AclHeader = "x-amz-acl";
            internal const string DateHeader = "x-amz-date";

            public PooledSession(PooledRequestInfo parms) {
                this.location = parms;
                CreateRequest();
            }
            private void CreateRequest() {
                request = (HttpWebRequest) WebRequest.Create(this.location.ToUri());
                // 500000 ms, about 8.3 minutes.
                request.Timeout = 500000;
            }

            /// <summary>
            /// The response stays open behind the returned stream until the caller disposes it.
            /// </summary>
            public Stream OpenReadStream() {
                request.Method = "GET";
                this.Send();
                return response.GetResponseStream();
            }
            public HttpWebResponse Head() {
                request.Method = "HEAD";
                this.Send();
                return response;
            }
            /// <summary>
            /// No Send and no signature here. The content type is set before GetRequestStream,
            /// after which headers can no longer change.
            /// </summary>
            public Stream GetWriteStream() {
                request.Method = "PUT";
                if (!String.IsNullOrEmpty(this.location.ContentType)) {
                    request.ContentType = this.location.ContentType;
                }
                return request.GetRequestStream();
            }
            public void Delete() {
                request.Method = "DELETE";
                this.Send();
                response.Close();
            }
            /// <summary>
            /// Sets x-amz-acl to "private" and sends an empty PUT. The header is added before Send,
            /// so it is among the signed x-amz- headers.
            /// </summary>
            public void MakePublic() {
                request.Method = "PUT";
                request.Headers[AclHeader] = "private";
                request.ContentLength = 0;
                this.Send();
                response.Close();
            }


            /// <summary>
            /// The date goes into an x-amz- header before signing, so it is covered by the
            /// canonical headers and every Send signs a fresh date.
            /// </summary>
            public void Send() {
                request.Headers["x-amz-date"] = DateTime.UtcNow.ToString("R");
                this.Sign();
                try { 
                    response = (HttpWebResponse) request.GetResponse();
                }
                catch (WebException e) {
                    // No response body (network failure) or a HEAD request rethrows the original;
                    // otherwise the XML body becomes the thrown MirorelException.
                    if (e.Response == null || request.Method == "HEAD") {
                        throw;
                    }
                    throw ParseError(e.Response);
                }
            }

            /// <summary>
            /// The string to sign is the method, an empty line, the content type, an empty line,
            /// then the canonical headers and resource. A GET of "/f" on a host naming bucket "b"
            /// signs "GET\n\n\n\nx-amz-date:&lt;date&gt;\n/b/f", and the header reads "AWS " plus
            /// the access key, ':' and the signature.
            /// </summary>
            private void Sign() {
                if (!String.IsNullOrEmpty(this.location.SecretKey)) {
                    var sb = new StringBuilder();
                    sb.Append(request.Method).Append('\n')
                        .Append('\n')
                        .Append(request.ContentType).Append('\n')
                        .Append('\n')
                        .Append(BuildCanonicalizedHeaders()).Append(BuildCanonicalizedResource());
                    request.Headers[AuthorizationHeader] = AwsScheme + " " + this.location.AccessKey + ":" + this.ComputeSignature(sb.ToString());
                }
            }

            /// <summary>
            /// Names are matched against "x-amz-" case-sensitively and sorted, so x-amz-acl comes
            /// before x-amz-date. Each becomes its lowercased name, ':', its value with leading
            /// whitespace removed and line breaks turned into spaces, and '\n'.
            /// </summary>
            private string BuildCanonicalizedHeaders() {
                // build a canonical list of all amz-* headers on the request and join them together
                var headers = new System.Collections.Generic.List<string>();
                foreach (string key in request.Headers.Keys) {
                    if (key.StartsWith(AmzHeaderPrefix)) {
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
            /// Host "mybucket.s3.amazonaws.com" with path "/f" gives "/mybucket/f"; a path-style
            /// "/mybucket/f" already holds the bucket and is kept as it is. A "?comp=" query is
            /// appended when set.
            /// </summary>
            private string BuildCanonicalizedResource() {
                // build the canonical resource path and join the parts			
                string CanonicalResource = this.location.IsBucketHost ? "/" + this.location.Bucket : "";
                string p = this.location.Path;
                // An empty path adds nothing. The "/" path from GetParent gives "/b/" for a bucket
                // host and "/" for path style.
                if (!string.IsNullOrEmpty(p)) {
                    if (!p.StartsWith("/")) {
                        CanonicalResource = CanonicalResource + "/";
                    }
                    CanonicalResource = CanonicalResource + p;
                }
                CanonicalResource = CanonicalResource + this.location.BuildQuery();
                return CanonicalResource;
            }

            /// <summary>
            /// Unlike the blob service, the secret is used as its UTF-8 bytes rather than
            /// base64-decoded. HMAC-SHA1 runs over the UTF-8 string to sign, and the hash is
            /// returned as base64.
            /// </summary>
            private string ComputeSignature(String a) {
                Console.WriteLine(a);
                using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(this.location.SecretKey))) {
                    var bytes = Encoding.UTF8.GetBytes(a);
                    return Convert.ToBase64String(hmac.ComputeHash(bytes));
                }
            }
            /// <summary>
            /// Same scan as the blob service: the text of the code or Code element, then the
            /// following element or a Message sibling. With no code element the message is "() ".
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
                return new MirorelException("s3:FileService", String.Format("({0}) {1}", code, message));
            }

        }

    }
}
