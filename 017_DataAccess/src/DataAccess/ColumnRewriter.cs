/*
 * Rewrites general and wildcard columns to refer to a given table's alias, or keeps each column's
 * own table when none is given, and preserves any column alias; it also holds a gated hashing
 * helper.
 */
using EvdeFen.Sql;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class ColumnRewriter : SqlExpressionRewriter
	{
		private SqlTable table;

		protected internal ColumnRewriter(SqlTable table)
		{
			this.table = table;
		}

		protected internal override SqlColumn RewriteGeneralColumn(SqlGeneralColumn column)
		{
			SqlTable targetTable;
			object result;
			// Only the alias of the stored table is copied into a new SqlTable, so the rewritten
			// column is qualified by that alias.
			if (table != null)
			{
				targetTable = new SqlTable(table.GetAlias());
			}
			else
			{
				targetTable = column.GetTable();
			}
			if (column is SqlWildcardColumn)
			{
				result = new SqlWildcardColumn(targetTable);
			}
			else if (column.HasAlias())
			{
				result = new SqlGeneralColumn(targetTable, column.GetColumnName(), column.GetAlias());
			}
			else
			{
				result = new SqlGeneralColumn(targetTable, column.GetColumnName());
			}
			return result as SqlColumn;
		}

		internal static byte[] HashStream<THash, TStream>(THash algorithm, TStream stream, int key, short check) where THash : HashAlgorithm where TStream : Stream
		{
			// Returns null unless check XOR key equals 57; for example, key 0 and check 57 pass.
			if (((check ^ key) - 57) != 0)
			{
				return null;
			}
			return algorithm.ComputeHash(stream);
		}
	}
}
