using System;

namespace App.Messaging {
    /// <summary>
    /// Base XML reader that flattens XML documents into rows.
    /// </summary>
    internal partial class XmlRecordReader : IXmlHandler {
        /// <summary>
        /// The expected markup type, checked before parsing.
        /// </summary>
        private string expectedRoot;
        /// <summary>
        /// The encoding string.
        /// </summary>
        private string charset = "utf-8";
        /// <summary>
        /// Mapping of XML paths to custom column names.
        /// </summary>
        private PropertyMap columnMap;
        /// <summary>
        /// Mapping of plain XML paths to custom column names.
        /// </summary>
        private PropertyMap aliasMap;
        /// <summary>
        /// Values found outside a row element, by column name.
        /// </summary>
        protected internal KeyValueMap<string, ItemList2<string>> RepeatedValues = new KeyValueMap<string, ItemList2<string>>();
        /// <summary>
        /// Paths of the elements that start a row.
        /// </summary>
        private ObjectList2 repeatPaths = new ObjectList2();
        /// <summary>
        /// Paths of nested elements that produce extra rows.
        /// </summary>
        private ObjectList2 collapsePaths = new ObjectList2();
        /// <summary>
        /// Paths ending in /* that select the rows by their parent.
        /// </summary>
        private ObjectList2 wildcardPaths = new ObjectList2();
        /// <summary>
        /// Mapping of paths whose values are joined into one column.
        /// </summary>
        private PropertyMap typeMap;
        /// <summary>
        /// The joined value delimiter.
        /// </summary>
        private string listSeparator = ",";
        /// <summary>
        /// Mapping of paths whose content is kept as an XML fragment.
        /// </summary>
        private PropertyMap collapseMap;
        /// <summary>
        /// The fragment output mode (default).
        /// </summary>
        private int mode = XmlMode;
        /// <summary>
        /// Return rows as raw lists.
        /// </summary>
        private bool rawMode;
        /// <summary>
        /// Include every element and attribute of a row as a column.
        /// </summary>
        private bool includeAllColumns = true;
        /// <summary>
        /// Add sibling indexes to paths.
        /// </summary>
        private bool trackIndexes = true;
        /// <summary>
        /// Character that replaces path separators in column names.
        /// </summary>
        private char separatorChar = '_';
        /// <summary>
        /// Prefix added to column names that have none.
        /// </summary>
        private string defaultNamespace;
        /// <summary>
        /// Record the source path of each value.
        /// </summary>
        private bool captureOrder;
        /// <summary>
        /// Store the name of the row element in a column.
        /// </summary>
        private bool emitRepeatName;
        /// <summary>
        /// Column name used to store the row element name.
        /// </summary>
        private string repeatNameColumn = "xml:repeatElementName";
        /// <summary>
        /// Lower-case column names in raw mode.
        /// </summary>
        private bool lowerCaseNames = true;
        /// <summary>
        /// Number of rows per batch, or -1 for none.
        /// </summary>
        private int batchSize = -1;
        /// <summary>
        /// Keep index brackets in column names.
        /// </summary>
        private bool keepBrackets;
        /// <summary>
        /// Emit a row when no nested rows were collected.
        /// </summary>
        private bool emitEmpty = true;
        /// <summary>
        /// Skip the text of elements that contain child elements.
        /// </summary>
        private bool skipEmptyRoot;
        /// <summary>
        /// Preserve whitespace in elements.
        /// </summary>
        private bool preserveWhitespace = true;
        /// <summary>
        /// Keep only the first value of a repeated column.
        /// </summary>
        private bool keepFirstValue;
        /// <summary>
        /// Column positions by column name.
        /// </summary>
        protected internal PropertyMap AttributeIndex = new PropertyMap();
        /// <summary>
        /// The list of arrays of column values.
        /// </summary>
        protected internal ObjectList3 Records = new ObjectList3();
        /// <summary>
        /// Rows collected from nested elements.
        /// </summary>
        protected internal ObjectList3 PendingRecords = new ObjectList3();
        /// <summary>
        /// The row being built.
        /// </summary>
        protected internal ObjectList3 CurrentRecord = new ObjectList3();
        /// <summary>
        /// The nested row being built.
        /// </summary>
        protected internal ObjectList3 CurrentCollapsed = new ObjectList3();
        /// <summary>
        /// Text of the current element.
        /// </summary>
        protected internal TextBuilder CurrentText = new TextBuilder();
        /// <summary>
        /// Current path with sibling indexes.
        /// </summary>
        protected internal TextBuilder IndexedPath = new TextBuilder(1024);
        /// <summary>
        /// Current path without indexes.
        /// </summary>
        protected internal TextBuilder PlainPath = new TextBuilder(1024);
        /// <summary>
        /// Current path starting at a wildcard match.
        /// </summary>
        protected internal TextBuilder AttributePath = new TextBuilder(1024);
        /// <summary>
        /// Length of the indexed path at each depth.
        /// </summary>
        protected internal int[] IndexedPathStarts = new int[64];
        /// <summary>
        /// Length of the plain path at each depth.
        /// </summary>
        protected internal int[] PlainPathStarts = new int[64];
        /// <summary>
        /// Length of the wildcard path at each depth.
        /// </summary>
        protected internal int[] AttributePathStarts = new int[64];
        /// <summary>
        /// The depth level of the current element.
        /// </summary>
        private int elementLevel = -1; // root
        /// <summary>
        /// Original paths given with a [0] index, by normalized path.
        /// </summary>
        private PropertyMap indexedKeyMap = new PropertyMap();
        /// <summary>
        /// The namespace prefix of the current element.
        /// </summary>
        protected internal string CurrentPrefix = "";
        /// <summary>
        /// Current path used for joined values.
        /// </summary>
        private string typedPath = "";
        /// <summary>
        /// Path of the current row element.
        /// </summary>
        protected internal string ListRootPath;
        /// <summary>
        /// Path of the current nested row element.
        /// </summary>
        protected internal string CollapseRootPath;
        /// <summary>
        /// Wildcard path that selected the rows.
        /// </summary>
        protected internal string RepeatPattern;
        /// <summary>
        /// Inside a row element.
        /// </summary>
        protected internal bool InRepeatList;
        /// <summary>
        /// Inside a nested row element.
        /// </summary>
        protected internal bool InCollapse;
        /// <summary>
        /// Joined values found outside rows.
        /// </summary>
        internal KeyValueMap<string, TextBuilder> TypedValues = new KeyValueMap<string, TextBuilder>();
        /// <summary>
        /// Joined values found in the current row.
        /// </summary>
        internal KeyValueMap<string, TextBuilder> ListValues = new KeyValueMap<string, TextBuilder>();
        /// <summary>
        /// Joined values found in the current nested row.
        /// </summary>
        internal KeyValueMap<string, TextBuilder> CollapsedValues = new KeyValueMap<string, TextBuilder>();
        /// <summary>
        /// Attribute filter matched by the current element.
        /// </summary>
        private string attributeFilter = "";
        /// <summary>
        /// Inside an element kept as a fragment.
        /// </summary>
        private bool inFragment;
        /// <summary>
        /// Builder for fragment content.
        /// </summary>
        private XmlDocumentBuilder fragmentBuilder;
        /// <summary>
        /// Path inside the current fragment.
        /// </summary>
        private TextBuilder fragmentPath = new TextBuilder(1024);
        /// <summary>
        /// Fragment path lengths at each depth.
        /// </summary>
        protected internal ItemList2<int> CollectionStack = new ItemList2<int>();
        /// <summary>
        /// Depth used for sibling indexes.
        /// </summary>
        protected internal int ElementDepth;
        /// <summary>
        /// Number of attributes in the current element.
        /// </summary>
        protected internal int AttributeCount;
        /// <summary>
        /// Sibling index of the current element.
        /// </summary>
        protected internal int CurrentIndex;
        /// <summary>
        /// Prefix column names with the namespace prefix.
        /// </summary>
        protected internal bool UsePrefix = false;
        /// <summary>
        /// Name of the current row element.
        /// </summary>
        private string repeatElementName = "";
        /// <summary>
        /// Paths of elements that contain child elements.
        /// </summary>
        private PropertyMap emptyRootPaths = new PropertyMap();
        /// <summary>
        /// Are there nested row paths?
        /// </summary>
        private bool hasCollapsePaths;
        /// <summary>
        /// Are there wildcard paths?
        /// </summary>
        private bool hasWildcardPaths;
        /// <summary>
        /// Are there columns defined by paths?
        /// </summary>
        private bool hasColumnMap;
        /// <summary>
        /// Are there alias columns?
        /// </summary>
        private bool hasAliasMap;
        /// <summary>
        /// Are there fragment paths?
        /// </summary>
        private bool hasCollapseMap;
        /// <summary>
        /// Are there joined value paths?
        /// </summary>
        private bool hasTypeMap;
        /// <summary>
        /// Do column paths use attribute filters?
        /// </summary>
        private bool hasAttributeFilters;
        /// <summary>
        /// Have the values found outside rows been added to the rows?
        /// </summary>
        private bool fixedValuesApplied;
        /// <summary>
        /// Column positions by output name.
        /// </summary>
        private PropertyMap columnIndex = new PropertyMap();
        /// <summary>
        /// Processing context.
        /// </summary>
        protected internal RequestContext3 ItemContext;
        /// <summary>
        /// The XML parser.
        /// </summary>
        internal XmlNavigator2 Parser;
        /// <summary>
        /// Receives the rows as they are read.
        /// </summary>
        protected internal IRecordSink RecordSink;
        /// <summary>
        /// An exception from the XML parser or the reader callback processing.
        /// </summary>
        protected internal System.Exception PendingError;
        /// <summary>
        /// Columns of the current row that hold a pending null value.
        /// </summary>
        internal ItemList2<int> PendingIndexes = new ItemList2<int>();
        /// <summary>
        /// Whether any column holds a pending null value.
        /// </summary>
        internal bool HasPendingIndexes;
        /// <summary>
        /// The rows built as items, kept until the next parse; and the sibling counts per depth.
        /// </summary>
        private ItemList<DataRow2> recordItems;
        private ItemList<PropertyMap> siblingCounts;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The processing context.</param>
        public XmlRecordReader(RequestContext3 context) {
            siblingCounts = new ItemList<PropertyMap>();
            if (context == null) {
                throw new MirorelException("MIRORELXmlBase",
                        "The context must be specified for MIRORELXmlBase to create items.");
            }
            ItemContext = context;
        }

        /// <summary>
        /// Provides XML parsing from a single source with default pathing.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        public void ParseString(string xml) {
            ParseStringCore(xml, (PropertyMap)null, "/", true);
        }

        /// <summary>
        /// Provides XML parsing from a single source with default pathing via char[].
        /// </summary>
        /// <param name="buffer">The XML string in char[]</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public void ParseBuffer(char[] buffer, int offset, int length) {
            this.ParseBufferWithAttributes(buffer, offset, length, (PropertyMap)null, "/", true);
        }

        /// <summary>
        /// Provides XML parsing from a single source with specific pathing.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <param name="path">The path string.</param>
        public void ParseStringWithPath(string xml, string path) {
            ParseStringCore(xml, (PropertyMap)null, path, true);
        }

        /// <summary>
        /// Provides XML parsing from a single source with specific pathing in char[].
        /// </summary>
        /// <param name="buffer">The XML string in char[]</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="path">The XML path.</param>
        public void ParseBufferWithPath(char[] buffer, int offset, int length, string path) {
            this.ParseBufferWithAttributes(buffer, offset, length, (PropertyMap)null, path, true);
        }

        /// <summary>
        /// Provides XML parsing from a single source with specific pathing and column mapping.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <param name="columns">The custom path bindings.</param>
        /// <param name="path">The path string.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ParseStringCore(string xml, PropertyMap columns, string path, bool includeAll) {
            ItemList<string> paths = new ItemList<string>();
            paths.Add(path);
            ParseStringWithAttributes(xml, columns, paths, includeAll);
        }

        /// <summary>
        /// Provides XML parsing from a single source with a specific path and column mapping in char[].
        /// </summary>
        /// <param name="buffer">The XML string in char[]</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="columns">The custom bindings.</param>
        /// <param name="path">The path string.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ParseBufferWithAttributes(char[] buffer, int offset, int length, PropertyMap columns, string path, bool includeAll) {
            ItemList<string> paths = new ItemList<string>();
            paths.Add(path);
            ParseBufferCore(buffer, offset, length, columns, paths, includeAll);
        }

        /// <summary>
        /// Provides XML parsing from a single source with one or more specific paths and column mapping.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <param name="columns">The custom bindings.</param>
        /// <param name="paths">The list string of paths.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ParseStringWithAttributes(string xml, PropertyMap columns, ItemList<string> paths, bool includeAll) {
            ConfigureParser(columns, paths, includeAll);
            // We are now ready to evaluate.
            FeedText(xml);
            FlushPending();
        }

        /// <summary>
        /// Provides XML parsing from a single source with one or more specific paths and column mapping in char[].
        /// </summary>
        /// <param name="buffer">The XML string in char[]</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="columns">The custom bindings.</param>
        /// <param name="paths">The list string of paths.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ParseBufferCore(char[] buffer, int offset, int length, PropertyMap columns, ItemList<string> paths, bool includeAll) {
            ConfigureParser(columns, paths, includeAll);
            // We are now ready to evaluate.
            FeedBuffer(buffer, offset, length);
            FlushPending();
        }

        /// <summary>
        /// Base common initialization.
        /// </summary>
        /// <param name="columns">The custom column mapping.</param>
        /// <param name="path">The XPath value.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ConfigureWithPath(PropertyMap columns, string path, bool includeAll) {
            ItemList<string> paths = new ItemList<string>();
            if (path.Length > 0) {
                paths.Add(path);
            }
            ConfigureParser(columns, paths, includeAll);
        }

        /// <summary>
        /// Base common initialization.
        /// </summary>
        /// <param name="columns">The custom column mapping.</param>
        /// <param name="paths">The list of XPath values.</param>
        /// <param name="includeAll">True to include all columns, false to include only mapped ones.</param>
        public void ConfigureParser(PropertyMap columns, ItemList<string> paths, bool includeAll) {
            Parser = new XmlNavigator2((IXmlHandler)this);
            Parser.SetBuildDom(false);
            Parser.SetValidate(false);
            Parser.SetConfig("CacheContent=False");
            Parser.SetConfig("Charset=" + charset);
            Parser.SetConfig("StringProcessingOptions=1");
            Parser.SetConfig("DisableEvalEntityEvent=True");
            Parser.SetConfig("PreserveWhitespace=" + preserveWhitespace.ToString());
            this.includeAllColumns = includeAll;
            // Translate XML paths to internal paths.
            columnMap = BuildMapCore(columns, (PropertyMap)null, true);
            // With no path, or with "/", the whole document is one row list. In that case
            // InRepeatList is true from the start.
            this.repeatPaths = new ObjectList2();
            this.wildcardPaths = new ObjectList2();
            if (paths.Size() == 0 || paths.Get(0).Equals("/")) {
                // Use default pathing.
                this.repeatPaths.Add("/");
                ListRootPath = "/";
                InRepeatList = true;
            } else {
                // Evaluate all passed XPaths.
                using (ItemEnumerator2<string> enumerator = paths.Iterate()) {
                    while (enumerator.MoveNext()) {
                        string path = enumerator.s;
                        if (path.EndsWith("/*")) {
                            wildcardPaths.Add(path);
                        } else {
                            this.repeatPaths.Add(this.NormalizePath(path));
                        }
                    }
                }
            }
            // Clearing recordItems makes GetRecords rebuild its items after a new parse.
            Records.Clear();
            PendingRecords.Clear();
            RepeatedValues.Clear();
            TypedValues.Clear();
            recordItems = null;
            fixedValuesApplied = false;
            hasCollapsePaths = collapsePaths.GetCount() > 0;
            hasWildcardPaths = wildcardPaths.GetCount() > 0;
            hasColumnMap = (columnMap != null && columnMap.Size() > 0);
            hasAliasMap = (aliasMap != null && (aliasMap).Size() > 0);
            this.hasCollapseMap = (collapseMap != null && collapseMap.Size() > 0);
            hasTypeMap = (typeMap != null && typeMap.Size() > 0);
        }

        /// <summary>
        /// Routine for performing parsing.
        /// </summary>
        public void FeedBuffer(char[] buffer, int offset, int length) {
            this.ThrowPendingError();
            // The expected root is checked before parsing, so a response that is not XML fails
            // with a clear message.
            if (this.expectedRoot != null && !this.expectedRoot.Contains("xml")) {
                throw ResponseErrorMessages.CreateException("500",
                        "Invalid XML markup. Expected xml, but instead found [{0}].", new object[] { this.expectedRoot });
            }
            try {
                Parser.Feed(buffer, offset, length);
            } catch (System.Exception ex) {
                // Parser errors that mention invalid XML are given a fixed message. All other
                // errors are wrapped unchanged.
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid XML")) {
                    throw ResponseErrorMessages.CreateException("500",
                            "{0} Expected xml, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Routine for performing parsing.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        public void FeedText(string xml) {
            this.ThrowPendingError();
            if (this.expectedRoot != null && !this.expectedRoot.Contains("xml")) {
                throw ResponseErrorMessages.CreateException("500",
                        "Invalid XML markup. Expected xml, but instead found [{0}].", new object[] { this.expectedRoot });
            }
            try {
                Parser.Parse(xml);
            } catch (System.Exception ex) {
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid XML")) {
                    throw ResponseErrorMessages.CreateException("500",
                            "{0} Expected xml, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Adds the row being built, if any, and emits all rows.
        /// </summary>
        public void FlushPending() {
            this.ThrowPendingError();
            // A row left open, which happens with the default root "/", is copied into Records
            // before emitting. The copy keeps it separate from the reused CurrentRecord.
            if (this.CurrentRecord.Size() > 0) {
                ObjectList3 record = new ObjectList3();
                record.AddAll(this.CurrentRecord);
                Records.Add(record);
                this.CurrentRecord.Clear();
            }
            EmitRecords();
        }

        /// <summary>
        /// Sets whether rows are returned as raw lists.
        /// </summary>
        /// <param name="value">True for raw lists, false for named values.</param>
        public void SetRawMode(bool value) {
            rawMode = value;
        }

        /// <summary>
        /// Gets whether rows are returned as raw lists.
        /// </summary>
        public bool IsRawMode() {
            return rawMode;
        }

        /// <summary>
        /// Sets the markup type expected in the results.
        /// </summary>
        /// <param name="root">The expected markup type.</param>
        public void SetExpectedRoot(string root) {
            expectedRoot = root;
        }

        /// <summary>
        /// Sets whether column names are lower-cased in raw mode.
        /// </summary>
        /// <param name="value">True to lower-case names, false to keep the source case.</param>
        public void SetLowerCaseNames(bool value) {
            lowerCaseNames = value;
        }

        /// <summary>
        /// Preserve whitespace in elements.
        /// </summary>
        /// <param name="value">True to respect whitespace (default), false to trim.</param>
        public void SetPreserveWhitespace(bool value) {
            preserveWhitespace = value;
            if (Parser != null) {
                Parser.SetConfig("PreserveWhitespace=" + value.ToString());
            }
        }

        /// <summary>
        /// Sets whether only the first value of a repeated column is kept.
        /// </summary>
        /// <param name="value">True to keep the first value, false to collect all values.</param>
        public void SetKeepFirstValue(bool value) {
            keepFirstValue = value;
        }

        /// <summary>
        /// Sets whether column names get the namespace prefix.
        /// </summary>
        /// <param name="value">True for yes, false for no.</param>
        public void SetUsePrefix(bool value) {
            UsePrefix = value;
        }

        /// <summary>
        /// Sets whether sibling indexes are added to paths.
        /// </summary>
        /// <param name="value">True for yes, false for no.</param>
        public void SetTrackIndexes(bool value) {
            trackIndexes = value;
        }

        public void SetDefaultNamespace(string value) {
            defaultNamespace = value;
        }

        public void SetKeepBrackets(bool value) {
            keepBrackets = value;
        }

        public void SetSkipEmptyRoot(bool value) {
            this.skipEmptyRoot = value;
        }

        public void AddIgnorePath(string path) {
            collapsePaths.Add(this.NormalizePath(path));
        }

        public void AddIgnorePaths(ItemList<string> paths) {
            using (ItemEnumerator2<string> enumerator = paths.Iterate()) {
                while (enumerator.MoveNext()) {
                    string path = enumerator.s;
                    collapsePaths.Add(this.NormalizePath(path));
                }
            }
        }

        public void SetAliasMap(PropertyMap map) {
            aliasMap = this.BuildMap(map);
        }

        public void SetCollapseMap(PropertyMap map) {
            collapseMap = this.BuildMap(map);
        }

        public void SetTypeMap(PropertyMap map) {
            typeMap = this.BuildMapWithLookup(map, indexedKeyMap);
        }

        public void SetMode(string value) {
            value = value.ToLower();
            if (value.Equals(XmlRecordReader.XmlKeyword)) {
                mode = XmlMode;
                return;
            }
            if (value.Equals(XmlRecordReader.JsonKeyword)) {
                mode = JsonMode;
            }
        }

        public void SetListSeparator(string value) {
            this.listSeparator = value;
        }

        public void SetSeparatorChar(char value) {
            separatorChar = value;
        }

        public void SetCaptureOrder(bool value) {
            captureOrder = value;
        }

        public void SetEmitEmpty(bool value) {
            emitEmpty = value;
        }

        public void SetCharset(string value) {
            charset = value;
        }

        public void ApplyCharset(string value) {
            Parser.SetConfig("Charset=" + value);
        }

        public void SetRecordSink(IRecordSink sink) {
            RecordSink = sink;
        }

        public void SetBatchSize(int size) {
            batchSize = size;
        }

        public void SetEmitRepeatName(bool value) {
            emitRepeatName = value;
        }

        /// <summary>
        /// Utility method for converting a single XML path to an internal path.
        /// </summary>
        /// <param name="path">XML style path to convert.</param>
        /// <returns>The internal path.</returns>
        public string NormalizePath(string path) {
            string[] parts;
            if (path.Length <= 0) {
                return "";
            }

            path = path.Replace("\\","/");
            if (!path.StartsWith("/")) {
                path = "/" + path;
            }
            if (path.EndsWith("/")) {
                path = StringHelper.Substring(path, 0, path.Length - 1);
            }
            // "[0]" is removed everywhere, so an explicit first index matches unindexed paths.
            path = path.Replace("[0]", "");
            parts = StringUtil.Split(path, "/");
            path = "";
            for (int index = 0; index < parts.Length; index++) {
                if (StringUtil.IsNullOrEmpty(parts[index])) {
                    continue;
                }

                int colon = parts[index].IndexOf(":");
                string part = parts[index];

                // Only the last segment keeps a bracket filter, with whitespace and &quot;
                // removed, so filter keys line up with the keys built from attributes. A namespace
                // prefix is cut from each segment.
                if ((index == parts.Length - 1) && parts[index].IndexOf("[") > 0) {

                    int bracket = parts[index].IndexOf("[");
                    path += "/" + StringHelper.Substring(part, (colon + 1), bracket);
                    string filter = StringUtil.RegexReplace(StringHelper.Substring(part, bracket), "\\s+|&quot;", "");
                    path += filter;
                } else {
                    path += "/" + StringHelper.Substring(part, (colon + 1), part.Length);
                }
            }
            return path;
        }

        /// <summary>
        /// Utility method for converting a set of XML paths to internal paths.
        /// </summary>
        /// <param name="map">XML style pathing.</param>
        /// <returns>Internal style paths.</returns>
        public PropertyMap BuildMap(PropertyMap map) {
            return this.BuildMapWithLookup(map, (PropertyMap)null);
        }

        /// <summary>
        /// Utility method for converting a set of XML paths to internal paths.
        /// </summary>
        /// <param name="map">XML style pathing.</param>
        /// <param name="lookup">Receives the original paths given with a [0] index.</param>
        /// <returns>Internal style paths.</returns>
        public PropertyMap BuildMapWithLookup(PropertyMap map, PropertyMap lookup) {
            return this.BuildMapCore(map, lookup, false);
        }

        /// <summary>
        /// Utility method for converting a set of XML paths to internal paths.
        /// </summary>
        /// <param name="map">XML style pathing.</param>
        /// <param name="lookup">Receives the original paths given with a [0] index.</param>
        /// <param name="detectFilters">True to detect attribute filters in the paths.</param>
        /// <returns>Internal style paths.</returns>
        public PropertyMap BuildMapCore(PropertyMap map, PropertyMap lookup, bool detectFilters) {
            PropertyMap result = new PropertyMap();
            if (map == null) {
                return result;
            }
            IReadable keys = map.GetKeys();
            while (keys.HasValue()) {
                string key = (string)keys.GetValueObject();
                string column = (string)map.Get(key);
                string path = NormalizePath(key);
                result.Put(path, column);
                if (lookup != null && key.IndexOf("[0]") > 0) {
                    lookup.Put(path, key);
                }

                if (detectFilters) {
                    // Only filters in the last segment of a column path turn on the attribute
                    // filter lookups during parsing.
                    if (!hasAttributeFilters && StringHelper.Substring(path, path.LastIndexOf("/")).Contains("[@")) {
                        hasAttributeFilters = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Propagate the parsing exception here and end this parser.
        /// </summary>
        private void ThrowPendingError() {
            if (PendingError != null) {
                if ((object)PendingError is MirorelException) {
                    throw (MirorelException)(object)PendingError;
                }
                throw new MirorelException("XML parsing error.", StringUtil.GetExceptionMessage(PendingError));
            }
        }

        /// <summary>
        /// Creates a map of output column names to positions for faster writing.
        /// </summary>
        private PropertyMap BuildColumnIndex() {
            IReadable keys = AttributeIndex.GetKeys();
            while (keys.HasValue()) {
                string key = (string)keys.GetValueObject();
                int position = (int)AttributeIndex.Get(key);
                string name;
                if (hasColumnMap && columnMap.ContainsKey(key)) {
                    name = (string)columnMap.Get(key);
                } else if (hasAliasMap && aliasMap.ContainsKey(key)) {
                    name = (string)aliasMap.Get(key);
                } else if (hasCollapseMap && collapseMap.ContainsKey(key)) {
                    name = (string)collapseMap.Get(key);
                } else if (hasTypeMap && typeMap.ContainsKey(key)) {
                    name = (string)typeMap.Get(key);
                } else {
                    name = key;
                }

                // Outside raw mode, each part around "@" is converted separately, so attribute
                // markers are kept.
                if (!IsRawMode()) {
                    if (name.IndexOf("@") > 0) {
                        string[] parts = StringUtil.Split(name, "@");
                        TextBuilder builder = new TextBuilder();
                        for (int index = 0; index < parts.Length; index++) {
                            builder.Append(StringUtil.EncodeXmlName(parts[index]));
                            if (index < (parts.Length - 1)) {
                                // No separator after the last part
                                builder.Append("@");
                            }
                        }
                        name = builder.ToString();
                    } else {
                        name = StringUtil.EncodeXmlName(name);
                    }
                }
                if (!StringUtil.IsNullOrEmpty(defaultNamespace) && name.IndexOf(':') < 0) {
                    name = defaultNamespace + ":" + name;
                }
                if (lowerCaseNames && IsRawMode()) {
                    name = name.ToLower();
                }
                // Cross reference to index
                if (!columnIndex.ContainsKey(name)) {
                    columnIndex.Put(name, position);
                }
            }
            return columnIndex;
        }

        /// <summary>
        /// Adds the values found outside rows to all rows exactly once.
        /// </summary>
        private void ApplyRepeatedValues() {
            // The guard stops repeated calls from adding the values outside rows twice.
            // EmitRecords clears the guard after each batch, so the next batch receives them too.
            if (fixedValuesApplied) {
                return;
            }
            IReadable keys;
            for (int row = 0; row < Records.Size(); row++) {
                keys = RepeatedValues.GetKeys();
                while (keys.HasValue()) {
                    string column = (string)keys.GetValueObject();
                    foreach (string value in RepeatedValues.Get(column)) {
                        AddValue((ObjectList3)Records.Get(row), column, value);
                    }
                }
                if (hasTypeMap) {
                    keys = TypedValues.GetKeys();
                    while (keys.HasValue()) {
                        string column = (string)keys.GetValueObject();
                        AddValue((ObjectList3)Records.Get(row), column, TypedValues.Get(column).ToString());
                    }
                }
            }
            fixedValuesApplied = true;
        }

        /// <summary>
        /// Builds items from the rows and passes them on.
        /// </summary>
        private void EmitRecords() {
            bool batched;
            // Batching needs both a sink and a positive size. Otherwise each row is pushed or sent
            // as soon as it is built.
            if (RecordSink == null || batchSize <= 0) {
                batched = false;
            } else {
                batched = true;
            }
            this.ApplyRepeatedValues();
            PropertyMap columns = BuildColumnIndex();
            if (batched) {
                recordItems = new ItemList<DataRow2>();
            }
            for (int row = 0; row < Records.Size(); row++) {
                DataRow2 item;
                if (batched) {
                    item = ItemContext.CreateItem();
                } else {
                    // Without batching, the shared work item is reused for each row, so it is
                    // cleared before values are written.
                    item = ItemContext.GetWorkItem();
                }
                if (this.IsRawMode()) {
                    item.SetItemCaseSensitive(true);
                    item.SetArrayList((ObjectList3)this.Records.Get(row));
                    item.SetHashtable(columns);
                } else {
                    item.ClearAttribute("*");
                    DataRow2 values = ItemContext.CreateItem();
                    IReadable keys = columns.GetKeys();
                    ObjectList3 record = (ObjectList3)this.Records.Get(row);
                    int count = record.Size();
                    while (keys.HasValue()) {
                        string column = (string)keys.GetValueObject();
                        int position = (int)columns.Get(column);
                        if (position < count) {
                            if (record.Get(position) is ObjectList3) {
                                values.SetValueList(column, (ObjectList3)record.Get(position));
                            } else {
                                values.SetAttributeValue(column, (string)record.Get(position));
                            }
                        }
                    }
                    item.CopyFrom(values);
                }
                if (RecordSink == null) {
                    ItemContext.PushResults();
                } else if (!batched) {
                    RecordSink.OnRowRead(ItemContext);
                } else {
                    recordItems.Add(item);
                }
            }
            if (batched) {
                RecordSink.OnRecords(recordItems);
            }
            // Positions added to the column index are copied back into AttributeIndex, so later
            // batches keep the same layout.
            if (columns.Size() > AttributeIndex.Size()) {
                IReadable names = columns.GetKeys();
                while (names.HasValue()) {
                    string name = (string)names.GetValueObject();
                    // So long as column is not null
                    if (columns.Get(name) != null) {
                        int position = (int)columns.Get(name);
                        if (position >= AttributeIndex.Size()) {
                            AttributeIndex.Put(name, position);
                        }
                    }
                }
            }
            if (batchSize > 0) {
                Records.Clear();
                fixedValuesApplied = false;
            }
        }

        /// <summary>
        /// Gets the rows as items.
        /// </summary>
        public ItemList<DataRow2> GetRecords() {
            // A list built earlier by batching or by a previous call is returned unchanged.
            if (recordItems != null && recordItems.Size() > 0) {
                return recordItems;
            }
            this.ThrowPendingError();
            if (this.CurrentRecord.Size() > 0) {
                ObjectList3 record = new ObjectList3();
                record.AddAll(this.CurrentRecord);
                Records.Add(record);
                this.CurrentRecord.Clear();
            }
            this.ApplyRepeatedValues();
            PropertyMap columns = BuildColumnIndex();
            recordItems = new ItemList<DataRow2>();
            for (int row = 0; row < Records.Size(); row++) {
                DataRow2 item = ItemContext.CreateItem();
                if (this.IsRawMode()) {
                    item.SetItemCaseSensitive(true);
                    item.SetArrayList((ObjectList3)this.Records.Get(row));
                    item.SetHashtable(columns);
                } else {
                    IReadable keys = columns.GetKeys();
                    ObjectList3 values = (ObjectList3)this.Records.Get(row);
                    int count = values.Size();
                    while (keys.HasValue()) {
                        string column = (string)keys.GetValueObject();
                        int position = (int)columns.Get(column);
                        if (position < count) {
                            if (values.Get(position) is ObjectList3) {
                                item.SetValueList(column, (ObjectList3)values.Get(position));
                            } else {
                                item.SetAttributeValue(column, (string)values.Get(position));
                            }
                        }
                    }
                }
                recordItems.Add(item);
            }
            return recordItems;
        }

        /// <summary>
        /// Get the number of rows for the result.
        /// </summary>
        public int CountRecords() {
            return (Records.Size());
        }

        /// <summary>
        /// Tracks the sibling index of an element.
        /// </summary>
        private void TrackElementIndex(string name) {
            ElementDepth++;
            // The counts list grows by one map for each new depth level.
            int levels = siblingCounts.Size();
            if (levels < ElementDepth) {
                siblingCounts.Add(new PropertyMap());
            } else if (ElementDepth < levels) {
                for (int level = ElementDepth; level < levels; level++) {
                    siblingCounts.Get(level).Clear();
                }
            }
            string path;
            if (trackIndexes) {
                path = this.IndexedPath.ToString();
            } else {
                path = this.PlainPath.ToString();
            }
            // Row roots and nested row roots always get index 0. This keeps their column names
            // free of sibling suffixes, so every row shares the same columns.
            if (path.Equals(this.ListRootPath) || this.collapsePaths.Contains(path)) {
                // No index on row elements.
                CurrentIndex = 0;
                return;
            }
            if (UsePrefix) {
                name = this.CurrentPrefix + ":" + name;
            }
            int index = 0;
            // Sibling counts are kept per depth. The list at depth-1 counts names under the
            // current parent. Deeper levels are cleared when the depth goes back up, so counts
            // restart for each new parent.
            PropertyMap counts = siblingCounts.Get(ElementDepth - 1);
            if (counts.ContainsKey(name)) {
                index = (int)counts.Get(name);
                index++;
                counts.Put(name, index);
            } else {
                counts.Put(name, index); // start at 0
            }
            CurrentIndex = index;
            // The first sibling (index 0) adds no bracket, so only repeats get a suffix. For
            // example, the second <a> gives "/a[1]".
            if (CurrentIndex < 1) {
                return;
            }
            if (trackIndexes) {
                IndexedPath.Append("[").Append(CurrentIndex).Append("]");
            }
            if (inFragment) {
                fragmentPath.Append("[").Append(CurrentIndex).Append("]");
            }
        }

        /// <summary>
        /// Builds a column name from the current path.
        /// </summary>
        private string BuildColumnName(string path) {
            if (InCollapse) {
                // Inside a nested row, the column name is taken from the plain path with the row
                // root prefix removed.
                if (CollapseRootPath.Length <= PlainPath.Length) {
                    path = StringHelper.Substring(PlainPath, ListRootPath.Length + 1);
                }
            } else if (InRepeatList) {
                int rootLength = ListRootPath.Length;
                // For the default root "/", only the root character is cut. For any other root,
                // the root and the following slash are cut, and this is done only when the path is
                // longer than the root.
                if (rootLength == 1 && ListRootPath.Equals("/")) {
                    path = trackIndexes ? StringHelper.Substring(IndexedPath, rootLength) : StringHelper.Substring(PlainPath, rootLength);
                } else if (rootLength < (trackIndexes ? IndexedPath.Length : PlainPath.Length)) {
                    path = trackIndexes ? StringHelper.Substring(IndexedPath, rootLength + 1) : StringHelper.Substring(PlainPath, rootLength + 1);
                }
            }

            char[] name = new char[path.Length];
            int length = 0;
            for (int index = 0; index < path.Length; index++) {
                char character = path[index];
                // Path separators, and opening brackets unless brackets are kept, turn into the
                // separator character. Dots are always dropped, and closing brackets are dropped
                // unless brackets are kept. For example, "a/b[1]" becomes "a_b_1".
                if (character == '/' || (character == '[' && !keepBrackets)) {
                    name[length] = separatorChar;
                    length++;
                } else if (character != '.') {
                    if (character != ']' || keepBrackets) {
                        name[length] = character;
                        length++;
                    } else {
                        continue;
                    }
                } else {
                    continue;
                }
            }
            return new string(name, 0, length);
        }

        public void OnText(string text) {
            if (PendingError != null) {
                return;
            }
            try {
                CurrentText.Append(text);
            } catch (System.Exception ex) {
                this.PendingError = ex;
            }
        }

        public void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
            if (PendingError != null) {
                return;
            }

            // The depth arrays are doubled once the current level reaches the last slot, so the
            // next level always has a place to save its path length. For example, with 64 slots
            // the arrays grow to 128 when elementLevel is 63.
            if (elementLevel == IndexedPathStarts.Length - 1) {
                this.GrowDepthArrays();
            }

            if (UsePrefix) {
                int prefixEnd = qualifiedName.IndexOf(":");
                if (prefixEnd > 0) {
                    CurrentPrefix = StringHelper.Substring(qualifiedName, 0, prefixEnd);
                }
            }
            // Plain tag with no namespace
            int colon = localName.IndexOf(":");
            if (colon > 0) {
                localName = StringHelper.Substring(localName, colon + 1);
            }
            try {
                // The parent element has children.
                if (skipEmptyRoot && includeAllColumns) {
                    string parentPath = trackIndexes ? IndexedPath.ToString() : PlainPath.ToString();
                    if (!emptyRootPaths.Contains(parentPath)) {
                        emptyRootPaths.Put(parentPath, "");
                    }
                }
                string wildcardPath = "";
                if (hasWildcardPaths) {
                    wildcardPath = (trackIndexes ? IndexedPath.ToString() : PlainPath.ToString()) + "/*";
                }
                // The level is raised before the path lengths are saved, so each slot holds the
                // path length from before this element was added. OnElementEnd trims the paths
                // back to that same slot before it lowers the level.
                this.elementLevel++;
                // Get element's attribute count
                AttributeCount = Parser.GetAttributeCount();
                // Save length prior to new elements
                PlainPathStarts[elementLevel] = PlainPath.Length;
                // Add element to path
                PlainPath.Append("/").Append(localName);
                if (trackIndexes) {
                    // Save length prior to new elements
                    IndexedPathStarts[elementLevel] = IndexedPath.Length;
                    // Add element to path
                    IndexedPath.Append("/").Append(localName);
                }
                if (hasWildcardPaths) {
                    // Save length prior to new elements
                    AttributePathStarts[elementLevel] = AttributePath.Length;
                    // Add element to path
                    AttributePath.Append("/").Append(localName);
                }
                if (inFragment) {
                    CollectionStack.Add(fragmentPath.Length);
                    fragmentPath.Append("/").Append(UsePrefix ? CurrentPrefix + ":" : "").Append(localName);
                }
                if (hasTypeMap) {
                    typedPath = trackIndexes ? IndexedPath.ToString() : PlainPath.ToString();
                }
                if (trackIndexes) {
                    // Support element depth indexing.
                    TrackElementIndex(localName);
                } else if (inFragment) {
                    // Support element depth indexing for fragments only.
                    TrackElementIndex(localName);
                }
                string path = PlainPath.ToString();
                if (!InRepeatList) {
                    if (hasWildcardPaths && this.wildcardPaths.Contains(wildcardPath)) {
                        RepeatPattern = wildcardPath;
                        // Clear the wildcard path
                        AttributePath.SetLength(0);
                        // The wildcard path restarts at the matched pattern. Its level starts are
                        // copied from the indexed starts so that later trims in OnElementEnd cut
                        // back to the right lengths.
                        this.AttributePathStarts = new int[IndexedPathStarts.Length];
                        // Copy the indexed path lengths
                        for (int level = 0; level <= elementLevel; level++) {
                            AttributePathStarts[level] = IndexedPathStarts[level];
                        }
                        AttributePath.Append(wildcardPath);
                        ListRootPath = path;
                        this.CurrentIndex = 0;
                        this.InRepeatList = true;
                        // Save this element for later evaluation.
                        this.repeatElementName = localName;
                    } else if (this.repeatPaths.Contains(path) || (trackIndexes && this.repeatPaths.Contains(IndexedPath.ToString()))) {
                        InRepeatList = true;
                        repeatElementName = localName;
                        ListRootPath = path;
                        IndexedPath.SetLength(0);
                        IndexedPath.Append(path);
                        CurrentIndex = 0;
                    }
                }
                // A nested row path starts collecting into CurrentCollapsed. The collected row is
                // queued when the element ends.
                if (this.hasCollapsePaths && this.collapsePaths.Contains(path)) {
                    InCollapse = true;
                    CollapseRootPath = path;
                    CurrentIndex = 0;
                }
                // Fragment capture starts only inside a row and only once, matched by either the
                // plain path or the wildcard-relative path.
                if (hasCollapseMap && !inFragment && InRepeatList) {
                    if (collapseMap.ContainsKey(path) || collapseMap.ContainsKey(AttributePath.ToString())) {
                        inFragment = true;
                        fragmentPath.SetLength(0);
                        CollectionStack.Clear();
                        CollectionStack.Add(fragmentPath.Length);
                        fragmentPath.Append("/").Append(UsePrefix ? CurrentPrefix + ":" : "").Append(localName);
                        // Support element depth indexing for fragments only
                        if (!trackIndexes) {
                            TrackElementIndex(localName);
                        }
                        if (mode == XmlMode) {
                            if (fragmentBuilder == null) {
                                fragmentBuilder = new XmlDocumentBuilder();
                            } else {
                                fragmentBuilder.Clear();
                            }
                            fragmentBuilder.SetIncludeDeclaration(false);
                        }
                    }
                }

                attributeFilter = "";
                for (int index = 0; index < AttributeCount; index++) {
                    string column = null;
                    // The indexed, plain and joined-value keys are built for each attribute,
                    // because the column maps may be keyed by any of these forms.
                    string indexedKey = (trackIndexes ? IndexedPath.ToString() : path) + "@" + Parser.GetAttributeLocalName(index);
                    string plainKey = path + "@" + Parser.GetAttributeLocalName(index);
                    string typedKey = hasTypeMap ? typedPath + "@" + Parser.GetAttributeLocalName(index) : "";
                    if (hasColumnMap && columnMap.ContainsKey(indexedKey)) {
                        // Mapped attributes found outside a row are stored per column and added to
                        // every row later. Inside a row, the indexed key becomes the column.
                        if (!InRepeatList) {
                            column = (string)columnMap.Get(indexedKey);
                            if (!RepeatedValues.ContainsKey(column)) {
                                RepeatedValues.Put(column, new ItemList2<string>());
                            }
                            RepeatedValues.Get(column).Add(Parser.GetAttributeValue(index));
                            column = null;
                        } else {
                            column = indexedKey;
                        }
                    } else if (hasColumnMap && InCollapse && columnMap.ContainsKey(path)) {
                        column = plainKey;
                    } else if (hasTypeMap && (typeMap.ContainsKey(typedKey) || (typeMap.ContainsKey(plainKey) && !indexedKeyMap.ContainsKey(plainKey)))) {
                        column = typedKey;
                        // When the joined-value mapping has an empty name, the plain key is used
                        // as the column, so that indexed siblings join into one column.
                        if (StringUtil.IsNullOrEmpty((string)typeMap.Get(typedKey))) {
                            column = plainKey;
                        }
                        if (InCollapse) {
                            if (CollapsedValues.ContainsKey(column)) {
                                CollapsedValues.Get(column).Append(this.listSeparator).Append(Parser.GetAttributeValue(index));
                            } else {
                                CollapsedValues.Put(column, new TextBuilder(Parser.GetAttributeValue(index)));
                            }
                        } else if (InRepeatList) {
                            if (ListValues.ContainsKey(column)) {
                                ListValues.Get(column).Append(this.listSeparator).Append(Parser.GetAttributeValue(index));
                            } else {
                                ListValues.Put(column, new TextBuilder(Parser.GetAttributeValue(index)));
                            }
                        } else {
                            if (TypedValues.ContainsKey(column)) {
                                TypedValues.Get(column).Append(this.listSeparator).Append(Parser.GetAttributeValue(index));
                            } else {
                                TypedValues.Put(column, new TextBuilder(Parser.GetAttributeValue(index)));
                            }
                        }
                        column = null;
                    } else if ((includeAllColumns || inFragment) && InRepeatList) {
                        column = BuildColumnName("/") + "@" + Parser.GetAttributeLocalName(index);
                        if (UsePrefix && !StringUtil.IsNullOrEmpty(CurrentPrefix)) {
                            column = this.CurrentPrefix + ":" + column;
                        }
                    }

                    if (column != null) {
                        if (inFragment) {
                            if (mode == XmlMode) {
                                this.AddFragmentValue(fragmentPath.ToString() + "@" + Parser.GetAttributeLocalName(index),
                                        Parser.GetAttributeValue(index));
                            }
                        } else {
                            this.SetValue(column, Parser.GetAttributeValue(index));
                        }
                    }
                    // Records the attribute filter that matched a mapped path. OnElementEnd then
                    // appends it to the path to find the column.
                    if (hasAttributeFilters) {
                        String filter = "[@" + Parser.GetAttributeLocalName(index) + "=" + Parser.GetAttributeValue(index) + "]";
                        indexedKey = (trackIndexes ? IndexedPath.ToString() : path) + filter;
                        plainKey = path + filter;
                        if (columnMap.ContainsKey(indexedKey) || columnMap.ContainsKey(plainKey)) {
                            attributeFilter = filter;
                        }
                    }
                }
            } catch (System.Exception ex) {
                PendingError = ex;
            }
            // Text is reset at each start tag, so a parent's text never includes text that came
            // before a child.
            CurrentText.SetLength(0);
        }

        /// <summary>
        /// End of an element
        /// </summary>
        /// <param name="namespaceUri">The namespace of the element.</param>
        /// <param name="localName">The name of the element.</param>
        /// <param name="qualifiedName">The qualified name of the element.</param>
        /// <param name="isEmpty">Whether the element is empty.</param>
        public void OnElementEnd(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
            if (PendingError != null) {
                return;
            }

            // The depth goes down only when TrackElementIndex raised it, which happens when
            // indexes are tracked or a fragment is open.
            if (trackIndexes || inFragment) {
                ElementDepth--;
            }
            string plainPath;
            // Plain tag w.o. namespace.
            if (localName.IndexOf(":") > 0) {
                localName = StringHelper.Substring(localName, (localName.IndexOf(":") + 1));
            }
            plainPath = PlainPath.ToString();
            string keyPath = trackIndexes ? IndexedPath.ToString() : plainPath;
            string orderPath = "";
            try {
                string column = null;
                // Lookups follow a fixed priority: column map, then alias map, then joined values,
                // then nested-row columns, then wildcard columns, then attribute filters, then all
                // columns. Only the first match sets the column.
                if (hasColumnMap && columnMap.ContainsKey(keyPath)) {
                    column = CollectRepeatedValue(this.columnMap, keyPath);
                    if (captureOrder) {
                        orderPath = (string)columnMap.Get(keyPath);
                    }
                } else if (hasAliasMap && aliasMap.ContainsKey(plainPath)) {
                    column = CollectRepeatedValue(this.aliasMap, plainPath);
                    if (captureOrder) {
                        orderPath = (string)aliasMap.Get(plainPath);
                    }
                } else if (hasTypeMap && (typeMap.ContainsKey(typedPath) || (typeMap.ContainsKey(plainPath) && !indexedKeyMap.ContainsKey(plainPath)))) {
                    column = typedPath;
                    if (StringUtil.IsNullOrEmpty((string)typeMap.Get(typedPath))) {
                        column = plainPath;
                    }
                    if (InCollapse) {
                        if (CollapsedValues.ContainsKey(column)) {
                            CollapsedValues.Get(column).Append(this.listSeparator).Append(CurrentText.ToString());
                        } else {
                            CollapsedValues.Put(column, new TextBuilder(CurrentText.ToString()));
                        }
                    } else if (InRepeatList) {
                        if (ListValues.ContainsKey(column)) {
                            ListValues.Get(column).Append(this.listSeparator).Append(CurrentText.ToString());
                        } else {
                            ListValues.Put(column, new TextBuilder(CurrentText.ToString()));
                        }
                    } else {
                        if (TypedValues.ContainsKey(column)) {
                            TypedValues.Get(column).Append(this.listSeparator).Append(CurrentText.ToString());
                        } else {
                            TypedValues.Put(column, new TextBuilder(CurrentText.ToString()));
                        }
                    }
                    column = null;
                } else if (hasColumnMap && InCollapse && columnMap.ContainsKey(plainPath)) {
                    column = plainPath;
                    if (captureOrder) {
                        orderPath = (string)columnMap.Get(plainPath);
                    }
                } else if (hasColumnMap && InRepeatList && !StringUtil.IsNullOrEmpty(RepeatPattern) && columnMap.ContainsKey(AttributePath.ToString())) {
                    column = AttributePath.ToString();
                    if (captureOrder) {
                        orderPath = (string)columnMap.Get(AttributePath.ToString());
                    }
                } else if (hasAttributeFilters && (columnMap.ContainsKey(keyPath + attributeFilter) || (columnMap.ContainsKey(plainPath + attributeFilter)))) {
                    if (columnMap.ContainsKey(keyPath + attributeFilter)) {
                        column = CollectRepeatedValue(this.columnMap, keyPath + attributeFilter);
                        if (captureOrder) {
                            orderPath = (string)columnMap.Get(keyPath + attributeFilter);
                        }
                    } else {
                        column = CollectRepeatedValue(this.columnMap, plainPath + attributeFilter);
                        if (captureOrder) {
                            orderPath = (string)columnMap.Get(plainPath + attributeFilter);
                        }
                    }
                } else if (includeAllColumns && InRepeatList) {
                    // With skipEmptyRoot set, elements that had child elements add no column for
                    // their own text.
                    if (!skipEmptyRoot || !emptyRootPaths.ContainsKey(keyPath)) {
                        column = BuildColumnName("/");
                        // When the element has text and a sibling index, the trailing "_n" is cut
                        // from the column name, so repeats fold into one column as a list. For
                        // example, "tag_2" becomes "tag". Inside a nested row the name comes from
                        // the plain path, which has no "_n" to cut.
                        if (CurrentText.Length > 0) {
                            string suffix = "_" + StringUtil.IntToString(CurrentIndex);
                            if (CurrentIndex > 0 && !InCollapse) {
                                column = StringHelper.Substring(column, 0, column.Length - suffix.Length);
                            }
                        }
                        if (UsePrefix && !StringUtil.IsNullOrEmpty(CurrentPrefix)) {
                            column = CurrentPrefix + ":" + column;
                        }
                        if (captureOrder) {
                            orderPath = column;
                        }
                    }
                }

                if (inFragment) {
                    this.AddFragmentValue(fragmentPath.ToString(), CurrentText.ToString());
                } else if (column != null) {
                    this.SetValue(column, CurrentText.ToString());
                    if (captureOrder) {
                        this.SetValue("xml:repeatElementOrder", orderPath);
                    }
                }

                // Closing the row root first flushes joined values into the row, then adds the
                // row, or one row for each nested record.
                if (InRepeatList && plainPath.Equals(ListRootPath)) {
                    IReadable keys = this.ListValues.GetKeys();
                    while (keys.HasValue()) {
                        string key = (string)keys.GetValueObject();
                        this.SetValue(key, this.ListValues.Get(key).ToString());
                    }
                    this.ListValues.Clear();
                    this.InRepeatList = false;
                    if (this.PendingRecords.Size() > 0) {
                        // Create additional rows.
                        this.CurrentRecord.SetSize((int)this.AttributeIndex.Size());
                        if (emitRepeatName) {
                            this.SetValue(repeatNameColumn, this.repeatElementName);
                        }
                        for (int row = 0; row < this.PendingRecords.Size(); row++) {
                            ObjectList3 record = new ObjectList3();
                            ObjectList3 pending = (ObjectList3)this.PendingRecords.Get(row);
                            record.AddAll(this.CurrentRecord);
                            int count = pending.Size();
                            if (count > this.CurrentRecord.Size()) {
                                record.SetSize(count);
                            }
                            for (int position = 0; position < count; position++) {
                                // An empty slot takes the nested value directly. A filled slot
                                // becomes a list that holds the row value followed by the nested
                                // values, so no value is lost.
                                if (record.Get(position) == null) {
                                    record.SetAt(pending.Get(position), position);
                                    continue;
                                }

                                // Possible merger
                                if (pending.Get(position) != null) {
                                    object existing = record.Get(position);
                                    if (existing is ObjectList3) {
                                        if (pending.Get(position) is ObjectList3) {
                                            ((ObjectList3)existing).AddAll((ObjectList3)pending.Get(position));
                                        } else {
                                            ((ObjectList3)existing).Add((string)pending.Get(position));
                                        }
                                    } else {
                                        ObjectList3 merged = new ObjectList3();
                                        merged.Add((string)existing);
                                        if (pending.Get(position) is ObjectList3) {
                                            merged.AddAll((ObjectList3)pending.Get(position));
                                        } else {
                                            merged.Add((string)pending.Get(position));
                                        }
                                        record.SetAt(merged, position);
                                    }
                                }
                            }
                            Records.Add(record);
                        }
                        // A new list is used here instead of clearing the old one, because rows
                        // added earlier still refer to their own record copies.
                        this.PendingRecords = new ObjectList3();
                    } else if (this.emitEmpty || !this.hasCollapsePaths) {
                        // A row element selected by a wildcard pattern is not added on its own
                        // when the element is the wildcard parent itself, so the parent does not
                        // become an extra row.
                        if (StringUtil.IsNullOrEmpty(this.RepeatPattern)
                                || !(this.ListRootPath + "/*").Equals(this.RepeatPattern)) {
                            this.CurrentRecord.SetSize(AttributeIndex.Size());
                            if (this.emitRepeatName) {
                                this.SetValue(this.repeatNameColumn, this.repeatElementName);
                            }
                            Records.Add(this.CurrentRecord);
                        }
                    }
                    // Once a batch is full, the rows are emitted and Records is cleared inside
                    // EmitRecords. The check fires when a row closes and the count reaches or
                    // passes the size.
                    if (batchSize > 0 && this.Records.Size() >= batchSize) {
                        EmitRecords();
                    }
                    // A new list is created instead of clearing the old one, because Records may
                    // already hold a reference to the row that was just closed.
                    this.CurrentRecord = new ObjectList3();
                    this.PendingIndexes.Clear();
                    this.HasPendingIndexes = false;
                    if (!StringUtil.IsNullOrEmpty(this.RepeatPattern)) {
                        ListRootPath = StringHelper.Substring(this.RepeatPattern, 0, (this.RepeatPattern.Length - 2));
                    }
                } else if (this.InCollapse && plainPath.Equals(this.CollapseRootPath)) {
                    // Closing a nested row root flushes its joined values into the nested row,
                    // then queues the row for the parent row.
                    IReadable keys = this.CollapsedValues.GetKeys();
                    while (keys.HasValue()) {
                        string key = (string)keys.GetValueObject();
                        this.SetValue(key, this.CollapsedValues.Get(key).ToString());
                    }
                    this.CollapsedValues.Clear();
                    this.InCollapse = false;
                    this.CollapseRootPath = "";
                    this.PendingRecords.Add(CurrentCollapsed);
                    this.CurrentCollapsed = new ObjectList3();
                    this.PendingIndexes.Clear();
                    this.HasPendingIndexes = false;
                }
            } catch (System.Exception ex) {
                this.PendingError = ex;
            }
            // Detects a close tag that does not match the last opened element: the text after the
            // saved start of this level must equal the local name. The error is only recorded, so
            // the trims below still run and the next call to ThrowPendingError raises it.
            if (!StringHelper.Substring(PlainPath, (PlainPathStarts[elementLevel] + 1)).Equals(localName)) {
                this.PendingError = new MirorelException("MIRORELXmlBaseFireEndElement",
                        "Unbalanced element tag: " + StringHelper.Substring(PlainPath, (PlainPathStarts[elementLevel] + 1)));
            }
            // Remove element
            PlainPath.SetLength(PlainPathStarts[elementLevel]);
            if (trackIndexes) {
                // Remove the element from the indexed path.
                IndexedPath.SetLength(IndexedPathStarts[elementLevel]);
            }
            if (hasWildcardPaths) {
                this.AttributePath.SetLength(this.AttributePathStarts[elementLevel]);
            }
            this.elementLevel--;
            // Restores the fragment path to its length before this element. An empty stack is left
            // unchanged.
            if (inFragment) {
                int last = this.CollectionStack.Size() - 1;
                if (last >= 0) {
                    this.fragmentPath.SetLength(this.CollectionStack.Get(last));
                    this.CollectionStack.RemoveAt(last);
                }
            }

            if (hasTypeMap) {
                this.typedPath = trackIndexes ? this.IndexedPath.ToString() : this.PlainPath.ToString();
            }
            this.CurrentPrefix = "";
            CurrentText.SetLength(0);
        }

        public void OnAttribute(string name, string value) {
            if (PendingError != null) {
                return;
            }
            this.CurrentText.Append(value);
        }

        public void OnProcessingInstruction(string text) {
        }

        public void OnWarning(int code, string message) {
        }

        public void OnEntity(string name, string[] values) {
        }

        public void OnEvdefenSection(string text) {
        }

        public void OnWhitespace(string text) {
        }

        public void OnSignificantWhitespace(string text) {
        }

        public void OnDefaultAttribute(string name, string value) {
        }

        public void OnComment(string text) {
        }

        public void OnNotation(string text) {
        }

        /// <summary>
        /// Gets the values found outside rows.
        /// </summary>
        public KeyValueMap<string, ItemList2<string>> GetRepeatedValues() {
            return RepeatedValues;
        }

        /// <summary>
        /// Stores a value found outside a row, or returns the path inside one.
        /// </summary>
        private string CollectRepeatedValue(PropertyMap map, string path) {
            if (!InRepeatList) {
                string column = (string)map.Get(path);
                if (!RepeatedValues.ContainsKey(column)) {
                    RepeatedValues.Put(column, new ItemList2<string>());
                }
                RepeatedValues.Get(column).Add(this.CurrentText.ToString());
                return null;
            }
            return path;
        }

        private void SetValue(string column, string value) {
            if (InCollapse) {
                AddValue(this.CurrentCollapsed, column, value);
                return;
            } else {
                AddValue(this.CurrentRecord, column, value);
            }
        }

        private void AddValue(ObjectList3 record, string column, string value) {
            object stored = AttributeIndex.Get(column);
            int position;
            if (stored == null) {
                position = AttributeIndex.Size();
                AttributeIndex.Put(column, position);
            } else {
                position = (int)stored;
            }
            // Grow the row to hold the column
            if (position >= record.Size()) {
                record.SetSize(position + 1);
            }
            object existing = (object)record.Get(position);
            if (existing == null) {
                // In the case that a temporary null is present, convert the column to a list.
                int pending = (this.HasPendingIndexes) ? PendingIndexes.IndexOf(position) : -1;
                if (pending >= 0) {
                    ObjectList3 values = new ObjectList3();
                    values.Add((string)null);
                    values.Add(value);
                    record.SetAt((object)values, position);
                    PendingIndexes.RemoveAt(pending);
                    if (PendingIndexes.Size() == 0) {
                        HasPendingIndexes = false;
                    }
                } else {
                    record.SetAt(value, position);
                    // A null value is recorded as pending, so a later value for the same column
                    // becomes a list instead of overwriting the null.
                    if (value == null) {
                        PendingIndexes.Add(position);
                        HasPendingIndexes = true;
                    }
                }
                return;
            }
            if (existing is ObjectList3) {
                ((ObjectList3)existing).Add(value);
                return;
            }
            // With keepFirstValue set, a second scalar value is dropped. A column that is already
            // a list still gains the new value, because the list branch above returns first.
            if (keepFirstValue) {
                return;
            }
            ObjectList3 list = new ObjectList3();
            list.Add((string)existing);
            list.Add(value);
            record.SetAt(list, (int)position);
        }

        private void AddFragmentValue(string path, string value) {
            // Sibling index brackets are removed only from the first path segment after the
            // leading slash, so repeated fragment roots share one output path. For example,
            // "/item[2]/name" becomes "/item/name", and "/item[2]@id" becomes "/item@id".
            int bracket = path.IndexOf("[", 1); // don't worry about the first one
            int slash = path.IndexOf("/", 1); // don't include '/' pre element
            int at = path.IndexOf("@", 1);
            if (bracket > 0) {
                if (slash < 0 || bracket < slash) {
                    if (at > 0 && slash < 0) {
                        path = StringHelper.Substring(path, 0, bracket) + StringHelper.Substring(path, at);
                    } else {
                        path = StringHelper.Substring(path, 0, bracket) + (slash > 0 ? StringHelper.Substring(path, slash) : "");
                    }
                }
            }
            if (mode == XmlMode) {
                this.fragmentBuilder.AddValue(path, value);
            }

            string plainPath = PlainPath.ToString();
            string attributePath = AttributePath.ToString();
            if (InRepeatList) {
                if (collapseMap.ContainsKey(plainPath) || collapseMap.ContainsKey(attributePath)) {
                    // An attribute value never closes the fragment. Only the element text that
                    // ends at the fragment root stores the built XML under the mapped column and
                    // leaves fragment mode.
                    if (!(at >= 0)) {
                        if (mode == XmlMode) {
                            if (collapseMap.ContainsKey(plainPath)) {
                                this.SetValue((string)collapseMap.Get(plainPath), fragmentBuilder.ToString());
                            } else {
                                this.SetValue((string)collapseMap.Get(attributePath), fragmentBuilder.ToString());
                            }
                            this.fragmentBuilder.Clear();
                        }
                        inFragment = false;
                    }
                }
            }
        }

        private void GrowDepthArrays() {
            int len = IndexedPathStarts.Length * 2;

            int[] indexedStarts = new int[len];
            int[] plainStarts = new int[len];
            int[] attributeStarts = new int[len];

            for (int level = 0; level <= this.elementLevel; level++) {
                indexedStarts[level] = IndexedPathStarts[level];
                plainStarts[level] = PlainPathStarts[level];
                attributeStarts[level] = AttributePathStarts[level];
            }
            IndexedPathStarts = indexedStarts;
            PlainPathStarts = plainStarts;
            AttributePathStarts = attributeStarts;
        }

        /// <summary>
        /// Decodes entity references in the text.
        /// </summary>
        protected internal string UnescapeText(string text) {
            return Parser.GetAttribute(text);
        }
        public static string XmlKeyword = "xml";
        public static string JsonKeyword = "json";
        private static int XmlMode = 0;
        private static int JsonMode = 1;
    }
}
