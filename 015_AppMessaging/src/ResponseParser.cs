/*
 * Wraps an HTTP requester so that each response body, file or text chunk is fed into a JsonParser,
 * while exposing the parser's settings and queries through IResponseHandler. Get, Post and Put all
 * go through SendAndParse, which performs the request, optionally checks the response content
 * type, and hands the decoded body to ParseText. ParseText is the single entry point into the
 * parser, and after each append it checks errorPath, turning a match into a CodedException.
 * Transfer callbacks from the base class are passed on to eventSink only when the constructor
 * received a ParseEventSink.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Acts both as the HTTP requester, through its base class, and as the IResponseHandler façade
    /// over a private JsonParser.
    /// </summary>
    internal sealed class ResponseParser: HttpRequester2, IResponseHandler {

        /// <summary>
        /// Owned by this instance and disposed with it; every query and setting below delegates to
        /// it.
        /// </summary>
        private JsonParser parser;
        /// <summary>
        /// Stays null unless the first constructor argument is a ParseEventSink, and every
        /// forwarding method checks for that.
        /// </summary>
        private ParseEventSink eventSink;
        /// <summary>
        /// Path that marks an error response. An empty value turns the check in ParseText off.
        /// </summary>
        private string errorPath;
        /// <summary>
        /// When true, SendAndParse rejects any response whose content type lacks "json".
        /// </summary>
        private bool requireJson;

        public ResponseParser(object ae, object ag): base(ae, ag) {
            if (ae is ParseEventSink) {
                eventSink = (ParseEventSink) ae;
            }
            // The parser is created before Reinitialize runs, because Reinitialize calls into it.
            parser = new JsonParser(this, ((AuthenticatorSettings)this).a);
            // try to initialize the document object
            try {
                // Any CodedException raised here is swallowed, so construction succeeds even if
                // setting the defaults fails.
                Reinitialize();
            } catch (CodedException) {
            }
        }

        public override void Dispose(bool ae) {
            // Disposes the owned parser before the base class releases its own resources.
            if (parser != null) {
                parser.Dispose();
            }
            base.Dispose(ae);
        }

		#region IResponseHandler Members

        public bool GetState() {
            return requireJson;
        }
        
        public void SetRequireJson(bool ae) {
            requireJson = ae;
        }

        /// <summary>
        /// Named setting access: when ae.IsRead() is true the current value is returned as text,
        /// otherwise the setting is assigned and an empty string is returned. Unknown names fall
        /// through to the base class.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest ae) {
            if (ae.IsNamed("CacheContent")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetCacheContent();
            	}
                parser.SetCacheContent(ae.GetBool());
            }
            else if (ae.IsNamed("RequireJSONContentType")) {
            	if (ae.IsRead()) {
            		return ""+GetState();
            	}
                SetRequireJson(ae.GetBool());
            }
            else if (ae.IsNamed("ReturnRawString")) {
            	if (ae.IsRead()) {
            		// Reads and writes are both inverted against the parser's wrapped flag, so
            		// setting true calls SetWrapped(false).
            		return ""+ !parser.IsWrapped();
            	}
                parser.SetWrapped(!ae.GetBool());
            }
            else if (ae.IsNamed("AttachedFile")) {
            	if (ae.IsRead()) {
            		// Reads through base.GetHashAlgorithm, which is not this class's
            		// GetHashAlgorithm that returns the parser's current value.
            		return base.GetHashAlgorithm();
            	}
                ((TransferConnection)this).SetSourceFilePath(ae.GetRawValue());
            }
            else if (ae.IsNamed("IgnoreExtraChars")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetIgnoreExtraChars();
            	}
                parser.SetIgnoreExtraChars(ae.GetBool());
            }
            else if (ae.IsNamed("FireEventsOnBrackets")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetTrackContainers();
            	}
                parser.SetTrackContainers(ae.GetBool());
            }
            else if (ae.IsNamed("XPathZeroBased")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetStrictSyntax();
            	}
                parser.SetStrictSyntax(ae.GetBool());
            }
            else if (ae.IsNamed("TrackNameStackIndexes")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetPendingComma();
            	}
                parser.SetPendingComma(ae.GetBool());
            }
            else if (ae.IsNamed("FireEndElementBeforeStackUpdate")) {
            	if (ae.IsRead()) {
            		return ""+parser.ResetState();
            	}
                parser.SetEmitOnClose(ae.GetBool());
            }
            else if (ae.IsNamed("StringProcessingOptions")) {
            	if (ae.IsRead()) {
            		return ""+parser.GetParseFlags();
            	}
            	// Unlike most settings here, this one takes an integer rather than a bool.
            	int q = ae.GetInt();
                parser.SetParseFlags(q);
            }
            else if (ae.IsNamed("XpathNotation")) {
            	if (ae.IsRead()) {
            		return ""+parser.IsOaepEnabled();
            	}
            	int r = ae.GetInt();
                parser.SetNameStyle(r);
            } 
            else {
                return base.GetContentText(ae);
            }
            // Reached only after a known name has been assigned. Reads return earlier and unknown
            // names go to the base.
            return "";
        }

        /// <summary>
        /// Restores the defaults: no transfer limit (-1), no error path, empty post data, and a
        /// text/xml content type. It then resets the parser's document with the same GetLevel call
        /// that ParseText uses.
        /// </summary>
        public override void Reinitialize() {
            SetTransferLimit(-1);
            errorPath = "";
            SetPostData(AuthenticatorSettings.EmptyBytes);
            Perform(4);
            SetContentType("text/xml");
            parser.GetLevel();
        }

        /// <summary>
        /// Passes false, so the parser's document is not reset and the text is appended to whatever
        /// was parsed before. This allows a document to be fed in several chunks.
        /// </summary>
        public void ReadText(string ae) {
            ParseText(ae, false);
        }

        /// <summary>
        /// Reads the whole file into memory in 16384-byte (0x4000) chunks, decodes it with
        /// GetCharset, and parses it into a freshly reset document.
        /// </summary>
        public void LoadFile(string ae) {
            ByteBuffer4 z = new ByteBuffer4();
            FileInputStream bn = null;
            try {
                bn = new FileInputStream(ae);
                byte[] bo = new byte[ 0x4000];
                int bp;
                while ((bp = bn.ReadOrMinusOne(bo, 0, bo.Length)) > 0) {
                    z.AppendRange(bo, 0, bp);
                }
            }
            catch (System.IO.IOException) {
                // Any IOException while opening or reading becomes CodedException 305, which
                // carries the file name.
                throw new CodedException(305, "Can't read file \"" + ae + "\".");
            }
            finally {
                if (bn != null) {
                    // Errors on close are ignored, so a failed close never hides the read result
                    // or the original exception.
                    try {
                        bn.Close();
                    }
                    catch (System.IO.IOException) {
                    }
                }
            }
            byte[] bq = z.ToArray();
            // When the three-byte BOM is present, decoding starts at offset 3 and its length is
            // shortened by 3.
            if (ByteBuffer4.StartsWith(bq, Utf8Bom)) {
                // this is utf-8 with a UTF-8 byte order mark, remove it
                ParseText(StringUtil2.GetString(bq, Utf8Bom.Length, bq.Length - Utf8Bom.Length, GetCharset()), true);
            }
            else {
                ParseText(StringUtil2.GetString(bq, GetCharset()), true);
            }
        }

        /// <summary>
        /// Get, Post and Put differ only in the code they pass to Perform (1, 2 and 5).
        /// </summary>
        public override void Get(string ae) {
            SendAndParse(1, ae);
        }

        public override void Post(string ae) {
            SendAndParse(2, ae);
        }

        public override void Put(string ae) {
            SendAndParse(5, ae);
        }

        public bool IsNameMatch(string ae) {
            return parser.ContainsPath(ae);
        }

        public bool IsNameInSet(string ae) {
            return parser.TryNavigate(ae);
        }

        public int GetTagIndex(int ae) {
            return parser.GetContainerStack().t(ae);
        }

        public string GetNameAt(int ae) {
            return parser.GetContainerStack().d(ae);
        }

        public int GetPostDataAfterNegotiate() {
            return parser.GetContainerStack().k();
        }

        /// <summary>
        /// SetUrl must run before Perform, because Perform issues the request. Whatever the parser
        /// held before is discarded, since ParseText is called with reset set to true.
        /// </summary>
        private void SendAndParse(int ae, string ag) {
            SetUrl(ag);
            Perform(ae);
            // This check runs only when RequireJSONContentType is on. The body is then never
            // parsed, and error 0x2788 (10120) reports the content type that was received.
            if (GetState() && GetResponseContentType().IndexOf("json") < 0) {
                string bp = "Server returned unexpected content type \"" + GetResponseContentType() + "\".";
                throw new CodedException(0x2788, bp);
            }
            ParseText(ArticleFormatter.GetString(GetResponseBody()), true);
        }

        /// <summary>
        /// ae is the text to parse, and ag says whether the parser's document is reset before the
        /// text is appended.
        /// </summary>
        private void ParseText(string ae, bool ag) {
            // reinitialize the document object
            if (ag) {
                parser.GetLevel();
            }
            // append the text to the document object
            parser.AppendText(ae);
            // check if there is an error now
            if (errorPath.Length > 0 && parser.ContainsPath(errorPath)) {
                // Navigates to the error path so that GetCurrentValueText returns the value at
                // that location.
                parser.ValidateXPath(errorPath);
                throw new CodedException(0, parser.GetCurrentValueText());
            }
        }

        public bool GetTimeout2() {
            return parser.GetBuildDom();
        }

        public void SetFlagState(bool ae) {
            parser.SetBuildDom(ae);
        }

        public ObjectList GetEncryptionAlgorithmName() {
            return parser.GetSelectedNodes();
        }

        public string GetParseFlags() {
            return parser.GetSelectedNodeText();
        }

        public int GetDepth() {
            return parser.GetNodeCount();
        }

        public string GetLevel() {
            return parser.GetSelectedChildText();
        }

        public string GetAuthenticateAfterHeader() {
            return parser.GetXPathValue();
        }

        public void SendCommand(string ae) {
            parser.ValidateXPath(ae);
        }

        public string IsFinished() {
            return parser.GetSelectedRawText();
        }

        public string GetHashAlgorithm() {
            return parser.GetCurrentValueText();
        }

        public string GetAbortMarker() {
            // Returns the path that ParseText treats as an error marker; it is set through
            // SetSourceFilePath.
            return errorPath;
        }

        public void SetSourceFilePath(string ae) {
            errorPath = ae;
        }
		#endregion

		#region Event Handling implementation

		#region Event Forwarding Members

        /// <summary>
        /// Each forwarding method below does nothing when no ParseEventSink was supplied to the
        /// constructor.
        /// </summary>
        public override void OnBound(int ae, string ag) {
            if (eventSink != null) {
                eventSink.v(ae,ag);
            }
        }
        
        public override void OnDeliverSm(string ae, int ag, string ak, string al) {
            if (eventSink != null) {
                // Only the first three arguments are forwarded, and al is dropped.
                eventSink.I(ae,ag,ak);
            }
        }
        
        public override void OnDisconnected(int ae, string ag) {
            if (eventSink != null) {
                eventSink.N(ae,ag);
            }
        }
        
        public override void OnProgressStep(int ae) {
            if (eventSink != null) {
                eventSink.C(ae);
            }
        }
        
        public override void NotifyTransferData(int ae, long ag, int ak, byte[] al) {
            if (eventSink != null) {
                eventSink.J(ae,ag,ak,al);
            }
        }
        
        public override void OnFinished(int ae) {
            if (eventSink != null) {
                eventSink.y(ae);
            }
        }
        
        public override void OnStatus(int ae, string ag) {
            if (eventSink != null) {
                eventSink.o(ae,ag);
            }
        }
        
        public override void NotifyHeader(string ae, string ag) {
            // Headers are forwarded only while the inherited field o is null. NotifyCookie applies
            // the same condition.
            if (eventSink != null && ((AuthenticatorSettings)this).o == null) {
                eventSink.t(ae,ag);
            }
        }
        
        public override void NotifyRedirect(string ae, bool[] ag) {
            if (eventSink != null) {
                eventSink.E(ae,ag);
            }
        }

        public override void NotifyCookie(string ae, string ag, string ak, string al, string an, bool ao) {
            if (eventSink != null && ((AuthenticatorSettings)this).o == null) {
                eventSink.N(ae,ag,ak,al,an,ao);
            }
        }
        
        public override void NotifyResponseStatus(string ae, int ag, string ak) {
            if (eventSink != null) {
                eventSink.D(ae,ag,ak);
            }
        }
        
        public void OnText(string ae) {
            if (eventSink != null) {
                eventSink.H(ae);
            }
        }
        
        public void OnComment(string ae) {
            if (eventSink != null) {
                eventSink.w(ae);
            }
        }
        
        public void OnWhitespace(string ae) {
            if (eventSink != null) {
                eventSink.r(ae);
            }
        }
        
        public void OnError(string ae) {
            if (eventSink != null) {
                eventSink.f(ae);
            }
        }
        
		#endregion

		#endregion

        /// <summary>
        /// The UTF-8 byte order mark that LoadFile strips before decoding.
        /// </summary>
        private static byte[] Utf8Bom = {(byte) (0xef), (byte) (0xbb), (byte) (0xbf)};
    }
}
