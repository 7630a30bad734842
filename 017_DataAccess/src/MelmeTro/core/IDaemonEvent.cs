namespace MelmeTro.core
{
	/// <summary>
	/// The events of a gateway daemon's connections, passed on to its event handler.
	/// </summary>
	public interface IDaemonEvent
	{
		void FireConnectionRequest(string connectionId, int port, bool[] accept);

		void FireConnected(string connectionId, int statusCode, string description);

		void FireDisconnected(string connectionId, int statusCode, string description);

		void FireConnectionStatus(string connectionId, int statusCode, string description, string level);

		void FireSSLStatus(object sender, string message);

		void FireReceived(string connectionId, byte[] data);

		void FireSent(string connectionId, byte[] data);

		void FireError(string connectionId, int errorCode, string description);
	}
}
