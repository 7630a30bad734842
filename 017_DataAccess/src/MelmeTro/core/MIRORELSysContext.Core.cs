using MelmeTro.core.j2cs;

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

		/// <summary>
		/// A table row's catalog and schema, the connection's when the row names none (015's
		/// DataAccessBase.GetCatalogOrDefault/GetSchemaOrDefault, as ScriptConnection's table
		/// listing calls them).
		/// </summary>
		private string GetValidCatalogName(string catalog)
		{
			return SchemaCache.GetCatalogOrDefault(catalog);
		}

		private string GetValidSchemaName(string schema)
		{
			return SchemaCache.GetSchemaOrDefault(schema);
		}

		static MIRORELSysContext()
		{
			global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class SchemaProxyHolder
		{
			internal JavaArrayList<SchemaProxy> SchemaProxies;

			internal SchemaProxyHolder()
			{
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct StateFlags
		{
			internal bool IsOpen;

			internal bool IsDirty;

			internal bool IsLocked;
		}
	}
}
