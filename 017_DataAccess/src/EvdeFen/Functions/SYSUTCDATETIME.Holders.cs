namespace EvdeFen.Functions
{
	internal partial class SYSUTCDATETIME
	{
		/// <summary>
		/// Two texts (Catalog, Schema) and two numbers (NameLimit, Flags): SqlCatalogModifier's catalog, schema, name
		/// length limit and flags, and ConnectionSettings12's values. A struct, as both use it
		/// unassigned.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct TableState
		{
			internal string Catalog;

			internal string Schema;

			internal int NameLimit;

			internal int Flags;
		}
	}
}
