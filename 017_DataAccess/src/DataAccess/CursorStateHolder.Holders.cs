namespace DataAccess
{
	internal partial class CursorStateHolder
	{
		/// <summary>
		/// RowCursor's state (RowFilterBuilder.cs): the row filters built as rows load (filters), the cursor position,
		/// -1 before the first row (position), and the builder of the filters (builder).
		/// </summary>
		internal sealed class CursorState
		{
			internal MelmeTro.core.j2cs.JavaArrayList<ExpressionSource> filters;

			internal int position;

			internal RowFilterBuilder builder;
		}
	}
}
