/*
 * Provides helpers for getting ADO.NET provider factories and reading ODBC data source settings. A
 * factory comes from a provider name, from the shared ODBC factory, or from an assembly located
 * from a path; in that last case a type named after a segment of the file name is created. Data
 * source names come from running a fixed command through a factory's connection, and one data
 * source's stored settings are copied into a DbConnectionStringBuilder. NamesMatchIgnoreCase and
 * TryFindInCollection compare names while skipping characters that a classifier flags. The static
 * constructor makes its one registration call before any static member runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using TDS.Core;
using MelmeTro.core;
using MelmeTro.Formatters;
using EvdeFen.Sql;
using EvdeFen.Functions;
using Community.CsharpSqlite.SQLiteClient;
using execmodel;
using nsoftware.IPWorks;
namespace DataAccess
{
    /// <summary>
    /// Has no instance members, so all work goes through static calls; the nested ScratchBuffer is
    /// the only type meant to carry data.
    /// </summary>
    internal sealed class ProviderFactoryHelper
    {
        /// <summary>
        /// Runs once, before the first access to any static member, so the registration always
        /// happens before any helper below is used.
        /// </summary>
        static ProviderFactoryHelper()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public static DbProviderFactory GetFactoryFromName(string providerName)
        {
            // An explicit cast passes null through, but throws InvalidCastException if the
            // returned object is some other non-null type.
            object obj = MetadataProvider.GetProviderFactory<string>(providerName, 410, 389);
            return (DbProviderFactory)obj;
        }

        public static DbProviderFactory GetOdbcFactory()
        {
            // Returns the OdbcFactory singleton, so every call hands back the same instance.
            object obj = OdbcFactory.Instance;
            return (DbProviderFactory)obj;
        }

        /// <summary>
        /// A null path comes back as null, and a path whose selected part does not equal the fixed
        /// text comes back unchanged.
        /// </summary>
        public static string ResolveConfigPath(string path)
        {
            if (path == null)
            {
                return path;
            }
            string directory = VersionedData.SelectPathPart<string>(path, '\t', 'N');
            if (!StringMatcher2.TextEquals<string, string>(directory, ResponseParser.DecodeStringAlternate(2, 333533353, 'ª'), '˃', 'ʢ'))
            {
                return path;
            }
            // Only the last segment of the input, taken by Path.GetFileName, is kept; it is joined
            // onto the part selected from the first selected part.
            object obj = Path.Combine(VersionedData.SelectPathPart<string>(directory, 'Ǻ', 'ƽ'), Path.GetFileName(path));
            return obj as string;
        }

        /// <summary>
        /// Returns null if no provider name can be taken from the file name, the assembly fails to
        /// load, or the type cannot be resolved.
        /// </summary>
        public static DbProviderFactory LoadFactoryFromAssembly(string assemblyPath)
        {
            object result = null;
            string fileName = MelmeTro.core.Utilities.GetFilename(assemblyPath);
            string baseName = (string)CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(fileName, ECertMgr.DecodeText(7, 7, 675253191), MIMEPart.DecodeText(null, 0, 'Í', 278940930), 579, 582);
            string assemblyFile = (string)SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.Utilities.GetDirectory(assemblyPath), Path.DirectorySeparatorChar, baseName, 313, 302);
            // The provider name comes from the rewritten base name, not from the file name as
            // given, so the replacement step decides which segment is found.
            string providerName = GetProviderName(baseName);
            if (providerName != null)
            {
                string typeName = BuildFactoryTypeName(providerName);
                Assembly assembly = RemoveReferencedAlias.LoadAssembly<string>(assemblyFile, 317, 'ĉ') as Assembly;
                if (assembly != null)
                {
                    Type factoryType = LineDecodingStream.ResolveType<string, Assembly>(assembly, typeName, 920, 'Ό') as Type;
                    if (factoryType != null)
                    {
                        // The cast throws if the created object is not a DbProviderFactory, rather
                        // than leaving the result null.
                        result = (DbProviderFactory)CustomizedSchemaDataContext.CreateInstance<Type>(factoryType, 363, 346);
                    }
                }
            }

            return result as DbProviderFactory;
        }

        /// <summary>
        /// Both inputs are upper-cased first; then two cursors walk the strings, skipping flagged
        /// characters on each side on their own, so the strings may differ in where those
        /// characters appear.
        /// </summary>
        public static bool NamesMatchIgnoreCase(string first, string second)
        {
            // Null on either side gives false, even when both are null.
            if (first == null || second == null)
            {
                return false;
            }
            first = UPPER.ToUpperText<string>(first, 1004, 940);
            second = UPPER.ToUpperText<string>(second, 923, 987);
            int firstIndex = 0;
            int secondIndex = 0;
            int firstLength = ExistsExecutor.GetTextLength<string>(first, 'Ɖ', 'ƽ');
            int secondLength = ExistsExecutor.GetTextLength<string>(second, 'ɽ', 'ɉ');
            while (firstIndex < firstLength && secondIndex < secondLength)
            {
                char c = SqlMergeUpdateSpec.GetCharAt<string>(first, firstIndex, 'ď', 353);
                char c2 = SqlMergeUpdateSpec.GetCharAt<string>(second, secondIndex, 'Ǌ', 420);
                // The classifier is checked before the letter and digit tests, so a flagged
                // character is skipped whatever it is; only one cursor moves per pass, and the
                // first string is checked first.
                if (TDS_ENVCHANGE.ClassifyCharacter(c, 779, '̚'))
                {
                    firstIndex++;
                    continue;
                }
                if (TDS_ENVCHANGE.ClassifyCharacter(c2, 370, 'ţ'))
                {
                    secondIndex++;
                    continue;
                }
                if (SyncBlock.IsLetter(c, 866, '͆') && SyncBlock.IsLetter(c2, 568, 'Ȝ'))
                {
                    // A letter pair that differs gets a second, per-character invariant
                    // upper-casing. Any break leaves both cursors on unflagged characters, so the
                    // trailing loops cannot move them and the result is false.
                    if (c != c2)
                    {
                        c = SerializedLoader.ToUpperInvariantChar(c, 857, '̘');
                        c2 = SerializedLoader.ToUpperInvariantChar(c2, 439, 'Ƕ');
                        if (c != c2)
                        {
                            break;
                        }
                    }
                    firstIndex++;
                    secondIndex++;
                }
                else if (SqlTextVisitor.IsDigitFlag(c, 851, 853) && SqlTextVisitor.IsDigitFlag(c2, 156, 154) && c == c2)
                {
                    // Digits must be identical; a letter paired with a digit, or any other
                    // unflagged character, ends the scan.
                    firstIndex++;
                    secondIndex++;
                }
                else
                {
                    break;
                }
            }
            // The main loop stops once either string is used up, so flagged characters left at the
            // end of the other string are consumed here. A strict prefix still fails: comparing
            // "AB" with "ABC" ends with secondIndex 2 of 3, unless the leftover character is one
            // the classifier flags.
            while (firstIndex < firstLength && TDS_ENVCHANGE.ClassifyCharacter(SqlMergeUpdateSpec.GetCharAt<string>(first, firstIndex, 'ď', 353), 779, '̚'))
            {
                firstIndex++;
            }
            while (secondIndex < secondLength && TDS_ENVCHANGE.ClassifyCharacter(SqlMergeUpdateSpec.GetCharAt<string>(second, secondIndex, 'Ǌ', 420), 370, 'ţ'))
            {
                secondIndex++;
            }
            return firstIndex == firstLength && secondIndex == secondLength;
        }

        /// <summary>
        /// A linear scan that returns the first match in enumeration order; match is left untouched
        /// when nothing matches. Non-string elements throw on the cast, and null elements never
        /// match.
        /// </summary>
        public static bool TryFindInCollection(ICollection names, string name, ref string match)
        {
            IEnumerator enumerator = names.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object obj = (string)enumerator.Current;
                    if (NamesMatchIgnoreCase(obj as string, name))
                    {
                        match = (obj as string);
                        return true;
                    }
                }
            }
            finally
            {
                // Disposes the enumerator the way foreach would, including when the loop returns
                // early.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Rows are read as a name in column 0 and a kind in column 1, and a name is kept only when
        /// its kind equals a fixed value, ignoring case. Errors while executing or reading are
        /// swallowed, so a failure returns the names gathered so far; errors while creating the
        /// connection or command are not caught.
        /// </summary>
        public static string[] GetDataSourceNames(DbProviderFactory factory)
        {
            Component connection = BufferHelpers.CreateConnection<DbProviderFactory>(factory, 272, 373);
            object command = DbCommandFactory.CreateCommand<DbConnection>((DbConnection)connection, 37, 'u');
            NotSupportException.SetCommandText<string, DbCommand>(command as DbCommand, StringResolver.DecodeString(13L, null, 994083171, 4), '˽', 'ʀ');
            // Starts as null so the finally block closes a reader only if ExecuteReader returned
            // one.
            IDataRecord dataRecord = null;
            ArrayList arrayList = new ArrayList();
            try
            {
                try
                {
                    dataRecord = NativeHandle.ExecuteReader<DbCommand>((DbCommand)command, 173, 200);
                    while (CacheStatement2.ReadNext<DbDataReader>(dataRecord as DbDataReader, 'ʝ', 645))
                    {
                        object name = EventForwarder2.ReadStringColumn<DbDataReader>(dataRecord as DbDataReader, 0, 'ț', 'ȉ');
                        object kind = EventForwarder2.ReadStringColumn<DbDataReader>((DbDataReader)dataRecord, 1, 'Č', 'Ğ');
                        if (TrieCodec.CompareStrings<string, string>(ResponseParser.DecodeStringAlternate(7, 333518434, 'è'), (string)kind, StringComparison.InvariantCultureIgnoreCase, 1023, 'Ξ'))
                        {
                            ValueResultSet.AddItem<object, ArrayList>(arrayList, (string)name, 114, 67);
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                // The reader is closed before its connection, and the connection is closed even
                // when reading failed.
                if (dataRecord != null)
                {
                    ((DbDataReader)dataRecord).Close();
                }
                (connection as DbConnection).Close();
            }
            // ToArray with typeof(string) yields a string[]; an empty list gives an empty array,
            // never null.
            object result = (string[])arrayList.ToArray(typeof(string));
            return result as string[];
        }

        /// <summary>
        /// The mode value defaults to 2 and becomes 1 only when scope is non-empty and contains a
        /// fixed substring; it is passed as the first argument to every profile read below.
        /// </summary>
        public static DbConnectionStringBuilder BuildConnectionStringBuilder(string scope, string dataSourceName)
        {
            int mode = 2;
            if (!CipherAlgorithm.IsKeyEmpty<string>(scope, 1001, 973) && ACOS.Contains<string, string>(scope, ResponseParser.DecodeStringFromTable(3, 851941835, 'O'), 'ȏ', 635))
            {
                mode = 1;
            }
            DbConnectionStringBuilder dbConnectionStringBuilder = new DbConnectionStringBuilder();
            // The current config mode is saved so the finally block can put it back; set and
            // restore happen only when it differs from 2.
            short configMode = MelmeTro.ODBC.Remoting.Internals.ODBCMethods.SQLGetConfigMode();
            try
            {
                if (configMode != 2)
                {
                    MelmeTro.ODBC.Remoting.Internals.ODBCMethods.SQLSetConfigMode(2);
                }
                string str;
                MelmeTro.ODBC.Remoting.Internals.ODBCMethods.SQLGetPrivateProfileString(mode, dataSourceName, null, ResponseParser.DecodeStringAlternate(0, 333513042, '\u000B'), out str, ECertMgr.DecodeText(10, 4, 675245860));
                // An empty key list throws with the data source name, and the finally block still
                // restores the config mode.
                if (CipherAlgorithm.IsKeyEmpty<string>(str, 875, 847))
                {
                    throw SQLBrokerExceptions.Exception(ResponseParser.DecodeStringFromTable(2, 851929942, '\u0096'), toitalic.DecodeText(991498156, 'Ò', 3), new object[] { dataSourceName });
                }
                // new char[1] holds a single '\0', so the list is split on NUL separators; empty
                // entries, such as those after a trailing NUL, are skipped below.
                string[] array = (string[])ChunkReader2.SplitText<string>(str, new char[1], 386, 'Ɣ');
                for (int i = 0; i < array.Length; i++)
                {
                    string text = array[i];
                    if (MelmeTro.core.Utilities.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    string value;
                    MelmeTro.ODBC.Remoting.Internals.ODBCMethods.SQLGetPrivateProfileString(mode, dataSourceName, text, ResponseParser.DecodeStringAlternate(7, 333513045, 'ñ'), out value, ECertMgr.DecodeText(4, 7, 675245863));
                    if (TrieCodec.CompareStrings<string, string>(text, TDS_Token.DecodeCachedString(typeof(BlockEncoder3), 2, 1094172719), StringComparison.InvariantCultureIgnoreCase, 713, 'ʨ'))
                    {
                        string connectionString;
                        // If decryption fails, the stored value is parsed as plain
                        // connection-string text.
                        if (!CredentialDecoder.TryDecrypt(value, out connectionString))
                        {
                            connectionString = value;
                        }
                        ConnectionStringParser connectionStringParser = new ConnectionStringParser(connectionString);
                        ConnectionOption connectionOption;
                        // Each option from the parser is added until Next returns null, so one
                        // stored key can add many entries to the builder.
                        while ((connectionOption = connectionStringParser.Next()) != null)
                        {
                            lessthan.AddConnectionEntry<DbConnectionStringBuilder, string, object>(dbConnectionStringBuilder, connectionOption.Key, connectionOption.Value, '͡', '̕');
                        }
                    }
                    else
                    {
                        // Keys that IsProtectedKey accepts are normalized before they are added;
                        // all other keys are added with their stored value as is.
                        if (IsProtectedKey(text))
                        {
                            value = CredentialDecoder.NormalizeValue(value);
                        }
                        lessthan.AddConnectionEntry<DbConnectionStringBuilder, string, object>(dbConnectionStringBuilder, text, value, 'Ǖ', 'ơ');
                    }
                }
            }
            finally
            {
                if (configMode != 2)
                {
                    MelmeTro.ODBC.Remoting.Internals.ODBCMethods.SQLSetConfigMode(configMode);
                }
            }
            return dbConnectionStringBuilder;
        }

        /// <summary>
        /// Keys are matched without regard to case, and the value is read using the builder's own
        /// spelling of the key; the first match wins, and defaultValue is returned when none
        /// matches.
        /// </summary>
        public static string FindConnectionValue(DbConnectionStringBuilder builder, string key, string defaultValue)
        {
            IEnumerator enumerator = SqliteRowUpdatedEventArgs.GetKeys<DbConnectionStringBuilder>(builder, 996, 1023).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    string str = (string)enumerator.Current;
                    if (MelmeTro.core.Utilities.EqualIgnoreCase(str, key))
                    {
                        return (string)ConnectionHelpers.GetValue<DbConnectionStringBuilder, string>(builder, str, 'ɩ', 578);
                    }
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Needs at least three parts: a name that splits into ["a","b","c","d"] gives "c", while
        /// ["a","b"] or a null split gives null.
        /// </summary>
        private static string GetProviderName(string assemblyName)
        {
            string[] parts = (string[])MelmeTro.core.Utilities.SplitString(assemblyName, TDS_Token.DecodeCachedString(typeof(DatabaseInfoHolder), 2, 1094158636));
            if (parts == null || parts.Length <= 2)
            {
                return null;
            }
            return parts[2];
        }

        /// <summary>
        /// The provider name is passed twice, so the format string can place it in two slots of the
        /// type name.
        /// </summary>
        private static string BuildFactoryTypeName(string providerName)
        {
            object format = ReturnValueCommand.DecodeTableEntry(1079324314, 15, 6, 15L);
            return (string)VariancePopFunction.FormatMessage<object, object, string>(format as string, providerName, providerName, 'ǒ', 501);
        }

        /// <summary>
        /// True when the key matches one fixed string through MatchesString, or equals one of three
        /// fixed names without regard to case; a null key skips the first test but still reaches
        /// the loop.
        /// </summary>
        private static bool IsProtectedKey(string key)
        {
            if (key != null && QueryWriter.MatchesString<string, string>(key, TDS_Token.DecodeCachedString(typeof(KeywordMarker), 8, 1094172709), StringComparison.InvariantCultureIgnoreCase, 95, 'F'))
            {
                return true;
            }
            string[] names = new string[3];
            names[0] = StringResolver.DecodeString(4L, null, 994162632, 1);
            names[1] = StringResolver.DecodeString(13L, null, 994164432, 0);
            names[2] = ECertMgr.DecodeText(3, 0, 675253546);
            for (int i = 0; i < names.Length; i++)
            {
                if (MelmeTro.core.Utilities.EqualIgnoreCase(names[i], key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The value is boxed and passed to the object overload of SetSocketOption, which accepts
        /// option objects such as LingerOption and throws ArgumentException for other value types.
        /// </summary>
        internal static void ApplySocketOption<TValue, TSocket>(TSocket socket, SocketOptionLevel level, SocketOptionName name, TValue value, short key1, int key2) where TSocket : Socket
        {
            socket.SetSocketOption(level, name, (object)value);
        }

        /// <summary>
        /// Holds a byte array and a window into it; nothing here keeps Offset plus Length within
        /// Bytes.
        /// </summary>
        internal sealed class ScratchBuffer
        {
            internal byte[] Bytes;
            internal int Offset;
            internal int Length;
        }
    }
}
