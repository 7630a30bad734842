/*
 * Implements a WebDAV client on top of an HTTP requester base, plus a streaming parser for
 * multistatus replies. Each request method calls PrepareRequest, builds a header block with
 * CreateRequest and, where needed, an XML body from the client's fields, then sends it and clears
 * the per-request method override. PROPFIND and PROPPATCH go through SendRequest, which sets
 * parseMode so that OnChunk passes 2xx response bodies to DavMultiStatusParser. The parser writes
 * into the client's shared lists. In property mode it fills properties and raises OnPropertyValue.
 * When IsResourceListing is set by FindResources, it reports resources through OnResourceFound.
 * Namespace declarations seen in a reply are added to Namespaces, which later request bodies use
 * to choose element prefixes.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Builds WebDAV requests and receives their responses. events is set only when the first
    /// constructor argument implements IDavEvents; otherwise every notification override below does
    /// nothing beyond its base call.
    /// </summary>
    internal class DavClient : HttpRequester2 {
        /// <summary>
        /// Codes carried by CodedException: 471 is thrown by MKCOL, DELETE, COPY and MOVE on a 207
        /// status, 472 by GetPropertyValue, 476 when a LOCK reply has no lock token, 477 when
        /// PROPPATCH has no operations, and 9999 for a LOCK reply other than 200.
        /// </summary>
        public const int ErrorServerFailure = 471;
        public const int ErrorNoSuchProperty = 472;
        public const int ErrorCode473 = 473;
        public const int ErrorCode474 = 474;
        public const int ErrorCode475 = 475;
        public const int ErrorNoLockToken = 476;
        public const int ErrorPatchWithoutOperations = 477;
        public const int ErrorUnknownResponse = 9999;
        /// <summary>
        /// parseMode holds one of these values. SendRequest sets it to 1 for the length of its
        /// request and back to 0 afterwards, and OnChunk feeds the parser only while it is 1.
        /// </summary>
        private const int ParseModeNone = 0;
        private const int ParseModeMultiStatus = 1;
        private const int ParseModeOther = 2;

        /// <summary>
        /// Starts every XML request body built here.
        /// </summary>
        protected internal const String XmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        private const String PropFindElement = "propfind";
        private const String PropertyUpdateElement = "propertyupdate";
        private const String PropElement = "prop";
        private const String LockInfoElement = "lockinfo";
        private const String LockScopeElement = "lockscope";
        private const String LockTypeElement = "locktype";
        private const String OwnerElement = "owner";
        private const String HrefElement = "href";
        private const String PropNameElement = "propname";
        private const String AllPropElement = "allprop";
        /// <summary>
        /// The WebDAV namespace URI. EnsureDavNamespace adds it as a default declaration, named
        /// xmlns, when no entry in Namespaces maps to it.
        /// </summary>
        protected internal const String DavNamespace = "DAV:";
        private const String XmlnsPrefix = "xmlns";
        private const String ScopeExclusive = "exclusive";
        private const String ScopeShared = "shared";
        private const String LockTypeWrite = "write";
        /// <summary>
        /// A property's order value indexes PatchOperations: 0 leaves the property out of
        /// PROPPATCH, 1 writes a set block and 2 writes a remove block.
        /// </summary>
        private const int OperationNone = 0;
        private const int OperationSet = 1;
        /// <summary>
        /// FindResources sets this to true around its PROPFIND. That switches the parser from
        /// collecting properties to reporting resources through OnResourceFound.
        /// </summary>
        public bool IsResourceListing = false;
        /// <summary>
        /// 0 sends no Depth header. AppendDepthHeader maps 1, 2 and 3 to Depth 0, Depth 1 and Depth
        /// infinity; any other value also sends none.
        /// </summary>
        private int depth = 0;
        private int parseMode = 0;
        private DavMultiStatusParser parser;
        /// <summary>
        /// When true, COPY and MOVE send "Overwrite: T". When false, no Overwrite header is sent at
        /// all.
        /// </summary>
        private bool overwrite = false;

        private IDavEvents events = null;
        private String url = "";
        /// <summary>
        /// SendCopyOrMove sends this as the request body when it is non-empty.
        /// </summary>
        private String copyBody = "";
        /// <summary>
        /// Set by the caller or from a LOCK reply. When non-empty, LOCK sends an If header instead
        /// of a lockinfo body, UNLOCK sends a Lock-Token header, and COPY/MOVE send an If header.
        /// </summary>
        private String lockToken = "";
        private String lockScope = "";
        private String lockType = LockTypeWrite;
        private String lockOwner = "";
        /// <summary>
        /// Kept in header form: empty, "Infinite" or "Second-N". SetTimeout builds it, a LOCK reply
        /// overwrites it, and IsFinished converts it back to a number.
        /// </summary>
        private String timeout = "";
        /// <summary>
        /// XmlAttribute entries whose name is the prefix (xmlns for a default declaration) and
        /// whose value is the namespace URI. Request bodies take their xmlns attributes and element
        /// prefixes from here.
        /// </summary>
        protected internal ObjectList Namespaces = new ObjectList();
        /// <summary>
        /// DavProperty entries. The parser fills them from PROPFIND replies, and BuildPropFind and
        /// BuildPropertyUpdate read them to build request bodies.
        /// </summary>
        private ObjectList properties = new ObjectList();
        /// <summary>
        /// Entries added by OnResourceFound during FindResources. FindResources clears the list
        /// before each listing; ResetState11 does not.
        /// </summary>
        private ObjectList resources = new ObjectList();
        /// <summary>
        /// -1 keeps every resource found. A positive value caps the list at that many entries. 0
        /// stores none, although the event is still raised for each resource.
        /// </summary>
        private int maxResources = -1;
        protected internal String RequestContentType = "";
        private String user = "";
        private String password = "";

        /// <summary>
        /// A CodedException from Reinitialize is swallowed so construction goes on. The transfer
        /// limit is set to 0, and the parser is created last with a back reference to this client.
        /// </summary>
        public DavClient(Object ae, Object ag) : base(ae, ag) {
            if (ae is IDavEvents) {
                events = (IDavEvents)ae;
            }
            try {
                Reinitialize();
            } catch (CodedException aj) {
            }
            SetTransferLimit(0L);
            parser = new DavMultiStatusParser(this, ag);
        }
        /// <summary>
        /// Disposes the parser before the base object.
        /// </summary>
        public override void Dispose(Boolean ae) {
            if (parser != null) {
                parser.Dispose();
            }
            base.Dispose(ae);
        }
        /// <summary>
        /// The normalized value is stored and then starts the text of every header block that
        /// CreateRequest builds.
        /// </summary>
        public void SetUrl2(String ae) {
            url = StringUtil2.Normalize(ae);
        }
        /// <summary>
        /// Passes the text straight to SetExtraHeaders. Every request method below calls
        /// SetExtraHeaders with its own block, which replaces this value.
        /// </summary>
        protected internal void SetRequestBody(String ae) {
            SetExtraHeaders(ae);
        }
        public String GetText() {
            return url;
        }
        public void SetDepth(int ae) {
            depth = ae;
        }
        public int GetDepth() {
            return depth;
        }

        /// <summary>
        /// Adds one header line for depth 1 to 3. For example, depth 2 appends "Depth: 1\r\n", and
        /// depth 0 appends nothing.
        /// </summary>
        private void AppendDepthHeader(TextBuffer2 ae) {
            switch (depth) {
                case 1:
                    ae.Append("Depth: 0\r\n");
                    break;
                case 2:
                    ae.Append("Depth: 1\r\n");
                    break;
                case 3:
                    ae.Append("Depth: infinity\r\n");
                    break;
            }
        }
        public String GetDestinationStream() {
            return user;
        }
        /// <summary>
        /// Stores the normalized user name. PrepareRequest passes it to SetUserName before every
        /// request.
        /// </summary>
        public void SetRequestHeader(String ae) {
            user = StringUtil2.Normalize(ae);
        }
        public String ResetState() {
            return password;
        }
        /// <summary>
        /// Stores the normalized password. PrepareRequest passes it to SetPassword before every
        /// request.
        /// </summary>
        public void SetUserAgent2(String ae) {
            password = StringUtil2.Normalize(ae);
        }
        public String GetIgnoreExtraChars() {
            return RequestContentType;
        }
        /// <summary>
        /// RequestContentType is handed to the base as a file path: by Get2 as the target file and
        /// by Post2 as the source file.
        /// </summary>
        public void SetRequestContentType(String ae) {
            lock (((AuthenticatorSettings)this).a) {
                RequestContentType = StringUtil2.Normalize(ae);
            }
        }
        /// <summary>
        /// A non-null upload source clears RequestContentType, so Post2 then passes an empty source
        /// file path.
        /// </summary>
        public void SetRequestStream(ByteStream ae) {
            SetUploadSource(ae);
            if (ae != null) {
                RequestContentType = "";
            }
        }
        /// <summary>
        /// RequestContentType is cleared only if the base reports a destination stream after the
        /// upload stream has been set.
        /// </summary>
        public void SetRequestByteStream(ByteStream ae) {
            SetUploadStream(ae);
            if (((TransferConnection)this).destinationStream != null) {
                RequestContentType = "";
            }
        }
        /// <summary>
        /// Null is stored as an empty string, so the length checks in Lock, Unlock and
        /// SendCopyOrMove never see null. The three setters that follow use the same rule.
        /// </summary>
        public void SetLockToken(String ae) {
            lockToken = ae != null ? ae : "";
        }
        public String GetHashAlgorithm() {
            return lockToken;
        }
        public void SetLockScope(String ae) {
            lockScope = ae != null ? ae : "";
        }
        public String IsOaepEnabled() {
            return lockScope;
        }
        public void SetLockType(String ae) {
            lockType = ae != null ? ae : "";
        }
        public String IsWrapped() {
            return lockType;
        }
        public void SetLockOwner(String ae) {
            lockOwner = ae != null ? ae : "";
        }
        public String GetLockOwner() {
            return lockOwner;
        }
        /// <summary>
        /// Converts seconds to header form. For example, 300 becomes "Second-300", -1 becomes
        /// "Infinite" and 0 becomes empty, which sends no Timeout header.
        /// </summary>
        public void SetTimeout(int ae) {
            timeout = ae == 0 ? "" : (ae == -1 ? "Infinite" : "Second-" + ae);
        }
        /// <summary>
        /// The reverse of SetTimeout, ignoring case. "Second-300" gives 300, "Infinite" gives -1,
        /// and anything else, including an empty string, gives 0. The number is parsed as a long
        /// and then cast to int.
        /// </summary>
        public int IsFinished() {
            if (timeout.ToLower().StartsWith("second-")) {
                return (int)Int64.Parse(StringUtil2.Substring(timeout, "second-".Length));
            }
            if (timeout.ToLower().Equals("infinite")) {
                return -1;
            }
            return 0;
        }
        public ObjectList GetPort() {
            return Namespaces;
        }
        /// <summary>
        /// The number of namespace declarations in Namespaces.
        /// </summary>
        public int GetPagerId() {
            return Namespaces.Size();
        }
        public void AddNamespace(XmlAttribute ae) {
            Namespaces.Add(ae);
        }
        /// <summary>
        /// Removes declarations whose prefix name equals the argument exactly.
        /// </summary>
        public void RemoveNamespace(String ae) {
            for (int ag = 0; ag < Namespaces.Size(); ag++) {
                if (((XmlAttribute)Namespaces.Get(ag)).GetName().Equals(ae)) {
                    Namespaces.RemoveAt(ag);
                }
            }
        }
        /// <summary>
        /// Ensures some declaration maps to DAV:. If none does, a default one named xmlns is added,
        /// so unprefixed elements in a request body fall in the WebDAV namespace.
        /// </summary>
        protected internal virtual void EnsureDavNamespace() {
            for (int ae = 0; ae < Namespaces.Size(); ae++) {
                XmlAttribute ag = (XmlAttribute)Namespaces.Get(ae);
                if (DavNamespace.Equals(ag.GetValue())) {
                    return;
                }
            }
            Namespaces.Add(new XmlAttribute(DavNamespace, XmlnsPrefix));
        }
        /// <summary>
        /// Builds the attribute text for a root start tag: a space followed by the ToString form of
        /// each declaration, after EnsureDavNamespace has run. A CodedException ends the loop, and
        /// the text built so far is returned.
        /// </summary>
        protected internal String GetContentKeyAlias() {
            TextBuffer2 ae = new TextBuffer2();

            EnsureDavNamespace();

            try {
                for (int ag = 0; ag < Namespaces.Size(); ag++) {
                    XmlAttribute ak = (XmlAttribute)Namespaces.Get(ag);
                    ae.Append(" " + ak.ToString());
                }
            }
            catch (CodedException al) {
            }

            return ae.ToString();
        }
        /// <summary>
        /// Range-checks the index through EnsureProperty before reading from the list.
        /// </summary>
        public DavProperty GetProperty(int ae) {
            EnsureProperty(ae);
            return (DavProperty)properties.Get(ae);
        }
        /// <summary>
        /// An index outside 0 to count-1 throws CodedException 202. A null slot is filled with a
        /// new object before the caller reads it.
        /// </summary>
        internal void EnsureProperty(int ae) {
            if (ae < 0 || ae >= properties.Size()) {
                throw new CodedException(202, "Invalid DAVPropertyIndex.");
            }

            if (properties.Get(ae) == null) {
                properties.Put(new DavCredentials(), ae);
            }
        }
        /// <summary>
        /// Called by the parser at the start of each multistatus response, so properties collected
        /// for one response do not carry over into the next.
        /// </summary>
        internal void GetPostDataAfterNegotiate() {
            properties.Clear();
        }
        public ObjectList GetProperties() {
            return properties;
        }
        public int GetPropertyCount() {
            return properties.Size();
        }
        /// <summary>
        /// Truncates the list when the new size is not larger. Otherwise it appends empty
        /// DavProperty objects up to the size. The parser grows the list by one and then fills the
        /// new last slot.
        /// </summary>
        internal void ResizeProperties(int ae) {
            if (ae <= properties.Size()) {
                properties.SetCount(ae);
            } else {
                for (int ag = properties.Size(); ag < ae; ag++) {
                    properties.Put(new DavProperty());
                }

            }
        }
        public void AddProperty(DavProperty ae) {
            properties.Add(ae);
        }
        public void RemoveProperty(int ae) {
            properties.RemoveAt(ae);
        }
        /// <summary>
        /// Range-checks the index through EnsureResource, which throws CodedException 202 when it
        /// is out of range.
        /// </summary>
        public DavCredentials GetResource(int ae) {
            EnsureResource(ae);
            return (DavCredentials)resources.Get(ae);
        }
        private void EnsureResource(int ae) {
            if (ae < 0 || ae >= GetResourceCount()) {
                throw new CodedException(202, "Invalid DAVResourceIndex.");
            }

            if (resources.Get(ae) == null) {
                resources.Put(new DavCredentials(), ae);
            }
        }
        public ObjectList GetResources() {
            return resources;
        }
        public int GetResourceCount() {
            return resources.Size();
        }
        /// <summary>
        /// Handles two configuration names before deferring to the base. MaxResources is readable
        /// and writable. IsDir is read-only and returns the GetUseSsl value of the resource at the
        /// request's index, range-checked first.
        /// </summary>
        protected internal override String GetContentText(ConfigRequest ae) {
            if (ae.IsNamed("MaxResources")) {
                if (ae.IsRead()) {
                    return (maxResources).ToString() ?? "";
                }
                else {
                    maxResources = ae.GetInt();
                    return "";
                }
            }
            else if (ae.IsNamed("IsDir") && ae.IsRead()) {
                int ak = ae.GetIndex();
                EnsureResource(ak);
                return ((DavCredentials)resources.Get(ak)).GetUseSsl().ToString() ?? "";
            }
            else {
                return base.GetContentText(ae);
            }
        }
        /// <summary>
        /// Returns the first index whose GetValue, which holds the property's local name, matches
        /// ignoring case, or -1 when none matches.
        /// </summary>
        public int FindPropertyIndex(String ae) {
            for (int ag = 0; ag < properties.Size(); ag++) {
                if (StringUtil2.EqualsIgnoreCase(ae, GetProperty(ag).GetValue())) {
                    return ag;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the first property whose local name is empty, or -1 when there is none.
        /// </summary>
        public int FindEmptyPropertyIndex() {
            for (int ae = 0; ae < properties.Size(); ae++) {
                if (StringUtil2.EqualsIgnoreCase("", GetProperty(ae).GetValue())) {
                    return ae;
                }
            }
            return -1;
        }
        /// <summary>
        /// DavProperty stores a property name with SetValue and its content with SetType, the same
        /// way the parser fills them. An existing property with a matching name is updated.
        /// Otherwise a slot with an empty name and empty content is reused. If neither exists, a
        /// new property built from DavNamespace, the name and the content is appended.
        /// </summary>
        public void SetProperty(String ae, String ag) {
            int ak = FindPropertyIndex(ae);

            if (ak == -1) {
                for (int al = 0; al < properties.Size(); al++) {
                    al = FindEmptyPropertyIndex();
                    if (al == -1) {
                        break;
                    }
                    else if (GetProperty(al).GetType().Equals("")) {
                        ak = al;
                        break;
                    }
                }
            }

            if (ak == -1) {
                properties.Put(new DavProperty(DavNamespace, ae, 0, "", ag, ""));
            }
            else {
                GetProperty(ak).SetValue(ae);
                GetProperty(ak).SetType(ag);
            }
        }
        /// <summary>
        /// The first argument becomes the entry's name (its prefix) and the second its value (the
        /// URI), which is the reverse of the XmlAttribute constructor's argument order.
        /// </summary>
        public void AddNamespaceDeclaration(String ae, String ag) {
            Namespaces.Add(new XmlAttribute(ag, ae));
        }
        /// <summary>
        /// Matches names exactly, including case, unlike FindPropertyIndex. It returns the stored
        /// content, or throws CodedException 472 when no property matches.
        /// </summary>
        public String GetPropertyValue(String ae) {
            for (int ag = 0; ag < properties.Size(); ag++) {
                if (GetProperty(ag).GetValue().Equals(ae)) {
                    return GetProperty(ag).GetType();
                }
            }

            throw new CodedException(ErrorNoSuchProperty, "No such property: " + ae + ".");
        }
        public override void Reinitialize() {
            ResetState11();
        }
        /// <summary>
        /// Resets the base through OnReset, then clears the request fields, depth, overwrite,
        /// properties and Namespaces. lockType ends empty, so a later LOCK sends no locktype
        /// element unless SetLockType is called. resources, maxResources, user and password are
        /// left unchanged.
        /// </summary>
        protected internal void ResetState11() {
            OnReset();
            url = (copyBody = lockToken = lockScope = lockType = (lockOwner = (timeout = "")));
            RequestContentType = "";
            depth = 0;
            overwrite = false;
            properties.Clear();
            Namespaces.Clear();
        }
        public void SetOverwrite(Boolean ae) {
            overwrite = ae;
        }
        public bool GetOverwrite() {
            return overwrite;
        }
        /// <summary>
        /// With no lock token, LOCK sends a lockinfo body to create a lock. With a token, it sends
        /// only an If header and no body, which asks the server to refresh that lock. A 200 reply
        /// is parsed, and lockType, lockScope, lockOwner, timeout and lockToken are overwritten
        /// from the activelock element. Fields that are absent are cleared, except that a missing
        /// locktoken href throws 476. Any status other than 200 throws 9999.
        /// </summary>
        public void Lock(String ae) {
            TextBuffer2 ag = CreateRequest();

            AppendDepthHeader(ag);
            if (timeout.Length > 0) {
                ag.Append("Timeout: ").Append(timeout).Append("\r\n");
            }
            if (lockToken.Length > 0) {
                ag.Append("If: (<").Append(lockToken).Append(">)\r\n");
            }

            PrepareRequest();
            SetUrl(ae);
            SetOverrideMethod("LOCK");
            SetExtraHeaders(ag.ToString());

            if (lockToken.Length == 0) {
                SetPostData(StringUtil2.GetLatin1Bytes(BuildLockInfo()));
            }

            // The method override and body are cleared even when Perform throws, so the next
            // request on this object does not inherit LOCK or its lockinfo body.
            try {
                Perform(2);
            }
            finally {
                SetOverrideMethod("");
                SetPostData(AuthenticatorSettings.EmptyBytes);
            }

            if (ParseStatusCode(GetStatusLine()).Equals("200")) {
                XmlMarkupParser ak = new XmlMarkupParser(null, ((AuthenticatorSettings)this).a);

                ak.WriteFragment(ArticleFormatter.GetString(GetResponseBody()), true);

                // The trailing [1] selects the first child of locktype, whose local name (for
                // example write) is stored rather than its text.
                if (ak.HasXPathMatch("/prop/lockdiscovery/activelock/locktype/[1]")) {
                    ak.ValidateXPath("/prop/lockdiscovery/activelock/locktype/[1]");
                    lockType = ak.GetNodeLocalName();
                }
                else {
                    lockType = "";
                }

                if (ak.HasXPathMatch("/prop/lockdiscovery/activelock/lockscope/[1]")) {
                    ak.ValidateXPath("/prop/lockdiscovery/activelock/lockscope/[1]");
                    lockScope = ak.GetNodeLocalName();
                }
                else {
                    lockScope = "";
                }

                // The owner href and the timeout are taken from the matched node through
                // GetCurrentNodeName, unlike type and scope, which use GetNodeLocalName.
                if (ak.HasXPathMatch("/prop/lockdiscovery/activelock/owner/href")) {
                    ak.ValidateXPath("/prop/lockdiscovery/activelock/owner/href");
                    lockOwner = ak.GetCurrentNodeName();
                }
                else {
                    lockOwner = "";
                }

                if (ak.HasXPathMatch("/prop/lockdiscovery/activelock/timeout")) {
                    ak.ValidateXPath("/prop/lockdiscovery/activelock/timeout");
                    timeout = ak.GetCurrentNodeName();
                }
                else {
                    timeout = "";
                }

                if (ak.HasXPathMatch("/prop/lockdiscovery/activelock/locktoken/href")) {
                    ak.ValidateXPath("/prop/lockdiscovery/activelock/locktoken/href");
                    lockToken = ak.GetCurrentNodeName();
                }
                else {
                    throw new CodedException(476, "Server did not return a locktokens value.");
                }
            }
            else {
                throw new CodedException(9999, "Unknown server response: " + GetStatusLine() + ".");
            }
        }
        /// <summary>
        /// A token T is sent as "Lock-Token: &lt;T&gt;". With no token, the request goes out
        /// without that header. lockToken keeps its value after the call.
        /// </summary>
        public void Unlock(String ae) {
            TextBuffer2 ag = CreateRequest();

            if (lockToken.Length > 0) {
                ag.Append("Lock-Token: <").Append(lockToken).Append(">\r\n");
            }

            PrepareRequest();
            SetExtraHeaders(ag.ToString());
            SetUrl(ae);
            SetOverrideMethod("UNLOCK");

            try {
                Perform(2);
            }
            finally {
                SetOverrideMethod("");
            }
        }
        /// <summary>
        /// Only a 207 status raises an error here (471). Other statuses return normally and can be
        /// read from the status line.
        /// </summary>
        public void MakeCollection(String ae) {
            PrepareRequest();
            SetExtraHeaders(CreateRequest().ToString());
            SetUrl(ae);
            SetOverrideMethod("MKCOL");

            try {
                Perform(2);
            }
            finally {
                SetOverrideMethod("");
            }
            if (ParseStatusCode(GetStatusLine()).Equals("207")) {
                throw new CodedException(471, "Server error: " + GetStatusLine());
            }
        }
        /// <summary>
        /// RequestContentType is handed to the base as the target file for the duration of the GET
        /// and reset to empty in finally, even if the request fails.
        /// </summary>
        public void Get2(String ae) {
            try {
                PrepareRequest();
                ((TransferConnection)this).SetTargetFile(RequestContentType);
                SetExtraHeaders(CreateRequest().ToString());
                SetUrl(ae);

                Perform(1);
            }
            finally {
                ((TransferConnection)this).SetTargetFile("");
            }
        }
        /// <summary>
        /// Sends the given bytes through the base Post method. The body is cleared afterwards so
        /// later requests do not resend it.
        /// </summary>
        public void Put(String ae, byte[] ag) {
            PrepareRequest();
            SetPostData(ag);
            SetExtraHeaders(CreateRequest().ToString());

            try {
                base.Post(ae);
            }
            finally {
                SetPostData(AuthenticatorSettings.EmptyBytes);
            }
        }

        /// <summary>
        /// RequestContentType serves as the source file path for the base Put call and is cleared
        /// in finally.
        /// </summary>
        public void Post2(String ae) {
            try {
                PrepareRequest();
                ((TransferConnection)this).SetSourceFilePath(RequestContentType);
                SetExtraHeaders(CreateRequest().ToString());

                base.Put(ae);
            }
            finally {
                ((TransferConnection)this).SetSourceFilePath("");
            }
        }
        /// <summary>
        /// COPY and MOVE share SendCopyOrMove and differ only in the method name.
        /// </summary>
        public void Copy(String ae, String ag) {
            SendCopyOrMove("COPY", ae, ag);
        }
        public void Move(String ae, String ag) {
            SendCopyOrMove("MOVE", ae, ag);
        }
        /// <summary>
        /// Like MakeCollection, this raises 471 only on a 207 status.
        /// </summary>
        public void Delete2(String ae) {
            PrepareRequest();
            SetExtraHeaders(CreateRequest().ToString());
            SetUrl(ae);
            SetOverrideMethod("DELETE");

            try {
                Perform(2);
            }
            finally {
                SetOverrideMethod("");
            }

            if (ParseStatusCode(GetStatusLine()).Equals("207")) {
                throw new CodedException(471, "Server error: " + GetStatusLine());
            }
        }
        /// <summary>
        /// Requests property names only. The DAV prefix is computed before GetContentKeyAlias can
        /// add a default DAV: declaration, so with no declarations the elements are unprefixed and
        /// that default declaration covers them.
        /// </summary>
        public void PropFindNames(String ae) {
            String ag = GetDavPrefix();
            String ak = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<" + ag + PropFindElement + GetContentKeyAlias() + ">" + "<" + ag + "propname/>" + "</" + ag + "propfind>";

            SendRequest(ae, "PROPFIND", ak);
        }
        /// <summary>
        /// The body lists the properties already in the list, or asks for allprop when the list is
        /// empty.
        /// </summary>
        public void PropFindAll(String ae) {
            SendRequest(ae, "PROPFIND", BuildPropFind());
        }
        /// <summary>
        /// The body is built before SendRequest runs, because SendRequest clears properties and
        /// Namespaces before sending.
        /// </summary>
        public void PropPatch(String ae) {
            SendRequest(ae, "PROPPATCH", BuildPropertyUpdate());
        }
        /// <summary>
        /// An empty PROPFIND body. The parser reports each propstat as a resource, and the
        /// resources list is rebuilt from scratch for each listing.
        /// </summary>
        public void FindResources(String ae) {
            IsResourceListing = true;
            resources.Clear();
            SendRequest(ae, "PROPFIND", "");
            IsResourceListing = false;
        }
        /// <summary>
        /// Starts with the url text and adds "Cache-Control: no-cache" when a proxy host is
        /// configured.
        /// </summary>
        protected internal TextBuffer2 CreateRequest() {
            TextBuffer2 ae = new TextBuffer2(url);

            if (GetProxy().GetHost().Length > 0) {
                ae.Append("Cache-Control: no-cache\r\n");
            }
            return ae;
        }
        /// <summary>
        /// For example, with depth 3, overwrite on and token T, the headers are Destination,
        /// "Depth: infinity", "Overwrite: T" and "If: (&lt;T&gt;)". The destination is written as
        /// given, and 207 raises 471.
        /// </summary>
        private void SendCopyOrMove(String ae, String ag, String ak) {
            TextBuffer2 al = CreateRequest();
            al.Append("Destination: ").Append(ak).Append("\r\n");
            AppendDepthHeader(al);

            if (overwrite) {
                al.Append("Overwrite: ").Append("T").Append("\r\n");
            }

            if (lockToken.Length > 0) {
                al.Append("If: (<").Append(lockToken).Append(">)\r\n");
            }

            if (copyBody.Length > 0) {
                SetPostData(StringUtil2.GetLatin1Bytes(copyBody));
            }

            PrepareRequest();
            SetOverrideMethod(ae);
            SetUrl(ag);
            SetExtraHeaders(al.ToString());

            try {
                Perform(2);
            }
            finally {
                SetOverrideMethod("");
            }

            if (ParseStatusCode(GetStatusLine()).Equals("207")) {
                throw new CodedException(471, "Server error: " + GetStatusLine());
            }
        }
        /// <summary>
        /// exclusive, shared and write get the DAV prefix; other scope or type values are written
        /// as given. With prefix "D:" and scope exclusive, the result is
        /// &lt;D:lockscope&gt;&lt;D:exclusive/&gt;&lt;/D:lockscope&gt;. The owner href is always
        /// written, even when lockOwner is empty.
        /// </summary>
        private String BuildLockInfo() {
            TextBuffer2 ae = new TextBuffer2();
            String ag = GetDavPrefix();

            ae.Append(XmlDeclaration).Append("<" + ag + "lockinfo" + GetContentKeyAlias() + ">");

            if (lockScope.Length > 0) {
                String ak = lockScope;

                if (ak.Equals(ScopeExclusive) || ak.Equals(ScopeShared)) {
                    ak = ag + ak;
                }

                ae.Append("<" + ag + "lockscope>")
                       .Append("<")
                       .Append(ak)
                       .Append("/>")
                       .Append("</" + ag + "lockscope>");
            }

            if (lockType.Length > 0) {
                String al = lockType;

                if (al.Equals(LockTypeWrite)) {
                    al = ag + al;
                }

                ae.Append("<" + ag + "locktype>")
                       .Append("<")
                       .Append(al)
                       .Append("/>")
                       .Append("</" + ag + "locktype>");
            }

            ae.Append("<" + ag + "owner>")
                   .Append("<" + ag + "href>")
                		.Append(lockOwner)
                       .Append("</" + ag + "href>")
                       .Append("</" + ag + "owner>");
            ae.Append("</" + ag + "lockinfo>");

            return ae.ToString();
        }
        /// <summary>
        /// Returns the last non-default prefix bound to DAV: with a colon, for example "D:". It
        /// returns empty when DAV: is declared only as the default namespace or not at all.
        /// </summary>
        protected internal virtual String GetDavPrefix() {
            String ae = "";

            for (int ag = 0; ag < Namespaces.Size(); ag++) {
                XmlAttribute ak = (XmlAttribute)Namespaces.Get(ag);

                if (ak.GetValue().Equals(DavNamespace) && ak.GetName().Length > 0 && !ak.GetName().Equals(XmlnsPrefix)) {
                    ae = ((XmlAttribute)Namespaces.Get(ag)).GetName() + ":";
                }
            }
            return ae;
        }
        /// <summary>
        /// With no properties, the body asks for allprop. Otherwise each property becomes an empty
        /// element. Its prefix comes from the namespace URI in GetName, or from the DAV prefix when
        /// that is empty, and its local name comes from GetValue. A property with URI urn:x
        /// declared as x and local name color gives &lt;x:color/&gt;.
        /// </summary>
        private String BuildPropFind() {
            TextBuffer2 ae = new TextBuffer2();

            ae.Append(XmlDeclaration);
            String ag = GetDavPrefix();
            ae.Append("<" + ag + PropFindElement + GetContentKeyAlias() + ">");

            if (properties.Size() == 0) {
                ae.Append("<" + ag + AllPropElement + "/>");
            }
            else {
                ae.Append("<" + ag + "prop>");

                for (int ak = 0; ak < properties.Size(); ak++) {
                    DavProperty al = GetProperty(ak);

                    ae.Append("<")
                           .Append(al.GetName().Length > 0 ? GetNamespacePrefix(al.GetName()) : ag)
                           .Append(al.GetValue() + "/>");
                }

                ae.Append("</" + ag + "prop>");
            }

            ae.Append("</" + ag + "propfind>");
            return ae.ToString();
        }
        /// <summary>
        /// Returns the first non-default prefix declared for the URI, with a colon. A URI with no
        /// prefix gives empty, so its element is written unprefixed.
        /// </summary>
        private String GetNamespacePrefix(String ae) {
            for (int ag = 0; ag < Namespaces.Size(); ag++) {
                XmlAttribute ak = (XmlAttribute)Namespaces.Get(ag);

                if (ak.GetValue().Equals(ae) && !ak.GetName().Equals(XmlnsPrefix))
                    return ak.GetName() + ":";
            }

            return "";
        }
        /// <summary>
        /// Each property with a non-zero order gets its own set or remove block. Properties with
        /// order 0 are skipped, and if all are skipped, 477 is thrown. With prefix D:, order 1,
        /// local name displayname and content Report, the block is
        /// &lt;D:set&gt;&lt;D:prop&gt;&lt;D:displayname&gt;Report&lt;/D:displayname&gt;&lt;/D:prop&gt;&lt;/D:set&gt;.
        /// </summary>
        private string BuildPropertyUpdate() {
            TextBuffer2 ae = new TextBuffer2();
            string ag = GetDavPrefix();

            ae.Append(XmlDeclaration);
            ae.Append("<" + ag + PropertyUpdateElement + GetContentKeyAlias() + ">");

            Boolean ak = false;

            for (int al = 0; al < properties.Size(); al++) {
                int an = GetProperty(al).GetOrder();

                if (an != 0) {
                    ak = true;

                    DavProperty ao = GetProperty(al);

                    // Orders other than 0, 1 and 2 fall outside PatchOperations, and the array
                    // access throws.
                    ae.Append("<" + ag + PatchOperations[an] + ">")
                       .Append("<" + ag + "prop>")
                       .Append("<")
                       .Append(ao.GetName().Length > 0 ? GetNamespacePrefix(ao.GetName()) : ag)
                       .Append(ao.GetValue());

                    // The content is inserted as it stands, in the same raw form the parser stores
                    // from a reply. Empty content gives a self-closing element, which is what a
                    // remove block needs.
                    if (ao.GetType().Length > 0) {
                        ae.Append(">" + ao.GetType() + "</")
                               .Append(ao.GetName().Length > 0 ? GetNamespacePrefix(ao.GetName()) : ag)
                               .Append(ao.GetValue() + ">");
                    }
                    else {
                        ae.Append("/>");
                    }

                    ae.Append("</" + ag + "prop>")
                           .Append("</" + ag + PatchOperations[an] + ">");
                }
            }

            if (!ak) {
                throw new CodedException(477, "PatchProperties cannot be performed when no property operations are specified.");
            }

            ae.Append("</" + ag + PropertyUpdateElement + ">");
            return ae.ToString();
        }
        /// <summary>
        /// The body has already been built by the caller, because properties and Namespaces are
        /// cleared here before Perform. The parser refills both from the reply, so the declarations
        /// used by the body are replaced by those of the response. The body string is encoded as
        /// Latin-1 bytes, and parseMode is 1 only while Perform runs.
        /// </summary>
        protected internal void SendRequest(String ae, String ag, String ak) {
            PrepareRequest();

            TextBuffer2 al = CreateRequest();
            AppendDepthHeader(al);
            SetExtraHeaders(al.ToString());
            SetContentType("text/xml; charset=\"utf-8\"");
            SetOverrideMethod(ag);
            SetUrl(ae);
            SetPostData(StringUtil2.GetLatin1Bytes(ak));
            parseMode = 1;
            properties.SetCount(0);
            Namespaces.Clear();
            parser.FinishDocument();

            try {
                Perform(2);
            }
            finally {
                SetPostData(AuthenticatorSettings.EmptyBytes);
                SetOverrideMethod("");
                parseMode = 0;
            }
        }
        /// <summary>
        /// The base class's GetDestinationStream value and a clone of the proxy settings are read
        /// before OnReset and reapplied after it, together with the user name and password. If
        /// cloning throws, the proxy is not reapplied.
        /// </summary>
        protected internal void PrepareRequest() {
            ProxySettings ae = null;
            String ag = base.GetDestinationStream();

            try {
                ae = (ProxySettings)GetProxy().Clone();
            }
            catch (Exception ak) {
            }

            OnReset();
            SetAuthorizationValue(ag);
            SetUserName(user);
            SetPassword(password);

            if (ae != null) {
                SetProxy(ae);
            }
        }

        /// <summary>
        /// Every chunk is forwarded to events first. Only chunks of kind 1, during SendRequest,
        /// with a 2xx status are decoded as UTF-8 and fed to the parser. CodedExceptions from the
        /// parser and from the status check are caught here, so they do not escape this callback.
        /// </summary>
        public override void OnChunk(int ae, long ag, byte[] ak) {
            if (events != null) {
                events.Dm(ae, ag, progressTrackers[ae].j(ag), ak);
            }

            try {
                if (ae == 1 && parseMode == 1 && ParseStatusCode(GetStatusLine()).StartsWith("2")) {
                    try {
                        String al = StringUtil2.DecodeUtf8(ak);
                        parser.AppendText(al);
                    }
                    catch (CodedException an) {
                        y(an);
                    }
                }
            }
            catch (CodedException ao) {
            }
        }
        /// <summary>
        /// This override and the ones after it forward base notifications to events when one was
        /// supplied, and do nothing otherwise.
        /// </summary>
        public override void OnDeliverSm(String ae, int ag, String ak, String al) {
            if (events != null) {
                events.IG(ae, ag, ak);
            }
        }
        public override void OnBound(int ae, String ag) {
            if (events != null) {
                events.aS(ae, ag);
            }
        }
        /// <summary>
        /// Runs the base handling before notifying events.
        /// </summary>
        public override void OnDisconnected(int ae, String ag) {
            base.OnDisconnected(ae, ag);

            if (events != null) {
                events.aW(ae, ag);
            }
        }
        /// <summary>
        /// Header and cookie notifications are forwarded only under an extra condition on the base
        /// state.
        /// </summary>
        public override void NotifyHeader(String ae, String ag) {
            if (events != null && ((AuthenticatorSettings)this).o == null) {
                events.lU(ae, ag);
            }
        }
        public override void NotifyRedirect(String ae, Boolean[] ag) {
            if (events != null) {
                events.lR(ae, ag);
            }
        }
        public override void NotifyResponseStatus(String ae, int ag, String ak) {
            if (events != null) {
                events.Io(ae, ag, ak);
            }
        }
        public override void NotifyDebug(int ae, String ag, String ak) {
            if (events != null) {
                events.Ie(ae, ag, ak);
            }
        }
        public override void OnProgressStep(int ae) {
            if (events != null) {
                events.fI(ae);
            }
        }
        public override void OnFinished(int ae) {
            if (events != null) {
                events.fC(ae);
            }
        }
        public override void OnStatus(int ae, String ag) {
            if (events != null) {
                events.az(ae, ag);
            }
        }
        public override void NotifyCookie(String ae, String ag, String ak, String al, String an, Boolean ao) {
            if (events != null && ((AuthenticatorSettings)this).o == null) {
                events.RT(ae, ag, ak, al, an, ao);
            }
        }
        /// <summary>
        /// Called by the parser once per response in property mode, with the href and the raw XML
        /// captured for that response.
        /// </summary>
        public void OnPropertyValue(String ae, String ag) {
            if (events != null) {
                events.lD(ae, ag);
            }
        }
        /// <summary>
        /// The resource is stored only while the cap allows it, but the event fires either way. For
        /// example, with maxResources 2, a third resource is not stored but is still reported.
        /// </summary>
        public virtual void OnResourceFound(String ae, String ag, String ak, String al, String an, String ao, Boolean ap) {
            if (maxResources == -1 || (maxResources > 0 && resources.Size() < maxResources)) {
                DavCredentials au = new DavCredentials(ae, ag, ak, al, an, ao, ap);
                resources.Put(au);
            }

            if (events != null) {
                events.Rm(ae, ag, ak, al, an, ao);
            }
        }
        /// <summary>
        /// Indexed by a property's order: 1 gives set, 2 gives remove, and 0 is never written
        /// because such properties are skipped.
        /// </summary>
        private static String[] PatchOperations = {
                    "",
                    "set",
                    "remove"
            };
    }
}

namespace App.Messaging {

    /// <summary>
    /// Streaming multistatus parser driven by state: 0 before multistatus, 1 inside it, 2 inside a
    /// response, 3 inside a propstat and 4 inside prop. skipDepth counts open elements being
    /// ignored, and inside prop it also tracks how deep the current property element is nested.
    /// </summary>
    internal sealed class DavMultiStatusParser : XmlMarkupParser {
        private const int StateInitial = 0;
        private const int StateMultiStatus = 1;
        private const int StateResponse = 2;
        private const int StatePropStat = 3;
        private const int StateProp = 4;
        /// <summary>
        /// Set when a DAV:collection element closes one level inside a property during a resource
        /// listing, and cleared at each propstat end.
        /// </summary>
        private bool isCollection = false;
        private DavClient client;
        private int state;
        private int skipDepth;
        /// <summary>
        /// The buffer that OnText appends to. It is null when text is being ignored and is reset on
        /// every element start, so text after a nested child is not collected.
        /// </summary>
        private TextBuffer2 currentText = null;
        /// <summary>
        /// Raw text of the current property element. It starts with a rebuilt start tag and is then
        /// extended character by character in AppendText.
        /// </summary>
        private TextBuffer2 propertyXml = null;
        /// <summary>
        /// Raw text of the current response element, captured the same way and handed to
        /// OnPropertyValue when the response ends.
        /// </summary>
        private ByteBuffer4 responseXml = null;
        private TextBuffer2 href = new TextBuffer2();
        private TextBuffer2 status = new TextBuffer2();
        private TextBuffer2 responseDescription = new TextBuffer2();
        private TextBuffer2 displayName = new TextBuffer2();
        private TextBuffer2 contentLanguage = new TextBuffer2();
        private TextBuffer2 contentLength = new TextBuffer2();
        private TextBuffer2 contentType = new TextBuffer2();
        private TextBuffer2 lastModified = new TextBuffer2();
        /// <summary>
        /// The property count when the current propstat began, so status labels apply only to
        /// properties added inside that propstat. -1 means no propstat is open.
        /// </summary>
        private int firstPropertyIndex = -1;
        /// <summary>
        /// Parallel lists of the prefixes and URIs that are in scope, kept in step by
        /// OnNamespaceDeclared and OnNamespaceEnd.
        /// </summary>
        private ObjectList namespacePrefixes = new ObjectList();
        private ObjectList namespaceUris = new ObjectList();
        /// <summary>
        /// A snapshot of the attributes of the element last passed to BuildNamespaceAttributes,
        /// used to build the property summary when that property closes.
        /// </summary>
        private ObjectList elementAttributes = new ObjectList();
        /// <summary>
        /// No DOM is built. The element stack stays enabled for the base parser.
        /// </summary>
        internal DavMultiStatusParser(DavClient ae, Object ag) : base(null, ag) {
            client = ae;
            SetBuildDom(false);
            SetElementStackEnabled(true);
        }
        /// <summary>
        /// Each character is copied into propertyXml and responseXml before the base parser sees
        /// it. A buffer created in a callback therefore collects only characters fed after it was
        /// created, which is why the start tag is rebuilt when the buffer is created.
        /// </summary>
        public override void AppendText(String ae) {
            if (ae == null || ae.Length == 0) {
                return;
            }

            for (int ag = 0; ag < ae.Length; ag++) {
                char ak = ae[ag];

                if (propertyXml != null) {
                    propertyXml.Append(ak);
                }

                if (responseXml != null) {
                    responseXml.AppendInt(ak);
                }

                base.AppendText(StringUtil2.Substring(ae, ag, ag + 1));
            }
        }
        /// <summary>
        /// Rebuilds xmlns attributes for every in-scope declaration, plus the current element's own
        /// attributes, so a captured fragment carries its namespaces. Prefix D with URI DAV: gives
        /// xmlns:D="DAV:", and an empty prefix gives xmlns="DAV:".
        /// </summary>
        private string BuildNamespaceAttributes() {
            TextBuffer2 ae = new TextBuffer2();

            for (int ag = 0; ag < namespacePrefixes.Size(); ag++) {
                try {
                    ae.Append(((String)namespacePrefixes.Get(ag)).Length > 0 ? " xmlns:" : " xmlns").Append((String)namespacePrefixes.Get(ag)).Append("=\"").Append((String)namespaceUris.Get(ag)).Append("\"");
                }
                catch (Exception ak) {
                }
            }

            for (int al = 0; al < Attributes.Size(); al++) {
                XmlAttribute2 an = (XmlAttribute2)Attributes.Get(al);

                try {
                    ae.Append(" ").Append(an.GetLocalName()).Append("=\"").Append(an.GetRawValue()).Append("\"");
                }
                catch (CodedException ao) {
                    ((AuthenticatorSettings)this).y(ao);
                }
            }

            elementAttributes = (ObjectList)Attributes.Clone();

            return ae.ToString();
        }
        /// <summary>
        /// The namespace URI and local name are joined for matching, for example "DAV:" plus
        /// "response" gives "DAV:response".
        /// </summary>
        public override void OnElementStart(String ae, String ag, String ak, Boolean al) {
            currentText = null;

            // Outside prop, an element inside an ignored subtree only raises the count. Inside
            // prop, nesting is handled by case 4.
            if (skipDepth > 0 && state != 4) {
                skipDepth++;
                return;
            }

            String an = ae + ag;

            switch (state) {
                case 0:// initial
                    if (an.Equals("DAV:multistatus")) {
                        state = 1;
                    }
                    else {
                        skipDepth++;
                    }

                    break;
                case 1:// inside multistatus
                    // A new response clears the client's properties and starts capturing its raw
                    // XML from a rebuilt start tag.
                    if (an.Equals("DAV:response")) {
                        state = 2;
                        client.GetPostDataAfterNegotiate();
                        responseXml = new ByteBuffer4();
                        href = new TextBuffer2();
                        responseXml.AppendString("<").AppendString(ak).AppendString(BuildNamespaceAttributes()).AppendString(">");
                    }
                    else {
                        skipDepth++;
                    }

                    break;
                case 2:// inside response
                    // href and status still raise skipDepth below, so their end tags are absorbed
                    // by the early return in OnElementEnd, while currentText keeps collecting
                    // their text.
                    if (an.Equals("DAV:href")) {
                        currentText = href;
                    }
                    else if (an.Equals("DAV:propstat")) {
                        state = 3;
                        // Records where this propstat's properties will start in the list.
                        firstPropertyIndex = client.GetPropertyCount();
                        status = new TextBuffer2();
                        break;
                    }

                    skipDepth++;
                    break;
                case 3:	// inside propstat
                    if (an.Equals("DAV:status")) {
                        currentText = status;
                    }
                    else if (an.Equals("DAV:prop")) {
                        // Entering prop does not raise skipDepth, so the prop end tag arrives with
                        // skipDepth 0 and returns the parser to state 3.
                        state = 4;
                        break;
                    }
                    else if (an.Equals("DAV:responsedescription")) {
                        currentText = responseDescription;
                    }

                    skipDepth++;
                    break;
                case 4:	// inside prop
                    // skipDepth 0 here means the element is a property itself rather than
                    // something nested inside one.
                    if (skipDepth == 0) {
                        // In resource mode, only five known properties get a fresh text buffer,
                        // and any other property's text is ignored.
                        if (client.IsResourceListing) {
                            if (an.Equals("DAV:displayname")) {
                                currentText = new TextBuffer2();
                            }
                            else if (an.Equals("DAV:getcontentlanguage")) {
                                currentText = new TextBuffer2();
                            }
                            else if (an.Equals("DAV:getcontentlength")) {
                                currentText = new TextBuffer2();
                            }
                            else if (an.Equals("DAV:getcontenttype")) {
                                currentText = new TextBuffer2();
                            }
                            else if (an.Equals("DAV:getlastmodified")) {
                                currentText = new TextBuffer2();
                            }
                        }
                        else {
                            // In property mode, the capture starts with the rebuilt start tag. For
                            // an empty element, the flag closes the tag with "/>".
                            propertyXml = new TextBuffer2();
                            propertyXml.Append("<").Append(ak).Append(BuildNamespaceAttributes()).Append(al ? "/>" : ">");
                        }
                    }

                    // Always raised, so the matching end tag can tell a property closing
                    // (skipDepth falls back to 0) from its children closing.
                    skipDepth++;
                    break;
            }
        }
        public override void OnElementEnd(String ae, String ag, String ak, Boolean al) {
            if (skipDepth > 0 && state != 4) {
                skipDepth--;
                return;
            }

            switch (state) {
                case 0:
                    break;
                case 1:
                    // Closing multistatus returns the parser to its initial state.
                    state = 0;
                    break;
                case 2:
                    // Closing a response reports its href and raw XML in property mode, then drops
                    // both buffers.
                    state = 1;

                    if (!client.IsResourceListing) {
                       client.OnPropertyValue(href.ToString(), responseXml.ToRawString());
                    }

                    href = null;
                    responseXml = null;
                    break;
                case 3:
                    // Closing a propstat either reports one resource from the buffers filled
                    // inside prop or applies the status text to this propstat's properties.
                    state = 2;

                    if (client.IsResourceListing) {
                        client.OnResourceFound(href.ToString(), displayName.ToString(), contentLanguage.ToString(), contentLength.ToString(), contentType.ToString(), lastModified.ToString(), isCollection);
                    }
                    else {
                        try {
                            string aq = GetStatusCode(status.ToString());
                            string ar = GetStatusReason(status.ToString());

                            // For a status other than 200, any response description is appended.
                            // For example, reason Not Found with description "gone" gives "Not
                            // Found: gone".
                            if (!aq.Equals("200") && responseDescription.Length > 0) {
                                ar = ar + ": " + responseDescription.ToString();
                            }

                            if (firstPropertyIndex > -1 && status.Length > 0) {
                                for (int rt = firstPropertyIndex; rt < client.GetPropertyCount(); rt++) {
                                    client.GetProperty(rt).SetLabel(ar);
                                }
                            }
                        }
                        catch (CodedException at) {
                        }
                    }

                    // Per-propstat buffers are replaced so the next propstat starts empty.
                    displayName = new TextBuffer2();
                    contentLanguage = new TextBuffer2();
                    contentLength = new TextBuffer2();
                    contentType = new TextBuffer2();
                    lastModified = new TextBuffer2();
                    isCollection = false;
                    firstPropertyIndex = -1;
                    status = new TextBuffer2();
                    break;
                case 4:
                    // skipDepth 0 means prop itself is closing.
                    if (skipDepth == 0) {
                        state = 3;
                    }
                    else {
                        skipDepth--;

                        // The property element has just closed.
                        if (skipDepth == 0) {
                            string au = ae + ag;

                            try {
                                if (client.IsResourceListing) {
                                    if (au.Equals("DAV:displayname"))
                                        displayName = currentText;
                                    else if (au.Equals("DAV:getcontentlanguage"))
                                        contentLanguage = currentText;
                                    else if (au.Equals("DAV:getcontentlength"))
                                        contentLength = currentText;
                                    else if (au.Equals("DAV:getcontenttype"))
                                        contentType = currentText;
                                    else if (au.Equals("DAV:getlastmodified"))
                                        lastModified = currentText;
                                }
                                else {
                                    // The list grows by one and the new last slot is filled. The
                                    // summary joins attributes as prefix:local="raw", separated by
                                    // spaces. The local name is stored with SetValue and the
                                    // namespace URI, resolved from the qualified name's prefix,
                                    // with SetName.
                                    int aw = client.GetPropertyCount();
                                    client.ResizeProperties(aw + 1);
                                    DavProperty ax = client.GetProperty(aw);
                                    String be = "";

                                    for (int bf = 0; bf < elementAttributes.Size(); bf++) {
                                        if (bf > 0) {
                                            be += " ";
                                        }
                                        XmlAttribute2 bo = (XmlAttribute2)elementAttributes.Get(bf);
                                        be = be + bo.GetPrefix() + ":" + bo.GetLocalName() + "=\"" + bo.GetRawValue() + "\"";
                                    }
                                    elementAttributes.Clear();
                                    // A qualified name "D:displayname" gives prefix D. A name
                                    // without a colon gives an empty prefix, which is looked up
                                    // the same way.
                                    String bg = ak.IndexOf(":") >= 0 ? StringUtil2.Substring(ak, 0, ak.IndexOf(":")) : "";
                                    ax.SetSummary(be);
                                    ax.SetValue(ag);
                                    ax.SetName(ResolveNamespace(bg));
                                    String bk = propertyXml.ToString();
                                    // The content is the text between the first '>' and the last
                                    // '<' of the capture. "<D:displayname>Report</D:displayname>"
                                    // gives Report, and a self-closing element gives no content.
                                    int bl = bk.IndexOf(">") + 1;
                                    int bn = bk.LastIndexOf("<");

                                    if (bl > 0 && bn > bl) {
                                        ax.SetType(StringUtil2.Substring(bk, bl, bn));
                                    }

                                    propertyXml = null;
                                }
                            }
                            catch (CodedException bm) {
                            }
                        }
                        else if (skipDepth == 1 && client.IsResourceListing && (ae + ag).Equals("DAV:collection")) {
                            isCollection = true;
                        }
                    }

                    break;
            }
        }
        /// <summary>
        /// Resolves the five predefined XML entities and decimal character references, for example
        /// "#65" becomes 'A'. A hex reference such as "#x41" fails Int32.Parse, and any unknown
        /// name is kept as written, for example "&amp;#x41;".
        /// </summary>
        public override void OnEntityResolved(String ae, TextBuffer2 ag) {
            ag.SetLength(0);

            if (ae.Equals("lt")) {
                ag.Append("<");
            }
            else if (ae.Equals("gt")) {
                ag.Append(">");
            }
            else if (ae.Equals("amp")) {
                ag.Append("&");
            }
            else if (ae.Equals("apos")) {
                ag.Append("'");
            }
            else if (ae.Equals("quot")) {
                ag.Append("\"");
            }
            else if (ae.StartsWith("#")) {
                try {
                   char ak = (char)Int32.Parse(StringUtil2.Substring(ae, 1));
                    ag.Append(ak);
                }
                catch (Exception al) {
                }
            }

            if (ag.Length == 0) {
                ag.Append("&" + ae + ";");
            }
        }
        /// <summary>
        /// Returns the URI of the client declaration whose name equals the prefix, or empty when
        /// none matches.
        /// </summary>
        private String ResolveNamespace(String ae) {
            for (int ag = 0; ag < client.GetPort().F(); ag++) {
                XmlAttribute ak = (XmlAttribute)client.GetPort().s(ag);

                if (ak.GetName().Equals(ae)) {
                    return ak.GetValue();
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the second token of the status text, or 200 when tokenizing throws, so a missing
        /// status counts as success.
        /// </summary>
        protected internal String GetStatusCode(String ae) {
            PathSplitter ag = new PathSplitter(ae);

            try {
                ag.NextToken();
                return ag.NextToken();
            }
            catch (Exception ak) {
                return "200";
            }
        }
        /// <summary>
        /// Returns the text after the status code and the character that follows it. If the code
        /// token is 404 in "HTTP/1.1 404 Not Found", the result is Not Found. If tokenizing throws,
        /// the result is OK.
        /// </summary>
        protected internal String GetStatusReason(String ae) {
            PathSplitter ag = new PathSplitter(ae);

            try {
                ag.NextToken();
                string ak = ag.NextToken();
                return StringUtil2.Substring(ae, ae.IndexOf(ak) + ak.Length + 1);
            }
            catch (Exception al) {
                return "OK";
            }
        }
        /// <summary>
        /// A URI not yet in the client's Namespaces is added there under its prefix. Locally, a
        /// prefix already in scope has its URI replaced; otherwise it is appended to the parallel
        /// lists.
        /// </summary>
        public override void OnNamespaceDeclared(String ae, String ag) {
            ObjectList ak = client.GetPort();
            Boolean al = false;

            for (int an = 0; an < ak.Size(); an++) {
                if (((XmlAttribute)ak.Get(an)).GetValue().Equals(ag)) {
                    al = true;
                }
            }

            if (!al) {
                client.GetPort().Add(new XmlAttribute(ag, ae));
            }

            int ao = namespacePrefixes.IndexOf(ae);

            if (ao < 0) {
                namespacePrefixes.Put(ae);
                namespaceUris.Put(ag);
            }
            else {
                namespaceUris.Put(ag, ao);
            }
        }
        /// <summary>
        /// Removes the prefix from the in-scope lists so later fragments no longer declare it.
        /// </summary>
        public override void OnNamespaceEnd(String ae) {
            int ag = namespacePrefixes.IndexOf(ae);

            if (ag > -1) {
                namespacePrefixes.RemoveAt(ag);
                namespaceUris.RemoveAt(ag);
            }
        }
        /// <summary>
        /// Text is kept only while a capture buffer is active.
        /// </summary>
        public override void OnText(String ae) {
            if (currentText != null) {
                currentText.Append(ae);
            }
        }
        /// <summary>
        /// Adds the declaration's value to the active text buffer, but only for the one declaration
        /// name checked here.
        /// </summary>
        public override void OnDeclaration(String ae, String ag) {
            if (currentText != null && ae.Equals("EVDEFEN")) {
                currentText.Append(ag);
            }
        }
    }
}
