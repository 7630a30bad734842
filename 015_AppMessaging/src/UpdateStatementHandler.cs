/*
 * Prepares and runs UPDATE, DELETE and UPSERT statements, fetching the affected keys first when
 * the WHERE clause cannot be passed on as written. ApplyDefaults fills ColumnInfoMap, resolves the
 * target table and checks the SET columns for read-only ones. EvaluatePreConditions may then store
 * a key SELECT in keySelectParser. ExecuteCore uses the base path when none is stored. Otherwise
 * it runs the key SELECT and either stages the keys with the new values in a bulk table for one
 * UPDATE, or issues one parameterized UPDATE per key row. The stored key SELECT is cleared after
 * one run, so ApplyDefaults must precede each ExecuteCore that needs it.
 */
using System;

namespace App.Messaging {
	/// <summary>
	/// Executes an update, delete or upsert operation.
	/// </summary>
	internal class UpdateStatementHandler : BatchExecutor
	{internal UpdateStatementHandler(){}

		/// <summary>
		/// Get the parser.
		/// </summary>
		/// <returns> The parser. </returns>
		public EvdeFen.Sql.SqlParser GetLabel()
		{
			// Null until EvaluatePreConditions builds a key select, and null again once
			// ExecuteWithKeys has run.
			return keySelectParser;
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			if (keySelectParser != null)
				return ExecuteWithKeys();
			else
				return base.ExecuteCore();
		}

		protected internal override void ApplyDefaults()
		{
			// With the transport flag set, no key select is built here and none of the checks
			// below run.
			if (Connection.GetTransportFlag())
				return;

			// Prepare
			base.ApplyDateFormat();

			// Get the target table
			if (this.RewriteQuery())
				Table = GetResolvedTable();

			// Verify the metadata
			CheckReadOnlyColumns(Connection, Query.GetUpdate(), ColumnInfoMap);

			// Evaluate the preconditions
			this.EvaluatePreConditions();
		}

		public override bool RewriteQuery()
		{
			// ColumnInfoMap is filled only once; the read-only check, the WHERE filter and
			// BuildKeyParser all read it afterwards.
			if (ColumnInfoMap == null)
				ColumnInfoMap = Connection.ResolveStatementColumns(Query.GetStatement());

			return base.RewriteQuery();
		}

		protected internal override bool HasBatchOperations()
		{
			// True only for an UPDATE whose new values come from a SELECT; such statements skip
			// the key lookup in EvaluatePreConditions.
			return Query != null && Query.GetUpdate() != null && Query.GetUpdate().GetSelect() != null;
		}

		/// <summary>
		/// Example: if BuildColumns gives [Name] and the key is Id, the result is UPDATE T ([Name],
		/// [Id]) (SELECT [Name], [Id] FROM &lt;temp table&gt;), with both table names produced by
		/// the builder.
		/// </summary>
		protected internal virtual string BuildTempUpdate(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.ColumnInfo[] keyColumns) {
			// Create a builder
			EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();

			// Create the select columns part
			string columnList = builder.BuildColumns(columns);

			// Create the column list
			TextBuilder text = new TextBuilder(columnList);

			foreach (EvdeFen.Sql.ColumnInfo keyColumn in keyColumns)
				text.Append(", [").Append(keyColumn.GetColumnName()).Append("]");

			// Build the columns part
			columnList = text.ToString();
			text.SetLength(0);

			// Build the table part
			string tableName = builder.BuildTable(Table);

			// Construct the query
			text.Append("UPDATE ").Append(tableName).Append(" (").Append(columnList).Append(") (SELECT ").Append(columnList).Append(" FROM ").Append(builder.BuildTable(EvdeFen.Sql.SqlUtilities.BuildTempTable(Table))).Append(")");

			// Return the built query
			return text.ToString();
		}

		protected internal virtual string BuildUpdateSql(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns) {
			// Get the update statement
			EvdeFen.Sql.SqlUpdateStatement update = GetQuery().GetUpdate();

			// Build the query
			EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
			builder.SetUpdateStatement(update);
			builder.SetUpdateColumns(columns);
			// Criteria are dropped so ExecuteRowByRow can append its own WHERE on each row's key
			// values.
			builder.SetCriteria(null);

			// Return the built query
			return builder.Build();
		}

		/// <summary>
		/// Returns null when the original WHERE tests only keys and WHERE-valid columns by equality
		/// and names every key, so the statement can run as written. Otherwise it selects the key
		/// columns under the original criteria, or from the whole table when there are none.
		/// BuildKeyParser returns early on zero keys, so the throw is not reached from there.
		/// </summary>
		protected internal virtual string BuildKeySelect(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> keyColumns, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> whereColumns) {
			// Check whether a key to be added
			if (keyColumns.Size() == 0)
				throw new System.Exception("This update, delete or upsert operation requires a primary key.");

			// Get the criteria
			EvdeFen.Sql.SqlConditionNode criteria = GetQuery().GetStatement().GetCriteria();

			// Return null if we're gonna use the where clause
			if (criteria != null)
				if (IsCoveredByCriteria(criteria, keyColumns, whereColumns))
					return null;

			// Create a select statement
			EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
			select.SetColumns(keyColumns);
			select.SetTable(Table);

			if (criteria != null)
				select.SetCriteria(criteria);

			// Build the query
			EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
			builder.SetStatement(select);

			return builder.Build();
		}

		protected internal void EvaluatePreConditions()
		{
			// When non-key columns are not allowed in the WHERE (the property defaults to true),
			// the WHERE is filtered and no key select is built.
			if (!Connection.GetBoolProperty("AllowNonKeyColumnInWhereClause", true)) {
					var filter = new WhereClauseColumnFilter(ColumnInfoMap, GetResolvedTable(), true);
					if (filter.Modify(Query))
						ReplaceQuery(Query);

					return;
			}

			// Check whether the operation doesn't support a record selector
			if (!HasBatchOperations() && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.AllowUpdatesWithoutKey, false))
			{
				// Reached only when the statement has no SELECT source and configuration does not
				// allow updates without a key; a key select is then built only if every value
				// expression can be evaluated.
				if (this.HasEvaluatableValues(Query))
				{
					keySelectParser = BuildKeyParser();
					// No key select means the WHERE is used as written, so it is filtered and must
					// then name every key column.
					if (keySelectParser == null)
					{
						var filter = new WhereClauseColumnFilter(ColumnInfoMap, GetResolvedTable(), true);
						if (filter.Modify(Query))
							ReplaceQuery(Query);

						ValidateKeyCriteria(Query.GetUpdate(), ColumnInfoMap);
					}
				}
			}
		}

		private bool HasEvaluatableValues(EvdeFen.Sql.SqlParser parser)
		{
			if (parser == null || parser.GetStatement() == null || parser.GetStatement().GetColumns() == null)
				return false;

			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = parser.GetStatement().GetColumns();

			foreach (EvdeFen.Sql.SqlColumn column in columns)
			{
				EvdeFen.Sql.SqlExpression expression = column.GetValueExpr();
				if (expression == null || !expression.IsEvaluatable())
					return false;
			}

			return true;
		}

		private EvdeFen.Sql.SqlParser BuildKeyParser()
		{
			string tableName = Table.GetName();
			if (StringUtil.IsNullOrEmpty(tableName))
				return null;

			ColumnInfoCollection tableColumns = ColumnInfoMap.Get(tableName.ToLower());

			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> keyColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> whereColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

			for (int index = 0; index < tableColumns.GetCount(); index++) {
				EvdeFen.Sql.ColumnInfo column = tableColumns.ColumnAt(index);
				string columnName = tableColumns.ColumnNameAt(index);

				// A non-key column counts for the WHERE only when its IsValidInWhere extra info
				// converts to true; a key column goes only into keyColumns.
				bool validInWhere = StringUtil.ToBoolean(column.GetExtraInfo(IsValidInWhere), false);
				if (column.GetIsKey())
					keyColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(columnName, columnName));
				else if (validInWhere == true)
					whereColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(columnName, columnName));
			}

			if (keyColumns.Size() == 0)
				return null;

			string sql = BuildKeySelect(keyColumns, whereColumns);
			if (sql != null)
				return EvdeFen.Sql.SqlParser.Parse(sql);

			return null;
		}

		/// <summary>
		/// The statement is turned back into text with the default builder and parsed again, then
		/// run on the connection's data access with this executor's command type and behavior.
		/// </summary>
		private EvdeFen.Sql.IResultSet ExecuteParsed(EvdeFen.Sql.SqlParser parser, EvdeFen.Sql.QueryParameterCollection parameters)
		{
			// Get the select statement to execute
			EvdeFen.Sql.SqlStatement statement = parser.GetStatement();

			// Recreate the parser
			parser = EvdeFen.Sql.SqlParser.Parse(EvdeFen.Sql.SqlBuilder.CreateBuilder().Build(statement));

			// Execute the query
			EvdeFen.Sql.IDataAccess dataAccess = Connection.GetDataAccess();
			EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(parser, GetCommandType(), null, null);
			return dataAccess.ExecuteQuery(query, parameters, GetBehavior());
		}

		private static void ValidateKeyCriteria(EvdeFen.Sql.SqlStatement statement, KeyValueMap<string, ColumnInfoCollection> columnMap)
		{
			if (statement == null || columnMap == null)
				return;

			// Support the operation if it's a "Modify Select" statement
			bool isUpdateSelect = statement is EvdeFen.Sql.SqlUpdateStatement && ((EvdeFen.Sql.SqlUpdateStatement)statement).GetSelect() != null;
			bool isDeleteSelect = statement is EvdeFen.Sql.SqlDeleteStatement && ((EvdeFen.Sql.SqlDeleteStatement)statement).GetSelect() != null;
			if (isUpdateSelect || isDeleteSelect)
				return;

			if (statement is EvdeFen.Sql.SqlUpdateStatement || statement is EvdeFen.Sql.SqlDeleteStatement)
			{
				ColumnInfoCollection tableColumns = columnMap.Get(statement.GetTableName().ToLower());
				if (statement.GetCriteria() != null)
				{
					int keyCount = 0;
					bool allKeysFound = true;
					// Example: keys Id and Region with WHERE Id = 1 collect only Id, so Region is
					// missing and the error below is thrown. A table without keys also throws
					// because keyCount stays 0, and so does a missing WHERE.
					ItemList<EvdeFen.Sql.SqlColumn> criteriaColumns = ColumnCollector.CollectColumns(statement.GetCriteria());

					for (int index = 0; index < tableColumns.GetCount(); index++)
					{
						if (tableColumns.IsKeyAt(index))
						{
							keyCount++;
							string columnName = tableColumns.ColumnNameAt(index);
							if (!criteriaColumns.Exists(column => StringHelper.EqualsIgnoreCase(column.GetColumnName(), columnName)))
							{
								allKeysFound = false;
								break;
							}
						}
					}

					if (keyCount > 0 && allKeysFound)
						return;
				}
				throw ErrorMessages3.CreateException(405);
			}
		}

		private static void CheckReadOnlyColumns(ConnectionBase connection, EvdeFen.Sql.SqlUpdateStatement update, KeyValueMap<string, ColumnInfoCollection> columnMap)
		{
			// Nothing is checked for a SELECT-fed update or when the table has no entry in the
			// map.
			if (update == null || columnMap == null || update.GetSelect() != null)
				return;

			ColumnInfoCollection tableColumns = columnMap.Get(update.GetTableName().ToLower());
			if (tableColumns != null)
			{
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = update.GetColumns();

				foreach (EvdeFen.Sql.SqlColumn column in columns)
					StatementBase.CheckReadOnlyColumn(connection, column, tableColumns);
			}
		}

		private bool IsCoveredByCriteria(EvdeFen.Sql.SqlConditionNode criteria, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> keyColumns, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> whereColumns)
		{
			// A WHERE with no columns or with any non-equality comparison is not covered.
			ItemList<EvdeFen.Sql.SqlColumn> criteriaColumns = ColumnCollector.CollectColumns(criteria);
			if (criteriaColumns == null || criteriaColumns.GetCount() == 0 || !IsEqualityOnly(criteria))
				return false;

			// Names are lowercased into a map, so a column repeated in the WHERE counts once.
			KeyValueMap<string, EvdeFen.Sql.SqlColumn> columnsByName = new KeyValueMap<string, EvdeFen.Sql.SqlColumn>();
			using (ItemEnumerator2<EvdeFen.Sql.SqlColumn> enumerator = criteriaColumns.Iterate())
			{
				while (enumerator.MoveNext())
				{
					EvdeFen.Sql.SqlColumn column = enumerator.Current;
					string columnName = column.GetColumnName();
					columnsByName.Put(columnName.ToLower(), column);
				}
			}

			foreach (EvdeFen.Sql.SqlColumn keyColumn in keyColumns)
				if (!columnsByName.ContainsKey(keyColumn.GetColumnName().ToLower()))
					return false;

			int matched = 0;
			foreach (EvdeFen.Sql.SqlColumn whereColumn in whereColumns)
				if (columnsByName.ContainsKey(whereColumn.GetColumnName().ToLower()))
					matched++;

			// Covered only when the distinct WHERE columns are exactly the keys plus the matched
			// WHERE-valid columns. Example: keys {Id}, WHERE-valid {Status}: WHERE Id = 1 AND
			// Status = 'A' gives 1 + 1 = 2, covered; WHERE Id = 1 AND Name = 'x' gives 1 + 0
			// against 2, not covered.
			return keyColumns.Size() + matched == columnsByName.GetCount();
		}

		// The shop takes the WHERE clause of an update or delete only as "column = value"; any other
		// comparison (IN, <, LIKE ...) needs the keys fetched first.
		private static bool IsEqualityOnly(EvdeFen.Sql.SqlExpression criteria)
		{
			if (criteria is EvdeFen.Sql.SqlCondition)
				return IsEqualityOnly(((EvdeFen.Sql.SqlCondition)criteria).GetLeft()) && IsEqualityOnly(((EvdeFen.Sql.SqlCondition)criteria).GetRight());

			return criteria is EvdeFen.Sql.SqlCriteria && ((EvdeFen.Sql.SqlCriteria)criteria).GetOperator() == EvdeFen.Sql.ComparisonType.EQUAL;
		}

		/// <summary>
		/// Keeps every key column plus each table column named among the update columns
		/// (case-insensitive), in the table's own order; the result defines the staging table's
		/// columns.
		/// </summary>
		private EvdeFen.Sql.ColumnInfo[] SelectTargetColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> updateColumns, EvdeFen.Sql.ColumnInfo[] tableColumns)
		{
			ItemList<EvdeFen.Sql.ColumnInfo> selected = new ItemList<EvdeFen.Sql.ColumnInfo>();
			foreach (EvdeFen.Sql.ColumnInfo column in tableColumns)
			{
				if (column.GetIsKey())
				{
					selected.Add(column);
					continue;
				}
				
				if (updateColumns != null)
					foreach (EvdeFen.Sql.SqlColumn updateColumn in updateColumns) {
						if (StringHelper.EqualsIgnoreCase(updateColumn.GetColumnName(), column.GetColumnName())) {
							selected.Add(column);
							break;
						}
					}
			}

			return selected.ToTypedArray(typeof(EvdeFen.Sql.ColumnInfo));
		}

		/// <summary>
		/// Update columns get positions first, keyed by lowercased name, and their formatted values
		/// go into the template (the text NULL when evaluation gives null). Key result columns
		/// follow under their names as given, and ExecuteBulk appends their values per row.
		/// Example: SET Name, Qty with key Id gives name→0, qty→1, Id→2.
		/// </summary>
		private void BuildRowTemplate(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> updateColumns, EvdeFen.Sql.ColumnInfo[] resultColumns, PropertyMap indexes, ObjectList3 values)
		{
			int index = 0;

			if (updateColumns != null)
			{
				ValueConverter formatter = Connection.GetQueryFormatter();

				foreach (EvdeFen.Sql.SqlColumn column in updateColumns)
				{
					EvdeFen.Sql.SqlValue value = column.EvaluateValue();
					string text = value == null ? "NULL" : formatter.FormatValue(value.GetOriginalValue());
					indexes.Set(column.GetColumnName().ToLower(), index++);
					values.Add(text);
				}
			}

			if (resultColumns != null)
			{
				foreach (EvdeFen.Sql.ColumnInfo column in resultColumns)
					indexes.Set(column.GetColumnName(), index++);
			}
		}

		/// <summary>
		/// Drops columns that also come back from the key select, so keys are not written by the
		/// UPDATE; returns null when nothing is left or the input is null.
		/// </summary>
		private EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> ExcludeResultColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.ColumnInfo[] resultColumns)
		{
			if (columns == null)
				return null;

			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> remaining = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

			foreach (EvdeFen.Sql.SqlColumn column in columns)
			{
				string columnName = column.GetColumnName();
				bool found = false;

				foreach (EvdeFen.Sql.ColumnInfo resultColumn in resultColumns)
				{
					found = StringHelper.EqualsIgnoreCase(columnName, resultColumn.GetColumnName());
					if (found)
						break;
				}

				if (!found)
					remaining.Add(column);
			}

			return (remaining.Size() != 0) ? remaining : null;
		}

		private EvdeFen.Sql.IResultSet ExecuteWithKeys()
		{
			EvdeFen.Sql.IResultSet keys = null;
			try
			{
				// The key select runs with the statement's own parameters because it keeps the
				// original WHERE.
				keys = ExecuteParsed(keySelectParser, Parameters);

				// The configuration flag chooses between staging all keys for one bulk update and
				// one UPDATE per key row.
				var bulkMode = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.IsBulkModeSupport);
				return bulkMode ? this.ExecuteBulk(keys) : ExecuteRowByRow(keys, null);
			}
			finally
			{
				// The key cursor is closed and keySelectParser cleared even on failure, so a later
				// execute without fresh preparation takes the base path.
				if (keys != null)
					keys.Close();

				keySelectParser = null;
			}
		}

		private EvdeFen.Sql.IResultSet ExecuteBulk(EvdeFen.Sql.IResultSet keys)
		{
			BulkRowsTable rowsTable = Connection.GetBulkRowsTable();

			try
			{
				EvdeFen.Sql.ColumnInfo[] resultColumns = keys.GetMetadata();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> updateColumns = this.ExcludeResultColumns(GetQuery().GetStatement().GetColumns(), resultColumns);
				EvdeFen.Sql.ColumnInfo[] tableColumns = this.SelectTargetColumns(updateColumns, Connection.GetColumns(Table.GetCatalog(), Table.GetSchema(), Table.GetName()));
				EvdeFen.Sql.SqlBuilder.CreateBuilder();
				rowsTable.CreateTable(Table, tableColumns);
				ValueConverter formatter = Connection.GetQueryFormatter();
				PropertyMap indexes = new PropertyMap();
				ObjectList3 template = new ObjectList3();
				this.BuildRowTemplate(updateColumns, resultColumns, indexes, template);
				ItemList<object> lastValues = new ItemList<object>();
				int rowCount = 0;

				while (keys.Next()) {
					lastValues.Clear();
					DataRow2 row = RecordFactory.CreateEmptyRecord();
					row.SetItemCaseSensitive(true);
					// Each row starts from a copy of the template, so the update values sit at the
					// first positions and the key values appended here follow them, matching the
					// indexes map.
					ObjectList3 values = (ObjectList3)template.Clone();
					for (int index = 0; index < keys.GetColumnCount(); index++) {
						object value = keys.GetValue(index);
						lastValues.Add(value);
						string text = formatter.FormatValue(value);
						values.Add(text);
					}

					row.SetHashtable(indexes);
					row.SetArrayList(values);
					rowsTable.InsertRow(Table, row);
					rowCount++;
				}

				// Zero key rows means nothing is updated; a single row goes through the row-by-row
				// path instead of the temp-table update.
				if (rowCount == 0) {
					return new AffectedRowsResultSet(0);
				} else if (rowCount == 1) {
					rowsTable.DropTable(Table);
					// The cursor is already exhausted, so the saved values of that single row are
					// passed in as the first row.
					return ExecuteRowByRow(keys, lastValues);
				}

				string sql = BuildTempUpdate(updateColumns, resultColumns);
				return ExecuteParsed(EvdeFen.Sql.SqlParser.Parse(sql), null);
			}
			finally
			{
				rowsTable.Close();
			}
		}

		private EvdeFen.Sql.IResultSet ExecuteRowByRow(EvdeFen.Sql.IResultSet keys, ItemList<object> firstValues)
		{
			EvdeFen.Sql.ColumnInfo[] resultColumns = keys.GetMetadata();
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> updateColumns = this.ExcludeResultColumns(GetQuery().GetStatement().GetColumns(), resultColumns);

			string updateSql = BuildUpdateSql(updateColumns);
			int affected = 0;
			EvdeFen.Sql.QueryParameterCollection parameters = Parameters;

			ItemList<object[]> rows = new ItemList<object[]>();
			// Values carried over from ExecuteBulk come first, then any rows still left on the key
			// cursor.
			if (firstValues != null && firstValues.GetCount() > 0)
				rows.Add(firstValues.ToArray());

			while (keys.Next())
			{
				object[] values = new object[resultColumns.Length];

				for (int index = 0; index < resultColumns.Length; index++)
					values[index] = keys.GetValue(index);

				rows.Add(values);
			}

			for (int rowIndex = 0; rowIndex < rows.GetCount(); rowIndex++)
			{
				TextBuilder sql = new TextBuilder(updateSql).Append(" WHERE ");
				EvdeFen.Sql.QueryParameterCollection rowParameters = new EvdeFen.Sql.QueryParameterCollection();

				// Key parameters are numbered after the statement's own parameters, which are
				// copied into each row's collection. Example: with 2 statement parameters and keys
				// Id=7, Region=null the WHERE becomes [Id]=@3 AND [Region] IS NULL.
				int parameterIndex = parameters.Size() + 1;

				foreach (EvdeFen.Sql.QueryParameter parameter in parameters)
					rowParameters.Add(parameter);

				object[] rowValues = rows.GetAt(rowIndex);
				for (int column = 0; column < keys.GetColumnCount(); column++)
				{
					object value = rowValues[column];
					if (column > 0)
						sql.Append(" AND ");

					sql.Append("[").Append(resultColumns[column].GetColumnName()).Append("]");
					// A null key is matched with IS NULL and uses up no parameter number.
					if (value == null)
						sql.Append(" IS NULL");
					else
					{
						int number = parameterIndex++;
						string parameterName = number.ToString();
						EvdeFen.Sql.QueryParameter keyParameter = new EvdeFen.Sql.QueryParameter(parameterName, resultColumns[column].GetDataType(), value);
						rowParameters.Add(keyParameter);
						sql.Append("=").Append("@" + parameterName);
					}
				}

				string rowSql = sql.ToString();
				EvdeFen.Sql.IResultSet result = ExecuteParsed(EvdeFen.Sql.SqlParser.Parse(rowSql), rowParameters);
				affected += result.GetRowsAffected();
			}

			return new AffectedRowsResultSet(affected);
		}
		#region fields
		public static string IsValidInWhere = "IsValidInWhere";

		/// <summary>
		/// Set by EvaluatePreConditions, read by ExecuteCore and cleared by ExecuteWithKeys.
		/// </summary>
		private EvdeFen.Sql.SqlParser keySelectParser;
		#endregion
	}
}
