namespace DataAccess
{
	internal sealed partial class ByteTableHelper
	{
		/// <summary>
		/// ValueCache's name table (name to value slot, NameSlots) and whether it keeps the names' case (CaseSensitive).
		/// </summary>
		internal sealed class StoreState
		{
			internal bool CaseSensitive;
			internal MelmeTro.core.j2cs.JavaHashtable NameSlots;
		}
	}
}
