/*
 * Maintains cache tables through an IDataAccess: it checks whether a table exists by asking for
 * its columns, and it can delete the table's rows or drop the table. The delete and the drop both
 * check that the table exists first. Each then builds its statement in a TextBuilder, runs it
 * through SqlParser and ExecuteQuery, and closes any returned result set in a finally block.
 * Success is logged at level 3 and failure at level 1, both with the connection id. Statement
 * errors are logged rather than thrown.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal sealed class CacheTableManager : CachedQuery
    {
        /// <summary>
        /// Used only to put the connection id into log lines, so it must be set whenever a delete
        /// or drop runs with a logger present.
        /// </summary>
        private ConnectionBase connection;

        /// <summary>
        /// Optional: every log call checks it for null first, so a missing logger only silences the
        /// messages.
        /// </summary>
        private ILogger logger;

        public string GetDescription()
        {
            return null;
        }

        public void Execute(RequestContext3 context)
        {
        }

        /// <summary>
        /// A table counts as present only when GetColumns returns a non-empty array; a null or
        /// empty result, or any exception, is read as absent.
        /// </summary>
        private bool CacheTableExists(IDataAccess dataAccess, string tableName)
        {
            try
            {
                ColumnInfo[] columns = dataAccess.GetColumns(null, null, tableName);
                if (columns != null && columns.Length != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ClearCacheTable(IDataAccess dataAccess, string tableName, string keyColumn, string keyValue)
        {
            if (!CacheTableExists(dataAccess, tableName))
            {
                return;
            }
            IResultSet resultSet = null;
            TextBuilder builder = new TextBuilder();
            try
            {
                QueryParameterCollection parameter = new QueryParameterCollection();
                builder.Append("DELETE FROM [").Append(tableName).Append("]");
                // The WHERE clause is added only when both key arguments are non-empty. Example:
                // ("Cache", "Id", "42") gives DELETE FROM [Cache] WHERE [Id] = @p1 with p1 bound
                // to "42". An empty keyValue gives DELETE FROM [Cache], which empties the whole
                // table.
                if (!StringUtil.IsNullOrEmpty(keyColumn) && !StringUtil.IsNullOrEmpty(keyValue))
                {
                    builder.Append(" WHERE ").Append("[").Append(keyColumn).Append("] = @p1");
                    parameter.Add(new QueryParameter("p1", 16, keyValue));
                }
                resultSet = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(builder.ToString()), 1), parameter, 0);
                if (logger != null)
                {
                    logger.Log(3, "", "[Connection: {0}]\tCleared the cache table '{1}.'", connection.GetConnectionId(), tableName);
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    // builder holds whatever text was built before the failure, so the logged
                    // query shows the statement as far as it got.
                    logger.Log(1, "", "[Connection: {0}]\tUnable to delete rows from the cache table '{1}'. Query:'{2}', Error: '{3}'", connection.GetConnectionId(), tableName, builder.ToString(), StringUtil.GetExceptionMessage(ex));
                }
            }
            finally
            {
                if (resultSet != null)
                {
                    // Close errors are swallowed so they cannot replace the outcome already logged
                    // above.
                    try
                    {
                        resultSet.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void DropCacheTable(IDataAccess dataAccess, string tableName)
        {
            // A missing table returns early, so no DROP is sent and nothing is logged.
            if (!CacheTableExists(dataAccess, tableName))
            {
                return;
            }
            IResultSet resultSet = null;
            TextBuilder builder = new TextBuilder();
            try
            {
                QueryParameterCollection parameter = new QueryParameterCollection();
                builder.Append("DROP TABLE IF EXISTS [").Append(tableName).Append("]");
                resultSet = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(builder.ToString()), 1), parameter, 0);
                if (logger != null)
                {
                    logger.Log(3, "", "[Connection: {0}]\tDropped the cache table '{1}'.", connection.GetConnectionId(), tableName);
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(1, "", "[Connection: {0}]\tUnable to drop the cache table '{1}'. Query:'{2}', Error: '{3}'", connection.GetConnectionId(), tableName, builder.ToString(), StringUtil.GetExceptionMessage(ex));
                }
            }
            finally
            {
                if (resultSet != null)
                {
                    try
                    {
                        resultSet.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
