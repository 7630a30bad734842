namespace MelmeTro.core
{
	internal partial class MIRORELSysContext
	{
		/// <summary>
		/// The attributes a column item describes itself with; the rest are its extra info.
		/// </summary>
		private static string[] cachedTypeNames;

		private static void InitializeTypeNames()
		{
			cachedTypeNames = MIRORELInfoContext.GetKnownNames();
		}

		/// <summary>
		/// A column's type as the connection supports it: 015's DataAccessBase.MapColumnType (a type
		/// the IgnoreTypes property names, or none, becomes string).
		/// </summary>
		private string GetSupportedType(string typeName)
		{
			return SchemaCache.MapColumnType(typeName);
		}
	}
}
