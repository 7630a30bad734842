namespace App.Messaging
{
	/// <summary>
	/// The state an asynchronous request carries to its completion callback; u is set once the
	/// request has completed.
	/// </summary>
	internal sealed class AsyncState
	{
		internal bool u;
	}
}
