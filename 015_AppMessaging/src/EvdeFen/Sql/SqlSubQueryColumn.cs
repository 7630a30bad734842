namespace EvdeFen.Sql
{
	/// <summary>
	/// A select-list item that is a scalar subquery.
	/// </summary>
	public class SqlSubQueryColumn : SqlColumn
	{
		private SqlSubQueryExpression _expr;

		public SqlSubQueryColumn(string alias, SqlSubQueryExpression expr)
			: base(null, alias, alias, null, alias != null)
		{
			_expr = expr;
		}

		public override SqlExpression GetExpr()
		{
			return _expr;
		}

		public override object Clone()
		{
			return new SqlSubQueryColumn(_hasAlias ? _alias : null, (SqlSubQueryExpression)_expr.Clone());
		}
	}
}
