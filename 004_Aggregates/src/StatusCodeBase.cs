namespace Aggregates
{
	/// <summary>
	/// The three values StatusCode sets (0, 1 and 2) when it is first used.
	/// </summary>
	internal abstract class StatusCodeBase
	{
		internal static int p;
		internal static int E;
		internal static int N;
	}
}
