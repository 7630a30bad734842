/*
 * Answers SQL SELECT queries by choosing a result builder from the name of the query's FROM table;
 * most other data-access members are empty or return fixed defaults. ExecuteQuery parses the
 * query, walks its criteria for a table and column value, and compares the table name
 * case-insensitively against a chain of decoded names. If none match, it looks the upper-cased
 * name up in the built-in function map. The chosen builder gets the logger and category, builds
 * the result set, and the run is logged with rows affected and elapsed milliseconds.
 * SetInfoContext must be called before any query reaches a named branch, because every such branch
 * reads column metadata from that context.
 */
using EvdeFen.Sql;
using Remote.Common;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections;
using TDS.Core;

namespace DataAccess
{
	/// <summary>
	/// Serves both the data-access and the query-evaluation contracts, but only ExecuteQuery and
	/// the two CanExecute checks do real work; connection, transaction and catalog members keep no
	/// state.
	/// </summary>
	internal sealed class SqlDataAccess : IDataAccess, IQueryEvaluation
	{
		/// <summary>
		/// Stores the collaborators; the data model, session registry, logger and options live in
		/// the shared state object that builders read from. Each instance gets its own freshly
		/// built DbOption.
		/// </summary>
		public SqlDataAccess(IDataConnection dataConnection, DataModelBase dataModel, DataSourceRegistry queryEval, JavaHashtable<string, QueryResultBuilder> builtInFuncMap, string logCategory, IDaemonLogger logger)
		{
			this.connection = dataConnection;
			this.state.dataModel = dataModel;
			this.state.session = queryEval;
			this.builtInFunctions = builtInFuncMap;
			this.logCategory = logCategory;
			this.state.logger = (logger as IDaemonLogger);
			this.state.dbOptions = (new DbOption(new DbOptionBuilder()) as DbOption);
		}

		/// <summary>
		/// Runs once per application domain, before the type is first used, so the resolver is
		/// registered before any query is normalized or logged.
		/// </summary>
		static SqlDataAccess()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Must be set before ExecuteQuery reaches any named-table branch; while it is null, those
		/// branches throw a NullReferenceException when they ask it for columns.
		/// </summary>
		public void SetInfoContext(MIRORELInfoContext dt)
		{
			this.infoContext = dt;
		}

		public DbOption GetDbOption()
		{
			return this.state.dbOptions as DbOption;
		}

		/// <summary>
		/// Creates a new evaluator on each call and passes its verdict through unchanged, so no
		/// evaluation state carries over between queries.
		/// </summary>
		public IQueryEvaluationResult CanExecute(SQLQuery q)
		{
			return (new MySQLSysSchemaQueryEvaluation() as MySQLSysSchemaQueryEvaluation).CanExecute(q) as IQueryEvaluationResult;
		}

		/// <summary>
		/// Same pattern as CanExecute, for create, update and delete statements.
		/// </summary>
		public IQueryEvaluationResult CanExecuteCUD(SQLQuery q)
		{
			return new MySQLSysSchemaQueryEvaluation().CanExecuteCUD(q) as IQueryEvaluationResult;
		}

		public IDataConnection GetConnection()
		{
			return this.connection as IDataConnection;
		}

		/// <summary>
		/// Replaces the connection used by later no-FROM queries; a query already running keeps the
		/// connection it was given.
		/// </summary>
		public void SetConnection(IDataConnection conn)
		{
			this.connection = conn;
		}

		/// <summary>
		/// SetAutoCommit stores nothing, so this keeps returning false whatever a caller sets.
		/// </summary>
		public bool GetAutoCommit()
		{
			return false;
		}

		public void SetAutoCommit(bool auto)
		{
		}

		/// <summary>
		/// The transaction calls return without doing anything, so a commit or rollback has no
		/// effect on results already built.
		/// </summary>
		public void BeginTransaction()
		{
		}

		public void CommitTransaction()
		{
		}

		public void RollbackTransaction()
		{
		}

		/// <summary>
		/// Always 0; SetIsolationLevel ignores its argument.
		/// </summary>
		public int GetIsolationLevel()
		{
			return 0;
		}

		public void SetIsolationLevel(int level)
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// The catalog methods return zero-length arrays, never null, so callers can iterate them
		/// without a null check and will simply find nothing.
		/// </summary>
		public string[] GetCatalogs()
		{
			return new string[0];
		}

		public SchemaInfo[] GetSchemas(string catalog)
		{
			return new SchemaInfo[0];
		}

		public TableInfo[] GetTables(string catalog, string schema, string table)
		{
			return new TableInfo[0];
		}

		public TableInfo[] GetViews(string catalog, string schema, string table)
		{
			return new TableInfo[0];
		}

		public ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			return new ColumnInfo[0];
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			return new IndexInfo[0];
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procName)
		{
			return new SpInfo[0];
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procName)
		{
			return new SpParameterInfo[0];
		}

		/// <summary>
		/// Returns null, so a caller must go through ExecuteQuery to get rows.
		/// </summary>
		public IResultSet PrepareQuery(SQLQuery query)
		{
			return null;
		}

		public IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int timeout)
		{
			// The direct cast throws InvalidCastException if the query holds anything other than a
			// SqlParser.
			SqlParser parser = (SqlParser)query.GetQuery();
			// A null parser or a statement that is not a SELECT gets a result with no columns
			// instead of an error.
			if (parser == null || parser.GetSelect() == null)
			{
				return new EmptyResultSetBuilder(new MetaInfo[0]).BuildResultSet() as IResultSet;
			}

			// A SELECT with no FROM table has no name to route on, so it is handed to a
			// FailingResultSet bound to this connection. The cast assumes the connection is a
			// EvdeFenConnection and throws if it is not.
			if (parser.GetSelect().GetTable() == null)
			{
				FailingResultSet queryExecutor = new FailingResultSet();
				queryExecutor.SetDataConnection((EvdeFenConnection)(object)this.connection);
				queryExecutor.SetQuery(parser);
				// The connection, query and command type are all set before Initialize, so it sees
				// the complete setup before Execute runs.
				queryExecutor.SetCommandType(1);
				queryExecutor.Initialize();
				return queryExecutor.Execute(parameters) as IResultSet;
			}

			// This text is used only in the log messages; when the parser kept no original text,
			// it is rebuilt from the parsed statement.
			string original = null;
			if (query.GetQuery().GetOriginal() != null)
			{
				original = query.GetQuery().GetOriginal();
			}
			else
			{
				SqlBuilder sqlBuilder = (SqlBuilder)SqlBuilder.CreateBuilder(MIMEPart.DecodeString(null, 8, '\u0092', 278969610));
				original = sqlBuilder.Build(query.GetQuery().GetStatement());
			}

			// Start of the elapsed-time measurement reported in the success log; it includes
			// visiting, builder choice and building.
			long startTime = TimeHelper.GetUnixTimeMilliseconds();
			string tableName = (object)parser.GetSelect().GetTableName() as string;
			// The visitor walks the SELECT's criteria, scoped to the FROM table. Its two results
			// become the table and column filters that several builders receive; the as-string
			// casts yield null when a value is not a string, leaving that filter unset.
			CriteriaVisitor visitor = new CriteriaVisitor(tableName);
			parser.GetSelect().Accept(visitor);
			string criteriaTable = (object)visitor.GetCriteriaValue() as string;
			string criteriaColumn = (object)visitor.GetStoredValue() as string;
			QueryResultBuilder resultBuilder = null;

			// Branches are tested top to bottom and the first name that matches wins. Each branch
			// takes its result columns from the info context converted to MetaInfo, so the column
			// layout comes from that metadata and not from the query.
			if (Utilities.EqualIgnoreCase(StringResolver.DecodeString(14L, null, 994084980, 6), tableName))
			{
				resultBuilder = new ItemListQuery(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.ESSHClient), 2, 1094169707), StringResolver.DecodeString(11L, null, 994084981, 7))));
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558794, '*', 6), tableName))
			{
				resultBuilder = new TableListQuery(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(MessageBase), 5, 1094169708), MelmeTro.Formatters.toitalic.DecodeString(991558797, '\u0095', 1))));
				// Only the table filter is passed here, so any column criterion in the query is
				// ignored by this builder.
				resultBuilder.SetTableName(criteriaTable);
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558827, '4', 1), tableName))
			{
				resultBuilder = new ViewListQuery(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ESNPP), 5, 1094169708), MelmeTro.Formatters.toitalic.DecodeString(991558825, '\u0084', 3))));
				resultBuilder.SetTableName(criteriaTable);
			}
			else if (Utilities.EqualIgnoreCase(MIMEPart.DecodeString(null, 1, 'l', 278974382), tableName))
			{
				// This builder receives both filters, so a query that names a table and a column
				// narrows to that column.
				resultBuilder = new TableColumnsQuery(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.regexreplace), 2, 1094169707), MIMEPart.DecodeString(null, 2, '«', 278974381))));
				resultBuilder.SetTableName(criteriaTable);
				resultBuilder.SetColumnName(criteriaColumn);
			}
			else if (Utilities.EqualIgnoreCase(StringResolver.DecodeString(3L, null, 994126194, 3), tableName))
			{
				// This name is answered with the metadata columns but through the empty builder
				// rather than a query builder.
				resultBuilder = new EmptyResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.eomonth), 4, 1094169709), StringResolver.DecodeString(6L, null, 994126193, 0))));
			}
			else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(3, 851934371, 'Í'), tableName))
			{
				resultBuilder = new TableColumnsStatement(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.EDSA), 1, 1094169704), ResponseParser.DecodeStringFromTable(7, 851934375, '´'))));
				resultBuilder.SetTableName(criteriaTable);
				resultBuilder.SetColumnName(criteriaColumn);
			}
			else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432827, 7, 0, 15L), tableName))
			{
				resultBuilder = new ProcedureListQuery(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(MarkerType), 7, 1094169710), ReturnValueCommand.DecodeTableEntry(1079432831, 13, 4, 10L))));
				resultBuilder.SetTableName(criteriaTable);
			}
			else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(5, 851934386, '¦'), tableName))
			{
				resultBuilder = new ProcedureParameterResultSet(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(BlockEncoder3), 5, 1094169708), ResponseParser.DecodeStringFromTable(5, 851934386, 'Ð'))));
				resultBuilder.SetTableName(criteriaTable);
				resultBuilder.SetColumnName(criteriaColumn);
			}
			else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(timeout, 1116065654, 0), tableName))
			{
				resultBuilder = new EmptyResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(ScopeMarker), 3, 1094169706), ConnectionOption.DecodeString(timeout, 1116065652, 2))));
			}
			else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(8, 1116065641, 5), tableName))
			{
				resultBuilder = new SchemaResultBuilder(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.CoercibleOperandBase), 5, 1094169708), ConnectionOption.DecodeString(timeout, 1116065647, 3))));
				resultBuilder.SetTableName(criteriaTable);
				resultBuilder.SetColumnName(criteriaColumn);
			}
			else if (Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.base64encode), 1, 1094136405), tableName))
			{
				resultBuilder = new TableListQuery2(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteTransaction), 3, 1094169706), TDS_Token.DecodeCachedString(typeof(execmodel.WindowingFunc), 2, 1094136406))));
				resultBuilder.SetTableName(criteriaTable);
				resultBuilder.SetColumnName(criteriaColumn);
			}
			else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(2, 1116057230, 8), tableName))
			{
				// The user and privilege builders read from the data model rather than the session
				// registry, and they receive no table or column filter.
				resultBuilder = new UserListQuery(parser.GetSelect(), this.state.dataModel, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxDelete), 5, 1094169708), ConnectionOption.DecodeString(0, 1116057216, 6))));
			}
			else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(5, 851934296, '\u000C'), tableName))
			{
				resultBuilder = new UserPrivilegeQuery(parser.GetSelect(), this.state.dataModel, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(DateDifferenceFunction), 6, 1094169711), ResponseParser.DecodeStringFromTable(8, 851934293, '«'))));
			}
			else if (Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(AggregatePushdownMocker), 1, 1094136441), tableName))
			{
				resultBuilder = new EmptyResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxRealloc), 2, 1094169707), TDS_Token.DecodeCachedString(typeof(StreamWriteTask), 6, 1094136446))));
			}
			else if (Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(BatchStatement), 5, 1094136431), tableName))
			{
				resultBuilder = new EmptyResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(SQLBrokerRegistrySettingsBuilder), 4, 1094169709), TDS_Token.DecodeCachedString(typeof(Certificate), 3, 1094136425))));
			}
			else if (Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(execmodel.UnionStatement.BranchInfo), 2, 1094136345), tableName))
			{
				resultBuilder = new EmptyResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(DbOptions), 1, 1094169704), TDS_Token.DecodeCachedString(typeof(execmodel.BooleanValue), 1, 1094136346))));
			}
			else if (Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.MONTH), 3, 1094136341), tableName))
			{
				resultBuilder = new ProcedureListStatement(parser.GetSelect(), this.state.session, InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(nsoftware.core.IPsclientEvents), 5, 1094169708), TDS_Token.DecodeCachedString(typeof(HeaderParser2), 8, 1094136350))));
				resultBuilder.SetTableName(criteriaTable);
			}
			else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(8, 1116065691, 0), tableName))
			{
				// The last two named branches build only from column metadata; they do not receive
				// the SELECT, so its criteria do not affect them.
				resultBuilder = new ResultSetBuilder2(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock28), 1, 1094169704), ConnectionOption.DecodeString(15, 1116065694, 5))));
			}
			else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(15, 1116065675, 3), tableName))
			{
				resultBuilder = new CharsetResultSetBuilder(InfoUtilities.ConvertToMetaInfos(this.infoContext.GetColumns(null, TDS_Token.DecodeCachedString(typeof(ITableComparer), 8, 1094169697), ConnectionOption.DecodeString(10, 1116065672, 0))));
			}
			else if (ShellChannel.ContainsKeyOf<Hashtable, object>(this.builtInFunctions, Utilities.ToUpper(tableName), 969, 987))
			{
				resultBuilder = this.builtInFunctions.Get(Utilities.ToUpper(tableName));
			}

			// No branch and no built-in entry matched. The error carries the statement text, taken
			// from the parser or regenerated with the MySQL builder when it is null or empty.
			if (resultBuilder == null)
			{
				string statement = parser.GetOriginal();
				if (Utilities.IsNullOrEmpty(statement))
				{
					statement = new MySqlBuilder().Build(parser.GetStatement());
				}
				throw MySQL.Core.MySqlExceptions.Exception(TDS_Token.DecodeCachedString(typeof(EntryList), 6, 1094169711), ConnectionOption.DecodeString(timeout, 1116057826, 3), new object[]
				{
					statement
				});
			}

			// Logger and category are set before building so that the builder can log while it
			// runs.
			resultBuilder.SetLogger(this.state.logger);
			resultBuilder.SetLogCategory(this.logCategory);
			// The success log is inside the try, so an exception from GetRowsAffected or from the
			// logger itself is also reported as a failure and rethrown.
			try
			{
				IResultSet resultSet = resultBuilder.BuildResultSet() as IResultSet;
				// Logged at level 2 with the normalized query text, rows affected and elapsed
				// milliseconds; with no logger the result is returned silently.
				if (this.state.logger != null)
				{
					this.state.logger.Log(2, this.logCategory, RemoteExceptions.LocalizedMessage(DaemonDataSourceFactory.ResolveName('Þ', 1, 1485163814, typeof(MelmeTro.Formatters.fullpath)), new object[]
					{
						ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(WebformEventHandler), 4, 1094136331), SqlPacketExecutor.NormalizeName(original), StringResolver.DecodeString(13L, null, 994157577, 4), '.', 68),
						resultSet.GetRowsAffected(),
						TimeHelper.GetUnixTimeMilliseconds() - startTime
					}));
				}
				return resultSet;
			}
			catch (Exception ex)
			{
				// The failure entry at level 0 carries the exception message joined with its stack
				// trace, alongside the normalized query text.
				if (this.state.logger != null)
				{
					this.state.logger.Log(0, this.logCategory, RemoteExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(4, 851933205, 'C'), new object[]
					{
						ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(MIRORELOperationException), 6, 1094136329), SqlPacketExecutor.NormalizeName(original), StringResolver.DecodeString(6L, null, 994157583, 2), 'ƾ', 468),
						ConditionNormalizer2.ConcatOrReplace<string, string, string>(Utilities.GetExceptionMessage(ex), TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatedEventHandler), 6, 1094136376), Utilities.GetStackTrace(ex), '<', 86)
					}));
				}
				// Bare throw rethrows the original exception with its stack trace intact, so
				// callers see the builder's own error.
				throw;
			}
		}

		/// <summary>
		/// Connection lifecycle calls and CancelQuery do nothing; a query that is already building
		/// cannot be stopped through this class.
		/// </summary>
		public void TestConnection()
		{
		}

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		/// <summary>
		/// Returns null, so callers find no further data access chained after this one.
		/// </summary>
		public IDataAccess GetNext()
		{
			return null;
		}

		public void CancelQuery()
		{
		}

		/// <summary>
		/// Not readonly because SetConnection can replace it; no-FROM queries read it at execution
		/// time.
		/// </summary>
		private IDataConnection connection;

		/// <summary>
		/// Shared holder for the data model, session registry, logger and options; the reference is
		/// fixed, but its fields are written in the constructor.
		/// </summary>
		private readonly EmptyPrivilegeMap.ContextState state = new EmptyPrivilegeMap.ContextState();

		/// <summary>
		/// Map from upper-cased table names to ready builders, consulted only after every fixed
		/// name fails to match.
		/// </summary>
		private readonly JavaHashtable<string, QueryResultBuilder> builtInFunctions;

		private readonly string logCategory;

		/// <summary>
		/// Source of the column metadata for every named-table branch; null until SetInfoContext is
		/// called.
		/// </summary>
		private MIRORELInfoContext infoContext;
	}
}
