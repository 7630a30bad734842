namespace MelmeTro.core
{
	/// <summary>
	/// Receives the counts of a gateway daemon: its open connections and sessions after each opens or
	/// closes, failed logins and queries.
	/// </summary>
	public interface IDaemonMetrics
	{
		void ConnectionOpened(string daemon, int count);

		void ConnectionClosed(string daemon, int count);

		void SessionOpened(string daemon, int count);

		void SessionClosed(string daemon, int count);

		void LoginFailed(string daemon, string user);

		void QueryExecuted(string daemon, string database, string driver, string user, long elapsed, bool succeeded);
	}
}
