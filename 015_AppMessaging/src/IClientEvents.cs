namespace App.Messaging
{
	/// <summary>
	/// Base of the event interfaces of the client components (mail, telnet, HTTP, SMPP …); each
	/// derived interface declares the events its component raises.
	/// </summary>
	internal interface IClientEvents
	{
	}
}
