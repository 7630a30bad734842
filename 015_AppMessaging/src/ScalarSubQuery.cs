/*
 * Wraps a subquery that must yield one value: the base class runs it, HasResultRow decides whether
 * a result qualifies, ReadResult turns the first row into a value, and CreateNode builds copies of
 * this node type.
 */
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// An <code>Expression</code> class wrapping a query, which corresponds to
    /// an object that must have a single column.
    /// </summary>
    internal class ScalarSubQuery : SubQueryExpressionBase {
        internal ScalarSubQuery(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool correlated, QueryContext context, IDataConnection connection)
            : base(subQuery, alias, parent, correlated, context, connection, true) { }

        protected override ColumnExpressionBase CreateNode(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool correlated, QueryContext context, IDataConnection connection) {
            return new ScalarSubQuery(subQuery, alias, parent, correlated, context, connection);
        }

        protected override bool HasResultRow(IResultSet results) {
            // Exactly one column, with a rows-affected count of at most 1; -1, as QueryResultSet
            // reports, passes.
            return results.GetColumnCount() == 1 && !(results.GetRowsAffected() > 1);
        }

        protected override IValue ReadResult(IResultSet results) {
            // No row yields the shared null value.
            if(!results.Next()) {
                return ScalarValue.NullValue;
            } else {
                return new RankedValue(results.GetValue(0, GetColumnInfo(-1, 0).GetDataType()));
            }
        }
    }
}
