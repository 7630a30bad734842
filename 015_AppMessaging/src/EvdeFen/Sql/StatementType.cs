namespace EvdeFen.Sql
{
	/// <summary>
	/// The kind of statement a SqlParser holds. UNPARSED and SP mark text kept without parsing:
	/// SP a stored procedure name.
	/// </summary>
	public enum StatementType
	{
		UNKNOWN,
		SELECT,
		INSERT,
		UPDATE,
		DELETE,
		UPSERT,
		EXEC,
		CALL,
		SP,
		UNPARSED,
		SQL,
		CREATE,
		DROP,
		ALTERTABLE,
		SELECTINTO,
		MERGE,
		CACHE,
		CHECKCACHE,
		REPLICATE,
		GETDELETED,
		MEMORYQUERY,
		LOADMEMORYQUERY,
		QUERYCACHE,
		METAQUERY,
		COMMIT,
		RESET,
		KILL,
		XML,
	}
}
