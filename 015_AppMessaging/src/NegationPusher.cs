namespace App.Messaging {
	using EvdeFen.Sql;

	// This class optimizes the given condition tree by moving NOT expressions as close to the terminal nodes as possible
	//
	// Example:
	// inputs would be:
	//     NOT(A = 1 AND (NOT B = 2 OR C = 3))
	// output:
	//     A != 1 OR (B = 2 AND C != 3)
	//
	internal sealed class NegationPusher : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode node)
		{
			return RemoveDeepNots(node);
		}

		// Removes unnecessary NOTs and applies or translates them to better comparators
		private static SqlConditionNode RemoveDeepNots(SqlConditionNode node)
		{
			SqlConditionNode expr = node;

			// AND and OR nodes are rebuilt with their children processed; a NOT is resolved
			// through RemoveNot; every other node is returned as is.
			if (node is SqlCondition)
			{
				// Condition

				var scond = (SqlCondition)node;

				var left = scond.GetLeft();
				var right = scond.GetRight();

				// Visit left
				if (left is SqlConditionNode)
				{
					left = RemoveDeepNots((SqlConditionNode)left);
				}

				// Visit right
				if (right is SqlConditionNode)
				{
					right = RemoveDeepNots((SqlConditionNode)right);
				}

				expr = new SqlCondition(left, scond.GetLogicOp(), right);
			}
			else if (node is SqlConditionNot)
			{
				var snot = (SqlConditionNot)node;
				var cond = snot.GetCondition();

				// A NOT whose argument is not a condition node is left untouched.
				if (cond is SqlConditionNode)
				{
					expr = RemoveNot((SqlConditionNode)cond);
				}
			}

			return expr;
		}

		// Deep removal of NOT conditions to translate them to a better equivalent
		// NOT A = 1 -> A != 1
		// NOT A LIKE 1 -> NOT A LIKE 1
		// NOT (B AND C) -> NOT B OR NOT C
		//
		// Takes the condition wrapped in a NOT expression and returns a better optimized equivalent
		// or the same expression
		private static SqlConditionNode RemoveNot(SqlConditionNode node)
		{
			SqlConditionNode expr = node;

			if (node is SqlConditionInSelect)
			{
				// [COLUMN] NOT IN [SELECT Stmt], unable to optimize, leave it there
				expr = new SqlConditionNot(node);
			}
			else if (node is SqlConditionExists)
			{
				// NOT EXISTS [SELECT Stmt], unable to optimize, leave it there
				expr = new SqlConditionNot(node);
			}
			else if (node is SqlCondition)
			{
				// Remove NOT by applying DeMorgan's Law
				var scond = (SqlCondition)node;
				var left = scond.GetLeft();
				var right = scond.GetRight();
				SqlLogicalOperator op;
				if (scond.GetLogicOp() == SqlLogicalOperator.And)
				{
					op = SqlLogicalOperator.Or;
				}
				else
				{
					op = SqlLogicalOperator.And;
				}
				// De Morgan's law: NOT(A AND B) becomes NOT A OR NOT B. The new NOTs are processed
				// recursively so that they reach the leaves.
				expr = RemoveDeepNots(new SqlCondition(new SqlConditionNot(left), op, new SqlConditionNot(right)));
			}
			else if (node is SqlConditionNot)
			{
				var snot = (SqlConditionNot)node;
				// A double negation cancels, and the inner condition is processed again for any
				// deeper NOTs.
				expr = RemoveDeepNots((SqlConditionNode)snot.GetCondition());
			}
			else if (node is SqlCriteria)
			{
				var criteria = (SqlCriteria)node;
				// Each comparison is replaced by its complement, for example NOT A >= 1 becomes A
				// < 1. Operators not listed here leave the criteria without its NOT.
				switch (criteria.GetOperator())
				{
					case ComparisonType.EQUAL:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.NOT_EQUAL, criteria.GetRight());
						break;

					case ComparisonType.BIGGER_EQUAL:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.SMALLER, criteria.GetRight());
						break;

					case ComparisonType.BIGGER:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.SMALLER_EQUAL, criteria.GetRight());
						break;

					case ComparisonType.SMALLER_EQUAL:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.BIGGER, criteria.GetRight());
						break;

					case ComparisonType.SMALLER:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.BIGGER_EQUAL, criteria.GetRight());
						break;

					case ComparisonType.NOT_EQUAL:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.EQUAL, criteria.GetRight());
						break;

					case ComparisonType.IS_NOT:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.IS, criteria.GetRight());
						break;

					case ComparisonType.IS:
						expr = new SqlCriteria(criteria.GetLeft(), ComparisonType.IS_NOT, criteria.GetRight());
						break;

					// These operators have no complementary operator, so the NOT wrapper is kept
					// around the criteria.
					case ComparisonType.FALSE:
					case ComparisonType.LIKE:
					case ComparisonType.IN:
						// This kind cannot be replaced with a better equivalent, so the NOT is maintained
						expr = new SqlConditionNot(criteria);
						break;

					// A custom operator has no known complement, so the NOT wrapper is kept
					// around the rebuilt criteria.
					case ComparisonType.CUSTOM:
						// Rebuild the criteria with its custom operator
						expr = new SqlConditionNot(new SqlCriteria(criteria.GetLeft(), criteria.GetCustomOp(), criteria.GetRight()));
						break;
				}
			}

			return expr;
		}

	}
}
