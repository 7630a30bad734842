/*
 * Resolves function names used in expressions to ProviderFunction objects and decides where each
 * function call runs, by keeping several name-keyed lookup tables and checking them in a set
 * order. Two static tables hold built-in and provider functions for the whole process. Each
 * instance also has session and user tables, which copies share by reference. The static
 * constructor fills the static tables first. ResolveFunction then asks a parent resolver and falls
 * back to FindFunction. ResolveWithFallback and IsConstantExpression use that lookup, together
 * with the FunctionSupport setting and the table context, to choose a local implementation, a
 * provider descriptor or an error.
 */
using System;
namespace App.Errors
{
    internal sealed class FunctionRegistry : FunctionResolverBase
    {
        /// <summary>
        /// Process-wide table, keyed by upper-case name. It starts with the
        /// FeatureKind.SupportedFunctions entries and also receives globally registered functions
        /// whose Tw() is true.
        /// </summary>
        private static LookupMap<string, ProviderFunction> providerFunctions;
        /// <summary>
        /// Process-wide table taken from FunctionRegistry2.q() and extended with the five fixed
        /// entries in InitializeBuiltins. Globally registered functions whose Tw() is false also go
        /// here.
        /// </summary>
        private static LookupMap<string, ProviderFunction> builtinFunctions;
        /// <summary>
        /// Created on the first RegisterSessionFunction call. The copy constructor and WithScope
        /// hand the same map object to the new registry, so a map shared that way is seen by both
        /// registries.
        /// </summary>
        private LookupMap<string, ProviderFunction> sessionFunctions;
        /// <summary>
        /// Shared by reference in the same way as sessionFunctions. FindFunction consults it only
        /// when userFunctionsEnabled is true and no session entry matched.
        /// </summary>
        private LookupMap<string, ProviderFunction> userFunctions;
        /// <summary>
        /// Built on the first ResolveCall by LoadCompatibleMappings and never rebuilt afterwards.
        /// Its keys and values are stored exactly as parsed, without upper-casing.
        /// </summary>
        private LookupMap<string, string> compatibleMappings;
        /// <summary>
        /// Assigned only by WithScope. A registry built directly by a constructor passes null here
        /// to ResolveWithFallback.
        /// </summary>
        private ResolutionScope scope;
        private ServiceProvider serviceProvider;
        /// <summary>
        /// Taken from the service provider in the constructor. ResolveFunction and
        /// IsFunctionAvailable consult it before any local table.
        /// </summary>
        private FunctionResolverBase parentResolver;
        /// <summary>
        /// Selects the lookup order in FindFunction and the branch in ResolveWithFallback. It is
        /// compared exactly with Equals in one place and through TextUtil.W or RequestHelpers.vF in
        /// others.
        /// </summary>
        private string functionSupport;
        /// <summary>
        /// Runs once, before the first use of the type, so both static tables exist before any
        /// instance or static method reads them.
        /// </summary>
        static FunctionRegistry()
        {
            FunctionRegistry.InitializeBuiltins();
        }
        /// <summary>
        /// Builds a registry that has no session or user functions yet.
        /// </summary>
        public FunctionRegistry(ServiceProvider provider) : this(provider, (FunctionRegistry) null)
        {
        }
        /// <summary>
        /// Starts true for every instance. The copy constructor does not carry this value over, but
        /// WithScope copies it explicitly.
        /// </summary>
        private bool userFunctionsEnabled = true;
        /// <summary>
        /// Copies the source registry's session and user map references rather than their contents,
        /// so a map that already exists is shared with the source. The parent resolver and
        /// functionSupport are always read fresh from the provider.
        /// </summary>
        public FunctionRegistry(ServiceProvider provider, FunctionRegistry source)
        {
            this.serviceProvider = provider;
            this.parentResolver = (FunctionResolverBase) provider.YM(typeof(FunctionResolverBase));
            bool flag = source == null;
            if (!flag)
            {
                this.userFunctions = source.userFunctions;
                this.sessionFunctions = source.sessionFunctions;
            }
            // The value is read for FeatureKind.FunctionSupport, with "WithoutPrecedence" passed
            // as the second argument.
            this.functionSupport = this.serviceProvider.pE(FeatureKind.FunctionSupport, "WithoutPrecedence");
        }
        /// <summary>
        /// This is public and can be called again. Each call assigns a new empty LookupMap to
        /// providerFunctions, so entries added through RegisterGlobalFunction are not kept in the
        /// new map.
        /// </summary>
        public static void InitializeBuiltins()
        {
            FunctionRegistry.builtinFunctions = FunctionRegistry2.q();
            // These fixed built-ins are stored under upper-case keys, matching the upper-case
            // lookups in FindFunction.
            FunctionRegistry.builtinFunctions.j("CASE", (ProviderFunction) new CaseFunction());
            FunctionRegistry.builtinFunctions.j("CAST", (ProviderFunction) new CastFunction());
            FunctionRegistry.builtinFunctions.j("ISNULL", (ProviderFunction) new IsNullFunction());
            FunctionRegistry.builtinFunctions.j("SCOPE_IDENTITY", (ProviderFunction) new ScopeIdentityFunction());
            FunctionRegistry.builtinFunctions.j("SYSTEM_VARIABLE", (ProviderFunction) new SystemVariableFunction());
            FunctionRegistry.providerFunctions = new LookupMap<string, ProviderFunction>();
            // A null array skips the loop entirely and leaves providerFunctions empty.
            string[] array = DataSourceSettings.Options.b(FeatureKind.SupportedFunctions, null);
            int num = 0;
            while (array != null && num < array.Length)
            {
                // Each name is upper-cased, and a name seen earlier is skipped. For example, "sum"
                // and "Sum" produce a single "SUM" entry built by CreateProviderDescriptor("SUM").
                string text = array[num].ToUpper();
                bool flag = !FunctionRegistry.providerFunctions.ContainsKey(text);
                if (flag)
                {
                    FunctionRegistry.providerFunctions.j(text, FunctionRegistry.CreateProviderDescriptor(text));
                }
                num++;
            }
        }
        /// <summary>
        /// Returns a new registry rather than changing this one. Its parent resolver and
        /// functionSupport are re-read from the provider. Its compatibleMappings starts empty and
        /// is reloaded on first use. The session and user maps are the same objects as in this
        /// registry.
        /// </summary>
        public FunctionRegistry WithScope(ResolutionScope newScope)
        {
            FunctionRegistry registry = new FunctionRegistry(this.serviceProvider);
            registry.sessionFunctions = this.sessionFunctions;
            registry.userFunctions = this.userFunctions;
            registry.userFunctionsEnabled = this.userFunctionsEnabled;
            registry.scope = newScope;
            return registry;
        }
        /// <summary>
        /// Static, so the entry is visible to every registry. The key is function.TY() upper-cased.
        /// Functions whose Tw() is true go into providerFunctions, and all others go into
        /// builtinFunctions.
        /// </summary>
        public static void RegisterGlobalFunction(ProviderFunction function)
        {
            string text = (function == null) ? null : function.TY();
            // Nothing is stored when RequestHelpers.wU returns true for the name; for a null
            // function the name passed is null.
            bool flag = !RequestHelpers.wU(text);
            if (flag)
            {
                string text2 = text.ToUpper();
                bool flag2 = function.Tw();
                if (flag2)
                {
                    FunctionRegistry.providerFunctions.j(text2, function);
                }
                else
                {
                    FunctionRegistry.builtinFunctions.j(text2, function);
                }
            }
        }
        /// <summary>
        /// Affects this registry and any registry sharing its session map. The key is upper-cased
        /// so that FindFunction's upper-case lookups find it.
        /// </summary>
        public void RegisterSessionFunction(ProviderFunction function)
        {
            string text = (function == null) ? null : function.TY();
            bool flag = !RequestHelpers.wU(text);
            if (flag)
            {
                string text2 = text.ToUpper();
                // The map is created lazily. A registry copied before this point keeps its own
                // null reference, so it does not see the new map.
                bool flag2 = this.sessionFunctions == null;
                if (flag2)
                {
                    this.sessionFunctions = new LookupMap<string, ProviderFunction>();
                }
                this.sessionFunctions.j(text2, function);
            }
        }
        /// <summary>
        /// Only changes whether FindFunction reads userFunctions. Registered entries stay in place
        /// and are used again once this is re-enabled.
        /// </summary>
        public void SetUserFunctionsEnabled(bool enabled)
        {
            this.userFunctionsEnabled = enabled;
        }
        /// <summary>
        /// The parent resolver wins whenever it returns a non-null function. Otherwise FindFunction
        /// decides, and a null result becomes a ServiceException, so this method never returns
        /// null. Callers that probe for a function wrap it in try/catch for that reason.
        /// </summary>
        public ProviderFunction ResolveFunction(string name, int kind)
        {
            bool flag = this.parentResolver != null;
            if (flag)
            {
                ProviderFunction function = this.parentResolver.ResolveFunction(name, kind);
                flag = (function != null);
                if (flag)
                {
                    return function;
                }
            }
            ProviderFunction function2 = this.FindFunction(name, kind);
            flag = (function2 == null);
            if (flag)
            {
                throw new ServiceException("Functions", ErrorFactory.b("Unknown function: {0}", new object[]
                {
                    name
                }));
            }
            return function2;
        }
        /// <summary>
        /// Maps a call to a configured compatible target and resolves that target as kind 1. It
        /// returns null when the call, or any nested function call among its arguments, has no
        /// mapping, or when the argument count falls outside the target's bounds.
        /// </summary>
        public ProviderFunction ResolveCall(FunctionCallExpression call)
        {
            // Must run before IsCompatibleCall, which reads compatibleMappings without a null
            // check.
            this.LoadCompatibleMappings();
            bool flag = this.IsCompatibleCall(call);
            ProviderFunction result;
            if (flag)
            {
                // The lookup key is call.V() exactly as written, since the mapping keys are stored
                // without upper-casing.
                string key = this.compatibleMappings.y(call.V());
                // This throws, rather than returning null, when the target is unknown.
                ProviderFunction function = this.ResolveFunction(key, 1);
                flag = (function != null);
                if (flag)
                {
                    // The count must lie within function.TO() to function.TA(), inclusive at both
                    // ends. For example, with TO() = 1 and TA() = 2, a call with 3 arguments
                    // yields null, while 1 or 2 arguments return the function.
                    int insertCount = call.G().f();
                    flag = (insertCount >= function.TO() && insertCount <= function.TA());
                    if (!flag)
                    {
                        result = null;
                        return result;
                    }
                }
                result = function;
            }
            else
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Passes the fixed table name "DummyTableName" in place of a real one. This makes the
        /// table-emptiness test in ResolveWithFallback depend only on that string.
        /// </summary>
        public ProviderFunction ResolveTableFunction(FunctionCallExpression call)
        {
            ProviderFunction result = FunctionRegistry.ResolveWithFallback(this, this.serviceProvider.Yu(), "DummyTableName", this.scope, call, this.functionSupport);
            return result;
        }
        /// <summary>
        /// Rejects names that FindFunction(text, 0) already resolves. That check follows kind 0's
        /// order for the current functionSupport, so under "Disable" only the built-in, session and
        /// user tables are checked. Enabled user entries are part of the check.
        /// </summary>
        public void RegisterUserFunction(ProviderFunction function)
        {
            string text = (function == null) ? null : function.TY();
            bool flag = !RequestHelpers.wU(text);
            if (flag)
            {
                string text2 = text.ToUpper();
                bool flag2 = this.FindFunction(text, 0) != null;
                if (flag2)
                {
                    // The message uses the name as given, not the upper-cased key.
                    throw new ServiceException("Functions", ErrorFactory.b("The function '{0}' already exists.", new object[]
                    {
                        text
                    }));
                }
                flag2 = (this.userFunctions == null);
                if (flag2)
                {
                    // Created lazily, so the new map is visible only to this registry unless it is
                    // shared by a later copy or WithScope.
                    this.userFunctions = new LookupMap<string, ProviderFunction>();
                }
                this.userFunctions.j(text2, function);
            }
        }
        /// <summary>
        /// Chooses the function used for a call, based on support and on whether a table is
        /// involved. When support matches "Disable", a local implementation is built. When it
        /// matches "FullFunction" and a table exists or PushdownWithoutTable is set, a kind 2
        /// lookup runs and falls back to a provider descriptor. In all other cases, the kind
        /// depends on IsConstantExpression, and "UnregisteredFunction" allows a generic descriptor
        /// instead of an error.
        /// </summary>
        public static ProviderFunction ResolveWithFallback(FunctionResolverBase resolver, Database database, string tableName, ResolutionScope resolutionScope, FunctionCallExpression call, string support)
        {
            string text = call.V();
            // When the PushdownWithoutTable option is true, the conditions below treat a call that
            // has no table like one that has a table.
            bool flag = DataSourceSettings.Options.a(FeatureKind.PushdownWithoutTable, false);
            bool flag2 = RequestHelpers.wU(tableName);
            ProviderFunction function = null;
            bool flag3 = support == null || !TextUtil.W(support, "Disable");
            ProviderFunction result2;
            if (!flag3)
            {
                // flag2 becomes withoutTable, so the aggregate constructors in CreateLocalFunction
                // receive its negation.
                result2 = FunctionRegistry.CreateLocalFunction(resolver, text, flag2);
            }
            else
            {
                flag3 = (support == null || !TextUtil.W(support, "FullFunction") || (flag2 && !flag));
                if (!flag3)
                {
                    try
                    {
                        // Lookup errors are ignored here, because a descriptor is created anyway
                        // when nothing is found.
                        function = resolver.ResolveFunction(text, 2);
                    }
                    catch (Exception)
                    {
                    }
                    flag3 = (function == null);
                    if (flag3)
                    {
                        function = FunctionRegistry.CreateProviderDescriptor(text);
                    }
                    result2 = function;
                }
                else
                {
                    // A true result selects kind 2 (the provider table) and false selects kind 1
                    // (the built-in table) for the lookup below.
                    bool flag4 = FunctionRegistry.IsConstantExpression(resolver, database, resolutionScope, call);
                    try
                    {
                        function = resolver.ResolveFunction(text, flag4 ? 2 : 1);
                    }
                    catch (Exception)
                    {
                        // The lookup error propagates unchanged unless support matches
                        // "UnregisteredFunction" and either a table exists or PushdownWithoutTable
                        // is set.
                        flag3 = (support == null || !TextUtil.W(support, "UnregisteredFunction") || (flag2 && !flag));
                        if (flag3)
                        {
                            // A bare throw rethrows the original exception with its stack trace
                            // intact.
                            throw;
                        }
                        // The name is upper-cased for the generic descriptor, and the numbers are
                        // passed exactly as they stand.
                        function = new AggregateDescriptor(text.ToUpper(), -99, 0, 1000);
                    }
                    result2 = function;
                }
            }
            return result2;
        }
        /// <summary>
        /// Returns true if the parent resolver reports the function as available. Otherwise, the
        /// function resolved through ResolveWithFallback must be non-null and report Tw() true. Any
        /// exception along that path yields false rather than propagating.
        /// </summary>
        public bool IsFunctionAvailable(string tableName, FunctionCallExpression call)
        {
            bool flag = this.parentResolver != null && this.parentResolver.IsFunctionAvailable(tableName, call);
            bool result2;
            if (flag)
            {
                result2 = true;
            }
            else
            {
                try
                {
                    ProviderFunction function = FunctionRegistry.ResolveWithFallback(this, this.serviceProvider.Yu(), tableName, this.scope, call, this.functionSupport);
                    result2 = (function != null && function.Tw());
                }
                catch (Exception)
                {
                    result2 = false;
                }
            }
            return result2;
        }
        /// <summary>
        /// Looks a name up in the static tables in an order chosen by kind, then falls back to the
        /// session table and, if enabled, the user table. Kind 1 reads only built-ins, kind 2 reads
        /// only provider functions (or synthesises a descriptor under "FullFunction"), and kind 0
        /// reads both. Any other kind goes straight to the session and user fallback.
        /// </summary>
        private ProviderFunction FindFunction(string name, int kind)
        {
            bool flag = !RequestHelpers.wU(name);
            if (!flag)
            {
                // The name is left out of this message, so the error reads "Unknown function: "
                // with nothing after it.
                throw new ServiceException("Functions", ErrorFactory.b("Unknown function: {0}", new object[]
                {
                    ""
                }));
            }
            string text = name.ToUpper();
            if (kind == 1)
            {
                if (FunctionRegistry.builtinFunctions.ContainsKey(text))
                {
                    return FunctionRegistry.builtinFunctions.y(text);
                }
            }
            else if (kind == 2)
            {
                if (FunctionRegistry.providerFunctions.ContainsKey(text))
                {
                    return FunctionRegistry.providerFunctions.y(text);
                }
                if (RequestHelpers.vF("FullFunction", this.functionSupport))
                {
                    // The descriptor receives the name as passed, not the upper-cased text.
                    return FunctionRegistry.CreateProviderDescriptor(name);
                }
            }
            else if (kind == 0)
            {
                // Equals is an exact, case-sensitive comparison here, unlike the TextUtil.W and vF
                // checks used on the same setting elsewhere.
                if (this.functionSupport.Equals("WithoutPrecedence"))
                {
                    if (FunctionRegistry.builtinFunctions.ContainsKey(text))
                    {
                        return FunctionRegistry.builtinFunctions.y(text);
                    }
                    if (FunctionRegistry.providerFunctions.ContainsKey(text))
                    {
                        return FunctionRegistry.providerFunctions.y(text);
                    }
                }
                else if (this.functionSupport.Equals("Disable"))
                {
                    if (FunctionRegistry.builtinFunctions.ContainsKey(text))
                    {
                        return FunctionRegistry.builtinFunctions.y(text);
                    }
                }
                else
                {
                    if (FunctionRegistry.providerFunctions.ContainsKey(text))
                    {
                        return FunctionRegistry.providerFunctions.y(text);
                    }
                    if (FunctionRegistry.builtinFunctions.ContainsKey(text))
                    {
                        return FunctionRegistry.builtinFunctions.y(text);
                    }
                }
            }
            // Reached when the static tables have no match. Session entries take priority over
            // user entries that have the same name.
            ProviderFunction function = null;
            flag = (this.sessionFunctions != null && this.sessionFunctions.ContainsKey(text));
            if (flag)
            {
                function = this.sessionFunctions.y(text);
            }
            flag = (function == null && this.userFunctionsEnabled && this.userFunctions != null && this.userFunctions.ContainsKey(text));
            if (flag)
            {
                function = this.userFunctions.y(text);
            }
            // For kind 1 requests, a session or user function whose Tw() is true is hidden and
            // returned as null.
            flag = (function != null && kind == 1 && function.Tw());
            if (flag)
            {
                return null;
            }
            return function;
        }
        /// <summary>
        /// Parses each FeatureKind.CompatibleFunctionMapping entry as a name, "=", and a target
        /// name. Pairs in which either side is rejected by RequestHelpers.wU are skipped.
        /// </summary>
        private void LoadCompatibleMappings()
        {
            bool flag = this.compatibleMappings != null;
            if (!flag)
            {
                // The map is assigned before parsing starts. If an entry fails, the partly filled
                // map stays in place, and later calls skip loading because the field is no longer
                // null.
                this.compatibleMappings = new LookupMap<string, string>();
                string[] array = this.serviceProvider.ps(FeatureKind.CompatibleFunctionMapping, null);
                flag = (array != null);
                if (flag)
                {
                    string[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        string source = array2[i];
                        MappingParser parser = new MappingParser(source);
                        try
                        {
                            string functionName = parser.G().D;
                            parser.W("=");
                            string targetName = parser.G().D;
                            // A false result from parser.b() after the target rejects the whole
                            // configuration.
                            flag = parser.b();
                            if (!flag)
                            {
                                throw new ServiceException("ParseCompatibleFunction", "The CompatibleFunctionMapping config is invalid!");
                            }
                            flag = (!RequestHelpers.wU(functionName) && !RequestHelpers.wU(targetName));
                            if (flag)
                            {
                                this.compatibleMappings.j(functionName, targetName);
                            }
                        }
                        catch (Exception e)
                        {
                            // Every failure, the ServiceException just above included, is wrapped
                            // in a new ServiceException with an empty first argument and the
                            // original exception attached.
                            throw new ServiceException("", RequestHelpers.Ah(e), e);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Requires the call's name and, recursively, the name of every argument that is itself a
        /// function call to be mapping keys. Arguments that are not calls are not checked. For
        /// example, F(G(x), 1) passes only if both F and G are keys.
        /// </summary>
        private bool IsCompatibleCall(FunctionCallExpression call)
        {
            bool flag = !this.compatibleMappings.ContainsKey(call.V());
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                NodeList<ExpressionNode> arguments = call.G();
                int i = 0;
                while (i < arguments.f())
                {
                    ExpressionNode node = arguments.W(i);
                    flag = (node is FunctionCallExpression);
                    if (flag)
                    {
                        flag = !this.IsCompatibleCall((FunctionCallExpression) node);
                        if (flag)
                        {
                            result = false;
                            return result;
                        }
                    }
                    i++;
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Decides whether a call is resolved against provider functions (true) or built-ins
        /// (false) in ResolveWithFallback. It returns true when resolution fails, and false when
        /// the function's Tw() is false. It returns true outright when TX() is true. In other cases
        /// it checks the table projection, the arguments and any nested calls.
        /// </summary>
        public static bool IsConstantExpression(FunctionResolverBase resolver, Database database, ResolutionScope resolutionScope, FunctionCallExpression call)
        {
            string text = call.V();
            ProviderFunction function = null;
            try
            {
                function = resolver.ResolveFunction(text, 0);
            }
            catch (Exception)
            {
                // An unresolvable name counts as true, so the caller then tries a kind 2 lookup.
                bool result = true;
                return result;
            }
            bool flag = function != null;
            bool result2;
            if (flag)
            {
                flag = !function.Tw();
                if (flag)
                {
                    result2 = false;
                }
                else
                {
                    flag = function.TX();
                    if (flag)
                    {
                        result2 = true;
                    }
                    else
                    {
                        TableResult tableResult = null;
                        try
                        {
                            // The scope is looked up with a count of 1. Failures are ignored and
                            // handled as if no projection were available.
                            tableResult = database.TJ(new TableLookupRequest(new Candidate(resolutionScope), 1));
                        }
                        catch (Exception)
                        {
                        }
                        ResultList<object> projection = (tableResult != null && tableResult.OY() != null) ? tableResult.OY() : null;
                        flag = (projection != null);
                        if (flag)
                        {
                            // If the call itself already appears in the projection, the result is
                            // false.
                            flag = projection.Contains(call);
                            if (flag)
                            {
                                result2 = false;
                                return result2;
                            }
                        }
                        // The argument checks apply only when a built-in (kind 1) with this name
                        // exists. Otherwise the result is true.
                        flag = FunctionRegistry.FunctionExists(resolver, text, 1);
                        if (flag)
                        {
                            flag = FunctionRegistry.HasNonPushableArguments(resolver, call, projection);
                            if (flag)
                            {
                                result2 = false;
                                return result2;
                            }
                            NodeEnumerator<ExpressionNode> enumerator = call.G().i();
                            try
                            {
                                while (enumerator.MoveNext())
                                {
                                    ExpressionNode current = enumerator.Current;
                                    // Recurses into nested calls. A single nested call that yields
                                    // false makes the whole call false.
                                    flag = (current is FunctionCallExpression && !FunctionRegistry.IsConstantExpression(resolver, database, resolutionScope, (FunctionCallExpression) current));
                                    if (flag)
                                    {
                                        result2 = false;
                                        return result2;
                                    }
                                }
                            }
                            finally
                            {
                                // The enumerator is disposed even when the loop returns early.
                                if (enumerator != null)
                                {
                                    ((IDisposable) enumerator).Dispose();
                                }
                            }
                        }
                        result2 = true;
                    }
                }
            }
            else
            {
                result2 = true;
            }
            return result2;
        }
        /// <summary>
        /// Returns true as soon as one of three things happens. A nested call's function has TX()
        /// true, a column reference's c() value differs (by vF) from the first one seen, or a
        /// column matches the c() of a ColumnExpression in the projection. Otherwise it returns
        /// false.
        /// </summary>
        private static bool HasNonPushableArguments(FunctionResolverBase resolver, FunctionCallExpression call, ResultList<object> projection)
        {
            string text = null;
            NodeList<ExpressionNode> arguments = call.G();
            int i = 0;
            while (i < arguments.f())
            {
                ExpressionNode node = arguments.W(i);
                bool flag = node is FunctionCallExpression;
                bool result;
                if (flag)
                {
                    string text2 = ((FunctionCallExpression) node).V();
                    flag = FunctionRegistry.IsConstantFunction(resolver, text2);
                    if (flag)
                    {
                        result = true;
                        return result;
                    }
                }
                else
                {
                    flag = (node is ColumnReferenceExpression);
                    if (flag)
                    {
                        ColumnReferenceExpression reference = (ColumnReferenceExpression) node;
                        ColumnSpec column = reference.XY();
                        flag = (column != null);
                        if (flag)
                        {
                            // The first column's c() value is remembered, and each later column is
                            // compared with it. For example, with arguments whose c() values are
                            // "a" and "b", the second argument returns true.
                            flag = (text != null);
                            if (flag)
                            {
                                flag = RequestHelpers.vF(text, column.c());
                                if (!flag)
                                {
                                    result = true;
                                    return result;
                                }
                            }
                            else
                            {
                                text = column.c();
                            }
                        }
                        // This test runs for every column reference with a column, including the
                        // first one.
                        flag = (projection != null && column != null);
                        if (flag)
                        {
                            for (int j = 0; j < projection.m(); j++)
                            {
                                flag = (projection.XC(j) is ColumnExpression);
                                if (flag)
                                {
                                    ColumnExpression columnExpression = (ColumnExpression) projection.XC(j);
                                    flag = !RequestHelpers.vF(column.c(), columnExpression.G().c());
                                    if (!flag)
                                    {
                                        result = true;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
                i++;
            }
            return false;
        }
        /// <summary>
        /// Lookup errors are ignored. Only a resolved function with TX() true counts.
        /// </summary>
        private static bool IsConstantFunction(FunctionResolverBase resolver, string name)
        {
            ProviderFunction function = null;
            try
            {
                function = resolver.ResolveFunction(name, 0);
            }
            catch (Exception)
            {
            }
            return function != null && function.TX();
        }
        /// <summary>
        /// Swallowing the exception turns ResolveFunction's throw for unknown names into false.
        /// </summary>
        private static bool FunctionExists(FunctionResolverBase resolver, string name, int kind)
        {
            ProviderFunction function = null;
            try
            {
                function = resolver.ResolveFunction(name, kind);
            }
            catch (Exception)
            {
            }
            bool result;
            if (function != null)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Builds a local implementation for the names matched by TextUtil.W below. The aggregate
        /// functions receive !withoutTable. Any other name is resolved as kind 1, which throws when
        /// it is unknown.
        /// </summary>
        private static ProviderFunction CreateLocalFunction(FunctionResolverBase resolver, string name, bool withoutTable)
        {
            bool flag = TextUtil.W(name, "CAST");
            ProviderFunction result;
            if (flag)
            {
                result = new CastFunction();
            }
            else
            {
                flag = TextUtil.W(name, "CASE");
                if (flag)
                {
                    result = new CaseFunction();
                }
                else
                {
                    flag = TextUtil.W(name, "ISNULL");
                    if (flag)
                    {
                        result = new IsNullFunction();
                    }
                    else
                    {
                        flag = TextUtil.W(name, "COUNT");
                        if (flag)
                        {
                            result = new CountFunction(!withoutTable);
                        }
                        else
                        {
                            flag = TextUtil.W(name, "COUNT_BIG");
                            if (flag)
                            {
                                result = new CountBigFunction(!withoutTable);
                            }
                            else
                            {
                                flag = TextUtil.W(name, "SUM");
                                if (flag)
                                {
                                    result = new SumFunction(!withoutTable);
                                }
                                else
                                {
                                    flag = TextUtil.W(name, "AVG");
                                    if (flag)
                                    {
                                        result = new AvgFunction(!withoutTable);
                                    }
                                    else
                                    {
                                        flag = TextUtil.W(name, "MIN");
                                        if (flag)
                                        {
                                            result = new MinFunction(!withoutTable);
                                        }
                                        else
                                        {
                                            flag = TextUtil.W(name, "MAX");
                                            if (flag)
                                            {
                                                result = new MaxFunction(!withoutTable);
                                            }
                                            else
                                            {
                                                result = resolver.ResolveFunction(name, 1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Builds fixed descriptors for the aggregates and for CASE, CAST, EXPR and ISNULL, passing
        /// the numbers exactly as they stand. Any other name gets a generic descriptor that copies
        /// TT() from a built-in of the same name when that value is not -99.
        /// </summary>
        private static ProviderFunction CreateProviderDescriptor(string name)
        {
            bool flag = TextUtil.W(name, "SUM");
            ProviderFunction result;
            if (flag)
            {
                result = new AggregateDescriptor("SUM", -99, 1, 1, true);
            }
            else
            {
                flag = TextUtil.W(name, "AVG");
                if (flag)
                {
                    result = new AggregateDescriptor("AVG", -99, 1, 1, true);
                }
                else
                {
                    flag = TextUtil.W(name, "MIN");
                    if (flag)
                    {
                        result = new AggregateDescriptor("MIN", -99, 1, 1, true);
                    }
                    else
                    {
                        flag = TextUtil.W(name, "MAX");
                        if (flag)
                        {
                            result = new AggregateDescriptor("MAX", -99, 1, 1, true);
                        }
                        else
                        {
                            flag = TextUtil.W(name, "COUNT");
                            if (flag)
                            {
                                result = new AggregateDescriptor("COUNT", 11, 0, 1, true);
                            }
                            else
                            {
                                flag = TextUtil.W(name, "COUNT_BIG");
                                if (flag)
                                {
                                    result = new AggregateDescriptor("COUNT_BIG", 12, 1, 1, true);
                                }
                                else
                                {
                                    flag = TextUtil.W(name, "COUNT_DISTINCT");
                                    if (flag)
                                    {
                                        result = new AggregateDescriptor("COUNT_DISTINCT", 11, 1, 1, true);
                                    }
                                    else
                                    {
                                        flag = TextUtil.W(name, "CASE");
                                        if (flag)
                                        {
                                            result = new CaseFunction(true);
                                        }
                                        else
                                        {
                                            flag = TextUtil.W(name, "CAST");
                                            if (flag)
                                            {
                                                result = new CastFunction(true);
                                            }
                                            else
                                            {
                                                flag = TextUtil.W(name, "EXPR");
                                                if (flag)
                                                {
                                                    result = new ExprFunction(true);
                                                }
                                                else
                                                {
                                                    flag = TextUtil.W(name, "ISNULL");
                                                    if (flag)
                                                    {
                                                        result = new IsNullFunction(true);
                                                    }
                                                    else
                                                    {
                                                        int num = -99;
                                                        // This lookup uses the name as passed. The keys
                                                        // added to builtinFunctions in this class are
                                                        // upper-case, so a name in another case keeps num at
                                                        // -99.
                                                        flag = FunctionRegistry.builtinFunctions.ContainsKey(name);
                                                        if (flag)
                                                        {
                                                            ProviderFunction function = FunctionRegistry.builtinFunctions.y(name);
                                                            flag = (function != null && function.TT() != -99);
                                                            if (flag)
                                                            {
                                                                num = function.TT();
                                                            }
                                                        }
                                                        result = new AggregateDescriptor(name, num, 0, 255);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
