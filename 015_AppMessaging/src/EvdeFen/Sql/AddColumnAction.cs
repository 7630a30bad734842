namespace EvdeFen.Sql
{
	/// <summary>
	/// ALTER TABLE ... ADD column definitions.
	/// </summary>
	public sealed class AddColumnAction : AlterTableAction
	{
		public AddColumnAction(SqlCollection<SqlColumnDefinition> definitions, bool ifNotExists, bool ifNotExistsForColumn)
			: base(SqlAlterOptions.ADD_COLUMN, definitions, ifNotExists, false, ifNotExistsForColumn)
		{
		}
	}
}
