namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Reflection;
    using MelmeTro;

    /// <summary>
    /// Resolves named plug-ins (operations, formatters, item formatters, feed formatters, session
    /// hosts) through the context's dispatcher, and caches method lookups in a table shared by all
    /// instances.
    /// </summary>
    internal sealed class OperationResolver2
    {
        private static object SyncRoot;
        private static Hashtable MethodCache;

        /// <summary>
        /// The resource resolver is registered once, before any lookup through this class.
        /// </summary>
        static OperationResolver2()
        {
            QueryNormalizer2.RegisterResourceResolver();
            SyncRoot = new object();
            MethodCache = new Hashtable();
        }

        public OperationResolver2()
        {
        }

        public MelmeTro.MIRORELOperation GetOperation(string name, FeedContext context)
        {
            object found = this.ResolveItem(name, 1, context);
            if (found == null)
            {
                throw new MelmeTro.MIRORELException(DaemonDataSourceFactory.ResolveName('\u0091', 8, 1485117137, typeof(TraceFilterSet)), ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.EXTRACT), 6, 1094128014), name, ResponseParser.DecodeStringFromTable(1, 851925604, '\u00AC'), '\u02BC', 726));
            }
            return (MelmeTro.MIRORELOperation) found;
        }

        public MelmeTro.MIRORELFormatter GetFormatter(string name, FeedContext context)
        {
            object found = this.ResolveItem(name, 2, context);
            if (found == null)
            {
                throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(1, 851925516, '\u00AE'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(6, 333545945, '\u00A8'), name, ResponseParser.DecodeStringFromTable(7, 851925602, '\u00CD'), '\u03DB', 945));
            }
            return (MelmeTro.MIRORELFormatter) found;
        }

        public MelmeTro.MIRORELItemFormatter GetItemFormatter(string name, FeedContext context)
        {
            object found = this.ResolveItem(name, 3, context);
            if (found == null)
            {
                throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(2, 851925519, '\u00C9'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(6, 333545945, '3'), name, ResponseParser.DecodeStringFromTable(7, 851925602, '\u0099'), '\u001B', 113));
            }
            return (MelmeTro.MIRORELItemFormatter) found;
        }

        public MelmeTro.MIRORELFeedFormatter GetFeedFormatter(string name, FeedContext context)
        {
            object found = this.ResolveItem(name, 4, context);
            if (found == null)
            {
                throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(5, 851925512, 'u'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(0, 333545951, '\u00F3'), name, ResponseParser.DecodeStringFromTable(8, 851925613, '\u0094'), '\u00C4', 174));
            }
            return (MelmeTro.MIRORELFeedFormatter) found;
        }

        /// <summary>
        /// Custom formatters are resolved by the exact name only. The exception covers a missing
        /// resolver or type, but a created object that is not an ISessionHost comes back as null
        /// rather than throwing.
        /// </summary>
        public ISessionHost GetCustomFormatter(string name, FeedContext context)
        {
            MethodResolver resolver = context.GetOutputState().DispatchWithIndex(name, 5);
            if (resolver == null || resolver.TargetType == null)
            {
                throw new MelmeTro.MIRORELException(StringResolver.DecodeString(2L, null, 994139683, 4), ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 8, 675227483), name, ResponseParser.DecodeStringFromTable(4, 851925601, '\u0008'), '\u020F', 613));
            }
            return this.CreateFromResolver(resolver, 5) as ISessionHost;
        }

        /// <summary>
        /// Finds a method on the resolved operation type by name and argument count. The cache key
        /// is built from the name, the method name and the number of argument types, not the types
        /// themselves. Overloads with the same count therefore share one cache entry, and whichever
        /// is stored first is returned for all of them.
        /// </summary>
        public MethodInfo ResolveMethod(string name, string methodName, string[] argTypes, FeedContext context)
        {
            string cacheKey = ArrayJoiner.JoinValues(new object[] {
                name,
                TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnFormulaRewriter), 3, 1094158637),
                methodName,
                ResponseParser.DecodeStringFromTable(2, 851956692, '$'),
                argTypes == null ? 0 : argTypes.Length
            }, '\u037D', '\u0317');

            // Only the cache check is done under the lock. Resolution runs outside it, so two
            // threads that miss at the same time both resolve, and the last write wins. This is
            // harmless because both store a method found for the same key.
            object syncRoot = SyncRoot;
            QueryParser3.Release<object>(syncRoot, 176, 148);
            try
            {
                if (ShellChannel.ContainsKeyOf<Hashtable, object>(MethodCache, cacheKey, 220, 206))
                {
                    return (MethodInfo) BigNumber3.LookupValue<Hashtable, object>(MethodCache, cacheKey, 558, 540);
                }
            }
            finally
            {
                QueryParser3.Release<object>(syncRoot, 802, 775);
            }

            // Method lookup resolves the name as kind 1, the operation kind, without the name
            // variants that ResolveItem tries.
            MethodResolver resolver = context.GetOutputState().DispatchWithIndex(name, 1);
            if (resolver == null || resolver.TargetType == null)
            {
                throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(SegmentedPayload), 5, 1094128059), ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\u001C', 2, 1485117124, typeof(MelmeTro.core.SQLBrokerPrivilegeInfo)), name, ResponseParser.DecodeStringFromTable(4, 851925601, 'I'), '\u0281', 747));
            }

            MethodInfo method = resolver.FindMethod(methodName, argTypes) as MethodInfo;
            if (method == null)
            {
                throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(NormalizingQueryVisitor), 3, 1094128061), ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(6L, null, 994139725, 7), methodName, ResponseParser.DecodeStringFromTable(8, 851925613, 'd'), '\u00E9', 131));
            }

            // Failed lookups throw before this point, so the cache never holds null and a cached
            // hit can be returned without a further check.
            lock (SyncRoot)
            {
                MethodCache[cacheKey] = method;
            }
            return method;
        }

        /// <summary>
        /// Tries name variants in a fixed order and returns the first instance of the requested
        /// kind. The prefixed base name comes first, then the plain base name, so a prefixed
        /// registration wins over a bare one with the same name. Returns null when every variant
        /// fails, and each caller turns that into an exception.
        /// </summary>
        private object ResolveItem(string name, int kind, FeedContext context)
        {
            IQueryDispatcher dispatcher = context.GetOutputState();
            // Falls back to the full name when no base part can be taken from it.
            string baseName = ConfigParser.SubstringFromStart(name);
            if (baseName == null)
            {
                baseName = name;
            }

            object found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0086', 278929044), baseName, 471, 449), kind), kind);
            if (found != null)
            {
                return found;
            }

            found = this.CreateFromResolver(dispatcher.DispatchWithIndex(baseName, kind), kind);
            if (found != null)
            {
                return found;
            }

            // Only the three formatter kinds get the extra variants. Operations (kind 1) stop
            // after the first two tries.
            if (kind == 2 || kind == 3 || kind == 4)
            {
                found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991531182, 'k', 0), baseName, 608, 630), kind), kind);
                if (found == null)
                {
                    found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991531182, '{', 0), nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText<string>(baseName, 326, 323), 704, 726), kind), kind);
                }
                if (found == null)
                {
                    // This variant uses the full name rather than the base name, so any part that
                    // the base name dropped is included again.
                    found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991531176, '\u00F1', 6), nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText<string>(name, 512, 517), 217, 207), kind), kind);
                }

                // These branches run only when the shared formatter variants all failed. Item
                // formatters and feed formatters each add their own prefixed variants.
                if (found == null && kind == 3)
                {
                    found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675227505), baseName, 1014, 992), kind), kind);
                    if (found == null)
                    {
                        found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 6, 675227506), nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText<string>(baseName, 94, 91), 179, 165), kind), kind);
                    }
                    if (found == null)
                    {
                        // The kind value, which is always 3 here, is passed as an argument to the
                        // prefix helper.
                        found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(kind, 4, 675227504), nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText<string>(name, 410, 415), 712, 734), kind), kind);
                    }
                }
                else if (found == null && kind == 4)
                {
                    found = this.CreateFromResolver(dispatcher.DispatchWithIndex(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(kind, 6, 675227499), baseName, 786, 772), kind), kind);
                    if (found == null)
                    {
                        found = this.CreateFromResolver(dispatcher.DispatchWithIndex(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675227496) + nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText<string>(baseName, 796, 793), kind), kind);
                    }
                    if (found == null)
                    {
                        found = this.CreateFromResolver(dispatcher.DispatchWithIndex(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675227500) + name.ToLowerInvariant(), kind), kind);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Returns null when there is no resolver, no target type, creation yields nothing, or the
        /// instance is of another kind. A name that resolves to the wrong kind therefore counts as
        /// not found, and the next name variant is tried.
        /// </summary>
        private object CreateFromResolver(MethodResolver resolver, int kind)
        {
            if (resolver == null)
            {
                return null;
            }

            object instance = null;
            if (resolver.TargetType != null)
            {
                instance = MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(resolver.TargetType, 223, 238);
            }
            if (instance == null || this.GetKind(instance) != kind)
            {
                return null;
            }
            return instance;
        }

        /// <summary>
        /// Maps an instance to its kind code: 1 operation, 2 formatter, 3 item formatter, 4 feed
        /// formatter, 5 session host, -1 none. The feed formatter test comes before the item
        /// formatter test, so an object matching both types reports 4. Changing this order changes
        /// which lookups accept such a type.
        /// </summary>
        private int GetKind(object item)
        {
            if (item is MelmeTro.MIRORELOperation)
            {
                return 1;
            }
            if (item is MelmeTro.MIRORELFormatter)
            {
                return 2;
            }
            if (item is MelmeTro.MIRORELFeedFormatter)
            {
                return 4;
            }
            if (item is MelmeTro.MIRORELItemFormatter)
            {
                return 3;
            }
            if (item is ISessionHost)
            {
                return 5;
            }
            return -1;
        }
    }
}
