/*
 * Wraps one SQL constant as a formula. Evaluation gives null for a missing or SQL NULL value.
 * Otherwise it converts the constant's original value to the data type and scale that the
 * connection's metadata gives for its data type. That return type is worked out once and then
 * cached on the instance.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;

/// <summary>
/// Module Which converts a constant column into an IFormula
/// </summary>
namespace DataAccess
{
	internal sealed class ValueFormula : IFormulaEx
	{
    /// <summary>
    /// Shared formula holding the SQL true value, created in the static constructor; Formulas uses
    /// it as the always-true condition of an else branch.
    /// </summary>
    public static ValueFormula TrueInstance;
		private ReturnTypeInfo returnType;
		private EvdeFen.Sql.SqlValue value;

		public ValueFormula(EvdeFen.Sql.SqlValue a) 
		{
      var b = a;
      this.value = ((EvdeFen.Sql.SqlValue)b);
		}

		public object Evaluate(MelmeTro.core.EvalContext a, EvdeFen.Sql.IResultSet b)
		{
			if (value == null)
			{
				return null;
			}
			EvdeFen.Sql.SqlValueType valueType = value.GetValueType();
			if (EvdeFen.Sql.SqlValueType.NULL == valueType)
			{
				return null;
			}
			ReturnTypeInfo result = GetReturningDataType(a);
			return (object)a.GetConverter().GetValueAsType(value.GetOriginalValue(), ((ReturnTypeInfo)result).DataType, ((ReturnTypeInfo)result).Scale);
		}

		public ReturnTypeInfo GetReturningDataType(MelmeTro.core.EvalContext a)
		{
			// Cached on first call, so later calls reuse the sizes resolved through the first
			// context's connection, even when given another context.
			if (returnType == null)
			{
				int dataType = value.GetDataType();
				object columnSize = MelmeTro.core.MetadataUtil.ResolveColumnSize((EvdeFen.Sql.IDataConnection)(a.GetConnection()), dataType, null, null, null, false);
				// ResolveColumnSize yields an int array whose first three entries are passed in
				// order after the data type.
				returnType = new ReturnTypeInfo((int)dataType, (((int[])columnSize))[0], ((int[])columnSize)[1], ((int[])columnSize)[2]);
			}
			return returnType;
		}

		static ValueFormula()
		{
			QueryNormalizer2.RegisterResourceResolver();
			TrueInstance = new ValueFormula(EvdeFen.Sql.SqlValue.GetTrueValueInstance());
		}
	}
}
