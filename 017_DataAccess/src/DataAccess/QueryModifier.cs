/*
 * Rewrites a parsed SQL statement tree in place before it is rebuilt as text. The three Visit
 * overrides are hooks called by the SqlModifier base walk. One swaps the first two arguments of a
 * named formula column. One turns literal values into the factory's normalized type and value. One
 * rewrites comparisons whose side is a particular formula, turning a boolean literal on the other
 * side into a custom operator and a NOT when it is false. The DbFactory passed to the constructor
 * is the source of every type and value normalization.
 */
using System.Data;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class QueryModifier : SqlModifier
    {
        /// <summary>
        /// Holds the factory given to the constructor; Visit(SqlExpression) reads it for each
        /// literal it normalizes.
        /// </summary>
        private SocketConnection2.FactoryHolder owner;

        public QueryModifier(DbFactory factory)
        {
            owner.factory = factory;
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            // Only a formula column with this exact name, compared case-insensitively, is changed;
            // every other column goes back unchanged, including non-formula columns.
            SqlFormulaColumn sqlFormulaColumn = column as SqlFormulaColumn;
            if (sqlFormulaColumn == null || !MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(sqlFormulaColumn.GetColumnName(), nsoftware.IPWorks.ECertMgr.DecodeString(6, 6, 675281012)))
            {
                return column;
            }
            // Indices 0 and 1 are read without a size check, so the formula must have at least two
            // arguments.
            SqlCollection<SqlExpression> parameters = sqlFormulaColumn.GetParameters();
            SqlExpression first = parameters.Get(0);
            // The swap goes through a temporary because parameter 0 is overwritten before
            // parameter 1 is set: for arguments (a, b, c) the result is (b, a, c).
            parameters.Set(0, parameters.Get(1));
            parameters.Set(1, first);
            return new SqlFormulaColumn(sqlFormulaColumn.GetColumnName(), sqlFormulaColumn.GetAlias(), parameters);
        }

        protected override SqlConditionNode Visit(SqlConditionNode node)
        {
            SqlConditionNode converted = null;
            if (node is SqlCriteria)
            {
                converted = ConvertCriteria((SqlCriteria)node);
            }
            // ConvertCriteria returns the same criteria when nothing matched, so the reference
            // check sends unchanged nodes to base.Visit, which keeps walking their children.
            if (converted != null && (object)converted != node)
            {
                return converted;
            }
            return base.Visit(node);
        }

        protected override SqlExpression Visit(SqlExpression expression)
        {
            SqlValueExpression sqlValueExpression = expression as SqlValueExpression;
            // Parameters and values that cannot be evaluated keep their placeholder form; only
            // constant literals are rebuilt.
            if (sqlValueExpression != null && sqlValueExpression.IsEvaluatable() && !sqlValueExpression.IsParameter())
            {
                SqlValue value = (SqlValue)sqlValueExpression.Evaluate();
                DbType dbType = owner.factory.NormalizeDbType(ADOUtil.JavaTypeToNativeType(value.GetDataType()));
                // The rewrite applies only when the value's data-type code is 3 and its normalized
                // DbType equals the type mapped from code 11. The value is then read as a bool and
                // passed to the factory's NormalizeValue with its original type. The new SqlValue
                // is tagged with the normalized DbType.
                if (dbType == ADOUtil.JavaTypeToNativeType(11) && value.GetDataType() == 3)
                {
                    object normalized = owner.factory.NormalizeValue(value.GetValueAsBool(false), ADOUtil.JavaTypeToNativeType(value.GetDataType()));
                    return new SqlValueExpression(new SqlValue((int)dbType, normalized, (string)null));
                }
            }
            return base.Visit(expression);
        }

        private SqlFormulaColumn ConvertFormula(SqlFormulaColumn formula)
        {
            // Returns null for any other formula name; callers treat null as "not converted" and
            // fall back to the original operand.
            if (!MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(formula.GetColumnName(), ResponseParser.DecodeStringFromTable(1, 851937521, '=')))
            {
                return null;
            }
            if (formula.HasAlias())
            {
                // Both branches keep the OVER clause and flatten the arguments; they differ only
                // in whether the alias is carried over.
                return new SqlFormulaColumn(ResponseParser.DecodeStringFromTable(7, 851957686, '\u001b'), formula.GetAlias(), FlattenParameters(formula.GetParameters()), formula.GetOverClause());
            }
            return new SqlFormulaColumn(ResponseParser.DecodeStringFromTable(7, 851957686, '9'), FlattenParameters(formula.GetParameters()), formula.GetOverClause());
        }

        private SqlCollection<SqlExpression> FlattenParameters(SqlCollection<SqlExpression> parameters)
        {
            // Null and lists of zero to two items are returned as the same instance, not copied.
            if (parameters == null || parameters.Size() <= 2)
            {
                return parameters;
            }
            int count = parameters.Size();
            // All but the last argument are grouped into one expression list: (a, b, c, d) becomes
            // ((a, b, c), d).
            SqlExpression[] leading = new SqlExpression[count - 1];
            for (int i = 0; i < count - 1; i++)
            {
                leading[i] = parameters.Get(i);
            }
            SqlCollection<SqlExpression> result = new SqlCollection<SqlExpression>();
            result.Add(new SqlExpressionList(leading));
            result.Add(parameters.Get(count - 1));
            return result;
        }

        private SqlConditionNode ConvertCriteria(SqlCriteria criteria)
        {
            SqlExpression right = criteria.GetRight();
            SqlExpression left = criteria.GetLeft();
            bool rightConverted = false;
            bool leftConverted = false;
            bool negate = false;
            // Starts from the criteria's own custom operator and replaces it only when a converted
            // formula is compared with a boolean literal.
            string customOp = criteria.GetCustomOp() as string;
            if (right is SqlFormulaColumn)
            {
                right = ConvertFormula((SqlFormulaColumn)right);
                // A formula with another name makes ConvertFormula return null. The flag then
                // stays false and the original right side is used below, so the null never reaches
                // a new criteria.
                rightConverted = right != null;
                if (rightConverted && left is SqlValueExpression)
                {
                    SqlValue leftValue = (SqlValue)left.Evaluate();
                    if (leftValue.GetValueType() == SqlValueType.BOOLEAN)
                    {
                        customOp = StringResolver.DecodeString(11L, null, 994179339, 1) as string;
                        // A false literal sets negate, so for example false compared with the
                        // formula becomes NOT over the criteria built with the replacement
                        // operator.
                        negate = !leftValue.GetValueAsBool(false);
                    }
                }
            }
            // The right-side pass runs first. When both sides are matching formulas, both are
            // converted, and no boolean literal is involved.
            if (left is SqlFormulaColumn)
            {
                left = ConvertFormula((SqlFormulaColumn)left);
                leftConverted = left != null;
                if (leftConverted && right is SqlValueExpression)
                {
                    SqlValue rightValue = (SqlValue)right.Evaluate();
                    if (rightValue.GetValueType() == SqlValueType.BOOLEAN)
                    {
                        customOp = StringResolver.DecodeString(8L, null, 994179338, 0) as string;
                        negate = !rightValue.GetValueAsBool(false);
                    }
                }
            }
            SqlConditionNode converted = null;
            // The new criteria keeps the original operator and escape, and takes each converted
            // side or else the original side.
            if (rightConverted && leftConverted)
            {
                converted = new SqlCriteria(left, criteria.GetOperator(), customOp, right, criteria.GetEscape());
            }
            else if (rightConverted)
            {
                converted = new SqlCriteria(criteria.GetLeft(), criteria.GetOperator(), customOp, right, criteria.GetEscape());
            }
            else if (leftConverted)
            {
                converted = new SqlCriteria(left, criteria.GetOperator(), customOp, criteria.GetRight(), criteria.GetEscape());
            }
            // Negation wraps the rebuilt criteria in a SqlConditionNot instead of changing the
            // operator.
            if (negate)
            {
                if (converted != null)
                {
                    return new SqlConditionNot(converted);
                }
                return new SqlConditionNot(criteria);
            }
            if (converted != null)
            {
                return converted;
            }
            return criteria;
        }

        /// <summary>
        /// Runs once before the type is first used, so the registration comes before any Visit
        /// call.
        /// </summary>
        static QueryModifier()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
