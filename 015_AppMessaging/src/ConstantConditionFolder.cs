namespace App.Messaging {
	using EvdeFen.Sql;

	// This class removes unneeded expressions based on the given arguments.
	//
	//     Example: false = ?active AND col=?col -> {nil}
	//              true = ?active OR col=?col -> {nil}
	//              ?active IS NOT null AND col=?col -> col=?col
	//
	internal sealed class ConstantConditionFolder : SqlModifier
	{
		protected override SqlExpression Visit(SqlExpression node)
		{
			if (node is SqlConditionNode)
			{
				return OptimizeCriteria(node);
			}
			else
			{
				return base.Visit(node);
			}
		}

		protected override SqlConditionNode Visit(SqlConditionNode node)
		{
			// this is mostly to cast
			var n = OptimizeCriteria(node);
			if (n is SqlConditionNode)
			{
				return (SqlConditionNode)n;
			}
			// A folded value that is not a condition becomes an always-false criteria when false,
			// and null when true or removed, which drops the condition entirely.
			if ((n != null) && !n.Evaluate().GetValueAsBool(true))
			{
				return FALSE_CONDITION;
			}
			return null;
		}

		private static SqlConditionNode FALSE_CONDITION = new SqlCriteria(null, ComparisonType.FALSE, null);

		private SqlExpression OptimizeCriteria(SqlExpression node)
		{
			var expr = node;

			if (node is SqlCondition)
			{
				var scond = (SqlCondition)node;

				// Optimize conditions

				var left = scond.GetLeft();
				var right = scond.GetRight();
				var op = scond.GetLogicOp();

				if (SqlLogicalOperator.And == op)
				{
					if (left.IsEvaluatable())
					{
						// With AND, a left side that can be evaluated decides alone; the right
						// side is not evaluated, even if it could be.
						if (left.Evaluate().GetValueAsBool(true))
						{
							// Left side true, visit right side
							expr = OptimizeCriteria(right);
						}
						else
						{
							// Left side false, invalidate condition
							expr = null;
						}
					}
					else if (right.IsEvaluatable())
					{
						if (right.Evaluate().GetValueAsBool(true))
						{
							// Right side true, visit left side
							expr = OptimizeCriteria(left);
						}
						else
						{
							// Right side false, invalidate condition
							expr = null;
						}
					}
					else
					{
						var leftExpr = OptimizeCriteria(left);
						var rightExpr = OptimizeCriteria(right);

						if (leftExpr != null && rightExpr != null)
						{
							expr = new SqlCondition(leftExpr, SqlLogicalOperator.And, rightExpr);
						}
						else if (leftExpr != null)
						{
							// Right side invalidated it, return the left side
							expr = leftExpr;
						}
						else if (rightExpr != null)
						{
							// Left side invalidated it, return the right side
							expr = rightExpr;
						}
						else
						{
							// Both sides invalidated it
							expr = null;
						}
					}
				}
				else if (SqlLogicalOperator.Or == op)
				{
					if (left.IsEvaluatable())
					{
						// The OR branches pass false as the default to GetValueAsBool, while the
						// AND branches pass true.
						if (left.Evaluate().GetValueAsBool(false))
						{
							// Left side true, invalidate condition
							expr = null;
						}
						else
						{
							// Left side false, visit right side
							expr = OptimizeCriteria(right);
						}
					}
					else if (right.IsEvaluatable())
					{
						if (right.Evaluate().GetValueAsBool(false))
						{
							// Right side true, invalidate condition
							expr = null;
						}
						else
						{
							// Right side false, visit left side
							expr = OptimizeCriteria(left);
						}
					}
					else
					{
						var leftExpr = OptimizeCriteria(left);
						var rightExpr = OptimizeCriteria(right);

						if (leftExpr != null && rightExpr != null)
						{
							expr = new SqlCondition(leftExpr, SqlLogicalOperator.Or, rightExpr);
						}
						else if (leftExpr != null)
						{
							// Right side invalidated it, return the left side
							expr = leftExpr;
						}
						else if (rightExpr != null)
						{
							// Left side invalidated it, return the right side
							expr = rightExpr;
						}
						else
						{
							// Both sides invalidated it
							expr = null;
						}
					}
				}
			}
			else if (node is SqlConditionNot)
			{
				var snot = (SqlConditionNot)node;
				var cond = snot.GetCondition();

				if (cond.IsEvaluatable())
				{
					// NOT of a true constant is folded into the FALSE criteria; NOT of a false
					// constant is removed, which means no restriction.
					if (cond.Evaluate().GetValueAsBool(true))
					{
						// Condition true, invalidate it
						expr = new SqlCriteria(null, ComparisonType.FALSE, null);
					}
					else
					{
						// Condition false, invalidate entire NOT
						expr = null;
					}
				}
				else
				{
					// Optimize argument only
					var exprCond = OptimizeCriteria(cond);
					// If the argument folds away to null, the original NOT is kept unchanged
					// rather than being dropped.
					if (exprCond != cond && exprCond != null)
					{
						// Some optimization has been done, rebuild expression
						expr = new SqlConditionNot(exprCond);
					}
				}
			}
			else if (node is SqlCriteria)
			{
				var criteria = (SqlCriteria)node;
				var left = criteria.GetLeft();
				var right = criteria.GetRight();

				// Optimize arguments only
				var exprLeft = Visit(left);
				var exprRight = Visit(right);

				if (left != exprLeft || right != exprRight)
				{
					criteria = new SqlCriteria(exprLeft, criteria.GetOperator(), exprRight);
					expr = criteria;
				}

				// Once both operands are constants, for example 1 = 1, the comparison is replaced
				// by its evaluated value, which the logical branches above can then fold.
				if (criteria.IsEvaluatable())
				{
					expr = new SqlValueExpression(criteria.Evaluate());
				}
			}

			return expr;
		}

	}
}
