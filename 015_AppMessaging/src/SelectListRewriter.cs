/*
 * Select-list push-down: BuildColumnMap pairs every selected column with the columns beneath it
 * that can be pushed to a subquery, using CollectColumns to walk each expression against the
 * operations ranked as select-list items, while BuildStatement contributes no statement.
 * SubstituteColumns copies an expression tree with mapped columns swapped in; both helpers
 * recognise the same node kinds: formulas, conditions, criteria, negations and expression lists.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    /// <summary>
    /// The select list push-down class.
    /// </summary>
    /// <remarks> transforms a query, pushing select list items into subqueries. </remarks>
    internal class SelectListRewriter : QueryRewriter {
        /// <summary>
        /// Initializes a new instance of a select list transformation object.
        /// </summary>
        public SelectListRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }

        /// <summary>
        /// No rewritten statement is produced here; this rewriter only supplies a column map.
        /// </summary>
        protected override SqlQueryStatement BuildStatement(QueryCapabilityAnalyzer sc) {
            return null;
        }

        /// <remarks>
        /// Examines the selected columns. The expressions with
        /// fields that can be pushed down are extracted and put in a pair
        /// along with the sql columns.
        /// </remarks>
        protected override QueryRewriter.ColumnMap BuildColumnMap(QueryCapabilityAnalyzer sc) {
            ItemList<object> ops = sc.GetRankElements(OperationRank.SelectListItem);
            // Null, not an empty map, when no operation is ranked as a select-list item, so
            // callers must test for null.
            if (ops == null || ops.Size() == 0) {
                return null; // no select list items found
            }
            SqlCollection<SqlColumn> tcols = sc.GetStatement().GetColumns();
            QueryRewriter.ColumnMap result = new QueryRewriter.ColumnMap();
            // Each selected column gets its own mapping, even when nothing under it qualifies and
            // its list stays empty.
            foreach(SqlColumn tcol in tcols) {
                SqlCollection<SqlColumn> pushedCols = new SqlCollection<SqlColumn>();
                CollectColumns(tcol, ops, pushedCols, true);
                result.AddMapping(tcol, pushedCols);
            }
            return result;
        }

        /// <summary>
        /// Recursive walk that appends columns to pushedCols; while matchNeeded is true the current
        /// node must still reference an operation, and a column is added only after matching has
        /// been switched off for it or an enclosing node.
        /// </summary>
        protected void CollectColumns(SqlExpression expr, ItemList<object> ops, SqlCollection<SqlColumn> pushedCols, bool matchNeeded) {
            // Constants and sub queries are always safe to re-use
            if(expr is SqlValueExpression || expr is SqlSubQueryExpression) {
                return;
            }
            if(matchNeeded) {
                // Any match kind other than None counts, unlike the Direct-only checks used when
                // splitting join criteria.
                bool found = false;
                using(ItemEnumerator2<object> i = ops.Iterate()) {
                    while(i.MoveNext()) {
                        object op = i.s;
                        if(QueryCapabilityAnalyzer.FindReference(expr, op) != QueryCapabilityAnalyzer.MatchKind.None) {
                            found = true;
                            break;
                        }
                    }
                }
                // Matching turns off for this node and stays off for every descendant, since the
                // false value is what gets passed down.
                if(!found) {
                    matchNeeded = false;
                }
            }
            // Column expressions should always be safe to push down once the
            // expression is confirmed as push-able
            if(!matchNeeded && expr is SqlColumn) {
                pushedCols.Add((SqlColumn)expr);
                return;
            }
            // Specialized expressions-lists
            if(expr is SqlFormulaColumn) {
                // Each branch recurses into children with the current matchNeeded; node kinds
                // outside these branches contribute no columns.
                foreach(SqlExpression param in ((SqlFormulaColumn)expr).GetParameters()) {
                    CollectColumns(param, ops, pushedCols, matchNeeded);
                }
            } else if(expr is SqlCondition) {
                SqlCondition cond = (SqlCondition)expr;
                CollectColumns(cond.GetLeft(), ops, pushedCols, matchNeeded);
                CollectColumns(cond.GetRight(), ops, pushedCols, matchNeeded);
            } else if(expr is SqlCriteria) {
                SqlCriteria crit = (SqlCriteria)expr;
                CollectColumns(crit.GetLeft(), ops, pushedCols, matchNeeded);
                CollectColumns(crit.GetRight(), ops, pushedCols, matchNeeded);
            } else if(expr is SqlConditionNot) {
                CollectColumns(((SqlConditionNot)expr).GetCondition(), ops, pushedCols, matchNeeded);
            } else if(expr is SqlExpressionList) {
                foreach(SqlExpression e in ((SqlExpressionList)expr).GetExprList()) {
                    CollectColumns(e, ops, pushedCols, matchNeeded);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the tree with every column found in replacements swapped for its
        /// mapped column; recognised inner nodes are rebuilt even when nothing under them changes,
        /// while constants, subqueries, unmapped columns and unrecognised nodes come back as the
        /// same instance.
        /// </summary>
        protected SqlExpression SubstituteColumns(SqlExpression expr, KeyValueMap<SqlColumn, SqlColumn> replacements) {
            // The replacement check comes first, so a mapped column is swapped before any other
            // node kind is considered.
            if(expr is SqlColumn && replacements.ContainsKey((SqlColumn)expr)) {
                return replacements.Get((SqlColumn)expr);
            } else if(expr is SqlValueExpression || expr is SqlSubQueryExpression) {
                return expr;
            } else if(expr is SqlFormulaColumn) {
                SqlFormulaColumn sfc = (SqlFormulaColumn)expr;
                SqlCollection<SqlExpression> newParameters = new SqlCollection<SqlExpression>();
                foreach(SqlExpression param in sfc.GetParameters()) {
                    SqlExpression value = SubstituteColumns(param, replacements);
                    newParameters.Add(value);
                }
                // The rebuilt formula keeps only the alias and the new parameters.
                return new SqlFormulaColumn(sfc.GetAlias(), newParameters);
            } else if(expr is SqlCondition) {
                SqlCondition cond = (SqlCondition)expr;
                SqlExpression newLeft = SubstituteColumns(cond.GetLeft(), replacements);
                SqlExpression newRight = SubstituteColumns(cond.GetRight(), replacements);
                return new SqlCondition(newLeft, cond.GetLogicOp(), newRight);
            } else if(expr is SqlCriteria) {
                SqlCriteria crit = (SqlCriteria)expr;
                SqlExpression newLeft = SubstituteColumns(crit.GetLeft(), replacements);
                SqlExpression newRight = SubstituteColumns(crit.GetRight(), replacements);
                return new SqlCriteria(newLeft, crit.GetOperator(), newRight);
            } else if(expr is SqlConditionNot) {
                SqlConditionNot not = (SqlConditionNot)expr;
                return new SqlConditionNot(SubstituteColumns(not.GetCondition(), replacements));
            } else if(expr is SqlExpressionList) {
                SqlExpressionList exprlist = (SqlExpressionList)expr;
                // Sized to the original list so each replaced element keeps its position.
                SqlExpression[] newElems = new SqlExpression[exprlist.GetExprList().Length];
                int i = 0;
                foreach(SqlExpression elem in exprlist.GetExprList()) {
                    SqlExpression value = SubstituteColumns(elem, replacements);
                    newElems[i++] = value;
                }
                return new SqlExpressionList(newElems);
            }
            return expr;
        }
    }
}
