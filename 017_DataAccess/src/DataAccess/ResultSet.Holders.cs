namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class ResultSet
	{
		/// <summary>
		/// Pbkdf2KeyDeriver's password and salt.
		/// </summary>
		internal sealed class Attachment
		{
			internal string Name;
			internal byte[] Data;
		}
	}
}
