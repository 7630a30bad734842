/*
 * StoreList keeps a CacheNode tree in step with the list: each added or inserted item is cast to
 * ConnectionSettings4, and the node from its GetNode is attached to or inserted into store before
 * the list itself changes. Positions in store are offset by GetBaseIndex, so list index i maps to
 * store child offset plus i. AppendRaw changes only the list.
 */
using System;
using nsoftware.IPWorks;
namespace DataAccess
{
    internal sealed class StoreList : ItemList, ICloneable
    {
        internal CacheNode store;
        internal StoreList(CacheNode node) : base()
        {store = node;}
        /// <summary>
        /// Returns the index of the first store child whose content equals the ECertMgr.Ⴍ value; a
        /// match at 0 and no match at all both give 0.
        /// </summary>
        private int GetBaseIndex()
        {
            int index = 0;
            int count = store.Count();
            while (index < count)
            {
                bool found = SmpSessionTable.KeysEqual<string, string>(store.NodeAt(index).ReadContent(), ECertMgr.Ⴍ(13, 8, 675280779), 'Ě', 'Ŵ');
                if (found)
                {
                    break;
                }

                index++;
            }

            if (index == count)
            {
                return 0;
            }

            return index;
        }

        internal override void InsertAt(int index, object item)
        {
            int offset = GetBaseIndex();
            // With a base index of 2, inserting at list index 1 places the node at store child 3.
            store.InsertChild(((ConnectionSettings4)item).GetNode(), offset + index);
            base.InsertAt(index, item);
        }

        public override int Add(object item)
        {
            store.AttachChild(((ConnectionSettings4)item).GetNode());
            int result = base.Add(item);
            return result;
        }

        /// <summary>
        /// Skips store, so the list and the tree no longer line up one to one.
        /// </summary>
        public void AppendRaw(object item)
        {
            base.Add(item);
        }

        public override void Clear()
        {
            // Children are removed until FindChild returns null, then the list itself is emptied.
            while (store.FindChild(ECertMgr.Ⴍ(5, 3, 675280768)) != null)
            {
                store.RemoveByName(ECertMgr.Ⴍ(1, 3, 675280768));
            }

            base.Clear();
        }

        internal override bool ContainsItem(object item)
        {
            // The node is unlinked from store before the list looks for the item, even if the item
            // is absent.
            store.Unlink(((ConnectionSettings4)item).GetNode());
            bool flag = base.ContainsItem(item);
            return flag;
        }

        internal override void RemoveIndex(int index)
        {
            int offset = GetBaseIndex();
            store.RemoveAt(offset + index);
            base.RemoveIndex(index);
        }

        internal override void InsertItem(object item, int index)
        {
            int offset = GetBaseIndex();
            store.InsertChild(((ConnectionSettings4)item).GetNode(), offset + index);
            base.InsertItem(item, index);
        }

        static StoreList()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        internal static sbyte ToSignedByte(long value, int key, short seed)
        {
            // Converts only when seed XOR key is 26, e.g. key 10 and seed 16; otherwise 0 is
            // returned. Convert.ToSByte throws OverflowException outside −128 to 127.
            if (((seed ^ key) - 26) == 0)
            {
                return Convert.ToSByte(value);
            }

            return default(sbyte);
        }
    }
}
