/*
 * Copies a file's bytes straight into the request's output stream, without parsing it as a script.
 * The constructor reads only attributes whose names begin with file or document, and Append
 * evaluates the file name at request time, resolves it against the request or the parser's
 * directory, and streams its contents in fixed-size chunks. The second constructor builds the
 * directive from plain strings, and AppendClause emits code that builds an includec keyword object
 * and executes it.
 */
using System;

namespace App.Messaging
{
    internal sealed class IncludeFileDirective : IScriptBuilder
    {
        public IncludeFileDirective(ElementNode element)
        {
            node = element;
            name = Descriptor.GetNodeName(element);
            this.baseDirectory = node.Parser.Directory;
            for (IReadable attributes = node.AttributeList.Iterator(); attributes.HasValue();)
            {
                AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
                string attributeName = attribute.GetName();
                string attributeValue = attribute.GetValue();
                // Any other attribute stops parsing; when several file attributes appear, the last
                // one is kept.
                if (!attributeName.ToLower().StartsWith("file") && !attributeName.ToLower().StartsWith("document"))
                {
                    throw new ScriptException(ToText(), "Unknown attribute " + attributeName + ".", node);
                }
                fileName = new FormatString(attributeValue, node);
            }

        }

        public void Append(RequestContext request)
        {
            request.NotifyObserver();
            request.SetStatusCode(node.StartLine);
            IncludeFileDirective.IncludeContents(this, request);
        }

        /// <summary>
        /// Does nothing when the request has no output stream or the evaluated path is null or
        /// empty.
        /// </summary>
        public static void IncludeContents(IncludeFileDirective directive, RequestContext request)
        {
            ByteStream2 output = request.GetOutputStream();
            if (output == null)
            {
                return;
            }
            string path = directive.fileName.Evaluate(request);
            try
            {
                if (path != null && !path.Equals(""))
                {
                    string directory = directive.baseDirectory;
                    // Resolution matches the script include: tilde paths go through the request,
                    // others are joined to the parser's directory when one is known.
                    if (path.IndexOf('~') != -1)
                    {
                        path = MirorelHelpers.ResolveFilePath(request, path);
                    }
                    else if (directory != null)
                    {
                        path = MirorelHelpers.CombinePath(request, directory, path);
                    }
                    ByteStream2 input = null;
                    try
                    {
                        input = (ByteStream2)((FileService)new FileServiceRouter(request)).OpenRead(path, "r", false);
                        byte[] buffer = new byte[10240];
                        int count = 0;
                        // Each chunk is copied down to exactly count bytes, so a short final read
                        // writes no stale buffer data; a 25000-byte file is written as 10240,
                        // 10240 and 4520 bytes.
                        while ((count = input.Read(buffer, 0, 10240)) > 0)
                        {
                            output.WriteBytes(StringUtilities.CopyRange(buffer, 0, count));
                        }

                    }
                    finally
                    {
                        // Errors while closing are swallowed so they cannot replace an error
                        // raised during the copy.
                        try
                        {
                            if (input != null)
                            {
                                input.Close();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures while opening or copying are reported with the resolved path.
                throw new ScriptException(directive.ToText(), "Could not include file " + path + ". " + MailException.GetMessage(exception), directive.node);
            }
        }

        public string ToText()
        {
            return name;
        }

        public IncludeFileDirective(string name, string file, string baseDirectory)
        {
            this.name = name;
            if (file != null)
            {
                fileName = new FormatString(file, null);
            }
            this.baseDirectory = baseDirectory;
        }

        public void AppendClause(CodeBuilder builder)
        {
            if (builder is DefaultCodeBuilder)
            {
                WriteCode((DefaultCodeBuilder)builder);
                return;
            }
            builder.ThrowUnsupported(ToText());
        }

        /// <summary>
        /// With no element, as after the second constructor, the source comment is left out of the
        /// generated code.
        /// </summary>
        private void WriteCode(DefaultCodeBuilder builder)
        {
            if (node != null)
            {
                builder.CommentFormatted(node).NewLine();
            }
            builder.Write("MIRORELIncludecKeyWord").Write(".Exec(");
            builder.WriteConstructorCall("MIRORELIncludecKeyWord", new object[] { ToText(), fileName, "getWorkingDirectory()" }).Write(", ");
            builder.WriteCurrentVariable().Write(")").EndStatement();
        }

        private string name;

        private ElementNode node;

        private FormatString fileName;

        private string baseDirectory;

        /// <summary>
        /// Recognizes the element under includec, mirorel:includec and api:includec.
        /// </summary>
        internal static KeywordMatcher Descriptor = new KeywordMatcher("includec", "mirorel:includec", "api:includec", new string[] {

        });
    }
}
