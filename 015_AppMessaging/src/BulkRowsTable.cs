/*
 * Reads and writes rows of working tables through the data access that the connection's property
 * synchronizer supplies, building SELECT, INSERT, UPDATE, DELETE, CREATE and DROP statements as
 * text. Every public method first passes its table through ResolveTable, which strips any "#"
 * suffix from the name and pairs the table with that data access in a TableContext. Inserts and
 * updates read the live column list from the database and bind one numbered parameter per column,
 * converting each value through ConvertValue. The results-table helpers create a table with four
 * fixed status columns plus any extra columns the caller supplies.
 */
namespace App.Messaging {
	using EvdeFen.Sql;

	using System;

	internal class BulkRowsTable : System.IDisposable {
		/// <summary>
		/// Default Results Table Name
		/// </summary>
		public const string ResultInfoTableName = "LastResultInfo";

		/// <summary>
		/// Result Status Column Name
		/// </summary>
		public const string SuccessColumn = "Success";

		/// <summary>
		/// Error Code Column Name
		/// </summary>
		public const string ErrorStatusColumn = "ErrorStatusCode";

		/// <summary>
		/// Error Message Column Name
		/// </summary>
		public const string ErrorMessageColumn = "ErrorMessage";

		/// <summary>
		/// Error Description Column Name
		/// </summary>
		public const string ErrorDescriptionColumn = "ErrorDescription";

		/// <summary>
		/// Owner connection, set only in the constructor, used both for level 3 logging and for
		/// reaching the data access in ResolveTable.
		/// </summary>
		private ConnectionBase connection;

		public BulkRowsTable(ConnectionBase connection) {
			this.connection = connection;
		}

		public IDataAccess GetDataAccess(string tableName) {
			return GetDataAccess(new SqlTable(tableName));
		}

		public IDataAccess GetDataAccess(SqlTable table) {
			BulkRowsTable.TableContext info = ResolveTable(table);
			if (info != null) {
				return info.DataAccess;
			}
			return null;
		}

		public IResultSet QueryRows(string tableName) {
			return QueryRows(new SqlTable(tableName));
		}

		/// <summary>
		/// Reads every column of every row with a plain SELECT *; the caller owns the returned
		/// result set and has to close it, as SelectRows does.
		/// </summary>
		public IResultSet QueryRows(SqlTable table) {
			connection.WriteLog("Query data from BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);
			TextBuilder buf = new TextBuilder();
			buf.Append("SELECT * FROM ").Append(GetQuotedName(info));
			return info.DataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(buf.ToString()), 1), null, 0);
		}

		public DataRow2[] SelectRows(string tableName) {
			return this.SelectRows(new SqlTable(tableName));
		}

		/// <summary>
		/// The batch path is taken only when the UseVectorItemsInBatch option is on (it defaults to
		/// false) and the resolved data access is a BatchDataAccess; otherwise rows come from
		/// QueryRows and are copied into DataRow2 records one by one.
		/// </summary>
		public DataRow2[] SelectRows(SqlTable table) {
			BulkRowsTable.TableContext info = ResolveTable(table);
			if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseVectorItemsInBatch, false) && info.DataAccess is BatchDataAccess) {
				connection.WriteLog("Query data from BulkRows table:" + table.GetFullName(), 3);
				return ((BatchDataAccess) info.DataAccess).GetRowsForTable(info.Table);
			}

			IResultSet rs = QueryRows(table);
			try {
				ItemList<DataRow2> vectorList = new ItemList<DataRow2>();
				ColumnInfo[] colMeta = rs.GetMetadata();
				while (rs.Next()) {
					DataRow2 vector = RecordFactory.CreateEmptyRecord();
					for (int i = 0; i < colMeta.Length; i++) {
						string colName = colMeta[i].GetColumnName();
						// A column that raises ColumnNotFoundException is skipped for that row
						// while the other columns are still read.
						try {
							// Every column is read as type code 16 and cast to string; a null
							// value is stored under the name "null:" plus the column name with an
							// empty value, rather than as an attribute.
							string stringValue = (string) rs.GetValue(i, 16);

							if (stringValue == null) {
								vector.SetValueWithPrefix("null:" + colName, "");
							} else {
								vector.SetAttributeValue(colName, stringValue);
							}
						} catch (ColumnNotFoundException) {
						}
					}
					vectorList.Add(vector);
				}
				return vectorList.ToArray();
			} finally {
				// The result set is closed even when building a record fails partway through.
				if (rs != null) {
					rs.Close();
				}
			}
		}

		public void InsertRow(string tableName, DataRow2 vector) {
			InsertRow(new SqlTable(tableName), vector);
		}

		/// <summary>
		/// The DataRow2 and script-item overloads differ only in how a value is looked up by column
		/// name; both funnel into InsertValues.
		/// </summary>
		public void InsertRow(SqlTable table, DataRow2 vector) {
			InsertValues(table, vector.GetValue);
		}

		/// <summary>
		/// 017's statements stage their rows as script items, whose values are read by attribute name.
		/// </summary>
		public void InsertRow(SqlTable table, MelmeTro.MIRORELItem item) {
			InsertValues(table, item.GetAttr);
		}

		private void InsertValues(SqlTable table, Func<string, string> valueOf) {
			connection.WriteLog("Insert data to BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);

			ColumnInfo[] columnMeta;
			try {
				columnMeta = info.DataAccess.GetColumns(info.Table.GetCatalog(), info.Table.GetSchema(), info.Table.GetName());
			} catch (Exception e) {
				// A failure while reading column metadata is rethrown as MirorelException carrying
				// the original message.
				throw new MirorelException("", MailException.GetMessage(e));
			}

			if (columnMeta != null && columnMeta.Length != 0) {
				TextBuilder columns = new TextBuilder();
				TextBuilder pars = new TextBuilder();
				QueryParameterCollection pcol = new QueryParameterCollection();

				for (int i = 0; i < columnMeta.Length; i++) {
					if (columns.Length > 0) {
						columns.Append(", ");
						pars.Append(", ");
					}

					string colName = columnMeta[i].GetColumnName();
					columns.Append("[").Append(colName).Append("]");

					// Parameter names are the collection size at the moment of adding, so they run
					// 0, 1, 2 in step with the columns.
					string parName = "" + pcol.Size();
					pars.Append("@" + parName);

					int colType = columnMeta[i].GetDataType();

					object parValue = this.ConvertValue(valueOf(colName), colType, 0);

					pcol.Add(new QueryParameter(parName, columnMeta[i].GetDataType(), parValue));
				}

				SqlParser parser = SqlParser.Parse("INSERT INTO " + GetQuotedName(info) + " (" + columns.ToString() + ") VALUES (" + pars.ToString() + ")");
				try {
					// Parameters are bound using the configured source datetime string format,
					// falling back to SqlValue.DEFAULTDATETIMEFORMAT.
					ProviderHelper.BindStatementParameters(parser, pcol, DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));

					info.DataAccess.ExecuteQuery(new SQLQuery(parser, 1), pcol, -100).Close();
				} catch (Exception e) {
					// Execution errors are logged and rethrown to the caller.
					connection.WriteLog(MailException.GetMessage(e), 3);
					throw e;
				}
			} else {
				// A null or empty column list means the table could not be described, so nothing
				// is inserted and an error is raised.
				throw ErrorFactory2.Create("", "Unable to retrieve columns for table [{0}].", info.Table.GetFullName());
			}
		}


		public void UpdateRow(string tableName, DataRow2 vector, string keyName, string keyValue) {
			this.UpdateRow(new SqlTable(tableName), vector, keyName, keyValue);
		}

		public void UpdateRow(SqlTable table, DataRow2 vector, string keyName, string keyValue) {
			connection.WriteLog("Update data to BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);

			ColumnInfo[] columnMeta;
			try {
				columnMeta = info.DataAccess.GetColumns(info.Table.GetCatalog(), info.Table.GetSchema(), info.Table.GetName());
			} catch (Exception e) {
				throw e;
			}

			if (columnMeta != null && columnMeta.Length != 0) {
				TextBuilder columns = new TextBuilder();
				QueryParameterCollection pcol = new QueryParameterCollection();

				for (int i = 0; i < columnMeta.Length; i++) {
					for (int j = 0; j < vector.GetNames().Length; j++) {
						string k = vector.GetNames()[j];
						if (StringUtil.EqualsIgnoreCase(columnMeta[i].GetColumnName(), k)) {
							if (columns.Length > 0) {
								columns.Append(", ");
							}

							columns.Append("[").Append(k).Append("]");

							string parName = "" + pcol.Size();
							columns.Append("= @" + parName);

							object parValue = this.ConvertValue(vector.GetValue(k), columnMeta[i].GetDataType(), 0);

							pcol.Add(new QueryParameter(parName, columnMeta[i].GetDataType(), parValue));
						}
					}
				}

				string keyParName = "" + pcol.Size();
				pcol.Add(new QueryParameter(keyParName, 16, keyValue));

				SqlParser parser = SqlParser.Parse("UPDATE " + GetQuotedName(info) + " SET " + columns.ToString() + " WHERE " + keyName + " = @" + keyParName);
				try {
					ProviderHelper.BindStatementParameters(parser, pcol, DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
					info.DataAccess.ExecuteQuery(new SQLQuery(parser, 1), pcol, 0).Close();
				} catch (Exception e) {
					connection.WriteLog(MailException.GetMessage(e), 3);
					throw e;
				}
			} else {
				throw ErrorFactory2.Create("BulkRows", "Unable to retrieve columns for table [{0}].", info.Table.GetFullName());
			}
		}


		public void ClearRows(string tableName) {
			ClearRows(new SqlTable(tableName));
		}

		/// <summary>
		/// Removes every row but keeps the table; a failing DELETE is only logged, so the caller is
		/// not told it failed.
		/// </summary>
		public void ClearRows(SqlTable table) {
			connection.WriteLog("Clear data from BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);

			string query = "DELETE FROM " + GetQuotedName(info);
			try {
				info.DataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(query), 1), null, 0).Close();
			} catch (Exception e) {
				connection.WriteLog(MailException.GetMessage(e), 3);
			}
		}

		public void CreateTable(string tableName, ColumnInfo[] columnDefs) {
			CreateTable(new SqlTable(tableName), columnDefs);
		}

		/// <summary>
		/// Does nothing when the table already exists; otherwise each ColumnInfo becomes a column
		/// definition whose SQL type comes from SqlUtilities.GetSqlType and whose size and scale
		/// are written as strings, and the generated CREATE TABLE is executed.
		/// </summary>
		public void CreateTable(SqlTable table, ColumnInfo[] columnDefs) {
			connection.WriteLog("Create BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);
			if (!TableHelper.TableExists(info.DataAccess, info.Table)) {
				SqlCreateTableStatement stmt = new SqlCreateTableStatement(null);
				stmt.SetTable(info.Table);
				SqlCollection<SqlColumnDefinition> columnMeta = new SqlCollection<SqlColumnDefinition>();
				foreach (ColumnInfo col in columnDefs) {
					SqlColumnDefinition newCol = new SqlColumnDefinition();
					newCol.ColumnName = col.GetColumnName();
					newCol.DataType = SqlUtilities.GetSqlType(col.GetDataType());
					newCol.ColumnSize = "" + col.GetColumnSize();
					newCol.Scale = "" + col.GetScale();

					columnMeta.Add(newCol);
				}

				stmt.SetColumnDefinition(columnMeta);

				string createTableSql = SqlBuilder.CreateBuilder().Build(stmt);
				SqlParser parser = SqlParser.Parse(createTableSql);
				try {
					info.DataAccess.ExecuteQuery(new SQLQuery(parser, 1), null, 0).Close();
				} catch (Exception e) {
					connection.WriteLog(MailException.GetMessage(e), 3);
					throw e;
				}
			}
		}

		/*
		 * Create the default Results table
		 */
		public void CreateResultsTable() {
			connection.WriteLog("Create BulkRows Results table.", 3);
			CreateResultsTableWith(new ColumnInfo[0]);
		}

		/// <summary>
		/// Returns the four status columns first with ordinals 0 to 3: Success with type code 3 and
		/// size 1, then ErrorStatusCode, ErrorMessage and ErrorDescription with type code 16 and
		/// sizes 10, 2000 and 2000. Extra columns follow in the order given and keep their own
		/// ordinals; a null array adds none.
		/// </summary>
		public ColumnInfo[] BuildResultInfoColumns(ColumnInfo[] addColumn) {
			ItemList<ColumnInfo> cols = new ItemList<ColumnInfo>();
			cols.Add(new ColumnInfo(0, null, null, ResultInfoTableName, SuccessColumn, 3, 1, 1, 0, false, false, false, true, false, false, false, null, null, null));
			cols.Add(new ColumnInfo(1, null, null, ResultInfoTableName, ErrorStatusColumn, 16, 10, 10, 0, false, false, false, true, false, false, false, null, null, null));
			cols.Add(new ColumnInfo(2, null, null, ResultInfoTableName, ErrorMessageColumn, 16, 2000, 2000, 0, false, false, false, true, false, false, false, null, null, null));
			cols.Add(new ColumnInfo(3, null, null, ResultInfoTableName, ErrorDescriptionColumn, 16, 2000, 2000, 0, false, false, false, true, false, false, false, null, null, null));

			if (addColumn != null) {
				foreach (ColumnInfo col in addColumn) {
					cols.Add(col);
				}
			}
			return cols.ToArray(typeof(ColumnInfo));
		}

		public void CreateResultsTableWith(ColumnInfo[] addColumn) {
			CreateTable(ResultInfoTableName, BuildResultInfoColumns(addColumn));
		}

		public bool TableExists(string tableName) {
			return TableExists(new SqlTable(tableName));
		}

		/// <summary>
		/// Treats the table as present only when the data access reports at least one column for
		/// it; any exception while asking counts as absent.
		/// </summary>
		public bool TableExists(SqlTable table) {
			BulkRowsTable.TableContext info = ResolveTable(table);
			try {
				ColumnInfo[] colMeta = info.DataAccess.GetColumns(info.Table.GetCatalog(), info.Table.GetSchema(), info.Table.GetName());
				if (colMeta != null && colMeta.Length != 0) {
					return true;
				}
			} catch (Exception) {
				return false;
			}
			return false;
		}

		public void DropTable(string tableName) {
			DropTable(new SqlTable(tableName));
		}

		/// <summary>
		/// Errors from the DROP are logged and rethrown.
		/// </summary>
		public void DropTable(SqlTable table) {
			connection.WriteLog("Drop BulkRows table:" + table.GetFullName(), 3);
			BulkRowsTable.TableContext info = ResolveTable(table);

			string query = "DROP TABLE " + GetQuotedName(info);
			IResultSet rs = null;
			try {
				rs = info.DataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(query), 1), null, 0);
				rs.Close();
			} catch (Exception e) {
				connection.WriteLog(MailException.GetMessage(e), 3);
				throw e;
			} finally {
				if (rs != null) {
					rs.Close();
				}
			}
		}

		/// <summary>
		/// The name still goes through ResolveTable, so a "#" suffix is stripped before the lookup.
		/// </summary>
		public ColumnInfo[] GetColumns(string catalog, string schema, string table) {
			BulkRowsTable.TableContext info = ResolveTable(new SqlTable(catalog, schema, table));
			return info.DataAccess.GetColumns(info.Table.GetCatalog(), info.Table.GetSchema(), info.Table.GetName());
		}

		/// <summary>
		/// Holds nothing of its own to release; the connection passed to the constructor is not
		/// closed here.
		/// </summary>
		public void Close() {
		}

		// 017's metadata context disposes of the manager it asks for (using).
		public void Dispose() {
			Close();
		}


		private static string QuoteIdentifier(BulkRowsTable.TableContext info, string identifier) {
			return SqlBuilder.CreateBuilder().GetBuildOptions().QuoteIdentifier(identifier);
		}

		/// <summary>
		/// Full table name with each part wrapped in square brackets, as used in every generated
		/// statement.
		/// </summary>
		private static string GetQuotedName(BulkRowsTable.TableContext info) {
			return info.Table.GetFullName('[', ']');
		}

		/// <summary>
		/// Everything from the last "#" in the name onward is dropped, so "Orders#2" and "Orders"
		/// resolve to the same table; catalog and schema are kept, and the stripped name is passed
		/// to SqlTable in both name positions.
		/// </summary>
		private BulkRowsTable.TableContext ResolveTable(SqlTable table) {
			string tableName = table.GetName();

			int idx = tableName.LastIndexOf("#");
			IDataAccess ida = null;
			if (idx > -1) {
				tableName = tableName.Substring(0, idx);
			}

			if (ida == null) {
				ida = connection.GetPropertySynchronizer().GetDataAccess();
			}

			SqlTable newTable = new SqlTable(table.GetCatalog(), table.GetSchema(), tableName, tableName);
			string fullName = newTable.GetFullName();
			return new BulkRowsTable.TableContext(ida, newTable, fullName);
		}

		/// <summary>
		/// For type code 3 the text becomes a bool: "1", or "y", "yes", "true" or "T" in any letter
		/// case, gives true, and anything else, such as "0" or "no", gives false. Other types pass
		/// the string through unchanged; scale is not used.
		/// </summary>
		private object ConvertValue(string value, int type, int scale) {
			if (type == 3) {
				if (value.Equals("1") || StringHelper.EqualsIgnoreCase(value, "y") ||
					StringHelper.EqualsIgnoreCase(value, "yes") || StringHelper.EqualsIgnoreCase(value, "true") ||
					StringHelper.EqualsIgnoreCase(value, "T")) {
					return true;
				} else {
					return false;
				}
			} else {
				return value;
			}
		}

		/// <summary>
		/// Immutable result of ResolveTable that keeps the data access, the resolved table and its
		/// full name together.
		/// </summary>
		private sealed class TableContext {
			public readonly IDataAccess DataAccess;
			public readonly SqlTable Table;
			public readonly string FullName;
			public TableContext(IDataAccess dataAccess, SqlTable table, string fullName) {
				this.DataAccess = dataAccess;
				this.Table = table;
				this.FullName = fullName;
			}
		}
	}
}
