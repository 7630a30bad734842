namespace DataAccess
{
	/// <summary>
	/// A script's continue: thrown by an element whose host value says so (ConnectionSettings),
	/// caught by the call that runs it (FeedParser). 015's BreakException; its message is a hidden
	/// string in this part, so none is written.
	/// </summary>
	internal sealed class ConnectionOpenException : QueryException
	{
		public ConnectionOpenException(TreeNode node) : base(null, null, node)
		{
		}
	}
}
