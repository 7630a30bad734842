namespace EvdeFen.Sql
{
    public sealed class AlterColumnAction : AlterTableAction
    {
        /// <summary>
        /// Class constructor for AlterColumnAction
        /// </summary>
        /// <param name="definitions">the definitions of the columns to be altered.</param>
        public AlterColumnAction(SqlCollection<SqlColumnDefinition> definitions)
            : base(SqlAlterOptions.ALTER_COLUMN, definitions, false, false, false)
        {
        }
    }

    public abstract class TableConstraint
    {
        private readonly TableConstraintType constraintType;
        private DataAccess.HashedStreamWriter.ColumnSet columnSet;

        protected TableConstraint(TableConstraintType cnType, SqlCollection<SqlColumn> column_list)
        {
            constraintType = cnType;
            columnSet.Columns = column_list;
        }

        public TableConstraintType GetTableCstType()
        {
            return constraintType;
        }

        public SqlCollection<SqlColumn> GetColumnList()
        {
            // The "as" cast yields null, rather than throwing, when the stored columns are not a
            // SqlCollection<SqlColumn>.
            return columnSet.Columns as SqlCollection<SqlColumn>;
        }

    }

    public class CheckConstraint : TableConstraint
    {
        private SqlExpression searchCondition;
        public CheckConstraint(SqlExpression search_condition)
            : base(TableConstraintType.CHECK, null)
        {
            searchCondition = search_condition;
        }

        public SqlExpression GetSearchCondition()
        {
            return searchCondition;
        }
    }

    public sealed class DropColumnAction : AlterTableAction
    {
        public DropColumnAction(SqlCollection<SqlColumnDefinition> definitions, bool hasIfExistsForColumn)
            : base(SqlAlterOptions.DROP_COLUMN, definitions, false, true, hasIfExistsForColumn)
        {
        }
    }

    public class DropConstraintAction : AlterTableAction
    {
        private MelmeTro.Formatters.json_avg.ConstraintTarget constraintTarget = new MelmeTro.Formatters.json_avg.ConstraintTarget();

        public DropConstraintAction(SqlTable cnName)
            : base(SqlAlterOptions.DROP_CONSTRAINT)
        {
            constraintTarget.Table = cnName as SqlTable;
        }

        public SqlTable GetConstraintName()
        {
            // This cast throws if the stored target is not a SqlTable.
            return (SqlTable)constraintTarget.Table;
        }
    }
}
