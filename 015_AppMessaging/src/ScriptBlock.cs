/*
 * Represents one script section of a parsed page, built either from an element node whose
 * attributes and children it absorbs, or directly from a tag name, method list, language, script
 * text, operation and optional delegates. During parsing, WriteExpression receives each child
 * node. It moves catch, finally, info, cache and access nodes out of the tree into fields, and
 * records nested script blocks in Children. At request time, Append and Run check access rules and
 * the HTTP method, register operation info and prepare input. They then either run the child
 * builders with catch and finally handling, or hand the assembled source to a named language
 * executor. AppendClause instead emits equivalent source for one of three code builders,
 * collapsing wrapper blocks that hold a single nested script block and no info of their own.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Acts as IScriptBuilder for request-time execution and code generation through AppendClause,
    /// and as IExpressionWriter so the parser can hand it each child node through WriteExpression.
    /// </summary>
    internal sealed class ScriptBlock : IScriptBuilder, IExpressionWriter
    {
        /// <summary>
        /// Name returned by ToText; it prefixes error messages and is the attribute name under
        /// which Run passes the assembled source to a language executor.
        /// </summary>
        private string tagName;
        /// <summary>
        /// At most one cache per block, since a second cache child makes WriteExpression throw; Run
        /// appends to it before executing and finishes it afterwards, passing the exception when
        /// execution fails.
        /// </summary>
        private CacheTag cache;
        /// <summary>
        /// Inline source taken from a js or python attribute; when it is null or empty, Run
        /// assembles the source from literal print children instead.
        /// </summary>
        private string scriptText;
        /// <summary>
        /// Null selects child execution in Run; any other value selects a language executor, named
        /// by appending Execute unless the value already contains a dot.
        /// </summary>
        public string Language;
        private ElementNode scriptNode;
        /// <summary>
        /// Comma-separated HTTP methods, lowercased when taken from the method attribute; null
        /// means Run applies no method filter.
        /// </summary>
        private string methods;
        /// <summary>
        /// Supplied by an info child or SetInfo, or else created in Run from the tag name and file
        /// name, which also clears hasDeclaredInfo.
        /// </summary>
        private OperationInfo info;
        private FinallyBlock finallyBlock;
        private string sourcePath;
        private string tag;
        /// <summary>
        /// When set, execAction, finallyAction and exceptionHandler replace the tree-walking bodies
        /// of ExecuteChildren, ExecuteFinally and HandleException; only the eight-argument
        /// constructor assigns them.
        /// </summary>
        private RecordAction execAction;
        private RecordAction finallyAction;
        private RowFilterHandler exceptionHandler;
        /// <summary>
        /// Catch blocks in document order; HandleException offers an exception to them in this
        /// order and stops at the first that reports it caught.
        /// </summary>
        private ObjectList3 catchBlocks = new ObjectList3();
        /// <summary>
        /// Include sources keyed by language, filled by WriteExpression and read by AppendIncludes.
        /// </summary>
        private PropertyMap includes = new PropertyMap();
        /// <summary>
        /// Stays true unless Run has to synthesize info; only then is the preparation of request
        /// input from the info skipped.
        /// </summary>
        private bool hasDeclaredInfo = true;
        /// <summary>
        /// Run executes the body only when this is *, equals the source path, or the block's
        /// position in the tree exempts it.
        /// </summary>
        public string Operation = "*";
        /// <summary>
        /// Holds only nested ScriptBlock instances; their method lists are joined to fill the
        /// info's methods.
        /// </summary>
        public ObjectList3 Children = new ObjectList3();
        /// <summary>
        /// Only PageOperation entries with Mode 0 reach this list; when it is empty, Run grants
        /// access without checking.
        /// </summary>
        private ObjectList3 allowDirectives = new ObjectList3();

        /// <summary>
        /// The constructor.
        /// </summary>
        public ScriptBlock() : base()
        {
            // Without a node the block has no source path, and any method that goes through
            // GetSingleChild cannot be used on it.
            this.tagName = ScriptTerms.GetPrefixedName(string.Empty);
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        public ScriptBlock(ElementNode node) : base()
        {
            scriptNode = node;
            this.tagName = ScriptTerms.GetNodeName(node);
            // The source path comes from the parser's file name; Run uses its file name part as
            // the key in the response's operation table.
            this.sourcePath = scriptNode.Parser.FileName;

            // A script element that has a parent must sit directly under another script element.
            // The parent's operation is created before its ScriptBuilder is tested, and any other
            // kind of parent raises an error.
            if (scriptNode.GetParent() != null)
            {
                OperationFactory.CreateOperation(scriptNode.GetParent());

                if (!(scriptNode.GetParent().ScriptBuilder is ScriptBlock))
                {
                    throw new ScriptException(this.ToText(), this.ToText() + " can not be used here.", scriptNode);
                }
            }

            int i = 0;
            IReadable attributes = scriptNode.AttributeList.Iterator();

            // The method and operation keys match case-insensitively, while the lang, js and
            // python prefixes match case-sensitively, so a key such as Language or Python raises
            // the unknown-attribute error. For example, lang="js" only sets Language, whereas
            // js="..." also supplies the inline source.
            while (attributes.HasValue())
            {
                AttributeNode m = (AttributeNode)attributes.GetValueObject();

                string key = m.GetName();

                string value = m.GetValue();

                if (StringHelper.EqualsIgnoreCase(key, "method"))
                {
                    // Run compares this list with the request method using exact, case-sensitive
                    // Equals, so the request value must match this lowercased form.
                    this.methods = value.ToLower();
                }
                else if (key.StartsWith("lang"))
                {
                    this.Language = value;
                }
                else if (key.Equals("js"))
                {
                    this.scriptText = value;
                    this.Language = "js";
                }
                else if (key.StartsWith("python"))
                {
                    this.scriptText = value;
                    this.Language = key;
                }
                else if (StringHelper.EqualsIgnoreCase(key, "operation"))
                {
                    this.Operation = value;
                }
                else
                {
                    throw new ScriptException(this.ToText(), "Unknown attribute \"" + key + "\".", scriptNode);
                }

                i++;
            }

            // When the block has a cache, children without their own cache inherit it, and the
            // block keeps the cache itself only if it has no children.
            if (this.cache != null)
            {
                i = 0;

                for (; i < this.Children.Size(); i++)
                {
                    ScriptBlock child = (ScriptBlock)this.Children.Get(i);

                    if (child.cache == null)
                    {
                        child.cache = this.cache;
                    }
                }

                if (i > 0)
                {
                    this.cache = null;
                }
            }
        }

        /// <summary>
        /// Directives with any other Mode are dropped without notice, so they never take part in
        /// the access check.
        /// </summary>
        public void AddDirective(PageOperation directive)
        {
            if (directive.Mode == 0)
            {
                this.allowDirectives.Append(directive);
            }
        }

        /// <summary>
        /// A block with no info whose only child is a nested script block hands the whole call to
        /// that child, so wrapper sections add nothing at run time. Otherwise, observers are
        /// notified and the node's start line goes to SetStatusCode before Run.
        /// </summary>
        public void Append(RequestContext context)
        {
            ScriptBlock o = this.GetSingleChild();

            if (o != null)
            {
                o.Append(context);
                return;
            }

            context.NotifyObserver();

            // Append dereferences scriptNode here and in GetSingleChild, so only node-backed
            // blocks can be started through it.
            context.SetStatusCode(scriptNode.StartLine);

            Run(this, context);
        }

        /// <summary>
        /// Steps run in this order: register the info, enforce access, filter by HTTP method, fill
        /// the methods list, and then, if the operation gate passes, either answer an info request
        /// or execute. Returns before the try block skip ExecuteFinally. Returns inside it,
        /// including the one for a completed cache, still run it.
        /// </summary>
        public static void Run(ScriptBlock block, RequestContext context)
        {
            // The synthesized info takes the tag name and the file name part of the source path,
            // uses the default description, and clears hasDeclaredInfo, which later skips input
            // preparation.
            if (block.info == null)
            {
                block.info = new OperationInfo(block.ToText(), MirorelHelpers.GetFileName(block.sourcePath));
                block.info.UseDefaultDescription = true;
                block.hasDeclaredInfo = false;
            }

            // An empty or missing title falls back to the file name, for declared and synthesized
            // info alike.
            if (block.info.Title == null || block.info.Title.Equals(""))
            {
                block.info.Title = MirorelHelpers.GetFileName(block.sourcePath);
            }
            // The first block to run for a given file name registers its info, and later blocks
            // with the same file name leave that entry in place.
            if (context.responseState.Operations.Get(MirorelHelpers.GetFileName(block.sourcePath)) == null)
            {
                context.responseState.Operations.Put(MirorelHelpers.GetFileName(block.sourcePath), block.info);
            }

            // flag means access is granted and flag2 means remote access is allowed; both start
            // true, so a block without directives is open.
            bool flag = true;
            bool flag2 = true;

            // Process allow directives...
            if (block.allowDirectives.Size() > 0)
            {
                flag = false;
            }

            string errorMessage = "";
            IRecordView sessionContext;

            // Access is granted as soon as one directive authorizes the context. Until then, the
            // latest non-empty error message from a refusing directive is kept and appended to the
            // denial text.
            IReadable directives = block.allowDirectives.Iterator();

            while (directives.HasValue())
            {
                PageOperation allowDirective = (PageOperation)directives.GetValueObject();

                if (allowDirective.IsAuthorized(context))
                {
                    flag = true;
                    break;
                }

                if (!MirorelHelpers.IsEmpty(allowDirective.GetErrorMessage()))
                {
                    errorMessage = allowDirective.GetErrorMessage();
                }

                if (!MirorelHelpers.IsEmpty(allowDirective.GetErrorCode()))
                {
                    allowDirective.GetErrorCode();
                }
            }

            // flag2 turns false once a directive with AllowRemote false is met.
            IReadable directives2 = block.allowDirectives.Iterator();

            while (directives2.HasValue())
            {
                if (!((PageOperation)directives2.GetValueObject()).AllowRemote)
                {
                    flag2 = false;
                    break;
                }
            }

            // The default context is fetched even when access was granted, because the remote
            // check below also reads it.
            sessionContext = ContextProvider.GetDefaultContext();

            // Every path through this branch throws, so the block does not run. With a context and
            // writer present, the branch taken when s() is null or IsValid is false raises the
            // authentication error wrapped in WrappedException, calling c with 401 only when I()
            // is below 400 or equals 401. The other branch calls c with 403 and throws directly.
            // Without a context or writer, only the generic denial is thrown.
            if (!flag)
            {
                if (sessionContext != null && sessionContext.GetWriter() != null)
                {
                    if (sessionContext.s() == null || !sessionContext.IsValid())
                    {
                        if (sessionContext.GetWriter().I() < 400 || sessionContext.GetWriter().I() == 401)
                        {
                            sessionContext.GetWriter().c(401, "Access denied. " + errorMessage);
                        }

                        throw new WrappedException(new ScriptException(KeywordMatcher.Qualify(block.ToText(), "restrict"), "Authentication is required for access to this resource. " + errorMessage, block.scriptNode));
                    }
                    else
                    {
                        sessionContext.GetWriter().c(403, "Forbidden.");
                        throw new ScriptException(KeywordMatcher.Qualify(block.ToText(), "restrict"), "User [" + (MirorelHelpers.IsEmpty(sessionContext.s()) ? "No User" : sessionContext.s()) + "] is not allowed to access to this resource. " + errorMessage, block.scriptNode);
                    }
                }

                throw new ScriptException(KeywordMatcher.Qualify(block.ToText(), "restrict"), "This user is not allowed access to the requested resource." + errorMessage, block.scriptNode);
            }

            // When remote access is disallowed, c and r are called on the writer only if the
            // lowercased file name of the source's i() equals this block's lowercased file name.
            // No exception follows, so execution continues past this point.
            if (!flag2)
            {
                string auth = "";

                if (sessionContext != null && sessionContext.GetSource() != null)
                {
                    auth = MirorelHelpers.GetFileName(sessionContext.GetSource().i()).ToLower();

                    if (MirorelHelpers.GetFileName(block.sourcePath.ToLower()).Equals(auth))
                    {
                        sessionContext.GetWriter().c(401, "Access denied");
                        sessionContext.GetWriter().r();
                    }
                }
            }

            // The request method is read from the meta record; if either it or the block's list is
            // null, no method filter applies.
            string reqmMethod = context.PeekMeta().Get("data:httpmethod");

            if (block.methods != null && reqmMethod != null)
            {
                // A block whose list lacks the request method returns silently before the try
                // block, so neither the cache nor the finally block runs; methods get,post with
                // request method put ends here.
                string[] list = StringUtilities.Split(block.methods, ",", true, false);

                bool matched = false;

                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].Equals(reqmMethod))
                    {
                        matched = true;
                    }
                }

                if (!matched)
                {
                    return;
                }
            }

            // Only when the info has no methods yet are the children's lists joined with a comma
            // and a space, skipping null or empty lists; children with get and post,put give get,
            // post,put.
            if (StringUtil.IsNullOrEmpty(block.info.GetMethods()))
            {
                string st = "";

                // Setup the methods list (for folders)...
                for (int i = 0; i < block.Children.Size(); i++)
                {
                    ScriptBlock m = (ScriptBlock)block.Children.Get(i);

                    if (m.methods != null && !m.methods.Equals(""))
                    {
                        if (!st.Equals(""))
                        {
                            st += ", ";
                        }

                        st += m.methods;
                    }
                }

                block.info.SetMethods(st);
            }

            // The body runs only if the block has no node or no parent, its parent's full name is
            // the qualified connector keyword, Operation is *, or Operation equals the source
            // path; otherwise Run ends here.
            if (block.scriptNode == null || block.scriptNode.GetParent() == null || block.scriptNode.GetParent().GetFullName().Equals(KeywordMatcher.Qualify(block.ToText(), "connector")) || block.Operation.Equals("*") || block.sourcePath.Equals(block.Operation))
            {
                // An info request is answered from the block's info, and Accept is then cleared so
                // later handling of the same request is no longer an info request. This return
                // lies outside the try, so the finally block does not run.
                if (context.responseState.Accept != null && context.responseState.Accept.Equals("info"))
                {
                    if (block.info != null)
                    {
                        block.info.HandleRequest(context);
                    }
                    else
                    {
                        string ext2 = context.responseState.ContentTypeHeader;

                        if (ext2 != null)
                        {
                            if (ext2.Equals("iqy") || ext2.Equals("wsdl"))
                            {
                                OperationInfo scriptInfo = new OperationInfo(block.ToText(), "rsbscript");

                                scriptInfo.HandleRequest(context);
                            }
                            else
                            {
                                throw new ScriptException(block.ToText(), "Info is not available for the called operation.", block.scriptNode);
                            }
                        }
                        else
                        {
                            throw new ScriptException(block.ToText(), "Info is not available for the called operation.", block.scriptNode);
                        }
                    }

                    context.responseState.Accept = null;

                    return;
                }

                try
                {
                    // A cache that reports itself completed after Append ends the run here; the
                    // finally block still executes because this return is inside the try.
                    if (block.cache != null)
                    {
                        block.cache.Append(context);

                        if (block.cache.IsCompleted())
                        {
                            return;
                        }
                    }

                    // Source paths ending in .rsd or .rsc get an operation request built from the
                    // input, while all other paths and a null path get an info item.
                    if (block.hasDeclaredInfo)
                    {
                        DataRecord allocVector = null;

                        if (block.sourcePath != null)
                        {
                            if (block.sourcePath.EndsWith(".rsd") || block.sourcePath.EndsWith(".rsc"))
                            {
                                allocVector = block.info.BuildOperationRequest(context.PeekInput(), context);
                            }
                            else
                            {
                                allocVector = block.info.BuildInfoItem(context.PeekInput(), context);
                            }
                        }
                        else
                        {
                            allocVector = block.info.BuildInfoItem(context.PeekInput(), context);
                        }

                        DataRecord input = context.EnsureItem("_input");
                        // Each namespace prefix declared by the info is reset on the meta record
                        // with its URI, pairing the two lists by index, so NamespaceUris must have
                        // at least as many entries as Prefixes.
                        DataRecord vars = context.PeekMeta();

                        // Save all variables to context...
                        for (int i = 0; i >= 0 && i < block.info.Prefixes.Size(); i++)
                        {
                            string prefix = (string)block.info.Prefixes.Get(i);

                            string uri = (string)block.info.NamespaceUris.Get(i);

                            vars.ResetAttr(prefix, uri);
                        }

                        // With the ClearInput setting, the attributes and links already on the
                        // _input record are removed first, so the freshly built record ends up as
                        // its only link.
                        if (context.GetSettings().ClearInput)
                        {
                            input.ClearAttr(null);
                            input.ClearLinks();
                        }

                        input.LinkTo(allocVector);
                    }

                    // In child execution mode, BreakMisuseException ends the script quietly, and
                    // script exceptions go to HandleException. Any other exception is first
                    // wrapped with the code system so the catch blocks can receive it. If
                    // HandleException throws again, the outer catch finishes the cache with that
                    // exception instead of the call below.
                    if (block.Language == null)
                    {
                        try
                        {
                            block.ExecuteChildren(context);
                        }
                        catch (BreakMisuseException)
                        {
                            // Script Exit
                        }
                        catch (MirorelException rer)
                        {
                            block.HandleException(rer, context);
                        }
                        catch (Exception ex4)
                        {
                            MirorelException rsbex = new MirorelException("system", MailException.GetMessage(ex4));

                            block.HandleException(rsbex, context);
                        }

                        if (block.cache != null)
                        {
                            block.cache.Finish(context, null);
                        }

                        return;
                    }

                    // Language source needs the node, so a block built without one raises an error
                    // here even when scriptText is set.
                    if (block.scriptNode == null)
                    {
                        throw new MirorelException(block.ToText(), "Compiled script doesn't support language attribute.");
                    }

                    string lang = block.Language;

                    // Here js becomes jsExecute, while a value that contains a dot is used as the
                    // executor name unchanged.
                    if (block.Language.IndexOf('.') == -1)
                    {
                        lang = block.Language + "Execute";
                    }

                    TextBuilder script2 = new TextBuilder();

                    // Includes for this language are written first, outermost ancestor first, and
                    // the block's own source follows them.
                    block.AppendIncludes(script2, block.Language);

                    ObjectList3 elements = block.scriptNode.GetChildren();

                    // Without inline source, the literal content of each print child is
                    // concatenated in document order, and other children are ignored.
                    if (block.scriptText == null || block.scriptText.Equals(""))
                    {
                        IReadable children = elements.Iterator();

                        while (children.HasValue())
                        {
                            ElementNode nextElem = (ElementNode)children.GetValueObject();

                            if (nextElem.ScriptBuilder is PrintStatement)
                            {
                                PrintStatement print = (PrintStatement)nextElem.ScriptBuilder;
                                print.IsLiteral = true;
                                string text = PrintStatement.EvaluateContent(print, null);
                                script2.Append(text);
                            }
                        }
                    }
                    else
                    {
                        script2.Append(block.scriptText);
                    }

                    // The executor receives a record that holds the source under the tag name, the
                    // response URL as _rsbfile and the info's default prefix, linked to the
                    // current meta record.
                    DataRecord ctxvars = new DataRecord();
                    ctxvars.SetAttr(block.ToText(), script2.ToString());
                    ctxvars.SetAttr("_rsbfile", context.responseState.Url);

                    if (block.info != null)
                    {
                        ctxvars.SetAttr(KeywordMatcher.Qualify(block.ToText(), "defaultprefix"), block.info.GetDefaultPrefix());
                    }

                    DataRecord vars2 = context.PeekMeta();
                    ctxvars.LinkTo(vars2);

                    context.Run(lang, (DataRecord)null, (IEventTarget)null, (DataRecord)null, ctxvars);

                    // The cache is finished without an exception only after the executor returns
                    // normally.
                    if (block.cache != null)
                    {
                        block.cache.Finish(context, null);
                    }
                }
                catch (Exception ex)
                {
                    if (block.cache != null)
                    {
                        block.cache.Finish(context, ex);
                    }

                    throw;
                }
                finally
                {
                    block.ExecuteFinally(context);
                }
            }
        }

        /// <summary>
        /// A configured delegate replaces the tree walk entirely. Otherwise, each child node's
        /// builder appends in document order, and nodes without a builder are skipped. Nodes that
        /// WriteExpression removed, such as catch and info, are no longer among the children.
        /// </summary>
        protected internal void ExecuteChildren(RequestContext context)
        {
            if (this.execAction != null)
            {
                this.execAction(context);
                return;
            }
            if (this.scriptNode == null)
            {
                return;
            }
            IReadable children = this.scriptNode.GetChildren().Iterator();

            while (children.HasValue())
            {
                IScriptBuilder sourceElement = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;

                if (sourceElement != null)
                {
                    sourceElement.Append(context);
                }
            }
        }

        /// <summary>
        /// The delegate takes precedence; if neither it nor a finally block exists, nothing
        /// happens.
        /// </summary>
        protected internal void ExecuteFinally(RequestContext context)
        {
            if (this.finallyAction != null)
            {
                this.finallyAction(context);
                return;
            }
            if (this.finallyBlock != null)
            {
                this.finallyBlock.Append(context);
            }
        }

        /// <summary>
        /// The delegate's result is returned as it is. On the tree path, an exception that no catch
        /// block claims is thrown again, so that path returns only true. Each catch block receives
        /// the pending exception before Append, because its result is read right after it runs.
        /// </summary>
        protected internal bool HandleException(MirorelException ex, RequestContext context)
        {
            if (this.exceptionHandler != null)
            {
                return this.exceptionHandler(ex, context);
            }

            bool handled = false;

            for (int i = 0; i < this.catchBlocks.Size(); i++)
            {
                CatchBlock catchBlock = (CatchBlock)this.catchBlocks.Get(i);
                catchBlock.SetPendingException(ex);

                catchBlock.Append(context);

                if (handled = catchBlock.HasCaughtException())
                {
                    break;
                }
            }

            if (!handled)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Recurses through parents that are script blocks before adding its own entry, so
        /// ancestors' includes come first; an outer js include A and an inner js include B yield
        /// AB.
        /// </summary>
        private void AppendIncludes(TextBuilder list, string type)
        {
            if (scriptNode.GetParent() != null)
            {
                ElementNode parentNode = scriptNode.GetParent();

                if (parentNode.ScriptBuilder != null && parentNode.ScriptBuilder is ScriptBlock)
                {
                    ScriptBlock scriptElem = (ScriptBlock)parentNode.ScriptBuilder;

                    scriptElem.AppendIncludes(list, type);
                }
            }
            // A block with no include for the requested language adds nothing, and the recursion
            // still collects its ancestors' entries.
            if (this.includes.Get(type) != null)
            {
                list.Append((string)this.includes.Get(type));
            }
        }

        /// <summary>
        /// When this block has no cache and exactly one child node that is a script block, that
        /// child's cache is returned, following such chains downward; a block without a node
        /// returns null.
        /// </summary>
        public CacheTag GetCache()
        {
            if (scriptNode == null)
            {
                return null;
            }

            ObjectList3 elements = scriptNode.GetChildren();

            if (this.cache == null && elements.Size() == 1 && ((ElementNode)elements.Get(0)).ScriptBuilder is ScriptBlock)
            {
                return ((ScriptBlock)((ElementNode)elements.Get(0)).ScriptBuilder).GetCache();
            }

            return this.cache;
        }

        /// <summary>
        /// Delegates like GetCache, but only when this block has no info. It then rebuilds this
        /// block's info methods from Children on every call, overwriting the previous value, with
        /// an empty string when no child has methods.
        /// </summary>
        public OperationInfo GetInfo()
        {
            if (scriptNode != null)
            {
                ObjectList3 elements = scriptNode.GetChildren();

                if (this.info == null && elements.Size() == 1 && ((ElementNode)elements.Get(0)).ScriptBuilder is ScriptBlock)
                {
                    return ((ScriptBlock)((ElementNode)elements.Get(0)).ScriptBuilder).GetInfo();
                }

                string st = "";

                // Setup the methods list (for folders)...
                for (int i = 0; i < this.Children.Size(); i++)
                {
                    ScriptBlock m = (ScriptBlock)this.Children.Get(i);

                    if (m.methods != null && !m.methods.Equals(""))
                    {
                        if (!st.Equals(""))
                        {
                            st += ", ";
                        }

                        st += m.methods;
                    }
                }
                if (this.info != null)
                {
                    this.info.SetMethods(st);
                }
            }

            return this.info;
        }

        public string GetSourcePath()
        {
            return this.sourcePath;
        }

        /// <summary>
        /// Called for each child node while parsing. Catch, info, cache, page operation and finally
        /// nodes are removed from the node's children, so ExecuteChildren and the code writers skip
        /// them. Nested script blocks and include directives stay in the tree. A second info, cache
        /// or finally raises an error.
        /// </summary>
        public void WriteExpression(ElementNode node)
        {
            if (node.ScriptBuilder is CatchBlock)
            {
                // Removing the node keeps the catch body out of the normal child walk, so it runs
                // only through HandleException.
                this.scriptNode.RemoveChild(node);

                this.catchBlocks.Append(node.ScriptBuilder);
                return;
            }
            if (node.ScriptBuilder is InfoCommand)
            {
                // First pass info...
                if (this.info == null)
                {
                    this.info = ((InfoCommand)node.ScriptBuilder).GetResult();

                    // Info that restricts by user or role becomes a directive built with the
                    // block's current path, and AddDirective keeps it only if its Mode is 0.
                    if (this.info != null && (!MirorelHelpers.IsEmpty(this.info.RestrictUser) || !MirorelHelpers.IsEmpty(this.info.RestrictRole)))
                    {
                        AddDirective(new PageOperation(this.info.RestrictUser, this.info.RestrictRole, GetPath()));
                    }
                }
                else
                {
                    throw new ScriptException(this.ToText(), KeywordMatcher.Qualify(this.ToText(), "info") + " can not be repeated within a " + this.ToText() + " section.", this.scriptNode);
                }

                this.scriptNode.RemoveChild(node);
                return;
            }
            if (node.ScriptBuilder is ScriptBlock)
            {
                ScriptBlock m = (ScriptBlock)node.ScriptBuilder;

                // Nested blocks stay in the tree, so they still execute as ordinary children and
                // are written by the code writers.
                this.Children.Append(m);
                return;
            }
            if (node.ScriptBuilder is CacheTag)
            {
                // First pass caches...
                if (this.cache == null)
                {
                    this.cache = (CacheTag)node.ScriptBuilder;
                }
                else
                {
                    throw new ScriptException(this.ToText(), KeywordMatcher.Qualify(this.ToText(), "cache") + " can not be repeated within a " + this.ToText() + " section.", this.scriptNode);
                }

                this.scriptNode.RemoveChild(node);
                return;
            }
            if (node.ScriptBuilder is PageOperation)
            {
                AddDirective((PageOperation)node.ScriptBuilder);

                this.scriptNode.RemoveChild(node);
                return;
            }
            if (node.ScriptBuilder is FinallyBlock)
            {
                if (this.finallyBlock == null)
                {
                    this.finallyBlock = (FinallyBlock)node.ScriptBuilder;
                }
                else
                {
                    throw new ScriptException(this.ToText(), KeywordMatcher.Qualify(this.ToText(), "finally") + " can not be repeated within a " + this.ToText() + " section.", this.scriptNode);
                }

                this.scriptNode.RemoveChild(node);
                return;
            }
            if (node.ScriptBuilder is IncludeDirective)
            {
                IncludeDirective op_code = (IncludeDirective)node.ScriptBuilder;
                string type = op_code.GetLanguage();

                // Includes without a language, or whose source reads as null, are ignored.
                if (type != null)
                {
                    string script = op_code.ReadSource();

                    if (script != null)
                    {
                        if (this.includes.ContainsKey(type))
                        {
                            // A second include for the same language is appended to the first, so
                            // js includes a then b yield ab.
                            this.includes.Put(type, (string)this.includes.Get(type) + script);
                        }
                        else
                        {
                            this.includes.Put(type, script);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same condition as GetInfo's delegation, so a wrapper collapses only when it has
        /// no info of its own; unlike GetCache, it ignores whether this block has a cache. It
        /// dereferences scriptNode, so it needs a node-backed block.
        /// </summary>
        private ScriptBlock GetSingleChild()
        {
            ObjectList3 elements = scriptNode.GetChildren();

            if (this.info == null && elements.Size() == 1 && ((ElementNode)elements.Get(0)).ScriptBuilder is ScriptBlock)
            {
                return (ScriptBlock)((ElementNode)elements.Get(0)).ScriptBuilder;
            }

            return null;
        }

        public string ToText()
        {
            return this.tagName;
        }

        /// <summary>
        /// Blocks built this way have no node, so Run lets them through the operation gate, and
        /// ExecuteChildren does nothing unless an exec delegate is given.
        /// </summary>
        public ScriptBlock(string className, string method, string lang, string js, string operation) : this(className, method, lang, js, operation, (RecordAction)null, (RowFilterHandler)null, (RecordAction)null)
        {
        }

        /// <summary>
        /// The three delegates, in order, replace the child walk, the catch handling and the
        /// finally block; the tag name is taken as given rather than from the keyword matcher.
        /// </summary>
        public ScriptBlock(string className, string method, string lang, string js, string operation, RecordAction exec, RowFilterHandler exc_handle, RecordAction final) : base()
        {
            this.tagName = className;
            this.execAction = exec;
            this.exceptionHandler = exc_handle;
            this.finallyAction = final;
            this.methods = method;
            this.Language = lang;
            this.scriptText = js;
            this.Operation = operation;
        }

        /// <summary>
        /// Info set before the first Run counts as declared, because hasDeclaredInfo is still true
        /// then and input preparation will use it.
        /// </summary>
        public void SetInfo(OperationInfo parse)
        {
            this.info = parse;
        }

        public void SetCache(CacheTag cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// Dispatches on the builder's runtime type; any other builder gets ThrowUnsupported with
        /// the tag name.
        /// </summary>
        public void AppendClause(CodeBuilder writer)
        {
            if (writer is DefaultCodeBuilder defaultBuilder)
            {
                WriteDefault(defaultBuilder);
            }
            else if (writer is AspxCodeBuilder aspxBuilder)
            {
                WriteCSharp(aspxBuilder);
            }
            else if (writer is JspCodeBuilder jspBuilder)
            {
                WriteJava(jspBuilder);
            }
            else
            {
                writer.ThrowUnsupported(ToText());
            }
        }

        /// <summary>
        /// Wrapper blocks defer to their single child. The emitted statements declare the block
        /// object, copy the file and working directory, attach info, cache and directives, and
        /// finally call Exec with the current context variable.
        /// </summary>
        private void WriteDefault(DefaultCodeBuilder writer)
        {
            ScriptBlock s = this.GetSingleChild();

            if (s != null)
            {
                s.WriteDefault(writer);
                return;
            }

            writer.Comment(ToText()).NewLine();

            // The declaration passes the tag name, methods, language, script text and operation,
            // the same five values the super call in WriteClassConstructor uses.
            string name = writer.DeclareVariable("MIRORELRootKeyWord", new object[] { ToText(), this.methods, this.Language, this.scriptText, this.Operation });

            if (scriptNode.GetChildren().Size() > 0 || this.catchBlocks.Size() > 0 || this.finallyBlock != null)
            {
                // The three bodies are written in this order because each fills one argument
                // position after the five settings, and a missing body writes its own null slot;
                // the else branch writes all three nulls at once.
                writer.Truncate(1).Write("/*@*/) {/*@*/").NewLine().IndentIn();

                WriteExec(writer, true);
                WriteProcessException(writer, true);
                WriteExecFinally(writer, true);

                writer.IndentOut().Write("/*@*/}/*@*//*#)#*/");
            }
            else
            {
                writer.Truncate(1).Write("/*#, null, null, null#*/)");
            }

            writer.EndStatement();

            writer.Write(name).Write(".setFileBeingParsed(getFileBeingParsed())").EndStatement();
            writer.Write(name).Write(".setWorkingDirectory(getWorkingDirectory())").EndStatement();

            // GetInfo also rebuilds the info's methods from Children before WriteInfo serializes
            // them.
            if (this.GetInfo() != null)
            {
                this.WriteInfo(writer, name);
            }

            if (this.cache != null)
            {
                WriteCache(writer, name);
            }

            if (this.allowDirectives.Size() > 0)
            {
                this.WriteAllowDirectives(writer, name);
            }

            // Exec is emitted last, after the info, cache and directives have been set on the
            // variable.
            writer.WriteFormat("MIRORELRootKeyWord.Exec({0}, {1})", new string[] { name, writer.CurrentContextVariable() }).EndStatement();
        }

        /// <summary>
        /// The generated body is guarded by an if over the block's methods; get,post yields two
        /// Equals tests joined by ||. The body is written inline, without an Execute wrapper.
        /// </summary>
        private void WriteCSharp(AspxCodeBuilder writer)
        {
            if (!StringUtil.IsNullOrEmpty(this.methods))
            {
                string[] sts = StringHelper.Split(this.methods, ",");

                if (sts != null && sts.Length != 0)
                {
                    writer.Write("if (");

                    for (int i = 0; i < sts.Length; i++)
                    {
                        if (i > 0)
                        {
                            writer.NewLine().Write(" || ");
                        }

                        // Each method is uppercased before it is embedded, and the emitted
                        // comparison ignores case as well.
                        writer.Write("Request.HttpMethod.Equals(\"" + sts[i].ToUpper() + "\", StringComparison.InvariantCultureIgnoreCase)");
                    }

                    writer.Write(") {").NewLine().IndentIn();
                }
            }

            WriteCSharpExecute(writer, true);
            if (!StringUtil.IsNullOrEmpty(this.methods))
            {
                writer.IndentOut().Write("}").NewLine();
            }
        }

        /// <summary>
        /// Java form of WriteCSharp, which tests request.getMethod() with equalsIgnoreCase for each
        /// uppercased method and writes the body inline.
        /// </summary>
        private void WriteJava(JspCodeBuilder writer)
        {
            if (!StringUtil.IsNullOrEmpty(this.methods))
            {
                string[] sts = StringHelper.Split(this.methods, ",");

                if (sts != null && sts.Length != 0)
                {
                    writer.Write("if (");

                    for (int i = 0; i < sts.Length; i++)
                    {
                        if (i > 0)
                        {
                            writer.NewLine().Write(" || ");
                        }

                        writer.Write("request.getMethod().equalsIgnoreCase(\"" + sts[i].ToUpper() + "\")");
                    }

                    writer.Write(") {").NewLine().IndentIn();
                }
            }

            WriteJavaExecute(writer, true);
            if (!StringUtil.IsNullOrEmpty(this.methods))
            {
                writer.IndentOut().Write("}").NewLine();
            }
        }

        /// <summary>
        /// Emits a constructor for a generated class whose super call passes the five settings,
        /// then applies info, cache and directives to this. Wrapper blocks defer to their single
        /// child, so the constructor reflects the innermost block of such a chain.
        /// </summary>
        public void WriteClassConstructor(DefaultCodeBuilder writer, string name)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteClassConstructor(writer, name);
                return;
            }

            writer.WriteFormat("public /*@*/{0}/*@*//*#{0}#*/() throws MIRORELException ", new string[] { name }).Write("{").NewLine().IndentIn();

            writer.WriteConstructorCall("super", new object[] { ToText(), this.methods, this.Language, this.scriptText, this.Operation }).EndStatement();

            if (this.GetInfo() != null)
            {
                this.WriteInfo(writer, "this");
            }

            if (this.cache != null)
            {
                WriteCache(writer, "this");
            }

            if (this.allowDirectives.Size() > 0)
            {
                this.WriteAllowDirectives(writer, "this");
            }

            writer.IndentOut().Write("}").NewLine().NewLine();
        }

        /// <summary>
        /// After collapsing wrappers, the C# info calls are written for the innermost block.
        /// </summary>
        public void WriteCSharpCallInfo(AspxCodeBuilder writer, string className)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteCSharpCallInfo(writer, className);
                return;
            }
            WriteCSharpInfo(writer, className);
        }

        /// <summary>
        /// After collapsing wrappers, the Java info calls are written for the innermost block.
        /// </summary>
        public void WriteJavaCallInfo(JspCodeBuilder writer, string className)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteJavaCallInfo(writer, className);
                return;
            }
            WriteJavaInfo(writer, className);
        }

        /// <summary>
        /// Writes an exec body only when the node has children. Inline, it writes the delegate
        /// marker and opens a fresh context variable, released after the closing brace; otherwise
        /// it writes an override. Without children, an inline call writes a null slot and a
        /// non-inline call writes nothing.
        /// </summary>
        public void WriteExec(DefaultCodeBuilder writer, bool inline)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteExec(writer, inline);
                return;
            }

            ObjectList3 elements = scriptNode.GetChildren();

            if (elements.Size() > 0)
            {
                if (inline)
                {
                    writer.Write("/*#, delegate#*//*@*/");
                }
                else
                {
                    writer.Write("/*#override#*/").NewLine();
                }

                writer.Write("protected void exec");

                if (inline)
                {
                    writer.Write("/*@*/");
                    writer.NextContextVariable();
                }

                writer.Write("(MIRORELIntContext ");

                writer.WriteCurrentVariable().Write(") throws MIRORELException {").NewLine().IndentIn();

                // Request checks are emitted only for the override form, and inline delegates do
                // not get them.
                if (!inline)
                {
                    // The CSRF check is emitted only when info exists and its PreventCSRF option,
                    // which defaults to true, equals true ignoring case. The emitted code sets
                    // status 403 and returns when the referer is empty or lacks :// followed by
                    // the host, but only while at most one script is executing.
                    string csrf = this.info != null ? this.info.GetCompileOptionOrDefault("PreventCSRF", "true") : "true";

                    if (this.info != null && StringHelper.EqualsIgnoreCase(csrf, "true"))
                    {
                        // Perform a naive check...
                        writer.Write("MIRORELHttpContext context = WebHttpContext.current();\n" + "    if (context != null && ctx.eitem.executingScript.size() <= 1) {\n" + "      MIRORELHttpRequest request = context.getRequest();\n" + "      if (request != null) {\n" + "        String referer = request.getHeaderValue(\"referer\");\n" + "        String host = request.getHeaderValue(\"host\");\n" + "        if (CRSBUtils.isNullOrEmpty(referer) || !referer.contains(\"://\" + (host == null ? \"\" : host))) {\n" + "          MIRORELHttpResponse response = context.getResponse();\n" + "          if (response != null) {\n" + "            response.setStatusCode(403);\n" + "          }\n" + "          return;\n" + "        }\n" + "      }\n" + "    }");

                        writer.NewLine();
                    }

                    // The header takes the option's value, which defaults to SAMEORIGIN. Info with
                    // an empty value or Any suppresses it, while a block without info gets
                    // SAMEORIGIN whenever this branch runs.
                    string xfo = this.info != null ? this.info.GetCompileOptionOrDefault("X-Frame-Options", "SAMEORIGIN") : "SAMEORIGIN";

                    if (this.info == null || (!MirorelHelpers.IsEmpty(xfo) && !StringHelper.EqualsIgnoreCase(xfo, "Any")))
                    {
                        writer.Write("MIRORELHttpContext context2 = WebHttpContext.current();\n" + "    if (context2 != null && ctx.eitem.executingScript.size() <= 1) {\n" + "      MIRORELHttpResponse response = context2.getResponse();\n" + "      response.appendHeader(\"X-Frame-Options\", \"" + xfo + "\");\n" + "    }");

                        writer.NewLine();
                    }
                }

                // Each child builder then writes its own clause into the body, in document order.
                IReadable children = elements.Iterator();

                while (children.HasValue())
                {
                    IScriptBuilder sourceElement = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;

                    if (sourceElement != null)
                    {
                        sourceElement.AppendClause(writer);
                    }
                }

                writer.IndentOut().Write("}").NewLine().NewLine();

                if (inline)
                {
                    writer.ReleaseContextVariable();
                }
            }
            else
            {
                if (inline)
                {
                    writer.Write("/*#, null#*/");
                }
            }
        }

        /// <summary>
        /// Non-inline, the children are wrapped in an Execute call on the current context variable,
        /// keyed by the source file name, with a delegate that takes a new context variable
        /// released before the closing brace. Inline, only the children's clauses are written.
        /// </summary>
        public void WriteCSharpExecute(AspxCodeBuilder writer, bool inline)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteCSharpExecute(writer, inline);
                return;
            }

            if (!inline)
            {
                writer.Write(writer.CurrentContextVariable()).Write(".Execute(\"" + MirorelHelpers.GetFileName(this.sourcePath) + "\", delegate(MIRORELContext ").Write(writer.NextContextVariable()).Write(") {").NewLine().IndentIn();
            }

            IReadable children = scriptNode.GetChildren().Iterator();

            while (children.HasValue())
            {
                IScriptBuilder sourceElement = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;

                if (sourceElement != null)
                {
                    sourceElement.AppendClause(writer);
                }
            }

            if (!inline)
            {
                writer.ReleaseContextVariable();

                writer.IndentOut().Write("})").EndStatement();
            }
        }

        /// <summary>
        /// Java form of WriteCSharpExecute. Non-inline, it wraps the children in an anonymous
        /// callback object whose callback method declares the new context variable, so two closing
        /// lines end it.
        /// </summary>
        public void WriteJavaExecute(JspCodeBuilder writer, bool inline)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteJavaExecute(writer, inline);
                return;
            }

            if (!inline)
            {
                writer.Write(writer.CurrentContextVariable()).Write(".execute(\"" + MirorelHelpers.GetFileName(sourcePath) + "\", new MIRORELCallback() {").NewLine().IndentIn();

                writer.Write("public void callback(MIRORELContext ").Write(writer.NextContextVariable()).Write(") throws Exception {").NewLine().IndentIn();
            }

            IReadable children = this.scriptNode.GetChildren().Iterator();

            while (children.HasValue())
            {
                IScriptBuilder sourceElement = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;

                if (sourceElement != null)
                {
                    sourceElement.AppendClause(writer);
                }
            }

            if (!inline)
            {
                writer.ReleaseContextVariable();

                writer.IndentOut().Write("}").NewLine();

                writer.IndentOut().Write("})").EndStatement();
            }
        }

        /// <summary>
        /// Emits processException to match HandleException. A caughtEx flag starts false, each
        /// catch block writes its clause, and the generated code throws the exception variable
        /// again when the flag is still false, otherwise returning true. Inline, it uses the same
        /// delegate-slot pattern as WriteExec.
        /// </summary>
        public void WriteProcessException(DefaultCodeBuilder writer, bool inline)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteProcessException(writer, inline);
                return;
            }

            if (this.catchBlocks.Size() > 0)
            {
                if (inline)
                {
                    writer.Write("/*#, delegate#*//*@*/");
                }
                else
                {
                    writer.Write("/*#override#*/").NewLine();
                }

                writer.Write("protected boolean processException");

                if (inline)
                {
                    writer.Write("/*@*/");
                    writer.NextContextVariable();
                }

                // The exr and caughtEx names come from NewVariableName, are looked up again
                // through ResolveVariable for the final throw, and are released once the method is
                // closed.
                writer.Write("(MIRORELException " + writer.NewVariableName("exr") + ", MIRORELIntContext ");

                writer.WriteCurrentVariable().Write(") throws MIRORELException {").NewLine().IndentIn();

                writer.Write("boolean ").Write(writer.NewVariableName("caughtEx")).Write(" = false").EndStatement();

                // The catch clauses are written between conditional markers, while the flag test
                // and return stay outside them.
                writer.Write("/*##if !OFFICE365#*/").NewLine();

                for (int i = 0; i < this.catchBlocks.Size(); i++)
                {
                    ((CatchBlock)this.catchBlocks.Get(i)).AppendClause(writer);
                }

                writer.Write("/*##endif#*/").NewLine();

                writer.Write("if(!").Write(writer.ResolveVariable("caughtEx")).Write(") throw ").Write(writer.ResolveVariable("exr")).EndStatement();

                writer.Write("return true").EndStatement();

                writer.IndentOut().Write("}").NewLine().NewLine();

                writer.ReleaseVariable("caughtEx");
                writer.ReleaseVariable("exr");

                if (inline)
                {
                    writer.ReleaseContextVariable();
                }
            }
            else
            {
                if (inline)
                {
                    writer.Write("/*#, null#*/");
                }
            }
        }

        /// <summary>
        /// Applies the slot pattern of WriteExec to the finally block: a delegate or an override
        /// when one exists, and a null slot inline when none does.
        /// </summary>
        public void WriteExecFinally(DefaultCodeBuilder writer, bool inline)
        {
            ScriptBlock parent = this.GetSingleChild();

            if (parent != null)
            {
                parent.WriteExecFinally(writer, inline);
                return;
            }

            if (this.finallyBlock != null)
            {
                if (inline)
                {
                    writer.Write("/*#, delegate#*//*@*/");
                }
                else
                {
                    writer.Write("/*#override#*/").NewLine();
                }

                writer.Write("protected void execFinally");

                if (inline)
                {
                    writer.Write("/*@*/");
                    writer.NextContextVariable();
                }

                writer.Write("(MIRORELIntContext ");

                writer.WriteCurrentVariable().Write(") throws MIRORELException {").NewLine().IndentIn();

                this.finallyBlock.AppendClause(writer);

                writer.IndentOut().Write("}").NewLine().NewLine();

                if (inline)
                {
                    writer.ReleaseContextVariable();
                }
            }
            else
            {
                if (inline)
                {
                    writer.Write("/*#, null#*/");
                }
            }
        }

        /// <summary>
        /// Declares an info object from the info and operation names, enables default validation,
        /// loads the serialized info document and the methods string, and attaches the object to
        /// obj_name. Wrappers are collapsed before this runs, so GetInfo here tests this block's
        /// own info, which is then read directly.
        /// </summary>
        private void WriteInfo(DefaultCodeBuilder writer, string obj_name)
        {
            if (this.GetInfo() != null)
            {
                string var_info = writer.DeclareVariable("MIRORELInfoImpl", new object[] { this.info.GetInfoName(), this.info.GetOperationName() });
                writer.EndStatement();

                writer.Write(var_info).Write(".setDefaultValidate(true)").EndStatement();
                writer.Write(var_info).Write(".deserializeFromString(").WriteStringLiteral(this.info.BuildInfoDocument()).Write(")").EndStatement();
                writer.Write(var_info).Write(".setMethods(").WriteStringLiteral(this.info.GetMethods()).Write(")").EndStatement();
                writer.WriteFormat("{0}.setInfo({1})", new string[] { obj_name, var_info }).EndStatement();
            }
        }

        /// <summary>
        /// The suffix after the last dot of className selects the call and is stripped from the
        /// name. Orders.rsd gives SetTableInfo for Orders, the other accepted suffix gives
        /// SetSpInfo, and any other suffix throws. A name with no dot, or ending in a dot, is
        /// treated as rsd.
        /// </summary>
        private void WriteCSharpInfo(AspxCodeBuilder writer, string className)
        {
            if (this.GetInfo() != null)
            {
                string t = "rsd";

                // Remove the table type
                int pref_idx = className.LastIndexOf('.');
                if (pref_idx > -1)
                {
                    if (className.Length > pref_idx + 1)
                    {
                        t = StringHelper.Substring(className, pref_idx + 1);
                    }

                    className = StringHelper.Substring(className, 0, pref_idx);
                }

                if (MirorelHelpers.EqualsIgnoreCase(t, "rsd"))
                {
                    // Info values go into the call in the order title, connection, methods,
                    // restricted user, restricted role and description.
                    writer.Write(writer.CurrentContextVariable()).Write(".SetTableInfo(\"").Write(className).Write("\", \"").Write(this.info.Title).Write("\", \"").Write(this.info.Connection).Write("\", \"").Write(this.info.Methods).Write("\", \"").Write(this.info.RestrictUser).Write("\", \"").Write(this.info.RestrictRole).Write("\", \"").Write(this.info.Description).Write("\")").EndStatement();
                }
                else if (MirorelHelpers.EqualsIgnoreCase(t, "mirorel"))
                {
                    writer.Write(writer.CurrentContextVariable()).Write(".SetSpInfo(\"").Write(className).Write("\", \"").Write(this.info.Title).Write("\", \"").Write(this.info.Connection).Write("\", \"").Write(this.info.Methods).Write("\", \"").Write(this.info.RestrictUser).Write("\", \"").Write(this.info.RestrictRole).Write("\", \"").Write(this.info.Description).Write("\")").EndStatement();
                }
                else
                {
                    throw new MirorelException("compileInfo", "Unsupported type [" + t + "].");
                }

                // A column entry is written for each attribute with a non-empty alias. The hint
                // falls back to the alias, and the two flags are written as lowercase true or
                // false.
                for (int x = 0; x < this.info.Attributes.Size(); x++)
                {
                    QueryOptions col = (QueryOptions)this.info.Attributes.Get(x);

                    if (col != null && !MirorelHelpers.IsEmpty(col.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".SetColumnInfo(\"").Write(className).Write("\", \"").Write(col.Alias).Write("\", \"").Write(MirorelHelpers.IsEmpty(col.Hint) ? col.Alias : col.Hint).Write("\", ");

                        // Set Properties.
                        writer.Write((col.IsGrouped.ToString() ?? "").ToLower()).Write(", \"").Write(col.Schema).Write("\", ").Write(col.Separator ?? "").Write(", ").Write((col.Enabled.ToString() ?? "").ToLower()).Write(", \"").Write(col.Prefix).Write("\")").EndStatement();
                    }
                }

                // Inputs and outputs follow the same rule, skipping null entries and entries whose
                // alias is empty.
                for (int x = 0; x < this.info.Inputs.Size(); x++)
                {
                    QueryOptions inp = (QueryOptions)this.info.Inputs.Get(x);

                    if (inp != null && !MirorelHelpers.IsEmpty(inp.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".SetInputInfo(\"").Write(className).Write("\", \"").Write(inp.Alias).Write("\", \"").Write(inp.Schema).Write("\", \"").Write(inp.Prefix).Write("\")").EndStatement();
                    }
                }

                for (int x = 0; x < this.info.Outputs.Size(); x++)
                {
                    QueryOptions outp = (QueryOptions)this.info.Outputs.Get(x);

                    if (outp != null && !MirorelHelpers.IsEmpty(outp.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".SetOutputInfo(\"").Write(className).Write("\", \"").Write(outp.Alias).Write("\", \"").Write(outp.Schema).Write("\", \"").Write(outp.Prefix).Write("\")").EndStatement();
                    }
                }
            }
        }

        /// <summary>
        /// Java form of WriteCSharpInfo with lowercase method names in the emitted calls; suffix
        /// handling, argument order and the skipping rules are the same.
        /// </summary>
        private void WriteJavaInfo(JspCodeBuilder writer, string className)
        {
            if (this.GetInfo() != null)
            {
                string t = "rsd";

                // Remove the table type
                int pref_idx = className.LastIndexOf('.');
                if (pref_idx > -1)
                {
                    if (className.Length > pref_idx + 1)
                    {
                        t = StringHelper.Substring(className, pref_idx + 1);
                    }

                    className = StringHelper.Substring(className, 0, pref_idx);
                }

                if (MirorelHelpers.EqualsIgnoreCase(t, "rsd"))
                {
                    writer.Write(writer.CurrentContextVariable()).Write(".setTableInfo(\"").Write(className).Write("\", \"").Write(this.info.Title).Write("\", \"").Write(this.info.Connection).Write("\", \"").Write(this.info.Methods).Write("\", \"").Write(this.info.RestrictUser).Write("\", \"").Write(this.info.RestrictRole).Write("\", \"").Write(this.info.Description).Write("\")").EndStatement();
                }
                else if (MirorelHelpers.EqualsIgnoreCase(t, "mirorel"))
                {
                    writer.Write(writer.CurrentContextVariable()).Write(".setSpInfo(\"").Write(className).Write("\", \"").Write(this.info.Title).Write("\", \"").Write(this.info.Connection).Write("\", \"").Write(this.info.Methods).Write("\", \"").Write(this.info.RestrictUser).Write("\", \"").Write(this.info.RestrictRole).Write("\", \"").Write(this.info.Description).Write("\")").EndStatement();
                }
                else
                {
                    throw new MirorelException("compileInfo", "Unsupported type [" + t + "].");
                }

                for (int x = 0; x < this.info.Attributes.Size(); x++)
                {
                    QueryOptions col = (QueryOptions)this.info.Attributes.Get(x);

                    if (col != null && !MirorelHelpers.IsEmpty(col.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".setColumnInfo(\"").Write(className).Write("\", \"").Write(col.Alias).Write("\", \"").Write(MirorelHelpers.IsEmpty(col.Hint) ? col.Alias : col.Hint).Write("\", ");

                        // Set Properties.
                        writer.Write((col.IsGrouped.ToString() ?? "").ToLower()).Write(", \"").Write(col.Schema).Write("\", ").Write(col.Separator ?? "").Write(", ").Write((col.Enabled.ToString() ?? "").ToLower()).Write(", \"").Write(col.Prefix).Write("\")").EndStatement();
                    }
                }

                for (int x = 0; x < this.info.Inputs.Size(); x++)
                {
                    QueryOptions inp = (QueryOptions)this.info.Inputs.Get(x);

                    if (inp != null && !MirorelHelpers.IsEmpty(inp.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".setInputInfo(\"").Write(className).Write("\", \"").Write(inp.Alias).Write("\", \"").Write(inp.Schema).Write("\", \"").Write(inp.Prefix).Write("\")").EndStatement();
                    }
                }

                for (int x = 0; x < this.info.Outputs.Size(); x++)
                {
                    QueryOptions outp = (QueryOptions)this.info.Outputs.Get(x);

                    if (outp != null && !MirorelHelpers.IsEmpty(outp.Alias))
                    {
                        writer.Write(writer.CurrentContextVariable()).Write(".setOutputInfo(\"").Write(className).Write("\", \"").Write(outp.Alias).Write("\", \"").Write(outp.Schema).Write("\", \"").Write(outp.Prefix).Write("\")").EndStatement();
                    }
                }
            }
        }

        /// <summary>
        /// CompileToString writes the cache setup and returns the name that is passed to setCache.
        /// </summary>
        private void WriteCache(DefaultCodeBuilder writer, string name)
        {
            if (this.cache != null)
            {
                string tname = this.cache.CompileToString(writer);
                writer.WriteFormat("{0}.setCache({1})", new string[] { name, tname }).EndStatement();
            }
        }

        /// <summary>
        /// Each directive writes its own initialization through CompileInit, and the returned name
        /// is added to the object in list order.
        /// </summary>
        private void WriteAllowDirectives(DefaultCodeBuilder writer, string name)
        {
            IReadable directives = this.allowDirectives.Iterator();

            while (directives.HasValue())
            {
                PageOperation allowDirective = (PageOperation)directives.GetValueObject();

                string tname = allowDirective.CompileInit(writer);
                writer.WriteFormat("{0}.addAllowDirective({1})", new string[] { name, tname }).EndStatement();
            }
        }

        public string GetTag()
        {
            return this.tag;
        }

        public void SetTag(string id)
        {
            this.tag = id;
        }

        /// <summary>
        /// Returns the same value as GetSourcePath; WriteExpression uses it when it builds a
        /// directive from restricting info.
        /// </summary>
        public string GetPath()
        {
            return this.sourcePath;
        }

        /// <summary>
        /// The new path reaches the cache and the directives already in the list; directives added
        /// afterwards keep whatever path they were built with.
        /// </summary>
        public void SetSourcePath(string uri)
        {
            this.sourcePath = uri;

            if (this.cache != null)
            {
                // Set the cache file...
                this.cache.SetSourcePath(uri);
            }

            if (this.allowDirectives != null)
            {
                for (int i = 0; i < this.allowDirectives.Size(); i++)
                {
                    // Set the file..
                    ((PageOperation)this.allowDirectives.Get(i)).SetSourcePath(uri);
                }
            }
        }

        /// <summary>
        /// Keyword matcher for the script tag, shared by both constructors that derive the tag
        /// name: from the node's name, or as a prefixed name when there is no node.
        /// </summary>
        internal static KeywordMatcher ScriptTerms = new KeywordMatcher("script", "mirorel:script", "api:script", System.Array.Empty<string>());
    }
}
