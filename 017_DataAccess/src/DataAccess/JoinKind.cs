namespace DataAccess
{
	/// <summary>
	/// Which of its two leading keywords a JoinStatement starts with.
	/// </summary>
	internal enum JoinKind
	{
		Inner,
		Outer
	}
}
