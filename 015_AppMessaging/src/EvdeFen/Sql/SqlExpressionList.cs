namespace EvdeFen.Sql
{
	/// <summary>
	/// A parenthesized list of expressions, such as the right side of IN (1, 2, 3).
	/// </summary>
	public partial class SqlExpressionList : SqlExpression
	{
		private SqlExpression[] _items;

		public SqlExpressionList(SqlExpression[] items)
		{
			_items = items ?? new SqlExpression[0];
		}

		public SqlExpression[] GetExprList()
		{
			return _items;
		}

		public override bool IsEvaluatable()
		{
			return false;
		}

		public override SqlValue Evaluate()
		{
			return SqlValue.GetNullValueInstance();
		}

		public override object Clone()
		{
			SqlExpression[] copy = new SqlExpression[_items.Length];
			for (int i = 0; i < copy.Length; i++)
			{
				copy[i] = _items[i] == null ? null : (SqlExpression)_items[i].Clone();
			}
			return new SqlExpressionList(copy);
		}

		protected override void Copy(SqlExpression obj)
		{
			_items = ((SqlExpressionList)obj)._items;
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
