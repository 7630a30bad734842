namespace DataAccess
{
	/// <summary>
	/// The form of a SqlUpdateStatement2, by its first keyword: the standard form with its list of
	/// assignments, the extended form with its one fixed assignment, or the delete form that has
	/// none (as the gateway writes the statement back).
	/// </summary>
	internal enum Endpoint
	{
		Standard,
		Extended,
		Delete
	}
}
