/*
 * Exposes one ClientEngine through a flat set of get, set, enum-name, list and action methods, and
 * forwards the event calls it receives to an optional EventSourceBase listener. The facade keeps
 * only the engine and listener references. All other state lives in the engine or in objects
 * reached through it, such as those from GetParseFlags, GetProxy, GetSourceNpi, GetSystemType and
 * GetDestinationAddress, and these are fetched again on every access. Setters, actions and the
 * enum-name conversions turn a CodedException into AdapterException, while plain getters and the
 * collection add, remove and clear calls let exceptions pass unchanged. The constructor must run
 * first to create and seed the engine, and once Dispose clears it no engine-backed member can be
 * used.
 */
using System;

namespace App.Messaging;

/// <summary>
/// Implements IClientOptions and IClientEvents itself and passes this object to the engine in both
/// roles, while IDisposable lets the owner release the engine through Dispose.
/// </summary>
class ClientFacade : IClientOptions, IClientEvents, IDisposable
{
    /// <summary>
    /// Scheme codes 0 to 6 follow the same order as the names in GetAuthenticationTypeName and
    /// SetAuthenticationTypeName, so AuthNtlm (4) round-trips as NTLM. GetAuthTypeName, for the
    /// scheme on the GetProxy object, knows only 0 to 5.
    /// </summary>
    public const int AuthBasic = 0;
    public const int AuthDigest = 1;
    public const int AuthProprietary = 2;
    public const int AuthNone = 3;
    public const int AuthNtlm = 4;
    public const int AuthNegotiate = 5;
    public const int AuthOAuth = 6;
    /// <summary>
    /// Format codes 0 to 3. The name conversions for body format, encoding and priority cover only
    /// 0 to 2, so a stored 3 (ContentOther) makes those name getters throw AdapterException.
    /// </summary>
    public const int ContentText = 0;
    public const int ContentHtml = 1;
    public const int ContentXhtml = 2;
    public const int ContentOther = 3;

    /// <summary>
    /// All state behind the facade lives in this engine. Dispose sets it to null, after which
    /// members that use it throw NullReferenceException, so no engine-backed call may follow
    /// Dispose.
    /// </summary>
    private ClientEngine engine;

    /// <summary>
    /// Null is allowed and means the event forwarders at the end of the class do nothing.
    /// SetListener can swap it at any time after construction.
    /// </summary>
    private EventSourceBase listener;

    /// <summary>
    /// Chains to the main constructor with a typed null, so the facade starts with no listener and
    /// drops events until SetListener supplies one.
    /// </summary>
    public ClientFacade()
        : this((EventSourceBase)null)
    {
    }

    /// <summary>
    /// Builds and seeds the engine. The listener argument may be null.
    /// </summary>
    public ClientFacade(EventSourceBase eventSource)
    {
        // Stored before the engine is created, so any callback the engine makes while it is being
        // built or seeded already finds the listener.
        listener = eventSource;
        // A CodedException from any step below is caught and not rethrown. The steps after the
        // failing one are skipped and construction still returns normally.
        try
        {
            // This object is passed for both constructor parameters, which gives the engine access
            // to this class's interface members, including the event forwarders.
            engine = new ClientEngine(this, this);
            ((HttpRequester2)engine).SetAuthorizationHeader("");
            // Code 0 is the value of AuthBasic, set through the same call as
            // SetAuthenticationType.
            engine.SetAuthScheme(0);
            ((HttpRequester2)engine).SetPassword("");
            // 60 goes through OnLock, the same call SetEngineMode makes, so it is the starting
            // value for that setting until a caller changes it.
            engine.OnLock(60);
            ((HttpRequester2)engine).SetUserName("");
        }
        catch (CodedException)
        {
        }
    }

    /// <summary>
    /// A second call finds engine null and does nothing. Clearing the field also keeps later calls
    /// from reaching the disposed engine, because they fail on the null reference instead.
    /// </summary>
    public void Dispose()
    {
        if (engine != null)
        {
            engine.Dispose();
            engine = null;
        }
    }

    /// <summary>
    /// Takes effect for the next forwarded event. Passing null silences all of them.
    /// </summary>
    public void SetListener(EventSourceBase eventSource)
    {
        listener = eventSource;
    }

    /// <summary>
    /// Returns the engine's GetAuthorizationHeader result, which the constructor seeds through the
    /// HttpRequester2 setter. Plain getters like this one are not wrapped, so engine exceptions
    /// reach the caller unchanged.
    /// </summary>
    public string GetHostName()
    {
        return engine.GetAuthorizationHeader();
    }

    /// <summary>
    /// Writes through the HttpRequester2 cast, the same member the constructor seeds. It is the
    /// only member of this class that calls SetAuthorizationHeader.
    /// </summary>
    public void SetAuthenticationText(string value)
    {
        try
        {
            ((HttpRequester2)engine).SetAuthorizationHeader(value);
        }
        catch (CodedException ex)
        {
            // Every wrapped member uses this form: the CodedException is handed to the
            // AdapterException constructor and thrown, so callers of the facade see engine errors
            // as AdapterException.
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the raw code with no range check. Only the name getter rejects values outside 0 to
    /// 6.
    /// </summary>
    public int GetAuthenticationType()
    {
        return engine.GetAuthScheme();
    }

    public string GetAuthenticationTypeName()
    {
        try
        {
            // Maps by the same order as the Auth constants; for example, 5 gives NEGOTIATE.
            switch (GetAuthenticationType())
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
                    // Reached for a code outside 0 to 6. The getter is called a second time to
                    // build the message, and the catch below turns this local CodedException into
                    // AdapterException exactly like an engine error.
                    throw new CodedException("The Enum value '" + GetAuthenticationType() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Forwards the code as given. Whether an out-of-range value is refused is up to SetAuthScheme,
    /// and a CodedException from it is wrapped.
    /// </summary>
    public void SetAuthenticationType(int value)
    {
        try
        {
            engine.SetAuthScheme(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetAuthenticationTypeName(string value)
    {
        try
        {
            // Null is rejected explicitly because value.ToUpper() would otherwise throw
            // NullReferenceException, which the CodedException catch would not convert.
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // Matching is case-insensitive because the input is upper-cased first. For example,
            // "Ntlm" becomes NTLM and stores 4 through SetAuthenticationType.
            switch (value.ToUpper())
            {
                case "BASIC":
                    SetAuthenticationType(0);
                    break;
                case "DIGEST":
                    SetAuthenticationType(1);
                    break;
                case "PROPRIETARY":
                    SetAuthenticationType(2);
                    break;
                case "NONE":
                    SetAuthenticationType(3);
                    break;
                case "NTLM":
                    SetAuthenticationType(4);
                    break;
                case "NEGOTIATE":
                    SetAuthenticationType(5);
                    break;
                case "OAUTH":
                    SetAuthenticationType(6);
                    break;
                default:
                    // Unknown names end here. The message quotes the caller's original text, not
                    // the upper-cased form.
                    throw new CodedException("The Enum string value '" + value + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The cast types the null literal as FeedMetadata, which fixes the overload of d that the
    /// compiler binds to.
    /// </summary>
    public void ClearCredentials()
    {
        try
        {
            engine.d((FeedMetadata)null);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Passes a newly constructed FeedMetadata instead of null, the counterpart of
    /// ClearCredentials.
    /// </summary>
    public void SetEmptyCredentials()
    {
        try
        {
            engine.d(new FeedMetadata());
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// From here to SetMessageId, each property is a slot on the object GetParseFlags returns,
    /// fetched from the engine on every call. Getters pass exceptions through and setters wrap
    /// them.
    /// </summary>
    public string GetUserName()
    {
        return engine.GetParseFlags().GetAuthorEmail();
    }

    public void SetUserName(string value)
    {
        try
        {
            engine.GetParseFlags().SetAuthorEmail(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Reads the AuthorName slot of the GetParseFlags object. This is a different call from the
    /// HttpRequester2 SetPassword that SetCertificateStore uses and the constructor seeds.
    /// </summary>
    public string GetPassword()
    {
        return engine.GetParseFlags().GetAuthorName();
    }

    public void SetPassword(string value)
    {
        try
        {
            engine.GetParseFlags().SetAuthorName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDomain()
    {
        return engine.GetParseFlags().GetAuthorUri();
    }

    public void SetDomain(string value)
    {
        try
        {
            engine.GetParseFlags().SetAuthorUri(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Realm, nonce and opaque map, in that order, to the three category slots (label, scheme,
    /// term) of the GetParseFlags object.
    /// </summary>
    public string GetRealm()
    {
        return engine.GetParseFlags().GetCategoryLabel();
    }

    public void SetRealm(string value)
    {
        try
        {
            engine.GetParseFlags().SetCategoryLabel(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetNonce()
    {
        return engine.GetParseFlags().GetCategoryScheme();
    }

    public void SetNonce(string value)
    {
        try
        {
            engine.GetParseFlags().SetCategoryScheme(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetOpaque()
    {
        return engine.GetParseFlags().GetCategoryTerm();
    }

    public void SetOpaque(string value)
    {
        try
        {
            engine.GetParseFlags().SetCategoryTerm(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Algorithm, quality of protection and client nonce map, in that order, to the contributor
    /// email, name and URI slots.
    /// </summary>
    public string GetAlgorithm()
    {
        return engine.GetParseFlags().GetContributorEmail();
    }

    public void SetAlgorithm(string value)
    {
        try
        {
            engine.GetParseFlags().SetContributorEmail(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetQualityOfProtection()
    {
        return engine.GetParseFlags().GetContributorName();
    }

    public void SetQualityOfProtection(string value)
    {
        try
        {
            engine.GetParseFlags().SetContributorName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetClientNonce()
    {
        return engine.GetParseFlags().GetContributorUri();
    }

    public void SetClientNonce(string value)
    {
        try
        {
            engine.GetParseFlags().SetContributorUri(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Request URI, charset and content type use the generator, icon and id slots. All of them are
    /// plain strings with no parsing here.
    /// </summary>
    public string GetRequestUri()
    {
        return engine.GetParseFlags().GetGenerator();
    }

    public void SetRequestUri(string value)
    {
        try
        {
            engine.GetParseFlags().SetGenerator(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCharset()
    {
        return engine.GetParseFlags().GetIcon();
    }

    public void SetCharset(string value)
    {
        try
        {
            engine.GetParseFlags().SetIcon(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetContentType()
    {
        return engine.GetParseFlags().GetId();
    }

    public void SetContentType(string value)
    {
        try
        {
            engine.GetParseFlags().SetId(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Subject through BCC list map, in order, onto the six link slots: href, hreflang, length,
    /// rel, title and type. Nothing here splits or checks the list values.
    /// </summary>
    public string GetSubject()
    {
        return engine.GetParseFlags().GetLinkHref();
    }

    public void SetSubject(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkHref(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetSender()
    {
        return engine.GetParseFlags().GetLinkHreflang();
    }

    public void SetSender(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkHreflang(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetReplyTo()
    {
        return engine.GetParseFlags().GetLinkLength();
    }

    public void SetReplyTo(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkLength(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetRecipientList()
    {
        return engine.GetParseFlags().GetLinkRel();
    }

    public void SetRecipientList(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkRel(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCcList()
    {
        return engine.GetParseFlags().GetLinkTitle();
    }

    public void SetCcList(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkTitle(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetBccList()
    {
        return engine.GetParseFlags().GetLinkType();
    }

    public void SetBccList(string value)
    {
        try
        {
            engine.GetParseFlags().SetLinkType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Body and alternate body use the logo and rights slots. The body's format code sits beside
    /// them in the rights type slot.
    /// </summary>
    public string GetBody()
    {
        return engine.GetParseFlags().GetLogo();
    }

    public void SetBody(string value)
    {
        try
        {
            engine.GetParseFlags().SetLogo(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetAlternateBody()
    {
        return engine.GetParseFlags().GetRights();
    }

    public void SetAlternateBody(string value)
    {
        try
        {
            engine.GetParseFlags().SetRights(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the raw format code. GetBodyFormatName names only 0 to 2 and rejects anything else.
    /// </summary>
    public int GetBodyFormat()
    {
        return engine.GetParseFlags().GetRightsType();
    }

    public string GetBodyFormatName()
    {
        try
        {
            // 0, 1 and 2 match ContentText, ContentHtml and ContentXhtml; for example, 1 gives
            // HTML.
            switch (GetBodyFormat())
            {
                case 0:
                    return "TEXT";
                case 1:
                    return "HTML";
                case 2:
                    return "XHTML";
                default:
                    // Codes outside 0 to 2, including 3 for ContentOther, end here and leave
                    // through the catch as AdapterException.
                    throw new CodedException("The Enum value '" + GetBodyFormat() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Any int is forwarded without a check here. Only SetRightsType can refuse a value.
    /// </summary>
    public void SetBodyFormat(int value)
    {
        try
        {
            engine.GetParseFlags().SetRightsType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyFormatName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // The input is upper-cased first, so "xhtml" stores 2. Only TEXT, HTML and XHTML are
            // known, so ContentOther has no name form.
            switch (value.ToUpper())
            {
                case "TEXT":
                    SetBodyFormat(0);
                    break;
                case "HTML":
                    SetBodyFormat(1);
                    break;
                case "XHTML":
                    SetBodyFormat(2);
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
    /// File name is the subtitle slot. Its companion code, the subtitle type, backs GetEncoding.
    /// </summary>
    public string GetFileName()
    {
        return engine.GetParseFlags().GetSubtitle();
    }

    public void SetFileName(string value)
    {
        try
        {
            engine.GetParseFlags().SetSubtitle(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Uses the same three-value code scheme as the body format, here on the subtitle type slot.
    /// </summary>
    public int GetEncoding()
    {
        return engine.GetParseFlags().GetSubtitleType();
    }

    public string GetEncodingName()
    {
        try
        {
            // Uses the same table as GetBodyFormatName: 0 TEXT, 1 HTML, 2 XHTML, and anything else
            // raises.
            switch (GetEncoding())
            {
                case 0:
                    return "TEXT";
                case 1:
                    return "HTML";
                case 2:
                    return "XHTML";
                default:
                    throw new CodedException("The Enum value '" + GetEncoding() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEncoding(int value)
    {
        try
        {
            engine.GetParseFlags().SetSubtitleType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEncodingName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // The input is upper-cased before matching, so "Html" stores 1 through SetEncoding.
            switch (value.ToUpper())
            {
                case "TEXT":
                    SetEncoding(0);
                    break;
                case "HTML":
                    SetEncoding(1);
                    break;
                case "XHTML":
                    SetEncoding(2);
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
    /// Media type uses the title slot. Its code, the title type, backs GetPriority.
    /// </summary>
    public string GetMediaType()
    {
        return engine.GetParseFlags().GetTitle();
    }

    public void SetMediaType(string value)
    {
        try
        {
            engine.GetParseFlags().SetTitle(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Priority is read as the title type code and named with the same TEXT/HTML/XHTML table as the
    /// other two format codes.
    /// </summary>
    public int GetPriority()
    {
        return engine.GetParseFlags().GetTitleType();
    }

    public string GetPriorityName()
    {
        try
        {
            // For example, a stored 2 returns XHTML. The second GetPriority call in the default
            // branch only builds the message.
            switch (this.GetPriority())
            {
                case 0:
                    return "TEXT";
                case 1:
                    return "HTML";
                case 2:
                    return "XHTML";
                default:
                    throw new CodedException("The Enum value '" + this.GetPriority() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPriority(int value)
    {
        try
        {
            engine.GetParseFlags().SetTitleType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPriorityName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // "text" upper-cases to TEXT and stores 0. Null never reaches the switch because of
            // the explicit check above.
            switch (value.ToUpper())
            {
                case "TEXT":
                    SetPriority(0);
                    break;
                case "HTML":
                    SetPriority(1);
                    break;
                case "XHTML":
                    SetPriority(2);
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
    /// Message id is the updated slot, the last GetParseFlags property in this class.
    /// </summary>
    public string GetMessageId()
    {
        return engine.GetParseFlags().GetUpdated();
    }

    public void SetMessageId(string value)
    {
        try
        {
            engine.GetParseFlags().SetUpdated(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Header entries live in the collection GetCookies returns, which is fetched anew on each
    /// call, and they are addressed by position. None of the list operations below are wrapped, so
    /// their exceptions pass through unchanged.
    /// </summary>
    public void RemoveHeaderAt(int index)
    {
        engine.GetCookies().RemoveAt(index);
    }

    public void ClearHeaders()
    {
        engine.GetCookies().Clear();
    }

    /// <summary>
    /// Appends a default-constructed HeaderEntry. Only value and comment have setters in this
    /// class, so its name stays whatever that constructor gives.
    /// </summary>
    public void AddHeader()
    {
        engine.GetCookies().Add(new HeaderEntry());
    }

    public void AddHeader(string name, string value)
    {
        engine.GetCookies().Add(new HeaderEntry(name, value));
    }

    /// <summary>
    /// Count() is a method call on this collection, unlike the Count property used for filters.
    /// </summary>
    public int GetHeaderCount()
    {
        return engine.GetCookies().Count();
    }

    /// <summary>
    /// The cast assumes each element is a HeaderEntry, as both AddHeader overloads guarantee for
    /// entries added here. Any other element type would throw InvalidCastException, unwrapped.
    /// </summary>
    public string GetHeaderName(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).v();
    }

    public string GetHeaderValue(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).i();
    }

    public string GetHeaderRaw(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).F();
    }

    /// <summary>
    /// The entry is looked up by index inside the try, so a CodedException from either the lookup
    /// or the write is converted.
    /// </summary>
    public void SetHeaderValue(int index, string value)
    {
        try
        {
            ((HeaderEntry)engine.GetCookies()[index]).L(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetHeaderKey(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).j();
    }

    /// <summary>
    /// Read-only here, because this class has no setter for this flag.
    /// </summary>
    public bool IsHeaderEnabled(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).N();
    }

    public string GetHeaderComment(int index)
    {
        return ((HeaderEntry)engine.GetCookies()[index]).x();
    }

    public void SetHeaderComment(int index, string value)
    {
        try
        {
            ((HeaderEntry)engine.GetCookies()[index]).t(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetReplyHeader()
    {
        return engine.IsOaepEnabled();
    }

    public void SetReplyHeader(string value)
    {
        try
        {
            engine.H(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Read-only: the value comes from GetHashAlgorithm and this class offers no setter for it.
    /// </summary>
    public int GetAttachmentCount()
    {
        return engine.GetHashAlgorithm();
    }

    public string GetAttachmentName()
    {
        return engine.GetPort();
    }

    public void SetAttachmentName(string value)
    {
        try
        {
            engine.N(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetAttachmentPath()
    {
        return engine.GetLevel();
    }

    public void SetAttachmentPath(string value)
    {
        try
        {
            engine.Q(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Reads IsFinished on the engine type, whereas GetEngineMode reads IsFinished through a
    /// BaseCodec cast. The two calls can therefore bind to different members.
    /// </summary>
    public int GetAttachmentSize()
    {
        return engine.IsFinished();
    }

    public void SetAttachmentSize(int value)
    {
        try
        {
            engine.EncodeGsm7Char(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Cookies are AtomLink objects in the GetContentKeyAlias collection. As with headers, the list
    /// operations are unwrapped and the collection is fetched on each call.
    /// </summary>
    public void RemoveCookieAt(int index)
    {
        engine.GetContentKeyAlias().RemoveAt(index);
    }

    public void ClearCookies()
    {
        engine.GetContentKeyAlias().Clear();
    }

    /// <summary>
    /// Only a default AtomLink can be added, and this class has no setters for cookie fields, so
    /// their values can only change outside this class.
    /// </summary>
    public void AddCookie()
    {
        engine.GetContentKeyAlias().Add(new AtomLink());
    }

    public int GetCookieCount()
    {
        return engine.GetContentKeyAlias().Count();
    }

    /// <summary>
    /// Name is read from GetHref and value from GetTitle of the AtomLink at that position. The cast
    /// assumes every element is an AtomLink.
    /// </summary>
    public string GetCookieName(int index)
    {
        return ((AtomLink)engine.GetContentKeyAlias()[index]).GetHref();
    }

    public string GetCookieValue(int index)
    {
        return ((AtomLink)engine.GetContentKeyAlias()[index]).GetTitle();
    }

    /// <summary>
    /// Filters are EntryProperty objects in the collection Ti returns. Its count is read as a
    /// property, not through Count().
    /// </summary>
    public void RemoveFilterAt(int index)
    {
        engine.Ti().RemoveAt(index);
    }

    public void ClearFilters()
    {
        engine.Ti().Clear();
    }

    public void AddFilter()
    {
        engine.Ti().Add(new EntryProperty());
    }

    public void AddFilter(string name, string value)
    {
        engine.Ti().Add(new EntryProperty(name, value));
    }

    /// <summary>
    /// The three strings are passed in the order name, typeName, value. GetFilterOperator later
    /// reads the TypeName slot.
    /// </summary>
    public void AddFilter(string name, string typeName, string value)
    {
        engine.Ti().Add(new EntryProperty(name, typeName, value));
    }

    public int GetFilterCount()
    {
        return engine.Ti().Count;
    }

    /// <summary>
    /// Filter fields map to EntryProperty members: name to Attributes, enabled to IsNull, value to
    /// Name, operator to TypeName, target to Value and label to FullPath. Only the label has no
    /// setter.
    /// </summary>
    public string GetFilterName(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).GetAttributes();
    }

    public void SetFilterName(int index, string value)
    {
        try
        {
            ((EntryProperty)engine.Ti()[index]).SetAttributes(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns IsNull directly, with no inversion. SetFilterEnabled writes through the matching
    /// SetIsNull.
    /// </summary>
    public bool IsFilterEnabled(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).IsNull();
    }

    public void SetFilterEnabled(int index, bool value)
    {
        try
        {
            ((EntryProperty)engine.Ti()[index]).SetIsNull(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetFilterValue(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).GetName();
    }

    public void SetFilterValue(int index, string value)
    {
        try
        {
            ((EntryProperty)engine.Ti()[index]).SetName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetFilterOperator(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).GetTypeName();
    }

    public void SetFilterOperator(int index, string value)
    {
        try
        {
            ((EntryProperty)engine.Ti()[index]).SetTypeName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetFilterTarget(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).GetValue();
    }

    public void SetFilterTarget(int index, string value)
    {
        try
        {
            ((EntryProperty)engine.Ti()[index]).SetValue(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetFilterLabel(int index)
    {
        return ((EntryProperty)engine.Ti()[index]).GetFullPath();
    }

    /// <summary>
    /// Proxy host, user, password and realm each pair a getter and a setter on the engine itself.
    /// GetProxyDomain has no setter in this class.
    /// </summary>
    public string GetProxyHost()
    {
        return engine.Td();
    }

    public void SetProxyHost(string value)
    {
        try
        {
            engine.SendCommand(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetProxyUser()
    {
        return engine.Tg();
    }

    public void SetProxyUser(string value)
    {
        try
        {
            engine.SetRecipientCertPath(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetProxyPassword()
    {
        return engine.Tc();
    }

    public void SetProxyPassword(string value)
    {
        try
        {
            engine.SetTargetFile(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetProxyDomain()
    {
        return engine.TO();
    }

    public string GetProxyRealm()
    {
        return engine.Ty();
    }

    public void SetProxyRealm(string value)
    {
        try
        {
            engine.UseProxyScheme(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The cast types the null as ProxySettings2 to fix which Um overload binds. ResetProxy passes
    /// a new default ProxySettings2 instead.
    /// </summary>
    public void ClearProxy()
    {
        try
        {
            engine.Um((ProxySettings2)null);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void ResetProxy()
    {
        try
        {
            engine.Um(new ProxySettings2());
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// From here to SetProxyBypass, the values live on the object GetSourceNpi returns, fetched
    /// from the engine on each call.
    /// </summary>
    public bool IsProxyEnabled()
    {
        return engine.GetSourceNpi().E();
    }

    public void SetProxyEnabled(bool value)
    {
        try
        {
            engine.GetSourceNpi().w(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetProxyTypeValue()
    {
        return engine.GetSourceNpi().i();
    }

    public string GetProxyTypeName()
    {
        try
        {
            // 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5; any other code raises.
            switch (GetProxyTypeValue())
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
                    throw new CodedException("The Enum value '" + GetProxyTypeValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetProxyTypeValue(int value)
    {
        try
        {
            engine.GetSourceNpi().p(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetProxyTypeName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // The input is upper-cased first, so "socks5" stores 3 through SetProxyTypeValue.
            switch (value.ToUpper())
            {
                case "NONE":
                    SetProxyTypeValue(0);
                    break;
                case "TUNNEL":
                    SetProxyTypeValue(1);
                    break;
                case "SOCKS4":
                    SetProxyTypeValue(2);
                    break;
                case "SOCKS5":
                    SetProxyTypeValue(3);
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
    /// Address, auth and bypass are strings passed as given. Besides the type code, the port is
    /// this object's only numeric field.
    /// </summary>
    public string GetProxyAddress()
    {
        return engine.GetSourceNpi().j();
    }

    public void SetProxyAddress(string value)
    {
        try
        {
            engine.GetSourceNpi().B(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetProxyAuth()
    {
        return engine.GetSourceNpi().Q();
    }

    public void SetProxyAuth(string value)
    {
        try
        {
            engine.GetSourceNpi().F(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The port is an int passed as given. Any range limit is left to the GetSourceNpi object.
    /// </summary>
    public int GetProxyPort()
    {
        return engine.GetSourceNpi().O();
    }

    public void SetProxyPort(int value)
    {
        try
        {
            engine.GetSourceNpi().c(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetProxyBypass()
    {
        return engine.GetSourceNpi().N();
    }

    public void SetProxyBypass(string value)
    {
        try
        {
            engine.GetSourceNpi().E(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The secure flag is read-only here and taken from IsIdle. The mode string has its own getter
    /// and setter.
    /// </summary>
    public bool IsSecureEnabled()
    {
        return engine.IsIdle();
    }

    public string GetSecureMode()
    {
        return engine.GetLocalHost();
    }

    public void SetSecureMode(string value)
    {
        try
        {
            engine.SetLocalHost(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetSslVersionValue()
    {
        return engine.dT();
    }

    public string GetSslVersionName()
    {
        try
        {
            // 0 V2, 1 V3, 2 V4, 3 AUTO; for example, a stored 3 yields AUTO.
            switch (this.GetSslVersionValue())
            {
                case 0:
                    return "V2";
                case 1:
                    return "V3";
                case 2:
                    return "V4";
                case 3:
                    return "AUTO";
                default:
                    throw new CodedException("The Enum value '" + this.GetSslVersionValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetSslVersionValue(int value)
    {
        try
        {
            engine.TN(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetSslVersionName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // "auto" upper-cases to AUTO and stores 3. Matching is otherwise exact, so a name with
            // a trailing space such as "V3 " is rejected.
            switch (value.ToUpper())
            {
                case "V2":
                    SetSslVersionValue(0);
                    break;
                case "V3":
                    SetSslVersionValue(1);
                    break;
                case "V4":
                    SetSslVersionValue(2);
                    break;
                case "AUTO":
                    SetSslVersionValue(3);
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

    public string GetCertificatePath()
    {
        return engine.GetEncryptionAlgorithmName();
    }

    public void SetCertificatePath(string value)
    {
        try
        {
            engine.ReadText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCertificatePassword()
    {
        return engine.Tw();
    }

    public void SetCertificatePassword(string value)
    {
        try
        {
            engine.SetCallName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Certificate entries are CertificateEntry2 objects in GetRequestHeaderList. This class offers
    /// no add or remove, only count, name and data access by index.
    /// </summary>
    public int GetCertificateCount()
    {
        return engine.GetRequestHeaderList().Count();
    }

    public string GetCertificateName(int index)
    {
        return ((CertificateEntry2)engine.GetRequestHeaderList()[index]).GetName();
    }

    /// <summary>
    /// Setting the name or the data is wrapped. The cast assumes every element is a
    /// CertificateEntry2.
    /// </summary>
    public void SetCertificateName(int index, string value)
    {
        try
        {
            ((CertificateEntry2)engine.GetRequestHeaderList()[index]).SetName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCertificateData(int index)
    {
        return ((CertificateEntry2)engine.GetRequestHeaderList()[index]).GetValue();
    }

    public void SetCertificateData(int index, string value)
    {
        try
        {
            ((CertificateEntry2)engine.GetRequestHeaderList()[index]).SetValue(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Reads GetPassword on the engine type, while the setter goes through the HttpRequester2 cast,
    /// which is the call the constructor seeds with an empty string.
    /// </summary>
    public string GetCertificateStore()
    {
        return engine.GetPassword();
    }

    public void SetCertificateStore(string value)
    {
        try
        {
            ((HttpRequester2)engine).SetPassword(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Passes null through the HttpRequester2 cast. The AddServer overloads instead call SetProxy
    /// on the engine type with a ProxySettings.
    /// </summary>
    public void ClearServers()
    {
        try
        {
            ((HttpRequester2)engine).SetProxy(null);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Each AddServer overload builds one ProxySettings and hands it to SetProxy. Nothing is
    /// appended to a collection in this class.
    /// </summary>
    public void AddServer()
    {
        try
        {
            engine.SetProxy(new ProxySettings());
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Host and port are passed as given, with no validation here.
    /// </summary>
    public void AddServer(string host, int port)
    {
        try
        {
            engine.SetProxy(new ProxySettings(host, port));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void AddServer(string host, int port, string user, string password)
    {
        try
        {
            engine.SetProxy(new ProxySettings(host, port, user, password));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// From here to SetRetentionPolicy, every value lives on the object GetProxy returns, fetched
    /// from the engine on each call.
    /// </summary>
    public int GetAuthTypeValue()
    {
        return engine.GetProxy().GetAuthScheme();
    }

    public string GetAuthTypeName()
    {
        try
        {
            // Codes 0 to 5 follow the same order as the Auth constants. Code 6, which names OAUTH
            // at client level, is not mapped here and raises.
            switch (GetAuthTypeValue())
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
                    throw new CodedException("The Enum value '" + GetAuthTypeValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetAuthTypeValue(int value)
    {
        try
        {
            engine.GetProxy().SetAuthScheme(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetAuthTypeName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // Accepts only BASIC through NEGOTIATE, so "oauth" is rejected here even though
            // SetAuthenticationTypeName takes it.
            switch (value.ToUpper())
            {
                case "BASIC":
                    SetAuthTypeValue(0);
                    break;
                case "DIGEST":
                    SetAuthTypeValue(1);
                    break;
                case "PROPRIETARY":
                    SetAuthTypeValue(2);
                    break;
                case "NONE":
                    SetAuthTypeValue(3);
                    break;
                case "NTLM":
                    SetAuthTypeValue(4);
                    break;
                case "NEGOTIATE":
                    SetAuthTypeValue(5);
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
    /// The flag is read with IsPreAuthenticate and written with SetPreAuthenticate on the GetProxy
    /// object.
    /// </summary>
    public bool IsAuthRequired()
    {
        return engine.GetProxy().IsPreAuthenticate();
    }

    public void SetAuthRequired(bool value)
    {
        try
        {
            engine.GetProxy().SetPreAuthenticate(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetAuthRealm()
    {
        return engine.GetProxy().GetPassword();
    }

    public void SetAuthRealm(string value)
    {
        try
        {
            engine.GetProxy().SetPasswordValue(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// An int passed to SetPort of the GetProxy object, with no range check here.
    /// </summary>
    public int GetAuthLevel()
    {
        return engine.GetProxy().GetPort();
    }

    public void SetAuthLevel(int value)
    {
        try
        {
            engine.GetProxy().SetPort(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetAuthToken()
    {
        return engine.GetProxy().GetHost();
    }

    public void SetAuthToken(string value)
    {
        try
        {
            engine.GetProxy().SetHost(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetRetentionValue()
    {
        return engine.GetProxy().GetProxyType();
    }

    public string GetRetentionName()
    {
        try
        {
            // 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. The value is the proxy type code of the
            // GetProxy object.
            switch (this.GetRetentionValue())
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
                    throw new CodedException("The Enum value '" + this.GetRetentionValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetRetentionValue(int value)
    {
        try
        {
            engine.GetProxy().SetProxyType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetRetentionName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // "never" upper-cases to NEVER and stores 2 through SetRetentionValue.
            switch (value.ToUpper())
            {
                case "AUTOMATIC":
                    SetRetentionValue(0);
                    break;
                case "ALWAYS":
                    SetRetentionValue(1);
                    break;
                case "NEVER":
                    SetRetentionValue(2);
                    break;
                case "TUNNEL":
                    SetRetentionValue(3);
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

    public string GetRetentionPolicy()
    {
        return engine.GetProxy().GetUserName();
    }

    public void SetRetentionPolicy(string value)
    {
        try
        {
            engine.GetProxy().SetUserName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Store properties from here to SetStoreLabel each pair an engine getter with an engine
    /// setter. Each setter wraps errors and each getter does not.
    /// </summary>
    public string GetStorePath()
    {
        return engine.TE();
    }

    public void SetStorePath(string value)
    {
        try
        {
            engine.GetRequestText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreName()
    {
        return engine.Tu();
    }

    public void SetStoreName(string value)
    {
        try
        {
            engine.TF(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreUser()
    {
        return engine.TL();
    }

    public void SetStoreUser(string value)
    {
        try
        {
            engine.GetRequestBytes(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreHost()
    {
        return engine.Tp();
    }

    public void SetStoreHost(string value)
    {
        try
        {
            engine.Td(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreFolder()
    {
        return engine.ResetState();
    }

    public void SetStoreFolder(string value)
    {
        try
        {
            engine.SetAuthorizationValue(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreMode()
    {
        return engine.TM();
    }

    public void SetStoreMode(string value)
    {
        try
        {
            engine.ParseStatusCode(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetStoreLabel()
    {
        return engine.di();
    }

    public void SetStoreLabel(string value)
    {
        try
        {
            engine.ParseStatusText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// From here to GetCascadeFolder, the values are read from engine.dd(), called anew on each
    /// access. Only SetCascadeDepth writes to it.
    /// </summary>
    public bool IsDeleteEnabled()
    {
        return engine.dd().x();
    }

    public string GetDeleteKey()
    {
        return engine.dd().s();
    }

    public string GetDeleteTarget()
    {
        return engine.dd().k();
    }

    public string GetDeleteSource()
    {
        return engine.dd().c();
    }

    public string GetDeleteMode()
    {
        return engine.dd().u();
    }

    public int GetDeleteCountValue()
    {
        return engine.dd().M();
    }

    public string GetDeleteCountName()
    {
        try
        {
            // 0 ZERO_ONE, 1 ONE, 2 MANY. GetFetchName uses the same table for its own code.
            switch (GetDeleteCountValue())
            {
                case 0:
                    return "ZERO_ONE";
                case 1:
                    return "ONE";
                case 2:
                    return "MANY";
                default:
                    throw new CodedException("The Enum value '" + GetDeleteCountValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDeleteLimit()
    {
        return engine.dd().N();
    }

    public string GetDeleteTimeout()
    {
        // The cast to SchemaElement binds GetName as declared on that type. GetCascadeTimeout does
        // the same for GetSummary.
        return ((SchemaElement)engine.dd()).GetName();
    }

    public bool IsDeleteSafe()
    {
        return engine.dd().v();
    }

    public int GetCascadeValue()
    {
        return engine.dd().t();
    }

    public string GetCascadeName()
    {
        try
        {
            // 0 NONE, 1 CASCADE, 2 SET_NULL, 3 SET_DEFAULT; for example, 2 gives SET_NULL.
            switch (GetCascadeValue())
            {
                case 0:
                    return "NONE";
                case 1:
                    return "CASCADE";
                case 2:
                    return "SET_NULL";
                case 3:
                    return "SET_DEFAULT";
                default:
                    throw new CodedException("The Enum value '" + GetCascadeValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCascadeTarget()
    {
        return engine.dd().O();
    }

    /// <summary>
    /// Depth has a setter, SetCascadeDepth, but the limit below is read-only.
    /// </summary>
    public int GetCascadeDepth()
    {
        return engine.dd().kS();
    }

    public int GetCascadeLimit()
    {
        return engine.dd().kk();
    }

    /// <summary>
    /// The only write to engine.dd() in this class. The int is forwarded unchanged.
    /// </summary>
    public void SetCascadeDepth(int value)
    {
        try
        {
            engine.dd().Q(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetCascadeKey()
    {
        return engine.dd().kb();
    }

    public string GetCascadeSource()
    {
        return engine.dd().kc();
    }

    public string GetCascadeMode()
    {
        return engine.dd().g();
    }

    public string GetCascadeTimeout()
    {
        return ((SchemaElement)engine.dd()).GetSummary();
    }

    public string GetCascadeRule()
    {
        return engine.dd().r();
    }

    public string GetCascadeLabel()
    {
        return engine.dd().L();
    }

    public string GetCascadeFolder()
    {
        return engine.dd().F();
    }

    public int GetFetchValue()
    {
        return engine.dd().w();
    }

    public string GetFetchName()
    {
        try
        {
            // Uses the same ZERO_ONE/ONE/MANY table as GetDeleteCountName, read from a different
            // member of engine.dd().
            switch (GetFetchValue())
            {
                case 0:
                    return "ZERO_ONE";
                case 1:
                    return "ONE";
                case 2:
                    return "MANY";
                default:
                    throw new CodedException("The Enum value '" + GetFetchValue() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetFetchTarget()
    {
        return engine.dd().j();
    }

    public string GetFetchSource()
    {
        return engine.dd().ku();
    }

    /// <summary>
    /// Counts, limits and offsets from here to SetFetchBufferLimit are plain ints on the engine.
    /// Their setters forward values unchecked.
    /// </summary>
    public int GetFetchCount()
    {
        return engine.df();
    }

    public int GetFetchLimit()
    {
        return engine.dR();
    }

    public void SetFetchLimit(int value)
    {
        try
        {
            engine.Ty(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// These three read from engine.dh(), and the ones after read from engine.dJ(). Each is called
    /// anew on every access.
    /// </summary>
    public string GetFetchKey()
    {
        return engine.dh().s();
    }

    public string GetFetchMode()
    {
        return engine.dh().N();
    }

    public string GetFetchLabel()
    {
        return engine.dh().L();
    }

    public int GetFetchSize()
    {
        return engine.dK();
    }

    public int GetFetchOffset()
    {
        return engine.dV();
    }

    public void SetFetchOffset(int value)
    {
        try
        {
            engine.TL(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's array as it is. No copy is made here, unlike the byte-array setters,
    /// which clone their input.
    /// </summary>
    public string[] GetFetchHeaders()
    {
        return engine.dg();
    }

    public string GetFetchFolder()
    {
        return engine.dJ().u();
    }

    public string GetFetchRaw()
    {
        return engine.dJ().s();
    }

    public bool IsFetchEnabled()
    {
        return engine.dJ().j();
    }

    public string GetFetchPath()
    {
        return engine.dJ().N();
    }

    public bool IsFetchSafe()
    {
        return engine.dJ().O();
    }

    public string GetFetchLabelText()
    {
        return engine.dJ().L();
    }

    public string GetFetchUri()
    {
        return engine.dJ().y();
    }

    /// <summary>
    /// The buffer size is read-only, while the buffer limit beside it can be set.
    /// </summary>
    public int GetFetchBufferSize()
    {
        return engine.dc();
    }

    public int GetFetchBufferLimit()
    {
        return engine.dO();
    }

    public void SetFetchBufferLimit(int value)
    {
        try
        {
            engine.ExecuteAction2(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Search values from here to GetSearchFolder come from engine.dw() and are read-only.
    /// </summary>
    public string GetSearchKey()
    {
        return engine.dw().u();
    }

    public string GetSearchMode()
    {
        return engine.dw().s();
    }

    public bool IsSearchEnabled()
    {
        return engine.dw().j();
    }

    public string GetSearchPath()
    {
        return engine.dw().N();
    }

    public bool IsSearchSafe()
    {
        return engine.dw().O();
    }

    public string GetSearchLabel()
    {
        return engine.dw().L();
    }

    public string GetSearchFolder()
    {
        return engine.dw().y();
    }

    public int GetSearchCount()
    {
        return engine.dn();
    }

    public int GetSearchLimit()
    {
        return engine.dE();
    }

    public void SetSearchLimit(int value)
    {
        try
        {
            engine.TZ(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Search text is the one string in this group with both a getter and a wrapped setter.
    /// </summary>
    public string GetSearchText()
    {
        return engine.dX();
    }

    public void SetSearchText(string value)
    {
        try
        {
            engine.mF(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The engine type offers ms with both a string parameter (used by ExecuteEngine) and a
    /// CertificateHolder parameter, so a bare engine.ms(null) would be ambiguous. The ChannelHost
    /// cast picks the member seen on that type.
    /// </summary>
    public void ClearBody()
    {
        try
        {
            ((ChannelHost)engine).ms(null);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Sets a default CertificateHolder rather than null. The overloads after it build the holder
    /// from text, bytes or store parts.
    /// </summary>
    public void SetEmptyBody()
    {
        try
        {
            engine.ms(new CertificateHolder());
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyText(string value)
    {
        try
        {
            engine.ms(new CertificateHolder(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyBytes(byte[] value)
    {
        // The caller's array is cloned before use, so changing it after the call does not alter
        // what was passed on. A null array skips the clone and is passed as null.
        byte[] array = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.ms(new CertificateHolder(array));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, string store, string password, string subject)
    {
        try
        {
            engine.ms(new CertificateHolder(storeType, store, password, subject));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, string store, string password, string subject, string extra)
    {
        try
        {
            engine.ms(new CertificateHolder(storeType, store, password, subject, extra));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, string store, string password, byte[] encoded)
    {
        // Only the byte arrays are cloned. Strings need no copy because .NET strings are
        // immutable.
        byte[] array = ((encoded != null) ? ((byte[])encoded.Clone()) : null);
        try
        {
            engine.ms(new CertificateHolder(storeType, store, password, array));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, byte[] storeData, string password, string subject)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        try
        {
            engine.ms(new CertificateHolder(storeType, array, password, subject));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, byte[] storeData, string password, string subject, string extra)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        try
        {
            engine.ms(new CertificateHolder(storeType, array, password, subject, extra));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetBodyParts(int storeType, byte[] storeData, string password, byte[] encoded)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        // Both arrays are cloned independently, each only when it is non-null.
        byte[] array2 = ((encoded != null) ? ((byte[])encoded.Clone()) : null);
        try
        {
            engine.ms(new CertificateHolder(storeType, array, password, array2));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The Data group, down to GetDataCertificateVersion, reads and writes the object GetSystemType
    /// returns, fetched from the engine on every call.
    /// </summary>
    public string GetDataNotBefore()
    {
        return engine.GetSystemType().GetNotBefore();
    }

    /// <summary>
    /// Returns what GetEncoded gives without copying it here, whereas SetDataBytes copies its
    /// input.
    /// </summary>
    public byte[] GetDataBytes()
    {
        return engine.GetSystemType().GetEncoded();
    }

    public void SetDataBytes(byte[] value)
    {
        // Cloned before the try, so the copy exists even if SetPrivateKey then throws. A null
        // input is passed as null.
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.GetSystemType().SetPrivateKey(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// No clone is taken here. The bytes are passed through StringUtil2.CopyRange with the given offset and
    /// count.
    /// </summary>
    public void SetDataSegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.GetSystemType().SetPrivateKey(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The string is converted with StringUtil2.GetLatin1Bytes before it is stored through the same setter as
    /// SetDataBytes.
    /// </summary>
    public void SetDataEncoded(string value)
    {
        try
        {
            engine.GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDataNotAfter()
    {
        return engine.GetSystemType().GetNotAfter();
    }

    public string GetDataEnhancedKeyUsage()
    {
        return engine.GetSystemType().GetEnhancedKeyUsage();
    }

    public void SetDataEnhancedKeyUsage(string value)
    {
        try
        {
            engine.GetSystemType().SetEnhancedKeyUsage(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDataMd5Fingerprint()
    {
        return engine.GetSystemType().GetMd5Fingerprint();
    }

    public string GetDataIssuerName()
    {
        return engine.GetSystemType().GetIssuerName();
    }

    public string GetDataMime()
    {
        return engine.GetSystemType().GetEncodedPrimary();
    }

    /// <summary>
    /// The value comes from HasPrivateKey. SetDataBytes, SetDataSegment and SetDataEncoded all
    /// write through SetPrivateKey on the GetSystemType object.
    /// </summary>
    public bool HasDataPrivateKey()
    {
        return engine.GetSystemType().HasPrivateKey();
    }

    public string GetDataSignature()
    {
        return engine.GetSystemType().GetKeyAlgorithmText();
    }

    public string GetDataCharset()
    {
        return engine.GetSystemType().GetPemPrimary();
    }

    public string GetDataKeyAlgorithm()
    {
        return engine.GetSystemType().GetKeyAlgorithmName();
    }

    public void SetDataKeyAlgorithm(string value)
    {
        try
        {
            engine.GetSystemType().SetKeyAlgorithm(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetDataLength()
    {
        return engine.GetSystemType().GetKeySize();
    }

    public string GetDataSerialNumber()
    {
        return engine.GetSystemType().GetSerialNumberHex();
    }

    public string GetDataSignatureAlgorithm()
    {
        return engine.GetSystemType().GetSignatureAlgorithm();
    }

    public byte[] GetDataRaw()
    {
        return engine.GetSystemType().GetStoreBytes();
    }

    /// <summary>
    /// Raw store bytes go through SetStoreBytes as a cloned copy. The Segment and Encoded variants
    /// below feed the same setter.
    /// </summary>
    public void SetDataRaw(byte[] value)
    {
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.GetSystemType().SetStoreBytes(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// No clone is made here. The range is handed to StringUtil2.CopyRange and its result is
    /// stored, so any bounds handling for offset and count happens there.
    /// </summary>
    public void SetDataRawSegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.GetSystemType().SetStoreBytes(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The string is turned into bytes by StringUtil2.GetLatin1Bytes before it reaches
    /// SetStoreBytes.
    /// </summary>
    public void SetDataRawEncoded(string value)
    {
        try
        {
            engine.GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDataTag()
    {
        return engine.GetSystemType().GetPassword();
    }

    public void SetDataTag(string value)
    {
        try
        {
            engine.GetSystemType().SetPassword(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetDataKind()
    {
        return engine.GetSystemType().GetStoreType();
    }

    public string GetDataKindName()
    {
        try
        {
            // Store kind codes run from 0 (USER) to 19 (JWKBLOB). The Payload and Key groups use
            // the same table.
            switch (GetDataKind())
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
                    throw new CodedException("The Enum value '" + GetDataKind() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataKind(int value)
    {
        try
        {
            engine.GetSystemType().SetStoreType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataKindName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // The input is upper-cased first, so "jksfile" stores 4. SSHPUBLIC_KEY_BLOB is 10 and
            // SSHPUBLIC_KEY_FILE is 13, so the file and blob forms of a kind are not always
            // adjacent.
            switch (value.ToUpper())
            {
                case "USER":
                    SetDataKind(0);
                    break;
                case "MACHINE":
                    SetDataKind(1);
                    break;
                case "PFXFILE":
                    SetDataKind(2);
                    break;
                case "PFXBLOB":
                    SetDataKind(3);
                    break;
                case "JKSFILE":
                    SetDataKind(4);
                    break;
                case "JKSBLOB":
                    SetDataKind(5);
                    break;
                case "PEMKEY_FILE":
                    SetDataKind(6);
                    break;
                case "PEMKEY_BLOB":
                    SetDataKind(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    SetDataKind(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    SetDataKind(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    SetDataKind(10);
                    break;
                case "P7BFILE":
                    SetDataKind(11);
                    break;
                case "P7BBLOB":
                    SetDataKind(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    SetDataKind(13);
                    break;
                case "PPKFILE":
                    SetDataKind(14);
                    break;
                case "PPKBLOB":
                    SetDataKind(15);
                    break;
                case "XMLFILE":
                    SetDataKind(16);
                    break;
                case "XMLBLOB":
                    SetDataKind(17);
                    break;
                case "JWKFILE":
                    SetDataKind(18);
                    break;
                case "JWKBLOB":
                    SetDataKind(19);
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

    public string GetDataLabel()
    {
        return engine.GetSystemType().GetSubjectName();
    }

    public void SetDataLabel(string value)
    {
        try
        {
            engine.GetSystemType().SetAlias(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDataDnsNames()
    {
        return engine.GetSystemType().GetDnsNames();
    }

    public string GetDataThumbprintMD5()
    {
        return engine.GetSystemType().GetThumbprintMD5();
    }

    public string GetDataThumbprintSHA1()
    {
        return engine.GetSystemType().GetThumbprintSHA1();
    }

    public string GetDataThumbprintSHA256()
    {
        return engine.GetSystemType().GetThumbprintSHA256();
    }

    public string GetDataKeyUsage()
    {
        return engine.GetSystemType().GetKeyUsageText();
    }

    public void SetDataKeyUsage(string value)
    {
        try
        {
            engine.GetSystemType().SetKeyUsageText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Key usage has a text form and an int bit form, each with its own getter and setter.
    /// </summary>
    public int GetDataKeyUsageFlags()
    {
        return engine.GetSystemType().GetKeyUsageBits();
    }

    public void SetDataKeyUsageFlags(int value)
    {
        try
        {
            engine.GetSystemType().SetKeyUsageBits(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetDataCertificateVersion()
    {
        return engine.GetSystemType().GetCertificateVersion();
    }

    /// <summary>
    /// Mirrors ClearBody and the SetBody* family, but passes the holder to XJ instead of ms.
    /// </summary>
    public void ClearDataBody()
    {
        try
        {
            engine.XJ(null);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEmptyDataBody()
    {
        try
        {
            engine.XJ(new CertificateHolder());
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyText(string value)
    {
        try
        {
            engine.XJ(new CertificateHolder(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyBytes(byte[] value)
    {
        // Uses the same cloning rule as SetBodyBytes: a private copy is passed on, and null stays
        // null.
        byte[] array = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.XJ(new CertificateHolder(array));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, string store, string password, string subject)
    {
        try
        {
            engine.XJ(new CertificateHolder(storeType, store, password, subject));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, string store, string password, string subject, string extra)
    {
        try
        {
            engine.XJ(new CertificateHolder(storeType, store, password, subject, extra));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, string store, string password, byte[] encoded)
    {
        byte[] array = ((encoded != null) ? ((byte[])encoded.Clone()) : null);
        try
        {
            engine.XJ(new CertificateHolder(storeType, store, password, array));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, byte[] storeData, string password, string subject)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        try
        {
            engine.XJ(new CertificateHolder(storeType, array, password, subject));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, byte[] storeData, string password, string subject, string extra)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        try
        {
            engine.XJ(new CertificateHolder(storeType, array, password, subject, extra));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetDataBodyParts(int storeType, byte[] storeData, string password, byte[] encoded)
    {
        byte[] array = ((storeData != null) ? ((byte[])storeData.Clone()) : null);
        byte[] array2 = ((encoded != null) ? ((byte[])encoded.Clone()) : null);
        try
        {
            engine.XJ(new CertificateHolder(storeType, array, password, array2));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The Payload group works on engine.qa(), called anew for every access, with the same setter
    /// patterns as the Data group.
    /// </summary>
    public string GetPayloadNotBefore()
    {
        return engine.qa().GetNotBefore();
    }

    public byte[] GetPayloadBytes()
    {
        return engine.qa().GetEncoded();
    }

    public void SetPayloadBytes(byte[] value)
    {
        // A cloned copy is stored, and null passes through unchanged.
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.qa().SetPrivateKey(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// No clone is made here. The range goes through StringUtil2.CopyRange first.
    /// </summary>
    public void SetPayloadSegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.qa().SetPrivateKey(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Converted with StringUtil2.GetLatin1Bytes, then stored through SetPrivateKey like
    /// SetPayloadBytes.
    /// </summary>
    public void SetPayloadEncoded(string value)
    {
        try
        {
            engine.qa().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetPayloadNotAfter()
    {
        return engine.qa().GetNotAfter();
    }

    public string GetPayloadEnhancedKeyUsage()
    {
        return engine.qa().GetEnhancedKeyUsage();
    }

    public void SetPayloadEnhancedKeyUsage(string value)
    {
        try
        {
            engine.qa().SetEnhancedKeyUsage(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetPayloadMd5Fingerprint()
    {
        return engine.qa().GetMd5Fingerprint();
    }

    public string GetPayloadIssuerName()
    {
        return engine.qa().GetIssuerName();
    }

    public string GetPayloadMime()
    {
        return engine.qa().GetEncodedPrimary();
    }

    public bool HasPayloadPrivateKey()
    {
        return engine.qa().HasPrivateKey();
    }

    public string GetPayloadSignature()
    {
        return engine.qa().GetKeyAlgorithmText();
    }

    public string GetPayloadCharset()
    {
        return engine.qa().GetPemPrimary();
    }

    public string GetPayloadKeyAlgorithm()
    {
        return engine.qa().GetKeyAlgorithmName();
    }

    public void SetPayloadKeyAlgorithm(string value)
    {
        try
        {
            engine.qa().SetKeyAlgorithm(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetPayloadLength()
    {
        return engine.qa().GetKeySize();
    }

    public string GetPayloadSerialNumber()
    {
        return engine.qa().GetKeyParams();
    }

    public string GetPayloadSignatureAlgorithm()
    {
        return engine.qa().GetSignatureAlgorithm();
    }

    public byte[] GetPayloadRaw()
    {
        return engine.qa().GetStoreBytes();
    }

    public void SetPayloadRaw(byte[] value)
    {
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.qa().SetStoreBytes(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPayloadRawSegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.qa().SetStoreBytes(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPayloadRawEncoded(string value)
    {
        try
        {
            engine.qa().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetPayloadTag()
    {
        return engine.qa().GetPassword();
    }

    public void SetPayloadTag(string value)
    {
        try
        {
            engine.qa().SetPassword(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetPayloadKind()
    {
        return engine.qa().GetStoreType();
    }

    public string GetPayloadKindName()
    {
        try
        {
            // Uses the same 0 to 19 store kind table as GetDataKindName; for example, 2 gives
            // PFXFILE.
            switch (GetPayloadKind())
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
                    throw new CodedException("The Enum value '" + GetPayloadKind() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPayloadKind(int value)
    {
        try
        {
            engine.qa().SetStoreType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetPayloadKindName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // "ppkblob" upper-cases to PPKBLOB and stores 15.
            switch (value.ToUpper())
            {
                case "USER":
                    SetPayloadKind(0);
                    break;
                case "MACHINE":
                    SetPayloadKind(1);
                    break;
                case "PFXFILE":
                    SetPayloadKind(2);
                    break;
                case "PFXBLOB":
                    SetPayloadKind(3);
                    break;
                case "JKSFILE":
                    SetPayloadKind(4);
                    break;
                case "JKSBLOB":
                    SetPayloadKind(5);
                    break;
                case "PEMKEY_FILE":
                    SetPayloadKind(6);
                    break;
                case "PEMKEY_BLOB":
                    SetPayloadKind(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    SetPayloadKind(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    SetPayloadKind(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    SetPayloadKind(10);
                    break;
                case "P7BFILE":
                    SetPayloadKind(11);
                    break;
                case "P7BBLOB":
                    SetPayloadKind(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    SetPayloadKind(13);
                    break;
                case "PPKFILE":
                    SetPayloadKind(14);
                    break;
                case "PPKBLOB":
                    SetPayloadKind(15);
                    break;
                case "XMLFILE":
                    SetPayloadKind(16);
                    break;
                case "XMLBLOB":
                    SetPayloadKind(17);
                    break;
                case "JWKFILE":
                    SetPayloadKind(18);
                    break;
                case "JWKBLOB":
                    SetPayloadKind(19);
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

    public string GetPayloadLabel()
    {
        return engine.qa().GetSubjectName();
    }

    public void SetPayloadLabel(string value)
    {
        try
        {
            engine.qa().SetAlias(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetPayloadDnsNames()
    {
        return engine.qa().GetDnsNames();
    }

    public string GetPayloadThumbprintMD5()
    {
        return engine.qa().GetSerialNumber();
    }

    public string GetPayloadThumbprintSHA1()
    {
        return engine.qa().GetPublicKeyText();
    }

    public string GetPayloadThumbprintSHA256()
    {
        return engine.qa().GetSignatureHashText();
    }

    public string GetPayloadKeyUsage()
    {
        return engine.qa().GetKeyUsageText();
    }

    public void SetPayloadKeyUsage(string value)
    {
        try
        {
            engine.qa().SetKeyUsageText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetPayloadKeyUsageFlags()
    {
        return engine.qa().GetKeyUsageBits();
    }

    public void SetPayloadKeyUsageFlags(int value)
    {
        try
        {
            engine.qa().SetKeyUsageBits(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetPayloadCertificateVersion()
    {
        return engine.qa().GetThumbprintHex();
    }

    /// <summary>
    /// The Key group works on GetDestinationAddress, fetched anew for every call, and uses the same
    /// members as the Data group.
    /// </summary>
    public string GetKeyNotBefore()
    {
        return engine.GetDestinationAddress().GetNotBefore();
    }

    public byte[] GetKeyBytes()
    {
        return engine.GetDestinationAddress().GetEncoded();
    }

    public void SetKeyBytes(byte[] value)
    {
        // Cloned before the try, and null passes through unchanged.
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.GetDestinationAddress().SetPrivateKey(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// No clone is made here. CopyRange receives the offset and count.
    /// </summary>
    public void SetKeySegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetKeyEncoded(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetKeyNotAfter()
    {
        return engine.GetDestinationAddress().GetNotAfter();
    }

    public string GetKeyEnhancedKeyUsage()
    {
        return engine.GetDestinationAddress().GetEnhancedKeyUsage();
    }

    public void SetKeyEnhancedKeyUsage(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetEnhancedKeyUsage(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetKeyMd5Fingerprint()
    {
        return engine.GetDestinationAddress().GetMd5Fingerprint();
    }

    public string GetKeyIssuerName()
    {
        return engine.GetDestinationAddress().GetIssuerName();
    }

    public string GetKeyMime()
    {
        return engine.GetDestinationAddress().GetEncodedPrimary();
    }

    public bool HasKeyPrivateKey()
    {
        return engine.GetDestinationAddress().HasPrivateKey();
    }

    public string GetKeySignature()
    {
        return engine.GetDestinationAddress().GetKeyAlgorithmText();
    }

    public string GetKeyCharset()
    {
        return engine.GetDestinationAddress().GetPemPrimary();
    }

    public string GetKeyKeyAlgorithm()
    {
        return engine.GetDestinationAddress().GetKeyAlgorithmName();
    }

    public void SetKeyKeyAlgorithm(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetKeyAlgorithm(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetKeyLength()
    {
        return engine.GetDestinationAddress().GetKeySize();
    }

    public string GetKeySerialNumber()
    {
        return engine.GetDestinationAddress().GetSerialNumberHex();
    }

    public string GetKeySignatureAlgorithm()
    {
        return engine.GetDestinationAddress().GetSignatureAlgorithm();
    }

    public byte[] GetKeyRaw()
    {
        return engine.GetDestinationAddress().GetStoreBytes();
    }

    public void SetKeyRaw(byte[] value)
    {
        // A cloned copy reaches SetStoreBytes, so later edits to the caller's array are not seen.
        byte[] arTransferredData = ((value != null) ? ((byte[])value.Clone()) : null);
        try
        {
            engine.GetDestinationAddress().SetStoreBytes(arTransferredData);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetKeyRawSegment(byte[] buffer, int offset, int count)
    {
        try
        {
            engine.GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(buffer, offset, count));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetKeyRawEncoded(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetKeyTag()
    {
        return engine.GetDestinationAddress().GetPassword();
    }

    public void SetKeyTag(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetPassword(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetKeyKind()
    {
        return engine.GetDestinationAddress().GetStoreType();
    }

    public string GetKeyKindName()
    {
        try
        {
            // Uses the same 0 to 19 table; for example, 16 gives XMLFILE.
            switch (this.GetKeyKind())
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
                    throw new CodedException("The Enum value '" + this.GetKeyKind() + "' is invalid.");
            }
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetKeyKind(int value)
    {
        try
        {
            engine.GetDestinationAddress().SetStoreType(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetKeyKindName(string value)
    {
        try
        {
            if (value == null)
                throw new CodedException("The Enum string value can't be null.");
            // "jwkblob" stores 19, the highest code in the table.
            switch (value.ToUpper())
            {
                case "USER":
                    SetKeyKind(0);
                    break;
                case "MACHINE":
                    SetKeyKind(1);
                    break;
                case "PFXFILE":
                    SetKeyKind(2);
                    break;
                case "PFXBLOB":
                    SetKeyKind(3);
                    break;
                case "JKSFILE":
                    SetKeyKind(4);
                    break;
                case "JKSBLOB":
                    SetKeyKind(5);
                    break;
                case "PEMKEY_FILE":
                    SetKeyKind(6);
                    break;
                case "PEMKEY_BLOB":
                    SetKeyKind(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    SetKeyKind(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    SetKeyKind(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyKind(10);
                    break;
                case "P7BFILE":
                    SetKeyKind(11);
                    break;
                case "P7BBLOB":
                    SetKeyKind(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    SetKeyKind(13);
                    break;
                case "PPKFILE":
                    SetKeyKind(14);
                    break;
                case "PPKBLOB":
                    SetKeyKind(15);
                    break;
                case "XMLFILE":
                    SetKeyKind(16);
                    break;
                case "XMLBLOB":
                    SetKeyKind(17);
                    break;
                case "JWKFILE":
                    SetKeyKind(18);
                    break;
                case "JWKBLOB":
                    SetKeyKind(19);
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

    public string GetKeyLabel()
    {
        return engine.GetDestinationAddress().GetSubjectName();
    }

    public void SetKeyLabel(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetAlias(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetKeyDnsNames()
    {
        return engine.GetDestinationAddress().GetDnsNames();
    }

    public string GetKeyThumbprintMD5()
    {
        return engine.GetDestinationAddress().GetThumbprintMD5();
    }

    public string GetKeyThumbprintSHA1()
    {
        return engine.GetDestinationAddress().GetThumbprintSHA1();
    }

    public string GetKeyThumbprintSHA256()
    {
        return engine.GetDestinationAddress().GetThumbprintSHA256();
    }

    public string GetKeyKeyUsage()
    {
        return engine.GetDestinationAddress().GetKeyUsageText();
    }

    public void SetKeyKeyUsage(string value)
    {
        try
        {
            engine.GetDestinationAddress().SetKeyUsageText(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public int GetKeyKeyUsageFlags()
    {
        return engine.GetDestinationAddress().GetKeyUsageBits();
    }

    public void SetKeyKeyUsageFlags(int value)
    {
        try
        {
            engine.GetDestinationAddress().SetKeyUsageBits(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public string GetKeyCertificateVersion()
    {
        return engine.GetDestinationAddress().GetCertificateVersion();
    }

    /// <summary>
    /// Read through the BaseCodec cast, which binds IsFinished as declared on that type. The value
    /// written by SetEngineMode, and seeded to 60 by the constructor, goes through OnLock.
    /// </summary>
    public int GetEngineMode()
    {
        return ((BaseCodec)engine).IsFinished();
    }

    public void SetEngineMode(int value)
    {
        try
        {
            engine.OnLock(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's byte array without copying it.
    /// </summary>
    public byte[] GetEngineBytes()
    {
        return engine.GetResponseBody();
    }

    /// <summary>
    /// Reads GetUserName on the engine type. SetEngineText writes through the HttpRequester2 cast,
    /// which is the call the constructor seeds with an empty string.
    /// </summary>
    public string GetEngineText()
    {
        return engine.GetUserName();
    }

    public void SetEngineText(string value)
    {
        try
        {
            ((HttpRequester2)engine).SetUserName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// The AuthenticatorSettings cast binds L as declared on that type. The string result is
    /// returned, and a CodedException is wrapped.
    /// </summary>
    public string ReadEngineText(string value)
    {
        try
        {
            return ((AuthenticatorSettings)engine).L(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Action methods from here to SetEngineOption each make one engine call and convert
    /// CodedException to AdapterException. None of them checks call order, so any sequence the
    /// engine needs is enforced there, not here.
    /// </summary>
    public void Flush()
    {
        try
        {
            engine.dz();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SendEngineData(string first, string second, string third)
    {
        try
        {
            engine.O(first, second, third);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void Connect()
    {
        try
        {
            engine.fi();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the result of the string form of ms. The CertificateHolder forms of ms are used by
    /// the SetBody* methods.
    /// </summary>
    public string ExecuteEngine(string value)
    {
        try
        {
            return engine.ms(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void Disconnect()
    {
        try
        {
            engine.fT();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Returns the bool from SetPassword on the engine type. This is not the call made through the
    /// HttpRequester2 cast in SetCertificateStore.
    /// </summary>
    public bool IsEngineReady(string value)
    {
        try
        {
            return engine.SetPassword(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void Reset()
    {
        try
        {
            engine.fd();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void Stop()
    {
        try
        {
            engine.Reinitialize();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Both strings are passed unchanged, in the order name then value.
    /// </summary>
    public void SetEngineValue(string name, string value)
    {
        try
        {
            engine.CombinePath(name, value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEngineLabel(string value)
    {
        try
        {
            engine.mL(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEngineKey(string value)
    {
        try
        {
            engine.mi(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Calls SetUserName on the engine type without the HttpRequester2 cast that SetEngineText
    /// uses, so the two calls can bind to different members.
    /// </summary>
    public void SetEngineFolder(string value)
    {
        try
        {
            engine.SetUserName(value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void Close()
    {
        try
        {
            engine.ff();
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    public void SetEngineOption(string name, string value)
    {
        try
        {
            engine.E(name, value);
        }
        catch (CodedException ex)
        {
            throw new AdapterException(ex);
        }
    }

    /// <summary>
    /// Each forwarder below is virtual, so a derived class can override it to handle the event
    /// itself. The base versions pass every argument unchanged to the listener and do nothing when
    /// it is null.
    /// </summary>
    public virtual void RaiseHeaderEvent(int code, string text)
    {
        if (listener != null)
            listener.qo(code, text);
    }

    public virtual void RaiseStatusEvent(int code, string text)
    {
        if (listener != null)
            listener.qK(code, text);
    }

    /// <summary>
    /// The percent value is forwarded as given, with no check against a 0 to 100 range here.
    /// </summary>
    public virtual void RaiseProgressEvent(int percent)
    {
        if (listener != null)
            listener.ml(percent);
    }

    public virtual void OnDebugMessage(string message)
    {
        if (listener != null)
            listener.mX(message);
    }

    public virtual void RaiseDataEvent(string first, string second, string third, string fourth)
    {
        if (listener != null)
            listener.RG(first, second, third, fourth);
    }

    /// <summary>
    /// Error events go to the listener like the others. With no listener, an error reported this
    /// way has no effect.
    /// </summary>
    public virtual void RaiseErrorEvent(int code, string description)
    {
        if (listener != null)
            listener.qh(code, description);
    }

    public virtual void RaiseWarningEvent(string name, string value)
    {
        if (listener != null)
            listener.qY(name, value);
    }

    public virtual void RaiseStateEvent(int state, string name, string value)
    {
        if (listener != null)
            listener.nb(state, name, value);
    }

    public virtual void RaiseFlagEvent(string name, string value, bool flag)
    {
        if (listener != null)
            listener.nS(name, value, flag);
    }

    public virtual void RaiseRecordEvent(string first, string second, string third, string fourth, string fifth, bool flag)
    {
        if (listener != null)
            listener.b(first, second, third, fourth, fifth, flag);
    }

    /// <summary>
    /// Arrays are reference types, so data and flags reach the listener as the same objects. Values
    /// the listener writes into flags are therefore visible to whoever called this method.
    /// </summary>
    public virtual void OnCertificateReceived(byte[] data, string first, string second, string third, bool[] flags)
    {
        if (listener != null)
            listener.W(data, first, second, third, flags);
    }

    public virtual void RaiseTextEvent(string text)
    {
        if (listener != null)
            listener.mJ(text);
    }

    public virtual void RaiseCountEvent(int count)
    {
        if (listener != null)
            listener.mG(count);
    }

    public virtual void RaiseIndexedEvent(string name, int index, string value)
    {
        if (listener != null)
            listener.nW(name, index, value);
    }

    /// <summary>
    /// The position is a long while the length is an int. Both are passed straight through together
    /// with the data array.
    /// </summary>
    public virtual void RaiseLargeEvent(int code, long position, int length, byte[] data)
    {
        if (listener != null)
            listener.Re(code, position, length, data);
    }
}
