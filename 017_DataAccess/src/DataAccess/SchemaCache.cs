using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// The schema a MetaCacheStore caches and its views and tables by name.
	/// </summary>
	internal sealed class SchemaCache
	{
		internal EvdeFen.Sql.SchemaInfo Schema;
		internal JavaHashtable Views;
		internal JavaHashtable Tables;
	}
}
