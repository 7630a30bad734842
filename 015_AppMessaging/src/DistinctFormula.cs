/*
 * Wraps one formula column and drops repeated values. TransformValue returns a value the first
 * time its raw value is seen and the null value after that. It keeps a separate seen-set for each
 * row source identity, so a windowed parent gets one set per row source. Resolve empties every
 * set, so each new evaluation starts fresh.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class DistinctFormula : DelegatingExpression
    {
        private static IValue nullResult = ScalarValue.NullValue;
        private static IEvaluationContext emptyContext = new NodeList(0);

        /// <summary>
        /// Maps an evaluation context identity to the raw values already returned for that context;
        /// the values stored in the inner map are placeholders and are never read.
        /// </summary>
        private KeyValueMap<int, KeyValueMap<object, object>> seenValues = new KeyValueMap<int, KeyValueMap<object, object>>();

        public DistinctFormula(SqlFormulaColumn column, ExpressionNode parent) : base("DISTINCT", parent)
        {
            Accept(column);
        }

        public override void SetChildren(ExpressionBase oldChild, ExpressionBase newChild)
        {
            // A '*' column cannot be the argument of DISTINCT, so replacing the child with one
            // throws before the base class sees it.
            if (newChild != null && newChild is ColumnNode && IdentifierComparison.EqualsIgnoreCase(((ColumnNode)newChild).GetColumnName(), "*"))
            {
                throw new System.Exception("Incorrect syntax near '*': " + GetName2());
            }

            base.SetChildren(oldChild, newChild);
        }

        public override void Resolve(QueryContext2 context)
        {
            base.Resolve(context);
            foreach (object values in seenValues.Values)
            {
                ((KeyValueMap<object, object>)values).Clear();
            }
        }

        /// <summary>
        /// Forwards the ordinal to the parent and keeps none itself, so the wrapper takes the
        /// position of the expression that contains it.
        /// </summary>
        public override void SetOrdinal(int ordinal)
        {
            if (GetParent() != null)
            {
                GetParent().SetOrdinal(ordinal);
            }
        }

        protected override IValue TransformValue(IValue value)
        {
            // Null input never enters a seen-set and always yields null.
            if (value == null || value.IsNull())
            {
                return nullResult;
            }

            // Rows under a parent that is not windowed all use the one shared static context, so
            // its identity keys a single seen-set for them.
            IEvaluationContext context = GetParent() != null && GetParent().IsWindowed() ? ((ColumnFlagNode)GetParent()).GetRowSource() : emptyContext;
            if (!seenValues.ContainsKey(context.GetIdentity()))
            {
                seenValues.Put(context.GetIdentity(), new KeyValueMap<object, object>());
            }

            KeyValueMap<object, object> seen = seenValues.Get(context.GetIdentity());
            // A raw value already returned for this context gives null; for example, inputs 5, 5,
            // 7 give 5, null, 7.
            if (seen.ContainsKey(value.GetRawValue()))
            {
                return nullResult;
            }

            seen.Put(value.GetRawValue(), nullResult);
            return value;
        }

        protected override IValue TransformRowValue(IValue value)
        {
            return value;
        }
    }
}
