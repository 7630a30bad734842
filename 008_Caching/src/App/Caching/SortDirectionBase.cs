namespace App.Caching
{
	/// <summary>
	/// The three values SortDirection sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class SortDirectionBase
	{
		internal static int q;
		internal static int o;
		internal static int r;
	}
}
