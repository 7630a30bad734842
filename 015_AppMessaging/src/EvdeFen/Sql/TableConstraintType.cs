namespace EvdeFen.Sql
{
	/// <summary>
	/// Kinds of table constraint in CREATE TABLE and ALTER TABLE.
	/// </summary>
	public enum TableConstraintType
	{
		PRIMARY_KEY,
		UNIQUE,
		FOREIGN_KEY,
		CHECK,
	}
}
