/*
 * Walks a parsed SQL condition tree depth-first and gathers its plain column references into one
 * list. CollectColumns starts the walk, and the private helpers call each other recursively:
 * conditions lead to expressions, expressions lead to columns or subqueries, and queries lead to
 * their select columns, criteria and tables with joins. Every helper appends to the list passed
 * down from CollectColumns, so columns appear in visit order, and a column referenced twice is
 * listed twice.
 */
using System;

using System.Security.Cryptography;

using EvdeFen.Sql;

using MelmeTro.core.j2cs;

namespace DataAccess {
    internal sealed class ColumnCollector {
        /// <summary>
        /// Returns a new list for each call, so separate calls share no results.
        /// </summary>
        public static JavaArrayList<SqlColumn> CollectColumns(SqlConditionNode cond) {
            JavaArrayList<SqlColumn> ret = new JavaArrayList<SqlColumn>();

            CollectFromCondition(ret, cond);

            return ret;
        }

        /// <summary>
        /// Formula, subquery and operation columns are unwrapped into their inner expressions. Only
        /// SqlGeneralColumn instances are added to the result. Any other column type, or null, adds
        /// nothing because every is test fails.
        /// </summary>
        private static void CollectFromColumn(JavaArrayList<SqlColumn> result, SqlColumn col) {
            if (col is SqlFormulaColumn) {
                foreach (SqlExpression param in ((SqlFormulaColumn)col).GetParameters()) {
                    CollectFromExpression(result, param);
                }
                return;
            }
            if (col is SqlSubQueryColumn || col is SqlOperationColumn) {
                CollectFromExpression(result, col.GetExpr());
                return;
            }
            if (col is SqlGeneralColumn) {
                result.Add(col);
            }
        }

        /// <summary>
        /// Visits the table's query, then the join condition, then the joined table, which recurses
        /// along a chain of joins.
        /// </summary>
        private static void CollectFromTable(JavaArrayList<SqlColumn> result, SqlTable t) {
            CollectFromQuery(result, t.GetQuery());

            SqlJoin join = t.GetJoin();

            // Returning here also skips the table-valued function step below, so that column is
            // read only for tables that have a join.
            if (join == null) {
                return;
            }
            CollectFromCondition(result, join.GetCondition());

            CollectFromTable(result, join.GetTable());

            CollectFromColumn(result, t.GetTableValueFunction());
        }

        /// <summary>
        /// A union is treated as a binary tree, so nested unions are flattened by recursing left,
        /// then right.
        /// </summary>
        private static void CollectFromQuery(JavaArrayList<SqlColumn> result, SqlQueryStatement query) {
            if (query is SqlSelectUnionStatement) {
                var set_operation = (SqlSelectUnionStatement)query;

                CollectFromQuery(result, set_operation.GetLeft());

                CollectFromQuery(result, set_operation.GetRight());
                return;
            }
            if (query is SqlSelectStatement) {
                var sel = (SqlSelectStatement)query;

                foreach (SqlColumn col in sel.GetColumns()) {
                    CollectFromColumn(result, col);
                }

                // The select's criteria are visited after its columns and before its tables, which
                // fixes where their columns fall in the result.
                CollectFromCondition(result, sel.GetCriteria());

                foreach (SqlTable t in sel.GetTables()) {
                    CollectFromTable(result, t);
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type. A null or unrecognized expression falls through every
        /// branch and contributes nothing.
        /// </summary>
        private static void CollectFromExpression(JavaArrayList<SqlColumn> result, SqlExpression param) {
            if (param is SqlColumn) {
                CollectFromColumn(result, (SqlColumn)param);

                return;
            }
            if (param is SqlSubQueryExpression) {
                CollectFromQuery(result, ((SqlSubQueryExpression)param).GetQuery());

                return;
            }
            if (param is SqlOperationExpression) {
                CollectFromExpression(result, ((SqlOperationExpression)param).GetLeft());

                CollectFromExpression(result, ((SqlOperationExpression)param).GetRight());

                return;
            }
            if (param is SqlConditionNode) {
                CollectFromCondition(result, (SqlConditionNode)param);

                return;
            }
            if (param is SqlExpressionList) {
                var expressions = ((SqlExpressionList)param).GetExprList();

                for (int i = 0; i < expressions.Length; i++) {
                    var expr = expressions[i];
                    CollectFromExpression(result, expr);
                }
            }
        }

        /// <summary>
        /// Handles each condition shape. A null condition matches no branch, so an absent criteria
        /// or join condition is skipped.
        /// </summary>
        private static void CollectFromCondition(JavaArrayList<SqlColumn> result, SqlConditionNode @base) {
            if (@base is SqlCondition) {
                var comp = (SqlCondition)@base;

                CollectFromExpression(result, comp.GetLeft());

                CollectFromExpression(result, comp.GetRight());
                return;
            }
            if (@base is SqlConditionNot) {
                var not = (SqlConditionNot)@base;

                CollectFromExpression(result, not.GetCondition());
                return;
            }
            if (@base is SqlConditionExists) {
                var exist = (SqlConditionExists)@base;

                CollectFromQuery(result, exist.GetSubQuery());
                return;
            }
            if (@base is SqlConditionInSelect) {
                var sel = (SqlConditionInSelect)@base;

                CollectFromExpression(result, sel.GetLeft());

                SqlExpression right = sel.GetRight();

                // A non-null right side is cast directly to SqlSubQueryExpression and its query is
                // walked.
                if (right != null) {
                    CollectFromQuery(result, ((SqlSubQueryExpression)right).GetQuery());
                }
                return;
            }
            if (@base is SqlCriteria) {
                var criteria = (SqlCriteria)@base;

                // Without a left operand, the right operand and the escape expression are not
                // visited either.
                if (criteria.GetLeft() == null) {
                    return;
                }
                CollectFromExpression(result, criteria.GetLeft());

                // The right operand is skipped when the custom operator is "ON" in the sense of
                // EqualIgnoreCase.
                if (!MelmeTro.core.Utilities.EqualIgnoreCase("ON", criteria.GetCustomOp())) {
                    CollectFromExpression(result, criteria.GetRight());
                }

                CollectFromExpression(result, criteria.GetEscape());
            }
        }

        /// <summary>
        /// Holds an index, a HashAlgorithm and two BigNumber values as plain mutable fields with no
        /// logic of their own.
        /// </summary>
        internal sealed class HashState {
            internal int Index;

            internal HashAlgorithm Hasher;

            internal BigNumber Primary;

            internal BigNumber Secondary;
        }
    }
}
