namespace DataAccess
{
	/// <summary>
	/// A decoder type key and the outer type of a holder the obfuscator moved here. The TLS
	/// record state that ChannelSession4 and CryptoKeyStore call on it (Cipher, Suite,
	/// NextSequenceNumber, GetFixedIV, Activate ...) exists nowhere yet.
	/// </summary>
	internal partial class PageHandle
	{
		/// <summary>
		/// The name test text of an XPath step (QueryParser5).
		/// </summary>
		internal sealed class StateHolder
		{
			internal ByteBuffer6 Context;
		}
	}
}
