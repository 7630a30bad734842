namespace EvdeFen.Sql
{
	/// <summary>
	/// DELETE FROM table [WHERE condition], or DELETE FROM table SELECT ... taking the keys of the
	/// rows to delete from a query.
	/// </summary>
	public class SqlDeleteStatement : SqlStatement
	{
		private SqlConditionNode criteria;
		private SqlQueryStatement select;

		public SqlDeleteStatement() : base(null)
		{
		}

		public SqlDeleteStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlDeleteStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseDelete(this, tokenizer);
		}

		/// <summary>
		/// A DELETE sets no columns: an empty list (not null), so the update handler's key
		/// selection treats it as a write with nothing to evaluate.
		/// </summary>
		public override SqlCollection<SqlColumn> GetColumns()
		{
			return new SqlCollection<SqlColumn>();
		}

		public override SqlConditionNode GetCriteria()
		{
			return criteria;
		}

		public override void SetCriteria(SqlConditionNode criteria)
		{
			this.criteria = criteria;
		}

		public SqlQueryStatement GetSelect()
		{
			return select;
		}

		public void SetSelect(SqlQueryStatement select)
		{
			this.select = select;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			if (criteria != null)
			{
				criteria.Accept(visitor);
			}
			if (select != null)
			{
				select.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlDeleteStatement copy = new SqlDeleteStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlDeleteStatement other = (SqlDeleteStatement)obj;
			criteria = CloneOf(other.criteria);
			select = CloneOf(other.select);
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
