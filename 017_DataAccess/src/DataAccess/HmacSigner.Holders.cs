namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder the obfuscator moved here. HmacSigner itself, the keyed signature that only the
	/// left-out SocketTransfer creates, stands only as this type, which decoders name as a key (SessionPair).
	/// </summary>
	internal partial class HmacSigner
	{
		/// <summary>
		/// The data access a cache table (CacheTable) keeps from Bind and drops its status table through.
		/// </summary>
		internal sealed class AccessHolder
		{
			internal EvdeFen.Sql.IDataAccess dataAccess;
		}
	}
}
