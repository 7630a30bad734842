namespace App.Messaging
{
	/// <summary>
	/// The values of a key, from which KeyFactory builds the key itself.
	/// </summary>
	internal interface KeyParameters
	{
	}
}
