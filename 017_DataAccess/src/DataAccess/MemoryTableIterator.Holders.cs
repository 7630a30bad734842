namespace DataAccess
{
	internal sealed partial class MemoryTableIterator
	{
		/// <summary>
		/// The hash kind, compare kind, bucket mask and hash seed of StringNameTable.
		/// </summary>
		internal sealed class RowCursorState
		{
			internal int RowCount;
			internal int Flags;
			internal int Start;
			internal int Limit;
		}
	}
}
