using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The engine's named strings: the option and attribute names ADOUtil reads from a connection
	/// and sets on a request item. Hidden strings: their table is not part of the first commit and
	/// stays unfilled, so a lookup fails as the string decoders' do.
	/// </summary>
	internal static class Resources
	{
		private static JavaHashtable<string, string> Strings;

		public static string GetResourceString(string name)
		{
			return Strings.Get(name);
		}

		/// <summary>
		/// The log message formats REPLICATE's query steps and the status table's upgrade check name.
		/// </summary>
		public static string ExecutingMySqlQuery { get { return GetResourceString("ExecutingMySqlQuery"); } }
		public static string MySqlQueryTime { get { return GetResourceString("MySqlQueryTime"); } }
		public static string ErrorMySqlQuery { get { return GetResourceString("ErrorMySqlQuery"); } }
		public static string TableNeedsUpgrade { get { return GetResourceString("TableNeedsUpgrade"); } }

		/// <summary>
		/// The MySQL server's error codes by number (its command handlers' MIRORELException codes);
		/// the same unfilled kind of table.
		/// </summary>
		internal static class Daemon
		{
			internal static class ConnectionOption
			{
				private static string[] Codes;

				public static string GetString(int index)
				{
					return Codes[index];
				}
			}
		}
	}
}
