/*
 * Normalizes a parsed SQL statement in place. Unions are split and each side is normalized
 * recursively. A plain select is first walked by a normalizing visitor. If it has a table, its
 * select list, join conditions, criteria, having, group-by and order-by expressions are then
 * rewritten against a column qualifier built from the query's tables and columns. Nested join
 * tables are normalized by re-entering Normalize, and their failures go into the shared exceptions
 * list instead of being thrown. Individual joins, group-by entries and order specs are replaced
 * only when the rewriter returns a different object.
 */
using EvdeFen.Sql;
using CLAUSE_TYPE = EvdeFen.Sql.SqlModifier.CLAUSE_TYPE;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DataAccess {
    internal sealed partial class QueryNormalizer2 : QryNormalizePipeLine
    {
        /// <summary>
        /// Hands lastStep and the exception list, which this class appends to when a nested join
        /// fails, to the base pipeline.
        /// </summary>
        public QueryNormalizer2(QryNormalizePipeLine lastStep, IList<Exception> exceptions) : base(lastStep, exceptions) { }

        /// <summary>
        /// Statements that are not query statements are left untouched. A union recurses into both
        /// sides, so nested unions are handled down to their select leaves.
        /// </summary>
        public override void Normalize(SqlStatement stmnt, IDataMetadata Metadata)
        {
            if (stmnt is SqlQueryStatement)
            {
                if (stmnt is SqlSelectUnionStatement)
                {
                    Normalize(((SqlSelectUnionStatement)stmnt).GetLeft(), Metadata);
                    Normalize(((SqlSelectUnionStatement)stmnt).GetRight(), Metadata);
                }
                else
                {
                    SqlSelectStatement qry = (SqlSelectStatement)stmnt;
                    NormalizingQueryVisitor modifier = new NormalizingQueryVisitor(this, exceptions, Metadata);
                    qry.Accept(modifier);

                    // Column qualification needs a FROM table, so a select without one only gets
                    // the visitor pass.
                    if (qry.GetTable() != null)
                    {
                        // The qualifier is built once for this select and is reused below for any
                        // subquery columns it contains.
                        SqlCollection<SqlTable> tables = (SqlCollection<SqlTable>)SqlUtilities.GetTables(qry, new TableMatcher2(true));
                        ColumnQualifier scopedColumns = new ColumnQualifier(tables, qry.GetColumns());
                        NormalizeSelect(qry, scopedColumns, Metadata);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new select list, then walks the join chain from the root table, then rewrites
        /// criteria, having, group-by and order-by. Each clause uses a clause-type-specific view of
        /// the same qualifier.
        /// </summary>
        private void NormalizeSelect(SqlSelectStatement node, ColumnQualifier columns, IDataMetadata io_metadata)
        {
            SqlCollection<SqlColumn> selectColumns = node.GetColumns();
            SqlCollection<SqlColumn> newColumns = new SqlCollection<SqlColumn>();
            for (int index = 0; index < selectColumns.Size(); ++index)
            {
                SqlColumn column = selectColumns.Get(index);
                // A subquery column is kept as the same object. Only its inner select is
                // normalized recursively, using the outer qualifier, and only when that select has
                // a table.
                if (column is SqlSubQueryColumn)
                {
                    SqlSubQueryExpression subQuery = (SqlSubQueryExpression)column.GetExpr();
                    if (((SqlSelectStatement)subQuery.GetQuery()).GetTable() != null)
                        NormalizeSelect((SqlSelectStatement)subQuery.GetQuery(), columns, io_metadata);
                    newColumns.Add(column);
                }
                else
                {
                    SqlColumn rewrittenColumn = (SqlColumn)QueryRewriter.RewriteExpression(column, null, columns);
                    newColumns.Add(rewrittenColumn);
                }
            }
            node.SetColumns(newColumns);

            SqlTable table = node.GetTable();
            SqlJoin join = table.GetJoin();
            while (join != null)
            {
                SqlConditionNode condition = join.GetCondition();
                SqlTable joinTable = join.GetTable();
                // The nested join is set as the table of an empty select so that the regular
                // Normalize path handles it. If that fails, the exception is recorded and the loop
                // carries on with the original table.
                if (joinTable.IsNestedJoinTable())
                {
                    SqlSelectStatement nestedSelect = new SqlSelectStatement((Dialect)null);
                    nestedSelect.SetColumns(new SqlCollection<SqlColumn>());
                    nestedSelect.SetTable(joinTable.GetNestedJoin());
                    try
                    {
                        Normalize(nestedSelect, io_metadata);
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                    // If normalization replaced the nested join's root, a fresh table with the
                    // same name, alias and join chain wraps the new root.
                    if ((object)joinTable.GetNestedJoin() != nestedSelect.GetTable())
                        joinTable = new SqlTable((string)null, (string)null, joinTable.GetName(), joinTable.GetAlias(), joinTable.GetJoin(), nestedSelect.GetTable(), (SqlQueryStatement)null, (SqlFormulaColumn)null, (SqlCrossApply)null);
                }

                // A replaced table needs a new join that keeps the type, condition and flags,
                // bound into the root table's chain.
                if ((object)joinTable != join.GetTable())
                {
                    SqlJoin newJoin = new SqlJoin(join.GetJoinType(), joinTable, join.GetCondition(), join.IsEach(), join.HasOuter());
                    table = (SqlTable)QueryRewriter.RebindJoinTable(table, join, newJoin);
                    join = newJoin;
                }

                // The condition is rewritten after any table swap. A new condition object means
                // the join is rebound again on the possibly updated root.
                SqlConditionNode newCondition = (SqlConditionNode)QueryRewriter.RewriteExpression(condition, null, columns);
                if ((object)newCondition != condition)
                    table = (SqlTable)QueryRewriter.RebindJoinTable(table, join, new SqlJoin(join.GetJoinType(), join.GetTable(), newCondition, join.IsEach(), join.HasOuter()));

                // Advances from the current join table, which may be the newly built wrapper.
                join = joinTable.GetJoin();
            }
            node.SetTable(table);

            if (node.GetCriteria() != null)
                node.SetCriteria((SqlConditionNode)QueryRewriter.RewriteExpression(node.GetCriteria(), null, columns));
            if (node.GetHavingClause() != null)
                node.SetHavingClause((SqlConditionNode)QueryRewriter.RewriteExpression(node.GetHavingClause(), null, columns.WithClauseType(CLAUSE_TYPE.HAVING)));

            SqlCollection<SqlExpression> groupBy = node.GetGroupBy();
            for (int index = 0; index < groupBy.Size(); ++index)
            {
                SqlExpression expr = groupBy.Get(index);
                SqlExpression newExpr = (SqlExpression)QueryRewriter.RewriteExpression(expr, null, columns.WithClauseType(CLAUSE_TYPE.GROUPBY));
                // Entries are replaced in place only when the rewriter returns a new object. The
                // collection is then set back with the existing each-group-by value.
                if ((object)newExpr != expr)
                    groupBy.Set(index, newExpr);
            }

            node.SetGroupByClause(groupBy, node.GetEachGroupBy());
            SqlCollection<SqlOrderSpec> orderBy = node.GetOrderBy();
            for (int index = 0; index < orderBy.Size(); ++index)
            {
                SqlOrderSpec sqlOrderSpec = orderBy.Get(index);
                SqlExpression newExpr = (SqlExpression)QueryRewriter.RewriteExpression(sqlOrderSpec.GetExpr(), null, columns.WithClauseType(CLAUSE_TYPE.ORDERBY));
                // A changed expression gets a new order spec that keeps the direction and the
                // null-ordering settings.
                if ((object)newExpr != sqlOrderSpec.GetExpr())
                    orderBy.Set(index, new SqlOrderSpec(newExpr, sqlOrderSpec.GetOrder(), sqlOrderSpec.IsNullsFirst(), sqlOrderSpec.HasNulls()));
            }

            node.SetOrderBy(orderBy);
        }

        /// <summary>
        /// Calls RegisterResourceResolver once, before the type is first used.
        /// </summary>
        static QueryNormalizer2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
