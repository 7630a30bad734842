namespace EvdeFen.Sql
{
	/// <summary>
	/// Command types a SQLQuery is made with. Select, DML and DDL are SQL text (1, which the data
	/// access runs as text; 4 would be a stored procedure); UnKnown is 0.
	/// </summary>
	public static class QueryType
	{
		public const int UnKnown = 0;
		public const int Select = 1;
		public const int DML = 1;
		public const int DDL = 1;
	}
}
