/*
 * Holds the columns and values for evaluating an expression, plus an optional replicate statement
 * and an upgrade step. Field lookups go through ResolveValue, which hands the name and this
 * context to the step's ReadField, so SetNegatedCondition must store a step before any lookup.
 */
namespace DataAccess
{
    using System;
    using System.Runtime.InteropServices;

    using EvdeFen.Sql;

    internal sealed class ExpressionContext
    {
        /// <summary>
        /// The constructor stores both arrays as given, without copying them or checking that their
        /// lengths match.
        /// </summary>
        protected internal ColumnInfo[] Columns;
        protected internal object[] Values;

        private SqlReplicateStatement replicateStatement;

        private SqlConditionNot.UpgradeStepHolder negatedCondition;

        public ExpressionContext(
            ColumnInfo[] columns,
            object[] values)
        {
            Columns = columns;
            Values = values;
        }

        public void SetReplicateStatement(SqlReplicateStatement statement)
        {
            replicateStatement = statement;
        }

        public SqlReplicateStatement GetReplicateStatement()
        {
            object statement = replicateStatement;
            return (SqlReplicateStatement)statement;
        }

        public void SetNegatedCondition(UpgradeStep upgradeStep)
        {
            ExpressionContext context = this;
            object step = upgradeStep;
            context.negatedCondition.Step = step as UpgradeStep;
        }

        public object ResolveValue(string fieldName)
        {
            object value;
            char[] chars = CharTable.Chars;
            // Passing this lets ReadField reach Columns and Values.
            value = negatedCondition.Step.ReadField(fieldName, this);
            return value;
        }

        /// <summary>
        /// Runs once, before the first use of the type, so the registration happens before any
        /// context is built.
        /// </summary>
        static ExpressionContext()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ConditionTerm
        {
            internal SqlExpression Left;
            internal ComparisonType Comparison;
            internal SqlExpression Right;
            internal string Alias;
        }
    }
}
