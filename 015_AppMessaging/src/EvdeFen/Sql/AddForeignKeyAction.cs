/*
 * Holds the parts of an ALTER TABLE step that adds a foreign key. AddForeignKeyAction keeps the
 * referencing columns, the parent table and the parent columns given to its constructor, and its
 * getters return them unchanged. AlterAction is an empty abstract base, and DataTypeDefinition
 * pairs a data type name with its string factors.
 */
using System.Data.Common;

namespace EvdeFen.Sql
{
    public class AddForeignKeyAction : AlterTableAction
    {
        private readonly SqlTable _pTable;

        private readonly SqlCollection<SqlColumn> _fk;

        private readonly SqlCollection<SqlColumn> _pColumns;

        /// <summary>
        /// The base always receives the ADD_FOREIGN_KEY option, a new empty column-definition
        /// collection and three false flags, so only the three arguments here differ between
        /// instances.
        /// </summary>
        public AddForeignKeyAction(SqlCollection<SqlColumn> FK, SqlTable pTable, SqlCollection<SqlColumn> pColumns) : base(SqlAlterOptions.ADD_FOREIGN_KEY, new SqlCollection<SqlColumnDefinition>(), false, false, false)
        {
            _fk = FK;
            _pTable = pTable;
            _pColumns = pColumns;
        }


        public SqlCollection<SqlColumn> GetForeignKey()
        {
            return _fk;
        }


        public SqlTable GetParentTable()
        {
            return _pTable;
        }


        public SqlCollection<SqlColumn> GetParentColumns()
        {
            return _pColumns;
        }

    }

    public abstract class AlterAction
    {
        protected AlterAction()
        {
        }
    }

    public class DataTypeDefinition
    {
        private string _dataType;

        private string[] _factors;

        public DataTypeDefinition(string dataType, string[] factors)
        {
            _dataType = dataType;
            _factors = factors;
        }


        public string GetDataType()
        {
            return _dataType;
        }


        public string[] GetFactors()
        {
            return _factors;
        }

    }
}
