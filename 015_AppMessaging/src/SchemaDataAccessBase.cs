/*
 * Serves as the base for a data-access layer that reports no columns or indexes itself but can
 * generate schema files for tables. The GenerateSchemaFiles connection property picks the moment:
 * OnStart makes Connect generate files for every TABLE entry of one schema or of all schemas, and
 * OnUse makes GetColumns generate the file for the requested table. Generation runs the
 * CreateSchema script through a RequestContext2 created on first use. The generating flag makes
 * any nested GetColumns or Connect call skip generation. Transaction members do nothing.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal abstract class SchemaDataAccessBase : IDataAccess  {
		private bool generating;
		private RequestContext2 context;
		private ConnectionBase connection;
		public abstract String[] GetCatalogs();
		public abstract SchemaInfo[] GetSchemas(String catalog);
		public abstract TableInfo[] GetTables(String catalog, String schema, String table);
		public abstract TableInfo[] GetViews(String catalog, String schema, String view);
		public abstract SpInfo[] GetProcedures(String catalog, String schema, String procedure);
		public abstract SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure);
		public abstract IResultSet PrepareQuery(SQLQuery query);
		public abstract IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int behavior);
		public abstract void TestConnection();
		public abstract void Disconnect();
		public abstract IDataAccess GetNext();
		/// <summary>
		/// The cast means a non-null connection that is not a ConnectionBase throws
		/// InvalidCastException here.
		/// </summary>
		public SchemaDataAccessBase (IDataConnection connection) : base(){
			this.connection = (ConnectionBase) connection;
		}
		public virtual void SetConnection (IDataConnection connection) {
			this.connection = (ConnectionBase) connection;
		}
		public virtual ColumnInfo[] GetColumns (String catalog, String schema, String table) {
			// Generation is skipped while the flag is set, and the finally clears the flag even
			// when generation throws.
			if (false == this.generating) {
				try {
					this.generating = true;
					String mode = this.connection.GetConnectionProperty("GenerateSchemaFiles");
					// The ignore flag is read here with GetBoolProperty, while Connect parses the
					// raw property with ParseBool.
					bool ignore = this.connection.GetBoolProperty("_ignore_generateschemafiles", false);
					if (StringUtil.EqualsIgnoreCase("OnUse", mode)) {
						if (false == ignore) this.GenerateSchema(catalog, schema, table);
					}
				} finally {
					this.generating = false;
				}
			}
			// The result is always an empty array; generating the file is only a side effect of
			// the call.
			return (ColumnInfo[]) new ColumnInfo[0];
		}
		public virtual IndexInfo[] GetIndexes (String catalog, String schema, String table) {
			return new IndexInfo[0];
		}
		public virtual void Connect () {
			if (false == this.generating) {
				try {
					this.generating = true;
					String mode = this.connection.GetConnectionProperty("GenerateSchemaFiles");
					bool ignore = StringUtil.ParseBool(this.connection.GetConnectionProperty("_ignore_generateschemafiles"), false);
					if (StringUtil.EqualsIgnoreCase("OnStart", mode)) {
						if (false == ignore) {
							// When multiple schemas are supported, each schema of the connection's
							// catalog is generated in turn; otherwise only the connection's own
							// catalog and schema are.
							if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false)) {
								SchemaInfo[] schemas = this.GetSchemas(this.connection.GetCatalogName());
								{
									int index = 0;
									while (index < ((int) schemas.Length)) {
										this.GenerateSchemas(schemas[index].GetCatalogName(), schemas[index].GetSchemaName());
										index++;
									}
								}
							} else {
								this.GenerateSchemas(this.connection.GetCatalogName(), this.connection.GetSchemaName());
							}
						}
					}
				} finally {
					this.generating = false;
				}
			}
		}
		public bool GetAutoCommit () {
			return false;
		}
		public DbOption GetDbOption () {
			return null;
		}
		public void SetAutoCommit (bool autoCommit) {
		}
		public void BeginTransaction () {
		}
		public void CommitTransaction () {
		}
		public void RollbackTransaction () {
		}
		public int GetIsolationLevel () {
			return 0;
		}
		public void SetIsolationLevel (int level) {
		}
		public void Reset () {
		}
		private void GenerateSchema (String catalog, String schema, String table) {
			// One RequestContext2 is created and then reused for every later table, so its engine
			// and registry are shared.
			if (this.context == null) {
				this.context = new RequestContext2(this.connection, this);
			}
			String fileName = table + ".rsd";
			// A table whose metadata resolves to LockMode.Exclusive is skipped. An exception
			// during that check is only logged, and generation goes on.
			try {
				if (SqlMetadataHelper.ResolveMetadataSource(this.connection.GetEffectiveSchema(), this.context.GetSchema(), table) == LockMode.Exclusive) {
					return;
				}
			} catch (Exception ex) {
				this.connection.WriteLog(StringUtil.GetMessage(ex), 0);
			}
			PropertyMap parameters;
			parameters = new PropertyMap();
			// The target is table plus ".rsd" under the effective schema, so table Orders gives
			// Orders.rsd there. Catalog, schema and table reach the script only when they are
			// non-null.
			parameters.Put("FileName", StringUtil.CombinePath(this.connection.GetEffectiveSchema(), fileName));
			if (null != catalog) parameters.Put("CatalogName", catalog);
			if (null != schema) parameters.Put("SchemaName", schema);
			if (null != table) parameters.Put("TableName", table);
			try {
				// Exit sits in finally, so it runs after the script whether the script succeeds or
				// throws.
				DataAccessBase.GenerateSchemaFilesOption.Enter();
				this.RunScript(SchemaDataAccessBase.CreateSchemaScript + ".mirorel", parameters);
			} catch (Exception ex) {
				this.connection.WriteLog(StringUtil.GetMessage(ex), 0);
			} finally {
				DataAccessBase.GenerateSchemaFilesOption.Exit();
			}
		}
		private void GenerateSchemas (String catalog, String schema) {
			TableInfo[] tables = null;
			// A failure to list tables is logged, and no files are generated for that schema.
			try {
				tables = this.GetTables(catalog, schema, null);
			} catch (Exception ex) {
				this.connection.WriteLog(StringUtil.GetMessage(ex), 0);
			}
			if (null == tables) return;
			{
				int index = 0;
				while (index < ((int) tables.Length)) {
					TableInfo table = tables[index];
					// Only entries whose type is TABLE, compared without regard to case, get a
					// file.
					if (StringUtil.EqualsIgnoreCase("TABLE", table.GetTableType())) {
						this.GenerateSchema(table.GetCatalogName(), table.GetSchemaName(), table.GetTableName());
					}
					index++;
				}
			}
		}
		private ItemList<DataRow2> RunScript (String script, PropertyMap parameters) {
			// Method code 1 puts POST into @x-http-method, and the script name becomes the request
			// target.
			QueryRequest request = new QueryRequest(null, null, 0, script, 1, RecordState.Added, parameters);
			RowBatch batch = new RowBatch();
			RequestContext3 call = this.context.CreateRequest(request, batch);
			try {
				String basePath = this.connection.ResolvePath(this.connection.GetEffectiveSchema(), false);
				String fileName = StringUtil.GetFileName(call, script);
				String objectName = StringUtil.GetObjectName(call, script);
				// The script is looked up in the schema registry by file name. If it is missing,
				// the name, prefixed with the configured schema when there is one, is logged at
				// level 2 and an empty list is returned.
				String definition = this.context.GetSchema().GetFile(fileName);
				if (StringUtil.IsNullOrEmpty(definition)) {
					String name = objectName;
					String schemaName = this.connection.GetConfiguredSchema();
					if ((null != schemaName) && (0 < schemaName.Length)) name = schemaName + "." + objectName;
					this.connection.WriteLog(ResourceMessages.Format("Invalid object name '{0}'.", new object[] {name}), 2);
					return new ItemList<DataRow2>();
				}
				RequestContext requestContext = ((CallFacade) call).GetContext();
				ScriptCompiler compiler = new ScriptCompiler((String) null);
				// The settings are activated with the connection's location before the parsed
				// script is filtered into the context.
				requestContext.GetSettings().Active = true;
				requestContext.GetSettings().Location = this.connection.GetLocation();
				compiler.ParseScript(basePath, fileName, definition, null, null);
				compiler.Filter(requestContext);
			} catch (MirorelException) {
			}
			// Rows already in the batch are returned even when a MirorelException ended the script
			// early.
			return batch.GetRows();
		}
		private static readonly String CreateSchemaScript = "CreateSchema";
	}
}
