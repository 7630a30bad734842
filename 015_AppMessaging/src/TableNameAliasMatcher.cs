/*
 * Two tables match when either one's name equals the other's alias, ignoring case, so a table
 * named orders matches alias ORDERS.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class TableNameAliasMatcher : ITableComparer
	{
		public bool Equals(SqlTable table1, SqlTable table2)
		{
			// null を渡した場合は true を返す
			if (table1 == null || table2 == null)
				return true;

			return StringUtil.EqualsIgnoreCase(table1.GetName(), table2.GetAlias()) || StringUtil.EqualsIgnoreCase(table2.GetName(), table1.GetAlias());
		}
	}
}
