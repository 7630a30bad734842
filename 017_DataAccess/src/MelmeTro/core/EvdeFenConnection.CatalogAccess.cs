/*
 * Wraps the catalog, schema, table and view lookups of a connection's data-access chain with
 * timing and logging, and hides catalog or schema names as the connection's properties require.
 * Each method first logs a request entry, then records a start time in Unix milliseconds. It then
 * forwards either to the next data-access object from GetNext() or to GetTableInfos. On success it
 * logs the result count and the elapsed time; on any exception it logs the exception message and
 * rethrows the same exception. Catalog and schema filtering reads ReturnCatalog and ReturnSchema
 * from connection._properties only after calling Initialize with the connection.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Data.SqlClient;
using EvdeFen.Sql;
using DataAccess;
using MelmeTro.core;

namespace MelmeTro.core
{
    internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler
    {
        #region ConnectionDataAccess
        internal sealed partial class ConnectionDataAccess : ProxyIDataAccess, IColumnMetadataSource, IDataAccess, IRelationalDataAccess
        {

            /// <summary>
            /// Returns the next layer's catalog list, or an empty array when ReturnCatalog is
            /// false, so callers see no catalogs at all rather than null.
            /// </summary>
            public override string[] GetCatalogs()
            {
                // The entry log is written at level 2, while the result and failure logs below use
                // level 1.
                connection.Log(CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446471, 3, 0, 7L), new object[0]), 2);
                // The start time is taken outside the try block, so the elapsed figure in the
                // result log also covers the property initialization and filtering done inside it.
                long startTime = TimeHelper.GetUnixTimeMilliseconds();
                try
                {
                    // The actual lookup is delegated to the next data-access object; this layer
                    // only filters and logs.
                    string[] retValue = GetNext().GetCatalogs();
                    if (retValue != null)
                    {
                        // Properties are initialized against the connection before any flag is
                        // read, and only when there is a result to filter; a null result skips
                        // this step and is returned as null.
                        connection._properties.Initialize(connection);
                        object obj = connection._properties;
                        if (!(obj as Properties).ReturnCatalog)
                        {
                            // Replacing the array with an empty one keeps the result non-null, so
                            // the count logged below becomes 0.
                            retValue = new string[0];
                        }
                    }

                    long endTime = TimeHelper.GetUnixTimeMilliseconds();
                    // The result log carries the array length and the elapsed milliseconds; for
                    // example, a start of 1000 and an end of 1250 with three catalogs logs a count
                    // of 3 and a time of 250, and a null result logs a count of 0.
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557930, '\u009E', 3), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(DaemonDataSourceFactory.ResolveName('\u0096', 5, 1485129338, typeof(ExprEval)), new object[0]),
                        ReturnValueCommand.DecodeTableEntry(1079453760, 4, 7, 5L),
                        CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(EncodedMessage), 3, 1094170267), new object[] { retValue == null ? 0 : retValue.Length, endTime - startTime })
                    }), 1);

                    return retValue;
                }
                catch (Exception e)
                {
                    // Failures are logged with the exception's message text, including failures
                    // raised while initializing properties.
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557932, '\u0093', 5), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(DaemonDataSourceFactory.ResolveName('\u00E1', 8, 1485129335, typeof(PreparedStatementRpc)), new object[0]),
                        ReturnValueCommand.DecodeTableEntry(1079453765, 28, 2, 15L),
                        CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446503, 26, 5, 6L), new object[] { Utilities.GetExceptionMessage(e) })
                    }), 1);
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }

            }

            /// <summary>
            /// Returns the next layer's schemas, clearing catalog names when ReturnCatalog is false
            /// and schema names when ReturnSchema is false; when both flags are true the original
            /// array is returned untouched.
            /// </summary>
            public override SchemaInfo[] GetSchemas(string catalog)
            {
                // A null catalog argument is replaced by a fixed placeholder string in the log
                // arguments only; the call below still receives null.
                connection.Log(CoreLogMessages.LocalizedMessage(StringResolver.DecodeString(6L, null, 994150361, 4), new object[] { catalog == null ? MIMEPart.DecodeString(null, 7, '#', 278968935) : catalog }), 2);
                long startTime = TimeHelper.GetUnixTimeMilliseconds();
                try
                {
                    // Filtering is skipped when the result is null, and that null is passed
                    // through to the caller.
                    SchemaInfo[] retValue = GetNext().GetSchemas(catalog);
                    if (retValue != null)
                    {
                        connection._properties.Initialize(connection);
                        object obj = connection._properties;
                        // A new array of the same length is built so the array returned by the
                        // next layer is never modified in place.
                        if (!(obj as Properties).ReturnCatalog || !(obj as Properties).ReturnSchema)
                        {
                            SchemaInfo[] retValue2 = new SchemaInfo[retValue.Length];
                            for (int i = 0; i < retValue.Length; i++)
                            {
                                // Each entry is read through IExtraInfo and cast back to
                                // SchemaInfo, so every element must be a SchemaInfo or an
                                // InvalidCastException reaches the catch block.
                                IExtraInfo retInfo = (IExtraInfo)retValue[i];
                                object obj2 = ((SchemaInfo)retInfo).GetCatalogName();
                                object obj3 = ((SchemaInfo)(object)retInfo).GetSchemaName();

                                // hasSchema records whether either name was cleared for this
                                // entry; it decides between making a copy and reusing the entry.
                                bool hasSchema = false;

                                // The catalog name is cleared only when it is actually a string; a
                                // null name leaves the flag unset.
                                if (!((Properties)obj).ReturnCatalog && obj2 is string)
                                {
                                    obj2 = null;
                                    hasSchema = true;
                                }

                                // The schema check is independent of the catalog check, so one
                                // entry can lose both names.
                                if (!((Properties)obj).ReturnSchema && obj3 is string)
                                {
                                    obj3 = null;
                                    hasSchema = true;
                                }

                                // For example, with ReturnCatalog false and an entry whose catalog
                                // is a string, the flag is set and a copy with a null catalog
                                // replaces the entry.
                                if (hasSchema)
                                {
                                    // CreateFrom builds a new SchemaInfo from the original entry
                                    // with the adjusted names, leaving the object held by the next
                                    // layer unchanged.
                                    retValue2[i] = SchemaInfo.CreateFrom((SchemaInfo)retInfo, (string)obj2, (string)obj3);
                                    continue;
                                }

                                // Entries with nothing to clear are reused as the same instance.
                                retValue2[i] = (SchemaInfo)(object)retInfo;
                            }

                            retValue = retValue2;
                        }
                    }

                    // The end time is taken after filtering, so the logged duration includes the
                    // copy loop.
                    long endTime = TimeHelper.GetUnixTimeMilliseconds();
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557932, '\u00A7', 5), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675250408), new object[] { catalog == null ? MIMEPart.DecodeString(null, 0, '\u0011', 278968928) : catalog }),
                        ReturnValueCommand.DecodeTableEntry(1079453766, 19, 1, 12L),
                        CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(ISSHReverseTunnelEvents), 0, 1094170264), new object[] { retValue == null ? 0 : retValue.Length, endTime - startTime })
                    }), 1);

                    return retValue;
                }
                catch (Exception e)
                {
                    // The failure log uses the same placeholder substitution for a null catalog as
                    // the entry log.
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557931, '\u0019', 2), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(nsoftware.IPWorks.ECertMgr.DecodeString(9, 7, 675250411), new object[] { catalog == null ? MIMEPart.DecodeString(null, 8, '`', 278968936) : catalog }),
                        ReturnValueCommand.DecodeTableEntry(1079453764, 15, 3, 7L),
                        CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446500, 19, 6, 2L), new object[] { Utilities.GetExceptionMessage(e) })
                    }), 1);
                    throw;
                }

            }

            /// <summary>
            /// Requests tables of every type: null table types and ST_TABLE are passed to the
            /// shared GetTableInfos helper.
            /// </summary>
            public override TableInfo[] GetTables(string catalog, string schema, string tableName)
            {
                connection.Log(CoreLogMessages.LocalizedMessage(DaemonDataSourceFactory.ResolveName('!', 1, 1485129466, typeof(ReaderSession)), new object[] { tableName == null ? MIMEPart.DecodeString(null, 1, 'z', 278968929) : tableName }), 2);
                long startTime = TimeHelper.GetUnixTimeMilliseconds();
                try
                {
                    // GetTableInfos' result is cast to TableInfo[]; a null result passes the cast
                    // and is logged with a count of 0.
                    TableInfo[] retValue = (TableInfo[])GetTableInfos(catalog, schema, tableName, null, SCRIPT_TYPE.ST_TABLE);
                    long endTime = TimeHelper.GetUnixTimeMilliseconds();
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557931, '\u0011', 2), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(StringResolver.DecodeString(2L, null, 994150385, 7), new object[] { tableName == null ? MIMEPart.DecodeString(null, 6, 'r', 278968934) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453764, 7, 3, 10L),
                        CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaArrayListEnum<>), 7, 1094170271), new object[] { retValue == null ? 0 : retValue.Length, endTime - startTime })
                    }), 1);

                    return retValue;
                }
                catch (Exception e)
                {
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557933, 'y', 4), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(StringResolver.DecodeString(3L, null, 994150398, 8), new object[] { tableName == null ? MIMEPart.DecodeString(null, 7, '\u00FB', 278968935) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453767, 25, 0, 1L),
                        CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446506, 27, 8, 15L), new object[] { Utilities.GetExceptionMessage(e) })
                    }), 1);
                    throw;
                }
            }

            /// <summary>
            /// Same as the three-argument overload, except that the caller's table-type filter is
            /// passed through unchanged to GetTableInfos.
            /// </summary>
            public TableInfo[] GetTables(string catalog, string schema, string tableName, string[] tableTypes)
            {
                connection.Log(CoreLogMessages.LocalizedMessage(DaemonDataSourceFactory.ResolveName('\u00EE', 0, 1485129467, typeof(Community.CsharpSqlite.Sqlite3.dxLog)), new object[] { tableName == null ? MIMEPart.DecodeString(null, 4, '\u0005', 278968932) : tableName }), 2);
                long startTime = TimeHelper.GetUnixTimeMilliseconds();
                try
                {
                    // tableTypes may be null, which gives the same lookup as the overload without
                    // types.
                    TableInfo[] retValue = (TableInfo[])GetTableInfos(catalog, schema, tableName, tableTypes, SCRIPT_TYPE.ST_TABLE);
                    long endTime = TimeHelper.GetUnixTimeMilliseconds();
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557933, 'O', 4), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(StringResolver.DecodeString(2L, null, 994150389, 3), new object[] { tableName == null ? MIMEPart.DecodeString(null, 8, '\u00A5', 278968936) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453764, 23, 3, 2L),
                        CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockAsymmetricAlgorithm), 4, 1094170268), new object[] { retValue == null ? 0 : retValue.Length, endTime - startTime })
                    }), 1);

                    return retValue;
                }
                catch (Exception e)
                {
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557932, 't', 5), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(StringResolver.DecodeString(4L, null, 994150389, 3), new object[] { tableName == null ? MIMEPart.DecodeString(null, 4, '\u000B', 278968932) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453767, 31, 0, 11L),
                        CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446497, 10, 3, 2L), new object[] { Utilities.GetExceptionMessage(e) })
                    }), 1);
                    throw;
                }
            }

            /// <summary>
            /// Looks up views through the same GetTableInfos helper used for tables, with a
            /// one-element type filter and ST_VIEW in place of ST_TABLE.
            /// </summary>
            public override TableInfo[] GetViews(string catalog, string schema, string tableName)
            {
                connection.Log(CoreLogMessages.LocalizedMessage(MelmeTro.Formatters.toitalic.DecodeString(991557966, '\u001D', 0), new object[] { tableName == null ? MIMEPart.DecodeString(null, 0, '\u007F', 278968928) : tableName }), 2);
                long startTime = TimeHelper.GetUnixTimeMilliseconds();
                try
                {
                    // The type filter holds exactly one decoded entry, built anew on each call.
                    string[] viewTypes = new string[] { ResponseParser.DecodeStringFromTable(3, 851964700, '\u0012') };
                    // ST_VIEW, rather than the ST_TABLE used by both GetTables overloads, is what
                    // distinguishes this lookup.
                    TableInfo[] retValue = (TableInfo[])GetTableInfos(catalog, schema, tableName, viewTypes, SCRIPT_TYPE.ST_VIEW);
                    long endTime = TimeHelper.GetUnixTimeMilliseconds();
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557934, '@', 7), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(ConnectionOption.DecodeString(15, 1116026312, 3), new object[] { tableName == null ? MIMEPart.DecodeString(null, 3, '\u00C0', 278968931) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453764, 17, 3, 3L),
                        CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(ViewCommandHandler), 4, 1094170268), new object[] { retValue == null ? 0 : retValue.Length, endTime - startTime })
                    }), 1);

                    return retValue;
                }
                catch (Exception e)
                {
                    // As with the table lookups, the failure log names the requested table, with a
                    // placeholder substituted when it is null.
                    connection.Log(Utilities.FormatString(MelmeTro.Formatters.toitalic.DecodeString(991557932, 'u', 5), new string[]
                    {
                        CoreLogMessages.LocalizedMessage(ConnectionOption.DecodeString(7, 1116026317, 6), new object[] { tableName == null ? MIMEPart.DecodeString(null, 4, '!', 278968932) : tableName }),
                        ReturnValueCommand.DecodeTableEntry(1079453762, 18, 5, 9L),
                        CoreLogMessages.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079446502, 1, 4, 14L), new object[] { Utilities.GetExceptionMessage(e) })
                    }), 1);
                    // The exception is rethrown after logging, so callers still see the failure
                    // from GetTableInfos.
                    throw;
                }
            }
        }
        #endregion
    }
}
