namespace App.Messaging
{
	/// <summary>
	/// Marks the request handlers that delete rows.
	/// </summary>
	internal interface IDeleteHandler
	{
	}
}
