/*
 * Declares the data-layer contracts: pooled connections, catalog and metadata lookup, query
 * execution with transactions, batch execution, function registration and resolution, logging, and
 * cursor-style paged result sets. The contracts connect only through their signatures. A
 * connection hands out an IFunctionResolver, which maps a SqlFormulaColumn to an IFunction whose
 * Prepare receives IFunctionArg bindings. IQueryEvaluation.CanExecute yields an
 * IQueryEvaluationResult that reports a ResultInfo and the unsupported elements grouped by
 * OperationRank. IResultSet accepts INextPageWatcher callbacks.
 */
using System;
using App.ConnectionSettings;
using App.Messaging;

namespace EvdeFen.Sql
{
	/// <summary>
	/// AddBatch queues queries, with or without a parameter collection, and ExecuteBatch runs them
	/// together and returns an int array. Row counts and errors are read back per entry by integer
	/// index, and ClearBatch empties the batch.
	/// </summary>
	public interface IBatchOperationMgr {
		void AddBatch(SqlParser query);
		void AddBatch(SqlParser query, QueryParameterCollection parameters);
		void ClearBatch();
		int[] ExecuteBatch();
		int GetBatchAffectedRows(int index);
		Exception GetBatchError(int index);
		int GetBatchCount();
	}

	/// <summary>
	/// Connections are requested by edition and connection string, optionally with a PropertyMap,
	/// and handed back with ReleaseConn. ClearPool targets the entries for one connection string,
	/// and ClearAll targets all of them.
	/// </summary>
	public interface IConnectionPool {
		IDataConnection Acquire(string edition, string connectionString);
		IDataConnection Acquire(string edition, string connectionString, PropertyMap properties);
		void ReleaseConn(IDataConnection conn);
		void ClearPool(string connectionString);
		void ClearAll();
	}

	public interface IDataAccess {
		DbOption GetDbOption();
		/// <summary>
		/// Returns another IDataAccess, so instances can be linked into a chain.
		/// </summary>
		IDataAccess GetNext();
		int GetIsolationLevel();
		bool GetAutoCommit();
		string[] GetCatalogs();
		/// <summary>
		/// Catalog, schema and table arguments narrow the lookup level by level; the same
		/// three-part filter recurs in the view, column, index and procedure lookups here and in
		/// IDataConnection.
		/// </summary>
		SchemaInfo[] GetSchemas(string catalog);
		TableInfo[] GetTables(string catalog, string schema, string table);
		TableInfo[] GetViews(string catalog, string schema, string view);
		ColumnInfo[] GetColumns(string catalog, string schema, string table);
		IndexInfo[] GetIndexes(string catalog, string schema, string table);
		SpInfo[] GetProcedures(string catalog, string schema, string procedure);
		SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure);
		IResultSet PrepareQuery(SQLQuery sqlQuery);
		/// <summary>
		/// Unlike PrepareQuery, this takes the parameter collection and an int behavior flag
		/// alongside the query.
		/// </summary>
		IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior);
		void TestConnection();
		void Connect();
		void Disconnect();
		void Reset();
		void SetAutoCommit(bool commitOption);
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
		void SetIsolationLevel(int level);
	}

	public interface IDataConnection {
		string GetCatalogName();
		string GetSchemaName();
		ItemList<string> ListConnectionPropertyNames();
		string GetConnectionProperty(string name);
		void SetConnectionProperty(string name, string value);
		TableInfo[] GetTables(string catalog, string schema, string table);
		TableInfo[] GetViews(string catalog, string schema, string view);
		ColumnInfo[] GetColumns(string catalog, string schema, string table);
		SpInfo[] GetProcedures(string catalog, string schema, string procedure);
		SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure);
		object GetDbOption(DbOptions option);
		void RegisterFunction(IFunction function);
		/// <summary>
		/// The resolver is obtained per SqlStatement, so function resolution can differ from
		/// statement to statement.
		/// </summary>
		IFunctionResolver GetFunctionResolver(SqlStatement statement);
		ILogger GetLogger();
	}

	public interface IDataMetadata {
		ColumnInfo[] GetTableMetadata(string catalog, string schema, string table);
	}

	public interface IDataStatement {
		SqlParser GetQuery();
		int GetCommandType();
		int GetBehavior();
		QueryParameterCollection GetCommandParameters();
	}

	public interface IExtraInfo {
		string GetExtraInfo(string infoName);
		string[] ListExtraInfoNames();
	}

	public interface IFormula {
		SqlFormulaColumn GetColumn();
		IFunction GetFunction();
		object Evaluate(object data);
	}

	public interface IFunction {
		object Evaluate(object[] parameters);
		IFunctionArg Prepare(IFunctionArg[] args);
		string GetName();
		int GetReturnDataType();
		int GetMaxArgs();
		int GetMinArgs();
		bool IsServerSideFunction();
		bool IsAggregateFunction();
	}

	public interface IFunctionArg {
		ColumnInfo GetDynamicBinding();
		SqlValue GetStaticBinding();
	}

	public interface IFunctionResolver {
		IFunction ResolveFunction(SqlFormulaColumn formula);
		IFunction GetRegisteredFunction(string name, int searchOptions);
		void Register(IFunction function);
		bool IsServerSideFunction(string tableName, SqlFormulaColumn formula);
	}

	public interface ILogger {
		void Log(int logLevel, string code, string message);
		void Log(int logLevel, string code, byte[] message);
		void Log(int logLevel, string code, string format, params string[] args);
		void LogException(int verbosity, string code, Exception ex);
	}

	public interface IMultipleResultSet {
		bool NextResult();
	}

	public interface INextPageWatcher {
		void OnNextPage();
		void OnPageEnd(PageInfo nextPage);
	}

	public interface IPageResult {
		bool SetIndexWithinPage(int idx);
		int GetRowsInPage();
		void SetCacheSize(int size);
		int GetCacheSize();
		bool MoveToFirstPage();
		bool NextPage();
		bool IsPagingSupport();
	}

	public interface IQueryEvaluation {
		IQueryEvaluationResult CanExecute(SQLQuery query);
		IDataConnection GetConnection();
		void SetConnection(IDataConnection connection);
	}

	public interface IQueryEvaluationResult {
		ResultInfo GetResultInfo();
		SQLQuery GetExecutableQuery();
		ItemList<object> GetUnsupportedElements();
		KeyValueMap<OperationRank, ItemList<object>> GetUnsupportedOperations();
	}

	public interface IResultSet {
		bool Previous();
		bool Next();
		bool Absolute(int row);
		void Close();
		ColumnInfo[] GetMetadata();
		object GetValue(int colIndex);
		object GetValue(int colIndex, int dataType);
		int GetColumnCount();
		int GetRowsAffected();
		void AddNextPageWatcher(INextPageWatcher watcher);
	}

	public interface ISPResultSet {
		SpParameterInfo[] GetOutputParameters();
		object GetOutputValue(string parameterName, int dataType);
		object GetReturnValue(int dataType);
	}
}
