namespace EvdeFen.Sql
{
	/// <summary>
	/// A query used as a value: (SELECT ...).
	/// </summary>
	public class SqlSubQueryExpression : SqlExpression
	{
		private SqlQueryStatement _query;

		public SqlSubQueryExpression(SqlQueryStatement query)
		{
			_query = query;
		}

		public SqlQueryStatement GetQuery()
		{
			return _query;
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
			return new SqlSubQueryExpression(_query == null ? null : (SqlQueryStatement)_query.Clone());
		}

		protected override void Copy(SqlExpression obj)
		{
			_query = ((SqlSubQueryExpression)obj)._query;
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
