/*
 * Executes INSERT, UPDATE and DELETE statements and turns their outcome into an affected-rows
 * result. Before execution, ApplyDefaults and RewriteQuery apply the date format, coerce column
 * values and re-resolve the target table, and OnPrepare rejects INSERT ... SELECT unless bulk mode
 * is configured; these checks and rewrites are skipped when the connection's transport flag is
 * set. ExecuteCore runs either the prepared query or one built from the parsed statement.
 * ProcessResult then reads the returned rows through CollectBatchRows and ReadRows, derives the
 * affected count and passes both to the connection's metadata loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Expresses the nature of the result of the INSERT/DELETE/UPDATE statement.
    /// </summary>
    internal class BatchExecutor : StatementBase
    {
        /// <summary>
        /// Performs the actual query execution.
        /// </summary>
        /// <returns>The results of the query.</returns>
        protected internal override IResultSet ExecuteCore()
        {
            // Writes are refused on a connection whose "readonly" property is true, unless the
            // transport flag is set, in which case the check is bypassed.
            if (this.Connection.GetBoolProperty("readonly", false) && !this.Connection.GetTransportFlag())
            {
                throw ErrorFactory2.Create("ExecuteException", "The read-only data source supports only SELECT queries.", new object[0]
                {
                });
            }
            // With a prepared query the statement runs as prepared and Table is left untouched;
            // otherwise Table is resolved first, because ProcessResult later records its results
            // against this.Table.
            IDataAccess dataAccess = this.Connection.GetDataAccess();
            IResultSet resultSet;
            if (this.PreparedQuery != null)
            {
                resultSet = dataAccess.ExecuteQuery(this.PreparedQuery, this.Parameters, this.Behavior);
            }
            else
            {
                this.Table = this.GetResolvedTable();
                // The ad-hoc query carries the command type and the statement label; the third
                // argument is passed as null.
                SQLQuery query = new SQLQuery(this.Query, this.CommandType, (string)null, this.GetLabel());
                resultSet = dataAccess.ExecuteQuery(query, this.Parameters, this.Behavior);
            }
            IResultSet result;
            // If post-execution processing throws, the already opened result set is closed before
            // the original exception is rethrown, and any failure from Close is swallowed so that
            // it cannot replace the first error.
            try
            {
                this.ProcessExecutionResult();
                result = resultSet;
            }
            catch (Exception originalException)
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
                throw originalException;
            }
            return result;
        }

        /// <summary>
        /// Performs predefined processing before executing a query.
        /// </summary>
        protected internal override void ApplyDefaults()
        {
            // Under the transport flag the query is passed through unchanged.
            if (!this.Connection.GetTransportFlag())
            {
                // The date format is applied before the rewrite so that the rewrite sees the
                // formatted statement.
                this.ApplyDateFormat();
                if (this.RewriteQuery())
                {
                    // Table is resolved again only when the query was rewritten, so that it
                    // matches the statement that will actually run.
                    this.Table = this.GetResolvedTable();
                }
            }
        }

        /// <summary>
        /// Performs predefined processing before updating and rejects unsupported batch operations.
        /// </summary>
        protected internal override void OnPrepare()
        {
            // The base preparation runs first, so its checks apply even when bulk mode is enabled.
            base.OnPrepare();
            // Only an INSERT fed by a SELECT (see HasBatchOperations) is refused, and only while
            // the IsBulkModeSupport setting is false and the transport flag is off.
            if (!this.Connection.GetTransportFlag() && this.HasBatchOperations() && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.IsBulkModeSupport, false))
            {
                throw ErrorFactory2.Create("", ErrorFactory2.Format("Batch operations are not supported.", 
                    new object[0]
                {
                }), new object[0]
                {
                });
            }
        }

        /// <summary>Converts the bulk processing result.
        /// </summary>
        /// <param name="e">Processing result.</param>
        /// <returns>The result.
        /// </returns>
        protected internal override IResultSet ProcessResult(IResultSet e)
        {
            e = base.ProcessResult(e);
            // A one-element array serves as an output slot through which CollectBatchRows returns
            // the affected count alongside its rows.
            int[] array = new int[1];
            // Under the new result-set policy only the count is kept: the source is closed in the
            // finally block even if reading the count throws, and no rows or metadata are
            // recorded.
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.UseNewResultSetPolicy, false))
            {
                try
                {
                    array[0] = e.GetRowsAffected();
                }
                finally
                {
                    e.Close();
                }
                return new AffectedRowsResultSet(array[0]);
            }
            QueryState pft = this.Connection.GetMetadataLoader();
            object value = this.GetContextValue("batchid");
            // The "batchid" context value is turned into a string, and stays null when absent.
            string e2 = (value != null) ? (value + "") : null;
            ItemList<DataRow2> rows;
            try
            {
                // The source is closed whether collection succeeds or fails; exceptions from Close
                // are swallowed so that a collection error propagates unchanged.
                rows = this.CollectBatchRows(e, array);
            }
            finally
            {
                try
                {
                    e.Close();
                }
                catch (Exception)
                {
                }
            }
            // The metadata loader receives the table, batch id, rows and count before the wrapping
            // result set is returned.
            pft.SetResult(this.Table, e2, rows, array[0]);
            return new AffectedRowsResultSet(rows, array[0]);
        }

        /// <summary>
        /// Rewrites the query before it is executed.
        /// </summary>
        /// <returns>true if the query was rewritten.</returns>
        public override bool RewriteQuery()
        {
            // The coercer reports whether it changed the query; on true the same query object is
            // handed to ReplaceQuery. The returned flag comes from the base rewrite alone.
            if (!this.Connection.GetTransportFlag() && new ColumnValueCoercer(this.Connection).Modify(this.Query))
            {
                this.ReplaceQuery(this.Query);
            }
            return base.RewriteQuery();
        }

        /// <summary>
        /// Checks whether a batch operation can be executed.
        /// </summary>
        /// <returns>
        /// A value indicating whether a batch operation can be executed.
        /// </returns>
        protected internal virtual bool HasBatchOperations()
        {
            // True only for an INSERT whose source is a SELECT; a null query or any other
            // statement yields false.
            return this.Query != null && this.Query.GetInsert() != null && this.Query.GetInsert().GetSelect() != null;
        }

        /// <summary>
        /// Get the number of operations and batch operation results based on the result set.
        /// </summary>
        /// <param name="e">Batch operation results</param>
        /// <param name="g">Batch number of operations.</param>
        /// <returns>
        /// batch operation results.
        /// </returns>
        private ItemList<DataRow2> CollectBatchRows(IResultSet e, int[] g)
        {
            // -1 means that no row supplied an explicit affected count.
            int num = -1;
            ItemList<DataRow2> rows = null;
            ItemList<DataRow2> sourceRows = this.ReadRows(e);
            if (sourceRows != null)
            {
                using (ItemEnumerator2<DataRow2> enumerator = sourceRows.Iterate())
                {
                    while (enumerator.MoveNext())
                    {
                        DataRow2 current = enumerator.s;
                        // The output list is created on the first row, so an empty source list
                        // leaves rows null.
                        if (rows == null)
                        {
                            rows = new ItemList<DataRow2>();
                        }
                        // A row carrying "@isnonquery" supplies the count from its "affectedrows"
                        // value, defaulting to 1 when that value does not parse; when several rows
                        // carry it, the last one wins.
                        if (current.GetValue("@isnonquery") != null)
                        {
                            num = StringUtil.ParseInt(current.GetValue("affectedrows"), 1);
                        }
                        rows.Add(current);
                    }
                }
            }
            else
            {
                rows = null;
            }
            // Without an explicit count, the number of collected rows is used, or the source's own
            // affected count when there are none. For example, three unmarked rows give 3, while
            // an empty or null list falls back to e.GetRowsAffected().
            if (num == -1)
            {
                num = ((rows == null) ? e.GetRowsAffected() : rows.Size());
            }
            g[0] = num;
            return rows;
        }

        /// <summary>
        /// Obtains the result table from the result set.
        /// </summary>
        /// <param name="e">Target result set.</param>
        /// <returns>
        /// Result table.
        /// </returns>
        private ItemList<DataRow2> ReadRows(IResultSet e)
        {
            // These two result-set types already hold their rows as a list, which is returned
            // directly without moving their cursor.
            if (e is PagedResultSet)
            {
                return ((PagedResultSet)e).GetRows();
            }
            if (e is AffectedRowsResultSet)
            {
                return ((AffectedRowsResultSet)e).GetRows();
            }
            // Any other result set is read forward to its end, and the result stays null when it
            // has no rows.
            ItemList<DataRow2> rows = null;
            while (e.Next())
            {
                if (rows == null)
                {
                    rows = new ItemList<DataRow2>();
                }
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                // Each column is read by its ordinal; non-null values are stored as strings, and
                // null values are stored as null.
                IEnumerator enumerator = e.GetMetadata().GetEnumerator();
                using (enumerator as IDisposable)
                {
                    while (enumerator.MoveNext())
                    {
                        ColumnInfo columnInfo = (ColumnInfo)enumerator.Current;
                        object value = e.GetValue(columnInfo.GetOrdinal());
                        string columnName = columnInfo.GetColumnName();
                        string text = null;
                        if (value != null)
                        {
                            text = value + "";
                        }
                        // Column names are XML-encoded because they become attribute names on the
                        // record.
                        row.SetAttributeValue(StringUtil.EncodeXmlName(columnName), text);
                    }
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Processes the preprocessing result.
        /// </summary>
        private void ProcessExecutionResult()
        {
        }

        private string GetErrorStatus(DataRow2 e)
        {
            string text = "";
            string text2 = e.GetValue("Success");
            string text3 = e.GetValue("ErrorMessage");
            string text4 = e.GetValue("ErrorStatusCode");
            if (StringUtil.EqualsIgnoreCase("false", text2) || !StringUtil.IsNullOrEmpty(text3))
            {
                text = (StringUtil.IsNullOrEmpty(text4) ? "FAILED" : (text4 + ":" + text3));
            }
            return text;
        }
    }
}
