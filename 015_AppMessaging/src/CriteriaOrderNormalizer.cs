namespace App.Messaging {
	using EvdeFen.Sql;

	// This class normalizes the given condition expression so that in a criteria comparing a value with a column,
	// the column is on the left side and the value on the right side.
	//
	//     Example: 'a' = X -> X = 'a'
	//              'a' < X -> X > 'a'
	internal sealed class CriteriaOrderNormalizer : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode node)
		{
			return OptimizeConditionTree(node);
		}

		// Optimizes expressions by swapping and rebuilding them
		private static SqlConditionNode OptimizeConditionTree(SqlConditionNode node)
		{
			SqlConditionNode expr = node;

			if (node is SqlCondition)
			{
				// Condition

				var scond = (SqlCondition)node;

				var left = scond.GetLeft();
				var right = scond.GetRight();

				// Visit left
				if (left is SqlConditionNode)
				{
					left = OptimizeConditionTree((SqlConditionNode)left);
				}

				// Visit right
				if (right is SqlConditionNode)
				{
					right = OptimizeConditionTree((SqlConditionNode)right);
				}

				// The condition is always rebuilt, even when neither side changed, so the result
				// is a new node.
				expr = new SqlCondition(left, scond.GetLogicOp(), right);
			}
			else if (node is SqlCriteria)
			{
				// Criteria

				var criteria = (SqlCriteria)node;

				// Switch which side is the value and which is the column if needed
				// Give priority to left side as a column, then value
				if (criteria.GetRight() is SqlGeneralColumn && criteria.GetLeft() is SqlValueExpression)
				{
					// Swapping sides mirrors ordered operators, so 5 < X becomes X > 5; EQUAL and
					// NOT_EQUAL are symmetric. Any other operator leaves the criteria unchanged.
					switch (criteria.GetOperator())
					{
						case ComparisonType.EQUAL:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.EQUAL, criteria.GetLeft());
							break;

						case ComparisonType.BIGGER_EQUAL:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.SMALLER_EQUAL, criteria.GetLeft());
							break;

						case ComparisonType.BIGGER:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.SMALLER, criteria.GetLeft());
							break;

						case ComparisonType.SMALLER_EQUAL:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.BIGGER_EQUAL, criteria.GetLeft());
							break;

						case ComparisonType.SMALLER:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.BIGGER, criteria.GetLeft());
							break;

						case ComparisonType.NOT_EQUAL:
							expr = new SqlCriteria(criteria.GetRight(), ComparisonType.NOT_EQUAL, criteria.GetLeft());
							break;
					}
				}
			}

			return expr;
		}

	}
}
