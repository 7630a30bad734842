using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A map kept in the order of its comparer: GetOrDefault reads the value of a key (default when
    /// missing).
    /// </summary>
    internal class GroupedColumns<K, V> : SortedDictionary<K, V>
    {
        public GroupedColumns(IComparer<K> comparer) : base(comparer)
        {
        }

        public V GetOrDefault(K key)
        {
            V value;
            TryGetValue(key, out value);
            return value;
        }
    }
}
