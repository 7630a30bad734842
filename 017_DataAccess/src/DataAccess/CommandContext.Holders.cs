namespace DataAccess
{
	internal sealed partial class CommandContext
	{
		/// <summary>
		/// The label, children and valid flag of a TreeNode2.
		/// </summary>
		internal sealed class BufferedState
		{
			internal string Text;
			internal MelmeTro.core.j2cs.JavaVector<TreeNode2> Entries;
			internal bool IsValid;
		}
	}
}
