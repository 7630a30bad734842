namespace MelmeTro.core
{
	/// <summary>
	/// The SSH gateway the services can be exposed through: the SSH server, the login (password
	/// or client certificate, by AuthMode), the expected server fingerprint and reconnection.
	/// </summary>
	internal class SQLBrokerSSHGatewayInfo
	{
		public string Host;
		public int Port;
		public string Username;
		public string Password;
		public int AuthMode;
		public DataAccess.Certificate ClientCertificate;
		public string SSHServerFingerprint;
		public int Timeout;
		public bool AutoReconnect;
		public int ReconnectCount;
		public int ReconnectInterval;
	}
}
