namespace EvdeFen.Sql
{
	/// <summary>
	/// Operators of a SqlCriteria. FALSE marks a criteria that never holds; CUSTOM one whose
	/// operator text is kept in the criteria (a dialect's own operator).
	/// </summary>
	public enum ComparisonType
	{
		NONE,
		EQUAL,
		BIGGER_EQUAL,
		BIGGER,
		SMALLER_EQUAL,
		SMALLER,
		NOT_EQUAL,
		IS_NOT,
		IS,
		FALSE,
		LIKE,
		IN,
		NOT_IN,
		CONTAINS,
		CUSTOM,
		ILIKE,
	}
}
