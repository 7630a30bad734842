namespace MelmeTro.core
{
	partial class RowSortInfo
	{
		/// <summary>
		/// ResultRowProcessor's state: its script node, the base address of the script it is in,
		/// and the texts and sessions it loaded, by address.
		/// </summary>
		internal sealed class State
		{
			internal MelmeTro.core.j2cs.JavaHashtable Cache;

			internal string BaseUrl;

			internal global::DataAccess.TreeNode Node;
		}
	}
}
