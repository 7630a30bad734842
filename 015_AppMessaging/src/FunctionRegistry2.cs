/*
 * Resolves function names in SQL formulas to IFunction implementations and decides whether each
 * one runs at the data source or locally. Static state shared by all instances holds several
 * parts. A local map is seeded from FunctionRegistry.GetFunctions plus a few built-ins, and a
 * server-side map is built from configured names. There is also an optional parent resolver that
 * is consulted first, and the source mode read from configuration. Each instance adds contextual
 * and registered functions and may carry a statement. GetRegisteredFunction and FindFunction do
 * the lookups, while ResolveFunctionCore and CanPushDown pick the server-side or local kind from
 * the mode, the shape of the statement and the unsupported elements reported by the query
 * evaluation.
 */
using EvdeFen.Sql;
using System;

namespace App.Messaging {
    internal sealed class FunctionRegistry2 : IFunctionResolver
    {
        /// <summary>
        /// Source mode from configuration, defaulting to "WithoutPrecedence"; FindFunction compares
        /// it case-sensitively, while ResolveFunctionCore compares its mode argument ignoring case.
        /// </summary>
        private static string sourceResolvesFunctions;

        /// <summary>
        /// Static, so a parent set through SetParentResolver is consulted first by every instance.
        /// </summary>
        private static IFunctionResolver parentResolver;

        private static KeyValueMap<string, IFunction> serverSideFunctions;

        private static KeyValueMap<string, IFunction> localFunctions;

        static FunctionRegistry2()
        {
            // Runs once before the type is first used; the maps it fills are shared by all
            // instances.
            FunctionRegistry2.RegisterBuiltins();
        }

        private KeyValueMap<string, IFunction> contextFunctions;

        private KeyValueMap<string, IFunction> registeredFunctions;

        /// <summary>
        /// When false, FindFunction ignores functions added through Register, but contextual
        /// functions are still found.
        /// </summary>
        private bool allowRegistered = true;

        private SqlStatement statement;

        private ConnectionBase connection;

        public FunctionRegistry2(ConnectionBase connection)
        {
            this.connection = connection;
        }

        public static void RegisterBuiltins()
        {
            localFunctions = FunctionRegistry.GetFunctions();
            // These built-ins replace any entries of the same name.
            localFunctions.Put("CASE", new CaseFunction());
            localFunctions.Put("CAST", new CastFunction());
            localFunctions.Put("ISNULL", new IsNullFunction());
            localFunctions.Put("SCOPE_IDENTITY", new ScopeIdentityFunction());
            localFunctions.Put("SYSTEM_VARIABLE", new SystemVariableFunction());
            // Calling RegisterBuiltins again rebuilds this map from configuration and drops any
            // server-side functions added through RegisterGlobal.
            serverSideFunctions = new KeyValueMap<string, IFunction>();
            // Each configured name is upper-cased and turned into a server-side function; a
            // repeated name is skipped.
            string[] configAsStringArray = DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.ServerSideFunctions, (string[])null);
            for (int i = 0; configAsStringArray != null && i < configAsStringArray.Length; i++)
            {
                string text = configAsStringArray[i].ToUpper();
                if (!serverSideFunctions.ContainsKey(text))
                {
                    // localFunctions is already filled at this point, so CreateServerSideFunction
                    // can copy a local return type.
                    serverSideFunctions.Put(text, CreateServerSideFunction(text));
                }
            }
            sourceResolvesFunctions = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SourceResolvesFunctions, "WithoutPrecedence");
        }

        public FunctionRegistry2 ForStatement(SqlStatement statement)
        {
            // The copy shares the parent's contextual and registered maps by reference once those
            // maps exist, so later additions to an existing map are seen by both instances; a map
            // that is still null is created separately on whichever instance registers first.
            return new FunctionRegistry2(connection)
            {
                contextFunctions = this.contextFunctions,
                registeredFunctions = this.registeredFunctions,
                allowRegistered = this.allowRegistered,
                statement = statement
            };
        }

        public static void RegisterGlobal(IFunction function)
        {
            // A null function or an empty name is ignored; an existing entry with the same
            // upper-cased name is replaced in whichever map the function's IsServerSideFunction
            // chooses.
            string text = (function == null) ? null : function.GetName();
            if (StringUtil.IsNullOrEmpty(text))
            {
                return;
            }
            string key = text.ToUpper();
            if (function.IsServerSideFunction())
            {
                serverSideFunctions.Put(key, function);
                return;
            }
            localFunctions.Put(key, function);
        }

        public void RegisterContextual(IFunction function)
        {
            string text = (function == null) ? null : function.GetName();
            if (StringUtil.IsNullOrEmpty(text))
            {
                return;
            }
            string key = text.ToUpper();
            // The map is created on first use; a later contextual function with the same name
            // replaces the earlier one.
            if (this.contextFunctions == null)
            {
                this.contextFunctions = new KeyValueMap<string, IFunction>();
            }
            this.contextFunctions.Put(key, function);
        }

        public void SetAllowRegistered(bool allow)
        {
            this.allowRegistered = allow;
        }

        public IFunction GetRegisteredFunction(string name, int kind)
        {
            // A non-null answer from the parent resolver wins; otherwise this registry is searched
            // and a miss throws, so the method never returns null.
            if (parentResolver != null)
            {
                IFunction registeredFunction = parentResolver.GetRegisteredFunction(name, kind);
                if (registeredFunction != null)
                {
                    return registeredFunction;
                }
            }
            IFunction result = this.FindFunction(name, kind);
            if (result == null)
            {
                throw new MirorelException("Functions", ErrorFactory2.Format("Unknown function: {0}", new object[] { name }));
            }
            return result;
        }

        public IFunction ResolveFunction(SqlFormulaColumn formula)
        {
            // A fixed non-empty table name is passed, so the no-table restrictions in
            // ResolveFunctionCore never apply here.
            return FunctionRegistry2.ResolveFunctionCore(this, connection.CreateQueryEvaluation(), "DummyTableName", statement, formula, sourceResolvesFunctions);
        }

        public void Register(IFunction function)
        {
            string text = (function == null) ? null : function.GetName();
            if (StringUtil.IsNullOrEmpty(text))
            {
                return;
            }
            string key = text.ToUpper();
            // The duplicate check uses kind 0, so which static maps it searches depends on the
            // mode; with mode "Disable", for example, a name that exists only in the server-side
            // map is not seen.
            if (this.FindFunction(text, 0) != null)
            {
                throw new MirorelException("Functions", ErrorFactory2.Format("The function '{0}' already exists.", new object[] { text }));
            }
            if (this.registeredFunctions == null)
            {
                this.registeredFunctions = new KeyValueMap<string, IFunction>();
            }
            // Stored under the upper-cased name, matching the upper-cased keys that FindFunction
            // looks up.
            this.registeredFunctions.Put(key, function);
        }

        public static void SetParentResolver(IFunctionResolver resolver)
        {
            FunctionRegistry2.parentResolver = resolver;
        }

        public static IFunction ResolveFunctionCore(IFunctionResolver resolver, IQueryEvaluation evaluation, string tableName, SqlStatement statement, SqlFormulaColumn formula, string mode)
        {
            string columnName = formula.GetColumnName();
            bool supportNoTableQuery = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportNoTableQuery, false);
            bool noTable = StringUtil.IsNullOrEmpty(tableName);
            IFunction result = null;
            // With mode "Disable" the function is always local: fixed names get new instances, and
            // any other name must be a registered local function or GetRegisteredFunction throws.
            if (mode != null && StringHelper.EqualsIgnoreCase(mode, "Disable"))
            {
                result = FunctionRegistry2.CreateLocalFunction(resolver, columnName, noTable);
            }
            else if (mode != null && StringHelper.EqualsIgnoreCase(mode, "FullFunction") && (!noTable || supportNoTableQuery))
            {
                // Reached only with a table or with SupportNoTableQuery on; for example, with an
                // empty table name and the default of false, FullFunction mode falls through to
                // the push-down branch. Lookup errors are swallowed and a generic server-side
                // function is created for the name instead.
                try
                {
                    result = resolver.GetRegisteredFunction(columnName, 2);
                }
                catch (Exception)
                {
                }
                if (result == null)
                {
                    result = FunctionRegistry2.CreateServerSideFunction(columnName);
                }
            }
            else
            {
                // Any other mode, including WithoutPrecedence and null, lets CanPushDown choose
                // between kind 2 and kind 1.
                bool pushDown = FunctionRegistry2.CanPushDown(resolver, evaluation, statement, formula);
                try
                {
                    result = resolver.GetRegisteredFunction(columnName, pushDown ? 2 : 1);
                }
                catch (Exception ex)
                {
                    // Only mode "UnregisteredFunction", with a table or with no-table support
                    // enabled, turns a failed lookup into a generic server-side function; in every
                    // other case the lookup error propagates.
                    if (mode == null || !StringHelper.EqualsIgnoreCase(mode, "UnregisteredFunction") || (noTable && !supportNoTableQuery))
                    {
                        throw ex;
                    }
                    result = new ServerSideFunction(columnName.ToUpper(), -99, 0, 1000);
                }
            }
            return result;
        }

        public bool IsServerSideFunction(string tableName, SqlFormulaColumn formula)
        {
            // A parent that reports server-side wins; a parent that says no does not stop this
            // registry's own check.
            if (parentResolver != null && parentResolver.IsServerSideFunction(tableName, formula))
            {
                return true;
            }
            // Uses this instance's statement, which is null unless the instance came from
            // ForStatement, and treats any resolution error as not server-side.
            try
            {
                IFunction function = FunctionRegistry2.ResolveFunctionCore(this, connection.CreateQueryEvaluation(), tableName, statement, formula, sourceResolvesFunctions);
                if (function != null)
                {
                    return function.IsServerSideFunction();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        private IFunction FindFunction(string name, int kind)
        {
            // A null or empty name throws rather than returning null.
            if (StringUtil.IsNullOrEmpty(name))
            {
                throw new MirorelException("Functions", ErrorFactory2.Format("Unknown function: {0}", new object[] { "" }));
            }
            string key = name.ToUpper();
            // Kind 1 searches only the local map and kind 2 only the server-side map; kind 0
            // searches both in an order that depends on the mode, and any other kind skips the
            // static maps.
            if (kind == 1)
            {
                if (FunctionRegistry2.localFunctions.ContainsKey(key))
                {
                    return FunctionRegistry2.localFunctions.Get(key);
                }
            }
            else if (kind == 2)
            {
                if (FunctionRegistry2.serverSideFunctions.ContainsKey(key))
                {
                    return FunctionRegistry2.serverSideFunctions.Get(key);
                }
            }
            else if (kind == 0)
            {
                // "WithoutPrecedence" prefers local functions, "Disable" sees only local ones, and
                // any other mode prefers server-side functions.
                if (FunctionRegistry2.sourceResolvesFunctions.Equals("WithoutPrecedence"))
                {
                    if (FunctionRegistry2.localFunctions.ContainsKey(key))
                    {
                        return FunctionRegistry2.localFunctions.Get(key);
                    }
                    if (FunctionRegistry2.serverSideFunctions.ContainsKey(key))
                    {
                        return FunctionRegistry2.serverSideFunctions.Get(key);
                    }
                }
                else if (FunctionRegistry2.sourceResolvesFunctions.Equals("Disable"))
                {
                    if (FunctionRegistry2.localFunctions.ContainsKey(key))
                    {
                        return FunctionRegistry2.localFunctions.Get(key);
                    }
                }
                else
                {
                    if (FunctionRegistry2.serverSideFunctions.ContainsKey(key))
                    {
                        return FunctionRegistry2.serverSideFunctions.Get(key);
                    }
                    if (FunctionRegistry2.localFunctions.ContainsKey(key))
                    {
                        return FunctionRegistry2.localFunctions.Get(key);
                    }
                }
            }
            // The static maps take precedence; after a miss, contextual functions come before
            // registered ones, and registered ones count only when allowed.
            IFunction function = null;
            if (this.contextFunctions != null && this.contextFunctions.ContainsKey(key))
            {
                function = this.contextFunctions.Get(key);
            }
            if (function == null && this.allowRegistered && this.registeredFunctions != null && this.registeredFunctions.ContainsKey(key))
            {
                function = this.registeredFunctions.Get(key);
            }
            if (function != null)
            {
                // Kind 1 refuses a contextual or registered function that reports itself as
                // server-side and returns null, so the caller treats the name as unknown.
                if (kind == 1 && function.IsServerSideFunction())
                {
                    return null;
                }
                if (kind == 2)
                {
                    function.IsServerSideFunction();
                    return function;
                }
            }
            return function;
        }

        public static bool CanPushDown(IFunctionResolver resolver, IQueryEvaluation evaluation, SqlStatement statement, SqlFormulaColumn formula)
        {
            string columnName = formula.GetColumnName();
            IFunction function = null;
            // For a nested query or join table, the evaluation step is skipped. A lookup failure
            // pushes the formula down and a local function keeps it local; otherwise it is pushed
            // down only if no local version exists.
            if (FunctionRegistry2.IsNestedTable(statement))
            {
                try
                {
                    function = resolver.GetRegisteredFunction(columnName, 0);
                }
                catch (Exception)
                {
                    return true;
                }
                if (function != null && !function.IsServerSideFunction())
                {
                    return false;
                }
                return !FunctionRegistry2.HasFunction(resolver, columnName, 1);
            }
            try
            {
                function = resolver.GetRegisteredFunction(columnName, 0);
            }
            catch (Exception)
            {
                return true;
            }
            // A local function is never pushed down, and a server-side aggregate always is.
            if (function != null)
            {
                if (!function.IsServerSideFunction())
                {
                    return false;
                }
                if (function.IsAggregateFunction())
                {
                    return true;
                }
            }
            IQueryEvaluationResult queryEvaluationResult = null;
            try
            {
                // Asks whether the source can execute the whole statement; an evaluation error
                // leaves the result null, which counts as no objection.
                queryEvaluationResult = evaluation.CanExecute(new SQLQuery(new SqlParser(statement), QueryType.Select));
            }
            catch (Exception)
            {
            }
            // The formula stays local when the evaluation lists it among the unsupported elements.
            if (queryEvaluationResult != null && queryEvaluationResult.GetUnsupportedElements() != null && queryEvaluationResult.GetUnsupportedElements().Contains(formula))
            {
                return false;
            }
            // With no local implementation there is no alternative, so the formula is pushed down.
            if (!FunctionRegistry2.HasFunction(resolver, columnName, 1))
            {
                return true;
            }
            // When a local version also exists, pushing down requires every nested formula
            // argument to be pushable as well, checked recursively; arguments that are not
            // formulas do not matter.
            foreach (SqlExpression sqlExpression in formula.GetParameters())
            {
                if (sqlExpression is SqlFormulaColumn && !FunctionRegistry2.CanPushDown(resolver, evaluation, statement, (SqlFormulaColumn)sqlExpression))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool HasFunction(IFunctionResolver resolver, string name, int kind)
        {
            IFunction function = null;
            try
            {
                // Any lookup error counts as the function being absent.
                function = resolver.GetRegisteredFunction(name, kind);
            }
            catch (Exception)
            {
            }
            return function != null;
        }

        private static bool IsNestedTable(SqlStatement statement)
        {
            // A null statement or a null table counts as not nested.
            if (statement != null)
            {
                SqlTable table = statement.GetTable();
                if (table != null && (table.IsNestedQueryTable() || table.IsNestedJoinTable()))
                {
                    return true;
                }
            }
            return false;
        }

        private static IFunction CreateLocalFunction(IFunctionResolver resolver, string name, bool noTable)
        {
            // Name checks ignore case; the aggregate constructors receive true when there is a
            // table.
            if (StringHelper.EqualsIgnoreCase(name, "CAST"))
            {
                return new CastFunction();
            }
            if (StringHelper.EqualsIgnoreCase(name, "CASE"))
            {
                return new CaseFunction();
            }
            if (StringHelper.EqualsIgnoreCase(name, "ISNULL"))
            {
                return new IsNullFunction();
            }
            if (StringHelper.EqualsIgnoreCase(name, "COUNT"))
            {
                return new CountFunction(!noTable);
            }
            if (StringHelper.EqualsIgnoreCase(name, "COUNT_BIG"))
            {
                return new CountBigFunction(!noTable);
            }
            if (StringHelper.EqualsIgnoreCase(name, "SUM"))
            {
                return new SumFunction(!noTable);
            }
            if (StringHelper.EqualsIgnoreCase(name, "AVG"))
            {
                return new AverageFunction(!noTable);
            }
            if (StringHelper.EqualsIgnoreCase(name, "MIN"))
            {
                return new MinFunction(!noTable);
            }
            if (StringHelper.EqualsIgnoreCase(name, "MAX"))
            {
                return new MaxFunction(!noTable);
            }
            // Any other name must be a registered local function; GetRegisteredFunction throws for
            // an unknown one.
            return resolver.GetRegisteredFunction(name, 1);
        }

        private static IFunction CreateServerSideFunction(string name)
        {
            // Fixed names get preset server-side definitions, each with its own constructor
            // arguments.
            if (StringHelper.EqualsIgnoreCase(name, "SUM"))
            {
                return new ServerSideFunction("SUM", -99, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "AVG"))
            {
                return new ServerSideFunction("AVG", -99, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "MIN"))
            {
                return new ServerSideFunction("MIN", -99, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "MAX"))
            {
                return new ServerSideFunction("MAX", -99, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "COUNT"))
            {
                return new ServerSideFunction("COUNT", 11, 0, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "COUNT_BIG"))
            {
                return new ServerSideFunction("COUNT_BIG", 12, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "COUNT_DISTINCT"))
            {
                return new ServerSideFunction("COUNT_DISTINCT", 11, 1, 1, true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "CASE"))
            {
                return new CaseFunction(true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "CAST"))
            {
                return new CastFunction(true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "EXPR"))
            {
                return new ExpressionFunction(true);
            }
            if (StringHelper.EqualsIgnoreCase(name, "ISNULL"))
            {
                return new IsNullFunction(true);
            }
            // Any other name gets a generic server-side function. Its return type is copied from a
            // local function of the same name when that type differs from -99. The local lookup
            // uses the name exactly as passed.
            int dataType = -99;
            if (FunctionRegistry2.localFunctions.ContainsKey(name))
            {
                IFunction function = FunctionRegistry2.localFunctions.Get(name);
                if (function != null && function.GetReturnDataType() != -99)
                {
                    dataType = function.GetReturnDataType();
                }
            }
            return new ServerSideFunction(name, dataType, 0, 255);
        }
    }
}
