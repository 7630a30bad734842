using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// An arithmetic or concatenation of two formulas (Formulas builds it from an operation
	/// expression): both sides are evaluated and folded as SqlOperationExpression folds two
	/// constants (a NULL side gives NULL); the result is converted to the formula's return type.
	/// </summary>
	internal sealed class ArithmeticFormula : IFormulaEx
	{
		private readonly IFormulaEx left;

		private readonly SqlOperationType operation;

		private readonly IFormulaEx right;

		private ReturnTypeInfo returnType;

		public ArithmeticFormula(IFormulaEx left, SqlOperationType operation, IFormulaEx right)
		{
			this.left = left;
			this.operation = operation;
			this.right = right;
		}

		public object Evaluate(EvalContext context, IResultSet resultSet)
		{
			SqlValue l = new SqlValue(left.GetReturningDataType(context).DataType, left.Evaluate(context, resultSet));
			SqlValue r = new SqlValue(right.GetReturningDataType(context).DataType, right.Evaluate(context, resultSet));
			SqlValue value = new SqlOperationExpression(operation, new SqlValueExpression(l), new SqlValueExpression(r)).Evaluate();
			if (value.GetValueType() == SqlValueType.NULL)
			{
				return null;
			}
			ReturnTypeInfo result = GetReturningDataType(context);
			return context.GetConverter().GetValueAsType(value.GetOriginalValue(), result.DataType, result.Scale);
		}

		/// <summary>
		/// The left side's type, replaced by the right side's when SequenceMatcher ranks it wider (as
		/// MembershipFormula weighs its branches).
		/// </summary>
		public ReturnTypeInfo GetReturningDataType(EvalContext context)
		{
			if (returnType == null)
			{
				returnType = left.GetReturningDataType(context);
				ReturnTypeInfo other = right.GetReturningDataType(context);
				if (SequenceMatcher.ContainsBothValues(returnType.DataType, other.DataType))
				{
					returnType = other;
				}
			}
			return returnType;
		}
	}
}
