/*
 * Turns binary operation expressions into function-style formula columns. RewriteExpression
 * recurses into both operands and builds a formula whose parameters are the operator text, then
 * the rewritten left operand, then the rewritten right operand. Other expressions go to the base
 * rewriter. RewriteOperationColumn and RewriteFormulaColumn reuse that result and keep the
 * original column's alias, and for formulas also its name and over clause.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ExpressionRewriter : SqlExpressionRewriter
	{
		protected internal override SqlExpression RewriteExpression(SqlExpression expression)
		{
			object result;
			if (expression is SqlOperationExpression)
			{
				SqlOperationExpression operation = (SqlOperationExpression)expression;
				object left = operation.GetLeft();
				SqlExpression right = (SqlExpression)operation.GetRight();
				SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
				parameters.Add(new SqlValueExpression(SqlValueType.STRING, operation.GetOperatorAsString()));
				// The left operand is read as an object and cast with 'as', so a left operand that
				// is not an SqlExpression reaches the recursive call as null.
				parameters.Add(RewriteExpression(left as SqlExpression));
				parameters.Add(RewriteExpression(right));
				result = new SqlFormulaColumn(ResponseParser.DecodeStringAlternate(2, 333525514, '+'), parameters);
			}
			else
			{
				result = base.RewriteExpression(expression);
			}
			return result as SqlExpression;
		}

		protected internal override SqlColumn RewriteOperationColumn(SqlOperationColumn column)
		{
			SqlOperationExpression operation = (SqlOperationExpression)column.GetExpr();
			// This cast holds because RewriteExpression returns an SqlFormulaColumn for any
			// operation expression.
			SqlFormulaColumn formula = (SqlFormulaColumn)RewriteExpression(operation);
			object result;
			if (column.HasAlias())
			{
				result = new SqlFormulaColumn(formula.GetColumnName(), column.GetAlias(), formula.GetParameters(), formula.GetOverClause());
			}
			else
			{
				result = new SqlFormulaColumn(formula.GetColumnName(), formula.GetParameters(), formula.GetOverClause());
			}
			return result as SqlColumn;
		}

		protected internal override SqlColumn RewriteFormulaColumn(SqlFormulaColumn column)
		{
			object result;
			// The rewrite applies only when the column name matches the decoded string, ignoring
			// case, and the single parameter is an operation; otherwise the base rewriter handles
			// the column.
			bool useBase = !Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(2, 333525514, 'à'), column.GetColumnName()) || column.GetParameters().Size() != 1 || !(column.GetParameters().Get(0) is SqlOperationExpression);
			if (useBase)
			{
				result = base.RewriteFormulaColumn(column);
			}
			else
			{
				SqlOperationExpression operation = (SqlOperationExpression)column.GetParameters().Get(0);
				SqlFormulaColumn rewritten = (SqlFormulaColumn)RewriteExpression(operation);
				result = new SqlFormulaColumn(column.GetColumnName(), column.GetAlias(), rewritten.GetParameters(), column.GetOverClause());
			}
			return result as SqlColumn;
		}
	}
}
