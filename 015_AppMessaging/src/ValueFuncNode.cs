namespace App.Messaging
{
    /// <summary>
    /// Wraps the value expression of an UPDATE ... FROM SET column, which the engine selects under
    /// the ValueMarker function name; the value is the wrapped expression's value.
    /// </summary>
    internal sealed class ValueFuncNode : DelegatingExpression
    {
        public const string ValueMarker = "@VALUE@";

        public ValueFuncNode(string name, ExpressionNode parent) : base(name, parent)
        {
        }

        protected override IValue TransformValue(IValue value)
        {
            return value;
        }

        protected override IValue TransformRowValue(IValue value)
        {
            return value;
        }
    }
}
