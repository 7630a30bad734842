using System.Text;
using DataAccess;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// What the statements and contexts read of the connection's settings: its connection string,
	/// cache options and cache catalog and schema, its scripts folder and profile manager, as 015's
	/// ConnectionBase gives them.
	/// </summary>
	internal abstract partial class EvdeFenConnection
	{
		/// <summary>
		/// The properties as a connection string, sorted by name, each value quoted (015's
		/// BuildConnectionString): with cacheKeyOnly only the names that key the cache, and no
		/// name starting with '_'.
		/// </summary>
		internal string CreateConnectionString(bool cacheKeyOnly)
		{
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			foreach (object key in ((System.Collections.Hashtable)connParams).Keys)
				names.Add((string)key);
			names.Sort(System.StringComparer.Ordinal);
			StringBuilder result = new StringBuilder();
			foreach (string name in names)
			{
				string value = connParams.Get(name) as string;
				if (value == null || name.Equals("connectionobject"))
					continue;
				if (cacheKeyOnly && (name.StartsWith("_") || !HasCacheKeyProperty(name)))
					continue;
				if (result.Length > 0)
					result.Append(";");
				result.Append(name).Append("=\"").Append(value.Replace("\"", "\"\"")).Append("\"");
			}
			return result.ToString();
		}

		/// <summary>
		/// The cache options of the connection string's cacheoptions and syncoptions.
		/// </summary>
		internal CacheOptions GetCacheOptions()
		{
			return CacheOptions.Create(CreateConnectionString(false), null);
		}

		/// <summary>
		/// The catalog and schema cached tables go to (015's cachecatalog and cacheschema
		/// properties); null when not set.
		/// </summary>
		internal string GetCacheCatalogName()
		{
			return GetConnectionProperty("cachecatalog");
		}

		internal string GetCacheSchemaName()
		{
			return GetConnectionProperty("cacheschema");
		}

		/// <summary>
		/// The folder of the connection's scripts: the Location property, resolved.
		/// </summary>
		internal string GetMIRORELPath()
		{
			return GetLocation();
		}

		internal IProfileManager GetProfileManager()
		{
			return constraintState.ProfileManager;
		}

		/// <summary>
		/// Whether the source lists its catalogs in the place of schemas: several catalogs and no
		/// schemas of its own (015's schema listing gives each catalog with the default schema then).
		/// </summary>
		internal bool IsSpecialArrangementOfCatalogsAsSchemas()
		{
			return GetDbOptionAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !GetDbOptionAsBoolean(DbOptions.SupportsMultipleSchemas, false);
		}
	}
}
