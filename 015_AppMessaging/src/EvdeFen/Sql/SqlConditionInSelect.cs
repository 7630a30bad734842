namespace EvdeFen.Sql
{
	/// <summary>
	/// left IN (subquery), left NOT IN (subquery), or left op ANY/ALL (subquery); IsAll tells ALL
	/// from ANY.
	/// </summary>
	public class SqlConditionInSelect : SqlCriteria
	{
		private SqlQueryStatement _rightQuery;
		private bool _all;

		public SqlConditionInSelect(SqlExpression left, SqlQueryStatement rightQuery, bool all, ComparisonType op)
			: base(left, op, new SqlSubQueryExpression(rightQuery))
		{
			_rightQuery = rightQuery;
			_all = all;
		}

		public SqlQueryStatement GetRightQuery()
		{
			return _rightQuery;
		}

		public bool IsAll()
		{
			return _all;
		}

		public override object Clone()
		{
			return new SqlConditionInSelect(GetLeft() == null ? null : (SqlExpression)GetLeft().Clone(),
				_rightQuery == null ? null : (SqlQueryStatement)_rightQuery.Clone(), _all, GetOperator());
		}
	}
}
