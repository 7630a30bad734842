/*
 * A JSON tree node built on NodeKinds that can deep-copy itself and write itself and its
 * descendants as JSON text into a TextBuilder. WriteTo recurses through the children and uses the
 * builder's current length to decide whether a separating newline and a property name are due, so
 * the root's name is never written.
 */
namespace App.Messaging {
    using System;

    internal class JsonNode : NodeKinds<JsonNode>
    {
        public JsonNode() 
           : this(NodeKinds<JsonNode>.ValueNode, null, null, NodeKinds<JsonNode>.RawValue)
        {
        }

        public JsonNode(int nodeType) 
           : this(nodeType, null, null, NodeKinds<JsonNode>.RawValue)
        {
        }

        public JsonNode(int nodeType, string name) 
           : this(nodeType, name, null, NodeKinds<JsonNode>.RawValue)
        {
        }

        public JsonNode(int nodeType, string name, string value) 
           : this(nodeType, name, value, NodeKinds<JsonNode>.RawValue)
        {
        }

        public JsonNode(int nodeType, string name, string value, int valueType) 
           : this(nodeType, name, value, valueType, null)
        {
        }

        public JsonNode(int nodeType, string name, string value, int valueType, ItemList2<JsonNode> children) 
           : base(nodeType, name, value, valueType, children)
        {
        }

        /// <summary>
        /// Deep copy: each child is cloned recursively and added to the copy; SetParent is not
        /// called, so the copies have no parent.
        /// </summary>
        public override JsonNode Clone(JsonNode source)
        {
            JsonNode copy = new JsonNode(source.GetNodeType(), source.GetName(), source.GetValue(), source.GetValueType());
            for (int index = 0; index < source.GetChildren().Size(); index++)
            {
                copy.AddChild(Clone(source.GetChild(index)));
            }
            return copy;
        }

        public void WriteTo(string indent, TextBuilder builder, bool pretty)
        {
            bool hasChildren = this.GetChildren().Size() > 0;
            string newLine = pretty ? "\r\n" : "";
            if (builder.Length > 0)
            {
                builder.Append(newLine);
            }
            // An unnamed value node is a bare array element, so only the indent and the JSON value
            // are written.
            if (this.GetNodeType() == JsonNode.ValueNode && StringUtil.IsNullOrEmpty(this.GetName()))
            {
                builder.Append(indent);
                builder.Append(this.GetJsonValue());
                return;
            }
            if (builder.Length > 0)
            {
                // Objects and arrays without a name, or whose parent is an array, get no key
                // prefix. Other nodes write "name": and the name ~empty~ is written as an empty
                // key.
                if ((this.GetNodeType() == JsonNode.ObjectNode || this.GetNodeType() == JsonNode.ArrayNode) && (this.GetName().Length == 0 || this.GetParent() != null && this.GetParent().GetNodeType() == JsonNode.ArrayNode))
                {
                    builder.Append(indent);
                }
                else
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
            }
            if (this.GetNodeType() == JsonNode.ArrayNode)
            {
                builder.Append("[");
            }
            else if (this.GetNodeType() == JsonNode.ObjectNode)
            {
                builder.Append("{");
            }
            if (!hasChildren)
            {
                // Leaf objects and arrays can carry pre-rendered text in their value. For an
                // object whose raw value is "a":1 the output is {"a":1}; a value that already ends
                // in } supplies its own closing brace, and an array closes only when its value is
                // empty.
                if (this.GetNodeType() == JsonNode.ValueNode || this.GetValue() != null)
                {
                    builder.Append(this.GetJsonValue());
                }
                if (this.GetNodeType() == JsonNode.ArrayNode && StringUtil.IsNullOrEmpty(this.GetValue()))
                {
                    builder.Append("]");
                    return;
                }
                if (this.GetNodeType() == JsonNode.ObjectNode && (StringUtil.IsNullOrEmpty(this.GetValue()) || this.GetValue().LastIndexOf('}') != this.GetValue().Length - 1))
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
                    // Pretty output indents each child two spaces more than its parent; compact
                    // output passes no indent at all.
                    if (!pretty)
                    {
                        this.GetChild(index).WriteTo("", builder, pretty);
                    }
                    else
                    {
                        this.GetChild(index).WriteTo(indent + "  ", builder, pretty);
                    }
                }
                if (this.GetNodeType() == JsonNode.ArrayNode)
                {
                    builder.Append(newLine).Append(indent).Append("]");
                    return;
                }
                // hasChildren is true on this branch, so every non-array node with children closes
                // with }.
                if (this.GetNodeType() == JsonNode.ObjectNode | hasChildren)
                {
                    builder.Append(newLine).Append(indent).Append("}");
                }
            }
        }
    
        public int GetChildCount() { return GetChildren().Size(); }

        /// <summary>
        /// Puts the child nodes into a new ObjectList3 without calling Clone on them.
        /// </summary>
        public ObjectList3 CopyChildren()
        {
            ObjectList3 children = new ObjectList3();
            for (int index = 0; index < GetChildren().Size(); index++)
            {
                children.Add(GetChild(index));
            }
            return children;
        }
    }
}
