namespace App.Messaging {
    /// <summary>
    /// Wraps one match element of a script: at run time it compares an evaluated value against an
    /// evaluated pattern and runs either its child handlers or its else block, and at
    /// code-generation time it emits an equivalent if/else.
    /// </summary>
    internal sealed class MatchElement : IScriptBuilder, IExpressionWriter {
        private const int ExactMatch = 0;
        private const int GlobMatch = 1;
        private const int RegexMatch = 2;
        private string tagName;
        private int matchType;
        private FormatString pattern;
        private FormatString value;
        private ElementNode element;
        private IScriptBuilder elseBlock;
        private System.Text.RegularExpressions.Regex regex;
        /// <summary>
        /// Each attribute name is checked without regard to case and must be pattern, type or
        /// value; any other name throws. A repeated attribute overwrites the earlier one.
        /// </summary>
        public MatchElement(ElementNode node) {
            this.element = node;
            tagName = Descriptor.GetNodeName(node);
            this.elseBlock = null;
            int count = 0;
            string type = "exact";
            IReadable attributes = this.element.Attributes.Iterator();
            while (attributes.HasValue()) {
                AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
                string name = attribute.GetName();
                string attributeValue = attribute.GetValue();
                if (StringHelper.EqualsIgnoreCase(name, "pattern")) {
                    pattern = new FormatString(attributeValue, this.element);
                }
                else if (StringHelper.EqualsIgnoreCase(name, "type")) {
                    type = attributeValue;
                }
                else if (StringHelper.EqualsIgnoreCase(name, "value")) {
                    value = new FormatString(attributeValue, this.element);
                }
                else {
                    throw new ScriptException(ToText(), "Unknown attribute " + name + ".", this.element);
                }
                count++;
            }
            // The check runs after the loop, so the order of the attributes does not matter. Both
            // value and pattern are required even when type is given.
            if (value == null || pattern == null) {
                throw new ScriptException(ToText(), "The attribute 'value' & 'pattern' must be specified for a " + ToText() + ".", this.element);
            }
            // Unlike the attribute names, the type value is compared with case. type="Regex"
            // therefore throws, and a missing type keeps the default "exact".
            if (type.Equals("exact")) {
                matchType = 0;
            }
            else if (type.Equals("glob")) {
                matchType = 1;
            }
            else if (type.Equals("regex")) {
                matchType = 2;
            }
            else {
                throw new ScriptException(ToText(), "The attribute 'type' can only be 'exact', 'glob' or 'regex'.", this.element);
            }
        }
        /// <summary>
        /// The observer is notified and the line number is recorded before the pattern is
        /// evaluated, so failures during evaluation report this element's line.
        /// </summary>
        public void Append(RequestContext context) {
            context.NotifyObserver();
            context.SetLineNumber(this.element.LineNumber);
            if (Matches(this, context)) {
                IReadable children = this.element.GetChildren().Iterator();
                while (children.HasValue()) {
                    // Each child must be an ElementNode whose Handler implements IScriptBuilder,
                    // or the cast throws. Children with a null Handler are skipped. The else block
                    // has already been removed from the children by WriteExpression, so it never
                    // runs here as a normal child.
                    IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).Handler;
                    if (child != null) {
                        child.Append(context);
                    }
                }
            }
            else if (this.elseBlock != null) {
                this.elseBlock.Append(context);
            }
        }
        /// <summary>
        /// Both FormatStrings are evaluated against the context on every call. Exact mode uses
        /// string.Equals, which is ordinal and case-sensitive. Glob mode passes the text first and
        /// the pattern second. Any matchType other than 0, 1 or 2, which only the second
        /// constructor can set, leaves the result false.
        /// </summary>
        public static bool Matches(MatchElement match, RequestContext context) {
            bool result = false;
            string text = match.value.Evaluate(context);
            string patternText = match.pattern.Evaluate(context);
            switch (match.matchType) {
                case 0: if (patternText.Equals(text)) {
                        result = true;
                    }; break;
                case 1: if (WildcardMatcher.Match(text, patternText)) {
                        result = true;
                    }; break;
                // The compiled regex is cached on the instance. A pattern with no formatters is
                // compiled once on the first call. A pattern with formatters is rebuilt each time,
                // because its evaluated text can change per context.
                case 2: if (match.regex == null || match.pattern.HasFormatters()) {
                        match.regex = new System.Text.RegularExpressions.Regex(patternText);
                    }; if (match.regex.Match(text).Success) {
                        result = true;
                    }; break;
            }
            return result;
        }
        /// <summary>
        /// When a child node's handler is an ElseBlock, it is detached from the children and kept
        /// as the else branch. A later ElseBlock replaces an earlier one. Nodes with other handlers
        /// are ignored.
        /// </summary>
        public void WriteExpression(ElementNode node) {
            if (node.Handler is ElseBlock) {
                this.element.RemoveChild(node);
                this.elseBlock = (ElseBlock)node.Handler;
            }
        }
        public string ToText() { return tagName; }
        /// <summary>
        /// Builds a match without an element node. A null text leaves its FormatString null, and
        /// type is stored as given without checking. element stays null, so WriteCode skips its
        /// leading comment.
        /// </summary>
        public MatchElement(string name, string patternText, int type, string valueText) {
            tagName = name;
            if (patternText != null) {
                pattern = new FormatString(patternText, null);
            }
            matchType = type;
            if (valueText != null) {
                value = new FormatString(valueText, null);
            }
        }
        /// <summary>
        /// Only DefaultCodeBuilder is supported. The return keeps that path from falling through to
        /// ThrowUnsupported, which receives the tag name for every other builder.
        /// </summary>
        public void AppendClause(CodeBuilder builder) {
            if (builder is DefaultCodeBuilder) {
                WriteCode((DefaultCodeBuilder)builder);
                return;
            }
            builder.ThrowUnsupported(ToText());
        }
        /// <summary>
        /// Emits the test as a constructor call with tag name, pattern, matchType and value, in the
        /// same order as this class's second constructor takes them, followed by the current
        /// variable. Then it emits the children's code inside the braces and, if an else block
        /// exists, a "} else {" branch.
        /// </summary>
        private void WriteCode(DefaultCodeBuilder builder) {
            if (this.element != null) {
                builder.CommentFormatted(this.element).NewLine();
            }
            builder.Write("if (MIRORELMatchKeyWord.Exec(");
            builder.WriteConstructorCall("MIRORELMatchKeyWord", new object[] {
                ToText(),
                pattern,
                matchType,
                value
            }).Write(", ");
            builder.WriteCurrentVariable().Write(")) {").NewLine().IndentIn();
            IReadable children = this.element.GetChildren().Iterator();
            while (children.HasValue()) {
                IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).Handler;
                if (child != null) {
                    child.AppendClause(builder);
                }
            }
            if (this.elseBlock != null) {
                // IndentOut comes before writing "} else {", so the else lines up with the if, and
                // IndentIn indents the else body.
                builder.IndentOut().Write("} else {").NewLine().IndentIn();
                this.elseBlock.AppendClause(builder);
            }
            builder.IndentOut().Write("}").NewLine();
        }
        /// <summary>
        /// The constructor uses this descriptor to read the node's name. Static initializers run
        /// before any instance constructor, so the descriptor is available there.
        /// </summary>
        internal static KeywordMatcher Descriptor = new KeywordMatcher("match", "mirorel:match", "api:match", new string[] { });
    }
}
namespace App.Messaging {
    /// <summary>
    /// Resolves a name first through the driver factory, when one was given, and otherwise through
    /// the data source.
    /// </summary>
    internal sealed class LibraryResolver : ISchemaLookup {
        private IDataSource dataSource;
        private DriverFactory factory;
        public LibraryResolver(IDataSource source) {
            dataSource = source;
        }
        public LibraryResolver(IDataSource source, DriverFactory driverFactory) {
            dataSource = source;
            factory = driverFactory;
        }
        /// <summary>
        /// Registrations are accepted and discarded, so FindColumn depends only on the factory and
        /// the data source.
        /// </summary>
        public void RegisterName(string library, string alias, string prefix) {
        }
        /// <summary>
        /// The factory receives the normalized name and the data source receives the raw name. A
        /// factory hit returns a target with only TargetType set; Name and Source stay null.
        /// </summary>
        public ResolvedTarget FindColumn(string name, int kind) {
            if (factory != null) {
                System.Type type = factory.ResolveType(StringUtil.NormalizeName(name));
                if (type != null) {
                    return new ResolvedTarget() {
                        TargetType = type
                    };
                }
            }
            return dataSource.FindColumn(name, kind);
        }
    }
}
namespace App.Messaging {
    /// <summary>
    /// Resolves names through a chain: aliased imports matched by prefix, then every registered
    /// library, then the parent lookup.
    /// </summary>
    internal sealed class ImportingResolver : ISchemaLookup {
        private ObjectList3 libraries;
        private IDataSource dataSource;
        private ISchemaLookup parent;
        private ObjectList3 imports;
        public ImportingResolver(ISchemaLookup parentLookup, IDataSource source) {
            imports = new ObjectList3();
            this.libraries = new ObjectList3();
            this.parent = parentLookup;
            dataSource = source;
        }
        /// <summary>
        /// The library is looked up as a table of the data source, and a missing one throws. Every
        /// found library joins the plain search list. Only libraries with a non-empty alias also
        /// become prefixed import entries.
        /// </summary>
        public void RegisterName(string library, string alias, string prefix) {
            IDataSource source = dataSource.GetTable(library);
            if (source == null) {
                throw new MirorelException("mirorel:import", "Could not find the library '" + library + "'.");
            }
            this.libraries.Add(source);
            // A null prefix becomes "", so an entry registered without a prefix matches names that
            // have no usable dot.
            if (prefix == null) {
                prefix = "";
            }
            if (!MirorelHelpers.IsEmpty(alias)) {
                imports.Add(new ImportingResolver.ImportEntry(prefix, alias, source));
            }
        }
        /// <summary>
        /// Searches in registration order with the full, unsplit name. The first non-null target
        /// wins.
        /// </summary>
        private ResolvedTarget FindInLibraries(string name, int kind) {
            for (int index = 0; index < this.libraries.GetCount(); index++) {
                ResolvedTarget target = ((IDataSource)this.libraries.GetItem(index)).FindColumn(name, kind);
                if (target != null) {
                    return target;
                }
            }
            return null;
        }
        /// <summary>
        /// Splits at the first dot only. For example, "lib.Customer.Name" gives prefix "lib" and
        /// local name "Customer.Name". A name with no dot, or with a dot at position 0, keeps
        /// prefix "" and the whole name.
        /// </summary>
        public ResolvedTarget FindColumn(string name, int kind) {
            ResolvedTarget result = null;
            string prefix = "";
            string localName = name;
            int dot = name.IndexOf('.');
            if (dot > 0) {
                prefix = StringHelper.Substring(name, 0, dot);
                localName = StringHelper.Substring(name, (dot + 1));
            }
            // prefix is never null at this point, so the import lookup always runs first.
            if (prefix != null) {
                result = FindImported(prefix, localName, kind);
            }
            if (result == null) {
                result = FindInLibraries(name, kind);
            }
            // The parent is consulted last, so it must be non-null whenever neither imports nor
            // libraries resolve the name.
            if (result == null) {
                result = this.parent.FindColumn(name, kind);
            }
            return result;
        }
        /// <summary>
        /// Walks the entries newest first, so a later import with the same prefix shadows an
        /// earlier one. The name is rewritten to alias plus local name. For example, an entry with
        /// prefix "p" and alias "Sales" turns "p.Orders" into "Sales.Orders". A null result moves
        /// on to older entries.
        /// </summary>
        private ResolvedTarget FindImported(string prefix, string localName, int kind) {
            for (int index = imports.GetCount() - 1; index >= 0; index--) {
                ImportingResolver.ImportEntry entry = (ImportingResolver.ImportEntry)imports.GetItem(index);
                if (entry.Prefix.Equals(prefix)) {
                    string qualifiedName = entry.Alias + "." + localName;
                    ResolvedTarget target = entry.LibraryRef.FindColumn(qualifiedName, kind);
                    if (target != null) {
                        return target;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// One aliased import: the prefix callers write, the alias the library expects, and the
        /// library itself.
        /// </summary>
        internal sealed class ImportEntry {
            public IDataSource LibraryRef;
            public string Alias;
            public string Prefix;
            public ImportEntry(string prefix, string alias, IDataSource library) {
                Prefix = prefix;
                Alias = alias;
                LibraryRef = library;
            }
        }
    }
}
namespace App.Messaging {
    /// <summary>
    /// Result of a name lookup. Only TargetType is assigned in the code shown.
    /// </summary>
    internal sealed class ResolvedTarget {
        public System.Type TargetType;
        public string Name;
        public string Source;
        public ResolvedTarget() {
        }
    }
}
namespace App.Messaging {
    /// <summary>
    /// Base for response writers that build OData-style Atom/XML or JSON text in OutputBuffer and
    /// flush it to a stream. End negotiates the protocol version and sets response headers. The
    /// version then picks namespaces, error layout and date formatting in the other methods.
    /// </summary>
    internal abstract class FeedWriterBase : IExtendedEventTarget, IEventTarget {
        protected internal const string AtomNamespace = "http://www.w3.org/2005/Atom";
        protected internal const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        protected internal const string ODataNamespace = "http://docs.oasis-open.org/odata/ns/data";
        protected internal const string DataServicesMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        protected internal const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";
        protected internal const string AppNamespace = "http://www.w3.org/2007/app";
        protected internal const string DataServicesSchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
        protected internal const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";
        protected internal const int ServerErrorStatus = 500;
        protected internal const int BadRequestStatus = 400;
        protected internal const int NoContentStatus = 204;
        protected internal const int OkStatus = 200;
        protected internal const string TitleKey = "odata:title";
        protected internal const string ContainerKey = "odata:container";
        /// <summary>
        /// Custom .NET format: the quoted 'T' is a literal, ffff gives four fractional-second
        /// digits, and zzz gives the offset. It is the same as the default of dateTimeFormat.
        /// </summary>
        protected internal const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.ffffzzz";
        protected internal const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// When Output is null, FlushOutput falls back to context.OutputStream.
        /// </summary>
        public ByteStream2 Output;
        protected internal bool IsDefaultVersion;
        /// <summary>
        /// Chooses 500 rather than 400 as the default status in Apply.
        /// </summary>
        protected internal bool IsServerError;
        /// <summary>
        /// Set in End from the top script block, or from the operation named in the input.
        /// </summary>
        protected internal OperationInfo CurrentResourceType;
        public abstract void Begin(RequestContext context);
        public abstract void Handle(RequestContext context, DataRecord record);
        /// <summary>
        /// NegotiateVersion runs first, so VersionHeader is set before the headers are written. An
        /// input value "odata:datetimeformat" replaces the date format for this writer before it
        /// appears in X-DateTime-Format.
        /// </summary>
        public virtual void End(RequestContext context) {
            NegotiateVersion(context);
            DataRecord input = context.GetInput();
            if (!StringUtil.IsNullOrEmpty(input.GetValue("odata:datetimeformat", true))) {
                dateTimeFormat = input.GetValue("odata:datetimeformat", true);
            }
            if (context.GetHttpHeaders("") != null) {
                context.GetHttpHeaders("").SetValue("Content-Type", this.GetContentType(context));
                context.GetHttpHeaders("").SetValue("X-DateTime-Format", dateTimeFormat);
                // NegotiateVersion always sets VersionHeader to one of "1.0" through "4.0".
                // Versions below 4 are sent as DataServiceVersion, for example "3.0;", and 4 as
                // "OData-Version: 4.0;".
                if (!StringUtil.IsNullOrEmpty(VersionHeader) && !VersionHeader.Equals("4.0")) {
                    context.GetHttpHeaders("").SetValue("DataServiceVersion", VersionHeader + ";");
                }
                else {
                    context.GetHttpHeaders("").SetValue("OData-Version", VersionHeader + ";");
                }
            }
            // Title and container are overwritten with whatever the input returns for their keys.
            TitleValue = input.GetValue(TitleKey);
            ContainerName = input.GetValue(ContainerKey);
            // A running script block takes priority. Only with an empty script stack is the
            // operation looked up by "_opname" in the Operations map.
            if (context.responseState.ScriptStack.GetCount() > 0) {
                ScriptBlock script = (ScriptBlock)context.responseState.ScriptStack.Peek();
                if (script != null) {
                    CurrentResourceType = script.GetInfo();
                }
            }
            else {
                string opName = input.GetValue("_opname", false);
                if (opName != null) {
                    CurrentResourceType = (OperationInfo)context.responseState.Operations.Get(opName);
                }
            }
        }
        /// <summary>
        /// The status is changed only while the default view's writer reports a code below 400, so
        /// an error status already set is kept. An input "error:statusCode" overrides the computed
        /// default, which is also its fallback. Exceptions while setting the status are swallowed
        /// so the error body is still written.
        /// </summary>
        public virtual void Apply(RequestContext context, MirorelException error) {
            IRecordView view = ContextProvider.GetDefaultContext();
            if (view != null) {
                try {
                    if (view.GetWriter().GetStatusCode() < 400) {
                        int status = IsServerError ? 500 : 400;
                        status = StringUtil.ToInt(context.GetInput().GetValue("error:statusCode"), status);
                        view.GetWriter().SetStatusCode(status);
                    }
                }
                catch (System.Exception) {
                }
            }
            WriteError(context, error);
        }
        /// <summary>
        /// Subclasses return true to switch content type and error layout to JSON.
        /// </summary>
        protected internal virtual bool IsJson() {
            return false;
        }
        protected internal virtual string GetContentType(RequestContext context) {
            if (!IsJson()) {
                return "application/atom+xml;charset=utf-8";
            }
            return "application/json;charset=utf-8";
        }
        /// <summary>
        /// Versions above 3, including fractional ones such as 3.5, use the OData namespace; 3 and
        /// below use the data services one. The next three methods apply the same split.
        /// </summary>
        protected internal string GetMetadataNamespace() {
            if (ProtocolVersion > Version3) {
                return ODataMetadataNamespace;
            }
            return DataServicesMetadataNamespace;
        }
        protected internal string GetDataNamespace() {
            if (ProtocolVersion > Version3) {
                return FeedWriterBase.ODataNamespace;
            }
            return DataServicesNamespace;
        }
        protected internal string GetSchemeNamespace() {
            if (ProtocolVersion > Version3) {
                return ODataSchemeNamespace;
            }
            return DataServicesSchemeNamespace;
        }
        protected internal string GetImportElement() {
            if (ProtocolVersion > Version3) {
                return "ActionImport";
            }
            return "FunctionImport";
        }
        protected internal string GetDateTimeFormat() {
            return dateTimeFormat;
        }
        /// <summary>
        /// The whole buffer is converted to bytes at once. Empty output is not written, but the
        /// stream is still flushed. The buffer is cleared even when there is no stream at all,
        /// which discards its text. If the write throws, the buffer is kept and the error is
        /// rethrown as a MirorelException.
        /// </summary>
        protected internal virtual void FlushOutput(RequestContext context) {
            try {
                ByteStream2 stream = Output;
                byte[] bytes = StringUtilities.ToBytes(OutputBuffer.ToString());
                if (stream == null && context.OutputStream != null) {
                    stream = context.OutputStream;
                }
                if (stream != null) {
                    if (bytes != null && bytes.Length != 0) {
                        stream.Write(bytes);
                    }
                    stream.Flush();
                }
                OutputBuffer.SetLength(0);
            }
            catch (System.Exception ex) {
                throw new MirorelException("mirorel:ds_response", "Unable to write an ATOM feed to the response stream." + "The write failed because of the following error." + MailException.GetMessage(ex));
            }
        }
        /// <summary>
        /// The JSON root is "odata.error" only when the version equals 3 exactly. From version 4
        /// the message is a plain string, for example {"error": {"code": "...", "message": "..."}.
        /// Below 4 it is an object with lang and value. Any exception, including one from
        /// FlushOutput, is swallowed, so a failed error write stays silent.
        /// </summary>
        protected internal virtual void WriteError(RequestContext context, MirorelException error) {
            try {
                if (IsJson()) {
                    string code = StringEscaper.Escape(error.GetErrorCode());
                    string message = StringEscaper.Escape(error.GetErrorMessage());
                    OutputBuffer.Append("{\r\n");
                    if (ProtocolVersion == Version3) {
                        OutputBuffer.Append("\"odata.error\": {\r\n");
                    }
                    else {
                        OutputBuffer.Append("\"error\": {\r\n");
                    }
                    WriteStringProperty("code", code);
                    WriteSeparator();
                    if (ProtocolVersion >= Version4) {
                        WriteStringProperty("message", message);
                    }
                    else {
                        OutputBuffer.Append("\"message\": {\r\n");
                        WriteStringProperty("lang", "en-US");
                        WriteSeparator();
                        WriteStringProperty("value", message);
                        OutputBuffer.Append("\r\n}");
                    }
                    OutputBuffer.Append("\r\n}");
                    OutputBuffer.Append("\r\n}");
                }
                else {
                    // This overrides the Content-Type set in End. xml:lang on the message is
                    // written only for version 3 and below.
                    context.GetHttpHeaders("").SetValue("Content-Type", "application/xml");
                    OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                    OutputBuffer.Append("<error xmlns=\"" + GetMetadataNamespace() + "\">\r\n");
                    OutputBuffer.Append("<code>").Append(MirorelHelpers.XmlEncode(error.GetErrorCode())).Append("</code>\r\n");
                    OutputBuffer.Append("<message");
                    if (ProtocolVersion <= Version3) {
                        OutputBuffer.Append(" xml:lang=\"en-US\"");
                    }
                    OutputBuffer.Append(">").Append(MirorelHelpers.XmlEncode(error.GetErrorMessage())).Append("</message>\r\n");
                    OutputBuffer.Append("</error>");
                }
                FlushOutput(context);
            }
            catch (System.Exception) {
            }
        }
        /// <summary>
        /// Placed between properties by callers; WriteProperty itself writes no separator.
        /// </summary>
        protected internal void WriteSeparator() {
            OutputBuffer.Append(", ");
        }
        protected internal void WriteStringProperty(string name, string value) {
            WriteProperty(name, "string", value);
        }
        /// <summary>
        /// An empty type means string, and the type is lower-cased, so "Int32" matches "int32". A
        /// null name writes nothing. An empty value for a non-string type becomes null. For
        /// example, WriteProperty("Age", "Int32", "") writes "Age": null.
        /// </summary>
        protected internal void WriteProperty(string name, string type, string value) {
            if (MirorelHelpers.IsEmpty(type)) {
                type = "string";
            }
            type = StringUtil.ToLower(type);
            if (name != null) {
                OutputBuffer.Append("\"").Append(name).Append("\": ");
                if ("".Equals(value) && !type.Equals("string")) {
                    value = null;
                }
                if (value == null) {
                    OutputBuffer.Append("null");
                }
                else {
                    // Dates are quoted after FormatPropertyValue converts them for the negotiated
                    // version. Integer types are appended raw without quotes. Booleans go through
                    // ToBool with a false default and are written as true or false.
                    if (type.Equals("datetime") || type.Equals("date")) {
                        OutputBuffer.Append("\"").Append(FormatPropertyValue(value, type, ProtocolVersion, GetDateTimeFormat())).Append("\"");
                    }
                    else {
                        if (type.Equals("int") || type.Equals("int16") || type.Equals("int32") || type.Equals("int64") || type.Equals("integer") || type.Equals("long")) {
                            OutputBuffer.Append(value);
                        }
                        else {
                            if (type.Equals("bool") || type.Equals("boolean")) {
                                value = StringUtil.ToBool(value, false) ? "true" : "false";
                                OutputBuffer.Append(value);
                            }
                            else {
                                // Decimals are escaped but not quoted, so they appear as bare JSON
                                // numbers. Binary types are quoted without escaping. Every other
                                // type is quoted and escaped.
                                if (type.Equals("decimal")) {
                                    StringEscaper.EscapeInto(value, OutputBuffer);
                                }
                                else {
                                    if (type.Equals("binary") || type.Equals("base64binary") || type.Equals("hexbinary")) {
                                        OutputBuffer.Append("\"").Append(value).Append("\"");
                                    }
                                    else {
                                        OutputBuffer.Append("\"");
                                        StringEscaper.EscapeInto(value, OutputBuffer);
                                        OutputBuffer.Append("\"");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts from the current ProtocolVersion, which is 4 unless changed earlier on this
        /// instance. An input "odata:defaultversion" replaces it, with 4 as the fallback. Only the
        /// first non-empty header is read, in the order OData-MaxVersion, MaxDataServiceVersion,
        /// OData-Version, DataServiceVersion, and the current value is its fallback.
        /// </summary>
        public void NegotiateVersion(RequestContext context) {
            DataRecord headers = context.GetHttpHeaders("");
            if (!StringUtil.IsNullOrEmpty(context.GetInput().GetValue("odata:defaultversion", true))) {
                ProtocolVersion = ParseVersion(context.GetInput().GetValue("odata:defaultversion", true), Version4);
            }
            if (headers != null) {
                if (!StringUtil.IsNullOrEmpty(headers.GetValue("OData-MaxVersion"))) {
                    ProtocolVersion = ParseVersion(headers.GetValue("OData-MaxVersion"), ProtocolVersion);
                }
                else {
                    if (!StringUtil.IsNullOrEmpty(headers.GetValue("MaxDataServiceVersion"))) {
                        ProtocolVersion = ParseVersion(headers.GetValue("MaxDataServiceVersion"), ProtocolVersion);
                    }
                    else {
                        if (!StringUtil.IsNullOrEmpty(headers.GetValue("OData-Version"))) {
                            ProtocolVersion = ParseVersion(headers.GetValue("OData-Version"), ProtocolVersion);
                        }
                        else {
                            if (!StringUtil.IsNullOrEmpty(headers.GetValue("DataServiceVersion"))) {
                                ProtocolVersion = ParseVersion(headers.GetValue("DataServiceVersion"), ProtocolVersion);
                            }
                        }
                    }
                }
            }
            // Buckets the number downward: for example, 3.7 gives "3.0", and anything below 2
            // gives "1.0".
            if (ProtocolVersion >= Version4) {
                VersionHeader = "4.0";
            }
            else {
                if (ProtocolVersion >= Version3) {
                    VersionHeader = "3.0";
                }
                else {
                    if (ProtocolVersion >= Version2) {
                        VersionHeader = "2.0";
                    }
                    else {
                        VersionHeader = "1.0";
                    }
                }
            }
        }
        /// <summary>
        /// A null info returns false. Every item in Outputs must be a QueryOptions. One alias of
        /// "*" is enough to return true.
        /// </summary>
        public static bool HasWildcardSelect(OperationInfo info) {
            if (info == null) {
                return false;
            }
            for (int index = 0; index < info.Outputs.GetCount(); index++) {
                if (((QueryOptions)info.Outputs.GetItem(index)).Alias.Equals("*")) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Version 2 and below give the escaped "\/Date(milliseconds)\/" form. Ticks minus
        /// UnixEpochTicks, divided by 10000, turn 100-nanosecond ticks into milliseconds. An
        /// unparsable value gives "\/Date(0)\/". A version strictly between 2 and 3, such as 2.5,
        /// returns the value unchanged.
        /// </summary>
        public static string FormatPropertyValue(string value, string type, double version, string format) {
            if (version <= Version2) {
                long milliseconds = 0;
                try {
                    milliseconds = (DateValue.Parse(value).GetTicks() - UnixEpochTicks) / 10000;
                }
                catch (System.Exception) {
                }
                return "\\/Date(" + milliseconds + ")\\/";
            }
            else {
                if (version >= Version3) {
                    string formatted;
                    try {
                        // The value is parsed with the invariant culture. Version 4 and above
                        // format type "date" with DateFormat, and everything else uses the
                        // supplied format. A parse or format failure returns the raw value.
                        formatted = DateValue.ParseWithCulture(value, false, System.Globalization.CultureInfo.InvariantCulture).Format((version >= Version4) && type.Equals("date") ? DateFormat : format);
                    }
                    catch (System.Exception) {
                        formatted = value;
                    }
                    return formatted;
                }
                else {
                    return value;
                }
            }
        }
        private double ParseVersion(string text, double defaultValue) {
            if ("1.0;NetFx".Equals(text) || "2.0;NetFx".Equals(text) || "3.0;NetFx".Equals(text)) {
                return 3;
            }
            if ("4.0;".Equals(text)) {
                return 4;
            }
            if ("3.0;".Equals(text)) {
                return 3;
            }
            if ("2.0;".Equals(text)) {
                return 2;
            }
            return StringUtil.ToDouble(text, defaultValue, StringUtil.InvariantCulture);
        }
        /// <summary>
        /// Stays 4 until NegotiateVersion changes it, and it keeps its value across calls on the
        /// same instance.
        /// </summary>
        protected internal double ProtocolVersion = Version4;
        protected internal string VersionHeader = "";
        /// <summary>
        /// Accumulates all response text until FlushOutput writes and clears it.
        /// </summary>
        protected internal TextBuilder OutputBuffer = new TextBuilder();
        protected internal string ContainerName = "MelmeTroDB";
        protected internal string TitleValue = "";
        /// <summary>
        /// Default per-writer date pattern, replaced in End when the input supplies one.
        /// GetDateTimeFormat and FormatPropertyValue read it.
        /// </summary>
        private string dateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.ffffzzz";
        protected FeedWriterBase() {
        }
        /// <summary>
        /// Versions are compared as doubles, so fractional values fall between these levels.
        /// </summary>
        public static double Version1 = 1;
        public static double Version2 = 2;
        public static double Version3 = 3;
        public static double Version4 = 4;
        protected internal static string EdmString = "Edm.String";
        protected internal static string EdmDateTime = "Edm.DateTime";
        protected internal static string EdmInt32 = "Edm.Int32";
        protected internal static string EdmBoolean = "Edm.Boolean";
        protected internal static string EdmDouble = "Edm.Double";
        protected internal static string EdmDecimal = "Edm.Decimal";
        protected internal static string EdmBinary = "Edm.Binary";
        protected internal static string EdmGuid = "Edm.Guid";
        protected internal static string StringTypeName = "String";
        protected internal static string DateTimeOffsetTypeName = "DateTimeOffset";
        protected internal static string DateTypeName = "Date";
        protected internal static string Int32TypeName = "Int32";
        protected internal static string BooleanTypeName = "Boolean";
        protected internal static string DoubleTypeName = "Double";
        protected internal static string DecimalTypeName = "Decimal";
        protected internal static string BinaryTypeName = "Binary";
        protected internal static string GuidTypeName = "Guid";
        /// <summary>
        /// Static initializers run in textual order, so each indent level must stay below the one
        /// it extends.
        /// </summary>
        protected internal static string Indent = "  ";
        protected internal static string Indent2 = Indent + Indent;
        protected internal static string Indent3 = Indent2 + Indent;
        protected internal static string Indent4 = Indent3 + Indent;
        protected internal static string Indent5 = Indent4 + Indent;
        /// <summary>
        /// FormatPropertyValue subtracts this from the parsed ticks before converting them to
        /// milliseconds.
        /// </summary>
        private static long UnixEpochTicks = 621355968000000000L;
    }
}
