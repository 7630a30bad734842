/*
 * Handles an include element that pulls another script into the current one. The constructor reads
 * the file, resolvelocal and language attributes; with resolvelocal the script is loaded during
 * parsing and becomes the parent's script builder. Otherwise Append loads the script at request
 * time through LoadSource, which prefers a precompiled class and falls back to parsing the file,
 * caches the result per instance, and runs it with its rows pushed on the request's script stack.
 * When a language is set, nothing is run at request time and the text is only available through
 * ReadSource. AppendClause emits code that builds an include keyword object and executes it.
 */
using System;

namespace App.Messaging
{
    internal sealed class IncludeDirective : IScriptBuilder
    {
        public IncludeDirective(ElementNode element)
        {
            node = element;
            name = Descriptor.GetNodeName(element);
            this.baseDirectory = node.Parser.Directory;
            bool resolveLocal = false;
            // Names beginning with file or document are matched case-insensitively, while
            // resolvelocal and language are matched by a case-sensitive prefix; only the value
            // "true", in any case, turns resolvelocal on. A repeated file attribute keeps the last
            // value.
            for (IReadable attributes = node.AttributeList.Iterator(); attributes.HasValue();)
            {
                AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
                string attributeName = attribute.GetName();
                string attributeValue = attribute.GetValue();
                if (attributeName.ToLower().StartsWith("file") || attributeName.ToLower().StartsWith("document"))
                {
                    fileName = new FormatString(attributeValue, node);
                }
                else if (attributeName.StartsWith("resolvelocal"))
                {
                    if (attributeValue.ToLower().Equals("true"))
                    {
                        resolveLocal = true;
                    }
                }
                else if (attributeName.StartsWith("language"))
                {
                    this.language = attributeValue;
                }
                else
                {
                    throw new ScriptException(ToText(), "Unknown attribute " + attributeName + ".", node);
                }
            }

            // The check uses the unevaluated attribute text, so a file value that evaluates to
            // empty only fails later.
            if (this.language != null && (fileName == null || fileName.ToString().Equals("")))
            {
                throw new ScriptException(ToText(), "The file to be included must be specified when language is set.", node);
            }
            // Loading here happens with no request, so no precompiled class is looked up and no
            // request parameter text is used; useBaseDirectory makes the parser's directory the
            // working directory of the included script.
            if (resolveLocal && this.language == null && fileName != null)
            {
                IRowSource source = LoadSource(null, fileName.ToString(), true);
                if (source != null)
                {
                    node.GetParent().ScriptBuilder = source.GetRows();
                }
            }
        }

        public void Append(RequestContext request)
        {
            // A language include is text for another consumer and produces no output here.
            if (this.language != null)
            {
                return;
            }
            request.NotifyObserver();
            request.SetStatusCode(node.StartLine);
            RunInclude(this, request);
        }

        public static void RunInclude(IncludeDirective directive, RequestContext request)
        {
            if (directive.language != null)
            {
                return;
            }
            IRowSource source = directive.LoadSource(request, directive.fileName.Evaluate(request), false);
            if (source != null)
            {
                // The depth limit is a guard against scripts including each other without end:
                // once more than 200 scripts are on the stack, the include fails instead of
                // recursing further.
                if (request.responseState.ScriptStack.Count() > 200)
                {
                    throw new ScriptException(directive.ToText(), "Unable to include file because scripts circular references.", directive.node);
                }
                request.responseState.ScriptStack.Push(source.GetRows());
                // The pop sits in finally so the stack stays balanced when the included script
                // throws, keeping the depth count correct for later includes.
                try
                {
                    source.Filter(request);
                }
                finally
                {
                    request.responseState.ScriptStack.Pop();
                }
            }
        }

        public string GetLanguage()
        {
            return language;
        }

        /// <summary>
        /// Returns the raw file text, read as UTF-8 from the base directory joined with the
        /// unevaluated file name, and keeps it in the per-instance cache under that joined path.
        /// </summary>
        public string ReadSource()
        {
            string path = MirorelHelpers.CombinePath(null, baseDirectory, fileName.ToString());
            if (cache.ContainsKey(path))
            {
                return (string)cache.Get(path);
            }
            string content = null;
            try
            {
                content = MirorelHelpers.ReadFileUtf8(null, path);
            }
            catch (MirorelException exception)
            {
                throw new ScriptException(ToText(), "Unable to read the file specified in include." + MailException.GetMessage(exception), node);
            }
            cache.Put(path, content);
            return content;
        }

        private IRowSource LoadSource(RequestContext request, string path, bool useBaseDirectory)
        {
            try
            {
                string resolvedPath = path;
                string cacheKey = path;
                if (cache.ContainsKey(cacheKey))
                {
                    return (IRowSource)cache.Get(cacheKey);
                }
                if (path != null && !path.Equals(""))
                {
                    string directory = baseDirectory;
                    if (path.StartsWith("compiled://"))
                    {
                        path = StringHelper.Substring(path, "compiled://".Length);
                    }
                    // Paths containing a tilde are resolved against the request; other paths are
                    // joined to the parser's directory. resolvedPath changes only in the tilde
                    // case and otherwise keeps the original argument.
                    if (path.IndexOf('~') != -1)
                    {
                        resolvedPath = path = MirorelHelpers.ResolveFilePath(request, path);
                    }
                    else if (directory != null)
                    {
                        path = MirorelHelpers.CombinePath(request, directory, path);
                    }
                    string sourcePath = path;
                    string workingDirectory = MirorelHelpers.GetParentDirectory(path);
                    if (useBaseDirectory)
                    {
                        workingDirectory = directory;
                    }
                    IRowSource source = null;
                    try
                    {
                        string rootPath = MirorelHelpers.NormalizeRootPath(path);
                        if (MirorelHelpers.IsEmpty(rootPath))
                        {
                            rootPath = path;
                        }
                        // The class name is built from the default namespace and class name
                        // derived from the normalized root path, falling back to the full path
                        // when normalization gives nothing.
                        string className = CodeBuilder.GetDefaultNamespace(rootPath) + "." + CodeBuilder.GetClassName(rootPath);
                        // A class precompiled from the same root path is preferred over parsing
                        // the file. Any MirorelException during this lookup is ignored, and parsing is
                        // used instead.
                        if (request != null && request.GetSchemaLookup().FindColumn(className, 5) != null)
                        {
                            source = request.GetCompiledScript(className);
                            ClassResource.SetLocation(request, source, baseDirectory, resolvedPath);
                        }
                    }
                    catch (MirorelException)
                    {
                    }
                    if (source == null)
                    {
                        ScriptCompiler compiler = null;
                        // Script text supplied by the request under the source path takes
                        // precedence over reading the file from disk.
                        string content = request != null ? request.GetParamText(sourcePath) : null;
                        if (content != null)
                        {
                            compiler = new ScriptCompiler((string)null);
                            compiler.ParseScript(workingDirectory, sourcePath, content, null, null);
                        }
                        else
                        {
                            compiler = new ScriptCompiler(sourcePath, workingDirectory);
                            compiler.LoadFile();
                        }
                        source = compiler;
                        // Attaching the compiled root under this element links the included tree
                        // into the including document; the second constructor leaves node null, so
                        // nothing is attached then.
                        if (node != null)
                        {
                            node.AppendChild(compiler.rootNode);
                            compiler.rootNode.SetParent(node);
                        }

                    }
                    if (source != null)
                    {
                        cache.Put(cacheKey, source);
                        return source;
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure, including ones from the compiler, is wrapped with the path as it
                // stood at that moment, which may already be resolved.
                throw new ScriptException(ToText(), "Could not include file " + path + ". " + MailException.GetMessage(exception), node);
            }
            return null;
        }

        public string ToText()
        {
            return name;
        }

        /// <summary>
        /// Builds a directive without an element, with no attribute checks; a null file leaves
        /// fileName null.
        /// </summary>
        public IncludeDirective(string name, string file, string language, string baseDirectory)
        {
            this.name = name;
            if (file != null)
            {
                fileName = new FormatString(file, null);
            }
            this.language = language;
            this.baseDirectory = baseDirectory;
        }

        /// <summary>
        /// Only DefaultCodeBuilder can emit an include; any other builder gets an
        /// unsupported-element error.
        /// </summary>
        public void AppendClause(CodeBuilder builder)
        {
            if (builder is DefaultCodeBuilder)
            {
                WriteCode((DefaultCodeBuilder)builder);
                return;
            }
            builder.ThrowUnsupported(ToText());
        }

        private void WriteCode(DefaultCodeBuilder builder)
        {
            if (node != null)
            {
                builder.CommentFormatted(node).NewLine();
            }
            // The emitted statement passes the name, file name, language and the text
            // getWorkingDirectory() to the keyword constructor, then the current variable, to
            // Exec.
            builder.Write("MIRORELIncludeKeyWord").Write(".Exec(");
            builder.WriteConstructorCall("MIRORELIncludeKeyWord", new object[] { ToText(), fileName, language, "getWorkingDirectory()" }).Write(", ");
            builder.WriteCurrentVariable().Write(")").EndStatement();
        }

        private string name;

        private ElementNode node;

        private FormatString fileName;

        private string language;

        private string baseDirectory;

        /// <summary>
        /// One map holds both cached file text from ReadSource and cached row sources from
        /// LoadSource, keyed by their respective paths.
        /// </summary>
        private PropertyMap cache = new PropertyMap();

        internal static KeywordMatcher Descriptor = new KeywordMatcher("include", "mirorel:include", "api:include", new string[] {

        });
    }
}
