namespace sm190w
{
	/// <summary>
	/// The three values WyF sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class Wtm
	{
		internal static int v;
		internal static int m;
		internal static int P;
	}
}
