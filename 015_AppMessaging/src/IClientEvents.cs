namespace App.Messaging
{
	/// <summary>
	/// Base of the event interfaces of the client components (mail, telnet, HTTP, SMPP …); each
	/// derived interface declares the events its component raises. The two events here are the
	/// ones every client's TLS layer raises: its status messages and the server certificate to
	/// accept (accept[0]).
	/// </summary>
	internal interface IClientEvents
	{
		void OnDebugMessage(string message);

		void OnCertificateReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept);
	}
}
