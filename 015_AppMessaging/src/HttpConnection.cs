using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// The HTTP client component the request runners drive: URL, headers, credentials, proxy and
    /// body are set first, then Get, Post, Put or Head sends the request over HttpWebRequest. The
    /// reply reaches the event sink as a status line, headers and data chunks (direction 1; the
    /// sent body is direction 0). Settings without a property of their own go through Config ("Name" to
    /// read, "Name=Value" to set). An error status throws unless SeparateHTTPErrors is set, in
    /// which case the caller reads the status from the events; either way the reply body (an
    /// error body included) is delivered.
    /// </summary>
    internal class HttpConnection : IDisposable
    {
        public const int ErrorHttpProtocol = 151;
        public const int ErrorConnection = 10061;
        public const int ErrorTimeout = 10060;

        private IHttpEventSink sink;
        private HttpWebRequest current;

        private string url = "";
        private string urlServer = "";
        private string urlScheme = "";
        private string method = "";
        private byte[] postData = new byte[0];
        private Stream uploadStream;
        private string contentType = "";
        private string accept = "";
        private string otherHeaders = "";
        private string authorization = "";
        private string referer = "";
        private string ifModifiedSince = "";
        private string localFile = "";
        private string localHost = "";
        private string httpVersion = "1.1";
        private string userAgent = "";
        private string user = "";
        private string password = "";
        private int authScheme;
        private int followRedirects;
        private int timeout = 60;
        private long transferLimit;
        private bool allowCompression;
        private KeyValueMap<string, string> cookies = new KeyValueMap<string, string>();
        private X509Certificate clientCertificate;

        private string proxyServer = "";
        private int proxyPort;
        private string proxyUser = "";
        private string proxyPassword = "";
        private int proxyAuthScheme;
        private int proxySslType;
        private bool proxyAutoDetect;

        private string firewallServer = "";
        private int firewallPort;
        private string firewallUser = "";
        private string firewallPassword = "";
        private int firewallType;

        private KeyValueMap<string, string> settings = new KeyValueMap<string, string>();
        private bool connected;

        private string statusLine = "";
        private StringBuilder sentHeaders = new StringBuilder();
        private StringBuilder receivedHeaders = new StringBuilder();
        private MemoryStream transferredData = new MemoryStream();
        private long bytesTransferred;

        public HttpConnection(IHttpEventSink sink)
        {
            this.sink = sink;
        }

        public void Dispose()
        {
            Interrupt();
            sink = null;
        }

        /// <summary>
        /// Sets the object that receives the request's events; null silences them.
        /// </summary>
        public void SetEventSink(IHttpEventSink sink)
        {
            this.sink = sink;
        }

        #region Settings

        /// <summary>
        /// "Name" reads a setting, "Name=Value" sets it (and gives ""), and the command
        /// ResetTransferredData empties the kept reply.
        /// </summary>
        public string Config(string command)
        {
            if (command == null)
            {
                return "";
            }
            int equals = command.IndexOf('=');
            if (equals < 0)
            {
                string name = command.Trim().ToLower();
                if (name.Equals("sentheaders"))
                {
                    return sentHeaders.ToString();
                }
                if (name.Equals("bytestransferred"))
                {
                    return bytesTransferred.ToString();
                }
                if (name.Equals("resettransferreddata"))
                {
                    transferredData = new MemoryStream();
                    return "";
                }
                if (name.Equals("useragent"))
                {
                    return userAgent;
                }
                if (name.Equals("httpversion"))
                {
                    return httpVersion;
                }
                string stored = settings.Get(name);
                return stored == null ? "" : stored;
            }
            string key = command.Substring(0, equals).Trim().ToLower();
            string value = command.Substring(equals + 1).Trim();
            if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Substring(1, value.Length - 2);
            }
            if (key.Equals("useragent"))
            {
                userAgent = value;
            }
            else if (key.Equals("httpversion"))
            {
                SetHttpVersion(value);
            }
            else
            {
                settings.Put(key, value);
            }
            return "";
        }

        private bool IsSet(string name)
        {
            return StringUtil.ParseBool(settings.Get(name), false);
        }

        public void SetUrl(string url)
        {
            this.url = url == null ? "" : url;
        }

        public string GetUrl()
        {
            return url;
        }

        public void SetUrlServer(string host)
        {
            urlServer = host;
        }

        public void SetUrlScheme(string scheme)
        {
            urlScheme = scheme;
        }

        public void SetMethod(string method)
        {
            this.method = method == null ? "" : method;
        }

        public string GetMethod()
        {
            return method;
        }

        public void SetPostData(byte[] data)
        {
            postData = data == null ? new byte[0] : data;
        }

        public byte[] GetPostData()
        {
            return postData;
        }

        /// <summary>
        /// A stream to send as the body in place of the post data.
        /// </summary>
        public void SetUploadStream(Stream stream)
        {
            uploadStream = stream;
        }

        public void SetContentType(string contentType)
        {
            this.contentType = contentType == null ? "" : contentType;
        }

        public string GetContentType()
        {
            return contentType;
        }

        public void SetAccept(string accept)
        {
            this.accept = accept == null ? "" : accept;
        }

        public string GetAccept()
        {
            return accept;
        }

        /// <summary>
        /// Further request headers, as "Name: value" lines separated by CRLF.
        /// </summary>
        public void SetOtherHeaders(string headers)
        {
            otherHeaders = headers == null ? "" : headers;
        }

        public string GetOtherHeaders()
        {
            return otherHeaders;
        }

        /// <summary>
        /// The Authorization header value, sent as given.
        /// </summary>
        public void SetAuthorization(string authorization)
        {
            this.authorization = authorization == null ? "" : authorization;
        }

        public void SetReferer(string referer)
        {
            this.referer = referer == null ? "" : referer;
        }

        public void SetIfModifiedSince(string ifModifiedSince)
        {
            this.ifModifiedSince = ifModifiedSince == null ? "" : ifModifiedSince;
        }

        /// <summary>
        /// A file the reply body is written to as well.
        /// </summary>
        public void SetLocalFile(string path)
        {
            localFile = path == null ? "" : path;
        }

        public void SetLocalHost(string host)
        {
            localHost = host == null ? "" : host;
        }

        public void SetHttpVersion(string version)
        {
            if (!StringUtil.IsNullOrEmpty(version))
            {
                httpVersion = version;
            }
        }

        /// <summary>
        /// Lets the server compress the reply (gzip, deflate); it is inflated on arrival.
        /// </summary>
        public void SetAllowCompression(bool allow)
        {
            allowCompression = allow;
        }

        /// <summary>
        /// 0 never follows redirects, any other value follows them.
        /// </summary>
        public void SetFollowRedirects(int mode)
        {
            followRedirects = mode;
        }

        public int GetFollowRedirects()
        {
            return followRedirects;
        }

        /// <summary>
        /// Seconds a request may take; 0 waits without limit.
        /// </summary>
        public void SetTimeout(int seconds)
        {
            timeout = seconds;
        }

        /// <summary>
        /// How many reply bytes GetTransferredData keeps; 0 keeps them all.
        /// </summary>
        public void SetTransferLimit(long limit)
        {
            transferLimit = limit;
        }

        public void SetCookie(string name, string value)
        {
            cookies.Put(name, value);
        }

        /// <summary>
        /// Clears the request headers, cookies and body set so far.
        /// </summary>
        public void ResetHeaders()
        {
            contentType = "";
            accept = "";
            otherHeaders = "";
            authorization = "";
            referer = "";
            ifModifiedSince = "";
            method = "";
            postData = new byte[0];
            uploadStream = null;
            cookies = new KeyValueMap<string, string>();
        }

        /// <summary>
        /// Clears what the last reply left: status, headers and data.
        /// </summary>
        public void ResetReply()
        {
            statusLine = "";
            receivedHeaders = new StringBuilder();
            transferredData = new MemoryStream();
            bytesTransferred = 0;
        }

        /// <summary>
        /// Puts every setting back to its default, the event sink excepted.
        /// </summary>
        public void Reset()
        {
            Interrupt();
            ResetHeaders();
            ResetReply();
            url = "";
            urlServer = "";
            urlScheme = "";
            localFile = "";
            localHost = "";
            httpVersion = "1.1";
            userAgent = "";
            user = "";
            password = "";
            authScheme = 0;
            followRedirects = 0;
            timeout = 60;
            transferLimit = 0;
            allowCompression = false;
            clientCertificate = null;
            proxyServer = "";
            proxyPort = 0;
            proxyUser = "";
            proxyPassword = "";
            proxyAuthScheme = 0;
            proxySslType = 0;
            proxyAutoDetect = false;
            ResetFirewall();
            settings = new KeyValueMap<string, string>();
        }

        /// <summary>
        /// False drops the kept connection.
        /// </summary>
        public void SetConnected(bool connect)
        {
            if (!connect)
            {
                connected = false;
            }
        }

        /// <summary>
        /// Whether the last request left a connection open (keep-alive).
        /// </summary>
        public bool IsConnected()
        {
            return connected;
        }

        public bool KeepsConnection()
        {
            return IsSet("keepalive") || IsSet("preserveconnection");
        }

        #endregion

        #region Authentication and proxies

        /// <summary>
        /// 0 basic, 1 digest, 2 proprietary (Authorization as given), 3 none, 4 NTLM, 5 negotiate.
        /// </summary>
        public void SetAuthScheme(int scheme)
        {
            authScheme = scheme;
        }

        public int GetAuthScheme()
        {
            return authScheme;
        }

        public void SetUser(string user)
        {
            this.user = user == null ? "" : user;
        }

        public string GetUser()
        {
            return user;
        }

        public void SetPassword(string password)
        {
            this.password = password == null ? "" : password;
        }

        public string GetPassword()
        {
            return password;
        }

        /// <summary>
        /// A client certificate: type 2 is a PFX file (store is its path), 0 and 1 the user's and
        /// the machine's "My" store, searched by subject ("*" takes the first).
        /// </summary>
        public void SetClientCertificate(int type, string store, string storePassword, string subject)
        {
            if (type == 2)
            {
                clientCertificate = new X509Certificate2(store, storePassword);
                return;
            }
            X509Store certStore = new X509Store(StringUtil.IsNullOrEmpty(store) ? "MY" : store, type == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            certStore.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in certStore.Certificates)
                {
                    if (subject == "*" || cert.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        clientCertificate = cert;
                        return;
                    }
                }
            }
            finally
            {
                certStore.Close();
            }
            throw new AdapterException(new CodedException(ErrorHttpProtocol, "No client certificate matches the subject " + subject + "."));
        }

        public void SetProxy(string server, int port)
        {
            proxyServer = server == null ? "" : server;
            proxyPort = port;
        }

        public void SetProxyAuthScheme(int scheme)
        {
            proxyAuthScheme = scheme;
        }

        public void SetProxyUser(string user)
        {
            proxyUser = user == null ? "" : user;
        }

        public void SetProxyPassword(string password)
        {
            proxyPassword = password == null ? "" : password;
        }

        public void SetProxySslType(int sslType)
        {
            proxySslType = sslType;
        }

        /// <summary>
        /// Uses the system's proxy settings.
        /// </summary>
        public void SetProxyAutoDetect(bool autoDetect)
        {
            proxyAutoDetect = autoDetect;
        }

        /// <summary>
        /// Clears the firewall settings.
        /// </summary>
        public void ResetFirewall()
        {
            firewallServer = "";
            firewallPort = 0;
            firewallUser = "";
            firewallPassword = "";
            firewallType = 0;
        }

        public void SetFirewallServer(string server)
        {
            firewallServer = server == null ? "" : server;
        }

        public void SetFirewallPort(int port)
        {
            firewallPort = port;
        }

        public void SetFirewallUser(string user)
        {
            firewallUser = user == null ? "" : user;
        }

        public void SetFirewallPassword(string password)
        {
            firewallPassword = password == null ? "" : password;
        }

        /// <summary>
        /// 0 none, 1 tunnel (an HTTP proxy taking CONNECT), 2 SOCKS4, 3 SOCKS5.
        /// </summary>
        public void SetFirewallType(int type)
        {
            firewallType = type;
        }

        #endregion

        #region Reply

        public string GetStatusLine()
        {
            return statusLine;
        }

        public string GetReceivedHeaders()
        {
            return receivedHeaders.ToString();
        }

        public byte[] GetTransferredData()
        {
            return transferredData.ToArray();
        }

        /// <summary>
        /// A reply header that came from elsewhere (a recorded reply): kept and reported like a
        /// received one.
        /// </summary>
        public void AddReceivedHeader(string name, string value)
        {
            receivedHeaders.Append(name).Append(": ").Append(value).Append("\r\n");
            if (sink != null)
            {
                sink.OnHeaderReceived(name, value);
            }
        }

        #endregion

        #region Requests

        public void Get(string url)
        {
            Send(url, "GET");
        }

        public void Head(string url)
        {
            Send(url, "HEAD");
        }

        public void Put(string url)
        {
            Send(url, "PUT");
        }

        /// <summary>
        /// Posts the body; a method set through SetMethod (PATCH, DELETE …) is sent in place of POST.
        /// </summary>
        public void Post(string url)
        {
            Send(url, "POST");
        }

        /// <summary>
        /// Stops the request under way.
        /// </summary>
        public void Interrupt()
        {
            HttpWebRequest request = current;
            if (request != null)
            {
                request.Abort();
            }
        }

        private void Send(string target, string defaultMethod)
        {
            SetUrl(target);
            string verb = defaultMethod;
            if ((defaultMethod == "POST" || defaultMethod == "GET") && !StringUtil.IsNullOrEmpty(method))
            {
                verb = method.ToUpper();
            }
            ResetReply();
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (Exception ex)
            {
                throw new AdapterException(new CodedException(ErrorHttpProtocol, "Invalid URL: " + url + " (" + ex.Message + ")"));
            }
            request.Method = verb;
            ApplySettings(request);
            current = request;
            HttpWebResponse response = null;
            try
            {
                WriteBody(request, verb);
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex)
                {
                    // A reply with an error status still has its headers and body.
                    response = ex.Response as HttpWebResponse;
                    if (response == null)
                    {
                        throw ToAdapterException(ex);
                    }
                }
                connected = request.KeepAlive;
                ReadReply(response);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                current = null;
            }
            int status = (int)response.StatusCode;
            if (status >= 300 && !IsSet("separatehttperrors"))
            {
                throw new AdapterException(new CodedException(ErrorHttpProtocol, "HTTP protocol error. " + status + " " + response.StatusDescription));
            }
        }

        private void ApplySettings(HttpWebRequest request)
        {
            request.ProtocolVersion = httpVersion == "1.0" ? HttpVersion.Version10 : HttpVersion.Version11;
            request.KeepAlive = KeepsConnection();
            request.AllowAutoRedirect = followRedirects != 0;
            request.Timeout = timeout > 0 ? timeout * 1000 : System.Threading.Timeout.Infinite;
            request.ReadWriteTimeout = request.Timeout;
            request.AutomaticDecompression = allowCompression ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None;
            if (!StringUtil.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            if (!StringUtil.IsNullOrEmpty(accept))
            {
                request.Accept = accept;
            }
            if (!StringUtil.IsNullOrEmpty(contentType))
            {
                request.ContentType = contentType;
            }
            if (!StringUtil.IsNullOrEmpty(referer))
            {
                request.Referer = referer;
            }
            if (!StringUtil.IsNullOrEmpty(ifModifiedSince))
            {
                request.Headers[HttpRequestHeader.IfModifiedSince] = ifModifiedSince;
            }
            if (!StringUtil.IsNullOrEmpty(authorization))
            {
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            else if (!StringUtil.IsNullOrEmpty(user) || !StringUtil.IsNullOrEmpty(password))
            {
                if (authScheme == 0)
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                }
                else if (authScheme != 3)
                {
                    request.Credentials = new NetworkCredential(user, password);
                }
            }
            else if (authScheme == 4 || authScheme == 5)
            {
                request.UseDefaultCredentials = true;
            }
            if (cookies.Count > 0)
            {
                StringBuilder cookieHeader = new StringBuilder();
                IReadable names = cookies.GetKeys();
                while (names.HasValue())
                {
                    string name = (string)names.GetValueObject();
                    if (cookieHeader.Length > 0)
                    {
                        cookieHeader.Append("; ");
                    }
                    cookieHeader.Append(name).Append("=").Append(cookies.Get(name));
                }
                request.Headers[HttpRequestHeader.Cookie] = cookieHeader.ToString();
            }
            foreach (string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    SetHeader(request, line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            if (!StringUtil.IsNullOrEmpty(settings.Get("proxyauthorization")))
            {
                request.Headers["Proxy-Authorization"] = settings.Get("proxyauthorization");
            }
            request.Proxy = CreateProxy();
            if (clientCertificate != null)
            {
                request.ClientCertificates.Add(clientCertificate);
            }
            if (!StringUtil.IsNullOrEmpty(localHost))
            {
                IPAddress local = IPAddress.Parse(localHost);
                request.ServicePoint.BindIPEndPointDelegate = delegate(ServicePoint point, IPEndPoint remote, int retryCount)
                {
                    return new IPEndPoint(local, 0);
                };
            }
        }

        /// <summary>
        /// Headers HttpWebRequest keeps as properties are set through them.
        /// </summary>
        private static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLower())
            {
                case "accept":
                    request.Accept = value;
                    break;
                case "content-type":
                    request.ContentType = value;
                    break;
                case "user-agent":
                    request.UserAgent = value;
                    break;
                case "referer":
                    request.Referer = value;
                    break;
                case "expect":
                    request.Expect = value;
                    break;
                case "host":
                    request.Host = value;
                    break;
                case "connection":
                    request.KeepAlive = !value.Equals("close", StringComparison.OrdinalIgnoreCase);
                    break;
                case "content-length":
                    break;
                default:
                    request.Headers[name] = value;
                    break;
            }
        }

        /// <summary>
        /// No proxy unless one is set: a named proxy, a tunnelling firewall, or the system's
        /// settings when auto-detection is on.
        /// </summary>
        private IWebProxy CreateProxy()
        {
            if (!StringUtil.IsNullOrEmpty(firewallServer) && firewallType != 0)
            {
                if (firewallType != 1)
                {
                    throw new AdapterException(new CodedException(ErrorHttpProtocol, "SOCKS firewalls are not supported by this HTTP client."));
                }
                WebProxy tunnel = new WebProxy(firewallServer, firewallPort);
                if (!StringUtil.IsNullOrEmpty(firewallUser))
                {
                    tunnel.Credentials = new NetworkCredential(firewallUser, firewallPassword);
                }
                return tunnel;
            }
            if (!StringUtil.IsNullOrEmpty(proxyServer))
            {
                WebProxy proxy = new WebProxy(proxyServer, proxyPort > 0 ? proxyPort : 80);
                string exceptions = settings.Get("proxyexceptionslist");
                if (!StringUtil.IsNullOrEmpty(exceptions))
                {
                    proxy.BypassList = exceptions.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
                if (!StringUtil.IsNullOrEmpty(proxyUser) && proxyAuthScheme != 3)
                {
                    proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
                }
                return proxy;
            }
            if (proxyAutoDetect)
            {
                return WebRequest.DefaultWebProxy;
            }
            return null;
        }

        private void WriteBody(HttpWebRequest request, string verb)
        {
            byte[] body = postData;
            if (uploadStream != null)
            {
                MemoryStream copy = new MemoryStream();
                uploadStream.CopyTo(copy);
                body = copy.ToArray();
            }
            bool sendsBody = !(verb == "GET" || verb == "HEAD") && body != null;
            RecordSentHeaders(request, verb, sendsBody ? body.Length : 0);
            if (sink != null)
            {
                sink.OnRequestStarted(0);
            }
            if (sendsBody)
            {
                request.ContentLength = body.Length;
                try
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (WebException ex)
                {
                    throw ToAdapterException(ex);
                }
                if (sink != null && body.Length > 0)
                {
                    sink.OnDataReceived(0, body.Length, 100, body);
                }
            }
            if (sink != null)
            {
                sink.OnRequestComplete(0);
            }
        }

        private void RecordSentHeaders(HttpWebRequest request, string verb, int length)
        {
            sentHeaders = new StringBuilder();
            sentHeaders.Append(verb).Append(" ").Append(request.RequestUri.PathAndQuery).Append(" HTTP/").Append(httpVersion).Append("\r\n");
            sentHeaders.Append("Host: ").Append(request.RequestUri.Authority).Append("\r\n");
            foreach (string name in request.Headers.AllKeys)
            {
                sentHeaders.Append(name).Append(": ").Append(request.Headers[name]).Append("\r\n");
            }
            if (length > 0)
            {
                sentHeaders.Append("Content-Length: ").Append(length).Append("\r\n");
            }
        }

        private void ReadReply(HttpWebResponse response)
        {
            string version = response.ProtocolVersion.ToString();
            int status = (int)response.StatusCode;
            statusLine = "HTTP/" + version + " " + status + " " + response.StatusDescription;
            if (sink != null)
            {
                sink.OnResponseStatus(version, status, response.StatusDescription);
            }
            foreach (string name in response.Headers.AllKeys)
            {
                foreach (string value in response.Headers.GetValues(name))
                {
                    receivedHeaders.Append(name).Append(": ").Append(value).Append("\r\n");
                    if (sink != null)
                    {
                        sink.OnHeaderReceived(name, value);
                    }
                }
            }
            if (sink != null)
            {
                foreach (Cookie cookie in ParseCookies(response))
                {
                    sink.OnCookieSet(cookie.Name, cookie.Value, cookie.Expires == DateTime.MinValue ? "" : cookie.Expires.ToUniversalTime().ToString("R"), cookie.Domain, cookie.Path, cookie.Secure);
                }
                sink.OnRequestStarted(1);
            }
            long length = response.ContentLength;
            FileStream file = StringUtil.IsNullOrEmpty(localFile) || status >= 300 ? null : new FileStream(localFile, FileMode.Create, FileAccess.Write);
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                        bytesTransferred += read;
                        if (transferLimit <= 0 || transferredData.Length < transferLimit)
                        {
                            int keep = transferLimit <= 0 ? read : (int)Math.Min(read, transferLimit - transferredData.Length);
                            transferredData.Write(chunk, 0, keep);
                        }
                        if (file != null)
                        {
                            file.Write(chunk, 0, read);
                        }
                        if (sink != null)
                        {
                            int percent = length > 0 ? (int)(bytesTransferred * 100 / length) : -1;
                            sink.OnDataReceived(1, bytesTransferred, percent, chunk);
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                throw new AdapterException(new CodedException(ErrorConnection, "Connection failed: " + ex.Message));
            }
            catch (WebException ex)
            {
                throw ToAdapterException(ex);
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
            if (sink != null)
            {
                sink.OnRequestComplete(1);
            }
        }

        private static CookieCollection ParseCookies(HttpWebResponse response)
        {
            CookieContainer container = new CookieContainer();
            string setCookie = response.Headers[HttpResponseHeader.SetCookie];
            if (!StringUtil.IsNullOrEmpty(setCookie))
            {
                try
                {
                    container.SetCookies(response.ResponseUri, setCookie);
                }
                catch (CookieException)
                {
                }
            }
            return container.GetCookies(response.ResponseUri);
        }

        private static AdapterException ToAdapterException(WebException ex)
        {
            if (ex.Status == WebExceptionStatus.Timeout)
            {
                return new AdapterException(new CodedException(ErrorTimeout, "Timeout. Please try again."));
            }
            if (ex.Status == WebExceptionStatus.RequestCanceled)
            {
                return new AdapterException(new CodedException(ErrorConnection, "Connection Closed: the request was interrupted."));
            }
            return new AdapterException(new CodedException(ErrorConnection, "Connection failed: " + ex.Message));
        }

        #endregion
    }
}
