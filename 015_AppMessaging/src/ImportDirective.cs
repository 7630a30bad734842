/*
 * Reads an import element's attributes once, at parse time, into format strings, and at request
 * time turns them into a registration on the request's schema lookup. The constructor accepts only
 * the lib, prefix and ns attributes and insists on lib, and on ns whenever prefix is given. Append
 * evaluates lib against the request, looks for a matching file in a fixed order of directories,
 * and registers the resulting path with the evaluated namespace and prefix. Code generation is not
 * supported and always throws through the builder.
 */
using System;

namespace App.Messaging
{
    internal sealed class ImportDirective : IScriptBuilder
    {
        public ImportDirective(ElementNode node)
        {
            context = node;
            name = ImportDescriptor.GetNodeName(node);
            baseDirectory = context.Parser.Directory;
            OperationFactory.CreateOperation(node.GetParent());
            // Attribute names are compared case-insensitively; a repeated attribute overwrites the
            // earlier value, and any name other than lib, prefix or ns stops parsing with an
            // exception.
            for (IReadable attributes = context.AttributeList.Iterator(); attributes.HasValue();)
            {
                AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
                string attributeName = attribute.GetName();
                string attributeValue = attribute.GetValue();
                if (StringHelper.EqualsIgnoreCase(attributeName, "lib"))
                {
                    library = new FormatString(attributeValue, context);
                    continue;
                }
                if (StringHelper.EqualsIgnoreCase(attributeName, "prefix"))
                {
                    prefix = new FormatString(attributeValue, context);
                    continue;
                }
                if (!StringHelper.EqualsIgnoreCase(attributeName, "ns"))
                {
                    throw new ScriptException(ToText(), "Unknown attribute " + attributeName + ".", context);
                }
                namespaceName = new FormatString(attributeValue, context);
            }

            // These checks run after the loop so that attribute order does not matter; ns alone is
            // allowed, prefix alone is not.
            if (library == null)
            {
                throw new ScriptException(ToText(), "Attribute 'lib' must be specified for " + ToText() + ".", context);
            }
            if (prefix != null && namespaceName == null)
            {
                throw new ScriptException(ToText(), "Attribute 'ns' must be specified with the 'prefix' attribute in " + ToText() + ".", context);
            }
        }

        /// <summary>
        /// Resolves the library path and registers it; when no candidate file exists, the evaluated
        /// lib text itself is registered unchanged.
        /// </summary>
        public void Append(RequestContext request)
        {
            string path = library.Evaluate(request);
            // The loop body runs at most once and serves as a block that can be left early with
            // break. Candidates are tried in this order: AppBin/path, then with ".dll", then the
            // tilde-resolved path and its ".dll", then baseDirectory/path and its ".dll". For lib
            // "Tools", AppBin/Tools.dll is picked before any base-directory match.
            while (!StringUtil.IsNullOrEmpty(path))
            {
                string candidate = StringUtil.CombinePath(request.responseState.AppBin, path);
                if (StringUtil.FileExists(candidate))
                {
                    path = candidate;
                    break;
                }
                if (StringUtil.FileExists(candidate + ".dll"))
                {
                    path = candidate + ".dll";
                    break;
                }
                if (path.IndexOf('~') != -1)
                {
                    candidate = MirorelHelpers.ResolveFilePath(request, path);
                    if (StringUtil.FileExists(candidate))
                    {
                        path = candidate;
                        break;
                    }
                    if (StringUtil.FileExists(candidate + ".dll"))
                    {
                        path = candidate + ".dll";
                        break;
                    }
                }
                candidate = StringUtil.CombinePath(baseDirectory, path);
                if (StringUtil.FileExists(candidate))
                {
                    path = candidate;
                    break;
                }
                if (StringUtil.FileExists(candidate + ".dll"))
                {
                    path = candidate + ".dll";
                }
                break;
            }

            // Namespace and prefix are evaluated only when present; a missing one is passed as
            // null.
            request.GetSchemaLookup().RegisterName(path, namespaceName != null ? namespaceName.Evaluate(request) : null, prefix != null ? prefix.Evaluate(request) : null);
        }

        public string ToText()
        {
            return name;
        }

        public void AppendClause(CodeBuilder builder)
        {
            builder.ThrowUnsupported(ToText());
        }

        private string name;

        private FormatString library;

        protected internal ElementNode context;

        private FormatString namespaceName;

        private FormatString prefix;

        private string baseDirectory;

        /// <summary>
        /// Recognizes the element under the names import, mirorel:import and api:import.
        /// </summary>
        internal static KeywordMatcher ImportDescriptor = new KeywordMatcher("import", "mirorel:import", "api:import", new string[] {

        });
    }
}
