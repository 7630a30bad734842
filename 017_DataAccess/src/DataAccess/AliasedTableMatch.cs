/*
 * Implements ITableMatch so that every table, whatever its part type, is accepted and unwound, and
 * Create rebuilds it keeping the alias.
 */
namespace DataAccess
{
    using EvdeFen.Sql;

    internal sealed class AliasedTableMatch : ITableMatch
    {
        public SqlTable Create(SqlTable table, TablePartType partType)
        {
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
        }

        public bool Accept(SqlTable table, TablePartType partType)
        {
            bool flag = true;
            return flag;
        }

        public bool Unwind(SqlTable table, TablePartType partType)
        {
            bool flag = true;
            return flag;
        }
    }
}
