/*
 * Turns parsed script elements into keyword objects and runs operations and nested scripts against
 * a request context. CreateOperation matches a prefixed element's local name against each
 * keyword's KeywordMatcher and stores the resulting builder on the element. Keywords such as
 * LastOperation and MapStatement then run at request time through Append, or emit code through
 * AppendClause. OperationRunner, ResourceOperation and AggregateOperation execute a query or
 * script, act as the callback for its records, and pass each record to the callback that was
 * current when they started. ErrorLogger publishes errors and messages as records through an event
 * broker.
 */
using System;
using System.Data;

namespace App.Messaging
{
    internal sealed class OperationFactory
    {
        /// <summary>
        /// Builds an element's keyword object once: an element that already has a builder gives
        /// null, so callers such as LastOperation can call this on a parent without rebuilding it.
        /// Only full names starting with "mirorel:" or "api:" are accepted. The local name is
        /// tested against each keyword in the order shown, and the first match wins. A name found
        /// in the host's shared state becomes an AliasStatement, and anything else raises a parse
        /// ScriptException.
        /// </summary>
        public static IScriptBuilder CreateOperation(ElementNode e)
        {
            IScriptBuilder q = null;
            string l = e.GetName();
            if (e.ScriptBuilder != null)
            {
                return null;
            }
            if (KeywordMatcher.HasKnownPrefix(e.GetFullName()))
            {
                if (InfoCommand.Descriptor.Matches(l))
                {
                    q = new InfoCommand(e);
                }
                else if (SetElement.Descriptor.Matches(l))
                {
                    q = new SetElement(e);
                }
                else if (SetcElement.SetcDescriptor.Matches(l))
                {
                    q = new SetcElement(e);
                }
                else if (SetMultiElement.SetMultiDescriptor.Matches(l))
                {
                    q = new SetMultiElement(e);
                }
                else if (CallOperation.CallDescriptor.Matches(l))
                {
                    q = new CallOperation(e);
                }
                else if (CheckElement.Definition.Matches(l))
                {
                    q = new CheckElement(e);
                }
                else if (ItemEnumerator.Meta.Matches(l))
                {
                    q = new ItemEnumerator(e);
                }
                else if (FirstBlock.FirstDefinition.Matches(l))
                {
                    q = new FirstBlock(e);
                }
                else if (LastOperation.Keyword.Matches(l))
                {
                    q = new LastOperation(e);
                }
                else if (UnsetStatement.Descriptor.Matches(l))
                {
                    q = new UnsetStatement(e);
                }
                else if (PageOperation.Keyword.Matches(l))
                {
                    q = new PageOperation(e);
                }
                else if (IncludeDirective.Descriptor.Matches(l))
                {
                    q = new IncludeDirective(e);
                }
                else if (IncludeFileDirective.Descriptor.Matches(l))
                {
                    q = new IncludeFileDirective(e);
                }
                else if (MapStatement.Keyword.Matches(l))
                {
                    q = new MapStatement(e);
                }
                else if (CacheTag.Descriptor.Matches(l))
                {
                    q = new CacheTag(e);
                }
                else if (SelectKeyWordElement.SelectDescriptor.Matches(l))
                {
                    q = new SelectKeyWordElement(e);
                }
                else if (CaseClause.CaseDescriptor.Matches(l))
                {
                    q = new CaseClause(e);
                }
                else if (RenderKeyword.Definition.Matches(l))
                {
                    q = new RenderKeyword(e);
                }
                else if (ElseBlock.ElseDefinition.Matches(l))
                {
                    q = new ElseBlock(e);
                }
                else if (EqualsNode.EqualsDefinition.Matches(l))
                {
                    q = new EqualsNode(e);
                }
                else if (ExistNode.ExistDefinition.Matches(l))
                {
                    q = new ExistNode(e);
                }
                else if (NotExistNode.NotExistDefinition.Matches(l))
                {
                    q = new NotExistNode(e);
                }
                else if (NotEqualsNode.NotEqualsDefinition.Matches(l))
                {
                    q = new NotEqualsNode(e);
                }
                else if (ConditionalNode.IfDefinition.Matches(l))
                {
                    q = new ConditionalNode(e);
                }
                else if (ThrowStatement.Descriptor.Matches(l))
                {
                    q = new ThrowStatement(e);
                }
                else if (FinallyBlock.FinallyDefinition.Matches(l))
                {
                    q = new FinallyBlock(e);
                }
                else if (TryStatement.Descriptor.Matches(l))
                {
                    q = new TryStatement(e);
                }
                else if (PrintStatement.PrintKeyword.Matches(l))
                {
                    q = new PrintStatement(e);
                }
                else if (CatchBlock.Definition.Matches(l))
                {
                    q = new CatchBlock(e);
                }
                else if (BreakStatement.BreakDefinition.Matches(l))
                {
                    q = new BreakStatement(e);
                }
                else if (PushKeyword.Definition.Matches(l))
                {
                    // A push element with any attribute whose name starts with "op", in any case,
                    // is built as a CallOperation with debug on rather than as a PushKeyword.
                    bool hasOperation = false;
                    IReadable attributes = e.AttributeList.Iterator();
                    while (attributes.HasValue())
                    {
                        if (((AttributeNode)attributes.GetValueObject()).GetName().ToLower().StartsWith("op"))
                        {
                            hasOperation = true;
                            break;
                        }
                    }
                    if (hasOperation)
                    {
                        CallOperation u = new CallOperation(e);
                        u.SetDebug(true);
                        q = u;
                    }
                    else
                    {
                        q = new PushKeyword(e);
                    }
                }
                else if (MatchElement.Descriptor.Matches(l))
                {
                    q = new MatchElement(e);
                }
                else if (ContinueElement.Definition.Matches(l))
                {
                    q = new ContinueElement(e);
                }
                else if (DefaultElement.Definition.Matches(l))
                {
                    q = new DefaultElement(e);
                }
                else if (ScriptBlock.ScriptTerms.Matches(l))
                {
                    q = new ScriptBlock(e);
                }
                else if (ImportDirective.ImportDescriptor.Matches(l))
                {
                    q = new ImportDirective(e);
                }
                else if (ValidateStatement.Descriptor.Matches(l))
                {
                    q = new ValidateStatement(e);
                }
                else if (ServiceHost.GetSharedState().ContainsKey(l))
                {
                    q = new AliasStatement(e);
                }
                else
                {
                    throw new ScriptException("mirorel:parse", "Could not recognize the keyword '" + l + "'. Please verify the keyword name.", e);
                }
                // The builder is stored only after its constructor has run. After that, a parent
                // whose builder is an IExpressionWriter is handed this element.
                e.ScriptBuilder = q;
                if (e.GetParent() != null && e.GetParent().ScriptBuilder is IExpressionWriter)
                {
                    ((IExpressionWriter)e.GetParent().ScriptBuilder).WriteExpression(e);
                }
            }
            else
            {
                throw new ScriptException("mirorel:parse", "Could not recognize the keyword '" + e.GetFullName() + "'. Please verify the keyword name.", e);
            }
            return q;
        }
    }
    /// <summary>
    /// Recognizes one keyword by its plain name or its aliases, and gives its full name in the
    /// "mirorel" or "api" namespace.
    /// </summary>
    internal sealed class KeywordMatcher
    {
        private const string MirorelNamespace = "mirorel";
        internal const string MirorelPrefix = "mirorel:";
        private const string ApiNamespace = "api";
        internal const string ApiPrefix = "api:";

        private string name;
        private string mirorelName;
        private string apiName;
        private string[] aliases;

        public KeywordMatcher(string e, string i, string l, params string[] o)
        {
            this.name = e;
            this.mirorelName = i;
            this.apiName = l;
            this.aliases = o;
        }

        /// <summary>
        /// The element's prefix, or "mirorel" when it has none, selects the stored mirorel or api
        /// name, or prefix:name for any other prefix. An empty result falls back to the prefix plus
        /// the element's own name, so the "last" matcher on an element with prefix "api" gives
        /// "api:last".
        /// </summary>
        public string GetNodeName(ElementNode e)
        {
            string i = "mirorel";
            if (e != null && !StringUtil.IsNullOrEmpty(e.GetPrefix()))
            {
                i = e.GetPrefix();
            }
            string l = null;
            if ("mirorel".Equals(i))
            {
                l = this.mirorelName;
            }
            else if (KeywordMatcher.ApiNamespace.Equals(i))
            {
                l = this.apiName;
            }
            else
            {
                l = i + ":" + this.name;
            }
            if (StringUtil.IsNullOrEmpty(l))
            {
                l = i + ":" + (e == null ? this.name : e.GetName());
            }
            return l;
        }

        /// <summary>
        /// Makes the same choice as GetNodeName but from a string's prefix, with no fallback, so an
        /// empty stored name comes back unchanged.
        /// </summary>
        public string GetPrefixedName(string e)
        {
            string i = KeywordMatcher.GetPrefix(e);
            string l = null;
            if ("mirorel".Equals(i))
            {
                l = this.mirorelName;
            }
            else if (KeywordMatcher.ApiNamespace.Equals(i))
            {
                l = this.apiName;
            }
            else
            {
                l = i + ":" + this.name;
            }
            return l;
        }

        /// <summary>
        /// Compares the local name, ignoring case, against the plain name and then each alias. The
        /// prefixed names are never checked.
        /// </summary>
        public bool Matches(string e)
        {
            if (e == null)
            {
                return false;
            }
            if (StringUtil.EqualsIgnoreCase(e, this.name))
            {
                return true;
            }
            if (this.aliases != null)
            {
                for (int i = 0; i < this.aliases.Length; i++)
                {
                    if (StringUtil.EqualsIgnoreCase(e, this.aliases[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text before the first colon, or "mirorel" when the string is empty or the
        /// colon is missing or at index 0: "api:call" gives "api", and ":x" gives "mirorel".
        /// </summary>
        public static string GetPrefix(string e)
        {
            string i = "mirorel";
            if (!StringUtil.IsNullOrEmpty(e))
            {
                int l = e.IndexOf(':');
                if (l > 0)
                {
                    i = StringHelper.Substring(e, 0, l);
                }
            }
            return i;
        }

        /// <summary>
        /// The check is case-sensitive, so "Mirorel:set" doesn't qualify.
        /// </summary>
        public static bool HasKnownPrefix(string e)
        {
            return e != null && (e.StartsWith("mirorel:") || e.StartsWith("api:"));
        }

        /// <summary>
        /// Puts a name in the namespace of e: Qualify("api:last", "call") gives "api:call". A null
        /// or empty name is returned unchanged.
        /// </summary>
        public static string Qualify(string e, string i)
        {
            if (StringUtil.IsNullOrEmpty(i))
            {
                return i;
            }
            return KeywordMatcher.GetPrefix(e) + ":" + i;
        }

        /// <summary>
        /// Tells the parser to ignore both keyword prefixes. A null parser is skipped.
        /// </summary>
        public static void RegisterPrefixes(MarkupParser e)
        {
            if (e == null)
            {
                return;
            }
            e.AddIgnoredPrefix("mirorel:");
            e.AddIgnoredPrefix("api:");
        }
    }
    /// <summary>
    /// A keyword accepted only directly inside a call or enum keyword. It runs or emits its child
    /// elements in order.
    /// </summary>
    internal sealed class LastOperation : IScriptBuilder
    {
        private string text;
        private ElementNode node;

        /// <summary>
        /// CreateOperation on the parent makes sure the parent's builder exists before its type is
        /// checked, and leaves a parent that already has one alone. Any attribute on this element
        /// is rejected.
        /// </summary>
        public LastOperation(ElementNode e)
        {
            this.node = e;
            this.text = Keyword.GetNodeName(e);
            OperationFactory.CreateOperation(this.node.GetParent());
            if (!(this.node.GetParent().ScriptBuilder is CallOperation) && !(this.node.GetParent().ScriptBuilder is ItemEnumerator))
            {
                throw new ScriptException(this.ToText(), this.ToText() + " can only be within " + KeywordMatcher.Qualify(this.ToText(), "call") + " or " + KeywordMatcher.Qualify(this.ToText(), "enum") + ".", this.node);
            }
            if (e.AttributeList != null && e.AttributeList.Size() != 0)
            {
                throw new ScriptException(this.ToText(), this.ToText() + " should not have any attributes.", this.node);
            }
        }

        /// <summary>
        /// Reports progress and records this element's start line through SetStatusCode. It then
        /// runs each child that has a builder, in document order, and skips children without one.
        /// </summary>
        public void Append(RequestContext e)
        {
            e.NotifyObserver();
            e.SetStatusCode(this.node.StartLine);
            IReadable children = this.node.GetChildren().Iterator();
            while (children.HasValue())
            {
                IScriptBuilder a = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
                if (a != null)
                {
                    a.Append(e);
                }
            }
        }

        public string ToText()
        {
            return this.text;
        }

        /// <summary>
        /// Only DefaultCodeBuilder is supported. Any other builder receives ThrowUnsupported with
        /// the keyword name.
        /// </summary>
        public void AppendClause(CodeBuilder e)
        {
            if (e is DefaultCodeBuilder)
            {
                EmitCode((DefaultCodeBuilder)e);
                return;
            }
            e.ThrowUnsupported(this.ToText());
        }

        private void EmitCode(DefaultCodeBuilder e)
        {
            e.Comment(this.ToText()).NewLine();
            IReadable children = this.node.GetChildren().Iterator();
            while (children.HasValue())
            {
                IScriptBuilder m = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
                if (m != null)
                {
                    m.AppendClause(e);
                }
            }
        }
        internal static KeywordMatcher Keyword = new KeywordMatcher("last", "mirorel:last", "api:last");
    }
    /// <summary>
    /// Runs one operation, named by a URL or given as a cached query, and forwards the records it
    /// produces to the callback that was current when Invoke ran.
    /// </summary>
    internal sealed class OperationRunner : IRecordStore, IEventTarget
    {
        private string operationType;
        private string operationName;
        private CachedQuery query;
        private OperationInfo info;
        private IEventTarget target;
        private string url = "";
        private string suffix = "";
        private DataRecord input = new DataRecord();

        /// <summary>
        /// The URL is split into input values, stored in input, and the operation name. The name
        /// also serves as the operation type.
        /// </summary>
        public OperationRunner(string e)
        {
            this.url = e;
            string[] g = new string[1];
            MirorelHelpers.SplitUrlParts(e, this.input, g);
            this.operationName = g[0];
            this.operationType = this.operationName;
        }

        public OperationRunner(CachedQuery e)
        {
            this.query = e;
            this.operationName = MirorelHelpers.TypeNameOf(e);
            this.operationType = "MIRORELOperation";
        }

        /// <summary>
        /// Resolves the query by name on first use and builds its OperationInfo from the query's
        /// description text. Both are cached for later calls.
        /// </summary>
        public OperationInfo GetRecord(RequestContext e)
        {
            if (this.query == null)
            {
                this.query = e.GetOperation(this.operationName);
            }
            if (this.info == null)
            {
                this.info = new OperationInfo((string)null, this.operationType);
                string g = this.query.GetDescription();
                if (g != null)
                {
                    this.info.LoadFromText(g);
                }
            }
            return this.info;
        }

        /// <summary>
        /// Stores text that SetActive appends to the URL before splitting it again, so the values
        /// in that text join the next run's input.
        /// </summary>
        public void Remove(string e)
        {
            this.suffix = e;
        }

        /// <summary>
        /// Each activation starts from a fresh input record rebuilt from url plus suffix, so input
        /// values from an earlier run don't carry over.
        /// </summary>
        public void SetActive(RequestContext e, bool g)
        {
            this.input = new DataRecord();
            if (this.query == null)
            {
                this.query = e.GetOperation(this.operationName);
            }
            MirorelHelpers.SplitUrlParts(this.url + this.suffix, this.input, (string[])null);
            this.Invoke(this.query, e);
        }

        /// <summary>
        /// When the host has a handler registered for this query, the query is not run. Instead,
        /// that handler slot is first replaced with a view over the input item's data using the "*"
        /// filter. Each handler row is then copied into the work item and pushed as a result, one
        /// at a time. Otherwise the query runs normally against the facade.
        /// </summary>
        private void ExecuteQuery(CachedQuery e, CallFacade g)
        {
            int k = ServiceHost.FindHandlerIndex(e);
            if (k != -1)
            {
                ServiceHost.SetHandler(new MirorelItemView(((MirorelItemView)g.GetInputItem()).GetData().WithFilter("*", true)), k);
                DataRow2[] l = ServiceHost.GetHandlers(k);
                for (int n = 0; n < l.Length; n++)
                {
                    g.GetWorkItem().CopyFrom(l[n]);
                    g.PushResults();
                }
            }
            else
            {
                e.Execute(g);
            }
        }

        public void Invoke(CachedQuery e, RequestContext g)
        {
            if (this.info == null)
            {
                this.info = new OperationInfo((string)null, this.operationType);
                string k;
                if ((k = e.GetDescription()) != null)
                {
                    this.info.LoadFromText(k);
                }
            }
            // With Accept set to "info", the operation only describes itself and returns without
            // running.
            if (g.responseState.Accept != null && g.responseState.Accept.Equals("info"))
            {
                this.info.HandleRequest(g);
                return;
            }
            // The caller's input is linked to this run's input. The item built from OperationInfo
            // is also linked to it unless the info is strict, so inputs the operation doesn't
            // declare stay visible only for non-strict operations.
            this.input.LinkTo(g.PeekInput());
            DataRecord l = this.info.BuildInfoItem(this.input, g);
            if (!this.info.IsStrict)
            {
                l.LinkTo(this.input);
            }
            MirorelItemView n = new MirorelItemView(l);
            MirorelItemView o = new MirorelItemView(g.PeekOutput());
            MirorelItemView p = new MirorelItemView(g.PeekMeta());
            DataRecord r = g.PeekMeta();
            string prefix = this.info.GetDefaultPrefix();
            // Saved for Handle, which forwards every produced record to it.
            this.target = g.PeekCallback();
            if (!MirorelHelpers.IsEmpty(prefix))
            {
                o.SetPrefix(prefix);
            }
            try
            {
                // The current scope path is set as "_path" on the meta for the length of the run,
                // and the finally block clears it even when the query fails.
                r.SetAttr("_path", (string)g.Scope.Peek());
                CallFacade v = new CallFacade(g, n, o, p, this);
                ExecuteQuery(e, v);
            }
            catch (Exception ex)
            {
                // Script and read-only errors pass through unchanged. A MirorelException keeps its
                // code when it has one; otherwise it gets a code from the operation name. Any
                // other exception is wrapped with that code and its own message.
                if (ex is ScriptException)
                {
                    throw;
                }
                if (ex is ReadOnlyItemException)
                {
                    throw;
                }
                if (ex is MirorelException)
                {
                    if (((MirorelException)ex).GetErrorCode() == null || ((MirorelException)ex).GetErrorCode().Length == 0)
                    {
                        throw new MirorelException(MirorelHelpers.ToServiceKey(this.operationName), ((MirorelException)ex).GetMessage(), ex);
                    }
                    throw;
                }
                throw new MirorelException(MirorelHelpers.ToServiceKey(this.operationName), ex.Message, ex);
            }
            finally
            {
                r.SetAttrValues("_path", (ObjectList3)null);
            }
        }

        /// <summary>
        /// Before forwarding, the root meta is linked to the current meta when they differ. With no
        /// saved target, the record is dropped.
        /// </summary>
        public void Handle(RequestContext e, DataRecord g)
        {
            if (this.target != null)
            {
                DataRecord k = e.GetRootMeta();
                DataRecord l = e.PeekMeta();
                if (k != l)
                {
                    k.LinkTo(l);
                }
                this.target.Handle(e, g);
            }
        }
    }
    /// <summary>
    /// Runs a script in the caller's own context rather than in a child context. It is its own
    /// callback, so it can both forward records and collect them for the script's cache.
    /// </summary>
    internal sealed class AggregateOperation : ResourceOperation
    {
        private IEventTarget target;

        public AggregateOperation(RequestContext e, string g, string i) : base(e, g, i)
        {
        }

        public AggregateOperation(RequestContext e, string g) : base(e, g)
        {
        }

        public override void SetActive(RequestContext e, bool g)
        {
            this.EnsureLoaded(e);
            e.responseState.ScriptStack.Push((object)loader.GetRows());
            e.EnsureItem("_input").LinkTo(inputRecord);
            this.aggregatedValues = new ObjectList3();
            try
            {
                this.target = e.PeekCallback();
                e.PushCallback(this);
                if (e.PeekInput() != null && e.PeekInput().Get("@info") != null)
                {
                    e.responseState.Accept = "info";
                }
                this.loader.Filter(e);
                if (this.aggregatedValues != null && this.aggregatedValues.Size() > 0)
                {
                    this.loader.GetRows().GetCache().Evaluate(e, this.aggregatedValues);
                }
            }
            finally
            {
                e.PopCallback();
                e.responseState.ScriptStack.Pop();
            }
        }

        public override void Handle(RequestContext e, DataRecord g)
        {
            if (this.target != null)
            {
                this.target.Handle(e, g);
            }
            // While the cache is unfinished and in pass-through mode, a copy of the meta is stored
            // first and then a copy of each record, so three records give four entries.
            if (this.loader.GetRows() != null && this.loader.GetRows().GetCache() != null)
            {
                CacheTag i = this.loader.GetRows().GetCache();
                if (!i.IsCompleted() && i.passThrough)
                {
                    if (this.aggregatedValues.Size() == 0)
                    {
                        this.aggregatedValues.Add(DataRecord.Copy(e.PeekMeta(), false));
                    }
                    this.aggregatedValues.Add(DataRecord.Copy(g, false));
                }
            }
        }
    }
    /// <summary>
    /// Loads a script or compiled resource from a path with an optional scheme and runs it in a
    /// child context. Each record is forwarded to the caller's callback through the caller's output
    /// item.
    /// </summary>
    internal class ResourceOperation : IRecordStore, IEventTarget
    {
        private IEventTarget parentTarget;
        private RequestContext parentContext;
        private DataRecord inputItem;
        private DataRecord outputItem;
        private DataRecord workItem;
        private bool handled;
        protected internal IRowSource loader;
        private string[] urlParts = new string[2];
        private string resourcePath = "";

        protected internal ObjectList3 aggregatedValues = new ObjectList3();
        protected internal DataRecord inputRecord = new DataRecord();

        public ResourceOperation(RequestContext e, string g, string i)
        {
            bool isResource = false;
            bool isCompiled = false;
            bool isDatabase = false;
            bool isTemplate = false;
            if (g.StartsWith("resource://"))
            {
                this.resourcePath = g.Substring("resource://".Length);
                isResource = true;
            }
            else if (g.StartsWith("jar://"))
            {
                this.resourcePath = g.Substring("jar://".Length);
            }
            else if (g.StartsWith("compiled://"))
            {
                this.resourcePath = g.Substring("compiled://".Length);
                isCompiled = true;
            }
            else if (g.StartsWith("database://"))
            {
                this.resourcePath = g.Substring("database://".Length);
                isDatabase = true;
            }
            else if (g.StartsWith("template://"))
            {
                this.resourcePath = g.Substring("template://".Length);
                isTemplate = true;
            }
            else
            {
                this.resourcePath = g;
            }
            // The path is split into input values, stored in inputRecord; urlParts[0], used as the
            // script path; and urlParts[1], which SetActive uses as the URL fragment.
            MirorelHelpers.SplitUrlParts(this.resourcePath, this.inputRecord, this.urlParts);
            if (!isTemplate && this.urlParts[0] != null && this.urlParts[0].EndsWith(".xlsx"))
            {
                isTemplate = true;
            }
            if (isCompiled)
            {
                this.loader = new ClassResource(this.urlParts[0], i);
            }
            else if (isDatabase)
            {
                this.loader = new ScriptCompiler((string)null);
                ((ScriptCompiler)this.loader).ParseScript(null, this.urlParts[0], MirorelHelpers.ExecuteDatabaseScript(e, this.resourcePath), null, null);
            }
            else if (isTemplate)
            {
                this.loader = new TemplateResource(this.urlParts[0], i);
                ((TemplateResource)this.loader).Load();
            }
            else if (!isResource)
            {
                // A plain path is tried in this order: text supplied in the context under that
                // name, then an existing file, then a compiled class with the derived namespace
                // and class name, and finally loading the file by name.
                string r = e.GetParamText(this.urlParts[0]);
                if (r != null)
                {
                    this.loader = new ScriptCompiler((string)null);
                    ((ScriptCompiler)this.loader).ParseScript(i, this.urlParts[0], r, null, null);
                }
                else if (new CommandDetector(this.urlParts[0]).Exists())
                {
                    this.loader = (MirorelHelpers.IsEmpty(i) ? new ScriptCompiler(this.urlParts[0]) : new ScriptCompiler(this.urlParts[0], i));
                    ((ScriptCompiler)this.loader).LoadFile();
                }
                else
                {
                    string u = MirorelHelpers.NormalizeRootPath(this.urlParts[0]);
                    if (e.GetSchemaLookup().FindColumn(CodeBuilder.GetDefaultNamespace(u) + "." + CodeBuilder.GetClassName(u), 5) != null)
                    {
                        this.loader = new ClassResource(u, i);
                    }
                    else
                    {
                        this.loader = (MirorelHelpers.IsEmpty(i) ? new ScriptCompiler(this.urlParts[0]) : new ScriptCompiler(this.urlParts[0], i));
                        ((ScriptCompiler)this.loader).LoadFile();
                    }
                }
            }
            else
            {
                this.loader = new ScriptCompiler((string)null);
                ((ScriptCompiler)this.loader).ParseScript(null, this.urlParts[0], MirorelHelpers.ResolveResourcePath(this.urlParts[0]), null, null);
            }
        }

        public ResourceOperation(RequestContext e, string g) : this(e, g, (string)null) { }

        /// <summary>
        /// Rebuilds inputRecord from resourcePath plus the given text, dropping values from earlier
        /// calls.
        /// </summary>
        public void Remove(string e)
        {
            this.inputRecord = new DataRecord();
            MirorelHelpers.SplitUrlParts(this.resourcePath + e, this.inputRecord, (string[])null);
        }

        /// <summary>
        /// Captures the caller's output, input, callback and meta for Handle. It then runs the
        /// loader in a child context that uses this object as callback and shares the caller's
        /// response state and settings. When g is true, the caller's output streams are lent to the
        /// child, and the streams the child ends with are set back on the caller.
        /// </summary>
        public virtual void SetActive(RequestContext e, bool g)
        {
            this.EnsureLoaded(e);
            ByteStream2 responseStream = null;
            ByteStream2 secondaryStream = null;
            this.workItem = e.PeekOutput();
            this.inputItem = e.PeekInput();
            this.parentTarget = e.PeekCallback();
            this.outputItem = e.PeekMeta();
            this.parentContext = e;
            this.parentContext.responseState.ScriptStack.Push((object)this.loader.GetRows());
            if (g)
            {
                responseStream = e.OutputStream;
                secondaryStream = e.GetOutputStream();
            }
            RequestContext l = this.parentContext.NewChildContext(this, responseStream, secondaryStream);
            l.responseState = this.parentContext.responseState;
            // Items named in the trailers list are copied from the caller when the caller has
            // them.
            for (int n = 0; n < l.responseState.Trailers.Size(); n++)
            {
                string p = (string)this.parentContext.responseState.Trailers.Get(n);
                if (this.parentContext.items.Get(p) != null)
                {
                    l.items.Put(p, this.parentContext.items.Get(p));
                }
            }
            if (this.urlParts[1] != null)
            {
                l.responseState.UrlFragment = this.urlParts[1];
            }
            // The child's "_input" item links the path's own values first and then the caller's
            // input.
            DataRecord r = l.EnsureItem("_input");
            r.LinkTo(this.inputRecord);
            r.LinkTo(this.inputItem);
            l.ApplyFormatAttributes();
            l.contextSettings = e.contextSettings;
            this.aggregatedValues = new ObjectList3();
            try
            {
                this.loader.Filter(l);
                if (this.aggregatedValues != null && this.aggregatedValues.Size() > 0)
                {
                    this.loader.GetRows().GetCache().Evaluate(e, this.aggregatedValues);
                }
            }
            finally
            {
                // The meta pushed by Handle is popped once, and only if Handle ran. The script
                // stack entry is always popped.
                if (this.handled)
                {
                    this.parentContext.PopMeta();
                }
                this.parentContext.responseState.ScriptStack.Pop();
                if (g)
                {
                    e.OutputStream = l.OutputStream;
                    e.SetOutputStream(l.GetOutputStream());
                }
            }
        }

        /// <summary>
        /// Each record replaces the contents of the caller's output item. That item is passed to
        /// the caller's callback with the caller's context and then cleared again, so it is empty
        /// between records. Before that, the root meta is linked to the child's current meta and
        /// pushed on the caller's meta stack.
        /// </summary>
        public virtual void Handle(RequestContext e, DataRecord g)
        {
            this.workItem.ClearAttr(null);
            this.workItem.CopyFrom(g, false);
            DataRecord k = e.GetRootMeta();
            DataRecord l = e.PeekMeta();
            if (k != l)
            {
                k.LinkTo(l);
            }
            this.parentContext.PushMeta(k);
            this.handled = true;
            this.parentTarget.Handle(this.parentContext, this.workItem);
            this.workItem.ClearAttr(null);
            // Collects copies as in AggregateOperation, except that the first entry is the meta
            // captured in SetActive.
            if (this.loader.GetRows() != null && this.loader.GetRows().GetCache() != null)
            {
                CacheTag n = this.loader.GetRows().GetCache();
                if (!n.IsCompleted() && n.passThrough)
                {
                    if (this.aggregatedValues.Size() == 0)
                    {
                        this.aggregatedValues.Add(DataRecord.Copy(this.outputItem, false));
                    }
                    this.aggregatedValues.Add(DataRecord.Copy(g, false));
                }
            }
        }

        public OperationInfo GetRecord(RequestContext e)
        {
            this.EnsureLoaded(e);
            return this.loader.GetRows().GetInfo();
        }

        /// <summary>
        /// Only a ClassResource needs the context to load, and it loads once. The other loaders are
        /// ready from the constructor.
        /// </summary>
        protected internal void EnsureLoaded(RequestContext e)
        {
            if (this.loader is ClassResource)
            {
                ClassResource g = (ClassResource)this.loader;
                if (!g.IsLoaded())
                {
                    g.Load(e);
                }
            }
        }
    }
    /// <summary>
    /// Wraps a compiled script found by class name. GetRows and Filter need Load to have run first,
    /// which EnsureLoaded takes care of.
    /// </summary>
    internal sealed class ClassResource : IRowSource
    {
        private string className;
        private string scriptPath;
        private string scriptDirectory;
        private IRowSource source;

        public ClassResource(string e, string g)
        {
            this.scriptPath = e;
            this.scriptDirectory = g;
            // The class name is the path's default namespace, a dot, and its class name, the same
            // form ResourceOperation looks up in the schema.
            this.className = CodeBuilder.GetDefaultNamespace(e) + "." + CodeBuilder.GetClassName(e);
        }

        public bool IsLoaded()
        {
            return this.source != null;
        }

        public void Load(RequestContext e)
        {
            this.source = e.GetCompiledScript(this.className);
            ClassResource.SetLocation(e, this.source, this.scriptDirectory, this.scriptPath);
        }

        public ScriptBlock GetRows()
        {
            return this.source.GetRows();
        }

        public void Filter(RequestContext e)
        {
            this.source.Filter(e);
        }

        /// <summary>
        /// Combines the directory and path with forward slashes and tags the row set with the
        /// directory part, everything before the last '/'. "dir/sub/x" gives "dir/sub", and a path
        /// whose only '/' is at index 0, or that has none, gives "". If combining throws, the error
        /// is ignored and the unchanged i and l are used.
        /// </summary>
        public static void SetLocation(RequestContext e, IRowSource g, string i, string l)
        {
            try
            {
                l = MirorelHelpers.ToForwardSlashes(MirorelHelpers.CombinePath(e, i, l));
                int x = l.LastIndexOf('/');
                if (x > 0)
                {
                    i = StringHelper.Substring(l, 0, x);
                }
                else
                {
                    i = "";
                }
            }
            catch (Exception)
            {
            }
            g.GetRows().SetTag(i);
            g.GetRows().SetSourcePath(l);
        }
    }
    /// <summary>
    /// Turns errors and messages into records with script, type, message and timestamp, and
    /// publishes them through the broker. With no broker, nothing is sent.
    /// </summary>
    internal sealed class ErrorLogger
    {
        public static string DefaultSource = TemplateEngine.ProviderName;
        private EventBroker broker;

        internal ErrorLogger(EventBroker e)
        {
            this.broker = e;
        }

        public void LogException(string e, Exception g)
        {
            this.LogException("", e, g);
        }

        /// <summary>
        /// Logs the summary as "error", then the stack trace followed by that of every inner
        /// exception as "debug". A WrappedException is not logged at all. The summary starts with
        /// the detail text, then the error code and message, and a ScriptException adds its full
        /// message.
        /// </summary>
        public void LogException(string e, string g, Exception i)
        {
            string l = "";
            if (g != null)
            {
                l = l + g + " \n";
            }
            if (i is WrappedException)
            {
                return;
            }
            if (i is ScriptException)
            {
                ScriptException n = (ScriptException)i;
                l = l + n.GetErrorCode() + ": " + n.GetMessage() + " \n" + n.GetFullMessage();
            }
            else if (i is MirorelException)
            {
                MirorelException o = (MirorelException)i;
                l = l + o.GetErrorCode() + ": " + o.GetMessage();
            }
            else
            {
                l += MailException.GetMessage(i);
            }
            this.LogMessage(e, "error", l);
            string stackTrace = MirorelHelpers.GetStackTrace(i);
            Exception exception = i;
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                stackTrace += Environment.NewLine;
                stackTrace = stackTrace + "InnerException: " + exception.Message + Environment.NewLine;
                stackTrace += MirorelHelpers.GetStackTrace(exception);
            }
            this.LogMessage(e, "debug", "StackTrace: " + stackTrace);
        }

        public void LogMessage(string e, string g)
        {
            this.LogMessage("", e, g);
        }

        /// <summary>
        /// Nothing is sent for a null or empty message. After NormalizeRootPath, backslashes become
        /// '/' and the path is rooted at "~": a leading "/x" becomes "~/x", and "a\b" becomes
        /// "~/a/b".
        /// </summary>
        public void LogMessage(string e, string g, string i)
        {
            if (i != null && i.Length > 0)
            {
                e = MirorelHelpers.NormalizeRootPath(e);
                e = e.Replace("\\", "/");
                if (e.StartsWith("/"))
                {
                    e = "~" + e;
                }
                if (!e.StartsWith("~"))
                {
                    e = "~/" + e;
                }
                DataRecord l = new DataRecord();
                l.SetAttr("script", e);
                l.SetAttr("type", g);
                l.SetAttr("message", i);
                l.SetAttr("timestamp", ErrorLogger.Timestamp());
                if (this.broker != null)
                {
                    this.broker.Publish(ServiceHost.DefaultTitle, l, null);
                }
            }
        }

        /// <summary>
        /// Format is year-month-day, a literal 'T', then hours, minutes, seconds and milliseconds,
        /// with no time zone.
        /// </summary>
        public static string Timestamp()
        {
            return new DateValue().Format("yyyy-MM-dd'T'HH:mm:ss.fff");
        }

        public void Warn(string detail, Exception error)
        {
            this.LogException("", detail, error);
        }
    }

    /// <summary>
    /// Copies attributes from one named item into another according to a map string of destination
    /// and source pairs. One wildcard pair is allowed.
    /// </summary>
    internal sealed class MapStatement : IScriptBuilder
    {
        private string name;
        private FormatString fromFormat;
        private FormatString toFormat;
        private FormatString mapFormat;
        internal PropertyMap mapping;
        internal string mapString;
        private ElementNode node;

        /// <summary>
        /// "from", or any name starting with "in", sets the source item. "to", or any name starting
        /// with "out", sets the destination, and "map" sets the pairs. Any other attribute is an
        /// error, and all three must be present.
        /// </summary>
        public MapStatement(ElementNode g)
        {
            this.node = g;
            this.name = MapStatement.Keyword.GetNodeName(g);
            IReadable attributes = this.node.AttributeList.Iterator();
            while (attributes.HasValue())
            {
                AttributeNode p = (AttributeNode)attributes.GetValueObject();
                string n = p.GetName();
                string o = p.GetValue();
                if (n.Equals("from") || n.StartsWith("in"))
                {
                    this.fromFormat = new FormatString(o, this.node);
                }
                else if (n.Equals("to") || n.StartsWith("out"))
                {
                    this.toFormat = new FormatString(o, this.node);
                }
                else if (n.Equals("map"))
                {
                    this.mapFormat = new FormatString(o, this.node);
                }
                else
                {
                    throw new ScriptException(ToText(), "Unknown attribute \"" + n + "\".", this.node);
                }
            }
            if (this.fromFormat == null || this.toFormat == null || this.mapFormat == null)
            {
                throw new ScriptException(ToText(), "The \"from\", \"to\" and \"map\" attributes must be specified.", this.node);
            }
        }

        /// <summary>
        /// Writes every value of source attribute g into n as i#1, i#2 and so on. A missing
        /// attribute writes nothing.
        /// </summary>
        private static void CopyValues(string g, string i, DataRecord l, DataRecord n)
        {
            ObjectList3 o = l.GetAttrValues(g, true);
            if (o == null)
            {
                return;
            }
            for (int u = 0; u < o.Size(); u++)
            {
                n.WriteAttr(i + "#" + (u + 1), (string)o.Get(u));
            }
        }

        public void Append(RequestContext g)
        {
            g.NotifyObserver();
            g.SetStatusCode(this.node.StartLine);
            MapStatement.Map(this, g);
        }

        /// <summary>
        /// The source item must exist, and the destination is created by name. The map string is
        /// parsed once and cached on the statement, but it is parsed again on every run when it
        /// contains formatters.
        /// </summary>
        public static void Map(MapStatement g, RequestContext i)
        {
            DataRecord l = i.GetItemByKey(g.fromFormat.Evaluate(i));
            if (l == null)
            {
                throw new ScriptException(g.ToText(), "The input item " + g.fromFormat.Evaluate(i) + " could not be found.", g.node);
            }
            DataRecord n = i.CreateNamedItem(g.toFormat.Evaluate(i));
            if (g.mapString == null || g.mapFormat.HasFormatters())
            {
                g.mapString = g.mapFormat.Evaluate(i);
                g.mapping = new PropertyMap();
                string key = null;
                string token = "";
                int readingKey = 1;
                int readingValue = 2;
                int state = 1;
                for (int index = 0; index < g.mapString.Length; index++)
                {
                    char ch = g.mapString[index];
                    // Letters, digits and ':', '@', '#', '_', '*' make up names. Any other
                    // character, such as a space, a comma or "->", only ends the current name.
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')
                        || ch == ':' || ch == '@' || ch == '#' || ch == '_' || ch == '*')
                    {
                        token += ch.ToString();
                        continue;
                    }
                    if (!token.Equals(""))
                    {
                        // Names alternate between destination and source. "out:a -> in:b" maps
                        // out:a to in:b, so the values of in:b end up in out:a#1, out:a#2 and so
                        // on.
                        if (state == readingKey)
                        {
                            state = readingValue;
                            key = token.ToString();
                            token = "";
                        }
                        else
                        {
                            state = readingKey;
                            g.mapping.Put(key, token);
                            token = "";
                        }
                    }
                }
                // A trailing name must complete a pair, so an odd number of names is rejected
                // whether or not a separator follows the last one. An empty map string gives no
                // pairs and no error.
                if (!token.Equals(""))
                {
                    if (state != readingValue)
                    {
                        throw new ScriptException(g.ToText(), "Invalid map string.", g.node);
                    }
                    g.mapping.Put(key, token);
                }
                else if (state == readingValue)
                {
                    throw new ScriptException(g.ToText(), "Invalid map string.", g.node);
                }
            }
            // Once a wildcard pair has been handled, any further pair throws, so a wildcard pair
            // must be the only one or come last in key order.
            bool o = false;
            IReadable ak = g.mapping.GetKeys();
            while (ak.HasValue())
            {
                if (o)
                {
                    throw new ScriptException(g.ToText(), "The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.", g.node);
                }
                string al = (string)ak.GetValueObject();
                string an = (string)g.mapping.Get(al);
                int ao = al.IndexOf('*');
                int ap = an.IndexOf('*');
                // A '*' in the source needs one in the destination. Each matching source attribute
                // keeps its text from the source '*' onward, joined to the destination text before
                // its '*'. With out:* and in:*, in:city is copied to out:city#1 and so on.
                if (ap != -1)
                {
                    o = true;
                    if (ao == -1)
                    {
                        throw new ScriptException(g.ToText(), "If the source maps to more than one attribute, the destination cannot be a single attribute.", g.node);
                    }
                    ObjectList3 au = l.FindAttrs(an);
                    for (int aw = 0; aw < au.Size(); aw++)
                    {
                        string ax = "";
                        ax += StringHelper.Substring(al, 0, ao);
                        string be = (string)au.Get(aw);
                        ax += StringHelper.Substring(be, ap);
                        MapStatement.CopyValues(be, ax, l, n);
                    }
                }
                else
                {
                    MapStatement.CopyValues(an, al, l, n);
                }
            }
        }

        public string ToText()
        {
            return this.name;
        }

        /// <summary>
        /// Builds a statement from plain strings with no element. A null argument leaves that
        /// format unset.
        /// </summary>
        public MapStatement(string g, string i, string l, string n)
        {
            this.name = g;
            if (i != null)
            {
                this.fromFormat = new FormatString(i, (ElementNode)null);
            }
            if (l != null)
            {
                this.toFormat = new FormatString(l, (ElementNode)null);
            }
            if (n != null)
            {
                this.mapFormat = new FormatString(n, (ElementNode)null);
            }
        }

        public void AppendClause(CodeBuilder g)
        {
            if (g is DefaultCodeBuilder)
            {
                this.EmitCode((DefaultCodeBuilder)g);
                return;
            }
            g.ThrowUnsupported(this.ToText());
        }

        /// <summary>
        /// Emits a call that builds the statement from its name and its three formats and runs it
        /// on the current variable. The source element is written as a comment when there is one.
        /// </summary>
        private void EmitCode(DefaultCodeBuilder g)
        {
            if (this.node != null)
            {
                g.CommentFormatted(this.node).NewLine();
            }
            g.Write("MIRORELMapKeyWord.Exec(");
            g.WriteConstructorCall("MIRORELMapKeyWord", new object[]
            {
                this.ToText(),
                this.fromFormat,
                this.toFormat,
                this.mapFormat
            }).Write(", ");
            g.WriteCurrentVariable().Write(")").EndStatement();
        }
        internal static KeywordMatcher Keyword = new KeywordMatcher("map", "mirorel:map", "api:map");
    }
}
