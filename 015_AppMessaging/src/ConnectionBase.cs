/*
 * Implements the shared core of a data connection. It keeps connection properties in a map under
 * normalized keys, opens and closes the connection through a data access object, writes connection
 * log lines, and answers metadata requests for catalogs, schemas, tables, views, columns, indexes,
 * procedures and parameters. Open runs ConnectCore, which loads nested and runtime property
 * strings, checks the location, builds the logger and data access, and connects the transport;
 * only then is the connection marked open. Metadata calls go through the Query methods: each turns
 * its name arguments into LikePattern conditions, reads rows from a CachingDataAccess wrapped
 * around a LoggingDataAccess, and then filters and sorts them locally. ConnectionSettings caches
 * values derived from properties until SetProperty or a load of default values resets it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using EvdeFen.Sql;

namespace App.Messaging
{
  /// <summary>
  /// Abstract base for connections. The only member a subclass must supply is CreateProviderInfo;
  /// the connect, metadata and logging logic is all here, and most of it can be overridden only
  /// where it is marked virtual.
  /// </summary>
  internal abstract class ConnectionBase : IDataConnection
  {
    public const string ProviderName = "EvdeFen";
    public const string ConnectionObjectKey = "connectionobject";
    public const int NoIndex = -1;
    public const int MaxDepth = 16;
    public const int MaxNameLength = 256;
    public const int PageSize = 4096;
    public const int ChunkSize = 65536;
    public const int MaxBufferSize = 1048576;
    public const int MaxCacheBytes = 16777216;
    public const string ProtocolVersion = "600";

    /// <summary>
    /// Static, so one lock object is shared by every instance of every subclass.
    /// </summary>
    public static object SyncRoot = new object();
    /// <summary>
    /// Process-wide counter advanced atomically by NextConnectionId. The first connection gets id
    /// "1", the next "2", and so on, and the count is never reset.
    /// </summary>
    private static long connectionCounter = 0L;
    /// <summary>
    /// Static set of names built once by IsCachedProperty from
    /// ProviderConfig.GetSupportedStatements. After that first build it is shared by all
    /// connections.
    /// </summary>
    private static KeyValueMap<string, bool> cachedPropertyNames;

    /// <summary>
    /// Bound to this connection in the constructor. ConnectCore initializes it, SetProperty
    /// refreshes its fingerprint on every call, and ResetState disposes its connections.
    /// </summary>
    protected internal QueryCacheManager PropertyWatcher;
    /// <summary>
    /// Created lazily by GetDataAccess, EnsureDataAccess or ConnectTransport, and set back to null
    /// by ResetState so that the next open builds a fresh one.
    /// </summary>
    private IDataAccess dataAccess;
    /// <summary>
    /// Created on the first metadata request by GetMetadataAccess. SetProperty refreshes its cache
    /// key, and ResetState releases the key and drops the object.
    /// </summary>
    private CachingDataAccess metadataCache;
    private Dialect dialect;
    private ILogger logger;
    private String connectionId;
    private QueryState queryState;
    private BulkRowsTable bulkRowsTable;
    /// <summary>
    /// Created on the first cache request in GetDataAccessFor. ResetState disconnects everything it
    /// created and then drops it.
    /// </summary>
    private DataAccessManager dataAccessManager;
    private ITransformListener customFunctions;
    /// <summary>
    /// Set to true only as the last step of ConnectCore and to false in ResetState.
    /// SetConnectionProperty uses it to refuse changes while open, and it controls the catalog and
    /// schema fallbacks.
    /// </summary>
    private bool connected;
    private IWaitable logSink;
    private IPathWriter logSettings;
    private DbOption dbOption;
    private INameMapper auxiliaryHandler;
    private FunctionRegistry2 functionRegistry;
    private ValueConverter queryFormatter;
    private ValueConverter schemaFormatter;
    private bool traceEnabled;
    /// <summary>
    /// The reader that CloseReader closes and clears. SetReader replaces it without closing the
    /// previous one.
    /// </summary>
    private ResultSetBase reader;
    /// <summary>
    /// A lazily loaded snapshot of derived settings. Call Load before reading its fields, because
    /// they keep stale or default values until then.
    /// </summary>
    private ConnectionSettings settings;
    private IPageHandler metadataLogger;
    private String defaultCatalog;
    private String defaultSchema;

    public int retryCount = -1;
    /// <summary>
    /// Keys are stored after StringUtil.NormalizePropertyName and with whitespace removed. Values
    /// are usually strings, but GetConnectionProperty and BuildConnectionStringWith see only the
    /// string ones. ResetState replaces the whole map.
    /// </summary>
    protected internal KeyValueMap<string, object> properties = new KeyValueMap<string, object>();
    protected internal FormatSettings connectionStringBuilder = new FormatSettings();
    /// <summary>
    /// Generated once per instance. CreateLogger uses it to name the synthetic log target when only
    /// a sink is set.
    /// </summary>
    private String instanceId = IdGenerator.GenerateId();
    /// <summary>
    /// Starting values; ApplyValueModes replaces these during open when the emptyvaluemode or
    /// nullvaluemode property is present.
    /// </summary>
    internal ModeOptions emptyValueMode = ModeOptions.EmptyOptions;
    internal ModeOptions nullValueMode = ModeOptions.DefaultOptions;
    private int cacheSize = -1;
    /// <summary>
    /// SetProperty uses this to remove every whitespace run left after normalization, so a name
    /// such as "Log File" is stored without its space.
    /// </summary>
    private Regex whitespacePattern = new Regex("\\s+");

    public abstract IPlanBuilder CreateProviderInfo();

    /// <summary>
    /// Creates a new connection.
    /// </summary>
    public ConnectionBase() : this((string)null)
    {
    }

    /// <summary>
    /// Creates a new connection with a connection string.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    public ConnectionBase(String connectionString)
    {
      // The id is taken first because every log line written afterwards is tagged with it.
      connectionId = NextConnectionId();
      PropertyWatcher = new QueryCacheManager(this);
      functionRegistry = new FunctionRegistry2(this);
      // The string passed in is stored with SetName. Open reads it back with GetName and logs it
      // as the edition.
      connectionStringBuilder.SetName(connectionString);
      settings = new ConnectionSettings();
      // Built from the application configuration at construction. ResetState nulls it, and
      // CreateDbOption rebuilds it on demand.
      dbOption = DataAccessRegistry.AppConfig.Build();
      // Runs after the builder holds the string, because the dialect type is taken from the
      // builder's GetTargetType.
      InitializeDialect();
    }

    /// <summary>
    /// Returns the name of the catalog currently in use by this Connection object.
    /// </summary>
    /// <returns>The name of the catalog currently in use by this Connection object.</returns>
    public String GetCatalogName()
    {
      String result;
      // The configuration can name a different property that carries the catalog. When that option
      // is empty, the plain "catalog" property is read.
      String configuredProperty = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.CatalogProperty);
      if (StringUtil.IsNullOrEmpty(configuredProperty))
      {
        result = GetConnectionProperty("catalog");
      }
      else
      {
        result = GetConnectionProperty(configuredProperty);
      }
      // The fallback applies only while the connection is not open. Once it is open, a missing
      // catalog is not replaced here and ends up as "" in the next step.
      if (!connected && result == null)
      {
        String configuredDefault = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.DefaultCatalog);
        if (!StringUtil.IsNullOrEmpty(configuredDefault))
        {
          result = configuredDefault;
        }
        else
        {
          result = "EvdeFen";
        }
      }
      // A null or empty result becomes "", so this method does not return null. For example, an
      // open connection with no catalog property returns "".
      if (StringUtil.IsNullOrEmpty(result))
      {
        result = "";
      }
      // Upper-casing comes last, so configured defaults and fallback literals are upper-cased too
      // when UpperCaseIdentifiers is true.
      if (IsUpperCaseIdentifiers())
      {
        result = result.ToUpper();
      }
      return result;
    }

    /// <summary>
    /// Returns the name of the schema currently in use by this Connection object.
    /// </summary>
    /// <returns>The name of the schema currently in use by this Connection object.</returns>
    public String GetSchemaName()
    {
      // GetConfiguredSchema returns "" unless AllowMultipleSchemas is on. That flag therefore
      // decides whether the schema and profile properties are tried before the configured schema
      // property.
      String result = GetConfiguredSchema();
      if (result == null || result.Length <= 0)
      {
        String configuredProperty = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SchemaProperty);
        if (StringUtil.IsNullOrEmpty(configuredProperty))
        {
          result = GetConnectionProperty("schema");
        }
        else
        {
          result = GetConnectionProperty(configuredProperty);
        }
      }
      // Unlike GetCatalogName, an open connection with no schema gets null here, not "". Callers
      // must handle a null result.
      if (!connected && result == null)
      {
        result = "DrabeDex";
      }
      // The null check is needed because null stays possible after the fallback step.
      if (IsUpperCaseIdentifiers() && result != null)
      {
        result = result.ToUpper();
      }
      return result;
    }

    /// <summary>
    /// Returns true if the connection has been opened, otherwise false.
    /// </summary>
    public bool IsOpen()
    {
      return connected;
    }

    /// <summary>
    /// Removes the connection properties that start with the specified prefix.
    /// </summary>
    /// <param name="prefix">The prefix to remove.</param>
    protected internal void RemovePropertiesWithPrefix(String prefix)
    {
      // A null or empty prefix matches every key, so it removes all properties. Otherwise a stored
      // key must start with the prefix, compared with the default string StartsWith.
      IReadable keys = properties.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String key = (string)keys.GetValueObject();
        if (StringUtil.IsNullOrEmpty(prefix) || key.StartsWith(prefix))
        {
          properties.Remove(key);
        }
      }
    }

    /// <summary>
    /// Closes the reader used by this connection.
    /// </summary>
    protected internal void CloseReader()
    {
      if (reader != null)
      {
        // A failing Close is swallowed so that closing the connection goes on. The field is
        // cleared in both cases, so the reader is not closed twice.
        try
        {
          reader.Close();
        }
        catch (Exception)
        {
        }
        reader = null;
      }
    }

    /// <summary>
    /// Sets the reader used by this connection.
    /// </summary>
    public void SetReader(ResultSetBase value)
    {
      reader = value;
    }

    public void SetCacheSize(int value)
    {
      cacheSize = value;
    }

    /// <summary>
    /// Opens this connection.
    /// </summary>
    public virtual void Open()
    {
      // A failed connect is logged at level 0 together with the connection string, unless
      // HideConnectionStringInLog is set. Sensitive values are masked by default. MirorelException is
      // rethrown unchanged and every other exception is wrapped as ConnectionException.
      TextBuilder message = new TextBuilder();
      // The edition is read before connecting so that both the failure message and the success
      // message can include it.
      String edition = connectionStringBuilder.GetName();
      bool hideConnectionString = false;
      bool maskSensitiveProperties = false;
      try
      {
        // ConnectCore sets connected only at its very end, so any exception leaves the connection
        // unopened and is handled below.
        ConnectCore();
      }
      catch (Exception e)
      {
        // The logging flags are read after the attempt because ConnectCore may already have loaded
        // more properties from nested strings or runtime settings.
        hideConnectionString = GetBoolProperty("HideConnectionStringInLog", false);
        maskSensitiveProperties = GetBoolProperty("MaskSensitiveConnectionProperties", true);

        message.Append("Failed to open DrabeDex connection. Version: [19.0.7040.0].");
        if (!StringUtil.IsNullOrEmpty(edition))
          message.Append(" Edition: [" + edition + "].");

        WriteLog(message.ToString(), 0);
        // The connection string is rebuilt with cacheKeyOnly false, so every string property
        // except connectionobject appears in it, masked or hidden as the flags decide.
        WriteLog("Connection String: " + (hideConnectionString ? "***connection string masked***" : BuildConnectionStringWith(false, maskSensitiveProperties)), 0);

        if (e is MirorelException)
          throw (MirorelException)e;
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }

      // The same flags are read again on the success path, now with every property ConnectCore
      // loaded.
      hideConnectionString = GetBoolProperty("HideConnectionStringInLog", false);
      maskSensitiveProperties = GetBoolProperty("MaskSensitiveConnectionProperties", true);

      message.Append(ResourceMessages.Format("Opened {0} connection. Version: {1}.", new Object[] { "DrabeDex", "19.0.7040.0" }));
      if (!StringUtil.IsNullOrEmpty(edition))
        message.Append(" ").Append(ResourceMessages.Format("Edition: [{0}].", new Object[] { edition }));

      // Success is logged at level 2, while failures above are logged at level 0, so a failed open
      // shows even at the lowest verbosity.
      WriteLog(message.ToString(), 2);
      WriteLog(ResourceMessages.Format("Connection String: {0}", new Object[] { (hideConnectionString ? "***connection string masked***" : BuildConnectionStringWith(false, maskSensitiveProperties)) }), 2);

      // ConnectOnOpen defaults to false. When it is true, a failing test throws even though the
      // connection is already marked open.
      if (GetBoolProperty("ConnectOnOpen", false))
        TestConnection();
    }

    /// <summary>
    /// Closes this connection.
    /// </summary>
    public virtual void CloseAndReset()
    {
      // The reader is closed first, even when the connection was never opened.
      CloseReader();
      try
      {
        // Disconnect and reset run only for an open connection. Closing a connection that was
        // never opened just releases the reader and the logger.
        if (connected)
        {
          // DisconnectDataAccess logs its own failures and does not rethrow them, so an exception
          // caught below comes from ResetState.
          DisconnectDataAccess();
          ResetState();
        }
      }
      catch (Exception e)
      {
        WriteLog("Failed to close DrabeDex connection. " + StringUtil.GetExceptionMessage(e), 1);
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }

      // The close message is written before the logger is released so that it still reaches the
      // log file.
      WriteLog(ResourceMessages.Format("Closed {0} connection.", new Object[] { "DrabeDex" }), 2);

      if (logger != null)
      {
        // Only a FileLogger2 is closed; any other logger is simply dropped. logSettings is kept,
        // so GetLogger can build a CallbackLogger again later.
        if (logger is FileLogger2)
          ((FileLogger2)logger).Close();
        logger = null;
      }
    }

    /// <summary>
    /// Validates this connection.
    /// </summary>
    public void TestConnection()
    {
      // GetDataAccess returns null when creation failed. The exception caused by calling on null
      // is then caught below and wrapped as ConnectionException.
      IDataAccess access = GetDataAccess();
      try
      {
        access.TestConnection();
      }
      catch (MirorelException e)
      {
        // A MirorelException is rethrown as it is; every other exception becomes a
        // ConnectionException that carries the original message.
        throw e;
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Walks the data access chain starting from the element after this connection's own access
    /// object, because GetNext runs before the first test. It calls InitializeOAuth on the first
    /// OAuthConnection it finds and stops there.
    /// </summary>
    public void ClearPendingStatement()
    {
      IDataAccess access = GetDataAccess();
      try
      {
        for (access = access.GetNext(); access != null; access = access.GetNext())
        {
          if (access is OAuthConnection)
          {
            ((OAuthConnection)access).InitializeOAuth();
            break;
          }
        }
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the supported catalogs.
    /// </summary>
    public String[] ListCatalogs()
    {
      // With multi-catalog support the list comes from the metadata chain, where LoggingDataAccess
      // empties it when ReturnCatalog is false. Otherwise the result is at most the single name
      // from GetCatalogName.
      if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
        return GetMetadataAccess().GetCatalogs();

      settings.Load(this);
      // ReturnCatalog false yields an empty array instead of the connection's catalog name.
      if (!settings.ReturnCatalog)
        return new String[0];

      return new String[] { GetCatalogName() };
    }

    /// <summary>
    /// Returns the supported schemas.
    /// </summary>
    public SchemaInfo[] ListSchemas(String catalog)
    {
      String configuredCatalog = catalog;
      // A null or empty catalog argument is replaced by the connection's catalog, unless that name
      // is empty too.
      if (StringUtil.IsNullOrEmpty(configuredCatalog) && !StringUtil.IsNullOrEmpty(GetCatalogName()))
      {
        configuredCatalog = GetCatalogName();
      }
      if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
        return GetMetadataAccess().GetSchemas(configuredCatalog);

      settings.Load(this);
      // Without AllowMultipleSchemas the schema is the fixed literal shown, not the schema
      // property.
      String configuredSchema = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.AllowMultipleSchemas, false) ? GetSchemaName() : "DrabeDex";
      // A single entry whose catalog and schema are set to null when ReturnCatalog or ReturnSchema
      // is false.
      return new SchemaInfo[] {
        new SchemaInfo(settings.ReturnCatalog ? configuredCatalog : null, settings.ReturnSchema ? configuredSchema : null, (PropertyMap)null)
      };
    }

    /// <summary>
    /// Returns the supported tables.
    /// </summary>
    public virtual TableInfo[] GetTables(String catalog, String schema, String table)
    {
      // Reading QueryTables: AllowNull false means a single source call without expanding schemas,
      // AllowEmpty true means no extra 1001 condition, and IsReadOnly false leaves the result
      // unsorted.
      ReadFlags options = new ReadFlags();
      options.AllowNull = false;
      options.AllowEmpty = true;
      options.IsReadOnly = false;
      return QueryTables(catalog, schema, table, options);
    }

    /// <summary>
    /// Returns the supported views.
    /// </summary>
    public virtual TableInfo[] GetViews(String catalog, String schema, String view)
    {
      // The same flag meanings as GetTables, applied by QueryViews: one source call, no 1001
      // condition, no sorting.
      ReadFlags options = new ReadFlags();
      options.AllowNull = false;
      options.AllowEmpty = true;
      options.IsReadOnly = false;
      return QueryViews(catalog, schema, view, options);
    }

    /// <summary>
    /// Returns the selected table's columns.
    /// </summary>
    public virtual ColumnInfo[] GetColumns(String catalog, String schema, String table)
    {
      // For QueryColumns: IsUpdatable false means no walk over tables even without an exact table
      // name, IsInsertable true means no 1001 condition, and IsReadable true means no 1002
      // condition.
      UpdateFlags options = new UpdateFlags();
      options.IsUpdatable = false;
      options.IsInsertable = true;
      options.IsReadable = true;
      return QueryColumns(catalog, schema, table, options);
    }

    /// <summary>
    /// Caches the selected table's columns.
    /// </summary>
    public void CacheTableColumns(String catalog, String schema, String table)
    {
      TextBuilder message = new TextBuilder();
      // A cachemetadatatablecolumns connection property overrides the configured
      // CacheMetadataTableColumns option, which defaults to true.
      if (!GetBoolProperty("cachemetadatatablecolumns", DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.CacheMetadataTableColumns, true)))
        return;

      try
      {
        // Does nothing until GetMetadataAccess has created the metadata cache, that is, before the
        // first metadata query.
        if (metadataCache != null)
        {
          metadataCache.StoreMetadata(CachingDataAccess.MetadataKind.Columns, catalog, schema, table);
        }
      }
      catch (Exception e)
      {
        // The builder is still empty here, so the logged text starts with a space. The error is
        // logged at level 1 and then rethrown.
        message.Append(" ").Append(ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }));
        WriteLog(message.ToString(), 1);
        throw e;
      }
    }

    /// <summary>
    /// Returns the supported indexes.
    /// </summary>
    public virtual IndexInfo[] ListIndexes(String catalog, String schema, String table)
    {
      // For QueryIndexes: IsRequired false means no walk over tables, IsKey false makes the column
      // query add the 1001 condition, and IsHidden false leaves the indexes unsorted.
      DeleteFlags options = new DeleteFlags();
      options.IsRequired = false;
      options.IsKey = false;
      options.IsHidden = false;
      return QueryIndexes(catalog, schema, table, options);
    }

    /// <summary>
    /// Returns stored procedures.
    /// </summary>
    public virtual SpInfo[] GetProcedures(String catalog, String schema, String procedure)
    {
      // For QueryProcedures: IsSortable false means no schema expansion, IsFilterable true means
      // no 1001 condition, and IsNullable false means no sorting.
      InsertFlags options = new InsertFlags();
      options.IsSortable = false;
      options.IsFilterable = true;
      options.IsNullable = false;
      return QueryProcedures(catalog, schema, procedure, options);
    }

    /// <summary>
    /// Returns stored procedure parameters.
    /// </summary>
    public virtual SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure)
    {
      // IsVisible false sends a single parameter query even without an exact procedure name.
      // IsEnabled matters only in that walk, so here it has no effect.
      SelectFlags options = new SelectFlags();
      options.IsVisible = false;
      options.IsEnabled = true;
      return QueryProcedureParameters(catalog, schema, procedure, options);
    }

    /// <summary>
    /// Returns the specified tables' schema attributes.
    /// </summary>
    public TableInfoList FindTables(String catalog, String schema, String table)
    {
      // includeEmpty false adds the 1001 condition that QueryTables applies when AllowEmpty is
      // false.
      return FindTables(catalog, schema, table, false);
    }

    /// <summary>
    /// Returns the specified tables' schema attributes.
    /// </summary>
    public TableInfoList FindTables(String catalog, String schema, String table, bool includeEmpty)
    {
      ReadFlags options = new ReadFlags();
      // Schema expansion follows ExpandCatalogSchemas and sorting follows SortTables; both default
      // to true.
      options.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
      options.AllowEmpty = includeEmpty;
      options.IsReadOnly = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SortTables, true);
      try
      {
        // Every failure is wrapped, MirorelException included, so callers always see a
        // ConnectionException here.
        return new TableInfoList(QueryTables(catalog, schema, table, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the specified views' schema attributes.
    /// </summary>
    public TableInfoList FindViews(String catalog, String schema, String view)
    {
      return FindViews(catalog, schema, view, false);
    }

    /// <summary>
    /// Returns the specified views' schema attributes.
    /// </summary>
    public TableInfoList FindViews(String catalog, String schema, String view, bool includeEmpty)
    {
      // Same flag setup as FindTables, applied through QueryViews.
      ReadFlags options = new ReadFlags();
      options.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
      options.AllowEmpty = includeEmpty;
      options.IsReadOnly = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SortTables, true);
      try
      {
        return new TableInfoList(QueryViews(catalog, schema, view, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the specified stored procedures' schema attributes.
    /// </summary>
    public ProcedureInfoList FindProcedures(String catalog, String schema, String pattern)
    {
      // includeEmpty false makes QueryProcedures add its 1001 condition, and sorting follows
      // SortProcedures.
      return FindProceduresDetailed(catalog, schema, pattern, false);
    }

    /// <summary>
    /// Returns the specified stored procedure parameters' schema attributes.
    /// </summary>
    public ParameterInfoList FindProcedureParameters(String catalog, String schema, String pattern)
    {
      // IsVisible true means that, unless the pattern is an exact name (kind 1), procedures are
      // listed first and each is queried for parameters. IsEnabled false makes that procedure
      // listing add the 1001 condition.
      SelectFlags options = new SelectFlags();
      options.IsVisible = true;
      options.IsEnabled = false;
      try
      {
        return new ParameterInfoList(QueryProcedureParameters(catalog, schema, pattern, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the specified columns' schema attributes.
    /// </summary>
    public ColumnInfoCollection FindColumns(String catalog, String schema, String table)
    {
      // The three-argument form includes hidden columns.
      return FindColumns(catalog, schema, table, true);
    }

    /// <summary>
    /// Returns the specified columns' schema attributes.
    /// </summary>
    public ColumnInfoCollection FindColumns(String catalog, String schema, String table, bool includeHidden)
    {
      // The table suffix is stripped before the query. A null table is passed on unchanged.
      table = table != null ? SqlMetadataHelper.StripTableSuffix(table) : table;
      UpdateFlags options = new UpdateFlags();
      // IsUpdatable true walks the matching tables and views when the table is not an exact name.
      // IsInsertable false adds the 1001 condition both to that walk and to the columns.
      options.IsUpdatable = true;
      options.IsInsertable = false;
      // Passing includeHidden false adds the 1002 condition in QueryColumns.
      options.IsReadable = includeHidden;
      try
      {
        return new ColumnInfoCollection(QueryColumns(catalog, schema, table, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the specified indexes' schema attributes.
    /// </summary>
    public IndexInfoList FindIndexes(String catalog, String schema, String table)
    {
      table = table == null ? null : SqlMetadataHelper.StripTableSuffix(table);
      DeleteFlags options = new DeleteFlags();
      options.IsRequired = false;
      options.IsKey = false;
      // IsHidden true is the only difference from ListIndexes: the indexes come back sorted.
      options.IsHidden = true;
      try
      {
        return new IndexInfoList(QueryIndexes(catalog, schema, table, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Returns the key columns and the columns that reference other tables.
    /// </summary>
    public ReferenceColumnSet GetPrimaryAndReferenceColumns(String catalog, String schema, String table)
    {
      // Uses FindColumns with hidden columns included, so any failure, including a table without
      // columns, arrives as ConnectionException.
      ColumnInfoCollection columns = FindColumns(catalog, schema, table);
      ItemList<ColumnInfo> selected = new ItemList<ColumnInfo>();
      for (int i = 0; i < columns.Count(); i++)
      {
        ColumnInfo column = columns.ColumnAt(i);
        bool isKey = column.GetIsKey();
        String reference = column.GetReference();
        bool hasReference = !StringUtil.IsNullOrEmpty(reference);
        // A reference must name a table and a column separated by a dot. For example, "orders.id"
        // is accepted, while "orders" throws.
        if (hasReference && reference.IndexOf('.') == -1)
        {
          throw ErrorFactory2.Create("ConnectionException", "Reference [{0}] does not contain table name and column name.", new Object[] { reference });
        }
        // A column is kept when it is a key, has a reference, or both.
        if (isKey | hasReference)
        {
          selected.Add(column);
        }
      }
      return new ReferenceColumnSet(selected.ToArray(typeof(ColumnInfo)));
    }

    public BulkRowsTable GetBulkRowsTable()
    {
      // While the field is null, each call builds a new BulkRowsTable bound to this connection.
      if (bulkRowsTable == null)
      {
        return new BulkRowsTable(this);
      }
      return bulkRowsTable;
    }

    /// <summary>
    /// false gives the connection's own data access. true gives a new, unconnected data access on
    /// the cache database: CacheProvider with CacheConnection when a provider is set, otherwise
    /// System.Data.SQLite on the CacheLocation file (a folder gets the cache file name inside it).
    /// The caller connects and disconnects it.
    /// </summary>
    public IDataAccess GetDataAccessFor(bool cache)
    {
      if (!cache)
      {
        return GetDataAccess();
      }
      // Created on the first cache request and reused until ResetState disconnects and drops it.
      if (dataAccessManager == null)
      {
        dataAccessManager = new DataAccessManager(this);
      }
      // ParseConnectionString falls back to default options when parsing fails, so the cache
      // settings may then be empty.
      ConnectionOptions2 options = ParseConnectionString();
      String providerName = options.CacheProvider;
      String connectionString = options.CacheConnection;
      if (StringUtil.IsNullOrEmpty(providerName))
      {
        // ResolveLocation returns null or empty input unchanged, and Directory.Exists(null) is
        // false, so an unset CacheLocation gives the connection string "Data Source=" with no
        // path.
        String location = ResolveLocation(options.CacheLocation);
        if (Directory.Exists(location))
        {
          location = Path.Combine(location, PropertyWatcher.CacheFileName);
        }
        providerName = "System.Data.SQLite";
        connectionString = "Data Source=" + location;
      }
      // The provider name and the connection string are passed both as an argument and as
      // properties; the manager decides how to use them.
      PropertyMap cacheProperties = new PropertyMap();
      cacheProperties.Put("providername", providerName);
      cacheProperties.Put("connectionstring", connectionString);
      return dataAccessManager.CreateDataAccess(providerName, cacheProperties);
    }

    /// <summary>
    /// Returns the columns of every table referenced by the statement, keyed by table name.
    /// </summary>
    public KeyValueMap<string, ColumnInfoCollection> ResolveStatementColumns(SqlStatement statement)
    {
      // A null statement gives an empty map. Keys are lower-cased table names or derived-table
      // names, and the values come from the metadata column queries.
      if (statement != null)
      {
        KeyValueMap<string, ColumnInfoCollection> tableColumns = new KeyValueMap<string, ColumnInfoCollection>();
        CollectStatementColumns(statement, tableColumns);
        return tableColumns;
      }
      return new KeyValueMap<string, ColumnInfoCollection>();
    }

    public QueryState GetMetadataLoader()
    {
      // Built lazily. ResetMetadataLoader drops it so that the next call builds a new one, and
      // ResetState calls Reset on it, creating one first if needed.
      if (queryState == null)
      {
        queryState = new QueryState(this);
      }
      return queryState;
    }

    public void ResetMetadataLoader()
    {
      queryState = null;
    }

    /// <summary>
    /// Returns the names of all the connection properties that have been set.
    /// </summary>
    public ItemList<string> ListConnectionPropertyNames()
    {
      // Names are returned as stored, that is, normalized and without whitespace, and they include
      // entries whose values are not strings.
      ItemList<string> propertyNames = new ItemList<string>();
      IReadable keys = properties.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String name = (string)keys.GetValueObject();
        propertyNames.Add(name);
      }
      return propertyNames;
    }

    /// <summary>
    /// Sets the specified connection property to the specified value.
    /// </summary>
    public void SetConnectionProperty(String name, String value)
    {
      // While open, only names that start with an underscore can be changed; others are ignored
      // without an error. For example, after Open, "Timeout" is ignored but "_tag" is stored.
      if (IsOpen() && name != null && !name.StartsWith("_"))
      {
        return;
      }
      SetProperty(name, (object)value);
    }

    /// <summary>
    /// Returns the specified connection property's value.
    /// </summary>
    public String GetConnectionProperty(String name)
    {
      // Values that are not strings, such as objects stored through SetProperty, come back as
      // null.
      object property = GetPropertyValue(name);
      if (property is string)
      {
        return (string)property;
      }
      return null;
    }

    /// <summary>
    /// Returns the specified connection property's raw value.
    /// </summary>
    public object GetPropertyValue(String name)
    {
      // A stored value wins over the two computed names below. A property saved under
      // "_userconnection", for example, hides the connection id.
      String key = StringUtil.NormalizePropertyName(name);
      if (properties.ContainsKey(key))
      {
        return properties.Get(key);
      }
      // The raw name is matched here, while the map lookup above used the normalized key.
      if (StringUtil.MatchesKey("_userconnection", name))
      {
        return connectionId;
      }
      if (StringUtil.MatchesKey("_defaultlocation", name))
      {
        // An empty Location falls back to the path found by a CommandDetector for
        // GetDefaultLocation. If that throws, the value read from Location is returned.
        String location = GetConnectionProperty("Location");
        if (location == null || location.Length <= 0)
        {
          try
          {
            location = new CommandDetector(GetDefaultLocation()).GetPath();
          }
          catch (Exception)
          {
          }
        }
        else if (location.StartsWith("file://"))
        {
          location = StringUtil.FromFileUri(location);
        }
        return location;
      }
      return null;
    }

    /// <summary>
    /// Returns the connection property with the specified name, or the default value if it is missing or invalid.
    /// </summary>
    public bool GetBoolProperty(String name, bool defaultValue)
    {
      try
      {
        // Only a MirorelException from the conversion is mapped to defaultValue; other exception
        // types reach the caller.
        return StringUtil.ToBoolean(GetConnectionProperty(name), defaultValue);
      }
      catch (MirorelException)
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Returns the connection property with the specified name, or the default value if it is missing or invalid.
    /// </summary>
    public int GetIntProperty(String name, int defaultValue)
    {
      try
      {
        // Same rule as GetBoolProperty: a MirorelException from the conversion gives defaultValue,
        // and other exceptions propagate.
        return StringUtil.ToInt(GetConnectionProperty(name), defaultValue);
      }
      catch (MirorelException)
      {
        return defaultValue;
      }
    }

    public void SetTraceEnabled(bool enable)
    {
      traceEnabled = enable;
    }

    public bool IsTraceEnabled()
    {
      return traceEnabled;
    }

    public void SetLogSettings(IPathWriter value)
    {
      logSettings = value;
    }

    /// <summary>
    /// The logger is rebuilt at once on an open connection (a sink without a log file gets one of
    /// its own); otherwise the sink takes effect when the connection opens.
    /// </summary>
    public void SetLogSink(IWaitable sink)
    {
      logSink = sink;
      // CreateLogger first closes the current FileLogger2, so the old file reference is released
      // before the new logger replaces it.
      if (connected)
      {
        CreateLogger();
      }
    }

    /// <summary>
    /// Logs a connection activity.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="level">The verbosity.</param>
    public void WriteLog(String message, int level)
    {
      // Every failure is swallowed so that logging cannot interrupt the operation being logged.
      try
      {
        // GetLogger may build a CallbackLogger on first use when log settings were set.
        ILogger currentLogger = GetLogger();
        if (currentLogger != null)
        {
          // Each line is tagged with the connection id, for example "[Connection: 3]" followed by
          // a tab and the message.
          currentLogger.Log(level, "", "[Connection: {0}]\t{1}", new String[] { connectionId, message });
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Returns true if connection is in an auto-commit mode.
    /// </summary>
    public bool GetAutoCommit()
    {
      // Like the other transaction methods below, this wraps every exception, MirorelException
      // included, as ConnectionException. A null access object from a failed creation ends up
      // wrapped the same way.
      IDataAccess access = GetDataAccess();
      try
      {
        return access.GetAutoCommit();
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Sets the connection into or out of an auto-commit mode.
    /// </summary>
    public void SetAutoCommit(bool autoCommit)
    {
      IDataAccess access = GetDataAccess();
      try
      {
        access.SetAutoCommit(autoCommit);
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Starts a transaction for the connection.
    /// </summary>
    public void BeginTransaction()
    {
      IDataAccess access = GetDataAccess();
      try
      {
        access.BeginTransaction();
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Commits the current transaction without closing the connection.
    /// </summary>
    public void CommitTransaction()
    {
      IDataAccess access = GetDataAccess();
      try
      {
        access.CommitTransaction();
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Rolls back the transaction without closing the connection.
    /// </summary>
    public void RollbackTransaction()
    {
      IDataAccess access = GetDataAccess();
      try
      {
        access.RollbackTransaction();
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    /// <summary>
    /// Sets the isolation level for the connection.
    /// </summary>
    public void SetIsolationLevel(int level)
    {
      // The level is passed through unchanged; its meaning is up to the data access object.
      IDataAccess access = GetDataAccess();
      try
      {
        access.SetIsolationLevel(level);
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    public FormatSettings GetConnectionStringBuilder()
    {
      return connectionStringBuilder;
    }

    /// <summary>
    /// Returns the dialect to be used with the connection.
    /// </summary>
    public Dialect GetDialect()
    {
      // Not null once the constructor has run, because InitializeDialect falls back to
      // Dialect.Default and no other code assigns the field.
      return dialect;
    }

    /// <summary>
    /// Returns the data access object to use for the initial execution.
    /// </summary>
    public virtual IDataAccess GetDataAccess()
    {
      // A failed creation is logged at level 1 and swallowed. The field stays null, so the next
      // call tries again and callers must handle a null return.
      if (dataAccess == null)
      {
        try
        {
          dataAccess = CreateDataAccess();
        }
        catch (Exception e)
        {
          WriteLog(StringUtil.GetExceptionMessage(e), 1);
        }
      }
      return dataAccess;
    }

    /// <summary>
    /// Returns the default data access object.
    /// </summary>
    public virtual IDataAccess CreateDataAccess()
    {
      DataAccessOptions options;
      // The supportenhancedsql property, false by default, is the only input that chooses between
      // the two option sets.
      if (GetBoolProperty("supportenhancedsql", false))
      {
        options = DataAccessOptions.EnhancedQuery;
      }
      else
      {
        options = DataAccessOptions.Default;
      }
      return CreateDataAccessWith(options);
    }

    /// <summary>
    /// Returns the data access object based off of the passed in options.
    /// </summary>
    public IDataAccess CreateDataAccessWith(DataAccessOptions options)
    {
      // When the builder names a type, the options are ignored and that type is instantiated
      // directly. Otherwise the registry decides.
      Type dataAccessType = GetConnectionStringBuilder().GetSourceType();
      if (dataAccessType != null)
      {
        foreach (ConstructorInfo constructor in dataAccessType.GetConstructors())
        {
          ParameterInfo[] parameters = constructor.GetParameters();
          // The first constructor, in GetConstructors order, whose single parameter is
          // IDataConnection or a type implementing it receives this connection.
          if (parameters.Length == 1 && typeof(IDataConnection).IsAssignableFrom(parameters[0].ParameterType))
          {
            return (IDataAccess)constructor.Invoke(new Object[] { this });
          }
        }
        // Without such a constructor, the type's parameterless constructor is used.
        return (IDataAccess)Activator.CreateInstance(dataAccessType);
      }
      return DataAccessRegistry.CreateDataAccess(this, options);
    }

    public String GetConnectionId()
    {
      return connectionId;
    }

    /// <summary>
    /// Returns the function resolver for the specific statement.
    /// </summary>
    public IFunctionResolver GetFunctionResolver(SqlStatement statement)
    {
      // A null statement gets the whole registry; otherwise the registry supplies a resolver for
      // that statement.
      if (statement == null)
      {
        return functionRegistry;
      }
      return functionRegistry.ForStatement(statement);
    }

    /// <summary>
    /// Returns the current log object.
    /// </summary>
    public ILogger GetLogger()
    {
      // A CallbackLogger is built only when no logger exists and log settings were given; it takes
      // the verbosity current at that moment.
      if (logger == null && logSettings != null)
      {
        logger = new CallbackLogger(logSettings, GetVerbosity());
      }
      return logger;
    }

    /// <summary>
    /// Sets the current log object.
    /// </summary>
    public void SetLogger(ILogger log)
    {
      logger = log;
    }

    public ValueConverter GetSchemaFormatter()
    {
      if (schemaFormatter == null)
      {
        // The schema formatter uses the builder's culture, which ConnectCore sets to the current
        // culture. The query formatter below uses the configured fallback culture. Both stay
        // cached until ResetState clears them.
        schemaFormatter = ValueConverter.CreateFromConnection(this);
        schemaFormatter.SetCulture(connectionStringBuilder.GetCulture());
      }
      return schemaFormatter;
    }

    public ValueConverter GetQueryFormatter()
    {
      if (queryFormatter == null)
      {
        queryFormatter = ValueConverter.CreateForSource(this);
        queryFormatter.SetCulture(connectionStringBuilder.GetFallbackCulture());
      }
      return queryFormatter;
    }

    /// <summary>
    /// Registers a custom function that can be utilized by the SQL-translation engine.
    /// </summary>
    public void RegisterFunction(IFunction function)
    {
      functionRegistry.RegisterContextual(function);
    }

    /// <summary>
    /// Returns the query evaluation algorithm.
    /// </summary>
    public IQueryEvaluation CreateQueryEvaluation()
    {
      // A configured type is created with its parameterless constructor. Without one,
      // NewGeneralEvaluation chooses between the two built-in evaluators.
      Type evaluationType = (Type)DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.QueryEvaluation);
      IQueryEvaluation evaluation = evaluationType == null ? null : (IQueryEvaluation)Activator.CreateInstance(evaluationType);
      if (evaluation == null)
      {
        if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.NewGeneralEvaluation, false))
        {
          evaluation = new WhereSentinel();
        }
        else
        {
          evaluation = new QueryEvaluator();
        }
      }
      // Each call returns a new evaluation object that is already bound to this connection.
      evaluation.SetConnection(this);
      return evaluation;
    }

    public ITransformListener GetCustomFunctions()
    {
      return customFunctions;
    }

    public void SetCustomFunctions(ITransformListener value)
    {
      customFunctions = value;
    }

    public String GetDefaultCatalog()
    {
      return defaultCatalog;
    }

    public void SetDefaultCatalog(String value)
    {
      defaultCatalog = value;
    }

    public String GetDefaultSchema()
    {
      return defaultSchema;
    }

    public void SetDefaultSchema(String value)
    {
      defaultSchema = value;
    }

    public void SetAuxiliaryHandler(INameMapper value)
    {
      auxiliaryHandler = value;
    }

    public INameMapper GetAuxiliaryHandler()
    {
      return auxiliaryHandler;
    }

    public IPageHandler GetMetadataLogger()
    {
      if (metadataLogger == null)
      {
        // Built once with whatever logger GetLogger returns at that time.
        metadataLogger = new TaskRegistry(GetLogger());
      }
      return metadataLogger;
    }

    public void SetMetadataLogger(IPageHandler value)
    {
      metadataLogger = value;
    }

    internal ConnectionSettings GetSettings()
    {
      // The settings are loaded before being returned, so callers can read the fields directly.
      settings.Load(this);
      return settings;
    }

    internal QueryCacheManager GetPropertySynchronizer()
    {
      return PropertyWatcher;
    }

    internal RebuildOptions GetRebuildOptions()
    {
      // A quote pattern is set only when both quotes are configured. For example, "[" and "]" give
      // the pattern "[{0}]".
      RebuildOptions options = RebuildOptions.SQLite;
      String openQuote = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.IdentifierOpenQuote, (string)null);
      String closeQuote = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.IdentifierCloseQuote, (string)null);
      if (openQuote != null && closeQuote != null)
      {
        options.SetIdentifierQuotePattern(openQuote + "{0}" + closeQuote);
      }
      return options;
    }

    internal int GetTimeoutSeconds()
    {
      // 15 seconds is kept whenever ParseInt throws for any reason, for example on a missing or
      // non-numeric Timeout.
      int timeout = 15;
      try
      {
        timeout = ValueConverter3.ParseInt(GetConnectionProperty("Timeout"));
      }
      catch (Exception)
      {
      }
      return timeout;
    }

    /// <summary>
    /// Resolves a relative path against the current directory; returns null if it does not exist.
    /// </summary>
    public String ResolvePath(String path, bool allowDirectory)
    {
      try
      {
        // Null or empty input is returned unchanged.
        if (StringUtil.IsNullOrEmpty(path))
        {
          return path;
        }
        // An absolute path is returned without checking that it exists.
        if (StringUtil.IsAbsolutePath(path))
        {
          return path;
        }
        String expanded = ExpandHomeDirectory(path);
        if (expanded != null)
        {
          return expanded;
        }
        // For example, with the current directory C:\work, "data.csv" becomes C:\work\data.csv if
        // that file exists.
        String combined = StringUtil.CombinePath(Directory.GetCurrentDirectory(), path);
        // A directory is accepted only when allowDirectory is true; otherwise only an existing
        // file qualifies.
        if (allowDirectory && StringUtil.DirectoryExists(combined))
        {
          return combined;
        }
        if (StringUtil.FileExists(combined))
        {
          return combined;
        }
        // This throw is caught by the method's own catch, so a missing path gives null rather than
        // an exception.
        throw new MirorelException("ConnectionException", ErrorFactory2.Format("The file or folder {0} does not exist.", new Object[] { combined }));
      }
      catch (Exception)
      {
        return null;
      }
    }

    public String GetLocation()
    {
      // A file URI in Location is turned into a plain path before it is resolved.
      String location = GetConnectionProperty("Location");
      if (location != null && location.StartsWith("file://"))
      {
        location = StringUtil.FromFileUri(location);
      }
      location = ResolveLocation(location);
      if (location != null)
      {
        return location;
      }
      // The result is not null: an unset Location gives "".
      return "";
    }

    public bool GetTransportFlag()
    {
      settings.Load(this);
      // An unset or unparsed flag counts as false.
      return settings.TransportFlag.HasValue && settings.TransportFlag.Value;
    }

    public int GetVerbosity()
    {
      settings.Load(this);
      if (settings.Verbosity.HasValue)
      {
        return settings.Verbosity.Value;
      }
      // An unset or unparsed Verbosity gives 1.
      return 1;
    }

    public bool GetOfflineFlag()
    {
      settings.Load(this);
      return settings.OfflineFlag.HasValue && settings.OfflineFlag.Value;
    }

    internal String GetEffectiveSchema()
    {
      // With multi-schema support the location alone is the schema path.
      if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas))
      {
        return GetLocation();
      }
      String schema = GetSchemaName();
      // A null schema, or the fixed literal that GetSchemaName returns before open, maps to the
      // bare location. The comparison ignores case.
      if (schema == null || StringHelper.EqualsIgnoreCase(schema, "DrabeDex"))
      {
        return GetLocation();
      }
      // Otherwise the schema name is combined with the location, for example a location plus
      // "sales" gives that location's "sales" path.
      return StringUtil.CombineSchemaPath(GetLocation(), schema, false);
    }

    internal String GetConfiguredSchema()
    {
      // "" means no configured schema; GetSchemaName then goes on to the schema property.
      if (!DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.AllowMultipleSchemas))
      {
        return "";
      }
      String schema = GetConnectionProperty("schema");
      if (schema == null || schema.Length <= 0)
      {
        // An empty schema property falls back to the profile property.
        schema = GetConnectionProperty("profile");
      }
      return schema;
    }

    internal String GetLogFile()
    {
      settings.Load(this);
      // An unset log file gives "".
      if (settings.LogFile != null)
      {
        return settings.LogFile;
      }
      return "";
    }

    internal bool IsUpperCaseIdentifiers()
    {
      return GetBoolProperty("UpperCaseIdentifiers", false);
    }

    internal void LoadSettingsProperties()
    {
      // The three strings are applied in this order, so a name in profilesettings overwrites the
      // same name from applicationsettings or other.
      if (properties.ContainsKey("other"))
      {
        LoadPropertiesFrom((string)properties.Get("other"));
      }
      if (properties.ContainsKey("applicationsettings"))
      {
        LoadPropertiesFrom((string)properties.Get("applicationsettings"));
      }
      if (properties.ContainsKey("profilesettings"))
      {
        LoadPropertiesFrom((string)properties.Get("profilesettings"));
      }
    }

    internal void LoadPropertiesFrom(String text)
    {
      // Each pair goes through SetProperty, so keys are normalized and the catalog, schema, uid
      // and pwd aliases apply. The open-state check of SetConnectionProperty does not apply.
      PropertyMap values = ProviderHelper.ParseNameValues(text);
      IReadable keys = values.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String key = (string)keys.GetValueObject();
        SetProperty(key, (string)values.Get(key));
      }
    }

    internal String GetInstanceId()
    {
      return instanceId;
    }

    /// <summary>
    /// Returns the connection string used to connect to the data source.
    /// </summary>
    public String BuildConnectionString(bool cacheKeyOnly)
    {
      // No masking: sensitive values appear as stored.
      return BuildConnectionStringWith(cacheKeyOnly, false);
    }

    /// <summary>
    /// Returns the connection string, optionally limited to cache key properties and with sensitive values masked.
    /// </summary>
    public String BuildConnectionStringWith(bool cacheKeyOnly, bool maskSensitive)
    {
      TextBuilder result = new TextBuilder();
      ObjectList3 names = new ObjectList3();
      IReadable keys = properties.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String key = (string)keys.GetValueObject();
        names.Add(key);
      }
      // Names are sorted, so the same set of properties always gives the same string, whatever
      // order they were set in.
      names.Sort();
      for (int i = 0; i < names.Count(); i++)
      {
        String name = (string)names.Get(i);
        object rawValue = properties.Get(name);
        // Values that are not strings are left out.
        if (rawValue is string)
        {
          String value = (string)rawValue;
          // connectionobject is excluded in every mode.
          if (!name.Equals("connectionobject"))
          {
            // In cacheKeyOnly mode, names starting with an underscore and names that are not cache
            // key properties are dropped.
            if (!cacheKeyOnly || !name.StartsWith("_"))
            {
              if (!cacheKeyOnly || IsCacheKeyProperty(name))
              {
                if (maskSensitive)
                {
                  // The cache connection string is masked as a whole connection string; other
                  // values are masked by name against the configured list of secret setting names.
                  if (name.ToLower().Equals("cacheconnection"))
                  {
                    value = StringUtil.MaskConnectionString(value, false);
                  }
                  else
                  {
                    value = StringUtil.MaskPropertyValue(name, value, ProviderConfig.GetSecretSettingNames());
                  }
                }
                // Values are quoted with embedded quotes doubled. For example, a value a"b becomes
                // "a""b", and two entries give name1="v1";name2="v2".
                value = "\"" + value.Replace("\"", "\"\"") + "\"";
                if (result.Length > 0)
                {
                  result.Append(";");
                }
                result.Append(StringUtil.Format("{0}={1}", new String[] { name, value }));
              }
            }
          }
        }
      }
      return result.ToString();
    }

    public String GetDefaultLocation()
    {
      // Returns "", so the _defaultlocation fallback hands an empty path to CommandDetector.
      return "";
    }

    // the other names the data-access layers call these under
    public bool UseUppercaseNames() { return IsUpperCaseIdentifiers(); }
    public bool IsOfflineMode() { return GetOfflineFlag(); }
    public void Log(String message, int level) { WriteLog(message, level); }

    public TableInfoList FindTablesAndViews(String catalog, String schema, String table, bool includeEmpty)
    {
      // Tables come first and views are appended. IsReadOnly false leaves both unsorted, whatever
      // SortTables says.
      ReadFlags options = new ReadFlags();
      options.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
      options.AllowEmpty = includeEmpty;
      options.IsReadOnly = false;
      try
      {
        TableInfoList result = new TableInfoList();
        result.AddRange(QueryTables(catalog, schema, table, options));
        result.AddRange(QueryViews(catalog, schema, table, options));
        return result;
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    public object GetDbOption(DbOptions option)
    {
      return DataAccessRegistry.AppConfig.GetConfigAsObject(option);
    }

    public bool IsCachedProperty(String name)
    {
      // Built on the first call for all connections and never rebuilt. The supported statements
      // are split on commas and each name is stored as a key.
      if (cachedPropertyNames == null)
      {
        cachedPropertyNames = new KeyValueMap<string, bool>();
        String[] names = StringUtil.Split(ProviderConfig.GetSupportedStatements(), true, ",", true);
        if (names != null)
        {
          foreach (String propertyName in names)
          {
            cachedPropertyNames.Put(propertyName, true);
          }
        }
      }
      return cachedPropertyNames.ContainsKey(name);
    }

    internal TableInfoList FindTablesOfKind(String catalog, String schema, String table, SortOrder2 kind, bool includeEmpty)
    {
      ReadFlags options = new ReadFlags();
      options.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
      options.AllowEmpty = includeEmpty;
      options.IsReadOnly = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SortTables, true);
      try
      {
        // SortOrder2.Unsorted selects views; any other value selects tables.
        if (kind == SortOrder2.Unsorted)
        {
          return new TableInfoList(QueryViews(catalog, schema, table, options));
        }
        return new TableInfoList(QueryTables(catalog, schema, table, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    internal ColumnInfoCollection FindColumnsDetailed(String catalog, String schema, String table, bool includeEmpty, bool includeHidden)
    {
      // IsUpdatable false means no walk over tables; includeEmpty controls the 1001 condition and
      // includeHidden controls the 1002 condition.
      UpdateFlags options = new UpdateFlags();
      options.IsUpdatable = false;
      options.IsInsertable = includeEmpty;
      options.IsReadable = includeHidden;
      try
      {
        return new ColumnInfoCollection(QueryColumns(catalog, schema, table, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    internal ProcedureInfoList FindProceduresDetailed(String catalog, String schema, String pattern, bool includeEmpty)
    {
      InsertFlags options = new InsertFlags();
      options.IsSortable = false;
      options.IsFilterable = includeEmpty;
      // Sorting follows SortProcedures, which defaults to true.
      options.IsNullable = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SortProcedures, true);
      try
      {
        return new ProcedureInfoList(QueryProcedures(catalog, schema, pattern, options));
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
    }

    internal ParameterInfoList FindProcedureParametersDetailed(String catalog, String schema, String procedure, bool includeEmpty)
    {
      SpParameterInfo[] parameters;
      try
      {
        // Goes through GetProcedureParameters, so only an exact procedure name narrows the source
        // query. Failures are wrapped as ConnectionException.
        parameters = GetProcedureParameters(catalog, schema, procedure);
      }
      catch (Exception e)
      {
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
      return new ParameterInfoList(parameters);
    }

    protected internal virtual DbOption CreateDbOption()
    {
      // Rebuilt on demand after ResetState has nulled it.
      if (dbOption == null)
      {
        dbOption = DataAccessRegistry.AppConfig.Build();
      }
      return dbOption;
    }

    internal void ResetState()
    {
      // Teardown order: the metadata loader, the watcher's connections, the metadata logger, the
      // metadata cache key, the cache data access objects, then iterators bound to this
      // connection.
      GetMetadataLoader().Reset();
      PropertyWatcher.DisposeConnections();
      if (metadataLogger != null)
      {
        metadataLogger.Reset();
      }
      if (metadataCache != null)
      {
        // The cache key is released before the cache object is dropped.
        metadataCache.ReleaseCacheKey();
        metadataCache = null;
      }
      if (dataAccessManager != null)
      {
        dataAccessManager.DisconnectAll();
      }
      IteratorPageRequest.ReleaseAllIterators(this);
      // All properties are discarded, including those set before Open, so reopening needs them set
      // again. The dialect, the function registry and the logger field are not touched here.
      properties = new KeyValueMap<string, object>();
      connected = false;
      dataAccess = null;
      schemaFormatter = null;
      queryFormatter = null;
      dbOption = null;
      dataAccessManager = null;
    }

    internal void ValidateLocation()
    {
      // GetLocation gives "" when Location is unset, and then nothing below is checked.
      String location = GetLocation();
      bool isDefaultLocation = false;
      // The provider's DefaultLocation metadata value, resolved the same way as Location, marks
      // the one folder this method may create.
      String defaultLocation = ResolveLocation(ProviderConfig.GetMetaDataValue("DefaultLocation"));
      if (!StringUtil.IsNullOrEmpty(location) && location.Equals(defaultLocation))
      {
        isDefaultLocation = true;
      }
      // A missing default location is created, not reported.
      if (isDefaultLocation && !StringUtil.DirectoryExists(location))
      {
        StringUtil.CreateDirectory(defaultLocation);
      }
      String schemaLocation = GetEffectiveSchema();
      // The schema subfolder is checked when multiple schemas are allowed and the effective schema
      // path differs from the location.
      bool usesSchemaFolder = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.AllowMultipleSchemas) && schemaLocation != location;
      if (!StringUtil.IsNullOrEmpty(location))
      {
        String path = StringUtil.GetFullPath(usesSchemaFolder ? schemaLocation : location);
        if (!StringUtil.DirectoryExists(path))
        {
          // For the default location the missing folder is created and the method returns. Any
          // other missing folder throws one of the two errors below.
          if (isDefaultLocation)
          {
            StringUtil.CreateDirectory(path);
            return;
          }
          if (usesSchemaFolder)
          {
            // For example, Location C:\data with schema "sales" and no sales subfolder throws this
            // message, naming the full schema path.
            throw ErrorFactory2.Create("ConnectionException", "The file or the folder provided in the connection string does not exist. This provider uses multiple schemas so you must ensure a subfolder exists for the specified schema. Location: {0}", new Object[] { path });
          }
          throw ErrorFactory2.Create("ConnectionException", "The file or the folder provided in the connection string does not exist. Location: {0}", new Object[] { path });
        }
      }
    }

    private void ConnectCore()
    {
      // Nested property strings are loaded first so that culture, location and logging all see
      // their values.
      LoadSettingsProperties();
      connectionStringBuilder.SetCulture(GetCurrentCulture());
      connectionStringBuilder.SetFallbackCulture(GetConfiguredCulture());
      // ValidateLocation runs before LoadRuntimeSettings, so a Location that comes from the
      // runtime settings file is not checked here.
      ValidateLocation();
      LoadRuntimeSettings();
      // Default values only fill keys that are still missing, so they must come after explicit and
      // runtime settings.
      LoadDefaultPropertyValues();
      PropertyWatcher.Initialize();
      // The fingerprint is refreshed with true only after every property is in place.
      PropertyWatcher.RefreshFingerprint(true);
      ApplyValueModes();
      // The logger is built after all settings so that LogFile, Verbosity and LogPrefix are final.
      CreateLogger();
      EnsureDataAccess();
      // TransportConnectOnOpen defaults to true. When it is false the data access object exists
      // but Connect is not called during open.
      if (GetBoolProperty("TransportConnectOnOpen", true))
      {
        ConnectTransport();
      }
      // Runs while connected is still false, so the catalog and schema come from the configured
      // defaults or the fixed literals.
      EnsureDefaultCatalogAndSchema();
      ApplyCustomFunctionSetting();
      // Set last, so a failure in any step above leaves the connection closed.
      connected = true;
    }

    /// <summary>
    /// Sets the specified connection property to the specified value.
    /// </summary>
    public void SetProperty(String name, object value)
    {
      // The key is normalized and then stripped of whitespace, so different spellings of the same
      // name share one entry.
      String key = StringUtil.NormalizePropertyName(name);
      key = whitespacePattern.Replace(key, string.Empty);
      if (properties == null)
      {
        properties = new KeyValueMap<string, object>();
      }
      // A null value stores nothing and does not remove an existing entry. The fingerprint, cache
      // key and settings are still refreshed below.
      if (value != null)
      {
        String catalogProperty = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.CatalogProperty);
        String schemaProperty = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SchemaProperty);
        // A property named like the configured catalog or schema property, compared ignoring case,
        // is also stored under "catalog" or "schema". For example, with CatalogProperty
        // "database", setting Database also sets catalog.
        if (!StringUtil.IsNullOrEmpty(catalogProperty) && StringUtil.EqualsIgnoreCase(key, catalogProperty))
        {
          properties.Put("catalog", value);
        }
        else if (!StringUtil.IsNullOrEmpty(schemaProperty) && StringUtil.EqualsIgnoreCase(key, schemaProperty))
        {
          properties.Put("schema", value);
        }
        properties.Put(key, value);
        // The raw name is compared exactly, so only "uid" and "pwd" spelled this way get the user
        // and password aliases.
        if (name.Equals("uid"))
        {
          properties.Put("user", value);
        }
        if (name.Equals("pwd"))
        {
          properties.Put("password", value);
        }
      }
      // Runs on every call, even during open, so any cached settings snapshot and metadata cache
      // key follow the newest properties.
      PropertyWatcher.RefreshFingerprint(false);
      if (metadataCache != null)
      {
        metadataCache.RefreshCacheKey();
      }
      settings.Reset();
    }

    private void EnsureDefaultCatalogAndSchema()
    {
      // Only for single-catalog providers. ListCatalogs returns nothing when ReturnCatalog is
      // false, and then no catalog is set.
      if (GetConnectionProperty("catalog") == null && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
      {
        String[] catalogs = ListCatalogs();
        if (catalogs != null && catalogs.Length != 0)
        {
          SetProperty("catalog", catalogs[0]);
        }
      }
      // The schema comes from the first ListSchemas entry. That entry's schema is null when
      // ReturnSchema is false, and SetProperty then stores nothing.
      if (GetConnectionProperty("schema") == null && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
      {
        SchemaInfo[] schemas = ListSchemas(GetCatalogName());
        if (schemas != null && schemas.Length != 0)
        {
          SetProperty("schema", schemas[0].GetSchemaName());
        }
      }
    }

    private void CreateLogger()
    {
      // Any failure while building the logger is swallowed and leaves the field null. GetLogger
      // then falls back to a CallbackLogger only if log settings were given.
      try
      {
        // A rebuilt logger gives up the reference of the one it replaces.
        if (logger is FileLogger2)
          ((FileLogger2)logger).Close();
        logger = null;
        // A relative log file is resolved against the location here.
        String logFile = GetLogFilePath();
        int verbosity = GetVerbosity();
        if (StringUtil.IsNullOrEmpty(logFile) && logSink != null)
        {
          logFile = "SINKEVENT://" + GetInstanceId();
        }
        if (logFile != null && logFile.Length > 0)
        {
          // With a sink, the log file and the verbosity are written back as properties. The
          // verbosity is raised to at least 3: "1" becomes "3", while "5" stays "5".
          if (logSink != null)
          {
            SetProperty("logfile", logFile);
            int sinkVerbosity = StringUtil.ToInt(GetConnectionProperty("Verbosity"), 3);
            if (sinkVerbosity < 3)
            {
              sinkVerbosity = 3;
            }
            SetProperty("verbosity", StringUtil.IntToString(sinkVerbosity));
          }
          // The log is looked up or created by its file path, with the raw maxlogfilesize property
          // value as its size limit.
          Logger fileLog = Logger.GetOrCreate(logFile, verbosity, GetMaxLogFileSize());
          if (logSink != null)
          {
            fileLog.SetSink(logSink);
          }
          String prefix = GetConnectionProperty("LogPrefix");
          if (!StringUtil.IsNullOrEmpty(prefix))
          {
            fileLog.SetTag(prefix);
          }
          String logKey = fileLog.GetKey();
          // The connection holds a FileLogger2 that refers to the shared log by key.
          logger = new FileLogger2(logKey, verbosity);
        }
      }
      catch (Exception)
      {
      }
    }

    private String GetLogFilePath()
    {
      String logFile = GetLogFile();
      if (logFile != null && logFile.Length > 0)
      {
        String baseDirectory = GetBaseDirectory();
        if (!System.IO.Path.IsPathRooted(logFile))
        {
          // For example, "app.log" with Location C:\data becomes C:\data\app.log. A rooted path is
          // kept as it is.
          logFile = StringUtil.CombinePath(baseDirectory, logFile);
        }
      }
      return logFile;
    }

    private String GetBaseDirectory()
    {
      String location = GetLocation();
      if (location != null)
      {
        return location;
      }
      return Directory.GetCurrentDirectory();
    }

    private CultureInfo GetCurrentCulture()
    {
      return ValueConverter.GetCultureByName("Current");
    }

    private CultureInfo GetConfiguredCulture()
    {
      // The culture property comes first, then the configured CultureName; the result goes to
      // GetCultureOrInvariant.
      String culture = GetConnectionProperty("culture");
      if (StringUtil.IsNullOrEmpty(culture))
      {
        culture = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.CultureName);
      }
      return ValueConverter.GetCultureOrInvariant(culture);
    }

    private String GetMaxLogFileSize()
    {
      return GetConnectionProperty("maxlogfilesize");
    }

    private void LoadRuntimeSettings()
    {
      // Read straight from the map under its normalized key. An unset or empty value means there
      // is no runtime settings file.
      String file = (string)properties.Get("runtimesettings");
      if (file == null || file.Length <= 0)
      {
        return;
      }
      CommandDetector locator = new CommandDetector(file);
      // A named file that does not exist stops the open with a ConnectionException.
      if (!locator.Exists())
      {
        throw ErrorFactory2.Create("ConnectionException", "Loading runtime settings failed. The file specified does not exist. File: {0}.", new Object[] { file });
      }
      String content = StringUtil.ReadFile(file);
      // Leading and trailing whitespace is trimmed by scanning for the first and last
      // non-whitespace characters.
      int start = 0;
      for (; start < content.Length; start++)
      {
        if (!char.IsWhiteSpace(content[start]))
        {
          break;
        }
      }
      int end = content.Length - 1;
      for (; end > start; end--)
      {
        if (!char.IsWhiteSpace(content[end]))
        {
          break;
        }
      }
      // Each line becomes one name=value pair. For example, "a=1\r\nb=2" becomes "a=1;b=2" before
      // parsing.
      content = StringHelper.Substring(content, start, end + 1).Replace("\r\n", "\n").Replace("\n", ";");
      PropertyMap values = ProviderHelper.ParseNameValues(content);
      IReadable keys = values.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String key = (string)keys.GetValueObject();
        // Each pair goes through SetProperty, so these values overwrite same-named explicit
        // properties.
        SetProperty(key, (string)values.Get(key));
      }
    }

    private void LoadDefaultPropertyValues()
    {
      // Default values are loaded only when the DbOption reports dynamic properties.
      if (!CreateDbOption().GetHasDynamicProperty())
      {
        return;
      }
      using (ItemEnumerator2<DataRow2> rows = LoadConnectionInfo().Enumerate())
      {
        while (rows.MoveNext())
        {
          DataRow2 row = rows.Current;
          String name = row.GetValue("info:name");
          if (name != null)
          {
            // Names are lower-cased and stripped of whitespace to match the stored key form. They
            // are put straight into the map, so SetProperty's aliases and refreshes do not apply.
            name = StringUtil.RegexReplace(name.ToLower(), "\\s+", "");
            if (!properties.ContainsKey(name))
            {
              String defaultValue = row.GetValue("info:default");
              // A missing default is stored as "", so the key then counts as set.
              properties.Put(name, defaultValue == null ? "" : defaultValue);
            }
          }
        }
      }
      // Needed because the map was changed without SetProperty, which would otherwise have reset
      // the snapshot.
      settings.Reset();
    }

    /// <summary>
    /// A read failure of MirorelException type yields an empty list instead of an error. Rows of type
    /// SUMMARY are left out.
    /// </summary>
    internal ItemList<DataRow2> LoadConnectionInfo()
    {
      ItemList<DataRow2> rows;
      try
      {
        // Only a MirorelException from the read is mapped to an empty list; any other exception
        // reaches the caller.
        SchemaCacheConnection source = new SchemaCacheConnection(this, null);
        rows = source.ReadMetadata("sys_connect.rsd", true);
      }
      catch (MirorelException)
      {
        rows = null;
      }
      ItemList<DataRow2> result = new ItemList<DataRow2>();
      if (rows != null)
      {
        using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate())
        {
          while (enumerator.MoveNext())
          {
            DataRow2 row = enumerator.Current;
            String type = row.GetValue("info:type");
            if (!StringUtil.EqualsIgnoreCase("SUMMARY", type))
            {
              result.Add(row);
            }
          }
        }
      }
      return result;
    }

    private void ConnectTransport()
    {
      TextBuilder message = new TextBuilder();
      message.Append("Executed connect: ");
      long timeBefore = Clock.CurrentTimeMillis();
      long timeAfter;
      try
      {
        // Builds the data access object if EnsureDataAccess could not. A failure this time reaches
        // the catch and stops the open.
        if (dataAccess == null)
        {
          dataAccess = CreateDataAccess();
        }
        dataAccess.Connect();
      }
      catch (Exception e)
      {
        message.Append(" Error: " + StringUtil.GetExceptionMessage(e));
        WriteLog(message.ToString(), 0);
        if (e is MirorelException)
          throw (MirorelException)e;
        // Other exceptions are wrapped with an empty error code, unlike the ConnectionException
        // used elsewhere.
        throw new MirorelException("", MailException.GetMessage(e));
      }
      timeAfter = Clock.CurrentTimeMillis();
      // Elapsed time in milliseconds. A 120 ms connect logs "Executed connect: Success: (120 ms)"
      // at level 4.
      message.Append("Success: (" + (timeAfter - timeBefore) + " ms)");
      WriteLog(message.ToString(), 4);
    }

    private void DisconnectDataAccess()
    {
      TextBuilder message = new TextBuilder();
      message.Append("Executed sys_disconnect: ");
      long timeBefore = Clock.CurrentTimeMillis();
      long timeAfter;
      try
      {
        // GetDataAccess may create a new object if none exists, and then disconnects it.
        GetDataAccess().Disconnect();
      }
      catch (Exception e)
      {
        message.Append(" Error: " + StringUtil.GetExceptionMessage(e));
        WriteLog(message.ToString(), 0);
        // Failures are logged at level 0 and not rethrown, so CloseAndReset still resets its
        // state.
        return;
      }
      timeAfter = Clock.CurrentTimeMillis();
      message.Append("Success: (" + (timeAfter - timeBefore) + " ms)");
      WriteLog(message.ToString(), 4);
    }

    private void ApplyCustomFunctionSetting()
    {
      // Registered functions are allowed only when allowcustomfunctions is true; it defaults to
      // false.
      functionRegistry.SetAllowRegistered(GetBoolProperty("allowcustomfunctions", false));
    }

    private void EnsureDataAccess()
    {
      // A failure is logged and leaves the field null, so ConnectTransport tries once more and
      // that attempt can fail the open.
      if (dataAccess == null)
      {
        try
        {
          dataAccess = CreateDataAccess();
        }
        catch (Exception e)
        {
          WriteLog(StringUtil.GetExceptionMessage(e), 1);
        }
      }
    }

    private void InitializeDialect()
    {
      // Three sources are tried in turn: the type named by the builder, a Dialect in the
      // configuration, then Dialect.Default.
      if (dialect == null)
      {
        try
        {
          Type dialectType = GetConnectionStringBuilder().GetTargetType();
          if (dialectType != null)
          {
            dialect = (Dialect)Activator.CreateInstance(dialectType);
          }
        }
        catch (Exception e)
        {
          // During the constructor both logger and logSettings are still null, so this message is
          // not written anywhere.
          WriteLog(StringUtil.GetExceptionMessage(e), 1);
        }
      }
      if (dialect == null)
      {
        object configured = DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.Dialect);
        if (configured is Dialect)
        {
          dialect = (Dialect)configured;
        }
      }
      if (dialect == null)
      {
        dialect = Dialect.Default;
      }
    }

    private void ApplyValueModes()
    {
      // Each mode is replaced only when its property is present; otherwise the starting value
      // stays.
      if (properties.ContainsKey("emptyvaluemode"))
      {
        emptyValueMode = ModeOptions.ParseEmpty((string)properties.Get("emptyvaluemode"));
      }
      if (properties.ContainsKey("nullvaluemode"))
      {
        nullValueMode = ModeOptions.ParseNull((string)properties.Get("nullvaluemode"));
      }
    }

    /// <summary>
    /// Returns true if the property is part of the cache key, otherwise false.
    /// </summary>
    private bool IsCacheKeyProperty(String name)
    {
      bool isCacheKeyProperty = false;
      // With a configured list, the lower-cased name is searched for inside the list text. For
      // example, with "location,user" the name "User" counts.
      String cacheKeyProperties = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.CacheKeyProperties);
      if (!StringUtil.IsNullOrEmpty(cacheKeyProperties))
      {
        if (cacheKeyProperties.IndexOf(name.ToLower()) != -1)
        {
          isCacheKeyProperty = true;
        }
      }
      else if (!name.ToLower().Equals("schemacacheduration") && !name.ToLower().Equals("other"))
      {
        // Without a list, every property counts except schemacacheduration and other.
        isCacheKeyProperty = true;
      }
      return isCacheKeyProperty;
    }

    // Merges the columns of all tables into one collection.
    private ColumnInfoCollection MergeAllColumns(KeyValueMap<string, ColumnInfoCollection> tableColumns)
    {
      ColumnInfoCollection merged = new ColumnInfoCollection();
      IReadable keys = tableColumns.GetKeyEnumerator();
      while (keys.HasValue())
      {
        String key = keys.GetValueObject().ToString();
        ColumnInfoCollection columns = tableColumns.Get(key);
        for (int i = 0; i < columns.Count(); i++)
        {
          ColumnInfo column = columns.ColumnAt(i);
          // Columns are matched by name and alias across all tables. Two tables that both expose
          // "id" with the same alias throw MailException.
          if (!merged.ContainsColumn(column.GetColumnName(), column.GetColumnAlias()))
          {
            merged.Add(column);
          }
          else
          {
            throw new MailException(ErrorFactory2.Format("The column name [{0}] already exists.", new Object[] { column.GetColumnName() }));
          }
        }
      }
      return merged;
    }

    private ColumnInfoCollection ResolveQueryColumns(SqlStatement statement, KeyValueMap<string, ColumnInfoCollection> tableColumns)
    {
      ColumnInfoCollection result = new ColumnInfoCollection();
      foreach (SqlColumn column in statement.GetColumns())
      {
        // A wildcard replaces the result with a whole column set; a named column is appended to
        // it.
        if (column is SqlWildcardColumn)
        {
          SqlTable table = column.GetTable();
          // An unqualified * takes the statement table's columns when they are present; otherwise
          // it merges the columns of every collected table.
          if (table == null)
          {
            String tableName = statement.GetTableName();
            if (!tableColumns.ContainsKey(tableName.ToLower()))
            {
              result = MergeAllColumns(tableColumns);
            }
            else
            {
              result = tableColumns.Get(tableName.ToLower());
            }
          }
          else if (tableColumns.ContainsKey(statement.GetResolvedTableName(table.GetName()).ToLower()))
          {
            // For a qualified wildcard, the table name or alias is resolved first and its columns
            // are used if they were collected.
            result = tableColumns.Get(statement.GetResolvedTableName(table.GetName()).ToLower());
          }
        }
        else
        {
          SqlTable table = column.GetTable();
          if (table == null)
          {
            // An unqualified column is looked up only in the statement's main table. Columns that
            // are not found are left out without an error.
            SqlTable selectedTable = statement.GetTable();
            if (selectedTable != null && tableColumns.ContainsKey(selectedTable.GetName().ToLower()))
            {
              ColumnInfoCollection fullColumnSet = tableColumns.Get(selectedTable.GetName().ToLower());
              if (fullColumnSet.ContainsColumn(column.GetColumnName(), column.GetAlias()))
              {
                result.Add(fullColumnSet.FindColumnByName(column.GetColumnName(), column.GetAlias()));
              }
            }
          }
          else
          {
            String fullTableName = statement.GetResolvedTableName(table.GetName());
            if (tableColumns.ContainsKey(fullTableName.ToLower()))
            {
              ColumnInfoCollection fullColumnSet = tableColumns.Get(fullTableName.ToLower());
              // The column is resolved against the full table name before lookup, so a column
              // written with an alias or a short name finds its real entry.
              if (fullColumnSet.ContainsColumn(statement.GetResolvedColumn(fullTableName, column.GetColumnName()).GetColumnName(), column.GetAlias()))
              {
                result.Add(fullColumnSet.FindColumnByName(statement.GetResolvedColumn(fullTableName, column.GetColumnName()).GetColumnName(), column.GetAlias()));
              }
            }
          }
        }
      }
      return result;
    }

    private void CollectStatementColumns(SqlStatement statement, KeyValueMap<string, ColumnInfoCollection> tableColumns)
    {
      bool multiTable;
      SqlCollection<SqlJoin> joins;
      SqlCollection<SqlTable> tables;
      // Common table expressions are resolved first and stored under their names, so later
      // references to them find their columns.
      if (statement.GetWithClause() != null)
      {
        foreach (SqlTable table in statement.GetWithClause())
        {
          if (table.GetQuery() != null)
          {
            CollectStatementColumns(table.GetQuery(), tableColumns);
            tableColumns.Put(table.GetValidName().ToLower(), ResolveQueryColumns(table.GetQuery(), tableColumns));
          }
        }
      }
      multiTable = false;
      joins = null;
      tables = null;
      if (statement is SqlQueryStatement)
      {
        joins = ((SqlQueryStatement)statement).GetJoins();
        if (statement is SqlSelectStatement)
        {
          tables = ((SqlSelectStatement)statement).GetTables();
        }
      }
      // A statement counts as multi-table when it has more than one FROM table or any join. Its
      // columns are then flattened.
      if ((tables != null && tables.Size() > 1) || (joins != null && joins.Size() > 0))
      {
        multiTable = true;
      }
      // Joins are collected before the FROM tables and the main table. Because a key that is
      // already present is not looked up again, the first entry for a name wins.
      if (joins != null)
      {
        foreach (SqlJoin join in joins)
        {
          if (join.GetTable() != null)
          {
            CollectTableColumns(join.GetTable(), tableColumns, multiTable);
          }
        }
      }
      if (tables != null)
      {
        foreach (SqlTable table in tables)
        {
          CollectTableColumns(table, tableColumns, multiTable);
        }
      }
      if (statement.GetTable() != null)
      {
        CollectTableColumns(statement.GetTable(), tableColumns, multiTable);
      }
    }

    private void CollectTableColumns(SqlTable table, KeyValueMap<string, ColumnInfoCollection> tableColumns, bool multiTable)
    {
      // A derived table is resolved recursively, and its output columns are stored under its name.
      if (table.GetQuery() != null)
      {
        CollectStatementColumns(table.GetQuery(), tableColumns);
        tableColumns.Put(table.GetValidName().ToLower(), ResolveQueryColumns(table.GetQuery(), tableColumns));
      }
      // A nested join is followed, and then the method returns without looking up the table's own
      // name.
      if (table.GetNestedJoin() != null)
      {
        SqlTable nestedTable = table.GetNestedJoin();
        if (nestedTable != null)
        {
          CollectTableColumns(nestedTable, tableColumns, multiTable);
        }
        return;
      }
      if (table.GetJoin() != null)
      {
        SqlTable joinedTable = table.GetJoin().GetTable();
        if (joinedTable != null)
        {
          CollectTableColumns(joinedTable, tableColumns, multiTable);
        }
      }
      // Table-valued functions and nameless tables are skipped, as are tables already present in
      // the map.
      if (table.GetTableValueFunction() == null && !StringUtil.IsNullOrEmpty(table.GetName()))
      {
        String fullTableName = table.GetValidName().ToLower();
        if (!tableColumns.ContainsKey(fullTableName))
        {
          String pseudoColumns = GetConnectionProperty("PseudoColumns");
          // Hidden columns are included and then filtered with the PseudoColumns property. A
          // lookup failure throws ConnectionException.
          ColumnInfoCollection columns = FindColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), true).FilterColumns(table.GetName(), false, pseudoColumns);
          if (multiTable)
          {
            columns = FlattenColumns(columns);
          }
          tableColumns.Put(fullTableName, columns);
        }
      }
    }

    internal TableInfo[] QueryTables(String catalog, String schema, String table, ReadFlags options)
    {
      IDataAccess access = GetMetadataAccess();
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern tableCondition = LikePattern.Parse(table, "TableName");
      TableInfoList merged = new TableInfoList();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();
      // When the configured QueryFullMetadata list contains "Tables", ignoring case, every table
      // is fetched and all non-empty conditions are applied locally.
      if (IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.QueryFullMetadata, (string[])null), "Tables") > -1)
      {
        merged.AddRange(access.GetTables(null, null, null));
        if (catalogCondition.Kind != 0)
          conditions.Add(catalogCondition);
        if (schemaCondition.Kind != 0)
          conditions.Add(schemaCondition);
        if (tableCondition.Kind != 0)
          conditions.Add(tableCondition);
      }
      else
      {
        // Only a kind 1 condition sends its text to the source; kinds 2, 3 and 4 are applied
        // afterwards as filters.
        String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
        String querySchema = schemaCondition.Kind == 1 ? schema : null;
        // The table name is not sent to the source here; the table condition is always applied
        // afterwards.
        String queryTable = null;
        if (options.AllowNull)
        {
          // With expansion, the source is called once for each catalog and schema pair that
          // ExpandSchemas returns.
          using (ItemEnumerator2<SchemaInfo> schemas = ExpandSchemas(queryCatalog, querySchema).Enumerate())
          {
            while (schemas.MoveNext())
            {
              SchemaInfo schemaInfo = schemas.Current;
              merged.AddRange(access.GetTables(schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName(), queryTable));
            }
          }
        }
        else
        {
          merged.AddRange(access.GetTables(queryCatalog, querySchema, queryTable));
        }
        if (IsPostFilterCondition(catalogCondition))
          conditions.Add(catalogCondition);
        if (IsPostFilterCondition(schemaCondition))
          conditions.Add(schemaCondition);
        conditions.Add(tableCondition);
      }
      // AllowEmpty false adds the 1001 condition on TableName.
      if (!options.AllowEmpty)
        conditions.Add(new LikePattern(1001, null, "TableName"));

      merged.FilterByRules(conditions);

      // Sorting runs after filtering, and only when IsReadOnly is set.
      if (options.IsReadOnly)
        merged.Sort();

      return merged.GetAllTables();
    }

    internal TableInfo[] QueryViews(String catalog, String schema, String view, ReadFlags options)
    {
      IDataAccess access = GetMetadataAccess();
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern tableCondition = LikePattern.Parse(view, "TableName");
      TableInfoList merged = new TableInfoList();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();
      // Mirrors QueryTables, with the QueryFullMetadata entry "Views" and the source's GetViews.
      if (IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.QueryFullMetadata, (string[])null), "Views") > -1)
      {
        merged.AddRange(access.GetViews(null, null, null));
        if (catalogCondition.Kind != 0)
          conditions.Add(catalogCondition);
        if (schemaCondition.Kind != 0)
          conditions.Add(schemaCondition);
        if (tableCondition.Kind != 0)
          conditions.Add(tableCondition);
      }
      else
      {
        String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
        String querySchema = schemaCondition.Kind == 1 ? schema : null;
        String queryView = null;
        if (options.AllowNull)
        {
          using (ItemEnumerator2<SchemaInfo> schemas = ExpandSchemas(queryCatalog, querySchema).Enumerate())
          {
            while (schemas.MoveNext())
            {
              SchemaInfo schemaInfo = schemas.Current;
              merged.AddRange(access.GetViews(schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName(), queryView));
            }
          }
        }
        else
        {
          merged.AddRange(access.GetViews(queryCatalog, querySchema, queryView));
        }
        if (IsPostFilterCondition(catalogCondition))
          conditions.Add(catalogCondition);
        if (IsPostFilterCondition(schemaCondition))
          conditions.Add(schemaCondition);
        conditions.Add(tableCondition);
      }
      if (!options.AllowEmpty)
        conditions.Add(new LikePattern(1001, null, "TableName"));

      merged.FilterByRules(conditions);

      if (options.IsReadOnly)
        merged.Sort();

      return merged.GetAllTables();
    }

    internal ColumnInfo[] QueryColumns(String catalog, String schema, String table, UpdateFlags options)
    {
      IDataAccess access;
      // A table name that starts with "sys_", in any case, is read through MetadataDataAccess
      // instead of the cached metadata chain.
      if (table != null && table.ToLower().StartsWith("sys_"))
      {
        access = new MetadataDataAccess(this);
      }
      else
      {
        access = GetMetadataAccess();
      }
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern tableCondition = LikePattern.Parse(table, "TableName");
      ColumnInfoCollection merged = new ColumnInfoCollection();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();
      if (access is MetadataDataAccess)
      {
        // For those names no name conditions are added; only the 1001 and 1002 flags below filter
        // the result.
        merged.AddRange(access.GetColumns(catalog, schema, table));
      }
      else if (IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.QueryFullMetadata, (string[])null), "Columns") > -1)
      {
        merged.AddRange(access.GetColumns(null, null, null));
        if (catalogCondition.Kind != 0)
          conditions.Add(catalogCondition);
        if (schemaCondition.Kind != 0)
          conditions.Add(schemaCondition);
        if (tableCondition.Kind != 0)
          conditions.Add(tableCondition);
      }
      else
      {
        String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
        String querySchema = schemaCondition.Kind == 1 ? schema : null;
        String queryTable = tableCondition.Kind == 1 ? table : null;
        // Without an exact table name and with IsUpdatable, columns are fetched table by table
        // from the matching tables and views.
        if (queryTable == null && options.IsUpdatable)
        {
          ReadFlags tablesOptions = new ReadFlags();
          tablesOptions.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
          tablesOptions.AllowEmpty = options.IsInsertable;
          tablesOptions.IsReadOnly = false;
          TableInfo[] tables = QueryTables(queryCatalog, querySchema, queryTable, tablesOptions);
          TableInfo[] views = QueryViews(queryCatalog, querySchema, queryTable, tablesOptions);
          int tablesLength = tables == null ? 0 : tables.Length;
          int viewsLength = views == null ? 0 : views.Length;
          // The tables and views are walked as one sequence. With 3 tables and 2 views, i runs
          // from 0 to 4, and i = 3 reads views[0].
          for (int i = 0, len = tablesLength + viewsLength; i < len; i++)
          {
            TableInfo tableInfo = i < tablesLength ? tables[i] : views[i - tablesLength];
            merged.AddRange(access.GetColumns(tableInfo.GetCatalogName(), tableInfo.GetSchemaName(), tableInfo.GetTableName()));
          }
        }
        else
        {
          merged.AddRange(access.GetColumns(queryCatalog, querySchema, queryTable));
        }
        if (IsPostFilterCondition(catalogCondition))
          conditions.Add(catalogCondition);
        if (IsPostFilterCondition(schemaCondition))
          conditions.Add(schemaCondition);
        if (IsPostFilterCondition(tableCondition))
          conditions.Add(tableCondition);
      }
      // IsInsertable false adds condition 1001 and IsReadable false adds condition 1002, both on
      // TableName.
      if (!options.IsInsertable)
        conditions.Add(new LikePattern(1001, null, "TableName"));
      if (!options.IsReadable)
        conditions.Add(new LikePattern(1002, null, "TableName"));

      merged.FilterByRules(conditions);
      // An empty result throws, even for an existing table whose columns were all filtered out.
      // The message shows "<NULL>" when no table was given.
      if (merged == null || merged.Count() <= 0)
      {
        throw ErrorFactory2.Create("ConnectionException", "Unable to retrieve columns for table [{0}].", new Object[] { table == null ? "<NULL>" : table });
      }
      return merged.ToArray();
    }

    internal SpInfo[] QueryProcedures(String catalog, String schema, String pattern, InsertFlags options)
    {
      IDataAccess access = GetMetadataAccess();
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern procedureCondition = LikePattern.Parse(pattern, "ProcedureName");
      // The procedure name is never sent to the source; the procedure condition is always added
      // afterwards.
      String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
      String querySchema = schemaCondition.Kind == 1 ? schema : null;
      String queryProcedure = null;
      ProcedureInfoList merged = new ProcedureInfoList();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();
      // IsSortable turns on schema expansion, one source call per pair, and IsNullable turns on
      // sorting.
      if (options.IsSortable)
      {
        using (ItemEnumerator2<SchemaInfo> schemas = ExpandSchemas(queryCatalog, querySchema).Enumerate())
        {
          while (schemas.MoveNext())
          {
            SchemaInfo schemaInfo = schemas.Current;
            merged.AddRange(access.GetProcedures(schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName(), queryProcedure));
          }
        }
      }
      else
      {
        merged.AddRange(access.GetProcedures(queryCatalog, querySchema, queryProcedure));
      }
      if (IsPostFilterCondition(catalogCondition))
        conditions.Add(catalogCondition);
      if (IsPostFilterCondition(schemaCondition))
        conditions.Add(schemaCondition);
      conditions.Add(procedureCondition);
      if (!options.IsFilterable)
        conditions.Add(new LikePattern(1001, null, "ProcedureName"));

      merged.FilterByRules(conditions);

      if (options.IsNullable)
        merged.Sort();

      return merged.GetAllProcedures();
    }

    internal SpParameterInfo[] QueryProcedureParameters(String catalog, String schema, String pattern, SelectFlags options)
    {
      IDataAccess access = GetMetadataAccess();
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern procedureCondition = LikePattern.Parse(pattern, "ProcedureName");
      String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
      String querySchema = schemaCondition.Kind == 1 ? schema : null;
      // Here an exact procedure name is sent to the source.
      String queryProcedure = procedureCondition.Kind == 1 ? pattern : null;
      ParameterInfoList merged = new ParameterInfoList();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();
      // Without an exact name and with IsVisible, the procedures are listed first and their
      // parameters are fetched one by one.
      if (queryProcedure == null && options.IsVisible)
      {
        InsertFlags proceduresOptions = new InsertFlags();
        proceduresOptions.IsSortable = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
        proceduresOptions.IsFilterable = options.IsEnabled;
        proceduresOptions.IsNullable = false;
        SpInfo[] procedures = QueryProcedures(queryCatalog, querySchema, queryProcedure, proceduresOptions);
        if (procedures != null)
        {
          foreach (SpInfo procedure in procedures)
          {
            merged.AddRange(access.GetProcedureParameters(procedure.GetCatalogName(), procedure.GetSchemaName(), procedure.GetProcedureName()));
          }
        }
      }
      else
      {
        merged.AddRange(access.GetProcedureParameters(queryCatalog, querySchema, queryProcedure));
      }
      if (IsPostFilterCondition(catalogCondition))
        conditions.Add(catalogCondition);
      if (IsPostFilterCondition(schemaCondition))
        conditions.Add(schemaCondition);
      if (IsPostFilterCondition(procedureCondition))
        conditions.Add(procedureCondition);

      merged.FilterByRules(conditions);

      return merged.GetAllParameters();
    }

    internal IndexInfo[] QueryIndexes(String catalog, String schema, String table, DeleteFlags options)
    {
      LikePattern catalogCondition = LikePattern.Parse(catalog, "CatalogName");
      LikePattern schemaCondition = LikePattern.Parse(schema, "SchemaName");
      LikePattern tableCondition = LikePattern.Parse(table, "TableName");
      String queryCatalog = catalogCondition.Kind == 1 ? catalog : null;
      String querySchema = schemaCondition.Kind == 1 ? schema : null;
      String queryTable = tableCondition.Kind == 1 ? table : null;
      IndexInfoList merged = new IndexInfoList();
      ItemList<LikePattern> conditions = new ItemList<LikePattern>();

      // build the primary key index from the columns schema
      UpdateFlags columnsOptions = new UpdateFlags();
      // A primary key index is built from the key columns first. QueryColumns throws when no
      // columns are found, and that error reaches the caller.
      columnsOptions.IsUpdatable = true;
      columnsOptions.IsInsertable = options.IsKey;
      columnsOptions.IsReadable = true;
      ColumnInfo[] columns = QueryColumns(queryCatalog, querySchema, queryTable, columnsOptions);
      for (int i = 0, len = columns.Length; i < len; i++)
      {
        ColumnInfo column = columns[i];
        if (column.GetIsKey())
        {
          // For example, key column "id" of table "orders" gives an index named
          // "ORDERS_PRIMARYKEY" on id.
          merged.Add(new IndexInfo(column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), column.GetTableName().ToUpper() + "_PRIMARYKEY", column.GetColumnName(), true, true, 3, "A", column.GetOrdinal(), (PropertyMap)null));
        }
      }

      // A DialectException from the source indexes is swallowed, so a source without index support
      // still returns the built primary key entries.
      try
      {
        IDataAccess access = GetMetadataAccess();
        if (queryTable == null && options.IsRequired)
        {
          ReadFlags tablesOptions = new ReadFlags();
          tablesOptions.AllowNull = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandCatalogSchemas, true);
          tablesOptions.AllowEmpty = false;
          tablesOptions.IsReadOnly = false;
          TableInfo[] tables = QueryTables(queryCatalog, querySchema, queryTable, tablesOptions);
          TableInfo[] views = QueryViews(queryCatalog, querySchema, queryTable, tablesOptions);
          int tablesLength = tables == null ? 0 : tables.Length;
          int viewsLength = views == null ? 0 : views.Length;
          for (int i = 0, len = tablesLength + viewsLength; i < len; i++)
          {
            TableInfo tableInfo = i < tablesLength ? tables[i] : views[i - tablesLength];
            foreach (IndexInfo index in access.GetIndexes(tableInfo.GetCatalogName(), tableInfo.GetSchemaName(), tableInfo.GetTableName()))
            {
              // A source index is added only when no entry for the same catalog, schema, table and
              // column exists, so the built primary key entries take precedence.
              if (merged.FindIndex(index.GetCatalogName(), index.GetSchemaName(), index.GetTableName(), index.GetColumnName()) < 0)
              {
                merged.Add(index);
              }
            }
          }
        }
        else
        {
          foreach (IndexInfo index in access.GetIndexes(queryCatalog, querySchema, queryTable))
          {
            if (merged.FindIndex(index.GetCatalogName(), index.GetSchemaName(), index.GetTableName(), index.GetColumnName()) < 0)
            {
              merged.Add(index);
            }
          }
        }
      }
      catch (DialectException)
      {
      }

      if (IsPostFilterCondition(catalogCondition))
        conditions.Add(catalogCondition);
      if (IsPostFilterCondition(schemaCondition))
        conditions.Add(schemaCondition);
      if (IsPostFilterCondition(tableCondition))
        conditions.Add(tableCondition);

      merged.FilterByRules(conditions);

      // IsHidden turns on sorting.
      if (options.IsHidden)
        merged.Sort();

      return merged.ToArray();
    }

    // get a valid list of schemas to request data for based upon the specified catalog and schema
    private ItemList<SchemaInfo> ExpandSchemas(String catalog, String schema)
    {
      String[] catalogs = null;
      ItemList<SchemaInfo> validSchemas = new ItemList<SchemaInfo>();
      bool supportsCatalogs = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false);
      bool supportsSchemas = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false);
      // In multi-catalog mode a null catalog defaults to the catalog property, and in multi-schema
      // mode a null schema defaults to the schema property.
      if (supportsCatalogs && catalog == null && !StringUtil.IsNullOrEmpty(GetConnectionProperty("catalog")))
      {
        catalog = GetConnectionProperty("catalog");
      }
      if (supportsSchemas && schema == null && !StringUtil.IsNullOrEmpty(GetConnectionProperty("schema")))
      {
        schema = GetConnectionProperty("schema");
      }
      try
      {
        if (supportsCatalogs && supportsSchemas)
        {
          // With both supported, a null catalog expands to every catalog. A null schema then lists
          // each catalog's schemas; a given schema is paired with each catalog.
          catalogs = catalog == null ? ListCatalogs() : new String[] { catalog };
          if (catalogs != null && catalogs.Length != 0)
          {
            if (schema == null)
            {
              foreach (String catalogName in catalogs)
              {
                SchemaInfo[] schemas = ListSchemas(catalogName);
                if (schemas != null)
                {
                  foreach (SchemaInfo schemaInfo in schemas)
                  {
                    validSchemas.Add(schemaInfo);
                  }
                }
              }
            }
            else
            {
              foreach (String catalogName in catalogs)
              {
                validSchemas.Add(new SchemaInfo(catalogName, schema, (PropertyMap)null));
              }
            }
          }
        }
        else if (supportsCatalogs && !supportsSchemas)
        {
          // With catalogs only, each catalog is paired with the schema argument, which may be
          // null.
          if (catalog == null)
          {
            catalogs = ListCatalogs();
            for (int i = 0; catalogs != null && i < catalogs.Length; i++)
            {
              validSchemas.Add(new SchemaInfo(catalogs[i], schema, (PropertyMap)null));
            }
          }
          else
          {
            validSchemas.Add(new SchemaInfo(catalog, schema, (PropertyMap)null));
          }
        }
        else if (!supportsCatalogs && supportsSchemas)
        {
          // With schemas only, a null schema lists every schema.
          if (schema == null)
          {
            SchemaInfo[] schemas = ListSchemas((string)null);
            if (schemas != null)
            {
              foreach (SchemaInfo schemaInfo in schemas)
              {
                validSchemas.Add(schemaInfo);
              }
            }
          }
          else
          {
            validSchemas.Add(new SchemaInfo(catalog, schema, (PropertyMap)null));
          }
        }
        else
        {
          // With neither supported, the arguments form the single pair.
          validSchemas.Add(new SchemaInfo(catalog, schema, (PropertyMap)null));
        }
      }
      catch (Exception e)
      {
        // Every failure is wrapped as ConnectionException.
        throw new MirorelException("ConnectionException", MailException.GetMessage(e));
      }
      return validSchemas;
    }

    private CachingDataAccess GetMetadataAccess()
    {
      if (metadataCache == null)
      {
        // The chain is built once: the cache wraps the logging proxy, which wraps the connection's
        // data access object.
        IDataAccess access = GetDataAccess();
        access = new LoggingDataAccess(access, this);
        metadataCache = new CachingDataAccess(this, access);
      }
      return metadataCache;
    }

    public ConnectionOptions2 ParseConnectionString()
    {
      try
      {
        // Parses the full connection string. Any failure gives default options instead of an
        // error.
        return ConnectionOptions2.FromConnectionString(BuildConnectionString(false));
      }
      catch (Exception)
      {
        return new ConnectionOptions2();
      }
    }

    private static ColumnInfoCollection FlattenColumns(ColumnInfoCollection columns)
    {
      ItemList<ColumnInfo> tempColumns = new ItemList<ColumnInfo>();
      if (columns != null)
      {
        for (int i = 0; i < columns.Count(); i++)
        {
          ColumnInfo column = columns.GetItem(i);
          // Each copy keeps the names, type, size, precision, scale and description. It gets its
          // position as ordinal, a binary data type of 0, nullable set, and the other flags and
          // the reference cleared, using the argument order that LoggingDataAccess.GetColumns also
          // uses.
          ColumnInfo newColumn = ColumnInfo.CreateFrom(column, i, column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), column.GetTableAlias(), column.GetColumnName(), column.GetColumnAlias(), column.GetDataType(), 0, column.GetColumnSize(), column.GetPrecision(), column.GetScale(), false, false, false, true, false, false, false, column.GetDescription(), (string)null);
          tempColumns.Add(newColumn);
        }
      }
      return new ColumnInfoCollection(tempColumns.ToArray());
    }

    internal static String NextConnectionId()
    {
      // The increment is atomic, so connections created on different threads get distinct ids.
      return Interlocked.Increment(ref connectionCounter).ToString();
    }

    /// <summary>
    /// Determines the location as defined by the <code>Location</code> connection property.
    /// </summary>
    internal static String ResolveLocation(String location)
    {
      // Null or empty input is returned unchanged; otherwise PathResolver resolves the value
      // first.
      if (location == null || location.Length <= 0)
        return location;
      location = PathResolver.ResolvePath(location);
      if (location[0] == '~')
      {
        String expanded = ExpandHomeDirectory(location);
        if (expanded != null)
          location = expanded;
      }
      return location;
    }

    private static String ExpandHomeDirectory(String value)
    {
      return null;
    }

    /// <summary>
    /// Returns the index of the first case-insensitive match of value, or -1 if not found.
    /// </summary>
    private static int IndexOfIgnoreCase(String[] values, String value)
    {
      // A null array gives -1.
      if (values != null)
      {
        for (int i = 0; i < values.Length; i++)
        {
          if (StringUtil.EqualsIgnoreCase(values[i], value))
            return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns true if the specified condition can be applied post execution, otherwise false.
    /// </summary>
    private static bool IsPostFilterCondition(LikePattern condition)
    {
      // Conditions of kinds 2, 3 and 4 are applied as local filters; kind 1 text is sent to the
      // source instead.
      return condition.Kind == 4 || condition.Kind == 2 || condition.Kind == 3;
    }

    /// <summary>
    /// A proxy that logs each metadata call at level 2 before and after it, with the result count
    /// and elapsed milliseconds. It rewrites the results according to the settings, and logs
    /// failures at level 1 before rethrowing them.
    /// </summary>
    internal sealed class LoggingDataAccess : ProxyIDataAccess
    {
      private ConnectionBase connection;

      public LoggingDataAccess(IDataAccess dataAccess, ConnectionBase connection) : base(connection, dataAccess)
      {
        this.connection = connection;
      }

      public override String[] GetCatalogs()
      {
        connection.WriteLog(ResourceMessages.Format("Executing catalog query.", Array.Empty<object>()), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          String[] catalogs = GetNext().GetCatalogs();
          if (catalogs != null)
          {
            // ReturnCatalog false empties the catalog list.
            connection.settings.Load(connection);
            if (!connection.settings.ReturnCatalog)
            {
              catalogs = new String[0];
            }
          }
          long timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed catalog query,", Array.Empty<object>()), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { catalogs == null ? 0 : catalogs.Length, timeAfter - timeBefore }) }), 2);
          return catalogs;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed catalog query,", Array.Empty<object>()), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      public override SchemaInfo[] GetSchemas(String catalog)
      {
        connection.WriteLog(ResourceMessages.Format("Executing schema query: [{0}].", new Object[] { catalog == null ? "<NULL>" : catalog }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          SchemaInfo[] schemas = GetNext().GetSchemas(catalog);
          long timeAfter;
          if (schemas != null)
          {
            connection.settings.Load(connection);
            ConnectionSettings settings = connection.settings;
            // Schemas are copied into a new array with their catalog or schema set to null as the
            // settings demand; unchanged entries keep the same object.
            if (!settings.ReturnCatalog || !settings.ReturnSchema)
            {
              SchemaInfo[] temp = new SchemaInfo[schemas.Length];
              for (int i = 0; i < schemas.Length; i++)
              {
                SchemaInfo schemaInfo = schemas[i];
                String catalogName = schemaInfo.GetCatalogName();
                String schemaName = schemaInfo.GetSchemaName();
                bool changed = false;
                if (!settings.ReturnCatalog && catalogName != null)
                {
                  catalogName = null;
                  changed = true;
                }
                if (!settings.ReturnSchema && schemaName != null)
                {
                  schemaName = null;
                  changed = true;
                }
                if (changed)
                {
                  temp[i] = SchemaInfo.CreateFrom(schemaInfo, catalogName, schemaName);
                }
                else
                {
                  temp[i] = schemaInfo;
                }
              }
              schemas = temp;
            }
          }
          timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed schema query: [{0}],", new Object[] { catalog == null ? "<NULL>" : catalog }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { schemas == null ? 0 : schemas.Length, timeAfter - timeBefore }) }), 2);
          return schemas;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed schema query: [{0}],", new Object[] { catalog == null ? "<NULL>" : catalog }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      public override TableInfo[] GetTables(String catalogName, String schemaName, String tableName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing table schema query: [{0}].", new Object[] { tableName == null ? "<NULL>" : tableName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          // SortOrder2.Descending selects table mode, so the Tables filter property applies.
          TableInfo[] tables = ListTablesOfKind(catalogName, schemaName, tableName, SortOrder2.Descending);
          long timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed table schema query: Table: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { tables == null ? 0 : tables.Length, timeAfter - timeBefore }) }), 2);
          return tables;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed table schema query: Table: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      public override TableInfo[] GetViews(String catalogName, String schemaName, String viewName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing view schema query: [{0}].", new Object[] { viewName == null ? "<NULL>" : viewName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          TableInfo[] tables = ListTablesOfKind(catalogName, schemaName, viewName, SortOrder2.Unsorted);
          long timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed view schema query: [{0}],", new Object[] { viewName == null ? "<NULL>" : viewName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { tables == null ? 0 : tables.Length, timeAfter - timeBefore }) }), 2);
          return tables;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed view schema query: [{0}],", new Object[] { viewName == null ? "<NULL>" : viewName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      public override ColumnInfo[] GetColumns(String catalogName, String schemaName, String tableName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing column schema query: [{0}].", new Object[] { tableName == null ? "<NULL>" : tableName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          ColumnInfo[] columns = GetNext().GetColumns(catalogName, schemaName, tableName);
          connection.settings.Load(connection);
          bool upperCaseIdentifiers = connection.settings.UpperCaseIdentifiers;
          bool returnCatalog = connection.settings.ReturnCatalog;
          bool returnSchema = connection.settings.ReturnSchema;
          // With QueryFullMetadata containing "Columns", the ordinals are recomputed because the
          // source returns every table's columns in one list.
          bool requiresFullMetadataQueryColumns = ConnectionBase.IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.QueryFullMetadata, (string[])null), "Columns") > -1;
          long timeAfter;
          if (columns != null && (upperCaseIdentifiers || !returnCatalog || !returnSchema || requiresFullMetadataQueryColumns))
          {
            int computedOrdinal = 0;
            for (int i = 0; i < columns.Length; i++)
            {
              ColumnInfo column = columns[i];
              String catalog = column.GetCatalogName();
              String schema = column.GetSchemaName();
              String table = column.GetTableName();
              String name = column.GetColumnName();
              int ordinal = column.GetOrdinal();
              bool changed = false;
              if (!returnCatalog && catalog != null)
              {
                catalog = null;
                changed = true;
              }
              if (!returnSchema && schema != null)
              {
                schema = null;
                changed = true;
              }
              if (upperCaseIdentifiers)
              {
                catalog = StringUtil.ToUpperCase(catalog);
                schema = StringUtil.ToUpperCase(schema);
                table = StringUtil.ToUpperCase(table);
                name = StringUtil.ToUpperCase(name);
                changed = true;
              }
              if (requiresFullMetadataQueryColumns)
              {
                if (i > 0)
                {
                  // compute ordinal within this table cluster
                  ColumnInfo lastColumn = columns[i - 1];
                  // The ordinal restarts at 0 when the table, schema or catalog changes, compared
                  // ignoring case. For columns A.x, A.y, B.z this gives 0, 1, 0.
                  if (!StringUtil.EqualsIgnoreCase(table, lastColumn.GetTableName()) || !StringUtil.EqualsIgnoreCase(schema, lastColumn.GetSchemaName()) || !StringUtil.EqualsIgnoreCase(catalog, lastColumn.GetCatalogName()))
                  {
                    computedOrdinal = 0;
                  }
                }
                if (ordinal != computedOrdinal)
                {
                  ordinal = computedOrdinal;
                  changed = true;
                }
                ++computedOrdinal;
              }
              // The rebuilt column uses the table name as its table alias and the column name as
              // its column alias.
              if (changed)
                columns[i] = ColumnInfo.CreateFrom(column, ordinal, catalog, schema, table, table, name, name,
                  column.GetDataType(), column.GetBinaryDataType(), column.GetColumnSize(),
                  column.GetPrecision(), column.GetScale(), column.GetIsDbGenerated(),
                  column.GetIsOwnedByDB(), column.GetIsHidden(),
                  column.GetIsNullable(), column.GetIsReadonly(),
                  column.GetIsKey(), column.GetIsAutoIncrement(), column.GetDescription(),
                  column.GetReference());
            }
          }
          timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed column schema query: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { columns == null ? 0 : columns.Length, timeAfter - timeBefore }) }), 2);
          return columns;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed column schema query: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      /// <summary>
      /// Returns the stored procedure metadata.
      /// </summary>
      public override SpInfo[] GetProcedures(String catalogName, String schemaName, String procedureName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing procedure schema query: [{0}],", new Object[] { procedureName == null ? "<NULL>" : procedureName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          SpInfo[] procedures = GetNext().GetProcedures(catalogName, schemaName, procedureName);
          long timeAfter;
          if (procedures != null)
          {
            connection.settings.Load(connection);
            bool upperCaseIdentifiers = connection.settings.UpperCaseIdentifiers;
            bool returnCatalog = connection.settings.ReturnCatalog;
            bool returnSchema = connection.settings.ReturnSchema;
            // Procedures are rebuilt only when a setting requires it; otherwise the source array
            // is returned as it is.
            if (upperCaseIdentifiers || !returnCatalog || !returnSchema)
            {
              for (int i = 0, len = procedures.Length; i < len; i++)
              {
                SpInfo procedure = procedures[i];
                String catalog = procedure.GetCatalogName();
                String schema = procedure.GetSchemaName();
                String name = procedure.GetProcedureName();
                bool changed = false;
                if (!returnCatalog && catalog != null)
                {
                  catalog = null;
                  changed = true;
                }
                if (!returnSchema && schema != null)
                {
                  schema = null;
                  changed = true;
                }
                if (upperCaseIdentifiers)
                {
                  catalog = StringUtil.ToUpperCase(catalog);
                  schema = StringUtil.ToUpperCase(schema);
                  name = StringUtil.ToUpperCase(name);
                  changed = true;
                }
                if (changed)
                {
                  procedures[i] = SpInfo.CreateFrom(procedure, catalog, schema, name, procedure.GetProcedureType(),
                    procedure.GetIsHidden(), procedure.GetDescription());
                }
              }
            }
          }
          timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed procedure schema query: [{0}],", new Object[] { procedureName == null ? "<NULL>" : procedureName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { procedures == null ? 0 : procedures.Length, timeAfter - timeBefore }) }), 2);
          return procedures;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed procedure schema query: [{0}],", new Object[] { procedureName == null ? "<NULL>" : procedureName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      /// <summary>
      /// Returns the stored procedure parameter metadata.
      /// </summary>
      public override SpParameterInfo[] GetProcedureParameters(String catalogName, String schemaName, String procedureName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing procedure parameters schema query: [{0}],", new Object[] { procedureName == null ? "<NULL>" : procedureName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          SpParameterInfo[] parameters = GetNext().GetProcedureParameters(catalogName, schemaName, procedureName);
          long timeAfter;
          if (parameters != null)
          {
            connection.settings.Load(connection);
            bool upperCaseIdentifiers = connection.settings.UpperCaseIdentifiers;
            bool returnCatalog = connection.settings.ReturnCatalog;
            bool returnSchema = connection.settings.ReturnSchema;
            // Parameters follow the same rule, and the procedure name and the parameter name are
            // both upper-cased.
            if (upperCaseIdentifiers || !returnCatalog || !returnSchema)
            {
              for (int i = 0; i < parameters.Length; i++)
              {
                SpParameterInfo param = parameters[i];
                String catalog = param.GetCatalogName();
                String schema = param.GetSchemaName();
                String proc = param.GetProcedureName();
                String name = param.GetParameterName();
                bool changed = false;
                if (!returnCatalog && catalog != null)
                {
                  catalog = null;
                  changed = true;
                }
                if (!returnSchema && schema != null)
                {
                  schema = null;
                  changed = true;
                }
                if (upperCaseIdentifiers)
                {
                  catalog = StringUtil.ToUpperCase(catalog);
                  schema = StringUtil.ToUpperCase(schema);
                  proc = StringUtil.ToUpperCase(proc);
                  name = StringUtil.ToUpperCase(name);
                  changed = true;
                }
                if (changed)
                  parameters[i] = SpParameterInfo.CreateFrom(param, param.GetOrdinal(), param.GetId(), catalog, schema,
                    proc, name, param.GetParamType(), param.GetDataType(), param.GetColumnSize(),
                    param.GetPrecision(), param.GetScale(), param.GetIsNullable(), param.GetIsRequired(),
                    param.GetDataTypeName(), param.GetDescription());
              }
            }
          }
          timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed procedure parameters schema query: [{0}].", new Object[] { procedureName == null ? "<NULL>" : procedureName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { parameters == null ? 0 : parameters.Length, timeAfter - timeBefore }) }), 2);
          return parameters;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed procedure parameters schema query: [{0}].", new Object[] { procedureName == null ? "<NULL>" : procedureName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      /// <summary>
      /// Returns the index metadata.
      /// </summary>
      public override IndexInfo[] GetIndexes(String catalogName, String schemaName, String tableName)
      {
        connection.WriteLog(ResourceMessages.Format("Executing indexes schema query: [{0}].", new Object[] { tableName == null ? "<NULL>" : tableName }), 2);
        long timeBefore = Clock.CurrentTimeMillis();
        try
        {
          IndexInfo[] indexes = GetNext().GetIndexes(catalogName, schemaName, tableName);
          long timeAfter;
          if (indexes != null)
          {
            connection.settings.Load(connection);
            bool upperCaseIdentifiers = connection.settings.UpperCaseIdentifiers;
            bool returnCatalog = connection.settings.ReturnCatalog;
            bool returnSchema = connection.settings.ReturnSchema;
            // Indexes follow the same rule; the table and column names are upper-cased but the
            // index name is kept.
            if (upperCaseIdentifiers || !returnCatalog || !returnSchema)
            {
              for (int i = 0; i < indexes.Length; i++)
              {
                IndexInfo index = indexes[i];
                String catalog = index.GetCatalogName();
                String schema = index.GetSchemaName();
                String table = index.GetTableName();
                String column = index.GetColumnName();
                bool changed = false;
                if (!returnCatalog && catalog != null)
                {
                  catalog = null;
                  changed = true;
                }
                if (!returnSchema && schema != null)
                {
                  schema = null;
                  changed = true;
                }
                if (upperCaseIdentifiers)
                {
                  catalog = StringUtil.ToUpperCase(catalog);
                  schema = StringUtil.ToUpperCase(schema);
                  table = StringUtil.ToUpperCase(table);
                  column = StringUtil.ToUpperCase(column);
                  changed = true;
                }
                if (changed)
                {
                  indexes[i] = IndexInfo.CreateFrom(index, catalog, schema, table, index.GetIndexName(), column, index.GetIsUnique(), index.GetIsprimary(),
                    index.GetType(), index.GetSortOrder(), index.GetOrdinal());
                }
              }
            }
          }
          timeAfter = Clock.CurrentTimeMillis();
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed indexes schema query: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Success: {0} results ({1} ms).", new Object[] { indexes == null ? 0 : indexes.Length, timeAfter - timeBefore }) }), 2);
          return indexes;
        }
        catch (Exception e)
        {
          connection.WriteLog(StringUtil.Format("{0}{1}{2}", new String[] { ResourceMessages.Format("Executed indexes schema query: [{0}],", new Object[] { tableName == null ? "<NULL>" : tableName }), " ", ResourceMessages.Format("Error: {0}", new Object[] { StringUtil.GetExceptionMessage(e) }) }), 1);
          throw e;
        }
      }

      private TableInfo[] ListTablesOfKind(String catalogName, String schemaName, String tableName, SortOrder2 kind)
      {
        bool includeSourceTables = true;
        // SortOrder2.Descending means tables; any other value, in practice Unsorted, means views.
        bool tableMode = kind == SortOrder2.Descending;
        connection.settings.Load(connection);
        ConnectionSettings settings = connection.settings;
        TableInfoList definedTables = new TableInfoList();
        String tablesProperty = tableMode ? settings.TablesFilter : settings.ViewsFilter;
        TableInfoList result;
        // A non-empty Tables or Views property is read as a comma list. Without "*" in it, the
        // source's own tables are left out and only the listed ones are returned.
        if (!StringUtil.IsNullOrEmpty(tablesProperty))
        {
          bool supportsMultipleCatalogs = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false);
          bool supportsMultipleSchemas = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false);
          String actualCatalog = connection.GetCatalogName();
          String actualSchema = connection.GetSchemaName();
          // The caller's catalog and schema are compared only in multi-catalog or multi-schema
          // mode; otherwise the connection's own names are used.
          String requestedCatalog = supportsMultipleCatalogs ? catalogName : actualCatalog;
          String requestedSchema = supportsMultipleSchemas ? schemaName : actualSchema;
          includeSourceTables = false;
          foreach (String tableEntry in StringUtil.Tokenize(tablesProperty, true, ',', true, true))
          {
            if (tableEntry.Equals("*"))
            {
              includeSourceTables = true;
            }
            else
            {
              String[] identifierParts = ExpressionParser.SplitIdentifier(new SqlTokenizer(tableEntry));
              // An entry naming another catalog or schema is skipped. Missing parts are filled
              // with the connection's catalog and schema.
              if (identifierParts[0] == null || StringUtil.EqualsIgnoreCase(identifierParts[0], requestedCatalog))
              {
                if (identifierParts[1] == null || StringUtil.EqualsIgnoreCase(identifierParts[1], requestedSchema))
                {
                  identifierParts[0] = identifierParts[0] == null ? actualCatalog : identifierParts[0];
                  identifierParts[1] = identifierParts[1] == null ? actualSchema : identifierParts[1];
                  identifierParts[2] = settings.UpperCaseIdentifiers ? StringUtil.ToUpperCase(identifierParts[2]) : identifierParts[2];
                  // For example, Tables "orders,*" returns the source tables plus a TABLE entry
                  // for orders in the connection's catalog and schema.
                  definedTables.Add(new TableInfo(identifierParts[0], identifierParts[1], identifierParts[2], tableMode ? "TABLE" : "VIEW", null, null, false, null));
                }
              }
            }
          }
        }
        result = new TableInfoList();
        if (includeSourceTables)
        {
          if (tableMode)
          {
            result.AddRange(GetNext().GetTables(catalogName, schemaName, tableName));
          }
          else
          {
            result.AddRange(GetNext().GetViews(catalogName, schemaName, tableName));
          }
        }
        // skip defined tables that are already present
        using (ItemEnumerator2<TableInfo> definedEnumerator = definedTables.GetList().Enumerate())
        {
          // Entries are compared by catalog, schema and table name.
          while (definedEnumerator.MoveNext())
          {
            TableInfo definedTable = definedEnumerator.Current;
            if (result.IndexOfTable(definedTable.GetCatalogName(), definedTable.GetSchemaName(), definedTable.GetTableName()) < 0)
            {
              result.Add(definedTable);
            }
          }
        }
        // Post-processing is done only when a setting requires it.
        if (settings.UpperCaseIdentifiers || !settings.ReturnCatalog || !settings.ReturnSchema || settings.ReturnViewsAsTables)
        {
          for (int i = 0, len = result.Count(); i < len; i++)
          {
            TableInfo table = result.GetItem(i);
            String catalog = table.GetCatalogName();
            String schema = table.GetSchemaName();
            String name = table.GetTableName();
            String tableType = table.GetTableType();
            bool changed = false;
            if (!settings.ReturnCatalog && catalog != null)
            {
              catalog = null;
              changed = true;
            }
            if (!settings.ReturnSchema && schema != null)
            {
              schema = null;
              changed = true;
            }
            if (settings.UpperCaseIdentifiers)
            {
              catalog = StringUtil.ToUpperCase(catalog);
              schema = StringUtil.ToUpperCase(schema);
              name = StringUtil.ToUpperCase(name);
              changed = true;
            }
            // With ReturnViewsAsTables, views are reported with the type TABLE.
            if (settings.ReturnViewsAsTables && kind == SortOrder2.Unsorted && !StringUtil.EqualsIgnoreCase(tableType, "TABLE"))
            {
              tableType = "TABLE";
              changed = true;
            }
            if (changed)
            {
              TableInfo newTable = TableInfo.CreateFrom(table, catalog, schema, name, tableType, table.GetProperties(),
                table.GetRemark(), table.GetIsHidden());
              result.SetItem(i, newTable);
            }
          }
        }
        // In table mode with ReturnViewsAsTables, views are appended through a call in view mode,
        // which does not recurse again.
        if (settings.ReturnViewsAsTables && kind == SortOrder2.Descending)
        {
          result.AddRange(ListTablesOfKind(catalogName, schemaName, tableName, SortOrder2.Unsorted));
        }
        return result.GetAllTables();
      }
    }

    /// <summary>
    /// A cached set of values derived from connection properties. Load reads them all once, and
    /// they stay until Reset is called by SetProperty or LoadDefaultPropertyValues.
    /// </summary>
    internal sealed class ConnectionSettings
    {
      public int? DefaultColumnSize;
      public int? DefaultDecimalPrecision;
      public int? DefaultDecimalScale;
      public String LogFile;
      public int? Verbosity;
      public int? MaxPrecision;
      public int? MaxKeyColumnSize;
      public bool? OfflineFlag;
      public bool? TransportFlag;
      public bool ReturnCatalog;
      public bool ReturnSchema;
      public bool ReturnViewsAsTables;
      public String TablesFilter;
      public String ViewsFilter;
      public bool UpperCaseIdentifiers;
      private bool loaded;

      public ConnectionSettings()
      {
        loaded = false;
      }

      /// <summary>
      /// Does nothing after the first load, so property changes made directly in the map show only
      /// after a Reset.
      /// </summary>
      public void Load(ConnectionBase connection)
      {
        if (!loaded)
        {
          DefaultColumnSize = GetIntSetting(connection, "defaultcolumnsize");
          DefaultDecimalPrecision = GetIntSetting(connection, "defaultdecimalprecision");
          DefaultDecimalScale = GetIntSetting(connection, "defaultdecimalscale");
          // The log file is resolved through ResolveLocation, so a "~" path may be expanded.
          LogFile = ConnectionBase.ResolveLocation(connection.GetConnectionProperty("Logfile"));
          Verbosity = GetIntSetting(connection, "Verbosity");
          MaxPrecision = GetIntSetting(connection, "maxprecision");
          MaxKeyColumnSize = GetIntSetting(connection, "MaxKeyColumnSize");
          OfflineFlag = GetBoolSetting(connection, "offline");
          // The passthrough property's name comes from ConnectionKeys.DefaultQueryPassthroughName.
          TransportFlag = GetBoolSetting(connection, ConnectionKeys.DefaultQueryPassthroughName);
          // ReturnCatalog and ReturnSchema default to true; ReturnViewsAsTables and
          // UpperCaseIdentifiers default to false.
          ReturnCatalog = connection.GetBoolProperty("ReturnCatalog", true);
          ReturnSchema = connection.GetBoolProperty("ReturnSchema", true);
          ReturnViewsAsTables = connection.GetBoolProperty("ReturnViewsAsTables", false);
          TablesFilter = connection.GetConnectionProperty("Tables");
          ViewsFilter = connection.GetConnectionProperty("Views");
          UpperCaseIdentifiers = connection.GetBoolProperty("UpperCaseIdentifiers", false);
          loaded = true;
        }
      }

      public void Reset()
      {
        loaded = false;
      }

      /// <summary>
      /// An empty value, or a conversion that throws, gives null, meaning unset.
      /// </summary>
      private int? GetIntSetting(ConnectionBase connection, String name)
      {
        String value = connection.GetConnectionProperty(name);
        if (!StringUtil.IsNullOrEmpty(value))
        {
          try
          {
            return StringUtil.ToInt(value, 0);
          }
          catch (Exception)
          {
          }
        }
        return null;
      }

      /// <summary>
      /// Same rule as GetIntSetting: an empty value or a conversion that throws gives null.
      /// </summary>
      private bool? GetBoolSetting(ConnectionBase connection, String name)
      {
        String value = connection.GetConnectionProperty(name);
        if (!StringUtil.IsNullOrEmpty(value))
        {
          try
          {
            return StringUtil.ToBoolean(value, false);
          }
          catch (Exception)
          {
          }
        }
        return null;
      }
    }
  }
}
