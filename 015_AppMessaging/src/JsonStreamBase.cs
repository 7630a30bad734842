/*
 * Turns JSON reader events into flat table rows. Names are pushed onto a slash-separated
 * currentPath, brackets at configured repeat or wildcard paths enter table nodes, and each
 * finished value is emitted as a column through the column map, the name-element map or its plain
 * path. Completed root rows are moved into work items from the RequestContext3 and handed to the
 * consumer, or pushed as results. This happens when a repeat or wildcard node starts outside any
 * nested node, and at the end of each top-level value. Handler errors are stored in LastError
 * rather than thrown, and later events are ignored until ThrowIfError surfaces them.
 */
namespace App.Messaging {
    using System;

    internal class JsonStreamBase : JsonStreamHelper, IJsonHandler
    {
        protected internal string contentType;
        protected internal PropertyMap columnMap;
        protected internal PropertyMap nameElementMap;
        private bool trackRepeatPath;
        /// <summary>
        /// FormatJson or FormatJsonLines; passed to the reader as InputFormat when it is
        /// configured.
        /// </summary>
        protected internal int inputFormat;
        protected internal bool rawValues;
        private ErrorParserBase errorParser;
        protected internal bool hasColumnMap;
        protected internal bool hasWildcardPaths;
        protected internal bool hasNestedWildcards;
        private bool hasNameElements;
        /// <summary>
        /// Set by [ and cleared by any value or later start token, so at a closing bracket it means
        /// the array produced no value.
        /// </summary>
        private bool pendingArrayValue;
        protected internal RequestContext3 context;
        protected internal JsonReader reader;
        protected internal ItemConsumer consumer;
        protected internal bool isObjectStart;
        protected internal bool isArrayStart;
        /// <summary>
        /// When false, values that match no mapping are dropped even inside nested nodes.
        /// </summary>
        protected internal bool emitArrayPaths = true;
        protected internal ObjectList2 repeatPaths = new ObjectList2();
        protected internal ObjectList2 wildcardPaths = new ObjectList2();
        protected internal ObjectList2 wildcardPrefixes = new ObjectList2();
        protected internal TableBuilder table = new TableBuilder();
        /// <summary>
        /// Text of the current value, unescaped unless rawValues is set; successive OnValue calls
        /// append, and the buffer is cleared after each emit.
        /// </summary>
        protected internal TextBuilder valueBuffer = new TextBuilder();
        protected internal bool valueIsNull = true;
        protected internal TextBuilder currentPath = new TextBuilder(1024);
        /// <summary>
        /// pathLengths[i] is the length currentPath had before the i-th segment was pushed, so
        /// PopPath can truncate exactly; pathDepth -1 means no segment has been pushed.
        /// </summary>
        private int[] pathLengths = new int[64];
        private int pathDepth = -1;
        protected internal string wildcardPath = "";

        public JsonStreamBase(RequestContext3 context)
        {
            if (context == null)
            {
                throw new MirorelException("JsonStream", "The context must be specified for JsonStream to create items.");
            }
            this.context = context;
        }

        /// <summary>
        /// Uses /json, the normalized root, as the single repeat path.
        /// </summary>
        public void Parse(string json)
        {
            this.Parse(json, "/json");
        }

        /// <summary>
        /// An empty repeatPath gives an empty list, which SetRepeatPaths turns into the default
        /// /json.
        /// </summary>
        public void Parse(string json, string repeatPath)
        {
            ItemList<string> paths = new ItemList<string>();
            if (repeatPath.Length > 0)
            {
                paths.Add(repeatPath);
            }
            this.Parse(json, paths);
        }

        /// <summary>
        /// The order matters: paths and a fresh reader must exist before parsing, and Complete then
        /// resets the table and throws any stored handler error.
        /// </summary>
        public void Parse(string json, ItemList<string> paths)
        {
            this.SetRepeatPaths(paths);
            this.ParseText(json);
            this.Complete();
        }

        /// <summary>
        /// Sets up the paths and a fresh reader without parsing, so input can then be fed through
        /// ParseText or ParseChunk.
        /// </summary>
        public void SetRepeatPath(string path)
        {
            ItemList<string> paths = new ItemList<string>();
            if (path.Length > 0)
            {
                paths.Add(path);
            }
            this.SetRepeatPaths(paths);
        }

        /// <summary>
        /// Each call replaces the reader, so reader state from an earlier parse is discarded; the
        /// path lists themselves are only added to here.
        /// </summary>
        public virtual void SetRepeatPaths(ItemList<string> paths)
        {
            this.reader = new JsonReader(this);
            this.ConfigureReader();
            if (paths.Size() == 0)
            {
                this.repeatPaths.Add("/json");
            }
            else
            {
                using (ItemEnumerator2<string> enumerator = paths.Iterate())
                {
                    while (enumerator.MoveNext())
                    {
                        string path = JsonStreamHelper.NormalizePath(enumerator.s);
                        int index = path.IndexOf("/*/");
                        if (path.EndsWith("/*") || index >= 0)
                        {
                            this.wildcardPaths.Add(path);
                            while (index >= 0)
                            {
                                this.wildcardPrefixes.Add(StringHelper.Substring(path, 0, index + 2));
                                this.hasNestedWildcards = true;
                                index = path.IndexOf("/*/", index + 1);
                            }
                        }
                        else
                        {
                            this.repeatPaths.Add(path);
                        }
                    }
                }
            }
            // Table state from any earlier parse is cleared, and the map flags are recomputed from
            // the current fields.
            this.table.Reset();
            this.hasColumnMap = this.columnMap != null && this.columnMap.Size() > 0;
            this.hasWildcardPaths = this.wildcardPaths != null && this.wildcardPaths.GetCount() > 0;
        }

        /// <summary>
        /// Charset and inputFormat are read here, so SetCharset and SetInputFormat take effect only
        /// at the next SetRepeatPaths or ResetReader.
        /// </summary>
        private void ConfigureReader()
        {
            this.reader.SetBuildDom(false);
            this.reader.Config("CacheContent=False");
            this.reader.Config("TrackNameStackIndexes=True");
            this.reader.Config("FireEndElementBeforeStackUpdate=True");
            this.reader.Config("Charset=" + this.charset);
            this.reader.Config("InputFormat=" + this.inputFormat);
            this.reader.Config("FireEventsOnBrackets=True");
        }

        /// <summary>
        /// Resets the existing reader and reapplies its configuration; repeat and wildcard paths
        /// are left as they were.
        /// </summary>
        public void ResetReader()
        {
            this.reader.Reset();
            this.ConfigureReader();
        }

        /// <summary>
        /// Any error left from earlier work is thrown before new input is set, and a content type
        /// that does not contain json is rejected before parsing.
        /// </summary>
        public void ParseText(string json)
        {
            base.ThrowIfError();
            this.reader.SetInputText(json);
            if (this.contentType != null && !this.contentType.Contains("json"))
            {
                throw ResponseErrorMessages.CreateException("500", "Invalid JSON markup. Expected json, but instead found [{0}].", new object[]
                {
                    this.contentType
                });
            }
            try
            {
                this.reader.ParseInput();
            }
            catch (System.Exception ex)
            {
                // Reader failures whose message contains Invalid JSON are rethrown through
                // ResponseErrorMessages with code 500; any other failure becomes a
                // MirorelException with code 500.
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid JSON"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new object[]
                    {
                        StringUtil.GetExceptionMessage(ex)
                    });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Streaming counterpart of ParseText: it feeds count characters from offset to the reader
        /// with the same error conversion, but makes no content-type check.
        /// </summary>
        public void ParseChunk(char[] buffer, int offset, int count)
        {
            base.ThrowIfError();
            try
            {
                this.reader.Write(buffer, offset, count);
            }
            catch (System.Exception ex)
            {
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid JSON"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new object[]
                    {
                        StringUtil.GetExceptionMessage(ex)
                    });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        public virtual void Complete()
        {
            // The table is cleared before any stored error is thrown, so it is reset whether or
            // not parsing failed.
            this.table.Reset();
            base.ThrowIfError();
        }
        
        public virtual KeyValueMap<string, string> GetOutputValues()
        {
            throw new MirorelException("JsonStream", "Use JsonStreamFlatten for flattening functionality.");
        }

        public void SetConsumer(ItemConsumer consumer)
        {
            this.consumer = consumer;
        }

        /// <summary>
        /// Keys are normalized as paths and, when lowerCaseColumnNames is set, column names are
        /// lower-cased. hasColumnMap follows the map that was passed in, so null or an empty map
        /// turns column mapping off.
        /// </summary>
        public virtual void RecordArrayKeys(PropertyMap map)
        {
            this.columnMap = this.NormalizeColumnMap(map, this.lowerCaseColumnNames);
            this.hasColumnMap = (map != null && map.Size() > 0);
        }

        public void SetEmitArrayPaths(bool emit)
        {
            this.emitArrayPaths = emit;
        }

        public void SetLowerCaseNames(bool lowerCase)
        {
            this.table.SetLowerCaseNames(lowerCase);
        }

        public void SetNullHandling(int mode)
        {
            this.table.SetNullHandling(mode);
        }

        public void SetPathSeparator(char separator)
        {
            this.table.SetPathSeparator(separator);
        }

        public virtual void SetValueSeparator(string separator)
        {
            this.table.SetValueSeparator(separator);
        }

        /// <summary>
        /// Same normalization as RecordArrayKeys; matching node paths then store a name-element
        /// column.
        /// </summary>
        public virtual void SetNameElements(PropertyMap map)
        {
            this.nameElementMap = this.NormalizeColumnMap(map, this.lowerCaseColumnNames);
            this.hasNameElements = (map != null && map.Size() > 0);
        }

        public void SetTrackRepeatPath(bool track)
        {
            this.trackRepeatPath = track;
        }

        public void SetInputFormat(string format)
        {
            // ldjson, ndjson, jsonl and jsonlines, in any letter case, select line-delimited
            // input; every other string selects plain JSON.
            if (StringHelper.EqualsIgnoreCase(format, "ldjson") || StringHelper.EqualsIgnoreCase(format, "ndjson") || StringHelper.EqualsIgnoreCase(format, "jsonl") || StringHelper.EqualsIgnoreCase(format, "jsonlines"))
            {
                this.inputFormat = JsonStreamBase.FormatJsonLines;
                return;
            }
            this.inputFormat = JsonStreamBase.FormatJson;
        }

        public void SetRawValues(bool raw)
        {
            this.rawValues = raw;
        }

        public void SetColumns(PropertyMap columns)
        {
            this.table.SetColumns(columns);
        }

        public void SetColumnIndex(KeyValueMap<string, int> index)
        {
            this.table.SetColumnIndex(index);
        }

        public void SetContentType(string contentType)
        {
            this.contentType = contentType;
        }

        public void SetErrorParser(ErrorParserBase parser)
        {
            this.errorParser = parser;
        }

        /// <summary>
        /// The reader calls these handlers while it parses, so errors are caught and stored in
        /// LastError; once an error is stored, every later event returns at once.
        /// </summary>
        public virtual void OnValue(string value)
        {
            if (this.LastError != null)
            {
                return;
            }
            try
            {
                // Reader value type 5 marks the value null and buffers nothing. Otherwise the text
                // is appended either raw or unescaped, with one pair of surrounding quotes
                // removed.
                if (this.reader.GetValueType() == 5)
                {
                    this.valueIsNull = true;
                }
                else
                {
                    this.valueBuffer.Append(this.rawValues ? value : JsonStreamHelper.SetColumnPrefix(StringUtil.UnescapeJson(value)));
                    this.valueIsNull = false;
                }
                this.pendingArrayValue = false;
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
            }
        }

        public virtual void OnStartToken(string token)
        {
            if (this.LastError != null)
            {
                return;
            }
            this.pendingArrayValue = false;
            try
            {
                // Grows the stack before the push below would need a slot past the end; for
                // example, when pathDepth reaches 63 with 64 slots, it grows to 128.
                if (this.pathDepth == this.pathLengths.Length - 1)
                {
                    this.GrowPathLengths();
                }
                if (this.hasNestedWildcards)
                {
                    this.wildcardPath = this.currentPath.ToString() + "/*";
                }
                this.isObjectStart = false;
                this.isArrayStart = false;
                if (token.Equals("{"))
                {
                    this.isObjectStart = true;
                }
                else if (token.Equals("["))
                {
                    this.isArrayStart = true;
                    this.pendingArrayValue = true;
                }
                else
                {
                    // Any other start token is a property name and becomes one path segment; for
                    // example, /json followed by items gives /json/items.
                    this.PushPath("/" + token);
                }
                if (this.isObjectStart || this.isArrayStart)
                {
                    string path = this.currentPath.ToString();
                    if (this.hasWildcardPaths)
                    {
                        string wildcardParent = StringHelper.Substring(path, 0, path.LastIndexOf('/')) + "/*";
                        if (this.wildcardPaths.Contains(wildcardParent) || (this.hasNestedWildcards && this.wildcardPrefixes.Contains(wildcardParent)))
                        {
                            this.PopPath();
                            this.PushPath("/*");
                            path = this.currentPath.ToString();
                        }
                    }
                    if (this.repeatPaths.Contains(path))
                    {
                        // Rows are flushed only when no nested node is open.
                        if (!this.table.IsInNestedNode())
                        {
                            this.FlushRows();
                        }
                        // With tracking on, the _repeatpath column holding the path is added only
                        // when the table's current path differs from this one.
                        if (this.trackRepeatPath && !this.table.GetCurrentPath().Equals(path))
                        {
                            this.table.EnterNode(path);
                            this.table.AddColumnWithPrefix(path + "[_repeatpath]", "_repeatpath", path);
                        }
                        else
                        {
                            this.table.EnterNode(path);
                        }
                        if (this.hasNameElements && this.nameElementMap.ContainsKey(path))
                        {
                            this.table.AddColumnWithPrefix(path, (string)this.nameElementMap.Get(path), token);
                        }
                    }
                    else if (this.hasWildcardPaths && this.wildcardPaths.Contains(path))
                    {
                        if (!this.table.IsInNestedNode())
                        {
                            this.FlushRows();
                        }
                        if (this.trackRepeatPath && !this.table.GetCurrentPath().Equals(path))
                        {
                            this.table.EnterNode(path);
                            this.table.AddColumnWithPrefix(path + "[_repeatpath]", "_repeatpath", path);
                        }
                        else
                        {
                            this.table.EnterNode(path);
                        }
                        if (this.hasNameElements && this.nameElementMap.ContainsKey(path))
                        {
                            // For wildcard nodes, the name-element column takes the reader's name
                            // two entries below the top of its name stack.
                            this.table.AddColumnWithPrefix(path + "[nameElement]", (string)this.nameElementMap.Get(path), this.reader.GetNameAt(this.reader.GetNameStackDepth() - 2));
                        }
                    }
                }
                if (this.errorParser != null)
                {
                    this.errorParser.OnStartElement(this.currentPath);
                }
                this.valueIsNull = true;
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
            }
        }

        public virtual void OnEndToken(string token)
        {
            if (this.LastError != null)
            {
                return;
            }
            // The error parser sees every end event, with the path and the buffered text, before
            // any state changes.
            if (this.errorParser != null)
            {
                this.errorParser.OnEndElement(this.currentPath, this.valueBuffer);
            }
            bool isValueEnd = false;
            int depth = this.reader.GetNameStackDepth() - 1;
            // Closing brackets and the end of a top-level value (depth 0) are handled in this
            // block, which always returns; only the depth-0 case pops a path segment.
            if (token.Equals("}") || token.Equals("]") || depth == 0)
            {
                // An array that closed with no value still emits one empty-named value, unless it
                // is the table's own current node and is not itself inside an array.
                if (this.pendingArrayValue)
                {
                    if (!this.currentPath.ToString().Equals(this.table.GetCurrentPath()) || JsonStreamHelper.IsInArray(this.reader, depth))
                    {
                        try
                        {
                            this.OnEmitValue("");
                        }
                        catch (System.Exception ex)
                        {
                            this.LastError = ex;
                        }
                    }
                    this.pendingArrayValue = false;
                }
                // Leaving the node the table is in: } always exits it, while ] exits it unless the
                // array sits inside a parent array.
                if (this.table.IsInNestedNode() && this.currentPath.ToString().Equals(this.table.GetCurrentPath()))
                {
                    if (token.Equals("}") || !JsonStreamHelper.IsInParentArray(this.reader, depth))
                    {
                        try
                        {
                            this.table.ExitNode();
                        }
                        catch (System.Exception ex)
                        {
                            this.LastError = ex;
                        }
                    }
                }
                // At depth 0, any open nested node is closed, completed rows are flushed and the
                // top segment is popped, so each top-level value finishes its own rows.
                if (depth == 0)
                {
                    try
                    {
                        if (this.table.IsInNestedNode())
                        {
                            this.table.ExitNode();
                        }
                        this.FlushRows();
                        this.PopPath();
                    }
                    catch (System.Exception ex)
                    {
                        this.LastError = ex;
                    }
                }
                return;
            }
            if (StringUtil.IsNullOrEmpty(token))
            {
                isValueEnd = true;
            }
            // For a named end whose reader value type is 0 or 1, only the name segment is popped
            // and nothing is emitted.
            if (!isValueEnd)
            {
                if (this.reader.GetValueType() == 1 || this.reader.GetValueType() == 0)
                {
                    this.PopPath();
                    return;
                }
            }
            // An unnamed value at the table's own path depth, not inside an array, starts a new
            // table node; when the reader index is above 0, the previous node is exited first.
            if (isValueEnd && this.currentPath.Length == this.table.GetCurrentPath().Length && !JsonStreamHelper.IsInArray(this.reader, depth))
            {
                if (this.reader.GetIndexAt(depth) > 0)
                {
                    this.table.ExitNode();
                }
                this.table.EnterNode(this.currentPath.ToString());
            }
            try
            {
                this.OnEmitValue(token);
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
            }
            // The buffer and the null flag are reset after each emit, so the next value starts
            // empty.
            this.valueBuffer.SetLength(0);
            this.valueIsNull = true;
            // Unnamed values inside an array pushed no segment, so nothing is popped for them;
            // every named value pops its own segment.
            if (!isValueEnd || !this.reader.GetNameAt(depth).Equals("["))
            {
                this.PopPath();
            }
        }


        public void HandleIndex(int index, string value)
        {
        }


        public void HandleComment(string comment)
        {
        }

        public void HandleWarning(string warning)
        {
        }

        public void j()
        {
        }

        public void c()
        {
        }

        protected internal virtual void OnEmitValue(string name)
        {
            this.EmitValue(name, false);
        }

        /// <summary>
        /// Three outcomes are tried in order. A column-map hit on currentPath stores the value
        /// under the mapped column. A name-element mapping for the table's wildcard node stores the
        /// name, and the mapped value if there is one. Otherwise, only inside a nested node with
        /// emitArrayPaths on and skipGeneric false, the value is stored under its full path.
        /// Anything else is dropped.
        /// </summary>
        protected internal virtual void EmitValue(string name, bool skipGeneric)
        {
            string path = this.currentPath.ToString();
            if (this.hasColumnMap && this.columnMap.ContainsKey(path))
            {
                this.table.AddColumnWithPrefix(path, (string)this.columnMap.Get(path), this.valueIsNull ? null : this.valueBuffer.ToString());
                return;
            }
            if (this.hasNameElements && this.table.GetCurrentPath().EndsWith("/*") && this.nameElementMap.ContainsKey(this.table.GetCurrentPath() + "/*"))
            {
                path = this.table.GetCurrentPath() + "/*";
                bool entered = false;
                if (this.hasWildcardPaths && this.wildcardPaths.Contains(path))
                {
                    this.table.EnterNode(path);
                    entered = true;
                }
                this.table.AddColumnWithPrefix(path + "[nameElement]", (string)this.nameElementMap.Get(path), name);
                // The mapped value is added only when a column map has been set.
                if (this.columnMap != null && this.columnMap.ContainsKey(path))
                {
                    this.table.AddColumnWithPrefix(path, (string)this.columnMap.Get(path), this.valueIsNull ? null : this.valueBuffer.ToString());
                }
                if (entered)
                {
                    this.table.ExitNode();
                    return;
                }
            }
            else if (this.emitArrayPaths && !skipGeneric && this.table.IsInNestedNode())
            {
                this.table.AddColumn(path, this.valueIsNull ? null : this.valueBuffer.ToString());
            }
        }

        /// <summary>
        /// PushPath and PopPath must stay paired; PopPath restores currentPath to exactly the
        /// length saved by the matching push.
        /// </summary>
        protected internal void PushPath(string segment)
        {
            this.pathDepth++;
            this.pathLengths[this.pathDepth] = this.currentPath.Length;
            this.currentPath.Append(segment);
        }

        protected internal void PopPath()
        {
            this.currentPath.SetLength(this.pathLengths[this.pathDepth]);
            this.pathDepth--;
        }

        /// <summary>
        /// Each completed root row is dequeued into the context's work item, together with the
        /// table's columns, before the consumer or PushResults sees it, so each row is delivered
        /// once.
        /// </summary>
        private void FlushRows()
        {
            while (this.table.HasRootRows())
            {
                DataRow2 row = this.context.GetWorkItem();
                row.SetItemCaseSensitive(true);
                row.SetArrayList(this.table.DequeueRootRow());
                row.SetHashtable(this.table.GetColumns());
                if (this.consumer == null)
                {
                    this.context.PushResults();
                }
                else
                {
                    this.consumer.OnRowRead(this.context);
                }
            }
        }

        /// <summary>
        /// Doubles the capacity, for example from 64 to 128, copying only the entries in use up to
        /// pathDepth.
        /// </summary>
        private void GrowPathLengths()
        {
            int[] grown = new int[this.pathLengths.Length * 2];
            for (int index = 0; index <= this.pathDepth; index++)
            {
                grown[index] = this.pathLengths[index];
            }
            this.pathLengths = grown;
        }

        /// <summary>
        /// Null-handling modes of the table, passed through by SetNullHandling.
        /// </summary>
        public static int NullAsEmpty = TableBuilder.NullAsEmpty;
        public static int NullAsText = TableBuilder.NullAsText;
        /// <summary>
        /// Input formats chosen by SetInputFormat.
        /// </summary>
        public static int FormatJson = 0;
        public static int FormatJsonLines = 1;
    }
}
