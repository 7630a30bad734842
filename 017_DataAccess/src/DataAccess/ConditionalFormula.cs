using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// One WHEN/THEN branch of a CASE formula: when the condition evaluates to true the operand's
	/// value is the result; otherwise Evaluate answers SyncRoot, the marker of a branch not taken.
	/// </summary>
	internal sealed class ConditionalFormula : IFormulaEx
	{
		public static readonly object SyncRoot = new object();

		private readonly IFormulaEx condition;

		private readonly IFormulaEx operand;

		public ConditionalFormula(IFormulaEx condition, IFormulaEx operand)
		{
			this.condition = condition;
			this.operand = operand;
		}

		public IFormulaEx GetCondition()
		{
			return condition;
		}

		public IFormulaEx GetOperand()
		{
			return operand;
		}

		public object Evaluate(EvalContext context, IResultSet resultSet)
		{
			return true.Equals(condition.Evaluate(context, resultSet)) ? operand.Evaluate(context, resultSet) : SyncRoot;
		}

		public ReturnTypeInfo GetReturningDataType(EvalContext context)
		{
			return operand.GetReturningDataType(context);
		}
	}
}
