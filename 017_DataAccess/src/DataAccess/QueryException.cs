using MelmeTro;

namespace DataAccess
{
	/// <summary>
	/// An error raised by a script element, carrying the element's node and its line.
	/// </summary>
	internal class QueryException : MIRORELException
	{
		internal int LineNumber;

		internal TreeNode elementNode;

		internal QueryException(string code, string message, TreeNode node) : base(code, message)
		{
			if (node != null)
			{
				this.LineNumber = node.kind;
			}
			this.elementNode = node;
		}
	}
}
