using EvdeFen.Sql;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection
	{
		internal static int Ⴈ(string[] values, string value)
		{
			return Utilities.IndexOfIgnoreCase(values, value);
		}

		private static bool ႭႷ(FilterItemInfo filter)
		{
			return RequiresClientFilter(filter);
		}

		internal string Ⴃ()
		{
			return GetMIRORELPath();
		}

		internal TableInfo[] Ⴓ(string catalog, string schema, string table, DataAccess.ConnectionFlags flags)
		{
			return GetTableInfos(catalog, schema, table, flags);
		}

		internal TableInfo[] Ⴅ(string catalog, string schema, string view, DataAccess.ConnectionFlags flags)
		{
			return ListFilteredViews(catalog, schema, view, flags);
		}

		internal SpCollection Ⴄ(string catalog, string schema, string procedure, bool includeSystem)
		{
			return GetProcedures(catalog, schema, procedure, includeSystem);
		}
	}
}
