using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Base for nodes with a left and a right operand. Subclasses supply the combining rule for
    /// both evaluation paths.
    /// </summary>
    internal abstract class BinaryNode : ScalarFunctionBase
    {
        /// <summary>
        /// Stores left operand of the binary parameter.
        /// </summary>
        private ExpressionBase leftOperand = null;

        /// <summary>
        /// Stores right operand of the binary parameter.
        /// </summary>
        private ExpressionBase rightOperand = null;

        private ItemList<ExpressionBase> L;

        /// <summary>
        /// Calculates value of this binary parameter from the operand values of a row.
        /// </summary>
        /// <param name="left">Left operand</param>
        /// <param name="right">Right operand</param>
        protected abstract IValue Combine(IValue left, IValue right);

        /// <summary>
        /// Calculates value of this binary parameter from resolved operand values.
        /// </summary>
        /// <param name="left">Left operand</param>
        /// <param name="right">Right operand</param>
        protected abstract IValue CombineResolved(IValue left, IValue right);

        /// <summary>
        /// Standard constructor.
        /// </summary>
        protected BinaryNode(string n, ExpressionNode p) : base(n, p) { }

        /// <summary>
        /// Clearing L drops the cached operand list, so GetOperands rebuilds it with the new
        /// operand.
        /// </summary>
        internal void SetLeft(ExpressionBase i)
        {
            leftOperand = i;
            L = null;
        }

        /// <summary>
        /// Clearing L drops the cached operand list here too, as in SetLeft.
        /// </summary>
        internal void SetRight(ExpressionBase i)
        {
            rightOperand = i;
            L = null;
        }

        internal ExpressionBase GetLeft()
        {
            return leftOperand;
        }

        internal ExpressionBase GetRight()
        {
            return rightOperand;
        }

        /// <summary>
        /// Replaces an operand with some other expression.
        /// </summary>
        /// <param name="old">An old operand.</param>
        /// <param name="rep">An expression to replace given operand.</param>
        public override void SetChildren(ExpressionBase old, ExpressionBase rep)
        {
            // Both sides are checked separately, so an expression used as both operands is
            // replaced on each side.
            if (leftOperand == old)
            {
                SetLeft(rep);
            }
            if (rightOperand == old)
            {
                SetRight(rep);
            }
        }
        
        /// <summary>
        /// True if every present operand has an expression.
        /// </summary>
        public override bool HasExpression()
        {
            // A missing operand counts as satisfied, so a node with no operands returns true.
            bool less = (leftOperand == null) || leftOperand.HasExpression();
            bool right = (rightOperand == null) || rightOperand.HasExpression();
            return less && right;
        }

        /// <summary>
        /// Resolves both operands within the given context.
        /// </summary>
        /// <param name="nx">The context to resolve in.</param>
        public override void Resolve(QueryContext2 nx)
        {
            // A null operand is skipped. Each present operand must be an ExpressionNode, or the
            // cast throws.
            if (leftOperand != null)
            {
                ((ExpressionNode)leftOperand).Resolve(nx);
            }
            if (rightOperand != null)
            {
                ((ExpressionNode)rightOperand).Resolve(nx);
            }
        }

        /// <summary>
        /// Returns list of subexpressions (operands) rooted in this binary parameter.
        /// </summary>
        /// <returns>List of given operands.</returns>
        public override ItemList<ExpressionBase> GetChildren()
        {
            // The list is built once and reused until SetLeft or SetRight clears it.
            if (L != null)
            {
                return L;
            }
            // When both operands are null, L stays null and null is returned rather than an empty
            // list.
            if ((leftOperand != null) || (rightOperand != null))
            {
                L = new ItemList<ExpressionBase>();
                if (leftOperand != null)
                {
                    L.Add(leftOperand);
                }
                if (rightOperand != null)
                {
                    L.Add(rightOperand);
                }
            }
            return L;
        }
        
        /// <summary>
        /// Calculates result of this binary parameter evaluated using given row.
        /// </summary>
        /// <param name="c">Row with binded column values.</param>
        /// <returns>Parameter result.</returns>
        protected override IValue EvaluateValue(IEvaluationContext c)
        {
            // Both operands are required here, unlike in HasExpression and Resolve, which accept a
            // missing operand.
            Guard.Assert((leftOperand != null) && (rightOperand != null));
            IValue left = leftOperand.GetValueForRow(c);
            IValue right = rightOperand.GetValueForRow(c);
            return Combine(left, right);
        }

        /// <summary>
        /// Returns result of this binary parameter in case row containing columns has been provided.
        /// </summary>
        /// <param name="c">Row with binded column values.</param>
        /// <returns>Calculated parameter result for provided row.</returns>
        public override IValue GetRowValue(IEvaluationContext c)
        {
            // This path reads the operand values through ExpressionNode.GetRowValue and passes
            // them to CombineResolved instead of Combine.
            Guard.Assert((leftOperand != null) && (rightOperand != null));
            IValue left = ((ExpressionNode)leftOperand).GetRowValue(c);
            IValue right = ((ExpressionNode)rightOperand).GetRowValue(c);
            return CombineResolved(left, right);
        }
    }
}
