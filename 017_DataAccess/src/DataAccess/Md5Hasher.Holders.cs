namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here (and a decoder type key); nothing else of
	/// it exists.
	/// </summary>
	internal partial class Md5Hasher
	{
		/// <summary>
		/// The OpenPGP keyring's (DataExporter) key entries, its text cache and its changed flag.
		/// </summary>
		internal sealed class StateHolder
		{
			internal ItemList Lookup;
			internal ByteBuffer6 Cache;
			internal bool IsReady;
		}
	}
}
