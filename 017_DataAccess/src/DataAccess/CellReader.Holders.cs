using EvdeFen.Sql;

namespace DataAccess
{
	partial class CellReader
	{
		/// <summary>
		/// The evaluation state EvalContext keeps: the value comparer built from the connection's type
		/// converter, and the connection's function resolver (null when it has none).
		/// </summary>
		internal sealed class EvalState
		{
			internal ValueComparer2 Comparer;

			internal IFunctionResolver FunctionResolver;
		}
	}
}
