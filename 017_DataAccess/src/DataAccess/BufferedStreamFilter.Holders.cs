namespace DataAccess
{
	internal partial class BufferedStreamFilter
	{
		// A TreeNode4's links and position: End its first child, Start its previous sibling,
		// Length its index; the node reads the field unconstructed, hence a struct.
		internal struct SessionState
		{
			internal object Start;
			internal object End;
			internal int Length;
		}
	}
}
