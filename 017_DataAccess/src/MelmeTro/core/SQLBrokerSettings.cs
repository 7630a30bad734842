using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// All settings of the SQL gateway.
	/// </summary>
	internal class SQLBrokerSettings
	{
		public JavaArrayList<SQLBrokerServiceInfo> Services;
		public JavaArrayList<SQLBrokerUserInfo> Users;
		public SQLBrokerAdvancedInfo Advanced;
		public SQLBrokerSSHGatewayInfo SSHGateway;
	}
}
