using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// The equality join conditions found per table: a key column of the table and the
    /// expressions over tables joined before it that it must equal. ResolveMap gives the key
    /// columns of one table, moved by the table's column offset so they read the table's own rows,
    /// with the expressions the rows of the earlier tables are looked up by.
    /// </summary>
    internal class CorrelationMap : IJoinPushdown
    {
        private KeyValueMap<EvdeFen.Sql.SqlTable, ItemList<KeyValuePair<ColumnNode, FlaggedList>>> mappings = new KeyValueMap<EvdeFen.Sql.SqlTable, ItemList<KeyValuePair<ColumnNode, FlaggedList>>>();

        public void AddMapping(EvdeFen.Sql.SqlTable table, ColumnNode column, FlaggedList conditions, bool joinCondition)
        {
            ItemList<KeyValuePair<ColumnNode, FlaggedList>> list = mappings.Get(table);
            if (list == null)
            {
                list = new ItemList<KeyValuePair<ColumnNode, FlaggedList>>();
                mappings.Put(table, list);
            }
            list.Add(new KeyValuePair<ColumnNode, FlaggedList>(column, conditions));
        }

        /// <summary>
        /// Only conditions that must hold (marked) are used; null when the table has none.
        /// </summary>
        public GroupedColumns<ColumnNode, FlaggedList> ResolveMap(EvdeFen.Sql.SqlTable table, int columnOffset)
        {
            ItemList<KeyValuePair<ColumnNode, FlaggedList>> list = mappings.Get(table);
            if (list == null)
            {
                return null;
            }
            GroupedColumns<ColumnNode, FlaggedList> map = new GroupedColumns<ColumnNode, FlaggedList>(new ColumnComparer());
            foreach (KeyValuePair<ColumnNode, FlaggedList> mapping in list)
            {
                if (!mapping.Value.IsMarked() || mapping.Value.Size() == 0)
                {
                    continue;
                }
                ColumnNode key = mapping.Key.CloneWithPosition(mapping.Key.GetSortOrder(), mapping.Key.GetSourceLocation());
                key.SetRowIndex(mapping.Key.GetRowIndex() - columnOffset);
                map[key] = mapping.Value;
            }
            return map.Count == 0 ? null : map;
        }

        public void Clear()
        {
            mappings.Clear();
        }

        private sealed class ColumnComparer : IComparer<ColumnNode>
        {
            public int Compare(ColumnNode x, ColumnNode y)
            {
                int result = x.GetRowIndex().CompareTo(y.GetRowIndex());
                if (result != 0)
                {
                    return result;
                }
                return string.Compare(x.GetColumnName(), y.GetColumnName(), System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
