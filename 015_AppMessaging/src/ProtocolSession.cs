using System;
using App.Messaging;
namespace App.Messaging
{
    /// <summary>
    /// Session wrapper around a FeedDocument. Setters and actions catch CodedException and rethrow
    /// it as AdapterException. Plain getters and the list operations let exceptions pass unwrapped.
    /// Events raised by the document come back through the RaiseOn* methods and go to the optional
    /// report writer.
    /// </summary>
    internal class ProtocolSession : ParseListener, IClientEvents, IDisposable
    {
    #region auth_params_enum
    /// <summary>
    /// These codes match the names used by GetAuthSchemeName and SetAuthMethodName (0 = BASIC
    /// through 6 = OAUTH). Change both tables together.
    /// </summary>
    public const int AuthMethodBasic       = 0;
    public const int AuthMethodDigest      = 1;
    public const int AuthMethodProprietary = 2;
    public const int AuthMethodNone        = 3;
    public const int AuthMethodNtlm        = 4;
    public const int AuthMethodNegotiate   = 5;
    public const int AuthMethodOAuth       = 6;
    #endregion //auth_params_enum

    #region request_content_type_params_enum
    /// <summary>
    /// These codes match the TEXT, HTML and XHTML names used by every *FormatName, *IndexName,
    /// *SizeName and *StyleName pair below.
    /// </summary>
    public const int FormatText    = 0;
    public const int FormatHtml    = 1;
    public const int FormatXhtml   = 2;
    #endregion //request_content_type_params_enum

    private FeedDocument document;
        private IReportWriter reportWriter = null;
        /// <summary>
        /// Without a writer, every event is dropped until SetReportWriter is called.
        /// </summary>
        public ProtocolSession() : this((IReportWriter)null) {
        }
        public ProtocolSession(IReportWriter writer)
        {
            // The writer is stored before the document is built, so events raised while the
            // constructor runs can already reach it.
            reportWriter = writer;
            // The defaults are applied in order inside one try. If any setter throws, the defaults
            // after it are skipped. Construction still succeeds, because the exception is
            // swallowed.
            try {
                // This session is passed for both constructor arguments, so the document reports
                // back to this object's callbacks.
                this.document = new FeedDocument(this, this);
                this.document.SetAccept("");
                this.document.SetAuthorizationHeader("");
                // 0 is AuthMethodBasic.
                this.document.SetAuthScheme(0);
                // 0 is the code that GetRedirectModeName reports as NEVER.
                this.document.SetFollowRedirects(0);
                ((TransferConnection)this.document).SetTargetFile("");
                this.document.SetPassword("");
                this.document.SetSlug("");
                // SetProtocolTimeout calls the same OnLock member, so 60 is the value it starts
                // from.
                this.document.OnLock(60);
                // 0L is also what GetReceivedCount returns until SetReceivedLimit is called.
                this.document.SetTransferLimit(0L);
                this.document.SetSourceFile("");
                this.document.SetUserName("");
            }
            catch (CodedException) {
            }
        }

        /// <summary>
        /// Dispose may be called more than once, because the field is nulled after the first call.
        /// Any other member used after Dispose throws NullReferenceException on the null document.
        /// </summary>
        public void Dispose() 
        {
            if (this.document != null)
            {
                this.document.Dispose();
                this.document = null;
            }

        }

        /// <summary>
        /// The writer may be replaced or set to null at any time. Callbacks read the field on each
        /// event.
        /// </summary>
        public void SetReportWriter(IReportWriter writer)
        {
            this.reportWriter = writer;
        }

        /// <summary>
        /// Getters do not wrap exceptions. Only setters and actions turn CodedException into
        /// AdapterException.
        /// </summary>
        public string GetStatusText()
        {
            return this.document.GetAccept();
        }

        public void SetAccept(string value)
        {
            try
            {
                this.document.SetAccept(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public byte[] GetState()
        {
            return this.document.GetState();
        }

        /// <summary>
        /// LoadFromBytes, SetBodyRange and LoadFromText all end in the same document.LoadFromBytes
        /// call and differ only in how the bytes are produced.
        /// </summary>
        public void LoadFromBytes(byte[] value)
        {
            try
            {
                this.document.LoadFromBytes(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetBodyRange(byte[] value, int offset, int length)
        {
            try
            {
                // Only the slice given by offset and length is loaded. Whatever StringUtil2.CopyRange
                // throws for a bad range is wrapped only if it is a CodedException.
                this.document.LoadFromBytes(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void LoadFromText(string value)
        {
            try
            {
                // The text is turned into bytes by StringEncoder.L, using the value the document
                // returns from GetCharset(), and then loaded like the byte overloads.
                this.document.LoadFromBytes(StringEncoder.L(value, this.document.GetCharset()));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetAuthorization()
        {
            return this.document.GetAuthorizationHeader();
        }

        public void SetHostName(string value)
        {
            try
            {
                this.document.SetAuthorizationHeader(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetAuthScheme()
        {
            return this.document.GetAuthScheme();
        }

        /// <summary>
        /// An unknown code throws CodedException inside the try. The catch below turns it into
        /// AdapterException, so callers only ever see AdapterException.
        /// </summary>
        public string GetAuthSchemeName()
        {
            try
            {
                int num = this.GetAuthScheme();
                // Keep these cases in step with the AuthMethod constants and with
                // SetAuthMethodName.
                switch (num)
                {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    case 6:
                        return "OAUTH";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// No range check is made here. Any value the document accepts is stored, even one
        /// GetAuthSchemeName would then reject.
        /// </summary>
        public void SetAuthScheme(int value)
        {
            try
            {
                this.document.SetAuthScheme(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Null and unknown names are rejected with AdapterException. Matching ignores case by
        /// using the current culture's ToUpper, so "basic" and "Basic" both select 0.
        /// </summary>
        public void SetAuthMethodName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                // Each case goes through SetAuthScheme, which wraps its own errors. An
                // AdapterException from there is not a CodedException, so it passes through the
                // catch below unchanged.
                switch (value.ToUpper())
                {
                    case "BASIC":
                        this.SetAuthScheme(0);
                        break;
                    case "DIGEST":
                        this.SetAuthScheme(1);
                        break;
                    case "PROPRIETARY":
                        this.SetAuthScheme(2);
                        break;
                    case "NONE":
                        this.SetAuthScheme(3);
                        break;
                    case "NTLM":
                        this.SetAuthScheme(4);
                        break;
                    case "NEGOTIATE":
                        this.SetAuthScheme(5);
                        break;
                    case "OAUTH":
                        this.SetAuthScheme(6);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The metadata object is replaced with null rather than cleared field by field.
        /// </summary>
        public void ClearCredentials()
        {
            try
            {
                this.document.SetMetadata(null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This installs a fresh FeedMetadata, so all fields fall back to that type's defaults.
        /// </summary>
        public void SetEmptyMetadata()
        {
            try
            {
                this.document.SetMetadata(new FeedMetadata());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetPassword()
        {
            // This and the following string pairs forward to the object returned by
            // GetParseFlags(). Each getter reads the field its setter writes.
            return this.document.GetParseFlags().GetAuthorEmail();
        }

        public void SetPassword(string value)
        {
            try
            {
                this.document.GetParseFlags().SetAuthorEmail(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetDomain()
        {
            return this.document.GetParseFlags().GetAuthorName();
        }

        public void SetDomain(string value)
        {
            try
            {
                this.document.GetParseFlags().SetAuthorName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetRealm()
        {
            return this.document.GetParseFlags().GetAuthorUri();
        }

        public void SetRealm(string value)
        {
            try
            {
                this.document.GetParseFlags().SetAuthorUri(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetNonce()
        {
            return this.document.GetParseFlags().GetCategoryLabel();
        }

        public void SetNonce(string value)
        {
            try
            {
                this.document.GetParseFlags().SetCategoryLabel(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetOpaque()
        {
            return this.document.GetParseFlags().GetCategoryScheme();
        }

        public void SetOpaque(string value)
        {
            try
            {
                this.document.GetParseFlags().SetCategoryScheme(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetServerName()
        {
            return this.document.GetParseFlags().GetCategoryTerm();
        }

        public void SetServerName(string value)
        {
            try
            {
                this.document.GetParseFlags().SetCategoryTerm(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientName()
        {
            return this.document.GetParseFlags().GetContributorEmail();
        }

        public void SetClientName(string value)
        {
            try
            {
                this.document.GetParseFlags().SetContributorEmail(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetUri()
        {
            return this.document.GetParseFlags().GetContributorName();
        }

        public void SetUri(string value)
        {
            try
            {
                this.document.GetParseFlags().SetContributorName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetAlgorithm()
        {
            return this.document.GetParseFlags().GetContributorUri();
        }

        public void SetAlgorithm(string value)
        {
            try
            {
                this.document.GetParseFlags().SetContributorUri(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetQop()
        {
            return this.document.GetParseFlags().GetGenerator();
        }

        public void SetQop(string value)
        {
            try
            {
                this.document.GetParseFlags().SetGenerator(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCnonce()
        {
            return this.document.GetParseFlags().GetIcon();
        }

        public void SetCnonce(string value)
        {
            try
            {
                this.document.GetParseFlags().SetIcon(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetNonceCount()
        {
            return this.document.GetParseFlags().GetId();
        }

        public void SetNonceCount(string value)
        {
            try
            {
                this.document.GetParseFlags().SetId(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponse()
        {
            return this.document.GetParseFlags().GetLinkHref();
        }

        public void SetResponse(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkHref(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCharset()
        {
            return this.document.GetParseFlags().GetLinkHreflang();
        }

        public void SetCharset(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkHreflang(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetUserHash()
        {
            return this.document.GetParseFlags().GetLinkLength();
        }

        public void SetUserHash(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkLength(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetRequestTarget()
        {
            return this.document.GetParseFlags().GetLinkRel();
        }

        public void SetRequestTarget(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkRel(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetDigestValue()
        {
            return this.document.GetParseFlags().GetLinkTitle();
        }

        public void SetDigestValue(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkTitle(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionKey2()
        {
            return this.document.GetParseFlags().GetLinkType();
        }

        public void SetSessionKey(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLinkType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetWorkstation()
        {
            return this.document.GetParseFlags().GetLogo();
        }

        public void SetWorkstation(string value)
        {
            try
            {
                this.document.GetParseFlags().SetLogo(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetDomainHint()
        {
            return this.document.GetParseFlags().GetRights();
        }

        public void SetDomainHint(string value)
        {
            try
            {
                this.document.GetParseFlags().SetRights(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This shares the code table of GetTextFormatName and SetTextFormatName (0 TEXT, 1 HTML, 2
        /// XHTML).
        /// </summary>
        public int GetTextFormat()
        {
            return this.document.GetParseFlags().GetRightsType();
        }

        /// <summary>
        /// Codes outside 0..2 end as AdapterException, even though SetTextFormat may have stored
        /// them.
        /// </summary>
        public string GetTextFormatName()
        {
            try
            {
                int num = this.GetTextFormat();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetTextFormat(int value)
        {
            try
            {
                this.document.GetParseFlags().SetRightsType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Null and unknown names throw AdapterException. Matching is case-insensitive through
        /// ToUpper.
        /// </summary>
        public void SetTextFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetTextFormat(0);
                        break;
                    case "HTML":
                        this.SetTextFormat(1);
                        break;
                    case "XHTML":
                        this.SetTextFormat(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetPlainText()
        {
            return this.document.GetParseFlags().GetSubtitle();
        }

        public void SetPlainText(string value)
        {
            try
            {
                this.document.GetParseFlags().SetSubtitle(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetHtmlFormat()
        {
            return this.document.GetParseFlags().GetSubtitleType();
        }

        /// <summary>
        /// This uses the same three-entry table as GetTextFormatName, applied to the subtitle type.
        /// </summary>
        public string GetHtmlFormatName()
        {
            try
            {
                int num = this.GetHtmlFormat();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetHtmlFormat(int value)
        {
            try
            {
                this.document.GetParseFlags().SetSubtitleType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetHtmlFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetHtmlFormat(0);
                        break;
                    case "HTML":
                        this.SetHtmlFormat(1);
                        break;
                    case "XHTML":
                        this.SetHtmlFormat(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetFooterText()
        {
            return this.document.GetParseFlags().GetTitle();
        }

        public void SetFooterText(string value)
        {
            try
            {
                this.document.GetParseFlags().SetTitle(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetXhtmlFormat()
        {
            return this.document.GetParseFlags().GetTitleType();
        }

        /// <summary>
        /// This uses the same three-entry table, applied to the title type.
        /// </summary>
        public string GetXhtmlFormatName()
        {
            try
            {
                int num = this.GetXhtmlFormat();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetXhtmlFormat(int value)
        {
            try
            {
                this.document.GetParseFlags().SetTitleType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetXhtmlFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetXhtmlFormat(0);
                        break;
                    case "HTML":
                        this.SetXhtmlFormat(1);
                        break;
                    case "XHTML":
                        this.SetXhtmlFormat(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderText()
        {
            return this.document.GetParseFlags().GetUpdated();
        }

        public void SetHeaderText(string value)
        {
            try
            {
                this.document.GetParseFlags().SetUpdated(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The getter and setter use different document members: GetSourceAddress to read, Ud to
        /// write.
        /// </summary>
        public bool GetIsEnabled()
        {
            return this.document.GetSourceAddress();
        }

        public void SetIsEnabled(bool value)
        {
            try
            {
                this.document.Ud(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetContentType()
        {
            return this.document.GetMediaType();
        }

        /// <summary>
        /// The getter reads GetMediaType, while the setter writes through UseProxyScheme.
        /// </summary>
        public void SetContentType(string value)
        {
            try
            {
                this.document.UseProxyScheme(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The index is passed straight to the list. An out-of-range index throws the list's own
        /// exception, unwrapped.
        /// </summary>
        public void RemoveNameValueAt(int index)
        {
            this.document.GetCookies().RemoveAt(index);
        }

        public void ClearNameValues()
        {
            this.document.GetCookies().Clear();
        }

        /// <summary>
        /// This appends an entry built with HeaderEntry's default constructor. The count grows by
        /// one.
        /// </summary>
        public void AddNameValue()
        {
            this.document.GetCookies().Add(new HeaderEntry());
        }

        /// <summary>
        /// Entries are appended in call order, so index i refers to the i-th added entry unless
        /// earlier ones were removed. Duplicate names are not checked here.
        /// </summary>
        public void AddNameValuePair(string name, string value)
        {
            this.document.GetCookies().Add(new HeaderEntry(name, value));
        }

        public int GetNameValueCount()
        {
            return this.document.GetCookies().Count();
        }

        /// <summary>
        /// The element is cast to HeaderEntry. An element of another type added elsewhere would
        /// throw InvalidCastException.
        /// </summary>
        public string GetNameValueName(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).v();
        }

        public string GetNameValueText(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).i();
        }

        public string GetNameValueValue(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).F();
        }

        /// <summary>
        /// Only the setters on list items wrap CodedException. An index error still comes from the
        /// list and is not wrapped.
        /// </summary>
        public void SetNameValueValue(int index, string value)
        {
            try
            {
                ((HeaderEntry)this.document.GetCookies()[index]).L(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetNameValueKey(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).j();
        }

        public bool GetNameValueFlag(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).N();
        }

        public string GetNameValueData(int index)
        {
            return ((HeaderEntry)this.document.GetCookies()[index]).x();
        }

        public void SetNameValueData(int index, string value)
        {
            try
            {
                ((HeaderEntry)this.document.GetCookies()[index]).t(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This uses the same index rules as the name/value list: out-of-range errors come from the
        /// list, unwrapped.
        /// </summary>
        public void RemoveHeaderAt(int index)
        {
            this.document.GetAuthenticateAfterHeader().RemoveAt(index);
        }

        public void ClearHeaders()
        {
            this.document.GetAuthenticateAfterHeader().Clear();
        }

        /// <summary>
        /// The Add* overloads differ only in which FeedEntry constructor they use: zero to three
        /// strings.
        /// </summary>
        public void AddEmptyHeader()
        {
            this.document.GetAuthenticateAfterHeader().Add(new FeedEntry());
        }

        public void AddHeaderName(string name)
        {
            this.document.GetAuthenticateAfterHeader().Add(new FeedEntry(name));
        }

        public void AddHeaderPair(string name, string value)
        {
            this.document.GetAuthenticateAfterHeader().Add(new FeedEntry(name, value));
        }

        public void AddHeaderTriple(string name, string value, string extra)
        {
            this.document.GetAuthenticateAfterHeader().Add(new FeedEntry(name, value, extra));
        }

        public int GetHeaderCount()
        {
            return this.document.GetAuthenticateAfterHeader().Count();
        }

        /// <summary>
        /// Each getter and setter pair below reads and writes one field of the FeedEntry at index.
        /// The same member pairs are reused on ResetState() in the Session* methods further down.
        /// </summary>
        public string GetHeaderName(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).IsAtom();
        }

        public void SetHeaderName(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).GetProperty(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderValue(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).s();
        }

        public void SetHeaderValue(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).t(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderAttribute(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).GetTitle();
        }

        public void SetHeaderAttribute(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).g(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderExtra(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).GetETag();
        }

        public void SetHeaderExtra(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).r(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderFlag(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).H();
        }

        public void SetHeaderFlag(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).L(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderOrigin(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).k();
        }

        public void SetHeaderOrigin(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).F(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderPath(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).F();
        }

        public void SetHeaderPath(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).w(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The int-valued item fields (length, weight, index, size) are passed through without
        /// range checks here.
        /// </summary>
        public int GetHeaderLength(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Q();
        }

        public void SetHeaderLength(int index, int value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).j(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderKind(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).B();
        }

        public void SetHeaderKind(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).x(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderScope(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).GetProperties();
        }

        public void SetHeaderScope(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).DetectMetadataLevel(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderId(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).j();
        }

        public void SetHeaderId(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).O(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderDescription(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).GetIdentity();
        }

        public void SetHeaderDescription(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kS(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderDomain(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Z();
        }

        public void SetHeaderDomain(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kk(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderRange(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AC();
        }

        public void SetHeaderRange(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).ResetCachedState(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderSuffix(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ao();
        }

        public void SetHeaderSuffix(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kb(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderPrefix(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AA();
        }

        public void SetHeaderPrefix(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kc(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderToken(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ay();
        }

        public void SetHeaderToken(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).ku(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderSecret(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ai();
        }

        public void SetHeaderSecret(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kq(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderLabel(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).As();
        }

        public void SetHeaderLabel(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kD(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderTag(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AV();
        }

        public void SetHeaderTag(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kh(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderMark(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Am();
        }

        public void SetHeaderMark(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kM(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderNote(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ag();
        }

        public void SetHeaderNote(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kY(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderSource(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ap();
        }

        public void SetHeaderSource(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kN(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderTarget(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AH();
        }

        public void SetHeaderTarget(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kt(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderRemark(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ak();
        }

        public void SetHeaderRemark(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kg(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetHeaderWeight(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AF();
        }

        public void SetHeaderWeight(int index, int value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kr(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderRank(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AU();
        }

        public void SetHeaderRank(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).ke(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderGroup(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AQ();
        }

        public void SetHeaderGroup(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kI(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetHeaderIndex(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Al();
        }

        public void SetHeaderIndex(int index, int value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kL(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderCode(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AB();
        }

        public void SetHeaderCode(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).ka(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetHeaderSize(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).Ae();
        }

        public void SetHeaderSize(int index, int value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kF(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetHeaderStyle(int index)
        {
            return ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).AT();
        }

        public void SetHeaderStyle(int index, string value)
        {
            try
            {
                ((FeedEntry)this.document.GetAuthenticateAfterHeader()[index]).kw(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This replaces the document's Um value with null. SetEmptyCertificate installs a default
        /// ProxySettings2 instead.
        /// </summary>
        public void ClearCertificate()
        {
            try
            {
                this.document.Um(null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEmptyCertificate()
        {
            try
            {
                this.document.Um(new ProxySettings2());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// These accessors read GetSourceNpi() each time. Whether they act on the object set
        /// through Um depends on the document.
        /// </summary>
        public bool GetCertificateEnabled()
        {
            return this.document.GetSourceNpi().E();
        }

        public void SetCertificateEnabled(bool value)
        {
            try
            {
                this.document.GetSourceNpi().w(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetProxyType()
        {
            return this.document.GetSourceNpi().i();
        }

        /// <summary>
        /// The proxy type table runs 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. SetProxyTypeName uses
        /// the same order.
        /// </summary>
        public string GetProxyTypeName()
        {
            try
            {
                int num = this.GetProxyType();
                switch (num)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetProxyType(int value)
        {
            try
            {
                this.document.GetSourceNpi().p(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Null and unknown names throw AdapterException. Matching is case-insensitive through
        /// ToUpper.
        /// </summary>
        public void SetProxyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "NONE":
                        this.SetProxyType(0);
                        break;
                    case "TUNNEL":
                        this.SetProxyType(1);
                        break;
                    case "SOCKS4":
                        this.SetProxyType(2);
                        break;
                    case "SOCKS5":
                        this.SetProxyType(3);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetProxyHost()
        {
            return this.document.GetSourceNpi().j();
        }

        public void SetProxyHost(string value)
        {
            try
            {
                this.document.GetSourceNpi().B(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetProxyUser()
        {
            return this.document.GetSourceNpi().Q();
        }

        public void SetProxyUser(string value)
        {
            try
            {
                this.document.GetSourceNpi().F(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetProxyPort()
        {
            return this.document.GetSourceNpi().O();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                this.document.GetSourceNpi().c(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetProxyPassword()
        {
            return this.document.GetSourceNpi().N();
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                this.document.GetSourceNpi().E(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetRedirectMode()
        {
            return this.document.GetFollowRedirects();
        }

        /// <summary>
        /// The redirect table runs 0 NEVER, 1 ALWAYS, 2 SAME_SCHEME. The constructor's default of 0
        /// reads as NEVER.
        /// </summary>
        public string GetRedirectModeName()
        {
            try
            {
                int num = this.GetRedirectMode();
                switch (num)
                {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetRedirectMode(int value)
        {
            try
            {
                this.document.SetFollowRedirects(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Keep the order identical to GetRedirectModeName, so that a name set here reads back
        /// unchanged.
        /// </summary>
        public void SetRedirectModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "NEVER":
                        this.SetRedirectMode(0);
                        break;
                    case "ALWAYS":
                        this.SetRedirectMode(1);
                        break;
                    case "SAME_SCHEME":
                        this.SetRedirectMode(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This returns document.IsIdle() directly.
        /// </summary>
        public bool GetIsConnected()
        {
            return this.document.IsIdle();
        }

        public string GetLocalAddress()
        {
            return this.document.GetIfModifiedSince();
        }

        public void SetLocalAddress(string value)
        {
            try
            {
                this.document.SetIfModifiedSince(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCurrentStatus()
        {
            return this.document.GetTargetFilePath();
        }

        /// <summary>
        /// The cast makes the call bind to TransferConnection's SetTargetFile, the same one the
        /// constructor uses. SetSessionStatus calls SetTargetFile without the cast.
        /// </summary>
        public void SetCurrentStatus(string value)
        {
            try
            {
                ((TransferConnection)this.document).SetTargetFile(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetLastMessage()
        {
            return this.document.GetLocalHost();
        }

        public void SetLastMessage(string value)
        {
            try
            {
                this.document.SetLocalHost(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The parameter list holds XmlAttribute items. Indexes and removal behave like the other
        /// lists: errors come from the list, unwrapped.
        /// </summary>
        public void RemoveParameterAt(int index)
        {
            this.document.GetTimeout2().RemoveAt(index);
        }

        public void ClearParameters()
        {
            this.document.GetTimeout2().Clear();
        }

        public void AddEmptyParameter()
        {
            this.document.GetTimeout2().Add(new XmlAttribute());
        }

        public void AddParameter(string name, string value)
        {
            this.document.GetTimeout2().Add(new XmlAttribute(name, value));
        }

        public int GetParameterCount()
        {
            return this.document.GetTimeout2().Count();
        }

        public string GetParameterName(int index)
        {
            return ((XmlAttribute)this.document.GetTimeout2()[index]).GetName();
        }

        public void SetParameterName(int index, string value)
        {
            try
            {
                ((XmlAttribute)this.document.GetTimeout2()[index]).SetName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetParameterValue(int index)
        {
            return ((XmlAttribute)this.document.GetTimeout2()[index]).GetValue();
        }

        public void SetParameterValue(int index, string value)
        {
            try
            {
                ((XmlAttribute)this.document.GetTimeout2()[index]).SetValue(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetRequestLine()
        {
            return this.document.GetHashAlgorithm();
        }

        public void SetRequestLine(string value)
        {
            try
            {
                this.document.SetCollectionUri(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This list can be read and edited by index, but this class offers no add or remove for
        /// it.
        /// </summary>
        public int GetCookieCount()
        {
            return this.document.GetRequestHeaderList().Count();
        }

        public string GetCookieName(int index)
        {
            return ((CertificateEntry2)this.document.GetRequestHeaderList()[index]).GetName();
        }

        public void SetCookieName(int index, string value)
        {
            try
            {
                ((CertificateEntry2)this.document.GetRequestHeaderList()[index]).SetName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCookieValue(int index)
        {
            return ((CertificateEntry2)this.document.GetRequestHeaderList()[index]).GetValue();
        }

        public void SetCookieValue(int index, string value)
        {
            try
            {
                ((CertificateEntry2)this.document.GetRequestHeaderList()[index]).SetValue(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetReferer()
        {
            return this.document.GetPassword();
        }

        public void SetReferer(string value)
        {
            try
            {
                this.document.SetPassword(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This sets the proxy object to null. The upload accessors below call GetProxy() and
        /// dereference the result, so use SetEmptyBodyData or a SetBody* overload first.
        /// </summary>
        public void ClearBodyData()
        {
            try
            {
                this.document.SetProxy(null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEmptyBodyData()
        {
            try
            {
                this.document.SetProxy(new ProxySettings());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The proxy object is replaced as a whole, so any earlier auth type, pre-authenticate flag
        /// or user name is lost.
        /// </summary>
        public void SetBodyNamed(string host, int port)
        {
            try
            {
                this.document.SetProxy(new ProxySettings(host, port));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetBodyDetails(string host, int port, string user, string password)
        {
            try
            {
                this.document.SetProxy(new ProxySettings(host, port, user, password));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetUploadType()
        {
            return this.document.GetProxy().GetAuthScheme();
        }

        /// <summary>
        /// This table stops at 5 (NEGOTIATE). Unlike GetAuthSchemeName it has no OAUTH, so a stored
        /// 6 ends as AdapterException.
        /// </summary>
        public string GetUploadTypeName()
        {
            try
            {
                int num = this.GetUploadType();
                switch (num)
                {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetUploadType(int value)
        {
            try
            {
                this.document.GetProxy().SetAuthScheme(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// OAUTH is not accepted here, matching the six-entry table in GetUploadTypeName.
        /// </summary>
        public void SetUploadTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "BASIC":
                        this.SetUploadType(0);
                        break;
                    case "DIGEST":
                        this.SetUploadType(1);
                        break;
                    case "PROPRIETARY":
                        this.SetUploadType(2);
                        break;
                    case "NONE":
                        this.SetUploadType(3);
                        break;
                    case "NTLM":
                        this.SetUploadType(4);
                        break;
                    case "NEGOTIATE":
                        this.SetUploadType(5);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public bool GetUploadEnabled()
        {
            return this.document.GetProxy().IsPreAuthenticate();
        }

        public void SetUploadEnabled(bool value)
        {
            try
            {
                this.document.GetProxy().SetPreAuthenticate(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetUploadPath()
        {
            return this.document.GetProxy().GetPassword();
        }

        public void SetUploadPath(string value)
        {
            try
            {
                this.document.GetProxy().SetPasswordValue(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetUploadSize()
        {
            return this.document.GetProxy().GetPort();
        }

        public void SetUploadSize(int value)
        {
            try
            {
                this.document.GetProxy().SetPort(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetUploadName()
        {
            return this.document.GetProxy().GetHost();
        }

        public void SetUploadName(string value)
        {
            try
            {
                this.document.GetProxy().SetHost(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetEncodingMode()
        {
            return this.document.GetProxy().GetProxyType();
        }

        /// <summary>
        /// The codes run 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. The names overlap the redirect
        /// and proxy tables but with different numbers.
        /// </summary>
        public string GetEncodingModeName()
        {
            try
            {
                int num = this.GetEncodingMode();
                switch (num)
                {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEncodingMode(int value)
        {
            try
            {
                this.document.GetProxy().SetProxyType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEncodingModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "AUTOMATIC":
                        this.SetEncodingMode(0);
                        break;
                    case "ALWAYS":
                        this.SetEncodingMode(1);
                        break;
                    case "NEVER":
                        this.SetEncodingMode(2);
                        break;
                    case "TUNNEL":
                        this.SetEncodingMode(3);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetEncodingValue()
        {
            return this.document.GetProxy().GetUserName();
        }

        public void SetEncodingValue(string value)
        {
            try
            {
                this.document.GetProxy().SetUserName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetTimeoutText()
        {
            return this.document.GetReferer();
        }

        public void SetTimeoutText(string value)
        {
            try
            {
                this.document.SetReferer(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// The getter reads IsWrapped(), while the setter writes through SetSlug. The constructor's
        /// SetSlug("") sets the starting value.
        /// </summary>
        public string GetServerBanner()
        {
            return this.document.IsWrapped();
        }

        public void SetServerBanner(string value)
        {
            try
            {
                this.document.SetSlug(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Every ms overload replaces the holder as a whole. Passing null clears it.
        /// </summary>
        public void ClearPayload()
        {
            try
            {
                this.document.ms(null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEmptyPayload()
        {
            try
            {
                this.document.ms(new CertificateHolder());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadText(string value)
        {
            try
            {
                this.document.ms(new CertificateHolder(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadBytes(byte[] value)
        {
            try
            {
                // The array is cloned so later changes by the caller do not reach the stored
                // holder. Null passes through as null.
                this.document.ms(new CertificateHolder((value != null) ? ((byte[])value.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// storeType uses the codes listed in GetResponseFormatName, 0 USER through 19 JWKBLOB.
        /// </summary>
        public void SetPayloadFields(int storeType, string store, string password, string subject)
        {
            try
            {
                this.document.ms(new CertificateHolder(storeType, store, password, subject));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadFieldsFull(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.document.ms(new CertificateHolder(storeType, store, password, subject, options));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadBinary(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.document.ms(new CertificateHolder(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadBinaryHead(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.document.ms(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadBinaryFull(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.document.ms(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetPayloadBinaryPair(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                // Both arrays are cloned independently, and either may be null.
                this.document.ms(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// These accessors act on GetSystemType(), fetched again on each call. Setting a new holder
        /// through ms is not shown to change what this returns.
        /// </summary>
        public string GetRequestBody()
        {
            return this.document.GetSystemType().GetNotBefore();
        }

        public byte[] GetRequestBytes()
        {
            return this.document.GetSystemType().GetEncoded();
        }

        public void SetRequestBytes(byte[] value)
        {
            try
            {
                // The buffer is cloned before storing, so the caller may reuse it.
                this.document.GetSystemType().SetPrivateKey((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetRequestBytesRange(byte[] value, int offset, int length)
        {
            try
            {
                // Only the slice given by offset and length is passed on.
                this.document.GetSystemType().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetRequestText(string value)
        {
            try
            {
                // The text is converted by StringUtil2.GetLatin1Bytes before it is stored as bytes.
                this.document.GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseBody()
        {
            return this.document.GetSystemType().GetNotAfter();
        }

        public string GetResponseText()
        {
            return this.document.GetSystemType().GetEnhancedKeyUsage();
        }

        public void SetResponseText(string value)
        {
            try
            {
                this.document.GetSystemType().SetEnhancedKeyUsage(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseHeaders()
        {
            return this.document.GetSystemType().GetMd5Fingerprint();
        }

        public string GetResponseStatus()
        {
            return this.document.GetSystemType().GetIssuerName();
        }

        public string GetResponseCode()
        {
            return this.document.GetSystemType().GetEncodedPrimary();
        }

        public bool GetResponseOk()
        {
            return this.document.GetSystemType().HasPrivateKey();
        }

        public string GetResponseType()
        {
            return this.document.GetSystemType().GetKeyAlgorithmText();
        }

        public string GetResponseCharset()
        {
            return this.document.GetSystemType().GetPemPrimary();
        }

        public string GetResponseMessage()
        {
            return this.document.GetSystemType().GetKeyAlgorithmName();
        }

        public void SetResponseMessage(string value)
        {
            try
            {
                this.document.GetSystemType().SetKeyAlgorithm(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetResponseSize()
        {
            return this.document.GetSystemType().GetKeySize();
        }

        public string GetResponseDate()
        {
            return this.document.GetSystemType().GetSerialNumberHex();
        }

        public string GetResponseTag()
        {
            return this.document.GetSystemType().GetSignatureAlgorithm();
        }

        public byte[] GetResponseBytes()
        {
            return this.document.GetSystemType().GetStoreBytes();
        }

        public void SetResponseBytesCopy(byte[] value)
        {
            try
            {
                this.document.GetSystemType().SetStoreBytes((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetResponseBytesRange(byte[] value, int offset, int length)
        {
            try
            {
                this.document.GetSystemType().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetResponseTextBytes(string value)
        {
            try
            {
                this.document.GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseKey()
        {
            return this.document.GetSystemType().GetPassword();
        }

        public void SetResponseKey(string value)
        {
            try
            {
                this.document.GetSystemType().SetPassword(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetResponseFormat()
        {
            return this.document.GetSystemType().GetStoreType();
        }

        /// <summary>
        /// This is a 20-entry table, 0 USER through 19 JWKBLOB. It is repeated in the client and
        /// destination certificate sections, so edit all three together with their setters.
        /// </summary>
        public string GetResponseFormatName()
        {
            try
            {
                int num = this.GetResponseFormat();
                switch (num)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetResponseFormat(int value)
        {
            try
            {
                this.document.GetSystemType().SetStoreType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This must stay the exact inverse of GetResponseFormatName. A name read back after
        /// SetResponseFormatName returns the same string.
        /// </summary>
        public void SetResponseFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetResponseFormat(0);
                        break;
                    case "MACHINE":
                        this.SetResponseFormat(1);
                        break;
                    case "PFXFILE":
                        this.SetResponseFormat(2);
                        break;
                    case "PFXBLOB":
                        this.SetResponseFormat(3);
                        break;
                    case "JKSFILE":
                        this.SetResponseFormat(4);
                        break;
                    case "JKSBLOB":
                        this.SetResponseFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetResponseFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetResponseFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetResponseFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetResponseFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetResponseFormat(10);
                        break;
                    case "P7BFILE":
                        this.SetResponseFormat(11);
                        break;
                    case "P7BBLOB":
                        this.SetResponseFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetResponseFormat(13);
                        break;
                    case "PPKFILE":
                        this.SetResponseFormat(14);
                        break;
                    case "PPKBLOB":
                        this.SetResponseFormat(15);
                        break;
                    case "XMLFILE":
                        this.SetResponseFormat(16);
                        break;
                    case "XMLBLOB":
                        this.SetResponseFormat(17);
                        break;
                    case "JWKFILE":
                        this.SetResponseFormat(18);
                        break;
                    case "JWKBLOB":
                        this.SetResponseFormat(19);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseAlias()
        {
            return this.document.GetSystemType().GetSubjectName();
        }

        public void SetResponseAlias(string value)
        {
            try
            {
                this.document.GetSystemType().SetAlias(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseLabel()
        {
            return this.document.GetSystemType().GetDnsNames();
        }

        public string GetResponseTitle()
        {
            return this.document.GetSystemType().GetThumbprintMD5();
        }

        public string GetResponseSummary()
        {
            return this.document.GetSystemType().GetThumbprintSHA1();
        }

        public string GetResponseNotes()
        {
            return this.document.GetSystemType().GetThumbprintSHA256();
        }

        public string GetResponseRemarks()
        {
            return this.document.GetSystemType().GetKeyUsageText();
        }

        public void SetResponseRemarks(string value)
        {
            try
            {
                this.document.GetSystemType().SetKeyUsageText(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetResponseVersion()
        {
            return this.document.GetSystemType().GetKeyUsageBits();
        }

        public void SetResponseVersion(int value)
        {
            try
            {
                this.document.GetSystemType().SetKeyUsageBits(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetResponseRevision()
        {
            return this.document.GetSystemType().GetCertificateVersion();
        }

        /// <summary>
        /// XJ works like ms: each overload replaces the whole holder, and null clears it.
        /// </summary>
        public void ClearServerCertificate()
        {
            try
            {
                this.document.XJ(null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetEmptyServerCertificate()
        {
            try
            {
                this.document.XJ(new CertificateHolder());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateText(string value)
        {
            try
            {
                this.document.XJ(new CertificateHolder(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateBytes(byte[] value)
        {
            try
            {
                // The array is cloned so caller-side edits after this call have no effect.
                this.document.XJ(new CertificateHolder((value != null) ? ((byte[])value.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateFields(int storeType, string store, string password, string subject)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, store, password, subject));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateFull(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, store, password, subject, options));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateBinary(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateBinaryHead(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificateBinaryFull(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetServerCertificatePair(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.document.XJ(new CertificateHolder(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// This section repeats the system-type accessors against qa(). Keep both in step when the
        /// certificate member mapping changes.
        /// </summary>
        public string GetClientCertificate()
        {
            return this.document.qa().GetNotBefore();
        }

        public byte[] GetClientCertificateBytes()
        {
            return this.document.qa().GetEncoded();
        }

        public void SetClientCertificateBytes(byte[] value)
        {
            try
            {
                this.document.qa().SetPrivateKey((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateRange(byte[] value, int offset, int length)
        {
            try
            {
                this.document.qa().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateText(string value)
        {
            try
            {
                this.document.qa().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientCertificateSubject()
        {
            return this.document.qa().GetNotAfter();
        }

        public string GetClientCertificateIssuer()
        {
            return this.document.qa().GetEnhancedKeyUsage();
        }

        public void SetClientCertificateIssuer(string value)
        {
            try
            {
                this.document.qa().SetEnhancedKeyUsage(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientCertificateSerial()
        {
            return this.document.qa().GetMd5Fingerprint();
        }

        public string GetClientCertificateThumbprint()
        {
            return this.document.qa().GetIssuerName();
        }

        public string GetClientCertificateKey()
        {
            return this.document.qa().GetEncodedPrimary();
        }

        public bool GetClientCertificateHasKey()
        {
            return this.document.qa().HasPrivateKey();
        }

        public string GetClientCertificatePassword()
        {
            return this.document.qa().GetKeyAlgorithmText();
        }

        public string GetClientCertificateStore()
        {
            return this.document.qa().GetPemPrimary();
        }

        public string GetClientCertificateAlias()
        {
            return this.document.qa().GetKeyAlgorithmName();
        }

        public void SetClientCertificateAlias(string value)
        {
            try
            {
                this.document.qa().SetKeyAlgorithm(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetClientCertificateKeySize()
        {
            return this.document.qa().GetKeySize();
        }

        public string GetClientCertificateValidity()
        {
            return this.document.qa().GetKeyParams();
        }

        public string GetClientCertificateFile()
        {
            return this.document.qa().GetSignatureAlgorithm();
        }

        public byte[] GetClientCertificateData()
        {
            return this.document.qa().GetStoreBytes();
        }

        public void SetClientCertificateData(byte[] value)
        {
            try
            {
                this.document.qa().SetStoreBytes((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateDataRange(byte[] value, int offset, int length)
        {
            try
            {
                this.document.qa().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateFile(string value)
        {
            try
            {
                this.document.qa().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientCertificateName()
        {
            return this.document.qa().GetPassword();
        }

        public void SetClientCertificateName(string value)
        {
            try
            {
                this.document.qa().SetPassword(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetClientCertificateFormat()
        {
            return this.document.qa().GetStoreType();
        }

        public string GetClientCertificateFormatName()
        {
            try
            {
                int num = this.GetClientCertificateFormat();
                switch (num)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateFormat(int value)
        {
            try
            {
                this.document.qa().SetStoreType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetClientCertificateFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetClientCertificateFormat(0);
                        break;
                    case "MACHINE":
                        this.SetClientCertificateFormat(1);
                        break;
                    case "PFXFILE":
                        this.SetClientCertificateFormat(2);
                        break;
                    case "PFXBLOB":
                        this.SetClientCertificateFormat(3);
                        break;
                    case "JKSFILE":
                        this.SetClientCertificateFormat(4);
                        break;
                    case "JKSBLOB":
                        this.SetClientCertificateFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetClientCertificateFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetClientCertificateFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetClientCertificateFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetClientCertificateFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetClientCertificateFormat(10);
                        break;
                    case "P7BFILE":
                        this.SetClientCertificateFormat(11);
                        break;
                    case "P7BBLOB":
                        this.SetClientCertificateFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetClientCertificateFormat(13);
                        break;
                    case "PPKFILE":
                        this.SetClientCertificateFormat(14);
                        break;
                    case "PPKBLOB":
                        this.SetClientCertificateFormat(15);
                        break;
                    case "XMLFILE":
                        this.SetClientCertificateFormat(16);
                        break;
                    case "XMLBLOB":
                        this.SetClientCertificateFormat(17);
                        break;
                    case "JWKFILE":
                        this.SetClientCertificateFormat(18);
                        break;
                    case "JWKBLOB":
                        this.SetClientCertificateFormat(19);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientCertificateAlgorithm()
        {
            return this.document.qa().GetSubjectName();
        }

        public void SetClientCertificateAlgorithm(string value)
        {
            try
            {
                this.document.qa().SetAlias(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetClientCertificateCurve()
        {
            return this.document.qa().GetDnsNames();
        }

        public string GetCertificateDetail()
        {
            return this.document.qa().GetSerialNumber();
        }

        public string GetCertificateChain()
        {
            return this.document.qa().GetPublicKeyText();
        }

        public string GetCertificateHashText()
        {
            return this.document.qa().GetSignatureHashText();
        }

        public string GetCertificateTrust()
        {
            return this.document.qa().GetKeyUsageText();
        }

        public void SetCertificateTrust(string value)
        {
            try
            {
                this.document.qa().SetKeyUsageText(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetCertificateDepth()
        {
            return this.document.qa().GetKeyUsageBits();
        }

        public void SetCertificateDepth(int value)
        {
            try
            {
                this.document.qa().SetKeyUsageBits(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateSerialNumber()
        {
            return this.document.qa().GetThumbprintHex();
        }

        /// <summary>
        /// This section repeats the same certificate accessors against GetDestinationAddress().
        /// </summary>
        public string GetCertificateSubject()
        {
            return this.document.GetDestinationAddress().GetNotBefore();
        }

        public byte[] GetCertificateSubjectBytes()
        {
            return this.document.GetDestinationAddress().GetEncoded();
        }

        public void SetCertificateSubjectBytes(byte[] value)
        {
            try
            {
                this.document.GetDestinationAddress().SetPrivateKey((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateSubjectRange(byte[] value, int offset, int length)
        {
            try
            {
                this.document.GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateSubjectText(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateSubjectName()
        {
            return this.document.GetDestinationAddress().GetNotAfter();
        }

        public string GetCertificateIssuerText()
        {
            return this.document.GetDestinationAddress().GetEnhancedKeyUsage();
        }

        public void SetCertificateIssuerName(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetEnhancedKeyUsage(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateSerialText()
        {
            return this.document.GetDestinationAddress().GetMd5Fingerprint();
        }

        public string GetCertificateThumbprintText()
        {
            return this.document.GetDestinationAddress().GetIssuerName();
        }

        public string GetCertificateKeyText()
        {
            return this.document.GetDestinationAddress().GetEncodedPrimary();
        }

        public bool GetCertificateHasKey()
        {
            return this.document.GetDestinationAddress().HasPrivateKey();
        }

        public string GetCertificatePasswordText()
        {
            return this.document.GetDestinationAddress().GetKeyAlgorithmText();
        }

        public string GetCertificateStoreText()
        {
            return this.document.GetDestinationAddress().GetPemPrimary();
        }

        public string GetCertificateAliasName()
        {
            return this.document.GetDestinationAddress().GetKeyAlgorithmName();
        }

        public void SetCertificateAliasName(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetKeyAlgorithm(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetCertificateKeySizeValue()
        {
            return this.document.GetDestinationAddress().GetKeySize();
        }

        public string GetCertificateValidityText()
        {
            return this.document.GetDestinationAddress().GetSerialNumberHex();
        }

        public string GetCertificateFilePath()
        {
            return this.document.GetDestinationAddress().GetSignatureAlgorithm();
        }

        public byte[] GetCertificateRawData()
        {
            return this.document.GetDestinationAddress().GetStoreBytes();
        }

        public void SetCertificateRawData(byte[] value)
        {
            try
            {
                this.document.GetDestinationAddress().SetStoreBytes((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateRawDataRange(byte[] value, int offset, int length)
        {
            try
            {
                this.document.GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateFilePath(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateNameValue()
        {
            return this.document.GetDestinationAddress().GetPassword();
        }

        public void SetCertificateNameValue(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetPassword(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetCertificateFormatValue()
        {
            return this.document.GetDestinationAddress().GetStoreType();
        }

        public string GetCertificateFormatText()
        {
            try
            {
                int num = this.GetCertificateFormatValue();
                switch (num)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateFormatValue(int value)
        {
            try
            {
                this.document.GetDestinationAddress().SetStoreType(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetCertificateFormatText(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetCertificateFormatValue(0);
                        break;
                    case "MACHINE":
                        this.SetCertificateFormatValue(1);
                        break;
                    case "PFXFILE":
                        this.SetCertificateFormatValue(2);
                        break;
                    case "PFXBLOB":
                        this.SetCertificateFormatValue(3);
                        break;
                    case "JKSFILE":
                        this.SetCertificateFormatValue(4);
                        break;
                    case "JKSBLOB":
                        this.SetCertificateFormatValue(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetCertificateFormatValue(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetCertificateFormatValue(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetCertificateFormatValue(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetCertificateFormatValue(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetCertificateFormatValue(10);
                        break;
                    case "P7BFILE":
                        this.SetCertificateFormatValue(11);
                        break;
                    case "P7BBLOB":
                        this.SetCertificateFormatValue(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetCertificateFormatValue(13);
                        break;
                    case "PPKFILE":
                        this.SetCertificateFormatValue(14);
                        break;
                    case "PPKBLOB":
                        this.SetCertificateFormatValue(15);
                        break;
                    case "XMLFILE":
                        this.SetCertificateFormatValue(16);
                        break;
                    case "XMLBLOB":
                        this.SetCertificateFormatValue(17);
                        break;
                    case "JWKFILE":
                        this.SetCertificateFormatValue(18);
                        break;
                    case "JWKBLOB":
                        this.SetCertificateFormatValue(19);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateAlgorithmText()
        {
            return this.document.GetDestinationAddress().GetSubjectName();
        }

        public void SetCertificateAlgorithmText(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetAlias(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateCurveText()
        {
            return this.document.GetDestinationAddress().GetDnsNames();
        }

        public string GetCertificateDetailText()
        {
            return this.document.GetDestinationAddress().GetThumbprintMD5();
        }

        public string GetCertificateChainText()
        {
            return this.document.GetDestinationAddress().GetThumbprintSHA1();
        }

        public string GetCertificateRootText()
        {
            return this.document.GetDestinationAddress().GetThumbprintSHA256();
        }

        public string GetCertificateTrustText()
        {
            return this.document.GetDestinationAddress().GetKeyUsageText();
        }

        public void SetCertificateTrustText(string value)
        {
            try
            {
                this.document.GetDestinationAddress().SetKeyUsageText(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetCertificateDepthValue()
        {
            return this.document.GetDestinationAddress().GetKeyUsageBits();
        }

        public void SetCertificateDepthValue(int value)
        {
            try
            {
                this.document.GetDestinationAddress().SetKeyUsageBits(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetCertificateSerialValue()
        {
            return this.document.GetDestinationAddress().GetCertificateVersion();
        }

        public int GetProtocolVersion()
        {
            // The cast selects BaseCodec's IsFinished, which returns an int.
            return ((BaseCodec)this.document).IsFinished();
        }

        /// <summary>
        /// This is the same OnLock member the constructor calls with 60.
        /// </summary>
        public void SetProtocolTimeout(int value)
        {
            try
            {
                this.document.OnLock(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public byte[] GetReceivedBytes()
        {
            return this.document.GetResponseBody();
        }

        public long GetReceivedCount()
        {
            return this.document.GetTransferLimit();
        }

        /// <summary>
        /// No range check is made here. The constructor's 0L is the starting value.
        /// </summary>
        public void SetReceivedLimit(long value)
        {
            try
            {
                this.document.SetTransferLimit(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetReceivedText()
        {
            return this.document.GetResponseHeaders();
        }

        public void ClearRequestHeaders()
        {
            try
            {
                // Casting null to FeedEntry picks that SetCurrentEntry overload. An uncast null
                // would be ambiguous if another reference-type overload exists.
                this.document.SetCurrentEntry((FeedEntry)null);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void AddDefaultRequestHeader()
        {
            try
            {
                this.document.SetCurrentEntry(new FeedEntry());
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void AddRequestHeaderName(string name)
        {
            try
            {
                this.document.SetCurrentEntry(new FeedEntry(name));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void AddRequestHeaderPair(string name, string value)
        {
            try
            {
                this.document.SetCurrentEntry(new FeedEntry(name, value));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void AddRequestHeaderTriple(string name, string value, string extra)
        {
            try
            {
                this.document.SetCurrentEntry(new FeedEntry(name, value, extra));
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Each Session* accessor calls ResetState() again and uses the FeedEntry it returns. They
        /// reuse the same member pairs as the header-list item accessors.
        /// </summary>
        public string GetSessionId()
        {
            return this.document.ResetState().IsAtom();
        }

        public void SetSessionId(string value)
        {
            try
            {
                this.document.ResetState().GetProperty(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionToken()
        {
            return this.document.ResetState().s();
        }

        public void SetSessionToken(string value)
        {
            try
            {
                this.document.ResetState().t(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionData()
        {
            return this.document.ResetState().GetTitle();
        }

        public void SetSessionData(string value)
        {
            try
            {
                this.document.ResetState().g(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionUser()
        {
            return this.document.ResetState().GetETag();
        }

        public void SetSessionUser(string value)
        {
            try
            {
                this.document.ResetState().r(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionLabel()
        {
            return this.document.ResetState().H();
        }

        public void SetSessionLabel(string value)
        {
            try
            {
                this.document.ResetState().L(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionKey()
        {
            return this.document.ResetState().k();
        }

        public void SetSessionKeyValue(string value)
        {
            try
            {
                this.document.ResetState().F(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionSecret()
        {
            return this.document.ResetState().F();
        }

        public void SetSessionSecret(string value)
        {
            try
            {
                this.document.ResetState().w(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetSessionFormat()
        {
            return this.document.ResetState().Q();
        }

        /// <summary>
        /// These codes share the TEXT, HTML and XHTML table with the other format pairs.
        /// </summary>
        public string GetSessionFormatName()
        {
            try
            {
                int num = this.GetSessionFormat();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionFormat(int value)
        {
            try
            {
                this.document.ResetState().j(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetSessionFormat(0);
                        break;
                    case "HTML":
                        this.SetSessionFormat(1);
                        break;
                    case "XHTML":
                        this.SetSessionFormat(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionAlias()
        {
            return this.document.ResetState().B();
        }

        public void SetSessionAlias(string value)
        {
            try
            {
                this.document.ResetState().x(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionTitle()
        {
            return this.document.ResetState().GetProperties();
        }

        public void SetSessionTitle(string value)
        {
            try
            {
                this.document.ResetState().DetectMetadataLevel(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionHost()
        {
            return this.document.ResetState().j();
        }

        public void SetSessionHost(string value)
        {
            try
            {
                this.document.ResetState().O(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionPath()
        {
            return this.document.ResetState().GetIdentity();
        }

        public void SetSessionPathValue(string value)
        {
            try
            {
                this.document.ResetState().kS(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionExpiry()
        {
            return this.document.ResetState().Z();
        }

        public void SetSessionExpiry(string value)
        {
            try
            {
                this.document.ResetState().kk(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookie()
        {
            return this.document.ResetState().AC();
        }

        public void SetSessionCookie(string value)
        {
            try
            {
                this.document.ResetState().ResetCachedState(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieDomain()
        {
            return this.document.ResetState().Ao();
        }

        public void SetSessionCookieDomain(string value)
        {
            try
            {
                this.document.ResetState().kb(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookiePath()
        {
            return this.document.ResetState().AA();
        }

        public void SetSessionCookiePath(string value)
        {
            try
            {
                this.document.ResetState().kc(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieSecure()
        {
            return this.document.ResetState().Ay();
        }

        public void SetSessionCookieSecure(string value)
        {
            try
            {
                this.document.ResetState().ku(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieHttpOnly()
        {
            return this.document.ResetState().Ai();
        }

        public void SetSessionCookieHttpOnly(string value)
        {
            try
            {
                this.document.ResetState().kq(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieSameSite()
        {
            return this.document.ResetState().As();
        }

        public void SetSessionCookieSameSite(string value)
        {
            try
            {
                this.document.ResetState().kD(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieMaxAge()
        {
            return this.document.ResetState().AV();
        }

        public void SetSessionCookieMaxAge(string value)
        {
            try
            {
                this.document.ResetState().kh(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieVersion()
        {
            return this.document.ResetState().Am();
        }

        public void SetSessionCookieVersion(string value)
        {
            try
            {
                this.document.ResetState().kM(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieComment()
        {
            return this.document.ResetState().Ag();
        }

        public void SetSessionCookieComment(string value)
        {
            try
            {
                this.document.ResetState().kY(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieOrigin()
        {
            return this.document.ResetState().Ap();
        }

        public void SetSessionCookieOrigin(string value)
        {
            try
            {
                this.document.ResetState().kN(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieFlag()
        {
            return this.document.ResetState().AH();
        }

        public void SetSessionCookieFlag(string value)
        {
            try
            {
                this.document.ResetState().kt(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieLevel()
        {
            return this.document.ResetState().Ak();
        }

        public void SetSessionCookieLevel(string value)
        {
            try
            {
                this.document.ResetState().kg(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetSessionCookieIndex()
        {
            return this.document.ResetState().AF();
        }

        /// <summary>
        /// This uses the same three-name table even though the underlying member is int-valued.
        /// </summary>
        public string GetSessionCookieIndexName()
        {
            try
            {
                int num = this.GetSessionCookieIndex();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieIndex(int value)
        {
            try
            {
                this.document.ResetState().kr(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieIndexName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetSessionCookieIndex(0);
                        break;
                    case "HTML":
                        this.SetSessionCookieIndex(1);
                        break;
                    case "XHTML":
                        this.SetSessionCookieIndex(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieGroup()
        {
            return this.document.ResetState().AU();
        }

        public void SetSessionCookieGroup(string value)
        {
            try
            {
                this.document.ResetState().ke(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieCode()
        {
            return this.document.ResetState().AQ();
        }

        public void SetSessionCookieCode(string value)
        {
            try
            {
                this.document.ResetState().kI(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetSessionCookieSize()
        {
            return this.document.ResetState().Al();
        }

        public string GetSessionCookieSizeName()
        {
            try
            {
                int num = this.GetSessionCookieSize();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieSize(int value)
        {
            try
            {
                this.document.ResetState().kL(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieSizeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetSessionCookieSize(0);
                        break;
                    case "HTML":
                        this.SetSessionCookieSize(1);
                        break;
                    case "XHTML":
                        this.SetSessionCookieSize(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieStyle()
        {
            return this.document.ResetState().AB();
        }

        public void SetSessionCookieStyle(string value)
        {
            try
            {
                this.document.ResetState().ka(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public int GetSessionCookieStyleValue()
        {
            return this.document.ResetState().Ae();
        }

        public string GetSessionCookieStyleName()
        {
            try
            {
                int num = this.GetSessionCookieStyleValue();
                switch (num)
                {
                    case 0:
                        return "TEXT";
                    case 1:
                        return "HTML";
                    case 2:
                        return "XHTML";
                    default:
                        throw new CodedException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieStyleValue(int value)
        {
            try
            {
                this.document.ResetState().kF(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionCookieStyleName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new CodedException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "TEXT":
                        this.SetSessionCookieStyleValue(0);
                        break;
                    case "HTML":
                        this.SetSessionCookieStyleValue(1);
                        break;
                    case "XHTML":
                        this.SetSessionCookieStyleValue(2);
                        break;
                    default:
                        throw new CodedException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionCookieTag()
        {
            return this.document.ResetState().AT();
        }

        public void SetSessionCookieTag(string value)
        {
            try
            {
                this.document.ResetState().kw(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionMessage()
        {
            return this.document.GetSourceFile();
        }

        public void SetSessionMessage(string value)
        {
            try
            {
                this.document.SetSourceFile(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string GetSessionNote()
        {
            return this.document.GetUserName();
        }

        public void SetSessionNote(string value)
        {
            try
            {
                this.document.SetUserName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionPair(string name, string value)
        {
            try
            {
                this.document.CombinePath(name, value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionPairOwner(string name, string value)
        {
            try
            {
                this.document.AddNamespace(name, value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string ReadSessionText(string value)
        {
            try
            {
                // The cast selects AuthenticatorSettings' L(string), which returns the result
                // passed back to the caller.
                return ((AuthenticatorSettings)this.document).L(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionDataText(string value)
        {
            try
            {
                this.document.PostEntry(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// TJ takes no arguments and returns nothing. Its CodedException is wrapped like the
        /// setters'.
        /// </summary>
        public void ResetSession()
        {
            try
            {
                this.document.TJ();
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionLocation(string value)
        {
            try
            {
                this.document.SetCallName(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public string ReadSessionLocation(string value)
        {
            try
            {
                return this.document.GetProperty(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionIdentity(string value)
        {
            try
            {
                this.document.SetRecipientCertPath(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void ResetSessionIdentity()
        {
            try
            {
                this.document.ResetSession();
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionSource(string value)
        {
            try
            {
                this.document.InsertEntry(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionOrigin(string value)
        {
            try
            {
                this.document.Put(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        /// <summary>
        /// Unlike SetCurrentStatus there is no cast here, so overload resolution uses
        /// FeedDocument's own SetTargetFile.
        /// </summary>
        public void SetSessionStatus(string value)
        {
            try
            {
                this.document.SetTargetFile(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionResult(string value)
        {
            try
            {
                this.document.ParseFeed(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void ResetSessionResult()
        {
            try
            {
                this.document.Reinitialize();
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionExtra(string name, string value)
        {
            try
            {
                this.document.SetProperty(name, value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        public void SetSessionFlag(string value)
        {
            try
            {
                this.document.SendCommand(value);
            }
            catch (CodedException ex)
            {
                throw new AdapterException(ex);
            }
        }

        // Callbacks

        public virtual void RaiseOnStatus(int code, string text) 
        {
            // Events are dropped silently when no writer is set. These methods are virtual so a
            // subclass can handle events without a writer.
            if (this.reportWriter != null) {
                this.reportWriter.SetMessage2(code, text);

            }
        }

        /// <summary>
        /// Arguments are forwarded unchanged, in the same order.
        /// </summary>
        public virtual void RaiseOnHeader(string field, int index, string value) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.WriteHeader(field, index, value);

            }
        }

        public virtual void RaiseOnData(int code, string text) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetMessage(code, text);

            }
        }

        public virtual void RaiseOnProgress(int value) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetCode(value);

            }
        }

        public virtual void RaiseOnError(int code, string message) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetDetail(code, message);

            }
        }

        public virtual void RaiseOnCookie(string name, string value) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetTitle(name, value);

            }
        }

        public virtual void RaiseOnRedirect(int code, string location, string text) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.WriteIndexed(code, location, text);

            }
        }

        public virtual void RaiseOnCertificate(string text, bool[] accept) 
        {
            // The array is passed by reference, so values the writer stores in it are visible to
            // the caller raising the event.
            if (this.reportWriter != null) {
                this.reportWriter.SetOptions(text, accept);

            }
        }

        public virtual void RaiseOnComplete(string name, string value, string detail, string extra, string state, bool flag) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.WriteEvent(name, value, detail, extra, state, flag);

            }
        }

        public virtual void OnCertificateReceived(byte[] data, string name, string value, string detail, bool[] flags) 
        {
            // The data array and the flags array are handed over without copying, so writes to
            // flags reach the caller.
            if (this.reportWriter != null) {
                this.reportWriter.WriteBlock(data, name, value, detail, flags);

            }
        }

        public virtual void OnDebugMessage(string message) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetLabel(message);

            }
        }

        public virtual void RaiseOnCode(int code) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.SetLevel(code);

            }
        }

        public virtual void RaiseOnDetail(string name, int code, string text) 
        {
            if (this.reportWriter != null) {
                this.reportWriter.WriteRecord(name, code, text);

            }
        }

        public virtual void RaiseOnChunk(int kind, long position, int length, byte[] data) 
        {
            if (this.reportWriter != null) {
                // Position is a long, so offsets beyond int range are passed through without
                // truncation.
                this.reportWriter.WriteRange(kind, position, length, data);

            }
        }
    }
}
