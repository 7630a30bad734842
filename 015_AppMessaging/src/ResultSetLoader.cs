/*
 * Feeds one joined table to a JoinCursor by opening a result set for it and copying each row's
 * values into the evaluation context. OpenResult picks the query to run: a select built from the
 * nested join, the table's own subquery, or a select pushed down for the table. It runs that query
 * inside a trace context. FetchRow then reads rows until the result is exhausted, and hasRows
 * stays false after that until CloseResult or GetRowsOffset sets it again. The paging methods cast
 * the result set to IPageResult.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class ResultSetLoader : JoinCursor<IResultSet>
    {
        private IDataAccess dataAccess;
        private QueryContext context;
        private bool hasRows;
        private bool isSemiJoin;

        internal ResultSetLoader(IDataAccess source, QueryContext queryContext, SqlTable table, JoinType joinType) : base(table, joinType)
        {
            dataAccess = source;
            context = queryContext;
            // Left semi joins run their pushed query against the connection's own data access
            // (context.GetDataAccess()) rather than the wrapped source.
            isSemiJoin = joinType.Equals(JoinType.LEFT_SEMI);
        }

        protected override ColumnInfo[] BuildColumns(IResultSet resultSet, QueryContext2 queryContext)
        {
            return resultSet.GetMetadata();
        }

        protected override void ReleaseResult(IResultSet resultSet)
        {
            if (resultSet != null)
            {
                resultSet.Close();
            }
        }

        protected override IResultSet OpenResult(QueryContext2 queryContext, SqlTable table, ColumnInfo[] columns, int maxRows)
        {
            // The trace name matters only when tracing is on, because EnterTraceContext ignores it
            // otherwise.
            string traceName = ExecutionModel.TracingEnabled ? "Executing query pushed into " + dataAccess : "";
            SqlQueryStatement query;
            if (table.GetNestedJoin() != null)
            {
                query = queryContext.BuildSelect(isSemiJoin, table, true, context.GetConnection()).GetSelect();
                if (ExecutionModel.TracingEnabled)
                {
                    traceName = "*** Executing nested join ***";
                }
            }
            else
            {
                query = table.GetQuery();
                if ((query != null) && (ExecutionModel.TracingEnabled))
                {
                    traceName = "*** Executing sub-query ***";
                }
            }
            IResultSet result = null;
            Exception error = null;
            try
            {
                ExecutionModel.EnterTraceContext(traceName);
                // Select and union queries run with their own parameters through the model's
                // ExecuteSelect. Anything else, including a null query, falls back to a select
                // pushed down for the table.
                if (query != null && (query is SqlSelectStatement || query is SqlSelectUnionStatement))
                {
                    result = ExecuteWithParameters(query, maxRows, queryContext);
                }
                else
                {
                    result = ExecutePushedQuery(table, queryContext, maxRows);
                }
            }
            catch (Exception ex)
            {
                error = ex;
                throw;
            }
            finally
            {
                ExecutionModel.ExitTraceContext(error, result);
            }

            return result;
        }

        private IResultSet ExecutePushedQuery(SqlTable table, QueryContext2 queryContext, int maxRows)
        {
            IDataConnection connection = context.GetConnection();
            SqlParser parser = queryContext.BuildSelect(isSemiJoin, table, false, connection);
            if (ExecutionModel.TracingEnabled)
            {
                Console.Out.WriteLine("*** Pushed query *** " + parser.GetStatement());
            }

            // When HasTable is true for the table, no query is run. Only the table's columns are
            // fetched from the source and converted, giving an empty result with matching
            // metadata.
            if (queryContext.HasTable(table))
            {
                ColumnInfo[] columns = dataAccess.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
                if (ExecutionModel.TracingEnabled)
                {
                    Console.Out.WriteLine("*** Pushed query suppressed because empty resultset is expected. Metadata request only *** ");
                }

                ColumnInfo[] metaColumns = InfoUtilities.ConvertToMetaInfos(columns);
                return CreateEmptyResult(metaColumns);
            }

            SQLQuery query = new SQLQuery(parser, 1, null, null);
            IDataAccess target = isSemiJoin ? context.GetDataAccess() : dataAccess;
            QueryParameterCollection parameters = queryContext.GetParameters(table);
            context.LogExecutingQuery(parser.GetOriginal());
            return target.ExecuteQuery(query, parameters, maxRows);
        }

        private IResultSet CreateEmptyResult(ColumnInfo[] columns)
        {
            return new EmptyResultSet(columns);
        }

        /// <summary>
        /// Copies each parameter expression's name, type and value into a new collection, then runs
        /// the statement through the execution model with the query context's value cache.
        /// </summary>
        protected IResultSet ExecuteWithParameters(SqlQueryStatement statement, int maxRows, QueryContext2 queryContext)
        {
            QueryParameterCollection parameters = new QueryParameterCollection();
            foreach (SqlValueExpression expression in statement.GetParameterList())
            {
                QueryParameter parameter = new QueryParameter(expression.GetParameterName(), expression.GetParameterDataType(), expression.GetParameterValue());
                parameters.Add(parameter);
            }

            return context.ExecuteSelect(statement, parameters, maxRows, queryContext.GetValueCache());
        }

        /// <summary>
        /// Rewinds to before the first row and re-enables FetchRow, so the same result can be read
        /// again from the start.
        /// </summary>
        protected override void CloseResult(IResultSet resultSet)
        {
            resultSet.Absolute(QueryResultSet.BeforeFirstRow);
            hasRows = true;
        }

        protected override IEvaluationContext FetchRow(IResultSet resultSet, IEvaluationContext row)
        {
            // A null result, a spent result or a false Next all give null and leave hasRows false.
            if (resultSet == null || !hasRows || !resultSet.Next())
            {
                hasRows = false;
                return null;
            }

            ColumnInfo[] columns = resultSet.GetMetadata();
            for (int index = 0; index < columns.Length; index++)
            {
                // Each column value is wrapped with that column's data type and appended to the
                // row in column order.
                row.AddItem(new RankedValue(resultSet.GetValue(index), columns[index].GetDataType()));
            }

            return row;
        }

        /// <summary>
        /// Returns the current page's row count when SetIndexWithinPage(-1) succeeds, and -1
        /// otherwise.
        /// </summary>
        protected override int GetTotalRows(IResultSet resultSet)
        {
            if (((IPageResult)resultSet).SetIndexWithinPage(-1))
            {
                return ((IPageResult)resultSet).GetRowsInPage();
            }

            return -1;
        }

        protected override int GetRowsOffset(IResultSet resultSet)
        {
            // Advances to the next page. On success it re-enables FetchRow and returns that page's
            // row count; otherwise it returns -1.
            if (((IPageResult)resultSet).NextPage() && ((IPageResult)resultSet).SetIndexWithinPage(-1))
            {
                hasRows = true;
                return ((IPageResult)resultSet).GetRowsInPage();
            }

            return -1;
        }

        protected override void SetPageWatcher(IResultSet resultSet, INextPageWatcher watcher)
        {
            resultSet.AddNextPageWatcher(watcher);
        }

        /// <summary>
        /// Carries metadata but no rows: every navigation call returns false, values are null and
        /// the affected-row count is 0.
        /// </summary>
        private sealed class EmptyResultSet : IResultSet
        {
            private ColumnInfo[] columns;

            public EmptyResultSet(ColumnInfo[] metadata)
            {
                columns = metadata;
            }

            public bool Previous()
            {
                return false;
            }

            public bool Next()
            {
                return false;
            }

            public bool Absolute(int row)
            {
                return false;
            }

            public void Close()
            {
            }

            public ColumnInfo[] GetMetadata()
            {
                return columns;
            }

            public object GetValue(int column)
            {
                return null;
            }

            public object GetValue(int column, int type)
            {
                return null;
            }

            public int GetColumnCount()
            {
                return columns.Length;
            }

            public int GetRowsAffected()
            {
                return 0;
            }

            public void AddNextPageWatcher(INextPageWatcher watcher)
            {
            }
        }
    }
}
