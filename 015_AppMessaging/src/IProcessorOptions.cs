namespace App.Messaging
{
	/// <summary>
	/// Marks a stream processor whose options the caller sets.
	/// </summary>
	internal interface IProcessorOptions
	{
	}
}
