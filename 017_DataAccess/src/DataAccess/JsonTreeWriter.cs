/*
 * Builds an in-memory tree of JSON nodes through paired begin and end calls and renders it as
 * text. BeginObject and BeginArray create a node, attach it under the current node and move into
 * it. AddValue hangs a leaf on the current node. EndObject and EndArray move back to the parent,
 * or mark the tree complete at the root. ToString writes from the current node and can replace an
 * empty array or object with fixed text.
 */
namespace DataAccess
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    internal sealed class JsonTreeWriter
    {
        /// <summary>
        /// RootDepth is used when the root is an object, ArrayDepth when it is an array (also the
        /// constructor default), and ValueDepth once an object sits directly inside a root array.
        /// </summary>
        public static int RootDepth = 0;
        public static int ArrayDepth = 1;
        public static int ValueDepth = 2;
        private string name;
        private int depth;
        /// <summary>
        /// Null until the first Begin call, then moves down on each Begin and up on each non-root
        /// End.
        /// </summary>
        private App.Messaging.JsonNode current;
        private bool collapseEmpty;
        /// <summary>
        /// IsActive serves as the completion flag read by IsComplete, and ConstantTables carries
        /// the format argument into WriteTo.
        /// </summary>
        private nsoftware.IPWorksEncrypt.DefaultEJWEEvents.StateFlags stateFlags = new nsoftware.IPWorksEncrypt.DefaultEJWEEvents.StateFlags();

        static JsonTreeWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public JsonTreeWriter(string name, bool format, bool collapseEmpty)
        {
            this.depth = ArrayDepth;
            this.current = null;
            // IsActive starts true, so IsComplete reports true before any node is begun.
            this.stateFlags.IsActive = true;
            this.stateFlags.ConstantTables = true;
            this.collapseEmpty = true;
            this.name = name;
            this.stateFlags.ConstantTables = format;
            this.collapseEmpty = collapseEmpty;
        }

        public int GetDepth()
        {
            return this.depth;
        }

        public string GetNodeName()
        {
            return this.name;
        }

        public bool IsComplete()
        {
            return this.stateFlags.IsActive;
        }

        public override string ToString()
        {
            App.Messaging.TextBuilder buffer = new App.Messaging.TextBuilder();
            // Renders from current, so a call before the root is closed renders only the open
            // subtree, and a call before any Begin dereferences null.
            this.current.WriteTo(ResponseParser.DecodeStringAlternate(2, 333513040, 'ï'), buffer, this.stateFlags.ConstantTables);
            // Collapsing applies only when the whole output is two characters, such as "[]" or
            // "{}".
            if (this.collapseEmpty && buffer.Length == 2)
            {
                if (buffer[0] == '[' && buffer[1] == ']')
                {
                    return ResponseParser.DecodeStringAlternate(4, 333513046, '\0');
                }
                if (buffer[0] == '{' && buffer[1] == '}')
                {
                    return ResponseParser.DecodeStringAlternate(0, 333513042, '\u008F');
                }
            }
            return (string)ValueConverter.GetValueOr<object>(buffer, 824, '\u030F');
        }

        /// <summary>
        /// Only the current node's children are removed, not the whole tree.
        /// </summary>
        public void ClearChildren()
        {
            this.current.ClearChildren();
        }

        public void BeginArray(string a)
        {
            if (this.current == null)
            {
                this.current = new App.Messaging.JsonNode(MelmeTro.core.JsonConstants.NODETYPE_ARRAY);
                this.depth = ArrayDepth;
            }
            else
            {
                App.Messaging.JsonNode b = new App.Messaging.JsonNode(MelmeTro.core.JsonConstants.NODETYPE_ARRAY);
                b.SetParent(this.current);
                this.current.AddChild(b);
                this.current = b;
            }
            this.current.SetName(a);
            // Opening any node marks the tree incomplete again.
            this.stateFlags.IsActive = false;
        }

        public void EndObject()
        {
            // At the root, current stays put, so ToString then renders the whole tree, and
            // EndArray has the same body, so either End closes any node type.
            if (this.current.GetParent() == null)
            {
                this.stateFlags.IsActive = true;
            }
            else
            {
                this.current = this.current.GetParent();
            }
        }

        public void BeginObject(string a)
        {
            if (this.current == null)
            {
                this.current = new App.Messaging.JsonNode(MelmeTro.core.JsonConstants.NODETYPE_OBJECT);
                this.depth = RootDepth;
            }
            else
            {
                // Only an object whose parent is the root array changes depth, and deeper nesting
                // leaves it as it was.
                if (this.current.GetParent() == null && this.current.GetNodeType() == MelmeTro.core.JsonConstants.NODETYPE_ARRAY)
                {
                    this.depth = ValueDepth;
                }
                App.Messaging.JsonNode b = new App.Messaging.JsonNode(MelmeTro.core.JsonConstants.NODETYPE_OBJECT);
                b.SetParent(this.current);
                this.current.AddChild(b);
                this.current = b;
            }
            this.current.SetName(a);
            this.stateFlags.IsActive = false;
        }

        public void EndArray()
        {
            if (this.current.GetParent() == null)
            {
                this.stateFlags.IsActive = true;
            }
            else
            {
                this.current = this.current.GetParent();
            }
        }

        public void AddValue(string a, string b)
        {
            // Value nodes get no SetParent call and never become current, so they need no matching
            // End.
            App.Messaging.JsonNode c = new App.Messaging.JsonNode(MelmeTro.core.JsonConstants.NODETYPE_VALUE, a, b);
            this.current.AddChild(c);
        }
    }
}
