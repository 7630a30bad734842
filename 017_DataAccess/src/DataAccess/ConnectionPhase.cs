namespace DataAccess
{
	/// <summary>
	/// Where a MySQL client's login stands: the server's greeting sent and its reply awaited, an
	/// authentication switch sent, or logged in and taking commands.
	/// </summary>
	internal enum ConnectionPhase
	{
		Handshake,
		AuthSwitch,
		Command
	}
}
