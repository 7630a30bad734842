namespace App.Messaging
{
	/// <summary>
	/// Marks the per-connection settings that copy connection properties into a request.
	/// </summary>
	internal interface IConnectionSettings
	{
	}
}
