/*
 * Computes medians of value lists. Median sorts the list with the comparer, while Percentile and
 * SelectMedian use a quickselect whose pivot is a median of medians taken over chunks of nine. For
 * even counts, the two middle values are averaged through DataValue.Add and a Divide by 2.
 * Percentile also sends each value through Normalize, which adds it to a zero whose type is chosen
 * by the type code.
 */
using System;
using System.Collections.Generic;

namespace App.Messaging
{
    class MedianCalculator
    {
        // Median
        private IValue Median(ItemList<IValue> values)
        {
            // Even counts average the two middle values: sorted [1, 3, 5, 7] gives (3 + 5) / 2 =
            // 4.
            int count = values.GetSize();
            IValue[] array = values.ToArray(typeof(IValue));
            Array.Sort(array, this.comparer);
            IValue mdp = array[count / 2];
            if ((count % 2) == 1)
            {
                return mdp;
            }
            else
            {
                return DataValue.Divide(DataValue.Add(array[count / 2 - 1], mdp), 2L);
            }
        }

        // Median of medians
        // https://en.wikipedia.org/wiki/Median_of_medians
        private static int ChunkSize = 9;
        private IValue MedianOfMedians(ItemList<IValue> values)
        {
            if (values.GetSize() < ChunkSize)
            {
                return Median(values);
            }
            // Each chunk's exact median feeds a second-level median; for example, 100 values give
            // eleven chunks of nine plus one of one, so 12 medians go to SelectMedian, which
            // recurses through Select on that smaller list.
            ItemList<ItemList<IValue>> chunks = Split(values, ChunkSize);
            ItemList<IValue> medians = new ItemList<IValue>();
            using (ItemEnumerator2<ItemList<IValue>> it = chunks.Iterate())
            {
                while (it.MoveNext())
                {
                    ItemList<IValue> chunk = it.Value;
                    medians.Add(Median(chunk));
                }
            }
            return SelectMedian(medians);
        }

        /// <summary>
        /// The last chunk holds whatever is left: 20 values split into 9, 9 and 2.
        /// </summary>
        private ItemList<ItemList<IValue>> Split(ItemList<IValue> values, int size)
        {
            ItemList<ItemList<IValue>> chunks = new ItemList<ItemList<IValue>>();
            for (int start = 0; start < values.GetSize(); start += size)
            {
                ItemList<IValue> chunk = new ItemList<IValue>();
                for (int i = 0; i < size; i++)
                {
                    int index = start + i;
                    if (index < values.GetSize())
                    {
                        chunk.Add(values.GetAt(index));
                    }
                }
                chunks.Add(chunk);
            }
            return chunks;
        }
        // Partition
        // https://en.wikipedia.org/wiki/Quickselect
        private IValue Select(ItemList<IValue> values, int position)
        {
            if (values.GetSize() == 1)
            {
                return values.GetAt(0);
            }
            // The pivot can be an average that is not in the list, leaving equal empty; position
            // is zero-based. For [5, 1, 5, 9] at position 2, the pivot is 5, lower is [1], equal
            // is [5, 5], and 2 < 1 + 2 returns 5.
            IValue pivot = MedianOfMedians(values);
            ItemList<IValue> lower = new ItemList<IValue>();
            ItemList<IValue> higher = new ItemList<IValue>();
            ItemList<IValue> equal = new ItemList<IValue>();
            using (ItemEnumerator2<IValue> it = values.Iterate())
            {
                while (it.MoveNext())
                {
                    IValue value = it.Value;
                    int cmp = value.CompareValues(pivot);
                    if (cmp < 0)
                    {
                        lower.Add(value);
                    }
                    else if (cmp > 0)
                    {
                        higher.Add(value);
                    }
                    else
                    {
                        equal.Add(value);
                    }
                }
            }
            int lowerCount = lower.GetSize();
            if (position < lowerCount)
            {
                return Select(lower, position);
            }
            int equalCount = equal.GetSize();
            if (position < (lowerCount + equalCount))
            {
                return equal.GetAt(0);
            }
            else
            {
                return Select(higher, position - lowerCount - equalCount);
            }
        }

        /// <summary>
        /// Adds the value to a zero through DataValue.Add: a decimal zero when typeCode is 7, a
        /// double zero otherwise.
        /// </summary>
        private static IValue Normalize(IValue value, int typeCode)
        {
            return DataValue.Add(new RankedValue(typeCode == 7 ? (object) decimal.Zero : (object) 0d), value);
        }

        private IValue SelectMedian(ItemList<IValue> values)
        {
            int count = values.GetSize();
            IValue mdp = Select(values, count / 2);
            if ((count % 2) == 1)
            {
                return mdp;
            }
            else
            {
                return DataValue.Divide(DataValue.Add(Select(values, count / 2 - 1), mdp), 2L);
            }
        }

        public IValue Percentile(ItemList<IValue> values, int typeCode)
        {
            int count = values.GetSize();
            // Positions are zero-based: 5 values take position 2, and 4 values average positions 2
            // and 1, each normalized before and after averaging.
            IValue mdp = Select(values, count / 2);
            mdp = Normalize(mdp, typeCode);
            if ((count % 2) == 1)
            {
                return mdp;
            }

            return Normalize(DataValue.Divide(DataValue.Add(Normalize(Select(values, count / 2 - 1), typeCode), mdp), 2L), typeCode);
        }

        private MedianCalculator.ValueComparer comparer = new MedianCalculator.ValueComparer();

        public sealed class ValueComparer : IComparer<IValue>
        {
            public ValueComparer()
            {
            }

            public int Compare(IValue w, IValue v)
            {
                return w.CompareValues(v);
            }
        }
    }
}
