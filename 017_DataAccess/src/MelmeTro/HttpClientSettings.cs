/*
 * Carries the options for one HTTP request as public fields: target, method, credentials, headers,
 * timeout, SSL protocol selection and proxy details. The static constructor registers the resource
 * resolver and then sets the three authorization-scheme codes to 0, 1 and 2.
 */
namespace MelmeTro {
    public class HttpClientSettings {
        public static int AUTHORIZATIONSCHEME_BASIC;
        public static int AUTHORIZATIONSCHEME_DIGEST;
        public static int AUTHORIZATIONSCHEME_NTLM;
        /// <summary>
        /// Starts at -1, which matches none of the three scheme codes.
        /// </summary>
        public int auth = -1;
        public string otherHeaders = null;
        public string password = null;
        public string method = null;
        public string url = null;
        public string user = null;
        public string authtoken = null;
        public int timeout = 60;
        public int sslEnabledProtocols = -1;
        public string proxy_type = null;
        public string proxy_server = null;
        public string proxy_user = null;
        public string proxy_port = null;
        public string proxy_password = null;
        public string proxy_auto = null;
        public string proxy_authscheme = null;
        public string proxy_ssl = null;
        public HttpClientSettings() {
        }
        static HttpClientSettings() {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
            AUTHORIZATIONSCHEME_BASIC = 0;
            AUTHORIZATIONSCHEME_DIGEST = 1;
            AUTHORIZATIONSCHEME_NTLM = 2;
        }
    }
}
