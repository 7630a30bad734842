namespace App.Messaging
{
	/// <summary>
	/// Base of the event interfaces of the server components.
	/// </summary>
	internal interface IServerEvents
	{
	}
}
