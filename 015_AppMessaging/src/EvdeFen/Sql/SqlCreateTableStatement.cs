namespace EvdeFen.Sql
{
	/// <summary>
	/// CREATE TABLE [IF NOT EXISTS] table (column definitions [, PRIMARY KEY (columns)]).
	/// </summary>
	public class SqlCreateTableStatement : SqlStatement
	{
		private SqlCollection<SqlColumnDefinition> columnDefinitions = new SqlCollection<SqlColumnDefinition>();
		private bool createIfNotExists;

		public SqlCreateTableStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlCreateTableStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseCreateTable(this, tokenizer);
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			return columnDefinitions;
		}

		public void SetColumnDefinition(SqlCollection<SqlColumnDefinition> definitions)
		{
			columnDefinitions = definitions ?? new SqlCollection<SqlColumnDefinition>();
		}

		public bool GetCreateIfNotExists()
		{
			return createIfNotExists;
		}

		public void SetCreateIfNotExists(bool value)
		{
			createIfNotExists = value;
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
			SqlCreateTableStatement copy = new SqlCreateTableStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlCreateTableStatement other = (SqlCreateTableStatement)obj;
			columnDefinitions = (SqlCollection<SqlColumnDefinition>)other.columnDefinitions.Clone();
			createIfNotExists = other.createIfNotExists;
		}
	}
}
