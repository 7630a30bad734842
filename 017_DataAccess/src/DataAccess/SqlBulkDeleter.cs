/*
 * Deletes the table rows that match the key columns of each record in a result set.
 * BuildCommandText builds a DELETE statement whose criteria join one equality test per key column
 * with AND, and turns it into native SQL through DataAccess. Execute gets a connection, builds the
 * command from that text and hands it to the inherited ExecuteBulkWrite. It brackets the write
 * with PreWrite and PostWrite and calls QueryParser3.Release on the connection before and after
 * the write.
 */
using System.Collections;
using System.Text;
using EvdeFen.Sql;

namespace DataAccess
{
    /// <summary>
    /// Bulk writer that deletes the rows matching the key columns of each incoming record.
    /// </summary>
    internal sealed partial class SqlBulkDeleter : BulkWriterBase2
    {
        /// <summary>
        /// Runs once per type before first use, so the resolver is registered before any instance
        /// builds a query.
        /// </summary>
        static SqlBulkDeleter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SqlBulkDeleter(prirolor.RealDbDataAccess dataAccess, ILogger logger, int mode)
            : base(dataAccess, logger, mode)
        {
        }

        public override MelmeTro.core.BulkTransferResult Execute(IResultSet resultSet, SqlTable table,
            ColumnInfo[] columns, int[] keyIndexes, MelmeTro.core.BulkWriteOptions options)
        {
            object result = null;
            object command = null;

            try
            {
                object connection = DataAccess.GetDbConnection();
                QueryParser3.Release<object>(connection, 717, 745);
                try
                {
                    System.Data.DataTable dataTable;
                    command = CreateCommand(table, columns, keyIndexes, out dataTable);
                    // The options are cloned so that clamping a negative TransactionSize to 0 does
                    // not change the caller's object.
                    MelmeTro.core.BulkWriteOptions writeOptions = (MelmeTro.core.BulkWriteOptions)options.Clone();

                    if (writeOptions.TransactionSize < 0)
                    {
                        writeOptions.TransactionSize = 0;
                    }

                    // PostWrite runs even when the write throws, and the second Release in the
                    // outer finally runs after it.
                    try
                    {
                        DataAccess.PreWrite(table);
                        result = ExecuteBulkWrite((System.Data.Common.DbCommand)command, dataTable, resultSet,
                            columns, keyIndexes, writeOptions);
                    }
                    finally
                    {
                        DataAccess.PostWrite(table);
                    }
                }
                finally
                {
                    QueryParser3.Release<object>(connection, 102, 67);
                }
            }
            finally
            {
                // The command is disposed only if CreateCommand returned a DbCommand; if it threw
                // first, command is still null and nothing is disposed.
                if (command is System.Data.Common.DbCommand)
                {
                    MelmeTro.core.JarProfileManager.ProfileSession.DisposeComponent<System.ComponentModel.Component>(
                        (System.Data.Common.DbCommand)command, 291, 299);
                }
            }

            // A null result, or one of another type, is replaced by a new empty
            // BulkTransferResult.
            return result as MelmeTro.core.BulkTransferResult ?? new MelmeTro.core.BulkTransferResult();
        }

        protected internal override string BuildCommandText(SqlTable table, ColumnInfo[] columns, int[] keyIndexes)
        {
            ISqlElement criteria = null;

            // The loop runs over columns.Length, so keyIndexes must be at least as long as
            // columns; an entry of -1 adds no criterion. For example, keyIndexes {-1, 0} gives a
            // single test on columns[0], whose value uses position 2 (i + 1).
            for (int i = 0; i < columns.Length; i++)
            {
                if (keyIndexes[i] == -1)
                {
                    continue;
                }

                SqlExpression column = new SqlGeneralColumn(columns[keyIndexes[i]].GetColumnName());
                SqlExpression value = new SqlValueExpression(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(
                    ResponseParser.DecodeStringAlternate(3, 333518380, 'ë'), (object)(i + 1), 'x', 42));

                // The first criterion stands alone, and each later one is ANDed onto the tree
                // built so far.
                if (criteria is SqlConditionNode)
                {
                    criteria = new SqlCondition((SqlConditionNode)criteria, SqlLogicalOperator.And,
                        new SqlCriteria(column, ComparisonType.EQUAL, value));
                }
                else
                {
                    criteria = new SqlCriteria(column, ComparisonType.EQUAL, value);
                }
            }

            // If every keyIndexes entry is -1, criteria is still null here and is passed as null
            // to SetCriteria.
            SqlDeleteStatement statement = new SqlDeleteStatement((Dialect)null);
            statement.SetTable(table);
            statement.SetCriteria((SqlConditionNode)criteria);

            return DataAccess.BuildNativeSQL(statement);
        }

        /// <summary>
        /// Returns the trimmed string only when key XOR salt equals 98; otherwise it returns null.
        /// The cast requires text to be a string.
        /// </summary>
        internal static string TrimChars<T0>(T0 text, char[] trimChars, int key, int salt) where T0 : class
        {
            if ((key ^ salt) - 98 == 0)
            {
                return ((string)(object)text).Trim(trimChars);
            }

            return null;
        }

        /// <summary>
        /// Returns UTF-16 Unicode encoding only when key XOR salt equals 115, and null otherwise.
        /// </summary>
        internal static Encoding SelectEncoding(char key, short salt)
        {
            if ((key ^ salt) - 115 == 0)
            {
                return Encoding.Unicode;
            }

            return null;
        }

        /// <summary>
        /// A plain holder of HTTP request, proxy, credential, response and retry fields, with no
        /// behaviour of its own.
        /// </summary>
        internal sealed class HttpTestState
        {
            internal MelmeTro.core.HttpOfflineTestWriter OfflineWriter;
            internal MelmeTro.core.HttpOfflineTestReader OfflineReader;
            internal nsoftware.IPWorksSSL.EHTTPS SecureHttpClient;
            internal string ProxyServer;
            internal string ProxyUser;
            internal bool UseCache;
            internal byte[] Payload;
            internal bool? KeepAlive;
            internal string Username;
            internal string Password;
            internal MelmeTro.core.HttpSettings Settings;
            internal string ContentType;
            internal int StatusCode;
            internal string ErrorMessage;
            internal string RequestMethod;
            internal bool IsRetryable;
            internal MelmeTro.core.MIRORELRetryException RetryError;
            internal int RetryCount;

            internal HttpTestState()
            {
            }
        }
    }
}
