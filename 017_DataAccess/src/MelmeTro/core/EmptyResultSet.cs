namespace MelmeTro.core
{
	/// <summary>
	/// A result with no rows, no columns and no affected-row count: 015's EmptyResultSet as 017's
	/// statements create it, with no arguments.
	/// </summary>
	internal sealed class EmptyResultSet : App.Messaging.EmptyResultSet
	{
		public EmptyResultSet() : base(-1)
		{
		}
	}
}
