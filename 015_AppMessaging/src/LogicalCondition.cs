/*
 * Wraps an SqlCondition that joins two operands with AND or OR as an expression node. Resolve
 * folds the node to a constant when the operands' null-values make the outcome known. Combine
 * applies TriState three-valued logic to the operand values. The join alias and the join flag feed
 * IsGrouped and IsDistinct, so that QueryPlan can route join conditions to its chains.
 */
using System;
using EvdeFen.Sql;
using CData = EvdeFen;

namespace App.Messaging
{
    internal class LogicalCondition : MetaColumnBase, ExpressionNode, IColumnMeta
    {
        // extended attributes
        private EvdeFen.Sql.SqlCondition condition;
        private string joinAlias;
        private bool inJoin;

        public LogicalCondition(EvdeFen.Sql.SqlCondition c, ExpressionNode p, EvdeFen.Sql.SqlJoin jl, bool il) : base("LOGICAL", p)
        {
            condition = c;
            Accept(c);
            EvdeFen.Sql.SqlTable t = (jl == null) ? null : jl.GetTable();
            joinAlias = (t == null) ? null : t.GetAlias();
            inJoin = il;
        }

        /// <summary>
        /// Gets logical operator.
        /// </summary>
        public EvdeFen.Sql.SqlLogicalOperator LogicOperator()
        {
            return condition.GetLogicOp();
        }

        public override void Resolve(QueryContext2 n)
        {
            base.Resolve(n);
            
            // try to shorten logic AND/OR expressions if something is constant in operands
            IValue left = GetLeft().GetNullValue();
            IValue right = this.GetRight().GetNullValue();
            if ((left != null) || (right != null))
            {
                if ((left != null) && (right != null))
                {
                    // When both sides are known, the whole condition is fixed, for example True
                    // AND Unknown gives Unknown.
                    SetValue(Combine(left, right));
                }
                else
                {
                    // When only one side is known, the node is fixed only by a dominating value:
                    // False under AND, or True under OR. A known True under AND leaves the node
                    // open.
                    IValue o = (left == null) ? right : left;
                    if ((this.LogicOperator() == EvdeFen.Sql.SqlLogicalOperator.And) && o.Equals(TriState.FalseValue))
                    {
                        SetValue(o);
                    }
                    else if ((this.LogicOperator() == EvdeFen.Sql.SqlLogicalOperator.Or) && o.Equals(TriState.TrueValue))
                    {
                        SetValue(o);
                    }
                }
            }
        }

        protected override IValue Combine(IValue left, IValue right)
        {
            if (this.LogicOperator() == EvdeFen.Sql.SqlLogicalOperator.And)
            {
                return TriState.And(left, right);
            } 
            else if (this.LogicOperator() == EvdeFen.Sql.SqlLogicalOperator.Or)
            {
                return TriState.Or(left, right);
            } 
            else
            {
                // Any operator other than AND or OR falls through to Unknown after the Check call.
                Guard.Check(false, "Not expected logical operator " + condition.GetLogicOp());
            }
            return TriState.UnknownValue;
        }

        protected override IValue CombineResolved(IValue left, IValue right)
        {
            return Combine(left, right);
        }

        /// <summary>
        /// True if the base flag is set or the condition belongs to a join.
        /// </summary>
        public override bool IsDistinct()
        {
            return base.IsDistinct() || inJoin;
        }

        /// <summary>
        /// Logical conditions always report true.
        /// </summary>
        public override bool IsCorrelated()
        {
            // Because this is always true, logical roots are never counted as standalone in
            // QueryPlan.
            return true;
        }

        public override bool IsGrouped()
        {
            // Unlike CriteriaCondition, an empty alias does not count as a join here, because only
            // non-empty names make the node grouped.
            return !IdentifierComparison.IsNullOrEmptyName(joinAlias) || base.IsGrouped();
        }

        /// <summary>
        /// Gets table this condition of join references.
        /// </summary>
        public override string GetTableAlias()
        {
            return joinAlias;
        }
    }
}
