namespace App.Messaging
{
	/// <summary>
	/// Marks the components that take the events of a socket channel (ChannelHost).
	/// </summary>
	internal interface IChannelEvents
	{
	}
}
