namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; the item family based on this name is left
	/// out (README).
	/// </summary>
	internal partial class CompositeItem
	{
		/// <summary>
		/// DsaDataStream's state: the key, the hash, whether it is hex-encoded, and the input count.
		/// </summary>
		internal sealed class ParseState
		{
			internal DsaKeyAdapter Source;
			internal ByteBuffer6 Target;
			internal bool IsDone;
			internal long Position;
		}
	}
}
