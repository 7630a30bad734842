namespace EvdeFen.Sql
{
	/// <summary>
	/// A select-list item that is a literal or a parameter.
	/// </summary>
	public class SqlConstantColumn : SqlColumn
	{
		private SqlValueExpression _expr;

		public SqlConstantColumn(SqlValueExpression expr)
			: this(null, expr)
		{
		}

		public SqlConstantColumn(string alias, SqlValueExpression expr)
			: base(null, alias, alias, null, alias != null)
		{
			_expr = expr;
		}

		public override SqlExpression GetExpr()
		{
			return _expr;
		}

		public override bool IsEvaluatable()
		{
			return _expr.IsEvaluatable();
		}

		public override SqlValue Evaluate()
		{
			return _expr.Evaluate();
		}

		public override object Clone()
		{
			return new SqlConstantColumn(_hasAlias ? _alias : null, (SqlValueExpression)_expr.Clone());
		}
	}
}
