/*
 * Resolves operation names to the types that implement them through one shared instance. The first
 * lookup fills a static name-to-type table between two paired calls, checking the table before and
 * again after the first call. Each lookup first tries the name combined with a decoded string,
 * then the bare name. Each attempt checks the provider's known operations, then the built-in
 * table, then the known formatters.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
    internal sealed class OperationRegistry : MIRORELKnownOperations
    {
        private static MIRORELKnownOperations instance;
        /// <summary>
        /// Static and shared by every lookup; it stays null until the first GetOperation call fills
        /// it.
        /// </summary>
        private static JavaHashtable<String, Type> operations;

        private OperationRegistry()
        {
        }

        public static MIRORELKnownOperations GetInstance()
        {
            // Created on the first call and returned unchanged afterwards.
            return instance == null ? instance = new OperationRegistry() : instance;
        }

        public Type GetOperation(String name)
        {
            if (operations == null)
            {
                // Captured before the call below so the finally block passes the same object back.
                object syncRoot = instance;
                QueryParser3.Release<object>(instance, 521, 557);
                try
                {
                    // Checked again after the call above, so the table is only built while still
                    // unset.
                    if (operations == null)
                    {
                        operations = new JavaHashtable<String, Type>();
                        operations.Put(MIMEPart.DecodeString(null, 3, 'µ', 278976481), typeof(QueryPseudoTable));
                        operations.Put(ConnectionOption.DecodeString(11, 1116036938, 1), typeof(NonQueryPseudoTable));
                        operations.Put(StringResolver.DecodeString(5L, null, 994176925, 4), typeof(SchemaPseudoTable));
                        operations.Put(TDS_Token.DecodeCachedString(typeof(HandlerRegistry.ServerHandler), 3, 1094179886), typeof(FtpPseudoTable));
                        operations.Put(ResponseParser.DecodeStringFromTable(2, 851939427, 'ô'), typeof(SqlQueryOperation));
                        operations.Put(MIMEPart.DecodeString(null, 4, '\u001F', 278976453), typeof(FileExportOperation));
                        operations.Put(ConnectionOption.DecodeString(7, 1116037013, 3), typeof(TableSyncOperation));
                    }
                }
                finally
                {
                    // Runs even if a Put throws, pairing with the call before the try.
                    QueryParser3.Release<object>(syncRoot as MIRORELKnownOperations, 558, 523);
                }
            }

            Type type = null;
            // A name that already starts with the decoded string skips the combined lookup.
            // Otherwise the combined name wins, and the bare name is tried only when that lookup
            // yields null.
            if (!Utilities.StartsWith(name, ResponseParser.DecodeStringFromTable(3, 851939333, '\u0017'), true))
            {
                type = FindOperation(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(5, 851939331, '\u0007'), name, 326, 336));
            }
            if (type == null)
            {
                type = FindOperation(name);
            }
            return type;
        }

        /// <summary>
        /// Provider entries take precedence over the built-in table, and formatters come last. The
        /// cast gives null for a value that is not a Type.
        /// </summary>
        private static Type FindOperation(string name)
        {
            if (ShellChannel.ContainsKeyOf<Hashtable, object>(ProviderOptions.KnownOperations, name, 838, 852))
            {
                return ProviderOptions.KnownOperations.Get(name) as Type;
            }
            if (ShellChannel.ContainsKeyOf<Hashtable, object>(operations, name, 460, 478))
            {
                return operations.Get(name) as Type;
            }
            return ProviderKnownFormatters.GetKnownFormatter(name) as Type;
        }

        public object GetScript(string name)
        {
            // Returns null for every name.
            return null;
        }

        static OperationRegistry()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
