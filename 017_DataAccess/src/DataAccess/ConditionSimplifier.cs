/*
 * Rewrites SQL condition trees so that parts which can be evaluated up front are folded away. Any
 * condition expression reached while visiting is sent to Simplify, which walks AND, OR and NOT
 * nodes recursively. Branches known to be true come back as null, and branches known to be false
 * are replaced by one shared FALSE criteria. Comparison criteria have their operands visited and
 * turn into value expressions once fully evaluatable. Formula columns have each parameter
 * rewritten, and a new column is built only when a parameter changed.
 */
using EvdeFen.Sql;
using System;
using System.Collections;

namespace DataAccess
{
    internal sealed class ConditionSimplifier : SqlModifier
    {
        /// <summary>
        /// Built once by the static constructor with a FALSE comparison and no operands, then
        /// handed out wherever a branch is known to be false, so no new node is made per query.
        /// </summary>
        private static SqlConditionNode falseCondition;
        protected override SqlExpression Visit(SqlExpression a)
        {
            // Condition nodes bypass the base traversal, so the result here can be null, a value
            // expression or the shared false node instead of a copy of the input.
            if (a is SqlConditionNode)
            {
                return this.Simplify(a);
            }
            return (SqlExpression)base.Visit(a);
        }
        protected override SqlColumn Visit(SqlColumn a)
        {
            SqlColumn sqlColumn;
            bool flag;
            if (a is SqlFormulaColumn)
            {
                SqlFormulaColumn sqlFormulaColumn = (SqlFormulaColumn)a;
                SqlCollection<SqlExpression> parameters = sqlFormulaColumn.GetParameters();
                SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
                flag = false;
                // Every visited parameter is added in order, changed or not, so the rebuilt
                // collection always keeps the original count and order.
                IEnumerator enumerator = parameters.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        SqlExpression sqlExpression = enumerator.Current as SqlExpression;
                        SqlExpression sqlExpression2 = this.Visit(sqlExpression);
                        // Only a non-null result that is a different instance counts as a change;
                        // a null result is still added but does not by itself cause a rebuild.
                        if ((object)sqlExpression2 != (object)sqlExpression && sqlExpression2 != null)
                        {
                            flag = true;
                        }
                        sqlCollection.Add(sqlExpression2);
                    }
                }
                finally
                {
                    if (enumerator as SqlCollectionEnum<SqlExpression> != null)
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
                if (flag)
                {
                    // The new column copies the name, alias, alias flag and over clause, so only
                    // the parameter list differs from the original.
                    a = new SqlFormulaColumn(sqlFormulaColumn.GetColumnName(), sqlFormulaColumn.GetAlias(), sqlCollection, sqlFormulaColumn.HasAlias(), sqlFormulaColumn.GetOverClause());
                }
                sqlColumn = a;
            }
            else
            {
                sqlColumn = base.Visit(a);
            }
            return sqlColumn;
        }
        protected override SqlConditionNode Visit(SqlConditionNode a)
        {
            SqlExpression simplified = this.Simplify(a);
            if (simplified is SqlConditionNode)
            {
                return (SqlConditionNode)simplified;
            }
            // A non-condition result is null (true) or a folded value; true values become null,
            // meaning no condition at all, and anything else becomes the shared false node.
            if (simplified == null || simplified.Evaluate().GetValueAsBool(true))
            {
                return null;
            }
            return falseCondition;
        }
        private SqlExpression Simplify(SqlExpression a)
        {
            if (a is SqlCondition)
            {
                SqlCondition sqlCondition = (SqlCondition)a;
                SqlExpression left = sqlCondition.GetLeft();
                SqlExpression right = sqlCondition.GetRight();
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.And)
                {
                    // Only the first evaluatable side is tested: `1=1 AND x>5` reduces to
                    // Simplify(`x>5`), while `1=0 AND x>5` becomes the false node without looking
                    // at the right side.
                    if (left.IsEvaluatable())
                    {
                        if (left.Evaluate().GetValueAsBool(true))
                        {
                            return this.Simplify(right);
                        }
                        return falseCondition;
                    }
                    if (right.IsEvaluatable())
                    {
                        if (right.Evaluate().GetValueAsBool(true))
                        {
                            return this.Simplify(left);
                        }
                        return falseCondition;
                    }
                    // With neither side constant, recursion may still reduce one side to null;
                    // since true AND X is X, the surviving side is returned alone, and null if
                    // both vanish.
                    SqlExpression simplifiedLeft = this.Simplify(left);
                    SqlExpression simplifiedRight = this.Simplify(right);
                    if (simplifiedLeft != null && simplifiedRight != null)
                    {
                        return new SqlCondition(simplifiedLeft, SqlLogicalOperator.And, simplifiedRight);
                    }
                    if (simplifiedLeft != null)
                    {
                        return simplifiedLeft;
                    }
                    return simplifiedRight;
                }
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.Or)
                {
                    // For OR a true side makes the whole branch true (null), while a false side
                    // leaves just the other side, so `1=0 OR x>5` reduces to Simplify(`x>5`).
                    if (left.IsEvaluatable())
                    {
                        if (left.Evaluate().GetValueAsBool(false))
                        {
                            return null;
                        }
                        return this.Simplify(right);
                    }
                    if (right.IsEvaluatable())
                    {
                        if (right.Evaluate().GetValueAsBool(false))
                        {
                            return null;
                        }
                        return this.Simplify(left);
                    }
                    SqlExpression simplifiedLeft = this.Simplify(left);
                    SqlExpression simplifiedRight = this.Simplify(right);
                    if (simplifiedLeft != null && simplifiedRight != null)
                    {
                        return new SqlCondition(simplifiedLeft, SqlLogicalOperator.Or, simplifiedRight);
                    }
                    // Because null means "true", an OR with either side dropped is always true.
                    return null;
                }
                // Logical operators other than AND and OR are returned untouched.
                return a;
            }
            if (a is SqlConditionNot)
            {
                SqlExpression condition = ((SqlConditionNot)a).GetCondition();
                if (condition.IsEvaluatable())
                {
                    if (condition.Evaluate().GetValueAsBool(true))
                    {
                        return falseCondition;
                    }
                    return null;
                }
                SqlExpression simplifiedCondition = this.Simplify(condition);
                // A reference-equal result means nothing changed, so the original NOT node is kept
                // rather than wrapped again.
                if ((object)simplifiedCondition == (object)condition)
                {
                    return a;
                }
                // A null inner result means the inner part is always true, which makes its
                // negation the false node.
                if (simplifiedCondition != null)
                {
                    return new SqlConditionNot(simplifiedCondition);
                }
                return falseCondition;
            }
            if (a is SqlCriteria)
            {
                SqlCriteria sqlCriteria = (SqlCriteria)a;
                SqlExpression left3 = sqlCriteria.GetLeft();
                SqlExpression right = sqlCriteria.GetRight();
                // Operands go through Visit rather than Simplify, so nested formula columns and
                // conditions inside them are rewritten too.
                SqlExpression visitedLeft = Visit(left3);
                SqlExpression visitedRight = Visit(right);
                // Returning the same instance when nothing changed lets callers detect "no change"
                // by reference.
                if ((object)left3 == (object)visitedLeft && (object)right == (object)visitedRight)
                {
                    return a;
                }
                SqlCriteria newCriteria = new SqlCriteria(visitedLeft, sqlCriteria.GetOperator(), visitedRight);
                if (newCriteria.IsEvaluatable())
                {
                    return new SqlValueExpression(newCriteria.Evaluate() as SqlValue);
                }
                return newCriteria;
            }
            return a;
        }
        /// <summary>
        /// RegisterResourceResolver is called before the shared false node is created, once per
        /// process.
        /// </summary>
        static ConditionSimplifier()
        {
            QueryNormalizer2.RegisterResourceResolver();
            falseCondition = new SqlCriteria((SqlExpression)null, ComparisonType.FALSE, (SqlExpression)null);
        }
    }
}
