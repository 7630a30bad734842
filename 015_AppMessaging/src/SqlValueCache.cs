using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// An instance which contains column databound values.
    /// </summary>
    internal class SqlValueCache : KeyValueMap<string, SqlValue>
    {
        private static string BuildKey(ExpressionNode e)
        {
            // The key is lowercased "tableAlias->columnAlias". A null alias appears as an empty
            // part, because string concatenation treats null as empty.
            return (e.GetTableAlias() + "->" + e.GetColumnAlias()).ToLower();
        }

        /// <summary>
        /// Gets value provided by record for given column. If there is no bind returns null.
        /// </summary>
        /// <param name="e">Column expression.</param>
        /// <returns>Value provided by record for given column.</returns>
        public SqlValue GetValue(ExpressionNode e)
        {
            // A null expression returns null, the same as a missing entry.
            if (e == null)
                return null;
            var r1 = BuildKey(e);
            // syncRoot is static, so all caches share one lock.
            lock (syncRoot)
            {
                if (ContainsKey(r1))
                {
                    return Get(r1);
                }
            }
            return null;
        }

        /// <summary>
        /// Stores value provided by record for given column.
        /// </summary>
        /// <param name="e">Column expression.</param>
        /// <param name="i">Value provided by record for given column.</param>
        public void SetValue(ExpressionNode e, SqlValue i)
        {
            // A null expression is ignored, and nothing is stored.
            if (e == null)
                return;
            var r1 = BuildKey(e);
            lock (syncRoot)
            {
                // An existing key is overwritten or rejected according to the map's A. Only A is
                // used for every write.
                Put(r1, i);
            }
        }

        /// <summary>
        /// Returns true if and only if the cache contains a value.
        /// </summary>
        public bool HasEntries()
        {
            return (GetCount() > 0) ? true : false;
        }
        
        private static object syncRoot = new object();
    }
}
