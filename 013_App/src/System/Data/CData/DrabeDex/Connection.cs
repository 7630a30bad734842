using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.Transactions;

using CData.AdoNetCore;
using EvdeFen.Sql;

using App.ConnectionSettings;

namespace System.Data.CData.DrabeDex {

  /// <summary>
  /// A connection to GMO MakeShop.
  /// </summary>
  [System.ComponentModel.LicenseProviderAttribute(typeof(GMOMakeShopConnectionExtraValues))]
  [System.ComponentModel.DesignerAttribute("System.Data.CData.GMOMakeShop.GMOMakeShopConnectionDesigner, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
  
  [System.ComponentModel.ToolboxItemAttribute("System.Data.CData.GMOMakeShop.GMOMakeShopConnectionToolboxItem, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
  
  public class GMOMakeShopConnection : ProviderConnectionBase, IDbConnection, IDisposable, ICloneable {

    private System.ComponentModel.License lob;
    private static readonly object licenseManagerLock = new object();

    static GMOMakeShopConnection() { ErrorProvider.O("jp"); }

    /// <summary>
    /// Initializes a new instance of GMOMakeShopConnection.
    /// </summary>
    public GMOMakeShopConnection() : this("") { }

    /// <summary>
    /// Frees resources associated with this object prior to garbage collection.
    /// </summary>
    ~GMOMakeShopConnection() {}

    /// <summary>
    /// Initializes a new instance of GMOMakeShopConnection
    /// with the specified connection settings.
    /// </summary>
    /// <param name="settings">The GMOMakeShopConnectionStringBuilder that represents the initial connection settings.</param>
    public GMOMakeShopConnection(GMOMakeShopConnectionStringBuilder settings) : this(settings.ConnectionString) { }

    /// <summary>
    /// Initializes a new instance of GMOMakeShopConnection
    /// with the specified connection settings and a Runtime Key.
    /// </summary>
    /// <param name="settings">The GMOMakeShopConnectionStringBuilder that represents the initial connection settings.</param>
    /// <param name="rtk">A user-supplied runtime key.</param>
    public GMOMakeShopConnection(GMOMakeShopConnectionStringBuilder settings, string rtk) : this(settings.ConnectionString, rtk) {}

    /// <summary>
    /// Initializes a new instance of GMOMakeShopConnection
    /// with the specified connection string.
    /// </summary>
    /// <param name="connectionString">The connection string that represents the initial connection settings.</param>
    public GMOMakeShopConnection(string connectionString) : this(connectionString, null) {}

    private int daysLeft = -1;

    /// <summary>
    /// Initializes a new instance of GMOMakeShopConnection
    /// with the specified connection string and a Runtime Key.
    /// </summary>
    /// <param name="connectionString">The connection string that represents the initial connection settings.</param>
    /// <param name="rtk">A user-supplied runtime key.</param>
    public GMOMakeShopConnection(string connectionString, string rtk) {
      n = connectionString;
    }

    /// <summary>
    /// Event raised on every service about the session status, such as connection status, number of rows processed, and so on.
    /// </summary>
    public event ProviderConnectionBase.LogEventHandler Log {
      // The Log handlers are combined into y.
      add { y += value; }
      // Once the last Log handler is removed, the engine is sent a null record, but only when the
      // engine already exists.
      remove {
        y -= value;
        if (y == null && Q != null) Q.H((LogRecord)null);
      }
    }

    /// <summary>
    /// Event to be raised for schema transformation, in addition to the default schema transformation included in GMO MakeShop ADO.NET Provider.
    /// </summary>
    public event SyncTransformEventHandler SyncTransformSchema {
      // The schema and row transform handlers are kept as multicast delegates, so handlers run in
      // the order they were added, and removing a handler that was never added leaves the list
      // unchanged.
      add { K = (SyncTransformEventHandler)System.Delegate.Combine(K, value); }
      remove { K = (SyncTransformEventHandler)System.Delegate.Remove(K, value); }
    }

    /// <summary>
    /// Event to be raised for updating rows transformation, in addition to the default updating rows transformation included in GMO MakeShop ADO.NET Provider.
    /// </summary>
    public event SyncTransformEventHandler SyncTransformRow {
      add { t = (SyncTransformEventHandler)System.Delegate.Combine(t, value); }
      remove { t = (SyncTransformEventHandler)System.Delegate.Remove(t, value); }
    }

    /// <summary>
    /// Cached builder for ConnString. It is filled on first read and then returned as is, so a
    /// later change to n through ConnectionString is not seen here unless l() resets this cache.
    /// </summary>
    internal GMOMakeShopConnectionStringBuilder connString = null;
    internal override DbConnectionStringBuilder ConnString {
      get {
        if (connString != null)
          return connString;

        // Pooled connection data for the same connection string wins over parsing it again, so a
        // pooled connection reuses the builder that was used when it was pooled instead of
        // building a second copy.
        var connectionData = ConnectionPoolManager.S().E(n);
        if (connectionData != null && connectionData.n != null) {
          connString = (GMOMakeShopConnectionStringBuilder)connectionData.n;
          return connString;
        }

        // This is the fallback when no pooled data exists, and it parses n directly. An empty
        // string from the parameterless constructor produces a builder with only default values.
        connString = new GMOMakeShopConnectionStringBuilder(n);
        return connString;
      }
    }

    /// <summary>
    /// The connection string used to connect to GMO MakeShop data.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("")]
    public override string ConnectionString { 
      get { return ((GMOMakeShopConnectionStringBuilder)ConnString).ConnectionString; } 
      // l() runs before the new string is stored, so any state tied to the old string is handled
      // before n changes.
      set { l(); n = value; } 
    }

    /// <summary>
    /// Q is created lazily on first access. State reads Q directly instead of going through this
    /// property, so checking State never creates the engine.
    /// </summary>
    internal override DataConnectionBase DataConnection {
      get {
        if (Q == null)
          Initialize();
        return Q;
      }
    }

    /// <summary>
    /// The duration in seconds before the attempt to connect to GMO MakeShop data times out. 
    /// </summary>
    /// <remarks><para><b>Note:</b> This member overrides <see cref="System.Data.Common.DbConnection.ConnectionTimeout" />.</para></remarks>
    public override int ConnectionTimeout {
      get { return DataConnection.Ds(); }
    }

    /// <summary>
    /// The name of the current catalog in the connection's data source.
    /// </summary>
    public override string Database {
      get {
        string catalog = DataConnection.GetCatalogName();
        // An empty catalog name, as judged by StringHelper.bw, is reported as null.
        return StringHelper.bw(catalog) ? null : catalog;
      }
    }
    /// <summary>
    /// A string identifying the database server to connect to.
    /// </summary>
    /// <remarks><para><b>Note:</b> This member overrides <see cref="System.Data.Common.DbConnection.DataSource" />.</para></remarks>
    [System.ComponentModel.Editor(typeof(AboutGMOMakeShopConnectionTypeEditor), typeof(UITypeEditor))]
    [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
    [System.ComponentModel.ParenthesizePropertyName(true)]
    [System.ComponentModel.DefaultValueAttribute("CData ADO.NET Provider for GMO MakeShop 2019J - www.adoprovider.example")]
    public string About {
      get { return "CData ADO.NET Provider for GMO MakeShop 2019J [Build 7040]"; }
      set {}
    }

    override public string DataSource {
      get { return ProviderMetadata.ProductName; }
    }

    /// <summary>
    /// Provides a database specific set of classes that new can use to provide data access.
    /// </summary>
    protected override DbProviderFactory DbProviderFactory {
      get { return ProviderFactory; }
    }

    /// <summary>
    /// Provides a CData specific set of classes that can be use to provide data access.
    /// </summary>
    public GMOMakeShopProviderFactory ProviderFactory {
      get { return GMOMakeShopProviderFactory.Instance; }
    }

    /// <summary>
    /// The version of GMO MakeShop ADO.NET Provider assembly.
    /// </summary>
    public override string ServerVersion {
      get { return "19.0.7040.0"; }
    }

    /// <summary>
    /// A value that indicates the state of the connection object.
    /// </summary>
    public override ConnectionState State {
      // The connection counts as Open only when the engine exists and Q.H() reports true. A
      // connection that was never used reports Closed.
      get { return (Q != null && Q.H()) ? ConnectionState.Open : ConnectionState.Closed; }
    }

    /// <summary>
    /// Begins a transaction.
    /// </summary>
    /// <param name="isolationLevel">The isolation level to use for this transaction.</param>
    /// <returns>A GMOMakeShopTransaction object containing a new transaction.</returns>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
      return BeginTransaction(isolationLevel);
    }

    /// <summary>
    /// Register a user-defined scalar function or aggregate function on the current connection, 
    /// so it can be use in SQL queries on every GMOMakeShopCommand created from this connection.
    /// </summary>
    /// <param name="function">Any object inheriting from IFunction, such as Scalar or Aggregate.</param>
    public static void RegisterFunction(IFunction function) {
      FunctionRegistry.u(function);
    }

    /// <summary>
    /// Begins a transaction, specifying an isolation level.
    /// </summary>
    /// <param name="isolationLevel">The isolation level.</param>
    /// <returns>A GMOMakeShopTransaction.</returns>
    public GMOMakeShopTransaction BeginTransaction(IsolationLevel isolationLevel) {
      // When SupportTransaction is false, no engine call is made and the returned transaction
      // object carries no isolation level. When it is true, the connection is opened if needed,
      // then Q.T receives the isolation level as an int before Q.f starts the transaction.
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportTransaction, false)) {
        try {
          if (State != ConnectionState.Open)
            Open();
          Q.T((int)isolationLevel);
          Q.f();
        } catch (Exception exception) {
          throw ExceptionFactory.c(exception);
        }

        return new GMOMakeShopTransaction(this, isolationLevel);
      }
      return new GMOMakeShopTransaction(this);
    }

    public override void EnlistTransaction(Transaction transaction) { }

    /// <summary>
    /// Changes the current current catalog for an open connection.
    /// </summary>
    /// <param name="databaseName">The name of the catalog to use.</param>
    public
    
    
    override 
    
    
    void ChangeDatabase(string databaseName) { }


    /// <summary>
    /// Closes the connection.
    /// </summary>
    /// <remarks><para><b>Note:</b> This member overrides <see cref="System.Data.Common.DbConnection.Close" />.</para></remarks>
    /// <example><para><b>Closing the Connection</b></para><code lang="CS">GMOMakeShopConnection conn = new GMOMakeShopConnection("Readonly=true");
    /// try {
    ///   conn.Open();
    /// }
    /// finally {
    ///   conn.Close();
    /// }</code></example>
    public override void Close() {
      try {
        // The state is taken before base.Close so that StateChange fires only when the connection
        // really goes from Open to Closed. Closing a closed connection raises nothing.
        ConnectionState s = State;
        base.Close();
        if (s != State)
          OnStateChange(new StateChangeEventArgs(s, State));
      } catch (Exception exception) {
        throw ExceptionFactory.c(exception);
      }
    }


    /// <summary>
    /// Creates a command object associated with this connection.
    /// </summary>
    /// <returns>A GMOMakeShopCommand object.</returns>
    protected override DbCommand CreateDbCommand() {
      return new GMOMakeShopCommand("", this);
    }

    /// <summary>
    /// Creates a command object associated with this connection.
    /// </summary>
    /// <returns>A GMOMakeShopCommand object.</returns>
    public GMOMakeShopCommand CreateCommand() {
      return new GMOMakeShopCommand("", this);
    }

    /// <summary>
    /// Opens a database connection with the property settings specified by the ConnectionString.
    /// </summary>
    /// <remarks><para><b>Note:</b> This member overrides <see cref="System.Data.Common.DbConnection.Open" />.</para></remarks>
    public override void Open() {
      // Opening an already open connection does nothing, so it raises no StateChange event and
      // does not touch the pool.
      if (State == ConnectionState.Open)
        return;

      try {
        // InitializeProperties runs only when the pool holds nothing for this string. A pooled
        // connection keeps the options it was set up with the first time.
        var connectionData = ConnectionPoolManager.S().E(n);
        if (connectionData == null)
          InitializeProperties();

        // The state is captured before base.Open so that StateChange fires only when the state
        // actually changes.
        ConnectionState s = State;
        base.Open();

        if (s != State)
          OnStateChange(new StateChangeEventArgs(s, State));
      } catch (ArgumentException) {
        throw;
      } catch (DbException) {
        throw;
      } catch (Exception exception) {
        throw ExceptionFactory.c(exception);
      }
    }

    /// <summary>
    /// Initializes the underlying connection object.
    /// For more information on this method, see SetConnectionProperty.
    /// </summary>
    internal void Initialize() {
      InitializeProperties();

      Q = new DataConnectionEngine(ProviderMetadata.FrameworkDescription);
      Q.p(atc);
    }

    /// <summary>
    /// A trusted caller only updates the row limit from the TrialVersionRowsLimit option, using the
    /// current Q.aug value as the default. Any other caller gets a LicenseException once the
    /// current local time is past the fixed cutoff date.
    /// </summary>
    internal void CheckLicense() {
      if (RegistryLicense.IsCallerTrusted()) {
        Q.aug = Q.A("TrialVersionRowsLimit", Q.aug);
        return;
      }

      if (DateTime.Now.CompareTo(new DateTime(2019, 10, 7)) > 0) {
        string messageId = "LicenseException";
        string defaultMessage = "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.";
        object[] messageArgs = new object[] { "CData ADO.NET Provider for GMO MakeShop 2019J", "www.adoprovider.example" };
        throw LicenseExceptionFactory.r(messageId, defaultMessage, messageArgs);
      }
    }

    /// <summary>
    /// Returns a Collection containing the last result of query.
    /// This method should be called after DbDataReader execution completed.
    /// </summary>
    /// <remarks>This Collection will empty if not query was executed, query execution failed or reading to the end is not completed.</remarks>
    /// <example>This example obtains last result and print it to console.
    /// <code lang="CS">string sql = "SELECT * from [ORD_00_Orders]";
    /// DbCommand command = conn.CreateCommand();
    /// command.CommandText = sql;
    /// DbDataReader reader = command.ExecuteReader();
    /// while (reader.Read()) {
    /// 
    /// }
    /// reader.Close();
    /// Hashtable lastResult = conn.GetLastResult();
    /// IEnumerator listEnumerator = lastResult.Keys.GetEnumerator();
    /// while(listEnumerator.MoveNext()){
    ///   Console.WriteLine(listEnumerator.Current.ToString() + ": " + lastResult[listEnumerator.Current].ToString());
    /// }
    /// </code>
    /// </example>
    public Hashtable GetLastResult() {
      return w();
    }

    /// <summary>
    /// Verifies if the connection to the data store specified by the connection string is succeed.
    /// </summary>
    /// <example>
    /// <para>In this example, we create a class called ConnectionTester that will Connet to db and do tasks asynchronously.</para>
    /// <code lang="CS">public class ConnectionTester
    /// {
    ///   private GMOMakeShopConnection mConnection;
    ///   private Boolean success = false;
    ///
    ///   public ConnectionTester ()
    ///   {
    ///       Thread thd = new Thread (new ThreadStart (TestConnect));
    ///       thd.Start ();
    ///   }
    ///
    ///   private void TestConnect ()
    ///   {
    ///     mConnection = new GMOMakeShopConnection ("FirewallType=Tunnel;FirewallServer=127.0.0.1;FirewallPort=9090;InitiateOutboundConnection=False;Port=9091;Server=127.0.0.1;User=admin;Password=admin;Database=classicmodels");
    ///     try
    ///     { 
    ///       mConnection.TestConnection ();
    ///       success = true;
    ///     } 
    ///     catch (Exception e)
    ///     { 
    ///       System.Console.WriteLine(e.Message); 
    ///     }    
    ///   }
    ///
    ///   public Boolean getSuccess ()
    ///   {
    ///     return success;
    ///   }
    /// }
    /// 
    /// public class Testp
    /// {
    ///   public static void Main (string [] args)
    ///   {
    ///     ConnectionTester cTester = new ConnectionTester();
    ///     Thread.Sleep(8000);
    ///     
    ///     if (cTester.getSuccess () == true)
    ///     {
    ///         System.Console.WriteLine("True");
    ///         return; 
    ///     } 
    ///     else 
    ///     { 
    ///         System.Console.WriteLine ("False"); 
    ///       return; 
    ///     }
    ///   }
    /// }
    /// 
    /// </code>
    /// </example>
    public void TestConnection() {
      O();
    }

    /// <summary>
    /// Configures the specified option of the underlying connection of ADO.NET Provider for GMO MakeShop.
    /// </summary>
    /// <param name="name">String value containing option name to be set</param>
    /// <param name="value">Object containing specified option value</param>
    /// <example>The following example sets an Proxy Address.
    /// <code lang="CS">
    /// conn.SetConnectionProperty("Proxy-Address", "127.0.0.1");
    /// </code>
    /// </example>
    public void SetConnectionProperty(string name, object value) { atc.H(StringHelper.bD(name), value); }

    /// <summary>
    /// Returns schema information for the data store of this connection.
    /// </summary>
    /// <returns>A DataTable that contains schema information.</returns>
    /// <example>
    /// <para>This code obtains all the tables and views into a DataTable containing table name, schema name and type.</para>
    /// <code lang="CS">GMOMakeShopConnection conn = new GMOMakeShopConnection(connstring);
    /// try {
    ///   conn.Open();
    ///   DataTable Table = conn.GetSchema();
    ///   for(int i = 0; i &lt; Table.Rows.Count; i++){
    ///     System.Console.WriteLine(Table.Rows[i]["TABLE_NAME"].ToString() + " " + Table.Rows[i]["TABLE_SCHEMA"].ToString() + " " + Table.Rows[i]["TABLE_TYPE"].ToString());
    ///   }
    /// }
    /// finally {
    ///   conn.Close();
    /// }</code>
    /// </example>
    public override DataTable GetSchema() {
      return GetSchema(SchemaCollections.I);
    }

    /// <summary>
    /// Returns schema information for the data store of this connection.
    /// </summary>
    /// <param name="collection">A System.String that indicates the name of the collection to return</param>
    /// <returns>A DataTable that contains schema information.</returns>
    public override DataTable GetSchema(string collection) {
      return GetSchema(collection, null);
    }

    /// <summary>
    /// Returns schema information for the data store of this connection.
    /// </summary>
    /// <param name="collection">A System.String that indicates the name of the collection to return</param>
    /// <param name="restrictions">An array of System.String values containing restriction values.</param>
    /// <returns>A DataTable that contains schema information.</returns>
    public override DataTable GetSchema(string collection, string[] restrictions) {
      try {
        return m(collection, restrictions);
      } catch (DbException) {
        throw;
      } catch (Exception exception) {
        throw ExceptionFactory.c(exception);
      }
    }

    /// <summary>
    /// Commits a transaction in a GMO MakeShop data store.
    /// </summary>
    public virtual void CommitTransaction() {
      // Does nothing when transactions are unsupported. When they are supported, committing on a
      // connection that is not open raises error 201, and that error is wrapped again by the catch
      // below.
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportTransaction, false)) {
        try {
          if (State != ConnectionState.Open)
            throw ExceptionFactory.j(201);
          Q.E();
        } catch (Exception exception) {
          throw ExceptionFactory.c(exception);
        }
      }
    }

    /// <summary>
    /// RollBacks a transaction in a GMO MakeShop data store.
    /// </summary>
    public virtual void RollbackTransaction() {
      // Follows the same rules as CommitTransaction: nothing happens when transactions are
      // unsupported, and error 201 is raised when the connection is not open.
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportTransaction, false)) {
        try {
          if (State != ConnectionState.Open)
            throw ExceptionFactory.j(201);
          ((DataConnectionBase)Q).n();
        } catch (Exception exception) {
          throw ExceptionFactory.c(exception);
        }
      }
    }

    /// <summary>
    /// Executes the specified command in GMO MakeShop data store.
    /// </summary>
    /// <param name="config">Command to be executed.</param>
    /// <returns>Returns the output message of execution.</returns>
    public string Config(string config) {
      ConfigLine h = new ConfigLine(config);
      return I(h);
    }

    /// <summary>
    /// Clears the connection pool for the specific connection.
    /// </summary>
    /// <param name="connection">The specific connection.</param>
    /// <example>
    /// <code lang="CS">
    /// GMOMakeShopConnection conn = new GMOMakeShopConnection("UseConnectionPooling=true");
    /// conn.Open();
    /// conn.Close();
    /// // Delete conn information from pool
    /// GMOMakeShopConnection.ClearPool(conn);
    /// </code>
    /// </example>
    public static void ClearPool(GMOMakeShopConnection connection) {
      // A null connection is ignored. The pool is cleared by the connection's raw string n, so
      // only connections with an identical string are affected.
      if (connection != null)
        ConnectionPoolManager.S().ClearPool(connection.n);
    }

    /// <summary>
    /// Clears all the connection pool for all connections created before.
    /// </summary>
    /// <example>
    /// <code lang="CS">
    /// GMOMakeShopConnection conn = new GMOMakeShopConnection("UseConnectionPooling=true");
    /// conn.Open();
    /// conn.Close();
    /// // Delete conn information from pool
    /// GMOMakeShopConnection.ClearAllPools();
    /// </code>
    /// </example>
    public static void ClearAllPools() {
      ConnectionPoolManager.S().ClearAll();
    }

    /// <summary>
    /// Initializes a cloned instance of GMOMakeShopConnection.
    /// </summary>
    /// <returns>A cloned GMOMakeShopConnection.</returns>
    public Object Clone() {
      // The clone is built from ConnectionString alone. Options added through
      // SetConnectionProperty, an open state and any schema definition are not copied.
      var conn = new GMOMakeShopConnection(ConnectionString);
      return conn;
    }

    /// <summary>
    /// Set database schemas provider on current connection,
    /// so user can provide virtual database and table information for each GMOMakeShopCommand.
    /// </summary>
    /// <param name="schemaDefinition">a schema definition object providing database and table information</param>
    public void SetSchemaDefinition(ISchemaDefinition schemaDefinition) {
      // Passing null removes any schema provider from the engine. Otherwise the definition is
      // wrapped so the engine sees it as a SchemaProvider. The engine is created first if needed.
      if (Q == null)
        Initialize();
      if (schemaDefinition == null) {
        Q.f((SchemaProvider)null);
        return;
      }

      Q.f(new SchemaDefinitionAdapter(schemaDefinition));
    }

    /// <summary>
    /// Copies every known connection-string property into atc, but only where no value is present
    /// yet. This lets a value given earlier through SetConnectionProperty override the connection
    /// string. Each value is stored as its ToString() text, so a bool becomes "True" or "False" and
    /// an int such as 100 becomes "100".
    /// </summary>
    void InitializeProperties() {
      GMOMakeShopConnectionStringBuilder builder = (GMOMakeShopConnectionStringBuilder)ConnString;

      // Each key goes through StringHelper.bD in both the lookup and the store. The same key form
      // must therefore be used here as in SetConnectionProperty, otherwise the ContainsKey check
      // will not match.
      if (!atc.ContainsKey(StringHelper.bD("AutoCache")))
        atc.H(StringHelper.bD("AutoCache"), builder.AutoCache.ToString());
      if (!atc.ContainsKey(StringHelper.bD("CacheConnection")))
        atc.H(StringHelper.bD("CacheConnection"), builder.CacheConnection.ToString());
      if (!atc.ContainsKey(StringHelper.bD("CacheLocation")))
        atc.H(StringHelper.bD("CacheLocation"), builder.CacheLocation.ToString());
      if (!atc.ContainsKey(StringHelper.bD("CacheMetadata")))
        atc.H(StringHelper.bD("CacheMetadata"), builder.CacheMetadata.ToString());
      if (!atc.ContainsKey(StringHelper.bD("CacheProvider")))
        atc.H(StringHelper.bD("CacheProvider"), builder.CacheProvider.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ConnectionLifeTime")))
        atc.H(StringHelper.bD("ConnectionLifeTime"), builder.ConnectionLifeTime.ToString());
      if (!atc.ContainsKey(StringHelper.bD("FirewallPassword")))
        atc.H(StringHelper.bD("FirewallPassword"), builder.FirewallPassword.ToString());
      if (!atc.ContainsKey(StringHelper.bD("FirewallPort")))
        atc.H(StringHelper.bD("FirewallPort"), builder.FirewallPort.ToString());
      if (!atc.ContainsKey(StringHelper.bD("FirewallServer")))
        atc.H(StringHelper.bD("FirewallServer"), builder.FirewallServer.ToString());
      if (!atc.ContainsKey(StringHelper.bD("FirewallType")))
        atc.H(StringHelper.bD("FirewallType"), builder.FirewallType.ToString());
      if (!atc.ContainsKey(StringHelper.bD("FirewallUser")))
        atc.H(StringHelper.bD("FirewallUser"), builder.FirewallUser.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Location")))
        atc.H(StringHelper.bD("Location"), builder.Location.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Logfile")))
        atc.H(StringHelper.bD("Logfile"), builder.Logfile.ToString());
      if (!atc.ContainsKey(StringHelper.bD("MaxLogFileSize")))
        atc.H(StringHelper.bD("MaxLogFileSize"), builder.MaxLogFileSize.ToString());
      if (!atc.ContainsKey(StringHelper.bD("MaxRows")))
        atc.H(StringHelper.bD("MaxRows"), builder.MaxRows.ToString());
      if (!atc.ContainsKey(StringHelper.bD("MemberAuthenticationCode")))
        atc.H(StringHelper.bD("MemberAuthenticationCode"), builder.MemberAuthenticationCode.ToString());
      if (!atc.ContainsKey(StringHelper.bD("MembersAccessCode")))
        atc.H(StringHelper.bD("MembersAccessCode"), builder.MembersAccessCode.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Offline")))
        atc.H(StringHelper.bD("Offline"), builder.Offline.ToString());
      if (!atc.ContainsKey(StringHelper.bD("OrdersAccessCode")))
        atc.H(StringHelper.bD("OrdersAccessCode"), builder.OrdersAccessCode.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Other")))
        atc.H(StringHelper.bD("Other"), builder.Other.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Password")))
        atc.H(StringHelper.bD("Password"), builder.Password.ToString());
      if (!atc.ContainsKey(StringHelper.bD("PoolIdleTimeout")))
        atc.H(StringHelper.bD("PoolIdleTimeout"), builder.PoolIdleTimeout.ToString());
      if (!atc.ContainsKey(StringHelper.bD("PoolMaxSize")))
        atc.H(StringHelper.bD("PoolMaxSize"), builder.PoolMaxSize.ToString());
      if (!atc.ContainsKey(StringHelper.bD("PoolMinSize")))
        atc.H(StringHelper.bD("PoolMinSize"), builder.PoolMinSize.ToString());
      if (!atc.ContainsKey(StringHelper.bD("PoolWaitTime")))
        atc.H(StringHelper.bD("PoolWaitTime"), builder.PoolWaitTime.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProductsAccessCode")))
        atc.H(StringHelper.bD("ProductsAccessCode"), builder.ProductsAccessCode.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyAuthScheme")))
        atc.H(StringHelper.bD("ProxyAuthScheme"), builder.ProxyAuthScheme.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyAutoDetect")))
        atc.H(StringHelper.bD("ProxyAutoDetect"), builder.ProxyAutoDetect.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyExceptions")))
        atc.H(StringHelper.bD("ProxyExceptions"), builder.ProxyExceptions.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyPassword")))
        atc.H(StringHelper.bD("ProxyPassword"), builder.ProxyPassword.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyPort")))
        atc.H(StringHelper.bD("ProxyPort"), builder.ProxyPort.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyServer")))
        atc.H(StringHelper.bD("ProxyServer"), builder.ProxyServer.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxySSLType")))
        atc.H(StringHelper.bD("ProxySSLType"), builder.ProxySSLType.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ProxyUser")))
        atc.H(StringHelper.bD("ProxyUser"), builder.ProxyUser.ToString());
      if (!atc.ContainsKey(StringHelper.bD("PseudoColumns")))
        atc.H(StringHelper.bD("PseudoColumns"), builder.PseudoColumns.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Readonly")))
        atc.H(StringHelper.bD("Readonly"), builder.Readonly.ToString());
      if (!atc.ContainsKey(StringHelper.bD("RTK")))
        atc.H(StringHelper.bD("RTK"), builder.RTK.ToString());
      if (!atc.ContainsKey(StringHelper.bD("ShopId")))
        atc.H(StringHelper.bD("ShopId"), builder.ShopId.ToString());
      if (!atc.ContainsKey(StringHelper.bD("SSLServerCert")))
        atc.H(StringHelper.bD("SSLServerCert"), builder.SSLServerCert.ToString());
      if (!atc.ContainsKey(StringHelper.bD("SupportEnhancedSQL")))
        atc.H(StringHelper.bD("SupportEnhancedSQL"), builder.SupportEnhancedSQL.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Tables")))
        atc.H(StringHelper.bD("Tables"), builder.Tables.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Timeout")))
        atc.H(StringHelper.bD("Timeout"), builder.Timeout.ToString());
      if (!atc.ContainsKey(StringHelper.bD("UseConnectionPooling")))
        atc.H(StringHelper.bD("UseConnectionPooling"), builder.UseConnectionPooling.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Verbosity")))
        atc.H(StringHelper.bD("Verbosity"), builder.Verbosity.ToString());
      if (!atc.ContainsKey(StringHelper.bD("Views")))
        atc.H(StringHelper.bD("Views"), builder.Views.ToString());

      // Unlike the named properties above, these entries are written without a ContainsKey check,
      // so they replace any value already in atc under the same key.
      foreach (var pair in builder.UndocumentedProperties)
        atc.H(StringHelper.bD(pair.Key), pair.Value);
    }
  }

  internal sealed class GMOMakeShopConnectionExtraValues : LicenseProvider {
    /// <summary>
    /// A null context yields no license. At runtime, a saved key is returned as a KeyedLicense
    /// whose bytes are the key followed by a trailing NUL, encoded with the system default
    /// encoding.
    /// </summary>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int errorCode = 0;
      KeyedLicense license = null;

      if (null == context)
        return null;

      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string key = context.GetSavedLicenseKey(type, null);
        if (key != null) {
          license = new KeyedLicense(System.Text.Encoding.Default.GetBytes(key + "\0"));
          var connection = (GMOMakeShopConnection)instance;
        }

        if (license != null)
          return license;
      }

      // When no saved key exists, a key is read from the registry license for trusted callers and
      // from LicenseManager otherwise. Any exception during that read is swallowed and leaves the
      // key null. A key that is found is saved into the context for later calls, yet this call
      // still returns a license with null data.
      if (license == null) {
        string key = null;
        try {
          if (RegistryLicense.IsCallerTrusted()) {
            key = RegistryLicense.GetLicenseMessage(1, type, ref errorCode);
          } else {
            key = global::App.ConnectionSettings.LicenseManager.GetValue(1, type, ref errorCode);
          }
        } catch (Exception) {
        }

        if (key != null)
          context.SetSavedLicenseKey(type, key);
      }

      return new KeyedLicense(null);
    }
  }

  /// <summary>
  /// Represents a presentational-only editor for the article of specfic GMO MakeShop data connection.
  /// This class can not be inherited.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class AboutGMOMakeShopConnectionTypeEditor : TypeEditorBase {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
      return O(0, context, provider, value);
    }
  }
}

namespace App.ConnectionSettings {

  internal class SchemaDefinitionAdapter : SchemaProvider {

    System.Data.CData.DrabeDex.ISchemaDefinition M;

    public SchemaDefinitionAdapter (System.Data.CData.DrabeDex.ISchemaDefinition schemaDefinition) { M = schemaDefinition; }

    /// <summary>
    /// A null definition yields an empty list. Otherwise the result of ListSchemas is cast to
    /// ItemList&lt;string&gt;, so any other list type throws InvalidCastException.
    /// </summary>
    public ItemList<string> ListSchemaNames() {
      if (M == null)
        return new ItemList<string>();

      return (ItemList<string>)M.ListSchemas();
    }

    /// <summary>
    /// A null definition yields null instead of a schema text.
    /// </summary>
    public string GetSchemaDefinition(string schemaName) {
      if (M == null)
        return null;

      return M.GetSchema(schemaName);
    }
  }
}
