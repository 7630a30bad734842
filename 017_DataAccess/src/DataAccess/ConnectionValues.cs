namespace DataAccess
{
	/// <summary>
	/// A ConfigEntry's key (Ⴈ), value (Ⴍ), and for an encoded value (Ⴄ) its charset (Ⴗ) and language (Ⴀ).
	/// </summary>
	internal sealed class ConnectionValues
	{
		internal bool Ⴄ;
		internal string Ⴈ;
		internal string Ⴍ;
		internal string Ⴗ;
		internal string Ⴀ;
	}
}
