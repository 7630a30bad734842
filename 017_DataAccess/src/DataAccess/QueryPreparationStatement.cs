/*
 * Prepares and runs a query against a data connection, choosing between two data-access paths: an
 * exec-model path built over a wrapper of the connection, and a plain metadata-context path. The
 * `_context.IsOpen` flag picks the path. The first `OnPrepare` while it is true expands `*` only
 * for queries that are not a bare `SELECT *`, then clears the flag, so every later prepare expands
 * and normalizes. `OnVerifyQueryCanExecute` and `GetAccessibility` act on specific source-table
 * names. The nested `ConnectionWrapper` forwards to the real connection but overrides a few
 * answers and keeps its own function resolver, which holds the two SQL Server type functions
 * defined at the end.
 */
using System;
using MelmeTro;
using MelmeTro.core;
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core.j2cs;
using TDS.Core;

using execmodel;

namespace DataAccess
{
    sealed partial class QueryPreparationStatement : DualQueryStatement
    {
        #region Private Fields

        /// <summary>
        /// Shared state between `OnPrepare` and `GetDataAccess`. `IsOpen` selects the data-access
        /// path, and `DataAccess` caches the metadata context used once `IsOpen` is false.
        /// </summary>
        PatternFilter2.AccessContext _context = new PatternFilter2.AccessContext();

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to the prepared path, so the first prepare takes the `IsOpen` branch.
        /// </summary>
        public QueryPreparationStatement()
            : this(true)
        {
        }

        public QueryPreparationStatement(bool isPrepared)
        {
            _context.IsOpen = isPrepared;
        }


        #endregion

        #region Overrides of DualQueryStatement

        /// <summary>
        /// While `IsOpen` is true, `GetDataAccess` returns the exec-model data access, so lookups
        /// made during this first expansion go through it. Clearing the flag afterwards sends every
        /// later prepare, and every later data-access request, down the metadata-context path.
        /// </summary>
        protected internal override void OnPrepare()
        {
            if (_context.IsOpen)
            {
                _table = GetTable();
                // A bare `SELECT * FROM T` is left unexpanded on this path. `SELECT * FROM T WHERE
                // x = 1` fails `IsPlainSelectAll` and is expanded.
                if (!IsPlainSelectAll(_query.GetSelect()))
                {
                    UpdateQuery(AsteriskResolver.ExpandAsterisk(_query, this));
                }
                _context.IsOpen = false;
            }
            else
            {
                // On this path the asterisk is always expanded before normalization, so
                // `Normalize` sees the resolved column list.
                UpdateQuery(AsteriskResolver.ExpandAsterisk(_query, this));
                SqlParser.Normalize(_query, _dataConnection);
            }
            // Runs after the query has been rewritten here, so the base class works on the
            // expanded form.
            base.OnPrepare();
        }

        /// <summary>
        /// The base checks run first. A failure there throws before any table scan.
        /// </summary>
        protected internal override void OnVerifyQueryCanExecute()
        {
            base.OnVerifyQueryCanExecute();

            // Scans every source table of the statement, stopping at the first match against
            // either restricted name. The second name is the string returned by `ResolveName`,
            // compared case-insensitively.
            SqlTable[] sourceTables = SqlUtilities.GetSourceTables(_query.GetStatement());
            bool restrictedTableUsed = false;
            foreach (SqlTable sqlTable in sourceTables)
            {
                if (Utilities.EqualIgnoreCase("SYS_CONNECTION_PROPS", sqlTable.GetName())
                    || Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('Ì', 6, 1485131950, typeof(CbcCipher2)), sqlTable.GetName()))
                {
                    restrictedTableUsed = true;
                    break;
                }
            }

            // The restricted-table flag only matters when the accessibility constraint is enabled
            // and the connection's `CheckConstraint` call returns true. If the check returns
            // false, the method returns without throwing even when a restricted table was found.
            if (_enableAccessibilityConstraint)
            {
                if (!_dataConnection.CheckConstraint(ConstraintTypes.SYS_CONNECTION_PROPS))
                {
                    return;
                }

                if (restrictedTableUsed)
                {
                    throw CoreProviderExceptions.Exception("ImpossibleQuery", "TableAccess[{0}].", new object[] { StringResolver.DecodeString(1L, null, 994154049, 7) });
                }
            }
        }

        /// <summary>
        /// Non-select statements defer to the base class. For a select, the value depends on the
        /// main table name: 0 for either of the first two names, 1 for `SQL_PROCESS_LOGS`, 6 for
        /// the name returned by `ResolveName`, and 0 for any other table.
        /// </summary>
        public override int GetAccessibility()
        {
            if (!(_query.GetStatement() is SqlSelectStatement))
            {
                return base.GetAccessibility();
            }

            int accessibility = 0;
            if (!Utilities.EqualIgnoreCase("SYS_CONNECTION_PROPS", _query.GetSelect().GetTableName())
                && !Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079450862, 5, 4, 3L), _query.GetSelect().GetTableName()))
            {
                if (Utilities.EqualIgnoreCase("SQL_PROCESS_LOGS", _query.GetSelect().GetTableName()))
                {
                    accessibility = 1;
                }
                else if (Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u0015', 4, 1485131948, typeof(ParameterizedQueryModifier)), _query.GetSelect().GetTableName()))
                {
                    accessibility = 6;
                }
            }
            return accessibility;
        }

        /// <summary>
        /// The `joins` argument is not used. Columns are fetched even when `tableName` is null or
        /// empty, but the result then stays empty. Otherwise the single entry is keyed by the
        /// upper-cased table name, so `orders` is stored as `ORDERS`.
        /// </summary>
        protected internal override JavaHashtable<string, ColumnCollection> GetSchemas(string catalogName, string schemaName, string tableName, JavaArrayList<SqlJoin> joins)
        {
            ColumnInfo[] records = GetDataAccess().GetColumns(catalogName, schemaName, tableName) as ColumnInfo[];
            JavaHashtable<String, ColumnCollection> results = new JavaHashtable<String, ColumnCollection>();
            if (!Utilities.IsNullOrEmpty(tableName))
            {
                results.Put(tableName.ToUpper(), new ColumnCollection(records));
            }
            return results;
        }

        protected internal override IResultSet ExecuteQuery()
        {
            // The two trailing nulls are passed to `SQLQuery` as given. The `as` cast yields null
            // if the data access returns something that is not an `IResultSet`.
            object query = new SQLQuery(_query, _commandType, null, null);
            return GetDataAccess().ExecuteQuery((SQLQuery)query, _commandParameters, _behavior) as IResultSet;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each path caches its own instance. The exec-model instance lives in
        /// `_execModelDataAccess` and the metadata one in `_context.DataAccess`, so repeated calls
        /// reuse whichever matches the current flag.
        /// </summary>
        private EvdeFen.Sql.IDataAccess GetDataAccess()
        {
            if (_context.IsOpen)
            {
                if (_execModelDataAccess == null)
                {
                    _execModelDataAccess = CreateDataAccess(true);
                }
                return _execModelDataAccess;
            }
            if (_context.DataAccess == null)
            {
                _context.DataAccess = CreateDataAccess(false);
            }
            return _context.DataAccess;
        }

        /// <summary>
        /// Builds a fresh `ConnectionWrapper` each time and then points the wrapper back at the
        /// data access it helped build. After that, the wrapper's `GetDataContextChain` returns
        /// this instance instead of the connection's own chain.
        /// </summary>
        private EvdeFen.Sql.IDataAccess CreateDataAccess(bool useExecModel)
        {
            ConnectionWrapper wrapper = new ConnectionWrapper(_dataConnection);
            EvdeFen.Sql.IDataAccess dataAccess;
            if (useExecModel)
            {
                // The exec-model variant layers `FuncAliasContext` over the wrapper and an
                // `ExecModel`, which itself holds a metadata context on the real connection. A
                // failing `Connect` is swallowed, so the instance is returned and cached even if
                // connecting threw.
                dataAccess = new FuncAliasContext(wrapper, new ExecModel(wrapper, new MetadataQueryContext(_dataConnection)));
                try
                {
                    dataAccess.Connect();
                }
                catch (Exception)
                {
                    // continue
                }
            }
            else
            {
                dataAccess = new MetadataQueryContext(_dataConnection);
            }
            wrapper.SetInnerDataAccess(dataAccess);
            return dataAccess;
        }


        /// <summary>
        /// Returns true only for a single-table select with no criteria, no join, no non-empty
        /// ORDER BY or GROUP BY, and no limit. Its table must also resolve to itself, and its
        /// column list must be exactly one wildcard column. `SELECT *, a FROM T` has two columns
        /// and returns false.
        /// </summary>
        static bool IsPlainSelectAll(SqlQueryStatement select)
        {
            if (select.GetCriteria() != null || select.IsJoinQuery())
            {
                return false;
            }
            if (select.GetOrderBy() != null && select.GetOrderBy().Size() != 0)
            {
                return false;
            }
            if (select.GetGroupBy() != null && select.GetGroupBy().Size() != 0)
            {
                return false;
            }
            if (select.GetTable() == null || !ReferenceEquals(select.GetTable().Resolve(), select.GetTable()))
            {
                return false;
            }
            if (select.GetLimitExpr() != null)
            {
                return false;
            }
            return select.GetColumns().Size() == 1 && select.GetColumns().Get(0) is SqlWildcardColumn;
        }

        #endregion


        #region Metadata caller

        /// <summary>
        /// Internal class used to isolate lookups of metadata from the query's values
        /// </summary>
        internal sealed class ConnectionWrapper : ICoreConnection, IDataConnection
        {
            #region Private Fields

            /// <summary>
            /// Resolver created over the wrapped connection. `GetFunctionResolver` hands it out, so
            /// the two functions registered in the constructor are visible through the wrapper.
            /// </summary>
            readonly App.Messaging.FunctionRegistry2 _functionResolver;

            /// <summary>
            /// Holds the wrapped connection plus the inner data access set by `SetInnerDataAccess`.
            /// `DataAccess` stays null until that call.
            /// </summary>
            TokenLoader.ConnectionContext _state = new TokenLoader.ConnectionContext();

            #endregion

            #region Constructors

            public ConnectionWrapper(EvdeFenConnection connection)
            {
                _state.Connection = connection;
                // The wrapper keeps a resolver of its own over the connection, so registrations
                // below stay local to the wrapper and do not reach the shared connection.
                _functionResolver = new App.Messaging.FunctionRegistry2(_state.Connection);
                // Registration errors are swallowed, so the wrapper is still built if either
                // function cannot be registered. The function that failed is then simply not
                // available through `_functionResolver`.
                try
                {
                    _functionResolver.Register(new TypeNameFunction());
                    _functionResolver.Register(new DefaultScaleFunction());
                }
                catch (Exception)
                {
                    // continue
                }
            }

            #endregion

            #region Implementation of ICoreConnection

            /// <summary>
            /// Falls back to the connection's own chain only until `SetInnerDataAccess` has been
            /// called.
            /// </summary>
            public IDataAccess GetDataContextChain()
            {
                if (_state.DataAccess == null)
                {
                    return _state.Connection.GetDataContextChain();
                }
                return _state.DataAccess;
            }

            public IDataAccess GetCacheDataContext(bool enableCache)
            {
                return _state.Connection.GetCacheDataContext(enableCache);
            }

            public string GetCatalogName()
            {
                return (string) _state.Connection.GetCatalogName();
            }

            public string GetSchemaName()
            {
                return (string) _state.Connection.GetSchemaName();
            }

            public App.Messaging.ItemList<string> ListConnectionPropertyNames()
            {
                return _state.Connection.ListConnectionPropertyNames();
            }

            public string GetConnectionProperty(string name)
            {
                // The name match ignores case, so `ado.net client type` also returns the fixed
                // value and never reaches the connection.
                if (Utilities.EqualIgnoreCase("ADO.NET Client Type", name))
                {
                    return "org.csharp";
                }
                return _state.Connection.GetConnectionProperty(name);
            }

            public bool GetConnectionPropertyAsBoolean(string name, bool defaultValue)
            {
                bool result;
                try
                {
                    // Goes through this wrapper's `GetConnectionProperty`, so the client-type
                    // override applies here too. A `MIRORELException` from the conversion falls
                    // back to `defaultValue`.
                    result = Utilities.GetValueAsBool(GetConnectionProperty(name), defaultValue);
                }
                catch (MIRORELException)
                {
                    result = defaultValue;
                }
                return result;
            }

            public string GetDbOptionAsString(DbOptions option, string defaultValue)
            {
                // A string option is returned as is, and a string array is joined with commas. Any
                // other type, including null, gives `defaultValue`.
                object found = GetDbOption(option);
                if (found is string)
                {
                    return (string) found;
                }
                if (found is string[])
                {
                    return Utilities.Join(",", (string[]) found, true);
                }

                return defaultValue;
            }

            public string[] GetDbOptionAsStringArray(DbOptions option, string[] defaultValue)
            {
                // Only an actual `string[]` is returned. A single string is not wrapped, so it
                // yields `defaultValue`.
                object found = GetDbOption(option);
                if (found is string[])
                {
                    return (string[]) found;
                }

                return defaultValue;
            }

            public bool GetDbOptionAsBoolean(DbOptions option, bool defaultValue)
            {
                // Only a boxed `bool` counts. A string such as "true" yields `defaultValue`.
                // Through `GetDbOption`, `SourceResolvesFunctions` always reads as true here.
                object found = GetDbOption(option);
                if (found is bool)
                {
                    return (bool) found;
                }

                return defaultValue;
            }

            public CoreTypeConverter GetClientTypeConverter()
            {
                return _state.Connection.GetClientTypeConverter();
            }

            public CoreTypeConverter GetServerTypeConverter()
            {
                return _state.Connection.GetServerTypeConverter();
            }

            public void SetConnectionProperty(string name, string value)
            {
                _state.Connection.SetConnectionProperty(name, value);
            }

            public TableInfo[] GetTables(string catalog, string schema, string table)
            {
                return (TableInfo[]) _state.Connection.GetTables(catalog, schema, table);
            }

            public TableInfo[] GetViews(string catalog, string schema, string table)
            {
                return (TableInfo[]) _state.Connection.GetViews(catalog, schema, table);
            }

            public ColumnInfo[] GetColumns(string catalog, string schema, string table)
            {
                return (ColumnInfo[]) _state.Connection.GetColumns(catalog, schema, table);
            }

            public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
            {
                return (SpInfo[]) _state.Connection.GetProcedures(catalog, schema, procedure);
            }

            public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
            {
                return (SpParameterInfo[]) _state.Connection.GetProcedureParameters(catalog, schema, procedure);
            }

            public object GetDbOption(DbOptions option)
            {
                // This option is answered by the wrapper itself and never asked of the connection.
                // Every other option is forwarded.
                if (option == DbOptions.SourceResolvesFunctions)
                {
                    return true;
                }

                return _state.Connection.GetDbOption(option);
            }

            public void RegisterFunction(IFunction function)
            {
                _state.Connection.RegisterFunction(function);
            }

            /// <summary>
            /// A null statement gets the wrapper's resolver itself. Otherwise the resolver's
            /// `ForStatement` result is returned.
            /// </summary>
            public IFunctionResolver GetFunctionResolver(SqlStatement statement)
            {
                if (statement == null)
                {
                    return _functionResolver;
                }
                return _functionResolver.ForStatement(statement);
            }

            public IQueryEvaluation GetQueryEvaluation()
            {
                return (IQueryEvaluation) _state.Connection.CreateQueryEvaluation();
            }

            public LastResults GetLastResults()
            {
                return _state.Connection.GetLastResults() as LastResults;
            }

            public ILogger GetLogger()
            {
                return _state.Connection.GetLogger() as ILogger;
            }

            public object GetExtension(Type type)
            {
                return _state.Connection.GetExtension(type);
            }

            public void ResetMetaCache()
            {
                _state.Connection.ResetMetaCache();
            }

            public void ResetMetaCacheTable(string catalog, string schema, string table)
            {
                _state.Connection.ResetMetaCacheTable(catalog, schema, table);
            }

            #endregion

            /// <summary>
            /// Called once by `CreateDataAccess` right after the data access is built. It switches
            /// `GetDataContextChain` away from the connection's chain.
            /// </summary>
            internal void SetInnerDataAccess(EvdeFen.Sql.IDataAccess dataAccess)
            {
                _state.DataAccess = dataAccess;
            }

        }

        #endregion

        #region Functions

        /// <summary>
        /// To SQL Server Data Type conversion
        /// </summary>
        public sealed class TypeNameFunction : DbFunction
        {
            #region Constructors

            /// <summary>
            /// The constructor arguments after the name are passed to `DbFunction` as given.
            /// </summary>
            public TypeNameFunction()
                : base("TO_SQLSERVER_TYPE", 16, 1, 1)
            {
            }

            #endregion

            #region Implementation of SqlFunction

            /// <summary>
            /// A null argument yields null. Otherwise the value is read as an int, with 16 given as
            /// the second argument to `GetValueAsInt`, and mapped to a type name. For example, 11
            /// gives "int" and 16 gives "nvarchar". Any value outside 1 to 17, such as 0 or 18,
            /// gives "error".
            /// </summary>
            public override object Evaluate(object[] args)
            {
                CheckParameters(
                    args
                );

                
                if (IsNullParameter(args[0]))
                {
                    
                    return null;
                }

                int DataType = EvdeFen.Functions.DbFunction.Converter.GetValueAsInt(args[0], 16);
                return DataType switch
                {
                    1 => "bigint",
                    2 => "binary",
                    3 => "bit",
                    4 => "char",
                    5 => "date",
                    6 => "datetime",
                    7 => "datetime2",
                    8 => "datetimeoffset",
                    9 => "decimal",
                    10 => "float",
                    11 => "int",
                    12 => "money",
                    13 => "nchar",
                    14 => "ntext",
                    15 => "numeric",
                    16 => "nvarchar",
                    17 => "real",
                    _ => "error",
                };
            }

            #endregion
        }

        /// <summary>
        /// Default scale for a SQL Server data type
        /// </summary>
        public sealed class DefaultScaleFunction : DbFunction
        {
            #region Constructors

            public DefaultScaleFunction()
                : base("TO_SQLSERVER_SCALE", 11, 1, 1)
            {
            }

            #endregion

            #region Implementation of SqlFunction

            /// <summary>
            /// A null argument yields a scale of 0 without calling `GetDefaultScale`. Otherwise the
            /// value is read as an int, with 0 given as the second argument, and the scale comes
            /// from `SchemaSupport.GetDefaultScale`.
            /// </summary>
            public override object Evaluate(object[] args)
            {
                CheckParameters(
                    args
                );

                if (IsNullParameter(args[0]))
                {
                    return 0;
                }

                int dataType = Converter.GetValueAsInt(args[0], 0);

                return App.Messaging.SchemaSupport.GetDefaultScale(dataType);
            }

            #endregion
        }

        #endregion
    }
}
