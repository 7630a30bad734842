namespace EvdeFen.Sql
{
	/// <summary>
	/// * or table.* in a select list.
	/// </summary>
	public class SqlWildcardColumn : SqlGeneralColumn
	{
		public const string WILDCARD = "*";

		public SqlWildcardColumn()
			: base((SqlTable)null, WILDCARD)
		{
		}

		public SqlWildcardColumn(SqlTable table)
			: base(table, WILDCARD)
		{
		}

		public override object Clone()
		{
			return new SqlWildcardColumn(_table == null ? null : (SqlTable)_table.Clone());
		}
	}
}
