/*
 * Holds a binary expression node built from an operator code and two operands, and takes its index
 * from the right operand.
 */
namespace DataAccess {
    internal sealed class BinaryExpression2 : MelmeTro.core.ExprEval {
        private int operatorCode;
        public BinaryExpression2(int operatorCode, MelmeTro.core.ExprEval left, MelmeTro.core.ExprEval right, int position) : base(position) {
            zd = left;
            Ⴐ = right;
            this.operatorCode = operatorCode;
        }
        public override int GetIndex() {
            // The index comes only from the right operand, which the constructor stores in Ⴐ.
            int index = Ⴐ.GetIndex();
            return index;
        }
        /// <summary>
        /// Runs once, before the first instance is created or a static member is used.
        /// </summary>
        static BinaryExpression2() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
