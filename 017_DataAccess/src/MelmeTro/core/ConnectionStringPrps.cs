namespace MelmeTro.core
{
	/// <summary>
	/// Connection property names, and a table of the obfuscator's control flow (not filled here).
	/// </summary>
	public static class ConnectionStringPrps
	{
		public const string user_id = "User Id";

		internal static int[] Codes;
	}
}
