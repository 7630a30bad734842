using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A map kept in the order of its comparer: y reads the value of a key (default when missing),
    /// c stores a value under a key, M gives the number of entries.
    /// </summary>
    internal class GroupedColumns<K, V> : SortedDictionary<K, V>
    {
        public GroupedColumns(IComparer<K> comparer) : base(comparer)
        {
        }

        public V y(K key)
        {
            V value;
            TryGetValue(key, out value);
            return value;
        }

        public void c(K key, V value)
        {
            this[key] = value;
        }

        public int M()
        {
            return Count;
        }
    }
}
