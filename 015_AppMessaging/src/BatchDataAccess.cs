/*
 * Serves SQL against an in-memory set of tables instead of a database. ExecuteQuery dispatches
 * SELECT, INSERT, CREATE TABLE and DROP to helpers that read or change ResultTable2 objects held
 * in a TableCache, and every other statement reports zero affected rows. Transaction, catalog,
 * schema, index and procedure calls go to nextAccess when one is set and otherwise return defaults
 * or empty arrays. Table lookups go through GetOrCreateTable, which matches by catalog, schema and
 * name first and then by name alone. The static syncRoot is the lock taken around the cache by
 * insert, select, create and drop.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal partial class BatchDataAccess : IDataAccess
	{
		/// <summary>
		/// Same text that BatchOperationManager.ExecuteGroup looks up as the table of per-item
		/// batch results; the next four constants are the same texts it reads as that table's
		/// column names.
		/// </summary>
		public const string LastResultInfo = "LastResultInfo";

		public const string Success = "Success";

		public const string ErrorStatusCode = "ErrorStatusCode";

		public const string ErrorMessage = "ErrorMessage";

		public const string ErrorDescription = "ErrorDescription";

		/// <summary>
		/// Operation tags that BatchOperationManager.AddBatch puts into staging table names and
		/// that StripOperationSuffix removes from the end of a name.
		/// </summary>
		public const string InsertTag = "@INSERT";

		public const string UpdateTag = "@UPDATE";

		public const string DeleteTag = "@DELETE";

		public const string UpsertTag = "@UPSERT";

		public const int DefaultStatusCode = -100;

		private ConnectionBase connection;

		private IDataAccess nextAccess;

		private BatchDataAccess.TableCache tableCache;

		/// <summary>
		/// Removes at most one trailing tag, checked in INSERT, UPDATE, DELETE, UPSERT order:
		/// "Orders@UPDATE" gives "Orders", "A@INSERT@UPDATE" gives "A@INSERT", and a name with no
		/// tag comes back unchanged. A null name throws on EndsWith.
		/// </summary>
		public static string StripOperationSuffix(string name)
		{
			if (name.EndsWith("@INSERT"))
			{
				return StringHelper.Substring(name, 0, name.Length - "@INSERT".Length);
			}
			if (name.EndsWith("@UPDATE"))
			{
				return StringHelper.Substring(name, 0, name.Length - "@UPDATE".Length);
			}
			if (name.EndsWith("@DELETE"))
			{
				return StringHelper.Substring(name, 0, name.Length - "@DELETE".Length);
			}
			if (name.EndsWith("@UPSERT"))
			{
				return StringHelper.Substring(name, 0, name.Length - "@UPSERT".Length);
			}
			return name;
		}

		/// <summary>
		/// A non-null connection must be a ConnectionBase or the cast throws InvalidCastException;
		/// nextAccess may be null, which turns the forwarding methods into fixed defaults.
		/// </summary>
		public BatchDataAccess(IDataConnection connection, IDataAccess nextAccess)
		{
			this.connection = (ConnectionBase)connection;
			this.nextAccess = nextAccess;
			this.tableCache = new BatchDataAccess.TableCache();
		}

		public DbOption GetDbOption()
		{
			return this.connection.CreateDbOption();
		}

		public void SetConnection(IDataConnection connection)
		{
			this.connection = (ConnectionBase)connection;
		}

		/// <summary>
		/// With no next layer auto-commit is reported as on, and SetAutoCommit below is then
		/// ignored.
		/// </summary>
		public bool GetAutoCommit()
		{
			return this.nextAccess == null || this.nextAccess.GetAutoCommit();
		}

		public void SetAutoCommit(bool autoCommit)
		{
			if (this.nextAccess != null)
			{
				this.nextAccess.SetAutoCommit(autoCommit);
			}
		}

		public void BeginTransaction()
		{
			if (this.nextAccess != null)
			{
				this.nextAccess.BeginTransaction();
			}
		}

		public void CommitTransaction()
		{
			if (this.nextAccess != null)
			{
				this.nextAccess.CommitTransaction();
			}
		}

		public void RollbackTransaction()
		{
			if (this.nextAccess != null)
			{
				this.nextAccess.RollbackTransaction();
			}
		}

		/// <summary>
		/// Zero when there is no next layer.
		/// </summary>
		public int GetIsolationLevel()
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetIsolationLevel();
			}
			return 0;
		}

		public void SetIsolationLevel(int level)
		{
			if (this.nextAccess != null)
			{
				this.nextAccess.SetIsolationLevel(level);
			}
		}

		/// <summary>
		/// The cached tables are not touched here; they survive until ClearTableCache or a DROP.
		/// </summary>
		public void Reset()
		{
		}

		public string[] GetCatalogs()
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetCatalogs();
			}
			return new string[0];
		}

		public SchemaInfo[] GetSchemas(string catalogName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetSchemas(catalogName);
			}
			return new SchemaInfo[0];
		}

		public TableInfo[] GetTables(string catalogName, string schemaName, string tableName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetTables(catalogName, schemaName, tableName);
			}
			return new TableInfo[0];
		}

		public TableInfo[] GetViews(string catalogName, string schemaName, string tableName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetViews(catalogName, schemaName, tableName);
			}
			return new TableInfo[0];
		}

		/// <summary>
		/// Answers from the cache rather than nextAccess, so only tables created or inserted into
		/// here have columns; an unknown table gives an empty array.
		/// </summary>
		public ColumnInfo[] GetColumns(string catalogName, string schemaName, string tableName)
		{
			ResultTable2 resultTable = this.GetOrCreateTable(new SqlTable(catalogName, schemaName, tableName), false);
			if (resultTable == null)
			{
				return new ColumnInfo[0];
			}
			return resultTable.GetColumns();
		}

		public IndexInfo[] GetIndexes(string catalogName, string schemaName, string tableName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetIndexes(catalogName, schemaName, tableName);
			}
			return new IndexInfo[0];
		}

		public SpInfo[] GetProcedures(string catalogName, string schemaName, string procedureName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetProcedures(catalogName, schemaName, procedureName);
			}
			return new SpInfo[0];
		}

		public SpParameterInfo[] GetProcedureParameters(string catalogName, string schemaName, string procedureName)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.GetProcedureParameters(catalogName, schemaName, procedureName);
			}
			return new SpParameterInfo[0];
		}

		public IResultSet PrepareQuery(SQLQuery q)
		{
			if (this.nextAccess != null)
			{
				return this.nextAccess.PrepareQuery(q);
			}
			return null;
		}

		/// <summary>
		/// SELECT returns rows, INSERT returns an affected count of 1, and CREATE TABLE, DROP and
		/// any other statement, UPDATE and DELETE included, return an affected count of 0.
		/// </summary>
		public IResultSet ExecuteQuery(SQLQuery q, QueryParameterCollection ps, int nRows)
		{
			SqlParser query = q.GetQuery();
			int nAffected = 0;
			if (query.GetSelect() != null)
			{
				return this.ExecuteSelect(query);
			}
			if (query.GetInsert() != null)
			{
				nAffected = this.ExecuteInsert(query.GetInsert());
			}
			else if (query.GetCreateTable() != null)
			{
				this.ExecuteCreateTable(query.GetCreateTable());
			}
			else if (query.GetDrop() != null)
			{
				this.ExecuteDrop(query.GetDrop());
			}
			return this.CreateAffectedResult(nAffected);
		}

		public void TestConnection()
		{
		}

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		public IDataAccess GetNext()
		{
			return this.nextAccess;
		}

		/// <summary>
		/// Removes every cached table, so later selects on them find no rows and no columns.
		/// </summary>
		public void ClearTableCache()
		{
			this.tableCache.Clear();
		}

		/// <summary>
		/// Returns the cached rows as an array, or an empty array for a table never created or
		/// inserted into; it does not create the table.
		/// </summary>
		public DataRow2[] GetRowsForTable(SqlTable table)
		{
			ResultTable2 resultTable = this.GetOrCreateTable(table, false);
			if (resultTable != null)
			{
				return resultTable.GetRows().ToArray();
			}
			return new DataRow2[0];
		}

		private static string NormalizeTableName(string t)
		{
			if (!StringUtil.IsNullOrEmpty(t))
			{
				t = SqlMetadataHelper.StripTableSuffix(t);
			}
			return t;
		}

		/// <summary>
		/// The cache list does no duplicate check of its own.
		/// </summary>
		private void AddTable(ResultTable2 resultTable)
		{
			object obj = BatchDataAccess.syncRoot;
			lock (obj)
			{
				this.tableCache.AddTable(resultTable);
			}
		}

		/// <summary>
		/// Throws when a matching table is already cached and the statement lacks IF NOT EXISTS.
		/// Columns get ordinals 0, 1, 2 in definition order, and the new table starts with no rows.
		/// </summary>
		private void ExecuteCreateTable(SqlCreateTableStatement statement)
		{
			SqlTable table = statement.GetTable();
			if (this.tableCache.ContainsTable(table) && !statement.GetCreateIfNotExists())
			{
				throw ErrorFactory2.Create("ExecuteException", "The table [{0}] already exists.", new object[] { table.GetName() });
			}
			ItemList<ColumnInfo> columns = new ItemList<ColumnInfo>();
			int ordinal = 0;
			foreach (SqlColumnDefinition sqlColumnDefinition in statement.GetColumnDefinitions())
			{
				columns.Add(CreateColumnInfo(table, sqlColumnDefinition, ordinal++));
			}
			ResultTable2 resultTable = new ResultTable2(table, columns, new ItemList<DataRow2>());
			this.AddTable(resultTable);
		}

		/// <summary>
		/// A created table's column as its definition gives it.
		/// </summary>
		internal static ColumnInfo CreateColumnInfo(SqlTable table, SqlColumnDefinition sqlColumnDefinition, int ordinal)
		{
			// Catalog and schema are passed as null, nullability as the string "true" or "false",
			// and the data type code goes through MapCodeToTypeName.
			return SqlMetadataHelper.CreateColumnInfoFull(null, null, table.GetName(), sqlColumnDefinition.ColumnName, sqlColumnDefinition.ColumnSize, ordinal, SqlMetadataHelper.MapCodeToTypeName(sqlColumnDefinition.GetDataTypeAsMIRORELType()), sqlColumnDefinition.IsKey, false, sqlColumnDefinition.IsNullable ? "true" : "false", "", "", sqlColumnDefinition.Scale, false, "false", false);
		}

		/// <summary>
		/// Dropping a table that is not cached does nothing, so DROP does not fail for an unknown
		/// table.
		/// </summary>
		private void ExecuteDrop(SqlDropStatement statement)
		{
			SqlTable table = statement.GetTable();
			object obj = BatchDataAccess.syncRoot;
			lock (obj)
			{
				if (this.tableCache.ContainsTable(table))
				{
					this.tableCache.RemoveTable(table);
				}
			}
		}

		/// <summary>
		/// Takes the table's rows and columns under the lock, filters the rows with Matches, then
		/// resolves the query against a one-table column map: formulas are built, wildcards
		/// expanded and metadata attached before the rows are wrapped in a PagedResultSet. An
		/// unknown table yields no rows and an empty column array rather than an error.
		/// </summary>
		private IResultSet ExecuteSelect(SqlParser parser)
		{
			SqlQueryStatement select = parser.GetSelect();
			string tableName = select.GetTableName();
			ItemList<DataRow2> rows = new ItemList<DataRow2>();
			ColumnInfo[] columns = null;
			object obj = BatchDataAccess.syncRoot;
			lock (obj)
			{
				ResultTable2 resultTable = this.GetOrCreateTable(select.GetTable(), false);
				if (resultTable != null)
				{
					rows = resultTable.GetRows();
					columns = resultTable.GetColumns();
				}
			}
			if (columns == null)
			{
				columns = new ColumnInfo[0];
			}
			ItemList<DataRow2> filteredRows = this.FilterRows(rows, select.GetCriteria());
			KeyValueMap<string, ColumnInfoCollection> tables = new KeyValueMap<string, ColumnInfoCollection>();
			tables.Put(tableName.ToLower(), new ColumnInfoCollection(columns));
			FormulaFactory formulaFactory = new FormulaFactory(this.connection);
			formulaFactory.Build(parser, tables);
			SqlParser resolvedParser = SqlWildcardResolver.ResolveParser(parser, tables, null);
			SqlMetadataVisitor visitor = new SqlMetadataVisitor(this.connection, formulaFactory, null, null, select.GetTableName(), tables);
			resolvedParser.GetSelect().Accept(visitor);
			return new PagedResultSet(filteredRows, resolvedParser.GetSelect(), this.connection, null);
		}

		/// <summary>
		/// Builds one row from the statement's evaluated values, adds its column names to the table
		/// and appends the row, creating the table on first insert; it always reports one affected
		/// row.
		/// </summary>
		private int ExecuteInsert(SqlInsertStatement statement)
		{
			// With UseVectorItemsInBatch the row holds a lowercased name-to-position map and a
			// parallel value list, with SQL NULL stored as null; otherwise each value becomes an
			// attribute under the normalized column name.
			bool configAsBoolean = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.UseVectorItemsInBatch, false);
			DataRow2 row = RecordFactory.CreateEmptyRecord();
			ItemList<string> columnNames = new ItemList<string>();
			if (configAsBoolean)
			{
				row.SetItemCaseSensitive(true);
				PropertyMap indexes = new PropertyMap();
				ObjectList3 values = new ObjectList3();
				int index = 0;
				foreach (SqlColumn sqlColumn in statement.GetColumns())
				{
					SqlValue sqlValue = sqlColumn.EvaluateValue();
					string text = sqlColumn.GetColumnName().ToLower();
					columnNames.Add(text);
					indexes.Set(text, index++);
					if (SqlValueType.NULL == sqlValue.GetValueType())
					{
						values.Add(null);
					}
					else
					{
						string value = sqlValue.GetValueAsString(null);
						values.Add(value);
					}
				}
				row.SetHashtable(indexes);
				row.SetArrayList(values);
			}
			else
			{
				foreach (SqlColumn sqlColumn in statement.GetColumns())
				{
					SqlValue sqlValue = sqlColumn.EvaluateValue();
					string columnName = StringUtil.NormalizeColumnName(sqlColumn.GetColumnName(), true);
					if (SqlValueType.NULL == sqlValue.GetValueType())
					{
						// A NULL is not stored as a value; the row instead gets a marker
						// attribute, so for a normalized name Price it sets "null:Price" to
						// "true".
						row.SetAttributeValue("null:" + columnName, "true");
						columnNames.Add(columnName);
					}
					else
					{
						string valueAsString = sqlValue.GetValueAsString(null);
						row.SetAttributeValue(columnName, valueAsString);
						columnNames.Add(columnName);
					}
				}
			}
			// Lookup, creation and appending share one lock, so two concurrent inserts into a new
			// table cannot both create it.
			object obj = BatchDataAccess.syncRoot;
			lock (obj)
			{
				ResultTable2 resultTable = this.GetOrCreateTable(statement.GetTable(), true);
				resultTable.AddColumns(columnNames);
				resultTable.AddRow(row);
			}
			return 1;
		}

		/// <summary>
		/// Does not lock; ExecuteSelect and ExecuteInsert call it inside syncRoot. A table created
		/// here has null columns until AddColumns fills them, and with create false an unknown
		/// table gives null.
		/// </summary>
		private ResultTable2 GetOrCreateTable(SqlTable table, bool create)
		{
			ResultTable2 resultTable;
			if (this.tableCache.ContainsTable(table))
			{
				resultTable = this.tableCache.FindTable(table);
			}
			else
			{
				if (!create)
				{
					return null;
				}
				resultTable = new ResultTable2(table, null, new ItemList<DataRow2>());
				this.tableCache.AddTable(resultTable);
			}
			return resultTable;
		}

		private ResultSetBase CreateAffectedResult(int affectedRows)
		{
			return new AffectedRowsResultSet(affectedRows);
		}

		/// <summary>
		/// Keeps rows in stored order; a null criteria makes Matches accept every row, so a SELECT
		/// with no WHERE returns the whole table.
		/// </summary>
		private ItemList<DataRow2> FilterRows(ItemList<DataRow2> rs, SqlConditionNode criteria)
		{
			ItemList<DataRow2> result = new ItemList<DataRow2>();
			using (ItemEnumerator2<DataRow2> iterator = rs.GetIterator())
			{
				while (iterator.MoveNext())
				{
					DataRow2 row = iterator.CurrentItem;
					if (this.Matches(row, criteria))
					{
						result.Add(row);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// And and Or recurse into both sides with short-circuit evaluation; a condition with
		/// another logical operator, and any expression that is neither a condition nor a
		/// criterion, match every row.
		/// </summary>
		private bool Matches(DataRow2 row, SqlExpression expression)
		{
			if (expression is SqlCondition)
			{
				if (((SqlCondition)expression).GetLogicOp() == SqlLogicalOperator.And)
				{
					return this.Matches(row, ((SqlCondition)expression).GetLeft()) && this.Matches(row, ((SqlCondition)expression).GetRight());
				}
				if (((SqlCondition)expression).GetLogicOp() == SqlLogicalOperator.Or)
				{
					return this.Matches(row, ((SqlCondition)expression).GetLeft()) || this.Matches(row, ((SqlCondition)expression).GetRight());
				}
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)expression;
				if (sqlCriteria.GetLeft() is SqlFormulaColumn || sqlCriteria.GetRight() is SqlFormulaColumn)
				{
					throw ErrorFactory2.Create("", "This query expression is not supported.", new object[0]);
				}
				// A right side that is absent or fails to evaluate becomes null, and then only
				// rows where the column is also missing or null match.
				string expected;
				try
				{
					expected = ((sqlCriteria.GetRight() == null) ? null : sqlCriteria.GetRight().Evaluate().GetValueAsString(null));
				}
				catch (Exception)
				{
					expected = null;
				}
				string columnName = StringUtil.NormalizeColumnName(sqlCriteria.GetResolvedLeftName(), true);
				// A lookup that throws MirorelException is swallowed, leaving the value null.
				string actual = null;
				try
				{
					actual = row.GetValue(columnName);
				}
				catch (MirorelException)
				{
				}
				if (expected == null)
				{
					return actual == null;
				}
				// Each criterion is tested as case-insensitive equality of string forms, so Name =
				// 'bob' matches a stored "Bob".
				return StringHelper.EqualsIgnoreCase(expected, actual);
			}
			return true;
		}

		/// <summary>
		/// Static, so every BatchDataAccess instance serializes on the same lock even though each
		/// owns its own cache.
		/// </summary>
		private static object syncRoot = new object();

		internal sealed partial class TableCache
		{
			private ItemList<ResultTable2> tables;

			/// <summary>
			/// Two passes, both case-insensitive: first an exact catalog, schema and name match,
			/// then a name-only match, so a lookup for sales.dbo.Orders finds a cached Orders under
			/// any catalog or schema. A null table is never contained.
			/// </summary>
			public bool ContainsTable(SqlTable table)
			{
				if (table == null)
				{
					return false;
				}
				using (ItemEnumerator2<ResultTable2> iterator = this.tables.GetIterator())
				{
					while (iterator.MoveNext())
					{
						if (this.IsSameTable(iterator.CurrentItem.GetTable(), table))
						{
							return true;
						}
					}
				}
				using (ItemEnumerator2<ResultTable2> iterator = this.tables.GetIterator())
				{
					while (iterator.MoveNext())
					{
						if (StringUtil.EqualsIgnoreCase(iterator.CurrentItem.GetTable().GetName(), table.GetName()))
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Same two-pass order as ContainsTable, so an exact match wins over a name-only match,
			/// and among equal matches the first added is returned.
			/// </summary>
			public ResultTable2 FindTable(SqlTable table)
			{
				if (table == null)
				{
					return null;
				}
				using (ItemEnumerator2<ResultTable2> iterator = this.tables.GetIterator())
				{
					while (iterator.MoveNext())
					{
						ResultTable2 resultTable = iterator.CurrentItem;
						if (this.IsSameTable(resultTable.GetTable(), table))
						{
							return resultTable;
						}
					}
				}
				using (ItemEnumerator2<ResultTable2> iterator = this.tables.GetIterator())
				{
					while (iterator.MoveNext())
					{
						ResultTable2 resultTable = iterator.CurrentItem;
						if (StringUtil.EqualsIgnoreCase(resultTable.GetTable().GetName(), table.GetName()))
						{
							return resultTable;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// No duplicate check; ContainsTable and FindTable see the earliest entry first.
			/// </summary>
			public void AddTable(ResultTable2 resultTable)
			{
				this.tables.Add(resultTable);
			}

			/// <summary>
			/// Removes only the first match, an exact match preferred; other tables with the same
			/// name stay cached.
			/// </summary>
			public void RemoveTable(SqlTable table)
			{
				if (table == null)
				{
					return;
				}
				int index = -1;
				for (int i = 0; i < this.tables.GetCount(); i++)
				{
					if (this.IsSameTable(this.tables.GetAt(i).GetTable(), table))
					{
						index = i;
						break;
					}
				}
				if (index == -1)
				{
					for (int j = 0; j < this.tables.GetCount(); j++)
					{
						if (StringUtil.EqualsIgnoreCase(this.tables.GetAt(j).GetTable().GetName(), table.GetName()))
						{
							index = j;
							break;
						}
					}
				}
				if (index == -1)
				{
					return;
				}
				this.tables.RemoveAt(index);
			}

			public void Clear()
			{
				this.tables.Clear();
			}

			private bool IsSameTable(SqlTable first, SqlTable second)
			{
				return StringUtil.EqualsIgnoreCase(first.GetCatalog(), second.GetCatalog()) && StringUtil.EqualsIgnoreCase(first.GetSchema(), second.GetSchema()) && StringUtil.EqualsIgnoreCase(first.GetName(), second.GetName());
			}

			public TableCache()
			{
				this.tables = new ItemList<ResultTable2>();
			}
		}
	}
}
