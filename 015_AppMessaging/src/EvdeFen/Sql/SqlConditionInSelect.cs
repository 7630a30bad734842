namespace EvdeFen.Sql
{
	/// <summary>
	/// left IN (subquery), left NOT IN (subquery), or left op ANY/ALL (subquery); IsAll tells ALL
	/// from ANY.
	/// </summary>
	public class SqlConditionInSelect : SqlConditionNode
	{
		private SqlExpression _left;
		private SqlQueryStatement _rightQuery;
		private bool _all;
		private ComparisonType _operator;

		public SqlConditionInSelect(SqlExpression left, SqlQueryStatement rightQuery, bool all, ComparisonType op)
		{
			_left = left;
			_rightQuery = rightQuery;
			_all = all;
			_operator = op;
		}

		public SqlExpression GetLeft()
		{
			return _left;
		}

		public SqlQueryStatement GetRightQuery()
		{
			return _rightQuery;
		}

		public SqlExpression GetRight()
		{
			return new SqlSubQueryExpression(_rightQuery);
		}

		public bool IsAll()
		{
			return _all;
		}

		public ComparisonType GetOperator()
		{
			return _operator;
		}

		public override object Clone()
		{
			return new SqlConditionInSelect(_left == null ? null : (SqlExpression)_left.Clone(),
				_rightQuery == null ? null : (SqlQueryStatement)_rightQuery.Clone(), _all, _operator);
		}
	}
}
