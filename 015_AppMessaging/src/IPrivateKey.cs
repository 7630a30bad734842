namespace App.Messaging
{
	/// <summary>
	/// A private key.
	/// </summary>
	internal interface IPrivateKey : IKey
	{
	}
}
