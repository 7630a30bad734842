namespace App.Messaging
{
	/// <summary>
	/// Error the client facades raise for a CodedException from the engine below; ErrorCode gives its code.
	/// </summary>
	internal class AdapterException : ProviderException
	{
		internal AdapterException(CodedException t) : base(t)
		{
		}
	}
}
