namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder the obfuscator moved here (DataSession itself is a decoder type key).
	/// </summary>
	internal partial class DataSession
	{
		/// <summary>
		/// The private and public key bytes an EdDSA private key (SegmentedPayload) keeps.
		/// </summary>
		internal sealed class ByteBuffers
		{
			internal byte[] first;

			internal byte[] second;
		}
	}
}
