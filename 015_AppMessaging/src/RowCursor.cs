/*
 * Collects rows and returns them one at a time. Without key columns it uses the list itself in
 * insertion order. With key columns it uses a hash index that groups rows by their key values.
 * TryAddRow stores a row and reports whether the capacity is still unfilled. ResetTo places the
 * read, and Next returns rows until null. With an index, ResetTo builds a probe key from the given
 * row, and Next walks only the bucket with the same hash. Without one, ResetTo goes back to the
 * first stored row.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// メモリ上に展開した行のリストをキーカラムにもとづいてOrderByやJoin処理に備えてソートしたり、特定の条件に合致する行のみに絞りこんだ行リストを生成する。
    /// </summary>
    internal class RowCursor : ItemList<IEvaluationContext> {
        /// <summary>
        /// Null when no key columns are given. Every public method then uses the base list and
        /// position.
        /// </summary>
        private IBatchCollection index;
        /// <summary>
        /// Offset of the next read in the base list, used only when index is null.
        /// </summary>
        private int position;
        /// <summary>
        /// Starts at 1 and changes only through SetCapacity with a positive value.
        /// </summary>
        private int capacity;

        /// <summary>
        /// Holds key values, through NodeList, together with the rows stored under that key.
        /// NextRow increments before it reads, so ResetCursor must run first for the first call to
        /// return row 0.
        /// </summary>
        private sealed class RowBuffer : NodeList, RowSet {
            private ItemList<IEvaluationContext> rows;
            private int cursor;
            public RowBuffer(int size) : base(size) {
                rows = new ItemList<IEvaluationContext>();
            }
            public void ResetCursor() {
                cursor = -1;
            }
            /// <summary>
            /// Example: two rows after ResetCursor return row 0, then row 1, then null, and null on
            /// every later call.
            /// </summary>
            public IEvaluationContext NextRow() {
                cursor++;
                if (cursor < rows.Size()) {
                    return rows.Get(cursor);
                }
                return null;
            }
            public void AddRow(IEvaluationContext row) {
                rows.Add(row);
            }
            public void AddValue(IValue value) {
                AddItem(value);
            }
            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// A key of values used by SortedRowIndex. Its next link lets the keys form a chain in key
        /// order beside the sorted map.
        /// </summary>
        private sealed class SortKey : NodeList, ISortKey {
            private ISortKey next;
            public SortKey(int size) : base(size) {
            }
            /// <summary>
            /// Compares position by position and returns the first nonzero CompareValues result. A
            /// null other counts as below this key, and int.MaxValue is returned. Example: (1,2)
            /// against (1,2,3) matches on both values, the loop ends, and 2 - 3 = -1 puts the
            /// shorter key first.
            /// </summary>
            public int CompareKey(ISortKey other) {
                if (other == null) {
                    return int.MaxValue;
                }
                // This is a reference check only. Separate keys with equal values still go through
                // the value loop.
                if (this == other) {
                    return 0;
                }
                int ordinal = 0;
                using (ItemEnumerator2<IValue> values = Iterate()) {
                    while (values.MoveNext()) {
                        IValue current = values.s;
                        IValue otherValue = other.Get(ordinal);
                        int result = current.CompareValues(otherValue);
                        if (result != 0) {
                            return result;
                        }
                        ordinal++;
                    }
                }
                return GetCount() - other.GetCount();
            }
            public ISortKey GetNext() {
                return next;
            }
            public void SetNext(ISortKey key) {
                next = key;
            }
        }
        /// <summary>
        /// Passes to CompareKey, so the order of the map and the bound check in GetItems use the
        /// same comparison.
        /// </summary>
        private sealed class KeyComparer : IComparer<ISortKey> {
            public int Compare(ISortKey first, ISortKey second) {
                return first.CompareKey(second);
            }
        }
        /// <summary>
        /// Groups stored rows into buckets found by the hash code of their store key. Each bucket
        /// is a RowBuffer that holds the key values and the rows added under them.
        /// </summary>
        private sealed class HashedRowIndex : KeyValueMap<int, RowSet>, IBatchCollection {
            /// <summary>
            /// Key columns in the order keyColumns.Keys listed them. Both key builders walk this
            /// list, so key positions line up.
            /// </summary>
            private ItemList<ColumnNode> tables;
            private GroupedColumns<ColumnNode, FlaggedList> tableMap;
            // Type and format codes per key position, applied to both the probe and the store key.
            private int[] keyTypeCodes;
            private int[] keyFormatCodes;
            /// <summary>
            /// Counts every added row, not the number of buckets, and GetCount returns it.
            /// </summary>
            private int matchCount;
            /// <summary>
            /// The bucket chosen by the last Remove call, or null when its probe matched nothing.
            /// </summary>
            private RowSet currentBucket;

            public HashedRowIndex(GroupedColumns<ColumnNode, FlaggedList> keyColumns, ColumnInfo[] leftColumns, ColumnInfo[] rightColumns) {
                var keys = new ItemList<ColumnNode>();
                foreach (ColumnNode column in keyColumns.Keys)
                    keys.Add(column);
                tables = keys;
                tableMap = keyColumns;
                InitializeConversions(leftColumns, rightColumns);
            }
            /// <summary>
            /// Builds one store key and one probe key from typed sample rows and records, for each
            /// position, the type and format of the store key. keyTypeCodes is still null during
            /// these two builds, so the sample keys are built without conversion.
            /// </summary>
            private void InitializeConversions(ColumnInfo[] leftColumns, ColumnInfo[] rightColumns) {
                IEvaluationContext rightSample = CreateSampleRow(rightColumns);
                IEvaluationContext leftSample = CreateSampleRow(leftColumns);
                RowSet lookupKey = BuildLookupKey(rightSample);
                RowSet storeKey = BuildStoreKey(leftSample);
                // Both sides must produce the same number of key values, because one pair of code
                // arrays indexes both.
                Guard.Assert(lookupKey.Count == storeKey.Count);
                int count = lookupKey.Count;
                keyTypeCodes = new int[count];
                keyFormatCodes = new int[count];
                for (int i = 0; i < count; i++) {
                    // Codes read from the store key are applied by both BuildStoreKey and
                    // BuildLookupKey, so both keys end up with the same types.
                    IValue storeValue = storeKey.Get(i);
                    keyTypeCodes[i] = storeValue.GetTypeCode();
                    keyFormatCodes[i] = storeValue.GetFormatCode();
                }
            }
            /// <summary>
            /// The sample row holds one constant of the matching type per column, so key
            /// expressions can be evaluated without real data.
            /// </summary>
            private IEvaluationContext CreateSampleRow(ColumnInfo[] columns) {
                IEvaluationContext row = new NodeList(0);
                foreach (ColumnInfo column in columns) {
                    IValue value = DataValue.GetConstantForCode(column.GetDataType());
                    row.AddItem(value);
                }
                return row;
            }
            /// <summary>
            /// Probe key: for each key column, only the first expression in its group is evaluated
            /// against the row, because the break ends the inner loop. The result is then converted
            /// to the recorded type for that position.
            /// </summary>
            private RowSet BuildLookupKey(IEvaluationContext row) {
                var key = new RowBuffer(0);
                int ordinal = 0;
                using (ItemEnumerator2<ColumnNode> columns = tables.Iterate()) {
                    while (columns.MoveNext()) {
                        ColumnNode column = columns.s;
                        using (ItemEnumerator2<ExpressionNode> nodes = tableMap.GetOrDefault(column).Iterate()) {
                            while (nodes.MoveNext()) {
                                IValue value = nodes.s.GetValueForRow(row);
                                if (keyTypeCodes != null) {
                                    value = DataValue.Convert(value, keyTypeCodes[ordinal], keyFormatCodes[ordinal]);
                                    ordinal++;
                                }
                                key.AddValue(value);
                                break;
                            }
                        }
                    }
                }
                return key;
            }
            /// <summary>
            /// Store key: each key column is evaluated directly against the row and converted to
            /// the recorded type. This gives the same types as the probe key.
            /// </summary>
            private RowSet BuildStoreKey(IEvaluationContext row) {
                var key = new RowBuffer(0);
                int ordinal = 0;
                using (ItemEnumerator2<ColumnNode> columns = tables.Iterate()) {
                    while (columns.MoveNext()) {
                        IValue value = columns.s.GetValueForRow(row);
                        if (keyTypeCodes != null) {
                            value = DataValue.Convert(value, keyTypeCodes[ordinal], keyFormatCodes[ordinal]);
                            ordinal++;
                        }
                        key.AddValue(value);
                    }
                }
                return key;
            }
            /// <summary>
            /// Example: rows A and B whose store keys hash to the same value. A stores its new
            /// bucket, B finds that bucket and is appended, and matchCount becomes 2. The key built
            /// for B is thrown away.
            /// </summary>
            public void Add(IEvaluationContext row) {
                RowSet bucket = BuildStoreKey(row);
                int hash = bucket.GetHashCode();
                if (!ContainsKey(hash)) {
                    Put(hash, bucket);
                } else {
                    bucket = Get(hash);
                }
                bucket.AddRow(row);
                matchCount++;
            }
            public void Remove(IEvaluationContext row) {
                // With nothing stored, the method returns early and currentBucket is left
                // unchanged.
                if (GetCount() == 0) {
                    return;
                }
                // The probe row is keyed through BuildLookupKey, using each column's matching
                // expression, and then hashed the same way as the stored keys.
                int hash = BuildLookupKey(row).GetHashCode();
                if (ContainsKey(hash)) {
                    currentBucket = Get(hash);
                    currentBucket.ResetCursor();
                    return;
                }
                currentBucket = null;
            }
            /// <summary>
            /// Returns the next row of the chosen bucket. Returns null once the bucket is used up,
            /// or when no bucket matched.
            /// </summary>
            public IEvaluationContext GetItems() {
                if (currentBucket == null) {
                    return null;
                }
                return currentBucket.NextRow();
            }
            /// <summary>
            /// Each bucket is emptied before the map itself is cleared, and the row count goes back
            /// to zero.
            /// </summary>
            public void Clear() {
                foreach (var bucket in Values) {
                    ((RowSet)bucket).Clear();
                }
                base.Clear();
                matchCount = 0;
            }
            public int GetCount() {
                return matchCount;
            }
            public bool IsReady() {
                return true;
            }
        }
        /// <summary>
        /// A sorted map from key to row, ordered by KeyComparer. Each key is also linked to the
        /// next one in key order, so GetItems can walk a range by following the links.
        /// </summary>
        private sealed class SortedRowIndex : SortedBucketMap<ISortKey, IEvaluationContext>, IBatchCollection {
            private ItemList<ColumnNode> tableNames;
            private GroupedColumns<ColumnNode, FlaggedList> tableMap;
            private ISortKey leftKeys;
            private ISortKey rightKeys;
            private ISortKey cursorKey;

            public SortedRowIndex(GroupedColumns<ColumnNode, FlaggedList> keyColumns) : base(new RowCursor.KeyComparer()) {
                var keys = new ItemList<ColumnNode>();
                foreach (ColumnNode column in keyColumns.Keys) {
                    keys.Add(column);
                }
                tableNames = keys;
                tableMap = keyColumns;
            }
            /// <summary>
            /// Builds the bounds of a range walk. For each key column, the first expression of its
            /// group is evaluated against the row and added to both keys, so lower and upper hold
            /// the same values.
            /// </summary>
            private void SetBounds(IEvaluationContext row) {
                ISortKey lower = new SortKey(0);
                ISortKey upper = new SortKey(int.MaxValue);
                using (ItemEnumerator2<ColumnNode> columns = tableNames.Iterate()) {
                    while (columns.MoveNext()) {
                        ColumnNode column = columns.s;
                        FlaggedList nodes = tableMap.GetOrDefault(column);
                        IValue lowerValue = null;
                        IValue upperValue = null;
                        using (ItemEnumerator2<ExpressionNode> expressions = nodes.Iterate()) {
                            while (expressions.MoveNext()) {
                                lowerValue = expressions.s.GetValueForRow(row);
                                upperValue = lowerValue;
                                break;
                            }
                        }
                        lower.AddItem(lowerValue);
                        upper.AddItem(upperValue);
                    }
                }
                leftKeys = lower;
                rightKeys = upper;
            }
            /// <summary>
            /// Store key for a row: each key column is evaluated against the row in tableNames
            /// order.
            /// </summary>
            private ISortKey BuildKey(IEvaluationContext row) {
                var key = new SortKey(row.GetCount());
                using (ItemEnumerator2<ColumnNode> columns = tableNames.Iterate()) {
                    while (columns.MoveNext()) {
                        ExpressionNode column = columns.s;
                        key.AddItem(column.GetValueForRow(row));
                    }
                }
                return key;
            }
            /// <summary>
            /// When LowerKey returns a key, the new key is spliced into the chain right after it, ahead of
            /// whatever followed. Otherwise its next link comes from HigherKey.
            /// </summary>
            public void Add(IEvaluationContext row) {
                ISortKey key = BuildKey(row);
                ISortKey existing = this.LowerKey(key);
                if (existing != null) {
                    ISortKey following = existing.GetNext();
                    existing.SetNext(key);
                    key.SetNext(following);
                } else {
                    key.SetNext(HigherKey(key));
                }
                // This is the two-argument insert of the map, not a recursive call.
                Add(key, row);
            }
            /// <summary>
            /// Positions a walk; nothing is removed. leftKeys becomes a head node pointing at the
            /// result of CeilingKey, and rightKeys gets no successor.
            /// </summary>
            public void Remove(IEvaluationContext row) {
                if (Count == 0) {
                    return;
                }
                SetBounds(row);
                // The key that CeilingKey returns is linked after leftKeys, so the first GetItems
                // call moves onto it.
                ISortKey first = this.CeilingKey(leftKeys);
                leftKeys.SetNext(first);
                rightKeys.SetNext(null);
                cursorKey = leftKeys;
            }
            public IEvaluationContext GetItems() {
                if (cursorKey == null) {
                    return null;
                }
                cursorKey = cursorKey.GetNext();
                if (cursorKey == null) {
                    return null;
                }
                // The walk stops at the first key that compares equal to or above rightKeys.
                // cursorKey is then cleared, so later calls also return null.
                if (cursorKey.CompareKey(rightKeys) >= 0) {
                    cursorKey = null;
                    return null;
                }
                return this[cursorKey];
            }
            /// <summary>
            /// Every key's link is cut before the map is cleared, so no key still points at another
            /// key.
            /// </summary>
            public void Clear() {
                foreach (ISortKey key in Keys) {
                    key.SetNext(null);
                }
                base.Clear();
            }
            public int GetCount() {
                return Count;
            }
        }
        /// <summary>
        /// capacity starts at 1. Only HashedRowIndex is created here. With null or empty key
        /// columns the cursor stays a plain list, and the column arrays go unused.
        /// </summary>
        public RowCursor(GroupedColumns<ColumnNode, FlaggedList> keyColumns, ColumnInfo[] leftColumns, ColumnInfo[] rightColumns) {
            capacity = 1;
            if (keyColumns != null && keyColumns.Count > 0) {
                index = new HashedRowIndex(keyColumns, leftColumns, rightColumns);
            }
        }
        /// <summary>
        /// With an index, this picks the bucket that matches the row's key. position is reset in
        /// both cases.
        /// </summary>
        public void ResetTo(IEvaluationContext row) {
            if (index != null) {
                index.Remove(row);
            }
            position = 0;
        }
        public IEvaluationContext Next() {
            if (index != null) {
                return index.GetItems();
            }
            // The same as position >= Size. With three rows, positions 0, 1 and 2 return rows, and
            // position 3 returns null without advancing.
            if (position + 1 > this.Size()) {
                return null;
            }
            return Get(position++);
        }
        /// <summary>
        /// Returns true while the count after adding stays below capacity. Example: with capacity
        /// 3, the first two rows give 1 &lt; 3 and 2 &lt; 3, which are true, and the third gives 3
        /// &lt; 3, which is false. A null row is not stored and returns false.
        /// </summary>
        public bool TryAddRow(IEvaluationContext row) {
            if (row == null) {
                return false;
            }
            if (index != null) {
                index.Add(row);
                return index.GetCount() < capacity;
            }
            Add(row);
            return this.Size() < capacity;
        }
        /// <summary>
        /// A zero or negative count is ignored and the previous capacity is kept.
        /// </summary>
        public void SetCapacity(int count) {
            if (count > 0) {
                capacity = count;
            }
        }
        /// <summary>
        /// With an index, this is the number of rows added to the index since the last Clear.
        /// </summary>
        public int CountRows() {
            if (index == null) {
                return this.Size();
            }
            return index.GetCount();
        }
        /// <summary>
        /// Rows added through TryAddRow while an index exists go only to the index. Both the index
        /// and the base list are cleared here.
        /// </summary>
        public override void Clear() {
            if (index != null) {
                index.Clear();
            }
            base.Clear();
        }
    }
}
