namespace MelmeTro.core
{
	/// <summary>
	/// Settings of the gateway as a whole: run as a Windows service, connection limits, whether
	/// any installed driver may be used, logging and the TLS certificate of the services.
	/// </summary>
	internal partial class SQLBrokerAdvancedInfo
	{
		public bool RunAsService;
		public bool AllowAllDrivers;
		public int IdleConnectionTimeout;
		public int MaxConnections;
		public SQLBrokerLogInfo Logs;
		public DataAccess.Certificate SslCertificate;
	}
}
