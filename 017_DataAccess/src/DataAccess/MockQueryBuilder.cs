/*
 * Rewrites a SELECT whose columns include aggregate window functions into an equivalent query
 * without them. Each windowed column becomes a copy of the original query, grouped by that
 * window's PARTITION BY columns and used as a derived table. The outer query reads the aggregate
 * value from that table through an INNER JOIN on the partition columns. The result is null,
 * leaving the statement unchanged, when any window is not an aggregate, has ORDER BY or a frame,
 * or partitions by something other than a plain column.
 */
using System;
using EvdeFen.Sql;
namespace DataAccess {
using execmodel;
using global::EvdeFen.Sql;
using MelmeTro.core.j2cs;

internal sealed class MockQueryBuilder : MockingQueryBase
{
    /**
	 * Creates a new instance that replaces aggregate window functions
	 * with joined grouped subqueries.
	 * 
	 * @param statement the SqlQueryStatement to rewrite
	 * @param resolver the function resolver
	 */
    public MockQueryBuilder(SqlQueryStatement statement, IFunctionResolver resolver)
        : base(statement, resolver)
    {
    }

    protected override SqlQueryStatement DoCreateMockingQuery(SqlQueryStatement statement)
    {

        // Stays null until the very end, so every early return below means that no rewrite was
        // made.
        SqlSelectStatement mockQuery = null;
        if (statement is SqlSelectStatement)
        {
            ISqlElement columns = statement.GetColumns();
            // Created only when a windowed column is found, so null later means the select list
            // has no OVER clauses.
            JavaArrayList<SqlFormulaColumn> windowColumns = null;
            foreach (SqlColumn column in (SqlCollection<SqlColumn>)columns)
            {
                if (column is SqlFormulaColumn)
                {
                    SqlFormulaColumn formulaColumn = (SqlFormulaColumn)column;
                    ISqlElement overClause = formulaColumn.GetOverClause();
                    if (overClause != null)
                    {
                        // Found a windowed function.
                        if (windowColumns == null)
                        {
                            windowColumns = new JavaArrayList<SqlFormulaColumn>();
                        }
                        // A single non-aggregate windowed function stops the whole rewrite.
                        if (!execmodel.SelectStatement.IsAggregateFunction(formulaColumn.GetColumnName()))
                        {
                            return mockQuery;
                        }

                        windowColumns.Add(formulaColumn);
                    }
                }
            }
            if (windowColumns == null)
            {
                // Must have no windowed functions -- nothing to rewrite
                return mockQuery;
            }
            ISqlElement groupBy = statement.GetGroupBy();
            if (groupBy != null && ((SqlCollection<SqlExpression>)groupBy).Size() > 0)
            {
                throw new Exception("Must have a GroupBy clause when using aggregate over functions");
            }
            // The outer query is a clone whose column list is edited in place, while each inner
            // query below clones the untouched original so that it keeps its FROM and WHERE.
            ISqlElement outerQuery = ((SqlSelectStatement)statement.Clone());
            ISqlElement outerColumns = ((SqlSelectStatement)outerQuery).GetColumns();
            JavaArrayList<SqlTable> joinTables = new JavaArrayList<SqlTable>();
            JavaArrayList<SqlConditionNode> joinConditions = new JavaArrayList<SqlConditionNode>();
            int index;
            foreach (SqlFormulaColumn column in windowColumns)
            {
                // In the inner query, we ONLY want to list the partition-by columns
                // the overclause
                ISqlElement overClause = column.GetOverClause();
                // These must be all columns -- expressions don't count
                ISqlElement partitionBy = ((SqlOverClause)overClause).GetPartitionClause();
                // Over clause must have no order by and no frame
                ISqlElement orderBy = ((SqlOverClause)overClause).GetOrderClause();
                // An ordered window is a running aggregate, and a grouped subquery cannot
                // reproduce that, so the rewrite stops.
                if (orderBy is SqlCollection<SqlOrderSpec> && ((SqlCollection<SqlOrderSpec>)orderBy).Size() > 0)
                {
                    return mockQuery;
                }
                ISqlElement frame = ((SqlOverClause)overClause).GetFrameClause();
                if (frame is SqlFrameClause)
                {
                    return mockQuery;
                }
                // Need to replace the formula in the outer query with a general column.
                string alias = column.GetAlias() as string;
                string tableAlias = ("cdata_unique_window_function_" + execmodel.PushPattern.GetUniqueName(column.GetColumnName()));
                // Rebuilt from the name, alias and parameters only, so the inner query computes
                // the plain aggregate per group.
                SqlColumn innerColumn = new SqlFormulaColumn(column.GetColumnName(), alias, column.GetParameters());
                SqlCollection<SqlColumn> innerColumns = new SqlCollection<SqlColumn>();
                innerColumns.Add(innerColumn);
                // The partition columns become the GROUP BY of this copy.
                ISqlElement innerQuery = ((SqlSelectStatement)statement.Clone());
                ((SqlSelectStatement)innerQuery).SetColumns(innerColumns);
                ((SqlSelectStatement)innerQuery).SetGroupByClause(((SqlCollection<SqlExpression>)partitionBy), false);
                // Make sure there is no order by either!
                ((SqlSelectStatement)innerQuery).SetOrderBy(new SqlCollection<SqlOrderSpec>());

                // The derived table uses the generated name as both its name and its alias.
                SqlTable innerTable = new SqlTable(((SqlSelectStatement)innerQuery), tableAlias, tableAlias);
                // Finds the windowed column by reference in the original list and replaces the
                // entry at the same index in the cloned list. This relies on the clone keeping the
                // column order.
                for (index = 0; index < ((SqlCollection<SqlColumn>)columns).Size(); index++)
                {
                    if ((object)((SqlCollection<SqlColumn>)columns).Get(index) == (object)column)
                    {
                        SqlColumn outerColumn = new SqlGeneralColumn(innerTable, alias);
                        ((SqlCollection<SqlColumn>)outerColumns).RemoveAt(index);
                        ((SqlCollection<SqlColumn>)outerColumns).Add(index, outerColumn);
                    }
                }
                // Now - construct the join conditions
                JavaArrayList<SqlCriteria> criteria = new JavaArrayList<SqlCriteria>();
                // Each partition column is added to the inner select list so that it can be joined
                // on. The criterion compares the outer column with the inner table's column of the
                // same alias.
                foreach (SqlExpression partitionExpression in (SqlCollection<SqlExpression>)partitionBy)
                {
                    if (!(partitionExpression is SqlColumn))
                    {
                        return mockQuery;
                    }

                    SqlColumn leftColumn = ((SqlColumn)partitionExpression.Clone());
                    SqlColumn innerPartitionColumn = ((SqlColumn)partitionExpression.Clone());
                    innerColumns.Add(innerPartitionColumn);
                    criteria.Add(new SqlCriteria(leftColumn, ComparisonType.EQUAL, new SqlGeneralColumn(innerTable, leftColumn.GetAlias())));
                }
                // Now - there is the special case -- one formula column!
                ISqlElement condition;
                // A window with no PARTITION BY gets no join condition and its inner table is not
                // added to the join lists.
                if (criteria.Size() <= 0)
                {
                    continue;
                }
                if (criteria.Size() == 1)
                {
                    condition = criteria.Get(0);
                }
                else
                {
                    // Chains the criteria left-deep: for a, b and c the condition is ((a AND b)
                    // AND c).
                    index = 1;
                    condition = criteria.Get(0);
                    while (index < criteria.Size())
                    {
                        condition = new SqlCondition(((SqlConditionNode)condition), SqlLogicalOperator.And, criteria.Get(index));
                        index++;
                    }
                }
                // Tables and conditions are added in pairs, so the same index in the two lists
                // belongs to one window.
                joinTables.Add(innerTable);
                joinConditions.Add(((SqlConditionNode)condition));
            }
            // Fix the columns and table list for the outer SELECT
            SqlJoin join = null;
            // Builds the join chain from the last inner table back to the first. For inner tables
            // T1 and T2 it first makes INNER(T2), then clones T1 carrying that join, giving T1
            // joined to T2.
            index = joinTables.Size() - 1;
            while (index >= 0)
            {
                ISqlCloneable joinTable = JoinPushdownOptimizer.CloneTableWithJoin(joinTables.Get(index), join);
                join = new SqlJoin(JoinType.INNER, joinTable as SqlTable, joinConditions.Get(index));
                index--;
            }
            ISqlElement tables = ((SqlSelectStatement)outerQuery).GetTables();
            // Checked before the FROM list is replaced by a single root table below.
            bool singleTable = (((SqlCollection<SqlTable>)tables).Size() == 1);
            // Walks the original FROM tables from last to second. Each clone carries the chain
            // built so far and takes its join type and condition from the join of the table before
            // it.
            index = ((SqlCollection<SqlTable>)tables).Size() - 1;
            while (index >= 1)
            {
                ISqlCloneable joinedTable = JoinPushdownOptimizer.CloneTableWithJoin(((SqlCollection<SqlTable>)tables).Get(index), join);
                ISqlElement previousJoin = ((SqlCollection<SqlTable>)tables).Get((index - 1)).GetJoin();
                // A FROM list whose tables are not linked by explicit joins cannot be chained, so
                // the rewrite stops.
                if (previousJoin == null)
                {
                    return mockQuery;
                }
                join = new SqlJoin(((SqlJoin)previousJoin).GetJoinType(), joinedTable as SqlTable, ((SqlJoin)previousJoin).GetCondition());
                index--;
            }
            // The first FROM table carries the whole chain and becomes the only table of the outer
            // query.
            ISqlCloneable rootTable = JoinPushdownOptimizer.CloneTableWithJoin(((SqlCollection<SqlTable>)tables).Get(0), join);
            ((SqlSelectStatement)outerQuery).SetColumns(((SqlCollection<SqlColumn>)outerColumns));
            ((SqlSelectStatement)outerQuery).SetTable(rootTable as SqlTable);

            if (singleTable)
            {
                // Called only when the original query had exactly one FROM table.
                ႣႭ(rootTable as SqlTable);
            }
            mockQuery = ((SqlSelectStatement)outerQuery);
        }
        return mockQuery;
    }
}
}
