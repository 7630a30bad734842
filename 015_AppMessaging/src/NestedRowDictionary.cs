/*
 * Groups evaluation rows under an integer key and keeps at most one row per derived row key within
 * each group. GetAllRows flattens every group into one list in dictionary enumeration order.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class NestedRowDictionary : System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, IEvaluationContext>>
    {
        public void AddRow(int key, IEvaluationContext row)
        {
            System.Collections.Generic.Dictionary<int, IEvaluationContext> rows;
            // The row key combines depth and count: depth 2 and count 15 give 20000015. A later
            // row with the same key in the same group is ignored.
            int rowKey = row.GetCount() + row.GetDepth() * 10000000;
            if (ContainsKey(key))
            {
                rows = base[key];
                if (rows.ContainsKey(rowKey))
                {
                    return;
                }
            }
            else
            {
                rows = new System.Collections.Generic.Dictionary<int, IEvaluationContext>();
                Add(key, rows);
            }

            rows.Add(rowKey, row);
        }

        public ItemList<IEvaluationContext> GetAllRows()
        {
            ItemList<IEvaluationContext> result = new ItemList<IEvaluationContext>();
            foreach (System.Collections.Generic.Dictionary<int, IEvaluationContext> rows in Values)
            {
                foreach (IEvaluationContext row in rows.Values)
                {
                    result.Add(row);
                }
            }

            return result;
        }
    }
}
