namespace MySQL.Core
{
	/// <summary>
	/// The MySQL server's defaults: the charset a session starts with (the greeting offers
	/// utf8_general_ci, 33) and the server's name in its messages.
	/// </summary>
	internal static class MySqlConfig
	{
		public const string DEFAULT_CHARSET = "utf8";
		public const string SERVER_NAME = "SQLBroker";
	}
}
