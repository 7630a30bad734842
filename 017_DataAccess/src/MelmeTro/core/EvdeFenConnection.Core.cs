using System;
using System.Globalization;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The connection's state and its property, option and logging members, in the role of 015's
	/// ConnectionBase: properties kept by lower-case name, options from the provider options
	/// extension or the provider's configuration, the data access chain that a concrete connection
	/// creates, and metadata through the chain BuildDataAccess wraps, filtered as 015's are.
	/// </summary>
	internal abstract partial class EvdeFenConnection : App.Messaging.ConnectionBase, ICoreConnection, IDataConnection, LogEventHandler
	{
		/// <summary>
		/// The open connection's chains (the one CreateDataContextChain gives and the one
		/// BuildDataAccess wraps around it), its logger and log sink, the profile manager and the
		/// constraint mask parsed from the user id.
		/// </summary>
		internal sealed class ConnectionState
		{
			internal IDataAccess DataAccess;
			internal IDataAccess SecondaryDataAccess;
			internal ILogger Logger;
			internal App.Messaging.IWaitable LogSink;
			internal IProfileManager ProfileManager;
			internal uint RetryCount = ConstraintTypes.ALL;
		}

		internal ConnectionState constraintState = new ConnectionState();
		protected internal JavaHashtable connParams = new JavaHashtable();
		protected internal Properties _properties = new Properties();
		private Dialect dialect;
		private ProviderExtensions extensions = new ProviderExtensions();
		private DataAccess.OptionFlags primaryEndpoint;
		private DataAccess.OptionFlags secondaryEndpoint;
		private CoreTypeConverter clientConverter;
		private CoreTypeConverter serverConverter;
		private readonly LastResults lastResults = new LastResults();
		private bool opened;
		private static int connectionCounter;
		private readonly string instanceId = System.Threading.Interlocked.Increment(ref connectionCounter).ToString();

		protected EvdeFenConnection()
		{
		}

		/// <summary>
		/// A connection with the properties of a connection string.
		/// </summary>
		protected EvdeFenConnection(string connectionString)
		{
			if (Utilities.IsNullOrEmpty(connectionString))
				return;
			foreach (System.Collections.DictionaryEntry option in (System.Collections.Hashtable)ADOUtil.ParseConnectionString(connectionString))
			{
				connParams.Put(option.Key, option.Value);
				SetProperty((string)option.Key, option.Value);
			}
		}

		/// <summary>
		/// The settings steps of opening, in 015's order (ConnectCore): the settings file's and the
		/// provider's default properties first, then the constraints from the user id, the host
		/// endpoints, the extensions and the dialect they configure, the profile, and the logger
		/// last, when every property is final.
		/// </summary>
		private void InitializeConnection()
		{
			ApplyConnectionParams();
			CopyItemAttributes();
			ParseConnectionOptions();
			LoadHostEndpoints();
			LoadExtensions();
			LoadDialect();
			LoadProfileManager();
			ConfigureCustomFunctions();
			InitializeLogger();
		}

		/// <summary>
		/// The chain of data contexts this connection answers through, created on first use.
		/// </summary>
		protected abstract IDataAccess CreateDataContextChain();

		internal IDataAccess GetDataContextChain()
		{
			EnsureDataAccess();
			return constraintState.DataAccess;
		}

		/// <summary>
		/// ConnectionBase's data access is this chain (GetDataContextChain is its twin), so the 015
		/// metadata calls made on the connection (FindTables, FindColumns ..., which the
		/// MetadataDataAccess and SchemaCacheConnection the metadata contexts build on make) reach
		/// the same source, under ConnectionBase's own logging and metadata cache.
		/// </summary>
		public override IDataAccess GetDataAccess()
		{
			return GetDataContextChain();
		}

		/// <summary>
		/// The chain the cache statements share (015's GetDataAccessFor(false)); every caller asks
		/// for the connection's own chain, not a cache database's.
		/// </summary>
		public IDataAccess GetCacheDataContext(bool enableCache)
		{
			return GetDataContextChain();
		}

		/// <summary>
		/// The table and rows of the last query or update, which the statements record here.
		/// </summary>
		public LastResults GetLastResults()
		{
			return lastResults;
		}

		public void TestConnection()
		{
			GetDataContextChain().TestConnection();
		}

		public App.Messaging.ItemList<string> ListConnectionPropertyNames()
		{
			App.Messaging.ItemList<string> names = new App.Messaging.ItemList<string>();
			foreach (object key in ((System.Collections.Hashtable)connParams).Keys)
			{
				names.Add((string)key);
			}
			return names;
		}

		/// <summary>
		/// Whether the constraint mask that ParseConnectionOptions reads from the user id keeps the
		/// given kind of operation allowed; every kind is allowed until a revoke clears its bit.
		/// </summary>
		internal bool CheckConstraint(uint constraint)
		{
			return (constraintState.RetryCount & constraint) != 0;
		}

		public string GetConnectionProperty(string name)
		{
			if (name == null)
				return null;
			return connParams.Get(App.Messaging.StringUtil.ToKey(name)) as string;
		}

		/// <summary>
		/// Sets a property as the caller gives it; the cached property values are read again.
		/// </summary>
		public void SetConnectionProperty(string name, string value)
		{
			AddConnectionPropertyInternal(name, value);
		}

		internal void AddConnectionPropertyInternal(string name, string value)
		{
			if (name == null)
				return;
			string key = App.Messaging.StringUtil.ToKey(name);
			if (value == null)
				connParams.Remove(key);
			else
				connParams.Put(key, value);
			SetProperty(name, value);
			_properties.Invalidate();
		}

		public bool GetConnectionPropertyAsBoolean(string name, bool defaultValue)
		{
			return Utilities.GetValueAsBool(GetConnectionProperty(name), defaultValue);
		}

		public int GetConnectionPropertyAsInt(string name, int defaultValue)
		{
			return Utilities.GetValueAsInt(GetConnectionProperty(name), defaultValue);
		}

		/// <summary>
		/// The options of the provider options extension when one is loaded, else the provider's
		/// configuration.
		/// </summary>
		protected internal DbOptionBuilder GetOptions()
		{
			ProviderOptionsExtension options = extensions.ProviderOptionsExtension as ProviderOptionsExtension;
			return options != null ? options.GetOptions() : ProviderOptions.Configurations;
		}

		public DbOption GetDbOption()
		{
			return GetOptions().Build();
		}

		public object GetDbOption(DbOptions option)
		{
			return GetOptions().GetConfigAsObject(option);
		}

		internal object GetDbOptionAsObject(DbOptions option)
		{
			return GetOptions().GetConfigAsObject(option);
		}

		internal string GetDbOptionAsString(DbOptions option)
		{
			return GetOptions().GetConfigAsString(option);
		}

		internal string GetDbOptionAsString(DbOptions option, string defaultValue)
		{
			return GetOptions().GetConfigAsString(option, defaultValue);
		}

		/// <summary>
		/// Whether the provider lists the SQL capability; a provider that lists none supports all,
		/// as 015's data access reads DbOption.SqlCap.
		/// </summary>
		internal bool SqlCap(string capability)
		{
			string[] capabilities = GetDbOption().SqlCap;
			return capabilities == null || Utilities.IndexOfIgnoreCase(capabilities, capability) > -1;
		}

		internal bool GetDbOptionAsBoolean(DbOptions option)
		{
			return GetOptions().GetConfigAsBoolean(option);
		}

		internal bool GetDbOptionAsBoolean(DbOptions option, bool defaultValue)
		{
			return GetOptions().GetConfigAsBoolean(option, defaultValue);
		}

		internal Properties GetDataConfiguration()
		{
			_properties.Initialize(this);
			return _properties;
		}

		internal bool GetOffline()
		{
			bool? offline = GetDataConfiguration().Offline;
			return offline.HasValue && offline.Value;
		}

		internal bool GetQueryPassthrough()
		{
			bool? passthrough = GetDataConfiguration().QueryPassthrough;
			return passthrough.HasValue && passthrough.Value;
		}

		private string GetLogFile()
		{
			return GetDataConfiguration().LogFile;
		}

		private int GetlogVerbosity()
		{
			int? verbosity = GetDataConfiguration().LogVerbosity;
			return verbosity.HasValue ? verbosity.Value : 1;
		}

		/// <summary>
		/// The connection's own name under the sink's log location when no log file is set, so
		/// each connection logs under its own key (015's instance id).
		/// </summary>
		private string GetLogFileName()
		{
			return instanceId;
		}

		/// <summary>
		/// The key under which the request layer keeps this connection's HTTP connections: the
		/// connection's own instance id, as the gateway's connections are not pooled (015 sets its
		/// pool's key on a pooled connection).
		/// </summary>
		internal string GetUniquePoolKey()
		{
			return instanceId;
		}

		/// <summary>
		/// The Location property, a file URI as its path, resolved as 015's GetLocation resolves
		/// it; "" when none is set.
		/// </summary>
		internal string GetLocation()
		{
			string location = GetConnectionProperty("Location");
			if (location != null && location.StartsWith("file://"))
				location = App.Messaging.StringUtil.FromFileUri(location);
			location = App.Messaging.ConnectionBase.ResolveLocation(location);
			return location == null ? "" : location;
		}

		/// <summary>
		/// Without a configured list of cache key properties, every property but these two keys
		/// the cache (015's IsCacheKeyProperty).
		/// </summary>
		private static bool IsExcludedFromCacheKey(string name)
		{
			string key = name.ToLower();
			return key.Equals("schemacacheduration") || key.Equals("other");
		}

		/// <summary>
		/// The columns the external bulk info extension adds to every table; null without one.
		/// </summary>
		private ColumnCollection GetExtraColumns()
		{
			ColumnInfo[] columns = extensions.ExternalBulkInfoColumns == null ? null : extensions.ExternalBulkInfoColumns.GetExternalBulkInfoColumns();
			return columns == null ? null : new ColumnCollection(columns);
		}

		/// <summary>
		/// The columns of a table read beside others: plain selectable copies renumbered from 0,
		/// with no key, read-only, generated or hidden mark (015's FlattenColumns).
		/// </summary>
		private static ColumnCollection FilterSelectable(ColumnCollection columns)
		{
			ColumnCollection selectable = new ColumnCollection();
			for (int i = 0; i < columns.GetCount(); i++)
			{
				ColumnInfo column = columns.GetColumnInfo(i);
				selectable.Add(ColumnInfo.CreateFrom(column, i, column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), column.GetTableAlias(), column.GetColumnName(), column.GetColumnAlias(), column.GetDataType(), 0, column.GetColumnSize(), column.GetPrecision(), column.GetScale(), false, false, false, true, false, false, false, column.GetDescription(), (string)null));
			}
			return selectable;
		}

		/// <summary>
		/// The in-memory metadata cache is put in the chain when it caches any kind of metadata.
		/// </summary>
		private static bool UseInMemoryMetaCache(MetaCacheOptions options)
		{
			return options.CacheCatalogs || options.CacheSchemas || options.CacheTables || options.CacheViews
				|| options.CacheProcedures || options.CacheColumns || options.CacheIndexes || options.CacheSpParameters;
		}

		/// <summary>
		/// The foreign key a column's reference ("table.column") names: the referenced table and
		/// column in the column's catalog and schema, the column itself as the referencing side, not
		/// deferrable (ODBC's code 7).
		/// </summary>
		private static ForeignKeyInfo CreateForeignKeyInfo(ColumnInfo column)
		{
			string reference = column.GetReference();
			int dot = reference.LastIndexOf('.');
			string table = dot < 0 ? reference : reference.Substring(0, dot);
			string key = dot < 0 ? null : reference.Substring(dot + 1);
			return new ForeignKeyInfo(column.GetCatalogName(), column.GetSchemaName(), table, key,
				column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), column.GetColumnName(), null, null, 7);
		}

		public ILogger GetLogger()
		{
			return constraintState.Logger;
		}

		/// <summary>
		/// Logging failures are swallowed, so logging never stops the caller.
		/// </summary>
		public void Log(string message, int verbosity)
		{
			try
			{
				ILogger logger = GetLogger();
				if (logger != null)
					logger.Log(verbosity, "", message);
			}
			catch (Exception)
			{
			}
		}

		public void Log(Exception exception, int verbosity)
		{
			try
			{
				ILogger logger = GetLogger();
				if (logger != null)
					logger.LogException(verbosity, "", exception);
			}
			catch (Exception)
			{
			}
		}

		public string GetCatalogName()
		{
			string property = GetDbOptionAsString(DbOptions.CatalogProperty);
			string catalog = !Utilities.IsNullOrEmpty(property) ? GetConnectionProperty(property) : GetConnectionProperty(DataAccess.DaemonDataSourceFactory.ResolveName('ç', 7, 1485127842, typeof(execmodel.IAggregate)));
			if (catalog == null)
				catalog = GetDbOptionAsString(DbOptions.DefaultCatalog);
			return catalog == null ? "" : catalog;
		}

		public string GetSchemaName()
		{
			string property = GetDbOptionAsString(DbOptions.SchemaProperty);
			string schema = !Utilities.IsNullOrEmpty(property) ? GetConnectionProperty(property) : GetConnectionProperty(MelmeTro.Formatters.toitalic.DecodeString(991551874, '\u0011', 2));
			return schema == null ? "" : schema;
		}

		/// <summary>
		/// The catalogs the chain names, as catalog infos; null when the chain gives none.
		/// </summary>
		public CatalogInfo[] GetCatalogs()
		{
			string[] names = BuildDataAccess().GetCatalogs();
			if (names == null)
				return null;
			CatalogInfo[] catalogs = new CatalogInfo[names.Length];
			for (int i = 0; i < names.Length; i++)
				catalogs[i] = new CatalogInfo(names[i], null);
			return catalogs;
		}

		public SchemaInfo[] GetSchemas(string catalog)
		{
			return BuildDataAccess().GetSchemas(catalog);
		}

		/// <summary>
		/// The tables the chain lists, filtered by the patterns (015's GetTables over QueryTables).
		/// </summary>
		public TableInfo[] GetTables(string catalog, string schema, string table)
		{
			return ListFilteredTables(catalog, schema, table, PlainListing(), null);
		}

		public TableInfo[] GetViews(string catalog, string schema, string view)
		{
			return ListFilteredViews(catalog, schema, view, PlainListing());
		}

		private static DataAccess.ConnectionFlags PlainListing()
		{
			DataAccess.ConnectionFlags flags = new DataAccess.ConnectionFlags();
			flags.UseCache = false;
			flags.UseEncryption = true;
			flags.AllowRetry = false;
			return flags;
		}

		public ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			DataAccess.ProviderOptions2 options = new DataAccess.ProviderOptions2();
			options.UseDefaults = false;
			options.EnableLogging = true;
			options.EnableTracing = true;
			return CollectColumns(catalog, schema, table, options);
		}

		/// <summary>
		/// The table's columns (015's FindColumns): expanded table by table when no exact table is
		/// named, without the 1001 rule, and without the 1002 rule when hidden columns are asked for.
		/// </summary>
		internal ColumnCollection GetColumnCollection(string catalog, string schema, string table, bool includeHidden)
		{
			DataAccess.ProviderOptions2 options = new DataAccess.ProviderOptions2();
			options.UseDefaults = true;
			options.EnableLogging = false;
			options.EnableTracing = includeHidden;
			return new ColumnCollection(CollectColumns(catalog, schema, table, options));
		}

		/// <summary>
		/// The columns of every table the statement reads, keyed by the table's valid name (015's
		/// ResolveStatementColumns): what the statements prepare once and the * expansion reads.
		/// </summary>
		internal JavaHashtable<string, ColumnCollection> BuildSchemas(SqlStatement statement)
		{
			JavaHashtable<string, ColumnCollection> schemas = new JavaHashtable<string, ColumnCollection>();
			if (statement != null)
				CollectColumns(statement, schemas);
			return schemas;
		}

		/// <summary>
		/// True once OpenConnection has connected the data access chain, until CloseConnection (015's
		/// IsOpen).
		/// </summary>
		public bool IsOpen()
		{
			return opened;
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			DataAccess.ParserFlags options = new DataAccess.ParserFlags();
			options.SkipWhitespace = false;
			options.KeepComments = false;
			options.StrictMode = false;
			return ListProcedures(catalog, schema, procedure, options);
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			DataAccess.ValueCounter options = new DataAccess.ValueCounter();
			options.ReadAhead = false;
			options.TrimValues = false;
			return ListProcedureParameters(catalog, schema, procedure, options);
		}

		/// <summary>
		/// Functions go to the function resolver extension the provider configures; without one to
		/// the connection's own registry, 015's ConnectionBase's (built-in functions, registered
		/// ones when the custom function property allows them).
		/// </summary>
		public void RegisterFunction(IFunction function)
		{
			if (extensions.FunctionResolver != null)
				extensions.FunctionResolver.Register(function);
			else
				base.RegisterFunction(function);
		}

		public IFunctionResolver GetFunctionResolver(SqlStatement statement)
		{
			return extensions.FunctionResolver ?? base.GetFunctionResolver(statement);
		}

		public CoreTypeConverter GetClientTypeConverter()
		{
			if (clientConverter == null)
				clientConverter = new CoreTypeConverter(BuildClientCulture());
			return clientConverter;
		}

		public CoreTypeConverter GetServerTypeConverter()
		{
			if (serverConverter == null)
				serverConverter = new CoreTypeConverter(BuildServerCulture());
			return serverConverter;
		}

		/// <summary>
		/// The layer BuildDataAccess puts over the chain: it logs each metadata call with its count
		/// and time and applies the connection's catalog, schema and identifier settings (015's
		/// LoggingDataAccess).
		/// </summary>
		internal sealed partial class ConnectionDataAccess : ProxyIDataAccess, DataAccess.IColumnMetadataSource, IDataAccess, IRelationalDataAccess
		{
			private readonly EvdeFenConnection connection;

			/// <summary>
			/// Set: the table listing passes the table types on to a next access that takes them.
			/// </summary>
			private readonly DataAccess.FormatterStateHolder.ConnectionStateFlags dataFlags = new DataAccess.FormatterStateHolder.ConnectionStateFlags();

			internal ConnectionDataAccess(IDataAccess next, EvdeFenConnection connection) : base(connection, next)
			{
				this.connection = connection;
				dataFlags.Enabled = true;
			}
		}

		/// <summary>
		/// A filter that names one exact value goes to the source; LIKE patterns with a leading or
		/// trailing '%' (kinds 2, 3 and 4) are applied to the results afterwards.
		/// </summary>
		private static bool RequiresClientFilter(FilterItemInfo filter)
		{
			return filter.FilterType == 4 || filter.FilterType == 2 || filter.FilterType == 3;
		}
	}
}
