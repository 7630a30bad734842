/*
 * Rewrites immutable SQL syntax trees for query planning. Conditions are combined with AND, and
 * joins are appended to or replaced within a table's join chain. Expressions are rewritten through
 * a comparer, and join criteria for each adjacent pair of tables are checked and pulled out of a
 * WHERE-style condition. Every rewrite builds new nodes only along the changed path and hands back
 * the original reference when nothing changed, so callers can detect a change with
 * ReferenceEquals. The criteria extraction threads the remaining condition through a one-element
 * array that each pair's step consumes in turn.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class QueryRewriter
    {
        /// <summary>
        /// Treats null as "no condition". If one side is null the other is returned as is, two
        /// nulls give null, and otherwise both are wrapped in a new AND node.
        /// </summary>
        public static SqlExpression CombineConditions(SqlExpression a, SqlExpression b)
        {
            if (a == null || b == null)
            {
                return a == null ? b : a;
            }
            return new SqlCondition(a, SqlLogicalOperator.And, b);
        }

        /// <summary>
        /// Walks the join chain recursively to its tail and attaches the new join there, rebuilding
        /// each table and join on the way down. For example, appending C to "A join B" yields "A
        /// join (B join C)", where A and the first join keep their type, condition and flags. A
        /// table with no join gets the new join directly.
        /// </summary>
        public static SqlTable AppendJoin(SqlTable table, SqlTable joinedTable, JoinType joinType, bool hasOuter, bool isEach, SqlConditionNode condition)
        {
            SqlJoin join;
            if (table.GetJoin() == null)
            {
                join = new SqlJoin(joinType, joinedTable, condition, isEach, hasOuter);
            }
            else
            {
                // The existing join keeps its own settings; only its table is replaced by the
                // rebuilt inner table that now carries the appended join.
                SqlJoin existing = (SqlJoin)table.GetJoin();
                SqlTable inner = AppendJoin((SqlTable)existing.GetTable(), joinedTable, joinType, hasOuter, isEach, condition);
                join = new SqlJoin(existing.GetJoinType(), inner, existing.GetCondition(), existing.IsEach(), existing.HasOuter());
            }
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), join, table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
        }

        /// <summary>
        /// Searches the join chain for the table whose join matches target and swaps in replacement
        /// there. If no table in the chain matches, the very same table reference comes back, which
        /// the recursive step below relies on.
        /// </summary>
        public static SqlTable RebindJoinTable(SqlTable table, SqlJoin target, SqlJoin replacement)
        {
            if (table == null || target == null)
            {
                return table;
            }
            // The match is decided by the CbcCipher.ObjectsEqual helper with the arguments shown,
            // not by a direct equality test here.
            if (CbcCipher.ObjectsEqual<object, object>(target, table.GetJoin(), 541, 567))
            {
                return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), replacement, table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
            }
            if (table.GetJoin() == null)
            {
                return table;
            }
            SqlJoin join = (SqlJoin)table.GetJoin();
            SqlTable inner = (SqlTable)join.GetTable();
            SqlTable rebound = RebindJoinTable(inner, target, replacement);
            // An unchanged inner table means target was not found further down, so the whole chain
            // is left untouched instead of being copied.
            if (ReferenceEquals(rebound, inner))
            {
                return table;
            }
            return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), new SqlJoin(join.GetJoinType(), rebound, join.GetCondition(), join.IsEach(), join.HasOuter()), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
        }

        /// <summary>
        /// Rewrites bottom-up, except that a node the comparer replaces is returned at once without
        /// visiting its children. The parent argument lets the comparer judge a node in context.
        /// Each branch rebuilds its node only when a child changed; node types not listed fall
        /// through and are returned unchanged.
        /// </summary>
        public static SqlExpression RewriteExpression(SqlExpression expression, SqlExpression parent, ConditionComparerBase comparer)
        {
            if (comparer.IsReplaced(expression, parent))
            {
                return comparer.GetReplacement(expression, parent);
            }

            if (expression is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)expression;
                SqlExpression left = RewriteExpression(condition.GetLeft() as SqlExpression, expression, comparer);
                SqlExpression right = RewriteExpression((SqlExpression)condition.GetRight(), expression, comparer);
                if (ReferenceEquals(left, condition.GetLeft()) && ReferenceEquals(right, condition.GetRight()))
                {
                    return expression;
                }
                return new SqlCondition(left, condition.GetLogicOp(), right);
            }

            if (expression is SqlConditionInSelect)
            {
                SqlConditionInSelect inSelect = (SqlConditionInSelect)expression;
                // Only the left operand is rewritten; the subquery on the right is carried over as
                // it is.
                SqlExpression original = inSelect.GetLeft() as SqlExpression;
                SqlExpression left = RewriteExpression(original, expression, comparer);
                if (ReferenceEquals(left, original))
                {
                    return expression;
                }
                return new SqlConditionInSelect(left, inSelect.GetRightQuery(), inSelect.IsAll(), inSelect.GetOperator());
            }

            // EXISTS subqueries are not descended into, so nothing inside them is ever rewritten.
            if (expression is SqlConditionExists)
            {
                return expression;
            }

            if (expression is SqlConditionNot)
            {
                SqlConditionNot not = (SqlConditionNot)expression;
                SqlExpression original = not.GetCondition() as SqlExpression;
                SqlExpression inner = RewriteExpression(original, expression, comparer);
                if (ReferenceEquals(inner, original))
                {
                    return expression;
                }
                return new SqlConditionNot(inner);
            }

            if (expression is SqlCriteria)
            {
                SqlCriteria criteria = (SqlCriteria)expression;
                SqlExpression left = RewriteExpression(criteria.GetLeft(), expression, comparer);
                SqlExpression right = RewriteExpression(criteria.GetRight(), expression, comparer);
                if (ReferenceEquals(left, criteria.GetLeft()) && ReferenceEquals(right, criteria.GetRight()))
                {
                    return expression;
                }
                return new SqlCriteria(left, criteria.GetOperator(), criteria.GetCustomOp(), right, criteria.GetEscape());
            }

            if (expression is SqlFormulaColumn)
            {
                SqlFormulaColumn formula = (SqlFormulaColumn)expression;
                SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
                bool changed = false;
                // Each parameter is rewritten with the formula itself as its parent. The changed
                // flag prevents building a new formula when every parameter came back as the same
                // reference.
                foreach (SqlExpression parameter in formula.GetParameters())
                {
                    SqlExpression rewritten = RewriteExpression(parameter, formula, comparer);
                    parameters.Add(rewritten);
                    if (!ReferenceEquals(rewritten, parameter))
                    {
                        changed = true;
                    }
                }
                if (!changed)
                {
                    return expression;
                }
                return new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), parameters, formula.GetOverClause());
            }

            if (expression is SqlOperationColumn)
            {
                SqlOperationColumn column = (SqlOperationColumn)expression;
                // The column's expression is cast to SqlOperationExpression, so an operation
                // column must always hold one. Its left and right operands are rewritten
                // independently.
                SqlOperationExpression operation = (SqlOperationExpression)column.GetExpr();
                SqlExpression originalLeft = (SqlExpression)operation.GetLeft();
                SqlExpression originalRight = operation.GetRight() as SqlExpression;
                SqlExpression left = RewriteExpression(originalLeft, expression, comparer);
                SqlExpression right = RewriteExpression(originalRight, expression, comparer);
                if (ReferenceEquals(left, originalLeft) && ReferenceEquals(right, originalRight))
                {
                    return expression;
                }
                return new SqlOperationColumn(column.GetAlias(), new SqlOperationExpression(operation.GetOperator(), left, right));
            }

            return expression;
        }

        /// <summary>
        /// Requires the condition to reference every adjacent pair of tables, (0,1), (1,2) and so
        /// on, and stops at the first pair that fails. With zero or one table no pair is checked
        /// and the result is true.
        /// </summary>
        public static bool ValidateJoinChain(SqlConditionNode condition, SqlCollection<SqlTable> tables)
        {
            bool valid = true;
            int index = 0;
            while (index + 1 < tables.Size())
            {
                SqlTable left = tables.Get(index);
                SqlTable right = tables.Get(index + 1);
                index++;
                valid = ReferencesTablePair(condition, left, right);
                if (!valid)
                {
                    break;
                }
            }
            return valid;
        }

        /// <summary>
        /// An AND node matches if either branch matches, but a branch is only tried when it
        /// contains no OR and compares general columns on both sides. OR nodes and any other node
        /// types give false.
        /// </summary>
        public static bool ReferencesTablePair(SqlConditionNode condition, SqlTable left, SqlTable right)
        {
            bool result = false;
            if (condition is SqlCondition)
            {
                SqlCondition logical = (SqlCondition)condition;
                if (logical.GetLogicOp() == SqlLogicalOperator.And)
                {
                    SqlConditionNode leftNode = logical.GetLeft() as SqlConditionNode;
                    SqlConditionNode rightNode = logical.GetRight() as SqlConditionNode;
                    if (leftNode != null && HasOnlyGeneralColumns(leftNode))
                    {
                        result = ReferencesTablePair(leftNode, left, right);
                    }
                    if (!result && rightNode != null && HasOnlyGeneralColumns(rightNode))
                    {
                        result = ReferencesTablePair(rightNode, left, right);
                    }
                }
                return result;
            }

            if (!(condition is SqlCriteria) || !HasOnlyGeneralColumns(condition))
            {
                return result;
            }

            // For two simple tables the column aliases must match the pair. When only one side is
            // simple, the other must be a nested query table, and when neither is simple both must
            // be. In those cases the aliases are not checked.
            if (SqlUtilities.IsSimpleTable(left) && SqlUtilities.IsSimpleTable(right))
            {
                return MatchesTableAliases(condition as SqlCriteria, left.GetAlias(), right.GetAlias());
            }
            if (SqlUtilities.IsSimpleTable(left))
            {
                return right.IsNestedQueryTable();
            }
            if (SqlUtilities.IsSimpleTable(right))
            {
                return left.IsNestedQueryTable();
            }
            return left.IsNestedQueryTable() && right.IsNestedQueryTable();
        }

        /// <summary>
        /// Matches in either orientation, so for aliases "a" and "b", both a.x = b.y and b.y = a.x
        /// match. The comparison ignores case using the invariant culture, and a column without a
        /// table never matches. Both operands are cast to SqlColumn, so a criteria of any other
        /// shape fails here.
        /// </summary>
        public static bool MatchesTableAliases(SqlCriteria criteria, string firstAlias, string secondAlias)
        {
            bool matches = false;
            SqlColumn leftColumn = (SqlColumn)criteria.GetLeft();
            SqlColumn rightColumn = (SqlColumn)criteria.GetRight();
            if (leftColumn.GetTable() != null && Utilities.EqualIgnoreCaseInvariant(firstAlias, leftColumn.GetTable().GetAlias())
                && rightColumn.GetTable() != null && Utilities.EqualIgnoreCaseInvariant(secondAlias, rightColumn.GetTable().GetAlias()))
            {
                matches = true;
            }
            else if (leftColumn.GetTable() != null && rightColumn.GetTable() != null
                && Utilities.EqualIgnoreCaseInvariant(firstAlias, rightColumn.GetTable().GetAlias())
                && Utilities.EqualIgnoreCaseInvariant(secondAlias, leftColumn.GetTable().GetAlias()))
            {
                matches = true;
            }
            return matches;
        }

        public static bool HasOnlyGeneralColumns(SqlConditionNode node)
        {
            bool result = true;
            if (node is SqlCriteria)
            {
                SqlCriteria criteria = (SqlCriteria)node;
                // Both operands must be general columns, which rules out literals and expressions
                // in a join criteria.
                result = criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight() is SqlGeneralColumn;
            }
            else if (node is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)node;
                // Any OR anywhere in the tree disqualifies it, because a disjunction cannot supply
                // a join condition for a single pair.
                if (condition.GetLogicOp() == SqlLogicalOperator.Or)
                {
                    result = false;
                }
                else
                {
                    result = HasOnlyGeneralColumns((SqlConditionNode)condition.GetLeft());
                    if (result)
                    {
                        result = HasOnlyGeneralColumns((SqlConditionNode)condition.GetRight());
                    }
                }
            }
            // Node types other than criteria and logical conditions count as qualifying.
            return result;
        }

        /// <summary>
        /// Produces one criteria per adjacent table pair, in order. An entry is null when no
        /// criteria for that pair was found. conditions[0] holds the remaining condition and is
        /// consumed as criteria are taken out, so each criteria is used for one pair only. With no
        /// tables the array size would be -1, so at least one table is required.
        /// </summary>
        public static SqlCriteria[] BuildJoinCriteria(SqlConditionNode[] conditions, SqlCollection<SqlTable> tables)
        {
            SqlCriteria[] criteria = new SqlCriteria[tables.Size() - 1];
            int index = 0;
            while (index + 1 < tables.Size())
            {
                SqlTable left = tables.Get(index);
                SqlTable right = tables.Get(index + 1);
                criteria[index] = ExtractJoinCriteria(conditions, left, right);
                index++;
            }
            return criteria;
        }

        /// <summary>
        /// Takes out one criteria joining left and right from conditions[0] and leaves the rest of
        /// the condition there, with null meaning nothing is left. For example, for "A.x=B.x AND
        /// B.y=C.y" and the pair (A,B), the left branch matches, the recursion extracts A.x=B.x and
        /// nulls the slot, and the slot then becomes B.y=C.y for the next pair.
        /// </summary>
        private static SqlCriteria ExtractJoinCriteria(SqlConditionNode[] conditions, SqlTable left, SqlTable right)
        {
            SqlCriteria extracted = null;
            SqlConditionNode current = conditions[0];
            if (current is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)current;
                if (condition.GetLogicOp() == SqlLogicalOperator.And)
                {
                    SqlExpression leftExpression = condition.GetLeft() as SqlExpression;
                    SqlExpression rightExpression = condition.GetRight() as SqlExpression;
                    bool matches = false;
                    if (leftExpression is SqlConditionNode)
                    {
                        matches = ReferencesTablePair((SqlConditionNode)leftExpression, left, right);
                    }
                    // The left branch is tried first. After the recursion, either the sibling
                    // alone remains or the leftover of this branch is ANDed back with the sibling,
                    // keeping the original left-to-right order.
                    if (matches)
                    {
                        conditions[0] = (SqlConditionNode)leftExpression;
                        extracted = ExtractJoinCriteria(conditions, left, right);
                        if (conditions[0] == null)
                        {
                            conditions[0] = (SqlConditionNode)rightExpression;
                        }
                        else
                        {
                            conditions[0] = new SqlCondition(conditions[0], SqlLogicalOperator.And, rightExpression);
                        }
                    }
                    else
                    {
                        if (rightExpression is SqlConditionNode)
                        {
                            matches = ReferencesTablePair((SqlConditionNode)rightExpression, left, right);
                        }
                        if (matches)
                        {
                            conditions[0] = (SqlConditionNode)rightExpression;
                            extracted = ExtractJoinCriteria(conditions, left, right);
                            if (conditions[0] == null)
                            {
                                conditions[0] = (SqlConditionNode)leftExpression;
                            }
                            else
                            {
                                // The leftover of the right branch is rebuilt on the right side so
                                // the operand order of the AND is preserved.
                                conditions[0] = new SqlCondition(leftExpression, SqlLogicalOperator.And, conditions[0]);
                            }
                        }
                        else
                        {
                            // Neither branch matches, so the slot is restored to this node and
                            // nothing is extracted. An OR node at the top leaves the slot as it
                            // was and also yields null.
                            conditions[0] = current;
                        }
                    }
                }
            }
            else if (current is SqlCriteria && ReferencesTablePair(current, left, right))
            {
                // A matching leaf criteria is consumed whole, and clearing the slot tells the
                // caller that this subtree is used up.
                extracted = (SqlCriteria)current;
                conditions[0] = null;
            }
            return extracted;
        }
    }
}
