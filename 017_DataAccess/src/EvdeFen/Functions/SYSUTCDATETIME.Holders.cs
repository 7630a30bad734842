namespace EvdeFen.Functions
{
	internal partial class SYSUTCDATETIME
	{
		/// <summary>
		/// Two texts (Ⴀ, Ⴅ) and two numbers (Ⴐ, Ⴍ): SqlCatalogModifier's catalog, schema, name
		/// length limit and flags, and ConnectionSettings12's values. A struct, as both use it
		/// unassigned.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct TableState
		{
			internal string Ⴀ;

			internal string Ⴅ;

			internal int Ⴐ;

			internal int Ⴍ;
		}
	}
}
