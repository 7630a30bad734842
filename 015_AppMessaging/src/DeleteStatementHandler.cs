/*
 * Runs a delete statement through the update handler's key-driven pipeline. Preparation resolves
 * the target table and then checks key preconditions, unless the delete has no WHERE clause and
 * configuration allows deleting all rows. The two builder overrides supply the delete SQL. One is
 * a bare DELETE FROM the table, to which the row-by-row path appends key conditions. The other is
 * a bulk delete whose rows are chosen by keys selected from a temporary table.
 */
namespace App.Messaging {
	/// <summary>
	/// Executes a delete statement.
	/// </summary>
	internal sealed class DeleteStatementHandler : UpdateStatementHandler
	{
		protected internal override void ApplyDefaults()
		{
			// With the transport flag set, preparation stops here, so no table is resolved and no
			// key preconditions are checked.
			if (Connection.GetTransportFlag())
				return;

			// Prepare
			base.ApplyDateFormat();

			// Get the target table
			if (this.RewriteQuery())
				Table = GetResolvedTable();

			// A delete without criteria skips the key preconditions only when SupportDeleteAll is
			// configured true; its default here is false.
			if (Query.GetStatement().GetCriteria() == null && DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportDeleteAll, false))
				return;

			// Evaluate the preconditions
			this.EvaluatePreConditions();
		}

		protected internal override bool HasBatchOperations()
		{
			// True only for a DELETE carrying its own SELECT, which lets EvaluatePreConditions
			// skip the key-select path.
			return Query != null && Query.GetDelete() != null && Query.GetDelete().GetSelect() != null;
		}

		protected internal override string BuildTempUpdate(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.ColumnInfo[] keyColumns) {
			// Create a select statement
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> selectColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			foreach (EvdeFen.Sql.ColumnInfo keyColumn in keyColumns)
				selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(keyColumn.GetColumnName()));

			EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
			// Key values are read from a table named after the target with "#Temp" appended, so
			// table Orders gives Orders#Temp.
			select.SetTable(new EvdeFen.Sql.SqlTable(Table.GetCatalog(), Table.GetSchema(), Table.GetName() + "#Temp"));
			select.SetColumns(selectColumns);

			// Create a delete statement
			EvdeFen.Sql.SqlDeleteStatement deleteStatement = new EvdeFen.Sql.SqlDeleteStatement((EvdeFen.Sql.Dialect)null);
			deleteStatement.SetTable(Table);
			deleteStatement.SetSelect(select);

			// Build the query
			EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
			builder.SetStatement(deleteStatement);

			// Return the built query
			return builder.Build();
		}

		protected internal override string BuildUpdateSql(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns) {
			// Build the query
			string tableName = EvdeFen.Sql.SqlBuilder.CreateBuilder().BuildTable(Table);

			TextBuilder sql = new TextBuilder();
			// Only the table part is built here; ExecuteRowByRow appends " WHERE " and one
			// condition per key column.
			sql.Append("DELETE FROM ").Append(tableName);

			// Return the built query
			return sql.ToString();
		}
	}
}
