using MelmeTro;

namespace DataAccess
{
	internal sealed class BodyFilter
	{
		/// <summary>
		/// An engine's known operations, build type and save-results flag.
		/// </summary>
		internal sealed class ProbeState
		{
			internal MIRORELKnownOperations Operations;
			internal int Position;
			internal bool Done;
		}
	}
}
