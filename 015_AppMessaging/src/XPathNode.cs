/*
 * A named tree node whose single type code (string, number, boolean, raw, object or array) decides
 * how WriteTo renders it as JSON. WriteTo recurses over the children. A node named Row is a
 * container marker: Row children of a Row form a JSON array, a Row of object type forms an object,
 * and any other Row is written without brackets, so its children join the surrounding text. Any
 * node with children must have a non-empty name; the constructor, SetName and AddChild each check
 * this.
 */
namespace App.Messaging {
    using System;
    using System.Collections.Generic;

    internal class XPathNode
    {
        private string name;
        private string value;
        private int nodeType;
        /// <summary>
        /// Never null after construction; a list passed to the constructor is kept as it is, not
        /// copied.
        /// </summary>
        private ObjectList3 children;

        public XPathNode()
        : this(null, null, XPathNode.TypeRaw, null)
        {
        }

        public XPathNode(string name)
        : this(name, null, XPathNode.TypeRaw, null)
        {
        }

        public XPathNode(string name, string value)
        : this(name, value, XPathNode.TypeRaw, null)
        {
        }

        public XPathNode(string name, string value, int nodeType)
        : this(name, value, nodeType, null)
        {
        }

        public XPathNode(string name, int nodeType, ObjectList3 children)
        : this(name, null, nodeType, children)
        {
        }

        public XPathNode(string name, string value, int nodeType, ObjectList3 children)
        {
            // SetName runs before children is assigned, so its own name check does not apply here;
            // the explicit check below covers an unnamed node given a non-empty list.
            this.SetName(name);
            this.SetValue(value);
            this.SetNodeType(nodeType);
            if (children == null)
            {
                // When no list is given, an empty one is made and an empty name is allowed.
                this.children = new ObjectList3();
                return;
            }
            if (StringUtil.IsNullOrEmpty(name) && children.Size() > 0)
            {
                throw new MirorelException("JsonElement Error", "You must specify an element name.");
            }
            this.children = children;
        }

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string name)
        {
            // After construction children is never null, so any later SetName with a null or empty
            // name throws.
            if (this.children != null && StringUtil.IsNullOrEmpty(name))
            {
                throw new MirorelException("JsonElement Error", "You must specify an element name.");
            }
            if (StringUtil.IsNullOrEmpty(name))
            {
                this.name = "";
                return;
            }
            this.name = name;
        }

        public string GetValue()
        {
            return this.value;
        }

        public string GetFormattedValue()
        {
            // Non-empty strings are passed through StringUtil.QuoteJson; an empty string or raw value
            // becomes a literal pair of quotes so the output stays valid JSON.
            if (this.nodeType == XPathNode.TypeString && !StringUtil.IsNullOrEmpty(this.value))
            {
                return StringUtil.QuoteJson(this.value);
            }
            if (this.nodeType == XPathNode.TypeString || this.nodeType == XPathNode.TypeRaw)
            {
                if ("".Equals(this.value))
                {
                    return "\"\"";
                }
            }
            return this.value;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public int GetNodeType()
        {
            return this.nodeType;
        }

        public void SetNodeType(int nodeType)
        {
            // Valid types are 0 to 5, the TypeString to TypeArray codes below.
            if (nodeType < 0 || nodeType > 5)
            {
                throw new MirorelException("JsonElement Error", "Invalid JsonElement type.");
            }
            this.nodeType = nodeType;
        }

        public ObjectList3 GetChildren()
        {
            return this.children;
        }

        public XPathNode GetChild(int index)
        {
            return (XPathNode)this.children.Get(index);
        }

        public void AddChild(XPathNode child)
        {
            // An unnamed node cannot take children, matching the constructor's rule.
            if (StringUtil.IsNullOrEmpty(this.name))
            {
                throw new MirorelException("JsonElement Error", "You must specify an element name when adding children.");
            }
            this.GetChildren().Add(child);
        }

        public void RemoveChild(int index)
        {
            this.GetChildren().Remove(index);
        }

        public void ClearChildren()
        {
            this.GetChildren().Clear();
        }

        /// <summary>
        /// Same layout rules as JsonNode.WriteTo: when pretty, a newline comes before every piece
        /// except the first, and each level adds two spaces of indent; keys are written only when
        /// the builder already has text.
        /// </summary>
        public void WriteTo(string indent, TextBuilder builder, bool pretty)
        {
            bool hasChildren = this.GetChildren().Size() > 0;
            string newLine = pretty ? "\r\n" : "";
            if (builder.Length > 0)
            {
                builder.Append(newLine);
            }
            // An unnamed leaf is an array element. Strings with text are quoted by
            // GetFormattedValue, other strings are wrapped in plain quotes, and other types are
            // written as their value text.
            if (!hasChildren && StringUtil.IsNullOrEmpty(this.GetName()))
            {
                builder.Append(indent);
                if (this.GetNodeType() == XPathNode.TypeString && !StringUtil.IsNullOrEmpty(this.GetValue()))
                {
                    builder.Append(this.GetFormattedValue());
                    return;
                }
                if (this.GetNodeType() == XPathNode.TypeString)
                {
                    builder.Append("\"");
                }
                builder.Append(this.GetValue());
                if (this.GetNodeType() == XPathNode.TypeString)
                {
                    builder.Append("\"");
                }
                return;
            }
            if (this.GetName().Equals("Row"))
            {
                // A Row whose first child is also a Row opens an array; a Row of object type opens
                // an object.
                if (hasChildren && this.GetChild(0).GetName().Equals("Row"))
                {
                    builder.Append(indent).Append("[");
                }
                else if (this.GetNodeType() == XPathNode.TypeObject)
                {
                    builder.Append(indent).Append("{");
                }
                else if (pretty)
                {
                    // Any other Row adds no bracket. When pretty, it cuts two spaces from the
                    // indent and drops the last two characters, which are the \r\n appended above
                    // when the builder was non-empty, so its children line up with the parent.
                    indent = StringHelper.Substring(indent, 2);
                    builder.SetLength(builder.Length - 2);
                }
            }
            else
            {
                if (builder.Length > 0)
                {
                    builder.Append(indent).Append("\"");
                    if (!this.GetName().Equals("~empty~"))
                    {
                        builder.Append(this.GetName());
                    }
                    builder.Append("\":");
                    if (pretty)
                    {
                        builder.Append(" ");
                    }
                }
                // Opens [ for an array with no value, or for a non-object node whose first child
                // is a Row. Otherwise it opens { for an object whose value is empty or does not
                // start with {, or for any node with children.
                if (this.GetNodeType() == XPathNode.TypeArray && StringUtil.IsNullOrEmpty(this.value) || this.GetNodeType() != XPathNode.TypeObject && hasChildren != false && this.GetChild(0).GetName().Equals("Row"))
                {
                    builder.Append("[");
                }
                else if ((this.GetNodeType() == XPathNode.TypeObject && (StringUtil.IsNullOrEmpty(this.GetValue()) || this.GetValue().IndexOf('{') != 0)) | hasChildren)
                {
                    builder.Append("{");
                }
            }
            if (!hasChildren)
            {
                // A leaf writes its value when one is set. An array leaf closes only when its
                // value is empty, and an object leaf adds } unless its value already ends with
                // one, so a stored value can carry its own contents.
                if (this.value != null)
                {
                    builder.Append(this.GetFormattedValue());
                }
                if (this.GetNodeType() == XPathNode.TypeArray && StringUtil.IsNullOrEmpty(this.value))
                {
                    builder.Append("]");
                    return;
                }
                if (this.GetNodeType() == XPathNode.TypeObject && (StringUtil.IsNullOrEmpty(this.GetValue()) || this.GetValue().LastIndexOf('}') != this.GetValue().Length - 1))
                {
                    builder.Append("}");
                    return;
                }
            }
            else
            {
                for (int index = 0; index < this.GetChildren().Size(); index++)
                {
                    if (index > 0)
                    {
                        builder.Append(",");
                    }
                    if (!pretty)
                    {
                        this.GetChild(index).WriteTo("", builder, pretty);
                    }
                    else
                    {
                        this.GetChild(index).WriteTo(indent + "  ", builder, pretty);
                    }
                }
                // The closing follows the opening: Row arrays and Row objects close, while a plain
                // Row writes no closing bracket.
                if (this.GetName().Equals("Row"))
                {
                    if (hasChildren && this.GetChild(0).GetName().Equals("Row"))
                    {
                        builder.Append(newLine).Append(indent).Append("]");
                        return;
                    }
                    if (this.GetNodeType() == XPathNode.TypeObject)
                    {
                        builder.Append(newLine).Append(indent).Append("}");
                        return;
                    }
                }
                else
                {
                    // This is the same test as the opening one, so with children present the
                    // closing bracket always matches the bracket written for this node.
                    if (this.GetNodeType() == XPathNode.TypeArray && StringUtil.IsNullOrEmpty(this.value) || this.GetNodeType() != XPathNode.TypeObject && hasChildren != false && this.GetChild(0).GetName().Equals("Row"))
                    {
                        builder.Append(newLine).Append(indent).Append("]");
                        return;
                    }
                    if (this.GetNodeType() == XPathNode.TypeObject || hasChildren)
                    {
                        builder.Append(newLine).Append(indent).Append("}");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// These codes differ from ColumnTypeCodes: here string is 0 and raw is 3, so the two node
        /// classes do not share type numbers.
        /// </summary>
        public static int TypeString = 0;
        public static int TypeNumber = 1;
        public static int TypeBoolean = 2;
        public static int TypeRaw = 3;
        public static int TypeObject = 4;
        public static int TypeArray = 5;
    }
}
