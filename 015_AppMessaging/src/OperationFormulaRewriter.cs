/*
 * Turns binary operation trees into nested EXPR formula columns. Each one's parameters are the
 * operator as a string literal and the two rewritten operands. Operation columns, and EXPR columns
 * that hold a single operation, go through the same conversion and keep their alias and over
 * clause.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	// Converts operation expressions into EXPR formula columns
	sealed class OperationFormulaRewriter : ExpressionRewriter
	{
		protected internal override SqlExpression Rewrite(SqlExpression node)
		{
			if (node is SqlOperationExpression soe)
			{
				var left = soe.GetLeft();
				var right = soe.GetRight();
				var parameters = new SqlCollection<SqlExpression>();
				parameters.Add(new SqlValueExpression(SqlValueType.STRING, soe.GetOperatorAsString()));
				// Operands are rewritten recursively, so a + b * c parsed as a + (b * c) becomes
				// EXPR('+', a, EXPR('*', b, c)).
				parameters.Add(Rewrite(left));
				parameters.Add(Rewrite(right));
				return new SqlFormulaColumn("EXPR", parameters);
			}
			return base.Rewrite(node);
		}

		protected internal override SqlColumn Rewrite(SqlOperationColumn column)
		{
			var expr = (SqlOperationExpression)column.GetExpr();
			var exprFormulaColumn = (SqlFormulaColumn)Rewrite((SqlExpression)expr);
			return column.HasAlias() ? new SqlFormulaColumn(exprFormulaColumn.GetColumnName(), column.GetAlias(), exprFormulaColumn.GetParameters(), exprFormulaColumn.GetOverClause())
				: new SqlFormulaColumn(exprFormulaColumn.GetColumnName(), exprFormulaColumn.GetParameters(), exprFormulaColumn.GetOverClause());
		}

		protected internal override SqlColumn Rewrite(SqlFormulaColumn column)
		{
			if (StringUtil.EqualsIgnoreCase("EXPR", column.GetColumnName())
				&& column.GetParameters().Size() == 1
				&& column.GetParameters().Get(0) is SqlOperationExpression)
			{
				// It is a formula expression - move the same level and process the formula column contained in it
				var pFormulaColumn = (SqlFormulaColumn)Rewrite(column.GetParameters().Get(0));
				// The wrapper keeps its own name, alias and over clause. It takes the flattened
				// [operator, left, right] parameters in place of its single operation parameter.
				return new SqlFormulaColumn(column.GetColumnName(), column.GetAlias(), pFormulaColumn.GetParameters(), column.GetOverClause());
			}
			return base.Rewrite(column);
		}
	}
}
