namespace App.Cryptography
{
	/// <summary>
	/// The three values SortState sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class SortStateBase
	{
		internal static int D;
		internal static int J;
		internal static int S;
	}
}
