namespace MelmeTro.core
{
	/// <summary>
	/// Where the gateway's settings are kept: the builder that reads and writes them, set by the
	/// host that owns the settings store.
	/// </summary>
	internal static class SQLBrokerConfig
	{
		public static SQLBrokerSettingsBuilder SettingsBuilder;
	}
}
