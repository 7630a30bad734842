/*
 * Sends HTTP requests through the base requester and parses each response body as XML or JSON,
 * chosen by the response content type. The useXml flag, set by the last parse, decides which
 * parser the query methods read from. In JSON mode several of them return "" or an empty list. A
 * non-empty fault path turns a matching node in the parsed response into a thrown CodedException.
 * Events and text output reach the events object only when it is a MailEventHandler.
 */
using System;
namespace App.Messaging {
internal sealed class MessageProcessor : HttpRequester2, IHtmlEventSink, IResponseHandler
{
    /// <summary>
    /// ProcessingNone doubles as the code of the CodedException thrown when the fault path matches.
    /// </summary>
    protected internal const int ProcessingNone = 0;
    protected internal const int ProcessingOne = 1;
    protected internal const int ProcessingTwo = 2;
    protected internal const int ProcessingThree = 3;

    protected internal XmlMarkupParser xmlCache;
    private JsonParser jsonParser;
    /// <summary>
    /// True selects xmlCache and false selects jsonParser for the query methods; within this class
    /// only GetIgnoreExtraChars and ParseJson change it.
    /// </summary>
    protected internal bool useXml = true;
    private MailEventHandler handler;
    /// <summary>
    /// Checked after each parse; an empty path disables the check, and Reinitialize clears it.
    /// </summary>
    private String faultPath;
    /// <summary>
    /// Range 0 to 3, enforced by SetProcessingOptions. It is passed to the JSON parser as is and
    /// reduced to two modes for XML.
    /// </summary>
    private int stringProcessingOptions;

    public MessageProcessor(Object events, Object settings) : base(events, settings)
    {
        // Any other events object leaves handler null, and every forwarding method below then does
        // nothing.
        if (events is MailEventHandler)
        {
            this.handler = (MailEventHandler) events;
        }
        // Both parsers must exist before Reinitialize runs, since it calls into them. A
        // CodedException from Reinitialize is swallowed so it does not abort construction.
        this.xmlCache = new XmlMarkupParser(this, this.syncLock);
        this.jsonParser = new JsonParser(this, this.syncLock);
        try
        {
            this.Reinitialize();
        }
        catch (CodedException)
        {
        }
    }

    /// <summary>
    /// Disposes both parsers before the base requester.
    /// </summary>
    public override void Dispose(bool disposing)
    {
        if (this.xmlCache != null)
        {
            this.xmlCache.Dispose();
        }
        if (this.jsonParser != null)
        {
            this.jsonParser.Dispose();
        }
        base.Dispose(disposing);
    }

    protected internal override String GetContentText(ConfigRequest request)
    {
        if (request.NameIs("From"))
        {
            if (request.IsGetter())
            {
                // A null From reads as "".
                return this.GetFrom() ?? "";
            }
            this.SetFrom(request.GetStringValue());
        }
        else if (request.NameIs("CacheContent"))
        {
            if (request.IsGetter())
            {
                // bool.ToString gives "True" or "False".
                return this.xmlCache.IsCacheContent().ToString() ?? "";
            }
            this.xmlCache.SetCacheContent(request.GetBoolValue());
        }
        else if (request.NameIs("ParseJSON"))
        {
            // ParseJSON is an action rather than a property: setting it reparses the current
            // response body as JSON, and reading it returns "".
            if (!request.IsGetter())
            {
                this.ParseJson();
            }
        }
        else if (request.NameIs("AttachedFile"))
        {
            if (request.IsGetter())
            {
                return this.GetHashAlgorithm();
            }
            this.SetSourceFilePath(request.GetPathValue());
        }
        else if (request.NameIs("StringProcessingOptions"))
        {
            if (request.IsGetter())
            {
                // Reports the options as a decimal string, for example "2".
                return ("" + this.IsWrapped());
            }
            this.SetProcessingOptions(request.GetIntValue());
        }
        else
        {
            return base.GetContentText(request);
        }
        return "";
    }

    /// <summary>
    /// Restores defaults: no fault path, options 0, empty post data, a text/xml request content
    /// type, and a flushed XML document.
    /// </summary>
    public override void Reinitialize()
    {
        this.SetTransferLimit(-1);
        this.faultPath = "";
        this.stringProcessingOptions = 0;
        this.SetPostData(EmptyBytes);
        this.Perform(4);
        this.SetContentType("text/xml");
        this.xmlCache.FlushDocument();
        this.jsonParser.GetLevel();
    }

    /// <summary>
    /// Get, Post and Put differ only in the method code handed to Perform: 1, 2 and 5.
    /// </summary>
    public override void Get(String url)
    {
        this.SendAndParse(url, 1);
    }

    public override void Post(String url)
    {
        this.SendAndParse(url, 2);
    }

    public override void Put(String url)
    {
        this.SendAndParse(url, 5);
    }

    private void SendAndParse(String url, int method)
    {
        // A failed request is held rather than thrown, so whatever response body arrived is still
        // parsed and reported.
        CodedException requestError = null;
        this.SetUrl(url);
        try
        {
            this.Perform(method);
        }
        catch (CodedException error)
        {
            requestError = error;
        }
        try
        {
            // Content type is matched by substring, "xml" before "json", so "application/xml" and
            // "text/xml; charset=utf-8" both go to the XML parser. Anything else is decoded with
            // the response charset and passed to EmitText.
            if (this.GetResponseContentType().IndexOf("xml") >= 0)
            {
                this.GetIgnoreExtraChars();
            }
            else if (this.GetResponseContentType().IndexOf("json") >= 0)
            {
                this.ParseJson();
            }
            else
            {
                this.EmitText(StringUtil2.GetString(this.GetResponseBody(), this.GetResponseCharset()));
            }
        }
        catch (CodedException parseError)
        {
            // When both steps fail, the request error wins and the parse error is dropped.
            if (requestError == null)
            {
                throw parseError;
            }
        }
        if (requestError != null)
        {
            throw requestError;
        }
    }

    protected internal void GetIgnoreExtraChars()
    {
        this.useXml = true;
        this.xmlCache.FlushDocument();
        // Options 0 and 1 select mode 0; options 2 and 3 select mode 1.
        this.xmlCache.SetStringProcessingMode(this.stringProcessingOptions <= 1 ? 0 : 1);
        // The body is turned into text by ToLatin1String, one character per byte, without using
        // the response charset.
        this.xmlCache.WriteText(StringUtil2.ToLatin1String(this.GetResponseBody()));
        // When the fault path exists, ValidateXPath is called with it and the current node name
        // becomes the exception message. The document stays loaded in xmlCache.
        if (this.faultPath.Length > 0 && this.xmlCache.HasXPathMatch(this.faultPath))
        {
            this.xmlCache.ValidateXPath(this.faultPath);
            throw new CodedException(ProcessingNone, this.xmlCache.GetCurrentNodeName());
        }
    }

    private void ParseJson()
    {
        this.useXml = false;
        this.jsonParser.GetLevel();
        this.jsonParser.SetParseFlags(this.stringProcessingOptions);
        this.jsonParser.AppendText(StringUtil2.ToLatin1String(this.GetResponseBody()));
        if (this.faultPath.Length > 0 && this.jsonParser.ContainsPath(this.faultPath))
        {
            this.jsonParser.ValidateXPath(this.faultPath);
            // For JSON the message is the current value text rather than a node name.
            throw new CodedException(ProcessingNone, this.jsonParser.GetCurrentValueText());
        }
    }

    public String SendCommand(String name)
    {
        if (!this.useXml)
        {
            return "";
        }
        return this.xmlCache.GetAttributeText(name);
    }

    public bool HasField(String path)
    {
        if (!this.useXml)
        {
            return this.jsonParser.ContainsPath(path);
        }
        return this.xmlCache.HasXPathNode(path);
    }

    /// <summary>
    /// IsComplete and SetIgnoreExtraChars always use xmlCache, whatever useXml says.
    /// </summary>
    public bool IsComplete()
    {
        return this.xmlCache.IsElementStackEnabled();
    }

    public void SetIgnoreExtraChars(bool value)
    {
        this.xmlCache.SetElementStackEnabled(value);
    }

    /// <summary>
    /// Reports the build-dom setting of the parser selected by useXml.
    /// </summary>
    public bool ResetState()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetBuildDom();
        }
        return this.xmlCache.IsBuildDom();
    }

    /// <summary>
    /// Sets build-dom on both parsers so the choice holds whichever format the next response has.
    /// </summary>
    public void SetTrimming(bool value)
    {
        this.xmlCache.SetBuildDom(value);
        this.jsonParser.SetBuildDom(value);
    }

    public int IsWrapped()
    {
        return this.stringProcessingOptions;
    }

    public void SetProcessingOptions(int value)
    {
        // Rejects values outside 0..3 with code 202 and keeps the old value; a new value takes
        // effect at the next parse.
        if (value < 0 || value > 3)
        {
            throw new CodedException(202, "StringProcessingOptions may be set to 0, 1, 2, or 3.");
        }
        this.stringProcessingOptions = value;
    }

    /// <summary>
    /// XML-only queries such as this one return an empty list or "" when the last response was
    /// JSON.
    /// </summary>
    public ObjectList GetTimeout2()
    {
        if (!this.useXml)
        {
            return new ObjectList();
        }
        return this.xmlCache.GetNamespaces();
    }

    /// <summary>
    /// In JSON mode each selected node is copied into a fresh XmlNode2 carrying only its name and
    /// value text, so callers get the same element type in both modes. A new list is built on every
    /// call.
    /// </summary>
    public ObjectList GetEntries()
    {
        if (this.useXml)
        {
            return this.xmlCache.GetElementChildren();
        }
        ObjectList selected = this.jsonParser.GetSelectedNodes();
        ObjectList result = new ObjectList();
        for (int index = 0; index < selected.Size(); index++)
        {
            JsonPathNode node = (JsonPathNode) selected.GetAt(index);
            XmlNode2 element = new XmlNode2(null, "", node.GetName(), "", "", new ObjectList(), new ObjectList(), 0, 0);
            element.SetText(node.GetValueText());
            result.Add(element);
        }
        return result;
    }

    public String GetAuthenticateAfterHeader()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetSelectedNodeText();
        }
        return this.xmlCache.GetNodePrefix();
    }

    public String GetResponse()
    {
        if (!this.useXml)
        {
            return "";
        }
        return this.xmlCache.GetNodeNamespaceUri();
    }

    public String GetEncryptionAlgorithmName()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetSelectedChildText();
        }
        return this.xmlCache.GetParentPrefix();
    }

    public String IsOaepEnabled()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetXPathValue();
        }
        return this.xmlCache.GetLastValue();
    }

    /// <summary>
    /// Passes path to ValidateXPath of the parser that handled the last response.
    /// </summary>
    public void SetMessage(String path)
    {
        if (this.useXml)
        {
            this.xmlCache.ValidateXPath(path);
        }
        else
        {
            this.jsonParser.ValidateXPath(path);
        }
    }

    public String GetPagerId()
    {
        if (!this.useXml)
        {
            return "";
        }
        return this.xmlCache.GetNodeId();
    }

    public String GetDecryptedKeyName()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetSelectedRawText();
        }
        return this.xmlCache.GetOpenTagText();
    }

    public String GetDestinationStream()
    {
        if (!this.useXml)
        {
            return this.jsonParser.GetCurrentValueText();
        }
        return this.xmlCache.GetCurrentNodeName();
    }

    public ObjectList IsFinished()
    {
        if (!this.useXml)
        {
            return new ObjectList();
        }
        return this.xmlCache.GetAttributeList();
    }

    public String IsIntermediateNotification()
    {
        return this.faultPath;
    }

    /// <summary>
    /// Sets the fault path checked by GetIgnoreExtraChars and ParseJson.
    /// </summary>
    public void SetAttachmentPath(String value)
    {
        this.faultPath = value;
    }

    public override void OnBound(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnBound(code, text);
        }
    }

    public override void OnProgressStep(int percent)
    {
        if (this.handler != null)
        {
            this.handler.OnProgressStep(percent);
        }
    }

    public override void NotifyTransferData(int direction, long bytesTransferred, int percentDone, byte[] data)
    {
        if (this.handler != null)
        {
            this.handler.NotifyTransferData(direction, bytesTransferred, percentDone, data);
        }
    }

    public override void OnFinished(int direction)
    {
        if (this.handler != null)
        {
            this.handler.OnFinished(direction);
        }
    }

    /// <summary>
    /// The handler receives source, status and message; extra is dropped.
    /// </summary>
    public override void OnDeliverSm(String source, int status, String message, String extra)
    {
        if (this.handler != null)
        {
            this.handler.OnDeliverSm(source, status, message);
        }
    }

    public override void NotifyRedirect(String location, bool[] accept)
    {
        if (this.handler != null)
        {
            this.handler.NotifyRedirect(location, accept);
        }
    }

    public override void OnDisconnected(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnDisconnected(code, text);
        }
    }

    public override void NotifyHeader(String field, String value)
    {
        // Header and cookie events are held back while the base has a pending error.
        if (this.handler != null && this.pendingError == null)
        {
            this.handler.NotifyHeader(field, value);
        }
    }

    public override void NotifyCookie(String name, String value, String expires, String domain, String path, bool secure)
    {
        if (this.handler != null && this.pendingError == null)
        {
            this.handler.NotifyCookie(name, value, expires, domain, path, secure);
        }
    }

    public override void OnStatus(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnStatus(code, text);
        }
    }

    public override void NotifyResponseStatus(String version, int statusCode, String description)
    {
        if (this.handler != null)
        {
            this.handler.NotifyResponseStatus(version, statusCode, description);
        }
    }

    public override void NotifyDebug(int level, String message, String type)
    {
        if (this.handler != null)
        {
            this.handler.NotifyDebug(level, message, type);
        }
    }

    public void EmitText(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitText(text);
        }
    }

    public void EmitNote(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitNote(text);
        }
    }

    public void EmitMessage(String first, String second, String third, bool flag)
    {
        if (this.handler != null)
        {
            this.handler.EmitMessage(first, second, third, flag);
        }
    }

    /// <summary>
    /// Shorthand for EmitMessage with text in the second position, empty strings elsewhere and flag
    /// false; EmitAddressSimple does the same for EmitAddress.
    /// </summary>
    public void EmitSimple(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitMessage("", text, "", false);
        }
    }

    public void EmitLine(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitLine(text);
        }
    }

    public void EmitRecords(String name, String[] values)
    {
        if (this.handler != null)
        {
            this.handler.EmitRecords(name, values);
        }
    }

    public void EmitWarning(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitWarning(text);
        }
    }

    public void EmitFailure(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitFailure(text);
        }
    }

    public void EmitInfo(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitInfo(text);
        }
    }

    public void EmitPair(String name, String value)
    {
        if (this.handler != null)
        {
            this.handler.EmitPair(name, value);
        }
    }

    public void EmitAddress(String first, String second, String third, bool flag)
    {
        if (this.handler != null)
        {
            this.handler.EmitAddress(first, second, third, flag);
        }
    }

    public void EmitAddressSimple(String text)
    {
        if (this.handler != null)
        {
            this.handler.EmitAddress("", text, "", false);
        }
    }

    public void EmitField(String name, String value)
    {
        if (this.handler != null)
        {
            this.handler.EmitField(name, value);
        }
    }
}
}
