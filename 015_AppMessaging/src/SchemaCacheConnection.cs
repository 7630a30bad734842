/*
 * Serves database metadata and query execution from .rsd and .mirorel script files, placed in
 * front of an optional NextDataAccess. GetScriptFiles gathers script names from a name mapper, a
 * schema directory and embedded schemas. .rsd scripts become tables, views and columns, and
 * .mirorel scripts become procedures and their parameters; each listing is repeated per schema
 * from GetSchemaInfos before the next layer's results are appended. ExecuteQuery and CanExecute
 * both go through GetScriptInfo, which caches a per-query record in the query settings, so the
 * second call reuses the first lookup. Connection and transaction calls are forwarded when a next
 * layer exists; without one most do nothing or return defaults, while GetCatalogs and GetSchemas
 * throw.
 */
using System;
using System.IO;
using EvdeFen.Sql;

namespace App.Messaging {
	/// <summary>
	/// Metadata comes from .rsd (table/view) and .mirorel (procedure) script files; transaction,
	/// connection and index calls go to NextDataAccess, and each listing is merged with its results
	/// when it is set.
	/// </summary>
	internal class SchemaCacheConnection : DataAccessBase {
		/// <summary>
		/// Settings key under which GetScriptInfo stores the script record on a query. ExecuteQuery
		/// and CanExecute find it there, so the script name is resolved, and an .rsd script
		/// compiled, once per query.
		/// </summary>
		public const String ScriptInfoKey = "@scriptinfo";
		private const String ScriptNameKey = "info:scriptname";
		private const String ScriptTypeKey = "info:scripttype";
		/// <summary>
		/// Holds the info keys that AddColumns maps onto ColumnInfo fields itself. It stays null
		/// until InitBuiltInInfoKeys runs, and IsBuiltInInfoKey reads it without a null check, so
		/// that call must come first.
		/// </summary>
		private static String[] builtInInfoKeys;
	
		/// <summary>
		/// Create a new Connection object.
		/// </summary>
		public SchemaCacheConnection(IDataConnection connection, IDataAccess dataAccess) : base(connection, dataAccess) {
		}

		/// <summary>
		/// Returns true if AutoCommit is active.
		/// </summary>
		public override bool GetAutoCommit() {
			// With no next layer there are no transactions to control, so auto-commit is reported
			// as on.
			if (NextDataAccess == null) {
				return true;
			}
			return NextDataAccess.GetAutoCommit();
		}

		/// <summary>
		/// Sets whether transactions should automatically commit.
		/// </summary>
		/// <param name="autoCommit">
		/// If true, transactions automatically commit.
		/// </param>
		public override void SetAutoCommit(bool autoCommit) {
			if (NextDataAccess != null) {
				NextDataAccess.SetAutoCommit(autoCommit);
			}
		}

		/// <summary>
		/// Marks the beginning of a transaction.
		/// </summary>
		public override void BeginTransaction() {
			if (NextDataAccess != null) {
				NextDataAccess.BeginTransaction();
			}
		}

		/// <summary>
		/// Commits pending changes to the rows.
		/// </summary>
		public override void CommitTransaction() {
			if (NextDataAccess != null) {
				NextDataAccess.CommitTransaction();
			}
		}

		/// <summary>
		/// Rolls back pending changes to the rows.
		/// </summary>
		public override void RollbackTransaction() {
			if (NextDataAccess != null) {
				NextDataAccess.RollbackTransaction();
			}
		}

		/// <summary>
		/// Returns the transaction isolation level.
		/// </summary>
		public override int GetIsolationLevel() {
			if (NextDataAccess != null) {
				return NextDataAccess.GetIsolationLevel();
			}
			// -1 is returned when there is no next layer to ask.
			return -1;
		}

		/// <summary>
		/// Sets the transaction isolation level.
		/// </summary>
		/// <param name="level">
		/// The new transaction isolation level.
		/// </param>
		public override void SetIsolationLevel(int level) {
			if (NextDataAccess != null) {
				NextDataAccess.SetIsolationLevel(level);
			}
		}

		/// <summary>
		/// Unlike the transaction and connection members, this call is not forwarded to
		/// NextDataAccess.
		/// </summary>
		public override void Reset() {
		}

		/// <summary>
		/// Returns list of databases visible for this connection.
		/// </summary>
		public override String[] GetCatalogs() {
			if (NextDataAccess != null) {
				return NextDataAccess.GetCatalogs();
			}
			// Catalogs are not read from script files, so without a next layer an error is raised
			// rather than an empty list returned.
			throw ErrorFactory2.Create("ConnectionException", "Invalid object name '{0}'.", new object[]{"Catalog"});
		}

		/// <summary>
		/// Returns a list of [catalog, schema] pairs supported by the database.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// </para>
		/// </summary>
		public override SchemaInfo[] GetSchemas(String catalog) {
			if (NextDataAccess != null) {
				return NextDataAccess.GetSchemas(catalog);
			}
			// As with GetCatalogs, schemas come only from the next layer.
			throw ErrorFactory2.Create("ConnectionException", "Invalid object name '{0}'.", new object[]{"Schema"});
		}

		/// <summary>
		/// Returns a list of tables visible for this connection.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// The <code>table</code> parameter can also be used to filter the returned tables by table name.
		/// </para>
		/// </summary>
		public override TableInfo[] GetTables(String catalog, String schema, String table) {
			// Tables are the .rsd scripts that GetTableKind classes as SortOrder2.Descending;
			// GetTableInfos compares this kind with each script's kind.
			return GetTableInfos(catalog, schema, table, SortOrder2.Descending);
		}

		/// <summary>
		/// Returns a list of views visible for this connection.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// The <code>table</code> parameter can also be used to filter the returned tables by table name.
		/// </para>
		/// </summary>
		public override TableInfo[] GetViews(String catalog, String schema, String table) {
			// Views are the .rsd scripts that GetTableKind classes as SortOrder2.Unsorted, which
			// includes scripts with no methods or with GET alone.
			return GetTableInfos(catalog, schema, table, SortOrder2.Unsorted);
		}

		/// <summary>
		/// Returns a list of columns in a specified (or all) tables/views.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// The <code>table</code> parameter can also be used to filter the returned tables by table name.
		/// </para>
		/// </summary>
		public override ColumnInfo[] GetColumns(String catalog, String schema, String table) {
			// An empty GenerateSchemaFiles property, or a set _ignore_generateschemafiles flag,
			// counts as "Never", so no read hold is taken.
			String generateSchemaFiles = ConnectionHandle.GetConnectionProperty("GenerateSchemaFiles");
			Boolean ignoreGenerate = ConnectionHandle.GetBoolProperty("_ignore_generateschemafiles", false);
			if (StringUtil.IsNullOrEmpty(generateSchemaFiles) || ignoreGenerate) {
				generateSchemaFiles = "Never";
			}
			Boolean generating = false;
			// Any other value, compared case-insensitively, takes a read hold on the shared
			// DataAccessBase.GenerateSchemaFilesOption for the whole script lookup below.
			if (!StringUtil.EqualsIgnoreCase("Never", generateSchemaFiles)) {
				generating = true;
				// AcquireRead() is paired with ReleaseRead() in the finally block, so it must stay inside the same
				// guard as generating.
				DataAccessBase.GenerateSchemaFilesOption.AcquireRead();
			}
			// Stays null unless the all-table column listing runs; later its contents decide
			// whether script columns are merged with the next layer's.
			ItemList<ColumnInfo> scriptColumns = null;
			ColumnInfo[] nextColumns;
			try {
				if (table == null) {
					// With no table named, script columns are gathered only when the
					// QueryFullMetadata option lists "Columns" (in any case); otherwise only the
					// next layer answers.
					string[] fullMetadata = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.QueryFullMetadata, null);
					if (StringUtil.IndexOfIgnoreCase(fullMetadata, "Columns") > -1) {
						scriptColumns = new ItemList<ColumnInfo>();
						ItemList<DataRow2> files = GetScriptFiles();
						RequestContext2 context = GetQueryExecutor();
						using (ItemEnumerator2<DataRow2> fileEnumerator = files.Iterate()) {
							while (fileEnumerator.MoveNext()) {
								// Only .rsd files describe columns, so .mirorel files are skipped
								// here.
								String fileName = fileEnumerator.s.GetValue("mirorel:filename");
								if (StringUtil.EndsWith(fileName, ".rsd", true)) {
									ResolvedObjectName objectName = context.ResolveObjectName(fileName);
									if (objectName != null) {
										ItemList<DataRow2> objectInfo = context.GetObjectInfo(objectName);
										if (objectInfo != null && objectInfo.Size() > 0) {
											// The table name comes from the first info row's
											// info:name, not from the file name.
											String tableName = objectInfo.Get(0).GetValue("info:name");
											AddColumns(tableName, objectInfo, scriptColumns);
										}
									}
								}
							}
						}
					}
				} else {
					// A named table maps to "<table>.rsd"; for example, "Orders" gives
					// "Orders.rsd".
					TextBuilder scriptName = new TextBuilder();
					scriptName.Append(table).Append(".").Append("rsd");
					RequestContext2 context = GetQueryExecutor();
					ResolvedObjectName objectName = context.ResolveObjectName(scriptName.ToString());
					if (objectName != null) {
						ItemList<DataRow2> objectInfo = context.GetObjectInfo(objectName);
						ItemList<ColumnInfo> columns = new ItemList<ColumnInfo>();
						AddColumns(table, objectInfo, columns);
						// A resolved script answers alone, even with no columns: the next layer is
						// not asked, and the finally block still releases the read hold on this
						// return.
						return columns.ToArray();
					}
				}
			} finally {
				// The hold is released only when it was taken above, which keeps AcquireRead and
				// ReleaseRead balanced even when a lookup throws.
				if (generating) {
					DataAccessBase.GenerateSchemaFilesOption.ReleaseRead();
				}
			}
			// Reached when a named table has no script, or when listing all tables; the next layer
			// is asked with the caller's original filters.
			nextColumns = null;
			if (NextDataAccess != null) {
				nextColumns = NextDataAccess.GetColumns(catalog, schema, table);
			}
			// Script columns come first and the next layer's are appended with no duplicate check;
			// for example, 5 script columns and 3 next columns return 8.
			if (scriptColumns != null && scriptColumns.Size() > 0) {
				if (nextColumns != null && nextColumns.Length > 0) {
					foreach (ColumnInfo column in nextColumns) {
						scriptColumns.Add(column);
					}
				}
				return scriptColumns.ToArray();
			}
			// With no script columns, the next layer's array is returned as is, or an empty array
			// when there is none.
			if (nextColumns != null) {
				return nextColumns;
			}
			return new ColumnInfo[0];
		}

		/// <summary>
		/// Returns a list of indexes in a table.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// The <code>table</code> parameter can also be used to filter the returned tables by table name.
		/// </para>
		/// </summary>
		public override IndexInfo[] GetIndexes(String catalog, String schema, String table) {
			if (NextDataAccess != null) {
				return NextDataAccess.GetIndexes(catalog, schema, table);
			}
			// Scripts describe no indexes, so without a next layer the list is empty.
			return new IndexInfo[0];
		}

		/// <summary>
		/// Returns a list of stored procedure available.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// </para>
		/// </summary>
		public override SpInfo[] GetProcedures(String catalog, String schema, String procedure) {
			ItemList<SpInfo> procedures;
			ProcedureInfoList procedureList = new ProcedureInfoList();
			// Each procedure is listed once per schema returned here, so when the catalog and
			// schema filters match none, no script procedures are listed at all.
			SchemaInfo[] schemas = GetSchemaInfos(catalog, schema);
			ItemList<DataRow2> files = GetScriptFiles();
			RequestContext2 context = GetQueryExecutor();
			using (ItemEnumerator2<DataRow2> fileEnumerator = files.Iterate()) {
				while (fileEnumerator.MoveNext()) {
					String fileName = fileEnumerator.s.GetValue("mirorel:filename");
					// Only .mirorel files describe procedures.
					if (StringUtil.EndsWith(fileName, ".mirorel", true)) {
						ResolvedObjectName objectName = context.ResolveObjectName(fileName);
						if (objectName != null) {
							OperationInfo operation = context.CreateDescriptor(objectName).rootElement.GetInfo();
							if (operation != null) {
								String procedureName;
								// Names found through schema lookup come from the script title
								// with spaces removed, so "Send Message" gives "SendMessage";
								// other names are the file name without its extension.
								if (objectName.Source == RequestContext2.SchemaLookup) {
									procedureName = operation.Title.Replace(" ", "");
								} else {
									procedureName = GetScriptName(fileName);
								}
								bool isHidden = false;
								bool include;
								String description;
								// Of the script's other values, only the IsHidden entry (in any
								// case) is used; it is parsed as a bool, with false when parsing
								// fails.
								if (operation.OtherValues != null && operation.OtherValues.Size() > 0) {
									IReadable keys = operation.OtherValues.GetKeys();
									while (keys.HasValue()) {
										String key = (String)keys.GetValueObject();
										String value = (String)operation.OtherValues.Get(key);
										if (StringUtil.EqualsIgnoreCase("IsHidden", key)) {
											isHidden = StringUtil.ParseBool(value, false);
										}
									}
								}
								DataAccessBase.UpsertPair(new ItemList<string>(), "Properties", operation.Properties);
								include = true;
								// A procedure filter is a case-insensitive whole-name match; a
								// null filter lists every procedure.
								if (procedure != null && !StringUtil.EqualsIgnoreCase(procedure, procedureName)) {
									include = false;
								}
								// An empty description becomes null.
								description = StringUtil.IsNullOrEmpty(operation.Description) ? null : operation.Description;
								foreach (SchemaInfo schemaInfo in schemas) {
									String catalogName = schemaInfo.GetCatalogName();
									String schemaName = schemaInfo.GetSchemaName();
									if (include) {
										procedureList.Add(new SpInfo(catalogName, schemaName, procedureName, "PROCEDURE", isHidden, description, null));
									}
								}
							}
						}
					}
				}
			}
			// Only script procedures are sorted. The next layer's procedures are appended
			// afterwards in their own order, and duplicates are not removed as they are for
			// tables.
			procedureList.Sort();
			procedures = procedureList.GetList();
			if (NextDataAccess != null) {
				SpInfo[] nextProcedures = NextDataAccess.GetProcedures(catalog, schema, procedure);
				if (nextProcedures != null) {
					foreach (SpInfo nextProcedure in nextProcedures) {
						procedures.Add(nextProcedure);
					}
				}
			}
			return procedures.ToArray(typeof(SpInfo));
		}

		/// <summary>
		/// Returns a list of stored procedure parameters available.
		/// <para>If the database supports multiple catalogs, then the <code>catalog</code> parameter is used to filter this list.
		/// Likewise, if multiple schemas are supported (such as with Oracle or MS SQL Server), then the <code>schema</code> parameter is also used to filter this list.
		/// </para>
		/// </summary>
		public override SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure) {
			ItemList<DataRow2> objectInfo = null;
			TextBuilder scriptName = new TextBuilder();
			ItemList<SpParameterInfo> parameters;
			// With no procedure name, nothing is looked up and the call falls through to the next
			// layer.
			if (procedure != null) {
				// A procedure maps to "<procedure>.mirorel".
				scriptName.Append(procedure).Append(".").Append("mirorel");
				RequestContext2 context = GetQueryExecutor();
				ResolvedObjectName objectName = context.ResolveObjectName(scriptName.ToString());
				if (objectName != null) {
					objectInfo = context.GetObjectInfo(objectName);
				}
			}
			parameters = new ItemList<SpParameterInfo>();
			if (objectInfo != null) {
				// Defaults to the requested name until a summary row supplies a title.
				String procedureName = procedure;
				int ordinal = 0;
				using (ItemEnumerator2<DataRow2> rowEnumerator = objectInfo.Iterate()) {
					while (rowEnumerator.MoveNext()) {
						DataRow2 row = rowEnumerator.s;
						String type = row.GetValue("info:type");
						// A summary row names the procedure for every parameter added after it,
						// and it is not itself a parameter.
						if (type != null && StringHelper.EqualsIgnoreCase(type, "summary")) {
							procedureName = row.GetValue("info:title");
						} else {
							String name = row.GetValue("info:name");
							String dataType = row.GetValue("info:datatype");
							String description = row.GetValue("info:description");
							bool required = StringUtil.ParseBool(row.GetValue("info:required"), false);
							// A "*" row is skipped and does not use an ordinal.
							if (!name.Equals("*")) {
								// A trailing "#" is dropped, so "Ids#" becomes "Ids".
								if (name.EndsWith("#")) {
									name = name.Substring(0, name.Length - 1);
								}
								String columnSize = row.GetValue("info:columnsize");
								// A missing or empty size defaults to "2000".
								if (columnSize == null || columnSize.Length <= 0) {
									columnSize = "2000";
								}
								String direction = type;
								if (direction != null) {
									direction = direction.ToUpper();
								}
								// Only type "input" (in any case) maps to IN; every other type,
								// including null, becomes OUT.
								if (StringHelper.EqualsIgnoreCase(direction, "input")) {
									direction = "IN";
								} else {
									direction = "OUT";
								}
								ItemList<string> extra = new ItemList<string>();
								// Each other: value is carried into the parameter's extra list
								// under its full name.
								String[] otherNames = row.GetNamesWithPrefix("other:*");
								for (int i = 0; i < otherNames.Length; i++) {
									DataAccessBase.UpsertPair(extra, otherNames[i], row.GetValue(otherNames[i]));
								}
								// An empty catalog, or any catalog on a connection without
								// multi-catalog support, is replaced by the connection's catalog;
								// the schema follows the same rule below.
								if (StringUtil.IsNullOrEmpty(catalog) || !DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false)) {
									catalog = ConnectionHandle.GetCatalogName();
								}
								if (StringUtil.IsNullOrEmpty(schema) || !DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false)) {
									schema = ConnectionHandle.GetSchemaName();
								}
								parameters.Add(SqlMetadataHelper.CreateSpParameterInfo(catalog, schema, procedureName, name, direction, required, dataType, columnSize, null, description, ordinal++, extra));
							}
						}
					}
				}
			}
			// When any script parameters were produced, they are returned without consulting the
			// next layer.
			if (parameters.Size() > 0) {
				return parameters.ToArray(typeof(SpParameterInfo));
			}
			if (NextDataAccess != null) {
				return NextDataAccess.GetProcedureParameters(catalog, schema, procedure);
			}
			return new SpParameterInfo[0];
		}

		/// <summary>
		/// Executes a query string and returns a result set.
		/// </summary>
		public override IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int flags) {
			DataRow2 scriptInfo;
			SqlParser parser = query.GetQuery();
			// Unless the flags ask for strict handling, parameters are first bound into the parsed
			// statement, using the configured source date-time format.
			if (!ResultFlags.IsStrict(flags)) {
				ProviderHelper.BindStatementParameters(parser, parameters, DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
			}
			// This may come from the settings cache that an earlier CanExecute filled on the same
			// query.
			scriptInfo = GetScriptInfo(query);
			if (scriptInfo != null) {
				// An insert, upsert, update or delete against a script whose methods are exactly
				// "get" raises an error before anything runs.
				CheckUpdatable(parser, scriptInfo);
				String scriptType = scriptInfo.GetValue("info:scripttype");
				bool runScript = true;
				// An .rsd script with no methods is not run. Its set: values are copied into the
				// query settings, and the query goes to the next layer instead.
				if (StringUtil.EqualsIgnoreCase("rsd", scriptType) && StringUtil.IsNullOrEmpty(scriptInfo.GetValue("mirorel:methods"))) {
					try {
						KeyValueMap<string, object> settings = query.GetSettings();
						String[] setNames = scriptInfo.GetNamesWithPrefix("set:*");
						foreach (String setName in setNames) {
							String key = setName;
							// The prefix up to the first colon is stripped, so "set:limit" is
							// stored as "limit".
							int separator = setName.IndexOf(":");
							if (separator >= 0) {
								key = setName.Substring(separator + 1);
							}
							object value;
							int count = scriptInfo.GetCount(setName);
							// A key with several values is stored as a string array; a key with
							// one value is stored as a plain string.
							if (count > 1) {
								String[] values = new String[count];
								for (int i = 0; i < count; i++) {
									values[i] = scriptInfo.GetValueAt(setName, i);
								}
								value = values;
							} else {
								value = scriptInfo.GetValue(setName);
							}
							settings.Put(key, value);
						}
					} catch (System.Exception) {
					}
					// Any exception while copying is discarded, and the script is skipped either
					// way.
					runScript = false;
				}
				if (runScript) {
					PropertyMap executionParameters;
					// A stored procedure call that is not a stored procedure query runs with an
					// empty parameter map; otherwise the map is built from the query and its
					// parameters.
					if (ProviderHelper.IsStoredProcedureCall(ConnectionHandle, query) && !ProviderHelper.IsStoredProcedureQuery(query, ConnectionHandle)) {
						executionParameters = new PropertyMap();
					} else {
						executionParameters = new QueryParameterBuilder(ConnectionHandle).Build(query, parameters);
					}
					// The script name recorded by GetScriptInfo, such as "Orders.rsd", selects the
					// script to run.
					return (IResultSet)ExecuteQueryCore(query, parameters, flags, scriptInfo.GetValue("info:scriptname"), executionParameters);
				}
			}
			// Queries with no matching script, and .rsd scripts without methods, reach the next
			// layer; with no next layer the result is null.
			if (NextDataAccess != null) {
				return NextDataAccess.ExecuteQuery(query, parameters, flags);
			}
			return null;
		}

		/// <summary>
		/// Tests the connection and throws an exception if there is an error.
		/// </summary>
		public override void TestConnection() {
			if (NextDataAccess != null) {
				NextDataAccess.TestConnection();
			}
		}

		/// <summary>
		/// Opens the Connection.
		/// </summary>
		public override void Connect() {
			if (NextDataAccess != null) {
				NextDataAccess.Connect();
			}
		}

		/// <summary>
		/// Closes the Connection.
		/// </summary>
		public override void Disconnect() {
			if (NextDataAccess != null) {
				NextDataAccess.Disconnect();
			}
		}

		/// <summary>
		/// Indicates whether queries can be executed on the connection.
		/// </summary>
		public override IQueryEvaluationResult CanExecute(SQLQuery query) {
			// Looking up the script here also caches it on the query for ExecuteQuery.
			DataRow2 scriptInfo = GetScriptInfo(query);
			if (scriptInfo != null) {
				String pseudoTable = scriptInfo.GetValue("other:ispseudotable");
				Boolean isPseudoTable = StringUtil.ParseBool(pseudoTable, false);
				// A script whose other:ispseudotable parses true gets a ResultInfo.None result
				// instead of the base evaluation.
				if (isPseudoTable) {
					return new QueryEvaluationResult(ResultInfo.None);
				}
			}
			return base.CanExecute(query);
		}

		/// <summary>
		/// Finds the script matching a query and caches its record in the query settings, creating
		/// the settings map if it is absent. An .rsd table script is compiled and summarized by
		/// BuildScriptInfo, while a .mirorel match gets an empty record carrying only its name and
		/// type. Nothing resolving returns null, which is not cached, so the lookup repeats on the
		/// next call.
		/// </summary>
		private DataRow2 GetScriptInfo(SQLQuery query) {
			DataRow2 scriptInfo = null;
			KeyValueMap<string, object> settings = query.GetSettings();
			// A cached record skips name resolution entirely.
			if (settings != null && settings.ContainsKey(SchemaCacheConnection.ScriptInfoKey)) {
				scriptInfo = (DataRow2)settings.Get(SchemaCacheConnection.ScriptInfoKey);
			} else {
				SqlParser parser = query.GetQuery();
				int commandType = query.GetCommandType();
				String tableName = DataAccessBase.GetTableNameFromQuery(parser, commandType);
				// Only command type 1 that is not a procedure call is treated as a table script
				// (.rsd); everything else looks up an .mirorel.
				bool isTableScript = (commandType == 1) && !parser.IsStoredProcedure();
				// A command type 1 query on Orders looks up "Orders.rsd"; a procedure call named
				// SendMessage looks up "SendMessage.mirorel".
				String scriptName = tableName + "." + (isTableScript ? "rsd" : "mirorel");
				RequestContext2 context = GetQueryExecutor();
				ResolvedObjectName objectName = context.ResolveObjectName(scriptName);
				if (objectName != null) {
					if (isTableScript) {
						ScriptCompiler compiler = context.CreateDescriptor(objectName);
						if (compiler != null) {
							scriptInfo = BuildScriptInfo(compiler);
						}
					} else {
						scriptInfo = RecordFactory.CreateEmptyRecord();
					}
				}
				if (scriptInfo != null) {
					// The name and type are recorded so ExecuteQuery can pick the script, and tell
					// .rsd from .mirorel, without resolving again.
					scriptInfo.SetAttributeValue("info:scriptname", scriptName);
					scriptInfo.SetAttributeValue("info:scripttype", isTableScript ? "rsd" : "mirorel");
					if (settings == null) {
						settings = new KeyValueMap<string, object>();
						query.SetSettings(settings);
					}
					settings.Put(SchemaCacheConnection.ScriptInfoKey, scriptInfo);
				}
			}
			return scriptInfo;
		}

		/// <summary>
		/// Writes are blocked only when the methods equal "get" alone; a list such as "GET,POST",
		/// or an empty value, lets them through.
		/// </summary>
		private void CheckUpdatable(SqlParser parser, DataRow2 scriptInfo) {
			if (scriptInfo != null && (parser.GetInsert() != null || parser.GetUpsert() != null || parser.GetUpdate() != null || parser.GetDelete() != null)) {
				String methods = scriptInfo.GetValue("mirorel:methods");
				if (StringUtil.EqualsIgnoreCase("get", methods)) {
					throw ErrorFactory2.Create("ExecutionException", "Views cannot be updated.");
				}
			}
		}

		/// <summary>
		/// Turns the info rows of one .rsd script into ColumnInfo entries appended to columns,
		/// numbered from 0 in row order. OUTPUT and DATA rows become ordinary columns and INPUT
		/// rows become pseudo columns. SUMMARY and other types are skipped, and ordinals advance
		/// only for added columns.
		/// </summary>
		private void AddColumns(String tableName, ItemList<DataRow2> rows, ItemList<ColumnInfo> columns) {
			int ordinal = 0;
			bool normalizeSchema = ConnectionHandle.GetBoolProperty("Normalizeschema", false);
			for (int i = 0; i < rows.Size(); i++) {
				String isList = "false";
				DataRow2 row = rows.Get(i);
				bool isPseudoColumn = false;
				// The type is compared in upper case, so "output" and "Output" match alike.
				String type = row.GetValue("info:type").ToUpper();
				if (!type.Equals("SUMMARY")) {
					if (!type.Equals("OUTPUT") && !type.Equals("DATA")) {
						if (!type.Equals("INPUT")) {
							continue;
						}
						isPseudoColumn = true;
					}
					String name = row.GetValue("info:name");
					// The row named by RowsNextToken (in any case) is not a column.
					if (!StringHelper.EqualsIgnoreCase(name, RowsNextToken)) {
						// A trailing "#" marks a list column: "Tags#" becomes "Tags", with islist
						// set to "true".
						if (name.EndsWith("#")) {
							name = name.Substring(0, name.Length - 1);
							isList = "true";
						}
						String dataType = row.GetValue("info:datatype");
						// A missing data type defaults to string before MapColumnType maps it.
						if (dataType == null || dataType.Equals("")) {
							dataType = "string";
						}
						dataType = MapColumnType(dataType);
						String references = row.GetValue("info:references");
						bool hasReferences = !StringUtil.IsNullOrEmpty(references);
						bool isKey = StringUtil.ParseBool(row.GetValue("info:iskey"), false);
						bool isReadOnly = StringUtil.ParseBool(row.GetValue("info:isreadonly"), false);
						// Nullability defaults to the opposite of the key flag, so a key column
						// with no nullability setting is not nullable.
						bool isNullable = StringUtil.ParseBool(row.GetValue("info:isnullable"), !isKey);
						String description = row.GetValue("info:description");
						// An empty description falls back to the column name.
						if (description == null || description.Length <= 0) {
							description = name;
						}
						int typeCode = SqlMetadataHelper.MapTypeNameToCode(dataType);
						// Sizes are derived from the type code, column size and scale, with the
						// key and references conditions passed as one combined flag; the result is
						// read as size, precision and scale.
						int[] sizes = SqlMetadataHelper.ComputeColumnSizes(ConnectionHandle, typeCode, row.GetValue("info:columnsize"), row.GetValue("info:scale"), isKey | hasReferences);
						int columnSize = sizes[0];
						int precision = sizes[1];
						int scale = sizes[2];
						// With Normalizeschema on, a row whose info:normalized is set and parses
						// false is dropped. The check happens after sizing, and a dropped row does
						// not use an ordinal.
						if (normalizeSchema) {
							String normalized = row.GetValue("info:normalized");
							if (!StringUtil.IsNullOrEmpty(normalized) && !StringUtil.ParseBool(normalized, true)) {
								continue;
							}
						}
						// Connections with upper-case identifiers get upper-cased column names;
						// the table name is left as given.
						if (ConnectionHandle.IsUpperCaseIdentifiers()) {
							name = name.ToUpper();
						}
						ItemList<string> extra = new ItemList<string>();
						DataAccessBase.UpsertPair(extra, "islist", isList);
						DataAccessBase.UpsertPair(extra, "info:type", type);
						if (isPseudoColumn) {
							DataAccessBase.UpsertPair(extra, "IsPseudoColumn", "true");
						}
						String other = row.GetValue("info:other");
						if (other != null) {
							DataAccessBase.UpsertPair(extra, "other", other);
						}
						String alias = row.GetValue("info:alias");
						if (alias != null) {
							DataAccessBase.UpsertPair(extra, "alias", alias);
						}
						String required = row.GetValue("info:required");
						if (required != null) {
							DataAccessBase.UpsertPair(extra, "required", required);
						}
						// This must run before IsBuiltInInfoKey, which reads the array it fills.
						InitBuiltInInfoKeys();
						// Info keys not in the built-in list travel in extra. Several values for
						// one key are joined with commas, so values a and b give "a,b".
						String[] infoNames = row.GetNamesWithPrefix("info:*");
						for (int j = 0; j < infoNames.Length; j++) {
							if (!IsBuiltInInfoKey(infoNames[j])) {
								int count = row.GetCount(infoNames[j]);
								String value;
								if (count > 1) {
									TextBuilder builder = new TextBuilder();
									for (int k = 0; k < count; k++) {
										if (builder.Length > 0) {
											builder.Append(",");
										}
										builder.Append(row.GetValueAt(infoNames[j], k));
									}
									value = builder.ToString();
								} else {
									value = row.GetValue(infoNames[j]);
								}
								DataAccessBase.UpsertPair(extra, infoNames[j], value);
							}
						}
						String[] otherNames = row.GetNamesWithPrefix("other:*");
						for (int m = 0; m < otherNames.Length; m++) {
							DataAccessBase.UpsertPair(extra, otherNames[m], row.GetValue(otherNames[m]));
						}
						// Records the type name of the mapped type code alongside the script's own
						// data type.
						DataAccessBase.UpsertPair(extra, "SystemDataType", SchemaSupport.GetTypeName(typeCode));
						String catalogName = ConnectionHandle.GetCatalogName();
						String schemaName = ConnectionHandle.GetSchemaName();
						int binaryTypeCode = SqlMetadataHelper.GetBinaryTypeCode(dataType);
						// True only for a column that is both a key and read-only.
						bool isReadOnlyKey = isKey && isReadOnly;
						columns.Add(new ColumnInfo((ordinal++), catalogName, schemaName, tableName, name, typeCode, binaryTypeCode, columnSize, precision, scale, false, isReadOnlyKey, false, isNullable, isReadOnly, isKey, false, description, references, extra));
					}
				}
			}
		}

		/// <summary>
		/// Collects .rsd and .mirorel names from three sources in turn: the auxiliary name mapper,
		/// the schema directory, and embedded schema files unless ExcludeEmbeddedSchemas is set.
		/// Entries are keyed by file name in a UniqueList. Only directory entries carry a full
		/// path; the others store null.
		/// </summary>
		private ItemList<DataRow2> GetScriptFiles() {
			UniqueList<DataRow2> files = new UniqueList<DataRow2>();
			INameMapper mapper = ConnectionHandle.GetAuxiliaryHandler();
			String directory;
			if (mapper != null) {
				using (ItemEnumerator2<String> nameEnumerator = mapper.ListSchemaNames().Iterate()) {
					while (nameEnumerator.MoveNext()) {
						String fileName = nameEnumerator.s;
						if (IsScriptFile(fileName)) {
							DataRow2 record = RecordFactory.CreateEmptyRecord();
							record.SetAttributeValue("mirorel:fullpath", null);
							record.SetAttributeValue("mirorel:filename", fileName);
							files.AddUnique(fileName, record);
						}
					}
				}
			}
			String location = ConnectionHandle.GetLocation();
			directory = "";
			// When a location is set, scripts are read from the effective schema path; otherwise
			// the default location is used. Environment variables are expanded in either case.
			if (!StringUtil.IsNullOrEmpty(location)) {
				directory = StringUtil.ExpandEnvironmentVariables(ConnectionHandle.GetEffectiveSchema());
			} else {
				directory = StringUtil.ExpandEnvironmentVariables(ConnectionHandle.GetDefaultLocation());
			}
			if (!StringUtil.IsNullOrEmpty(directory)) {
				// Only the top level of the directory is listed, and a missing directory adds
				// nothing.
				DirectoryInfo directoryInfo = new DirectoryInfo(directory);
				if (directoryInfo.Exists) {
					FileInfo[] directoryFiles = directoryInfo.GetFiles("*.*");
					foreach (FileInfo file in directoryFiles) {
						String fileName = file.Name;
						if (IsScriptFile(fileName)) {
							DataRow2 record = RecordFactory.CreateEmptyRecord();
							record.SetAttributeValue("mirorel:fullpath", file.FullName);
							record.SetAttributeValue("mirorel:filename", fileName);
							files.AddUnique(fileName, record);
						}
					}
				}
			}
			if (!ConnectionHandle.GetBoolProperty("ExcludeEmbeddedSchemas", false)) {
				foreach (String embeddedName in GetQueryExecutor().GetSchema().GetFileNames()) {
					if (IsScriptFile(embeddedName)) {
						DataRow2 record = RecordFactory.CreateEmptyRecord();
						record.SetAttributeValue("mirorel:fullpath", null);
						record.SetAttributeValue("mirorel:filename", embeddedName);
						files.AddUnique(embeddedName, record);
					}
				}
			}
			return files.GetItems();
		}

		/// <summary>
		/// For example, "Orders.rsd" gives "Orders".
		/// </summary>
		private String GetScriptName(String fileName) {
			return System.IO.Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>
		/// Builds the list for GetTables and GetViews: each .rsd script is classed by GetTableKind,
		/// kept when that matches kind and the table filter, and repeated once per schema. Every
		/// script entry, kept or not, goes into knownTables, so a next-layer entry with the same
		/// key is dropped. For example, Orders.rsd with methods "GET,POST" is a table, and a
		/// GetViews call then hides a next-layer view also named Orders in that schema.
		/// </summary>
		private TableInfo[] GetTableInfos(String catalog, String schema, String table, SortOrder2 kind) {
			SchemaInfo[] schemas = GetSchemaInfos(catalog, schema);
			ItemList<DataRow2> files = GetScriptFiles();
			KeyValueMap<String, TableInfo> knownTables = new KeyValueMap<String, TableInfo>();
			ItemList<TableInfo> tables;
			TableInfoList tableList = new TableInfoList();
			RequestContext2 context = GetQueryExecutor();
			using (ItemEnumerator2<DataRow2> fileEnumerator = files.Iterate()) {
				while (fileEnumerator.MoveNext()) {
					String fileName = fileEnumerator.s.GetValue("mirorel:filename");
					if (StringUtil.EndsWith(fileName, ".rsd", true)) {
						ResolvedObjectName objectName = context.ResolveObjectName(fileName);
						if (objectName != null) {
							OperationInfo operation = context.CreateDescriptor(objectName).rootElement.GetInfo();
							if (operation != null) {
								String tableName;
								if (objectName.Source == RequestContext2.SchemaLookup) {
									// Names found through schema lookup come from the title with
									// spaces removed; other names come from the file name without
									// its extension.
									tableName = operation.Title.Replace(" ", "");
								} else {
									tableName = GetScriptName(fileName);
								}
								bool isHidden = false;
								ItemList<string> extra = new ItemList<string>();
								if (operation.OtherValues != null && operation.OtherValues.Size() > 0) {
									IReadable keys = operation.OtherValues.GetKeys();
									while (keys.HasValue()) {
										String key = (String)keys.GetValueObject();
										String value = (String)operation.OtherValues.Get(key);
										if (StringUtil.EqualsIgnoreCase("IsHidden", key)) {
											isHidden = StringUtil.ParseBool(value, false);
										}
										// Each other value is also carried in extra under an
										// "other:" prefix.
										DataAccessBase.UpsertPair(extra, "other:" + key, value);
									}
								}
								// This can throw for a methods value that GetTableKind rejects,
								// which ends the whole listing.
								SortOrder2 tableKind = GetTableKind(operation.Methods);
								bool include = tableKind == kind;
								if (table != null && !StringUtil.EqualsIgnoreCase(table, tableName)) {
									include = false;
								}
								String properties = StringUtil.IsNullOrEmpty(operation.Properties) ? null : operation.Properties;
								// Unlike for procedures, an empty description becomes "" here,
								// while empty properties become null.
								String description = StringUtil.IsNullOrEmpty(operation.Description) ? "" : operation.Description;
								SchemaInfo[] tableSchemas = schemas;
								foreach (SchemaInfo schemaInfo in tableSchemas) {
									String catalogName = schemaInfo.GetCatalogName();
									String schemaName = schemaInfo.GetSchemaName();
									String tableType = tableKind == SortOrder2.Descending ? "TABLE" : "VIEW";
									TableInfo tableInfo = new TableInfo(catalogName, schemaName, tableName, tableType, properties, description, isHidden, extra);
									knownTables.Put(GetTableKey(tableInfo), tableInfo);
									if (include) {
										tableList.Add(tableInfo);
									}
								}
							}
						}
					}
				}
			}
			// Only script entries are sorted; next-layer entries are appended after them.
			tableList.Sort();
			tables = tableList.GetList();
			if (NextDataAccess != null) {
				TableInfo[] nextTables;
				// Unsorted asks the next layer for views; any other kind asks it for tables.
				if (kind == SortOrder2.Unsorted) {
					nextTables = NextDataAccess.GetViews(catalog, schema, table);
				} else {
					nextTables = NextDataAccess.GetTables(catalog, schema, table);
				}
				if (nextTables != null) {
					foreach (TableInfo nextTable in nextTables) {
						if (!knownTables.ContainsKey(GetTableKey(nextTable))) {
							tables.Add(nextTable);
							knownTables.Put(GetTableKey(nextTable), nextTable);
						}
					}
				}
			}
			return tables.ToArray(typeof(TableInfo));
		}

		/// <summary>
		/// Builds a lower-case key from catalog, schema and table, skipping empty parts; an
		/// InternalTableName extra value replaces the table name. For example, catalog "Main", no
		/// schema and table "Orders" give "main.orders".
		/// </summary>
		private static String GetTableKey(TableInfo tableInfo) {
			TextBuilder key = new TextBuilder();
			if (!StringUtil.IsNullOrEmpty(tableInfo.GetCatalogName())) {
				key.Append(tableInfo.GetCatalogName() + ".");
			}
			if (!StringUtil.IsNullOrEmpty(tableInfo.GetSchemaName())) {
				key.Append(tableInfo.GetSchemaName() + ".");
			}
			String tableName = tableInfo.GetExtraInfo("InternalTableName");
			if (tableName == null) {
				tableName = tableInfo.GetTableName();
			}
			key.Append(tableName);
			return key.ToString().ToLower();
		}

		/// <summary>
		/// Classes a methods list. Null, empty, or GET alone gives Unsorted, a view. A comma list
		/// must contain GET, and adding POST, MERGE or DELETE makes it Descending, a table. So
		/// "GET,POST" is Descending, "GET,GETDELETED" is Unsorted, and "POST" alone or
		/// "POST,DELETE" throws. Unrecognized names inside a list are ignored.
		/// </summary>
		private static SortOrder2 GetTableKind(String methods) {
			if (methods == null || methods == "") {
				return SortOrder2.Unsorted;
			}
			if (!methods.Contains(",")) {
				if (StringHelper.EqualsIgnoreCase(methods, "GET")) {
					return SortOrder2.Unsorted;
				}
				throw ErrorFactory2.Create("ConnectionException", "Invalid method {0} found in the script.", new object[]{methods});
			}
			bool hasGet = false;
			bool hasPost = false;
			bool hasMerge = false;
			bool hasDelete = false;
			String[] methodNames = StringUtil.SplitNonEmpty(methods, true, ", ");
			foreach (String method in methodNames) {
				if (StringHelper.EqualsIgnoreCase(method, "GET")) {
					hasGet = true;
				} else if (StringHelper.EqualsIgnoreCase(method, "GETDELETED")) {
				} else if (StringHelper.EqualsIgnoreCase(method, "POST")) {
					hasPost = true;
				} else if (StringHelper.EqualsIgnoreCase(method, "MERGE")) {
					hasMerge = true;
				} else if (StringHelper.EqualsIgnoreCase(method, "DELETE")) {
					hasDelete = true;
				}
			}
			if (!hasGet) {
				throw ErrorFactory2.Create("ConnectionException", "Invalid method {0} found in the script.", new object[]{methods});
			}
			if (!hasPost && !hasMerge && !hasDelete) {
				return SortOrder2.Unsorted;
			}
			return SortOrder2.Descending;
		}

		/// <summary>
		/// A case-insensitive membership test against builtInInfoKeys.
		/// </summary>
		private static bool IsBuiltInInfoKey(String name) {
			for (int i = 0; i < builtInInfoKeys.Length; i++) {
				if (StringUtil.EqualsIgnoreCase(builtInInfoKeys[i], name)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the array once; later calls leave it as it is.
		/// </summary>
		private static void InitBuiltInInfoKeys() {
			if (builtInInfoKeys == null) {
				builtInInfoKeys = new String[]{"info:type", "info:name", "info:datatype", "info:iskey", "info:isreadonly","info:isnullable", "info:description", "info:columnsize", "info:scale", "info:references"};
			}
		}

		/// <summary>
		/// Summarizes a compiled .rsd script into a record. The operation's name, methods,
		/// properties and description go under mirorel:, and its other values under other:. Each
		/// set element found directly inside a top-level script block becomes set:&lt;attr&gt; =
		/// value. ExecuteQuery later reads the set: entries and the methods.
		/// </summary>
		private static DataRow2 BuildScriptInfo(ScriptCompiler compiler) {
			DataRow2 scriptInfo = RecordFactory.CreateEmptyRecord();
			OperationInfo operation = compiler.rootElement.GetInfo();
			if (operation != null) {
				scriptInfo.SetAttributeValue("mirorel:opname", operation.OperationName);
				scriptInfo.SetAttributeValue("mirorel:methods", operation.Methods);
				scriptInfo.SetAttributeValue("mirorel:properties", operation.Properties);
				scriptInfo.SetAttributeValue("mirorel:description", operation.Description);
				if (operation.OtherValues != null && operation.OtherValues.Size() > 0) {
					IReadable keys = operation.OtherValues.GetKeys();
					while (keys.HasValue()) {
						String key = (String)keys.GetValueObject();
						scriptInfo.SetAttributeValue("other:" + key, (String)operation.OtherValues.Get(key));
					}
				}
			}
			// Only two levels are walked: root children that are script blocks, and their direct
			// set-element children.
			if (compiler.rootNode != null) {
				for (int i = 0; i < compiler.rootNode.GetChildCount(); i++) {
					ElementNode blockNode = compiler.rootNode.GetChildAt(i);
					if (blockNode != null && blockNode.ScriptBuilder is ScriptBlock) {
						for (int j = 0; j < blockNode.GetChildCount(); j++) {
							ElementNode childNode = blockNode.GetChildAt(j);
							if (childNode != null && childNode.ScriptBuilder is SetElement) {
								String attributeName = null;
								String attributeValue = null;
								foreach (object item in childNode.AttributeList) {
									if (item is AttributeNode) {
										AttributeNode attribute = (AttributeNode)item;
										if (StringUtil.EqualsIgnoreCase("attr", attribute.GetName())) {
											attributeName = attribute.GetValue();
										} else if (StringUtil.EqualsIgnoreCase("value", attribute.GetName())) {
											attributeValue = attribute.GetValue();
										}
									}
								}
								// A set element needs a non-empty attr and a value that is
								// present, although that value may be empty.
								if (!StringUtil.IsNullOrEmpty(attributeName) && attributeValue != null) {
									scriptInfo.SetAttributeValue("set:" + attributeName, attributeValue);
								}
							}
						}
					}
				}
			}
			return scriptInfo;
		}

		/// <summary>
		/// Accepts names ending in .rsd or .mirorel in any case, except those that
		/// SqlMetadataHelper treats as system table names.
		/// </summary>
		private static bool IsScriptFile(String fileName) {
			if (!StringUtil.EndsWith(fileName, ".rsd", true) && !StringUtil.EndsWith(fileName, ".mirorel", true)) {
				return false;
			}
			if (SqlMetadataHelper.IsSystemTableName(fileName)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Expands the catalog and schema filters into the pairs that each script entry is repeated
		/// for, in one of four modes set by the multi-catalog and multi-schema options. A null
		/// filter matches everything, and comparisons ignore case. With neither option, the result
		/// is the connection's default pair or nothing.
		/// </summary>
		private SchemaInfo[] GetSchemaInfos(String catalog, String schema) {
			String[] catalogNames;
			ItemList<SchemaInfo> schemas = new ItemList<SchemaInfo>();
			String defaultCatalog = ConnectionHandle.GetCatalogName();
			String defaultSchema = ConnectionHandle.GetSchemaName();
			if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs) && DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas)) {
				String[] catalogList = ConnectionHandle.ListCatalogs();
				// A null catalog list still runs one pass with a null catalog name.
				int catalogCount = catalogList == null ? 1 : catalogList.Length;
				for (int i = 0; i < catalogCount; i++) {
					String catalogName = null;
					if (catalogList != null) {
						catalogName = catalogList[i];
						if (catalog != null && !StringUtil.EqualsIgnoreCase(catalog, catalogName)) {
							continue;
						}
					}
					SchemaInfo[] catalogSchemas = ConnectionHandle.ListSchemas(catalogName);
					for (int j = 0; catalogSchemas != null && j < catalogSchemas.Length; j++) {
						SchemaInfo schemaInfo = catalogSchemas[j];
						if (schema == null || StringUtil.EqualsIgnoreCase(schema, schemaInfo.GetSchemaName())) {
							// Schemas listed without a catalog are given the catalog name of the
							// current pass.
							if (schemaInfo.GetCatalogName() == null) {
								schemaInfo = SchemaInfo.CreateFrom(schemaInfo, catalogName, schemaInfo.GetSchemaName());
							}
							schemas.Add(schemaInfo);
						}
					}
				}
			} else if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs)) {
				// With catalogs only, each matching catalog is paired with the default schema, and
				// a schema filter other than the default yields nothing.
				catalogNames = ConnectionHandle.ListCatalogs();
				if (catalogNames != null && catalogNames.Length > 0) {
					foreach (String catalogName in catalogNames) {
						if (catalog == null || StringUtil.EqualsIgnoreCase(catalog, catalogName)) {
							if (schema == null || StringUtil.EqualsIgnoreCase(schema, defaultSchema)) {
								schemas.Add(new SchemaInfo(catalogName, defaultSchema, null));
							}
						}
					}
				}
			} else if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas)) {
				// With schemas only, the default catalog's schemas are used, and a catalog filter
				// other than the default yields nothing.
				SchemaInfo[] catalogSchemas = ConnectionHandle.ListSchemas(defaultCatalog);
				for (int i = 0; catalogSchemas != null && i < catalogSchemas.Length; i++) {
					SchemaInfo schemaInfo = catalogSchemas[i];
					if (catalog == null || StringUtil.EqualsIgnoreCase(catalog, defaultCatalog)) {
						if (schemaInfo.GetCatalogName() == null) {
							schemaInfo = SchemaInfo.CreateFrom(schemaInfo, defaultCatalog, schemaInfo.GetSchemaName());
						}
						if (schema == null || StringUtil.EqualsIgnoreCase(schema, schemaInfo.GetSchemaName())) {
							schemas.Add(schemaInfo);
						}
					}
				}
			} else if (catalog == null || StringUtil.EqualsIgnoreCase(catalog, defaultCatalog)) {
				if (schema == null || StringUtil.EqualsIgnoreCase(schema, defaultSchema)) {
					schemas.Add(new SchemaInfo(defaultCatalog, defaultSchema, null));
				}
			}
			return schemas.ToArray();
		}
	}
}
