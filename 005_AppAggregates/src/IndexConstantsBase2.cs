namespace App.Aggregates
{
	/// <summary>
	/// The three values ColumnIndexes sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class IndexConstantsBase2
	{
		internal static int q;
		internal static int m;
		internal static int p;
	}
}
