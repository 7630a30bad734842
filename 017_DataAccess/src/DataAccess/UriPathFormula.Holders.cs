namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class UriPathFormula
	{
		/// <summary>
		/// The encryption-data sink SyncSession2 passes its failures and flushes on to.
		/// </summary>
		internal struct StateHolder
		{
			internal EncryptDataInfoSink State;
		}
	}
}
