namespace DataAccess
{
	/// <summary>
	/// A ConfigEntry's key, value, and for an encoded value its charset and language.
	/// </summary>
	internal sealed class ConnectionValues
	{
		internal bool encoded;
		internal string key;
		internal string value;
		internal string charset;
		internal string language;
	}
}
