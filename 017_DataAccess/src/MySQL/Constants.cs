namespace MySql
{
	/// <summary>
	/// The MySQL command handlers' message texts and the text table they are read from by index,
	/// as the server's other hidden strings are; the table is not part of the first commit and
	/// stays unfilled, so the texts are too.
	/// </summary>
	internal static class Constants
	{
		private static readonly string[] Table;

		public static readonly string MsgQueryBad;

		public static readonly string MsgQueryStr;

		public static readonly string MsgNeedStorageDataSource;

		public static string ShortConvert(int index)
		{
			return Table[index];
		}
	}
}
