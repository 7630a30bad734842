namespace EvdeFen.Sql
{
	/// <summary>
	/// CHECKCACHE table [AGAINST source] [WITH REPAIR [START date] [END date]]: compares a cached
	/// table with its source.
	/// </summary>
	public class SqlCheckCacheStatement : SqlStatement
	{
		private SqlTable againstTable;
		private bool repair;
		private SqlExpression startExpr;
		private SqlExpression endExpr;

		public SqlCheckCacheStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlCheckCacheStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseCheckCache(this, tokenizer);
		}

		public SqlTable GetAgainstTable()
		{
			return againstTable;
		}

		public void SetAgainstTable(SqlTable table)
		{
			againstTable = table;
		}

		public bool IsRepair()
		{
			return repair;
		}

		public void SetRepair(bool value)
		{
			repair = value;
		}

		public SqlExpression GetStartExpr()
		{
			return startExpr;
		}

		public SqlExpression GetEndExpr()
		{
			return endExpr;
		}

		public void SetRange(SqlExpression start, SqlExpression end)
		{
			startExpr = start;
			endExpr = end;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlCheckCacheStatement copy = new SqlCheckCacheStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlCheckCacheStatement other = (SqlCheckCacheStatement)obj;
			againstTable = CloneOf(other.againstTable);
			repair = other.repair;
			startExpr = CloneOf(other.startExpr);
			endExpr = CloneOf(other.endExpr);
		}
	}
}
