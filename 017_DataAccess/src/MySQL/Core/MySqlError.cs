namespace MySQL.Core
{
	/// <summary>
	/// A MySQL error as an error packet carries it: its number, SQL state and message. The static
	/// ones are the errors the server sends; Create gives one of them with a message.
	/// </summary>
	internal sealed class MySqlError
	{
		public static readonly MySqlError ER_OUTOFMEMORY = new MySqlError(1037, "HY001", null);
		public static readonly MySqlError ER_HANDSHAKE_ERROR = new MySqlError(1043, "08S01", null);
		public static readonly MySqlError ER_ACCESS_DENIED_ERROR = new MySqlError(1045, "28000", null);
		public static readonly MySqlError ER_UNKNOWN_COM_ERROR = new MySqlError(1047, "08S01", null);
		public static readonly MySqlError ER_PARSE_ERROR = new MySqlError(1064, "42000", null);
		/// <summary>
		/// A command the server takes but does not carry out.
		/// </summary>
		public static readonly MySqlError ER_BAD_SQL = new MySqlError(1235, "42000", null);

		private readonly int code;
		private readonly string state;
		private readonly string message;

		public MySqlError(int code, string state, string message)
		{
			this.code = code;
			this.state = state;
			this.message = message;
		}

		public MySqlError Create(string message)
		{
			return new MySqlError(code, state, message);
		}

		public int GetCode()
		{
			return code;
		}

		public string GetState()
		{
			return state;
		}

		public string GetMessage()
		{
			return message;
		}
	}
}
