/*
 * Builds a binary trie from the bit sequences and characters that BitCodec supplies, then decodes
 * one character at a time by walking that trie with incoming bits. Each node has two links: a 1
 * bit follows FirstChild and any other value follows NextSibling. The constructor creates the
 * empty root and fills the trie, so a TrieCodec can decode as soon as it exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed class TreeNode5
	{
		public TreeNode5 FirstChild;
		public TreeNode5 NextSibling;
		public TreeNode5 Parent;
		public char Character;

		internal TreeNode5(TreeNode5 parent, TreeNode5 firstChild, TreeNode5 nextSibling)
		{
			FirstChild = firstChild;
			NextSibling = nextSibling;
			Parent = parent;
		}
	}

	internal sealed partial class TrieCodec
	{
		/// <summary>
		/// State holds the root node, and both AddSequence and Decode start their walks from it.
		/// </summary>
		private ConnectionSettings13.StateHolder root = new ConnectionSettings13.StateHolder();

		internal TrieCodec()
		{
			TrieCodec codec;
			codec = this;
			object node = new TreeNode5(null, null, null);
			codec.root.State = (TreeNode5)node;
			this.BuildTrie();
		}

		private void BuildTrie()
		{
			for (int index = 0; index < BitCodec.GetSequenceCount(); )
			{
				this.AddSequence(BitCodec.GetByteSequence(index), BitCodec.GetChar(index));
				++index;
			}
		}

		private void AddSequence(byte[] bits, char character)
		{
			object node;
			node = root.State;
			for (int i = 0; i < bits.Length; i++)
			{
				// Missing links are created on the way, so sequences with a common prefix share
				// the same nodes.
				if (bits[i] == 1)
				{
					if ((node as TreeNode5).FirstChild == null)
					{
						(node as TreeNode5).FirstChild = new TreeNode5((node as TreeNode5), default(TreeNode5), default(TreeNode5));
					}
					node = (node as TreeNode5).FirstChild;
				}
				else
				{
					if ((node as TreeNode5).NextSibling == null)
					{
						(node as TreeNode5).NextSibling = new TreeNode5((node as TreeNode5), default(TreeNode5), default(TreeNode5));
					}
					node = ((TreeNode5)node).NextSibling;
				}
			}
			((TreeNode5)node).Character = character;
		}

		public bool Decode(byte[] bits, MelmeTro.core.j2cs.ByteBuffer output)
		{
			object node;
			node = root.State;
			for (int i = 0; i < bits.Length; i++)
			{
				node = ((bits[i] == 1) ? (node as TreeNode5).FirstChild : (node as TreeNode5).NextSibling);
				// A node with either link is treated as interior and the walk goes on. For
				// example, with bits {1, 0} the walk goes to the root's FirstChild and then to its
				// NextSibling, and if that node has no links its Character is appended.
				if ((node as TreeNode5).FirstChild != null || (node as TreeNode5).NextSibling != null)
				{
					continue;
				}
				output.Append((node as TreeNode5).Character);
				return true;
			}
			// The bits ran out before a node without links was reached, so nothing is appended.
			return false;
		}

		internal static bool CompareStrings<T0, T1>(T0 a, T1 b, System.StringComparison comparison, int key1, char key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)a, (string)(object)b, comparison);
		}
	}
}
