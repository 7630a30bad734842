using System.Collections.Generic;

namespace DataAccess
{
	internal sealed partial class DatabaseHelper
	{
		/// <summary>
		/// A BatchResultSet's columns (those of its first batch), the ordinals it leaves out and its
		/// batch count.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ColumnMetadata
		{
			internal EvdeFen.Sql.ColumnInfo[] Columns;
			internal HashSet<int> ExcludedOrdinals;
			internal int Count;
		}
	}
}
