namespace App.Messaging
{
	/// <summary>
	/// Base of the event interfaces of the server components. The two events here are the ones
	/// every server raises from the TLS layer of a client connection: its status messages and the
	/// client certificate to accept (accept[0]).
	/// </summary>
	internal interface IServerEvents
	{
		void OnDebugMessage(string connectionId, string message);

		void OnCertificateReceived(string connectionId, byte[] certificate, string subject, string issuer, string status, bool[] accept);
	}
}
