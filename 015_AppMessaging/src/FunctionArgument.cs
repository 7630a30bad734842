/*
 * Pairs a column description with a value for a function argument; GetDynamicBinding and
 * GetStaticBinding return them as passed, null included.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class FunctionArgument : IFunctionArg
    {
        public FunctionArgument(ColumnInfo column, SqlValue value)
        {
            this.column = column;
            this.value = value;
        }

        public ColumnInfo GetDynamicBinding()
        {
            return column;
        }

        public SqlValue GetStaticBinding()
        {
            return value;
        }

        private ColumnInfo column;

        private SqlValue value;
    }
}
