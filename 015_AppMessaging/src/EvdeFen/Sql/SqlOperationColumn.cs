namespace EvdeFen.Sql
{
	/// <summary>
	/// A select-list item that is an arithmetic or concatenation expression.
	/// </summary>
	public class SqlOperationColumn : SqlColumn
	{
		private SqlOperationExpression _expr;

		public SqlOperationColumn(string alias, SqlOperationExpression expr)
			: base(null, alias, alias, null, alias != null)
		{
			_expr = expr;
		}

		public override SqlExpression GetExpr()
		{
			return _expr;
		}

		public SqlExpression GetLeft()
		{
			return _expr.GetLeft();
		}

		public SqlExpression GetRight()
		{
			return _expr.GetRight();
		}

		public SqlOperationType GetOperator()
		{
			return _expr.GetOperator();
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
			return new SqlOperationColumn(_hasAlias ? _alias : null, (SqlOperationExpression)_expr.Clone());
		}
	}
}
