using System.Collections.Generic;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for creating multi-stage rows operator.
     */
    public interface ISortedRows<K, V>
    {
        /// <summary>
        /// A map for the staged row operators.
        /// </summary>
        void Put(K key, V value);
        V Get(K key);
        ICollection<V> Values();
        ICollection<K> Keys();

        /// <summary>
        /// Clear removes every entry.
        /// </summary>
        void Clear();
    }
}
