/*
 * Defines ALTER TABLE actions and table constraints as small holders. Each action subclass fixes
 * its SqlAlterOptions value and forwards its arguments to the AlterTableAction base. Constraints
 * record a TableConstraintType and an optional column list, which are read back through getters.
 * Collections passed in are kept by reference, not validated.
 */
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
        private SqlCollection<SqlColumn> columnList;

        /// <summary>
        /// Both arguments are stored as given, with no null checks, and subclasses choose the type.
        /// </summary>
        protected TableConstraint(TableConstraintType cnType, SqlCollection<SqlColumn> column_list)
        {
            constraintType = cnType;
            columnList = column_list;
        }

        public TableConstraintType GetTableCstType()
        {
            return constraintType;
        }

        public SqlCollection<SqlColumn> GetColumnList()
        {
            return columnList;
        }

    }

    public class CheckConstraint : TableConstraint
    {
        private SqlExpression searchCondition;
        /// <summary>
        /// The base receives a null column list, so GetColumnList returns null for check
        /// constraints; the search condition is their only content.
        /// </summary>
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
        /// <summary>
        /// Unlike AlterColumnAction, the second flag is true here, and the caller's if-exists
        /// choice is forwarded as the third.
        /// </summary>
        public DropColumnAction(SqlCollection<SqlColumnDefinition> definitions, bool hasIfExistsForColumn)
            : base(SqlAlterOptions.DROP_COLUMN, definitions, false, true, hasIfExistsForColumn)
        {
        }
    }

    public class DropConstraintAction : AlterTableAction
    {
        private SqlTable constraintName;

        /// <summary>
        /// Uses the option-only base constructor, with no column definitions; the name is held as a
        /// SqlTable and returned unchanged.
        /// </summary>
        public DropConstraintAction(SqlTable cnName)
            : base(SqlAlterOptions.DROP_CONSTRAINT)
        {
            constraintName = cnName;
        }

        public SqlTable GetConstraintName()
        {
            return constraintName;
        }
    }
}
