namespace EvdeFen.Sql
{
	/// <summary>
	/// EXISTS (subquery).
	/// </summary>
	public class SqlConditionExists : SqlConditionNode
	{
		private SqlQueryStatement _subQuery;

		public SqlConditionExists(SqlQueryStatement subQuery)
		{
			_subQuery = subQuery;
		}

		public SqlQueryStatement GetSubQuery()
		{
			return _subQuery;
		}

		public override object Clone()
		{
			return new SqlConditionExists(_subQuery == null ? null : (SqlQueryStatement)_subQuery.Clone());
		}
	}
}
