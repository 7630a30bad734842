namespace DataAccess
{
	internal sealed partial class ByteTableHelper
	{
		/// <summary>
		/// ValueCache's name table (name to value slot, Ⴓ) and whether it keeps the names' case (Ⴅ).
		/// </summary>
		internal sealed class StoreState
		{
			internal bool Ⴅ;
			internal MelmeTro.core.j2cs.JavaHashtable Ⴓ;
		}
	}
}
