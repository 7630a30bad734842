namespace EvdeFen.Sql
{
	/// <summary>
	/// SELECT ... INTO table [IN database] FROM ...: the query and the table its rows go to.
	/// </summary>
	public class SqlSelectIntoStatement : SqlStatement
	{
		private SqlSelectStatement selectStatement;
		private SqlTable intoTable;
		private string intoDatabase;

		public SqlSelectIntoStatement(SqlSelectStatement selectStatement, SqlTable intoTable, string intoDatabase, Dialect dialectProcessor)
			: base(dialectProcessor)
		{
			this.selectStatement = selectStatement;
			this.intoTable = intoTable;
			this.intoDatabase = intoDatabase;
			SetTable(intoTable);
			if (selectStatement != null)
			{
				parameterList = selectStatement.GetParameterList();
			}
		}

		public SqlSelectStatement GetSelectStatement()
		{
			return selectStatement;
		}

		public SqlTable GetSelectIntoTable()
		{
			return intoTable;
		}

		public string GetSelectIntoDatabase()
		{
			return intoDatabase;
		}

		public override SqlCollection<SqlColumn> GetColumns()
		{
			return selectStatement == null ? null : selectStatement.GetColumns();
		}

		public override SqlConditionNode GetCriteria()
		{
			return selectStatement == null ? null : selectStatement.GetCriteria();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (intoTable != null)
			{
				intoTable.Accept(visitor);
			}
			if (selectStatement != null)
			{
				selectStatement.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlSelectStatement select = CloneOf(selectStatement);
			return new SqlSelectIntoStatement(select, CloneOf(intoTable), intoDatabase, GetDialectProcessor());
		}
	}
}
