namespace EvdeFen.Sql
{
	/// <summary>
	/// UPDATE table SET column = value, ... [FROM sources] [WHERE condition], or UPDATE table
	/// SELECT ... taking the new rows from a query. Each SET column carries its value.
	/// </summary>
	public class SqlUpdateStatement : SqlStatement
	{
		private SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
		private SqlCollection<SqlTable> fromClause = new SqlCollection<SqlTable>();
		private SqlConditionNode criteria;
		private SqlQueryStatement select;

		public SqlUpdateStatement() : base(null)
		{
		}

		public SqlUpdateStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlUpdateStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseUpdate(this, tokenizer);
		}

		public override SqlCollection<SqlColumn> GetColumns()
		{
			return columns;
		}

		public override void SetColumns(SqlCollection<SqlColumn> columns)
		{
			this.columns = columns ?? new SqlCollection<SqlColumn>();
		}

		/// <summary>
		/// The target table followed by the FROM sources.
		/// </summary>
		public override SqlCollection<SqlTable> GetTables()
		{
			SqlCollection<SqlTable> tables = base.GetTables();
			tables.AddAll(fromClause);
			return tables;
		}

		public SqlCollection<SqlTable> GetFromClause()
		{
			return fromClause;
		}

		public void SetFromClause(SqlCollection<SqlTable> fromClause)
		{
			this.fromClause = fromClause ?? new SqlCollection<SqlTable>();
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
			foreach (SqlTable source in fromClause)
			{
				source.Accept(visitor);
			}
			foreach (SqlColumn column in columns)
			{
				column.Accept(visitor);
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
			SqlUpdateStatement copy = new SqlUpdateStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlUpdateStatement other = (SqlUpdateStatement)obj;
			columns = (SqlCollection<SqlColumn>)other.columns.Clone();
			fromClause = (SqlCollection<SqlTable>)other.fromClause.Clone();
			criteria = CloneOf(other.criteria);
			select = CloneOf(other.select);
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
