namespace App.Messaging
{
    using System;
    internal partial class JsonRecordReader : IJsonHandler
    {
        /// <summary>
        /// Optional root name checked by ParseText before parsing: a non-null value that does not
        /// contain "json" fails the parse with a 500 error, and null skips the check.
        /// </summary>
        private string expectedRoot = null;
        // the rows built as items, kept until the next parse
        private ItemList<DataRow2> rows;
        /// <summary>
        /// Column map keyed by paths in ConvertPath form, with column names as values. ConvertMap
        /// returns an empty map for a null source, so hasColumnMap, not a null test, tells whether
        /// it is in use.
        /// </summary>
        private PropertyMap columnMap = null;
        /// <summary>
        /// Alias maps in the same converted-path form. pathAliases are matched on LocalPath,
        /// nodeAliases mark subtrees that are captured whole as XML or JSON text, and arrayAliases
        /// gather repeated values into one separator-joined string.
        /// </summary>
        private PropertyMap pathAliases = null;
        private PropertyMap arrayAliases = null;
        private PropertyMap nodeAliases = null;
        /// <summary>
        /// When true, each row gets the raw record list plus the shared name-to-index map. When
        /// false, names are XML-encoded and values are copied onto the row one name at a time (see
        /// EmitRecords and GetRecords).
        /// </summary>
        private bool normalizeNames = true;
        private string namePrefix = null;
        /// <summary>
        /// Removes leading "[n]" segments from relative names, and makes generated column keys use
        /// LocalPath instead of the indexed FullPath.
        /// </summary>
        private bool stripIndexes = false;
        /// <summary>
        /// Adds a null placeholder (and an order entry) when an object inside an array closes right
        /// after an array end; see OnEndToken.
        /// </summary>
        private bool addOrderMarkers = true;
        /// <summary>
        /// Makes a column a list padded to the element's array index when the value sits in an
        /// object that is an array element, so list positions follow array positions (see
        /// SetRecordValue).
        /// </summary>
        private bool wrapSingleValues = false;
        private bool collectKeys = false;
        private bool emitRepeatName = false;
        private bool keepBrackets = false;
        /// <summary>
        /// When true, a second scalar for a column that already holds a scalar is dropped and the
        /// first stays. When false, both are kept in a list.
        /// </summary>
        private bool replaceDuplicateScalars = true;
        private bool rawStringProcessing = false;
        protected internal string RecordPath = null;
        protected internal string SinglePath = null;
        protected internal string RepeatMatchedPath = null;
        /// <summary>
        /// InRecord and InSingleObject decide where AddValue writes (CurrentRecord or SingleRecord)
        /// and whether map hits are stored now or kept as pending values.
        /// </summary>
        protected internal bool InRecord = false;
        protected internal bool InSingleObject = false;
        /// <summary>
        /// While capturingNode is set, values go into the XML or JSON builder instead of the
        /// record. captureLevel is the parser stack level at which row paths of captured values
        /// begin.
        /// </summary>
        private bool capturingNode = false;
        private int captureLevel = -1;
        private XmlDocumentBuilder xmlBuilder = null;
        private JsonTreeBuilder jsonBuilder = null;
        /// <summary>
        /// Generated column names keyed by FullPath or LocalPath. This map exists only when
        /// Configure was called with generateNames set, which is also the only case in which
        /// autoGenerateNames is true.
        /// </summary>
        private PropertyMap generatedNames = null;
        /// <summary>
        /// Cached by Configure from the lists and maps below, so each token skips lookups in empty
        /// collections. SetPathAliases and similar calls made after Configure change the maps but
        /// not these flags.
        /// </summary>
        private bool hasFilterPaths = false;
        private bool hasRepeatPaths = false;
        private bool hasColumnMap = false;
        private bool hasPathAliases = false;
        private bool hasNodeAliases = false;
        private bool hasArrayAliases = false;
        /// <summary>
        /// Stops ApplyPendingValues from adding outside-record values twice to the same completed
        /// records. It is reset by Configure and after every batched emit.
        /// </summary>
        private bool pendingValuesApplied = false;
        private ErrorParserBase recordObserver = null;
        protected internal RequestContext3 RecordFactory;
        internal JsonReader Parser;
        protected internal IRowSink RecordSink;
        /// <summary>
        /// Callbacks cannot throw through the parser, so the first failure is stored here. Every
        /// callback then returns early, and ThrowPendingException raises the failure at the next
        /// public step.
        /// </summary>
        protected internal System.Exception PendingException;
        /// <summary>
        /// PendingIndexes lists columns whose current cell received an explicit null. The flag
        /// avoids searching that list while it is empty.
        /// </summary>
        internal bool UsingPendingIndexes = false;
        private string charset = "utf-8";
        /// <summary>
        /// Selects how array scalars become values. Each-entry mode stores every element
        /// separately. Delimited mode joins them with valueSeparator into one value at the closing
        /// bracket. Indexed mode stores each under a name suffixed with its index.
        /// </summary>
        private int pushMode = PushModeEachEntry;
        /// <summary>
        /// Values matched by the column map or path aliases while no record is open, keyed by their
        /// mapped name. ApplyPendingValues adds them to every completed record.
        /// </summary>
        private KeyValueMap<string, ItemList2<string>> pendingValues = new KeyValueMap<string, ItemList2<string>>();
        private ObjectList2 recordPaths = new ObjectList2();
        private ObjectList2 filterPaths = new ObjectList2();
        private ObjectList2 repeatPaths = new ObjectList2();
        private string valueSeparator = ",";
        private int format = FormatJson;
        private bool writeEmptyValues = true;
        private bool autoGenerateNames = true;
        /// <summary>
        /// When true, FullPath carries element indexes and is used for column lookups. When false,
        /// LocalPath is used for both.
        /// </summary>
        protected internal bool UseIndexedPaths = true;
        private char pathSeparator = '_';
        private bool emitElementOrder = true;
        /// <summary>
        /// Column name under which TryCloseRecord stores the record's element name when
        /// emitRepeatName is set.
        /// </summary>
        private string repeatName = "json:repeatElementName";
        /// <summary>
        /// Record depth at which subtrees are captured automatically as node aliases; -1 turns this
        /// off.
        /// </summary>
        private int repeatLevel = -1;
        /// <summary>
        /// Used with skipLevel to discard values by array index inside records; -1 turns this off.
        /// </summary>
        private int minRecordIndex = -1;
        private bool lowerCaseKeys = true;
        /// <summary>
        /// A positive value makes records go out in groups during the parse (from OnStartToken and
        /// at the root's end), and CompletedRecords is cleared after each group. Zero or less keeps
        /// all records until FlushPending or GetRecords.
        /// </summary>
        private int batchSize = -1;
        private bool emitEmptyRecords = true;
        /// <summary>
        /// Maps each value name to its column index, assigned in first-seen order and shared by all
        /// records, so index n means the same column in every record list.
        /// </summary>
        protected internal PropertyMap ColumnIndexes = new PropertyMap();
        /// <summary>
        /// CompletedRecords holds finished record lists, NestedRecords holds the single-object
        /// records waiting to be merged into the enclosing record, CurrentRecord is the open
        /// record, and SingleRecord is the open single object.
        /// </summary>
        protected internal ObjectList3 CompletedRecords = new ObjectList3();
        protected internal ObjectList3 NestedRecords = new ObjectList3();
        protected internal ObjectList3 CurrentRecord = new ObjectList3();
        protected internal ObjectList3 SingleRecord = new ObjectList3();
        /// <summary>
        /// Text of the value being read. OnValue appends to it and the end-token handling stores or
        /// clears it. ValueIsNull stays true until a non-null value arrives.
        /// </summary>
        protected internal TextBuilder CurrentValue = new TextBuilder();
        protected internal bool ValueIsNull = true;
        protected internal TextBuilder FullPath = new TextBuilder(1024);
        protected internal TextBuilder LocalPath = new TextBuilder(1024);
        protected internal TextBuilder RepeatPathBuffer = new TextBuilder(1024);
        /// <summary>
        /// Buffer length before each pushed level, one slot per depth, so PopPath can cut each
        /// buffer back by one level. GrowPathStacks doubles these arrays when they fill.
        /// </summary>
        protected internal int[] FullPathStarts = new int[64];
        protected internal int[] LocalPathStarts = new int[64];
        protected internal int[] RepeatPathStarts = new int[64];
        /// <summary>
        /// Index of the top entry in the Starts stacks; -1 before the first level is pushed.
        /// </summary>
        private int pathDepth = -1;
        /// <summary>
        /// Converted array-alias keys whose original key contained "[0]", mapped to that original.
        /// OnEndToken does not match these by LocalPath alone.
        /// </summary>
        private PropertyMap indexedAliasPaths = new PropertyMap();
        /// <summary>
        /// Path of the latest named token (FullPath or LocalPath), kept only when array aliases
        /// exist. It is the first key tried when gathering array-alias values.
        /// </summary>
        private string currentAliasPath = "";
        /// <summary>
        /// Array-alias text joined by valueSeparator, keyed by alias key. ValueLists collects
        /// outside any record and is applied to every record, RecordValueLists is flushed when the
        /// record closes, and SingleValueLists when the single object closes.
        /// </summary>
        internal KeyValueMap<string, TextBuilder> ValueLists = new KeyValueMap<string, TextBuilder>();
        internal KeyValueMap<string, TextBuilder> RecordValueLists = new KeyValueMap<string, TextBuilder>();
        internal KeyValueMap<string, TextBuilder> SingleValueLists = new KeyValueMap<string, TextBuilder>();
        /// <summary>
        /// The previous end token's name or parent name, its level, its raw name, and its array
        /// index for "]". OnEndToken and CaptureNodeValue compare against these to tell a repeated
        /// name or a just-closed container from a new value.
        /// </summary>
        private string lastName = "~";
        private string lastToken = "~";
        private int lastLevel = -1;
        private int lastArrayIndex = -1;
        /// <summary>
        /// Array elements with an index below this value get no "[n]" in FullPath. With the default
        /// 1, element 0 keeps the bare path, which matches ConvertPath dropping a lone "[0]".
        /// SetIndexThreshold(true) sets 0, so every index is written and kept.
        /// </summary>
        private int indexThreshold = 1;
        /// <summary>
        /// Relative names of arrays met while collectKeys is set, each mapped to whether it was
        /// inside a record when first seen.
        /// </summary>
        private KeyValueMap<string, bool> collectedKeys = new KeyValueMap<string, bool>();
        /// <summary>
        /// Nesting depth inside the open record, counted from 0 at the record token; -1 outside
        /// records. It is compared with repeatLevel.
        /// </summary>
        private int recordDepth = -1;
        private string recordName = "";
        /// <summary>
        /// Parser stack level whose index decides whether values are discarded; -1 when no level is
        /// being checked.
        /// </summary>
        private int skipLevel = -1;
        /// <summary>
        /// Final name-to-index map filled by BuildColumnMap. It is never cleared here, so names
        /// resolved in one read remain for later ones.
        /// </summary>
        private PropertyMap resolvedColumns = new PropertyMap();
        private TextBuilder pathBuilder = new TextBuilder(1024);
        private TextBuilder segmentBuilder = new TextBuilder(1024);
        /// <summary>
        /// Scratch buffers: IndexSuffix holds the separator-plus-index text trimmed from generated
        /// names, and RowPathBuilder holds the row path of a captured value.
        /// </summary>
        internal TextBuilder IndexSuffix = new TextBuilder();
        internal ItemList2<int> PendingIndexes = new ItemList2<int>();
        internal TextBuilder RowPathBuilder = new TextBuilder();
        /// <summary>
        /// Names accepted by SetFormat and SetPushMode, compared in lower case, with the int codes
        /// stored in format and pushMode.
        /// </summary>
        public static string XmlFormatName = "xml";
        public static string JsonFormatName = "json";
        private static int FormatXml = 0;
        private static int FormatJson = 1;
        public static string PushEachEntryName = "pusheachentry";
        public static string PushDelimitedName = "pushasdelimited";
        public static string PushIndexedName = "pushwithindex";
        private static int PushModeEachEntry = 0;
        private static int PushModeDelimited = 1;
        private static int PushModeIndexed = 2;
        /// <summary>
        /// Ascending prime capacities. ConvertMap takes the first one above twice the source size;
        /// for example, 5 entries give 10, then 11, and 30 entries give 60, then 61.
        /// </summary>
        internal static int[] HashSizes = new int[] { 11, 23, 31, 43, 61, 83, 101, 127, 149, 163, 181, 211, 233, 251, 271, 293, 313, 347, 373, 401 };

        /// <summary>
        /// The context supplies every row item, so a null context throws here rather than during
        /// EmitRecords.
        /// </summary>
        public JsonRecordReader(RequestContext3 context)
        {
            if (context == null)
            {
                throw new MirorelException("JsonBase", "The context must be specified for JsonBase to create items.");
            }
            this.RecordFactory = context;
        }

        /// <summary>
        /// One-shot read with no column map, "/json" as the only record path, and generated column
        /// names.
        /// </summary>
        public void ReadJson(string text)
        {
            this.ReadJsonWithOptions(text, null, "/json", true);
        }

        public void ReadJsonAt(string text, string recordPath)
        {
            this.ReadJsonWithOptions(text, null, recordPath, true);
        }

        /// <summary>
        /// Wraps the one record path in a list. Unlike ConfigureWithPath, an empty path is passed
        /// on, and ConvertPath turns it into an empty record path.
        /// </summary>
        public void ReadJsonWithOptions(string text, PropertyMap columns, string recordPath, bool generateNames)
        {
            ItemList<string> paths = new ItemList<string>();
            paths.Add(recordPath);
            this.ReadJsonRecords(text, columns, paths, generateNames);
        }

        /// <summary>
        /// Complete read: Configure, parse, then FlushPending. The order matters because
        /// FlushPending closes whatever the parse left in CurrentRecord before emitting
        /// CompletedRecords.
        /// </summary>
        public void ReadJsonRecords(string text, PropertyMap columns, ItemList<string> paths, bool generateNames)
        {
            this.Configure(columns, paths, generateNames);
            this.ParseText(text);
            this.FlushPending();
        }

        /// <summary>
        /// An empty record path gives an empty list, which Configure replaces with "/json". Callers
        /// use this when they feed text later through ParseText or ParseBuffer.
        /// </summary>
        public void ConfigureWithPath(PropertyMap columns, string recordPath, bool generateNames)
        {
            ItemList<string> paths = new ItemList<string>();
            if (recordPath.Length > 0)
            {
                paths.Add(recordPath);
            }
            this.Configure(columns, paths, generateNames);
        }

        /// <summary>
        /// A fresh reader is created on every call, and the maps and has* flags are rebuilt from
        /// current settings. CompletedRecords and NestedRecords are emptied, but recordPaths and
        /// repeatPaths are added to without being cleared first.
        /// </summary>
        public void Configure(PropertyMap columns, ItemList<string> paths, bool generateNames)
        {
            // The reader gets this object as its handler. GetNameStackDepth, GetNameAt and
            // GetIndexAt are read on it during every callback.
            this.Parser = new JsonReader(this);
            this.Parser.SetBuildDom(false);
            this.Parser.Config("CacheContent=False");
            this.Parser.Config("TrackNameStackIndexes=True");
            this.Parser.Config("FireEndElementBeforeStackUpdate=True");
            this.Parser.Config("Charset=" + this.charset);
            // generatedNames is created only in this case; BuildColumnMap and OnEndToken test
            // autoGenerateNames before touching it.
            this.autoGenerateNames = generateNames;
            if (generateNames)
            {
                this.generatedNames = new PropertyMap();
            }
            // keepTrailingIndex is true here, so a key like "a/b[0]" keeps its final "[0]". The
            // array-scalar lookups in OnEndToken build keys as path plus "[n]", which also needs
            // index 0.
            this.columnMap = this.ConvertMap(columns, true, null, this.normalizeNames && this.lowerCaseKeys);
            // With no record path given, the whole document under "/json" is one record path.
            if (paths.Size() == 0)
            {
                this.recordPaths.Add((object)"/json");
            }
            else
            {
                using (ItemEnumerator2<string> enumerator = paths.Iterate())
                {
                    while (enumerator.MoveNext())
                    {
                        string path = enumerator.s;
                        string resolved = this.ResolvePath(path);
                        if (resolved.EndsWith("/*"))
                        {
                            this.repeatPaths.Add((object)resolved);
                        }
                        else
                        {
                            this.recordPaths.Add((object)resolved);
                        }
                    }
                }
            }
            // Records from an earlier read are dropped; ColumnIndexes and resolvedColumns are not
            // reset here.
            this.CompletedRecords.Clear();
            this.NestedRecords.Clear();
            this.rows = null;
            this.pendingValuesApplied = false;
            this.Parser.Config("FireEventsOnBrackets=True");
            this.hasFilterPaths = this.filterPaths.GetCount() > 0;
            this.hasRepeatPaths = this.repeatPaths.GetCount() > 0;
            this.hasColumnMap = this.columnMap != null && this.columnMap.Size() > 0;
            this.hasPathAliases = this.pathAliases != null && this.pathAliases.Size() > 0;
            this.hasNodeAliases = this.nodeAliases != null && this.nodeAliases.Size() > 0;
            this.hasArrayAliases = this.arrayAliases != null && this.arrayAliases.Size() > 0;
            // The string processing option is set unless node aliases are in use with JSON output,
            // or raw processing was requested. In those cases OnValue receives text that it
            // unescapes and unquotes itself.
            if (!this.hasNodeAliases || this.format == FormatXml)
            {
                if (!this.rawStringProcessing)
                {
                    this.Parser.Config("StringProcessingOptions=3");
                }
            }
        }

        /// <summary>
        /// A callback error from an earlier call is raised before any new input is taken.
        /// </summary>
        public void ParseText(string text)
        {
            this.ThrowPendingException();
            this.Parser.SetInputText(text);
            // The check runs after SetInputText but before any token is read, so a mismatched root
            // produces no callbacks.
            if (this.expectedRoot != null && !this.expectedRoot.Contains("json"))
            {
                throw ResponseErrorMessages.CreateException("500", "Invalid JSON markup. Expected json, but instead found [{0}].", new object[] { this.expectedRoot });
            }
            try
            {
                this.Parser.ParseInput();
            }
            catch (System.Exception ex)
            {
                // Every parser failure leaves as a MirorelException with code 500. Messages
                // containing "Invalid JSON" also get a note that JSON was expected.
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid JSON"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Feeds one chunk of a streamed document. Callbacks run as tokens complete, so records can
        /// close and batches go out during any call.
        /// </summary>
        public void ParseBuffer(char[] buffer, int offset, int length)
        {
            this.ThrowPendingException();
            try
            {
                this.Parser.Write(buffer, offset, length);
            }
            catch (System.Exception ex)
            {
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid JSON"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Call after the last chunk. A record still open is copied into CompletedRecords as it is,
        /// then everything collected is emitted.
        /// </summary>
        public void FlushPending()
        {
            this.ThrowPendingException();
            if (this.CurrentRecord.Size() > 0)
            {
                // A copy is stored because CurrentRecord is cleared on the next line.
                ObjectList3 record = new ObjectList3();
                record.AddAll(this.CurrentRecord);
                this.CompletedRecords.Add((object)record);
                this.CurrentRecord.Clear();
            }
            this.EmitRecords();
        }

        public void SetNormalizeNames(bool value)
        {
            this.normalizeNames = value;
        }

        public bool GetNormalizeNames()
        {
            return this.normalizeNames;
        }

        public void SetExpectedRoot(string value)
        {
            this.expectedRoot = value;
        }

        public void SetRecordObserver(ErrorParserBase value)
        {
            this.recordObserver = value;
        }

        public void SetLowerCaseKeys(bool value)
        {
            this.lowerCaseKeys = value;
        }

        public void SetUseIndexedPaths(bool value)
        {
            this.UseIndexedPaths = value;
        }

        public void SetNamePrefix(string value)
        {
            this.namePrefix = value;
        }

        public void SetKeepBrackets(bool value)
        {
            this.keepBrackets = value;
        }

        public void SetRawStringProcessing(bool value)
        {
            this.rawStringProcessing = value;
        }

        /// <summary>
        /// Compared in lower case. Any other string, including "pusheachentry", selects each-entry
        /// mode, and mode must be non-null because ToLower is called on it.
        /// </summary>
        public void SetPushMode(string mode)
        {
            if (mode.ToLower().Equals(JsonRecordReader.PushDelimitedName))
            {
                this.pushMode = JsonRecordReader.PushModeDelimited;
                return;
            }
            if (mode.ToLower().Equals(JsonRecordReader.PushIndexedName))
            {
                this.pushMode = JsonRecordReader.PushModeIndexed;
                return;
            }
            this.pushMode = JsonRecordReader.PushModeEachEntry;
        }

        public void SetMinRecordIndex(int value)
        {
            this.minRecordIndex = value;
        }

        /// <summary>
        /// Stored in converted form. hasFilterPaths is computed in Configure, so filter paths added
        /// after Configure are not used until Configure runs again.
        /// </summary>
        public void AddFilterPath(string path)
        {
            this.filterPaths.Add((object)this.ResolvePath(path));
        }

        public void AddFilterPaths(ItemList<string> paths)
        {
            using (ItemEnumerator2<string> enumerator = paths.Iterate())
            {
                while (enumerator.MoveNext())
                {
                    string path = enumerator.s;
                    this.filterPaths.Add((object)this.ResolvePath(path));
                }
            }
        }

        /// <summary>
        /// The values are lowercased only if normalizeNames and lowerCaseKeys are both set at the
        /// time of this call, so those setters belong before it.
        /// </summary>
        public void SetPathAliases(PropertyMap aliases)
        {
            this.pathAliases = this.ConvertAliases(aliases);
        }

        /// <summary>
        /// Same as ConvertPath without keeping a trailing "[0]". For example, "items[0]" resolves
        /// to "/json/items".
        /// </summary>
        public string ResolvePath(string path)
        {
            return this.ConvertPath(path, false);
        }

        /// <summary>
        /// Converts a user path into the form the callbacks build. "$" paths go through
        /// ConvertDollarPath, dots and backslashes become "/", the result is rooted at "/json",
        /// lone "[0]" indexes are dropped, and adjacent brackets are split by "/". For example,
        /// "$.store.book[0].title" becomes "/store/book[0]/title", then
        /// "/json/store/book[0]/title", then "/json/store/book/title". "a[0][1]" keeps its "[0]"
        /// and ends as "/json/a[0]/[1]". The shared pathBuilder and segmentBuilder are emptied
        /// before returning.
        /// </summary>
        public string ConvertPath(string path, bool keepTrailingIndex)
        {
            if (path.Length <= 0)
            {
                return "";
            }
            try
            {
                // A malformed "$" path can make ConvertDollarPath throw, for example by reading
                // past a final '['. The path is then used as given.
                path = JsonRecordReader.ConvertDollarPath(path, true);
            }
            catch (System.Exception)
            {
            }
            // Bracket contents are gathered in segmentBuilder. Numeric contents or "i" stay as
            // "[n]" or "[i]"; anything else, such as a quoted key, becomes a plain path segment,
            // so "['a b']" yields "a b".
            bool inBrackets = false;
            for (int index = 0; index < path.Length; index++)
            {
                if (path[index] == '[')
                {
                    inBrackets = true;
                    this.segmentBuilder.SetLength(0);
                }
                else if (path[index] == ']')
                {
                    inBrackets = false;
                    if (path[index - 1] == '\'')
                    {
                        this.pathBuilder.Append(this.segmentBuilder.ToString());
                    }
                    else if (StringUtil.IsNumeric(this.segmentBuilder.ToString()) || this.segmentBuilder.ToString().ToLower().Equals("i"))
                    {
                        this.pathBuilder.Append("[").Append(this.segmentBuilder.ToString()).Append("]");
                    }
                    else
                    {
                        this.pathBuilder.Append(this.segmentBuilder.ToString());
                    }
                    this.segmentBuilder.SetLength(0);
                }
                else if (inBrackets)
                {
                    // Drops the quote right after '[' and the quote right before ']'. Other quotes
                    // stay part of the key.
                    if (path[index] != '\'' || path[index - 1] != '[' && path[index + 1] != ']')
                    {
                        this.segmentBuilder.Append(path[index]);
                    }
                }
                else if (path[index] == '\\' || path[index] == '.')
                {
                    this.pathBuilder.Append("/");
                }
                else if (index <= 0 || path[index] != '/' || path[index - 1] != '/')
                {
                    this.pathBuilder.Append(path[index]);
                }
            }
            path = this.pathBuilder.ToString();
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            // The test is case-insensitive and also accepts "/json[...]", so "/JSON/a" is not
            // given a second root.
            if (!(path.ToLower() + "/").StartsWith("/json/") && !path.ToLower().StartsWith("/json["))
            {
                path = "/json" + path;
            }
            if (path.EndsWith("/"))
            {
                path = StringHelper.Substring(path, 0, path.Length - 1);
            }
            // A "[0]" is kept only if it is the final index and keepTrailingIndex is set, if
            // another bracket follows or precedes it, or if indexThreshold is 0. Otherwise it is
            // removed. If the path has no "[0]", the loop does not run, pathBuilder stays empty
            // and the path is kept.
            int start = 0;
            int position = path.IndexOf("[0]");
            this.pathBuilder.SetLength(0);
            while (position > 0)
            {
                this.pathBuilder.Append(StringHelper.Substring(path, start, position));
                if ((keepTrailingIndex && path.Length == position + 3) || (position + 4 < path.Length && (path[position + 3] == '[' || path[position + 4] == '[')) || (position >= 2 && (path[position - 1] == ']' || path[position - 2] == ']')) || this.indexThreshold == 0)
                {
                    this.pathBuilder.Append("[0]");
                }
                start = position + 3;
                position = path.IndexOf("[0]", start);
                if (position < 0)
                {
                    this.pathBuilder.Append(StringHelper.Substring(path, start));
                }
            }
            if (this.pathBuilder.Length > 0)
            {
                path = this.pathBuilder.ToString();
            }
            this.pathBuilder.SetLength(0);
            // Before the last segment, "][" becomes "]/[", the form FullPath uses for nested array
            // elements; the last segment is left as it is.
            int lastSlash = path.LastIndexOf('/');
            this.pathBuilder.Append(StringHelper.Substring(path, 0, lastSlash).Replace("][", "]/["));
            this.pathBuilder.Append(StringHelper.Substring(path, lastSlash));
            path = this.pathBuilder.ToString();
            this.pathBuilder.SetLength(0);
            this.segmentBuilder.SetLength(0);
            return path;
        }

        public PropertyMap ConvertAliases(PropertyMap aliases)
        {
            return this.ConvertMap(aliases, false, null, this.normalizeNames && this.lowerCaseKeys);
        }

        /// <summary>
        /// Builds a map in which every key has passed through ConvertPath, and every value is
        /// lowercased when lowerCase is set; a null source yields an empty map. When indexedPaths
        /// is given, each converted key whose original key contains "[0]" after its first character
        /// is recorded there against that original key.
        /// </summary>
        public PropertyMap ConvertMap(PropertyMap source, bool keepTrailingIndex, PropertyMap indexedPaths, bool lowerCase)
        {
            if (source == null)
            {
                return new PropertyMap(1);
            }
            // Capacity is the first prime in HashSizes above twice the entry count. With more than
            // 200 entries, twice the count is used as it is.
            int capacity = source.Size() * 2;
            for (int index = 0; index < JsonRecordReader.HashSizes.Length; index++)
            {
                if (JsonRecordReader.HashSizes[index] > capacity)
                {
                    capacity = JsonRecordReader.HashSizes[index];
                    break;
                }
            }
            PropertyMap result = new PropertyMap(capacity);
            IReadable keys = source.GetKeys();
            while (keys.HasValue())
            {
                string key = (string)keys.GetValueObject();
                string value = (string)source.Get((object)key);
                string converted = this.ConvertPath(key, keepTrailingIndex);
                result.Put((object)converted, (object)(lowerCase ? value.ToLower() : value));
                if (indexedPaths != null && key.IndexOf("[0]") > 0)
                {
                    indexedPaths.Put((object)converted, (object)key);
                }
            }
            return result;
        }

        public void SetEncoding(string value)
        {
            this.charset = value;
        }

        public void SetRecordCallback(IRowSink value)
        {
            this.RecordSink = value;
        }

        public void SetBatchSize(int value)
        {
            this.batchSize = value;
        }

        public void SetRepeatLevel(int value)
        {
            this.repeatLevel = value;
        }

        public void SetNodeAliases(PropertyMap aliases)
        {
            this.nodeAliases = this.ConvertAliases(aliases);
        }

        /// <summary>
        /// Unlike the other alias maps, this records "[0]" keys in indexedAliasPaths, which
        /// OnEndToken uses to keep such keys from matching on LocalPath alone.
        /// </summary>
        public void SetArrayAliases(PropertyMap aliases)
        {
            this.arrayAliases = this.ConvertMap(aliases, false, this.indexedAliasPaths, this.normalizeNames && this.lowerCaseKeys);
        }

        /// <summary>
        /// Values other than "json" and "xml" leave the format unchanged; value must be non-null.
        /// </summary>
        public void SetFormat(string value)
        {
            value = value.ToLower();
            if (value.Equals("json"))
            {
                this.format = JsonRecordReader.FormatJson;
                return;
            }
            if (value.Equals("xml"))
            {
                this.format = JsonRecordReader.FormatXml;
            }
        }

        public void SetWriteEmptyValues(bool value)
        {
            this.writeEmptyValues = value;
        }

        public void SetValueSeparator(string value)
        {
            this.valueSeparator = value;
        }

        public void SetEmitRepeatName(bool value)
        {
            this.emitRepeatName = value;
        }

        public void SetRepeatName(bool emit, string name)
        {
            this.emitRepeatName = emit;
            this.repeatName = name;
        }

        public void SetEmitElementOrder(bool value)
        {
            this.emitElementOrder = value;
        }

        public void SetEmitEmptyRecords(bool value)
        {
            this.emitEmptyRecords = value;
        }

        public void SetAddOrderMarkers(bool value)
        {
            this.addOrderMarkers = value;
        }

        public void SetWrapSingleValues(bool value)
        {
            this.wrapSingleValues = value;
        }

        public void SetReplaceDuplicateScalars(bool value)
        {
            this.replaceDuplicateScalars = value;
        }

        public void SetPathSeparator(char value)
        {
            this.pathSeparator = value;
        }

        public void SetStripIndexes(bool value)
        {
            this.stripIndexes = value;
        }

        /// <summary>
        /// true writes every array index into FullPath and keeps "[0]" in converted paths; false
        /// returns to the default of skipping index 0.
        /// </summary>
        public void SetIndexThreshold(bool value)
        {
            if (value)
            {
                this.indexThreshold = 0;
                return;
            }
            this.indexThreshold = 1;
        }

        public void SetCollectKeys(bool value)
        {
            this.collectKeys = value;
        }

        /// <summary>
        /// An MirorelException is rethrown as it is, so its code is preserved. Any other exception is
        /// wrapped as a JSON parsing error.
        /// </summary>
        private void ThrowPendingException()
        {
            if (this.PendingException != null)
            {
                if (this.PendingException is MirorelException)
                {
                    throw (MirorelException)this.PendingException;
                }
                throw new MirorelException("JSON parsing error.", StringUtil.GetExceptionMessage(this.PendingException));
            }
        }

        /// <summary>
        /// Gives each column index its output name. The first map that contains the path wins, in
        /// this order: column map, path aliases, node aliases, array aliases, generated names;
        /// otherwise the path itself is used. The name then gets XML encoding (when names are not
        /// normalized), the prefix (unless it already contains ':'), and lower case (when
        /// normalized and lowercasing). A name already held by another index gets "dupe:" in front
        /// once; if "dupe:name" is taken as well, that column gets no entry.
        /// </summary>
        private PropertyMap BuildColumnMap()
        {
            IReadable keys = this.ColumnIndexes.GetKeys();
            while (keys.HasValue())
            {
                string path = (string)keys.GetValueObject();
                int index = (int)this.ColumnIndexes.Get((object)path);
                string name;
                if (this.hasColumnMap && this.columnMap.ContainsKey((object)path))
                {
                    name = (string)this.columnMap.Get((object)path);
                }
                else if (this.hasPathAliases && this.pathAliases.ContainsKey((object)path))
                {
                    name = (string)this.pathAliases.Get((object)path);
                }
                else if (this.hasNodeAliases && this.nodeAliases.ContainsKey((object)path))
                {
                    name = (string)this.nodeAliases.Get((object)path);
                }
                else if (this.hasArrayAliases && this.arrayAliases.ContainsKey((object)path))
                {
                    name = (string)this.arrayAliases.Get((object)path);
                }
                else if (this.autoGenerateNames && this.generatedNames.ContainsKey((object)path))
                {
                    name = (string)this.generatedNames.Get((object)path);
                }
                else
                {
                    name = path;
                }
                if (!this.GetNormalizeNames())
                {
                    name = StringUtil.EncodeXmlName(name);
                }
                if (!StringUtil.IsNullOrEmpty(this.namePrefix) && name.IndexOf(':') < 0)
                {
                    name = this.namePrefix + ":" + name;
                }
                if (this.lowerCaseKeys && this.GetNormalizeNames())
                {
                    name = name.ToLower();
                }
                // Checking and inserting happen under a lock on the map, which is returned to the
                // caller and kept between calls.
                lock (this.resolvedColumns)
                {
                    while (!name.StartsWith("dupe:") && this.resolvedColumns.ContainsKey((object)name) && (int)this.resolvedColumns.Get((object)name) != index)
                    {
                        name = "dupe:" + name;
                    }
                    if (!this.resolvedColumns.ContainsKey((object)name))
                    {
                        this.resolvedColumns.Put((object)name, (object)index);
                    }
                }
            }
            return this.resolvedColumns;
        }

        /// <summary>
        /// Each pending value, gathered while no record was open, is added to every completed
        /// record under its mapped name. With array aliases, every ValueLists string is added too.
        /// Through SetRecordValue, a name seen for the first time here gets a new column index.
        /// </summary>
        private void ApplyPendingValues()
        {
            if (this.pendingValuesApplied)
            {
                return;
            }
            for (int recordIndex = 0; recordIndex < this.CompletedRecords.Size(); recordIndex++)
            {
                IReadable keys = this.pendingValues.GetKeys();
                while (keys.HasValue())
                {
                    string path = (string)keys.GetValueObject();
                    foreach (string value in this.pendingValues.Get(path))
                    {
                        this.SetRecordValue((ObjectList3)this.CompletedRecords.Get(recordIndex), path, value);
                    }
                }
                if (this.hasArrayAliases)
                {
                    keys = this.ValueLists.GetKeys();
                    while (keys.HasValue())
                    {
                        string path = (string)keys.GetValueObject();
                        this.SetRecordValue((ObjectList3)this.CompletedRecords.Get(recordIndex), path, this.ValueLists.Get(path).ToString());
                    }
                }
            }
            this.pendingValuesApplied = true;
        }

        /// <summary>
        /// Turns CompletedRecords into rows. Without a sink, each row goes out through the
        /// factory's PushResults. With a sink but no batch size, the sink's OnRowRead is called
        /// once per record. With both, rows are collected and passed to OnRecords in one call.
        /// Pending values are applied and column names resolved first, so every row of a call
        /// shares the same name-to-index map.
        /// </summary>
        private void EmitRecords()
        {
            bool batched = this.RecordSink != null && this.batchSize > 0;
            this.ApplyPendingValues();
            PropertyMap columns = this.BuildColumnMap();
            if (batched)
            {
                this.rows = new ItemList<DataRow2>();
            }
            for (int recordIndex = 0; recordIndex < this.CompletedRecords.Size(); recordIndex++)
            {
                DataRow2 row;
                if (batched)
                {
                    // Batched rows are held in a list, so each needs its own item. Otherwise the
                    // factory's work item is filled and handed on for one record at a time.
                    row = this.RecordFactory.CreateItem();
                }
                else
                {
                    row = this.RecordFactory.GetWorkItem();
                }
                if (this.GetNormalizeNames())
                {
                    row.SetItemCaseSensitive(true);
                    row.SetArrayList((ObjectList3)this.CompletedRecords.Get(recordIndex));
                    row.SetHashtable(columns);
                }
                else
                {
                    // The reused work item is cleared with "*" before this record's values are
                    // copied onto it.
                    row.ClearAttribute("*");
                    DataRow2 values = this.RecordFactory.CreateItem();
                    IReadable keys = columns.GetKeys();
                    ObjectList3 record = (ObjectList3)this.CompletedRecords.Get(recordIndex);
                    int count = record.Size();
                    while (keys.HasValue())
                    {
                        string name = (string)keys.GetValueObject();
                        int column = (int)columns.Get((object)name);
                        // A record closed before a column first appeared has a shorter list, so
                        // columns past its end are left unset on the row.
                        if (column < count)
                        {
                            if (record.Get(column) is ObjectList3)
                            {
                                values.SetValueList(name, (ObjectList3)record.Get(column));
                            }
                            else
                            {
                                values.SetAttributeValue(name, (string)record.Get(column));
                            }
                        }
                    }
                    row.CopyFrom(values);
                }
                if (this.RecordSink == null)
                {
                    this.RecordFactory.PushResults();
                }
                else if (!batched)
                {
                    this.RecordSink.OnRowRead(this.RecordFactory);
                }
                else
                {
                    this.rows.Add(row);
                }
            }
            if (batched)
            {
                this.RecordSink.OnRecords(this.rows);
            }
            // A batched reader starts the next group empty, and pending values must be applied
            // again to its new records.
            if (this.batchSize > 0)
            {
                this.CompletedRecords.Clear();
                this.pendingValuesApplied = false;
            }
        }

        /// <summary>
        /// Returns the rows from the last batched emit if there are any. Otherwise it closes an
        /// open record, applies pending values and builds a new DataRow2 for every completed
        /// record. It does not push rows or call the sink, and CompletedRecords is kept, so a later
        /// call builds the same rows again.
        /// </summary>
        public ItemList<DataRow2> GetRecords()
        {
            if (this.rows != null && this.rows.Size() > 0)
            {
                return this.rows;
            }
            this.ThrowPendingException();
            if (this.CurrentRecord.Size() > 0)
            {
                ObjectList3 record = new ObjectList3();
                record.AddAll(this.CurrentRecord);
                this.CompletedRecords.Add((object)record);
                this.CurrentRecord.Clear();
            }
            this.ApplyPendingValues();
            PropertyMap columns = this.BuildColumnMap();
            this.rows = new ItemList<DataRow2>();
            for (int recordIndex = 0; recordIndex < this.CompletedRecords.Size(); recordIndex++)
            {
                DataRow2 row = this.RecordFactory.CreateItem();
                if (this.GetNormalizeNames())
                {
                    row.SetItemCaseSensitive(true);
                    row.SetArrayList((ObjectList3)this.CompletedRecords.Get(recordIndex));
                    row.SetHashtable(columns);
                }
                else
                {
                    IReadable keys = columns.GetKeys();
                    ObjectList3 record = (ObjectList3)this.CompletedRecords.Get(recordIndex);
                    int count = record.Size();
                    while (keys.HasValue())
                    {
                        string name = (string)keys.GetValueObject();
                        int column = (int)columns.Get((object)name);
                        if (column < count)
                        {
                            if (record.Get(column) is ObjectList3)
                            {
                                row.SetValueList(name, (ObjectList3)record.Get(column));
                            }
                            else
                            {
                                row.SetAttributeValue(name, (string)record.Get(column));
                            }
                        }
                    }
                }
                this.rows.Add(row);
            }
            return this.rows;
        }

        public int GetRecordCount()
        {
            return this.CompletedRecords.Size();
        }

        public KeyValueMap<string, bool> GetCollectedKeys()
        {
            return this.collectedKeys;
        }

        /// <summary>
        /// Builds a column name for the current position relative to the record, with slashes
        /// turned into pathSeparator. For example, with RecordPath "/json/items" and FullPath
        /// "/json/items/variants[1]/sku", the text after "/json/" is "items/variants[1]/sku".
        /// Dropping the record's own segment leaves "variants[1]/sku", which becomes
        /// "variants_1_sku". Outside records, or at the record's own level, the result is the
        /// separator alone.
        /// </summary>
        private string GetRelativeName()
        {
            string name = "/";
            if (this.InSingleObject)
            {
                // Inside a single object, the name is the LocalPath text after RecordPath and its
                // slash. For example, "/json/items/v/sku" gives "v/sku".
                if (this.SinglePath.Length <= this.LocalPath.Length)
                {
                    name = StringHelper.Substring(this.LocalPath, this.RecordPath.Length + 1);
                }
            }
            else if (this.InRecord)
            {
                string currentPath = this.UseIndexedPaths ? this.FullPath.ToString() : this.LocalPath.ToString();
                int recordSlash = this.RecordPath.LastIndexOf('/');
                int lastSlash = currentPath.LastIndexOf('/');
                if (lastSlash > recordSlash && lastSlash != currentPath.Length - 1)
                {
                    name = StringHelper.Substring(currentPath, recordSlash + 1);
                    name = StringHelper.Substring(name, name.IndexOf('/') + 1);
                    // Leading index segments are removed, so "[3]/name" becomes "name".
                    if (this.stripIndexes)
                    {
                        while (name.IndexOf('[') == 0)
                        {
                            name = StringHelper.Substring(name, name.IndexOf(']') + 1);
                            if (name.IndexOf('/') == 0)
                            {
                                name = StringHelper.Substring(name, 1);
                            }
                        }
                    }
                }
            }

            // '/' becomes pathSeparator, '[' becomes pathSeparator, and ']' is dropped unless
            // keepBrackets is set. A '/' or '\' that follows a '\' replaces that backslash, so
            // "a\/b" keeps a literal "a/b".
            char[] chars = new char[name.Length];
            int length = 0;
            for (int index = 0; index < name.Length; index++)
            {
                char current = name[index];
                if (current == '/' || current == '\\')
                {
                    if (length == 0 || chars[length - 1] != '\\')
                    {
                        chars[length] = current == '\\' ? '\\' : this.pathSeparator;
                        length++;
                    }
                    else
                    {
                        length--;
                        chars[length] = current;
                        length++;
                    }
                }
                else if (current == '[' && !this.keepBrackets)
                {
                    chars[length] = this.pathSeparator;
                    length++;
                }
                else if (current != ']' || this.keepBrackets)
                {
                    chars[length] = current;
                    length++;
                }
            }
            return new string(chars, 0, length);
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes, so "\"abc\"" gives "abc". Anything else is
        /// returned unchanged.
        /// </summary>
        public string UnquoteValue(string value)
        {
            if (value.Length > 0 && value[0] == '\"' && value[value.Length - 1] == '\"')
            {
                value = StringHelper.Substring(value, 1, value.Length - 1);
            }
            return value;
        }

        // Events
        public void OnValue(string text)
        {
            if (this.PendingException != null)
            {
                return;
            }
            try
            {
                string value = "";
                // Outside a JSON-format capture, the value type the code treats as null clears the
                // value. Other values are unescaped and unquoted here only when node aliases are
                // active for JSON output and raw processing is off.
                if (!this.capturingNode || this.format == JsonRecordReader.FormatXml)
                {
                    if (this.Parser.GetValueType() == 5)
                    {
                        value = null;
                        this.ValueIsNull = true;
                    }
                    else
                    {
                        if (!this.hasNodeAliases || this.format == JsonRecordReader.FormatXml || this.rawStringProcessing)
                        {
                            value = text;
                        }
                        else
                        {
                            value = this.UnquoteValue(StringUtil.UnescapeJson(text));
                        }
                        this.ValueIsNull = false;
                    }
                }
                else if (this.format == JsonRecordReader.FormatJson)
                {
                    value = text;
                }
                if (this.CurrentValue.Length > 0)
                {
                    this.CurrentValue.Append(this.valueSeparator);
                }
                if (value != null)
                {
                    this.CurrentValue.Append(value);
                }
            }
            catch (System.Exception ex)
            {
                this.PendingException = ex;
            }
        }

        public void OnStartToken(string name)
        {
            if (this.PendingException != null)
            {
                return;
            }
            try
            {
                // A full batch is emitted before the next token starts; nested rows can push it
                // past batchSize, so the check is not for equality.
                if (this.batchSize > 0 && this.CompletedRecords.Size() >= this.batchSize)
                {
                    this.EmitRecords();
                }
                string repeatPath = "";
                // The stacks grow before the push that would overflow them, since every branch
                // below may add a level.
                if (this.pathDepth == this.FullPathStarts.Length - 1)
                {
                    this.GrowPathStacks();
                }
                // level is this token's zero-based position on the parser's name stack.
                int level = this.Parser.GetNameStackDepth() - 1;
                // The token is an element of an array: its parent on the stack is "[". arrayIndex
                // is its position in that array.
                if (this.IsArrayElement(level))
                {
                    int arrayIndex = this.Parser.GetIndexAt(level - 1);
                    if (this.UseIndexedPaths)
                    {
                        // A nested array: FullPath gets the real index and LocalPath the "[i]"
                        // placeholder. For example, stack json, m, [, [ at index 2 gives
                        // "/json/m[2]" and "/json/m[i]"; one level deeper a "/" is added first,
                        // giving "/json/m[2]/[1]".
                        if (name.Equals("["))
                        {
                            this.pathDepth++;
                            this.FullPathStarts[this.pathDepth] = this.FullPath.Length;
                            this.LocalPathStarts[this.pathDepth] = this.LocalPath.Length;
                            if (this.hasRepeatPaths)
                            {
                                this.RepeatPathStarts[this.pathDepth] = this.RepeatPathBuffer.Length;
                            }
                            if (this.IsNestedArrayElement(level))
                            {
                                this.FullPath.Append("/");
                                this.LocalPath.Append("/");
                                if (this.hasRepeatPaths)
                                {
                                    this.RepeatPathBuffer.Append("/");
                                }
                            }
                            this.FullPath.Append("[").Append((object)arrayIndex).Append("]");
                            this.LocalPath.Append("[i]");
                            if (this.hasRepeatPaths)
                            {
                                this.RepeatPathBuffer.Append("[i]");
                            }
                        }
                        else if (this.IsNestedArrayElement(level))
                        {
                            this.pathDepth++;
                            this.FullPathStarts[this.pathDepth] = this.FullPath.Length;
                            this.FullPath.Append("/").Append("[").Append((object)arrayIndex).Append("]");
                            this.LocalPathStarts[this.pathDepth] = this.LocalPath.Length;
                            this.LocalPath.Append("/[i]");
                            if (this.hasRepeatPaths)
                            {
                                this.RepeatPathStarts[this.pathDepth] = this.RepeatPathBuffer.Length;
                                this.RepeatPathBuffer.Append("/[i]");
                            }
                        }
                        else if (arrayIndex >= this.indexThreshold && !this.FullPath.ToString().Equals(this.RecordPath))
                        {
                            this.pathDepth++;
                            this.FullPathStarts[this.pathDepth] = this.FullPath.Length;
                            if (!this.FullPath.ToString().Equals(this.SinglePath))
                            {
                                this.FullPath.Append("[").Append((object)arrayIndex).Append("]");
                            }
                            this.LocalPathStarts[this.pathDepth] = this.LocalPath.Length;
                            if (this.hasRepeatPaths)
                            {
                                this.RepeatPathStarts[this.pathDepth] = this.RepeatPathBuffer.Length;
                            }
                        }
                    }
                    // An array directly inside an array counts as one more record level.
                    if (this.InRecord && name.Equals("["))
                    {
                        this.recordDepth++;
                    }
                    // Inside a record but below its own path, the parent array's level is watched.
                    // OnEndToken discards values whose index there is at least minRecordIndex.
                    if (this.minRecordIndex >= 0 && this.InRecord && !this.RecordPath.Equals(this.LocalPath.ToString()))
                    {
                        this.skipLevel = level - 1;
                        if (this.Parser.GetIndexAt(this.skipLevel) < this.minRecordIndex && name.Equals("["))
                        {
                            this.skipLevel = level;
                        }
                    }
                }
                else if (!name.Equals("{") && !name.Equals("["))
                {
                    if (this.hasRepeatPaths)
                    {
                        repeatPath = (this.UseIndexedPaths ? this.FullPath.ToString() : this.LocalPath.ToString()) + "/*";
                    }
                    this.pathDepth++;
                    this.LocalPathStarts[this.pathDepth] = this.LocalPath.Length;
                    this.LocalPath.Append("/").Append(name);
                    if (this.UseIndexedPaths)
                    {
                        this.FullPathStarts[this.pathDepth] = this.FullPath.Length;
                        this.FullPath.Append("/").Append(name);
                    }
                    if (this.hasRepeatPaths)
                    {
                        this.RepeatPathStarts[this.pathDepth] = this.RepeatPathBuffer.Length;
                        this.RepeatPathBuffer.Append("/").Append(name);
                    }
                    if (this.hasArrayAliases)
                    {
                        this.currentAliasPath = this.UseIndexedPaths ? this.FullPath.ToString() : this.LocalPath.ToString();
                    }
                }
                else
                {
                    if (name.Equals("["))
                    {
                        if (this.minRecordIndex >= 0 && this.InRecord && (this.skipLevel < 0 || this.Parser.GetIndexAt(this.skipLevel) < this.minRecordIndex) && !this.RecordPath.Equals(this.LocalPath.ToString()))
                        {
                            this.skipLevel = level;
                        }
                        // Each array's relative name is recorded once; the bare separator (root
                        // level) is skipped.
                        if (this.collectKeys)
                        {
                            string key = this.GetRelativeName();
                            if (!this.collectedKeys.ContainsKey(key) && (key.Length != 1 || key[0] != this.pathSeparator))
                            {
                                this.collectedKeys.Put(key, this.InRecord);
                            }
                        }
                    }
                    if (this.InRecord && this.LocalPath.Length >= this.RecordPath.Length)
                    {
                        this.recordDepth++;
                    }
                }
                if (!this.InRecord)
                {
                    if (this.hasRepeatPaths && this.repeatPaths.Contains((object)repeatPath))
                    {
                        this.RepeatMatchedPath = repeatPath;
                        this.RepeatPathBuffer.SetLength(0);
                        this.RepeatPathStarts = new int[this.FullPathStarts.Length];
                        for (int depth = 0; depth <= this.pathDepth; depth++)
                        {
                            this.RepeatPathStarts[depth] = this.FullPathStarts[depth];
                        }
                        this.RepeatPathBuffer.Append(repeatPath);
                        this.RecordPath = this.LocalPath.ToString();
                        this.InRecord = true;
                        this.recordName = name;
                        this.recordDepth = 0;
                    }
                    else if (this.recordPaths.Contains((object)this.LocalPath.ToString()) || (this.UseIndexedPaths && this.recordPaths.Contains((object)this.FullPath.ToString())))
                    {
                        this.InRecord = true;
                        this.recordName = name.Equals("[") ? this.GetArrayName() : name;
                        this.recordDepth = 0;
                        this.RecordPath = this.LocalPath.ToString();
                        // FullPath restarts from LocalPath, so outer indexes above the record are
                        // dropped and column keys inside every record look the same. The starts
                        // are copied so pops stay aligned.
                        if (this.UseIndexedPaths)
                        {
                            this.FullPath.SetLength(0);
                            this.FullPath.Append(this.LocalPath);
                            this.FullPathStarts = new int[this.LocalPathStarts.Length];
                            for (int depth = 0; depth <= this.pathDepth; depth++)
                            {
                                this.FullPathStarts[depth] = this.LocalPathStarts[depth];
                            }
                        }
                    }
                }
                // A filter path opens a single object, whose values go to SingleRecord and later
                // become a nested record.
                if (this.hasFilterPaths && this.filterPaths.Contains((object)this.LocalPath.ToString()))
                {
                    this.InSingleObject = true;
                    this.SinglePath = this.LocalPath.ToString();
                }
                // At the configured depth, the current path is registered as a node alias named by
                // its relative name, which makes the block below capture it. Raw string processing
                // is switched on for the rest of the parse.
                if (this.repeatLevel >= 0 && this.recordDepth == this.repeatLevel + 1 && !this.capturingNode)
                {
                    if (this.nodeAliases == null)
                    {
                        this.nodeAliases = new PropertyMap();
                    }
                    if (!this.nodeAliases.ContainsKey((object)this.LocalPath.ToString()))
                    {
                        this.hasNodeAliases = true;
                        this.Parser.Config("StringProcessingOptions=0");
                        this.nodeAliases.Put((object)this.LocalPath.ToString(), (object)this.GetRelativeName());
                    }
                }
                // A node alias matching LocalPath or RepeatPathBuffer inside a record starts a
                // capture. At the repeat depth the capture starts one level up, so the node's own
                // name becomes part of the row path.
                if (this.hasNodeAliases && !this.capturingNode && this.InRecord && (this.nodeAliases.ContainsKey((object)this.LocalPath.ToString()) || this.nodeAliases.ContainsKey((object)this.RepeatPathBuffer.ToString())))
                {
                    this.capturingNode = true;
                    this.captureLevel = level;
                    if (this.recordDepth == this.repeatLevel + 1)
                    {
                        this.captureLevel--;
                    }
                    if (this.format == JsonRecordReader.FormatXml)
                    {
                        if (this.xmlBuilder == null)
                        {
                            this.xmlBuilder = new XmlDocumentBuilder();
                        }
                        else
                        {
                            this.xmlBuilder.Clear();
                        }
                        this.xmlBuilder.SetIncludeDeclaration(false);
                        this.xmlBuilder.SetRowMode(true);
                    }
                    else if (this.format == JsonRecordReader.FormatJson)
                    {
                        if (this.jsonBuilder == null)
                        {
                            this.jsonBuilder = new JsonTreeBuilder();
                        }
                        else
                        {
                            this.jsonBuilder.Reset();
                        }
                        this.jsonBuilder.SetRowArrayMode(true);
                        this.jsonBuilder.SetIncludeEmpty(this.writeEmptyValues);
                    }
                }
                if (this.recordObserver != null)
                {
                    this.recordObserver.OnStartElement(this.FullPath);
                }
                // Text still in CurrentValue when an object or array opens is stored first under
                // the relative name. When FullPath ends in an index, the last separator segment,
                // which holds that index, is cut off the name.
                if (this.CurrentValue.Length > 0 && (name.Equals("{") || name.Equals("[")))
                {
                    string valueName = this.GetRelativeName();
                    if (this.UseIndexedPaths && this.FullPath[this.FullPath.Length - 1] == ']')
                    {
                        valueName = StringHelper.Substring(valueName, 0, valueName.LastIndexOf(this.pathSeparator));
                    }
                    this.AddValue(valueName, this.CurrentValue.ToString());
                }
                this.ValueIsNull = true;
            }
            catch (System.Exception ex)
            {
                this.PendingException = ex;
            }
        }

        /// <summary>
        /// Takes FullPath between its first '/' and its first '['. For example, "/json/a[1]" gives
        /// "json/a".
        /// </summary>
        private string GetArrayName()
        {
            return StringHelper.Substring(this.FullPath, this.FullPath.IndexOf("/") + 1, this.FullPath.IndexOf("["));
        }

        /// <summary>
        /// Handles the end of a container ("]", "}" or "json") or of a value. A container end
        /// closes records, flushes captures and pops the levels OnStartToken pushed. A value end
        /// picks a column through the column map, aliases or generated names, stores CurrentValue
        /// there, then pops the value's level. The last* fields are updated at the end for the next
        /// call.
        /// </summary>
        public void OnEndToken(string name)
        {
            if (this.PendingException != null)
            {
                return;
            }
            if (this.recordObserver != null)
            {
                this.recordObserver.OnEndElement(this.FullPath, this.CurrentValue);
            }
            int level = this.Parser.GetNameStackDepth() - 1;
            bool skipping = false;
            // While a level is watched, values are cleared and the token is treated as skipped
            // when the index at that level is at least minRecordIndex. The watch ends at the "]"
            // of that level.
            if (this.skipLevel >= 0)
            {
                if (this.Parser.GetIndexAt(this.skipLevel) >= this.minRecordIndex)
                {
                    skipping = true;
                    this.CurrentValue.SetLength(0);
                    this.ValueIsNull = true;
                }
                if (name.Equals("]") && level == this.skipLevel)
                {
                    this.skipLevel = -1;
                }
            }
            if (name.Equals("]") || name.Equals("}") || name.Equals("json"))
            {
                if (this.IsArrayElement(level))
                {
                    try
                    {
                        // An object closing inside an array, right after an end whose parent was
                        // "[", adds a null placeholder under its relative name, plus an order
                        // entry naming it when element order is on. A MirorelException here is
                        // ignored.
                        if (this.addOrderMarkers && !skipping && name.Equals("}") && this.lastName.Equals("["))
                        {
                            string markerName = this.GetRelativeName();
                            this.AddValue(markerName, null);
                            if (this.emitElementOrder)
                            {
                                this.AddValue("json:repeatElementOrder", markerName);
                            }
                        }
                    }
                    catch (MirorelException)
                    {
                    }
                    // Nested array elements were pushed on start, so they are popped here after
                    // any capture is checked for completion.
                    if (this.UseIndexedPaths && this.IsNestedArrayElement(level))
                    {
                        if (this.capturingNode)
                        {
                            try
                            {
                                this.CaptureNodeValue(null, false);
                            }
                            catch (System.Exception ex)
                            {
                                this.PendingException = ex;
                            }
                        }

                        this.PopPath();
                    }
                    else
                    {
                        if (name.Equals("]"))
                        {
                            // In delimited mode, array scalars kept accumulating in CurrentValue;
                            // when the last end was such a scalar, the joined text is stored now.
                            // For example, [1,2,3] gives one value "1,2,3" under the array's
                            // relative name.
                            if (this.pushMode == JsonRecordReader.PushModeDelimited && StringUtil.IsNullOrEmpty(this.lastToken))
                            {
                                try
                                {
                                    this.AddValue(this.GetRelativeName(), this.CurrentValue.ToString());
                                }
                                catch (System.Exception ex)
                                {
                                    this.PendingException = ex;
                                }
                            }
                            if (this.capturingNode && this.UseIndexedPaths)
                            {
                                try
                                {
                                    this.CaptureNodeValue(null, false);
                                }
                                catch (System.Exception ex)
                                {
                                    this.PendingException = ex;
                                }
                            }
                        }
                        // Record closing is left until a running capture has been finished.
                        if (!this.capturingNode)
                        {
                            try
                            {
                                if (this.TryCloseRecord(name))
                                {
                                    this.ValueIsNull = true;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                this.PendingException = ex;
                            }
                        }
                        // Pops the levels pushed in OnStartToken: every nested "[" and every
                        // element whose index was written into FullPath.
                        if (this.UseIndexedPaths && (name.Equals("]") || (this.Parser.GetIndexAt(level - 1) >= this.indexThreshold && !this.FullPath.ToString().Equals(this.RecordPath))))
                        {
                            this.PopPath();
                        }
                    }
                }
                else if (level == 0)
                {
                    try
                    {
                        if (this.capturingNode)
                        {
                            try
                            {
                                this.CaptureNodeValue(null, false);
                            }
                            catch (System.Exception ex)
                            {
                                this.PendingException = ex;
                            }
                        }
                        if (this.TryCloseRecord(name))
                        {
                            this.ValueIsNull = true;
                        }
                        if (this.batchSize > 0)
                        {
                            this.EmitRecords();
                        }
                        this.PopPath();
                    }
                    catch (System.Exception ex)
                    {
                        this.PendingException = ex;
                    }
                }
                // recordDepth mirrors the increments in OnStartToken. An object that is an array
                // element was not counted there, so it is not subtracted here.
                if (this.InRecord)
                {
                    if (this.LocalPath.Length >= this.RecordPath.Length && (!name.Equals("}") || !this.IsArrayElement(level)))
                    {
                        this.recordDepth--;
                    }
                }
                else
                {
                    this.recordDepth = -1;
                }
                // After a container end, lastName holds the parent's name and lastLevel its level,
                // so the parent's own end token can recognise that its value was a container.
                this.lastName = level > 0 ? this.Parser.GetNameAt(level - 1) : "";
                this.lastLevel = level - 1;
                this.lastToken = name;
                this.lastArrayIndex = name.Equals("]") ? this.Parser.GetIndexAt(level) : -1;
                return;
            }
            // An empty name with "[" at this level means a scalar inside an array (isArrayValue);
            // its name is then the "[" on the stack.
            string elementName = StringUtil.IsNullOrEmpty(name) ? this.Parser.GetNameAt(level) : name;
            bool isArrayValue = StringUtil.IsNullOrEmpty(name) && elementName.Equals("[");
            string localPath = this.LocalPath.ToString();
            string fullPath = this.UseIndexedPaths ? this.FullPath.ToString() : localPath;
            string orderName = "";
            // Skipped values still pop their level and update the last* fields, so the path stays
            // in step with the parser.
            if (skipping)
            {
                if (!isArrayValue)
                {
                    this.PopPath();
                    this.lastName = elementName;
                    this.lastLevel = level;
                }
                else
                {
                    this.lastName = level > 0 ? this.Parser.GetNameAt(level - 1) : "";
                    this.lastLevel = level - 1;
                }
                this.lastToken = name;
                return;
            }
            try
            {
                string columnName = null;
                // Column lookup, in order: column map by FullPath, path aliases by LocalPath,
                // array aliases, column map with "[n]" for array scalars, single-object and
                // repeat-path column map hits, then generated names. Outside records, map hits
                // become pending values and columnName stays null.
                if (this.hasColumnMap && this.columnMap.ContainsKey((object)fullPath))
                {
                    // In delimited mode, array scalars are skipped here because their joined text
                    // is stored at the array's "]".
                    if (this.pushMode != JsonRecordReader.PushModeDelimited || !StringUtil.IsNullOrEmpty(name))
                    {
                        columnName = this.CollectOrResolve(this.columnMap, fullPath, isArrayValue);
                        if (this.emitElementOrder)
                        {
                            orderName = (string)this.columnMap.Get((object)fullPath);
                        }
                    }
                }
                else if (this.hasPathAliases && this.pathAliases.ContainsKey((object)localPath))
                {
                    // A name ending right after its own container (same name, same level) is not
                    // stored again as a scalar.
                    if (this.lastLevel != level || !this.lastName.Equals(name))
                    {
                        columnName = this.CollectOrResolve(this.pathAliases, localPath, isArrayValue);
                        if (this.emitElementOrder)
                        {
                            orderName = (string)this.pathAliases.Get((object)localPath);
                        }
                    }
                }
                else if (this.hasArrayAliases && (this.arrayAliases.ContainsKey((object)this.currentAliasPath) || (this.arrayAliases.ContainsKey((object)localPath) && !this.indexedAliasPaths.ContainsKey((object)localPath) || !StringUtil.IsNullOrEmpty(this.RepeatMatchedPath) && this.arrayAliases.ContainsKey((object)this.RepeatPathBuffer.ToString()))))
                {
                    if (this.lastLevel != level || !this.lastName.Equals(name) || (this.pushMode == JsonRecordReader.PushModeDelimited && this.lastToken.Equals("]")))
                    {
                        // The key is currentAliasPath unless a repeat-path alias matches (its
                        // mapped value is used) or the current alias has an empty value (LocalPath
                        // is used).
                        string aliasKey = this.currentAliasPath;
                        if (!StringUtil.IsNullOrEmpty(this.RepeatMatchedPath) && this.arrayAliases.ContainsKey((object)this.RepeatPathBuffer.ToString()))
                        {
                            aliasKey = (string)this.arrayAliases.Get((object)this.RepeatPathBuffer.ToString());
                        }
                        else if (StringUtil.IsNullOrEmpty((string)this.arrayAliases.Get((object)this.currentAliasPath)))
                        {
                            aliasKey = localPath;
                        }
                        if (!isArrayValue || this.pushMode != JsonRecordReader.PushModeDelimited)
                        {
                            if (this.InSingleObject)
                            {
                                if (this.SingleValueLists.ContainsKey(aliasKey))
                                {
                                    this.SingleValueLists.Get(aliasKey).Append(this.valueSeparator).Append(this.CurrentValue.ToString());
                                }
                                else
                                {
                                    this.SingleValueLists.Put(aliasKey, new TextBuilder(this.CurrentValue.ToString()));
                                }
                            }
                            else if (this.InRecord)
                            {
                                if (this.RecordValueLists.ContainsKey(aliasKey))
                                {
                                    this.RecordValueLists.Get(aliasKey).Append(this.valueSeparator).Append(this.CurrentValue.ToString());
                                }
                                else
                                {
                                    this.RecordValueLists.Put(aliasKey, new TextBuilder(this.CurrentValue.ToString()));
                                }
                            }
                            else if (this.ValueLists.ContainsKey(aliasKey))
                            {
                                this.ValueLists.Get(aliasKey).Append(this.valueSeparator).Append(this.CurrentValue.ToString());
                            }
                            else
                            {
                                this.ValueLists.Put(aliasKey, new TextBuilder(this.CurrentValue.ToString()));
                            }
                        }
                    }
                }
                else if (isArrayValue && this.hasColumnMap && this.columnMap.ContainsKey((object)(fullPath + "[" + this.Parser.GetIndexAt(level) + "]")))
                {
                    columnName = this.CollectOrResolve(this.columnMap, fullPath + "[" + this.Parser.GetIndexAt(level) + "]", isArrayValue);
                    if (this.emitElementOrder)
                    {
                        orderName = (string)this.columnMap.Get((object)(fullPath + "[" + this.Parser.GetIndexAt(level) + "]"));
                    }
                }
                else if (isArrayValue && this.hasColumnMap && this.columnMap.ContainsKey((object)(localPath + "[" + this.Parser.GetIndexAt(level) + "]")))
                {
                    columnName = this.CollectOrResolve(this.columnMap, localPath + "[" + this.Parser.GetIndexAt(level) + "]", isArrayValue);
                    if (this.emitElementOrder)
                    {
                        orderName = (string)this.columnMap.Get((object)(localPath + "[" + this.Parser.GetIndexAt(level) + "]"));
                    }
                }
                else if (this.InSingleObject && this.hasColumnMap && this.columnMap.ContainsKey((object)localPath))
                {
                    columnName = localPath;
                    if (this.emitElementOrder)
                    {
                        orderName = (string)this.columnMap.Get((object)localPath);
                    }
                }
                else if (this.InRecord && this.hasColumnMap && !StringUtil.IsNullOrEmpty(this.RepeatMatchedPath) && this.columnMap.ContainsKey((object)this.RepeatPathBuffer.ToString()))
                {
                    columnName = this.RepeatPathBuffer.ToString();
                    if (this.emitElementOrder)
                    {
                        orderName = (string)this.columnMap.Get((object)this.RepeatPathBuffer.ToString());
                    }
                }
                else if (this.autoGenerateNames && this.InRecord && !this.capturingNode && (!this.lastToken.Equals("}") || this.lastName.Equals("[")))
                {
                    // With one record path, the column key is the path itself. The readable name
                    // is stored once in generatedNames and looked up later by BuildColumnMap. In
                    // indexed mode each array position gets its own key and name.
                    if (this.recordPaths.GetCount() == 1)
                    {
                        if (this.UseIndexedPaths && !this.stripIndexes)
                        {
                            columnName = fullPath;
                        }
                        else
                        {
                            columnName = localPath;
                        }
                        if (!this.generatedNames.ContainsKey((object)columnName) || (isArrayValue && this.pushMode == JsonRecordReader.PushModeIndexed))
                        {
                            string generatedName = "";
                            generatedName = this.GetRelativeName();
                            if (!elementName.Equals("["))
                            {
                                // When the parser index at the parent level is n > 0, the
                                // generated name loses as many trailing characters as the
                                // separator plus n has. For example, n = 12 removes 3 characters.
                                int parentIndex = this.Parser.GetIndexAt(level - 1);
                                if (parentIndex > 0)
                                {
                                    this.IndexSuffix.SetLength(0);
                                    this.IndexSuffix.Append(this.pathSeparator).Append((object)parentIndex);
                                    generatedName = StringHelper.Substring(generatedName, 0, generatedName.Length - this.IndexSuffix.Length);
                                }
                            }
                            if (!this.GetNormalizeNames())
                            {
                                generatedName = StringUtil.EncodeXmlName(generatedName);
                            }
                            if (isArrayValue && this.pushMode == JsonRecordReader.PushModeIndexed)
                            {
                                this.generatedNames.Put((object)(columnName + this.pathSeparator + this.Parser.GetIndexAt(level)), (object)(generatedName + this.pathSeparator + this.Parser.GetIndexAt(level)));
                            }
                            else
                            {
                                this.generatedNames.Put((object)columnName, (object)generatedName);
                            }
                        }
                        if (this.emitElementOrder)
                        {
                            orderName = this.GetRelativeName();
                            if (!this.GetNormalizeNames())
                            {
                                orderName = StringUtil.EncodeXmlName(orderName);
                            }
                        }
                    }
                    else
                    {
                        // With several record paths, the relative name itself is the column key,
                        // so equal relative names under different record paths share one column.
                        columnName = this.GetRelativeName();
                        if (!elementName.Equals("["))
                        {
                            int parentIndex = this.Parser.GetIndexAt(level - 1);
                            if (parentIndex > 0)
                            {
                                this.IndexSuffix.SetLength(0);
                                this.IndexSuffix.Append(this.pathSeparator).Append((object)parentIndex);
                                columnName = StringHelper.Substring(columnName, 0, columnName.Length - this.IndexSuffix.Length);
                            }
                        }
                        if (!this.GetNormalizeNames())
                        {
                            columnName = StringUtil.EncodeXmlName(columnName);
                        }
                        if (this.emitElementOrder)
                        {
                            orderName = columnName;
                        }
                    }
                }
                if (this.capturingNode)
                {
                    this.CaptureNodeValue(name, isArrayValue);
                }
                else if (!StringUtil.IsNullOrEmpty(columnName))
                {
                    if (this.pushMode == JsonRecordReader.PushModeDelimited)
                    {
                        // Stored if a name is present, and the value is non-null or the previous
                        // end was not this name's own array close. Inside a single object, a null
                        // at the single path's own name is skipped.
                        if (!StringUtil.IsNullOrEmpty(name) && (!this.ValueIsNull || this.lastLevel != level || !this.lastName.Equals(name) || !this.lastToken.Equals("]")) && (!this.InSingleObject || !this.ValueIsNull || !localPath.Equals(this.SinglePath) || !localPath.EndsWith(name)))
                        {
                            this.AddValue(columnName, this.ValueIsNull ? null : this.CurrentValue.ToString());
                            if (this.emitElementOrder)
                            {
                                this.AddValue("json:repeatElementOrder", orderName);
                            }
                        }
                    }
                    else
                    {
                        // In indexed mode, an array scalar at index 2 of "tags" is stored under
                        // "tags" plus separator plus "2", and its order entry gets the same
                        // suffix.
                        if (isArrayValue && this.pushMode == JsonRecordReader.PushModeIndexed)
                        {
                            columnName = columnName + this.pathSeparator + this.Parser.GetIndexAt(level);
                            if (this.emitElementOrder)
                            {
                                orderName = orderName + this.pathSeparator + this.Parser.GetIndexAt(level);
                            }
                        }
                        // A name ending right after its own array or object (same name and level,
                        // lastToken "]" or "}") is not stored, so a container does not also become
                        // an empty scalar.
                        if (isArrayValue || this.lastLevel != level || !this.lastName.Equals(name) || elementName.Equals(this.lastToken))
                        {
                            string value = this.ValueIsNull ? null : this.CurrentValue.ToString();
                            if (!this.InSingleObject || value != null || !localPath.Equals(this.SinglePath) || !localPath.EndsWith(name))
                            {
                                this.AddValue(columnName, this.ValueIsNull ? null : this.CurrentValue.ToString());
                                if (this.emitElementOrder)
                                {
                                    this.AddValue("json:repeatElementOrder", orderName);
                                }
                            }
                        }
                    }
                }
                // A named value end may be the record's or single object's own end; array scalars
                // never close one.
                if (elementName.Equals(name))
                {
                    this.TryCloseRecord(name);
                }
            }
            catch (System.Exception ex)
            {
                this.PendingException = ex;
            }
            // In delimited and indexed modes, array scalars keep their text here so the next one
            // is joined after a separator. SetRecordValue has already cleared it when the value
            // was stored.
            if (!name.Equals("") || this.capturingNode || this.pushMode == JsonRecordReader.PushModeEachEntry)
            {
                this.CurrentValue.SetLength(0);
                this.ValueIsNull = true;
            }
            // An array scalar pushed no level, so the array's name and level become the last*
            // values instead.
            if (!isArrayValue)
            {
                this.PopPath();
                this.lastName = elementName;
                this.lastLevel = level;
            }
            else
            {
                this.lastName = level > 0 ? this.Parser.GetNameAt(level - 1) : "";
                this.lastLevel = level - 1;
            }
            this.lastToken = name;
        }

        /// <summary>
        /// Inside a record, returns the path as the column key. Outside, the current text is added
        /// to pendingValues under the mapped name and null is returned, so nothing is stored now.
        /// An array value in delimited mode replaces the earlier list contents.
        /// </summary>
        private string CollectOrResolve(PropertyMap map, string path, bool isArrayValue)
        {
            if (!this.InRecord)
            {
                string name = (string)map.Get((object)path);
                if (!this.pendingValues.ContainsKey(name))
                {
                    this.pendingValues.Put(name, new ItemList2<string>());
                }
                else if (isArrayValue && this.pushMode == JsonRecordReader.PushModeDelimited)
                {
                    this.pendingValues.Get(name).Clear();
                }
                this.pendingValues.Get(name).Add((object)this.CurrentValue.ToString());
                return null;
            }
            return path;
        }

        /// <summary>
        /// True when the token at this level sits directly in an array, that is, the name one level
        /// up is "[". Level 0 never does.
        /// </summary>
        private bool IsArrayElement(int level)
        {
            if (level < 1)
            {
                return false;
            }
            if (this.Parser.GetNameAt(level - 1).Equals("["))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the token's grandparent on the stack is "[", as for an object or array inside
        /// an array element.
        /// </summary>
        private bool IsNestedArrayElement(int level)
        {
            if (level < 2)
            {
                return false;
            }
            if (this.Parser.GetNameAt(level - 2).Equals("["))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Values go to the open single object when there is one, otherwise to the open record.
        /// </summary>
        private void AddValue(string name, string value)
        {
            if (this.InSingleObject)
            {
                this.SetRecordValue(this.SingleRecord, name, value);
                return;
            }
            this.SetRecordValue(this.CurrentRecord, name, value);
        }

        /// <summary>
        /// Stores a value in record at the column for name, creating the column on first use. The
        /// first name ever gets index 0, the next new one 1, and the list is extended with empty
        /// cells to reach it. An empty cell takes the value; a list cell gets it appended; a scalar
        /// cell is kept or turned into a list, depending on replaceDuplicateScalars. CurrentValue
        /// is cleared afterwards, except when a duplicate scalar is dropped.
        /// </summary>
        private void SetRecordValue(ObjectList3 record, string name, string value)
        {
            object existingIndex = this.ColumnIndexes.Get((object)name);
            int column;
            if (existingIndex == null)
            {
                column = this.ColumnIndexes.Size();
                this.ColumnIndexes.Put((object)name, (object)column);
            }
            else
            {
                column = (int)existingIndex;
            }
            if (column >= record.Size())
            {
                record.SetSize(column + 1);
            }
            object current = record.Get(column);
            // Wrapping applies unless the value is a direct child of the record or single object.
            // In an object at index 2 of an array, an empty cell becomes a list of two nulls, so
            // the value appended later lands at position 2.
            if (this.wrapSingleValues)
            {
                bool wrap = true;
                string relativeName = name;
                if (this.autoGenerateNames && name[0] == '/')
                {
                    relativeName = this.GetRelativeName();
                }
                if (this.InSingleObject)
                {
                    if (this.LocalPath.ToString().Equals(this.SinglePath + "/" + StringHelper.Substring(relativeName, relativeName.IndexOf(this.pathSeparator) + 1)))
                    {
                        wrap = false;
                    }
                }
                else if (this.LocalPath.ToString().Equals(this.RecordPath + "/" + relativeName))
                {
                    wrap = false;
                }
                if (wrap)
                {
                    int parentLevel = this.Parser.GetNameStackDepth() - 2;
                    if (parentLevel >= 0 && this.Parser.GetNameAt(parentLevel).Equals("{") && this.IsArrayElement(parentLevel))
                    {
                        int arrayIndex = this.Parser.GetIndexAt(parentLevel - 1);
                        if (current == null)
                        {
                            if (arrayIndex > 0)
                            {
                                ObjectList3 values = new ObjectList3();
                                values.SetSize(arrayIndex);
                                record.SetAt((object)values, column);
                                current = (object)values;
                            }
                        }
                        else if (current is ObjectList3)
                        {
                            ObjectList3 values = (ObjectList3)current;
                            if (arrayIndex > values.Size())
                            {
                                values.SetSize(arrayIndex);
                            }
                        }
                        else
                        {
                            ObjectList3 values = new ObjectList3();
                            values.Add(current);
                            if (arrayIndex > values.Size())
                            {
                                values.SetSize(arrayIndex);
                            }
                            record.SetAt((object)values, column);
                            current = (object)values;
                        }
                    }
                }
            }
            // A cell that was given an explicit null earlier in this record turns into [null,
            // value] on its next value, so the null is not lost. Each column is watched once and
            // the list is emptied when a record closes.
            if (current == null)
            {
                int pendingPosition = this.UsingPendingIndexes ? this.PendingIndexes.IndexOf((object)column) : -1;
                if (pendingPosition >= 0)
                {
                    ObjectList3 values = new ObjectList3();
                    values.Add((object)null);
                    values.Add((object)value);
                    record.SetAt((object)values, column);
                    this.PendingIndexes.RemoveAt(pendingPosition);
                    if (this.PendingIndexes.Size() == 0)
                    {
                        this.UsingPendingIndexes = false;
                    }
                }
                else
                {
                    record.SetAt((object)value, column);
                    if (value == null)
                    {
                        this.PendingIndexes.Add((object)column);
                        this.UsingPendingIndexes = true;
                    }
                }
            }
            else if (current is ObjectList3)
            {
                ((ObjectList3)current).Add((object)value);
            }
            else
            {
                if (this.replaceDuplicateScalars)
                {
                    return;
                }
                ObjectList3 values = new ObjectList3();
                values.Add(current);
                values.Add((object)value);
                record.SetAt((object)values, column);
            }
            this.CurrentValue.SetLength(0);
            this.ValueIsNull = true;
        }

        /// <summary>
        /// Closes the record or single object whose path equals LocalPath and returns true;
        /// otherwise returns false. For a record, array-alias lists are stored, and the record is
        /// either added as it is or merged once with each nested single-object record.
        /// CurrentRecord then starts empty. The record mode ends only on a named end of the record
        /// path, so each element of a record array closes one record.
        /// </summary>
        private bool TryCloseRecord(string name)
        {
            if (!this.InRecord)
            {
                return false;
            }
            string localPath = this.LocalPath.ToString();
            if (localPath.Equals(this.RecordPath))
            {
                if (this.hasArrayAliases)
                {
                    IReadable keys = this.RecordValueLists.GetKeys();
                    while (keys.HasValue())
                    {
                        string key = (string)keys.GetValueObject();
                        this.AddValue(key, this.RecordValueLists.Get(key).ToString());
                    }
                    this.RecordValueLists.Clear();
                }
                if (localPath.EndsWith(name) && !StringUtil.IsNullOrEmpty(name))
                {
                    this.InRecord = false;
                }
                // Each nested record yields one output record, combined with a copy of the
                // enclosing one. Empty cells take the nested value, and two values become a list.
                // For example, [id=1] with nested [sku=A] and [sku=B] gives [1,A] and [1,B].
                if (this.NestedRecords.Size() > 0)
                {
                    // Padding to the known column count gives every stored record a cell for each
                    // column seen so far.
                    this.CurrentRecord.SetSize(this.ColumnIndexes.Size());
                    if (this.emitRepeatName)
                    {
                        this.AddValue(this.repeatName, this.recordName);
                    }
                    for (int nestedIndex = 0; nestedIndex < this.NestedRecords.Size(); nestedIndex++)
                    {
                        ObjectList3 merged = new ObjectList3();
                        ObjectList3 nested = (ObjectList3)this.NestedRecords.Get(nestedIndex);
                        merged.AddAll(this.CurrentRecord);
                        int count = nested.Size();
                        if (count > this.CurrentRecord.Size())
                        {
                            merged.SetSize(count);
                        }
                        for (int column = 0; column < count; column++)
                        {
                            if (merged.Get(column) == null)
                            {
                                merged.SetAt(nested.Get(column), column);
                            }
                            else if (nested.Get(column) != null)
                            {
                                object existing = merged.Get(column);
                                if (existing is ObjectList3)
                                {
                                    if (nested.Get(column) is ObjectList3)
                                    {
                                        ((ObjectList3)existing).AddAll((ObjectList3)nested.Get(column));
                                    }
                                    else
                                    {
                                        ((ObjectList3)existing).Add((object)(string)nested.Get(column));
                                    }
                                }
                                else
                                {
                                    ObjectList3 values = new ObjectList3();
                                    values.Add((object)(string)existing);
                                    if (nested.Get(column) is ObjectList3)
                                    {
                                        values.AddAll((ObjectList3)nested.Get(column));
                                    }
                                    else
                                    {
                                        values.Add((object)(string)nested.Get(column));
                                    }
                                    merged.SetAt(values, column);
                                }
                            }
                        }
                        this.CompletedRecords.Add((object)merged);
                    }
                    this.NestedRecords = new ObjectList3();
                }
                else if (this.emitEmptyRecords || !this.hasFilterPaths)
                {
                    if (this.InRecord || this.CurrentRecord.Size() > 0 || name.Equals("]"))
                    {
                        if (StringUtil.IsNullOrEmpty(this.RepeatMatchedPath) || !(this.RecordPath + "/*").Equals(this.RepeatMatchedPath))
                        {
                            this.CurrentRecord.SetSize(this.ColumnIndexes.Size());
                            if (this.emitRepeatName)
                            {
                                this.AddValue(this.repeatName, this.recordName);
                            }
                            this.CompletedRecords.Add((object)this.CurrentRecord);
                        }
                    }
                }
                this.CurrentRecord = new ObjectList3();
                this.PendingIndexes.Clear();
                this.UsingPendingIndexes = false;
                return true;
            }
            // A closing single object stores its array-alias lists. If still open or holding
            // values, it is queued in NestedRecords for the enclosing record's merge.
            if (localPath.Equals(this.SinglePath))
            {
                if (this.hasArrayAliases)
                {
                    IReadable keys = this.SingleValueLists.GetKeys();
                    while (keys.HasValue())
                    {
                        string key = (string)keys.GetValueObject();
                        this.AddValue(key, this.SingleValueLists.Get(key).ToString());
                    }
                    this.SingleValueLists.Clear();
                }
                if (localPath.EndsWith(name))
                {
                    this.InSingleObject = false;
                    this.SinglePath = "";
                }
                if (this.InSingleObject || this.SingleRecord.Size() > 0)
                {
                    this.NestedRecords.Add((object)this.SingleRecord);
                    this.SingleRecord = new ObjectList3();
                    this.PendingIndexes.Clear();
                    this.UsingPendingIndexes = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds one value to the node being captured, under a row path built from the parser stack,
        /// and finishes the capture once its node's path closes. Object levels add nothing, named
        /// levels add "/name" ("~empty~" for an empty name), array levels add "/Row", and non-zero
        /// indexes add "[n]". With index 0 at the other levels, addr, {, city gives "/addr/city"
        /// and addr, [, { at index 2, city gives "/addr/Row[2]/city".
        /// </summary>
        private void CaptureNodeValue(string name, bool isArrayValue)
        {
            int level = this.Parser.GetNameStackDepth() - 1;
            if (name != null)
            {
                // No value is written when this name at this level has just closed an array, since
                // its elements were written already.
                if (this.lastLevel != level || !this.lastName.Equals(name) || this.lastArrayIndex < 0)
                {
                    this.RowPathBuilder.SetLength(0);
                    for (int depth = this.captureLevel; depth <= level; depth++)
                    {
                        if (!this.Parser.GetNameAt(depth).Equals("{"))
                        {
                            if (this.Parser.GetNameAt(depth).Equals("["))
                            {
                                // A scalar directly in an array adds no "/Row"; its index is added
                                // after the array's name instead.
                                if (depth != level || this.Parser.GetNameAt(depth - 1).Equals("["))
                                {
                                    this.RowPathBuilder.Append("/Row");
                                }
                            }
                            else
                            {
                                this.RowPathBuilder.Append("/");
                                if (StringUtil.IsNullOrEmpty(this.Parser.GetNameAt(depth)))
                                {
                                    this.RowPathBuilder.Append("~empty~");
                                }
                                else
                                {
                                    this.RowPathBuilder.Append(this.Parser.GetNameAt(depth));
                                }
                            }
                            if (this.Parser.GetIndexAt(depth) > 0)
                            {
                                this.RowPathBuilder.Append("[").Append((object)this.Parser.GetIndexAt(depth)).Append("]");
                            }
                        }
                    }
                    if (this.format == JsonRecordReader.FormatXml)
                    {
                        this.xmlBuilder.AddValue(this.RowPathBuilder.ToString(), this.CurrentValue.ToString());
                    }
                    else if (this.format == JsonRecordReader.FormatJson)
                    {
                        // A JSON array scalar always gets an index, so element 0 of "lines"
                        // becomes "/addr/lines[0]".
                        if (isArrayValue)
                        {
                            if (!this.RowPathBuilder.ToString().EndsWith("]"))
                            {
                                this.RowPathBuilder.Append("[0]");
                            }
                            this.jsonBuilder.AddPathValue(this.RowPathBuilder.ToString(), this.CurrentValue.ToString());
                        }
                        else if (this.lastToken.Equals("]") && this.lastName.Equals(name))
                        {
                            if (!this.ValueIsNull || this.RowPathBuilder.ToString().IndexOf('/', 1) > 0)
                            {
                                this.jsonBuilder.AddPathValue(this.RowPathBuilder.ToString() + "[0]", this.ValueIsNull ? null : this.CurrentValue.ToString());
                            }
                        }
                        else if (this.lastToken.Equals("}") && this.lastName.Equals(name))
                        {
                            if (!this.ValueIsNull || this.RowPathBuilder.ToString().IndexOf('/', 1) > 0)
                            {
                                this.jsonBuilder.AddPathValue(this.RowPathBuilder.ToString(), this.ValueIsNull ? null : this.CurrentValue.ToString());
                            }
                        }
                        else
                        {
                            this.jsonBuilder.AddPathValue(this.RowPathBuilder.ToString(), this.CurrentValue.ToString());
                        }
                    }
                }
            }
            // Closing tokens call this with a null name only to check for the end. When LocalPath
            // or RepeatPathBuffer is the node alias key, the built document is stored under that
            // key ("null" becomes a null value) and capture stops.
            string localPath = this.LocalPath.ToString();
            string repeatPath = this.RepeatPathBuffer.ToString();
            if (this.InRecord && !isArrayValue)
            {
                if (this.format == JsonRecordReader.FormatXml)
                {
                    if (this.nodeAliases.ContainsKey((object)localPath))
                    {
                        string document = this.xmlBuilder.ToString();
                        this.xmlBuilder.Clear();
                        this.AddValue(localPath, document.Equals("null") ? null : document);
                        this.capturingNode = false;
                        return;
                    }
                    if (this.nodeAliases.ContainsKey((object)repeatPath))
                    {
                        string document = this.xmlBuilder.ToString();
                        this.xmlBuilder.Clear();
                        this.AddValue(repeatPath, document.Equals("null") ? null : document);
                        this.capturingNode = false;
                        return;
                    }
                }
                else if (this.format == JsonRecordReader.FormatJson)
                {
                    if (this.nodeAliases.ContainsKey((object)localPath))
                    {
                        string document = this.jsonBuilder.ToString();
                        this.jsonBuilder.Reset();
                        this.AddValue(localPath, document.Equals("null") ? null : document);
                        this.capturingNode = false;
                        return;
                    }
                    if (this.nodeAliases.ContainsKey((object)repeatPath))
                    {
                        string document = this.jsonBuilder.ToString();
                        this.jsonBuilder.Reset();
                        this.AddValue(repeatPath, document.Equals("null") ? null : document);
                        this.capturingNode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Cuts each buffer back to its length before the top level and drops that level. Each call
        /// has to match one push in OnStartToken, or later paths go out of step.
        /// </summary>
        private void PopPath()
        {
            this.LocalPath.SetLength(this.LocalPathStarts[this.pathDepth]);
            if (this.UseIndexedPaths)
            {
                this.FullPath.SetLength(this.FullPathStarts[this.pathDepth]);
            }
            if (this.hasRepeatPaths)
            {
                this.RepeatPathBuffer.SetLength(this.RepeatPathStarts[this.pathDepth]);
            }
            this.pathDepth--;
            if (this.hasArrayAliases)
            {
                this.currentAliasPath = this.UseIndexedPaths ? this.FullPath.ToString() : this.LocalPath.ToString();
            }
        }

        /// <summary>
        /// Doubles the three Starts arrays, copying entries 0 through pathDepth.
        /// </summary>
        private void GrowPathStacks()
        {
            int size = this.FullPathStarts.Length * 2;
            int[] fullStarts = new int[size];
            int[] localStarts = new int[size];
            int[] repeatStarts = new int[size];
            for (int depth = 0; depth <= this.pathDepth; depth++)
            {
                fullStarts[depth] = this.FullPathStarts[depth];
                localStarts[depth] = this.LocalPathStarts[depth];
                repeatStarts[depth] = this.RepeatPathStarts[depth];
            }
            this.FullPathStarts = fullStarts;
            this.LocalPathStarts = localStarts;
            this.RepeatPathStarts = repeatStarts;
        }

        /// <summary>
        /// Same conversion as ConvertDollarPath, with bracketed quoted keys turned into plain
        /// segments.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return JsonRecordReader.ConvertDollarPath(path, false);
        }

        /// <summary>
        /// Converts a "$" path to slash form; any other text is returned unchanged. Dots become
        /// "/", quoted text keeps its dots, and "[n]" stays. For example, "$.a[1].b" gives
        /// "/a[1]/b", and "$['a.b']" gives "/a.b", or "/[a.b]" when addBracketsVal is set.
        /// </summary>
        public static string ConvertDollarPath(string viewNodeId, bool addBracketsVal)
        {
            if (viewNodeId.IndexOf('$') == 0)
            {
                viewNodeId = StringHelper.Substring(viewNodeId, 1);
                TextBuilder result = new TextBuilder("/");
                bool inQuotes = false;
                char previous = '/';
                for (int index = 0; index < viewNodeId.Length; index++)
                {
                    if (viewNodeId[index] == '.')
                    {
                        if (inQuotes)
                        {
                            result.Append(".");
                        }
                        else if (result[result.Length - 1] != '/')
                        {
                            result.Append("/");
                        }
                    }
                    else if (viewNodeId[index] == '[')
                    {
                        // A '[' is read together with the following character, so a path ending in
                        // '[' throws here.
                        if (viewNodeId[index + 1] != '\'')
                        {
                            result.Append("[");
                        }
                        else if (addBracketsVal)
                        {
                            if (index > 1 && viewNodeId[index - 1] == ']')
                            {
                                result.Append("/");
                            }
                            result.Append("[");
                        }
                        else if (result[result.Length - 1] != '/')
                        {
                            result.Append("/");
                        }
                    }
                    else if (viewNodeId[index] == '\'')
                    {
                        if (inQuotes)
                        {
                            inQuotes = false;
                        }
                        else
                        {
                            inQuotes = true;
                        }
                    }
                    else if (viewNodeId[index] == ']')
                    {
                        if (previous != '\'' || addBracketsVal)
                        {
                            result.Append(']');
                        }
                    }
                    else
                    {
                        result.Append(viewNodeId[index]);
                    }
                    previous = viewNodeId[index];
                }
                return result.ToString();
            }
            return viewNodeId;
        }

        /// <summary>
        /// These handler callbacks ignore their events; only the value and token callbacks build
        /// records.
        /// </summary>
        public void HandleIndex(int index, string name)
        {
        }

        public void HandleComment(string text)
        {
        }

        public void HandleWarning(string text)
        {
        }

        public void HandleDocumentStart()
        {
        }

        public void HandleDocumentEnd()
        {
        }

        /// <summary>
        /// Exposes the values gathered outside records, keyed by mapped column name;
        /// ApplyPendingValues adds these to every record.
        /// </summary>
        public KeyValueMap<string, ItemList2<string>> GetPendingPaths()
        {
            return this.pendingValues;
        }
    }
}
