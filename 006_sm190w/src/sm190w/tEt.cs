namespace sm190w
{
	/// <summary>
	/// The three values tiS sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class tEt
	{
		internal static int S;
		internal static int e;
		internal static int J;
	}
}
