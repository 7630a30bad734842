namespace DataAccess
{
	internal sealed partial class BufferedResultSet2
	{
		/// <summary>
		/// The added rows, the cursor index (RowCount, -1 before the first row) and the columns.
		/// </summary>
		internal sealed class RowBuffer
		{
			internal MelmeTro.core.j2cs.JavaArrayList<object[]> Rows;

			internal int RowCount;

			internal EvdeFen.Sql.ColumnInfo[] Columns;
		}
	}
}
