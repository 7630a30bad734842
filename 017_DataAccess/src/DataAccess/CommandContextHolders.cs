using MelmeTro.core.j2cs;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class CommandContextHolders
	{
		/// <summary>
		/// CommandContext2's state: the next id it hands out, the batches by id, its TDS session
		/// and the writer replies go to.
		/// </summary>
		internal sealed class State
		{
			internal int NextId;

			internal JavaHashtable<int, BatchRequest> Batches;

			internal TdsSession Session;

			internal ISocketWriter Writer;
		}
	}
}
