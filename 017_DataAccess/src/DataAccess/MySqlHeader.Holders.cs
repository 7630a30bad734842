namespace DataAccess
{
	internal partial class MySqlHeader
	{
		/// <summary>
		/// PageRecord's detached cell: whether it is in use, and the header, size and cursor it
		/// holds instead of the page buffer's cell.
		/// </summary>
		internal struct DetachedCell
		{
			internal bool inUse;
			internal CursorSnapshot snapshot;
		}
	}
}
