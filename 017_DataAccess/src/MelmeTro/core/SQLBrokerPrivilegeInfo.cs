namespace MelmeTro.core
{
	/// <summary>
	/// The privileges (bit flags) a user has on a gateway service.
	/// </summary>
	public partial class SQLBrokerPrivilegeInfo
	{
		public string Username;
		public string ServiceName;
		public int Privileges;
	}
}
