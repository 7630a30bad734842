namespace DataAccess
{
	/// <summary>
	/// The control keyword a statement starts with (IF, ELSE or WHILE), as ExpressionStateTracker
	/// reads it ahead of a statement and SqlBaseStatement keeps it. A class rather than an enum,
	/// because it also holds the daemon event handler's state.
	/// </summary>
	internal sealed class ParseState
	{
		public static readonly ParseState If = new ParseState();

		public static readonly ParseState Else = new ParseState();

		public static readonly ParseState While = new ParseState();

		private ParseState()
		{
		}

		internal sealed class PacketType
		{
			internal sealed class ConnectionState2
			{
				internal string server;

				internal IDaemon daemon;
			}
		}
	}
}
