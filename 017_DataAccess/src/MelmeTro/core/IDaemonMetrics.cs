namespace MelmeTro.core
{
	/// <summary>
	/// Receives the counts of a gateway daemon: connections, sessions, logins and queries.
	/// </summary>
	public interface IDaemonMetrics
	{
		void ConnectionOpened(string daemon, string host);

		void ConnectionClosed(string daemon, string host);

		void SessionOpened(string daemon, string host);

		void SessionClosed(string daemon, string host);

		void LoginFailed(string daemon, string user);

		void QueryExecuted(string daemon, string database, string driver, string user, long elapsed, bool succeeded);
	}
}
