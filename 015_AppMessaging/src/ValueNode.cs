/*
 * Builds the trees a schema flattener walks: leaf nodes carry a ColumnInfo, while key, array and
 * object nodes group children under a path value. Static factories choose the subclass. An
 * ArrayNode either holds explicit children or produces a fixed number of them on demand by cloning
 * a template. Clone copies fields through CopyFrom, and the copy shares its child list with the
 * source.
 */
using EvdeFen.Sql;
using EvdeFen.Util;

namespace App.Messaging
{
    internal partial class ValueNode
    {

        internal enum NodeKind
        {
            Column,
            Key,
            Array,
            Object
        }

        /// <summary>
        /// The path part this node contributes; ArrayNode sets it to the element index on each
        /// generated child.
        /// </summary>
        protected internal object Value;
        private EvdeFen.Sql.ColumnInfo m_column;
        private ValueNode.NodeKind m_kind;
        private ItemList<ValueNode> c;

        protected internal ValueNode(object path, ColumnInfo key)
        {
            Value = path;
            m_column = key;
            this.m_kind = ValueNode.NodeKind.Column;
            this.c = new ItemList<ValueNode>();
        }

        /// <summary>
        /// Non-column kinds get a ColumnInfo built from the path text for both arguments, and a
        /// null path becomes "".
        /// </summary>
        internal ValueNode(object path, NodeKind type)
        {
            Value = path;
            this.m_kind = type;
            m_column = new ColumnInfo(path + "", path + "");
            this.c = new ItemList<ValueNode>();
        }

        /// <summary>
        /// Leaves every field unset, the child list included; Clone fills them right afterwards
        /// through CopyFrom.
        /// </summary>
        internal ValueNode()
        {
        }


        public static ValueNode ForColumn(object path, ColumnInfo key)
        {
            return new ValueNode(path, key);
        }

        public static ValueNode ForKey(string path)
        {
            return new KeyNode(path);
        }

        /// <summary>
        /// Children are not stored here. GetChild returns a clone of the template with its value
        /// set to the index, for arrayLength elements.
        /// </summary>
        public static ValueNode ForArray(string path, ValueNode parent, int arrayLength)
        {
            return new ArrayNode(path, parent, arrayLength);
        }

        /// <summary>
        /// A length of -1 makes the array report and return its stored children instead of
        /// generated ones.
        /// </summary>
        public static ValueNode ForChildren(string path, ValueNode[] children)
        {
            ArrayNode o = new ArrayNode(path, null, -1);
            foreach (ValueNode obj in children)
            {
                o.AddChild(obj);
            }

            return o;
        }

        /// <summary>
        /// The node passed as parent becomes the object's only child.
        /// </summary>
        public static ValueNode ForObject(object path, ValueNode parent)
        {
            return new ObjectNode(path, parent);
        }

        public virtual int GetChildCount()
        {
            return this.c.Size();
        }

        public virtual ValueNode GetChild(int i)
        {
            return this.c.Get(i);
        }

        public virtual void AddChild(ValueNode child)
        {
            this.c.Add(child);
        }

        public object GetValue()
        {
            return Value;
        }

        public bool IsColumn()
        {
            return this.m_kind == ValueNode.NodeKind.Column;
        }

        public bool IsKey()
        {
            return this.m_kind == ValueNode.NodeKind.Key;
        }

        public bool IsArray()
        {
            return this.m_kind == ValueNode.NodeKind.Array;
        }

        public bool IsObject()
        {
            return this.m_kind == ValueNode.NodeKind.Object;
        }

        public ColumnInfo GetColumn()
        {
            return m_column;
        }

        public virtual ValueNode Clone()
        {
            ValueNode aqo = new ValueNode();
            aqo.CopyFrom(this);
            return aqo;
        }

        /// <summary>
        /// The reference to the child list is copied, not the list itself, so adding a child to a
        /// clone also adds it to the source.
        /// </summary>
        protected internal void CopyFrom(ValueNode source)
        {
            Value = source.Value;
            m_column = source.m_column;
            this.m_kind = source.m_kind;
            Value = source.Value;
            this.c = source.c;
        }
    }

    internal sealed class KeyNode : ValueNode
    {
        protected internal KeyNode(object path) : base(path, NodeKind.Key)
        {
        }
        private KeyNode()
        {
        }

        public override ValueNode Clone()
        {
            KeyNode aqoVar = new KeyNode();
            aqoVar.CopyFrom(this);
            return aqoVar;
        }
    }
    internal sealed class ArrayNode : ValueNode
    {
        private ValueNode m_template;
        private int m_arrayLength;
        protected internal ArrayNode(object path, ValueNode parent, int arrayLength) : base(path, NodeKind.Array)
        {
            m_template = parent;
            m_arrayLength = arrayLength;
        }

        private ArrayNode()
        {
        }

        /// <summary>
        /// Any length of 0 or more overrides stored children, so an array made with length 0
        /// reports no children even after AddChild.
        /// </summary>
        public override int GetChildCount()
        {
            if (m_arrayLength > -1)
            {
                return m_arrayLength;
            }
            return base.GetChildCount();
        }

        public override ValueNode GetChild(int i)
        {
            if (m_arrayLength > -1)
            {
                // Each call makes a new clone, so two calls with the same index give different
                // objects. The index becomes an int path part, which JSONPATH naming shows in
                // brackets.
                ValueNode cpwVar = m_template.Clone();
                cpwVar.Value = i;
                return cpwVar;
            }
            return base.GetChild(i);
        }

        public override ValueNode Clone()
        {
            ArrayNode aqoVar = new ArrayNode();
            aqoVar.CopyFrom(this);
            // These fields are outside CopyFrom, so the subclass copies its own extra state.
            aqoVar.m_arrayLength = m_arrayLength;
            aqoVar.m_template = m_template;
            return aqoVar;
        }
    }
    internal sealed class ObjectNode : ValueNode
    {
        protected internal ObjectNode(object path, ValueNode parent) : base(path, NodeKind.Object)
        {
            AddChild(parent);
        }

        private ObjectNode()
        {
        }

        public override ValueNode Clone()
        {
            ObjectNode aqoVar = new ObjectNode();
            aqoVar.CopyFrom(this);
            return aqoVar;
        }
    }
}
