using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// A gateway service's server (DaemonService, DaemonSession) as DaemonManager runs it: set up
	/// by Config, its databases, users and grants, then started and shut down; the connection
	/// handler reads its connections' info and the sessions its metrics.
	/// </summary>
	internal interface IDaemon
	{
		void Start();
		void Shutdown();
		void Disconnect(string id);
		void Config(string name, object value);
		void SetLogger(IDaemonLogger logger);
		void SetEventHandler(IDaemonEvent handler);
		IDaemonMetrics GetMetrics();
		void SetSSLCert(object certificate);
		void RegisterDSFactory(string provider, IDaemonDSFactory factory);
		void AddDatabase(string name, string connectionString, string driver);
		void AddUser(string username, string password);
		void Grant(string database, string username, int privileges);
		DaemonConnectionInfo GetConnectionInfo(string sessionId);
	}
}
