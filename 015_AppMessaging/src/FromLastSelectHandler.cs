/*
 * Answers a SELECT marked as reading from the last results, using rows that the connection's query
 * state kept from earlier queries. ApplyDefaults looks at the first stored row. When any selected
 * column has no value there, it builds a WHERE on the table's key columns from that row, clears
 * the from-last mark, swaps in the rewritten query and records this in requeryByKeys. ExecuteCore
 * then either runs that query through the base executor or wraps the stored rows in a
 * PagedResultSet, so ApplyDefaults must run first.
 */
using System;

namespace App.Messaging {
	/// <summary>
	/// Executes a select statement on the last results.
	/// </summary>
	internal sealed class FromLastSelectHandler : SelectExecutor
	{
		protected internal override void ApplyDefaults()
		{
			base.ApplyDefaults();

			// Apply the last query
			GetColumnMap();
			ColumnInfoCollection tableColumns = null;
			string tableName = Table == null ? null : Table.GetName();
			if (ColumnInfoMap != null && tableName != null) {
				string key = tableName.ToLower();
				if (ColumnInfoMap.ContainsKey(key))
					tableColumns = ColumnInfoMap.Get(key);
			}

			EvdeFen.Sql.SqlQueryStatement select = Query.GetSelect();
			if (select != null && select.GetFromLast())
			{
				ItemList<DataRow2> lastRows = GetLastRows();
				if (lastRows != null && lastRows.GetCount() > 0)
				{
					DataRow2 firstRow = (DataRow2)lastRows.GetAt(0);

					if (tableColumns != null)
					{
						foreach (EvdeFen.Sql.SqlColumn column in Query.GetSelect().GetColumns())
						{
							// Only the first stored row is inspected, and one null among the
							// selected columns is enough to requery the whole statement by key.
							if (firstRow.GetValue(column.GetColumnName()) == null)
							{
								this.requeryByKeys = true;
								break;
							}
						}
						
						EvdeFen.Sql.SqlParser keyQuery = null;
						if (this.requeryByKeys)
						{
							keyQuery = BuildKeyQuery(tableName, tableColumns, firstRow);
							// BuildKeyQuery yields null when the table has no key columns; the
							// stored rows are then served as they are.
							this.requeryByKeys = keyQuery != null;
						}

						if (this.requeryByKeys)
						{
							select.SetFromLast(false);

							EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
							builder.SetStatement(select);
							// Only the WHERE of the key query is taken over, so the select keeps
							// its own column list but is limited to rows matching the first stored
							// row's keys.
							builder.SetCriteria(keyQuery.GetSelect().GetCriteria());
							ReplaceQuery(EvdeFen.Sql.SqlParser.Parse(builder.Build()));
						}
							
					}
					else
						throw new MirorelException("", ErrorFactory2.FormatMessage("The table '{0}' was not found in the metadata database.", new object[] { tableName }));
						
				}
			}
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			if (this.requeryByKeys)
				return base.ExecuteCore();

			// Get the result info
			ItemList<DataRow2> rows;
			if (Connection.GetMetadataLoader() != null)
				rows = GetLastRows();
			else
				rows = new ItemList<DataRow2>();

			EvdeFen.Sql.SqlParser parser = Prepare();
			return new PagedResultSet(rows, parser.GetStatement(), Connection, this);
		}

		private ItemList<DataRow2> GetLastRows()
		{
			string tableName = Table == null ? null : Table.GetName();
			QueryState state = Connection.GetMetadataLoader();

			// With no table name the connection-wide results are returned, otherwise the results
			// kept for that table.
			if (state != null)
				return (Table == null || StringUtil.IsNullOrEmpty(tableName)) ? state.GetResults() : state.GetLastResults(tableName);

			return null;
		}

		/// <summary>
		/// Example: keys Id (data type code in the unquoted list) and Code (any other code), row
		/// Id=5, Code=O'Hara gives SELECT * FROM [T] WHERE [Id] = 5 AND [Code] = 'O''Hara'. Quotes
		/// inside quoted values are doubled, and null is returned when no column is a key.
		/// </summary>
		private static EvdeFen.Sql.SqlParser BuildKeyQuery(string tableName, ColumnInfoCollection tableColumns, DataRow2 row)
		{
			TextBuilder sql = new TextBuilder();
			sql.Append("SELECT * FROM [").Append(tableName).Append("] WHERE ");

			bool first = true;
			for (int index = 0; index < tableColumns.GetCount(); index++)
			{
				if (tableColumns.IsKeyAt(index))
				{
					if (!first)
						sql.Append(" AND ");

					string columnName = tableColumns.ColumnNameAt(index);
					sql.Append("[").Append(columnName).Append("] = ");

					bool quoted;
					switch (tableColumns.DataTypeAt(index))
					{
						case 2:
						case 3:
						case 7:
						case 8:
						case 10:
						case 11:
						case 12:
						case 15:
							quoted = false;
							break;
						default:
							quoted = true;
							break;
					}

					if (!quoted)
						sql.Append(row.GetValue(columnName));
					else
					{
						var value = row.GetValue(columnName);
						sql.Append("'").Append(value == null ? value : value.ToString().Replace("'", "''")).Append("'");
					}

					first = false;
				}
			}

			if (first)
				return null;

			return EvdeFen.Sql.SqlParser.Parse(sql.ToString());
		}

		private bool requeryByKeys;
	}
}
