using System;
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// An <see cref="IResultSet"/> implementation that obtains its rows from
    /// the query processing pipeline.
    /// </summary>
    internal class QueryResultSet : IResultSet {
        /// <summary>
        /// Constructs a new result set for the given connection and context.
        /// </summary>
        internal QueryResultSet(IDataConnection connection, QueryContext context) {
            this.connection = connection;
            this.context = context;
        }

        /// <summary>
        /// Executes a select statement, and sets the iterator to its results.
        /// </summary>
        /// <param name="query">  The query to execute. </param>
        /// <param name="parameters">  The parameters to build the query (can be null).
        /// </param>
        /// <param name="rowcount">  The indicator of what processing is being applied to the query. </param>
        /// <param name="transform">The mapped query processor.</param>
        /// <param name="values">The cached values of the query.</param>
        internal void Execute(SqlQueryStatement query, QueryParameterCollection parameters, int rowcount, QueryCapabilityAnalyzer transform, SqlValueCache values) {
            try {
                // Rewind runs after a successful build, so the cursor starts before the first row.
                this.source = this.ExecuteCore(query, parameters, transform, values, rowcount);
                Rewind();
            } catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Sets up the pipeline and processes the result to be returned upon iteration.
        /// </summary>
        /// <param name="query">The query that is to be processed.</param>
        /// <param name="parameters">The parameters that are to be assigned during processing.</param>
        /// <param name="transform">The mapped query processor.</param>
        /// <param name="values">The cached values of the query.</param>
        /// <param name="mode">The indicator of what processing is being applied to the query.</param>
        /// <returns>The source that produces the results of the query.</returns>
        protected virtual IJoinSource ExecuteCore(SqlQueryStatement query, QueryParameterCollection parameters, QueryCapabilityAnalyzer transform, SqlValueCache values, int mode) {
            // wipe our former state
            ResetState();

            // setup the production chain, execute it, and store the final iterator
            DefaultResultBuilder xDataSource = CreateResultBuilder();
            // Builds the pipeline in two passes: the result builder passes first, and its result
            // then feeds the plan builder.
            IParameterContext sxc = new ParameterContext(parameters, mode, transform);
            StatementNode<IDataConnection> pipe = CreatePipeline(query, sxc);
            pipe.Dispatch<QueryContext2>(xDataSource);
            xDataSource.GetResult().Initialize(sxc, values);

            // Union queries get a separate plan type.
            ExecutionPlanBuilder xProcessor = CreatePlanBuilder(xDataSource.GetResult(), query is SqlSelectUnionStatement);
            pipe.Dispatch<IJoinSource>(xProcessor);
            return xProcessor.GetResult();
        }

        /// <summary>
        /// Sets up a processor to build the SQL result set in the pipeline. 
        /// </summary>
        /// <param name="query">  The query that is to be set up. </param>
        /// <param name="parameterContext">  Contains variables and parameters for the query. </param>
        /// <returns> The pipeline. </returns> 
        private StatementNode<IDataConnection> CreatePipeline(SqlQueryStatement query, IParameterContext parameterContext) {
            if(query is SqlSelectUnionStatement) {
                return CreateUnionPlan(query, parameterContext);
            } else {
                return CreateSelectPlan(query, parameterContext);
            }
        }

        private DefaultResultBuilder CreateResultBuilder() {
            return new DefaultResultBuilder(connection);
        }

        private ExecutionPlanBuilder CreatePlanBuilder(QueryContext2 result, bool union) {
            if(!union) {
                return new ExecutionPlanBuilder(connection, context, result);
            } else {
                return new UnionLimitPlan(connection, context, result);
            }
        }

        private QueryResolver CreateSelectPlan(SqlQueryStatement query, IParameterContext parameterContext) {
            return new QueryResolver(connection, context, (SqlSelectStatement) query, null, parameterContext);
        }

        private UnionSelectPlan CreateUnionPlan(SqlQueryStatement query, IParameterContext parameterContext) {
            return new UnionSelectPlan(connection, context, (SqlSelectUnionStatement) query, null, parameterContext);
        }

        private object GetCurrentValue(int column) {
            if(source != null) {
                // Reads from the current page at rowIndex; this assumes Next has positioned the
                // cursor on a row.
                return source.AsRowSource().GetOutput()[this.rowIndex].GetItem(column).GetRawValue();
            }
            return null;
        }

        /// <summary>
        /// The date pattern for the driver.
        /// </summary>
        private string GetDatePattern() {
            if(datePattern != null) {
                return datePattern;
            }
            // Cached after the first call; the pattern comes from the provider converter's
            // culture.
            datePattern = ParameterContext.GetSettings(true).GetCulture().DateTimeFormat.ShortDatePattern;
            return datePattern;
        }

        private void ResetState() { /* no-op */}

        private void CloseSource() {
            if(source != null) {
                source.CloseJoin(true);
            }
            source = null;
        }

        private bool Rewind() {
            if(source == null) {
                return false;
            }
            // firstFetch is reset so the next page request is treated as the first again.
            this.rowIndex = BeforeFirstRow;
            firstFetch = true;
            return true;
        }

        private int GetRowCount() {
            IRowSource2 rows = source == null ? null : source.AsRowSource();
            if(rows != null) {
                return rows.GetOutput().Size();
            }
            return 0;
        }

        private bool FetchNext() {
            // Sets rowIndex to 0 for the newly fetched page. SetFetchAll receives true only on the
            // first fetch after a rewind.
            this.rowIndex = BeforeFirstRow + 1;
            bool first = firstFetch;
            firstFetch = false;
            return source.SetFetchAll(first);
        }

        /// <summary>
        /// Checks to see if there is a next row to process.
        /// </summary>
        /// <returns> True if there is another row to process, false if not.
        /// </returns>
        public bool Next() {
            // The position is logged 1-based: for example, rowIndex 0 of a 10-row page logs "1 of
            // 10".
            if(ParameterContext.IsLogging()) {
                int rowcount = GetRowCount();
                ParameterContext.LogDebug("ExecRS.Cursor: " + (this.rowIndex + 1) + " of " + rowcount);
            }
            if(source == null) {
                return false;
            }
            // Past the end of the current page, the next page is fetched; for example, with 10
            // rows, index 10 triggers FetchNext.
            int pageSize = source.AsRowSource().GetOutput().Size();
            this.rowIndex++;
            return this.rowIndex < pageSize || FetchNext();
        }

        /// <summary>
        /// Checks to see if there is a previous row to process.
        /// </summary>
        /// <returns> Always false.
        /// </returns>
        public bool Previous() {
            return false;
        }

        /// <summary>
        /// Retrieves the metainfo for this table.
        /// </summary>
        /// <returns> An array of column information, one element for each column within this
        ///         result set.</returns>
        public ColumnInfo[] GetMetadata() {
            return source.GetColumnInfos();
        }

        /// <summary>
        /// Close this iterator's resources.
        /// </summary>
        public void Close() {
            CloseSource();
        }

        /// <summary>
        /// A select affects no rows: -1, as for any result with rows.
        /// </summary>
        /// <returns> -1.</returns>
        public int GetRowsAffected() {
            return -1;
        }

        /// <summary>
        /// Positions the cursor before the first row, so that Next() returns the
        /// first row. Only <see cref="BeforeFirstRow"/> is supported.
        /// </summary>
        /// <param name="row"> the row to position the iterator at. </param>
        /// <returns>True if the cursor is set at the desired record.</returns>
        public bool Absolute(int row) {
            // Any row other than BeforeFirstRow, or having no source, returns false.
            return row == BeforeFirstRow && Rewind();
        }

        /// <summary>
        /// </summary>
        /// <returns> The number of columns of a result set.
        /// </returns>
        public int GetColumnCount() {
            return source.GetColumnCount2();
        }

        /// <summary>
        /// Return the value of a column given its column number
        /// (0-based)
        /// </summary>
        /// <param name="column"> Column number, 0-based
        /// </param>
        /// <returns> The value of the given column.
        /// </returns>
        public object GetValue(int column) {
            return GetValue(column, GetMetadata()[column].GetDataType());
        }

        /// <summary>
        /// Return the value of a column given its column number (0-based) and data
        /// type. The data type -99 indicates
        /// that the original data type of the column should be used.
        /// </summary>
        /// <param name="column">  Column number, 0-based. </param>
        /// <param name="dataType">  The data type of the expected result. </param>
        /// <returns> The value of the given column.
        /// </returns>
        public object GetValue(int column, int dataType) {
            // -99 asks for the raw value. A DateTime is still wrapped as a DateValue first, even
            // when no conversion is requested.
            object value = GetCurrentValue(column);
            if(value == null) {
                return value;
            }
            if(value is DateTime) {
                value = new DateValue((DateTime) value);
            }

            if(dataType == -99) {
                return value;
            }

            ColumnInfo[] meta = GetMetadata();

            int serverType = meta[column].GetDataType();

            // no conversion needed when the types already match
            if(dataType == serverType) {
                return value;
            }

            string valueString;
            // Time and date values are formatted with their own patterns before
            // being converted to the requested type.
            if(serverType == 17) {
                string format = ((DateValue) value).GetMillisecond() > 0 ? "HH:mm:ss.fff" : "HH:mm:ss";
                valueString = ParameterContext.GetSettings(true).FormatWithPattern(value, format);
            } else if(serverType == 5) {
                // Apply once, in case there is a connection-specific variation in the
                // datetime format
                valueString = ParameterContext.GetSettings(true).FormatWithPattern(value, GetDatePattern());
            } else {
                valueString = ParameterContext.GetSettings(true).FormatValue(value);
            }

            // Type 16 receives the formatted text directly; other types are parsed from that text
            // using the column scale.
            if(dataType == 16) {
                return valueString;
            }

            int scale = meta[column].GetScale();
            return ParameterContext.GetSettings(true).ConvertValue(valueString, dataType, scale);
        }

        public void AddNextPageWatcher(INextPageWatcher watcher) {
            source.SetWatcher(watcher);
        }

        /// <summary>
        /// Right now, the only row we know we will always have is the first one. </summary>
        public static int BeforeFirstRow = -1;
        private IJoinSource source;
        private IDataConnection connection;
        private QueryContext context;
        private int rowIndex;
        private string datePattern;
        private bool firstFetch = true;
    }
}
