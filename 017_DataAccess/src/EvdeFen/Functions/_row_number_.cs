/*
 * Returns the current row from a result set passed as the first argument, and throws for any other
 * input.
 */
using System;

using MelmeTro;

namespace EvdeFen.Functions {
	internal class _ROW_NUMBER_ : DbFunction {
		public _ROW_NUMBER_()
			: base("RowNumber", 11, 0, 1) { }

		public override object Evaluate(object[] parameters) {
			object result = default;
			CheckParameters(parameters);

			// Zero arguments, or a first argument that is not a CBaseResultSet, both go to the
			// throw below.
			if (parameters.Length > 0 && parameters[0] is MelmeTro.core.CBaseResultSet) {
				result = ((MelmeTro.core.CBaseResultSet)parameters[0]).GetRow();
			}
			else {
				throw FunctionExceptions.Exception("SetParameters", "ROW_NUMBER does not support the supplied paramaters: {0}.", new object[0]);
			}

			return result;
		}

	}
}
