namespace DataAccess
{
	/// <summary>
	/// A script's break: thrown by an element whose host value stops the loop (ConnectionSettings)
	/// and by a worker told to stop, caught by the call that runs the loop (FeedParser). 015's
	/// BreakMisuseException; its message is a hidden string in this part, so none is written.
	/// </summary>
	internal sealed class RetryException : QueryException
	{
		public RetryException(TreeNode node) : base(null, null, node)
		{
		}
	}
}
