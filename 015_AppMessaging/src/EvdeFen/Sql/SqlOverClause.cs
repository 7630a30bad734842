namespace EvdeFen.Sql
{
	/// <summary>
	/// OVER (PARTITION BY ... ORDER BY ... frame) of a window function.
	/// </summary>
	public class SqlOverClause : ISqlElement, ISqlCloneable
	{
		private SqlCollection<SqlExpression> _partition;
		private SqlCollection<SqlOrderSpec> _order;
		private SqlFrameClause _frame;

		public SqlOverClause(SqlCollection<SqlExpression> partition, SqlCollection<SqlOrderSpec> order, SqlFrameClause frame)
		{
			_partition = partition;
			_order = order;
			_frame = frame;
		}

		public SqlCollection<SqlExpression> GetPartitionClause()
		{
			return _partition;
		}

		public SqlCollection<SqlOrderSpec> GetOrderClause()
		{
			return _order;
		}

		public SqlFrameClause GetFrameClause()
		{
			return _frame;
		}

		public void Accept(ISqlQueryVisitor visitor)
		{
		}

		public object Clone()
		{
			return new SqlOverClause(_partition == null ? null : (SqlCollection<SqlExpression>)_partition.Clone(),
				_order == null ? null : (SqlCollection<SqlOrderSpec>)_order.Clone(), _frame);
		}
	}
}
