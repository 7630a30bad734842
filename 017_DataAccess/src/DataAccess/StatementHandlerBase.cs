/*
 * Gives statement handlers a shared database name and an abstract factory that turns a parsed
 * statement into a DaemonCommand, plus static helpers for recognising metadata tables and removing
 * hashtable entries.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;
using MelmeTro.Formatters;

namespace DataAccess
{
    internal abstract class StatementHandlerBase
    {
        protected readonly string DatabaseName;

        public abstract DaemonCommand CreateCommand(TdsPacketWriter connection, SqlParser parser);

        protected StatementHandlerBase(string databaseName)
        {
            DatabaseName = databaseName;
        }

        /// <summary>
        /// A table counts as metadata when TDSTableNameHelper matches it against
        /// StringTable.MimeValue, or when its schema equals StringTable.ItalicMarker or
        /// StringTable.UpsertToken, compared ignoring case; a null table gives false.
        /// </summary>
        public static bool IsMetadataTable(SqlTable set)
        {
            bool tls;
            if (set != null)
            {

                if (TDSTableNameHelper.Match(set, null, null, StringTable.MimeValue)
                    || Utilities.EqualIgnoreCase(StringTable.ItalicMarker, set.GetSchema()))
                {
                    tls = true;

                }
                else
                {
                    tls = Utilities.EqualIgnoreCase(StringTable.UpsertToken, set.GetSchema());
                }
            }
            else
            {
                tls = false;
            }
            return tls;
        }

        internal static void RemoveKey<T0, T1>(T0 table, T1 key, int key1, int key2) where T0 : System.Collections.Hashtable where T1 : class
        {
            table.Remove(key);
        }
    }
}
