namespace DataAccess
{
	internal sealed partial class CellReader
	{
		/// <summary>
		/// EvalContext's comparer (Ⴄ) and the connection's function resolver (Ⴗ), null when it has none.
		/// </summary>
		internal sealed class mw
		{
			internal ValueComparer2 Ⴄ;

			internal EvdeFen.Sql.IFunctionResolver Ⴗ;
		}
	}
}
