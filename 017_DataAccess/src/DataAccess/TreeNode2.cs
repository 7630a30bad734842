/*
 * Tree node whose label, children and active flag live in a state object, with a separate parent
 * link; adding a child can set the flag.
 */
namespace DataAccess
{
	internal sealed class TreeNode2
	{
		private MelmeTro.core.j2cs.JavaVector rawList;

		private TreeNode2 parent;

		private CommandContext.BufferedState state;

		public TreeNode2()
		{
			// Created first, since the next lines write into it.
			state = new CommandContext.BufferedState();
			state.Text = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0016') as string;
			rawList = new MelmeTro.core.j2cs.JavaVector();
			parent = null;
			state.Entries = new MelmeTro.core.j2cs.JavaVector<TreeNode2>();
			state.IsValid = false;
		}

		public string GetLabel()
		{
			return state.Text;
		}

		public void SetLabel(string a)
		{
			state.Text = a;
		}

		public TreeNode2 GetParent()
		{
			return parent;
		}

		public void SetParent(TreeNode2 a)
		{
			parent = a;
		}

		public MelmeTro.core.j2cs.JavaVector<TreeNode2> GetChildren()
		{
			return state.Entries;
		}

		public void AddChild(TreeNode2 a)
		{
			// Only a non-root, inactive node with children becomes active, when KeysEqual finds
			// the last child's label and the new one's unequal; the child is appended regardless.
			if (parent != null && !state.IsValid && GetChildren().Size() > 0 && !SmpSessionTable.KeysEqual<string, string>(GetChildren().Get(GetChildren().Size() - 1).GetLabel(), a.GetLabel(), '\u036d', '̃'))
			{
				SetActive(true);
			}
			state.Entries.Add(a);
		}

		public MelmeTro.core.j2cs.JavaVector GetRawList()
		{
			return rawList;
		}

		public void SetActive(bool a)
		{
			state.IsValid = a;
		}

		public bool IsActive()
		{
			return state.IsValid;
		}

		public void Reset()
		{
			parent = null;
			// Label, raw list and active flag are left unchanged.
			NextMonthRange2.ClearList<System.Collections.ArrayList>(state.Entries, '\u009D', 236);
		}

		static TreeNode2()
		{
			// Runs once before the first instance or static access.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
