namespace Aggregates
{
	/// <summary>
	/// The three values SortDirection sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class SortStateBase
	{
		internal static int V;
		internal static int d;
		internal static int G;
	}
}
