namespace DataAccess
{
	internal partial class CursorStateHolder
	{
		/// <summary>
		/// RowCursor's state (RowFilterBuilder.cs): the row filters built as rows load (Ⴀ), the cursor position,
		/// -1 before the first row (Ⴄ), and the builder of the filters (Ⴈ).
		/// </summary>
		internal sealed class CursorState
		{
			internal MelmeTro.core.j2cs.JavaArrayList<ExpressionSource> Ⴀ;

			internal int Ⴄ;

			internal RowFilterBuilder Ⴈ;
		}
	}
}
