/*
 * Implements ITableMatch for plain named tables: Accept admits only SimpleTable parts whose name
 * passes ParserCore.IsValidTableName, and Create rebuilds the table without its alias.
 */
namespace DataAccess
{
    using EvdeFen.Sql;
    using MelmeTro.core;

    internal sealed class TableNameMatch : ITableMatch
    {
        public SqlTable Create(SqlTable table, TablePartType partType)
        {
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName());
        }

        public bool Accept(SqlTable table, TablePartType partType)
        {
            bool flag = TablePartType.SimpleTable == partType && ParserCore.IsValidTableName(table.GetName());
            return flag;
        }

        public bool Unwind(SqlTable table, TablePartType partType)
        {
            // Unwinding is allowed only for NestedQuery and NestedJoin parts; any other part type
            // returns false.
            if (TablePartType.NestedQuery == partType)
            {
                return true;
            }
            return (TablePartType.NestedJoin == partType);
        }
    }
}
