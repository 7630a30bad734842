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

		/// <summary>
		/// name is the column's name; hasAlias tells whether it was also given as an alias.
		/// </summary>
		public SqlSubQueryColumn(string name, bool hasAlias, SqlSubQueryExpression expr)
			: base(null, name, name, null, hasAlias)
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
