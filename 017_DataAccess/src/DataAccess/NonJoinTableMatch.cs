/*
 * Implements ITableMatch to accept any table outside a join; unwinding is always allowed, and
 * Create rebuilds the table keeping its alias.
 */
namespace DataAccess
{
    using EvdeFen.Sql;

    internal sealed class NonJoinTableMatch : ITableMatch
    {
        public SqlTable Create(SqlTable table, TablePartType partType)
        {
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
        }

        public bool Accept(SqlTable table, TablePartType partType)
        {
            // A table under a JoinPart is rejected, while SimpleTable or NestedQuery parts pass.
            bool flag = TablePartType.JoinPart != partType;
            return flag;
        }

        public bool Unwind(SqlTable table, TablePartType partType)
        {
            bool flag = true;
            return flag;
        }
    }
}
