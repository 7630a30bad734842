namespace MelmeTro.core
{
	/// <summary>
	/// The maker's name as the gateway shows it (the prefix of ServerConst's names).
	/// </summary>
	internal static class AppInfo
	{
		public const string Company = "EvdeFen";
	}

	/// <summary>
	/// The gateway's name after the maker's (together ServerConst.SERVER_NAME).
	/// </summary>
	internal static class BrokerAppInfo
	{
		public const string ApplicationName = "SQL Gateway";
	}
}
