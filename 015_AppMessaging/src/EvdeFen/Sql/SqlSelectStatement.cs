namespace EvdeFen.Sql
{
	/// <summary>
	/// SELECT [DISTINCT] columns FROM tables [WHERE] [GROUP BY] [HAVING] [ORDER BY] [LIMIT/OFFSET].
	/// Several comma-separated FROM sources are kept in GetTables; GetTable is the first.
	/// </summary>
	public class SqlSelectStatement : SqlQueryStatement
	{
		private SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
		private SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
		private SqlConditionNode criteria;
		private SqlCollection<SqlExpression> groupBy = new SqlCollection<SqlExpression>();
		private bool eachGroupBy;
		private SqlConditionNode havingClause;
		private bool distinct;
		private bool fromLast;
		private string option;

		public SqlSelectStatement() : base(null)
		{
		}

		public SqlSelectStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlSelectStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseSelect(this, tokenizer);
		}

		public SqlSelectStatement(SqlCollection<SqlColumn> columns, SqlConditionNode havingClause, SqlConditionNode criteria,
			SqlCollection<SqlOrderSpec> orderBy, SqlCollection<SqlExpression> groupBy, bool eachGroupBy, SqlTable table,
			SqlCollection<SqlValueExpression> parameterList, bool fromLast, SqlExpression limitExpr, SqlExpression offsetExpr,
			bool distinct, Dialect dialectProcessor)
			: this(columns, havingClause, criteria, orderBy, groupBy, eachGroupBy, Single(table), parameterList, fromLast,
				limitExpr, offsetExpr, distinct, dialectProcessor)
		{
		}

		public SqlSelectStatement(SqlCollection<SqlColumn> columns, SqlConditionNode havingClause, SqlConditionNode criteria,
			SqlCollection<SqlOrderSpec> orderBy, SqlCollection<SqlExpression> groupBy, bool eachGroupBy, SqlCollection<SqlTable> tables,
			SqlCollection<SqlValueExpression> parameterList, bool fromLast, SqlExpression limitExpr, SqlExpression offsetExpr,
			bool distinct, Dialect dialectProcessor)
			: base(dialectProcessor)
		{
			SetColumns(columns);
			this.havingClause = havingClause;
			this.criteria = criteria;
			SetOrderBy(orderBy);
			SetGroupByClause(groupBy, eachGroupBy);
			SetTables(tables);
			SetParameterList(parameterList);
			this.fromLast = fromLast;
			this.limitExpr = limitExpr;
			this.offsetExpr = offsetExpr;
			this.distinct = distinct;
		}

		private static SqlCollection<SqlTable> Single(SqlTable table)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			if (table != null)
			{
				tables.Add(table);
			}
			return tables;
		}

		public override SqlCollection<SqlColumn> GetColumns()
		{
			return columns;
		}

		public override void SetColumns(SqlCollection<SqlColumn> columns)
		{
			this.columns = columns ?? new SqlCollection<SqlColumn>();
		}

		public override SqlCollection<SqlTable> GetTables()
		{
			return tables;
		}

		public void SetTables(SqlCollection<SqlTable> tables)
		{
			this.tables = tables ?? new SqlCollection<SqlTable>();
			base.SetTable(this.tables.Size() > 0 ? this.tables.Get(0) : null);
		}

		/// <summary>
		/// Makes the table the first FROM source, replacing the old first one.
		/// </summary>
		public override void SetTable(SqlTable table)
		{
			if (table == null)
			{
				tables = new SqlCollection<SqlTable>();
			}
			else if (tables.Size() == 0)
			{
				tables.Add(table);
			}
			else
			{
				tables.Set(0, table);
			}
			base.SetTable(table);
		}

		public override SqlConditionNode GetCriteria()
		{
			return criteria;
		}

		public override void SetCriteria(SqlConditionNode criteria)
		{
			this.criteria = criteria;
		}

		public override SqlCollection<SqlExpression> GetGroupBy()
		{
			return groupBy;
		}

		public override bool GetEachGroupBy()
		{
			return eachGroupBy;
		}

		public void SetGroupByClause(SqlCollection<SqlExpression> groupBy, bool eachGroupBy)
		{
			this.groupBy = groupBy ?? new SqlCollection<SqlExpression>();
			this.eachGroupBy = eachGroupBy;
		}

		public override SqlConditionNode GetHavingClause()
		{
			return havingClause;
		}

		public void SetHavingClause(SqlConditionNode havingClause)
		{
			this.havingClause = havingClause;
		}

		public override bool IsDistinct()
		{
			return distinct;
		}

		public void SetDistinct(bool distinct)
		{
			this.distinct = distinct;
		}

		public override bool GetFromLast()
		{
			return fromLast;
		}

		public override void SetFromLast(bool fromLast)
		{
			this.fromLast = fromLast;
		}

		/// <summary>
		/// The text of a trailing OPTION (...) clause, kept as written.
		/// </summary>
		public string GetOption()
		{
			return option;
		}

		public void SetOption(string option)
		{
			this.option = option;
		}

		/// <summary>
		/// Visits the statement, then the FROM sources, the select list, WHERE and HAVING, and the subqueries of the
		/// FROM sources.
		/// </summary>
		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			foreach (SqlTable source in tables)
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
			if (havingClause != null)
			{
				havingClause.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlSelectStatement copy = new SqlSelectStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlSelectStatement other = (SqlSelectStatement)obj;
			columns = (SqlCollection<SqlColumn>)other.columns.Clone();
			tables = (SqlCollection<SqlTable>)other.tables.Clone();
			table = tables.Size() > 0 ? tables.Get(0) : null;
			criteria = CloneOf(other.criteria);
			groupBy = (SqlCollection<SqlExpression>)other.groupBy.Clone();
			eachGroupBy = other.eachGroupBy;
			havingClause = CloneOf(other.havingClause);
			distinct = other.distinct;
			fromLast = other.fromLast;
			option = other.option;
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
