namespace DataAccess
{
	/// <summary>
	/// The columns whose criteria SchemaResultSet reads before building its rows: KEYID, where 0
	/// asks for the table and view rows alone (their KEYID is 0, a key row's is its table's ID),
	/// and TABLE_NAME, whose values name the tables to list.
	/// </summary>
	internal static class InFields
	{
		public const string GETUTCDATE = "KEYID";

		public const string DB_NAME = MelmeTro.core.Constants.TABLE_NAME;
	}
}
