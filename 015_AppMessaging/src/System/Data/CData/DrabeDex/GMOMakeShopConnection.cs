/*
 * Implements a database connection on a pooled base: it keeps the connection string as its pool
 * key, builds a connection-string builder lazily, copies its values into the session properties
 * before the session is created or opened, and reports Open only while a session is open. Most
 * failures are wrapped into the provider's own exception type, while argument and database
 * exceptions pass through unchanged. Transactions depend on the global SupportTransaction option:
 * with it off, BeginTransaction hands back a transaction object without touching the session, and
 * commit and rollback do nothing.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.ComponentModel.Design;

using App.Messaging;

namespace System.Data.CData.DrabeDex
{
	[ToolboxItem("System.Data.CData.GMOMakeShop.GMOMakeShopConnectionToolboxItem, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	[Designer("System.Data.CData.GMOMakeShop.GMOMakeShopConnectionDesigner, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	public class GMOMakeShopConnection : PooledConnection2, IDbConnection, IDisposable, ICloneable
	{
		internal GMOMakeShopConnectionStringBuilder connString;
		private int daysLeft = -1;
		private static readonly object licenseManagerLock = new object();


		static GMOMakeShopConnection()
		{
			// Runs once per process before the first use of the type, so every connection shares
			// this localizer language.
			Localizer.SetLanguage("jp");
		}


		public GMOMakeShopConnection() : this("") {}


		~GMOMakeShopConnection() {}


		public GMOMakeShopConnection(GMOMakeShopConnectionStringBuilder settings) : this(settings.ConnectionString, null)
		{
		}


		public GMOMakeShopConnection(GMOMakeShopConnectionStringBuilder settings, string rtk) : this(settings.ConnectionString, rtk)
		{
		}


		public GMOMakeShopConnection(string connectionString) : this(connectionString, null)
		{
		}


		public GMOMakeShopConnection(string connectionString, string rtk)
		{
			// Only the string is stored; no builder, properties or session exist until first
			// needed.
			connectionKey = connectionString;
		}


		public event PooledConnection2.InfoMessageHandler Log
		{
			// Log is an alias for InfoMessage; removing the last handler also clears the session's
			// log sink.
			add {
				InfoMessage += value;
			}
			remove {
				InfoMessage -= value;
				if (InfoMessage == null && session != null) {
					session.SetLogSink(null);
				}
			}
		}


		public event SyncTransformEventHandler SyncTransformSchema
		{
			add {
				// Schema and row transform handlers are combined into separate delegate fields for
				// the session to call.
				transformingHandler = Delegate.Combine(transformingHandler, value);
			}
			remove {
				transformingHandler = Delegate.Remove(transformingHandler, value);
			}
		}


		public event SyncTransformEventHandler SyncTransformRow
		{
			add {
				transformedHandler = Delegate.Combine(transformedHandler, value);
			}
			remove {
				transformedHandler = Delegate.Remove(transformedHandler, value);
			}
		}


		internal DbConnectionStringBuilder ConnectionStringBuilder
		{
			// Built on first read and then cached: a builder already held by the pool registered
			// under connectionKey is reused, otherwise connectionKey is parsed.
			get {
				if (connString == null) {
					ConnectionPool2 cachedObject = ConnectionPool.GetInstance().GetPool(connectionKey);
					if(cachedObject != null)
					{
						if(cachedObject.connectionStringBuilder != null) 
						{
							connString = (GMOMakeShopConnectionStringBuilder)cachedObject.connectionStringBuilder;
							return connString;
						}
					}
					
					connString = new GMOMakeShopConnectionStringBuilder(connectionKey);
					return connString;
				}
				
				return connString;
			}
		}


		public override string ConnectionString
		{
			get {
				return ((GMOMakeShopConnectionStringBuilder)ConnectionStringBuilder).ConnectionString;
			}
			set {
				// The cached builder is dropped so the next read parses the new string.
				EnsureNotOpened();
				connectionKey = value;
				connString = null;
			}
		}


		internal ConnectionBase ActiveHandle
		{
			get
			{
				// Creates the session through Initialize when none exists, without opening it.
				if (session == null) {
					Initialize();
				}

				return session;
			}
		}


		public override string Database
		{
			get {
				// An empty catalog name is reported as null.
				string catalog = ActiveHandle.GetCatalogName();
				return string.IsNullOrEmpty(catalog) ? null : catalog;
			}
		}


		public override string DataSource
		{
			get
			{
				return ProviderConfig.ProductName;
			}
		}


		protected override DbProviderFactory DbProviderFactory
		{
			get
			{
                 return ProviderFactory;
			}
		}


		public GMOMakeShopProviderFactory ProviderFactory
		{
			get
			{
                 return GMOMakeShopProviderFactory.Instance;
			}
		}


		public override string ServerVersion
		{
			get
			{
				return "19.0.7040.0";
			}
		}


		public override ConnectionState State
		{
			get {
				// State depends only on the session: none, or one that is not open, counts as
				// Closed.
				if (session == null || !session.IsOpen()) {
					return ConnectionState.Closed;
				}

				return ConnectionState.Open;
			}
		}


		protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
		{
			return BeginTransaction(isolationLevel);
		}


		public static void RegisterFunction(global::EvdeFen.Sql.IFunction function)
		{
			FunctionRegistry2.RegisterGlobal(function);
		}


		public GMOMakeShopTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
		{
		    // With the option on, the connection is opened if needed and the isolation level is
		    // set before the session transaction starts; failures are wrapped.
		    if(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(global::EvdeFen.Sql.DbOptions.SupportTransaction, false)) 
			{
				try {	
					if (this.State != ConnectionState.Open) {
						Open();
					}
					session.SetIsolationLevel((int)isolationLevel);
					session.BeginTransaction();
				}
				catch (Exception e) {
					throw MakeShopErrors.WrapException(e);
				}

				return new GMOMakeShopTransaction(this, isolationLevel);
			}

			return new GMOMakeShopTransaction(this);
		}


		public override void EnlistTransaction(System.Transactions.Transaction transaction)
		{
		}


		public override void ChangeDatabase(string databaseName)
		{
		}


		public override void Close()
		{
			try {				
				// StateChange is raised only when the state really changes, so closing an already
				// closed connection raises nothing.
				ConnectionState oldState = State;
				base.Close();

				if (oldState != State) {
					OnStateChange(new StateChangeEventArgs(oldState, State));
				}
			}
			catch (Exception e) {
				throw MakeShopErrors.WrapException(e);
			}
		}


		protected override DbCommand CreateDbCommand()
		{
			return new GMOMakeShopCommand("", this);
		}


		public GMOMakeShopCommand CreateCommand()
		{
			return new GMOMakeShopCommand("", this);
		}


		public override void Open()
		{
			if (State == ConnectionState.Open) {
				return;
			}

			try {
				// Properties are copied only when no pool is registered under this key yet;
				// otherwise the pooled settings are relied on.
				if (ConnectionPool.GetInstance().GetPool(connectionKey) == null) {
					InitializeProperties();
				}

				ConnectionState oldState = State;
				base.Open();

				if (oldState != State) {
					OnStateChange(new StateChangeEventArgs(oldState, State));
				}
			}
			catch (System.ArgumentException) {
				throw;
			}
			catch (System.Data.Common.DbException) {
				throw;
			}
			catch (Exception e) {
				throw MakeShopErrors.WrapException(e);
			}
		}


		/// <summary>
		/// Always replaces any existing session with a new, unopened one carrying the current
		/// properties.
		/// </summary>
		internal void Initialize()
		{
			InitializeProperties();
			session = new PooledConnection(ProviderConfig.ProviderDescription);
			session.SetConnectionProperties(properties);
		}


		/// <summary>
		/// Copies every connection-string property into the session properties where no value is
		/// there yet, so a value given earlier through SetConnectionProperty wins; each is stored
		/// as its text ("True", "100"). The hidden properties are copied over any earlier value.
		/// </summary>
		private void InitializeProperties()
		{
			GMOMakeShopConnectionStringBuilder builder = (GMOMakeShopConnectionStringBuilder)ConnectionStringBuilder;
			foreach (string name in builder.Keys) {
				string key = StringUtil.ToKey(name);
				if (!properties.ContainsKey(key)) {
					properties.Set(key, builder[name].ToString());
				}
			}

			foreach (var pair in builder.UndocumentedProperties) {
				properties.Set(StringUtil.ToKey(pair.Key), pair.Value);
			}
		}


		internal void CheckLicense()
		{
			// Throws a license exception once the local clock passes a fixed cutoff.
			if (DateTime.Now.CompareTo(new DateTime(2019, 10, 7)) > 0) {
				throw ErrorFactory2.CreateException("LicenseException", "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.", new object[] { "CData ADO.NET Provider for GMO MakeShop 2019J", "www.vendor.example" });
			}
		}


		public Hashtable GetLastResult()
		{
			return BuildParameterTable();
		}


		public void TestConnection()
		{
			TestConnection2();
		}


		public void SetConnectionProperty(string name, object value)
		{
			// Keys are normalized with the same ToKey as InitializeProperties, so a value set
			// before Open survives it, except for the hidden properties, which overwrite.
			properties.Set(StringUtil.ToKey(name), value);
		}


		public override DataTable GetSchema()
		{
			return GetSchema(SchemaCollectionNames.MetaDataCollections);
		}


		public override DataTable GetSchema(string collection)
		{
			return GetSchema(collection, null);
		}


		public override DataTable GetSchema(string collection, string[] restrictions)
		{
			try {
				// Database exceptions pass through; any other failure is wrapped.
				return GetSchema2(collection, restrictions);
			}
			catch (System.Data.Common.DbException) {
				throw;
			}
			catch (Exception e) {
				throw MakeShopErrors.WrapException(e);
			}
		}


		public virtual void CommitTransaction()
		{
			if(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(global::EvdeFen.Sql.DbOptions.SupportTransaction, false)) 
			{
				try {	
					if (this.State != ConnectionState.Open) {
						// This code-201 error is raised inside the try, so it is also passed
						// through WrapException before reaching the caller.
						throw MakeShopErrors.CreateExceptionFromCode(201);
					}
					session.CommitTransaction();
				}
				catch (Exception e) {
					throw MakeShopErrors.WrapException(e);
				}
			}
		}


		public virtual void RollbackTransaction()
		{
			if(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(global::EvdeFen.Sql.DbOptions.SupportTransaction, false)) 
			{
				try {	
					if (this.State != ConnectionState.Open) {
						throw MakeShopErrors.CreateExceptionFromCode(201);
					}
					session.RollbackTransaction();
				}
				catch (Exception e) {
					throw MakeShopErrors.WrapException(e);
				}
			}
		}


		public string Config(string config)
		{
			ConfigParser dsConfig = new ConfigParser(config);
			return ApplyConnectionProperty(dsConfig);
		}


		public static void ClearPool(GMOMakeShopConnection connection)
		{
			// The pool is registered under the connection string joined with the session
			// properties, so it is cleared under that same key.
			if (connection != null) {
				ConnectionPool.GetInstance().ClearPool(ConnectionPool.BuildPoolKey(connection.connectionKey, connection.properties));
			}
		}


		public static void ClearAllPools()
		{
			ConnectionPool.GetInstance().ClearAll();
		}


		public object Clone()
		{
			// Only the connection string is copied; properties set through SetConnectionProperty,
			// event handlers and the session are not.
			return new GMOMakeShopConnection(this.ConnectionString);
		}


		public void SetSchemaDefinition(ISchemaDefinition schemaDefinition)
		{
			// Uses the session directly, so Open or Initialize must have created it first; null
			// removes the handler.
			if(schemaDefinition == null) {
				session.SetAuxiliaryHandler(null);
			} else {
				session.SetAuxiliaryHandler(new SchemaProviderAdapter(schemaDefinition));
			}
		}
	}
}
