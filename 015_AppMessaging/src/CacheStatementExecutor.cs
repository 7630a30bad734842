/*
 * Runs a CACHE statement against a cache data store and reports the outcome as a one-row
 * statistics result. LoadTable builds ExecutionSettings from the connection string and the
 * statement, OnPrepare validates it, and ApplyDefaults picks the data access. ExecuteCore then
 * dispatches to one of these: opening, committing or rolling back a named transaction, renaming a
 * table, copying a select's rows into the cache, or processing deleted rows. Named transactions
 * live in the static OpenTransactions map, shared by all executors and locked on each use, so
 * later statements can use and end a transaction an earlier one opened. Data access comes from
 * cacheManager (supplied, or owned by a transaction) or else from secondCache, which this executor
 * creates itself and disconnects in Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Messaging {
	/**
  <summary>
  Execute a cache statement.
  </summary>
*/
	internal class CacheStatementExecutor : StatementBase {
		/**
    <summary>
    The maximum time(milliseconds) for last record.
    </summary>
  */
		public const string LastRecordMaxTimeColumn = "LAST_RECORD_MAX_TIME";
		/**
    <summary>
    The number of affected rows.
    </summary>
  */
		public const string AffectedRowsColumn = "AFFECTED_ROWS";
		/**
    <summary>
    Last error code.
    </summary>
  */
		public const string LastErrorCodeColumn = "LAST_ERROR_CODE";
		/**
    <summary>
    Last error message.
    </summary>
  */
		public const string LastErrorMessageColumn = "LAST_ERROR_MESSAGE";

		/**
    <summary>
    The build option.
    </summary>
  */
		public ResultOptions ExecutionSettings;
		/**
    <summary>
    The open transactions.
    </summary>
  */
		public static KeyValueMap<string, EvdeFen.Sql.IDataAccess> OpenTransactions = new KeyValueMap<string, EvdeFen.Sql.IDataAccess>();

		/// <summary>
		/// Set by SetDataAccess, or replaced in ApplyDefaults by the data access of the transaction
		/// a statement names; this executor never disconnects it, and commit or rollback closes a
		/// transaction's connection.
		/// </summary>
		private EvdeFen.Sql.IDataAccess cacheManager;
		/// <summary>
		/// ApplyDefaults creates and connects this only when no cacheManager exists and the
		/// statement names no transaction; Reset disconnects and clears it.
		/// </summary>
		private IRowTransformer secondCache;
		/// <summary>
		/// Optional listener from SetRowTransform; GetCacheState places it ahead of the column name
		/// normalizer.
		/// </summary>
		private ITransformListener state;
		/// <summary>
		/// Holds column metadata of source tables, keyed by lowercased full name and fetched from
		/// the connection at most once per executor.
		/// </summary>
		private KeyValueMap<string, ColumnInfoCollection> tableColumns = new KeyValueMap<string, ColumnInfoCollection>();

		/**
    <summary>
    Create an executor.
    </summary>
  */
		public CacheStatementExecutor() : base() {
		}

		/**
    <summary>
    Set the cache manager for this query.
    </summary>
    
    <param name='cacheManager'>
    the cache manager
    </param>
  */
		public void SetDataAccess(EvdeFen.Sql.IDataAccess cacheManager) {
			// A manager supplied here stops ApplyDefaults from opening its own connection; Cache
			// and ExecuteGetDeleted also need it to implement IRowTransformer.
			this.cacheManager = cacheManager;
		}
		public void SetRowTransform(ITransformListener state) {
			this.state = state;
		}
		/// <summary>
		/// Hands the cache table's column definitions to the CACHE statement this executor runs
		/// (after Init has set its query).
		/// </summary>
		public void SetSchemaInStatement(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> definitions) {
			Query.GetCache().SetColumnDefinitions(definitions);
		}

  public override void LoadTable() {
    // ExecutionSettings is rebuilt after each base load, which also clears QueryID so the next
    // execution registers again.
    base.LoadTable();
    InitializeOption();
  }
  public override void Reset() {
    // Only the connection this executor opened itself is closed; cacheManager belongs to the
    // caller or to a transaction.
    if (secondCache is EvdeFen.Sql.IDataAccess) {
      ((EvdeFen.Sql.IDataAccess)secondCache).Disconnect();
    }
    secondCache = null;

    base.Reset();
  }

  /**
    <summary>
    Validate the query.
    </summary>
    <exception>
    If the query is invalid.
    </exception>
  */
  protected internal override void OnPrepare() {
    // The query and its cache part must exist. A missing cache query is allowed only for rename
    // and transaction statements. Otherwise it must be a get-deleted statement, or a select over
    // exactly one table that is not SELECT INTO. Anything else is rejected with its rebuilt SQL in
    // the message.
    if (Query == null) {
      throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", new object[] { "<NULL>" });
    }
    if(Query.GetCache() == null) {
      throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", new object[] { Query.GetOriginal() });
    }

    EvdeFen.Sql.SqlCacheStatement cacheStatement = Query.GetCache();
    EvdeFen.Sql.SqlStatement cacheQuery = cacheStatement.GetCacheStatement();

    if (cacheQuery == null) {
      if (!cacheStatement.IsRenameStatement() && !cacheStatement.IsTransactionStatement()) {
        throw ErrorFactory2.Create("ExecutionException", "Invalid query [{0}].", new object[] { Query.GetOriginal() });
      }
    }else if (cacheQuery is EvdeFen.Sql.SqlGetDeletedStatement || (cacheQuery is EvdeFen.Sql.SqlSelectStatement && ((EvdeFen.Sql.SqlSelectStatement)cacheQuery).GetTables().Size() == 1 && !(cacheQuery is EvdeFen.Sql.SqlSelectIntoStatement))) {
      // Reads ExecutionSettings, so LoadTable must have built it first. A batch size below 1 is
      // rejected. The transaction size is checked only when EnableTransaction is set, that is when
      // no transaction id is named, and -1 is still accepted.
      if (ExecutionSettings.BatchSize < 1) {
        throw new Exception(ErrorFactory2.Format("Invalid batch size: [{0}]", new object[] { ExecutionSettings.BatchSize }));
      }
      if (ExecutionSettings.EnableTransaction) {
        if (ExecutionSettings.TransactionSize < -1) {
          throw new Exception(ErrorFactory2.Format("Invalid transaction size: [{0}]", new object[] { ExecutionSettings.TransactionSize }));
        }
      }
    } else {
      throw ErrorFactory2.Create("ExecutionException", "Unsupported cache query: {0}", new object[] { StatementBase.CreateBuilder().Build(cacheQuery) });
    }
  }

  /**
    <summary>
    Validate the external resources.
    </summary>
    
    <exception>
    If the statement references the undefined transaction Id.
    </exception>
  */
  protected internal override void ApplyDefaults() {
    // Transaction statements need no data access here; ExecuteCore opens or looks up their own.
    EvdeFen.Sql.SqlCacheStatement cacheStatement = Query.GetCache();
    string transactionId = cacheStatement.GetTransactionId();

    // auto create cache manager if the statement has none
    if (!cacheStatement.IsTransactionStatement()) {
      if (StringUtil.IsNullOrEmpty(transactionId)) {
        if (cacheManager == null && secondCache == null) {
          // The explicit cast throws if the connection's data access does not implement
          // IRowTransformer; the connection is opened now and stays open until Reset.
          EvdeFen.Sql.IDataAccess cache = Connection.GetDataAccessFor(true);
          secondCache = (IRowTransformer)cache;
          cache.Connect();
        }
      } else {
        // assign the related data access
        cacheManager = GetTransactionDataAccess(transactionId);
        if (cacheManager == null) {
          throw ErrorFactory2.Create("ExecutionException", "The transaction [{0}] does not exist.", new object[] { transactionId });
        }
      }
    }
  }

  /**
    <summary>
    Build a result set.
    </summary>

    
    <returns>
    the result set
    </returns>
    
    <exception>
    target cache statement missing or unsupported.
    </exception>
    
    <exception>
    when the transaction statement is missing the transaction Id.
    </exception>
  */
  protected internal override EvdeFen.Sql.IResultSet ExecuteCore() {
    // RewriteCacheStatement returns the same object it was given, so Cache and ExecuteGetDeleted,
    // which read Query.GetCache() again, work on the object passed through the rewriter.
    EvdeFen.Sql.SqlCacheStatement cacheStatement = RewriteCacheStatement(Query.GetCache());
    EvdeFen.Sql.SqlStatement cacheQuery = cacheStatement.GetCacheStatement();
    string transactionId = cacheStatement.GetTransactionId();

    // The key is non-null only when this call registered the statement, and the finally block
    // unregisters it on both success and failure.
    string statementKey = RegisterStatement();
    try {
      // Transaction kinds are checked before rename and before the type of the cache query,
      // because those statements may carry no cache query.
      if (cacheStatement.IsOpenTransaction()) {
        return OpenTransaction(transactionId);
      } else if (cacheStatement.IsCommitTransaction()) {
        return CommitTransaction(transactionId);
      } else if (cacheStatement.IsRollbackTransaction()) {
        return RollbackTransaction(transactionId);
      } else if (cacheStatement.IsRenameStatement()) {
        return Rename(cacheStatement.GetTable(), cacheStatement.GetNewTableName());
      } else if (cacheQuery is EvdeFen.Sql.SqlSelectStatement) {
        return Cache();
      } else if (cacheQuery is EvdeFen.Sql.SqlGetDeletedStatement) {
        return ExecuteGetDeleted();
      } else {
        throw ErrorFactory2.Create("CacheStatement", "Unsupported cache query: {0}", new object[] { StatementBase.CreateBuilder().Build(cacheStatement.GetCacheStatement()) });
      }
    }finally {
      UnregisterStatement(statementKey);
    }
  }

  /**
    <summary>
    Build a result set with statistics information.
    </summary>
    
    <param name='result'>
    the filled result set
    </param>
    
    <returns>
    a result set with statistics information
    </returns>
  */
  protected internal override EvdeFen.Sql.IResultSet ProcessResult(EvdeFen.Sql.IResultSet result) {
    // Counts the rows before base processing; the cache log line is written whenever a cache part
    // is present, and the offline query log only otherwise.
    long affectedRows = ProviderHelper.GetRowCount(result);

    if(Query.GetCache() != null) {
      Connection.WriteLog(ResourceMessages.Format("Cache: {0} rows inserted or updated.", new object[] { affectedRows }), 2);
    } else if(Connection.GetOfflineFlag()) {
      ProviderHelper.LogQueryExecuted(Connection, Query, Behavior, affectedRows, StartTicks);
    }

    result = base.ProcessResult(result);

    // Runs after base.ProcessResult, so the loader receives the processed result.
    Connection.GetMetadataLoader().SetStatement(GetResolvedTable(), Query, result);

    return result;
  }

  /**
    <summary>
    Initialize the build option.
    </summary>
  */
  private void InitializeOption() {
    // Nothing is built when there is no connection.
    if (Connection != null) {
      ConnectionOptions2 schema = Connection.ParseConnectionString();
      EvdeFen.Sql.SqlCacheStatement cacheStatement = Query.GetCache();
      // A statement without a cache part is replaced by an empty one so the flag checks below
      // still work.
      cacheStatement = cacheStatement == null ? new EvdeFen.Sql.SqlCacheStatement(null) : cacheStatement;
      EvdeFen.Sql.SqlStatement cacheQuery = cacheStatement.GetCacheStatement();

      ExecutionSettings = new ResultOptions();

      // Actions drives Cache: a value of 1 or less makes it force behavior 2, and HasAction(1)
      // turns on column filtering. Schema-only gives 1, a query statement gives 3 with WriteMode
      // 0, get-deleted gives 4, and any other gives 0.
      if (!cacheStatement.IsSchemaOnly()) {
        if(cacheQuery is EvdeFen.Sql.SqlQueryStatement) {
          ExecutionSettings.Actions = 3;
          ExecutionSettings.WriteMode = 0;
        } else if (cacheQuery is EvdeFen.Sql.SqlGetDeletedStatement) {
          ExecutionSettings.Actions = 4;
        } else {
          ExecutionSettings.Actions = 0;
        }
      } else {
        ExecutionSettings.Actions = 1;
      }

      // SchemaPolicy starts at 58 or 0, and bit 1 for dropping existing tables is ORed on top, so
      // both together give 59.
      if (!cacheStatement.IsKeepSchema() && schema.AlterSchema) {
        ExecutionSettings.SchemaPolicy = 58;
      } else {
        ExecutionSettings.SchemaPolicy = 0;
      }
      if (cacheStatement.IsDropExisting() || schema.DropExisting) {
        ExecutionSettings.SchemaPolicy |= 1;
      }

      // DataPolicy collects independent bits: truncate 1, auto-truncated strings 2, invalid dates
      // as null 4; truncate with invalid-date replacement gives 5.
      ExecutionSettings.DataPolicy = 0;
      if (cacheStatement.IsTruncate() || schema.WithTruncate) {
        ExecutionSettings.DataPolicy |= 1;
      }
      if(schema.AutoTruncateStrings) {
        ExecutionSettings.DataPolicy |= 2;
      }
      if (schema.ReplaceInvalidDatesWithNull) {
        ExecutionSettings.DataPolicy |= 4;
      }

      // Upper case wins when both identifier case options are set.
      if (schema.StoreUpperCaseIdentifiers) {
        ExecutionSettings.StoreIdentifierCase = 1;
      } else if (schema.StoreLowerCaseIdentifiers) {
        ExecutionSettings.StoreIdentifierCase = 2;
      } else {
        ExecutionSettings.StoreIdentifierCase = 0;
      }
      ExecutionSettings.CaseSensitive = false;

      // Batch & Transaction
      ExecutionSettings.BatchSize = schema.BatchSize;
      ExecutionSettings.TransactionSize = schema.TransactionSize;
      ExecutionSettings.CommandTimeout = schema.CommandTimeout;
      // Cleared so RegisterStatement assigns a fresh key on the next execution.
      ExecutionSettings.QueryID = null;

      // These come from the same options CacheSchemaRewriter reads for its name rules, and
      // GetCacheState uses them to configure the column name normalizer.
      ExecutionSettings.SkipVowels = !schema.ColumnNameIncludeVowels;
      ExecutionSettings.ColumnNameMaxSize = schema.ColumnNameMaxSize;

      // The executor handles its own transaction only when the statement names none; a named
      // transaction is ended by its own commit or rollback statement.
      ExecutionSettings.EnableTransaction = StringUtil.IsNullOrEmpty(cacheStatement.GetTransactionId());
      ExecutionSettings.BackupPolicy = schema.DisableBackup ? 0 : 1;
      ExecutionSettings.LongTextSize = schema.LongTextSize;
    }
  }

  /**
    <summary>
    Change the target of the cache statement.
    </summary>
    
    <param name='originalStatement'>
    The original cache statement
    </param>
    
    <returns>
    The new cache statement.
    </returns>
  */
  private EvdeFen.Sql.SqlCacheStatement RewriteCacheStatement(EvdeFen.Sql.SqlCacheStatement originalStatement) {
    // The rewriter takes the cache catalog and schema from the connection properties and works on
    // the parser wrapped around the statement; the statement object itself is returned.
    TableNameRewriter options = new TableNameRewriter();
    options.SetCatalog(Connection.GetConnectionProperty("cachecatalog"));
    options.SetSchema(Connection.GetConnectionProperty("cacheschema"));
    options.SetFlags(7);

    EvdeFen.Sql.SqlParser parser = new EvdeFen.Sql.SqlParser(null, originalStatement, EvdeFen.Sql.StatementType.CACHE);
    options.Modify(parser);

    return originalStatement;
  }

  /**
    <summary>
    Open a transaction
    </summary>
    
    <param name='transactionId'>
    the transaction id
    </param>
    
    <returns>
    the statistics information
    </returns>
    
    <exception>
    The transaction Id was empty or the same transaction has been opened.
    </exception>
  */
  private EvdeFen.Sql.IResultSet OpenTransaction(string transactionId) {
    // Ids match ignoring case through the upper-cased key. The check, connect, begin and
    // registration all happen under one lock, so two statements cannot open the same id. If
    // connecting or beginning fails, nothing is registered.
    if (StringUtil.IsNullOrEmpty(transactionId)) {
      throw ErrorFactory2.Create("ExecutionException", "Transaction Id was missing.", new object[0]);
    }
    lock (OpenTransactions) {
      string key = StringUtil.ToUpperCase(transactionId);
      if (OpenTransactions.ContainsKey(key)) {
        throw ErrorFactory2.Create("ExecutionException", "Transaction [{0}] is already open.", new object[] { transactionId });
      }
      EvdeFen.Sql.IDataAccess transaction = Connection.GetDataAccessFor(true);
      transaction.Connect();
      transaction.BeginTransaction();
      OpenTransactions.Put(key, transaction);
    }
    if (Logger != null) {
      Logger.Log(3, "", "The transaction '" + transactionId + "' is opened.");
    }
    // Transaction statements report zero affected rows.
    return new AffectedRowsResultSet(0);
  }

  /**
    <summary>
    Commit a transaction
    </summary>
    
    <param name='transactionId'>
    the transaction id
    </param>
    
    <returns>
    the statistics information
    </returns>
    
    <exception>
    the transaction does not exist.
    </exception>
    
    <exception>
    The transaction Id was empty.
    </exception>
  */
  private EvdeFen.Sql.IResultSet CommitTransaction(string transactionId) {
    // Commit, disconnect and removal happen under the lock in that order; if the commit throws,
    // the entry stays registered.
    if (StringUtil.IsNullOrEmpty(transactionId)) {
      throw ErrorFactory2.Create("ExecutionException", "Transaction Id was missing.", new object[0]);
    }
    lock (OpenTransactions) {
      EvdeFen.Sql.IDataAccess transaction;
      string key = StringUtil.ToUpperCase(transactionId);
      if (OpenTransactions.ContainsKey(key)) {
        transaction = OpenTransactions.Get(key);
      } else {
        throw ErrorFactory2.Create("ExecutionException", "The transaction [{0}] does not exist.", new object[] { transactionId });
      }
      transaction.CommitTransaction();
      transaction.Disconnect();
      OpenTransactions.RemoveKey(key);
    }
    if (Logger != null) {
      Logger.Log(3, "", "The transaction '" + transactionId + "' is committed.");
    }
    return new AffectedRowsResultSet(0);
  }

  /**
    <summary>
    Rollback a transaction.
    </summary>
    
    <param name='transactionId'>
    the transaction id
    </param>
    
    <returns>
    the statistics information
    </returns>
    
    <exception>
    the transaction does not exist.
    </exception>
    
    <exception>
    The transaction Id was empty.
    </exception>
  */
  private EvdeFen.Sql.IResultSet RollbackTransaction(string transactionId) {
    // Works like CommitTransaction but rolls back; a failing rollback also leaves the entry
    // registered.
    if (StringUtil.IsNullOrEmpty(transactionId)) {
      throw ErrorFactory2.Create("ExecutionException", "Transaction Id was missing.", new object[0]);
    }
    lock (OpenTransactions) {
      EvdeFen.Sql.IDataAccess transaction;
      string key = StringUtil.ToUpperCase(transactionId);
      if (OpenTransactions.ContainsKey(key)) {
        transaction = OpenTransactions.Get(key);
      } else {
        throw ErrorFactory2.Create("ExecutionException", "The transaction [{0}] does not exist.", new object[] { transactionId });
      }
      transaction.RollbackTransaction();
      transaction.Disconnect();
      OpenTransactions.RemoveKey(key);
    }
    if (Logger != null) {
      Logger.Log(3, "", "The transaction '" + transactionId + "' is rollbacked.");
    }
    return new AffectedRowsResultSet(0);
  }

  /**
    <summary>
    Rename a table.
    </summary>
    
    <param name='table'>
    the original table
    </param>
    
    <param name='newTable'>
    the new table name
    </param>
    
    <returns>
    the statistics information
    </returns>
    
    <exception>
    table name is missing.
    </exception>
  */
  private EvdeFen.Sql.IResultSet Rename(EvdeFen.Sql.SqlTable table, string newTable) {
    // create a query
    if (table == null || StringUtil.IsNullOrEmpty(table.GetName()) || StringUtil.IsNullOrEmpty(newTable)) {
      throw new Exception("Cannot rename table without original name and new name");
    }

    // The ALTER TABLE statement is built as a tree, turned into SQL text and parsed again, so it
    // runs as an ordinary SQLQuery.
    EvdeFen.Sql.AlterTableAction reNameTableAction = new EvdeFen.Sql.ReNameTableAction(new EvdeFen.Sql.SqlTable(newTable));

    EvdeFen.Sql.SqlAlterTableStatement sqlAlter = new EvdeFen.Sql.SqlAlterTableStatement(null);
    sqlAlter.SetAlterTableAction(reNameTableAction);
    sqlAlter.SetTable(table);

    EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    builder.SetStatement(sqlAlter);
    EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(EvdeFen.Sql.SqlParser.Parse(builder.Build()), 1, null, null);

    // execute it
    if (Logger != null) {
      Logger.Log(4, "", "Executing SQL: '" + query.GetQuery().GetOriginal() + "'.");
    }
    try {
      // Runs on cacheManager or secondCache through GetDefaultDataAccess; a failure is logged at
      // level 1 and rethrown.
      EvdeFen.Sql.IResultSet result = GetDefaultDataAccess().ExecuteQuery(query, new EvdeFen.Sql.QueryParameterCollection(), 0);
      if (Logger != null) {
        Logger.Log(3, "", "Executed SQL: '" + query.GetQuery().GetOriginal() + "'.");
      }
      return result;
    }catch(Exception e) {
      if (Logger != null) {
        Logger.Log(1, "", "Error: " + StringUtil.GetExceptionMessage(e));
      }
      throw e;
    }
  }

  /**
    <summary>
    Execute a query.
    </summary>
    
    <param name='sql'>
    the query
    </param>
    
    <param name='options'>
    the build option
    </param>
    
    <param name='parametersSet'>
    the parameters of the query
    </param>
    
    <returns>
    the statistics information
    </returns>
    
    <exception>
    any error occurred during process
    </exception>
  */
  private EvdeFen.Sql.IResultSet ExecuteQuery(string sql, EvdeFen.Sql.QueryParameterCollection parametersSet, int options) {
    // The SQL runs through a new plan built for the connection, not through the cache data access;
    // the given behavior is applied before executing with the given parameters.
    StatementBase query = new CommandFactory().BuildPlan(Connection, 1, sql);
    if (query is QueryExecutorBase) {
      ((QueryExecutorBase)query).SetBehavior2(1);
    }
    query.SetBehavior(options);
    return query.Execute(parametersSet);
  }

  /**
    <summary>
    Get the cached data.
    </summary>
    
    <returns>
    the result set
    </returns>
    
    <exception>
    build cache meta failed
    unknown error
    cannot retrieve table name
    </exception>
  */
  private EvdeFen.Sql.IResultSet Cache()
  {
    // Throws before any query runs if no data access implementing IRowTransformer is available.
    IRowTransformer cache = GetExtraCacheManager();
    EvdeFen.Sql.SqlCacheStatement cacheStatement = Query.GetCache();
    EvdeFen.Sql.SqlQueryStatement queryStatement = (EvdeFen.Sql.SqlQueryStatement)cacheStatement.GetCacheStatement();

    int behavior = Behavior;
    // When Actions is 1 or 0, behavior 2 replaces the executor's own behavior for the source
    // query.
    if (ExecutionSettings.Actions <= 1) {
      behavior = 2;
    }

    ColumnInfoCollection map = null;
    // Column metadata of the source table is loaded only when HasAction(1) holds, and it is kept
    // in tableColumns for later runs of this executor.
    bool filterColumns = ExecutionSettings.HasAction(1);
    if (filterColumns) {
      EvdeFen.Sql.SqlTable table = queryStatement.GetTable();
      string key = StringUtil.ToLower(table.GetFullName());
      if (!tableColumns.ContainsKey(key)) {
        tableColumns.Put(key, new ColumnInfoCollection(Connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName())));
      }
      map = tableColumns.Get(key);
    }

    EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    builder.SetBuildOptions(Connection.GetRebuildOptions());
    builder.SetStatement(queryStatement);
    // The select is rebuilt with the connection's rebuild options and run through ExecuteQuery
    // with this statement's parameters.
    string sql = builder.Build();
    EvdeFen.Sql.IResultSet expandedResult = ExecuteQuery(sql, Parameters, behavior);

    // filter the metaData
    if (filterColumns || ExecutionSettings.LongTextSize > 0) {
      // Wraps the metadata when filtering or when a long text size is set; with only the long text
      // size, map is null.
      expandedResult = new MetadataResultSet(expandedResult, map, ExecutionSettings.LongTextSize);
    }

    // Rows are transformed only when GetCacheState returns a listener.
    ITransformListener listener = GetCacheState(cache);
    if (listener != null) {
      EvdeFen.Sql.SqlParser parser = new EvdeFen.Sql.SqlParser(sql, queryStatement, EvdeFen.Sql.StatementType.SELECT);
      expandedResult = new TransformResultSet(listener, parser, expandedResult);
    }

    try {
      // The transform's statistics become the one-row result; a failure is logged at level 0 and
      // rethrown.
      return CreateResult(cache.Transform(expandedResult, cacheStatement.GetTable(), ExecutionSettings), Connection);
    }catch(Exception e) {
      if (Logger != null) {
        Logger.Log(0, "", "Cache failed: " + StringUtil.GetExceptionMessage(e));
      }
      throw e;
    } finally {
      // Closes the outermost wrapper; errors while closing are swallowed so they do not replace
      // the result or the transform error.
      try {
        if (expandedResult != null) {
          expandedResult.Close();
        }
      } catch (Exception) { }
    }
  }
  public EvdeFen.Sql.IResultSet ExecuteGetDeleted() {
    EvdeFen.Sql.SqlCacheStatement cacheStatement = Query.GetCache();
    EvdeFen.Sql.ColumnInfo[] metaData;
    try {
      EvdeFen.Sql.SqlTable table = cacheStatement.GetTable();
      // Any failure reading the cache table's columns, including having no usable data access, is
      // treated as an unavailable cache.
      metaData = GetDefaultDataAccess().GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
    } catch (Exception) {
      metaData = null;
    }

    // Cache unavailable, send en empty result.
    if (metaData == null || metaData.Length == 0) {
      // An empty ResultTable yields the statistics row without running the get-deleted query.
      return CreateResult(new ResultTable(), Connection);
    }

    IRowTransformer finalCachePart = GetExtraCacheManager();
    EvdeFen.Sql.SqlGetDeletedStatement cacheQuery = (EvdeFen.Sql.SqlGetDeletedStatement)cacheStatement.GetCacheStatement();

    EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    builder.SetBuildOptions(Connection.GetRebuildOptions());
    builder.SetStatement(cacheQuery);
    string sql = builder.Build();
    // Unlike Cache, this uses the executor's own behavior and applies no column filtering and no
    // listener.
    EvdeFen.Sql.IResultSet deleted = ExecuteQuery(sql, Parameters, Behavior);
    try {
      return CreateResult(finalCachePart.Transform(deleted, cacheStatement.GetTable(), ExecutionSettings), Connection);
    } catch (Exception e) {
      if (Logger != null) {
        Logger.Log(0, "", "Delete from Cache failed: " + StringUtil.GetExceptionMessage(e));
      }
      throw e;
    } finally {
      try {
        if (deleted != null) {
          deleted.Close();
        }
      } catch (Exception) { }
    }
  }
  private string RegisterStatement() {
    // Registers only when no QueryID exists yet, pinning this executor in the registry under the
    // current time. The returned key tells UnregisterStatement whether this call owns the
    // registration, and null means it does not.
    if (StringUtil.IsNullOrEmpty(ExecutionSettings.QueryID)) {
      string key = StatementRegistry.GetOrCreate(this, DateValue.Now());
      StatementRegistry.SetPinned(key, true);
      ExecutionSettings.QueryID = key;
      return key;
    }
    return null;
  }
  private void UnregisterStatement(string key) {
    if (!StringUtil.IsNullOrEmpty(key)) {
      StatementRegistry.Remove(key);
    }
  }
  private IRowTransformer GetExtraCacheManager() {
    // cacheManager takes precedence and must implement IRowTransformer; when neither source
    // exists, an exception is thrown.
    if (cacheManager != null) {
      if (cacheManager is IRowTransformer) {
        return (IRowTransformer)cacheManager;
      } else {
        throw new Exception("Unable to cast the DataContext to IBulkTransfer");
      }
    } else { 
      if (secondCache == null) {
        throw new Exception("Unable to cast the DataContext to IBulkTransfer");
      }
      return secondCache;
    }
  }
  private EvdeFen.Sql.IDataAccess GetDefaultDataAccess() {
    // Uses the same precedence as GetExtraCacheManager; a null secondCache fails the type test and
    // throws.
    if (cacheManager != null) {
      return cacheManager;
    } else { 
      if (!(secondCache is EvdeFen.Sql.IDataAccess)) {
        throw new Exception("Unable to cast the Transfer to IDataAccess");
      }
      return (EvdeFen.Sql.IDataAccess)secondCache;
    }
  }
  private EvdeFen.Sql.IDataAccess GetTransactionDataAccess(string transactionId) {
    // Returns null for an empty id or for an id not currently open; it uses the same upper-cased
    // key and lock as the transaction methods.
    if (!StringUtil.IsNullOrEmpty(transactionId)) {
      string key = StringUtil.ToUpperCase(transactionId);
      lock (OpenTransactions) {
        if (OpenTransactions.ContainsKey(key)) {
          return OpenTransactions.Get(key);
        }
      }
    }
    return null;
  }
  private ITransformListener GetCacheState(IRowTransformer cache) {
    // Starts from the listener set through SetRowTransform. A ColumnTransform is added when a
    // maximum name size or vowel stripping is configured, or when the cache is a CDataSqlProvider.
    // Otherwise that listener is returned unchanged and may be null.
    ITransformListener cacheState = state;

    bool filtered = ExecutionSettings.ColumnNameMaxSize > 0 || ExecutionSettings.SkipVowels;
    bool hasDataContext = cache is CDataSqlProvider;

    if (filtered || hasDataContext) {
      ColumnTransform identifierNormalizer = new ColumnTransform();
      if (filtered) {
        // change the column size to the maximum column size
        identifierNormalizer.SetOffset(ExecutionSettings.ColumnNameMaxSize);
        identifierNormalizer.SetReverse(ExecutionSettings.SkipVowels);
      }

      if (hasDataContext) {
        string pattern = null;
        // The identifier pattern is read from the cache store itself; any failure is logged at
        // level 3 and the normalizer runs without a pattern.
        EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(EvdeFen.Sql.SqlParser.Parse("SELECT [VALUE] FROM [SYS_SQLINFO] WHERE [NAME] = 'IDENTIFIER_PATTERN'"), 1, null, null);
        EvdeFen.Sql.IResultSet rs = null;
        try {
          rs = ((CDataSqlProvider)cache).ExecuteQuery(query, null, 0);
          if (rs.Next()) {
            pattern = (string)rs.GetValue(0, 16);
          }
        }catch(Exception e) {
          if (Logger != null) {
            Logger.Log(3, "", "Unable to get the identifier pattern to normalize the column name, error: {0}", new string[] { StringUtil.GetExceptionMessage(e) });
          }
        }finally {
          try {
            rs.Close();
          }catch(Exception) { }
        }

        // A missing or empty value leaves the normalizer's pattern unset.
        if (!StringUtil.IsNullOrEmpty(pattern)) {
          identifierNormalizer.SetPattern(pattern);
        }
      }

      ITransformListener opt;
      // The supplied listener comes first in the chain, then the normalizer.
      if (cacheState != null) {
        opt = new TransformChain(cacheState, identifierNormalizer);
      } else {
        opt = identifierNormalizer;
      }
      cacheState = opt;
    }
    return cacheState;
  }

  /**
    <summary>
    Return a transaction without error status.
    </summary>
    
    <param name='statistics'>
    the statistics of the execution
    </param>
    
    <param name='connection'>
    the connection
    </param>
    
    <returns>
    a transaction without error status
    </returns>
  */
  private static PagedResultSet CreateResult(ResultTable statistics, ConnectionBase connection) {
    // Builds a one-row result with four columns: the last record time as formatted text or null,
    // and the row count as text. When the statistics hold an error, the row also gets an empty
    // error code and the error's message; otherwise both error columns stay unset. The row count
    // is also set as rows affected, and Initialize runs after all the other settings.
    EvdeFen.Sql.SqlSelectStatement sqlSelect = new EvdeFen.Sql.SqlSelectStatement(null);

    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
    columns.Add(CreateGeneralColumn(LastRecordMaxTimeColumn, 6, 0));
    columns.Add(CreateGeneralColumn(AffectedRowsColumn, 11, 0));
    columns.Add(CreateGeneralColumn(LastErrorCodeColumn, 16, 50));
    columns.Add(CreateGeneralColumn(LastErrorMessageColumn, 16, 2000));
    sqlSelect.SetColumns(columns);

    ItemList<DataRow2> dataSet = new ItemList<DataRow2>();

    DataRow2 row = RecordFactory.CreateEmptyRecord();
    row.SetAttributeValue(LastRecordMaxTimeColumn, statistics.LastRecordMaxTime == null ? null : statistics.LastRecordMaxTime.Format(""));
    row.SetAttributeValue(AffectedRowsColumn, "" + statistics.RowCount);

    if (statistics.Error != null) {
      row.SetAttributeValue(LastErrorCodeColumn, "");
      row.SetAttributeValue(LastErrorMessageColumn, StringUtil.GetExceptionMessage(statistics.Error));
    }

    dataSet.Add(row);

    PagedResultSet result = new PagedResultSet(sqlSelect, connection, null);
    result.ReplaceRows(dataSet);
    result.SetRowsAffected(statistics.RowCount);
    result.SetBareNames(false);
    result.SetTableAliasUse(true);
    result.SetCachePages(false);
    result.Initialize();
    return result;
  }
  private static EvdeFen.Sql.SqlColumn CreateGeneralColumn(string name, int type, int precision) {
    EvdeFen.Sql.SqlGeneralColumn column = new EvdeFen.Sql.SqlGeneralColumn(name);
    // Passes the name twice, along with the given type and precision, and also sets it as
    // OriginalName.
    EvdeFen.Sql.SqlColumnMeta meta = new EvdeFen.Sql.SqlColumnMeta(new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", name, name, type, 0, precision, 0, 0, false, false, false, true, true, false, false, null, null, null));
    meta.OriginalName = name;
    column.SetMetadata(meta);
    return column;
  }
}
}
