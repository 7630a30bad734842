namespace App.Messaging
{
	/// <summary>
	/// Marks the handlers that turn a parsed statement into an API request.
	/// </summary>
	internal interface ISqlRequestHandler
	{
	}
}
