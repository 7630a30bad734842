namespace EvdeFen.Sql
{
	/// <summary>
	/// REPLICATE table [WITH option [= value], ...] [query]: a CACHE that keeps the replica up to
	/// date, copying only what changed since the last run. REPLICATE ALL copies every table,
	/// limited by INCLUDE (tables), EXCLUDE (tables) and EXCLUDE COLUMNS (columns).
	/// </summary>
	public class SqlReplicateStatement : SqlCacheStatement
	{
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
			replicateAll = other.replicateAll;
			includedTables = (SqlCollection<SqlTable>)other.includedTables.Clone();
			excludedTables = (SqlCollection<SqlTable>)other.excludedTables.Clone();
			excludedColumns = (SqlCollection<SqlColumn>)other.excludedColumns.Clone();
		}
	}
}
