namespace App.Caching
{
	/// <summary>
	/// The three values ViewMode sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class ViewModeBase
	{
		internal static int t;
		internal static int s;
		internal static int C;
	}
}
