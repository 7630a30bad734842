namespace App.Messaging
{
	/// <summary>
	/// Marks the request handlers that write rows (INSERT and UPDATE).
	/// </summary>
	internal interface IWriteHandler
	{
	}
}
