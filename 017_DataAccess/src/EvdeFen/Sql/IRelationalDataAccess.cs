namespace EvdeFen.Sql
{
	/// <summary>
	/// A data access that also answers the relational catalog: its catalogs, users and foreign keys
	/// (the data contexts pass these on to the next access in the chain when it is one).
	/// </summary>
	public interface IRelationalDataAccess
	{
		IResultSet GetRelationalCatalogs(string catalogName);
		IResultSet GetRelationalUsers(string schemaName);
		ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int direction);
	}
}
