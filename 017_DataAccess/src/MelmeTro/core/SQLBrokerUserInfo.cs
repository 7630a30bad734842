namespace MelmeTro.core
{
	/// <summary>
	/// A user of the SQL gateway.
	/// </summary>
	public class SQLBrokerUserInfo
	{
		public string Username;
		public string Password;
		public bool IsAdmin;
	}
}
