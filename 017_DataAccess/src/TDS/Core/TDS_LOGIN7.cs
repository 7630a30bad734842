namespace TDS.Core
{
	/// <summary>
	/// The login a client sends after pre-login.
	/// </summary>
	public class TDS_LOGIN7
	{
		public long tdsVersion;
		public int packetSize;
		public string userName;
		public string password;
		public string database;
	}
}
