using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A row of values in the query engine. GetCount gives the row's id (the source row number),
    /// GetDepth how often it was nested, and GetIdentity the instance that made it. Nest copies the
    /// row one level deeper, so a joined row can grow without changing the row it came from.
    /// </summary>
    internal class NodeList : ItemList<IValue>, IEvaluationContext
    {
        private static int instanceCounter = 0;

        private int id;
        private int depth;
        private int identity;
        private int joinedHash;

        public NodeList(int id)
        {
            this.id = id;
            identity = ++instanceCounter;
            joinedHash = id;
        }

        public new int GetCount()
        {
            return id;
        }

        public int GetDepth()
        {
            return depth;
        }

        public int GetIdentity()
        {
            return identity;
        }

        public IValue GetValueAt(int index)
        {
            return this[index];
        }

        public void AddItem(IValue value)
        {
            Add(value);
        }

        public void Prepend(IValue value)
        {
            Insert(0, value);
        }

        public IEvaluationContext Nest()
        {
            NodeList copy = new NodeList(id);
            copy.depth = depth + 1;
            copy.joinedHash = joinedHash;
            copy.AddRange(this);
            return copy;
        }

        /// <summary>
        /// Hash over the ids of the rows joined into this one; the same source rows give the same
        /// hash when they are read again.
        /// </summary>
        public int ComputeHash()
        {
            return joinedHash;
        }

        /// <summary>
        /// Rows holding equal values hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (IValue value in this)
            {
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }
            return hash;
        }

        public void AppendAll(IEvaluationContext context)
        {
            AddRange(context);
            joinedHash = joinedHash * 31 + context.ComputeHash();
        }
    }
}
