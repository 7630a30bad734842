using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// A comparison of two formulas (Formulas builds it from a criteria): both sides are evaluated
	/// and compared by the context's type converter under the operator; the result is a boolean.
	/// charTable is the obfuscator's state table that the flattened state machines read (unfilled,
	/// as its twins are).
	/// </summary>
	internal sealed partial class ComparisonFormula : IFormulaEx
	{
		private readonly IFormulaEx left;

		private readonly ComparisonType comparison;

		private readonly IFormulaEx right;

		public ComparisonFormula(IFormulaEx left, ComparisonType comparison, IFormulaEx right)
		{
			this.left = left;
			this.comparison = comparison;
			this.right = right;
		}

		public object Evaluate(EvalContext context, IResultSet resultSet)
		{
			return context.GetTypeConverter().Compare(left.Evaluate(context, resultSet), right.Evaluate(context, resultSet), comparison);
		}

		public ReturnTypeInfo GetReturningDataType(EvalContext context)
		{
			return ReturnTypeInfo.BOOLEAN;
		}
	}
}
