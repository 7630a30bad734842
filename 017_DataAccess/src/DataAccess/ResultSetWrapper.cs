/*
 * Adapts a forward-only ADO.NET DbDataReader, together with the connection that owns it, to the
 * EvdeFen.Sql.IResultSet interface. Next advances the reader, while Previous and Absolute report
 * false, so rows can only be read in order. GetValue sends each column to a typed read helper
 * chosen by a numeric SQL type code and returns database nulls as null. GetMetadata builds column
 * descriptions from the reader's schema table and the type map given at construction. Close shuts
 * the reader and then the connection.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Common;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows.Forms;

    /// <summary>
    /// ADOAdapter RowReader.
    /// </summary>
    internal sealed class ResultSetWrapper : EvdeFen.Sql.IResultSet
    {
        /// <summary>
        /// Every row, column and metadata call goes through this reader; only Close checks it for
        /// null.
        /// </summary>
        private DbDataReader reader = null;
        private Hashtable dataTypeMap;
        /// <summary>
        /// Holds the connection passed to the constructor so that Close can close it together with
        /// the reader.
        /// </summary>
        private Sha384Algorithm.ConnectionHolder connectionHolder = new Sha384Algorithm.ConnectionHolder();

        /// <summary>
        /// Creates a new ADORowReader.
        /// </summary>
        public ResultSetWrapper(DbDataReader reader, Hashtable dataTypeMap, DbConnection conn)
        {
            this.reader = reader;
            this.connectionHolder.Ⴀ = conn;
            this.dataTypeMap = dataTypeMap;
        }

        #region IResultSet Members

        /// <summary>
        /// The reader only moves forward, so this reports false and the position does not change.
        /// </summary>
        public bool Previous()
        {
            return false;
        }

        public bool Next()
        {
            return this.reader.Read();
        }

        /// <summary>
        /// Random access is not available on the reader; the requested row is ignored and false is
        /// returned.
        /// </summary>
        public bool Absolute(int row)
        {
            return false;
        }

        public void Close()
        {
            if (this.reader != null)
            {
                this.reader.Close();
            }
            // The connection is closed even when there is no reader, and only after the reader,
            // because it owns the reader.
            this.connectionHolder.Ⴀ.Close();
        }

        public EvdeFen.Sql.ColumnInfo[] GetMetadata()
        {
            return MelmeTro.core.ADOMetaUtilities.CreateMetaColumnInfo((DataTable)this.reader.GetSchemaTable(), this.dataTypeMap);
        }

        /// <summary>
        /// The type code -1 matches no case, so the provider's raw value is returned, with DBNull
        /// turned into null.
        /// </summary>
        public object GetValue(int ordinal)
        {
            return this.GetValue(ordinal, -1);
        }

        /// <summary>
        /// For example, code 8 reads a double. Codes 0 and 16 share the string reader, and 5, 6 and
        /// 17 share the date-time reader. Codes 11 and 18 both read an int, with different extra
        /// arguments. Code 19 reads a long directly.
        /// </summary>
        public object GetValue(int n, int sqlTypeInt)
        {
            object r = null;
            // The value is read first only to test for DBNull; a null column returns null without
            // calling any typed helper.
            object val = this.reader.GetValue(n); // val is in ADO DataTable type
            if (val != System.DBNull.Value)
            {
                switch (sqlTypeInt)
                {
                    case 0:
                    case 16:
                        r = EventForwarder2.ReadStringColumn<DbDataReader>(this.reader, n, 'ĭ', 'Ŀ');
                        break;

                    case 2:
                        r = DataReaderProxies.GetByte<DbDataReader>(this.reader, n, '˔', 766);
                        break;

                    case 3:
                        r = TelnetOption.ReadBoolean<DbDataReader>(this.reader, n, 645, 'ʁ');
                        break;

                    case 5:
                    case 6:
                    case 17:
                        r = MelmeTro.Formatters.tobool.GetDateTime<DbDataReader>(this.reader, n, 704, 'ˣ');
                        break;

                    case 7:
                        r = OperationResolver.ReadDecimal<DbDataReader>(this.reader, n, 239, 192);
                        break;

                    case 8:
                        r = SinkForwarder.ReadDouble<DbDataReader>(this.reader, n, 'Ƿ', 'ǽ');
                        break;

                    case 10:
                        r = ItemListQuery.ReadInt16Value<DbDataReader>(this.reader, n, 'ɤ', 603);
                        break;

                    case 11:
                        r = DataReaderFormula.ReadIntColumn<DbDataReader>(this.reader, n, 406, 'ǐ');
                        break;

                    case 12:
                        r = MelmeTro.core.RowSortInfo.GetInt64<DbDataReader>(this.reader, n, 309, 324);
                        break;

                    case 18:
                        r = DataReaderFormula.ReadIntColumn<DbDataReader>(this.reader, n, 19, 'U');
                        break;

                    case 19:
                        r = this.reader.GetInt64(n);
                        break;

                    default:
                        r = this.reader.GetValue(n);
                        break;
                }

                // Normalizes any DBNull still returned by a helper or by the default branch, so
                // callers only ever see null.
                if (System.DBNull.Value.Equals(r))
                {
                    r = null;
                }
            }

            return r;
        }

        public int GetColumnCount()
        {
            return this.reader.FieldCount;
        }

        public int GetRowsAffected()
        {
            // ADO.NET reports -1 here for statements that only read rows.
            return this.reader.RecordsAffected;
        }

        /// <summary>
        /// No paging notifications are raised, so watchers are never called.
        /// </summary>
        public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
        {
            // Do nothing
        }

        #endregion

        static ResultSetWrapper()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static IPAddress GetPacketAddress(ref IPPacketInformation packetInfo, short key, short keyCheck)
        {
            return packetInfo.Address;
        }
    }
}
