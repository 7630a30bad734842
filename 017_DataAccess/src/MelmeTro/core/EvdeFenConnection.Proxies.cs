using EvdeFen.Sql;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection
	{
		internal static int IndexOfValueIgnoreCase(string[] values, string value)
		{
			return Utilities.IndexOfIgnoreCase(values, value);
		}

		private static bool NeedsClientFilter(FilterItemInfo filter)
		{
			return RequiresClientFilter(filter);
		}

		internal string ReadMIRORELPath()
		{
			return GetMIRORELPath();
		}

		internal TableInfo[] ListTableInfos(string catalog, string schema, string table, DataAccess.ConnectionFlags flags)
		{
			return GetTableInfos(catalog, schema, table, flags);
		}

		internal TableInfo[] ListViews(string catalog, string schema, string view, DataAccess.ConnectionFlags flags)
		{
			return ListFilteredViews(catalog, schema, view, flags);
		}

		internal SpCollection GetProcedureCollection(string catalog, string schema, string procedure, bool includeSystem)
		{
			return GetProcedures(catalog, schema, procedure, includeSystem);
		}
	}
}
