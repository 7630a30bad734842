/*
 * Builds SOAP request envelopes, posts them through the HTTP base class and reads the reply into a
 * parameter list or fault fields. Callers set the method name and URI, optional header XML,
 * namespace declarations and parameters, then run an operation. BuildEnvelope writes the envelope
 * into the post data. ParseResponseParameters loads the response into XmlMarkupParser, whose
 * document and current position also back the node and fault getters. soapVersion 1 selects SOAP
 * 1.2 namespaces and content type; any other value selects SOAP 1.1. Operations are serialized by
 * a busy flag guarded by base.a, and their errors go to SetPendingError instead of being thrown.
 */
using System;
using System.Net.Sockets;

namespace App.Messaging
{
    internal sealed class SoapClient : HttpRequester2
    {
        public const int BusyErrorCode = 168;
        public const int ParseErrorCode = 169;
        public const int TransportErrorCode = 170;
        public const int NoMethodNameErrorCode = 171;
        public const int NoMethodUriErrorCode = 172;
        public const int SoapFaultCode = 173;
        public const int ParameterNotFoundErrorCode = 174;

        private const int ActionInterrupt = 0;
        private const int ActionSend = 1;
        private const int ActionReset = 2;
        private const int ActionBuild = 3;
        private const int ActionSendPayload = 4;
        private const int ActionParse = 5;

        private const int StateIdle = 0;
        private const int StateBusy = 1;

        /// <summary>
        /// Largest slice of a parameter's bytes copied into the envelope at once; a 150000-byte
        /// value goes in as 65536, 65536 and 18928 bytes.
        /// </summary>
        private const int ChunkSize = 65536;

        /// <summary>
        /// Used as the envelope prefix unless a declared namespace already maps to the envelope
        /// namespace.
        /// </summary>
        private const string DefaultEnvelopePrefix = "SOAP-ENV";

        private const string Soap11EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Soap12EnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";

        private const string Soap11EncodingNamespace = "http://schemas.xmlsoap.org/soap/encoding/";
        private const string Soap12EncodingNone = "http://www.w3.org/2003/05/soap-envelope/encoding/none";

        private int currentOperation = SoapClient.StateIdle;

        /// <summary>
        /// ValueEscaped escapes parameter text when building and node text when reading. ValueRaw
        /// copies parameter bytes unchanged but escapes attribute strings. ValueXml copies bytes
        /// unchanged and makes GetValueForMode return the node wrapped in tags.
        /// </summary>
        public const int ValueEscaped = 0;
        public const int ValueRaw = 1;
        public const int ValueXml = 2;

        /// <summary>
        /// 1 means SOAP 1.2; 0 or any other value means SOAP 1.1.
        /// </summary>
        private int soapVersion = 0;
        private XmlMarkupParser parser = null;

        private ISoapListener listener = null;

        private int valueMode = SoapClient.ValueRaw;

        /// <summary>
        /// Written as an encoding-style attribute on the Envelope when non-empty.
        /// </summary>
        private string encodingStyle = SoapClient.Soap11EncodingNamespace;
        private string headerXml = "";

        private string methodName = "";
        private string methodUri = "";
        private string soapAction = "";

        /// <summary>
        /// Holds SoapParameter objects: filled by callers before a send, then replaced by the
        /// parsed response.
        /// </summary>
        private ObjectList parameters = new ObjectList();

        /// <summary>
        /// The first is the prefix of the method element and its namespace; the second is the local
        /// name of the encoding-style attribute.
        /// </summary>
        private string methodNamespacePrefix = "m";
        private string encodingStyleNamespacePrefix = "encodingStyle";
        private string methodAttributes = "";

        /// <summary>
        /// When false, a successful send leaves the response unparsed until the parse operation
        /// runs.
        /// </summary>
        protected internal bool parseResponse = true;

        public SoapClient(object owner, object context) : base(owner, context)
        {
            if (owner is ISoapListener)
            {
                this.listener = (ISoapListener)owner;
            }

            this.SetTransferLimit(0);

            this.parser = new XmlMarkupParser(null, context);

            // Setup errors here are ignored so construction still succeeds.
            try
            {
                this.parser.SetElementStackEnabled(true);
                this.parser.SetBuildDom(true);
                this.SetParameterCount(0);
            }
            catch (CodedException)
            {
            }

            this.SetAuthenticateAfterHeader(false);
        }

        public override void Dispose(bool disposing)
        {
            // The parser is created here and disposed together with this client.
            if (this.parser != null)
            {
                this.parser.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Decodes the current post data as UTF-8, normally the envelope from BuildEnvelope;
        /// exposed as the RequestPacket setting.
        /// </summary>
        public string IsOaepEnabled()
        {
            return StringUtil2.DecodeUtf8(this.GetPostData());
        }

        protected internal override string GetContentText(ConfigRequest request)
        {
            // These four setting names are read and written on the parser itself.
            if (request.IsNamed("IgnoreBadAttributePrefixes") || request.IsNamed("IgnoreBadElementPrefixes") || request.IsNamed("CacheContent") || request.IsNamed("PreserveWhitespace"))
            {
                return this.parser.ReadFeature(request);
            }
            else if (request.IsNamed("MethodNamespacePrefix"))
            {
                if (request.IsRead() == true)
                {
                    return this.methodNamespacePrefix;
                }

                this.methodNamespacePrefix = request.GetValue();
            }
            else if (request.IsNamed("EncodingStyleNamespacePrefix"))
            {
                if (request.IsRead() == true)
                {
                    return this.encodingStyleNamespacePrefix;
                }

                this.encodingStyleNamespacePrefix = request.GetValue();
            }
            else if (request.IsNamed("XSubTree") && request.IsRead() == true)
            {
                return this.GetText();
            }
            else if (request.IsNamed("RequestPacket") && request.IsRead() == true)
            {
                return this.IsOaepEnabled();
            }
            else if (request.IsNamed("MethodAttributes"))
            {
                if (request.IsRead() == true)
                {
                    return this.methodAttributes;
                }

                this.methodAttributes = request.GetValue();
            }
            else if (request.IsNamed("ParseResponse"))
            {
                if (request.IsRead() == true)
                {
                    return this.parseResponse.ToString() ?? "";
                }

                this.parseResponse = request.GetBool();
            }
            else
            {
                return base.GetContentText(request);
            }

            return "";
        }

        /// <summary>
        /// The public wrappers map to operations: this one builds only (3), GetTargetFilePath
        /// parses (5) and GetParseFlags interrupts (0). Reinitialize resets (2),
        /// GetEncryptionAlgorithmName posts the existing post data (4) and GetTimeout2 builds and
        /// sends (1).
        /// </summary>
        public void GetState()
        {
            this.RunOperation(SoapClient.ActionBuild);
        }

        public void GetTargetFilePath()
        {
            this.RunOperation(SoapClient.ActionParse);
        }

        public void GetParseFlags()
        {
            this.RunOperation(SoapClient.ActionInterrupt);
        }

        public override void Reinitialize()
        {
            this.RunOperation(SoapClient.ActionReset);
        }

        public void GetEncryptionAlgorithmName()
        {
            this.RunOperation(SoapClient.ActionSendPayload);
        }

        public void GetTimeout2()
        {
            this.RunOperation(SoapClient.ActionSend);
        }

        /// <summary>
        /// Linear, case-sensitive search. With duplicate names the first wins, and no match throws
        /// ParameterNotFoundErrorCode.
        /// </summary>
        public string ReadText(string name)
        {
            for (int index = 0; index < this.parameters.Size(); index++)
            {
                SoapParameter parameter = (SoapParameter)this.parameters.Get(index);

                if (parameter.GetName().Equals(name) == true)
                {
                    return parameter.GetText();
                }
            }
            
            throw new CodedException(SoapClient.ParameterNotFoundErrorCode, "The requested parameter was not found.");
        }

        /// <summary>
        /// Adds a namespace declaration to the parser's list. BuildEnvelope writes it as an xmlns
        /// attribute, and GetEnvelopePrefix may use its prefix for the envelope.
        /// </summary>
        public void AddHeader(string namespaceUri, string prefix)
        {
            this.parser.GetNamespaces().Add(new XmlAttribute(prefix, namespaceUri));
        }

        public void AddParameter(string name, string value)
        {
            this.parameters.Add(new SoapParameter(name, value));
        }

        public void AddBinaryParameter(string name, byte[] data, int length)
        {
            this.parameters.Add(new SoapParameter(name, data, length));
        }

        /// <summary>
        /// Returns the running operation code, 0 when idle.
        /// </summary>
        public int GetAuthenticateAfterHeader()
        {
            return this.currentOperation;
        }

        public string GetHashAlgorithm()
        {
            return this.soapAction;
        }

        public void SetSoapAction(string value)
        {
            this.soapAction = value != null ? value : "";
        }

        public string GetPagerId()
        {
            return this.methodName;
        }

        /// <summary>
        /// Setting either the name or the URI rebuilds soapAction as URI + "#" + name, overwriting
        /// anything from SetSoapAction. URI "urn:calc" and name "Add" give "urn:calc#Add", so
        /// SetSoapAction must be called last to keep a custom action.
        /// </summary>
        public void SetMethodName(string value)
        {
            this.methodName = value != null ? value : "";

            if (this.methodUri.Length > 0 || this.methodName.Length > 0)
            {
                this.soapAction = this.methodUri + "#" + this.methodName;
            }
        }

        public string GetDecryptedKeyName()
        {
            return this.methodUri;
        }

        /// <summary>
        /// Sets the method URI, with the same soapAction rebuild as SetMethodName.
        /// </summary>
        public void ReadPcapFile(string value)
        {
            this.methodUri = value != null ? value : "";

            if (this.methodUri.Length > 0 || this.methodName.Length > 0)
            {
                this.soapAction = this.methodUri + "#" + this.methodName;
            }
        }

        public int GetContentKeyAlias()
        {
            return this.soapVersion;
        }

        /// <summary>
        /// Moving to SOAP 1.2 replaces only the 1.1 default encoding style, and a custom style is
        /// kept. Setting another version later does not bring the 1.1 value back.
        /// </summary>
        public void SetSoapVersion(int version)
        {
            this.soapVersion = version;

            if (version == 1 && this.encodingStyle.Equals(SoapClient.Soap11EncodingNamespace) == true)
            {
                this.encodingStyle = SoapClient.Soap12EncodingNone;
            }
        }

        public XmlAttribute ExecuteAction(int index)
        {
            return this.parser.GetNamespaceAt(index);
        }

        public string GetText()
        {
            return this.parser.GetOpenTagText();
        }

        public string IsIntermediateNotification()
        {
            return this.parser.GetElementContent();
        }

        public ObjectList GetHeaders()
        {
            return this.parser.GetNamespaces();
        }

        public int GetHeaderCount()
        {
            return this.parser.GetNamespaceCount();
        }

        public ObjectList GetParameters()
        {
            return this.parameters;
        }

        public int GetParameterCount()
        {
            return this.parameters.Size();
        }

        /// <summary>
        /// Called with 0 to clear the list; a negative count throws code 202.
        /// </summary>
        private void SetParameterCount(int count)
        {
            if (count < 0)
            {
                throw new CodedException(202, "SOAPParamCount must be greater than or equal to 0.");
            }

            this.parameters.SetCount(count);
        }

        public void AddParameterObject(SoapParameter parameter)
        {
            this.parameters.Add(parameter);
        }

        public string GetNodeAttribute(string name)
        {
            return this.parser.GetAttributeText(name);
        }

        public void RemoveParameter(int index)
        {
            this.parameters.RemoveAt(index);
        }

        public bool HasNode(string path)
        {
            return this.parser.HasXPathNode(path);
        }

        public bool SendLine(string path)
        {
            return this.parser.HasNodeAtPath(path);
        }

        /// <summary>
        /// Returns "" when the list is empty or its first entry is null.
        /// </summary>
        public string GetFirstParameterValue()
        {
            if (this.parameters.Size() == 0)
            {
                return "";
            }

            SoapParameter parameter = (SoapParameter)this.parameters.Get(0);

            if (parameter == null)
            {
                return "";
            }

            return parameter.GetText();
        }

        public string GetEncodingStyle()
        {
            return this.encodingStyle;
        }

        public void SetEncodingStyle(string value)
        {
            this.encodingStyle = value != null ? value : "";
        }

        public string GetHeaderXml()
        {
            return this.headerXml;
        }

        public void SetHeaderXml(string value)
        {
            this.headerXml = value != null ? value : "";
        }
        
        /// <summary>
        /// Prefers the response body and falls back to the post data when the body is empty, so
        /// parsing works on either a received reply or a payload set directly.
        /// </summary>
        public string GetPayloadXml()
        {
            byte[] body = this.GetResponseBody();

            return StringUtil2.DecodeUtf8(body.Length != 0 ? body : this.GetPostData());
        }

        public void SetPayloadText(string text)
        {
            // Null becomes an empty body.
            this.SetPostData(text != null ? StringUtil2.GetUtf8Bytes(text) : AuthenticatorSettings.EmptyBytes);
        }

        public int GetValueMode()
        {
            return this.valueMode;
        }

        public void SetValueMode(int mode)
        {
            this.valueMode = mode;
        }

        public int GetNodeCount()
        {
            return this.parser.GetParseOptions();
        }
        
        public void MoveToNode(int value)
        {
            this.parser.SetParseOptions(value);
        }

        public ObjectList GetChildNodes()
        {
            return this.parser.GetAttributeList();
        }

        public ObjectList GetDescendants()
        {
            return this.parser.GetElementChildren();
        }

        public int GetNodeDepth()
        {
            return this.parser.GetNodeIndex();
        }

        public string GetNodeName()
        {
            return this.parser.GetNodePrefix();
        }
        
        public XmlNode2 FindNode(string path)
        {
            return this.parser.SelectXPathNode(path);
        }

        public string GetNodeValue()
        {
            return this.parser.GetNodeNamespaceUri();
        }

        public string GetNodeNamespace()
        {
            return this.parser.GetParentPrefix();
        }

        public bool SelectNode(string path)
        {
            return this.parser.HasXPathMatch(path);
        }

        public string GetNodeLocalName()
        {
            return this.parser.GetLastValue();
        }
        
        public void MoveToPath(string path)
        {
            this.parser.ValidateXPath(path);
        }

        public string GetNodeTextValue()
        {
            return this.parser.GetNodeId();
        }
        
        /// <summary>
        /// Renders the parser's current node according to valueMode; an unrecognized mode yields
        /// "".
        /// </summary>
        public string GetValueForMode()
        {
            string result = "";

            switch (this.valueMode)
            {
                case SoapClient.ValueEscaped:
                    {
                        result = SoapClient.EscapeXml(this.parser.GetCurrentNodeName(), false);
                        break;
                    }
                case SoapClient.ValueRaw:
                    {
                        result = this.parser.GetCurrentNodeName();
                        break;
                    }
                case SoapClient.ValueXml:
                    {
                        result = this.GetNodeXml();
                        break;
                    }
            }

            return result;
        }

        public string GetAttribute(string name)
        {
            return this.parser.GetAttributeValueByName(name);
        }

        public int GetAttributeCount()
        {
            return this.parser.GetAttributeCount();
        }
        
        public string GetAttributeNameAt(int index)
        {
            return this.parser.GetAttributeName(index);
        }

        public string GetAttributeValueAt(int index)
        {
            return this.parser.GetAttributeValue(index);
        }
        
        /// <summary>
        /// GetNodePrefix() supplies the tag and GetCurrentNodeName() the content, giving
        /// "&lt;n&gt;5&lt;/n&gt;", or "&lt;n/&gt;" when the content is empty.
        /// </summary>
        public string GetNodeXml()
        {
            if (this.parser.GetCurrentNodeName().Length > 0)
            {
                return "<" + this.parser.GetNodePrefix() + ">" + this.parser.GetCurrentNodeName() + "</" + this.parser.GetNodePrefix() + ">";
            }
            else
            {
                return "<" + this.parser.GetNodePrefix() + "/>";
            }
        }

        public string GetEnvelopeNamespace()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                return SoapClient.Soap12EnvelopeNamespace;
            }
            else
            {
                return SoapClient.Soap11EnvelopeNamespace;
            }
        }

        /// <summary>
        /// Used by BuildEnvelope only when no content type is set. SOAP 1.2 carries the action
        /// inside this value, while SOAP 1.1 relies on the header from AppendHeaders.
        /// </summary>
        public string GetContentType2()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                return "application/soap+xml; action=\"" + this.soapAction + "\";charset=UTF-8";
            }
            else
            {
                return "text/xml;charset=UTF-8";
            }
        }

        public void RunOperation(int operation)
        {
            this.PerformOperation(operation);
        }

        /// <summary>
        /// Always escapes &lt;, &gt; and &amp;, and escapes double quotes only when escapeQuotes is
        /// true. Apostrophes and whitespace pass through, so with escapeQuotes false, a&lt;b &amp;
        /// "c" becomes a&amp;lt;b &amp;amp; "c".
        /// </summary>
        private static string EscapeXml(string text, bool escapeQuotes)
        {
            TextBuffer2 result = new TextBuffer2();

            for (int index = 0; index < text.Length; index++)
            {
                char current = text[index];

                switch (current)
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        {
                            result.Append(current);
                            break;
                        }
                    case '<':
                        {
                            result.Append("&lt;");
                            break;
                        }
                    case '>':
                        {
                            result.Append("&gt;");
                            break;
                        }
                    case '&':
                        {
                            result.Append("&amp;");
                            break;
                        }
                    case '"':
                        {
                            if (escapeQuotes == true)
                            {
                                result.Append("&quot;");
                            }
                            else
                            {
                                result.Append(current);
                            }

                            break;
                        }
                    default:
                        {
                            result.Append(current);
                            break;
                        }
                }
            }

            return result.ToString();
        }

        private void PerformOperation(int operation)
        {
            // Interrupt skips the lock and busy check, so it can be issued while another operation
            // runs.
            if (operation == SoapClient.ActionInterrupt)
            {
                this.TV();
                return;
            }

            // The busy check, the transfer reset and the assignment share one lock. BusyErrorCode
            // is thrown straight to the caller because it comes before the try block.
            lock (base.a)
            {
                if (this.currentOperation != SoapClient.StateIdle)
                {
                    throw new CodedException(SoapClient.BusyErrorCode, "Busy performing current operation.");
                }

                this.ResetTransfer();

                this.currentOperation = operation;
            }

            try
            {
                switch (operation)
                {
                    case SoapClient.ActionSend:
                        {
                            // Builds the envelope, then posts it with Perform(2).
                            this.BuildEnvelope();
                            
                            try
                            {
                                this.Perform(2);
                            }
                            catch (CodedException ex)
                            {
                                // On error 151 with an XML content type, the response body is
                                // copied into the post data and parsed. A SOAP fault there throws
                                // SoapFaultCode, which replaces the original error. Otherwise the
                                // parsed parameters stay available and the original error is
                                // rethrown.
                                if (ex.GetCode() == 151)
                                {
                                    if (this.GetResponseContentType().IndexOf("xml") >= 0)
                                    {
                                        this.SetPostData(this.GetResponseBody());
                                        this.ParseResponseParameters();
                                    }
                                }

                                throw ex;
                            }

                            if (this.parseResponse == true)
                            {
                                this.ParseResponseParameters();
                            }
                            
                            break;
                        }

                    case SoapClient.ActionReset:
                        {
                            // Clears the post data, the parsed document and the parameter list
                            // before the base reset.
                            this.SetPostData(AuthenticatorSettings.EmptyBytes);
                            this.parser.FinishDocument();
                            this.SetParameterCount(0);
                            this.Perform(4);
                            break;
                        }

                    case SoapClient.ActionBuild:
                        {
                            this.BuildEnvelope();
                            break;
                        }

                    case SoapClient.ActionSendPayload:
                        {
                            // Posts whatever post data is already set, without building an
                            // envelope, and clears it after a successful send.
                            try
                            {
                                this.Perform(2);
                            }
                            catch (CodedException ex)
                            {
                                if (ex.GetCode() == 151)
                                {
                                    if (this.GetResponseContentType().IndexOf("xml") >= 0)
                                    {
                                        this.SetPostData(this.GetResponseBody());
                                        this.ParseResponseParameters();
                                    }
                                }

                                throw ex;
                            }

                            this.SetPostData(AuthenticatorSettings.EmptyBytes);
                            break;
                        }

                    case SoapClient.ActionParse:
                        {
                            this.ParseResponseParameters();
                            break;
                        }
                }
            }
            catch (CodedException ex)
            {
                // Any CodedException from an operation clears the post data and is passed to
                // SetPendingError, so the operation returns normally instead of throwing.
                this.SetPostData(AuthenticatorSettings.EmptyBytes);
                this.SetPendingError(ex);
                return;
            }
            finally
            {
                lock (base.a)
                {
                    // currentOperation goes back to idle before GetServiceType() and base.y() run.
                    this.currentOperation = SoapClient.StateIdle;

                    if (base.o != null)
                    {
                        if (base.o.v() == 201)
                        {
                            this.GetServiceType();
                        }

                        base.y();
                    }
                }
            }
        }

        protected internal override void AppendHeaders(TextBuffer2 headers)
        {
            // Only version 0 adds the SOAPAction header. Version 1 carries the action in the
            // content type, and any other version sends neither.
            if (this.GetContentKeyAlias() == 0)
            {
                headers.Append("SOAPAction: " + this.soapAction + "\r\n");
            }
        }

        /// <summary>
        /// Returns the name of the first declaration whose URI equals the envelope namespace,
        /// ignoring case, else "SOAP-ENV".
        /// </summary>
        private string GetEnvelopePrefix()
        {
            string envelopeNamespace = this.GetEnvelopeNamespace();

            for (int index = 0; index < this.GetHeaders().F(); index++)
            {
                XmlAttribute declaration = (XmlAttribute)this.GetHeaders().s(index);

                if (StringUtil2.EqualsIgnoreCase(envelopeNamespace, declaration.GetValue()) == true)
                {
                    return declaration.GetName();
                }
            }

            return SoapClient.DefaultEnvelopePrefix;
        }

        protected internal void AddParameterDetails(string name, string attributes, string value)
        {
            this.AddParameterObject(new SoapParameter(name, value, attributes));
        }

        /// <summary>
        /// Requires a method name and a method URI, then writes the whole envelope into the post
        /// data as UTF-8. For prefix "SOAP-ENV", method prefix "m", name "Add" and URI "urn:calc",
        /// the body reads &lt;SOAP-ENV:Body&gt;&lt;m:Add
        /// xmlns:m="urn:calc"&gt;…&lt;/m:Add&gt;&lt;/SOAP-ENV:Body&gt;.
        /// </summary>
        protected internal void BuildEnvelope()
        {
            if (this.methodName.Length == 0)
            {
                throw new CodedException(SoapClient.NoMethodNameErrorCode, "No method name. Please specify a valid MethodName.");
            }

            if (this.methodUri.Length == 0)
            {
                throw new CodedException(SoapClient.NoMethodUriErrorCode, "No method URI. Please specify a valid MethodURI.");
            }

            // A content type already set by the caller is kept.
            if (StringUtil2.IsNullOrEmpty(this.GetContentType()) == true)
            {
                this.SetContentType(this.GetContentType2());
            }

            string prefix = this.GetEnvelopePrefix();
            string envelopeNamespace = this.GetEnvelopeNamespace();

            ByteBuffer4 envelope = new ByteBuffer4();

            envelope.SetEncoding("UTF-8");
            envelope.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            envelope.AppendString("<" + prefix + ":Envelope xmlns:" + prefix + "=\"" + envelopeNamespace + "\"");

            // Written as the envelope prefix plus encodingStyleNamespacePrefix, for example
            // SOAP-ENV:encodingStyle="...".
            if (this.encodingStyle.Length > 0)
            {
                envelope.AppendString(" " + prefix + ":" + this.encodingStyleNamespacePrefix + "=\"" + this.encodingStyle + "\"");
            }

            // Declarations of the envelope namespace are skipped because the Envelope tag already
            // declares it.
            for (int index = 0; index < this.parser.GetNamespaceCount(); index++)
            {
                XmlAttribute declaration = this.parser.GetNamespaceAt(index);

                if (declaration.MatchesValue(envelopeNamespace) == false)
                {
                    envelope.AppendString(" xmlns:" + declaration.GetName() + "=\"" + declaration.GetValue() + "\"");
                }
            }

            envelope.AppendString(">");

            // headerXml is inserted verbatim, without escaping.
            if (this.headerXml.Length > 0)
            {
                envelope.AppendString("<" + prefix + ":Header>" + this.headerXml + "</" + prefix + ":Header>");
            }

            envelope.AppendString("<" + prefix + ":Body><");

            if (this.methodNamespacePrefix.Length > 0)
            {
                envelope.AppendString(this.methodNamespacePrefix + ":");
            }

            envelope.AppendString(this.methodName);

            // methodUri is non-empty here because of the check above, so the method element always
            // declares its namespace.
            if (this.methodUri.Length > 0)
            {
                envelope.AppendString(" xmlns");

                if (this.methodNamespacePrefix.Length > 0)
                {
                    envelope.AppendString(":" + this.methodNamespacePrefix);
                }

                envelope.AppendString("=\"" + this.methodUri + "\"");
            }

            // A separating space is added only when the attribute text doesn't already start with
            // one.
            if (this.methodAttributes != null && this.methodAttributes.Length > 0)
            {
                if (!this.methodAttributes.StartsWith(" "))
                {
                    envelope.AppendString(" ");
                }

                envelope.AppendString(this.methodAttributes);
            }

            envelope.AppendString(">");

            for (int index = 0; index < this.parameters.Size(); index++)
            {
                SoapParameter parameter = (SoapParameter)this.parameters.Get(index);

                if (parameter != null)
                {
                    string name = parameter.GetName();

                    if (name == null)
                    {
                        name = "";
                    }

                    // The attribute string is escaped, quotes included, only in ValueRaw mode,
                    // then written after a space; null means no attributes.
                    string attributes = parameter.GetNamespaceUri();

                    if (attributes == null)
                    {
                        attributes = "";
                    }
                    else if (attributes.Length > 0)
                    {
                        if (this.valueMode == SoapClient.ValueRaw)
                        {
                            attributes = SoapClient.EscapeXml(attributes, true);
                        }

                        attributes = " " + attributes;
                    }

                    envelope.AppendString("<" + name + attributes + ">");

                    int length = parameter.GetLength();

                    // An empty value yields <name></name>.
                    if (length == 0)
                    {
                        envelope.AppendString("");
                    }
                    else if (this.valueMode == SoapClient.ValueEscaped)
                    {
                        // In ValueEscaped mode the value is decoded to text and escaped, with
                        // quotes left as they are.
                        string text = parameter.GetText();

                        text = SoapClient.EscapeXml(text, false);

                        envelope.AppendString(text);
                    }
                    else
                    {
                        // The other modes copy the stored bytes unchanged, in ChunkSize slices.
                        int offset = 0;
                        int remaining = length;

                        while (remaining > 0)
                        {
                            int count = remaining > SoapClient.ChunkSize ? SoapClient.ChunkSize : remaining;

                            envelope.Append(parameter.GetChunk(offset, count));

                            remaining -= count;
                            offset += count;
                        }
                    }

                    envelope.AppendString("</" + name + ">");
                } // if (parameter)
            } // for (parameter loop)

            // The closing tag repeats the method prefix used in the opening tag.
            if (this.methodNamespacePrefix.Length > 0)
            {
                envelope.AppendString("</" + this.methodNamespacePrefix + ":");
            }
            else
            {
                envelope.AppendString("</");
            }

            envelope.AppendString(this.methodName + "></" + prefix + ":Body>");
            envelope.AppendString("</" + prefix + ":Envelope>");
            
            this.SetPostData(envelope.ToArray());
        }

        protected internal void LoadResponse()
        {
            // Feeds the response, or the post data when no response body exists, to the parser.
            this.parser.WriteFragment(this.GetPayloadXml(), false);
        }

        protected internal void ParseResponseParameters()
        {
            this.LoadResponse();

            // A Fault in the body moves the parser to it and throws SoapFaultCode, leaving the
            // parameter list untouched.
            if (this.parser.HasXPathMatch("/Envelope/Body/Fault"))
            {
                this.parser.ValidateXPath("/Envelope/Body/Fault");

                throw new CodedException(SoapClient.SoapFaultCode, "SOAP Fault. See the FaultCode or FaultString property for details.");
            }

            // The request's parameters are discarded only once the response is known to hold no
            // fault.
            this.SetParameterCount(0);

            // Body/[1] is the first element inside the body, and each of its children becomes one
            // parameter.
            if (this.parser.HasNodeAtPath("/Envelope/Body/[1]"))
            {
                int count = this.parser.GetElementChildren().F();
                
                for (int position = 1; position <= count; position++)
                {
                    // A missing child ends the loop early; the reads below take the node that this
                    // path selects.
                    if (this.parser.HasNodeAtPath("/Envelope/Body/[1]/[" + position + "]") == false)
                    {
                        break;
                    }

                    TextBuffer2 attributes = new TextBuffer2();
                    bool first = true;

                    // Attributes are joined as name="value" with single spaces and raw values, for
                    // example a="1" b="2".
                    for (int index = 0; index < this.parser.Attributes.F(); index++)
                    {
                        XmlAttribute2 attribute = (XmlAttribute2)this.parser.Attributes.i(index);

                        if (first == false)
                        {
                            attributes.Append(' ');
                        }

                        attributes.Append(attribute.GetLocalName()).Append("=\"").Append(attribute.GetRawValue()).Append("\"");

                        first = false;
                    }

                    // The name comes from GetNodePrefix and the value from GetCurrentNodeName,
                    // matching how GetNodeXml renders a node.
                    this.parameters.Add(new SoapParameter(this.parser.GetNodePrefix(), this.parser.GetCurrentNodeName(), attributes.ToString()));
                }
            }
        }

        /// <summary>
        /// For SOAP 1.2, returns Code/Value plus a space and Subcode/Value when present, for
        /// example "soap:Sender m:BadInput". For SOAP 1.1 it returns faultcode, and "" when nothing
        /// matches. Each lookup moves the parser's position.
        /// </summary>
        public string GetFaultCode()
        {
            string result = "";
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/Code/Value"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/Code/Value");

                    result = this.parser.GetCurrentNodeName();

                    // The relative path is resolved from Code/Value, reaching Code/Subcode/Value.
                    if (this.parser.HasXPathMatch("../Subcode/Value"))
                    {
                        this.parser.ValidateXPath("../Subcode/Value");

                        result = result + " " + this.parser.GetCurrentNodeName();
                    }
                }
            }
            else
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/faultcode"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/faultcode");

                    result = this.parser.GetCurrentNodeName();
                }
            }
            
            return result;
        }

        /// <summary>
        /// Reads Reason/Text for SOAP 1.2 and faultstring for SOAP 1.1; returns "" when missing.
        /// </summary>
        public string GetFaultReason()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/Reason/Text"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/Reason/Text");
                    
                    return this.parser.GetCurrentNodeName();
                }
            }
            else
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/faultstring"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/faultstring");

                    return this.parser.GetCurrentNodeName();
                }
            }
            
            return "";
        }

        /// <summary>
        /// Reads Role for SOAP 1.2 and faultactor for SOAP 1.1; returns "" when missing.
        /// </summary>
        public string GetFaultRole()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/Role"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/Role");

                    return this.parser.GetCurrentNodeName();
                }
            }
            else
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/faultactor"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/faultactor");

                    return this.parser.GetCurrentNodeName();
                }
            }

            return "";
        }
        
        /// <summary>
        /// SOAP 1.2 looks under Detail and SOAP 1.1 under detail; the element name is
        /// case-sensitive in each path.
        /// </summary>
        public string GetFaultDetailCode()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/Detail/errorcode"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/Detail/errorcode");

                    return this.parser.GetCurrentNodeName();
                }
            }
            else
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/detail/errorcode"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/detail/errorcode");

                    return this.parser.GetCurrentNodeName();
                }
            }

            return "";
        }

        public string GetFaultDetailMessage()
        {
            int version = this.GetContentKeyAlias();

            if (version == 1)
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/Detail/errorstring"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/Detail/errorstring");

                    return this.parser.GetCurrentNodeName();
                }
            }
            else
            {
                if (this.parser.HasXPathMatch("/Envelope/Body/Fault/detail/errorstring"))
                {
                    this.parser.ValidateXPath("/Envelope/Body/Fault/detail/errorstring");

                    return this.parser.GetCurrentNodeName();
                }
            }

            return "";
        }
        
        public override void OnBound(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.aU(code, text);
            }
        }

        public override void OnDeliverSm(string source, int code, string text, string extra)
        {
            if (this.listener != null)
            {
                this.listener.IC(source, code, text);
            }
        }

        public override void NotifyRedirect(string location, bool[] accept)
        {
            if (this.listener != null)
            {
                this.listener.aC(location, accept);
            }
        }

        public override void OnDisconnected(int code, string text)
        {
            // The base handler runs before the listener is told.
            base.OnDisconnected(code, text);

            if (this.listener != null)
            {
                this.listener.aR(code, text);
            }
        }

        public override void NotifyHeader(string field, string value)
        {
            if (this.listener != null)
            {
                this.listener.an(field, value);
            }
        }

        public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (this.listener != null)
            {
                this.listener.Rn(name, value, expires, domain, path, secure);
            }
        }

        public override void OnProgressStep(int direction)
        {
            // Progress events are forwarded only for direction 1; other directions are dropped.
            if (direction == 1 && this.listener != null)
            {
                this.listener.qT(direction);
            }
        }

        public override void OnChunk(int direction, long bytesTransferred, byte[] data)
        {
            if (direction == 1 && this.listener != null)
            {
                this.listener.IT(direction, bytesTransferred, this.progressTrackers[direction].j(bytesTransferred));
            }
        }

        public override void OnFinished(int direction)
        {
            if (direction == 1 && this.listener != null)
            {
                this.listener.qm(direction);
            }
        }

        public override void OnStatus(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.aD(code, text);
            }
        }
        
        public override void NotifyDebug(int level, string message, string detail)
        {
            if (this.listener != null)
            {
                this.listener.II(level, message, detail);
            }
        }
    }
}
