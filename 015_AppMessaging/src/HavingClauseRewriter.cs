using System;
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// The Having push-down class.
    /// </summary>
    /// <remarks> transforms a query, pushing Having clauses into subqueries so processing can be
    /// applied earlier
    /// </remarks>
    internal class HavingClauseRewriter : JoinConstantRewriter {
        /// <summary>
        /// Initializes a new instance of a Having transformation object.
        /// </summary>
        public HavingClauseRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }

        /// <remarks>
        /// Examines an expression and divides it into conjuncts. The expressions with
        /// fields that exist in the select are extracted and put in a pair
        /// along with the columns.
        /// </remarks>
        protected override QueryRewriter.ColumnMap BuildColumnMap(QueryCapabilityAnalyzer sc) {
            // Starts from the select-list map and adds the HAVING clause as one more mapping,
            // creating the map if the base returned null.
            QueryRewriter.ColumnMap result = base.BuildColumnMap(sc);
            ItemList<object> ops = sc.GetRankElements(OperationRank.Having); // Operations
            if(ops == null || ops.Size() == 0) {
                return result; // no HAVING clauses found
            }
            SqlStatement stmt = sc.GetStatement(); //sta
            if(!(stmt is SqlSelectStatement)) {
                return result;
            }
            SqlConditionNode expr = ((SqlSelectStatement) stmt).GetHavingClause();
            if(expr == null) {
                return result; // no HAVING clauses found
            }
            if(result == null) {
                result = new QueryRewriter.ColumnMap();
            }
            SqlCollection<SqlColumn> pushedCols = new SqlCollection<SqlColumn>();
            CollectColumns(expr, ops, pushedCols, true);
            result.AddMapping(expr, pushedCols);
            return result;
        }

        /// <remarks>
        /// Constructs a HAVING subquery if possible. The subquery will contain all
        /// select and where clauses from the source, along with the HAVING clauses
        /// that qualify for push-down.
        /// </remarks>
        protected override SqlQueryStatement BuildStatement(QueryCapabilityAnalyzer sc) {
            // Builds an outer select over a nested copy: the inner query keeps WHERE, GROUP BY and
            // the tables, while the outer query filters on the former HAVING.
            SqlStatement s = sc.GetStatement(); // stat
            if(!(s is SqlSelectStatement)) {
                // Only works on SELECT statements
                return null;
            }
            SqlCollection<SqlTable> tbls = ((SqlSelectStatement) s).GetTables(); // tbls
            // More than one table means a join, which this rewrite does not handle.
            if(tbls == null || tbls.Size() > 1) {
                // Joins not supported
                return null;
            }
            SqlSelectStatement sel = (SqlSelectStatement) s.Clone(); // selectHavingNested
            // The second clone becomes the outer query; it still holds the HAVING clause that is
            // read below.
            SqlSelectStatement select = (SqlSelectStatement) sel.Clone(); // selectOuter
            // Remove criteria
            select.SetCriteria(null);
            // Remove table
            select.SetTable(null);
            // Remove nested group-bys
            select.SetGroupByClause(new SqlCollection<SqlExpression>(), sel.GetEachGroupBy());
            // Remove tables
            select.SetTables(new SqlCollection<SqlTable>());
            // Remove limit and offset
            sel.SetLimitExpr(null);
            sel.SetOffsetExpr(null);
            // Remove order-by
            sel.SetOrderBy(new SqlCollection<SqlOrderSpec>());
            // Remove having
            sel.SetHavingClause(null);
            // Selected columns of the nested query
            SqlCollection<SqlColumn> selectedCols = sel.GetColumns(); // columns
            // Generate selected columns from nested columns
            SqlCollection<SqlColumn> outerSelectedCols =
                    new SqlCollection<SqlColumn>(); // newColumns
            // Get column expressions from select clause
            foreach(SqlColumn col in selectedCols) {
                // Outer columns refer to the inner columns by name and alias only, so aggregates
                // are evaluated once, inside.
                outerSelectedCols.Add(new SqlGeneralColumn(col.GetColumnName(), col.GetAlias()));
            }
            select.SetColumns(outerSelectedCols);
            // Find HAVING criteria
            ItemList<object> ops = sc.GetRankElements(OperationRank.Having); // Operations
            SqlConditionNode havingCriteria = select.GetHavingClause(); // havingClause
            SqlCollection<SqlColumn> pushedCols = new SqlCollection<SqlColumn>(); // usedCols
            CollectColumns(havingCriteria, ops, pushedCols, true);
            SqlCollection<SqlColumn> diffs = new SqlCollection<SqlColumn>(); // diffs
            // Filter out duplicate columns in sub query. i.e. avg(age) reported in the
            // select AND the having clause should not be evaluated twice
            foreach(SqlColumn col in pushedCols) {
                bool exists = false;
                foreach(SqlColumn oCol in selectedCols) {
                    // Aliases are compared without regard to case. For example, AVG(age) already
                    // selected under the same alias is not added again.
                    if(IdentifierComparison.EqualsIgnoreCase(col.GetAlias(), oCol.GetAlias())) {
                        // aliases match, the column is already selected
                        exists = true;
                        break;
                    }
                }
                if(!exists) {
                    diffs.Add(col);
                }
            }
            // Add aliases to existing select clause to satisfy nested query
            selectedCols.AddAll(diffs);
            sel.SetColumns(selectedCols);
            // Rebuild criteria clause with inner and outer column refs
            KeyValueMap<SqlColumn, SqlColumn> replacements =
                    new KeyValueMap<SqlColumn, SqlColumn>();
            foreach(SqlColumn col in diffs) {
                // Maps each added column to a plain column named by its alias, so the outer filter
                // refers to the inner result instead of re-aggregating.
                replacements.Put(col, new SqlGeneralColumn(col.GetAlias(), col.GetColumnName()));
            }
            SqlConditionNode critClause = ReplaceColumnRefs(havingCriteria, replacements); // critClause
            // Set criteria clause to HAVING clause with simple, non-aggregated column
            // refs (per our nested query structure)
            select.SetCriteria(critClause);
            // Clear HAVING clause in subquery
            select.SetHavingClause(null);
            // use the nested query as the table
            String subQueryAlias = tbls.Get(0).GetAlias(); // subSelectAlias
            String subQueryName = tbls.Get(0).GetName();
            select.SetTable(new SqlTable(sel, subQueryName, subQueryAlias)); // subquery
            return select;
        }

        /// <summary>
        /// Assumes the substituted tree is still a condition node; the cast throws otherwise.
        /// </summary>
        private SqlConditionNode ReplaceColumnRefs(SqlConditionNode expr,
                KeyValueMap<SqlColumn, SqlColumn> replacements) {
            return (SqlConditionNode) SubstituteColumns(expr, replacements);
        }
    }
}
