namespace App.Aggregates
{
	/// <summary>
	/// The three values SortIndexes sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class IndexConstantsBase
	{
		internal static int j;
		internal static int X;
		internal static int h;
	}
}
