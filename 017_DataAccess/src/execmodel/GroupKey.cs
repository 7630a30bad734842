using System;
using System.Collections.Generic;

namespace execmodel
{
    /// <summary>
    /// Represents windowing grouping operator in partition grouping clauses. 
    /// Synchronizes inner and outer grouping keys and removes expired groups in windows.
    /// Windowing grouping operoator is used for synchronizing windows and partitions.
    /// </summary>
    public class GroupKey : ColumnList, IGroupKey
    {
        /// <summary>
        /// Maximal overlapped window dimension.
        /// </summary>
        private int maxDimension = 0;

        /// <summary>
        /// Index of the current overlapped window.
        /// </summary>
        private int windowIndex = 0;

        /// <summary>
        /// Analytical function based grouping key.
        /// </summary>
        /// <param name="unique">If true, duplicates are removed.</param>
        /// <param name="name">Name of the column list.</param>
        /// <param name="parent">Parent operator.</param>
        /// <param name="ascendingMask">Ascending/descending flag for grouping keys ordering.</param>
        /// <param name="nullsFirstMask">First/last flag for consequence of null in grouping keys ordering.</param>
        public GroupKey(bool unique, string name, IOperator parent, int[] ascendingMask, int[] nullsFirstMask)
            : base(name, parent, unique, ascendingMask, nullsFirstMask)
        {
        }
        /// <summary>
        /// Named list of columns that provides grouping functionality.
        /// </summary>
        /// <param name="name">Name of the column list.</param>
        /// <param name="parent">Parent operator.</param>
        protected GroupKey(string name, IOperator parent)
            : base(name, parent)
        {
        }

        static GroupKey()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Appends a column value to the ordered list of column values.
        /// Extends maximal independent window dimension to the new value.
        /// </summary>
        /// <param name="value">Column value.</param>
        public override void Append(IValue value)
        {
            int c;

            base.Append(value);
            // Only window pointers mark the key as partitioning and widen maxDimension; plain
            // values leave both untouched.
            if (value is IWindowPointer)
            {
                Partitioning = true;
                c = ((IWindowPointer)value).GetOverlappedDimension();
                // maxDimension only grows, so it holds the largest overlapped dimension of all
                // appended pointers.
                if (maxDimension < c)
                {
                    maxDimension = c;
                }
            }
        }

        /// <summary>
        /// Replaces the specified child / operand with another.
        /// Marks grouping key as partitioning, if partitioning window is added.
        /// </summary>
        /// <param name="oldChild">Old child expression.</param>
        /// <param name="newChild">New child expression.</param>
        public override void ReplaceChild(IOperand oldChild, IOperand newChild)
        {
            base.ReplaceChild(oldChild, newChild);

            // The flag is sticky: once set, replacing the window function with a plain operand
            // does not clear it.
            Partitioning = Partitioning || (newChild is WindowingFunc);
        }

        /// <summary>
        /// Indicates if this operation creates a partition.
        /// </summary>
        /// <returns>True, if this key is a partitioning grouping key.</returns>
        public override bool IsPartitioning()
        {
            bool a = Partitioning;
            return a;
        }

        /// <summary>
        /// Creates overlapped grouping key by initializing partitioning column values.
        /// </summary>
        /// <param name="first">If true, starts with the first overlapped window, otherwise continues with the next one.</param>
        /// <returns>Overlapped grouping key, or null if no window is left.</returns>
        public IGroupKey GetOverlapped(bool first)
        {
            GroupKey groupKey = null;
            GroupKey overlappedKey;
            object item;
            bool multiple;

            if (!IsPartitioning())
            {
                // A non-partitioning key acts as exactly one window: itself on the first call and
                // null after that.
                return first ? this : null; // no need to initialize anything
            }
            if (first)
            {
                windowIndex = 0;
            }
            // Also reached when no window pointer was appended and maxDimension is still 0, so
            // such a key yields null even on the first call.
            if (windowIndex >= maxDimension)
            {
                return null;
            }

            // More than one overlapped window needs a separate key per window; with a single
            // window this key is returned as is and never cleared or refilled.
            multiple = maxDimension > 1;
            if (multiple)
            {
                overlappedKey = ColumnList.CreateGroupEntry(IsUnique(), Name(), Parent(), GetAscendingMask(), GetNullsFirstMask());
            }
            else
            {
                overlappedKey = this;
            }

            // Skips windows whose pointers have expired and stops at the first one that yields a
            // key, so a null result means every remaining window up to maxDimension expired.
            do
            {
                groupKey = overlappedKey;
                if (multiple) // if single window, do not clear, but use this key
                {
                    // The copy is emptied on every pass so values from a skipped, expired window
                    // do not leak into the next one.
                    groupKey.Clear();
                }
                using (IEnumerator<IValue> e = GetEnumerator())
                    while (e.MoveNext())
                    {
                        item = e.Current;
                        if (e.Current is IWindowPointer)
                        {
                            // Each window pointer is replaced by its view for the current window
                            // index; other values are copied unchanged.
                            item = ((IWindowPointer)e.Current).GetOverlappedWindow(windowIndex);

                            if (((IWindowPointer)e.Current).IsExpired())
                            {
                                groupKey = null;
                                break;
                            }
                        }
                        if (multiple)
                        {
                            groupKey.Append(item as IValue);
                        }
                    }
                // Advanced even after a successful key, so the next call with first set to false
                // resumes at the following window. For example, with maxDimension 3, calls yield
                // windows 0, 1, 2 and then null.
                windowIndex++;
            }
            while (groupKey == null && windowIndex < maxDimension);

            return groupKey as IGroupKey;
        }

        /// <summary>
        /// Deactivates expired groups.
        /// </summary>
        /// <param name="groups">Windowing groups.</param>
        public override void DeactivateExpired(IGroups groups)
        {
            // A null group set is ignored.
            if (groups == null)
                return;
            // Non-partitioning keys never deactivate groups.
            if (IsPartitioning())
            { // when partitioning, we check which groups should be expired using ranking windows
                // A group is deactivated as soon as any one of its window pointers reports expiry;
                // the remaining values of that key are not checked.
                foreach (IGroupKey outerKey in groups.Keys())
                {
                    foreach (IValue value in outerKey)
                    {
                        if (value is IWindowPointer)
                        {
                            if (((IWindowPointer)value).IsExpired())
                            {
                                groups.Get(outerKey).SetInactive(); // moves drawers to expired
                                break; // we can remove complete group
                            }
                        }
                    }
                }
            }
        }
    }
}
