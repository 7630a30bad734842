namespace MelmeTro.core
{
	/// <summary>
	/// The remote end of a daemon connection and the database it uses.
	/// </summary>
	public class DaemonConnectionInfo
	{
		private readonly string address;
		private readonly int port;
		private readonly string database;

		public DaemonConnectionInfo(string address, int port, string database)
		{
			this.address = address;
			this.port = port;
			this.database = database;
		}

		public string GetAddress()
		{
			return address;
		}

		public int GetPort()
		{
			return port;
		}

		public string GetDatabase()
		{
			return database;
		}

		/// <summary>
		/// "address:port" and the database, for the log.
		/// </summary>
		public string GetDesc()
		{
			return address + ":" + port + " " + database;
		}
	}
}
