/*
 * Rewrites SQL table references to drop catalog and schema qualifiers, keeping the name, alias,
 * joins, query and table-valued function.
 */
using System.Windows.Forms;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class TableCloningModifier : SqlModifier
    {
        static TableCloningModifier()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }

        protected override SqlTable Visit(SqlTable table)
        {
            if (table.GetCatalog() != null || table.GetSchema() != null)
            {
                //Throw away catalog and schema
                return new SqlTable(null, null, table.GetName(), table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction());
            }
            // Only unqualified tables reach the base visitor.
            return base.Visit(table);
        }

        internal static void SetNumericValue<T0>(T0 control, decimal value, int code, char key) where T0 : NumericUpDown
        {
            // Assigns the value only when code XOR key equals 116; otherwise the control is left
            // unchanged.
            if ((code ^ key) - 116 == 0)
            {
                control.Value = value;
            }
        }
    }
}
