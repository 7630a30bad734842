namespace EvdeFen.Sql
{
	/// <summary>
	/// REPLICATE table [WITH option [= value], ...] [query] copies a table (or the rows of the
	/// query) into the replica, updating what changed since the last run. REPLICATE ALL copies
	/// every table, limited by INCLUDE (tables), EXCLUDE (tables) and EXCLUDE COLUMNS (columns).
	/// </summary>
	public class SqlReplicateStatement : SqlStatement
	{
		private SqlStatement cacheStatement;
		private SqlCollection<SqlCacheOption> options = new SqlCollection<SqlCacheOption>();
		private bool replicateAll;
		private SqlCollection<SqlTable> includedTables = new SqlCollection<SqlTable>();
		private SqlCollection<SqlTable> excludedTables = new SqlCollection<SqlTable>();
		private SqlCollection<SqlColumn> excludedColumns = new SqlCollection<SqlColumn>();

		public SqlReplicateStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlReplicateStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseReplicate(this, tokenizer);
		}

		public SqlStatement GetCacheStatement()
		{
			return cacheStatement;
		}

		public void SetCacheStatement(SqlStatement statement)
		{
			cacheStatement = statement;
			if (statement != null)
			{
				parameterList = statement.GetParameterList();
			}
		}

		public SqlCollection<SqlCacheOption> GetOptions()
		{
			return options;
		}

		public void SetOptions(SqlCollection<SqlCacheOption> options)
		{
			this.options = options ?? new SqlCollection<SqlCacheOption>();
		}

		public bool IsReplicateAllQuery()
		{
			return replicateAll;
		}

		public void SetReplicateAll(bool value)
		{
			replicateAll = value;
		}

		public SqlCollection<SqlTable> GetIncludedTables()
		{
			return includedTables;
		}

		public void SetIncludedTables(SqlCollection<SqlTable> tables)
		{
			includedTables = tables ?? new SqlCollection<SqlTable>();
		}

		public SqlCollection<SqlTable> GetExcludedTables()
		{
			return excludedTables;
		}

		public void SetExcludedTables(SqlCollection<SqlTable> tables)
		{
			excludedTables = tables ?? new SqlCollection<SqlTable>();
		}

		public SqlCollection<SqlColumn> GetExcludedColumns()
		{
			return excludedColumns;
		}

		public void SetExcludedColumns(SqlCollection<SqlColumn> columns)
		{
			excludedColumns = columns ?? new SqlCollection<SqlColumn>();
		}

		public override SqlTable GetTable()
		{
			if (table == null && cacheStatement != null)
			{
				return cacheStatement.GetTable();
			}
			return table;
		}

		public override string GetTableName()
		{
			SqlTable target = GetTable();
			return target == null ? null : target.GetName();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			if (table != null)
			{
				table.Accept(visitor);
			}
			if (cacheStatement != null)
			{
				cacheStatement.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlReplicateStatement copy = new SqlReplicateStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlReplicateStatement other = (SqlReplicateStatement)obj;
			cacheStatement = CloneOf(other.cacheStatement);
			options = (SqlCollection<SqlCacheOption>)other.options.Clone();
			replicateAll = other.replicateAll;
			includedTables = (SqlCollection<SqlTable>)other.includedTables.Clone();
			excludedTables = (SqlCollection<SqlTable>)other.excludedTables.Clone();
			excludedColumns = (SqlCollection<SqlColumn>)other.excludedColumns.Clone();
			if (cacheStatement != null)
			{
				parameterList = cacheStatement.GetParameterList();
			}
		}
	}
}
