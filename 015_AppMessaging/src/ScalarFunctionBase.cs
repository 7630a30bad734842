/*
 * Base for scalar function columns: FetchRow hands evaluation to the subclass's EvaluateValue.
 * Result index and ordinal are fixed at int.MaxValue, and the table alias is null.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal abstract class ScalarFunctionBase : FormulaColumnBase, ExpressionBase, ExpressionNode, IColumnMeta, IValue
    {
        protected ItemList<ExpressionBase> c;

        protected abstract IValue EvaluateValue(IEvaluationContext context);

        protected ScalarFunctionBase(String name, ExpressionNode parent) : base(name, parent)
        {
        }

        protected override IValue FetchRow(IEvaluationContext context)
        {
            return EvaluateValue(context);
        }

        public override String GetTableAlias()
        {
            return null;
        }

        public override int GetResultIndex()
        {
            // Fixed at int.MaxValue, because the SetResultIndex and SetOrdinal calls inherited
            // from FormulaColumnBase do nothing.
            return int.MaxValue;
        }

        public override int GetOrdinal()
        {
            return int.MaxValue;
        }

        public override ExpressionNode[] GetPath()
        {
            return new ExpressionNode[] { this };
        }

        public bool IsPseudoColumn()
        {
            return false;
        }

        public bool IsLeaf()
        {
            return false;
        }
    }
}
