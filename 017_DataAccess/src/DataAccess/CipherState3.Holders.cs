namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists (the left-out
	/// SecureChannel names it for its native certificate chain calls).
	/// </summary>
	internal partial class CipherState3
	{
		/// <summary>
		/// AesCipher3's GCM decryptor's nonce and expected tag.
		/// </summary>
		internal struct Parameters
		{
			internal byte[] Iv;
			internal byte[] Tag;
		}
	}
}
