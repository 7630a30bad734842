/*
 * Wraps an ADO.NET DbConnection behind IDataAccess, reading schema metadata, running queries and
 * managing transactions. Subclasses supply the provider name, connection string builder, query
 * processor, DDL modifier and first-pass parameter conversion. EnsureConnection opens the native
 * connection and rebuilds the rebuild settings, SQL modifier, type list and flags that later calls
 * read, and EnsureOpen runs it lazily whenever NativeConnection is null. ExecuteQuery resolves or
 * passes through the SQL text, binds parameters, and returns a stored-procedure, row-count or
 * reader result set; a sys_datatypes select is answered from the in-memory type list instead.
 * Integer type codes tie together ToTypeCode, GetTypeNameForCode, ConvertValueForDbType and
 * BuildTypeInfoList.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using EvdeFen.Sql;
using StatementType = EvdeFen.Sql.StatementType;

namespace App.Messaging
{
	/// <summary>
	/// One instance serves as data access, row transformer and cache factory: Transform hands work
	/// to the transformer from CreateProcessorFactory, and Create hands back the shared FlagHolder
	/// kept in SqlCache.
	/// </summary>
	internal abstract class BaseDataAccess : IDataAccess, IRowTransformer, IFactory
	{
		/// <summary>
		/// The provider name is put into every Log prefix, the source of CreateException and the
		/// text of the ErrorMessages6 errors raised here.
		/// </summary>
		protected internal abstract string GetProviderName();

		/// <summary>
		/// Applied to the parameter's data type, cast to DbType, in both AddQueryParameter and
		/// AddProcedureParameter before the DbParameter is created; the default returns it
		/// unchanged, and an override can remap types per provider.
		/// </summary>
		protected internal virtual DbType MapDbType(DbType dbType)
		{
			return dbType;
		}

		/// <summary>
		/// Called from WrapConnection with every property of a ConnectionBase under lowercased
		/// keys; the returned text is stored as the wrapped connection's "connectionstring"
		/// setting, which EnsureConnection then reads.
		/// </summary>
		protected internal abstract string BuildConnectionString(KeyValueMap<string, string> properties);

		/// <summary>
		/// Reads the catalog of the current metadata row. GetSchemaInfo, GetTableInfo,
		/// GetCatalogNames, GetTableList and GetColumnList all read through it, so an override
		/// changes the column used for all of them at once.
		/// </summary>
		protected internal virtual string GetCatalogName2(RowReader reader)
		{
			return reader.GetString("TABLE_CATALOG");
		}

		protected internal virtual string GetSchemaName2(RowReader reader)
		{
			return reader.GetString("TABLE_SCHEMA");
		}

		/// <summary>
		/// GetProcedureList and GetProcedureParameterList overwrite their catalog argument with
		/// this value for each row before building the record.
		/// </summary>
		protected internal virtual string GetProcedureCatalogName(RowReader reader)
		{
			return reader.GetString("specific_catalog");
		}

		/// <summary>
		/// EnsureConnection calls this on each run with the provider name and connection string
		/// read from connection properties, passing null for properties.
		/// </summary>
		protected internal abstract ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string, string> properties);

		protected internal abstract DdlTypeModifier CreateSqlModifier();

		/// <summary>
		/// First conversion pass inside ConvertValueForDbType. options is NullDateValue when the
		/// ReplaceInvalidDatesWithNull connection property parses as true, otherwise 0. The switch
		/// there then coerces the result by type code.
		/// </summary>
		protected internal abstract object ConvertParameterValue(object value, int dataType, int options);

		/// <summary>
		/// "bigint", "smallint", "tinyint" and "number"/"numeric" map to 12, 10, 2 and 7, which
		/// GetTypeNameForCode names bigint, smallint, tinyint and decimal. Every other name is
		/// passed to SqlMetadataHelper.MapTypeNameToCode.
		/// </summary>
		protected internal virtual int ToTypeCode(string typeName)
		{
			if (StringUtil.EqualsIgnoreCase(typeName, "bigint"))
			{
				return 12;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "smallint"))
			{
				return 10;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "tinyint"))
			{
				return 2;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "number") || StringUtil.EqualsIgnoreCase(typeName, "numeric"))
			{
				return 7;
			}
			return SqlMetadataHelper.MapTypeNameToCode(typeName);
		}

		/// <summary>
		/// Maps the CLR type from a schema table's DataType column to the same codes. Unsigned
		/// types share their signed partner's code: ushort and short give 10, uint and int give 11,
		/// ulong and long give 12, and sbyte and byte both give 2. DateTime and DateTimeOffset both
		/// give 6. DBNull and every unlisted type, byte[] included, give 13, which
		/// GetTypeNameForCode names "object".
		/// </summary>
		protected internal virtual int ToTypeCode(Type type)
		{
			if (type == typeof(string))
			{
				return 16;
			}
			if (type == typeof(TimeSpan))
			{
				return 17;
			}
			if (type == typeof(sbyte))
			{
				return 2;
			}
			if (type == typeof(ushort))
			{
				return 10;
			}
			if (type == typeof(uint))
			{
				return 11;
			}
			if (type == typeof(ulong))
			{
				return 12;
			}
			if (type == typeof(bool))
			{
				return 3;
			}
			if (type == typeof(byte))
			{
				return 2;
			}
			if (type == typeof(short))
			{
				return 10;
			}
			if (type == typeof(int))
			{
				return 11;
			}
			if (type == typeof(long))
			{
				return 12;
			}
			if (type == typeof(float))
			{
				return 15;
			}
			if (type == typeof(double))
			{
				return 8;
			}
			if (type == typeof(decimal))
			{
				return 7;
			}
			if (type == typeof(DateTime))
			{
				return 6;
			}
			if (type == typeof(DateTimeOffset))
			{
				return 6;
			}
			if (type == typeof(Guid))
			{
				return 9;
			}
			if (type == typeof(DBNull))
			{
				return 13;
			}
			return 13;
		}

		/// <summary>
		/// Non-null only between BeginTransaction and CommitTransaction, RollbackTransaction or
		/// Disconnect.
		/// </summary>
		protected internal DbTransaction GetTransaction()
		{
			return transaction;
		}

		/// <summary>
		/// The default ignores both arguments. GetColumnInfo calls it with -99 and stores the
		/// result under "isSearchable", so every column reads "true" unless a subclass overrides
		/// this.
		/// </summary>
		protected internal virtual string GetBooleanLiteral(int dataType, string typeName)
		{
			return "true";
		}

		protected internal virtual string GetDateTimeFormat()
		{
			return "yyyy-MM-dd HH:mm:ss.SSS";
		}

		protected internal virtual string GetUsDateTimeFormat()
		{
			return "MM/dd/yyyy HH:mm:ss";
		}

		protected internal virtual string GetDateFormat()
		{
			return "yyyy-MM-dd";
		}

		protected internal virtual string GetTimeFormat()
		{
			return "HH:mm:ss";
		}

		/// <summary>
		/// Commands built in ExecuteQuery and OpenReader get their timeout through this hook, using
		/// the value parsed from "commandtimeout" in EnsureConnection.
		/// </summary>
		protected internal virtual void SetCommandTimeout(DbCommand cmd, int timeout)
		{
			cmd.CommandTimeout = timeout;
		}

		/// <summary>
		/// Case-insensitive mapping of the parameter_mode metadata text: "IN" gives 1, "OUT" gives
		/// 4, "INOUT" or "IN/OUT" gives 2, and any other text gives 0. ToQueryDirection later turns
		/// 1, 2 and 4 into query directions 0, 2 and 1.
		/// </summary>
		protected internal virtual int ParseParameterDirection(string mode)
		{
			if (StringUtil.EqualsIgnoreCase("IN", mode))
			{
				return 1;
			}
			if (StringUtil.EqualsIgnoreCase("OUT", mode))
			{
				return 4;
			}
			if (StringUtil.EqualsIgnoreCase("INOUT", mode) || StringUtil.EqualsIgnoreCase("IN/OUT", mode))
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// A schema is returned when no catalog filter is given or when the row's catalog equals
		/// the filter, ignoring case. Otherwise the null result is skipped by GetSchemas2.
		/// </summary>
		protected internal virtual SchemaInfo GetSchemaInfo(RowReader reader, string catalog)
		{
			string catalogName = GetCatalogName2(reader);
			string schemaName = GetSchemaName2(reader);
			if (catalog == null || StringUtil.EqualsIgnoreCase(catalog, catalogName))
			{
				return new SchemaInfo(catalogName, schemaName, (PropertyMap)null);
			}
			return null;
		}

		/// <summary>
		/// The catalog and schema arguments go unused here; both names are read from the row again.
		/// isTable only picks the "TABLE" or "VIEW" label.
		/// </summary>
		protected internal virtual TableInfo GetTableInfo(RowReader reader, string catalog, string schema, bool isTable)
		{
			string catalogName = GetCatalogName2(reader);
			string schemaName = GetSchemaName2(reader);
			return new TableInfo(catalogName, schemaName, reader.GetString("table_name"), isTable ? "TABLE" : "VIEW", null, null, false, null);
		}

		protected internal virtual string GetPrimaryKeyColumn(RowReader reader, string catalog, string schema, string table)
		{
			return reader.GetString("column_name");
		}

		/// <summary>
		/// Catalog, schema and table fall back to the arguments when the row has no value. The key
		/// flag comes from membership of column_name in primaryKeys, which GetColumns fills from
		/// GetColumnNames.
		/// </summary>
		protected internal virtual ColumnInfo GetColumnInfo(RowReader reader, ItemList<string> primaryKeys, string catalog, string schema, string table)
		{
			string catalogName = reader.GetStringOrDefault("table_catalog", catalog);
			string schemaName = reader.GetStringOrDefault("table_schema", schema);
			string tableName = reader.GetStringOrDefault("table_name", table);
			string columnName = reader.GetString("column_name");
			// The type is read by name with StringUtil.EqualsIgnoreCase, and a few integer and numeric names are
			// overridden before the shared mapper.
			int dataType = ToTypeCode(reader.GetString("data_type"));
			bool autoIncrement = reader.GetIntOrDefault("is_identity", 0) > 0;
			// The size is the first value among datetime_precision, numeric_precision and
			// character_maximum_length, each used as the fallback for the one before it, and 2000
			// when none yields a value. For example, a row with no datetime precision and
			// numeric_precision 10 gives 10.
			int columnSize = reader.GetIntOrDefault("datetime_precision", reader.GetIntOrDefault("numeric_precision", reader.GetIntOrDefault("character_maximum_length", 2000)));
			string searchable = GetBooleanLiteral(-99, reader.GetString("data_type"));
			ItemList<string> extraInfo = new ItemList<string>();
			extraInfo.Add("SystemDataType");
			extraInfo.Add(GetTypeNameForCode(dataType));
			extraInfo.Add("isSearchable");
			extraInfo.Add(searchable);
			// Code 3, named "boolean" by GetTypeNameForCode, gets size 1 whatever precision the
			// row reported. This happens after extraInfo is filled but before the size goes into
			// ColumnInfo and GetAdjustedLength.
			if (dataType == 3)
			{
				columnSize = 1;
			}
			// is_nullable is parsed as text with a false default, and ISREADONLY is read as a bool
			// column.
			return new ColumnInfo(reader.GetInt("ordinal_position"), catalogName, schemaName, tableName, columnName, dataType, 0, columnSize, SchemaSupport.GetAdjustedLength(dataType, columnSize), reader.GetInt("numeric_scale"), false, true, false, StringUtil.ParseBool(reader.GetString("is_nullable"), false), reader.GetBool("ISREADONLY"), primaryKeys.Contains(columnName), autoIncrement, (string)null, (string)null, extraInfo);
		}

		protected internal virtual SpInfo GetProcedureInfo(RowReader reader, string catalog, string schema)
		{
			string procedureName = reader.GetString("specific_name");
			// catalog is the per-row value GetProcedureList got from GetProcedureCatalogName. The
			// schema falls back to the argument when specific_schema has no value.
			return new SpInfo(catalog, reader.GetStringOrDefault("specific_schema", schema), procedureName, reader.GetString("routine_type"), (string)null, (ItemList<string>)null);
		}

		protected internal virtual SpParameterInfo GetProcedureParameterInfo(RowReader reader, string catalog, string schema, string procedure)
		{
			string procedureName = reader.GetString("specific_name");
			string schemaName = reader.GetStringOrDefault("specific_schema", schema);
			string parameterName = reader.GetString("parameter_name");
			int dataType = ToTypeCode(reader.GetString("data_type"));
			// Same size fallback as in GetColumnInfo: the first of datetime_precision,
			// numeric_precision and character_maximum_length that yields a value, else 2000. A
			// boolean parameter is then forced to size 1.
			int columnSize = reader.GetIntOrDefault("datetime_precision", reader.GetIntOrDefault("numeric_precision", reader.GetIntOrDefault("character_maximum_length", 2000)));
			if (dataType == 3)
			{
				columnSize = 1;
			}
			int paramType = ParseParameterDirection(reader.GetString("parameter_mode"));
			// The full name follows the "[catalog].[schema].[procedure].[@name]" pattern. For
			// example, catalog "db", schema "dbo", procedure "GetUser" and parameter "id" give
			// "[db].[dbo].[GetUser].[@id]".
			return new SpParameterInfo(reader.GetInt("ordinal_position"), StringUtil.Format("[{0}].[{1}].[{2}].[@{3}]", new string[] { catalog, schemaName, procedureName, parameterName }), catalog, schemaName, procedureName, parameterName, paramType, dataType, columnSize, SchemaSupport.GetAdjustedLength(dataType, columnSize), reader.GetInt("numeric_scale"), false, false, GetTypeNameForCode(dataType), null, null);
		}

		/// <summary>
		/// Returning null here means UpdateLastResultSet runs no identity query after an INSERT
		/// unless a subclass supplies SQL.
		/// </summary>
		protected internal virtual string GetIdentityValueSql(string columnName, string catalogName, string schemaName, string tableName)
		{
			return null;
		}

		/// <summary>
		/// Binds one plain query parameter at a 1-based index from the caller. An unnamed parameter
		/// becomes "p" plus the index, so the third unnamed one is "p3". The DbType goes through
		/// MapDbType, while the value conversion is keyed on the parameter's own data type code.
		/// </summary>
		protected internal void AddQueryParameter(DbCommand cmd, QueryParameter parameter, int index)
		{
			Log(StringUtil.Format("Invoking addQueryParam. Name:{0}, Value:{1}", new string[] { parameter.GetName(), parameter.GetValueAsString() }), LogLevel);
			DbType dbType = MapDbType((DbType)parameter.GetDataType());
			object value = ConvertValueForDbType(parameter, parameter.GetDataType());
			string name = parameter.GetName();
			if (StringUtil.IsNullOrEmpty(name))
			{
				name = "p" + index;
			}
			AddParameter(cmd, index, name, (int)dbType, value, parameter.GetDirection());
		}

		/// <summary>
		/// The name comes from the parameter itself, then from the metadata, then from "p" plus the
		/// index. A parameter that had no name is given the chosen one, so the QueryParameter and
		/// the DbParameter carry the same name. Here the value is converted using the mapped DbType
		/// cast back to int.
		/// </summary>
		protected internal virtual void AddProcedureParameter(DbCommand cmd, QueryParameter parameter, SpParameterInfo parameterInfo, int index)
		{
			Log(StringUtil.Format("Invoking addSPParam. Name:{0}, Value:{1}", new string[] { parameter.GetName(), parameter.GetValueAsString() }), LogLevel);
			string name = parameter.GetName();
			if (StringUtil.IsNullOrEmpty(name) && parameterInfo != null)
			{
				name = parameterInfo.GetParameterName();
			}
			if (StringUtil.IsNullOrEmpty(name))
			{
				name = "p" + index;
			}
			if (StringUtil.IsNullOrEmpty(parameter.GetName()))
			{
				parameter.SetName(name);
			}
			DbType dbType = MapDbType((DbType)parameter.GetDataType());
			object value = ConvertValueForDbType(parameter, (int)dbType);
			AddParameter(cmd, index, name, (int)dbType, value, parameter.GetDirection());
			if (parameterInfo != null)
			{
				// AddParameter appends to the collection, so the last entry is the parameter just
				// added, and it takes the metadata column size.
				cmd.Parameters[cmd.Parameters.Count - 1].Size = parameterInfo.GetColumnSize();
			}
		}

		/// <summary>
		/// Unlike the lazy path through EnsureOpen, Connect passes true, so the native connection
		/// is opened explicitly, the driver information is logged and AutoCommit is set.
		/// </summary>
		public virtual void Connect()
		{
			EnsureConnection(true);
		}

		protected internal virtual void EnsureConnection(bool autoCommit)
		{
			// The interceptor gets a holder with the current native connection, possibly null, and
			// whatever connection it leaves in the holder is kept. If that connection is non-null,
			// the provider open branch below is skipped.
			if (connectionInterceptor != null)
			{
				ConnectionHolder holder = new ConnectionHolder(NativeConnection);
				connectionInterceptor.Visit(holder);
				NativeConnection = holder.Connection;
			}
			if (Connection == null)
			{
				throw CreateException("IDataConnection must be set.");
			}
			// A ConnectionBase is replaced by the WrappedDataConnection from WrapConnection. That
			// wrapper carries the generated connection string and maps cachecommandtimeout to
			// commandtimeout, and every later property read in this method and elsewhere goes
			// through it.
			if (Connection is ConnectionBase)
			{
				Connection = WrapConnection((ConnectionBase)Connection);
			}
			// 30 is the fallback when the property is absent or unparseable. The value is re-read
			// on each EnsureConnection.
			commandTimeout = StringUtil.ParseInt(Connection.GetConnectionProperty("commandtimeout"), 30);
			string providerName = Connection.GetConnectionProperty("providername");
			if (StringUtil.IsNullOrEmpty(providerName))
			{
				// The cache* properties are used only when the primary property is null or empty.
				providerName = Connection.GetConnectionProperty("cacheprovider");
			}
			string connectionString = Connection.GetConnectionProperty("connectionstring");
			if (StringUtil.IsNullOrEmpty(connectionString))
			{
				connectionString = Connection.GetConnectionProperty("cacheconnection");
			}
			QueryProcessor = CreateQueryProcessor(providerName, connectionString, null);
			// A non-empty option value is split on ';' and passed to the query processor as
			// fallback providers; an empty value leaves the processor as created.
			string altProcessors = DataAccessRegistry.OptionBuilder.GetConfigAsString(EvdeFen.Sql.DbOptions.AltQueryProcessor);
			if (altProcessors.Length > 0)
			{
				string[] providers = StringUtil.Split(altProcessors, true, ';');
				QueryProcessor.SetFallbackProviders(providers);
			}
			if (NativeConnection == null)
			{
				// The ODBC provider name, compared by StringUtil.EqualsIgnoreCase, bypasses the query
				// processor's own connection factory and sets UseOdbc. That flag changes schema
				// lookups and the parameter pattern.
				if (StringUtil.EqualsIgnoreCase(OdbcProviderName, providerName))
				{
					NativeConnection = ProviderBase.CreateProvider(OdbcProviderName).OpenConnection(connectionString);
					UseOdbc = true;
				}
				else
				{
					NativeConnection = QueryProcessor.OpenConnection(connectionString);
				}
				// With autoCommit false, the EnsureOpen path, the connection returned by
				// OpenConnection is not opened here, no driver information is logged and
				// AutoCommit keeps its previous value.
				if (autoCommit)
				{
					if (NativeConnection.State == ConnectionState.Closed)
					{
						try
						{
							NativeConnection.Open();
						}
						catch (Exception ex)
						{
							// The original exception is not kept; only its message goes into the
							// MirorelException text.
							throw new MirorelException("EnsureConnection", StringUtil.Format("Connection open failed: {0}", new string[] { ex.Message }));
						}
					}
					LogConnectionInfo();
					AutoCommit = true;
				}
			}
			// These steps run on every EnsureConnection, even when a native connection already
			// existed. CreateRebuildSettings reads QueryProcessor and UseOdbc set above, so it
			// must follow them. Create returns an existing SqlCache, so the cache survives a
			// reconnect.
			sqlModifier = CreateSqlModifier();
			RebuildSettings = CreateRebuildSettings();
			SqlCache = Create();
			dataTypes = BuildTypeInfoList();
			StoreGmtDateTime = StringUtil.ParseBool(GetConnectionProperty("storegmtdatetime"), false);
		}

		/// <summary>
		/// A pending transaction is committed when AutoCommit is true and rolled back otherwise.
		/// The connection is closed only when its state is not ConnectionState.Closed (0).
		/// NativeConnection is cleared in finally even if Close throws, so the next EnsureOpen
		/// reconnects, while QueryProcessor and the other settings stay until then.
		/// </summary>
		public void Disconnect()
		{
			if (transaction != null)
			{
				if (AutoCommit)
				{
					transaction.Commit();
				}
				else
				{
					transaction.Rollback();
				}
				transaction = null;
			}
			try
			{
				if (NativeConnection != null && NativeConnection.State != 0)
				{
					NativeConnection.Close();
				}
			}
			finally
			{
				NativeConnection = null;
			}
		}

		public void TestConnection()
		{
			Exception error = null;
			try
			{
				EnsureOpen();
				Log("Invoking testConnection", LogLevel);
				// The public method named TestConnection is looked up on the runtime type of the
				// native connection. When the type has none, the test is only the EnsureOpen
				// above, and an overload set makes GetMethod throw, which the catch handles like
				// any other error.
				MethodInfo method = NativeConnection.GetType().GetMethod("TestConnection");
				if (method != null)
				{
					method.Invoke(NativeConnection, new object[0]);
				}
				Log("Success testConnection. ", LogLevel);
			}
			catch (Exception ex)
			{
				// Reflection wraps an exception thrown by the invoked method in
				// TargetInvocationException, so the inner exception is reported instead.
				if (ex is TargetInvocationException)
				{
					error = ex.InnerException;
				}
				else
				{
					error = ex;
				}
			}
			finally
			{
				// The error is rethrown from finally after logging, so every failure, opening
				// included, reaches the caller as a WrappedException2 with the "Test Connection: "
				// prefix.
				if (error != null)
				{
					Log("Error testConnection. ERROR:" + StringUtil.GetExceptionMessage(error), LogLevel);
					throw new WrappedException2("Test Connection: " + StringUtil.GetExceptionMessage(error));
				}
			}
		}

		public virtual string[] GetCatalogs()
		{
			return null;
		}

		public virtual SchemaInfo[] GetSchemas(string catalog)
		{
			return null;
		}

		/// <summary>
		/// The table argument is accepted but not passed on; the listing is filtered by catalog and
		/// schema only.
		/// </summary>
		public TableInfo[] GetTables(string catalog, string schema, string table)
		{
			EnsureOpen();
			Log(StringUtil.Format("Invoking getTables({0}, {1})", new string[] { catalog, schema }), LogLevel);
			return GetTables(catalog, schema, true);
		}

		public TableInfo[] GetViews(string catalog, string schema, string table)
		{
			EnsureOpen();
			Log(StringUtil.Format("Invoking getViews({0}, {1})", new string[] { catalog, schema }), LogLevel);
			return GetTables(catalog, schema, false);
		}

		public virtual ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			EnsureOpen();
			Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[] { catalog, schema, table }), LogLevel);
			// Primary keys are collected before the column rows are read. With the default
			// GetColumnNames the list is empty, so no column is marked as a key.
			ItemList<string> primaryKeys = GetColumnNames(catalog, schema, table);
			RowReader reader = new RowReader(NativeConnection.GetSchema("Columns", new string[] { catalog, schema, table }));
			return GetColumnList(reader, primaryKeys, catalog, schema, table);
		}

		public virtual IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			throw new DialectException("Get_indexes is not supported.");
		}

		public virtual SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			EnsureOpen();
			Log(StringUtil.Format("Invoking getProcedures({0}, {1})", new string[] { catalog, schema }), LogLevel);
			// Only catalog and schema are given as restrictions, so the procedure argument does
			// not narrow the list.
			RowReader reader = new RowReader(NativeConnection.GetSchema("Procedures", new string[] { catalog, schema }));
			return GetProcedureList(reader, catalog, schema);
		}

		public virtual SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			EnsureOpen();
			Log(StringUtil.Format("Invoking getProcedureParameters({0}, {1}, {2})", new string[] { catalog, schema, procedure }), LogLevel);
			RowReader reader = new RowReader(NativeConnection.GetSchema("ProcedureParameters", new string[] { catalog, schema, procedure }));
			return GetProcedureParameterList(reader, catalog, schema, procedure);
		}

		/// <summary>
		/// Command type 4 is the stored-procedure case: it runs as CommandType.StoredProcedure and
		/// its parameters are re-resolved against metadata. The behavior argument is cast to
		/// CommandBehavior for the reader path.
		/// </summary>
		public virtual IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int behavior)
		{
			EnsureOpen();
			string sql = null;
			if (StringUtil.IsNullOrEmpty(query.GetQuery().GetOriginal()))
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The query string is empty.", new object[0]);
			}
			// With passthrough on, the original text is sent unchanged and procedure parameters
			// are bound as supplied, with no rewriting and no metadata resolution.
			if (StringUtil.ParseBool(Connection.GetConnectionProperty(ConnectionKeys.DefaultQueryPassthroughName), false))
			{
				sql = query.GetQuery().GetOriginal();
			}
			else
			{
				sql = ResolveSqlText(query);
				if (query.GetCommandType() == 4)
				{
					parameters = ResolveProcedureParameters(sql, parameters);
				}
			}
			// A select from the sys_datatypes pseudo-table is answered from the type list built in
			// EnsureConnection, and no command is created. This check runs after the SQL text has
			// been resolved.
			if (query.GetQuery() != null && query.GetQuery().GetSelect() != null)
			{
				string tableName = query.GetQuery().GetSelect().GetTableName();
				if (IsSysDataTypesTable(tableName))
				{
					return ExecuteMetadataQuery(query.GetQuery(), parameters, behavior);
				}
			}
			// The command is stored in a field. The row-count path disposes and clears it, while
			// the procedure and reader paths hand it to the result set.
			command = NativeConnection.CreateCommand();
			command.CommandText = sql;
			if (query.GetCommandType() == 4)
			{
				command.CommandType = CommandType.StoredProcedure;
			}
			if (transaction != null)
			{
				command.Transaction = transaction;
			}
			SetCommandTimeout(command, commandTimeout);
			if (parameters != null && parameters.Size() > 0)
			{
				PropertyInfo property;
				// Where the command type exposes a public BindByName property, it is set through
				// reflection so parameters bind by name rather than by position.
				if ((property = command.GetType().GetProperty("BindByName", BindingFlags.Instance | BindingFlags.Public)) != null)
				{
					property.SetValue(command, true);
				}
				// Procedure parameters are added in two passes. The first puts each RETURN_VALUE
				// with direction 1 first. The second adds the rest in order and pairs each with
				// metadata by its index in the supplied collection. For example, [RETURN_VALUE, a,
				// b] with metadata [m0, m1, m2] gives RETURN_VALUE at position 1 with no metadata,
				// a at 2 with m1 and b at 3 with m2.
				if (query.GetCommandType() == 4 || query.GetQuery().IsStoredProcedure())
				{
					int position = 0;
					SpParameterInfo[] procedureParameters = GetStatementProcedureParameters(query, parameters);
					int i;
					for (i = 0; i < parameters.Size(); i++)
					{
						QueryParameter queryParameter = parameters.Get(i);
						string name = queryParameter.GetName();
						if ("RETURN_VALUE".Equals(name) && queryParameter.GetDirection() == 1)
						{
							position++;
							AddProcedureParameter(command, queryParameter, null, position);
						}
					}
					i = 0;
					while (i < parameters.Size())
					{
						QueryParameter queryParameter2 = parameters.Get(i);
						string name2 = queryParameter2.GetName();
						if ("RETURN_VALUE".Equals(name2) && queryParameter2.GetDirection() == 1)
						{
							i++;
							continue;
						}
						position++;
						// procedureParameters is non-null here because parameters is non-empty;
						// when no procedure name was found it holds nulls, and a shorter metadata
						// array also yields null for the extra parameters.
						AddProcedureParameter(command, queryParameter2, (i < procedureParameters.Length) ? procedureParameters[i] : null, position);
						i++;
					}
				}
				else
				{
					// Plain statements bind at positions 1 to n in collection order.
					for (int j = 0; j < parameters.Size(); j++)
					{
						AddQueryParameter(command, parameters.Get(j), j + 1);
					}
				}
			}
			if (query.GetCommandType() == 4 || query.GetQuery().IsStoredProcedure())
			{
				// The command is handed over without being executed in this method, together with
				// the parameters for reading output values.
				return new StoredProcResultSet(command, parameters, this);
			}
			// These statement kinds run through ExecuteNonQuery. The command is disposed and
			// cleared in finally whether or not execution succeeds, and a failure is logged at
			// PrimaryStatus before being rethrown.
			if (query.GetQuery().GetStatementType() == StatementType.INSERT || query.GetQuery().GetStatementType() == StatementType.UPDATE || query.GetQuery().GetStatementType() == StatementType.UPSERT || query.GetQuery().GetStatementType() == StatementType.DELETE || query.GetQuery().GetStatementType() == StatementType.CREATE || query.GetQuery().GetStatementType() == StatementType.ALTERTABLE || query.GetQuery().GetStatementType() == StatementType.DROP || query.GetQuery().GetStatementType() == StatementType.REPLICATE || query.GetQuery().GetStatementType() == StatementType.CACHE || query.GetQuery().GetStatementType() == StatementType.CHECKCACHE)
			{
				int rowsAffected = 0;
				try
				{
					rowsAffected = command.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Log(StringUtil.Format("Failed to execute {0}, {1}.", new string[] { sql, StringUtil.GetExceptionMessage(ex) }), PrimaryStatus);
					throw ex;
				}
				finally
				{
					if (command != null)
					{
						try
						{
							command.Dispose();
						}
						catch (Exception ex2)
						{
							Log(StringUtil.Format("Failed to close statement {0}, {1}.", new string[] { sql, StringUtil.GetExceptionMessage(ex2) }), PrimaryStatus);
						}
						command = null;
					}
				}
				IResultSet resultSet = null;
				// A follow-up select runs only when a parsed statement exists, auto-commit is on,
				// no transaction is open and "ignorequeryafterupdate" is not true.
				// UpdateLastResultSet returns null for other statement kinds and on failure, which
				// falls back to an EmptyResultSet carrying the affected row count.
				if (query.GetQuery().GetStatement() != null && AutoCommit && transaction == null && !StringUtil.ParseBool(GetConnectionProperty("ignorequeryafterupdate"), false))
				{
					resultSet = UpdateLastResultSet(query, parameters);
				}
				Log(StringUtil.Format("Succeed to execute {0}, RowsAffected: {1}.", new string[] { sql, rowsAffected.ToString() ?? "" }), LogLevel);
				if (resultSet != null)
				{
					return resultSet;
				}
				return new EmptyResultSet(rowsAffected);
			}
			// Every other statement reads rows. A null reader gives an EmptyResultSet with -1, and
			// the reader result also records -1 as its affected count.
			DbDataReader dataReader = command.ExecuteReader((CommandBehavior)behavior);
			if (dataReader == null)
			{
				return new EmptyResultSet(-1);
			}
			Log(StringUtil.Format("Succeed to execute {0}.", new string[] { sql }), LogLevel);
			return new SingleResultSet(command, dataReader, query.GetQuery().GetStatement(), -1, this);
		}

		public IResultSet PrepareQuery(SQLQuery query)
		{
			return null;
		}

		public virtual ResultTable Transform(IResultSet results, SqlTable table, ResultOptions options)
		{
			// The transformer is created on first use and reused after that.
			if (rowTransformer == null)
			{
				rowTransformer = CreateProcessorFactory();
			}
			DbOption dbOption = GetDbOption();
			// BulkMode is true when no SQL capability string is set or when it contains
			// "bulkdelete" for action 4, or "bulkinsert" otherwise, ignoring case.
			if (options.HasAction(4))
			{
				options.BulkMode = dbOption.SqlCap == null || StringUtil.IndexOfIgnoreCase(dbOption.SqlCap, "bulkdelete") > -1;
			}
			else
			{
				options.BulkMode = dbOption.SqlCap == null || StringUtil.IndexOfIgnoreCase(dbOption.SqlCap, "bulkinsert") > -1;
			}
			// The cast requires CreateProcessorFactory to return a TableSynchronizer. Its
			// DefaultMode is the write mode used when options.WriteMode is 0.
			ValidateTransferMode(((TableSynchronizer)rowTransformer).DefaultMode, options);
			return rowTransformer.Transform(results, table, options);
		}

		public bool GetAutoCommit()
		{
			// Reports false while a transaction is open, even if the AutoCommit flag is set.
			return AutoCommit && transaction == null;
		}

		public void SetAutoCommit(bool autoCommit)
		{
			EnsureOpen();
			// Only the flag changes; an open transaction is untouched. The flag decides commit or
			// rollback in Disconnect and allows the follow-up select after writes in ExecuteQuery.
			AutoCommit = autoCommit;
		}

		public void BeginTransaction()
		{
			EnsureOpen();
			Log("Invoking beginTransaction. SQL: ", LogLevel);
			// isolationLevel starts at -1, which is IsolationLevel.Unspecified and leaves the
			// choice to the provider until SetIsolationLevel stores another value. Commands
			// created in ExecuteQuery and OpenReader attach this transaction.
			transaction = NativeConnection.BeginTransaction((IsolationLevel)isolationLevel);
		}

		public void CommitTransaction()
		{
			EnsureOpen();
			Log("Invoking commitTransaction. ", LogLevel);
			if (transaction != null)
			{
				transaction.Commit();
				transaction = null;
			}
		}

		public void RollbackTransaction()
		{
			EnsureOpen();
			Log("Invoking rollbackTransaction. ", LogLevel);
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
		}

		public int GetIsolationLevel()
		{
			EnsureOpen();
			if (transaction == null)
			{
				return isolationLevel;
			}
			// Outside a transaction, the stored level that the next BeginTransaction will use is
			// returned. Inside one, the level reported by the active transaction is returned.
			return (int)transaction.IsolationLevel;
		}

		public void SetIsolationLevel(int level)
		{
			EnsureOpen();
			isolationLevel = level;
		}

		public void Reset()
		{
		}

		public virtual DbOption GetDbOption()
		{
			// Built on first call with both capability strings null. Null capabilities make
			// SupportsDdl and SupportsDml report every operation as supported and make Transform
			// set BulkMode to true.
			if (DbOptions == null)
			{
				DbOptionBuilder dbOptionBuilder = new DbOptionBuilder();
				DbOptions = new DbOption(dbOptionBuilder);
				DbOptions.DDLCapabilities = null;
				DbOptions.DMLCapabilities = null;
			}
			return DbOptions;
		}

		public IDataAccess GetNext()
		{
			return null;
		}

		public FlagHolder Create()
		{
			if (SqlCache == null)
			{
				SqlCache = new FlagHolder();
			}
			return SqlCache;
		}

		public void SetConnectionInterceptor(IVisitor interceptor)
		{
			connectionInterceptor = interceptor;
		}

		/// <summary>
		/// Throws when no IDataConnection was given. Otherwise it reconnects with autoCommit false
		/// whenever NativeConnection is null, so it also recovers after Disconnect.
		/// </summary>
		public void EnsureOpen()
		{
			if (Connection == null)
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' connection is not opened", new object[] { GetProviderName() });
			}
			if (NativeConnection == null)
			{
				EnsureConnection(false);
			}
		}

		/// <summary>
		/// The default returns an empty key list; overrides feed GetColumns, which marks a column
		/// as a key by membership in this list.
		/// </summary>
		public virtual ItemList<string> GetColumnNames(string catalog, string schema, string table)
		{
			return new ItemList<string>();
		}

		public DbConnection GetNativeConnection()
		{
			return NativeConnection;
		}

		public ProviderBase GetQueryProcessor()
		{
			return QueryProcessor;
		}

		/// <summary>
		/// The flags are consumed one bit at a time; each set bit needs its keyword as a
		/// case-insensitive substring of DDLCapabilities, and the loop stops at the first miss. A
		/// bit above 4 returns false, and flags of 0 return true. For example, flags 5 with
		/// "CREATE,ALTER" pass CREATE, clear bit 1, then fail on DROP and return false.
		/// </summary>
		public bool SupportsDdl(int flags)
		{
			DbOption dbOption = GetDbOption();
			if (dbOption.DDLCapabilities == null)
			{
				return true;
			}
			bool supported = true;
			while (supported && flags > 0)
			{
				if ((flags & 1) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DDLCapabilities, "CREATE") > -1;
					flags &= -2;
					continue;
				}
				if ((flags & 2) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DDLCapabilities, "ALTER") > -1;
					flags &= -3;
					continue;
				}
				if ((flags & 4) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DDLCapabilities, "DROP") > -1;
					flags &= -5;
					continue;
				}
				return false;
			}
			return supported;
		}

		/// <summary>
		/// Same scheme over five bits: 1 INSERT, 2 UPDATE, 4 DELETE, 8 UPSERT and 16 MERGE, with
		/// any higher bit returning false. For example, flags 9 against "INSERT,UPDATE" find
		/// INSERT, then miss UPSERT, and return false.
		/// </summary>
		public bool SupportsDml(int flags)
		{
			DbOption dbOption = GetDbOption();
			if (dbOption.DMLCapabilities == null)
			{
				return true;
			}
			bool supported = true;
			while (supported && flags > 0)
			{
				if ((flags & 1) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DMLCapabilities, "INSERT") > -1;
					flags &= -2;
					continue;
				}
				if ((flags & 2) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DMLCapabilities, "UPDATE") > -1;
					flags &= -3;
					continue;
				}
				if ((flags & 4) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DMLCapabilities, "DELETE") > -1;
					flags &= -5;
					continue;
				}
				if ((flags & 8) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DMLCapabilities, "UPSERT") > -1;
					flags &= -9;
					continue;
				}
				if ((flags & 0x10) > 0)
				{
					supported = StringUtil.IndexOfIgnoreCase(dbOption.DMLCapabilities, "MERGE") > -1;
					flags &= -17;
					continue;
				}
				return false;
			}
			return supported;
		}

		/// <summary>
		/// The merge, temp-table and upsert-statement operations here all throw DialectException
		/// unless a subclass overrides them.
		/// </summary>
		public virtual void MergeTempTable(SqlTable table, SqlTable tempTable)
		{
			throw new DialectException(ErrorMessages6.FormatMessage("The merge operation is not supported in {0} data base.", new object[] { GetProviderName() }));
		}

		public virtual SqlTable CreateTempTable(SqlTable table, SqlTable tempTable, bool withData)
		{
			throw new DialectException(ErrorMessages6.FormatMessage("The create temp table operation is not supported in {0} data base.", new object[] { GetProviderName() }));
		}

		public virtual DbCommand BuildReplaceCommand(SqlTable table, ColumnInfo[] columns, out DataTable dataTable)
		{
			throw new DialectException(ErrorMessages6.FormatMessage("'{0}' operation is not supported in '{1}' database.", new object[] { "Prepare Upsert Statement", GetProviderName() }));
		}

		public virtual void AddRow(DataTable dataTable, ColumnInfo[] columns, object[] values)
		{
			throw new DialectException(ErrorMessages6.FormatMessage("'{0}' operation is not supported in '{1}' database.", new object[] { "Set Upsert Statement Parameters", GetProviderName() }));
		}

		/// <summary>
		/// The statement is run through the DDL modifier, rebuilt with a clone of RebuildSettings
		/// that enables LIMIT and OFFSET, then parsed again and passed to the query processor for
		/// the final select text. Cloning keeps the shared settings unchanged for BuildTableName
		/// and later calls.
		/// </summary>
		public virtual string BuildStatementSql(SqlStatement statement)
		{
			SqlParser sqlParser = new SqlParser(statement);
			if (sqlModifier != null)
			{
				sqlModifier.Modify(sqlParser);
			}
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			RebuildOptions rebuildOptions = RebuildSettings.Clone();
			rebuildOptions.SetUseLimit(true);
			rebuildOptions.SetUseOffset(true);
			sqlBuilder.SetBuildOptions(rebuildOptions);
			sqlBuilder.SetStatement(sqlParser.GetStatement());
			string sqlString = sqlBuilder.Build();
			return QueryProcessor.BuildSelect(SqlParser.Parse(sqlString));
		}

		public void Log(string message, int level)
		{
			// Messages get a "[RealDB:<provider>] " prefix and an empty category. LogMessage
			// discards them when there is no connection or no logger.
			LogMessage(level, "", "[RealDB:" + GetProviderName() + "] " + message, null);
		}

		public void LogWithProvider(int level, string message, string[] args)
		{
			LogMessage(level, "RealDB", message, args);
		}

		public void LogMessage(int level, string category, string message, string[] args)
		{
			if (Connection != null && Connection.GetLogger() != null)
			{
				Connection.GetLogger().Log(level, category, message, args);
			}
		}

		/// <summary>
		/// Builds and runs a reader command with the open transaction, BindByName where available,
		/// the configured timeout and positional query parameters; the SQL is not rewritten. The
		/// command is not disposed here.
		/// </summary>
		protected internal RowReader OpenReader(string sql, QueryParameterCollection parameters)
		{
			DbCommand readerCommand = NativeConnection.CreateCommand();
			readerCommand.CommandText = sql;
			if (transaction != null)
			{
				readerCommand.Transaction = transaction;
			}
			PropertyInfo property = readerCommand.GetType().GetProperty("BindByName", BindingFlags.Instance | BindingFlags.Public);
			if (property != null)
			{
				property.SetValue(readerCommand, true);
			}
			SetCommandTimeout(readerCommand, commandTimeout);
			if (parameters != null && parameters.Size() > 0)
			{
				for (int i = 0; i < parameters.Size(); i++)
				{
					AddQueryParameter(readerCommand, parameters.Get(i), i + 1);
				}
			}
			return new RowReader(readerCommand.ExecuteReader());
		}

		/// <summary>
		/// ODBC connections expose tables and views as separate "Tables" and "Views" collections
		/// with three restrictions. Other providers filter "Tables" by a fourth restriction of
		/// "BASE TABLE" or "VIEW". The table-name restriction is null on every path.
		/// </summary>
		protected internal virtual TableInfo[] GetTables(string catalog, string schema, bool isTable)
		{
			RowReader reader;
			if (UseOdbc)
			{
				if (isTable)
				{
					reader = new RowReader(NativeConnection.GetSchema("Tables", new string[] { catalog, schema, null }));
				}
				else
				{
					reader = new RowReader(NativeConnection.GetSchema("Views", new string[] { catalog, schema, null }));
				}
			}
			else
			{
				reader = new RowReader(NativeConnection.GetSchema("Tables", new string[] { catalog, schema, null, isTable ? "BASE TABLE" : "VIEW" }));
			}
			return GetTableList(reader, catalog, schema, isTable);
		}

		/// <summary>
		/// The default ignores dataType and returns the raw provider value.
		/// </summary>
		protected internal virtual object ReadValue(IDataReader reader, int ordinal, int dataType)
		{
			return reader.GetValue(ordinal);
		}

		protected internal virtual RebuildOptions CreateRebuildSettings()
		{
			RebuildOptions options = QueryProcessor.GetRebuildOptions();
			// Identifier case flags come from connection properties with false as the default.
			// NormalizeIdentifier reads them.
			options.SetStoresLowercaseIdentifiers(StringUtil.ParseBool(GetConnectionProperty("StoresLowerCaseIdentifiers"), false));
			options.SetStoresUpperCaseIdentifiers(StringUtil.ParseBool(GetConnectionProperty("StoresUpperCaseIdentifiers"), false));
			if (UseOdbc)
			{
				// ODBC gets "?" as the parameter name pattern, so rebuilt SQL uses positional
				// markers.
				options.SetParaNamePattern("?");
			}
			return options;
		}

		protected internal virtual MetaInfo GetMetaInfo(IDataReader reader, int ordinal, SqlTable table)
		{
			DataTable schemaTable = reader.GetSchemaTable();
			DataRow row = schemaTable.Rows[ordinal];
			string catalogName = null;
			try
			{
				// The DataRow indexer throws for an absent column, so BaseCatalogName, TableName
				// and BaseTableName are read inside try blocks. The absent case leaves the earlier
				// value.
				catalogName = row["BaseCatalogName"] as string;
			}
			catch (Exception)
			{
			}
			string schemaName = row["BaseSchemaName"] as string;
			string tableName = null;
			string tableAlias = null;
			if (table == null)
			{
				try
				{
					tableName = row["TableName"] as string;
				}
				catch
				{
				}
				// When the BaseTableName column exists, its value replaces the TableName result,
				// even when it is null. The explicit table argument, when given, overrides both
				// and also supplies the alias.
				try
				{
					tableName = row["BaseTableName"] as string;
				}
				catch
				{
				}
			}
			else
			{
				tableName = table.GetName();
				tableAlias = table.GetAlias();
			}
			if (tableAlias == null)
			{
				tableAlias = tableName;
			}
			string columnName = row["ColumnName"] as string;
			// Optional schema-table columns are checked with Columns.IndexOf before reading. An
			// absent column or a DBNull value gives the default passed to ToBoolOrDefault or
			// ToIntOrDefault.
			bool isKey = schemaTable.Columns.IndexOf("IsKey") > -1 ? ToBoolOrDefault(row["IsKey"], false) : false;
			int dataType;
			// The CLR DataType wins when present; otherwise DataTypeName is mapped by name; with
			// neither, the column is treated as code 16, which GetTypeNameForCode names "string".
			if (DBNull.Value.Equals(row["DataType"]))
			{
				if (DBNull.Value.Equals(row["DataTypeName"]))
				{
					dataType = 16;
				}
				else
				{
					dataType = ToTypeCode((string)row["DataTypeName"]);
				}
			}
			else
			{
				dataType = ToTypeCode((Type)row["DataType"]);
			}
			string typeName = SqlMetadataHelper.MapCodeToTypeName(dataType);
			// Code 9 is labelled "UUID" whatever MapCodeToTypeName returns, matching
			// GetTypeNameForCode.
			if (dataType == 9)
			{
				typeName = "UUID";
			}
			ItemList<string> extraInfo = new ItemList<string>();
			extraInfo.Add("SystemDataType");
			extraInfo.Add(typeName);
			// A column is nullable by default unless it is a key, and the column name is used both
			// as the name and as its label.
			return new MetaInfo(
				schemaTable.Columns.IndexOf("Ordinal") > -1 ? ToIntOrDefault(row["Ordinal"], ordinal) : ordinal,
				catalogName,
				schemaName,
				tableName,
				tableAlias,
				columnName,
				columnName,
				dataType,
				0,
				schemaTable.Columns.IndexOf("ColumnSize") > -1 ? ToIntOrDefault(row["ColumnSize"], 0) : 0,
				schemaTable.Columns.IndexOf("NumericPrecision") > -1 ? ToIntOrDefault(row["NumericPrecision"], 0) : 0,
				schemaTable.Columns.IndexOf("NumericScale") > -1 ? ToIntOrDefault(row["NumericScale"], 0) : 0,
				false,
				false,
				false,
				schemaTable.Columns.IndexOf("IsNullable") > -1 ? ToBoolOrDefault(row["IsNullable"], !isKey) : !isKey,
				schemaTable.Columns.IndexOf("IsReadOnly") > -1 ? ToBoolOrDefault(row["IsReadOnly"], false) : false,
				isKey,
				schemaTable.Columns.IndexOf("IsAutoIncrement") > -1 ? ToBoolOrDefault(row["IsAutoIncrement"], false) : false,
				null,
				null,
				extraInfo);
		}

		protected internal virtual string NormalizeParameterName(string name)
		{
			return name;
		}

		/// <summary>
		/// Returns null for DBNull. Otherwise bytes are copied in 4096-byte chunks at growing
		/// offsets until GetBytes returns 0. For example, a 10000-byte value reads 4096, 4096 and
		/// 1808 bytes, then 0.
		/// </summary>
		protected internal byte[] ReadBinary(IDataReader reader, int ordinal)
		{
			if (reader.IsDBNull(ordinal))
			{
				return null;
			}
			MemoryStream stream = new MemoryStream();
			byte[] buffer = new byte[4096];
			long offset = 0L;
			long read = reader.GetBytes(ordinal, offset, buffer, 0, 4096);
			while (read > 0L)
			{
				stream.Write(buffer, 0, (int)read);
				offset += read;
				read = reader.GetBytes(ordinal, offset, buffer, 0, 4096);
			}
			return stream.ToArray();
		}

		protected internal virtual IResultSet ExecuteMetadataQuery(SqlParser parser, QueryParameterCollection parameters, int behavior)
		{
			// Only the shape "SELECT * FROM sys_datatypes" is served: a select on one plain table
			// with no nested query or join and exactly one wildcard column. Any other shape, or
			// any other table name, throws.
			SqlQueryStatement @select = parser.GetSelect();
			if (@select == null)
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' metadata query does not support. Such as SELECT * FROM sys_datatypes.", new object[] { parser.GetOriginal() });
			}
			SqlTable table = @select.GetTable();
			if (table.IsNestedQueryTable() || table.GetJoin() != null)
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' metadata query does not support. Such as SELECT * FROM sys_datatypes.", new object[] { parser.GetOriginal() });
			}
			SqlCollection<SqlColumn> columns = @select.GetColumns();
			if (columns.Size() != 1)
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' metadata query does not support. Such as SELECT * FROM sys_datatypes.", new object[] { parser.GetOriginal() });
			}
			if (columns.Get(0) as SqlWildcardColumn == null)
			{
				throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' metadata query does not support. Such as SELECT * FROM sys_datatypes.", new object[] { parser.GetOriginal() });
			}
			if (StringUtil.EqualsIgnoreCase(table.GetName(), "sys_datatypes"))
			{
				return BuildTypeInfoResultSet(dataTypes);
			}
			throw ErrorMessages6.CreateException(GetProviderName(), "The '{0}' system table does not support.", new object[] { table.GetName() });
		}

		/// <summary>
		/// Builds twelve type entries, rebuilt on each EnsureConnection, that back both the
		/// sys_datatypes result and FindTypeInfos. BINARY is the only entry with IsFixed false, and
		/// DECIMAL is the only entry with NoScale false and default precision and scale set.
		/// </summary>
		protected internal virtual ObjectList3 BuildTypeInfoList()
		{
			ObjectList3 typeInfos = new ObjectList3();
			typeInfos.Add(CreateTypeInfo("VARCHAR", 16, 4000, "VARCHAR", null, "VARCHAR", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("BIT", 3, 1, "BIT", null, "BIT", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("BINARY", 1, int.MaxValue, "BINARY({0})", "length", "BINARY", false, true, null, null));
			typeInfos.Add(CreateTypeInfo("BIGINT", 12, 19, "BIGINT", null, "BIGINT", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("INTEGER", 11, 10, "INTEGER", null, "INTEGER", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("SMALLINT", 10, 5, "SMALLINT", null, "SMALLINT", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("FLOAT", 15, 24, "FLOAT", null, "FLOAT", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("DOUBLE", 8, 53, "DOUBLE", null, "DOUBLE", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("DECIMAL", 7, 38, "DECIMAL({0},{1})", "precision, scale", "DECIMAL", true, false, "38", "0"));
			typeInfos.Add(CreateTypeInfo("DATE", 5, 3, "DATE", null, "DATE", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("TIME", 17, 5, "TIME", null, "TIME", true, true, null, null));
			typeInfos.Add(CreateTypeInfo("TIMESTAMP", 6, 8, "TIMESTAMP", null, "TIMESTAMP", true, true, null, null));
			return typeInfos;
		}

		/// <summary>
		/// The arguments map to properties in order. maximumScale is stored as DefaultPrecision,
		/// which GetTypeDefinitionParts reads as the maximum scale, and minimumScale is stored as
		/// DefaultScale.
		/// </summary>
		private static ProviderSettings CreateTypeInfo(string typeName, int typeCode, int columnSize, string createFormat, string createParameters, string dataTypeName, bool useDefaultLength, bool useDefaultPrecision, string maximumScale, string minimumScale)
		{
			ProviderSettings typeInfo = new ProviderSettings();
			typeInfo.TypeName = typeName;
			typeInfo.DataType = typeCode;
			typeInfo.MaxSize = columnSize;
			typeInfo.CreateFormat = createFormat;
			typeInfo.CreateParams = createParameters;
			typeInfo.StandardTypeName = dataTypeName;
			typeInfo.IsFixed = useDefaultLength;
			typeInfo.NoScale = useDefaultPrecision;
			typeInfo.DefaultPrecision = maximumScale;
			typeInfo.DefaultScale = minimumScale;
			return typeInfo;
		}

		protected internal virtual void AddParameter(DbCommand cmd, int index, string name, int dbType, object value, int direction)
		{
			DbParameter dbParameter = cmd.CreateParameter();
			dbParameter.ParameterName = NormalizeParameterName(name);
			dbParameter.DbType = (DbType)dbType;
			cmd.Parameters.Add(dbParameter);
			// Direction codes follow ToQueryDirection: 0 sends only a value, with null sent as
			// DBNull.Value; 1 is output, or ReturnValue when named RETURN_VALUE; 2 is input-output
			// and gets both. For code 0 and other codes the method returns early, so the direction
			// stays the DbParameter default and any other code sends no value.
			if (direction == 0 || direction == 2)
			{
				if (value == null)
				{
					dbParameter.Value = DBNull.Value;
				}
				else
				{
					dbParameter.Value = value;
				}
			}
			if (direction != 1 && direction != 2)
			{
				return;
			}
			if ("RETURN_VALUE".Equals(name) && direction == 1)
			{
				dbParameter.Direction = ParameterDirection.ReturnValue;
			}
			else if (direction == 2)
			{
				dbParameter.Direction = ParameterDirection.InputOutput;
			}
			else
			{
				dbParameter.Direction = ParameterDirection.Output;
			}
		}

		/// <summary>
		/// The name is mapped with GetTypeCodeByName, where unknown names give 16, and every list
		/// entry with that code is returned. For example, "INT" gives 11 and returns the INTEGER
		/// entry. dataTypes must already be built by EnsureConnection.
		/// </summary>
		protected internal ObjectList3 FindTypeInfos(string typeName)
		{
			int dataType = GetTypeCodeByName(typeName);
			ObjectList3 typeInfos = new ObjectList3();
			for (int i = 0; i < dataTypes.Size(); i++)
			{
				ProviderSettings typeInfo = (ProviderSettings)dataTypes.Get(i);
				if (typeInfo.DataType == dataType)
				{
					typeInfos.Add(typeInfo);
				}
			}
			return typeInfos;
		}

		protected internal object ConvertValueForDbType(QueryParameter parameter, int dataType)
		{
			// A null parameter or null original value returns null, which AddParameter sends as
			// DBNull.Value.
			if (parameter == null || parameter.GetOriginalValue() == null)
			{
				return null;
			}
			object value = parameter.GetOriginalValue();
			int options = 0;
			if (StringUtil.ParseBool(GetConnectionProperty("ReplaceInvalidDatesWithNull"), false))
			{
				options = NullDateValue;
			}
			value = ConvertParameterValue(value, dataType, options);
			// The switch then coerces the value by type code. Codes 5, 9 and 17 pass through
			// unchanged, and any code not listed throws.
			switch (dataType)
			{
			// A non-bool value is re-read from the parameter's string form with a false default.
			case 3:
				if (!(value is bool))
				{
					value = StringUtil.ParseBool(parameter.GetValueAsString(), false);
				}
				break;
			case 1:
				if (!(value is byte[]))
				{
					throw CreateException("The value of parameter '" + parameter.GetName() + "' is not a valid binaray data.");
				}
				break;
			case 13:
				if (!(value is byte[]))
				{
					throw CreateException("The value of parameter '" + parameter.GetName() + "' is not a valid blob data.");
				}
				break;
			// A long is taken as DateTime ticks and returned at once, skipping the remaining
			// checks.
			case 6:
				if (value is long)
				{
					return new DateTime((long)value);
				}
				break;
			case 15:
				if (!(value is float))
				{
					string floatText = parameter.GetValueAsString();
					// Empty text becomes null. Other text goes through StringUtil.ParseFloat with a
					// fallback of 0.
					value = (StringUtil.IsNullOrEmpty(floatText) ? null : ((object)StringUtil.ParseFloat(floatText, 0f)));
				}
				break;
			// Codes 7 and 8 accept a double, and code 7 also accepts a decimal. Other values are
			// parsed from text as double with a 0 fallback, and empty text gives null.
			case 7:
			case 8:
				if (!(value is double) && !(dataType == 7 && value is decimal))
				{
					string doubleText = parameter.GetValueAsString();
					value = (StringUtil.IsNullOrEmpty(doubleText) ? null : ((object)StringUtil.ParseDouble(doubleText, 0d)));
				}
				break;
			// Example: true becomes 1, the text "42" becomes 42, and empty text becomes null.
			case 11:
				if (!(value is int))
				{
					if (value is bool)
					{
						value = (((bool)value) ? 1 : 0);
						break;
					}
					string intText = parameter.GetValueAsString();
					value = (StringUtil.IsNullOrEmpty(intText) ? null : ((object)StringUtil.ParseInt(intText, 0)));
				}
				break;
			case 12:
				if (!(value is int) && !(value is long))
				{
					string longText = parameter.GetValueAsString();
					// Unlike the other numeric cases, this uses long.Parse, so non-numeric text
					// throws FormatException instead of falling back to 0.
					value = (StringUtil.IsNullOrEmpty(longText) ? null : ((object)long.Parse(longText)));
				}
				break;
			case 2:
			case 10:
				if (!(value is short))
				{
					string shortText = parameter.GetValueAsString();
					// The parsed result is an int, not a short, so a string value reaches the
					// parameter as an int.
					value = (StringUtil.IsNullOrEmpty(shortText) ? null : ((object)StringUtil.ParseInt(shortText, 0)));
				}
				break;
			case 16:
				// For code 16 the string form of the parameter replaces whatever
				// ConvertParameterValue produced.
				value = parameter.GetValueAsString();
				break;
			default:
				throw CreateException("Does not support data type: " + parameter.GetDataType() + ".");
			case 5:
			case 9:
			case 17:
				break;
			}
			return value;
		}

		protected internal IResultSet UpdateLastResultSet(SQLQuery query, QueryParameterCollection parameters)
		{
			Log("Invoking updateLastResultSet. ", LogLevel);
			SqlTable table = query.GetQuery().GetStatement().GetTable();
			try
			{
				// After an INSERT, the first auto-increment column from GetColumns is looked up,
				// and the identity SQL from GetIdentityValueSql, when non-empty, runs as a plain
				// query of type 1. That query is a select, so ExecuteQuery does not come back into
				// this method for it.
				if (query.GetQuery().GetInsert() != null)
				{
					ColumnInfo[] columns = GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
					string identityColumn = null;
					for (int i = 0; columns != null && i < columns.Length; i++)
					{
						if (columns[i].GetIsAutoIncrement())
						{
							identityColumn = columns[i].GetColumnName();
							break;
						}
					}
					if (!StringUtil.IsNullOrEmpty(identityColumn))
					{
						string sqlString = GetIdentityValueSql(identityColumn, table.GetCatalog(), table.GetSchema(), table.GetName());
						Log("getIdentityValueSql: " + sqlString, LogLevel);
						if (!StringUtil.IsNullOrEmpty(sqlString))
						{
							return ExecuteQuery(new SQLQuery(SqlParser.Parse(sqlString), 1), null, 0);
						}
					}
				}
				else if (query.GetQuery().GetUpdate() != null)
				{
					// After an UPDATE, a "SELECT *" over the same table and criteria is built. The
					// supplied parameters are first bound into the parsed statement, and
					// SetResolveParameterValues writes the values into the SQL text, so the select
					// runs without parameters.
					SqlStatement update = query.GetQuery().GetUpdate();
					SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder(QueryProcessor.GetDialect());
					RebuildOptions rebuildOptions = RebuildSettings.Clone();
					rebuildOptions.SetResolveParameterValues(true);
					sqlBuilder.SetBuildOptions(rebuildOptions);
					sqlBuilder.SetStatement(new SqlSelectStatement(sqlBuilder.GetDialectProcessor()));
					ProviderHelper.BindStatementParameters(query.GetQuery(), parameters, DataAccessRegistry.OptionBuilder.GetConfigAsString(EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
					SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
					sqlCollection.Add(new SqlWildcardColumn());
					sqlBuilder.SetColumns(sqlCollection);
					sqlBuilder.SetCriteria(update.GetCriteria());
					sqlBuilder.SetTable(update.GetTable());
					Log("Select SQL: " + sqlBuilder.Build(), LogLevel);
					return ExecuteQuery(new SQLQuery(SqlParser.Parse(sqlBuilder.Build()), 1), null, 0);
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged at level 4 and swallowed. Null is returned, so
				// ExecuteQuery falls back to the row-count result.
				LogMessage(4, "[Update LastResultSet]", "Getting \"{0}\" LastResultSet is failed. Error:{1}", new string[] { table.GetFullName(), StringUtil.GetExceptionMessage(ex) });
			}
			return null;
		}

		/// <summary>
		/// Runs a statement only for its effect and closes the result set even on success. If
		/// ExecuteQuery throws, there is nothing to close and the exception propagates.
		/// </summary>
		protected internal void ExecuteAndClose(SQLQuery query, QueryParameterCollection parameters, int behavior)
		{
			IResultSet resultSet = null;
			try
			{
				resultSet = ExecuteQuery(query, parameters, behavior);
			}
			finally
			{
				if (resultSet != null)
				{
					resultSet.Close();
				}
			}
		}

		private QueryParameterCollection ResolveProcedureParameters(string sql, QueryParameterCollection parameters)
		{
			string catalog = null;
			string schema = null;
			string procedure = null;
			// Parts 0, 1 and 2 are catalog, schema and procedure, and null parts leave the
			// restriction null.
			string[] parts = ExpressionParser.ParseProcedureName(new SqlTokenizer(sql));
			if (parts[0] != null)
			{
				catalog = parts[0];
			}
			if (parts[1] != null)
			{
				schema = parts[1];
			}
			if (parts[2] != null)
			{
				procedure = parts[2];
			}
			SpParameterInfo[] procedureParameters = GetProcedureParameters(catalog, schema, procedure);
			// Parameters bind by position only when every supplied parameter is unnamed; a single
			// name switches to case-insensitive name matching through FindParameter.
			bool byPosition = true;
			if (parameters != null)
			{
				foreach (QueryParameter item in parameters)
				{
					if (!StringUtil.IsNullOrEmpty(item.GetName()))
					{
						byPosition = false;
						break;
					}
				}
			}
			bool hasReturnValue = false;
			if (procedureParameters.Length != 0)
			{
				// A leading RETURN_VALUE with metadata type 5 shifts positional binding by one, so
				// the first supplied value goes to the first real parameter.
				hasReturnValue = StringUtil.EqualsIgnoreCase(procedureParameters[0].GetParameterName(), "RETURN_VALUE") && procedureParameters[0].GetParamType() == 5;
			}
			QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
			// The result follows metadata order, and only types 1 and 2 take supplied values. For
			// example, metadata [RETURN_VALUE(5), @a(1), @b(4)] with unnamed [10] gives
			// RETURN_VALUE with no value and direction 1, @a with 10 and direction 0, and @b with
			// no value and direction 1.
			for (int i = 0; i < procedureParameters.Length; i++)
			{
				SpParameterInfo spParameterInfo = procedureParameters[i];
				object value = null;
				if (spParameterInfo.GetParamType() == 2 || spParameterInfo.GetParamType() == 1)
				{
					QueryParameter queryParameter;
					if (byPosition)
					{
						int position = i;
						if (hasReturnValue)
						{
							position = i - 1;
						}
						queryParameter = ((position < 0 || parameters == null || position >= parameters.Size()) ? null : parameters.Get(position));
					}
					else
					{
						queryParameter = FindParameter(parameters, spParameterInfo.GetParameterName());
					}
					value = ((queryParameter == null) ? null : queryParameter.GetOriginalValue());
				}
				QueryParameter resolved = new QueryParameter(spParameterInfo.GetParameterName(), value);
				resolved.SetDirection(ToQueryDirection(spParameterInfo.GetParamType()));
				resolved.SetDataType(spParameterInfo.GetDataType());
				queryParameterCollection.Add(resolved);
			}
			// A caller-supplied RETURN_VALUE with direction 1 is appended at the end of the
			// resolved collection.
			QueryParameter returnParameter = FindParameter(parameters, "RETURN_VALUE");
			if (returnParameter != null && returnParameter.GetDirection() == 1)
			{
				queryParameterCollection.Add(returnParameter);
			}
			return queryParameterCollection;
		}

		private QueryParameter FindParameter(QueryParameterCollection parameters, string name)
		{
			// Returns the first case-insensitive name match, or null for a null collection or no
			// match.
			for (int i = 0; parameters != null && i < parameters.Size(); i++)
			{
				QueryParameter queryParameter = parameters.Get(i);
				if (StringUtil.EqualsIgnoreCase(queryParameter.GetName(), name))
				{
					return queryParameter;
				}
			}
			return null;
		}

		protected internal MirorelException CreateException(string message)
		{
			return new MirorelException(GetProviderName() + "DataAccess", message);
		}

		protected internal void LogConnectionInfo()
		{
			if (Connection == null || Connection.GetLogger() == null)
			{
				return;
			}
			// Uses the first row of the "DataSourceInformation" schema collection. A failure is
			// only logged, so connecting never fails because of this step.
			try
			{
				DataTable schema = NativeConnection.GetSchema("DataSourceInformation");
				LogMessage(LogLevel, "", "RealDB Connected. Driver Name: '{0}', Driver Version: '{1}'", new string[] { schema.Rows[0]["DataSourceProductName"].ToString(), schema.Rows[0]["DataSourceProductVersion"].ToString() });
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel, "", "It's failure to get the driver information. " + StringUtil.GetExceptionMessage(ex), null);
			}
		}

		/// <summary>
		/// Each row holds the ten entry values in the order TypeName, DataType, MaxSize,
		/// CreateFormat, CreateParams, StandardTypeName, IsFixed, NoScale, DefaultPrecision and
		/// DefaultScale. That is the order handed to DataTypeInfo.BuildResultSet with
		/// DataTypeDescriptors.
		/// </summary>
		private IResultSet BuildTypeInfoResultSet(ObjectList3 typeInfos)
		{
			ObjectList3 rows = new ObjectList3();
			for (int i = 0; i < typeInfos.Size(); i++)
			{
				ProviderSettings typeInfo = (ProviderSettings)typeInfos.Get(i);
				ObjectList3 row = new ObjectList3();
				row.Add(typeInfo.TypeName);
				row.Add(typeInfo.DataType);
				row.Add(typeInfo.MaxSize);
				row.Add(typeInfo.CreateFormat);
				row.Add(typeInfo.CreateParams);
				row.Add(typeInfo.StandardTypeName);
				row.Add(typeInfo.IsFixed);
				row.Add(typeInfo.NoScale);
				row.Add(typeInfo.DefaultPrecision);
				row.Add(typeInfo.DefaultScale);
				rows.Add(row);
			}
			return DataTypeInfo.BuildResultSet(DataTypeInfo.DataTypeDescriptors, rows);
		}

		/// <summary>
		/// Returns [type name, first argument, second argument], with "" for unused slots. Numeric
		/// types use precision and scale when CreateParams names them; other types use a length.
		/// VARCHAR, whose CreateParams is null, gives ["VARCHAR", "", ""].
		/// </summary>
		protected internal static string[] GetTypeDefinitionParts(ProviderSettings typeInfo, string precision, string scale)
		{
			string[] parts = null;
			if (IsNumericTypeCode(typeInfo.DataType))
			{
				bool hasPrecision = false;
				bool hasScale = false;
				if (!StringUtil.IsNullOrEmpty(typeInfo.CreateParams) && typeInfo.CreateParams.Contains("precision"))
				{
					hasPrecision = true;
					if (typeInfo.CreateParams.Contains("scale"))
					{
						hasScale = true;
					}
				}
				int maxPrecision = typeInfo.MaxSize;
				int maxScale = StringUtil.ParseInt(typeInfo.DefaultPrecision, -1);
				int precisionValue = StringUtil.ParseInt(precision, -1);
				int scaleValue = StringUtil.ParseInt(scale, -1);
				// With NoScale set, the requested values are ignored: precision becomes MaxSize
				// and scale becomes the parsed DefaultPrecision, or -1.
				if (typeInfo.NoScale)
				{
					precisionValue = maxPrecision;
					scaleValue = maxScale;
				}
				else
				{
					// Clamping for the DECIMAL entry (max 38, max scale 38): precision "50" with
					// scale "4" gives ["DECIMAL", "38", "4"], and precision "10" with scale "12"
					// caps the scale at the precision, giving ["DECIMAL", "10", "10"].
					if (precisionValue < 1 || precisionValue > maxPrecision)
					{
						precisionValue = maxPrecision;
					}
					if (scaleValue < 0)
					{
						scaleValue = 0;
					}
					if (scaleValue > maxScale)
					{
						scaleValue = maxScale;
					}
					if (scaleValue > precisionValue)
					{
						scaleValue = precisionValue;
					}
				}
				if (hasPrecision && hasScale)
				{
					parts = new string[2]
					{
						string.Concat(precisionValue),
						string.Concat(scaleValue)
					};
				}
				else if (hasPrecision)
				{
					parts = new string[1] { string.Concat(precisionValue) };
				}
			}
			else
			{
				bool hasLength = false;
				bool hasMaxLength = false;
				if (!StringUtil.IsNullOrEmpty(typeInfo.CreateParams))
				{
					if (typeInfo.CreateParams.Contains("max length"))
					{
						hasMaxLength = true;
					}
					else if (typeInfo.CreateParams.Contains("length"))
					{
						hasLength = true;
					}
				}
				// A fixed type with "max length" gets "max", and one with "length" gets its
				// MaxSize. A non-fixed type with "length", such as BINARY, takes the requested
				// length, so "16" gives "16", while a value below 1 or unparseable gives MaxSize
				// as text.
				if (typeInfo.IsFixed)
				{
					if (hasMaxLength)
					{
						parts = new string[1] { "max" };
					}
					else if (hasLength)
					{
						parts = new string[1] { string.Concat(typeInfo.MaxSize) };
					}
				}
				else if (hasLength)
				{
					int length = StringUtil.ParseInt(precision, -1);
					if (length < 1)
					{
						parts = new string[1] { string.Concat(typeInfo.MaxSize) };
					}
					else
					{
						parts = new string[1] { string.Concat(length) };
					}
				}
			}
			if (parts == null || parts.Length == 0)
			{
				return new string[3] { typeInfo.TypeName, "", "" };
			}
			if (parts.Length == 1)
			{
				return new string[3] { typeInfo.TypeName, parts[0], "" };
			}
			return new string[3] { typeInfo.TypeName, parts[0], parts[1] };
		}

		/// <summary>
		/// Maps the type names of BuildTypeInfoList, plus "INT", to codes without case sensitivity.
		/// VARCHAR and every unknown name give 16.
		/// </summary>
		protected internal static int GetTypeCodeByName(string typeName)
		{
			if (StringUtil.EqualsIgnoreCase(typeName, "BINARY"))
			{
				return 1;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "BIT"))
			{
				return 3;
			}
			// DATE and TIMESTAMP are checked before TIME. The comparison goes through
			// StringUtil.EqualsIgnoreCase, so the order keeps each name on its own branch.
			if (StringUtil.EqualsIgnoreCase(typeName, "DATE"))
			{
				return 5;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "TIMESTAMP"))
			{
				return 6;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "TIME"))
			{
				return 17;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "DECIMAL"))
			{
				return 7;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "DOUBLE"))
			{
				return 8;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "SMALLINT"))
			{
				return 10;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "INTEGER") || StringUtil.EqualsIgnoreCase(typeName, "INT"))
			{
				return 11;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "BIGINT"))
			{
				return 12;
			}
			if (StringUtil.EqualsIgnoreCase(typeName, "FLOAT"))
			{
				return 15;
			}
			StringUtil.EqualsIgnoreCase(typeName, "VARCHAR");
			return 16;
		}

		/// <summary>
		/// These helpers treat null and DBNull as absent and return the default. Any other value
		/// goes to System.Convert, which throws on values it cannot convert.
		/// </summary>
		public static int ToIntOrDefault(object value, int defaultValue)
		{
			if (value == null || value == DBNull.Value)
			{
				return defaultValue;
			}
			return Convert.ToInt32(value);
		}

		public static bool ToBoolOrDefault(object value, bool defaultValue)
		{
			if (value == null || value == DBNull.Value)
			{
				return defaultValue;
			}
			return Convert.ToBoolean(value);
		}

		public static string ToStringOrDefault(object value, string defaultValue)
		{
			if (value == null || value == DBNull.Value)
			{
				return defaultValue;
			}
			return Convert.ToString(value);
		}

		/// <summary>
		/// Gives the lowercase label for each code; "UUID" stays uppercase. GetColumnInfo and
		/// GetProcedureParameterInfo store it as the system data type, and codes with no case give
		/// "".
		/// </summary>
		public static string GetTypeNameForCode(int typeCode)
		{
			switch (typeCode)
			{
			case 1:
				return "binary";
			case 3:
				return "boolean";
			case 5:
				return "date";
			case 6:
				return "datetime";
			case 7:
				return "decimal";
			case 8:
				return "double";
			case 2:
				return "tinyint";
			case 10:
				return "smallint";
			case 11:
				return "integer";
			case 12:
				return "bigint";
			case 15:
				return "float";
			case 16:
				return "string";
			case 17:
				return "time";
			case 13:
				return "object";
			case 9:
				return "UUID";
			default:
				return "";
			}
		}

		protected internal static DateTime ConvertToDateTime(DateValue value, bool toUtc)
		{
			if (toUtc)
			{
				return value.ToUtc().GetDateTime();
			}
			return value.GetDateTime();
		}

		/// <summary>
		/// With asUtc set, a DateTime keeps its ticks and is only marked DateTimeKind.Utc, without
		/// converting the clock time. For example, a 10:00 value comes back as 10:00 UTC, and other
		/// values pass through.
		/// </summary>
		protected internal static object ReadValueUtc(IDataReader reader, int ordinal, bool asUtc)
		{
			if (asUtc)
			{
				object value = reader.GetValue(ordinal);
				if (value is DateTime)
				{
					return new DateTime(((DateTime)value).Ticks, DateTimeKind.Utc);
				}
				return value;
			}
			return reader.GetValue(ordinal);
		}

		protected internal string ResolveSqlText(SQLQuery query)
		{
			string sql = null;
			SqlParser parser = query.GetQuery();
			Log("Invoking resolveSQLText. SQL: " + parser.GetOriginal(), LogLevel);
			// For command type 4, the procedure name is parsed from the original text and rendered
			// through BuildTableName. Three parts give catalog, schema and name, two give schema
			// and name, and one gives the name alone.
			if (query.GetCommandType() == 4)
			{
				if (StringUtil.IsNullOrEmpty(sql))
				{
					sql = parser.GetOriginal();
				}
				string[] parts = ExpressionParser.ParseProcedureName(new SqlTokenizer(sql));
				SqlTable table;
				if (parts.Length == 3)
				{
					table = new SqlTable(parts[0], parts[1], parts[2]);
				}
				else if (parts.Length == 2)
				{
					table = new SqlTable((string)null, parts[0], parts[1], parts[1]);
				}
				else
				{
					table = new SqlTable((string)null, (string)null, parts[0], parts[0]);
				}
				sql = BuildTableName(table);
			}
			else if (parser.GetFailedParseException() == null)
			{
				if (parser.GetStatement() != null)
				{
					sql = BuildStatementSql(parser.GetStatement());
				}
				else
				{
					sql = parser.GetOriginal();
				}
			}
			else
			{
				sql = parser.GetOriginal();
			}
			Log("Success build query string. SQL:" + sql, LogLevel);
			return sql;
		}

		/// <summary>
		/// Upper case wins when both store flags are set. Trimming happens only together with a
		/// case change, and null or empty input is returned as given.
		/// </summary>
		protected internal string NormalizeIdentifier(string identifier)
		{
			if (!StringUtil.IsNullOrEmpty(identifier))
			{
				if (RebuildSettings.GetStoresUpperCaseIdentifiers())
				{
					identifier = identifier.Trim().ToUpper();
				}
				else if (RebuildSettings.GetStoresLowercaseIdentifiers())
				{
					identifier = identifier.Trim().ToLower();
				}
			}
			return identifier;
		}

		protected internal string GetConnectionProperty(string name)
		{
			if (Connection != null)
			{
				return Connection.GetConnectionProperty(name);
			}
			return null;
		}

		/// <summary>
		/// Collects distinct, non-empty catalog names in first-seen order. The reader is closed
		/// after a completed loop.
		/// </summary>
		protected internal string[] GetCatalogNames(RowReader reader)
		{
			ItemList<string> catalogs = new ItemList<string>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					string catalogName = GetCatalogName2(reader);
					if (!StringUtil.IsNullOrEmpty(catalogName) && !catalogs.Contains(catalogName))
					{
						Log(StringUtil.Format("CatalogInfo Catalog:{0}", new string[] { catalogName }), LogLevel);
						catalogs.Add(catalogName);
					}
				}
				reader.Close();
			}
			Log("Success getCatalogs. CatalogCount:" + catalogs.Size(), LogLevel);
			return catalogs.ToArray(typeof(string));
		}

		protected internal SchemaInfo[] GetSchemas2(RowReader reader, string catalog)
		{
			ItemList<SchemaInfo> schemas = new ItemList<SchemaInfo>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					// Duplicates are detected by a case-insensitive match on both catalog and
					// schema. The log line is written when a duplicate is found, and that
					// duplicate is not added.
					SchemaInfo schemaInfo = GetSchemaInfo(reader, catalog);
					if (schemaInfo != null)
					{
						bool exists = false;
						for (int i = 0; i < schemas.Size(); i++)
						{
							SchemaInfo existing = schemas.Get(i);
							if (StringUtil.EqualsIgnoreCase(schemaInfo.GetCatalogName(), existing.GetCatalogName()) && StringUtil.EqualsIgnoreCase(schemaInfo.GetSchemaName(), existing.GetSchemaName()))
							{
								Log(StringUtil.Format("SchemaInfo Catalog:{0}, Schema:{1}", new string[] { schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName() }), LogLevel);
								exists = true;
							}
						}
						if (!exists)
						{
							schemas.Add(schemaInfo);
						}
					}
				}
				reader.Close();
			}
			Log("Success getSchemas. SchemaCount:" + schemas.Size(), LogLevel);
			return schemas.ToArray(typeof(SchemaInfo));
		}

		protected internal TableInfo[] GetTableList(RowReader reader, string catalog, string schema, bool isTable)
		{
			Log(StringUtil.Format("Invoking getTables({0}, {1}, {2})", new string[] { catalog, schema, isTable.ToString() ?? "" }), LogLevel);
			ItemList<TableInfo> tables = new ItemList<TableInfo>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					// The catalog and schema arguments only appear in the log; each row's own
					// names are passed to GetTableInfo, and null entries are skipped.
					string catalogName = GetCatalogName2(reader);
					string schemaName = GetSchemaName2(reader);
					TableInfo tableInfo = GetTableInfo(reader, catalogName, schemaName, isTable);
					if (tableInfo != null)
					{
						Log(StringUtil.Format("TableInfo Catalog:{0}, Schema:{1}, Name:{2}", new string[] { tableInfo.GetCatalogName(), tableInfo.GetSchemaName(), tableInfo.GetTableName() }), LogLevel);
						tables.Add(tableInfo);
					}
				}
				reader.Close();
			}
			Log("Success getTables. tableCount:" + tables.Size(), LogLevel);
			return tables.ToArray(typeof(TableInfo));
		}

		protected internal ColumnInfo[] GetColumnList(RowReader reader, ItemList<string> primaryKeys, string catalog, string schema, string table)
		{
			ItemList<ColumnInfo> columns = new ItemList<ColumnInfo>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					string catalogName = GetCatalogName2(reader);
					string schemaName = GetSchemaName2(reader);
					// The row's own catalog and schema are passed on, while the table argument is
					// passed through unchanged as the fallback name.
					ColumnInfo columnInfo = GetColumnInfo(reader, primaryKeys, catalogName, schemaName, table);
					if (columnInfo != null)
					{
						Log(StringUtil.Format("ColumnInfo Name:{0}, TypeCode:{1}", new string[] { columnInfo.GetColumnName(), string.Concat(columnInfo.GetDataType()) }), LogLevel);
						columns.Add(columnInfo);
					}
				}
				reader.Close();
			}
			Log("Success getColumns. columnCount:" + columns.Size(), LogLevel);
			return columns.ToArray(typeof(ColumnInfo));
		}

		protected internal SpInfo[] GetProcedureList(RowReader reader, string catalog, string schema)
		{
			ItemList<SpInfo> procedures = new ItemList<SpInfo>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					catalog = GetProcedureCatalogName(reader);
					SpInfo spInfo = GetProcedureInfo(reader, catalog, schema);
					if (spInfo != null)
					{
						Log(StringUtil.Format("SpInfo Catalog:{0}, Schema:{1}, Name:{2}", new string[] { spInfo.GetCatalogName(), spInfo.GetSchemaName(), spInfo.GetProcedureName() }), LogLevel);
						procedures.Add(spInfo);
					}
				}
				reader.Close();
			}
			Log("Success getProcedures. Count:" + procedures.Size(), LogLevel);
			return procedures.ToArray(typeof(SpInfo));
		}

		protected internal SpParameterInfo[] GetProcedureParameterList(RowReader reader, string catalog, string schema, string procedure)
		{
			ItemList<SpParameterInfo> procedureParameters = new ItemList<SpParameterInfo>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					catalog = GetProcedureCatalogName(reader);
					SpParameterInfo spParameterInfo = GetProcedureParameterInfo(reader, catalog, schema, procedure);
					if (spParameterInfo != null)
					{
						Log(StringUtil.Format("SpParameterInfo SpName:{0}, Name:{1}, TypeName:{2}, TypeCode:{3}", new string[] { spParameterInfo.GetProcedureName(), spParameterInfo.GetParameterName(), spParameterInfo.GetDataTypeName(), string.Concat(spParameterInfo.GetDataType()) }), LogLevel);
						procedureParameters.Add(spParameterInfo);
					}
				}
				reader.Close();
			}
			Log("Success getProcedureParameters. Count:" + procedureParameters.Size(), LogLevel);
			return procedureParameters.ToArray(typeof(SpParameterInfo));
		}

		protected internal ItemList<string> GetPrimaryKeyList(RowReader reader, string catalog, string schema, string table)
		{
			ItemList<string> primaryKeys = new ItemList<string>();
			if (reader != null)
			{
				while (reader.MoveNext())
				{
					// Empty or null column names from GetPrimaryKeyColumn are skipped, and the
					// reader is closed after the loop.
					string columnName = GetPrimaryKeyColumn(reader, catalog, schema, table);
					if (!StringUtil.IsNullOrEmpty(columnName))
					{
						Log("PrimaryKey: " + columnName, LogLevel);
						primaryKeys.Add(columnName);
					}
				}
				reader.Close();
			}
			Log("Success getPrimaryKeys. Count:" + primaryKeys.Size(), LogLevel);
			return primaryKeys;
		}

		/// <summary>
		/// Same mapping as ParseParameterDirection ("IN" gives 1, "OUT" gives 4, "INOUT" or
		/// "IN/OUT" gives 2, other text gives 0), but it cannot be overridden.
		/// </summary>
		protected internal int ParseParameterMode(string mode)
		{
			if (StringUtil.EqualsIgnoreCase("IN", mode))
			{
				return 1;
			}
			if (StringUtil.EqualsIgnoreCase("OUT", mode))
			{
				return 4;
			}
			if (StringUtil.EqualsIgnoreCase("INOUT", mode) || StringUtil.EqualsIgnoreCase("IN/OUT", mode))
			{
				return 2;
			}
			return 0;
		}

		protected internal bool IsServerVersionCompatible()
		{
			// Returns false when the query processor builds no merge statement for a dummy table.
			// Otherwise it compares the major then minor part of the server version against the
			// processor's version.
			if (StringUtil.IsNullOrEmpty(QueryProcessor.BuildMergeStatement("dummy", "dummy", new ItemList<string>(), new int[0])))
			{
				return false;
			}
			try
			{
				string requiredVersion = QueryProcessor.GetVersion();
				if (requiredVersion == null)
				{
					return false;
				}
				// Example: server "15.2.1" against required "14.0" returns true by major, and
				// "14.0" against "14.1" returns false by minor. Any exception, such as an equal
				// major with no second part on one side, returns false.
				string[] serverParts = StringUtil.SplitNonEmpty(NativeConnection.ServerVersion, true, ".");
				string[] requiredParts = StringUtil.SplitNonEmpty(requiredVersion, true, ".");
				int serverMajor = StringUtil.ParseInt(serverParts[0]);
				int requiredMajor = StringUtil.ParseInt(requiredParts[0]);
				if (serverMajor > requiredMajor)
				{
					return true;
				}
				if (serverMajor == requiredMajor)
				{
					if (StringUtil.ParseInt(serverParts[1]) >= StringUtil.ParseInt(requiredParts[1]))
					{
						return true;
					}
					return false;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Uses the shared RebuildSettings directly, not a clone, so identifier quoting follows the
		/// connection's case settings.
		/// </summary>
		protected internal virtual string BuildTableName(SqlTable table)
		{
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			sqlBuilder.SetBuildOptions(RebuildSettings);
			return sqlBuilder.BuildTable(table);
		}

		protected internal string QuoteIdentifierWithDot(string identifier)
		{
			return RebuildSettings.QuoteIdentifierWithDot(identifier);
		}

		/// <summary>
		/// The default is a TableSynchronizer, which Transform relies on when it reads DefaultMode.
		/// </summary>
		protected internal virtual IRowTransformer CreateProcessorFactory()
		{
			return new TableSynchronizer(this, Connection.GetLogger());
		}

		protected internal virtual bool IsSysDataTypesTable(string tableName)
		{
			return StringUtil.EqualsIgnoreCase(tableName, "sys_datatypes");
		}

		protected internal void ValidateTransferMode(int defaultMode, ResultOptions options)
		{
			// For action 2, the effective write mode is WriteMode, or defaultMode when WriteMode
			// is 0. Mode 2 needs upsert, modes 3 and 4 need insert, and mode 1 or any other value
			// needs merge. For example, mode 3 with DMLCapabilities "UPDATE,DELETE" throws the
			// INSERT message.
			if (options.HasAction(2))
			{
				switch (options.WriteMode == 0 ? defaultMode : options.WriteMode)
				{
				case 2:
					if (!SupportsDml(DmlUpsertFlag))
					{
						throw new Exception("The 'UPSERT' transfer mode can not be proceed, it require upsert capability.");
					}
					break;
				case 3:
					if (!SupportsDml(DmlInsertFlag))
					{
						throw new Exception("The 'INSERT' transfer mode can not be proceed, it require insert capability.");
					}
					break;
				case 4:
					if (!SupportsDml(DmlInsertFlag))
					{
						throw new Exception("The 'TEMP TABLE INSERT' transfer mode can not be proceed, it require insert capability.");
					}
					break;
				case 1:
				default:
					if (!SupportsDml(DmlMergeFlag))
					{
						throw new Exception("The 'TEMP TABLE MERGE' transfer mode can not be proceed, it require merge capability.");
					}
					break;
				}
			}
			if (options.HasAction(4) && !SupportsDml(DmlDeleteFlag))
			{
				throw new Exception("The 'GET DELETE' transfer mode can not be proceed, it require delete capability.");
			}
			// Backup checks apply only when BackupPolicy is non-zero. Action 1 with schema policy
			// 1 needs ALTER and DROP, and action 2 with data policy 1 needs CREATE, DROP and
			// INSERT.
			if (options.BackupPolicy != 0)
			{
				if (options.HasAction(1) && options.HasSchemaPolicy(1) && !SupportsDdl(DdlAlterFlag | DdlDropFlag))
				{
					throw new Exception("The 'RENAME BACKUP MANAGER' can not be proceed, it requires drop table and rename table capabilities.");
				}
				if (options.HasAction(2) && options.HasDataPolicy(1))
				{
					if (!SupportsDdl(DdlCreateFlag | DdlDropFlag) || !SupportsDml(DmlInsertFlag))
					{
						throw new Exception("The 'ROWS BACKUP MANAGER' can not be proceed, it requires create table, drop table and insert-select capabilities.");
					}
				}
			}
		}

		/// <summary>
		/// Converts metadata modes to the direction codes AddParameter uses: 1 gives 0 (input), 2
		/// gives 2 (input-output), 4 and 5 give 1 (output or return), and anything else gives 0.
		/// </summary>
		private static int ToQueryDirection(int paramType)
		{
			if (paramType == 1)
			{
				return 0;
			}
			if (paramType == 2)
			{
				return 2;
			}
			if (paramType == 4 || paramType == 5)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The seven codes for tinyint, smallint, integer, bigint, float, double and decimal are
		/// numeric; GetTypeDefinitionParts uses this to choose precision and scale over length.
		/// </summary>
		internal static bool IsNumericTypeCode(int typeCode)
		{
			return typeCode == 11 || typeCode == 12 || typeCode == 10 || typeCode == 15 || typeCode == 8 || typeCode == 7 || typeCode == 2;
		}

		/// <summary>
		/// Returns null when no parameters are supplied. The procedure name comes from the text for
		/// command type 4, otherwise from an EXEC or callable statement. With no name found, it
		/// returns an array of nulls sized to the parameters, so ExecuteQuery binds without
		/// metadata.
		/// </summary>
		private SpParameterInfo[] GetStatementProcedureParameters(SQLQuery query, QueryParameterCollection parameters)
		{
			if (parameters != null && parameters.Size() > 0)
			{
				string catalog = null;
				string schema = null;
				string procedure = null;
				SqlParser parser = query.GetQuery();
				if (query.GetCommandType() == 4)
				{
					string[] parts = ExpressionParser.ParseProcedureName(new SqlTokenizer(parser.GetOriginal()));
					if (parts[0] != null)
					{
						catalog = parts[0];
					}
					if (parts[1] != null)
					{
						schema = parts[1];
					}
					if (parts[2] != null)
					{
						procedure = parts[2];
					}
				}
				else if (query.GetQuery().GetExec() != null)
				{
					SqlTable execTable = parser.GetExec().GetTable();
					catalog = execTable.GetCatalog();
					schema = execTable.GetSchema();
					procedure = execTable.GetName();
				}
				else if (parser.GetCallable() != null)
				{
					SqlTable callableTable = parser.GetCallable().GetTable();
					catalog = callableTable.GetCatalog();
					schema = callableTable.GetSchema();
					procedure = callableTable.GetName();
				}
				if (procedure != null)
				{
					return GetProcedureParameters(catalog, schema, procedure);
				}
				return new SpParameterInfo[parameters.Size()];
			}
			return null;
		}

		private IDataConnection WrapConnection(ConnectionBase connection)
		{
			KeyValueMap<string, string> properties = new KeyValueMap<string, string>();
			string connectionString;
			// All properties are copied under lowercased keys for BuildConnectionString. The
			// wrapper settings then get only the selected keys, renamed where needed:
			// convertdatetimetogmt becomes storegmtdatetime and cachecommandtimeout becomes
			// commandtimeout.
			using (ItemEnumerator2<string> names = connection.ListConnectionPropertyNames().Iterate())
			{
				while (names.MoveNext())
				{
					string name = names.s;
					string value = connection.GetConnectionProperty(name);
					properties.Put(StringUtil.ToLower(name), value);
				}
			}
			connectionString = BuildConnectionString(properties);
			PropertyMap settings = new PropertyMap();
			SetOrRemoveProperty(settings, "storegmtdatetime", connection.GetConnectionProperty("convertdatetimetogmt"));
			SetOrRemoveProperty(settings, "DateTimeStringFormat", connection.GetConnectionProperty("DateTimeStringFormat"));
			SetOrRemoveProperty(settings, "BooleanAsBit", connection.GetConnectionProperty("BooleanAsBit"));
			SetOrRemoveProperty(settings, "QueryPassthrough", connection.GetConnectionProperty(ConnectionKeys.DefaultQueryPassthroughName));
			SetOrRemoveProperty(settings, "ignoretypeerrors", connection.GetConnectionProperty("ignoretypeerrors"));
			SetOrRemoveProperty(settings, "connectionstring", connectionString);
			SetOrRemoveProperty(settings, "commandtimeout", connection.GetConnectionProperty("cachecommandtimeout"));
			// The wrapper receives the current Connection, which is the ConnectionBase being
			// wrapped.
			return new WrappedDataConnection(settings, Connection);
		}

		/// <summary>
		/// The key is lowercased, so "DateTimeStringFormat" is stored as "datetimestringformat". A
		/// null value removes the key instead of storing null.
		/// </summary>
		private static void SetOrRemoveProperty(PropertyMap properties, string key, string value)
		{
			string name = key.ToLower();
			if (value == null)
			{
				if (properties.ContainsKey(name))
				{
					properties.Remove(name);
				}
			}
			else
			{
				properties.Put(name, value);
			}
		}

		protected internal static readonly string EvdefenMarker = "(EVDEFEN)";

		protected static readonly string OdbcProviderName = "System.Data.Odbc";

		/// <summary>
		/// DML bit values tested by SupportsDml; combine them with | to ask for several operations
		/// at once.
		/// </summary>
		protected internal const int DmlInsertFlag = 1;

		protected internal const int DmlUpdateFlag = 2;

		protected internal const int DmlDeleteFlag = 4;

		protected internal const int DmlUpsertFlag = 8;

		protected internal const int DmlMergeFlag = 16;

		protected internal static readonly string ToUpperMethodName = "ToUpper";

		protected internal static readonly string ToLowerMethodName = "ToLower";

		/// <summary>
		/// DDL bit values tested by SupportsDdl; ValidateTransferMode combines them, for example
		/// DdlAlterFlag | DdlDropFlag gives 6.
		/// </summary>
		protected internal const int DdlCreateFlag = 1;

		protected internal const int DdlAlterFlag = 2;

		protected internal const int DdlDropFlag = 4;

		/// <summary>
		/// Option bit passed to ConvertParameterValue when ReplaceInvalidDatesWithNull is set.
		/// </summary>
		public static readonly int NullDateValue = 1;

		public static readonly int SecondaryStatus = 2;

		public static readonly int PrimaryStatus = 1;

		public static readonly int TertiaryStatus = 2;

		/// <summary>
		/// Level used for routine trace messages. Execution failures in ExecuteQuery use
		/// PrimaryStatus, and UpdateLastResultSet failures use 4.
		/// </summary>
		public static readonly int LogLevel = 5;

		protected internal DbOption DbOptions;

		/// <summary>
		/// Created through Create during EnsureConnection and kept across reconnects.
		/// </summary>
		protected internal FlagHolder SqlCache;

		/// <summary>
		/// May be replaced in EnsureConnection by a WrappedDataConnection, after which all property
		/// and logger lookups go through the wrapper.
		/// </summary>
		protected internal IDataConnection Connection;

		protected internal bool StoreGmtDateTime;

		/// <summary>
		/// Starts false; set true only by the Connect path or SetAutoCommit.
		/// </summary>
		protected internal bool AutoCommit;

		private int commandTimeout = 30;

		/// <summary>
		/// Null until EnsureConnection runs; FindTypeInfos and the sys_datatypes query read it.
		/// </summary>
		private ObjectList3 dataTypes;

		private int isolationLevel = -1;

		private DdlTypeModifier sqlModifier;

		/// <summary>
		/// Holds the latest command from ExecuteQuery; a nested ExecuteQuery from
		/// UpdateLastResultSet replaces it.
		/// </summary>
		private DbCommand command;

		private IRowTransformer rowTransformer;

		private IVisitor connectionInterceptor;

		private DbTransaction transaction;

		/// <summary>
		/// Set only when the ODBC provider name opened the connection; changes the table metadata
		/// collections and the parameter pattern.
		/// </summary>
		protected bool UseOdbc = false;

		protected internal RebuildOptions RebuildSettings;

		protected internal ProviderBase QueryProcessor;

		/// <summary>
		/// Null means not connected, so EnsureOpen reconnects; Disconnect sets it back to null.
		/// </summary>
		public DbConnection NativeConnection;

		/// <summary>
		/// Only stores the connection; nothing is opened until Connect or a call that runs
		/// EnsureOpen.
		/// </summary>
		protected internal BaseDataAccess(IDataConnection connection)
		{
			Connection = connection;
		}
	}
}
