/*
 * Orders the keys of a Hashtable by the integer each key maps to. The constructor copies the keys
 * into the base list and keeps the table, and CompareItems looks up both positions there.
 */
using EvdeFen.Sql;
using App.Messaging;
using System.Collections;

namespace App.Messaging
{
    internal sealed class KeyOrderComparer : ItemCollectionBase<string>
    {
        private Hashtable positions;

        public KeyOrderComparer(Hashtable order):base(new string[0])
        {
            foreach(string key in order.Keys)
            {
                _list.Add(key);
            }
            positions = order;
        }

        /// <summary>
        /// Every value must be a boxed int; a key missing from the table yields null, and the
        /// unboxing cast then throws. For example, with {b:0, a:1}, b sorts before a.
        /// </summary>
        public override int CompareItems(string left, string right)
        {
            int i1 = (int)positions[left];
            int i2 = (int)positions[right];
            if (i1 > i2)
            {
                return 1;
            }
            else if (i1 < i2)
            {
                return -1;
            }

            return 0;
        }

        protected internal override string GetKey(string item)
        {
           return null;
        }
    }
}
