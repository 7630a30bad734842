namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class PlainSession
	{
		/// <summary>
		/// The Blowfish encryptor's fourth S-box (BlowfishEncryptor keeps the other tables itself).
		/// </summary>
		internal sealed class SBoxHolder
		{
			internal uint[] SBox3;
		}
	}
}
