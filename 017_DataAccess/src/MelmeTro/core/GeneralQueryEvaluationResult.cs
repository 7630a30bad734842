/*
 * Holds the outcome of evaluating a query: a ResultInfo status, the unsupported elements and the
 * unsupported operations grouped by rank, and execution tips. Setters store the given references
 * and getters hand them back. Status changes go through UpdateResultInfo, which never lets a
 * Complete report replace None or Partial. No executable query is produced here.
 */
using System;

using EvdeFen.Sql;

using DataAccess;

using MelmeTro.core.j2cs;

namespace MelmeTro.core {
    public class GeneralQueryEvaluationResult : IQueryEvaluationResult {

        private ResultInfo info;

        private MelmeTro.core.j2cs.JavaHashtable<object, object> executionTips;

        /// <summary>
        /// Both unsupported elements and operations live in this one GroupingState, created at
        /// construction so the setters never dereference null.
        /// </summary>
        private GroupedValuesResultSet.GroupingState unsupported = new GroupedValuesResultSet.GroupingState();

        public GeneralQueryEvaluationResult(ResultInfo info) {

            this.info = info;

        }

        public void UpdateResultInfo(ResultInfo info) {

            // Partial is always stored, and any status other than Complete is stored as given;
            // Complete is stored only when the current status is neither None nor Partial, so
            // current Partial followed by Complete stays Partial.
            if (info == ResultInfo.Partial)

                this.info = info;
            else if (info != ResultInfo.Complete || (this.info != ResultInfo.None && this.info != ResultInfo.Partial))

                this.info = info;

        }

        public void SetUnsupportedElements(JavaArrayList<object> unsupportedElements)
        {
            this.unsupported.items = unsupportedElements;
        }

        public void SetUnsupportedOperations(App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> _unsupportedOperations)
        {
            this.unsupported.itemsByRank = (_unsupportedOperations as App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>>);
        }

        public void SetExecutionTips(JavaHashtable<object, object> executionTips) {

            this.executionTips = executionTips;

        }

        public ResultInfo GetResultInfo() {

            return this.info;

        }

        public SQLQuery GetExecutableQuery() {

            // Always null: this result carries no runnable query.
            return null;

        }

        public App.Messaging.ItemList<object> GetUnsupportedElements()
        {
            // The "as" cast gives null when nothing was set.
            return this.unsupported.items as JavaArrayList<object>;
        }

        public App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> GetUnsupportedOperations()
        {
            return this.unsupported.itemsByRank as App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>>;
        }

        public JavaHashtable<object, object> GetExecutionTips() {
            return this.executionTips;
        }

        internal sealed class ScanState
        {
            internal byte[] Buffer;
            internal bool IsReady;
            internal bool IsComplete;
            internal string Label;
            internal int Count;
            internal bool IsCached;

            internal ScanState()
            {
            }
        }
    }
}
