/*
 * Implements a database command that turns its text and parameters into a statement from the
 * connection's session, executes it and wraps the result in a data reader or a row count. Every
 * execution path first runs VerifyConnectionPresentAndOpen, which builds the cached statement on
 * first use, rebuilds it when the command text changes, opens or initializes the connection as the
 * statement's execution mode asks, and may run the license check. DeriveParameters converts each
 * parameter into a query parameter just before Execute, and output values flow back through the
 * reader's Fetched event. The asynchronous Begin/End pairs share one pending flag, so each Begin
 * must be matched by its End before another Begin on the same command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design;

using App.Messaging;

namespace System.Data.CData.DrabeDex
{
	[App.Messaging.Designer("System.Data.CData.GMOMakeShop.GMOMakeShopCommandDesigner, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	public class GMOMakeShopCommand : CommandBase, IDbCommand, IDisposable, ICloneable
	{
		/// <summary>
		/// Backs both Connection and DbConnection, so either setter replaces the same reference.
		/// </summary>
		private GMOMakeShopConnection providergmomakeshopjConnection = null;
        internal UpdateRowSource updatedRowSource;
        private GMOMakeShopTransaction transaction;
		private GMOMakeShopParameterCollection parameters = new GMOMakeShopParameterCollection();
		private bool _designTimeVisible = true;
		private String _commandText = "";
		private int _commandTimeout = 60;
		/// <summary>
		/// Starts as 1, which is CommandType.Text; it is kept as an int because the statement
		/// builders take the raw number.
		/// </summary>
		private int _commandType = 1;
		/// <summary>
		/// Created lazily by VerifyConnectionPresentAndOpen or Prepare, and rebuilt whenever its
		/// original query text no longer matches _commandText.
		/// </summary>
		private StatementBase _adoStatement;


		/// <summary>
		/// Guards only _pendingAsyncRequest; the execution itself runs outside the lock.
		/// </summary>
		private Object SyncObject = new Object();
		private bool _pendingAsyncRequest;
		/// <summary>
		/// The delegates are kept in fields because End must call EndInvoke on the same delegate
		/// instance that Begin used.
		/// </summary>
		private NonQueryEventHandler _nonQueryEvent;
		private ReaderQueryEventHandler _readerQueryEvent;
		/// <summary>
		/// This is a parser cache keyed by the exact command text, filled by GetSqlParser.
		/// </summary>
		private KeyValueMap<string, global::EvdeFen.Sql.SqlParser> _sqlParsers;
		private delegate int NonQueryEventHandler(CommandBehavior behavior);
		private delegate GMOMakeShopDataReader ReaderQueryEventHandler(CommandBehavior behavior);


		public GMOMakeShopCommand() : this(null, null)
		{
		}


		public GMOMakeShopCommand(string commandText) : this(commandText, null)
		{
		}


		/// <summary>
		/// Copies the settings one by one; connection and transaction are shared references, while
		/// each parameter is added as its own clone.
		/// </summary>
		public GMOMakeShopCommand(GMOMakeShopCommand cmd) : this(cmd.CommandText, cmd.Connection)
		{
			CommandTimeout = cmd.CommandTimeout;
			CommandType = cmd.CommandType;
			DesignTimeVisible = cmd.DesignTimeVisible;
			Transaction = cmd.Transaction;
			UpdatedRowSource = cmd.UpdatedRowSource;

			foreach (GMOMakeShopParameter parameter in cmd.Parameters)
			{
				Parameters.Add(parameter.Clone());
			}
		}


		public GMOMakeShopCommand(string commandText, GMOMakeShopConnection connection): this(commandText, connection, null)
		{
		}


		/// <summary>
		/// Every other constructor chains here, so the parser cache always exists before any method
		/// can use it.
		/// </summary>
		public GMOMakeShopCommand(string commandText, GMOMakeShopConnection connection, GMOMakeShopTransaction transaction)
		{
			_sqlParsers = new KeyValueMap<string, global::EvdeFen.Sql.SqlParser>();
			Connection = connection;
			CommandText = commandText;
			Transaction = transaction;
		}


		public override string CommandText
		{
			get {return _commandText;}
			set {_commandText = value;}
		}


		protected override DbConnection DbConnection
		{
			get { return providergmomakeshopjConnection; }
			// The cast means assigning a connection of any other type throws InvalidCastException;
			// null passes through.
			set { providergmomakeshopjConnection = (GMOMakeShopConnection)value; }
		}


		public GMOMakeShopConnection Connection
		{
			get {return providergmomakeshopjConnection;}
			set {providergmomakeshopjConnection = value;}
		}


		public override int CommandTimeout
		{
			get {return _commandTimeout;}
			set {_commandTimeout = value;}
		}


		public override CommandType CommandType
		{
			get {return (CommandType)_commandType;}
			set {_commandType = (int)value;}
		}


		protected override DbParameterCollection DbParameterCollection
		{
			get {return Parameters;}
		}


		public GMOMakeShopParameterCollection Parameters
		{
			get {return parameters;}
		}


		[DefaultValue(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Persist(false), Visible(true)]
		public override bool DesignTimeVisible
		{
			get {return _designTimeVisible;}
			set {_designTimeVisible = value;}
		}


		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (GMOMakeShopTransaction)value; }
		}


		public GMOMakeShopTransaction Transaction
		{
			get {return transaction;}
			set {transaction = value;}
		}


		public override UpdateRowSource UpdatedRowSource
		{
			get {return updatedRowSource;}
			set {updatedRowSource = value;}
		}


		public override void Cancel()
		{
		}


		protected override DbParameter CreateDbParameter ()
		{
			return new GMOMakeShopParameter();
		}


		/// <summary>
		/// Only creates the parameter; the caller still has to add it to Parameters.
		/// </summary>
		public GMOMakeShopParameter CreateParameter()
		{
			return new GMOMakeShopParameter();
		}


		public override int ExecuteNonQuery()
		{
			return ExecuteNonQuery(CommandBehavior.Default);
		}


		/// <summary>
		/// Returns the first column of the first row, or null when the reader has no rows; the
		/// using block disposes the reader in both cases.
		/// </summary>
		public override object ExecuteScalar()
		{
			VerifyConnectionPresentAndOpen();

			// This calls the hiding ExecuteReader, so any earlier open reader of this command is
			// closed first.
			DbDataReader reader = ExecuteReader();
			using (reader) 
			{
				if (reader.Read()) {
					return reader.GetValue(0);
				}
			}

			return null;
		}


		public IAsyncResult BeginExecuteNonQuery()
		{
			return BeginExecuteNonQuery(CommandBehavior.Default, null, null);
		}


		public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object state)
		{
			return BeginExecuteNonQuery(CommandBehavior.Default, callback, state);
		}


		/// <summary>
		/// The flag is cleared before EndInvoke, so a new Begin is allowed even when the finished
		/// call rethrows its exception here.
		/// </summary>
		public int EndExecuteNonQuery(IAsyncResult asyncResult)
		{
			lock(SyncObject)
			{
				_pendingAsyncRequest = false;
			}

			return _nonQueryEvent.EndInvoke(asyncResult);
		}


		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteDataReader(behavior);
		}


		/// <summary>
		/// Sets the behavior on the statement, picks a schema name, executes with freshly derived
		/// parameters and hooks the reader's events before initializing it.
		/// </summary>
		private GMOMakeShopDataReader ExecuteDataReader (CommandBehavior behavior)
		{
			VerifyConnectionPresentAndOpen();

			try {
				// The close handler exists only for CommandBehavior.CloseConnection; otherwise it
				// is null, and adding null to the Closed event below has no effect.
				EventHandler closeConnection = ((behavior & CommandBehavior.CloseConnection) != 0) ? new EventHandler(OnDataReaderClosed) : null;
				_adoStatement.SetBehavior(ProviderHelper.CommandBehaviorToInt(behavior));
				string schemaName;
				// The schema name is the resolved table's alias when the statement has one, else
				// the shared default schema table name.
				if (_adoStatement.GetResolvedTable() == null) {
					schemaName = SchemaSupport.SchemaTableName;
				}
				else {
					schemaName = _adoStatement.GetResolvedTable().GetAlias();
				}
				GMOMakeShopDataReader reader = new GMOMakeShopDataReader(_adoStatement.Execute(DeriveParameters()), schemaName, ProviderHelper.CommandBehaviorToInt(behavior));
				// Fetched copies output and return values back into Parameters, see
				// OnSPOutputResultFetched.
				reader.Fetched += new EventHandler(OnSPOutputResultFetched);
				reader.Closed += closeConnection;
				// Both handlers are attached before Init, so any event raised during Init already
				// reaches them.
				reader.Init();
				return reader;
			}
			catch (Exception e) {
				// Any failure is rethrown as a code-500 error carrying only the inner message, so
				// callers see one exception type whatever went wrong.
				throw MakeShopErrors.CreateExceptionWithMessage(500, ErrorFactory2.Format("Could not execute the specified command: {0}", new object[] { e.Message }));
			}
		}


		/// <summary>
		/// Returns the result set's rows-affected count, or 0 when Execute yields no result set.
		/// </summary>
		private int ExecuteNonQuery(CommandBehavior behavior)
		{
			VerifyConnectionPresentAndOpen();

			try {
			    _adoStatement.SetBehavior(ProviderHelper.CommandBehaviorToInt(behavior));
				global::EvdeFen.Sql.IResultSet rs = _adoStatement.Execute(DeriveParameters());

				if (rs != null) {
					return rs.GetRowsAffected();
				}

				return 0;
			}
			catch (Exception e) {
				throw MakeShopErrors.CreateExceptionWithMessage(500, ErrorFactory2.Format("Could not execute the specified command: {0}", new object[] { e.Message }));
			}
			finally {
				// An unprepared statement is reset after each run; a prepared one keeps its state
				// so later executions can reuse it.
				if(_adoStatement.GetPreparedQuery() == null)
					_adoStatement.Reset();
			}
		}


		private IAsyncResult BeginExecuteNonQuery(CommandBehavior behavior, AsyncCallback callback, object state)
		{
			// Check and set happen under one lock, so two threads cannot both pass the pending
			// test and start at once.
			lock (SyncObject)
			{
				if (_pendingAsyncRequest)
				{
					throw MakeShopErrors.CreateExceptionWithMessage(500, ErrorFactory2.Format(
						"The command execution cannot proceed due to a pending asynchronous operation already in progress.", new object[] { "" }));
				}
				_pendingAsyncRequest = true;
			}

			_nonQueryEvent = new NonQueryEventHandler(ExecuteNonQuery);
			return _nonQueryEvent.BeginInvoke(behavior, callback, state);
		}


		new public GMOMakeShopDataReader ExecuteReader()
		{
			// Only one reader per command stays open: a still-open earlier reader is closed before
			// the new one is created.
			if (Reader != null && !Reader.IsClosed)
				Reader.Close();

			// The base ExecuteReader routes to ExecuteDbDataReader, so this goes through
			// ExecuteDataReader and its connection check.
			Reader = base.ExecuteReader();
			return (GMOMakeShopDataReader)Reader;
		}


		new public GMOMakeShopDataReader ExecuteReader(CommandBehavior behavior)
		{
			if (Reader != null && !Reader.IsClosed)
				Reader.Close();

			Reader = base.ExecuteReader(behavior);
			return (GMOMakeShopDataReader)Reader;
		}


		public IAsyncResult BeginExecuteReader(CommandBehavior behavior)
		{
			return BeginExecuteReader(null, null, behavior);
		}


		public IAsyncResult BeginExecuteReader()
		{
			return BeginExecuteReader(null, null, CommandBehavior.Default);
		}


		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object state)
		{
			return BeginExecuteReader(callback, state, CommandBehavior.Default);
		}


		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object state, CommandBehavior behavior)
		{
			lock(SyncObject)
			{ 
				if (_pendingAsyncRequest)
				{
					throw MakeShopErrors.CreateExceptionWithMessage(500, ErrorFactory2.Format(
						"The command execution cannot proceed due to a pending asynchronous operation already in progress.", new object[] { "" }));
				}
				_pendingAsyncRequest = true;
			}

			// The delegate binds to the ExecuteReader(CommandBehavior) overload, so asynchronous
			// readers also close any previous open reader.
			_readerQueryEvent = new ReaderQueryEventHandler(ExecuteReader);
			return _readerQueryEvent.BeginInvoke(behavior, callback, state);
		}


		public GMOMakeShopDataReader EndExecuteReader(IAsyncResult asyncResult)
		{
			lock(SyncObject)
			{
				_pendingAsyncRequest = false;
			}

			return _readerQueryEvent.EndInvoke(asyncResult);
		}


		/// <summary>
		/// Does nothing unless the connection is open; unlike VerifyConnectionPresentAndOpen it
		/// builds the statement through CreateSchemaCommand, and then prepares it.
		/// </summary>
		public override void Prepare()
		{
			if (Connection == null || Connection.State != ConnectionState.Open)
				return;

			if (_adoStatement == null) {
				_adoStatement = providergmomakeshopjConnection.CreateSchemaCommand(_commandType, _commandText);
			}
			else if (_adoStatement.GetQuery().GetOriginal() != _commandText) {
				// The old statement is reset before being replaced when the command text has
				// changed since it was built.
				_adoStatement.Reset();
				_adoStatement = providergmomakeshopjConnection.CreateSchemaCommand(_commandType, _commandText);
			}
			_adoStatement.Prepare();
		}


		public void BuildParameters()
		{
		}


		internal override global::EvdeFen.Sql.SqlParser GetSqlParser(string commandText)
		{
			// The batched update reaches the command only here: it stops at the beta expiry check too.
			VerifyConnectionPresentAndOpen();

			// The cache key is the exact command text, so texts differing in case get their own parser.
			string key = commandText;
			if(_sqlParsers.ContainsKey(key)) return _sqlParsers.Get(key);

			// Parsing happens only on a cache miss; if Parse throws, nothing is added and the same
			// text is parsed again on the next call.
			_sqlParsers.Add(key, global::EvdeFen.Sql.SqlParser.Parse(commandText));
			return _sqlParsers.Get(key);
		}


		/// <summary>
		/// Replaces Parameters with those the connection's ProcedureParameters schema lists for the
		/// procedure named in CommandText, mapping each row's name, type and mode.
		/// </summary>
		internal void FillDeriveParameters()
		{
			string procName = CommandText;
			if (String.IsNullOrEmpty(procName)) {
				throw MakeShopErrors.CreateExceptionWithMessage(500, ErrorFactory2.Format("{0} property has not been initialized", new object[] { "CommandText" }));
			}

			try {
				// The collection is cleared before the schema lookup, so if the lookup fails the
				// command is left with no parameters.
				this.parameters.Clear();

				DataTable table = this.Connection.GetSchema(SchemaCollectionNames.ProcedureParameters, new string[] { procName });

				foreach (DataRow spParam in table.Rows) {
					string paramName = spParam["PARAMETER_NAME"] as string;
					DbType paramType = ProviderHelper.ToDbType(spParam["PROVIDER_TYPE"] as Type);
					GMOMakeShopParameter param = new GMOMakeShopParameter(paramName, paramType);
					string direction = spParam["PARAMETER_MODE"] as string;
					ParameterDirection spDirection = ParameterDirection.Input;
					// Mode is compared ignoring case: "out" gives Output, "InOut" gives
					// InputOutput, and null, "IN" or any other text stays Input.
					if (direction != null) {
						StringComparison comparison = StringComparison.InvariantCultureIgnoreCase;
						if (direction.Equals("OUT", comparison)) {
							spDirection = ParameterDirection.Output;
						}
						else if (direction.Equals("INOUT", comparison)) {
							spDirection = ParameterDirection.InputOutput;
						}
					}
					param.Direction = spDirection;
					parameters.Add(param);
				}
			}
			catch (Exception e) {
				throw MakeShopErrors.WrapException(e);
			}
		}


		/// <summary>
		/// Builds the query parameters for Execute, one per command parameter in collection order,
		/// converting directions, dates, times and DBNull on the way.
		/// </summary>
		internal override global::EvdeFen.Sql.QueryParameterCollection DeriveParameters()
		{
			global::EvdeFen.Sql.QueryParameterCollection coll = new global::EvdeFen.Sql.QueryParameterCollection();
			foreach (GMOMakeShopParameter param in Parameters)
			{
                int direction = 1;
                // Directions become numbers: Input 0, Output 1, InputOutput 2, and anything else,
                // such as ReturnValue, also 1.
                switch (param.Direction)
                {
                    case ParameterDirection.Input:
                        direction = 0;
                        break;
                    case ParameterDirection.InputOutput:
                        direction = 2;
                        break;
                    case ParameterDirection.Output:
                        direction = 1;
                        break;
                    default:
                        direction = 1;
                        break;
            	}

				object value = param.Value;
				// Dates are shifted to the session's convertdatetimetogmt setting: with it on, a
				// Local or Unspecified value is converted with ToUniversalTime; with it off, a Utc
				// value is converted with ToLocalTime; other cases pass unchanged.
				if (param.Value is DateTime)
				{
					DateTime? dt = param.Value as DateTime?;
							if (this.Connection != null) {
								bool useUtc = this.Connection.GetSession().GetBoolProperty("convertdatetimetogmt", false);
								if (useUtc && dt.Value.Kind != DateTimeKind.Utc) {
									dt = dt.Value.ToUniversalTime();
								}
								else if (!useUtc && dt.Value.Kind == DateTimeKind.Utc) {
									dt = dt.Value.ToLocalTime();
								}
							}
					value = new DateValue(dt.Value);
				}
				else if (param.Value is TimeSpan)
				{
					// A TimeSpan is passed as a DateValue built from its tick count.
					value = new DateValue(((TimeSpan)param.Value).Ticks);
				}
				else if (param.Value == DBNull.Value)
				{
					value = null;
				}

				// With no value the type stays DbType.Object; otherwise an explicit DbType wins,
				// and DbType.Object is replaced by one inferred from the converted value's runtime
				// type, so a DateTime parameter is inferred from its DateValue.
				int paramType = (int)DbType.Object;
                if (value != null)
                    paramType = (int)((param.DbType == DbType.Object) ? ProviderHelper.ToDbType(value.GetType()) : param.DbType);

				global::EvdeFen.Sql.QueryParameter queryParam = new global::EvdeFen.Sql.QueryParameter(param.GetNameWithoutPrefix(), paramType, direction, value);
                // Every parameter gets the same preferred date formats from the global options, an
                // empty array when none are configured.
                queryParam.SetPreferredDateFormats(DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(global::EvdeFen.Sql.DbOptions.PreferredDateFormats, new string[0]));
				coll.Add(queryParam);
			}
			return coll;
		}


		object ICloneable.Clone()
		{
			return new GMOMakeShopCommand(this); 
		}


		/// <summary>
		/// Runs before every execution: it needs a Connection, picks the open session or the shared
		/// fallback, brings the statement up to date and opens the connection when the statement's
		/// mode asks.
		/// </summary>
		private void VerifyConnectionPresentAndOpen()
		{
			if (Connection == null) {
				// A command with no connection fails here with code 240 before any statement is
				// built.
				throw MakeShopErrors.CreateExceptionFromCode(240);
			}

			IPlanBuilder config;
			ConnectionBase ado = Connection.GetSession();
			if (ado != null && ado.IsOpen())
			{//ado connection is alive
				config = Connection.GetMetaProvider();
			}
			else
			{
				// With no open session the statement is planned against the static shared
				// fallback, so a plan exists before the real connection is opened below.
				ado = DEFAULT_CONNECTION;
				config = ado.CreateProviderInfo();
			}

			if (_adoStatement == null) {//statement for the first time
				_adoStatement = config.BuildPlan(ado, _commandType, _commandText);
			}
			else if (_adoStatement.GetQuery().GetOriginal() != _commandText) {
				_adoStatement.Reset(); /* Statement has changed, set current statement to be collected by garbage collector */
				_adoStatement = config.BuildPlan(ado, _commandType, _commandText);
			}
            else if(!ReferenceEquals(_adoStatement.GetConnection(), ado)) 
            {
                _adoStatement.SetConnection(ado);
            }

			int conState = _adoStatement.GetExecutionMode();
			if (!ado.IsOpen()) 
			{
				// When the execution mode has the 2 bit the connection is fully opened; otherwise
				// Initialize only creates the session and loads its properties.
				if ((conState & 2) > 0) 
                {
					Connection.Open();
			    }
				else {
					Connection.Initialize();
				}

				// The statement was planned against the fallback, so it is moved to the new
				// session and its table is loaded again there.
				_adoStatement.SetConnection(Connection.GetSession());
				_adoStatement.SetQuery(_adoStatement.GetQuery());
				_adoStatement.SetCommandType( _adoStatement.GetCommandType());

				_adoStatement.LoadTable();
			}

			// The 4 bit in the execution mode triggers the license check, even when the connection
			// was already open.
			if ((conState & 4) > 0) 
            {
				Connection.CheckLicense();
			}
		}


		/// <summary>
		/// Attached only for CommandBehavior.CloseConnection: closing the reader resets the
		/// statement and then closes the connection.
		/// </summary>
		private void OnDataReaderClosed(object sender, EventArgs e)
		{
			if (_adoStatement != null) {
				_adoStatement.Reset();
			}

			if(Connection != null)
            {
				Connection.Close();
			}
		}


		private void OnSPOutputResultFetched(object sender, EventArgs e)
		{
			// The sender must be a stored-procedure result set; any other sender makes the cast
			// throw InvalidCastException.
			global::EvdeFen.Sql.ISPResultSet rs = (global::EvdeFen.Sql.ISPResultSet)sender;
			if (parameters != null) {
				foreach (GMOMakeShopParameter param in parameters) {
					if (param.Direction == ParameterDirection.Output
						|| param.Direction == ParameterDirection.InputOutput
						|| param.Direction == ParameterDirection.ReturnValue) 
                    {
						try {
							// Output values are looked up by name without the prefix; a lookup
							// that throws is swallowed, leaving that parameter's value as it was.
							param.Value = rs.GetOutputValue(param.GetNameWithoutPrefix(), -99);
						}
						catch (Exception) { }
					}
				}
			}
		}


        /// <summary>
        /// One static fallback connection is shared by every command in the process and used only
        /// while a command's own session is not open.
        /// </summary>
        private static PooledConnection DEFAULT_CONNECTION = new PooledConnection(ProviderConfig.ProviderDescription);
	}
}
