/*
 * Keeps a tree of labelled nodes, each with a text buffer, and resolves path expressions against
 * it. A node's children form a doubly linked list: the first child is held in state.End, each
 * child points back through state.Start and forward through nextSibling, and lastChild marks the
 * tail. AppendChild builds this list, and SearchNode and LocateNode walk it one path token per
 * level by recursing into the matched child. When a lookup picks a child by index, it records that
 * index in the child's state.Length, and the display and path text shown for an unnamed node use
 * that value.
 */
namespace DataAccess
{
	internal sealed class TreeNode4 : RecordBase
	{
		private TreeNode4 parent;
		private TreeNode4 nextSibling;
		private TreeNode4 lastChild;
		internal TextBuffer Buffer;
		internal int Ordinal;
		internal int Weight;
		internal int Rank;
		private int childCount;
		private string label;
		private int status;
		/// <summary>
		/// Holds the link to the first child (End), the previous sibling (Start) and the last
		/// position recorded for this node by a lookup (Length).
		/// </summary>
		private BufferedStreamFilter.SessionState state;

		public TreeNode4()
		{
			Buffer = new TextBuffer();
			childCount = 0;
			label = ResponseParser.DecodeStringAlternate(4, 333513046, '\t');
			state.Length = 0;
			status = 0;
		}

		public TreeNode4(TreeNode4 parent, int ordinal)
			: this(parent, ResponseParser.DecodeStringAlternate(8, 333513050, '\u000F'), ordinal)
		{
		}

		public TreeNode4(TreeNode4 parent, string label, int ordinal)
		{
			Buffer = new TextBuffer();
			childCount = 0;
			state.Length = 0;
			status = 0;
			this.label = label;
			this.parent = parent;
			Ordinal = ordinal;
			// Rank starts equal to Ordinal; nothing in this class changes either one afterwards.
			Rank = ordinal;
		}

		public int GetStatus()
		{
			return status;
		}

		public void SetStatus(int value)
		{
			status = value;
		}

		public string GetHeaderSeparator()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		private string GetDisplayLabel()
		{
			if (label.Length <= 0)
			{
				// An unnamed node is shown by the position a lookup last recorded in state.Length,
				// placed between two fixed strings.
				return string.Concat(MelmeTro.Formatters.toitalic.DecodeString(991545755, '.', 1), state.Length, StringResolver.DecodeString(10L, null, 994157580, 1));
			}
			return label;
		}

		public string FormatLabel(bool fullPath)
		{
			if (fullPath)
			{
				// With fullPath true the result is the segment path from GetCrLf; otherwise it is
				// the separator-joined display labels from GetParentText.
				return GetCrLf();
			}
			return GetParentText();
		}

		public string GetParentText()
		{
			string prefix = ResponseParser.DecodeStringAlternate(2, 333513040, '§');
			if (parent != null)
			{
				// Recurses up to the root, so the text is built from the root down to this node.
				prefix = parent.GetParentText();
			}
			return string.Concat(prefix, ResponseParser.DecodeStringAlternate(4, 333515556, '\u009B'), GetDisplayLabel());
		}

		private string GetPathSegment()
		{
			if (label.Length <= 0)
			{
				return string.Concat(MelmeTro.Formatters.toitalic.DecodeString(991545755, '\'', 1), state.Length, StringResolver.DecodeString(12L, null, 994157583, 2));
			}
			// One particular label gets a fixed segment of its own; any other non-empty label is
			// wrapped between a fixed prefix and suffix.
			if (label == TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaVector<>), 4, 1094158595))
			{
				return ResponseParser.DecodeStringAlternate(4, 333518717, '\u0018');
			}
			return string.Concat(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMalloc), 6, 1094147327), label, StringResolver.DecodeString(9L, null, 994087308, 0));
		}

		public string GetCrLf()
		{
			string prefix = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0006');
			if (parent != null)
			{
				prefix = parent.GetCrLf();
			}
			return prefix + GetPathSegment();
		}

		public TreeNode4 GetFirstChild()
		{
			return (TreeNode4)state.End;
		}

		public TreeNode4 GetQuoteString()
		{
			return nextSibling;
		}

		public TreeNode4 GetOsMajorVersion()
		{
			return parent;
		}

		public int GetSize()
		{
			return childCount;
		}

		public ItemList ExportSubtree()
		{
			ItemList list = new ItemList(childCount);
			TreeNode4 child = (TreeNode4)state.End;
			while (child != null)
			{
				TreeNode4 copy = new TreeNode4(null, child.label, child.Ordinal);
				copy.SetBufferText(child.GetBufferText());
				list.Add(copy);
				child = child.nextSibling;
			}
			return list;
		}

		public TreeNode4 FindChild(string path)
		{
			return FindNode(new StringResultCursor(path, ResponseParser.DecodeStringAlternate(7, 333515559, '\u0090')));
		}

		public TreeNode4 FindNode(StringResultCursor cursor)
		{
			return SearchNode(cursor, false, false);
		}

		/// <summary>
		/// Resolves one token per level and recurses until the cursor is used up. Numeric indexes
		/// are 1-based unless zeroBased is set. A miss at any level returns null.
		/// </summary>
		public TreeNode4 SearchNode(StringResultCursor cursor, bool matchSelf, bool zeroBased)
		{
			TreeNode4 node = null;
			string name = cursor.ReadToken();
			if (name == TDS.Core.TDS_Token.DecodeCachedString(typeof(InnerStream.Entry), 5, 1094158635))
			{
				node = this;
			}
			else if (name == ResponseParser.DecodeStringFromTable(5, 851954060, 'á'))
			{
				node = parent;
			}
			else
			{
				int start = 0;
				int end = 0;
				string index = ResponseParser.DecodeStringAlternate(7, 333513045, 'w');
				// For a token like "name[idx]", the bracketed part becomes the index and the part
				// before '[' becomes the label, both trimmed.
				if ((start = name.IndexOf('[')) > -1)
				{
					end = name.IndexOf(']', start);
					index = StringDecoder.Substring(name, start + 1, end).Trim();
					name = StringDecoder.Substring(name, 0, start).Trim();
				}
				// Without an index, or with no children, the result is the first child whose label
				// matches. With matchSelf set this search is skipped, and only the self check
				// below can supply a node.
				if (index.Length <= 0 || state.End == null)
				{
					if (!matchSelf)
					{
						node = (TreeNode4)state.End;
						while (node != null && !node.HasLabel(name))
						{
							node = node.nextSibling;
						}
					}
				}
				else if (IsNumeric(index))
				{
					int position = ParseInt(index);
					if (zeroBased)
					{
						// Makes a 0-based index 1-based, so index 0 with zeroBased gives position
						// 1.
						position++;
					}
					// The range check is against all children, not only the matching ones, so the
					// walk below can still end with null.
					if (position < 1 || position > childCount)
					{
						return null;
					}
					node = (TreeNode4)state.End;
					while (node != null)
					{
						if (node.HasLabel(name))
						{
							// Counts down once per matching child. With position 2, the walk stops
							// on the second child whose label matches.
							position--;
							if (position == 0)
							{
								node.state.Length = ParseInt(index);
								break;
							}
						}
						node = node.nextSibling;
					}
				}
				else
				{
					if (index.StartsWith(ResponseParser.DecodeStringAlternate(1, 333531882, '0')))
					{
						return null;
					}
					int offset = 0;
					// A trailing "-n" counts back n matches from the end. With 5 children and "-2"
					// where every child matches, the walk skips the last two, stops on the third
					// from the end and records position 3. With no '-', the last matching child is
					// taken and records position 5.
					if ((start = index.IndexOf('-')) > -1)
					{
						string offsetText = StringDecoder.SubstringFrom(index, start + 1).Trim();
						if (!IsNumeric(offsetText))
						{
							return null;
						}
						offset = ParseInt(offsetText);
					}
					node = lastChild;
					int position = node.parent.childCount - offset;
					while (node != null)
					{
						if (node.HasLabel(name))
						{
							if (offset == 0)
							{
								break;
							}
							offset--;
						}
						// Walks backwards through the previous-sibling links.
						node = (TreeNode4)node.state.Start;
					}
					if (node != null)
					{
						node.state.Length = position;
					}
				}
			}
			// With matchSelf set, this node itself is returned when its own label matches,
			// overriding any child found above.
			if (matchSelf && HasLabel(name))
			{
				node = this;
			}
			if (!cursor.Advance() || node == null)
			{
				return node;
			}
			return node.SearchNode(cursor, false, zeroBased);
		}

		/// <summary>
		/// Works like SearchNode but always 0-based, with no self-matching. It has its own special
		/// tokens: two of them return this node, and one returns null.
		/// </summary>
		public TreeNode4 LocateNode(QueryParser2 parser)
		{
			TreeNode4 node = null;
			string name = parser.NextToken();
			if (name == nsoftware.IPWorks.ECertMgr.DecodeString(5, 3, 675265717) || name == ResponseParser.DecodeStringAlternate(6, 333518719, 'l'))
			{
				node = this;
			}
			else if (name == ResponseParser.DecodeStringFromTable(3, 851954058, 'ú'))
			{
				return null;
			}
			else
			{
				int start = 0;
				int end = 0;
				string index = ResponseParser.DecodeStringAlternate(3, 333513041, 'ª');
				if ((start = name.IndexOf(MelmeTro.Formatters.toitalic.DecodeString(991545754, 'x', 0))) > -1)
				{
					end = name.IndexOf(StringResolver.DecodeString(8L, null, 994157582, 3), start);
					index = StringDecoder.Substring(name, start + 1, end).Trim();
					name = StringDecoder.Substring(name, 0, start).Trim();
				}
				if (index.Length <= 0 || state.End == null)
				{
					node = (TreeNode4)state.End;
					while (node != null && !node.HasLabel(name))
					{
						node = node.nextSibling;
					}
				}
				else if (IsNumeric(index))
				{
					int position = ParseInt(index);
					// Valid indexes run from 0 to childCount-1. Index 0 stops on the first
					// matching child, because the count goes below zero there.
					if (position < 0 || position >= childCount)
					{
						return null;
					}
					node = (TreeNode4)state.End;
					while (node != null)
					{
						if (node.HasLabel(name))
						{
							position--;
							if (position < 0)
							{
								node.state.Length = ParseInt(index);
								break;
							}
						}
						node = node.nextSibling;
					}
				}
				else
				{
					if (index.StartsWith(ResponseParser.DecodeStringAlternate(1, 333531882, 'è')))
					{
						return null;
					}
					int offset = 0;
					if ((start = index.IndexOf(MelmeTro.core.ConnectionOption.DecodeString(1, 1116017355, 8))) > -1)
					{
						string offsetText = StringDecoder.SubstringFrom(index, start + 1).Trim();
						if (!IsNumeric(offsetText))
						{
							return null;
						}
						offset = ParseInt(offsetText);
					}
					node = lastChild;
					int position = node.parent.childCount - offset;
					while (node != null)
					{
						if (node.HasLabel(name))
						{
							if (offset == 0)
							{
								break;
							}
							offset--;
						}
						node = (TreeNode4)node.state.Start;
					}
					if (node != null)
					{
						node.state.Length = position;
					}
				}
			}
			if (!parser.HasNext() || node == null)
			{
				return node;
			}
			return node.LocateNode(parser);
		}

		public bool HasLabel(string name)
		{
			// An empty name or one fixed token matches any label; every other name is compared
			// case-insensitively.
			if (name.Length == 0 || name == ResponseParser.DecodeStringFromTable(1, 851956681, 'Þ'))
			{
				return true;
			}
			return StringDecoder.EqualsIgnoreCase(label, name);
		}

		private static bool IsNumeric(string text)
		{
			// An empty string passes this check, and ParseInt then turns it into 0.
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int ParseInt(string text)
		{
			int result = 0;
			for (int i = 0; i < text.Length; i++)
			{
				// Subtracting 48, the character code of '0', gives the digit's value; no overflow
				// check is done here.
				result = result * 10 + (text[i] - 48);
			}
			return result;
		}

		public void AppendChild(TreeNode4 child)
		{
			child.parent = this;
			// Appending after lastChild keeps the children in insertion order.
			InsertAfter(lastChild, child);
		}

		private void InsertAfter(TreeNode4 previous, TreeNode4 node)
		{
			// The count goes up before either insert branch, so it also covers the InsertFirst
			// path.
			childCount++;
			// With no children yet, or no previous node given, the node goes to the front of the
			// list.
			if (state.End == null || lastChild == null || previous == null)
			{
				InsertFirst(node);
				return;
			}
			TreeNode4 next = previous.nextSibling;
			previous.nextSibling = node;
			node.state.Start = previous;
			node.nextSibling = next;
			if (next == null)
			{
				// Inserting after the tail makes the new node the tail.
				lastChild = node;
			}
		}

		private void InsertFirst(TreeNode4 node)
		{
			if (state.End == null)
			{
				// The first child inserted is both the head and the tail and has no neighbours.
				lastChild = node;
				state.End = node;
				node.nextSibling = null;
				node.state.Start = null;
			}
			else
			{
				node.nextSibling = (TreeNode4)state.End;
				((TreeNode4)state.End).state.Start = node;
				state.End = node;
			}
		}

		public TreeNode4 FindAncestor(string name)
		{
			// Only the direct children are searched, in order, and the first one whose label
			// matches is returned.
			TreeNode4 node = (TreeNode4)state.End;
			while (node != null)
			{
				if (node.HasLabel(name))
				{
					return node;
				}
				node = node.nextSibling;
			}
			return null;
		}

		public string GetBufferText()
		{
			return Buffer.ToText();
		}

		public void SetBufferText(string text)
		{
			// Clears the buffer before appending, so the given text replaces the old content.
			Buffer.Truncate(0);
			Buffer.Append(text);
		}

		public override object Clone()
		{
			// The copy is shallow: it shares the same Buffer and the same parent, sibling and
			// child links as the original.
			return MemberwiseClone();
		}

		static TreeNode4()
		{
			// Runs the registration once, before this class is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
