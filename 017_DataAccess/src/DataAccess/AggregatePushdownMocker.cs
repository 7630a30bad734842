/*
 * Rewrites a single-table aggregate query into a plain select of the aggregated column, ordered by
 * that column and limited. DoCreateMockingQuery rejects any statement with grouping, ordering, a
 * having clause, several tables, joins, or nested or function tables. It then runs IsPushable on
 * every select column; IsPushable fills aggregateColumns, which the rewrite loop reads afterwards.
 * OnCreateMockingLayer builds the layer only when the next data access reports partial execution
 * and can push the order-by.
 */
using System;
using MelmeTro;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
namespace DataAccess
{
    internal sealed class AggregatePushdownMocker: MockingQueryBase
    {
        /// <summary>
        /// Compared case-insensitively with aggregate function names; a match on this name makes
        /// the rewritten query sort ascending.
        /// </summary>
        private static String ascendingFunctionName;
        /// <summary>
        /// The other accepted function name; a match on it leads to descending order.
        /// </summary>
        private static String descendingFunctionName;
        /// <summary>
        /// Filled as a side effect of IsPushable, in select-column order, and read by the rewrite
        /// loop in DoCreateMockingQuery.
        /// </summary>
        private JavaArrayList<EvdeFen.Sql.SqlFormulaColumn> aggregateColumns;
        static AggregatePushdownMocker()
        {
            QueryNormalizer2.RegisterResourceResolver();
            // Both names are set once at class load, so every instance shares them.
            ascendingFunctionName = ReturnValueCommand.DecodeTableEntry(1079446794, 9, 0, 15L);
            descendingFunctionName = ReturnValueCommand.DecodeTableEntry(1079446836, 27, 4, 4L);
        }
        public AggregatePushdownMocker(EvdeFen.Sql.SqlQueryStatement a, EvdeFen.Sql.IFunctionResolver b): base(a, b)
        {
            aggregateColumns = new JavaArrayList<EvdeFen.Sql.SqlFormulaColumn>();
        }
        /// <summary>
        /// Accepts only an aggregate whose function matches one of the two names, has exactly one
        /// parameter that is a plain column, and is not a server function; on acceptance it records
        /// the column in aggregateColumns.
        /// </summary>
        private bool IsPushable(EvdeFen.Sql.SqlExpression a)
        {
            EvdeFen.Sql.IFunction function = (EvdeFen.Sql.IFunction)base.GetAggregateFunction(a);
            if (function == null)
            {
                return false;
            }
            if (!MelmeTro.core.Utilities.EqualsIgnoreCase__(function.GetName(), ascendingFunctionName) && !MelmeTro.core.Utilities.EqualsIgnoreCase__(function.GetName(), descendingFunctionName))
            {
                return false;
            }
            // The cast assumes that any expression with an aggregate function is a formula column.
            Object parameters = ((EvdeFen.Sql.SqlFormulaColumn)a).GetParameters();
            if (!(parameters is EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>))
            {
                return false;
            }
            if (((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>)parameters).Size() != 1)
            {
                return false;
            }
            if (!(((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>)parameters).Get(0) is EvdeFen.Sql.SqlGeneralColumn))
            {
                return false;
            }
            if (base.IsServerFunction(function))
            {
                return false;
            }
            // A rejection returns before this line, so aggregateColumns holds only columns that
            // passed every check.
            this.aggregateColumns.Add((EvdeFen.Sql.SqlFormulaColumn)a);
            return true;
        }
        protected override EvdeFen.Sql.SqlQueryStatement DoCreateMockingQuery(EvdeFen.Sql.SqlQueryStatement a)
        {
            if (!(a is EvdeFen.Sql.SqlSelectStatement))
            {
                return null;
            }
            // Grouping, an existing ordering or a having clause each abort with null, because the
            // rewrite installs its own order-by and drops the aggregation.
            if (a.GetGroupBy() != null && a.GetGroupBy().Size() > 0)
            {
                return null;
            }
            if (a.GetOrderBy() != null && a.GetOrderBy().Size() > 0)
            {
                return null;
            }
            EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement)a;
            if (select.GetHavingClause() != null)
            {
                return null;
            }
            // Exactly one table is required; the type check also rejects a table list held in
            // another collection type.
            Object allTables = select.GetTables();
            if (!(allTables is EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>) || ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>)allTables).Size() != 1)
            {
                return null;
            }
            EvdeFen.Sql.SqlTable table = a.GetTable();
            if (table.HasJoin() || table.IsNestedQueryTable() || table.IsNestedJoinTable() || table.IsFunctionValueTable())
            {
                return null;
            }
            // Every select column must be pushable: a single plain column or a non-matching
            // function makes the whole query unrewritable.
            foreach (EvdeFen.Sql.SqlColumn column in a.GetColumns())
            {
                if (!this.IsPushable(column))
                {
                    return null;
                }
            }
            EvdeFen.Sql.SqlGeneralColumn sourceColumn = null;
            EvdeFen.Sql.SqlFormulaColumn firstAggregate = null;
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = null;
            using (JavaArrayListEnum<EvdeFen.Sql.SqlFormulaColumn> enumerator = aggregateColumns.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EvdeFen.Sql.SqlFormulaColumn aggregate = enumerator.Current;
                    Object parameters = aggregate.GetParameters();
                    // Repeats the single-parameter rule that IsPushable already enforces; an
                    // aggregate with no parameter list returns null here.
                    if (parameters == null || ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>)parameters).Size() > 1)
                    {
                        return null;
                    }
                    EvdeFen.Sql.SqlExpression parameter = ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>)parameters).Get(0);
                    if (!(parameter is EvdeFen.Sql.SqlGeneralColumn))
                    {
                        return null;
                    }
                    EvdeFen.Sql.SqlGeneralColumn column = (EvdeFen.Sql.SqlGeneralColumn)parameter;
                    // The first aggregate fixes the source column and the function name; later
                    // ones must match both case-insensitively. Example: f(price) AS a, f(PRICE) AS
                    // b passes, while f(price), f(cost) returns null.
                    if (sourceColumn == null)
                    {
                        sourceColumn = column;
                        firstAggregate = aggregate;
                    }
                    else if (!(MelmeTro.core.Utilities.EqualsIgnoreCase__(sourceColumn.GetColumnName(), column.GetColumnName()) && MelmeTro.core.Utilities.EqualsIgnoreCase__(firstAggregate.GetColumnName(), aggregate.GetColumnName())))
                    {
                        return null;
                    }
                    // Each aggregate becomes the bare source column under the aggregate's alias,
                    // on a cloned table, so the output names are kept.
                    EvdeFen.Sql.SqlGeneralColumn mockColumn = new EvdeFen.Sql.SqlGeneralColumn((EvdeFen.Sql.SqlTable)table.Clone(), column.GetColumnName(), aggregate.GetAlias());
                    if (columns == null)
                    {
                        columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
                    }
                    columns.Add(mockColumn);
                }
            }
            // No aggregates were collected, so there is nothing to rewrite.
            if (sourceColumn == null)
            {
                return null;
            }
            // Example: if f matches the ascending name, SELECT f(price) AS a FROM t becomes SELECT
            // price AS a FROM t ORDER BY price ASC, with the limit set below.
            bool ascending = MelmeTro.core.Utilities.EqualsIgnoreCase__(firstAggregate.GetColumnName(), ascendingFunctionName);
            EvdeFen.Sql.SqlSelectStatement mockQuery = (EvdeFen.Sql.SqlSelectStatement)a.Clone();
            mockQuery.SetColumns(columns);
            EvdeFen.Sql.SqlGeneralColumn orderColumn = new EvdeFen.Sql.SqlGeneralColumn((EvdeFen.Sql.SqlTable)table.Clone(), sourceColumn.GetColumnName());
            EvdeFen.Sql.SqlOrderSpec orderSpec = new EvdeFen.Sql.SqlOrderSpec(orderColumn
                , ascending ? EvdeFen.Sql.SortOrder.Asc : EvdeFen.Sql.SortOrder.Desc, true, false);
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderBy = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec>();
            orderBy.Add(orderSpec);
            mockQuery.SetOrderBy(orderBy);
            // The limit is a numeric literal decoded from a string table.
            mockQuery.SetLimitExpr(new SqlValueExpression(SqlValueType.NUMBER, ResponseParser.DecodeStringFromTable(4, 851953109, '¨')));
            return mockQuery;
        }
        /// <summary>
        /// Builds the mocking layer only when the next data access can evaluate the rewritten query
        /// partially and can push its order-by; any other case yields null.
        /// </summary>
        protected override execmodel.MockingDataAccess OnCreateMockingLayer(execmodel.IDataAccessExt a, EvdeFen.Sql.SqlQueryStatement b)
        {
            Object nextDataAccess = a.GetNext();
            if (!(nextDataAccess is EvdeFen.Sql.IQueryEvaluation))
            {
                return null;
            }
            Object evaluation = ((EvdeFen.Sql.IQueryEvaluation)nextDataAccess).CanExecute(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)b), 1));
            switch (((EvdeFen.Sql.IQueryEvaluationResult)evaluation).GetResultInfo())
            {
                case EvdeFen.Sql.ResultInfo.Partial:
                {
                    execmodel.PushOptimizationContext context = new execmodel.PushOptimizationContext(b, a.DataConnection(), a.Options());
                    context.ႣႭ(evaluation as EvdeFen.Sql.IQueryEvaluationResult, false);
                    if (!context.IsOrderByPushable())
                    {
                        return null;
                    }
                    // Leaves layer construction to the base class and returns null if the result
                    // is not a MockingDataAccess.
                    return base.OnCreateMockingLayer(a, b) as execmodel.MockingDataAccess;
                }
                default:
                    return null;
            }
        }
    }
}
