using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A map kept in key order that also finds the neighbours of a key: LowerKey gives the greatest
    /// key below it, HigherKey the least key above it and CeilingKey the least key at or above it
    /// (default when none).
    /// </summary>
    internal class SortedBucketMap<K, V> : SortedList<K, V>
    {
        public SortedBucketMap(IComparer<K> comparer) : base(comparer)
        {
        }

        public K LowerKey(K key)
        {
            int i = FirstIndexNotBelow(key) - 1;
            return i >= 0 ? Keys[i] : default(K);
        }

        public K HigherKey(K key)
        {
            int i = FirstIndexNotBelow(key);
            if (i < Count && Comparer.Compare(Keys[i], key) == 0)
            {
                i++;
            }
            return i < Count ? Keys[i] : default(K);
        }

        public K CeilingKey(K key)
        {
            int i = FirstIndexNotBelow(key);
            return i < Count ? Keys[i] : default(K);
        }

        private int FirstIndexNotBelow(K key)
        {
            int low = 0;
            int high = Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (Comparer.Compare(Keys[mid], key) < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }
    }
}
