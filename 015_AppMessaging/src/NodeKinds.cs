/*
 * Generic base for tree nodes, with TNode as the concrete node class. It holds a node shape
 * (value, object or array), a name, a string value with a value kind, an owned child list and a
 * parent reference. The setters enforce the ranges from ColumnTypeCodes and turn a null name into
 * an empty one. The full constructor goes through these setters, so an invalid shape or kind
 * throws MirorelException during construction. Children passed to the constructor are copied with
 * the subclass's Clone, while AddChild stores the node it is given and does not set that node's
 * parent.
 */
namespace App.Messaging {
    using System;

    internal abstract class NodeKinds<TNode>
    {
        private int nodeType;
        private string name;
        private string value;
        private int valueType;
        private ItemList2<TNode> children;
        private TNode parent;

        /// <summary>
        /// Deep-copy hook. The base constructor calls it before any subclass constructor body runs,
        /// so it works only from its argument, as JsonNode's version does.
        /// </summary>
        public abstract TNode Clone(TNode source);

        public NodeKinds() 
           : this(NodeKinds<TNode>.ValueNode, null, null, NodeKinds<TNode>.RawValue)
        {

        }

        public NodeKinds(int nodeType)
           : this(nodeType, null, null, NodeKinds<TNode>.RawValue)
        {
        }

        public NodeKinds(int nodeType, string name) 
          : this(nodeType, name, null, NodeKinds<TNode>.RawValue)
        {
        }

        public NodeKinds(int nodeType, string name, string value) 
          : this(nodeType, name, value, NodeKinds<TNode>.RawValue)
        {
        }

        public NodeKinds(int nodeType, string name, string value, int valueType) 
          : this(nodeType, name, value, valueType, null)
        {
        }
        
        public NodeKinds(int nodeType, string name, string value, int valueType, ItemList2<TNode> children)
        {
            this.SetNodeType(nodeType);
            this.SetName(name);
            this.SetValue(value);
            this.SetValueType(valueType);
            // A new list is always made, so a node never shares the caller's list; each given
            // child is cloned into it.
            this.children = new ItemList2<TNode>();
            if (children != null)
            {
                for (int index = 0; index < children.Size(); index++)
                {
                    TNode copy = this.Clone(children.Get(index));
                    this.children.Add(copy);
                }
            }
        }

        public ItemList2<TNode> GetChildren()
        {
            return this.children;
        }

        public TNode GetChild(int index)
        {
            return this.children.Get(index);
        }

        public void AddChild(TNode child)
        {
            this.GetChildren().Add(child);
        }

        public void RemoveChild(int index)
        {
            this.GetChildren().RemoveAt(index);
        }

        public void ClearChildren()
        {
            this.GetChildren().Clear();
        }

        /// <summary>
        /// The parent is only what this method assigns; nothing else in this class sets it, though
        /// JsonNode.WriteTo reads it.
        /// </summary>
        public void SetParent(TNode parent)
        {
            this.parent = parent;
        }

        public TNode GetParent()
        {
            return this.parent;
        }

        public int GetNodeType()
        {
            return this.nodeType;
        }

        /// <summary>
        /// Valid shapes are 0 to NodeTypeCount - 1, that is, value, object and array.
        /// </summary>
        public void SetNodeType(int nodeType)
        {
            if (nodeType < 0 || nodeType >= NodeKinds<TNode>.NodeTypeCount)
            {
                throw new MirorelException("JsonElement Error", "Invalid JsonElement node type.");
            }
            this.nodeType = nodeType;
        }

        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Null and empty names both store an empty string, so GetName never returns null.
        /// </summary>
        public void SetName(string name)
        {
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
        
        /// <summary>
        /// Renders the stored value as JSON text. A null kind or a null value gives "null";
        /// non-empty strings go through StringUtil.QuoteJson; an empty string, or an empty value on a
        /// value node, gives quotes; booleans are lower-cased, so "True" becomes true.
        /// </summary>
        public string GetJsonValue()
        {
            // The checks run in order, so a null value outranks every kind, and a non-empty string
            // is quoted before any later rule applies.
            if (this.valueType == NodeKinds<TNode>.NullValue || this.value == null)
            {
                return "null";
            }
            if (this.valueType == NodeKinds<TNode>.StringValue && !StringUtil.IsNullOrEmpty(this.value))
            {
                return StringUtil.QuoteJson(this.value);
            }
            if (this.valueType == NodeKinds<TNode>.StringValue || this.nodeType == NodeKinds<TNode>.ValueNode)
            {
                if ("".Equals(this.value))
                {
                    return "\"\"";
                }
            }
            if (this.valueType == NodeKinds<TNode>.BooleanValue)
            {
                return this.value.ToLower();
            }
            return this.value;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public int GetValueType()
        {
            return this.valueType;
        }

        public void SetValueType(int valueType)
        {
            // Valid kinds are 0 to ValueTypeCount - 1; a negative kind, or 5 and above, throws.
            if (valueType < 0 || valueType >= NodeKinds<TNode>.ValueTypeCount)
            {
                throw new MirorelException("JsonElement Error", "Invalid JsonElement value type.");
            }
            this.valueType = valueType;
        }

        /// <summary>
        /// Aliases of the ColumnTypeCodes values, so node shapes and value kinds share that
        /// numbering.
        /// </summary>
        public static int ValueNode = ColumnTypeCodes.NodeValue;
        public static int ObjectNode = ColumnTypeCodes.NodeObject;
        public static int ArrayNode = ColumnTypeCodes.NodeArray;
        public static int NodeTypeCount = ColumnTypeCodes.NodeTypeCount;
        public static int RawValue = ColumnTypeCodes.ValueRaw;
        public static int StringValue = ColumnTypeCodes.ValueString;
        public static int NumberValue = ColumnTypeCodes.ValueNumber;
        public static int BooleanValue = ColumnTypeCodes.ValueBoolean;
        public static int NullValue = ColumnTypeCodes.ValueNull;
        public static int ValueTypeCount = ColumnTypeCodes.ValueTypeCount;

        // The same kinds under the names the JSON readers and writers use. An aggregate (array)
        // value is raw JSON text, so ArrayKind is the raw kind.
        public static int StringKind = ColumnTypeCodes.ValueString;
        public static int NumberKind = ColumnTypeCodes.ValueNumber;
        public static int BooleanKind = ColumnTypeCodes.ValueBoolean;
        public static int ArrayKind = ColumnTypeCodes.ValueRaw;
    }
}
