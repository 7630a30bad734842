/*
 * Flattens SELECT statements by merging nested subqueries, in the FROM table and in joined tables,
 * into the query that contains them. Normalize first runs a visitor over the statement, then
 * copies the outer clauses into a QueryClauses holder, and each MergeSubquery call adds the
 * subquery's filters, grouping, ordering and limit to that holder. EnsureMergeable rejects shapes
 * that cannot be flattened by throwing. Normalize writes all six clauses back to the statement
 * only after every merge has run.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections.Generic;

namespace DataAccess {
    internal sealed partial class QueryNormalizer3: QryNormalizePipeLine {

        /// <summary>
        /// The next stage and the shared exception list go straight to the base pipeline class;
        /// this stage keeps no state of its own.
        /// </summary>
        public QueryNormalizer3(QryNormalizePipeLine next, IList<Exception> exceptions): base(next, exceptions) {
        }

        /// <summary>
        /// Statements that are not queries pass through untouched, and a union is handled by
        /// normalizing each side on its own.
        /// </summary>
        override public void Normalize(SqlStatement statement, IDataMetadata metadata) {
            if (!(statement is SqlQueryStatement)) {
                return;
            }
            if (statement is SqlSelectUnionStatement) {
                SqlSelectUnionStatement union = (SqlSelectUnionStatement) statement;
                this.Normalize(union.GetLeft(), metadata);
                this.Normalize(union.GetRight(), metadata);
                return;
            }

            SqlQueryStatement query = (SqlQueryStatement) statement;
            // The visitor runs before any merging, so the merge steps below see the visitor's
            // output.
            query.Accept(new NormalizingQueryVisitor(this, exceptions, metadata));
            SqlTable table = query.GetTable();
            // A query with no FROM table has nothing to flatten.
            if (null == table) {
                return;
            }

            // From here on the clauses are read and changed through this holder, not through the
            // statement, until the write-back at the end.
            QueryClauses clauses = QueryClauses.FromStatement((SqlSelectStatement) query);
            if (table.IsNestedQueryTable()) {
                // For the FROM subquery a failed check is not caught, so the exception leaves
                // Normalize and no merge happens.
                EnsureMergeable(query, table.GetQuery());
                // A subquery with no FROM table is given one, so MergeSubquery can read a catalog,
                // schema and name from it.
                if (table.GetQuery().GetTable() == null) {
                    table.GetQuery().SetTable(new SqlTable(StringResolver.DecodeString(15L, null, 994180717, 3)));
                }
                SqlTable merged = MergeSubquery(clauses, table.GetQuery(), table.GetAlias());
                // When the FROM subquery was joined to other tables, its join condition still
                // names the subquery's output columns, so it is rewritten through ColumnRewriter2
                // against the subquery and the join is attached to the merged table.
                if (table.HasJoin()) {
                    SqlJoin join = table.GetJoin();
                    JavaHashtable<string, SqlCollection<SqlColumn>> columnsByAlias = new JavaHashtable<string, SqlCollection<SqlColumn>>();
                    columnsByAlias.Put(table.GetAlias(), GetOuterColumns(new SqlTable(table.GetQuery(), table.GetAlias())));
                    ColumnRewriter2 rewriter = new ColumnRewriter2(new SqlTable(table.GetQuery(), table.GetAlias()));
                    SqlConditionNode condition = (SqlConditionNode) QueryRewriter.RewriteExpression(join.GetCondition(), null, rewriter);
                    table = QueryRewriter.AppendJoin(merged, join.GetTable(), join.GetJoinType(), join.HasOuter(), join.IsEach(), condition);
                } else {
                    table = merged;
                }
            }

            // The join chain is walked one table at a time, and current moves to each joined table
            // in turn.
            SqlTable current = table;
            while (current.HasJoin()) {
                SqlJoin join = current.GetJoin();
                current = join.GetTable();
                // Only joined tables that are subqueries without joins of their own are merged;
                // any other joined table is left as written.
                if (!current.IsNestedQueryTable() || join.GetTable().GetQuery().IsJoinQuery()) {
                    continue;
                }
                // Unlike the FROM case, an unmergeable joined subquery is recorded in the
                // exception list and skipped, so the rest of the chain is still processed.
                try {
                    EnsureMergeable(query, join.GetTable().GetQuery());
                } catch (Exception ex) {
                    exceptions.Add(ex);
                    continue;
                }
                // The joined subquery adds its WHERE, HAVING, GROUP BY, ORDER BY and limit to the
                // same shared clauses as the outer query.
                SqlTable joined = MergeSubquery(clauses, current.GetQuery(), join.GetTable().GetAlias());
                // Any join that followed the subquery is re-attached to the merged table, so the
                // chain is not cut short.
                if (current.HasJoin()) {
                    joined = QueryRewriter.AppendJoin(joined, current.GetJoin().GetTable(), current.GetJoin().GetJoinType(), current.GetJoin().HasOuter(), current.GetJoin().IsEach(), current.GetJoin().GetCondition());
                }
                SqlConditionNode condition = (SqlConditionNode) QueryRewriter.RewriteExpression(join.GetCondition(), null, new ColumnRewriter2(new SqlTable(current.GetQuery(), current.GetAlias())));
                SqlJoin replacement = new SqlJoin(join.GetJoinType(), joined, condition, join.IsEach(), join.HasOuter());
                // RebindJoinTable swaps the old join for the rebuilt one inside the tree that
                // starts at table.
                table = QueryRewriter.RebindJoinTable(table, join, replacement);
            }

            // Every clause is written back, including ones no merge touched, because the holder is
            // now the only up-to-date copy.
            query.SetTable(table);
            query.SetColumns(clauses.Columns);
            ((SqlSelectStatement) query).SetHavingClause(clauses.HavingClause);
            query.SetCriteria(clauses.Criteria);
            query.SetOrderBy(clauses.OrderBy);
            ((SqlSelectStatement) query).SetGroupByClause(clauses.GroupBy, query.GetEachGroupBy());
            query.SetLimitExpr(clauses.Limit);
        }

        /// <summary>
        /// Merges one subquery, named by alias in the outer query, into the shared clauses and
        /// returns the table that replaces it. Outer expressions are rewritten with ColumnRewriter2
        /// and the subquery's own expressions with ColumnAliasRewriter.
        /// </summary>
        private SqlTable MergeSubquery(QueryClauses clauses, SqlQueryStatement subquery, string alias) {
            // When ContainsNonAggregateColumn reports true for the subquery's columns, the outer
            // WHERE is moved into HAVING and joined there with any existing HAVING condition, and
            // the WHERE is cleared.
            if (SqlQueryAnalyzer.ContainsNonAggregateColumn(subquery.GetColumns())) {
                clauses.HavingClause = (SqlConditionNode) QueryRewriter.CombineConditions(clauses.HavingClause, clauses.Criteria);
                clauses.Criteria = null;
            }

            // Set only replaces items, so the size read here stays right for the whole loop.
            int count = clauses.Columns.Size();
            ColumnRewriter2 outerRewriter = new ColumnRewriter2(new SqlTable(subquery, alias));
            for (int i = 0; i < count; i++) {
                SqlColumn column = clauses.Columns.Get(i);
                if (column is SqlWildcardColumn) {
                    continue;
                }
                // Only columns with no table, or whose table alias equals this alias ignoring
                // case, refer to the subquery; columns of other joined tables are kept as they
                // are.
                if (column.GetTable() == null || Utilities.EqualIgnoreCase(column.GetTable().GetAlias(), alias)) {
                    SqlColumn rewritten = (SqlColumn) QueryRewriter.RewriteExpression(column, null, outerRewriter);
                    clauses.Columns.Set(i, rewritten);
                }
            }

            SqlCollection<SqlColumn> innerColumns = GetOuterColumns(new SqlTable(subquery, alias));
            JavaHashtable<string, SqlCollection<SqlColumn>> columnsByAlias = new JavaHashtable<string, SqlCollection<SqlColumn>>();
            columnsByAlias.Put(alias, innerColumns);

            ColumnAliasRewriter innerRewriter = new ColumnAliasRewriter(new SqlTable(subquery, alias));
            // The outer WHERE is rewritten first and then joined with the subquery's WHERE, so
            // both filters still apply; CombineConditions receives null when either side is
            // absent.
            clauses.Criteria = (SqlConditionNode) QueryRewriter.RewriteExpression(clauses.Criteria, null, outerRewriter);
            clauses.Criteria = (SqlConditionNode) QueryRewriter.CombineConditions(clauses.Criteria, QueryRewriter.RewriteExpression(subquery.GetCriteria(), null, innerRewriter));
            clauses.HavingClause = (SqlConditionNode) QueryRewriter.RewriteExpression(clauses.HavingClause, null, outerRewriter);
            clauses.HavingClause = (SqlConditionNode) QueryRewriter.CombineConditions(clauses.HavingClause, QueryRewriter.RewriteExpression(((SqlSelectStatement) subquery).GetHavingClause(), null, innerRewriter));

            // Only plain column references in ORDER BY are rewritten; other order expressions are
            // kept.
            for (int i = 0; i < clauses.OrderBy.Size(); i++) {
                SqlOrderSpec spec = clauses.OrderBy.Get(i);
                SqlExpression expression = spec.GetExpr();
                if (!(expression is SqlGeneralColumn)) {
                    continue;
                }
                SqlColumn rewritten = (SqlColumn) QueryRewriter.RewriteExpression(expression, null, outerRewriter);
                // A result that is the same object means the rewriter changed nothing, so the
                // original spec is kept.
                if ((object) rewritten == (object) expression) {
                    continue;
                }
                // A rewritten column that has an alias is rebuilt so that it is named by that
                // alias, with the builder flag set to false.
                if (rewritten.HasAlias()) {
                    rewritten = (SqlColumn) new QueryColumnBuilder().WithExpression(rewritten).WithNameAndFlag(rewritten.GetAlias(), false).Build();
                }
                clauses.OrderBy.Set(i, new SqlOrderSpec(rewritten, spec.GetOrder(), spec.IsNullsFirst(), spec.HasNulls()));
            }

            // The subquery's ORDER BY items go after the outer ones. For example, outer ORDER BY a
            // over an inner ORDER BY b gives ORDER BY a, b, so the outer order decides first.
            for (int i = 0; i < subquery.GetOrderBy().Size(); i++) {
                SqlOrderSpec spec = subquery.GetOrderBy().Get(i);
                SqlExpression rewritten = QueryRewriter.RewriteExpression(spec.GetExpr(), null, innerRewriter);
                if ((object) rewritten != (object) spec.GetExpr()) {
                    spec = new SqlOrderSpec(rewritten, spec.GetOrder(), spec.IsNullsFirst(), spec.HasNulls());
                }
                clauses.OrderBy.Add(spec);
            }

            // GROUP BY items are rewritten in the same way as ORDER BY, and unchanged items are
            // kept.
            for (int i = 0; i < clauses.GroupBy.Size(); i++) {
                SqlExpression expression = clauses.GroupBy.Get(i);
                SqlExpression rewritten = QueryRewriter.RewriteExpression(expression, null, outerRewriter);
                if ((object) rewritten == (object) expression) {
                    continue;
                }
                if (rewritten is SqlColumn && ((SqlColumn) rewritten).HasAlias()) {
                    clauses.GroupBy.Set(i, new QueryColumnBuilder().WithExpression(rewritten).WithNameAndFlag(((SqlColumn) rewritten).GetAlias(), false).Build());
                } else {
                    clauses.GroupBy.Set(i, rewritten);
                }
            }

            // The subquery's GROUP BY expressions are appended after the outer ones.
            foreach (SqlExpression expression in subquery.GetGroupBy()) {
                clauses.GroupBy.Add(QueryRewriter.RewriteExpression(expression, null, innerRewriter));
            }

            // The tighter of the two limits is kept.
            clauses.Limit = MinLimit(clauses.Limit, subquery.GetLimitExpr());

            SqlTable result;
            // A subquery without joins is replaced by a copy of its table that takes the outer
            // alias and drops any join; a subquery with joins gives back its own table as it is.
            if (subquery.GetJoins().Size() <= 0) {
                result = new SqlTable(subquery.GetTable().GetCatalog(), subquery.GetTable().GetSchema(), subquery.GetTable().GetName(), alias, (SqlJoin) null, subquery.GetTable().GetNestedJoin(), subquery.GetTable().GetQuery(), subquery.GetTable().GetTableValueFunction(), subquery.GetTable().GetCrossApply());
            } else {
                result = subquery.GetTable();
            }
            return result;
        }

        /// <summary>
        /// Returns the smaller of two limits, keeping current when the other limit is not a literal
        /// value and taking other when current is not one. Null current counts as not a literal.
        /// </summary>
        private static SqlExpression MinLimit(SqlExpression current, SqlExpression other) {
            if (!(other is SqlValueExpression)) {
                return current;
            }
            if (!(current is SqlValueExpression)) {
                return other;
            }
            int currentValue = current.Evaluate().GetValueAsInt(-1);
            int otherValue = other.Evaluate().GetValueAsInt(-1);
            // A tie keeps current. For example, current 10 and other 5 gives 5, and 7 against 7
            // keeps current.
            return otherValue >= currentValue ? current : other;
        }

        /// <summary>
        /// Builds the list of the subquery's output columns, one for each of its columns and in the
        /// same order.
        /// </summary>
        private static SqlCollection<SqlColumn> GetOuterColumns(SqlTable table) {
            SqlCollection<SqlColumn> result = new SqlCollection<SqlColumn>();
            foreach (SqlColumn column in table.GetQuery().GetColumns()) {
                SqlColumn resolved = column;
                // For a subquery that is not a join query, each column is passed through
                // ColumnRewriter, and the cached result replaces it when one was produced.
                if (!table.GetQuery().IsJoinQuery()) {
                    SqlExpressionRewriter rewriter = new ColumnRewriter(new SqlTable(table.GetQuery().GetTable().GetAlias(), table.GetAlias()));
                    rewriter.HasChanged(column);
                    SqlColumn rewritten = (SqlColumn) rewriter.GetCachedExpression();
                    if (rewritten != null) {
                        resolved = rewritten;
                    }
                }
                result.Add(resolved);
            }
            return result;
        }

        /// <summary>
        /// Returns false for unions, for subqueries that select a SqlSubQueryColumn, and when the
        /// outer query has joins while the subquery has a WHERE or HAVING clause.
        /// </summary>
        private static bool CanMergeFilters(SqlQueryStatement outer, SqlQueryStatement inner) {
            if (inner is SqlSelectUnionStatement) {
                return false;
            }
            SqlSelectStatement select = (SqlSelectStatement) inner;
            bool hasSubQueryColumn = false;
            foreach (SqlColumn column in select.GetColumns()) {
                if (column is SqlSubQueryColumn) {
                    hasSubQueryColumn = true;
                    break;
                }
            }
            if (outer.GetJoins().Size() > 0 && (select.GetCriteria() != null || select.GetHavingClause() != null)) {
                return false;
            }
            return !hasSubQueryColumn;
        }

        /// <summary>
        /// True as soon as one formula column carries an OVER clause.
        /// </summary>
        private static bool HasWindowFunction(SqlCollection<SqlColumn> columns) {
            foreach (SqlColumn column in columns) {
                if (column is SqlFormulaColumn && ((SqlFormulaColumn) column).GetOverClause() != null) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws unless the subquery can be flattened into the outer query. It needs the outer
        /// query to have a table, which Normalize makes sure of before calling it.
        /// </summary>
        private static void EnsureMergeable(SqlQueryStatement outer, SqlQueryStatement inner) {
            bool isSelect = inner is SqlSelectStatement;
            bool simpleCriteria = outer.GetCriteria() == null || outer.GetCriteria() is SqlConditionExists;
            bool innerWithoutJoins = 0 == inner.GetJoins().Size();
            bool outerWithoutJoin = !outer.GetTable().HasJoin();
            bool joinsAllowed = innerWithoutJoins || outerWithoutJoin;
            // Plain means ContainsNonAggregateColumn reports false and there is no GROUP BY.
            bool outerPlain = !SqlQueryAnalyzer.ContainsNonAggregateColumn(outer.GetColumns()) && 0 == outer.GetGroupBy().Size();
            bool innerPlain = !SqlQueryAnalyzer.ContainsNonAggregateColumn(inner.GetColumns()) && 0 == inner.GetGroupBy().Size();
            bool noWindowFunctions = !HasWindowFunction(inner.GetColumns());
            // A star subquery is allowed only when it is not a join query and has exactly one
            // column.
            bool columnsAllowed = !inner.IsAsteriskQuery() || (!inner.IsJoinQuery() && inner.GetColumns().Size() == 1);
            bool aggregationAllowed;
            bool singleTable = true;
            // A subquery limit cannot be merged when the outer query joins or is not plain,
            // because there it would no longer apply to the subquery's rows alone.
            bool limitConflict = inner.GetLimitExpr() != null && (outer.IsJoinQuery() || !outerPlain);
            bool distinct = inner.IsDistinct();
            // A subquery without a FROM table is allowed only under a plain, unjoined outer query
            // whose WHERE is empty or an EXISTS test; Normalize then gives it a table.
            bool hasSource = inner.GetTable() != null || (outerWithoutJoin && outerPlain && simpleCriteria);

            if (inner is SqlSelectStatement) {
                singleTable = ((SqlSelectStatement) inner).GetTables().Size() <= 1;
            }

            // If both are plain, any merge is allowed. If only the outer is plain, it must have no
            // join and a simple WHERE. If the outer is not plain, the inner must be plain; for
            // example, outer GROUP BY over an inner GROUP BY is refused.
            if (outerPlain && innerPlain) {
                aggregationAllowed = true;
            } else if (outerPlain) {
                aggregationAllowed = outerWithoutJoin && simpleCriteria;
            } else {
                aggregationAllowed = innerPlain;
            }

            // All conditions must hold. CanMergeFilters comes first, so a union is refused before
            // its other checks can matter.
            bool mergeable = CanMergeFilters(outer, inner) && isSelect && joinsAllowed && aggregationAllowed && singleTable && !limitConflict && !distinct && columnsAllowed && hasSource && noWindowFunctions;
            if (!mergeable) {
                object[] args = new object[1];
                args[0] = ValueConverter.GetValueOr<object>(outer, 352, 'ŗ');
                throw ErrorMessages.CreateException(ResponseParser.DecodeStringAlternate(1, 333513043, 'Ý'), TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyedPackageLoader), 6, 1094184378), args);
            }
        }

        /// <summary>
        /// The resolver is registered once, before the class is first used.
        /// </summary>
        static QueryNormalizer3() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Mutable holder for the clauses of the query being flattened. Merges change these fields,
        /// and Normalize copies them back.
        /// </summary>
        internal sealed class QueryClauses {
            public SqlCollection<SqlColumn> Columns;
            public SqlConditionNode Criteria;
            public SqlConditionNode HavingClause;
            public SqlCollection<SqlExpression> GroupBy;
            public SqlCollection<SqlOrderSpec> OrderBy;
            public SqlExpression Limit;

            /// <summary>
            /// Each field gets whatever the statement's getter returns.
            /// </summary>
            public static QueryClauses FromStatement(SqlSelectStatement statement) {
                QueryClauses result = new QueryClauses();
                result.Columns = statement.GetColumns();
                result.GroupBy = statement.GetGroupBy();
                result.OrderBy = statement.GetOrderBy();
                result.Criteria = statement.GetCriteria();
                result.HavingClause = statement.GetHavingClause();
                result.Limit = statement.GetLimitExpr();
                return result;
            }

            /// <summary>
            /// The same resolver registration runs before this nested class is first used.
            /// </summary>
            static QueryClauses() {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }
    }
}
