namespace App.Messaging
{
	/// <summary>
	/// A row has no column of the name asked for.
	/// </summary>
	internal sealed class ColumnNotFoundException : MirorelException
	{
		internal ColumnNotFoundException(string message) : base("", message)
		{
		}
	}
}
