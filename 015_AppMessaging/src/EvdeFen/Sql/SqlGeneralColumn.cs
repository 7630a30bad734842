namespace EvdeFen.Sql
{
	/// <summary>
	/// A column referenced by name, optionally qualified by a table.
	/// </summary>
	public class SqlGeneralColumn : SqlColumn
	{
		public SqlGeneralColumn(string columnName)
			: base(null, columnName, null, null, false)
		{
		}

		public SqlGeneralColumn(string columnName, string alias)
			: base(null, columnName, alias, null, true)
		{
		}

		public SqlGeneralColumn(string columnName, SqlExpression valueExpr)
			: base(null, columnName, null, valueExpr, false)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName)
			: base(table, columnName, null, null, false)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, string alias)
			: base(table, columnName, alias, null, true)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, SqlExpression valueExpr)
			: base(table, columnName, null, valueExpr, false)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, string alias, SqlExpression valueExpr)
			: base(table, columnName, alias, valueExpr, true)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, string alias, SqlExpression valueExpr, bool hasAlias)
			: base(table, columnName, alias, valueExpr, hasAlias)
		{
		}

		protected SqlGeneralColumn()
		{
		}

		public override object Clone()
		{
			SqlGeneralColumn copy = new SqlGeneralColumn();
			copy.Copy(this);
			return copy;
		}
	}
}
