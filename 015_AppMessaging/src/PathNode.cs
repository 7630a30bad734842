/*
 * Holds one node of a path tree: a name, a list of values, ordered children and a parent link.
 * Once a node with a parent gets a child whose name differs from that of its last child, it is
 * marked as having grouped siblings, and only SetGroupSiblings clears that flag.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Node of the path tree.
	/// </summary>
	internal sealed class PathNode
	{
		private string name = "";
		private ObjectList3 values = new ObjectList3();
		private ItemList2<PathNode> children = new ItemList2<PathNode>();
		private PathNode parent;
		private bool groupSiblings;

		public PathNode()
		{
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public PathNode GetParent()
		{
			return parent;
		}

		public void SetParent(PathNode node)
		{
			parent = node;
		}

		public ItemList2<PathNode> GetChildren()
		{
			return this.children;
		}

		public void AddChild(PathNode child)
		{
			// Only the previous last child is compared, so children a, a, b set the flag when b is
			// added.
			if (parent != null && !groupSiblings)
			{
				int count = this.GetChildren().Size();
				if (count > 0 && (!(this.GetChildren().Get(count - 1).GetName().Equals(child.GetName()))))
				{
					SetGroupSiblings(true);
				}
			}
			this.children.Add(child);
		}

		public ObjectList3 GetValues()
		{
			return values;
		}

		public void SetValues(ObjectList3 list)
		{
			values = list;
		}

		public void SetGroupSiblings(bool value)
		{
			this.groupSiblings = value;
		}

		public bool IsGroupSiblings()
		{
			return this.groupSiblings;
		}

		public void Reset()
		{
			// Name, values and the grouping flag are kept; only the parent link and children are
			// dropped.
			parent = null;
			this.children.Clear();
		}
	}

}
