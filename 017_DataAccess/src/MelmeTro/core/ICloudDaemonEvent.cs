namespace MelmeTro.core
{
	/// <summary>
	/// The events a gateway daemon reports to a listener of its own state and its users' logins:
	/// starting, a connection request, a user's authentication and disconnection, and a database
	/// being loaded.
	/// </summary>
	public interface ICloudDaemonEvent
	{
		void FireInitializing();

		void FireConnectionRequest(string host, int port, bool[] accept);

		void FireUserAuthenticateRequest(string connectionId, string user);

		void FireNewSessionIncoming(string address, string user, bool ssl);

		void FireUserAuthenticated(string connectionId, string user);

		void FireUserDisconnected(string connectionId, string user);

		void FireLoadDatabases(string database);
	}
}
