/*
 * Pushes NOT inward through a Sql condition tree, so that negations end up on comparisons or
 * disappear. Visit hands each condition node to Simplify. Simplify rebuilds And/Or conditions with
 * simplified children and sends the operand of each NOT to Negate. Negate applies De Morgan's
 * laws, removes double negation and inverts comparison operators. It calls back into Simplify, so
 * negations nested at any depth are rewritten into newly built nodes.
 */
namespace DataAccess
{
	using EvdeFen.Sql;
	using Community.CsharpSqlite.SQLiteClient;
	using MelmeTro.core;

	/// <summary>
	///   Rewrites the negated conditions of a Sql statement into
	/// equivalent conditions without the negation.
	/// </summary>
	internal sealed partial class ConditionRewriter : EvdeFen.Sql.SqlModifier
	{
		/// <summary>
		/// Called by the SqlModifier traversal for each condition node, and the returned node takes
		/// the visited node's place.
		/// </summary>
		protected sealed override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode a)
		{
			return Simplify(a) as EvdeFen.Sql.SqlConditionNode;
		}

		/// <summary>
		/// Only And/Or conditions and NOT nodes are rewritten. Any other node, and a NOT whose
		/// operand is not a condition node, comes back unchanged.
		/// </summary>
		private static EvdeFen.Sql.SqlConditionNode Simplify(EvdeFen.Sql.SqlConditionNode a)
		{
			 EvdeFen.Sql.ISqlElement value = a;
			if (a is EvdeFen.Sql.SqlCondition)
			{
				EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)a;
				EvdeFen.Sql.SqlExpression left = condition.GetLeft();
				EvdeFen.Sql.SqlExpression right = condition.GetRight();

				if (left is EvdeFen.Sql.SqlConditionNode)
				{
					left = Simplify((EvdeFen.Sql.SqlConditionNode)left);
				}

				if (right is EvdeFen.Sql.SqlConditionNode)
				{
					right = Simplify((EvdeFen.Sql.SqlConditionNode)right);
				}

				// The condition is rebuilt with its original logical operator even when neither
				// child changed.
				value = new EvdeFen.Sql.SqlCondition(left, condition.GetLogicOp(), right);
			}
			else if (a is EvdeFen.Sql.SqlConditionNot)
			{
				EvdeFen.Sql.SqlExpression c = ((EvdeFen.Sql.SqlConditionNot)a).GetCondition();

				if (c is EvdeFen.Sql.SqlConditionNode)
				{
					value = Negate((EvdeFen.Sql.SqlConditionNode)c);
				}
			}

			return value as EvdeFen.Sql.SqlConditionNode;
		}

		/// <summary>
		/// Returns a node equivalent to NOT a. IN-select and EXISTS tests have no inverted form
		/// here, so they are wrapped in NOT.
		/// </summary>
		private static EvdeFen.Sql.SqlConditionNode Negate(EvdeFen.Sql.SqlConditionNode a)
		{
			EvdeFen.Sql.SqlExpression value = a;
			if (a is EvdeFen.Sql.SqlConditionInSelect)
			{
				value = new EvdeFen.Sql.SqlConditionNot(a);
			}
			else if (a is EvdeFen.Sql.SqlConditionExists)
			{
				value = new EvdeFen.Sql.SqlConditionNot(a);
			}
			else if (a is EvdeFen.Sql.SqlCondition)
			{
				EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)a;
				EvdeFen.Sql.SqlExpression left = condition.GetLeft();
				EvdeFen.Sql.SqlExpression right = condition.GetRight();
				EvdeFen.Sql.SqlLogicalOperator logicOp;
				if (condition.GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
				{
					logicOp = EvdeFen.Sql.SqlLogicalOperator.Or;
				}
				else
				{
					logicOp = EvdeFen.Sql.SqlLogicalOperator.And;
				}

				// De Morgan: NOT (x = 1 AND y < 2) becomes NOT x = 1 OR NOT y < 2. Simplify then
				// negates each side, giving x <> 1 OR y >= 2. Any operator other than And is
				// treated as Or and becomes And.
				value = Simplify(new EvdeFen.Sql.SqlCondition(new EvdeFen.Sql.SqlConditionNot(left), logicOp, new EvdeFen.Sql.SqlConditionNot(right)));
			}
			else if (a is EvdeFen.Sql.SqlConditionNot)
			{
				// Double negation: NOT NOT x reduces to x, with x itself simplified.
				value = Simplify((EvdeFen.Sql.SqlConditionNode)((EvdeFen.Sql.SqlConditionNot)a).GetCondition());
			}
			else if (a is EvdeFen.Sql.SqlCriteria)
			{
				EvdeFen.Sql.SqlCriteria crit = (EvdeFen.Sql.SqlCriteria)a;
				EvdeFen.Sql.ComparisonType op = crit.GetOperator();
				switch (op)
				{
					case EvdeFen.Sql.ComparisonType.EQUAL:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.NOT_EQUAL, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.NOT_EQUAL:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.EQUAL, crit.GetRight());
						break;
					// Strict and non-strict comparisons swap, so NOT (x < y) becomes x >= y and
					// NOT (x <= y) becomes x > y.
					case EvdeFen.Sql.ComparisonType.SMALLER:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.BIGGER_EQUAL, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.SMALLER_EQUAL:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.BIGGER, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.BIGGER:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.SMALLER_EQUAL, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.BIGGER_EQUAL:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.SMALLER, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.IS:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.IS_NOT, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.IN:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.NOT_IN, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.NOT_IN:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.IN, crit.GetRight());
						break;
					case EvdeFen.Sql.ComparisonType.IS_NOT:
						value = new EvdeFen.Sql.SqlCriteria(crit.GetLeft(), EvdeFen.Sql.ComparisonType.IS, crit.GetRight());
						break;
					// LIKE and custom operators have no inverted operator here, so they stay wrapped in NOT.
					case EvdeFen.Sql.ComparisonType.LIKE:
					case EvdeFen.Sql.ComparisonType.CUSTOM:
						value = new EvdeFen.Sql.SqlConditionNot(crit);
						break;
					// Any other operator leaves value as the unchanged criteria.
					default:
						break;
				}
			}

			return value as EvdeFen.Sql.SqlConditionNode;
		}

		/// <summary>
		/// Calls QueryNormalizer2.RegisterResourceResolver once, before the class is first used.
		/// </summary>
		static ConditionRewriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
