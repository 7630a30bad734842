using System.Collections.Generic;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style sorted map over SortedDictionary: Put adds or replaces, Get gives the default
    /// value for a missing key.
    /// </summary>
    public class JavaSortedMap<K, V> : SortedDictionary<K, V>
    {
        public JavaSortedMap()
        {
        }

        public JavaSortedMap(IDictionary<K, V> dictionary) : base(dictionary)
        {
        }

        public JavaSortedMap(IComparer<K> comparer) : base(comparer)
        {
        }

        public void Put(K key, V value)
        {
            this[key] = value;
        }

        public V Get(K key)
        {
            V value;
            TryGetValue(key, out value);
            return value;
        }

        public int Size()
        {
            return Count;
        }
    }
}
