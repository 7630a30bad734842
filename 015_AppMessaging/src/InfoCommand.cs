/*
 * Turns an info element into an OperationInfo while the element object is being constructed.
 * Attributes are sorted into fixed fields or an other-prefixed map and rebuilt as one opening tag.
 * The literal text of print children becomes the body, and the whole text is loaded through
 * LoadFromText. The tag name is the keyword name read through Descriptor. At run time Append only
 * notifies the observer and records the element's line number. AppendClause writes comments for
 * DefaultCodeBuilder and reports any other builder as unsupported.
 */
using System;

namespace App.Messaging
{
    internal sealed class InfoCommand : IScriptBuilder
    {
        private string keywordName;
        private OperationInfo operationInfo;
        private ElementNode element;
        public InfoCommand(ElementNode node)
        {
            this.element = node;
            this.keywordName = Descriptor.GetNodeName(node);
            string description = "";
            string keywords = "";
            string title = "";
            string treatAs = "list";
            string url = "";
            string properties = "";
            // Tri-state value: -1 when the attribute is absent, 1 when its value is "true" in any
            // letter case, and 0 for any other value. Only 0 and 1 emit a validate attribute
            // further down.
            int validate = -1;
            string compileOptions = "";
            string connection = "";
            string restrictUser = "";
            string restrictRole = "";
            KeyValueMap<string, string> others = new KeyValueMap<string, string>();
            OperationFactory.CreateOperation(this.element.GetParent());
            IReadable attributes = this.element.Attributes.Enumerate();
            while (attributes.HasValue())
            {
                AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
                string name = attribute.GetName();
                string value = attribute.GetValue();
                // The first matching branch wins. desc, title and url are case-sensitive prefix
                // tests, so "descr" fills description, while "Desc" reaches the error below unless
                // its prefix is other. The remaining names are compared lower-cased.
                if (name.StartsWith("desc"))
                {
                    description = value;
                }
                else if (name.StartsWith("title"))
                {
                    title = value;
                }
                else if (name.StartsWith("url"))
                {
                    url = value;
                }
                else if (name.ToLower().Equals("treatas"))
                {
                    treatAs = value;
                }
                else if (name.ToLower().Equals("keywords"))
                {
                    keywords = value;
                }
                else if (name.ToLower().StartsWith("prop"))
                {
                    properties = value;
                }
                else if (name.ToLower().Equals("validate"))
                {
                    validate = value.ToLower().Equals("true") ? 1 : 0;
                }
                else if (name.ToLower().Equals("compileoptions"))
                {
                    compileOptions = value;
                }
                else if (name.ToLower().Equals("connection"))
                {
                    connection = value;
                }
                else if (name.ToLower().Equals("restrictuser"))
                {
                    restrictUser = value;
                }
                else if (name.ToLower().Equals("restrictrole"))
                {
                    restrictRole = value;
                }
                else if (attribute.GetPrefix().Equals("other"))
                {
                    // Extras keep the prefix in their key, so an attribute other:foo is written
                    // back as other:foo="value".
                    others.Add("other:" + name, value);
                }
                else
                {
                    // Any unrecognized attribute without the other prefix aborts construction, and
                    // the element is attached to the exception.
                    throw new ScriptException(this.ToText(), "Attribute " + name + " is not recognized by Info keyword.", this.element);
                }
            }
            try
            {
                // Builds text such as <info description="" keywords="" title="A" treatas="list"
                // url="" ... restrictrole="" validate="true" >body</info>. Values are appended as
                // given, and treatas defaults to list when the attribute is absent.
                TextBuilder builder = new TextBuilder();
                builder.Append("<").Append(this.ToText()).Append(" description=\"").Append(description);
                builder.Append("\" keywords=\"").Append(keywords);
                builder.Append("\" title=\"").Append(title);
                builder.Append("\" treatas=\"").Append(treatAs);
                builder.Append("\" url=\"").Append(url);
                builder.Append("\" properties=\"").Append(properties);
                builder.Append("\" compileoptions=\"").Append(compileOptions);
                builder.Append("\" connection=\"").Append(connection);
                builder.Append("\" restrictuser=\"").Append(restrictUser);
                builder.Append("\" restrictrole=\"").Append(restrictRole);
                IReadable otherKeys = others.EnumerateKeys();
                string key;
                while (otherKeys.HasValue())
                {
                    key = (string)otherKeys.GetValueObject();
                    builder.Append("\" ").Append(key).Append("=\"").Append(others.Get(key));
                }
                // Closes the quote of the last attribute written, so the optional validate
                // attribute starts after a space.
                builder.Append("\" ");
                if (validate != -1)
                {
                    builder.Append("validate=\"").Append(validate == 1 ? "true" : "false").Append("\" ");
                }
                builder.Append(">");
                IReadable children = this.element.GetChildren().Enumerate();
                while (children.HasValue())
                {
                    ElementNode child = (ElementNode)children.GetValueObject();
                    // Only children whose statement is a PrintStatement contribute. Each one is
                    // switched to literal before EvaluateContent is called with a null context,
                    // and every other child is skipped.
                    if (child.Statement is PrintStatement)
                    {
                        PrintStatement print = (PrintStatement)child.Statement;
                        print.IsLiteral = true;
                        builder.Append(PrintStatement.EvaluateContent(print, null));
                    }
                }
                builder.Append("</").Append(this.ToText()).Append(">");
                this.operationInfo = new OperationInfo(this.ToText(), MirorelHelpers.GetFileName(this.element.Document.FileName));
                this.operationInfo.LoadFromText(builder.ToString());
            }
            catch (MirorelException ex)
            {
                throw new ScriptException(this.ToText(), ex.GetMessage(), this.element);
            }
        }

        /// <summary>
        /// Does no work of its own at run time: it notifies the context's observer, then stores
        /// this element's line number through SetStatusCode.
        /// </summary>
        public void Append(RequestContext context)
        {
            context.NotifyObserver();
            context.SetStatusCode(this.element.LineNumber);
        }

        public OperationInfo GetResult()
        {
            return this.operationInfo;
        }

        public void SetResult(OperationInfo info)
        {
            this.operationInfo = info;
        }

        public string ToText()
        {
            return this.keywordName;
        }

        /// <summary>
        /// Only DefaultCodeBuilder is handled. Any other builder is passed to ThrowUnsupported with
        /// the keyword name.
        /// </summary>
        public void AppendClause(CodeBuilder builder)
        {
            if ((object)builder is DefaultCodeBuilder)
            {
                this.AppendDefault((DefaultCodeBuilder)(object)builder);
                return;
            }

            builder.ThrowUnsupported(this.ToText());
        }

        /// <summary>
        /// Emits only comments: the formatted element when there is one, then a fixed note.
        /// Generated code therefore has no statement for info.
        /// </summary>
        private void AppendDefault(DefaultCodeBuilder builder)
        {
            if (this.element != null)
            {
                builder.CommentFormatted(this.element).NewLine();
            }

            builder.Comment("There is nothing to be done when Info Executes").NewLine();
        }

        /// <summary>
        /// Built from the names info, mirorel:info and api:info plus an empty array. The
        /// constructor reads the keyword name through its GetNodeName.
        /// </summary>
        internal static KeywordMatcher Descriptor = new KeywordMatcher("info", "mirorel:info", "api:info", System.Array.Empty<string>());
    }
}
