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

	internal partial class JSON_SUM
	{
		/// <summary>
		/// MetaQueryStatement's state: the resolver of its query text and the resolved query.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct StatementState
		{
			internal DataAccess.IStringResolver Resolver;

			internal string Query;
		}
	}
}
