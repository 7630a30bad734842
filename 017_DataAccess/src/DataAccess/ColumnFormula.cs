/*
 * Reads one named column's value from the current result-set row. It looks up the column's
 * position in the evaluation context on first use and caches it together with the column's type
 * metadata. Evaluate and GetReturningDataType both go through ResolveColumnIndex, so whichever is
 * called first fixes the index for the life of the instance.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Module Which converts a general column into an IFormula
	/// </summary>
	internal sealed class ColumnFormula : IFormulaEx
	{
		/// <summary>
		/// -1 means not yet resolved; ResolveColumnIndex replaces it with the position reported by
		/// the context.
		/// </summary>
		private int columnIndex = -1;
		private string columnName;
		private ReturnTypeInfo returnType;

		public ColumnFormula(string a)
		{
      var b = a;
      this.columnName = ((string)((object)b));
			columnIndex = -1;
		}

		public object Evaluate(MelmeTro.core.EvalContext a, EvdeFen.Sql.IResultSet b)
		{
			int columnPos = ResolveColumnIndex(a);
			return (object)b.GetValue(columnPos);
		}

		public ReturnTypeInfo GetReturningDataType(MelmeTro.core.EvalContext a)
		{
			if (returnType == null)
			{
				int columnPos = ResolveColumnIndex(a);
				EvdeFen.Sql.ColumnInfo metaData = a.GetMetadata(columnPos);
				// Built once from the column metadata in the order type, size, precision, scale,
				// then reused on later calls.
				returnType = new ReturnTypeInfo((int)((EvdeFen.Sql.ColumnInfo)metaData).GetDataType(), ((EvdeFen.Sql.ColumnInfo)metaData).GetColumnSize(), ((EvdeFen.Sql.ColumnInfo)metaData).GetPrecision(), ((EvdeFen.Sql.ColumnInfo)metaData).GetScale());
			}
			return returnType;
		}

		private int ResolveColumnIndex(MelmeTro.core.EvalContext a)
		{
      if (columnIndex == -1)
      {
        // The context also reports an unknown name as -1, so a failed lookup leaves the field at
        // -1 and the next call retries before throwing again.
        columnIndex = a.GetColumnIndex(columnName);
			if (columnIndex == -1)
			{
				throw new System.Exception("General column '" + columnName + "' not found in row");
			}
      }
			return columnIndex;
		}

		static ColumnFormula()
		{
			// Runs once before the class is first used, so the registration precedes any column
			// formula.
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class ColumnFormulaState
		{
			internal MelmeTro.core.SQLBrokerSettings brokerSettings;
			internal string columnName;

			internal ColumnFormulaState()
			{
			}
		}

		internal sealed class ColumnFormulaContext
		{
			internal KeyParameterCodec codec;
			internal ItemList items;
			internal ItemList otherItems;

			internal ColumnFormulaContext()
			{
			}
		}
	}
}
