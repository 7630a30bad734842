namespace sm190j
{
	/// <summary>
	/// The three values gHu sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class gIa
	{
		internal static int r;
		internal static int B;
		internal static int l;
	}
}
