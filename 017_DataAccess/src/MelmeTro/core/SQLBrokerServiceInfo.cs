using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// One service of the SQL gateway: the wire protocol it speaks (ServiceType), where it listens,
	/// whether it is exposed through the SSH gateway and on which remote port, its start type, its
	/// logging, and the databases and user privileges it serves.
	/// </summary>
	public class SQLBrokerServiceInfo
	{
		public string Name;
		public string ServiceType;
		public string LocalHost;
		public int LocalPort;
		public int RemoteListeningPort;
		public bool EnableSSL;
		public bool ExposeOnGateway;
		public int StartupType;
		public SQLBrokerLogInfo Logs;
		public JavaArrayList<SQLBrokerDatabaseInfo> Databases;
		public JavaArrayList<SQLBrokerPrivilegeInfo> Privileges;
	}
}
