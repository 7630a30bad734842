using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// A data context that lists tables of the given table types (the connection's data access
	/// layer; the connection asks it when listing tables).
	/// </summary>
	internal interface IColumnMetadataSource
	{
		TableInfo[] GetTables(string catalog, string schema, string table, string[] types);
	}
}
