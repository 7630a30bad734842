/*
 * An abstract cursor that reads one table through a subclass-supplied result object and links to
 * further cursors through nextJoin, forming a chain that evaluates a multi-table join. The first
 * cursor, with join type NONE, drives the query. It reads its own rows one at a time and passes
 * each one down the chain to be matched, then projects the output columns, groups the rows,
 * filters them by the having condition and removes duplicates. Joined cursors load their rows into
 * a RowCursor buffer one block at a time, and MoveNextBlock steps through those blocks, so the
 * driving table is rescanned once for each block. Outer-join rows are kept in hash-keyed trackers
 * and emitted once at the end through GetAllRows. SetNextJoin and SetLimits must be called before
 * Initialize, and Initialize must run before any rows are fetched.
 */
using System;
using System.Collections.Generic;

namespace App.Messaging
{
    abstract partial class JoinCursor<TResult> : IRowSource2, IJoinSource
    {
        /// <summary>
        /// Number of rows fetched since the last rewind. It is pre-incremented in NextRow, so the
        /// first row passed to FetchRow is numbered 1.
        /// </summary>
        private int rowNumber;
        private TResult result;
        private EvdeFen.Sql.SqlTable table;
        private EvdeFen.Sql.JoinType joinType;
        private ExpressionNode joinCondition;
        /// <summary>
        /// Used as hash sets holding the ComputeHash values of rows that have matched, with Marker
        /// as the dummy value. They are created only for the join types that need them (see
        /// CreateTrackers), and a null tracker means that side is not tracked.
        /// </summary>
        private Dictionary<int, object> matchedLeft;
        private Dictionary<int, object> matchedRight;
        /// <summary>
        /// Left rows that have not matched yet, keyed by hash. A row is removed again as soon as it
        /// matches in any later block.
        /// </summary>
        private NestedRowDictionary unmatchedLeft;
        /// <summary>
        /// Rows to read per page when the source has no paging. It defaults to 100 and is
        /// overwritten by SetLimits.
        /// </summary>
        private int blockSize;
        /// <summary>
        /// Output rows allowed per JoinAll call before the driving loop pauses. SetLimits asserts
        /// it is at least 10.
        /// </summary>
        private int maxRows;
        private bool hasAggregates;
        /// <summary>
        /// True when SetFetchAll starts a fresh fetch, which makes JoinAll rewind the driving
        /// source and reload the first downstream blocks.
        /// </summary>
        private bool restart;
        private bool needsFinalPass;
        /// <summary>
        /// Set when JoinAll stopped early because the block was full or the limit was hit. The next
        /// call then carries on reading where it stopped instead of moving to the next downstream
        /// block.
        /// </summary>
        private bool paused;
        /// <summary>
        /// True from a successful open until the first fetch. While it is set, Rewind has no need
        /// to reopen the source.
        /// </summary>
        private bool freshlyOpened;
        private EvdeFen.Sql.ColumnInfo[] columns;
        private EvdeFen.Sql.ColumnInfo[] outerColumns;
        private ExpressionNode havingCondition;
        private ExpressionNode distinctKey;
        /// <summary>
        /// Number of leading select entries that are real output columns. The select entries after
        /// this index are hidden filter or group-key expressions. It starts at -1 until Initialize
        /// sets it.
        /// </summary>
        private int outputColumnCount;
        private int columnCount;
        /// <summary>
        /// How many columns of earlier tables come before this table's columns in a combined row.
        /// CombineRows uses it to prepend that many nulls to right-only rows.
        /// </summary>
        private int columnOffset;
        private IJoinSource nextJoin;
        private EvdeFen.Sql.ColumnInfo[] columnInfos;
        private bool hasNextJoin;
        /// <summary>
        /// When true, FlushGroups still produces one padded row if no rows were grouped at all.
        /// </summary>
        private bool emitEmptyGroup;
        /// <summary>
        /// Output rows still allowed under limit plus offset. int.MaxValue means unlimited, and
        /// IsLimitReached checks for zero.
        /// </summary>
        private int remaining;
        private int limit;
        private int offset;
        private JoinCursor<TResult>.JoinTimer timer;
        private QueryContext2 context;
        private ItemList<ExpressionNode> selectList;
        private ItemList<ExpressionNode> havingList;
        private ItemList<ExpressionNode> distinctList;
        private ItemList<IEvaluationContext> outputRows;
        private NodeMap groupRows;
        private NodeMap distinctRows;
        /// <summary>
        /// Block of this table's rows loaded by FillBuffer. While it is non-null, Rewind and
        /// NextRow read from it instead of the result.
        /// </summary>
        private RowCursor pageBuffer;
        /// <summary>
        /// Row key taken from the context in Initialize and handed to every new RowCursor.
        /// </summary>
        private GroupedColumns<ColumnNode, FlaggedList> sourceKey;

        /// <summary>
        /// Called once from Initialize, after the result is opened, to describe this table's
        /// columns.
        /// </summary>
        protected abstract EvdeFen.Sql.ColumnInfo[] BuildColumns(TResult p0, QueryContext2 p1);

        /// <summary>
        /// Called from CloseJoin to release the current result. The field is cleared right after.
        /// </summary>
        protected abstract void ReleaseResult(TResult p0);

        /// <summary>
        /// The last argument is the mode that OpenSource derives from the context's parameter mode.
        /// </summary>
        protected abstract TResult OpenResult(QueryContext2 p0, EvdeFen.Sql.SqlTable p1, EvdeFen.Sql.ColumnInfo[] p2, int p3);

        protected abstract void CloseResult(TResult p0);

        /// <summary>
        /// Returns null when the source is exhausted. NextRow passes a fresh NodeList sized by the
        /// 1-based row number.
        /// </summary>
        protected abstract IEvaluationContext FetchRow(TResult p0, IEvaluationContext p1);

        /// <summary>
        /// Only reached through QueryTotalRows and QueryRowsOffset, and only when the result
        /// supports paging.
        /// </summary>
        protected abstract int GetTotalRows(TResult p0);

        protected abstract int GetRowsOffset(TResult p0);

        protected abstract void SetPageWatcher(TResult p0, EvdeFen.Sql.INextPageWatcher p1);

        protected JoinCursor(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.JoinType joinType)
        {
            // Defaults that mean no limit and no offset. outputColumnCount is -1 until Initialize
            // runs.
            blockSize = 100;
            havingList = new ItemList<ExpressionNode>();
            distinctList = new ItemList<ExpressionNode>();
            outputColumnCount = -1;
            outputRows = new ItemList<IEvaluationContext>();
            remaining = int.MaxValue;
            limit = -1;
            offset = -1;
            hasAggregates = false;
            this.table = table;
            this.joinType = joinType;
            // Only joined cursors load blocks through FillBuffer, so only they get a timer.
            // FillBuffer is never reached for other join types.
            if (IsJoinType()) timer = new JoinTimer();
        }

        private bool IsLimitReached()
        {
            return remaining == 0;
        }

        /// <summary>
        /// Decides at which stage the limit is counted. Projection counts a row only when there is
        /// neither grouping nor distinct. Group flushing counts it only when there is no distinct,
        /// and FlushDistinct always counts it. The limit is therefore applied once, to the rows
        /// that actually leave the last stage.
        /// </summary>
        private void DecrementRemaining(bool grouped, bool distinct)
        {
            if (groupRows != null & grouped) return;
            if (distinctRows != null & distinct) return;
            if (remaining > 0) remaining--;
        }

        private bool IsBlockFull()
        {
            // With aggregates the block is never full, so every row is grouped before any output
            // is produced.
            return GetOutput().GetSize() >= (hasAggregates ? int.MaxValue : maxRows);
        }

        /// <summary>
        /// For NONE, the single row becomes a one-element list, or null at end of input. For joined
        /// types, every remaining row of this source is combined with the outer row and kept when
        /// the join condition is true.
        /// </summary>
        private ItemList<IEvaluationContext> JoinRows(IEvaluationContext outer, IEvaluationContext row)
        {
            // Joined cursors always need an outer row. Only the driving cursor passes null.
            Guard.Assert(joinType.Equals(EvdeFen.Sql.JoinType.NONE) || outer != null);
            ItemList<IEvaluationContext> q;
            if (joinType.Equals(EvdeFen.Sql.JoinType.NONE))
            {
                if (row == null) return null;
                q = new ItemList<IEvaluationContext>();
                q.Add(row);
                return q;
            }
            q = new ItemList<IEvaluationContext>();
            for (; row != null; row = NextRow())
            {
                IEvaluationContext joined = CombineRows(outer, row);
                if (joinCondition == null || joinCondition.GetValueForRow(joined).Equals(TriState.TrueValue))
                {
                    q.Add(joined);
                    MarkMatched(outer, row);
                }
            }
            // The outer row is recorded as unmatched only if nothing matched in this pass. A match
            // in a later block removes it again through MarkMatched.
            if (q.GetSize() == 0) MarkUnmatched(outer);
            // Anti joins emit nothing here. Their unmatched left rows come out later through
            // GetUnmatchedLeft.
            if (joinType.Equals(EvdeFen.Sql.JoinType.LEFT_ANTI)) q.Clear();
            return q;
        }

        /// <summary>
        /// Builds a combined row. A null right pads the left row with this table's columnCount
        /// nulls. A null left puts columnOffset nulls in front of the right row to stand for the
        /// earlier tables. Otherwise the right row's values are appended to the left row.
        /// </summary>
        private IEvaluationContext CombineRows(IEvaluationContext left, IEvaluationContext right)
        {
            if (right == null)
            {
                left = left.Nest();
                for (int v = 0; v < columnCount; v++) left.AddItem(ScalarValue.NullValue);
            }
            else
            {
                if (left == null)
                {
                    left = right.Nest();
                    for (int i = 0; i < columnOffset; i++) left.Prepend(ScalarValue.NullValue);
                }
                else
                {
                    left = left.Nest();
                    left.AppendAll(right);
                }
            }
            return left;
        }

        /// <summary>
        /// With a buffer, the buffer is reset for the given outer row. Without one, the source is
        /// reopened when it cannot be moved back to its first page, and the row numbering restarts
        /// at zero.
        /// </summary>
        private void Rewind(IEvaluationContext p)
        {
            try
            {
                if (pageBuffer != null)
                {
                    pageBuffer.ResetTo(p);
                    return;
                }
                if (NeedsReopen()) OpenSource();
                CloseResult(result);
                rowNumber = 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private IEvaluationContext NextRow()
        {
            try
            {
                if (pageBuffer != null)
                {
                    return pageBuffer.Next();
                }
                // After the first fetch, a later Rewind has to check again whether the source must
                // be reopened.
                freshlyOpened = false;
                return FetchRow(result, new NodeList(++rowNumber));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private bool SupportsPaging()
        {
            // The casts go through object because TResult is an unconstrained type parameter.
            return (object) result is EvdeFen.Sql.IPageResult && ((EvdeFen.Sql.IPageResult) ((object) result)).IsPagingSupport();
        }

        /// <summary>
        /// A freshly opened result is already at the start. A paged result is reopened only if
        /// MoveToFirstPage fails, and a result without paging is always reopened.
        /// </summary>
        private bool NeedsReopen()
        {
            if (freshlyOpened) return false;
            if (!SupportsPaging()) return true;
            return !((EvdeFen.Sql.IPageResult) ((object) result)).MoveToFirstPage();
        }

        /// <summary>
        /// A paged result's own cache size is used when it is positive. Otherwise the fallback is
        /// 1.
        /// </summary>
        private int GetCacheSize()
        {
            if (SupportsPaging())
            {
                int size = ((EvdeFen.Sql.IPageResult) ((object) result)).GetCacheSize();
                if (size > 0) return size;
            }
            return 1;
        }

        private void SetCacheSize(int p0)
        {
            if (SupportsPaging()) ((EvdeFen.Sql.IPageResult) ((object) result)).SetCacheSize(p0);
        }

        /// <summary>
        /// Returns -1 when the result does not page, and callers use that as a no-paging marker.
        /// </summary>
        private int QueryTotalRows()
        {
            try
            {
                if (!SupportsPaging()) return -1;
                return GetTotalRows(result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private int QueryRowsOffset()
        {
            try
            {
                if (!SupportsPaging()) return -1;
                return GetRowsOffset(result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the next row of this source, joins it to the outer row p, and pushes any matches
        /// through the rest of the chain.
        /// </summary>
        private ItemList<IEvaluationContext> FetchJoined(IEvaluationContext p, bool rewind)
        {
            if (rewind) Rewind(p);
            IEvaluationContext row = NextRow();
            ItemList<IEvaluationContext> r = JoinRows(p, row);
            // Null means the driving source is exhausted. An empty list means no match, and it is
            // not sent downstream.
            if (r == null || r.GetSize() == 0) return r;
            ItemList<IEvaluationContext> r2 = new ItemList<IEvaluationContext>();
            // The rows are copied into a new list because nextJoin.JoinAll returns its own output
            // list, which it clears on its next call.
            r2.AddAll(nextJoin != null ? nextJoin.JoinAll(r) : r);
            return r2;
        }

        /// <summary>
        /// Keeps only rows accepted by the hidden filter entries. Each kept row is a new row laid
        /// out as the output columns, then the distinct columns, then the having columns, which
        /// matches the result indexes set in PrepareColumns. keepAll skips the filter check, which
        /// the padded empty-group row uses.
        /// </summary>
        private ItemList<IEvaluationContext> ProjectRows(ItemList<IEvaluationContext> p, bool keepAll)
        {
            if (selectList.GetSize() == 0) return p;
            ItemList<IEvaluationContext> q = new ItemList<IEvaluationContext>();
            using (ItemEnumerator2<IEvaluationContext> it = p.Iterate())
            {
                while (it.MoveNext())
                {
                    IEvaluationContext row = it.Value;
                    if (IsLimitReached()) break;
                    CompositeNode key = null;
                    bool accepted = true;
                    // Walks the hidden entries from the last one back to outputColumnCount and
                    // stops as soon as a filter rejects the row.
                    for (int i = selectList.GetSize() - 1; i >= outputColumnCount & accepted; i--)
                    {
                        ExpressionNode node = selectList[i];
                        if (!node.IsGrouped())
                        {
                            IValue value = node.GetValueForRow(row);
                            if (node.IsAggregate() || node.IsOrdered())
                            {
                                // Aggregate and ordered entries evaluate to the key of the group
                                // this row belongs to.
                                key = (CompositeNode) value;
                            }
                            else
                            {
                                Guard.Assert(value is TriState);
                                accepted = keepAll || value.Equals(TriState.TrueValue);
                            }
                        }
                    }
                    if (accepted)
                    {
                        NodeList projected = new NodeList(row.GetCount());
                        if (groupRows != null) groupRows.SetEntry(key, projected);
                        AppendColumns(row, projected, selectList, outputColumnCount, 0, groupRows, key, keepAll);
                        AppendColumns(row, projected, distinctList, distinctList.GetSize(), outputColumnCount, groupRows, key, keepAll);
                        AppendColumns(row, projected, havingList, havingList.GetSize(), outputColumnCount + distinctList.GetSize(), groupRows, key, keepAll);
                        q.Add(projected);
                        // Counted against the limit only when no grouping or distinct stage
                        // follows (see DecrementRemaining).
                        DecrementRemaining(true, true);
                    }
                }
            }
            return q;
        }

        private void AppendColumns(IEvaluationContext p, NodeList projected, ItemList<ExpressionNode> nodes, int count, int start, NodeMap groups, CompositeNode key, bool keepAll)
        {
            for (int i = 0; i < count; i++)
            {
                ExpressionNode node = nodes[i];
                // PrepareColumns creates groupRows whenever a select or having entry is windowed,
                // so groups is set for windowed select and having entries.
                if (node.IsWindowed()) ((ColumnFlagNode) node).Prepare(groups.GetEntry(key), i + start, keepAll);
                IValue value = node.GetValueForRow(p);
                projected.AddItem(value);
            }
        }

        /// <summary>
        /// Only the driving cursor keeps the limit and offset. Downstream cursors receive -1 for
        /// both, so only the final rows are limited, while the row and block sizes are shared by
        /// the whole chain.
        /// </summary>
        public void SetLimits(int kl, int hV, int jZ, int gE)
        {
            limit = kl;
            offset = hV;
            maxRows = jZ;
            blockSize = gE;
            Guard.Assert(maxRows >= 10);
            if (nextJoin != null) nextJoin.SetLimits(-1, -1, jZ, gE);
        }

        public ItemList<IEvaluationContext> JoinAll(ItemList<IEvaluationContext> hn)
        {
            outputRows.Clear();
            if (IsLimitReached()) return GetOutput();
            // The driving loop is a block nested loop. For each combination of downstream blocks,
            // the driving table is rescanned from the start, and MoveNextBlock advances the
            // blocks.
            if (joinType.Equals(EvdeFen.Sql.JoinType.NONE))
            {
                bool rewind = restart;
                // After a pause the current blocks are still in use, so they are not advanced.
                if (hasNextJoin && !paused)
                {
                    rewind = MoveNextBlock(restart);
                }
                paused = false;
                do
                {
                    for (ItemList<IEvaluationContext> l = FetchJoined(null, rewind); l != null; l = FetchJoined(null, false))
                    {
                        GetOutput().AddAll(ProjectRows(l, false));
                        // For the driving cursor IsJoinType is false, so this stops at a full
                        // block or at the limit.
                        if (IsLimitReached() || (!IsJoinType() && IsBlockFull()))
                        {
                            paused = true;
                            break;
                        }
                    }
                    // Every later pass over a new downstream block has to start again from the
                    // first driving row.
                    rewind = true;
                } while (hasNextJoin && !IsBlockFull() && !IsLimitReached() && MoveNextBlock(false));
                // Outer-join leftovers from the whole chain are added when nothing else was
                // produced or when aggregating.
                if (GetOutput().GetSize() == 0 || hasAggregates) GetOutput().AddAll(ProjectRows(GetAllRows(), false));
                FlushGroups();
                FlushDistinct();
            }
            else
            {
                // Joined cursors match every incoming row against all of their buffered rows.
                using (ItemEnumerator2<IEvaluationContext> it = hn.Iterate())
                {
                    while (it.MoveNext())
                    {
                        IEvaluationContext n = it.Value;
                        GetOutput().AddAll(FetchJoined(n, true));
                    }
                }
            }
            return GetOutput();
        }

        /// <summary>
        /// Collects the rows only outer joins produce: left rows that never matched, padded with
        /// nulls, and right rows that never matched, with nulls in front. These rows are pushed
        /// through the remaining joins across all of their blocks, and the downstream cursors' own
        /// leftovers are added. The trackers are cleared as they are read, so a second call adds
        /// nothing from this level.
        /// </summary>
        public ItemList<IEvaluationContext> GetAllRows()
        {
            ItemList<IEvaluationContext> t = new ItemList<IEvaluationContext>();
            t.AddAll(GetUnmatchedLeft());
            t.AddAll(GetUnmatchedRight());
            if (nextJoin != null)
            {
                ItemList<IEvaluationContext> joined = new ItemList<IEvaluationContext>();
                if (t.GetSize() > 0)
                {
                    bool more = IsJoinType() && nextJoin.MoveNextBlock(true);
                    do
                    {
                        joined.AddAll(nextJoin.JoinAll(t));
                    } while (more && nextJoin.MoveNextBlock(false));
                }
                joined.AddAll(nextJoin.GetAllRows());
                t = joined;
            }
            return t;
        }

        /// <summary>
        /// Adds nulls for this table's columns and for every later table in the chain.
        /// </summary>
        public IEvaluationContext AddPadding(IEvaluationContext p)
        {
            for (int i = 0; i < columnCount; i++)
            {
                p.AddItem(new RankedValue((object) null));
            }
            if (nextJoin != null) return nextJoin.AddPadding(p);
            return p;
        }

        /// <summary>
        /// Resolves the select entries and counts the windowed, aggregate and ordered ones. It
        /// gives the distinct and having columns consecutive result indexes after the output
        /// columns. Grouping is switched on when any of them is present.
        /// </summary>
        private void PrepareColumns()
        {
            int flagged = 0;
            int aggregated = 0;
            int ordered = 0;
            using (ItemEnumerator2<ExpressionNode> it = selectList.Iterate())
            {
                while (it.MoveNext())
                {
                    ExpressionNode node = it.Value;
                    node.Resolve(context);
                    if (node.IsWindowed())
                    {
                        flagged++;
                        // A windowed entry in sum state forces FlushGroups to make a second pass
                        // over the groups.
                        needsFinalPass = needsFinalPass || ((ColumnFlagNode) node).IsSumState();
                    }
                    if (node.IsAggregate()) aggregated++;
                    if (node.IsOrdered()) ordered++;
                }
            }
            int index = outputColumnCount;
            if (distinctKey != null)
            {
                distinctRows = new NodeMap();
                using (ItemEnumerator2<ExpressionNode> it = distinctList.Iterate())
                {
                    while (it.MoveNext())
                    {
                        it.Value.SetResultIndex(index++);
                    }
                }
                distinctKey.Resolve(context);
            }
            if (havingCondition != null)
            {
                using (ItemEnumerator2<ExpressionNode> it = havingList.Iterate())
                {
                    while (it.MoveNext())
                    {
                        ExpressionNode node = it.Value;
                        node.SetResultIndex(index++);
                        if (node.IsWindowed()) flagged++;
                    }
                }
                havingCondition.Resolve(context);
            }
            if (flagged > 0 || aggregated > 0 || ordered > 0)
            {
                hasAggregates = true;
                groupRows = new NodeMap();
            }
            // Windowed entries without any aggregate still yield one row on empty input.
            emitEmptyGroup = (flagged > 0 && aggregated == 0);
        }

        private void CreateTrackers()
        {
            // Right and full joins need to know which of this table's rows matched. Left, full and
            // anti joins need to know which outer rows never matched.
            if (joinType.Equals(EvdeFen.Sql.JoinType.RIGHT) || joinType.Equals(EvdeFen.Sql.JoinType.FULL))
            {
                matchedRight = new Dictionary<int, object>();
            }
            if (joinType.Equals(EvdeFen.Sql.JoinType.LEFT) || joinType.Equals(EvdeFen.Sql.JoinType.FULL) || joinType.Equals(EvdeFen.Sql.JoinType.LEFT_ANTI))
            {
                unmatchedLeft = new NestedRowDictionary();
                matchedLeft = new Dictionary<int, object>();
            }
        }

        /// <summary>
        /// Replaces the collected output with the group rows. On the fast path the groups are
        /// copied as they are. Otherwise the windowed output entries are evaluated on each group,
        /// and the having condition decides which groups are kept.
        /// </summary>
        private void FlushGroups()
        {
            if (groupRows == null || groupRows.Count == 0)
            {
                if (!emitEmptyGroup) return;
                IEvaluationContext empty = AddPadding(new NodeList(0));
                ItemList<IEvaluationContext> rows = new ItemList<IEvaluationContext>();
                rows.Add(empty);
                // Projecting one all-null row creates the single group that FlushGroups then
                // emits.
                ProjectRows(rows, true);
            }
            emitEmptyGroup = false;
            GetOutput().Clear();
            try
            {
                if (needsFinalPass == false && havingCondition == null && distinctKey == null)
                {
                    foreach (IEvaluationContext group in groupRows.Values)
                    {
                        if (IsLimitReached())
                        {
                            return;
                        }
                        GetOutput().Add(group);
                        DecrementRemaining(false, true);
                    }
                    return;
                }
                foreach (IEvaluationContext group in groupRows.Values)
                {
                    if (IsLimitReached())
                    {
                        return;
                    }
                    for (int i = 0; i < outputColumnCount; i++)
                    {
                        ExpressionNode node = selectList[i];
                        if (node.IsWindowed()) ((ExpressionNode) (ColumnFlagNode) node).GetRowValue(group);
                    }
                    if (havingCondition == null)
                    {
                        GetOutput().Add(group);
                        DecrementRemaining(false, true);
                        continue;
                    }
                    if (havingCondition.GetRowValue(group).Equals(TriState.TrueValue))
                    {
                        // Removes the trailing having columns from a group that passes, so the
                        // having values never reach the caller. For example, a 5-column group with
                        // 2 having entries loses indexes 4 and 3.
                        for (int n = havingList.GetSize(), i = group.Count - 1; i >= 0 && n > 0; i--, n--)
                        {
                            group.RemoveAt(i);
                        }
                        GetOutput().Add(group);
                        DecrementRemaining(false, true);
                    }
                }
                return;
            }
            finally
            {
                // The groups are cleared even when the loop stops early at the limit, so no rows
                // carry over into the next call.
                groupRows.Clear();
            }
        }

        private void FlushDistinct()
        {
            if (distinctKey == null) return;
            try
            {
                using (ItemEnumerator2<IEvaluationContext> it = GetOutput().Iterate())
                {
                    while (it.MoveNext())
                    {
                        IEvaluationContext row = it.Value;
                        CompositeNode key = (CompositeNode) distinctKey.GetRowValue(row);
                        // Removes the trailing distinct columns. Their values have already been
                        // turned into the key on the line above.
                        for (int n = distinctList.GetSize(), i = row.Count - 1; i >= 0 && n > 0; i--, n--)
                        {
                            row.RemoveAt(i);
                        }
                        distinctRows.AddEntry(key, row);
                    }
                }
                GetOutput().Clear();
                foreach (IEvaluationContext row in distinctRows.Values)
                {
                    if (IsLimitReached())
                    {
                        return;
                    }
                    GetOutput().Add(row);
                    // This is the final stage, so every emitted row counts against the limit here.
                    DecrementRemaining(false, false);
                }
                return;
            }
            finally
            {
                distinctRows.Clear();
            }
        }

        /// <summary>
        /// Rows are tracked by their ComputeHash value alone, so rows with the same hash count as
        /// one row.
        /// </summary>
        private void MarkMatched(IEvaluationContext left, IEvaluationContext right)
        {
            if (matchedRight != null)
            {
                int hash = right.ComputeHash();
                if (!matchedRight.ContainsKey(hash)) matchedRight.Add(hash, JoinCursor<TResult>.Marker);
            }
            if (matchedLeft != null)
            {
                int hash = left.ComputeHash();
                if (!matchedLeft.ContainsKey(hash)) matchedLeft.Add(hash, JoinCursor<TResult>.Marker);
                // A left row that matches in any block stops being a candidate for null padding.
                if (unmatchedLeft != null) unmatchedLeft.Remove(hash);
            }
        }

        private void MarkUnmatched(IEvaluationContext p)
        {
            if (unmatchedLeft == null) return;
            int hash = p.ComputeHash();
            if (matchedLeft.ContainsKey(hash)) return;
            unmatchedLeft.AddRow(hash, p);
        }

        private ItemList<IEvaluationContext> GetUnmatchedRight()
        {
            ItemList<IEvaluationContext> f = new ItemList<IEvaluationContext>();
            if (matchedRight == null) return f;
            // The buffer is set aside so that Rewind and NextRow scan the whole raw source instead
            // of one block. The finally block restores it.
            RowCursor saved = pageBuffer;
            pageBuffer = null;
            try
            {
                Rewind(null);
                if (saved != null)
                {
                    SetCacheSize(1);
                    QueryTotalRows();
                }
                do
                {
                    for (IEvaluationContext row = NextRow(); row != null; row = NextRow())
                    {
                        if (matchedRight.ContainsKey(row.ComputeHash())) continue;
                        f.Add(CombineRows(null, row));
                    }
                } while (saved != null && QueryRowsOffset() > 0);
            }
            finally
            {
                pageBuffer = saved;
            }
            // Clearing the tracker makes this a one-time operation.
            matchedRight = null;
            return f;
        }

        private ItemList<IEvaluationContext> GetUnmatchedLeft()
        {
            ItemList<IEvaluationContext> v = new ItemList<IEvaluationContext>();
            if (unmatchedLeft == null) return v;
            using (ItemEnumerator2<IEvaluationContext> it = unmatchedLeft.GetAllRows().Iterate())
            {
                while (it.MoveNext())
                {
                    IEvaluationContext row = it.Value;
                    v.Add(CombineRows(row, null));
                }
            }
            unmatchedLeft = null;
            matchedLeft = null;
            return v;
        }

        public ItemList<IEvaluationContext> GetOutput()
        {
            return outputRows;
        }

        public IRowSource2 AsRowSource()
        {
            return this;
        }

        public int GetOutputCount()
        {
            return outputRows.GetSize();
        }

        /// <summary>
        /// Sets this cursor up, then recurses down the chain. The arguments are the shared context,
        /// the number of columns in front of this table, and those columns' descriptions.
        /// </summary>
        public void Initialize(QueryContext2 p0, int p1, EvdeFen.Sql.ColumnInfo[] p2)
        {
            Guard.Assert(p1 >= 0);
            context = p0;
            outerColumns = p2;
            columnOffset = p1;
            // Uses the limit and offset, so SetLimits has to be called before Initialize.
            context.Prepare(limit, offset);
            OpenSource();
            Guard.Assert(result != null);
            columns = LoadColumns();
            columnCount = columns.Length;
            BindColumns();
            if (nextJoin != null)
            {
                EvdeFen.Sql.ColumnInfo[] d;
                // The next cursor sees this table's columns after all earlier ones. For example,
                // if this cursor has 2 columns at offset 0, the next one gets offset 2 and a
                // 2-element outer array.
                int outerCount = outerColumns == null ? 0 : outerColumns.Length;
                int ownCount = columns.Length;
                d = new EvdeFen.Sql.ColumnInfo[outerCount + ownCount];
                for (int i = 0; i < outerCount; i++)
                {
                    d[i] = outerColumns[i];
                }
                for (int i = 0; i < ownCount; i++)
                {
                    d[outerCount + i] = columns[i];
                }
                nextJoin.Initialize(context, columnOffset + columnCount, d);
            }
            // Only the driving cursor handles projection, having and distinct. Joined cursors only
            // need the trackers and the row key.
            if (joinType.Equals(EvdeFen.Sql.JoinType.NONE))
            {
                selectList = context.GetRoots();
                ApplyCachedValues();
                outputColumnCount = context.GetStandaloneCount();
                havingCondition = SplitFirst(context.GetLeftChain(), havingList);
                distinctKey = SplitFirst(context.GetRightChain(), distinctList);
                BindExpressionTables(selectList);
                PrepareColumns();
                hasNextJoin = (nextJoin != null && nextJoin.HasNextJoin());
            }
            else
            {
                CreateTrackers();
                sourceKey = context.GetRows(table, columnOffset);
            }
            FindJoinCondition();
        }

        private void OpenSource()
        {
            if (result != null)
            {
                // The existing result is released first. false leaves the downstream cursors open.
                CloseJoin(false);
            }
            int mode = context.GetMetaSource().GetParameterMode();
            // Unless the context's mode is strict, one of two fixed modes is used, chosen by
            // whether this cursor is joined.
            if (!ResultFlags.IsStrict(mode)) mode = IsJoined() ? 16 : 0;
            TResult opened = OpenResult(context, table, outerColumns, mode);
            freshlyOpened = (opened != null);
            result = opened;
        }

        /// <summary>
        /// Uses the first grouped root whose table alias matches this table's alias, ignoring case.
        /// If none matches, joinCondition stays null and every row matches.
        /// </summary>
        private void FindJoinCondition()
        {
            using (ItemEnumerator2<ExpressionNode> it = context.GetRoots().Iterate())
            {
                while (it.MoveNext())
                {
                    ExpressionNode node = it.Value;
                    if (node.IsGrouped() && IdentifierComparison.CompareIgnoreCase(node.GetTableAlias(), table.GetAlias()) == 0)
                    {
                        joinCondition = node;
                        node.Resolve(context);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first entry as the condition and copies the rest into e. An empty chain
        /// gives null and leaves e empty.
        /// </summary>
        private ExpressionNode SplitFirst(ItemList<ExpressionNode> p, ItemList<ExpressionNode> e)
        {
            e.Clear();
            if (p.GetSize() > 0)
            {
                for (int i = 1; i < p.GetSize(); i++)
                {
                    e.Add(p.GetAt(i));
                }
                return p.GetAt(0);
            }
            return null;
        }

        private bool IsJoined()
        {
            return !joinType.Equals(EvdeFen.Sql.JoinType.NONE);
        }

        private EvdeFen.Sql.ColumnInfo[] LoadColumns()
        {
            return BuildColumns(result, context);
        }

        private void BindColumns()
        {
            BindSqlColumns(table, context, columns);
        }

        private void ApplyCachedValues()
        {
            SqlValueCache cache = context.GetValueCache();
            if (cache == null || !cache.HasEntries()) return;
            ResolveValues(cache, selectList);
        }

        /// <summary>
        /// Climbs from each select entry to its topmost parent, and if that parent is a column
        /// expression, binds it to this table.
        /// </summary>
        private void BindExpressionTables(ItemList<ExpressionNode> nodes)
        {
            using (ItemEnumerator2<ExpressionNode> it = nodes.Iterate())
            {
                while (it.MoveNext())
                {
                    ExpressionNode root = it.Value;
                    ExpressionNode parent = root.GetParent();
                    while (parent != null)
                    {
                        root = parent;
                        parent = root.GetParent();
                    }
                    if (root is ExpressionColumn)
                    {
                        ((ExpressionColumn) root).SetTable(table);
                    }
                }
            }
        }

        public void SetNextJoin(IJoinSource p0)
        {
            nextJoin = p0;
        }

        /// <summary>
        /// With true, starts a fresh fetch. remaining becomes limit plus offset, so limit 10 and
        /// offset 5 allow 15 rows, and the first 5 are then dropped. With false, the next batch is
        /// fetched without resetting anything.
        /// </summary>
        public bool SetFetchAll(bool k)
        {
            restart = k;
            int skip = 0;
            if (k)
            {
                remaining = int.MaxValue;
                if (limit >= 0)
                {
                    remaining = limit;
                    if (offset >= 0) remaining += offset;
                }
                if (offset >= 0) skip = offset;
            }
            ItemList<IEvaluationContext> rows = JoinAll(null);
            while (skip > 0 && rows != null && rows.GetSize() > 0)
            {
                while (skip > 0 && rows.GetSize() > 0)
                {
                    rows.RemoveAt(0);
                    skip--;
                }
                if (rows.GetSize() > 0) return true;
                // Refills the same output list that rows points to, then goes on dropping rows.
                // For example, with an offset of 5 and a first batch of 3 rows, 2 more are dropped
                // from the next batch.
                SetFetchAll(false);
            }
            return (rows != null && rows.GetSize() > 0);
        }

        /// <summary>
        /// True only when this cursor and every cursor after it are joined types, which means they
        /// all buffer blocks.
        /// </summary>
        public bool HasNextJoin()
        {
            return (IsJoinType() && (nextJoin == null || nextJoin.HasNextJoin()));
        }

        /// <summary>
        /// Moves the chain of blocks forward like an odometer. With z false, only the innermost
        /// cursor moves. When it runs out, the cursor before it loads its next block and the inner
        /// ones restart at their first block. With z true, every level loads its first block.
        /// </summary>
        public bool MoveNextBlock(bool z)
        {
            bool f = false;
            if (nextJoin != null)
            {
                f = nextJoin.MoveNextBlock(z);
                if (!f)
                {
                    if (z) return false;
                    return (IsJoinType() && FillBuffer(false) && nextJoin.MoveNextBlock(true));
                }
                if (!z) return true;
            }
            if (!IsJoinType()) return f;
            // A first load reports success even if the buffer is empty, so the driving loop still
            // runs once.
            return FillBuffer(z) || z;
        }

        private bool IsJoinType()
        {
            return (joinType.Equals(EvdeFen.Sql.JoinType.INNER) || joinType.Equals(EvdeFen.Sql.JoinType.LEFT_SEMI) || joinType.Equals(EvdeFen.Sql.JoinType.RIGHT) || joinType.Equals(EvdeFen.Sql.JoinType.LEFT) || joinType.Equals(EvdeFen.Sql.JoinType.LEFT_ANTI) || joinType.Equals(EvdeFen.Sql.JoinType.FULL) || joinType.Equals(EvdeFen.Sql.JoinType.CROSS));
        }

        /// <summary>
        /// Fills the buffer with this table's next block. A first call rewinds the source. Later
        /// calls let the timer resize the block from how the previous block performed. Returns
        /// whether any rows were loaded.
        /// </summary>
        private bool FillBuffer(bool first)
        {
            RowCursor buffer = pageBuffer;
            if (buffer != null)
            {
                buffer.Clear();
            }
            else
            {
                buffer = new RowCursor(sourceKey, columns, outerColumns);
            }
            // The buffer is detached while it is filled, so NextRow reads from the result itself.
            pageBuffer = null;
            int pageRows = -1;
            int pages = GetCacheSize();
            bool paging = SupportsPaging();
            if (first)
            {
                Rewind(null);
                pageRows = QueryTotalRows();
            }
            else
            {
                timer.Sample();
                pages = timer.ComputeBlockSize();
                SetCacheSize(pages);
                pageRows = QueryRowsOffset();
            }
            int totalPages = pages;
            timer.Start(totalPages);
            int left = pages;
            while (left > 0 && (paging == false || pageRows > 0))
            {
                int wanted = (paging == true ? pageRows : blockSize);
                buffer.SetCapacity(buffer.CountRows() + wanted);
                int before = buffer.CountRows();
                while (buffer.TryAddRow(NextRow()))
                {
                }
                // Fewer rows than wanted means the source is exhausted.
                if ((buffer.CountRows() - before) < wanted)
                {
                    break;
                }
                left--;
                if (left > 0)
                    pageRows = QueryRowsOffset();
                else if (first && buffer.CountRows() < blockSize)
                {
                    left = pages;
                    totalPages += pages;
                    pageRows = QueryRowsOffset();
                }
            }
            timer.SetBlockRows(totalPages);
            // The cache size is put back to 1 once the block is loaded.
            SetCacheSize(1);
            int count = buffer.CountRows();
            pageBuffer = buffer;
            timer.SetRowTotal(count);
            return count > 0;
        }

        /// <summary>
        /// Releases this result. Only a termination closes the rest of the chain as well.
        /// </summary>
        public void CloseJoin(bool isTermination)
        {
            ReleaseResult(result);
            result = default(TResult);
            if (isTermination && nextJoin != null) nextJoin.CloseJoin(isTermination);
        }

        public int GetColumnCount2()
        {
            return GetColumnInfos().Length;
        }

        public EvdeFen.Sql.ColumnInfo[] GetColumnInfos()
        {
            // The column list is built once. It needs Initialize to have set the select list
            // first.
            if (columnInfos != null) return columnInfos;
            ItemList<EvdeFen.Sql.ColumnInfo> list = new ItemList<EvdeFen.Sql.ColumnInfo>();
            int ordinal = 0;
            for (int i = 0; i < outputColumnCount; i++)
            {
                ExpressionNode node = selectList.GetAt(i);
                int part = 0;
                // Each output column can expand into several column descriptions. Each description
                // gets a running ordinal and its part index within that column.
                foreach (ExpressionNode child in node.GetPath())
                {
                    EvdeFen.Sql.ColumnInfo info = child.GetColumnInfo(ordinal, part);
                    Guard.Assert(info != null);
                    list.Add(info);
                    part++; ordinal++;
                }
            }
            columnInfos = list.ToArray(typeof(EvdeFen.Sql.ColumnInfo));
            return columnInfos;
        }

        public void SetWatcher(EvdeFen.Sql.INextPageWatcher iPageWatcher)
        {
            SetPageWatcher(result, iPageWatcher);
            if (nextJoin != null) nextJoin.SetWatcher(iPageWatcher);
        }

        protected virtual void BindSqlColumns(EvdeFen.Sql.SqlTable p0, QueryContext2 p1, EvdeFen.Sql.ColumnInfo[] p2)
        {
            bool isQuery = p0.GetQuery() != null;
            bool isNested = p0.GetNestedJoin() != null;
            KeyValueMap<string, ItemList<EvdeFen.Sql.ColumnInfo>> byName = new KeyValueMap<string, ItemList<EvdeFen.Sql.ColumnInfo>>();
            foreach (EvdeFen.Sql.ColumnInfo column in p2)
            {
                // The lookup name depends on the table kind: the alias for a subquery,
                // name::tableAlias for a nested join, and otherwise the plain column name. It is
                // lowercased, and each list holds just that one column.
                string name = isQuery ? column.GetColumnAlias() : (isNested ? column.GetColumnName() + "::" + column.GetTableAlias() : column.GetColumnName());
                ItemList<EvdeFen.Sql.ColumnInfo> list = new ItemList<EvdeFen.Sql.ColumnInfo>();
                list.Add(column);
                byName.Put(name.ToLower(), list);
            }
            ItemList<EvdeFen.Sql.SqlTable> sources = QueryResolver.GetTableSources(p0);
            p1.BindColumns(isQuery, isNested, sources, byName, p2, columnOffset);
        }

        protected virtual void ResolveValues(SqlValueCache p0, ItemList<ExpressionNode> p1)
        {
            using (ItemEnumerator2<ExpressionNode> it = p1.Iterate())
            {
                while (it.MoveNext())
                {
                    ExpressionNode node = it.Value;
                    ResolveValue(p0, node);
                }
            }
        }

        /// <summary>
        /// Descends to the leaf expressions. A leaf with a cached value is replaced in its parent
        /// by a constant column expression that keeps the original alias. Any node with a non-null
        /// child list is only recursed into.
        /// </summary>
        private void ResolveValue(SqlValueCache p0, ExpressionNode p1)
        {
            EvdeFen.Sql.SqlValue value;
            if (p1.GetChildren() != null)
            {
                using (ItemEnumerator2<ExpressionBase> it = p1.GetChildren().Iterate())
                {
                    while (it.MoveNext())
                    {
                        ExpressionNode child = it.Value;
                        ResolveValue(p0, child);
                    }
                }
                return;
            }

            value = p0.GetValue(p1);
            if (value != null)
            {
                p1.GetParent().SetChildren((ExpressionBase) p1, (ExpressionBase) new ExpressionColumn(new EvdeFen.Sql.SqlValueExpression(value), p1.GetParent(), p1.GetColumnAlias()));
            }
        }

        /// <summary>
        /// Shared dummy value for the hash-set dictionaries.
        /// </summary>
        private static object Marker = new object();

        /// <summary>
        /// Numbers the timers for log output. It is static in a generic class, so each TResult has
        /// its own counter.
        /// </summary>
        private static int tableCounter = 0;

        // Performance measurement tool
        private sealed class JoinTimer
        {
            /// <summary>
            /// Pages added or removed per adjustment. Growing adds twice this amount.
            /// </summary>
            private static int DefaultStep = 2;

            /// <summary>
            /// Two-slot arrays: index 0 holds the previous sample and index 1 the current one.
            /// </summary>
            long[] ticks;
            float[] timePerRow;
            float[] timeDelta;
            float acceleration;
            int step;
            int blockPages;
            int rowsTreated;
            int rowsDelta;
            int tableId;
            int cycle;

            private float GetTimePerRow() { return timePerRow[1]; }
            private float GetTimeDelta() { return timeDelta[1]; }
            private float GetAcceleration() { return acceleration; }

            /// <summary>
            /// Records when a block starts, so the next Sample measures the time from this load to
            /// the next one, including the time spent consuming the block.
            /// </summary>
            public void Start(int p)
            {
                ticks[1] = System.DateTime.Now.Ticks;
                cycle++;
                blockPages = p;
            }

            public void SetBlockRows(int p)
            {
                blockPages = p;
            }

            public void Sample()
            {
                ticks[0] = ticks[1];
                ticks[1] = System.DateTime.Now.Ticks;

                timePerRow[0] = timePerRow[1];
                // Elapsed ticks per buffered row. When no rows were recorded, a divisor of one
                // million is used instead of zero.
                timePerRow[1] = (float) (ticks[1] - ticks[0]) / (float) (rowsTreated == 0 ? 1000000 : rowsTreated);

                timeDelta[0] = timeDelta[1];
                timeDelta[1] = (timePerRow[1] - timePerRow[0]) / (rowsDelta == 0 ? 1000000 : rowsDelta);
                // Change in the per-row trend. The sign is flipped when the block shrank, so a
                // rising cost on a smaller block still reads the same way.
                acceleration = (timeDelta[1] - timeDelta[0]) * (rowsDelta >= 0 ? 1 : -1);
            }

            public void SetRowTotal(int p)
            {
                rowsDelta = p - rowsTreated;
                rowsTreated = p;
            }

            public int ComputeBlockSize()
            {
                int p = blockPages;
                float delta = GetTimeDelta();
                float accel = GetAcceleration();
                // The block grows by 2*step pages when the cost trend is falling, and shrinks by
                // step pages when it is rising, but never down to step pages or fewer. For
                // example, 5 pages with step 2 becomes 9 or 3.
                if (accel < 0 || (accel > 0 && delta < 0))
                {
                    p += step * 2;
                }
                else if (accel > 0 && delta > 0 && p > step)
                {
                    p -= step;
                }
                if (ParameterContext.IsLogging())
                {
                    string t8 = String.Format("[table:{0}; cycle:{1}] time_per_row={2}, treated_rows={3}, new_pages_per_block={4}", this.tableId, cycle, this.GetTimePerRow(), rowsTreated, p);
                    ParameterContext.LogDebug("Joining:" + t8);
                }
                return p;
            }

            public JoinTimer()
            {
                ticks = new long[2];
                timePerRow = new float[2];
                timeDelta = new float[2];
                step = JoinTimer.DefaultStep;
                // Each timer gets the next number from the shared counter.
                tableId = ++JoinCursor<TResult>.tableCounter;
            }
        }
    }
}
