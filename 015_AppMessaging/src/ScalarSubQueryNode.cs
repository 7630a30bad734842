using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// A correlated sub-query that gives a single value: it runs again for each outer row, and
    /// its value is the first column of its first row (NULL when it returns no row).
    /// </summary>
    internal class ScalarSubQueryNode : SubQueryNode
    {
        private bool criteria;

        internal ScalarSubQueryNode(bool criteria, ItemList<ColumnNode> correlations, SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool subselect, QueryContext context, IDataConnection connection)
            : base(correlations, subQuery, alias, parent, subselect, context, connection)
        {
            this.criteria = criteria;
        }

        protected override ColumnExpressionBase CreateNode(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool subselect, QueryContext context, IDataConnection connection)
        {
            return new ScalarSubQueryNode(criteria, GetCorrelations(), subQuery, alias, parent, subselect, context, connection);
        }

        /// <summary>
        /// A value, not a condition: correlated only as part of a condition.
        /// </summary>
        public override bool IsCorrelated()
        {
            return criteria && GetParent().IsCorrelated();
        }

        protected override bool HasResultRow(IResultSet results)
        {
            return results.GetColumnCount() == 1;
        }

        protected override IValue ReadResult(IResultSet results)
        {
            if (!results.Next())
            {
                return ScalarValue.NullValue;
            }
            return new RankedValue(results.GetValue(0, results.GetMetadata()[0].GetDataType()));
        }
    }
}
