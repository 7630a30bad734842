/*
 * Wraps a value expression as a column tied to a shared static table built from ConstMarker, with
 * the expression passed for both expression slots. The internal constructor reuses the name as the
 * alias. CloneShallow copies the column through the private copy constructor.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class ExpressionColumn : SqlColumnExpression
    {
        private static SqlTable constantTable = new SqlTable(ColumnExpressionBase.ConstMarker);

        internal ExpressionColumn(SqlValueExpression expression, ExpressionNode parent, string name) : this(expression, parent, name, name)
        {
        }

        protected ExpressionColumn(SqlExpression expression, ExpressionNode parent, string name, string alias) : base(expression, expression, name, constantTable, alias, ColumnExpressionBase.ConstMarker, parent)
        {
        }

        private ExpressionColumn(ExpressionColumn other) : base(other)
        {
        }

        protected override ColumnExpressionBase CloneShallow()
        {
            return new ExpressionColumn(this);
        }
    }
}
