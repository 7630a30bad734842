namespace App.Messaging
{
	/// <summary>
	/// The state an asynchronous request carries to its completion callback; Completed is set once the
	/// request has completed.
	/// </summary>
	internal sealed class AsyncState
	{
		internal bool Completed;
	}
}
