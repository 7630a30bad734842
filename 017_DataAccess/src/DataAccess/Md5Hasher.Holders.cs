namespace DataAccess
{
	/// <summary>
	/// Outer type of two holders the obfuscator moved here (and a decoder type key); nothing else
	/// of it exists.
	/// </summary>
	internal partial class Md5Hasher
	{
		/// <summary>
		/// The zip writer's (RecordWriter2) flag and the entry it is writing.
		/// </summary>
		internal sealed class InitCache
		{
			internal bool Initialized;
			internal DataRecord Tables;
		}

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
