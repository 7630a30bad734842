using System;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The statement base of 017's engine, in the role of 015's StatementBase: the connection,
	/// query, command type, parameters and behaviour a statement runs with, and Execute running the
	/// steps the statements override in order (connection check, prepare, query check, executing,
	/// the query, executed).
	/// </summary>
	internal abstract class EvdeFenStatement : IDataStatement
	{
		protected internal EvdeFenConnection _dataConnection;
		protected internal SqlParser _query;
		protected internal int _commandType;
		protected internal int _behavior;
		protected internal QueryParameterCollection _commandParameters = new QueryParameterCollection();
		protected internal SqlTable _table;
		protected internal SQLQuery _preparedQuery;
		internal JavaHashtable<string, ColumnCollection> _preparedSchemas;
		protected internal bool _enableAccessibilityConstraint;
		protected internal bool _alwaysEmptyResult;
		// Nothing sets these three (nor 015's StatementBase label and context values, their twins):
		// the staging table stays, the batch id and every context value read null.
		protected internal bool _dropMemoryTable;
		internal string _batchId;
		internal JavaHashtable<string, object> _contextData = new JavaHashtable<string, object>();
		// When Execute began, in Unix milliseconds (015's StartTicks).
		protected internal long queryStartTime;
		private IDataAccess sharedDataContext;
		private IResultSet result;

		protected internal abstract IResultSet ExecuteQuery();

		/// <summary>
		/// A prepared statement ran the preparing steps in Prepare, so they run only once.
		/// </summary>
		public virtual IResultSet Execute(QueryParameterCollection parameters)
		{
			_commandParameters = parameters;
			queryStartTime = DataAccess.TimeHelper.GetUnixTimeMilliseconds();
			try
			{
				OnVerifyConnectionPresentAndOpen();
				if (_preparedQuery == null)
				{
					OnPrepare();
				}
				OnVerifyQueryCanExecute();
				OnExecuting();
				result = OnExecuted(ExecuteQuery());
				return result;
			}
			catch (Exception ex)
			{
				string text = _query == null ? "<NULL>" : _query.GetOriginal();
				if (_dataConnection != null && _dataConnection.GetLogger() != null)
				{
					_dataConnection.GetLogger().Log(0, "EvdeFenStatement", "Query Failed: [" + text + "]. Error: " + ex.Message);
				}
				if (ex is MIRORELException)
				{
					throw;
				}
				throw new MIRORELException("EvdeFenStatement", ex.Message, ex);
			}
		}

		/// <summary>
		/// Runs the preparing steps and keeps the query as prepared.
		/// </summary>
		public virtual IResultSet Prepare()
		{
			OnVerifyConnectionPresentAndOpen();
			OnPrepare();
			_preparedQuery = new SQLQuery(_query, _commandType);
			return null;
		}

		public virtual void Initialize()
		{
			_table = GetTable();
		}

		/// <summary>
		/// Frees the result and forgets the prepared query.
		/// </summary>
		public virtual void Reset()
		{
			if (result != null)
			{
				result.Close();
				result = null;
			}
			_preparedQuery = null;
			_preparedSchemas = null;
		}

		public virtual void Close()
		{
			Reset();
		}

		protected internal virtual void OnVerifyConnectionPresentAndOpen()
		{
			if (_dataConnection == null)
			{
				throw new MIRORELException("InvalidConnection", "The connection is not set.");
			}
		}

		/// <summary>
		/// Binds the parameter values into the query and rewrites it as the statement needs.
		/// </summary>
		protected internal virtual void OnPrepare()
		{
			ResolveParametersValue();
			NormalizeQuery();
		}

		protected internal virtual void OnVerifyQueryCanExecute()
		{
		}

		protected internal virtual void OnExecuting()
		{
		}

		protected internal virtual IResultSet OnExecuted(IResultSet resultSet)
		{
			return resultSet;
		}

		/// <summary>
		/// True when the query was rewritten; the base rewrites nothing.
		/// </summary>
		public virtual bool NormalizeQuery()
		{
			return false;
		}

		public virtual int GetAccessibility()
		{
			return 0;
		}

		protected internal void ResolveParametersValue()
		{
			App.Messaging.ProviderHelper.BindStatementParameters(_query, _commandParameters, ProviderOptions.Configurations.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
		}

		protected internal void UpdateQuery(SqlParser parser)
		{
			_query = parser;
		}

		public virtual void Normalize(SqlParser parser)
		{
			SqlParser.Normalize(parser, _dataConnection);
		}

		/// <summary>
		/// The columns of the tables the query names, built once and kept; none while the statement
		/// has no table (015's GetColumnMap).
		/// </summary>
		internal virtual JavaHashtable<string, ColumnCollection> PrepareSchemas()
		{
			if (_preparedSchemas == null && _table != null)
			{
				if (_query.GetSelect() != null)
				{
					// Read only for their effect before the columns are resolved.
					_query.GetSelect().GetJoins();
					if (_query.GetSelect() is SqlSelectStatement)
					{
						((SqlSelectStatement)_query.GetSelect()).GetTables();
					}
				}
				_preparedSchemas = _dataConnection.BuildSchemas(_query.GetStatement());
			}
			return _preparedSchemas;
		}

		/// <summary>
		/// The table the statement names, resolved; an empty-named table when there is no
		/// statement (as 015's StatementBase.ResolveTable).
		/// </summary>
		protected internal SqlTable GetTable()
		{
			if (_query == null || _query.GetStatement() == null)
			{
				return new SqlTable("");
			}
			SqlTable table = _query.GetStatement().GetTable();
			if (table != null && (_commandType == 1 || _query.GetExec() != null))
			{
				table = table.Resolve();
			}
			return table == null ? new SqlTable("") : table;
		}

		/// <summary>
		/// The data access the statement runs on: a context shared with it, else the connection's
		/// chain.
		/// </summary>
		protected internal IDataAccess GetExecutingDataContextChain()
		{
			if (sharedDataContext != null)
			{
				return sharedDataContext;
			}
			return _dataConnection.BuildDataAccess();
		}

		public void SetSharedDataContext(IDataAccess dataAccess)
		{
			sharedDataContext = dataAccess;
		}

		protected internal string GetBatchId()
		{
			return _batchId;
		}

		protected internal object GetContextData(string name)
		{
			return _contextData.Get(name.ToLower());
		}

		/// <summary>
		/// The table metadata the statement's column lookups read: the connection's columns.
		/// </summary>
		protected internal IDataMetadata CreateMetadata()
		{
			return new DataAccess.MetadataProvider(_dataConnection);
		}

		protected internal bool GetNewBatchOption(string name)
		{
			return _dataConnection.GetConnectionPropertyAsBoolean(name, false);
		}

		/// <summary>
		/// Read-only columns are refused unless allowreadonlycolumnsinupdate is set; unknown
		/// columns pass (as 015's StatementBase.CheckReadOnlyColumn).
		/// </summary>
		internal static void CheckColumnCanUpdate(EvdeFenConnection connection, SqlColumn column, ColumnCollection columns)
		{
			bool allow = connection.GetConnectionPropertyAsBoolean("allowreadonlycolumnsinupdate", false);
			ColumnInfo info = columns.GetColumnInfo(column.GetColumnName());
			if (info != null && info.GetIsReadonly() && !allow)
			{
				throw new MIRORELException("ReadOnlyException", string.Format("Column [{0}] could not be updated. This column is read-only.", column.GetColumnName()));
			}
		}

		public SqlParser GetQuery()
		{
			return _query;
		}

		public void SetQuery(SqlParser query)
		{
			_query = query;
		}

		public EvdeFenConnection GetDataConnection()
		{
			return _dataConnection;
		}

		public void SetDataConnection(EvdeFenConnection connection)
		{
			_dataConnection = connection;
		}

		public int GetCommandType()
		{
			return _commandType;
		}

		public void SetCommandType(int commandType)
		{
			_commandType = commandType;
		}

		public int GetBehavior()
		{
			return _behavior;
		}

		public void SetBehavior(int behavior)
		{
			_behavior = behavior;
		}

		public QueryParameterCollection GetCommandParameters()
		{
			return _commandParameters;
		}
	}
}
