/*
 * Serializes query result records into OData-style response bodies: an XML element stream, JSON
 * feeds or single entries with an optional JSONP callback wrapper, a JSON collection of output
 * values, and a JSON service document listing entity sets. Each writer appends text to the
 * inherited OutputBuffer and calls FlushOutput periodically and at the end, so output leaves in
 * pieces. The JSON shapes branch on ProtocolVersion: below Version3 they use the "d" wrapper with
 * __metadata objects, and from Version3 they use a context or metadata URL with a "value" array.
 * JsonFeedWriter's calls run WriteFeedOpen, then WriteEntryItem per record, then WriteFeedClose,
 * using the type name and URI that End computes.
 */
namespace App.Messaging {
    using System;
    using System.Data.Common;
    /// <summary>
    /// Writes each record as an &lt;element&gt; inside a root element named by TitleValue; the XML
    /// header is emitted lazily by the first Handle call, so a result with no records produces no
    /// header.
    /// </summary>
    internal sealed class AtomEntryWriter : FeedWriterBase {
        /// <summary>
        /// Set once the XML declaration and root start tag are written; Begin uses it to decide
        /// whether a closing root tag is owed.
        /// </summary>
        protected internal bool HeaderWritten;
        /// <summary>
        /// Records appended since the last flush; reset to zero after each flush triggered in
        /// Handle.
        /// </summary>
        protected internal int EntryCount;
        /// <summary>
        /// Closes the root element only if Handle opened it, marks the response 204 when there is
        /// no resource type or it has no outputs, and flushes whatever is buffered.
        /// </summary>
        public override void Begin(RequestContext context) {
            if (this.HeaderWritten) {
                this.WriteRootEnd();
            }
            if ((base.CurrentResourceType == null || (base.CurrentResourceType.Outputs.Size() <= 0))) {
                this.SetResponseStatus(204);
            }
            this.FlushOutput(context);
        }
        public override void Handle(RequestContext context, DataRecord record) {
            // Writing the header here rather than up front means it appears only when at least one
            // record arrives.
            if ((this.HeaderWritten == false)) {
                this.WriteXmlHeader();
                this.HeaderWritten = true;
            }
            this.WriteProperties(record);
            this.EntryCount = (this.EntryCount + 1);
            // The count must exceed 150, so records 1 through 151 flush on the 151st, then
            // counting restarts; this bounds how much text accumulates in OutputBuffer.
            if ((EntryCount > 150)) {
                this.FlushOutput(context);
                this.EntryCount = 0;
            }
        }
        /// <summary>
        /// Emits the XML declaration and opens the root element, binding the default namespace to
        /// Atom and the m prefix to the metadata namespace; the tag stays open until WriteRootEnd.
        /// </summary>
        protected internal void WriteXmlHeader() {
            OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            OutputBuffer.Append(("<" 
                        + (this.TitleValue + " xmlns=\"http://www.w3.org/2005/Atom\" ")));
            OutputBuffer.Append(("xmlns:m=\"" 
                        + (this.GetMetadataNamespace() + "\" >\r\n")));
        }
        protected internal void WriteProperties(DataRecord record) {
            // m:type is built as "Container.TitleOutput"; e.g. ContainerName "Shop" and TitleValue
            // "GetOrders" give "Shop.GetOrdersOutput".
            string typeName = ("\"" 
                        + (this.ContainerName + ("." 
                        + (this.TitleValue + "Output\""))));
            OutputBuffer.Append((FeedWriterBase.Indent + ("<element m:type=" 
                        + (typeName + ">\r\n"))));
            // With a wildcard select every attribute on the record becomes a child element;
            // otherwise only the resource type's declared output aliases are written, in their
            // declared order.
            if (FeedWriterBase.HasWildcardSelect(base.CurrentResourceType)) {
                ObjectList3 names = record.ListAttrs("*", false);
                for (int i = 0; (i < names.Size()); i++) {
                    string name = ((string)(names.Get(i)));
                    // Attributes whose name ends in "@type" are skipped so type annotations don't
                    // appear as separate properties.
                    if ((name.EndsWith("@type") == false)) {
                        string value = record.Get(name);
                        if ((value != null)) {
                            OutputBuffer.Append((FeedWriterBase.Indent2 + ("<" 
                                        + (name + ">"))));
                            // Values are XML-escaped so characters such as < and & can't break the
                            // element structure.
                            OutputBuffer.Append(System.Security.SecurityElement.Escape(value));
                            OutputBuffer.Append(("</" 
                                        + (name + ">\r\n")));
                        }
                        else {
                            // A null value is written as an empty element marked m:null="true",
                            // keeping a missing value distinct from an empty string.
                            OutputBuffer.Append((FeedWriterBase.Indent2 + ("<" 
                                        + (name + " m:null=\"true\"/>\r\n"))));
                        }
                    }
                }
            }
            else {
                for (int i = 0; (i < base.CurrentResourceType.Outputs.Size()); i++) {
                    // Each output entry is cast to QueryOptions and its Alias serves both as the
                    // record key and the element name.
                    string alias = ((QueryOptions)(base.CurrentResourceType.Outputs.Get(i))).Alias;
                    string value = record.Get(alias);
                    if ((value != null)) {
                        OutputBuffer.Append((FeedWriterBase.Indent2 + ("<" 
                                    + (alias + ">"))));
                        OutputBuffer.Append(System.Security.SecurityElement.Escape(value));
                        OutputBuffer.Append(("</" 
                                    + (alias + ">\r\n")));
                    }
                    else {
                        OutputBuffer.Append((FeedWriterBase.Indent2 + ("<" 
                                    + (alias + " m:null=\"true\"/>\r\n"))));
                    }
                }
            }
            OutputBuffer.Append((FeedWriterBase.Indent + "</element>\r\n"));
        }
        protected internal void WriteRootEnd() {
            OutputBuffer.Append(("</" 
                        + (this.TitleValue + ">")));
        }
        /// <summary>
        /// Passes status to n only when a default view exists and its writer's I() value is below
        /// 400; otherwise the call does nothing.
        /// </summary>
        protected internal void SetResponseStatus(int status) {
            IRecordView view = ContextProvider.GetDefaultContext();
            if (((view != null) 
                        && (view.GetWriter().I() < 400))) {
                view.GetWriter().n(status);
            }
        }
        public AtomEntryWriter() {
        }
    }
    /// <summary>
    /// Writes a JSON collection of output values, reusing JsonFeedWriter but with FormatAsEntry off
    /// and a FieldMap rebuilt from the resource type's outputs.
    /// </summary>
    internal sealed class CollectionResponseWriter : JsonFeedWriter {
        public override void End(RequestContext context) {
            // base.End runs first, so JsonFeedWriter's entityUri is built from the ResourceName in
            // place before the reassignment below.
            base.End(context);
            this.FormatAsEntry = false;
            this.ResourceName = ("Collection(" 
                        + (this.ContainerName + ("." 
                        + (this.TitleValue + "Output)"))));
            if ((this.CurrentResourceType != null)) {
                // FieldMap is cleared and refilled so only the declared outputs map; keys are
                // lowercased aliases and each mapping carries the display name and schema type,
                // e.g. Alias "OrderId" with empty Hint maps key "orderid" to name "OrderId".
                this.FieldMap.Clear();
                for (int i = 0; (i < this.CurrentResourceType.Outputs.Size()); i++) {
                    QueryOptions option = ((QueryOptions)(this.CurrentResourceType.Outputs.Get(i)));
                    string key = option.Alias;
                    string name = option.Hint;
                    if (StringUtil.IsNullOrEmpty(name)) {
                        name = option.Alias;
                    }
                    string type = option.Schema;
                    this.FieldMap.Put(key.ToLower(), new FeedWriter.FieldMapping(name, type));
                }
            }
        }
        /// <summary>
        /// When no status has been written, the resource type has no outputs and no rows were
        /// written, the response record gets status 204 and base.Begin is skipped entirely.
        /// </summary>
        public override void Begin(RequestContext context) {
            if (((this.StatusWritten == false) 
                        && (this.CurrentResourceType != null))) {
                if ((((this.CurrentResourceType.Outputs == null) 
                            || (this.CurrentResourceType.Outputs.Size() == 0)) 
                            && (this.RowCount <= 0))) {
                    // The "_response" record may be absent; the status is then not recorded but
                    // the method still returns early.
                    DataRecord response = context.GetItemByKey("_response");
                    if ((response != null)) {
                        response.WriteAttr("statuscode", (""
                                    + (204 + "")));
                    }
                    return;
                }
            }
            base.Begin(context);
        }
        /// <summary>
        /// Records 400 when failed and 200 otherwise on the "_response" record; with no such record
        /// nothing is set.
        /// </summary>
        protected internal override void SetStatusCode(RequestContext context, bool failed) {
            DataRecord response = context.GetItemByKey("_response");
            if ((response != null)) {
                if (failed) {
                    response.WriteAttr("statuscode", "400");
                }
                else {
                    response.WriteAttr("statuscode", "200");
                }
            }
        }
        public CollectionResponseWriter() {
        }
    }
    /// <summary>
    /// Produces OData JSON feeds and single entries, including inline relationship arrays, with an
    /// optional JSONP callback around the body.
    /// </summary>
    internal class JsonFeedWriter : FeedWriter {
        /// <summary>
        /// Entries written so far by WriteEntryItem; any value above zero means the next entry
        /// needs a leading comma.
        /// </summary>
        private int writtenCount;
        /// <summary>
        /// Set by End as "Container.Title"; used as the __metadata type of entries below Version3.
        /// </summary>
        private string entityTypeName;
        /// <summary>
        /// Set by End as BaseUri followed by ResourceName; WriteMetadataObject appends the entry's
        /// key text to it.
        /// </summary>
        private string entityUri;
        /// <summary>
        /// Set after an error body is written so WriteFeedClose adds no closing brackets, no
        /// callback close and no flush.
        /// </summary>
        private bool errorWritten;
        public override void End(RequestContext context) {
            base.End(context);
            this.entityTypeName = (this.ContainerName + ("." 
                        + this.TitleValue));
            this.entityUri = (this.BaseUri + this.ResourceName);
        }
        protected internal override bool IsJson() {
            return true;
        }
        protected internal override void WriteError(RequestContext context, MirorelException error) {
            base.WriteError(context, error);
            this.errorWritten = true;
        }
        /// <summary>
        /// Returns the callback parameter only if every character is a letter, digit, '_', '$' or
        /// '.', e.g. "app.cb_1" is returned while "cb(1)" yields null; an empty or missing value is
        /// returned unchanged.
        /// </summary>
        private string GetCallbackName() {
            string callback = this.Entity.GetAttr("odata:callback", true);
            if (MirorelHelpers.IsEmpty(callback)) {
                return callback;
            }
            for (int i = 0; (i < callback.Length); i++) {
                char c = callback[i];
                if ((char.IsLetterOrDigit(c) || (c == '_') || (c == '$') || (c == '.')) == false) {
                    return null;
                }
            }
            return callback;
        }
        /// <summary>
        /// From Version3 the open ends with the "value" array and returns early; below Version3 it
        /// writes the "d" wrapper and then the shared "[" at the end.
        /// </summary>
        protected internal override void WriteFeedOpen(RequestContext context, DataRecord record) {
            string callback = this.GetCallbackName();
            if ((MirorelHelpers.IsEmpty(callback) == false)) {
                OutputBuffer.Append(callback).Append("(");
            }
            if ((ProtocolVersion >= FeedWriterBase.Version3)) {
                if ((ProtocolVersion >= FeedWriterBase.Version4)) {
                    OutputBuffer.Append("{\"@odata.context\":\"");
                }
                else {
                    OutputBuffer.Append("{\"odata.metadata\":\"");
                }
                // The metadata URL is BaseUri plus "$metadata#" and the URL-encoded ResourceName.
                OutputBuffer.Append(this.BaseUri).Append("$metadata#").Append(StringUtil.UrlEncode(this.ResourceName)).Append("\",");
                string countText = "";
                string returnCount = this.Entity.GetAttr("odata:return_count", true);
                // Below Version4 a count appears only when inlinecount is "allpages", compared
                // case-insensitively; from Version4 only when odata:count parses as true. In both
                // cases a missing return count is written as 0, e.g. "@odata.count":0,.
                if ((ProtocolVersion < FeedWriterBase.Version4)) {
                    if (StringUtil.EqualsIgnoreCase(this.Entity.GetAttr("odata:inlinecount", true), "allpages")) {
                        countText = (("\"odata.count\":" 
                                    + (((returnCount == null) ? "0" : returnCount) + ",")));
                    }
                }
                else if (StringUtil.ParseBool(this.Entity.GetAttr("odata:count", true), false)) {
                    countText = (("\"@odata.count\":" 
                                + (((returnCount == null) ? "0" : returnCount) + ",")));
                }
                if (StringUtil.IsNullOrEmpty(countText) == false) {
                    OutputBuffer.Append(countText);
                }
                OutputBuffer.Append("\"value\":[");
                return;
            }
            else if ((ProtocolVersion == FeedWriterBase.Version1)) {
                OutputBuffer.Append("{\r\n");
                OutputBuffer.Append("\"d\" : ");
            }
            else {
                OutputBuffer.Append("{\r\n");
                OutputBuffer.Append("\"d\" : {\r\n");
                OutputBuffer.Append("\"results\": ");
            }
            OutputBuffer.Append("[");
        }
        /// <summary>
        /// Appends one record as a JSON object: optional callback and entry context, __metadata
        /// below Version3, one array per relationship that has columns in the root metadata, then
        /// the mapped fields.
        /// </summary>
        protected internal override void WriteEntryItem(RequestContext context, DataRecord record) {
            this.RowCount = (this.RowCount + 1);
            this.WriteKeyPredicate(record);
            // In entry mode each entry opens its own callback prefix; the matching ");" is
            // appended only once, by WriteFeedClose.
            if (this.FormatAsEntry) {
                string callback = this.GetCallbackName();
                if ((MirorelHelpers.IsEmpty(callback) == false)) {
                    OutputBuffer.Append(callback).Append("(");
                }
            }
            if ((writtenCount > 0)) {
                OutputBuffer.Append(", ");
            }
            OutputBuffer.Append("{");
            if (this.FormatAsEntry) {
                if ((ProtocolVersion >= FeedWriterBase.Version3)) {
                    if ((ProtocolVersion >= FeedWriterBase.Version4)) {
                        // Version4 points the context at "/$entity" and Version3 at "/@Element".
                        OutputBuffer.Append("\"@odata.context\":\"").Append(this.BaseUri).Append("$metadata#").Append(StringUtil.UrlEncode(this.ResourceName)).Append("/$entity\"");
                    }
                    else {
                        OutputBuffer.Append("\"odata.metadata\":\"").Append(this.BaseUri).Append("$metadata#").Append(StringUtil.UrlEncode(this.ResourceName)).Append("/@Element\"");
                    }
                    this.WriteSeparator();
                }
                else {
                    // Below Version3 an entry is wrapped in "d", closed by the extra brace near
                    // the end of this method.
                    OutputBuffer.Append("\"d\" : {\r\n");
                }
            }
            if ((ProtocolVersion < FeedWriterBase.Version3)) {
                // Passing an empty key makes WriteMetadataObject fall back to KeyBuffer's current
                // contents.
                this.WriteMetadataObject(this.entityUri, this.entityTypeName, "");
            }
            // Relationship values are 1-based: indices run from 1 through the value count of
            // "relationship:name".
            DataRecord parameters = context.GetRootMeta();
            for (int i = 1; (i 
                        <= record.GetValueCount("relationship:name")); i++) {
                string relationName = record.GetValueAt("relationship:name", i);
                string prefix = StringUtil.ToLower(relationName);
                string table = record.GetValueAt("relationship:table", i);
                string relationType = record.GetValueAt("relationship:type", i);
                // A relationship's columns are the root metadata attributes named "prefix:*",
                // where prefix is the lowercased relationship name; a relationship with no such
                // columns is omitted.
                ObjectList3 columns = parameters.FindAttrs((prefix + ":*"));
                if ((columns.Size() > 0)) {
                    // The row count comes from "<prefix>_count", 0 if missing or unparsable, and a
                    // relationship type of 1 forces exactly one row.
                    int count = StringUtil.ParseInt(record.Get((prefix + "_count")), 0);
                    if ((StringUtil.ParseInt(relationType) == 1)) {
                        count = 1;
                    }
                    // Below Version3 the __metadata object already precedes, so a separator goes
                    // before the array; from Version3 it is written after the closing "]" instead.
                    if ((ProtocolVersion < FeedWriterBase.Version3)) {
                        this.WriteSeparator();
                    }
                    OutputBuffer.Append("\"").Append(relationName).Append("\": [");
                    string[] columnKeys = new string[columns.Size()];
                    string[] columnNames = new string[columns.Size()];
                    string[] columnTypes = new string[columns.Size()];
                    // For each column the key, its display name from the root metadata and its
                    // type from "<prefix>_<column>_type" are cached, e.g. relationship "Items"
                    // with column "items:price" reads type "items_price_type".
                    for (int col = 0; (col < columns.Size()); col++) {
                        string column = columns.Get(col).ToString();
                        if (column.StartsWith((prefix + ":"))) {
                            columnKeys[col] = column;
                            columnNames[col] = parameters.GetAttr(column, true);
                            columnTypes[col] = record.Get(((prefix + ("_" 
                                            + (StringHelper.Substring(column, (prefix.Length + 1)) + "_type")))));
                        }
                    }
                    for (int row = 0; (row < count); row = (row + 1)) {
                        OutputBuffer.Append("{");
                        if ((ProtocolVersion < FeedWriterBase.Version3)) {
                            // Row keys are 1-based while the row values below are 0-based; a
                            // string-typed key is quoted, so key 7 becomes "(7)" and key A becomes
                            // "('A')".
                            string key = record.GetValueAt((prefix + "_key"), (row + 1));
                            if ((StringUtil.IsNullOrEmpty(key) == false)) {
                                if (StringUtil.EqualsIgnoreCase(record.GetValueAt((prefix + "_key_type"), (row + 1)), "string")) {
                                    key = ("\'" + (key + "\'"));
                                }
                                key = ("(" + (key + ")"));
                            }
                            this.WriteMetadataObject((this.BaseUri + table), (this.ContainerName + ("." 
                                            + table)), key);
                            this.WriteSeparator();
                        }
                        for (int col = 0; (col < columns.Size()); col++) {
                            if (columnKeys[col] != null) {
                                // Row values are read from "<column key>_<row>", e.g.
                                // "items:price_0" for the first row.
                                this.WriteProperty(columnNames[col], columnTypes[col], record.Get((columnKeys[col] + ("_" 
                                                    + row))));
                                if ((col < (columns.Size() - 1))) {
                                    this.WriteSeparator();
                                }
                            }
                        }
                        OutputBuffer.Append("}");
                        if ((row < (count - 1))) {
                            this.WriteSeparator();
                        }
                    }
                    OutputBuffer.Append("]");
                    if ((ProtocolVersion > FeedWriterBase.Version2)) {
                        this.WriteSeparator();
                    }
                }
            }
            // separatorNeeded stays false until the first field is written, so from Version3 the
            // first field gets no leading comma; below Version3 every field gets one because
            // __metadata precedes it.
            bool separatorNeeded = false;
            IReadable fields;
            // UseRawNames takes every attribute on the record; otherwise only FieldMap keys are
            // written.
            if ((this.UseRawNames == true)) {
                fields = record.ListAttrs(null, false).Iterator();
            }
            else {
                fields = FieldMap.GetKeys();
            }
            while (fields.HasValue()) {
                string field = ((string)(fields.GetValueObject()));
                FeedWriter.FieldMapping mapping = this.GetFieldMapping(field);
                string fieldKey = StringUtil.ToLower(mapping.Name);
                // A non-empty SelectMap without "*" restricts output to fields whose lowercased
                // mapped name is selected.
                if (this.SelectMap.Size() > 0) {
                    if ((this.SelectMap.ContainsKey("*") == false)) {
                        if ((this.SelectMap.ContainsKey(fieldKey) == false)) {
                            continue;
                        }
                    }
                }
                // Lookup tries the field key first, then the lowercased mapped name; only the
                // first value is written, and null when neither exists.
                ObjectList3 values = record.GetAttrValues(field, true);
                if ((values == null)) {
                    values = record.GetAttrValues(fieldKey, true);
                }
                if ((ProtocolVersion < FeedWriterBase.Version3 | separatorNeeded)) {
                    this.WriteSeparator();
                }
                string fieldType = mapping.Type;
                // Without UseRawNames the mapped display name, not the lookup key, becomes the
                // JSON property name.
                if ((this.UseRawNames == false)) {
                    field = mapping.Name;
                }
                this.WriteProperty(field, fieldType, ((values == null) ? null : ((string)(values.Get(0)))));
                separatorNeeded = true;
            }
            // Closes the "d" wrapper opened for a single entry below Version3.
            if ((this.FormatAsEntry && (ProtocolVersion <= FeedWriterBase.Version2))) {
                OutputBuffer.Append("}");
            }
            OutputBuffer.Append("}");
            // Same rule as the XML writer: output is flushed once more than 150 entries
            // accumulate.
            this.EntryCount = (this.EntryCount + 1);
            if ((EntryCount > 150)) {
                this.FlushOutput(context);
                this.EntryCount = 0;
            }
            writtenCount = (writtenCount + 1);
        }
        /// <summary>
        /// Closes what WriteFeedOpen opened, adding next-page links and counts, then the callback
        /// close, and flushes.
        /// </summary>
        protected internal override void WriteFeedClose(RequestContext context) {
            if ((this.errorWritten == true)) {
                return;
            }
            if ((this.FormatAsEntry == false)) {
                if ((ProtocolVersion >= FeedWriterBase.Version3)) {
                    // From Version3 a next link turns the ending into "]," followed by the
                    // nextLink property and "}", with the property name chosen by Version4.
                    string nextLink = this.GetNextPageLink(context);
                    if ((MirorelHelpers.IsEmpty(nextLink) == true)) {
                        OutputBuffer.Append("]}");
                    }
                    else {
                        OutputBuffer.Append("],\r\n");
                        if ((ProtocolVersion >= FeedWriterBase.Version4)) {
                            OutputBuffer.Append("\"@odata.nextLink\":\"");
                        }
                        else {
                            OutputBuffer.Append("\"odata.nextLink\":\"");
                        }
                        OutputBuffer.Append(nextLink).Append("\"\r\n}");
                    }
                }
                else {
                    OutputBuffer.Append("\r\n]");
                    if ((ProtocolVersion == FeedWriterBase.Version1)) {
                        OutputBuffer.Append("}");
                    }
                    else {
                        // Version2 prefers the root metadata "odata:nexturl" and falls back to
                        // GetNextPageLink; the count prefers "odata:count" over
                        // "odata:return_count" and is written as a JSON string.
                        string nextUrl = context.GetRootMeta().Get("odata:nexturl");
                        if ((MirorelHelpers.IsEmpty(nextUrl) == true)) {
                            nextUrl = this.GetNextPageLink(context);
                        }
                        if ((MirorelHelpers.IsEmpty(nextUrl) == false)) {
                            OutputBuffer.Append(",\r\n\"__next\": \"").Append(nextUrl).Append("\"");
                        }
                        string count = this.Entity.GetAttr("odata:count", true);
                        if ((MirorelHelpers.IsEmpty(count) == true)) {
                            count = this.Entity.GetAttr("odata:return_count", true);
                        }
                        if ((MirorelHelpers.IsEmpty(count) == false)) {
                            OutputBuffer.Append(",\r\n\"__count\": \"").Append(count).Append("\"");
                        }
                        // The two closing braces end "d" and the outer object opened in
                        // WriteFeedOpen.
                        OutputBuffer.Append("\r\n}\r\n");
                        OutputBuffer.Append("}");
                    }
                }
            }
            if ((MirorelHelpers.IsEmpty(this.GetCallbackName()) == false)) {
                OutputBuffer.Append(");");
            }
            this.FlushOutput(context);
        }
        /// <summary>
        /// Writes a __metadata object whose uri is uri plus key, with an empty key replaced by
        /// KeyBuffer's text; a null uri or type drops that property, and the separator appears only
        /// when both are present.
        /// </summary>
        private void WriteMetadataObject(string uri, string typeName, string key) {
            OutputBuffer.Append((("\r\n\"" 
                        + (MetadataKey + "\": {")) 
                        + "\r\n"));
            if ((uri != null)) {
                if (StringUtil.IsNullOrEmpty(key)) {
                    key = this.KeyBuffer.ToString();
                }
                OutputBuffer.Append((("\"" 
                            + (UriKey + "\": \"")) 
                            + (uri + (key + "\""))));
            }
            if ((typeName != null)) {
                if ((uri != null)) {
                    this.WriteSeparator();
                }
                OutputBuffer.Append((("\"" 
                            + (TypeKey + "\": \"")) 
                            + (typeName + ("\"" 
                            + "\r\n"))));
            }
            OutputBuffer.Append("}");
        }
        public JsonFeedWriter() {
        }
        /// <summary>
        /// Property names used by WriteMetadataObject; as static fields they are shared by every
        /// instance.
        /// </summary>
        public static string MetadataKey = "__metadata";
        public static string UriKey = "uri";
        public static string TypeKey = "type";
    }
    /// <summary>
    /// Writes the JSON service document, adding one entity set per Handle call whose record carries
    /// a name.
    /// </summary>
    internal sealed class JsonServiceDocumentWriter : ServiceDocumentWriter {
        /// <summary>
        /// Entity sets written so far; any value above zero puts a comma before the next one.
        /// </summary>
        private int collectionCount;
        public override void Handle(RequestContext context, DataRecord record) {
            // BeginService runs on each Handle call when IsDefaultVersion is false, not only the
            // first.
            if ((IsDefaultVersion == false)) {
                this.BeginService(context);
            }
            // Records without "odata:name", and those whose kind is "FunctionImport" compared
            // case-insensitively, add nothing, but the buffer is still flushed.
            if (((record != null) 
                        && (StringUtil.IsNullOrEmpty(record.Get("odata:name")) == false)) 
                        && (MirorelHelpers.EqualsIgnoreCase(record.Get("odata:kind"), "FunctionImport") == false)) {
                if ((this.collectionCount > 0)) {
                    OutputBuffer.Append(",");
                }
                // Above Version3 each entry carries name, kind and url; above Version2 name and
                // url; otherwise just the URL-encoded name as a string. The url is the URL-encoded
                // name, escaped for JSON.
                if ((ProtocolVersion > FeedWriterBase.Version3)) {
                    OutputBuffer.Append(("{\"name\":\"" 
                                + (StringEscaper.Escape(record.Get("odata:name")) + ("\",\"kind\":\"" 
                                + (StringEscaper.Escape(record.Get("odata:kind")) + ("\",\"url\":\"" 
                                + (StringEscaper.Escape(StringUtil.UrlEncode(record.Get("odata:name"))) + "\"}")))))));
                }
                else if ((ProtocolVersion > FeedWriterBase.Version2)) {
                    OutputBuffer.Append(("{\"name\":\"" 
                                + (StringEscaper.Escape(record.Get("odata:name")) + ("\",\"url\":\"" 
                                + (StringEscaper.Escape(StringUtil.UrlEncode(record.Get("odata:name"))) + "\"}")))));
                }
                else {
                    OutputBuffer.Append(("\"" 
                                + (StringEscaper.Escape(StringUtil.UrlEncode(record.Get("odata:name"))) + "\"")));
                }
                this.collectionCount = (this.collectionCount + 1);
            }
            this.FlushOutput(context);
        }
        protected internal override bool IsJson() {
            return true;
        }
        protected internal override string GetContentType(RequestContext context) {
            string contentType = "application/json";
            return (contentType + ";charset=utf-8");
        }
        /// <summary>
        /// These openings pair with WriteServiceEnd: the "value" array from Version3 up, and "d"
        /// then "EntitySets" below it.
        /// </summary>
        protected internal override void WriteServiceStart(string name) {
            if ((ProtocolVersion >= FeedWriterBase.Version4)) {
                OutputBuffer.Append(("{\"@odata.context\":\"" 
                            + (this.ServiceUri + ("$metadata\"" 
                            + ",\"value\":["))));
            }
            else if ((ProtocolVersion > FeedWriterBase.Version2)) {
                OutputBuffer.Append(("{\"odata.metadata\":\"" 
                            + (this.ServiceUri + ("$metadata\"" 
                            + ",\"value\":["))));
            }
            else {
                OutputBuffer.Append("{\r\n");
                OutputBuffer.Append("\"d\" : {\r\n");
                OutputBuffer.Append("\"EntitySets\" : [\r\n");
            }
        }
        /// <summary>
        /// Above Version2 this closes "value" and the object; otherwise it closes the array, "d"
        /// and the outer object.
        /// </summary>
        protected internal override void WriteServiceEnd() {
            if ((ProtocolVersion > FeedWriterBase.Version2)) {
                OutputBuffer.Append("]}");
            }
            else {
                OutputBuffer.Append("\r\n]");
                OutputBuffer.Append("\r\n}");
                OutputBuffer.Append("\r\n}");
            }
        }
        public JsonServiceDocumentWriter() {
        }
    }
}
