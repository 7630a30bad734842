using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// Rows kept under their group, order or distinct key, in key order. A null key (one group
    /// over all rows) comes first. SetEntry keeps the row already stored under an equal key, so
    /// the group row that holds the aggregate cells stays; AddEntry replaces it.
    /// </summary>
    internal class NodeMap
    {
        private SortedDictionary<CompositeNode, IEvaluationContext> entries = new SortedDictionary<CompositeNode, IEvaluationContext>(new KeyComparer());
        private IEvaluationContext nullKeyEntry;

        public int Count
        {
            get { return entries.Count + (nullKeyEntry == null ? 0 : 1); }
        }

        public IEnumerable<IEvaluationContext> Values
        {
            get
            {
                List<IEvaluationContext> values = new List<IEvaluationContext>();
                if (nullKeyEntry != null)
                {
                    values.Add(nullKeyEntry);
                }
                values.AddRange(entries.Values);
                return values;
            }
        }

        public void SetEntry(CompositeNode key, IEvaluationContext row)
        {
            if (GetEntry(key) == null)
            {
                AddEntry(key, row);
            }
        }

        public void AddEntry(CompositeNode key, IEvaluationContext row)
        {
            if (key == null)
            {
                nullKeyEntry = row;
            }
            else
            {
                entries[key] = row;
            }
        }

        public IEvaluationContext GetEntry(CompositeNode key)
        {
            if (key == null)
            {
                return nullKeyEntry;
            }
            IEvaluationContext row;
            entries.TryGetValue(key, out row);
            return row;
        }

        public void Clear()
        {
            entries.Clear();
            nullKeyEntry = null;
        }

        private sealed class KeyComparer : IComparer<CompositeNode>
        {
            public int Compare(CompositeNode x, CompositeNode y)
            {
                return x.CompareValues(y);
            }
        }
    }
}
