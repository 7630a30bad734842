/*
 * Wraps the cache's result set with the rebuilt select statement, mapping each select column to a
 * result position.
 */
using EvdeFen.Sql;

namespace App.Messaging {
	using static EvdeFen.Sql.SqlUtilities;

	internal sealed class CachedResultSet : PagedResultWrapper {

		public CachedResultSet(IResultSet resultSet, SqlStatement stmt, ConnectionBase connection) : base(resultSet, stmt, connection, true) {
		}

		protected internal override void BuildColumnMappings() {
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			columnMappings = new PagedResultWrapper.ColumnMapping[columns.Size()];
			for (int i = 0, n = columns.Size(); i < n; i++) {
				SqlColumn column = columns.Get(i);
				// Formula columns map to index -1 and every other column to its own position,
				// which lines up because the rebuilt statement keeps one column per result column.
				if (column is SqlFormulaColumn) {
					columnMappings[i] = new PagedResultWrapper.ColumnMapping(-1, column.GetColumnName());
				} else {
					columnMappings[i] = new PagedResultWrapper.ColumnMapping(i, column.GetColumnName());
				}
			}
		}
	}
}
