/*
 * Decodes byte-sequence codes into characters with a binary tree that the constructor builds from
 * TextCodec's code table. A byte of 1 steps to NextSibling and any other value steps to
 * FirstChild; AddCode creates nodes along that path and stores the symbol at its end, and
 * TryReadSymbol follows the same path back.
 */
using System.Linq;

namespace DataAccess
{
	internal sealed class TreeNode3
	{
		public TreeNode3 FirstChild;

		public TreeNode3 NextSibling;

		public TreeNode3 Parent;
		public char Symbol;

		internal TreeNode3(TreeNode3 parent, TreeNode3 firstChild, TreeNode3 nextSibling)
		{
			FirstChild = firstChild;
			NextSibling = nextSibling;
			Parent = parent;
		}

		static TreeNode3()
		{
			QueryNormalizer2.RegisterResourceResolver();

		}
	}

	internal sealed class PrefixTree
	{
		private DaemonDataSourceFactory.DecodeCache root;

		internal PrefixTree()
		{

			PrefixTree tree = this;
			object rootNode = new TreeNode3(null, null, null);
			tree.root.Entries = rootNode as TreeNode3;
			Build();
		}

		private void Build()
		{
			int count = TextCodec.ReadCodeCount();
			for (int index = 0; index < count; index++)
			{
				AddCode(TextCodec.GetCodeBytes(index), TextCodec.GetCodeChar(index));
			}
		}

		private void AddCode(byte[] code, char symbol)
		{
			TreeNode3 node = root.Entries;
			for (int index = 0; index < code.Length; index++)
			{
				if (code[index] == 1)
				{
					if (node.NextSibling == null)
					{
						node.NextSibling = new TreeNode3(node, null, null);
					}
					node = node.NextSibling;
				}
				else
				{
					if (node.FirstChild == null)
					{
						node.FirstChild = new TreeNode3(node, null, null);
					}
					node = node.FirstChild;
				}
			}
			// An empty code runs no loop steps, so its symbol is stored on the root node itself.
			node.Symbol = symbol;
		}

		public bool TryReadSymbol(byte[] code, TextBuffer output)
		{
			TreeNode3 node = root.Entries;
			for (int index = 0; index < code.Length; index++)
			{
				node = code[index] == 1 ? node.NextSibling : node.FirstChild;
			}
			// A node with either link is an inner node, so the code is only the prefix of a longer
			// code and nothing is appended.
			if (node.FirstChild != null || node.NextSibling != null)
			{
				return false;
			}
			output.Append(node.Symbol);
			return true;
		}

		static PrefixTree()
		{

			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
