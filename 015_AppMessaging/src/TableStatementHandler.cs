/*
 * Runs statements against local result tables through the data access of the connection's property
 * synchronizer. ApplyDefaults strips any suffix from the statement's table name and creates the
 * results table when that name is LastResultInfo and it does not exist yet. It then rebuilds the
 * query with the Sqlite builder against a plain table of the stripped name. For selects it swaps
 * in a wildcard-resolved query, and for INSERT, UPDATE and UPSERT it reformats string literals of
 * some column types; ExecuteCore runs whatever Query then holds. GetColumnMap supplies one entry
 * keyed by the lowercased table name.
 */
using System;

namespace App.Messaging {
	/// <summary>
	/// Executes a statement against the local result tables.
	/// </summary>
	internal sealed class TableStatementHandler : StatementBase
	{
		protected internal override KeyValueMap<string, ColumnInfoCollection> GetColumnMap()
		{
			KeyValueMap<string, ColumnInfoCollection> columnMap = new KeyValueMap<string, ColumnInfoCollection>();

			if (Table != null)
			{
				BatchDataAccess dataAccess = Connection.GetPropertySynchronizer().GetDataAccess();
				string tableName = Table.GetName();
				columnMap.Put(tableName.ToLower(), new ColumnInfoCollection(dataAccess.GetColumns(null, null, Table.GetName())));
			}

			return columnMap;
		}

		protected internal override void ApplyDefaults()
		{
			string tableName = Query.GetStatement().GetTableName();
			// With no table name on the statement nothing is rewritten and the date format is not
			// applied.
			if (tableName != null)
			{
				tableName = SqlMetadataHelper.StripTableSuffix(tableName);

				if (StringUtil.EqualsIgnoreCase("LastResultInfo", tableName))
				{
					BulkRowsTable rowsTable = Connection.GetBulkRowsTable();
					if (!rowsTable.TableExists("LastResultInfo"))
						rowsTable.CreateResultsTable();
				}

				// The table as it was before renaming is kept because ConvertStringLiterals looks
				// up the columns with it.
				EvdeFen.Sql.SqlTable originalTable = Table;
				Table = new EvdeFen.Sql.SqlTable(tableName);

				EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder("Sqlite");
				builder.SetStatement(Query.GetStatement());
				builder.SetTable(Table);
				Query = EvdeFen.Sql.SqlParser.Parse(builder.Build());

				if (Query.GetSelect() != null && Table != null && !StringUtil.IsNullOrEmpty(Table.GetName()))
				{
					EvdeFen.Sql.SqlParser sqlParser = SqlWildcardResolver.ResolveWithSchema(Query, this);
					if (!sqlParser.Equals(Query))
						Query = sqlParser;
				}

				EvdeFen.Sql.StatementType statementType = Query.GetStatementType();
				if (EvdeFen.Sql.StatementType.INSERT == statementType || EvdeFen.Sql.StatementType.UPDATE == statementType || EvdeFen.Sql.StatementType.UPSERT == statementType)
				{
					ColumnInfoCollection columns = new ColumnInfoCollection();
					ConvertStringLiterals(Query.GetStatement(), originalTable, columns, Connection);
				}

				ApplyDateFormat();
			}
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(Query, CommandType, (string)null, (string)null);
			return Connection.GetPropertySynchronizer().GetDataAccess().ExecuteQuery(query, Parameters, Behavior);
		}

		/// <summary>
		/// Column info is loaded at most once, on the first non-NULL string literal, and only when
		/// the given collection is empty; an exception while loading is swallowed, leaving the
		/// collection empty so no literal is converted.
		/// </summary>
		private static void ConvertStringLiterals(EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.SqlTable table, ColumnInfoCollection columns, ConnectionBase connection)
		{
			ColumnInfoCollection loaded = null;

			foreach (EvdeFen.Sql.SqlColumn column in statement.GetColumns())
			{
				if (!column.IsValueParameter())
				{
					EvdeFen.Sql.SqlValue value = column.EvaluateValue();
					object original = value.GetOriginalValue();
					if (value.GetValueType() != EvdeFen.Sql.SqlValueType.NULL && original is string)
					{
						if (loaded == null)
						{
							if (columns == null)
								columns = new ColumnInfoCollection();

							if (columns.GetCount() == 0 && connection != null)
							{
								try
								{
									// Both the table suffix and the operation suffix are stripped
									// so the lookup uses the base table name.
									string tableName = SqlMetadataHelper.StripTableSuffix(table.GetName());
									tableName = BatchDataAccess.StripOperationSuffix(tableName);
									columns.AddColumns(connection.FindColumns(table.GetCatalog(), table.GetSchema(), tableName).ToArray());
								} 
								catch (Exception)
								{
								}
							}

							loaded = columns;
						}

						string columnName = column.GetColumnName();
						if (columns.ContainsColumn(columnName))
						{
							EvdeFen.Sql.ColumnInfo info = columns.ColumnByName(columnName);
							int dataType = info.GetDataType();
							int scale = info.GetScale();

							// For a column whose data type code is in this list, the text is
							// parsed with the schema formatter into a typed value, formatted again
							// with the query formatter and written back in place, keeping the
							// original value type and culture.
							if (7 == dataType || 8 == dataType || 15 == dataType || 6 == dataType || 5 == dataType)
							{
								ValueConverter parser = connection.GetSchemaFormatter();
								ValueConverter formatter = connection.GetQueryFormatter();
								object converted = parser.ConvertValue((string)original, dataType, scale);
								string text = formatter.FormatValue(converted);

								((EvdeFen.Sql.SqlValueExpression)column.GetValueExpr()).UpdateValue(new EvdeFen.Sql.SqlValue(value.GetValueType(), text, value.GetCulture()));
							}
						}
					}
				}
			}
		}
	}
}
