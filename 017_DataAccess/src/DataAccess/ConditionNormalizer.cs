/*
 * Rewrites SQL condition trees so that operands of logical conditions and negations are conditions
 * themselves, wrapping any plain expression operand in an IS comparison against the true value.
 * Both sides of a binary condition are handled, recursing into nested condition nodes; a negation
 * of a plain expression is wrapped directly, other negations go to the base rewriter, and any
 * other node is returned unchanged.
 */
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ConditionNormalizer : SqlExpressionRewriter
	{
		protected internal override SqlConditionNode RewriteConditionNode(SqlConditionNode node)
		{
			object original;
			ISqlElement result;
			if (node is SqlCondition)
			{
				original = (SqlCondition)node;
				object left = (original as SqlCondition).GetLeft();
				// Nested condition nodes recurse through this override rather than the base, so
				// the wrapping applies at every depth.
				if (left as SqlExpression is SqlConditionNode)
				{
					left = this.RewriteConditionNode((SqlConditionNode)left);
				}
				else
				{
					left = new SqlCriteria(left as SqlExpression, ComparisonType.IS, "0", new SqlValueExpression(SqlValue.GetTrueValueInstance()));
				}
				object right = (original as SqlCondition).GetRight();
				if (right as SqlExpression is SqlConditionNode)
				{
					right = this.RewriteConditionNode((SqlConditionNode)right);
				}
				else
				{
					right = new SqlCriteria(right as SqlExpression, ComparisonType.IS, "1", new SqlValueExpression(SqlValue.GetTrueValueInstance()));
				}
				// The comparison is by reference: the original node is kept when both sides come
				// back as the same objects.
				if (left as SqlExpression != (original as SqlCondition).GetLeft() || right as SqlExpression != (original as SqlCondition).GetRight())
				{
					node = new SqlCondition(left as SqlExpression, (original as SqlCondition).GetLogicOp(), right as SqlExpression);
				}
				result = node;
			}
			else if (node is SqlConditionNot)
			{
				original = (SqlConditionNot)node;
				object condition = (original as SqlConditionNot).GetCondition();
				if (!(condition as SqlExpression is SqlConditionNode))
				{
					SqlValue sqlValue = SqlValue.GetTrueValueInstance();
					result = new SqlConditionNot(new SqlCriteria(condition as SqlExpression, ComparisonType.IS, "2", new SqlValueExpression(sqlValue as SqlValue)));
				}
				else
				{
					result = base.RewriteConditionNode(node);
				}
			}
			else
			{
				result = node;
			}
			return result as SqlConditionNode;
		}
	}
}
