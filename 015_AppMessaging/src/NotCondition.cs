/*
 * A logical NOT node that can also act as a join condition: given a join, it carries that join's
 * table alias and reports itself grouped. That lets the join cursor's FindJoinCondition select it
 * by alias and its ProjectRows skip it as a row filter.
 */
namespace App.Messaging
{
    class NotCondition : DelegatingExpression, ExpressionNode, IColumnMeta
    {
        private bool distinct;
        private string joinAlias;

        public NotCondition(EvdeFen.Sql.SqlConditionNot p0, ExpressionNode p1, EvdeFen.Sql.SqlJoin p2, bool b) : base("NOT", p1)
        {
            distinct = b;
            Accept(p0);
            EvdeFen.Sql.SqlTable t = p2 == null ? null : p2.GetTable();
            joinAlias = t == null ? null : t.GetAlias();
        }

        override public void Resolve(QueryContext2 p)
        {
            base.Resolve(p);
            ExpressionNode c = GetParentNode();
            if (c != null) SetValue(c.GetNullValue());
        }

        override protected IValue TransformValue(IValue p0)
        {
            if (p0.IsNull()) return TriState.UnknownValue;

            // The value is compared against TrueValue, so any non-null value other than TrueValue,
            // including FalseValue, yields TrueValue; a null yields unknown.
            if ((p0.CompareValues(TriState.TrueValue)) != 0)
            {
                return TriState.TrueValue;
            }

            return TriState.FalseValue;
        }

        public override bool IsCorrelated() { return true; }

        public override bool IsDistinct() { return base.IsDistinct() || distinct; }

        public override bool IsGrouped() { return (joinAlias != null || base.IsGrouped()); }

        public override string GetTableAlias() { return joinAlias; }

        override protected IValue TransformRowValue(IValue p0) { return TransformValue(p0); }
    }
}
