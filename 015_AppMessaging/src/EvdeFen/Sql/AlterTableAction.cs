namespace EvdeFen.Sql
{
    /// <summary>
    /// One action of an ALTER TABLE statement: what it does (the alter option), the column
    /// definitions it works on, and the IF NOT EXISTS / COLUMN keyword / IF EXISTS flags it was
    /// written with.
    /// </summary>
    public class AlterTableAction : AlterAction
    {
        private readonly SqlAlterOptions alterOption;
        private readonly SqlCollection<SqlColumnDefinition> columnDefinitions;
        private readonly bool ifNotExists;
        private readonly bool withColumnKeyword;
        private readonly bool ifExistsForColumn;

        public AlterTableAction(SqlAlterOptions option)
            : this(option, new SqlCollection<SqlColumnDefinition>(), false, false, false)
        {
        }

        public AlterTableAction(SqlAlterOptions option, SqlCollection<SqlColumnDefinition> definitions, bool hasIfNotExists, bool hasColumnKeyword, bool hasIfExistsForColumn)
        {
            alterOption = option;
            columnDefinitions = definitions ?? new SqlCollection<SqlColumnDefinition>();
            ifNotExists = hasIfNotExists;
            withColumnKeyword = hasColumnKeyword;
            ifExistsForColumn = hasIfExistsForColumn;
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

        public bool HasColumnKeyword()
        {
            return withColumnKeyword;
        }

        public bool HasIfExistsForColumn()
        {
            return ifExistsForColumn;
        }
    }

    public sealed class AddColumnAction : AlterTableAction
    {
        public AddColumnAction(SqlCollection<SqlColumnDefinition> definitions, bool hasIfNotExists, bool hasColumnKeyword)
            : base(SqlAlterOptions.ADD_COLUMN, definitions, hasIfNotExists, hasColumnKeyword, false)
        {
        }
    }

    /// <summary>ALTER TABLE ... RENAME COLUMN old TO new.</summary>
    public sealed class ReNameColumnAction : AlterTableAction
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
