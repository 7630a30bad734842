/*
 * Builds OAuth 1.0 and 2.0 client requests. One shared parameter list of name/value settings feeds
 * every output: a signed OAuth 1.0 Authorization header or query string, an OAuth 2.0 form body, a
 * bearer value, or an authorization URL. Every token request goes through ExecuteTokenRequest,
 * which signs OAuth 1.0 posts, stores the raw reply and passes it to ParseResponse. ParseResponse
 * clears the list, refills it from a JSON, XML or form-encoded reply, and copies oauth_token or
 * access_token into the access token. Values already in the list take precedence over the defaults
 * that AddParameterIfMissing supplies. NullWebEvents is an event sink that ignores events but
 * marks content as handled, and HmacHelper computes a keyed hash over a 64-byte block.
 */
namespace App.Messaging {
    using System;
    using System.Text;
    using System.Security.Cryptography;
    /// <summary>
    /// Keeps every setting in instance fields, with no locking. Each token request overwrites the
    /// parameter list, lastResponseBody and lastResponseHeaders.
    /// </summary>
    internal class OAuthClient {
        public const int StatusCode801 = 801;
        public const int StatusCode802 = 802;
        public const int StatusCode803 = 803;
        public const int StatusCode804 = 804;
        public const int StatusCode805 = 805;
        public const int StatusCode806 = 806;
        public const int StatusCode807 = 807;
        public const int StatusCode808 = 808;
        public const int StatusCode809 = 809;
        public const int StatusCode810 = 810;
        public const int StatusCode811 = 811;
        public const int StatusCode812 = 812;
        /// <summary>
        /// Values stored in oauthVersion. Code tests only for OAuthVersion1, so any other stored
        /// value behaves as 2.0.
        /// </summary>
        private const int OAuthVersion1 = 1;
        private const int OAuthVersion2 = 2;
        /// <summary>
        /// Grant codes stored in grantType. GrantClient, GrantRefresh and GrantWebServer continue
        /// the same numbering below at 3, 4 and 5.
        /// </summary>
        private const int GrantCode = 0;
        private const int GrantPassword = 1;
        private const int GrantImplicit = 2;
        /// <summary>
        /// Read only by GetAuthorizationValue, where only the bearer type produces a header value.
        /// </summary>
        private const int TokenTypeBearer = 0;
        private const int TokenTypeMac = 1;
        /// <summary>
        /// These indices are the same numbers the switch in GetSignatureMethodName maps back to
        /// names.
        /// </summary>
        private const int SignatureHmacSha1 = 0;
        private const int SignatureRsaSha1 = 1;
        private const int SignaturePlaintext = 2;
        private const int GrantClient = 3;
        private const int GrantRefresh = 4;
        private const int GrantWebServer = 5;
        /// <summary>
        /// Any value other than PlacementHeader is reported and treated as URL placement.
        /// </summary>
        private const int PlacementHeader = 0;
        private const int PlacementUrl = 1;
        private const string EmptyString = "";
        private string redirectUri;
        private string consumerKey;
        private string consumerSecret;
        /// <summary>
        /// Read only in the JWT assertion branch of RequestAccessToken, where it adds client_id and
        /// client_secret to the body.
        /// </summary>
        private bool sendClientCredentials;
        private int signatureMethod;
        private string accessToken;
        private string requestUrl;
        private string assertion;
        /// <summary>
        /// When true, an OAuth 2.0 access-token request sends the assertion as a JWT bearer grant
        /// and skips every grant-type check.
        /// </summary>
        private bool useAssertion;
        private int parameterPlacement;
        private int grantType;
        private JsonReader2 jsonReader;
        private XmlNavigator2 xmlNavigator;
        private int tokenType;
        private string userAgent;
        /// <summary>
        /// Bytes that the RSA-SHA1 path Base64-encodes as oauth_signature. When null, they are
        /// produced by RsaSignatureBuilder and stored here, so later calls reuse them.
        /// </summary>
        private byte[] rsaKey;
        private string rsaKeyId;
        private string tokenSecret;
        private string signingSecret;
        private string scope;
        /// <summary>
        /// Stays null when the client is built without a context. The log accessors tolerate that,
        /// and CreateRequestConfig then returns null.
        /// </summary>
        private DataRow2 config;
        /// <summary>
        /// A form-encoded body set here is merged into the OAuth 1.0 signature base string and sent
        /// as the body of RequestAccessToken.
        /// </summary>
        private string requestBody;
        private string requestContentType;
        /// <summary>
        /// Holds whatever text the last token request produced, even when it failed.
        /// </summary>
        private string lastResponseBody;
        private string lastResponseHeaders;
        /// <summary>
        /// Shared by signing, body building and URL building, and refilled with response fields by
        /// ParseResponse. Entries created by the setters are enabled, while parsed entries are
        /// checked later through IsEnabled.
        /// </summary>
        private ObjectList3 parameters = new ObjectList3();
        /// <summary>
        /// Starts at 1.0; ResetDefaults also sets it back to 1.0.
        /// </summary>
        private int oauthVersion = 1;
        /// <summary>
        /// When context is null, config stays null. Otherwise a new item receives the attributes of
        /// the context's input item before the defaults are applied.
        /// </summary>
        public OAuthClient(RequestContext3 context) {
            jsonReader = new JsonReader2();
            xmlNavigator = new XmlNavigator2();
            if (context != null) {
                config = context.CreateItem();
                StringUtil.CopyAttributes(context.GetInputItem(), config, false);
            }
            ResetDefaults();
        }
        /// <summary>
        /// Ignored without error when the client has no config.
        /// </summary>
        public void SetConfigValue(string name, string value) {
            if (config != null) {
                config.SetAttributeValue(name, value);
            }
        }
        public string GetConsumerKey() {
            return consumerKey;
        }

        public void SetConsumerKey(string value) {
            consumerKey = value;
        }

        public string GetConsumerSecret() {
            return consumerSecret;
        }

        public void SetConsumerSecret(string value) {
            consumerSecret = value;
        }

        public ObjectList3 GetParameters() {
            return parameters;
        }

        public int GetParameterCount() {
            return parameters.Size();
        }

        /// <summary>
        /// Indexes straight into the shared list, which after a token request holds the parsed
        /// response fields. The cast holds for every entry this class adds, since they are all
        /// NamedSetting objects.
        /// </summary>
        public string GetParameterName(int index) {
            return ((NamedSetting)(parameters.Get(index))).GetName();
        }

        public string GetParameterValue(int index) {
            return ((NamedSetting)(parameters.Get(index))).GetValue();
        }

        public int GetSignatureMethodIndex() {
            return signatureMethod;
        }

        public string GetLastResponseBody() {
            return lastResponseBody;
        }

        public string GetLastResponseHeaders() {
            return lastResponseHeaders;
        }

        /// <summary>
        /// Maps indices 0 to 2 to names. Any other index throws here, and so also inside
        /// BuildOAuth1Authorization, which asks for the name while signing.
        /// </summary>
        public string GetSignatureMethodName() {
            switch (signatureMethod) {
            case 0:
                return "HMAC-SHA1";
            case 1:
                return "RSA-SHA1";
            case 2:
                return "PLAINTEXT";
            default:
                throw new WrappedException2(OAuthErrorMessages.FormatMessage("Unknown signature method.", Array.Empty<object>()));
            }
        }

        /// <summary>
        /// Matching ignores case, so "hmac-sha1" selects index 0. A null or unrecognized name
        /// throws and leaves the current method unchanged.
        /// </summary>
        public void SetSignatureMethodName(string name) {
            if (name != null) {
                name = name.ToUpper();
                if (name.Equals("HMAC-SHA1")) {
                    signatureMethod = 0;
                    return;
                } else if (name.Equals("RSA-SHA1")) {
                    signatureMethod = 1;
                    return;
                } else if (name.Equals("PLAINTEXT")) {
                    signatureMethod = 2;
                    return;
                }
            }
            throw new WrappedException2(OAuthErrorMessages.FormatMessage("Unknown signature method.", Array.Empty<object>()));
        }

        /// <summary>
        /// No range check, so an out-of-range value only fails later, when a name is needed.
        /// </summary>
        public void SetSignatureMethodIndex(int value) {
            signatureMethod = value;
        }

        public byte[] GetRsaKey() {
            return rsaKey;
        }

        public void SetRsaKey(byte[] value) {
            rsaKey = value;
        }

        public string GetRsaKeyId() {
            return rsaKeyId;
        }

        public void SetRsaKeyId(string value) {
            rsaKeyId = value;
        }

        public string GetTokenSecret() {
            return tokenSecret;
        }

        /// <summary>
        /// Passed only to RsaSignatureBuilder when the RSA-SHA1 signature is first produced.
        /// </summary>
        public void SetTokenSecret(string value) {
            tokenSecret = value;
        }

        public string GetSigningSecret() {
            return signingSecret;
        }

        public void SetSigningSecret(string value) {
            signingSecret = value;
        }

        /// <summary>
        /// Sent to RsaSignatureBuilder, where an empty scope is replaced by "*".
        /// </summary>
        public string GetScope() {
            return scope;
        }

        public void SetScope(string value) {
            scope = value;
        }

        public string GetAccessToken() {
            return accessToken;
        }

        /// <summary>
        /// Also overwritten by ParseResponse whenever a response carries oauth_token or
        /// access_token.
        /// </summary>
        public void SetAccessToken(string value) {
            accessToken = value;
        }

        public string GetRequestUrl() {
            return requestUrl;
        }

        public void SetRequestUrl(string value) {
            requestUrl = value;
        }

        /// <summary>
        /// Any stored value other than 1 reports "2.0".
        /// </summary>
        public string GetOAuthVersion() {
            if (oauthVersion != OAuthVersion1) {
                return "2.0";
            }
            return "1.0";
        }

        /// <summary>
        /// Only the first character decides. "1.0a" gives version 1, while "2.0", "3" or an empty
        /// string give version 2, and null throws a NullReferenceException.
        /// </summary>
        public void SetOAuthVersion(string value) {
            oauthVersion = ((value.StartsWith("1") ? OAuthVersion1 : OAuthVersion2));
        }

        public bool GetUseAssertion() {
            return useAssertion;
        }

        public void SetUseAssertion(bool value) {
            useAssertion = value;
        }

        public string GetAssertion() {
            return assertion;
        }

        public void SetAssertion(string value) {
            assertion = value;
        }

        public void SetRedirectUri(string value) {
            redirectUri = value;
        }

        public string GetRedirectUri() {
            return redirectUri;
        }

        /// <summary>
        /// Matching ignores case. An unrecognized name leaves grantType unchanged, and a null name
        /// throws a NullReferenceException from ToLower.
        /// </summary>
        public void SetGrantType(string name) {
            name = name.ToLower();
            if (name.Equals("code")) {
                grantType = GrantCode;
                return;
            } else if (name.Equals("implicit")) {
                grantType = GrantImplicit;
                return;
            } else if (name.Equals("password")) {
                grantType = GrantPassword;
                return;
            } else if (name.Equals("client")) {
                grantType = GrantClient;
                return;
            } else if (name.Equals("refresh")) {
                grantType = GrantRefresh;
                return;
            } else if (name.Equals("web_server")) {
                grantType = GrantWebServer;
                return;
            } else {
                return;
            }
        }

        /// <summary>
        /// The default branch covers every value without a case, which includes the web_server
        /// grant, so that grant reports "Unknown".
        /// </summary>
        public string GetGrantTypeName() {
            switch (grantType) {
            case GrantCode:
                return "Code";
            case GrantImplicit:
                return "Implicit";
            case GrantPassword:
                return "Password";
            case GrantClient:
                return "Client";
            case GrantRefresh:
                return "Refresh";
            default:
                return "Unknown";
            }
        }

        /// <summary>
        /// Matching ignores case. Unrecognized names leave the token type as it was, and null
        /// throws a NullReferenceException.
        /// </summary>
        public void SetTokenType(string name) {
            name = name.ToLower();
            if (name.Equals("bearer")) {
                tokenType = TokenTypeBearer;
                return;
            } else if (name.Equals("mac")) {
                tokenType = TokenTypeMac;
                return;
            } else {
                return;
            }
        }
        public string GetTokenTypeName() {
            switch (tokenType) {
            case TokenTypeBearer:
                return "Bearer";
            case TokenTypeMac:
                return "MAC";
            default:
                return "Unknown";
            }
        }
        public string GetParameterPlacement() {
            if (parameterPlacement != PlacementHeader) {
                return "URL";
            }
            return "Header";
        }
        /// <summary>
        /// "url" in any case selects URL placement, and any other non-null text selects the header.
        /// Null leaves the placement unchanged.
        /// </summary>
        public void SetParameterPlacement(string placement) {
            if (placement != null) {
                parameterPlacement = ((placement.ToLower().Equals("url")) ? PlacementUrl : PlacementHeader);
            }
            return;
        }
        public string GetUserAgent() {
            return userAgent;
        }
        public void SetUserAgent(string value) {
            userAgent = value;
        }
        /// <summary>
        /// With no config, the NullReferenceException is caught and null is returned; any other
        /// lookup failure also gives null.
        /// </summary>
        public string GetLogFile() {
            try {
                return config.GetValue("logfile");
            } catch (Exception e) {
                return null;
            }
        }
        /// <summary>
        /// Does nothing without a config, and any failure while storing the value is swallowed.
        /// </summary>
        public void SetLogFile(string path) {
            if (config != null) {
                try {
                    config.SetAttributeValue("logfile", path);
                } catch (Exception e) {
                    return;
                }
            }
            return;
        }
        public string GetVerbosity() {
            try {
                return config.GetValue("verbosity");
            } catch (Exception e) {
                return null;
            }
        }
        public void SetVerbosity(string level) {
            if (config != null) {
                try {
                    config.SetAttributeValue("verbosity", level);
                } catch (Exception e) {
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// A missing or unparsable value reads as false, as does a client with no config.
        /// </summary>
        public bool GetHideRequestFromLog() {
            try {
                return StringUtil.ParseBool(config.GetValue("hiderequestfromlogfile"), false);
            } catch (Exception e) {
                return false;
            }
        }
        public void SetHideRequestFromLog(bool hide) {
            if (config != null) {
                try {
                    config.SetAttributeValue("hiderequestfromlogfile", (hide ? "true" : "false"));
                } catch (Exception e) {
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// Seconds since 1970-01-01 UTC. Subtracting DateTime values ignores their Kind, so the
        /// epoch with unspecified kind still lines up with UtcNow. The cast drops the fraction, so
        /// 1.9 seconds past the epoch gives 1.
        /// </summary>
        public long GetUnixTimestamp() {
            DateTime epoch = new DateTime(1970, 1, 1);
            return (long)(DateTime.UtcNow - epoch).TotalSeconds;
        }
        /// <summary>
        /// Public view of the OAuth 1.0 base string for the current parameters. The RSA-SHA1
        /// signing path also goes through it.
        /// </summary>
        public string GetSignatureBaseString(string method, string url) {
            return BuildSignatureBaseString(method, url);
        }
        /// <summary>
        /// Resets only the fields listed here. Secrets, assertion, RSA values, scope, user agent
        /// and the preset request body keep their values.
        /// </summary>
        private void ResetDefaults() {
            redirectUri = EmptyString;
            consumerKey = EmptyString;
            consumerSecret = EmptyString;
            parameters.Clear();
            signatureMethod = SignatureHmacSha1;
            accessToken = EmptyString;
            requestUrl = EmptyString;
            oauthVersion = OAuthVersion1;
            parameterPlacement = PlacementHeader;
            grantType = GrantCode;
            tokenType = TokenTypeBearer;
        }

        /// <summary>
        /// Only the searched name is lowercased; stored names are compared exactly. A setting
        /// stored as "OAuth_Token" is never found, so AddParameterIfMissing would add a second
        /// "oauth_token". The enabled flag must also match, so response entries never block or
        /// satisfy a lookup for request parameters.
        /// </summary>
        private int FindParameter(string name, bool enabled) {
            name = name.ToLower();
            for (int i = 0; i < (parameters.Size()); ++i) {
                NamedSetting setting = (NamedSetting)(parameters.Get(i));
                if ((setting.IsEnabled() == enabled) && setting.GetName().Equals(name)) {
                    return i;
                }
            }
            return -1;
        }

        private void AddParameterIfMissing(string name, string value) {
            // Adds nothing when an enabled entry with that name exists or when the value is null
            // or empty. Values the caller set earlier win, and an empty access token means no
            // oauth_token is sent at all.
            if ((FindParameter(name, true) < 0) && !(StringUtil.IsNullOrEmpty(value))) {
                parameters.Add(new NamedSetting(name, value));
            }
        }

        /// <summary>
        /// Orders "name=value" strings in place for the signature base string. An adjacent pair is
        /// swapped when the left name is ordinally greater, or, for equal names, when the left
        /// value is. For example, "b=1", "a=2", "a=1" ends as "a=1", "a=2", "b=1". Each outer pass
        /// moves the smallest remaining entry down to position i, so the cost grows with the square
        /// of the list size.
        /// </summary>
        private void SortParameters(ObjectList3 list) {
            for (int count = list.Size(), i = 0; i < count; ++i) {
                for (int j = (count - 1); j > i; --j) {
                    string previous = (string)(list.Size((j - 1)));
                    string current = (string)(list.Get(j));
                    // Only the first '=' separates name from value, so "k=a=b" has name "k" and
                    // value "a=b". A string without '=' counts as a name with an empty value.
                    int previousEquals = previous.IndexOf("=");
                    string previousName;
                    string previousValue;
                    if (previousEquals != -1) {
                        previousName = StringHelper.Substring(previous, 0, previousEquals);
                        previousValue = StringHelper.Substring(previous, (previousEquals + 1));
                    } else {
                        previousName = previous;
                        previousValue = EmptyString;
                    }
                    int currentEquals = current.IndexOf("=");
                    string currentName, currentValue;
                    if (currentEquals != -1) {
                        currentName = StringHelper.Substring(current, 0, currentEquals);
                        currentValue = StringHelper.Substring(current, (currentEquals + 1));
                    } else {
                        currentName = current;
                        currentValue = EmptyString;
                    }
                    if (previousEquals == -1) {
                        list.SetAt((previous + "="), (j - 1));
                    }
                    if (currentEquals == -1) {
                        list.SetAt((current + "="), j);
                    }
                    if (!(previousName.Equals(currentName))) {
                        // CompareOrdinal compares raw character codes, so uppercase letters sort
                        // before lowercase: "B" comes before "a".
                        if (String.CompareOrdinal(previousName, currentName) > 0) {
                            list.SetAt(current, (j - 1));
                            list.SetAt(previous, j);
                        }
                    } else if (String.CompareOrdinal(previousValue, currentValue) > 0) {
                        list.SetAt(current, (j - 1));
                        list.SetAt(previous, j);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Appends to target without clearing it, which is why callers clear their scratch list
        /// before each use. A null split result adds nothing.
        /// </summary>
        private void SplitInto(string text, string separator, ObjectList3 target) {
            string[] parts = StringUtil.Split(text, separator);
            if (parts != null) {
                for (int i = 0; i < (parts.Length); ++i) {
                    target.Add(parts[i]);
                }
            }
            return;
        }

        private string BuildSignatureBaseString(string method, string url) {
            TextBuilder builder = new TextBuilder();
            builder.Append(method.ToUpper());
            builder.Append("&");
            int index = url.IndexOf("://");
            if (index < 0) {
                url = "http://" + url;
                index = 4;
            }
            index += 3;
            string scheme = StringHelper.Substring(url, 0, index).ToLower();
            if (!(scheme.Equals("http://")) && !(scheme.Equals("https://"))) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Invalid URL.", Array.Empty<object>());
            }
            builder.Append(UrlEncoder.t(scheme));
            url = StringHelper.Substring(url, index);
            index = url.IndexOf("/");
            if (index < 0) {
                index = url.IndexOf("?");
            }
            if (index < 0) {
                index = url.Length;
            }
            string host = StringHelper.Substring(url, 0, index).ToLower();
            if (host.Length <= 0) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Invalid URL.", Array.Empty<object>());
            }
            url = ((index < (url.Length)) ? StringHelper.Substring(url, index) : EmptyString);
            index = host.IndexOf(":");
            // Only the default port of the scheme is dropped. "api.host:443" under https becomes
            // "api.host", while ":8443", or ":80" under https, stays.
            if (index > 0) {
                if ((scheme.Equals("http://") && (StringHelper.Substring(host, (index + 1)).Equals("80"))) || (scheme.Equals("https://") && (StringHelper.Substring(host, (index + 1)).Equals("443")))) {
                    host = StringHelper.Substring(host, 0, index);
                }
            }
            builder.Append(UrlEncoder.t(host));
            string query = EmptyString;
            // The path is encoded up to the first '?', and everything after it is kept raw as the
            // query for the parameter part.
            if (url.Length > 0) {
                index = url.IndexOf("?");
                if (index < 0) {
                    builder.Append(UrlEncoder.t(url));
                } else {
                    builder.Append(UrlEncoder.t(StringHelper.Substring(url, 0, index)));
                    query = StringHelper.Substring(url, (index + 1));
                }
            }
            builder.Append("&");
            ObjectList3 pairs = new ObjectList3();
            for (int i = 0; i < (parameters.Size()); ++i) {
                NamedSetting setting = (NamedSetting)(parameters.Get(i));
                // Disabled entries and "realm" are left out. Names and values of the rest go
                // through UrlEncoder.t, while query and body pairs below are added as they appear.
                if ((setting.IsEnabled()) && !(setting.GetName().Equals("realm"))) {
                    pairs.Add((((string)(UrlEncoder.t(setting.GetName()))) + "=" + ((string)(UrlEncoder.t(setting.GetValue())))));
                }
            }
            // The preset body joins the query only when both are set and the content type equals
            // "application/x-www-form-urlencoded" ignoring case. A type with a charset suffix does
            // not match.
            if ((!(StringUtil.IsNullOrEmpty(requestBody)) && !(StringUtil.IsNullOrEmpty(requestContentType))) && requestContentType.ToLower().Equals("application/x-www-form-urlencoded")) {
                if (query.Length > 0) {
                    query += "&";
                }
                query += requestBody;
            }
            if (query.Length > 0) {
                ObjectList3 queryParts = new ObjectList3();
                SplitInto(query, "&", queryParts);
                ObjectList3 keyValue = new ObjectList3();
                for (int i = 0; i < (queryParts.Size()); ++i) {
                    keyValue.Clear();
                    // Each query piece is rebuilt from the first two parts StringUtil.Split
                    // returns. With a single part the value is empty, giving "name=".
                    SplitInto((string)(queryParts.Get(i)), "=", keyValue);
                    if (keyValue.Size() >= 1) {
                        pairs.Add((((string)(keyValue.Get(0))) + "=" + ((keyValue.Size() >= 2) ? ((string)(keyValue.Get(1))) : EmptyString)));
                    }
                }
            }
            if ((pairs.Size()) > 0) {
                TextBuilder normalized = new TextBuilder();
                SortParameters(pairs);
                for (int i = 0; i < (pairs.Size()); ++i) {
                    // A '+' in any pair is written as "%20" before the joined text is passed
                    // through UrlEncoder.t as a whole.
                    normalized.Append(StringUtil.Replace((string)(pairs.Get(i)), "+", "%20"));
                    if (i != ((pairs.Size()) - 1)) {
                        normalized.Append("&");
                    }
                }
                builder.Append(UrlEncoder.t(normalized.ToString()));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Adds the oauth_* defaults and a signature to the shared list, then writes every enabled
        /// entry as a header or query string. The result is a header value for PlacementHeader and
        /// a query fragment otherwise.
        /// </summary>
        private string BuildOAuth1Authorization(string method, string url, int placement) {
            AddParameterIfMissing("oauth_token", accessToken);
            AddParameterIfMissing("oauth_version", GetOAuthVersion());
            AddParameterIfMissing("oauth_signature_method", (GetSignatureMethodName()));
            AddParameterIfMissing("oauth_consumer_key", (GetConsumerKey()));
            // Timestamp and nonce are added only when missing, so they stay in the list until it
            // is cleared. A second call before a token request resets the list reuses them and the
            // earlier signature.
            AddParameterIfMissing("oauth_timestamp", ("" + GetUnixTimestamp()));
            AddParameterIfMissing("oauth_nonce", StringUtil.NewNonce());
            string encodedSecret = StringUtil.PercentEncode(StringUtil.UrlDecode(GetRequestUrl().Replace("+", "%2B")), true);
            // PLAINTEXT sends the key string itself as the signature, and no base string is built.
            if (signatureMethod == SignaturePlaintext) {
                AddParameterIfMissing("oauth_signature", (GetConsumerSecret() + "&" + encodedSecret));
            } else {
                // On a first call oauth_signature is not in the list yet, so it is not part of the
                // text it signs. It is added only after the base string is built.
                byte[] baseBytes = StringUtil.GetUtf8Bytes(BuildSignatureBaseString(method, url));
                if (signatureMethod == SignatureHmacSha1) {
                    byte[] keyBytes = StringUtil.GetUtf8Bytes(GetConsumerSecret() + "&" + encodedSecret);
                    try {
                       // Two separate SHA1 instances are created: one shortens or pads the key to
                       // the 64-byte block, the other computes the keyed hash. The result is
                       // Base64-encoded, and any failure here becomes an OAuthException.
                       AddParameterIfMissing("oauth_signature", StringUtil.ToBase64(HmacHelper.ComputeHmac(System.Security.Cryptography.HashAlgorithm.Create("SHA1"),HmacHelper.NormalizeKey(System.Security.Cryptography.HashAlgorithm.Create("SHA1"), keyBytes), baseBytes)));
                    } catch (Exception e) {
                        throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Cryptographic packages not available, unable to compute HMAC.", Array.Empty<object>());
                    }
                } else if (signatureMethod == SignatureRsaSha1) {
                    // The RSA signature bytes are produced only when none are stored. Once
                    // SetRsaKey keeps them, later calls, even for other URLs, reuse the same bytes
                    // until the key is set to null again.
                    if ((GetRsaKey()) == null) {
                        RsaSignatureBuilder signer = new RsaSignatureBuilder();
                        signer.SU(GetSignatureBaseString(method, url));
                        signer.Sq(0);
                        signer.v();
                        signer.E(GetRsaKeyId());
                        signer.SS(GetTokenSecret());
                        signer.r(GetSigningSecret());
                        signer.Sy(StringUtil.DefaultIfEmpty(GetScope(), "*"));
                        signer.AI();
                        SetRsaKey(signer.hf());
                    }
                    try {
                       AddParameterIfMissing("oauth_signature", StringUtil.ToBase64(GetRsaKey()));
                    } catch (Exception e) {
                        throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Unable to set the oauth signature.", Array.Empty<object>());
                    }
                }
            }
            // Header placement yields OAuth a="1",b="2", and URL placement yields a=1&b=2. Each
            // entry ends with the terminator, and the final character is cut off below.
            TextBuilder builder = new TextBuilder();
            String separator = "=\"";
           
            String terminator = "\",";
            if (placement == PlacementHeader) {
                builder.Append("OAuth ");
            } else if (placement == PlacementUrl) {
                separator = "=";
                terminator = "&";
            }
            for (int i = 0; i < (parameters.Size()); ++i) {
                NamedSetting setting = (NamedSetting)(parameters.Get(i));
                if (setting.IsEnabled()) {
                    builder.Append(setting.GetName());
                    builder.Append(separator);
                    builder.Append(UrlEncoder.t(setting.GetValue()));
                    builder.Append(terminator);
                }
            }
            // Drops the trailing comma or ampersand. With no enabled entries in header placement,
            // "OAuth " loses its space and the result is "OAuth".
            return StringHelper.Substring(builder, 0, ((builder.Length) - 1));
        }

        /// <summary>
        /// Signs only OAuth 1.0 requests, always as POST in header placement; OAuth 2.0 callers set
        /// their own authentication beforehand. A MirorelException is held back so the reply can
        /// still be parsed before it is rethrown.
        /// </summary>
        private void ExecuteTokenRequest(string url, HttpRequestConfig requestConfig, HttpRequestRunner runner) {
            MirorelException error = null;
            string response = null;
            ResponseHandler handler = new ResponseHandler();
            try {
                if (oauthVersion == OAuthVersion1) {
                    requestConfig.SetAuthentication(this.BuildOAuth1Authorization("POST", url, PlacementHeader));
                }
                requestConfig.SetUrl(url);
                response = handler.SendRequest(runner, "POST");
            } catch (MirorelException ex) {
                error = ex;
            } finally {
                // When sending failed before returning text, the handler's collected text is used
                // instead. lastResponseBody is set in the finally block, so it is recorded even
                // for exceptions that are not held back.
                if (response == null) {
                    response = handler.GetText();
                }
                lastResponseBody = response;
            }
            // Runs after the finally block, so the body is already stored even if parsing throws.
            ParseResponse(error, response);
        }

        /// <summary>
        /// Only values that both start and end with a double quote are cut; a quote on one side
        /// alone is left in place.
        /// </summary>
        private string TrimQuotes(string value) {
            if (!(StringUtil.IsNullOrEmpty(value)) && value.StartsWith("\"") && value.EndsWith("\"")) {
                return StringHelper.Substring(value, 1, ((value.Length) - 1));
            }
            return value;
        }

        /// <summary>
        /// Fills the parameter list from the reply and then rethrows any held-back error, so
        /// callers can still read the fields a failed request returned. Only an error with no reply
        /// text is thrown straight away.
        /// </summary>
        private void ParseResponse(MirorelException error, string response) {
            if ((error != null) && (StringUtil.IsNullOrEmpty(response))) {
                throw error;
            }
            // Clearing also discards every request parameter added for this call, including nonce,
            // timestamp and signature, so the next request starts from an empty list.
            parameters.Clear();
            response = response.Trim();
            // The format is chosen from the first character after trimming: '{' means JSON, '<'
            // means XML, and anything else is read as form encoding.
            if (response.StartsWith("{")) {
                jsonReader.BH();
                jsonReader.B(true);
                jsonReader.j(response);
                jsonReader.BL("/");
                for (int i = 0; i < (jsonReader.i()); ++i) {
                    jsonReader.BL((((((string)(jsonReader.Bf()))) + "/" + ((string)(jsonReader.c(i))))));
                    // Entries for which BO returns "NULL", in any case, are skipped. The rest are
                    // stored with quotes trimmed from name and value.
                    if (!(StringUtil.EqualsIgnoreCase(jsonReader.BO(), "NULL"))) {
                        string name = TrimQuotes((string)(jsonReader.BP()));
                        string value = TrimQuotes((string)(jsonReader.BT()));
                        parameters.Add(new NamedSetting(name, value, false));
                    }
                    jsonReader.BL("/");
                }
            } else if (response.StartsWith("<")) {
                xmlNavigator.FlushAndReset();
                xmlNavigator.SetBuildDom(true);
                xmlNavigator.Parse(response);
                xmlNavigator.MoveTo("/");
                for (int i = 0; i < (xmlNavigator.GetChildCount()); ++i) {
                    string name = TrimQuotes((string)(xmlNavigator.GetChildName(i)));
                    string value = TrimQuotes((string)(xmlNavigator.GetChildText(i)));
                    parameters.Add(new NamedSetting(name, value, false));
                }
            } else {
                // The whole reply is URL-decoded before it is split on '&'. "a=1&b=&c" gives a
                // with "1", "b=" with an empty value (an '=' in last place does not count as a
                // separator), and c with an empty value. An empty piece gives an entry with an
                // empty name.
                response = StringUtil.UrlDecode(response);
                ObjectList3 pairs = new ObjectList3();
                SplitInto(response, "&", pairs);
                ObjectList3 keyValue = new ObjectList3();
                for (int i = 0; i < (pairs.Size()); ++i) {
                    keyValue.Clear();
                    string pair = (string)(pairs.Get(i));
                    if ((((pair.IndexOf("=")) > 0) && ((pair.IndexOf("=")) < ((pair.Length) - 1)))) {
                        string name = StringHelper.Substring(pair, 0, pair.IndexOf("="));
                        string value = StringHelper.Substring(pair, ((pair.IndexOf("=")) + 1));
                        keyValue.Add(name);
                        keyValue.Add(value);
                    } else if (!(StringUtil.IsNullOrEmpty(pair))) {
                        keyValue.Add(pair);
                        keyValue.Add("");
                    } else {
                        keyValue.Add("");
                        keyValue.Add("");
                    }
                    parameters.Add(new NamedSetting((string)(keyValue.Get(0)), (string)(keyValue.Get(1)), false));
                }
            }
            // Only disabled entries are scanned, which covers the parsed reply. oauth_token or
            // access_token, matched without regard to case, becomes the access token, and a later
            // match overwrites an earlier one.
            for (int i = 0; i < (parameters.Size()); ++i) {
                NamedSetting setting = (NamedSetting)(parameters.Get(i));
                if (!(setting.IsEnabled())) {
                    string name = setting.GetName().ToLower();
                    if (name.Equals("oauth_token") || name.Equals("access_token")) {
                        SetAccessToken(setting.GetValue());
                    } else if (name.Equals("oauth_token_secret")) {
                        SetRequestUrl(setting.GetValue());
                    }
                }
            }
            // Thrown only after the list is refilled and the token copied, so the parsed fields
            // survive the failure.
            if (error != null) {
                throw error;
            }
        }

        /// <summary>
        /// Updates the first enabled entry with that name, or appends a new one. Because the lookup
        /// lowercases the search name, names with uppercase letters are appended again on every
        /// call.
        /// </summary>
        public void SetParameter(string name, string value) {
            int index = FindParameter(name, true);
            if (index >= 0) {
                ((NamedSetting)(parameters.Get(index))).SetValue(value);
            } else {
                parameters.Add(new NamedSetting(name, value));
            }
            return;
        }

        /// <summary>
        /// Returns the UTF-8 SHA-256 digest as 64 lowercase hex characters. Any exception,
        /// including one from a null input, yields an empty string.
        /// </summary>
        public static string Sha256Hex(string text) {
            try {
                System.Security.Cryptography.SHA256Managed sha = new System.Security.Cryptography.SHA256Managed();
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text), 0, System.Text.Encoding.UTF8.GetByteCount(text));
                TextBuilder builder = new TextBuilder();
                for (int i = 0; i < (hash.Length); ++i) {
                    string hex = hash[i].ToString("x2");
                    if (hex.Length == 1) {
                        builder.Append("0");
                    }
                    builder.Append(hex);
                }
                return builder.ToString();
            } catch (Exception e) {
                return "";
            }
        }
 
       /// <summary>
       /// OAuth 1.0 only checks and adds the verifier, then relies on ExecuteTokenRequest to sign.
       /// OAuth 2.0 builds a form body from the enabled parameters plus overrides. In both cases
       /// the auth state is cleaned up and the runner reset in the finally block.
       /// </summary>
       public void RequestAccessToken(string url, string code, string refreshToken, bool useHash, bool useBasicAuth, PropertyMap headers, PropertyMap options, PropertyMap overrides) {
            HttpRequestConfig requestConfig = CreateRequestConfig(config);
            HttpRequestRunner runner = new HttpRequestRunner(requestConfig);
            // Basic authentication also switches the stored grant type to client credentials. That
            // stays in the field after this call, and it makes the finally block clear the
            // authentication value.
            if (useBasicAuth) {
                requestConfig.SetAuthentication(("Basic " + StringUtil.UrlDecode((consumerKey + ":" + consumerSecret))));
                grantType = GrantClient;
            }
            runner.SetEventListener(new NullWebEvents());
            // The preset body is sent as is for OAuth 1.0; the OAuth 2.0 branch calls
            // SetRequestBody again with the body it builds.
            if (!(StringUtil.IsNullOrEmpty(requestBody))) {
                runner.SetRequestBody(requestBody);
                requestConfig.SetContentType(requestContentType);
            }
            if (headers != null) {
                IReadable headerKeys = headers.GetKeys();
                while (headerKeys.HasValue()) {
                    string key = headerKeys.GetValueObject().ToString();
                    requestConfig.x(key, headers.Get(key).ToString());
                }
            }
            // Checked only after the extra headers have been applied, so a missing URL throws
            // after the config has been changed.
            if (StringUtil.IsNullOrEmpty(url)) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No access token URL specified.", Array.Empty<object>());
            }
            if (oauthVersion == OAuthVersion1) {
                // The code argument is sent as oauth_verifier, and both consumer key and secret
                // are required before any request goes out.
                if (!(StringUtil.IsNullOrEmpty(code))) {
                    AddParameterIfMissing("oauth_verifier", code);
                }
                if (StringUtil.IsNullOrEmpty(consumerKey)) {
                    throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No client Id specified in ClientId property.", Array.Empty<object>());
                }
                if (StringUtil.IsNullOrEmpty(consumerSecret)) {
                    throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No client secret specified in ClientSecret property.", Array.Empty<object>());
                }
            } else if (oauthVersion == OAuthVersion2) {
                TextBuilder body = new TextBuilder();
                if (useAssertion) {
                    // The assertion flow adds the JWT bearer grant and the assertion, and client
                    // credentials only when SetSendClientCredentials(true) was called. No
                    // grant-type check applies here.
                    AddParameterIfMissing("grant_type", "urn:ietf:params:oauth:grant-type:jwt-bearer");
                    AddParameterIfMissing("assertion", assertion);
                    if (sendClientCredentials) {
                        AddParameterIfMissing("client_id", consumerKey);
                        AddParameterIfMissing("client_secret", consumerSecret);
                    }
                } else {
                    if (grantType == GrantImplicit) {
                        throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Invalid authorization grant type.", Array.Empty<object>());
                    }
                    // The authorization-code grant cannot proceed without a code, and the implicit
                    // grant is rejected above since it has no token exchange.
                    if ((grantType == GrantCode) && (StringUtil.IsNullOrEmpty(code))) {
                        throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No AuthorizationCode specified.", Array.Empty<object>());
                    }
                    if (!useBasicAuth) {
                        AddParameterIfMissing("client_id", consumerKey);
                        // With useHash, a SHA-256 hex of secret, '|' and code is sent instead of
                        // the secret. For a refresh, the refresh token takes the place of the
                        // code. Secret "s" and code "c" give the digest of "s|c".
                        if (useHash) {
                            if (grantType != GrantRefresh) {
                                AddParameterIfMissing("hash", Sha256Hex((consumerSecret + "|" + code)));
                            }
                        } else {
                            AddParameterIfMissing("client_secret", consumerSecret);
                        }
                        if (grantType != GrantRefresh) {
                            AddParameterIfMissing("code", code);
                            // An empty redirect URI falls back to the out-of-band URN.
                            if (StringUtil.IsNullOrEmpty(redirectUri)) {
                                AddParameterIfMissing("redirect_uri", "urn:ietf:wg:oauth:2.0:oob");
                            } else {
                                AddParameterIfMissing("redirect_uri", redirectUri);
                            }
                        } else if (grantType == GrantRefresh) {
                            if (StringUtil.IsNullOrEmpty(refreshToken)) {
                                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "RefreshToken is required to refresh the access token.", Array.Empty<object>());
                            }
                            AddParameterIfMissing("refresh_token", refreshToken);
                            if (useHash) {
                                AddParameterIfMissing("hash", Sha256Hex(consumerSecret + "|" + refreshToken));
                            }
                        }
                    }
                    // The web_server grant sends "type=web_server" instead of a grant_type
                    // parameter; any other value adds nothing.
                    switch (grantType) {
                        case GrantCode:
                            AddParameterIfMissing("grant_type", "authorization_code");
                            break;
                        case GrantPassword:
                            AddParameterIfMissing("grant_type", "password");
                            break;
                        case GrantClient:
                            AddParameterIfMissing("grant_type", "client_credentials");
                            break;
                        case GrantRefresh:
                            AddParameterIfMissing("grant_type", "refresh_token");
                            break;
                        case GrantWebServer:
                            AddParameterIfMissing("type", "web_server");
                            break;
                        default:
                            break;
                    }
                }
                // Override keys are matched against the already-encoded parameter names. A match
                // sends the override value exactly as given, without encoding, and records the
                // key. overrides must not be null on this path, since its keys are always read.
                ItemList2<string> overridden = new ItemList2<string>();
                for (int i = 0; i < (parameters.Size()); ++i) {
                    NamedSetting setting = (NamedSetting)(parameters.Get(i));
                    if (setting.IsEnabled()) {
                        string name = UrlEncoder.t(setting.GetName());
                        body.Append(name);
                        body.Append("=");
                        string value;
                        if (overrides.ContainsKey((object)name)) {
                            value = (string)(overrides.Get(name));
                            overridden.Add((object)name);
                        } else {
                            value = UrlEncoder.t(setting.GetValue());
                        }
                        body.Append(value);
                        body.Append("&");
                    }
                }
                // Override keys that matched no parameter are appended after the parameters, with
                // key and value both unencoded.
                IReadable overrideKeys = overrides.GetKeys();
                while (overrideKeys.HasValue()) {
                    string key = (string)(overrideKeys.GetValueObject());
                    if (!(overridden.Contains((object)key))) {
                        body.Append(key);
                        body.Append("=");
                        body.Append((string)(overrides.Get(key)));
                        body.Append("&");
                    }
                }
                // Drops the trailing '&'. An empty builder means no enabled parameters and no
                // overrides, so an empty body is sent.
                if ((body.Length) > 0) {
                    runner.SetRequestBody(StringHelper.Substring(body, 0, ((body.Length) - 1)));
                } else {
                    runner.SetRequestBody(EmptyString);
                }
                requestConfig.SetContentType("application/x-www-form-urlencoded");
            }
            try {
                ExecuteTokenRequest(url, requestConfig, runner);
            } finally {
                lastResponseHeaders = runner.GetContentTypeHeader();
                // Clears the Basic value set for client-credential requests, whether or not the
                // request succeeded.
                if (grantType == GrantClient) {
                    requestConfig.SetAuthentication(EmptyString);
                }
                runner.Reset();
            }
        }

        /// <summary>
        /// In URL placement the given URL comes first, followed by '?' when it has no query yet or
        /// '&amp;' when it does. So "u?x=1" followed by access_token=T gives
        /// "u?x=1&amp;access_token=T". OAuth 1.0 appends the signed parameters in the current
        /// placement.
        /// </summary>
        public string GetAuthorizationValue(string method, string url) {
            TextBuilder builder = new TextBuilder();
            if ((parameterPlacement == PlacementUrl) && !(StringUtil.IsNullOrEmpty(url))) {
                builder.Append(url);
                builder.Append(((url.IndexOf("?")) < (0)) ? "?" : "&");
            }
            if (oauthVersion == OAuthVersion1) {
                builder.Append(BuildOAuth1Authorization(method, url, parameterPlacement));
            } else if (oauthVersion == OAuthVersion2) {
                if (parameterPlacement == PlacementUrl) {
                    builder.Append("access_token=");
                    builder.Append(UrlEncoder.t(accessToken));
                } else if (parameterPlacement == PlacementHeader) {
                    // Header placement builds a fresh builder with "Bearer " and the raw token.
                    // With the MAC token type, the header case returns an empty string.
                    if (tokenType == TokenTypeBearer) {
                        builder = new TextBuilder();
                        builder.Append("Bearer ");
                        builder.Append(accessToken);
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Requires consumer key, secret and URL. The callback defaults to "oob" when no redirect
        /// URI is set. The version is not checked here, and only OAuth 1.0 gets a signed header
        /// from ExecuteTokenRequest.
        /// </summary>
        public void RequestRequestToken(string url) {
            if (StringUtil.IsNullOrEmpty(consumerKey)) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No client Id specified in ClientId property.", Array.Empty<object>());
            }
            if (StringUtil.IsNullOrEmpty(consumerSecret)) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No client secret specified in ClientSecret property.", Array.Empty<object>());
            }
            if (StringUtil.IsNullOrEmpty(url)) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No request token URL specified.", Array.Empty<object>());
            }
            if (StringUtil.IsNullOrEmpty(redirectUri)) {
                AddParameterIfMissing("oauth_callback", "oob");
            } else {
                AddParameterIfMissing("oauth_callback", redirectUri);
            }
            HttpRequestConfig requestConfig = CreateRequestConfig(config);
            HttpRequestRunner runner = new HttpRequestRunner(requestConfig);
            runner.SetEventListener(new NullWebEvents());
            try {
                ExecuteTokenRequest(url, requestConfig, runner);
            } finally {
                lastResponseHeaders = runner.GetContentTypeHeader();
                runner.Reset();
            }
        }

        /// <summary>
        /// A non-empty query map replaces every version-specific rule: its pairs are written as
        /// given, and only the values are passed through UrlEncoder.t.
        /// </summary>
        public string GetAuthorizationUrl(string url, PropertyMap query) {
            if (StringUtil.IsNullOrEmpty(url)) {
                throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No authorization URL specified.", Array.Empty<object>());
            }
            TextBuilder builder = new TextBuilder();
            builder.Append(url);
            builder.Append(((url.IndexOf("?")) < 0) ? "?" : "&");
            if (query.Size() > 0) {
                IReadable keys = query.GetKeys();
                while (keys.HasValue()) {
                    object key = keys.GetValueObject();
                    string value = (string)(query.Get(key));
                    // The value "fromresponse" for a token or oauth_token key is replaced by the
                    // access token from an earlier response.
                    if (key.Equals("token") || key.Equals("oauth_token")) {
                        if (value.Equals("fromresponse")) {
                            value = accessToken;
                        }
                    }
                    builder.Append((((string)(key)) + "="));
                    builder.Append(UrlEncoder.t(value));
                    builder.Append("&");
                }
            } else if (oauthVersion == OAuthVersion1) {
                // OAuth 1.0 needs an access token, normally obtained from RequestRequestToken, and
                // sends it as oauth_token.
                if (StringUtil.IsNullOrEmpty(accessToken)) {
                    throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No token specified in Token property.", Array.Empty<object>());
                }
                builder.Append("oauth_token=");
                builder.Append(UrlEncoder.t(accessToken));
            } else if (oauthVersion == OAuthVersion2) {
                if (StringUtil.IsNullOrEmpty(consumerKey)) {
                    throw OAuthErrorMessages.CreateOAuthException("OAuthException", "No client Id specified in ClientId property.", Array.Empty<object>());
                }
                // Only the code, implicit and web_server grants can start a browser authorization.
                // Code asks for response_type "code" and the other two for "token".
                if ((grantType != GrantCode) && (grantType != GrantImplicit) && (grantType != GrantWebServer)) {
                    throw OAuthErrorMessages.CreateOAuthException("OAuthException", "Invalid authorization grant type.", Array.Empty<object>());
                }
                AddParameterIfMissing("client_id", consumerKey);
                AddParameterIfMissing("response_type", ((grantType == GrantCode) ? "code" : "token"));
                if (StringUtil.IsNullOrEmpty(redirectUri)) {
                    AddParameterIfMissing("redirect_uri", "urn:ietf:wg:oauth:2.0:oob");
                } else {
                    AddParameterIfMissing("redirect_uri", redirectUri);
                }
                // Every enabled parameter is appended, including any the caller set earlier, not
                // only the three defaults added above.
                for (int i = 0; i < (parameters.Size()); ++i) {
                    NamedSetting setting = (NamedSetting)(parameters.Get(i));
                    if (setting.IsEnabled()) {
                        builder.Append(UrlEncoder.t(setting.GetName()));
                        builder.Append("=");
                        builder.Append(UrlEncoder.t(setting.GetValue()));
                        builder.Append("&");
                    }
                }
            }
            // Removes the last separator. A URL "u?x=1" with an empty OAuth 2.0 list never reaches
            // this case, since client_id is always added, but "u" with an empty query map under
            // OAuth 1.0 gets "oauth_token=..." after '?'.
            if (builder.ToString().EndsWith("&")) {
                builder.SetLength(((builder.Length) - 1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The user and password settings are cleared first, so the connection config does not add
        /// its own credentials. Values are encoded with StringUtil.UrlEncode, and extra keys are added
        /// without encoding.
        /// </summary>
        public void RequestPasswordToken(string url, string username, string password, string scopeValue, PropertyMap extraParameters, bool useBasicAuth) {
            // Writes to config directly, so this method needs a client built with a context; with
            // a null config it throws here.
            config.SetAttributeValue("password", (string) null);
            config.SetAttributeValue("user", (string) null);
            HttpRequestConfig requestConfig = CreateRequestConfig(config);
            HttpRequestRunner runner = new HttpRequestRunner(requestConfig);
            TextBuilder body = new TextBuilder();
            body.Append("grant_type=password&username=" + StringUtil.UrlEncode(username) + "&password=" + StringUtil.UrlEncode(password) + (StringUtil.IsNullOrEmpty(scopeValue) ? "" : ("&scope=" + StringUtil.UrlEncode(scopeValue))));
            if (useBasicAuth) {
                requestConfig.SetAuthentication("Basic " + StringUtil.UrlDecode(consumerKey + ":" + consumerSecret));
            }
            // extraParameters must not be null, since its keys are read unconditionally.
            IReadable keys = extraParameters.GetKeys();
            while (keys.HasValue()) {
                string key = (string)(keys.GetValueObject());
                body.Append("&" + key + "=" + StringUtil.UrlEncode((string)(extraParameters.Get(key))));
            }
            runner.SetRequestBody(body.ToString());
            requestConfig.SetContentType("application/x-www-form-urlencoded");
            try {
                ExecuteTokenRequest(url, requestConfig, runner);
            } finally {
                lastResponseHeaders = runner.GetContentTypeHeader();
                runner.Reset();
            }
        }

        /// <summary>
        /// Any failure while clearing is swallowed.
        /// </summary>
        public void ClearParameters() {
            try {
                parameters.Clear();
            } catch (Exception e) {
            }
            return;
        }

        /// <summary>
        /// Used both in the OAuth 1.0 base string, when form-encoded, and as the preset body of
        /// RequestAccessToken.
        /// </summary>
        public void SetRequestBody(string body) {
            requestBody = body;
        }

        public void SetRequestContentType(string contentType) {
            requestContentType = contentType;
        }

        public void SetSendClientCredentials(bool value) {
            sendClientCredentials = value;
        }

        /// <summary>
        /// Returns null for a null config, and callers then pass that null on to HttpRequestRunner.
        /// A connection pool key is set only when the settings have none.
        /// </summary>
        private static HttpRequestConfig CreateRequestConfig(DataRow2 settings) {
            if (settings == null) {
                return null;
            }
            if (settings.GetCount("connectionpoolkey") <= 0) {
                settings.SetAttributeValue("connectionpoolkey", "OAuthOputils");
            }
            return new HttpRequestConfig((DataRow2) settings);
        }
    }
}

 namespace App.Messaging
{
    using System;

    /// <summary>
    /// Event sink that discards every HTTP event. The only exception is received content, which it
    /// marks as handled.
    /// </summary>
    internal sealed class NullWebEvents :  ResponseBase,  IHttpEventSink
    {
        public void OnStatusReceived(int code, string text)
        {
        }

        public void OnConnectionLog(string host, int port, string message)
        {
        }

        public void OnSending(int code, string text)
        {
        }

        public void OnRequestComplete(int code)
        {
        }

        public void OnErrorStatus(int code, string text)
        {
        }

        public void OnHeaderReceived(string name, string value)
        {
        }

        public void OnAuthLog(int code, string scheme, string message)
        {
        }

        public void OnRedirect(string location, bool[] accept)
        {
        }

        public void OnCookieSet(string name, string value, string expires, string domain, string path, bool secure)
        {
        }

        public void OnContentReceived(byte[] data, string contentType, string encoding, string fileName, bool[] handled)
        {
            // Expects a non-empty array, since it writes the first slot to report the content as
            // consumed.
            handled[0] = true;
        }

        public void OnMessage(string message)
        {
        }

        public void OnRequestStarted(int code)
        {
        }

        public void OnResponseStatus(string version, int code, string description)
        {
        }

        public void OnDataReceived(int direction, long position, int length, byte[] data)
        {
        }
    }
}

namespace App.Messaging
{
    using System;  
    using System.Security.Cryptography;
  
    /// <summary>
    /// Keyed hashing over a 64-byte block: NormalizeKey prepares the key and ComputeHmac combines
    /// it with the message.
    /// </summary>
    internal sealed class HmacHelper {
        private const int BlockSize = 64;
        private const int InnerPad = 54;
        private const int OuterPad = 92;
        /// <summary>
        /// Computes hash((key XOR InnerPad) followed by message), then hash((key XOR OuterPad)
        /// followed by that inner digest). The key must be at least 64 bytes long, since the first
        /// 64 bytes are read unconditionally. With SHA1 the inner digest is 20 bytes, so the outer
        /// input is 84 bytes.
        /// </summary>
        internal static byte[] ComputeHmac(System.Security.Cryptography.HashAlgorithm hash, byte[] key,  byte[] message)
        {
     
            byte[] innerKey = new byte[BlockSize];
            byte[] outerKey,innerInput,innerHash,outerInput;
            for (int i = 0; i < BlockSize; ++i)
            {
                // Each of the 64 key bytes is combined with the same pad value, which gives the
                // inner and outer block keys.
                innerKey[i] = (byte)(key[i] ^ InnerPad);
            }
            outerKey = new byte[BlockSize];
            for (int i = 0; i < BlockSize; ++i)
            {
                outerKey[i] = (byte)(key[i] ^ OuterPad);
            }
            innerInput = new byte[BlockSize + message.Length];
            ArrayUtil.Copy(innerKey, 0, innerInput, 0, BlockSize);
            ArrayUtil.Copy(message, 0, innerInput, BlockSize, message.Length);
            innerHash = hash.ComputeHash(innerInput);
            outerInput = new byte[BlockSize + innerHash.Length];
            ArrayUtil.Copy(outerKey, 0, outerInput, 0, BlockSize);
            ArrayUtil.Copy(innerHash, 0, outerInput, BlockSize, innerHash.Length);
            return hash.ComputeHash(outerInput);
        }

        /// <summary>
        /// Keys longer than 64 bytes are replaced by their digest first, and the result is then
        /// padded with zeros to 64 bytes. A 20-byte key fills bytes 0 to 19 and leaves 44 zero
        /// bytes. A 100-byte key with SHA1 becomes a 20-byte digest and is padded the same way.
        /// </summary>
        internal static byte[] NormalizeKey(System.Security.Cryptography.HashAlgorithm hash, byte[] key)
        {
            if (key.Length > BlockSize)
            {
                key = hash.ComputeHash(key);
            }
            byte[] normalized = new byte[BlockSize];
            ArrayUtil.Copy(key, 0, normalized, 0, System.Math.Min(BlockSize, key.Length));
            return normalized;
        }
    }
           
}
