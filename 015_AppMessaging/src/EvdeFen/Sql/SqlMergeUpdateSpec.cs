namespace EvdeFen.Sql
{
	/// <summary>
	/// WHEN MATCHED THEN UPDATE SET ...: the columns to set, each carrying its value.
	/// </summary>
	public partial class SqlMergeUpdateSpec : SqlMergeOpSpec
	{
		private readonly SqlCollection<SqlColumn> updateColumns;

		public SqlMergeUpdateSpec(SqlCollection<SqlColumn> updateColumns) : base(SqlMergeOpType.MERGE_UPDATE)
		{
			this.updateColumns = updateColumns;
		}

		public SqlCollection<SqlColumn> GetUpdateColumns()
		{
			return updateColumns;
		}
	}
}
