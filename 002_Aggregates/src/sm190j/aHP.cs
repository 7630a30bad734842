namespace sm190j
{
	/// <summary>
	/// The three values afI sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class aHP
	{
		internal static int F;
		internal static int K;
		internal static int X;
	}
}
