namespace App.Cryptography
{
	/// <summary>
	/// The three values ViewMode sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class ViewModeBase
	{
		internal static int i;
		internal static int B;
		internal static int s;
	}
}
