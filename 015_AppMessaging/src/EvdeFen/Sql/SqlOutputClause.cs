namespace EvdeFen.Sql
{
	/// <summary>
	/// OUTPUT columns [INTO table] of an INSERT, UPDATE or DELETE: the rows the statement changed,
	/// read through the INSERTED and DELETED pseudo tables.
	/// </summary>
	public class SqlOutputClause : ISqlCloneable
	{
		private readonly SqlCollection<SqlColumn> dmlSelectList;
		private readonly SqlTable intoTable;

		public SqlOutputClause(SqlCollection<SqlColumn> dmlSelectList, SqlTable intoTable)
		{
			this.dmlSelectList = dmlSelectList ?? new SqlCollection<SqlColumn>();
			this.intoTable = intoTable;
		}

		public SqlCollection<SqlColumn> GetDmlSelectList()
		{
			return dmlSelectList;
		}

		public SqlTable GetIntoTable()
		{
			return intoTable;
		}

		public object Clone()
		{
			return new SqlOutputClause((SqlCollection<SqlColumn>)dmlSelectList.Clone(), intoTable == null ? null : (SqlTable)intoTable.Clone());
		}
	}
}
