namespace DataAccess
{
	/// <summary>
	/// Named as a decoder type key (SingleInstanceLock) and as the outer type of Archive's holder;
	/// nothing else of it exists.
	/// </summary>
	internal partial class ConnectionSettings13
	{
		/// <summary>
		/// The root node of an Archive's tree.
		/// </summary>
		internal sealed class StateHolder
		{
			internal TreeNode5 State;
		}
	}
}
