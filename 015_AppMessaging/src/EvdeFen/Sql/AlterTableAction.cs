namespace EvdeFen.Sql
{
	/// <summary>
	/// An ALTER TABLE action on columns: which one, the column definitions it concerns and its
	/// IF [NOT] EXISTS flags.
	/// </summary>
	public class AlterTableAction : AlterAction
	{
		private readonly SqlAlterOptions alterOption;
		private readonly SqlCollection<SqlColumnDefinition> columnDefinitions;
		private readonly bool ifNotExists;
		private readonly bool ifExists;
		private readonly bool ifExistsForColumn;

		public AlterTableAction(SqlAlterOptions alterOption)
			: this(alterOption, new SqlCollection<SqlColumnDefinition>(), false, false, false)
		{
		}

		public AlterTableAction(SqlAlterOptions alterOption, SqlCollection<SqlColumnDefinition> columnDefinitions, bool ifNotExists, bool ifExists, bool ifExistsForColumn)
		{
			this.alterOption = alterOption;
			this.columnDefinitions = columnDefinitions ?? new SqlCollection<SqlColumnDefinition>();
			this.ifNotExists = ifNotExists;
			this.ifExists = ifExists;
			this.ifExistsForColumn = ifExistsForColumn;
		}

		public SqlAlterOptions GetAlterOption()
		{
			return alterOption;
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			return columnDefinitions;
		}

		public bool HasIfNotExists()
		{
			return ifNotExists;
		}

		public bool HasIfExists()
		{
			return ifExists;
		}

		public bool HasIfExistsForColumn()
		{
			return ifExistsForColumn;
		}
	}

	/// <summary>ALTER TABLE ... RENAME COLUMN old TO new.</summary>
	public sealed partial class ReNameColumnAction : AlterTableAction
	{
		private readonly SqlColumn srcColumn;
		private readonly SqlColumn nameToColumn;

		public ReNameColumnAction(SqlColumn source, SqlColumn target)
			: base(SqlAlterOptions.RENAME_COLUMN)
		{
			srcColumn = source;
			nameToColumn = target;
		}

		public SqlColumn GetSrcColumn()
		{
			return srcColumn;
		}

		public SqlColumn GetNameToColumn()
		{
			return nameToColumn;
		}
	}

	/// <summary>ALTER TABLE ... RENAME TO new.</summary>
	public sealed class ReNameTableAction : AlterTableAction
	{
		private readonly SqlTable nameToTable;

		public ReNameTableAction(SqlTable target)
			: base(SqlAlterOptions.RENAME_TABLE)
		{
			nameToTable = target;
		}

		public SqlTable GetNameToTable()
		{
			return nameToTable;
		}
	}
}
