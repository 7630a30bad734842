/*
 * Turns XML text into result rows by acting as the event handler for a streaming parser that
 * builds no DOM. ConfigurePaths sorts the requested paths into item paths and wildcard parents and
 * builds a fresh parser; WriteText or WriteChunk then feeds it, and CompleteFlush closes any root
 * node and hands the finished rows on. Element events keep a slash-separated path in Path, a
 * per-level sibling counter in PathStack and the set of paths that have children in KnownPaths;
 * entering an item path opens a writer node, and only childless elements write their buffered text
 * as columns. Most callback work runs inside try blocks that store the exception in Error instead
 * of throwing, and ThrowIfError rethrows it at the next write or at the end. XmlStreamAggregate
 * adds collection of repeated or filtered element subtrees as XML fragments, joined into one
 * column per path.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Each element start extends Path and may open a writer node. Each element end either closes
    /// that node, skips an element that had children, or writes a leaf's text, so columns come from
    /// the leaves and attributes under the open item node.
    /// </summary>
    internal class XmlStream : XmlStreamBase, IXmlHandler
    {
        /// <summary>
        /// When set, a value that lacks the ordinal substring "xml" makes WriteText and WriteChunk
        /// throw before the parser sees any input; "text/xml; charset=utf-8" passes, while
        /// "application/json" and "application/XML" are rejected.
        /// </summary>
        protected internal string ContentType;
        /// <summary>
        /// Filter paths cleaned by CleanPath and mapped to column names; EmitValueAt and
        /// EmitAttributeValue check it first, and a hit writes the mapped column instead of the
        /// default one.
        /// </summary>
        protected internal PropertyMap Mappings;
        /// <summary>
        /// Copied from isEmpty at each element start, so a self-closing element that is mapped
        /// writes null rather than the buffer text; reset after each emission.
        /// </summary>
        protected internal bool OmitValue;
        /// <summary>
        /// Recomputed by ConfigurePaths from Mappings and by ApplyFilter from the incoming filter;
        /// it guards the Mappings lookups in EmitValueAt and EmitAttributeValue.
        /// </summary>
        protected internal bool HasMappings;
        protected internal bool HasWildcards;
        /// <summary>
        /// Set by ApplyFilter once a filter key's last segment contains "[@".
        /// </summary>
        protected internal bool HasAttributeFilter;
        /// <summary>
        /// Set only when a requested path cleans to "/"; the document element then opens a writer
        /// node named "/", which CompleteFlush closes.
        /// </summary>
        protected internal bool HasRootItem;
        protected internal RequestContext3 Context;
        protected internal XmlNavigator2 Parser;
        protected internal ItemConsumer ItemHandler;
        /// <summary>
        /// Holds Path as it was before the current element was pushed, that is, the parent's path.
        /// </summary>
        protected internal string CurrentPath;
        /// <summary>
        /// Real local name of the latest child of a wildcard parent, used to turn "*" back into
        /// that name when the next level is entered.
        /// </summary>
        protected internal string WildcardSuffix;
        /// <summary>
        /// When false, unmapped leaves and attributes are not written; mapped ones still are.
        /// </summary>
        protected internal bool EmitValues = true;
        /// <summary>
        /// Cleaned paths whose elements open a writer node; ConfigurePaths appends to it without
        /// clearing it first.
        /// </summary>
        protected internal ObjectList2 ItemPaths = new ObjectList2();
        protected internal ObjectList2 WildcardPaths = new ObjectList2();
        /// <summary>
        /// When true, each element's attributes become columns named path@name at element start.
        /// </summary>
        protected internal bool ExpandAttributes = true;
        /// <summary>
        /// Copied into the parser's PreserveWhitespace setting each time ConfigurePaths runs.
        /// </summary>
        private bool preserveWhitespace = true;
        /// <summary>
        /// Counts same-named siblings per depth; it is pushed and popped in step with Path.
        /// </summary>
        protected internal XmlStreamBase.PathCounter PathStack = new XmlStreamBase.PathCounter();
        protected internal TableBuilder Writer = new TableBuilder();
        protected internal TextBuilder Buffer = new TextBuilder();
        /// <summary>
        /// The current element path, for example "/r/a/b" inside &lt;r&gt;&lt;a&gt;&lt;b&gt;;
        /// PushPath builds it and PopPath cuts it back.
        /// </summary>
        protected internal TextBuilder Path = new TextBuilder(1024);
        /// <summary>
        /// pathLengths[d] is the length of Path before the segment at depth d was appended, so
        /// PopPath can truncate without searching for the last slash.
        /// </summary>
        private int[] pathLengths = new int[64];
        /// <summary>
        /// Index of the deepest pushed segment; -1 means Path is empty.
        /// </summary>
        private int pathDepth = -1;
        /// <summary>
        /// Every path seen as the parent of some element; OnElementEnd uses it to skip elements
        /// that had children. ConfigurePaths does not clear it.
        /// </summary>
        protected internal PropertyMap KnownPaths = new PropertyMap();

        /// <summary>
        /// Requires a context because FlushItems takes a work item from it for every row; the
        /// writer is switched to attribute output mode before any parsing.
        /// </summary>
        public XmlStream(RequestContext3 context)
        {
            if (context == null)
            {
                throw new MirorelException("XmlStream", "The context must be specified for XmlStream to create items.");
            }
            Context = context;
            Writer.SetOutputMode(TableBuilder.AttributeOutputMode);
        }

        /// <summary>
        /// Parses a whole document with "/" as the only item path, so the document element is
        /// treated as the item.
        /// </summary>
        public void StartPath(string text)
        {
            this.StartPathRoot(text, "/");
        }

        /// <summary>
        /// An empty rootPath yields an empty list, and ConfigurePaths then adds "/" to ItemPaths
        /// without setting HasRootItem.
        /// </summary>
        public void StartPathRoot(string text, string rootPath)
        {
            ItemList<string> paths = new ItemList<string>();
            if (rootPath.Length > 0)
            {
                paths.Add(rootPath);
            }
            this.BeginWithPaths(text, paths);
        }

        /// <summary>
        /// One-shot parse: configure, parse the whole text, then CompleteFlush. The order matters
        /// because ConfigurePaths creates the parser that WriteText uses.
        /// </summary>
        public void BeginWithPaths(string text, ItemList<string> paths)
        {
            this.ConfigurePaths(paths);
            this.WriteText(text);
            this.CompleteFlush();
        }

        /// <summary>
        /// Configures for incremental input without parsing, so WriteChunk can feed data
        /// afterwards; an empty path configures the same way as an empty list.
        /// </summary>
        public void AddPath(string path)
        {
            ItemList<string> paths = new ItemList<string>();
            if (path.Length > 0)
            {
                paths.Add(path);
            }
            this.ConfigurePaths(paths);
        }

        public virtual void ConfigurePaths(ItemList<string> paths)
        {
            Parser = new XmlNavigator2((IXmlHandler)this);
            Parser.SetBuildDom(false);
            Parser.SetValidate(false);
            Parser.SetConfig("CacheContent=False");
            Parser.SetConfig("Charset=" + Encoding);
            Parser.SetConfig("StringProcessingOptions=1");
            Parser.SetConfig("DisableEvalEntityEvent=True");
            Parser.SetConfig("PreserveWhitespace=" + preserveWhitespace.ToString());
            if (paths.Size() == 0)
            {
                this.ItemPaths.Add("/");
            }
            else
            {
                using (ItemEnumerator2<string> enumerator = paths.Iterate())
                {
                    while (enumerator.MoveNext())
                    {
                        string path = XmlStreamBase.CleanPath(enumerator.s, true);
                        if (path.EndsWith("/*"))
                        {
                            WildcardPaths.Add(StringHelper.Substring(path, 0, path.Length - 2));
                        }
                        else
                        {
                            this.ItemPaths.Add(path);
                            if (path.Length == 1)
                            {
                                HasRootItem = true;
                            }
                        }
                    }
                }
            }
            // Clears writer state and the path stack left by any earlier document; pathLengths is
            // reallocated at its starting size of 64.
            Writer.Reset();
            Path.SetLength(0);
            this.pathLengths = new int[64];
            pathDepth = -1;
            // HasMappings is derived from Mappings, so filters set before this call stay active.
            this.HasMappings = Mappings != null && Mappings.Size() > 0;
            HasWildcards = WildcardPaths != null && WildcardPaths.GetCount() > 0;
        }

        /// <summary>
        /// Only flushes and resets the parser; CompleteFlush is not called here.
        /// </summary>
        public void Finish()
        {
            Parser.FlushAndReset();
        }

        /// <summary>
        /// Feeds a slice of a larger input. Callback errors stored while earlier chunks were parsed
        /// are rethrown first, so a failing document stops at the next chunk.
        /// </summary>
        public void WriteChunk(char[] chars, int offset, int count)
        {
            ThrowIfError();
            if (ContentType != null && !ContentType.Contains("xml"))
            {
                throw ResponseErrorMessages.CreateException("500", "Invalid XML markup. Expected xml, but instead found [{0}].", new object[] { ContentType });
            }
            // Parser exceptions whose message contains "Invalid XML" become a 500 response error
            // with the expected-XML note added; any other parser exception is wrapped in a
            // MirorelException with code "500" and its message.
            try
            {
                Parser.Feed(chars, offset, count);
            }
            catch (Exception ex)
            {
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid XML"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected xml, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Same checks and error conversion as WriteChunk, but parses a complete string in one
        /// call.
        /// </summary>
        public void WriteText(string text)
        {
            ThrowIfError();
            if (ContentType != null && !ContentType.Contains("xml"))
            {
                throw ResponseErrorMessages.CreateException("500", "Invalid XML markup. Expected xml, but instead found [{0}].", new object[] { ContentType });
            }
            try
            {
                Parser.Parse(text);
            }
            catch (Exception ex)
            {
                if (StringUtil.GetExceptionMessage(ex).Contains("Invalid XML"))
                {
                    throw ResponseErrorMessages.CreateException("500", "{0} Expected xml, but could not parse the response.", new object[] { StringUtil.GetExceptionMessage(ex) });
                }
                throw new MirorelException("500", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// With a root item, the "/" node opened at the first element start is still open here,
        /// because OnElementEnd only exits a node whose path equals the closing element's path.
        /// Exiting it lets FlushItems dequeue the remaining rows. ThrowIfError runs last, so rows
        /// parsed before a failure are still handed on.
        /// </summary>
        public virtual void CompleteFlush()
        {
            if (HasRootItem && Writer.IsInNestedNode())
            {
                Writer.ExitNode();
                FlushItems();
            }
            Writer.Reset();
            ThrowIfError();
        }

        /// <summary>
        /// Always throws, as does AggregateResults; subclasses override them.
        /// </summary>
        public virtual KeyValueMap<string, string> FlattenResults()
        {
            throw new MirorelException("XmlStream", "Use XmlStreamFlatten for flattening functionality.");
        }

        public virtual KeyValueMap<string, string> AggregateResults()
        {
            throw new MirorelException("XmlStream", "Use XmlStreamFlatten for flattening functionality.");
        }

        public void SetItemHandler(ItemConsumer handler)
        {
            ItemHandler = handler;
        }

        /// <summary>
        /// Cleans filter keys with removeZeroIndex true, so "/r/a[0]" and "/r/a" become the same
        /// key.
        /// </summary>
        public virtual void SetFilterPaths(PropertyMap filter)
        {
            this.ApplyFilter(filter, true);
        }

        protected internal void ApplyFilter(PropertyMap filter, bool removeZeroIndex)
        {
            Mappings = BuildMap(filter, LowerValues, removeZeroIndex);
            this.HasMappings = filter != null && filter.Size() > 0;
            if (this.HasMappings)
            {
                IReadable keys = Mappings.GetKeys();
                while (keys.HasValue())
                {
                    string key = (string)keys.GetValueObject();
                    if (StringHelper.Substring(key, key.LastIndexOf('/')).Contains("[@"))
                    {
                        HasAttributeFilter = true;
                        return;
                    }
                }
            }
        }

        public void SetEmitValues(bool value)
        {
            EmitValues = value;
        }

        /// <summary>
        /// Takes effect at once on an existing parser and is reapplied when ConfigurePaths builds a
        /// new one.
        /// </summary>
        public void SetPreserveWhitespace(bool value)
        {
            preserveWhitespace = value;
            if (Parser != null)
            {
                Parser.SetConfig("PreserveWhitespace=" + value.ToString());
            }
        }

        /// <summary>
        /// Forwards the flag to the writer's SetLowerCaseNames; nothing else in this class reads
        /// it.
        /// </summary>
        public void SetSkipEmpty(bool value)
        {
            Writer.SetLowerCaseNames(value);
        }

        /// <summary>
        /// Forwards the value unchanged to the writer's SetNullHandling.
        /// </summary>
        public void SetDepthLimit(int value)
        {
            Writer.SetNullHandling(value);
        }

        /// <summary>
        /// Sets the writer's path separator; nothing is appended to any buffer here.
        /// </summary>
        public void AppendChar(char value)
        {
            Writer.SetPathSeparator(value);
        }

        /// <summary>
        /// Sets the writer's value separator; nothing is appended to any buffer here.
        /// </summary>
        public void AppendString(string value)
        {
            Writer.SetValueSeparator(value);
        }

        public void SetExpandAttributes(bool value)
        {
            ExpandAttributes = value;
        }

        /// <summary>
        /// Throws here; XmlStreamAggregate overrides this and SetAggregateFilter.
        /// </summary>
        public virtual void SetAggregateMode(bool value)
        {
            throw new MirorelException("XmlStream", "Use XmlStreamAggregate for aggregate functionality.");
        }

        public virtual void SetAggregateFilter(PropertyMap filter)
        {
            throw new MirorelException("XmlStream", "Use XmlStreamAggregate for aggregate functionality.");
        }

        public void SetContentType(string contentType)
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Text events append to Buffer, which is cleared only after a leaf or the document element
        /// ends.
        /// </summary>
        public virtual void OnText(string text)
        {
            if (this.Error != null)
            {
                return;
            }
            try
            {
                Buffer.Append(text);
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
        }

        /// <summary>
        /// Order inside matters: the depth check grows pathLengths before PushPath writes past its
        /// end, CurrentPath is read before this element is pushed, the root "/" node is entered
        /// while Path is still empty, and FlushItems runs before a new item node opens so rows from
        /// an earlier item are handed on first.
        /// </summary>
        public virtual void OnElementStart(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (this.Error != null)
            {
                return;
            }
            OmitValue = isEmpty;
            try
            {
                // PushPath will write index pathDepth+1, so the array grows when its last slot is
                // in use; with 64 slots and pathDepth 63 it becomes 128 long before index 64 is
                // written.
                if (pathDepth == this.pathLengths.Length - 1)
                {
                    this.GrowPathLengths();
                }
                // Drops a namespace prefix, so "soap:Body" becomes "Body"; a name that starts with
                // ':' is left as is.
                int colon = name.IndexOf(':');
                if (colon > 0)
                {
                    name = StringHelper.Substring(name, colon + 1);
                }
                // PathStack receives the local name before any wildcard renaming, so its sibling
                // counts use real names.
                PathStack.Push(name);
                // Path still holds the parent here, so this records the parent as having children;
                // OnElementEnd relies on that to skip non-leaf elements.
                CurrentPath = Path.ToString();
                if (!KnownPaths.Contains(CurrentPath))
                {
                    KnownPaths.Put(CurrentPath, "");
                }
                string path = null;
                // Runs only for the document element, and only while no "/" node is open.
                if (HasRootItem && !Writer.IsInNestedNode() && Path.Length == 0)
                {
                    Writer.EnterNode("/");
                }
                if (HasWildcards)
                {
                    path = Path.ToString();
                }
                if (HasWildcards && WildcardPaths.Contains(path))
                {
                    WildcardSuffix = name;
                    Writer.EnterNode(path + "/*");
                    name = "*";
                }
                else if (HasWildcards && Writer.GetCurrentPath().Equals(path) && path.EndsWith("/*"))
                {
                    path = StringHelper.Substring(path, 0, path.Length - 1) + WildcardSuffix;
                    KnownPaths.Put(path, "");
                }
                this.PushPath("/" + name);
                path = Path.ToString();
                // Entering a requested item path: rows completed so far are handed on before the
                // new node opens.
                if (this.ItemPaths.Contains(path))
                {
                    this.FlushItems();
                    Writer.EnterNode(path);
                }
                if (ExpandAttributes)
                {
                    this.EmitAttributes();
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
        }

        /// <summary>
        /// Uses the path before popping to choose among three outcomes: the document element
        /// (pathDepth 0) writes or flushes, an element recorded in KnownPaths only pops, and any
        /// other element is a leaf that writes its buffered text. An item node is exited first when
        /// the closing path equals the writer's current path.
        /// </summary>
        public virtual void OnElementEnd(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (this.Error != null)
            {
                return;
            }
            if (name.IndexOf(':') > 0)
            {
                name = StringHelper.Substring(name, name.IndexOf(':') + 1);
            }
            string path = Path.ToString();
            // Equality means the closing element is the one whose start opened the current writer
            // node.
            if (Writer.IsInNestedNode() && path.Equals(Writer.GetCurrentPath()))
            {
                try
                {
                    Writer.ExitNode();
                }
                catch (Exception ex)
                {
                    this.Error = ex;
                }
            }
            if (HasWildcards && !WildcardPaths.Contains(path) && path.EndsWith("/*"))
            {
                path = StringHelper.Substring(path, 0, path.Length - 1) + name;
            }
            // A root-item document writes the element's own text into the "/" node; otherwise
            // completed rows are flushed. On success the method returns here; if this step throws,
            // the error is stored and control continues into the leaf handling below.
            if (pathDepth == 0)
            {
                bool failed = false;
                try
                {
                    if (HasRootItem && Writer.IsInNestedNode())
                    {
                        EmitItem(name);
                    }
                    else
                    {
                        FlushItems();
                    }
                    OmitValue = false;
                    Buffer.SetLength(0);
                    PathStack.Pop();
                    this.PopPath();
                }
                catch (Exception ex)
                {
                    this.Error = ex;
                    failed = true;
                }
                if (!failed)
                {
                    return;
                }
            }
            else if (KnownPaths.ContainsKey(path))
            {
                // The element had children, so its text is not written; only the path is unwound,
                // and Buffer is kept.
                PathStack.Pop();
                this.PopPath();
                return;
            }
            try
            {
                // A leaf: EmitItem picks either a mapped column or the default column.
                EmitItem(name);
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
            // State is reset even when EmitItem failed, so Path stays in step with the parser's
            // nesting.
            OmitValue = false;
            Buffer.SetLength(0);
            PathStack.Pop();
            this.PopPath();
        }

        /// <summary>
        /// Attribute values are appended to the same Buffer as text; attribute columns come from
        /// EmitAttributes instead.
        /// </summary>
        public void OnAttribute(string name, string value)
        {
            if (this.Error != null)
            {
                return;
            }
            Buffer.Append(value);
        }

        /// <summary>
        /// The remaining parser events are accepted and ignored.
        /// </summary>
        public void OnProcessingInstruction(string text)
        {
        }

        public void OnWarning(int code, string message)
        {
        }

        public void OnEntity(string name, string[] values)
        {
        }

        public void OnEvdefenSection(string text)
        {
        }

        public void OnWhitespace(string text)
        {
        }

        public void OnSignificantWhitespace(string text)
        {
        }

        public void OnDefaultAttribute(string name, string value)
        {
        }

        public void OnComment(string text)
        {
        }

        public void OnEnd(string text)
        {
        }

        /// <summary>
        /// Called at element start after the segment is pushed, so attribute "id" on &lt;b&gt;
        /// under "/r/a" yields "/r/a/b@id". Attributes are read through the parser's
        /// current-element accessors, so this must run during OnElementStart.
        /// </summary>
        protected internal virtual void EmitAttributes()
        {
            for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
            {
                string path = Path.ToString() + "@" + Parser.GetAttributeLocalName(index);
                this.EmitAttribute(path, Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
            }
        }

        /// <summary>
        /// Overridable hook; the default writes a mapped or default column with nothing skipped.
        /// </summary>
        protected internal virtual void EmitItem(string name)
        {
            this.EmitValueAt(name, false);
        }

        protected internal virtual void EmitValueAt(string name, bool skipDefault)
        {
            string path = Path.ToString();
            if (this.HasMappings && Mappings.ContainsKey(path))
            {
                Writer.AddColumnWithPrefix(path, (string)Mappings.Get(path), OmitValue ? null : Buffer.ToString());
                return;
            }
            if (EmitValues && !skipDefault && Writer.IsInNestedNode())
            {
                if (HasWildcards && !WildcardPaths.Contains(path) && path.EndsWith("/*"))
                {
                    path = StringHelper.Substring(path, 0, path.Length - 1) + name;
                }
                Writer.AddColumn(path, Buffer.ToString());
            }
        }

        protected internal virtual void EmitAttribute(string path, string name, string value)
        {
            this.EmitAttributeValue(path, name, value, false);
        }

        protected internal virtual void EmitAttributeValue(string path, string name, string value, bool skipDefault)
        {
            string alias = null;
            if (this.HasMappings && Mappings.ContainsKey(path))
            {
                Writer.AddColumnWithPrefix(path, (string)Mappings.Get(path), value);
                return;
            }
            if (EmitValues && !skipDefault && Writer.IsInNestedNode())
            {
                if (HasWildcards && path.Contains("/*"))
                {
                    if (path.StartsWith(Writer.GetCurrentPath() + "@"))
                    {
                        alias = name;
                    }
                    path = StringUtil.Replace(path, "*", "");
                }
                Writer.AddColumnWithPrefix(path, alias, value);
            }
        }

        /// <summary>
        /// Saves the length before appending so PopPath can restore it; the caller must make sure
        /// pathLengths has room, as OnElementStart does through GrowPathLengths.
        /// </summary>
        protected internal void PushPath(string segment)
        {
            pathDepth++;
            this.pathLengths[pathDepth] = Path.Length;
            Path.Append(segment);
        }

        /// <summary>
        /// A pop with nothing pushed is ignored, so extra end events cannot drive pathDepth below
        /// -1.
        /// </summary>
        protected internal void PopPath()
        {
            if (pathDepth < 0)
            {
                return;
            }
            Path.SetLength(this.pathLengths[pathDepth]);
            pathDepth--;
        }

        /// <summary>
        /// Drains every row the writer has completed. Each row gets a case-sensitive work item from
        /// Context, filled with the dequeued row values and the writer's column set. It then goes
        /// to the registered ItemHandler or, if none is set, to Context.PushResults.
        /// </summary>
        protected internal virtual void FlushItems()
        {
            while (Writer.HasRootRows())
            {
                DataRow2 row = Context.GetWorkItem();
                row.SetItemCaseSensitive(true);
                row.SetArrayList(Writer.DequeueRootRow());
                row.SetHashtable(Writer.GetColumns());
                if (ItemHandler == null)
                {
                    Context.PushResults();
                }
                else
                {
                    ItemHandler.OnRowRead(Context);
                }
            }
        }

        /// <summary>
        /// Doubles the capacity and copies only the live entries 0..pathDepth; higher entries are
        /// written by PushPath before they are read.
        /// </summary>
        private void GrowPathLengths()
        {
            int[] lengths = new int[this.pathLengths.Length * 2];
            for (int index = 0; index <= pathDepth; index++)
            {
                lengths[index] = this.pathLengths[index];
            }
            this.pathLengths = lengths;
        }

        public static int DefaultCapacity = TableBuilder.NullAsEmpty;
        public static int ReadChunkSize = TableBuilder.NullAsText;
    }

    /// <summary>
    /// Adds two collection schemes to the flattening stream. With an aggregate filter, nodeStack
    /// builds XML for each filtered subtree and finished fragments gather in collected. In
    /// aggregate mode, TrackElement and FlushCursor detect mapped paths that repeat and gather
    /// their fragments the same way. The fragments for each path are joined into one column,
    /// written before the item node closes or before rows are flushed.
    /// </summary>
    internal class XmlStreamAggregate : FlattenXmlStream
    {
        /// <summary>
        /// Enables TrackElement and FlushCursor and keeps pendingPaths across ConfigurePaths calls.
        /// </summary>
        private bool aggregateMode;
        private bool hasAggregateFilter;
        private PropertyMap aggregateFilter;
        protected internal bool hasArrayIndex;
        protected internal bool hasZeroIndex;
        protected internal bool hasArrayClose;
        /// <summary>
        /// Mapped paths not yet emitted; entries are removed as leaves are written, and the map is
        /// dropped when it empties or when a repeated or subtree match is found.
        /// </summary>
        private PropertyMap pendingPaths;
        /// <summary>
        /// True while pendingPaths still has entries; it gates the repeated-path logic.
        /// </summary>
        private bool hasPending;
        /// <summary>
        /// Fragment being built for the latest mapped element in aggregate mode.
        /// </summary>
        private XmlNodeCursor currentCursor;
        /// <summary>
        /// Passed to every new cursor and to nodeStack.
        /// </summary>
        private bool encodeOutput = true;
        private XmlNodeStack nodeStack = new XmlNodeStack();
        /// <summary>
        /// Fragments gathered per path in arrival order; FlushCollected empties it.
        /// </summary>
        private KeyValueMap<string, ItemList2<string>> collected = new KeyValueMap<string, ItemList2<string>>();
        /// <summary>
        /// Mapped paths seen a second time, each with the writer path that was current at that
        /// moment.
        /// </summary>
        private KeyValueMap<string, string> repeatedPaths = new KeyValueMap<string, string>();
        /// <summary>
        /// Parallel lists holding the attributes of the most recently tracked element, kept so they
        /// can be replayed on a fragment created one element later.
        /// </summary>
        private ItemList2<string> attributeNames = new ItemList2<string>();
        private ItemList2<string> attributeValues = new ItemList2<string>();

        public XmlStreamAggregate(RequestContext3 context) : base(context)
        {
        }

        /// <summary>
        /// Outside aggregate mode, pending paths are dropped here and come back only through
        /// another SetFilterPaths call.
        /// </summary>
        public override void ConfigurePaths(ItemList<string> paths)
        {
            base.ConfigurePaths(paths);
            if (!aggregateMode)
            {
                hasPending = false;
                if (pendingPaths != null)
                {
                    pendingPaths.Clear();
                }
                pendingPaths = null;
            }
        }

        /// <summary>
        /// Collected fragments are written as columns before the base class closes the root node
        /// and flushes, so they land in the last row.
        /// </summary>
        public override void CompleteFlush()
        {
            if (hasAggregateFilter)
            {
                FlushCollected();
            }
            base.CompleteFlush();
        }

        /// <summary>
        /// Sets the encoding flag given to nodeStack and to every later cursor.
        /// </summary>
        public void SetIncludeEmpty(bool value)
        {
            encodeOutput = value;
            nodeStack.SetEncodeOutput(value);
        }

        public override void SetAggregateMode(bool value)
        {
            aggregateMode = value;
        }

        /// <summary>
        /// Every mapping key starts out pending; RemovePendingPath clears keys as matching leaves
        /// are emitted.
        /// </summary>
        public override void SetFilterPaths(PropertyMap filter)
        {
            base.SetFilterPaths(filter);
            if (HasMappings)
            {
                pendingPaths = new PropertyMap(Mappings.Size());
                IReadable keys = Mappings.GetKeys();
                while (keys.HasValue())
                {
                    pendingPaths.Put((string)keys.GetValueObject(), "");
                }
                hasPending = true;
            }
            else
            {
                hasPending = false;
            }
        }

        public override void SetAggregateFilter(PropertyMap filter)
        {
            aggregateFilter = BuildMap(filter, LowerValues, false);
            hasAggregateFilter = aggregateFilter != null && aggregateFilter.Size() > 0;
            if (hasAggregateFilter)
            {
                IReadable keys = aggregateFilter.GetKeys();
                while (keys.HasValue())
                {
                    string path = (string)keys.GetValueObject();
                    string attribute = "";
                    int at = path.IndexOf('@');
                    if (at > 0)
                    {
                        attribute = StringHelper.Substring(path, at);
                        path = StringHelper.Substring(path, 0, at);
                    }
                    if (!hasArrayClose && path.EndsWith("]"))
                    {
                        hasArrayClose = true;
                    }
                    if (path.IndexOf('[') > 0)
                    {
                        hasArrayIndex = true;
                        if (path.IndexOf("[0]") < path.Length - 3)
                        {
                            hasZeroIndex = true;
                            string plainPath = StringUtil.Replace(path, "[0]", "");
                            if (path.EndsWith("[0]"))
                            {
                                path = StringHelper.Substring(path, 0, path.Length - 3);
                            }
                            FirstIndexAliases.Put(plainPath + attribute, path + attribute);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs FlushCursor before the base handler, so a repeated group that ends at this element
        /// is written before any new item node opens. previousPath captures Path2 as it is before
        /// the base handler runs.
        /// </summary>
        public override void OnElementStart(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (Error != null)
            {
                return;
            }
            string previousPath = Path2.ToString();
            try
            {
                if (aggregateMode)
                {
                    FlushCursor(namespaceUri, name, qualifiedName, isEmpty);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                return;
            }
            base.OnElementStart(namespaceUri, name, qualifiedName, isEmpty);
            // Collection happens only inside an open item node.
            if (!Writer.IsInNestedNode())
            {
                return;
            }
            try
            {
                // A filtered path starts a fragment unless one with that name is already open, so
                // a nested repeat of the same path does not start a second one.
                if (hasAggregateFilter)
                {
                    string path = Path.ToString();
                    if (aggregateFilter.ContainsKey(path))
                    {
                        if (nodeStack.IsEmpty() || !nodeStack.ContainsName(path))
                        {
                            nodeStack.Push(path);
                        }
                    }
                    if (hasArrayIndex)
                    {
                        string keyPath = Path2.ToString();
                        if (hasZeroIndex && FirstIndexAliases.ContainsKey(keyPath))
                        {
                            keyPath = FirstIndexAliases.Get(keyPath);
                        }
                        if (aggregateFilter.ContainsKey(keyPath))
                        {
                            if (nodeStack.IsEmpty() || !nodeStack.ContainsName(keyPath))
                            {
                                nodeStack.Push(keyPath);
                            }
                        }
                        if (hasArrayClose)
                        {
                            // Depth()-2 is the parent of the element just pushed, so the parent's
                            // sibling index is appended; a parent that is the third same-named
                            // sibling gives "[2]".
                            string indexedPath = keyPath + "[" + PathStack.CountAt(PathStack.Depth() - 2) + "]";
                            if (aggregateFilter.ContainsKey(indexedPath))
                            {
                                if (nodeStack.IsEmpty() || !nodeStack.ContainsName(indexedPath))
                                {
                                    nodeStack.Push(indexedPath);
                                }
                            }
                        }
                    }
                    // Every open fragment, including one just started, records this element and
                    // its attributes.
                    if (!nodeStack.IsEmpty())
                    {
                        nodeStack.AddChildToAll(name);
                        if (ExpandAttributes)
                        {
                            for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
                            {
                                nodeStack.SetAttributeAll(Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
                            }
                        }
                    }
                }
                if (aggregateMode)
                {
                    TrackElement(previousPath, namespaceUri, name, qualifiedName, isEmpty);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// Text goes into every open fragment before they move up. While the top fragment reports
        /// CurrentIsEmpty, its XML is appended to collected under its name and it is popped, so
        /// several may finish at once. The cursor does the same but adds only to a path that
        /// already has fragments or is known to repeat. Collected values are written when the item
        /// element itself closes, before the base handler exits the node.
        /// </summary>
        public override void OnElementEnd(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (Error != null)
            {
                return;
            }
            try
            {
                if (!nodeStack.IsEmpty())
                {
                    nodeStack.SetTextAll(Buffer.ToString());
                    nodeStack.MoveUpAll();
                    while (nodeStack.CurrentIsEmpty())
                    {
                        if (collected.ContainsKey(nodeStack.CurrentName()))
                        {
                            collected.Get(nodeStack.CurrentName()).Add(nodeStack.CurrentXml());
                        }
                        else
                        {
                            ItemList2<string> values = new ItemList2<string>();
                            values.Add(nodeStack.CurrentXml());
                            collected.Put(nodeStack.CurrentName(), values);
                        }
                        nodeStack.Pop();
                    }
                }
                if (currentCursor != null)
                {
                    currentCursor.SetText(Buffer.ToString());
                    currentCursor.MoveUp();
                    if (collected.ContainsKey(currentCursor.GetName()))
                    {
                        collected.Get(currentCursor.GetName()).Add(currentCursor.ToString());
                    }
                    else if (repeatedPaths.ContainsKey(currentCursor.GetName()))
                    {
                        ItemList2<string> values = new ItemList2<string>();
                        values.Add(currentCursor.ToString());
                        collected.Put(currentCursor.GetName(), values);
                    }
                }
                // Path still includes the closing element here, so equality with the writer path
                // means the item element is closing.
                if (Writer.IsInNestedNode() && collected.GetCount() > 0 && Path.ToString().Equals(Writer.GetCurrentPath()))
                {
                    FlushCollected();
                }
                base.OnElementEnd(namespaceUri, name, qualifiedName, isEmpty);
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// Collected fragments are added to the open item first, so they are part of the rows that
        /// base.FlushItems hands on.
        /// </summary>
        protected internal override void FlushItems()
        {
            if (Writer.IsInNestedNode() && collected.GetCount() > 0)
            {
                FlushCollected();
            }
            base.FlushItems();
        }

        /// <summary>
        /// Marks the leaf's path as emitted. While paths remain pending, a path already known to
        /// repeat goes through EmitValueAt with skipDefault, so only a mapped column can be
        /// written; its value otherwise arrives as a joined fragment.
        /// </summary>
        protected internal override void EmitItem(string name)
        {
            this.RemovePendingPath();
            if (hasPending)
            {
                string keyPath = Path2.ToString();
                if (FirstIndexAliases.ContainsKey(keyPath))
                {
                    keyPath = FirstIndexAliases.Get(keyPath);
                }
                if (repeatedPaths.ContainsKey(keyPath))
                {
                    base.EmitValueAt(name, true);
                    return;
                }
            }
            base.EmitItem(name);
        }

        /// <summary>
        /// Each path's fragments are joined in order with no separator, so fragments F1 and F2 give
        /// the value F1F2, which is written under the name Mappings holds for that path; collected
        /// is emptied afterwards.
        /// </summary>
        private void FlushCollected()
        {
            IReadable keys = collected.GetKeys();
            while (keys.HasValue())
            {
                string path = (string)keys.GetValueObject();
                ItemList2<string> values = collected.Get(path);
                TextBuilder text = new TextBuilder();
                foreach (string value in values)
                {
                    text.Append(value);
                }
                Writer.AddColumnWithPrefix(path, (string)Mappings.Get(path), text.ToString());
            }
            collected.Clear();
        }

        /// <summary>
        /// Removes the current Path, the key path after any first-index alias when HasIndexedPaths
        /// is set, and, when indexed keys are used, the key path with the current element's sibling
        /// index, so "/r/a" with index 2 gives "/r/a[2]". Once nothing is pending, hasPending turns
        /// off and later EmitItem calls skip the repeat lookup.
        /// </summary>
        private void RemovePendingPath()
        {
            if (hasPending && pendingPaths != null)
            {
                string path = Path.ToString();
                if (pendingPaths.ContainsKey(path))
                {
                    pendingPaths.Remove(path);
                }
                string keyPath = Path2.ToString();
                if (HasFirstIndexAlias && FirstIndexAliases.ContainsKey(keyPath))
                {
                    keyPath = FirstIndexAliases.Get(keyPath);
                }
                if (HasIndexedKeys)
                {
                    string indexedPath = keyPath + "[" + PathStack.CurrentCount() + "]";
                    if (pendingPaths.ContainsKey(indexedPath))
                    {
                        pendingPaths.Remove(indexedPath);
                    }
                }
                if (HasIndexedPaths && pendingPaths.ContainsKey(keyPath))
                {
                    pendingPaths.Remove(keyPath);
                }
                if (pendingPaths.Size() == 0)
                {
                    pendingPaths = null;
                    hasPending = false;
                }
            }
        }

        /// <summary>
        /// Runs before a new element is handled. If the cursor's path already has collected
        /// fragments and the new element's path differs from it, that repeated group is over: its
        /// fragments become one mapped column, are removed from collected, and the cursor is
        /// released. The new path uses the open element's sibling index: Path2 "/r/a", index 1 and
        /// name "b" give "/r/a[1]/b", and index 0 adds no bracket.
        /// </summary>
        private void FlushCursor(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (hasPending && repeatedPaths.GetCount() > 0 && currentCursor != null && collected.ContainsKey(currentCursor.GetName()))
            {
                string path;
                if (Path2.Length > 0)
                {
                    path = Path2.ToString() + (PathStack.CurrentCount() > 0 ? "[" + PathStack.CurrentCount() + "]" : "") + "/" + name;
                }
                else
                {
                    path = Path.ToString() + "/" + name;
                }
                if (!currentCursor.GetName().Equals(path) && collected.ContainsKey(currentCursor.GetName()))
                {
                    ItemList2<string> values = collected.Get(currentCursor.GetName());
                    TextBuilder text = new TextBuilder();
                    foreach (string value in values)
                    {
                        text.Append(value);
                    }
                    Writer.AddColumnWithPrefix(currentCursor.GetName(), (string)Mappings.Get(currentCursor.GetName()), text.ToString());
                    collected.RemoveKey(currentCursor.GetName());
                    currentCursor.Release();
                    currentCursor = null;
                }
            }
        }

        /// <summary>
        /// For elements where CurrentName is longer than the writer path and is a known, mapped
        /// parent, this starts a node-stack fragment for CurrentName, previousPath or its indexed
        /// form, replaying the attributes saved on the previous call. Otherwise a mapped key path
        /// that is not itself a parent starts a cursor. When its sibling index is above zero, the
        /// path is first recorded as repeating, the column written for the earlier occurrence is
        /// cleared, and the earlier cursor's fragment seeds collected.
        /// </summary>
        private void TrackElement(string previousPath, string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
            if (hasPending)
            {
                bool matched = false;
                if (CurrentName.Length > Writer.GetCurrentPath().Length)
                {
                    if (KnownPaths.ContainsKey(CurrentName))
                    {
                        if (Mappings.ContainsKey(CurrentName))
                        {
                            if (nodeStack.IsEmpty() || !nodeStack.ContainsName(CurrentName))
                            {
                                nodeStack.Push(CurrentName);
                                nodeStack.AddChildAt(StringHelper.Substring(CurrentName, CurrentName.LastIndexOf('/') + 1), nodeStack.GetCount() - 1);
                                if (attributeNames.Size() > 0)
                                {
                                    for (int index = 0; index < attributeNames.Size(); index++)
                                    {
                                        nodeStack.SetAttributeAt(attributeNames.Get(index), attributeValues.Get(index), nodeStack.GetCount() - 1);
                                    }
                                }
                                pendingPaths = null;
                                matched = true;
                            }
                        }
                        if (HasIndexedPaths)
                        {
                            if (HasFirstIndexAlias && FirstIndexAliases.ContainsKey(previousPath))
                            {
                                previousPath = FirstIndexAliases.Get(previousPath);
                            }
                            if (Mappings.ContainsKey(previousPath))
                            {
                                if (nodeStack.IsEmpty() || !nodeStack.ContainsName(previousPath))
                                {
                                    nodeStack.Push(previousPath);
                                    nodeStack.AddChildAt(StringHelper.Substring(CurrentName, CurrentName.LastIndexOf('/') + 1), nodeStack.GetCount() - 1);
                                    if (attributeNames.Size() > 0)
                                    {
                                        for (int index = 0; index < attributeNames.Size(); index++)
                                        {
                                            nodeStack.SetAttributeAt(attributeNames.Get(index), attributeValues.Get(index), nodeStack.GetCount() - 1);
                                        }
                                    }
                                    pendingPaths = null;
                                    matched = true;
                                }
                            }
                            if (HasIndexedKeys)
                            {
                                string indexedPath = previousPath + "[" + PathStack.CountAt(PathStack.Depth() - 2) + "]";
                                if (Mappings.ContainsKey(indexedPath))
                                {
                                    if (nodeStack.IsEmpty() || !nodeStack.ContainsName(indexedPath))
                                    {
                                        nodeStack.Push(indexedPath);
                                        nodeStack.AddChildAt(StringHelper.Substring(CurrentName, CurrentName.LastIndexOf('/') + 1), nodeStack.GetCount() - 1);
                                        if (attributeNames.Size() > 0)
                                        {
                                            for (int index = 0; index < attributeNames.Size(); index++)
                                            {
                                                nodeStack.SetAttributeAt(attributeNames.Get(index), attributeValues.Get(index), nodeStack.GetCount() - 1);
                                            }
                                        }
                                        pendingPaths = null;
                                        matched = true;
                                    }
                                }
                            }
                        }
                    }
                    // The current element's attributes are saved here, after the checks above have
                    // used the previous element's attributes.
                    if (ExpandAttributes)
                    {
                        attributeNames.Clear();
                        attributeValues.Clear();
                        for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
                        {
                            attributeNames.Add(Parser.GetAttributeLocalName(index));
                            attributeValues.Add(Parser.GetAttributeValue(index));
                        }
                    }
                    if (matched && currentCursor != null)
                    {
                        currentCursor.Reset();
                        currentCursor = null;
                    }
                }
                if (!matched)
                {
                    string keyPath = Path2.ToString();
                    if (FirstIndexAliases.ContainsKey(keyPath))
                    {
                        keyPath = FirstIndexAliases.Get(keyPath);
                    }
                    if (Mappings.ContainsKey(keyPath) && !KnownPaths.ContainsKey(Path.ToString()))
                    {
                        // A second or later same-named sibling shows that the path repeats; this
                        // branch runs only the first time for each key path.
                        if (PathStack.CurrentCount() > 0 && !repeatedPaths.ContainsKey(keyPath))
                        {
                            repeatedPaths.Put(keyPath, Writer.GetCurrentPath());
                            Writer.ClearColumnValue(keyPath);
                            if (currentCursor != null)
                            {
                                ItemList2<string> values = new ItemList2<string>();
                                values.Add(currentCursor.ToString());
                                collected.Put(currentCursor.GetName(), values);
                                currentCursor.Reset();
                            }
                            pendingPaths = null;
                        }
                        // Each occurrence gets a fresh cursor that replaces any earlier one.
                        currentCursor = new XmlNodeCursor(keyPath, encodeOutput);
                        currentCursor.AddChild(name);
                        if (ExpandAttributes)
                        {
                            attributeNames.Clear();
                            attributeValues.Clear();
                            for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
                            {
                                currentCursor.AddAttribute(Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
                                attributeNames.Add(Parser.GetAttributeLocalName(index));
                                attributeValues.Add(Parser.GetAttributeValue(index));
                            }
                        }
                    }
                    else if (Mappings.ContainsKey(Path.ToString()) && ExpandAttributes)
                    {
                        attributeNames.Clear();
                        attributeValues.Clear();
                        for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
                        {
                            attributeNames.Add(Parser.GetAttributeLocalName(index));
                            attributeValues.Add(Parser.GetAttributeValue(index));
                        }
                    }
                }
                // Every open fragment records the element and its attributes.
                if (!nodeStack.IsEmpty())
                {
                    nodeStack.AddChildToAll(name);
                    if (ExpandAttributes)
                    {
                        for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
                        {
                            nodeStack.SetAttributeAll(Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared state and helpers for the XML streams: the stored callback error, the parser charset,
    /// lower-casing of filter values, path cleaning and filter map building.
    /// </summary>
    internal class XmlStreamBase
    {
        /// <summary>
        /// First exception caught in a callback. ThrowIfError rethrows it without clearing it, so
        /// every later write throws again.
        /// </summary>
        public Exception Error;

        /// <summary>
        /// Affects only parsers built by later ConfigurePaths calls, which pass it as the Charset
        /// setting.
        /// </summary>
        public void SetEncoding(string encoding)
        {
            Encoding = encoding;
        }

        /// <summary>
        /// Stored errors that are MirorelException are rethrown as they are. Any other exception is
        /// wrapped with its message.
        /// </summary>
        public void ThrowIfError()
        {
            if (Error != null)
            {
                if (Error is MirorelException)
                {
                    throw (MirorelException)Error;
                }
                throw new MirorelException("JSON parsing error.", StringUtil.GetExceptionMessage(Error));
            }
        }

        /// <summary>
        /// Cleans a path but keeps "[0]" indexes.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return CleanPath(path, false);
        }

        /// <summary>
        /// Turns backslashes into slashes, forces a leading slash, drops a trailing one except for
        /// "/", optionally removes every "[0]", and strips namespace prefixes and empty segments.
        /// With removeZeroIndex, a\b[0]/ns:c/ becomes "/a/b[0]/ns:c", then "/a/b/ns:c", then
        /// "/a/b/c". An empty input returns an empty string.
        /// </summary>
        public static string CleanPath(string path, bool removeZeroIndex)
        {
            if (path.Length <= 0)
            {
                return "";
            }
            path = path.Replace("\\", "/");
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            if (path.EndsWith("/"))
            {
                if (path.Length == 1)
                {
                    return path;
                }
                path = StringHelper.Substring(path, 0, path.Length - 1);
            }
            if (removeZeroIndex)
            {
                path = path.Replace("[0]", "");
            }
            string[] parts = StringUtil.Split(path, "/");
            path = "";
            for (int index = 0; index < parts.Length; index++)
            {
                if (!StringUtil.IsNullOrEmpty(parts[index]))
                {
                    int colon = parts[index].IndexOf(':');
                    string part = parts[index];
                    // Only the last segment may keep a predicate. Its whitespace and "&quot;" are
                    // removed, for example "x[@id = &quot;1&quot;]" becomes "x[@id=1]".
                    if (index == parts.Length - 1 && parts[index].IndexOf('[') > 0)
                    {
                        int bracket = parts[index].IndexOf('[');
                        path = path + "/" + StringHelper.Substring(part, colon + 1, bracket);
                        string condition = StringUtil.RegexReplace(StringHelper.Substring(part, bracket), "\\s+|&quot;", "");
                        path += condition;
                    }
                    else
                    {
                        path = path + "/" + StringHelper.Substring(part, colon + 1, part.Length);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Same as BuildMap with the current LowerValues and zero indexes removed.
        /// </summary>
        public PropertyMap CopyMap(PropertyMap source)
        {
            return BuildMap(source, LowerValues, true);
        }

        /// <summary>
        /// Sizes the map at the first listed prime above twice the entry count: 5 entries give 10
        /// and then 11, and 20 give 43; at 201 or more no listed prime is larger, so twice the
        /// count is used. A null source gives an empty map. Keys are cleaned; with lowerValues each
        /// value is lower-cased, which throws for a null value.
        /// </summary>
        public PropertyMap BuildMap(PropertyMap source, bool lowerValues, bool removeZeroIndex)
        {
            if (source == null)
            {
                return new PropertyMap(1);
            }
            int capacity = source.Size() * 2;
            for (int index = 0; index < HashPrimes.Length; index++)
            {
                if (HashPrimes[index] > capacity)
                {
                    capacity = HashPrimes[index];
                    break;
                }
            }
            PropertyMap map = new PropertyMap(capacity);
            IReadable keys = source.GetKeys();
            while (keys.HasValue())
            {
                string key = (string)keys.GetValueObject();
                string value = (string)source.Get(key);
                string cleanKey = CleanPath(key, removeZeroIndex);
                map.Put(cleanKey, lowerValues ? value.ToLower() : value);
            }
            return map;
        }

        protected internal string Encoding = "utf-8";
        /// <summary>
        /// Controls lower-casing of mapped column names in BuildMap.
        /// </summary>
        protected internal bool LowerValues = true;

        public XmlStreamBase()
        {
        }

        /// <summary>
        /// Candidate capacities for BuildMap, in ascending order.
        /// </summary>
        internal static int[] HashPrimes = { 11, 23, 31, 43, 61, 83, 101, 127, 149, 163, 181, 211, 233, 251, 271, 293, 313, 347, 373, 401 };

        /// <summary>
        /// Tracks, for each open element depth, the element name and its zero-based index among
        /// earlier same-named siblings. For &lt;r&gt;&lt;a/&gt;&lt;a/&gt;&lt;b/&gt;&lt;/r&gt;, r
        /// gets 0, the first a 0, the second a 1, and b 0.
        /// </summary>
        public sealed class PathCounter
        {
            private int count;

            /// <summary>
            /// Resets only the depth; the per-level sibling lists already allocated stay as they
            /// are.
            /// </summary>
            public void Reset()
            {
                count = 0;
            }

            /// <summary>
            /// Grows all four arrays together when they are full. The list at level count holds the
            /// names already seen under the current parent, so a repeated name gets its previous
            /// count plus one and a new name starts at 0.
            /// </summary>
            public void Push(string name)
            {
                int occurrence, position;
                if (count == this.capacity)
                {
                    this.capacity *= 2;
                    string[] newKeys = new string[this.capacity];
                    ArrayUtil.Copy(this.keys, 0, newKeys, 0, count);
                    this.keys = newKeys;
                    int[] newCounts = new int[this.capacity];
                    ArrayUtil.Copy(counts, 0, newCounts, 0, count);
                    counts = newCounts;
                    ObjectList2[] newSeenNames = new ObjectList2[this.capacity];
                    ArrayUtil.Copy(this.seenNames, 0, newSeenNames, 0, count);
                    this.seenNames = newSeenNames;
                    ObjectList2[] newSeenCounts = new ObjectList2[this.capacity];
                    ArrayUtil.Copy(seenCounts, 0, newSeenCounts, 0, count);
                    seenCounts = newSeenCounts;
                }
                if (this.seenNames[count] == null)
                {
                    this.seenNames[count] = new ObjectList2();
                    seenCounts[count] = new ObjectList2();
                }
                occurrence = 0;
                position = this.seenNames[count].IndexOf(name);
                if (position >= 0)
                {
                    occurrence = (int)seenCounts[count].Get(position);
                    occurrence++;
                    seenCounts[count][position] = occurrence;
                }
                else
                {
                    this.seenNames[count].Add(name);
                    seenCounts[count].Add(occurrence);
                }
                this.keys[count] = name;
                counts[count] = occurrence;
                count++;
            }

            /// <summary>
            /// Clears the sibling lists one level below the element being popped, that is, its
            /// children's, so the next parent starts fresh while the popped element's own level
            /// keeps counting its siblings. The bounds check covers count equal to the array
            /// length.
            /// </summary>
            public void Pop()
            {
                if (count <= 0)
                {
                    return;
                }
                if (count < this.seenNames.Length)
                {
                    this.seenNames[count] = null;
                    seenCounts[count] = null;
                }
                count--;
            }

            /// <summary>
            /// Requires at least one pushed name; unlike CurrentCount it has no empty check.
            /// </summary>
            public string Current()
            {
                return this.keys[count - 1];
            }

            public string KeyAt(int index)
            {
                return this.keys[index];
            }

            /// <summary>
            /// Changes only the deepest element's count, as Increment does; the sibling list used
            /// by Push is not updated.
            /// </summary>
            public void SetCount(int value)
            {
                counts[count - 1] = value;
            }

            /// <summary>
            /// Returns -1 when nothing is pushed, which callers treat as not greater than zero.
            /// </summary>
            public int CurrentCount()
            {
                if (count == 0)
                {
                    return -1;
                }
                return counts[count - 1];
            }

            /// <summary>
            /// index is a depth counted from 0 at the root; callers use Depth()-2 for the parent of
            /// the newest element.
            /// </summary>
            public int CountAt(int index)
            {
                return counts[index];
            }

            public void Increment()
            {
                counts[count - 1]++;
            }

            public int Depth()
            {
                return count;
            }

            private string[] keys = new string[16];
            private int[] counts = new int[16];
            private ObjectList2[] seenNames = new ObjectList2[16];
            private ObjectList2[] seenCounts = new ObjectList2[16];
            private int capacity = 16;
        }
    }
}
