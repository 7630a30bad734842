namespace MelmeTro.core
{
	/// <summary>
	/// Outer type of a holder and a decoder type key the obfuscator moved here; nothing else of it
	/// exists.
	/// </summary>
	internal partial class FuncUnwinder
	{
		/// <summary>
		/// The connection's logger the gateway's stored procedures write to.
		/// </summary>
		internal sealed class LogContext
		{
			internal EvdeFen.Sql.ILogger Logger;
		}

		// A type key of the string decoders (typeof only), declared empty.
		internal class ႷႥ<T> { }
	}
}
