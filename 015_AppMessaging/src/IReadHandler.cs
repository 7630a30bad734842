namespace App.Messaging
{
	/// <summary>
	/// Marks the request handlers that read rows (SELECT and metadata).
	/// </summary>
	internal interface IReadHandler
	{
	}
}
