using System;
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// The Join push-down class.
    /// </summary>
    /// <remarks> transforms a query, pushing Join clauses into subqueries so
    /// they can be processed by an external datasource.
    /// </remarks>
    internal class ConstantColumnRewriter : ExtendedSelectListRewriter {
        /// <summary>
        /// Generated constant column names start with this prefix; WrapConstantColumn only
        /// recognizes columns whose names carry it.
        /// </summary>
        public const string ConstantPrefix = "C0123456790";

        public ConstantColumnRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }

        /// <summary>
        /// Returns a one-row result for a constant column named with ConstantPrefix, and null for
        /// anything else, including a null column.
        /// </summary>
        public static IResultSet WrapConstantColumn(SqlColumn s) {
            if((s == null) || (!(s is SqlConstantColumn))) {
                return null;
            }
            SqlConstantColumn sdt = (SqlConstantColumn) s;

            String colName = sdt.GetColumnName();
            if((colName == null) || (!colName.StartsWith(ConstantPrefix))) {
                return null;
            }
            return new ConstantResultSet(sdt);
        }

        /// <remarks>
        /// Constructs a Join subquery if possible. The subquery will contain all
        /// select and where clauses if join criteria can be applied.
        /// </remarks>
        protected override SqlQueryStatement BuildStatement(QueryCapabilityAnalyzer sc) {
            // Works on a clone, so the analyzer's statement is never modified.
            SqlStatement smt = sc.GetStatement(); //stat
            if((!(smt is SqlSelectStatement))) {
                // Only works on SELECT statements
                return null;
            }
            ItemList<object> ops = sc.GetRankElements(OperationRank.Join); //operations
            if((ops == null || ops.Size() == 0)) {
                // no JOIN statement found
                return null;
            }
            SqlTable t = smt.GetTable(); //tbl
            if(t == null) {
                return null; // no table found
            }
            SqlSelectStatement s = (SqlSelectStatement) smt.Clone(); //sel
            {
                // naive algorithm extracts joins then reverses them and moves them to a
                // subselect
                SqlCollection<SqlJoin> joins = new SqlCollection<SqlJoin>(); //joinVec
                ItemList<SqlConditionNode> totalCrits = new ItemList<SqlConditionNode>(); //critVec
                SqlConditionNode innerJoinCriteria = null; //innerJoinCrit
                // Walks the join chain from the first table, keeping joins until one fails a
                // check; every join after a failing one is also left out.
                while((t != null && t.GetJoin() != null)) {
                    SqlJoin join = t.GetJoin(); //j
                    t = join.GetTable();
                    bool safe = true;
                    SqlConditionNode joinCriteria = join.GetCondition(); //critExp
                    using(ItemEnumerator2<object> it = ops.Iterate()) {
                        while(it.MoveNext()) {
                            object op = it.s;
                            // A join that is itself the operation, or whose whole condition is,
                            // cannot be moved, and the walk stops there.
                            if(op == join || joinCriteria == op) {
                                // the JOIN op is the current join
                                safe = false;
                                break;
                            } else if(QueryCapabilityAnalyzer.FindReference(joinCriteria, op) == QueryCapabilityAnalyzer.MatchKind.Direct) {
                                // the operation was found in the current criteria
                                if(join.GetJoinType() != JoinType.INNER) {
                                    safe = false;
                                    break;
                                }
                                // the join criteria is subdivided into two parts: the
                                // matched criteria is not processed in the
                                // join, while the criteria is added to the
                                // nestedSelect
                                SqlConditionNode[] criteria =
                                        criteriaParts(joinCriteria, op); //parts
                                if(criteria == null) {
                                    safe = false;
                                    break;
                                }
                                // Matched pieces from several joins are ANDed together and later
                                // added to the outer WHERE.
                                innerJoinCriteria = (innerJoinCriteria == null)
                                        ? criteria[0]
                                        : new SqlCondition(innerJoinCriteria,
                                                SqlLogicalOperator.And, criteria[0]);
                                joinCriteria = criteria[1];
                            }
                        }
                    }
                    if(!safe) {
                        break;
                    }
                    // join has passed all checks so far
                    joins.Add(join);
                    totalCrits.Add(joinCriteria);
                }
                if(joins.Size() == 0) {
                    // no joins can be safely reconstructed
                    return null;
                }
                // reform the join statement within a nested select
                SqlJoin j = null;
                // Rebuilds the chain in reverse, so each join nests the one collected after it;
                // every rebuilt join keeps its original join type.
                for(int i = joins.Size() - 1; i >= 0; i--) {
                    SqlTable table = applyJoin(joins.Get(i).GetTable(), j);
                    SqlConditionNode joinCriteria = totalCrits.Get(i);
                    j = new SqlJoin(joins.Get(i).GetJoinType(), table, joinCriteria);
                }
                // combine with My Select table so the nested select will contain all
                // columns and crits from this select
                SqlTable newt = applyJoin(s.GetTable(), j);

                // form lateral join to create nested join
                SqlTable finalJoinedTable = joins.Get(joins.Size() - 1).GetTable();
                // When the last collected table has no further join, a one-row dummy select serves
                // as the partner of the nested join.
                SqlTable finalTable = (finalJoinedTable.GetJoin() != null)
                        ? finalJoinedTable.GetJoin().GetTable()
                        : new SqlTable(SqlParser.Parse("SELECT NULL AS " + QueryRewriter.MakeUniqueAlias(ConstantPrefix)).GetSelect(),
                                        QueryRewriter.MakeUniqueAlias("NESTED_QUERY"), null);
                // final join, for nested table
                SqlJoin nestedJoin =
                        new SqlJoin(JoinType.INNER, finalTable, null);
                SqlTable nestedTable = new SqlTable(null, null, QueryRewriter.MakeUniqueAlias("NESTED_JOIN"), null,
                        nestedJoin, newt, null, null);
                s.SetTable(nestedTable);

                // my crit's are added to the nested criteria because they may depend on
                // joined tables
                SqlConditionNode crit = s.GetCriteria(); //selectCrit
                // The split-off join criteria are ANDed with any existing WHERE, which may refer
                // to the joined tables.
                if(innerJoinCriteria != null) {
                    if(crit != null) {
                        s.SetCriteria(new SqlCondition(crit, SqlLogicalOperator.And, innerJoinCriteria));
                    } else {
                        s.SetCriteria(innerJoinCriteria);
                    }
                }
            }
            return s;
        }

        private SqlTable applyJoin(SqlTable t, SqlJoin j) {
            return new SqlTable(t.GetCatalog(), t.GetSchema(), t.GetName(), t.GetAlias(), j,
                    t.GetNestedJoin(), t.GetQuery(), t.GetTableValueFunction(), t.GetCrossApply());
        }

        /// <summary>
        /// Splits an AND tree into { matched part, remainder }. Returns null for OR nodes,
        /// non-condition operands, or when op is not directly found. For (A AND B) AND C with op =
        /// A, it returns { A, B AND C }.
        /// </summary>
        private SqlConditionNode[] criteriaParts(SqlConditionNode criteria, Object op) {
            if(criteria is SqlCondition) {
                SqlCondition cond = (SqlCondition) criteria;
                if(cond.GetLogicOp() != SqlLogicalOperator.And) {
                    return null;
                }
                SqlExpression left = cond.GetLeft();
                if(!(left is SqlConditionNode)) {
                    return null;
                }
                SqlConditionNode l = (SqlConditionNode) left;
                SqlExpression right = cond.GetRight();
                if(!(right is SqlConditionNode)) {
                    return null;
                }
                SqlConditionNode r = (SqlConditionNode) right;
                if(l == op) {
                    return new SqlConditionNode[] { l, r };
                } else if(r == op) {
                    return new SqlConditionNode[] { r, l };
                } else if(QueryCapabilityAnalyzer.FindReference(l, op) == QueryCapabilityAnalyzer.MatchKind.Direct) {
                    SqlConditionNode[] results = criteriaParts(l, op); //parts
                    if(results == null) {
                        return null;
                    }
                    return new SqlConditionNode[] { results[0],
                            new SqlCondition(results[1], SqlLogicalOperator.And, r) };
                } else if(QueryCapabilityAnalyzer.FindReference(r, op) == QueryCapabilityAnalyzer.MatchKind.Direct) {
                    SqlConditionNode[] results = criteriaParts(r, op);
                    if(results == null) {
                        return null;
                    }
                    return new SqlConditionNode[] { results[0],
                            new SqlCondition(results[1], SqlLogicalOperator.And, l) };
                }
            }
            return null;
        }

        /// <summary>
        /// IResultSet implementation that returns a single row holding the value
        /// of a constant column
        /// </summary>
        private sealed class ConstantResultSet : IResultSet {
            /// <summary>
            /// Set by Next, so the single row is produced once; Absolute(-1) clears it.
            /// </summary>
            private bool consumed;
            private Object value;
            private ColumnInfo[] metadata;

            public ConstantResultSet(SqlConstantColumn sdt) {
                SqlValue value = sdt.Evaluate();
                this.value = value.GetOriginalValue();
                this.metadata = new ColumnInfo[1];
                var colName = QueryRewriter.MakeUniqueAlias("NoTable123456790");
                this.metadata[0] = new MetaInfo(-1, "", "", colName, colName,
                        sdt.GetAlias(), sdt.GetAlias(), value.GetDataType(), 0, 0, 0, 0, false, false,
                        false, false, false, false, false, null, null, null);
            }

            public bool Previous() {
                return false;
            }

            /// <summary>
            /// Returns true on the first call and false on every later call.
            /// </summary>
            public bool Next() {
                bool result = !consumed;
                this.consumed = true;
                return result;
            }

            /// <summary>
            /// Only -1 rewinds; any other row just reports whether the row remains unread.
            /// </summary>
            public bool Absolute(int row) {
                if(row == -1) {
                    this.consumed = false;
                }
                return !this.consumed;
            }

            public void Close() { }

            public ColumnInfo[] GetMetadata() {
                return this.metadata;
            }

            /// <summary>
            /// The column index is ignored, since there is only one column.
            /// </summary>
            public Object GetValue(int column) {
                return this.value;
            }

            /// <summary>
            /// The typed overload always returns null.
            /// </summary>
            public Object GetValue(int column, int dataType) {
                return null;
            }

            public int GetColumnCount() {
                return 1;
            }

            public int GetRowsAffected() {
                return 1;
            }

            public void AddNextPageWatcher(INextPageWatcher watcher) { }
        }
    }
}
