using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// A correlated EXISTS sub-query. Its children are the outer columns the sub-query refers to,
    /// so the outer query binds them; for each outer row their values go to the sub-query in a
    /// value cache and the sub-query runs again. The value is true when it returns a row.
    /// </summary>
    internal class SubQueryNode : SubQueryExpressionBase
    {
        private ItemList<ColumnNode> correlations;
        private IEvaluationContext currentRow;

        internal SubQueryNode(ItemList<ColumnNode> correlations, SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool subselect, QueryContext context, IDataConnection connection)
            : base(subQuery, alias, parent, subselect, context, connection, false)
        {
            this.correlations = correlations;
            foreach (ColumnNode column in correlations)
            {
                column.SetOwner(this);
            }
        }

        protected ItemList<ColumnNode> GetCorrelations()
        {
            return correlations;
        }

        protected override ColumnExpressionBase CreateNode(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool subselect, QueryContext context, IDataConnection connection)
        {
            return new SubQueryNode(correlations, subQuery, alias, parent, subselect, context, connection);
        }

        public override ItemList<ExpressionBase> GetChildren()
        {
            ItemList<ExpressionBase> children = new ItemList<ExpressionBase>();
            foreach (ColumnNode column in correlations)
            {
                children.Add(column);
            }
            return children;
        }

        public override void SetChildren(ExpressionBase oldChild, ExpressionBase newChild)
        {
            for (int i = 0; i < correlations.Size(); i++)
            {
                if (correlations.Get(i) == oldChild && newChild is ColumnNode)
                {
                    correlations.Set(i, (ColumnNode)newChild);
                    return;
                }
            }
        }

        /// <summary>
        /// An EXISTS is a condition, and conditions report true (see CriteriaCondition).
        /// </summary>
        public override bool IsCorrelated()
        {
            return true;
        }

        public override IValue GetValueForRow(IEvaluationContext row)
        {
            currentRow = row;
            return base.GetValueForRow(row);
        }

        /// <summary>
        /// The outer columns' values of the current row, keyed the way the sub-query's columns
        /// look them up.
        /// </summary>
        protected override SqlValueCache BindParameters(SqlQueryStatement sql, QueryParameterCollection bound)
        {
            base.BindParameters(sql, bound);
            SqlValueCache cache = new SqlValueCache();
            foreach (ColumnNode column in correlations)
            {
                IValue value = column.GetValueForRow(currentRow);
                object raw = value == null ? null : value.GetRawValue();
                cache.SetValue(column, new SqlValue(column.GetColumnInfo(-1, 0).GetDataType(), raw));
            }
            return cache;
        }

        protected override bool HasResultRow(IResultSet results)
        {
            return true;
        }

        protected override IValue ReadResult(IResultSet results)
        {
            return results.Next() ? TriState.TrueValue : TriState.FalseValue;
        }
    }
}
