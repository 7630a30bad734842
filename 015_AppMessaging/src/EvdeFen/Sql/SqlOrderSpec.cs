namespace EvdeFen.Sql
{
	/// <summary>
	/// One ORDER BY item: the expression, ASC or DESC, and NULLS FIRST/LAST when HasNulls.
	/// </summary>
	public class SqlOrderSpec : ISqlCloneable
	{
		private SqlExpression _expr;
		private SortOrder _order;
		private bool _nullsFirst;
		private bool _hasNulls;

		public SqlOrderSpec(SqlExpression expr, SortOrder order, bool nullsFirst, bool hasNulls)
		{
			_expr = expr;
			_order = order;
			_nullsFirst = nullsFirst;
			_hasNulls = hasNulls;
		}

		public SqlExpression GetExpr()
		{
			return _expr;
		}

		public SortOrder GetOrder()
		{
			return _order;
		}

		public bool IsNullsFirst()
		{
			return _nullsFirst;
		}

		public bool HasNulls()
		{
			return _hasNulls;
		}

		/// <summary>
		/// The column name of a column item, or null.
		/// </summary>
		public string GetResolvedColumnName()
		{
			return _expr is SqlColumn ? ((SqlColumn)_expr).GetColumnName() : null;
		}

		public object Clone()
		{
			return new SqlOrderSpec(_expr == null ? null : (SqlExpression)_expr.Clone(), _order, _nullsFirst, _hasNulls);
		}
	}
}
