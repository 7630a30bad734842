namespace DataAccess
{
	/// <summary>
	/// An element of the XML tree the parser FileTransfer builds (015's XmlNode2 under 017's
	/// names): its name (a PageData), its attributes (Names, ConnectionEntry3) and namespace
	/// declarations (Values, CellReader), its text (Content), where its open tag and content
	/// stand in the parsed text (Depth..Rank, Size3..Weight), and its children as a linked list.
	/// Locate follows a path of steps ("a", "a[2]", "a[@k='v']", "a[last()-1]", ".", "..").
	/// </summary>
	internal class CacheNode : RecordBase
	{
		private CacheNode parent;
		private CacheNode previous;
		private CacheNode next;
		private CacheNode firstChild;
		private CacheNode lastChild;
		private ItemList childCache;
		private int childCount;
		private PageData data;

		internal ItemList Names;
		internal ItemList Values;
		internal string Content;
		internal int Depth;
		internal int Rank;
		internal int Size3;
		internal int Weight;

		public CacheNode()
		{
			data = new PageData();
			Content = "";
		}

		public CacheNode(CacheNode parentNode, string uri, string name, string prefix, string localName, ItemList names, ItemList values, int index, int offset)
			: this(parentNode, new PageData(prefix, localName, uri, name), names, values, index, offset)
		{
		}

		internal CacheNode(CacheNode parentNode, PageData element, ItemList names, ItemList values, int index, int offset)
		{
			parent = parentNode;
			data = element;
			Names = names;
			Values = values;
			Depth = index;
			Size3 = offset;
			Content = "";
		}

		/// <summary>
		/// Sets the element's prefix, local name and namespace.
		/// </summary>
		public void Reset(string prefix, string localName, string uri)
		{
			data = new PageData(prefix, localName, uri);
		}

		public string ReadContent()
		{
			return data.FullPath;
		}

		public string ReadHint()
		{
			return data.FullPath;
		}

		public string GetHeaderSeparator()
		{
			return data.BasePath;
		}

		public string GetOsMajorVersion()
		{
			return data.Location;
		}

		/// <summary>
		/// The element's path from the root, "/a/b".
		/// </summary>
		public string GetCrLf()
		{
			return (parent != null ? parent.GetCrLf() : "") + "/" + data.FullPath;
		}

		public string ToText()
		{
			return Content;
		}

		public void SetText(string value)
		{
			Content = value;
		}

		public CacheNode GetTail()
		{
			return parent;
		}

		public CacheNode GetQuoteString()
		{
			return firstChild;
		}

		/// <summary>
		/// The next sibling.
		/// </summary>
		public CacheNode GetParent()
		{
			return next;
		}

		public int Count()
		{
			return childCount;
		}

		public int Length()
		{
			return childCount;
		}

		public ItemList GetChildren()
		{
			if (childCache == null)
			{
				childCache = new ItemList(childCount);
				for (CacheNode child = firstChild; child != null; child = child.next)
				{
					childCache.AppendItem(child);
				}
			}
			return childCache;
		}

		public CacheNode NodeAt(int position)
		{
			CacheNode child = firstChild;
			for (; position-- > 0 && child != null; child = child.next)
			{
			}
			return child;
		}

		public CacheNode FindChild(string name)
		{
			for (CacheNode child = firstChild; child != null; child = child.next)
			{
				if (child.Contains(name))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Whether the element has this name ("*" and "" match any).
		/// </summary>
		public bool Contains(string name)
		{
			return name.Length == 0 || name == "*" || data.IsMatchingPath(name);
		}

		/// <summary>
		/// The namespace declared for a prefix here or in an ancestor, "" when none is.
		/// </summary>
		public string FindAttributeValue(string key)
		{
			for (int i = 0; i < Values.CountItems(); i++)
			{
				CellReader entry = (CellReader)Values.GetValueAt(i);
				// A declaration keeps its namespace first and its prefix second.
				if (entry.GetSecondValue() == key || entry.GetFirstValue() == key)
				{
					return entry.GetFirstValue();
				}
			}
			return parent == null ? "" : parent.FindAttributeValue(key);
		}

		public bool HasAttribute(string attributeName, string attributeValue)
		{
			string prefix = "";
			int colon = attributeName.IndexOf(':');
			if (colon >= 0)
			{
				prefix = attributeName.Substring(0, colon);
				attributeName = attributeName.Substring(colon + 1);
			}
			for (int i = 0; i < Names.CountItems(); i++)
			{
				ConnectionEntry3 entry = (ConnectionEntry3)Names.GetValueAt(i);
				if ((prefix.Length == 0 || entry.GetQuoteString() == prefix) && entry.GetCrLf() == attributeName && entry.GetOsMajorVersion() == attributeValue)
				{
					return true;
				}
			}
			return false;
		}

		public void AttachChild(CacheNode node)
		{
			node.parent = this;
			InsertAfter(lastChild, node);
		}

		/// <summary>
		/// Inserts node after the child at position.
		/// </summary>
		public void InsertAt(CacheNode node, int position)
		{
			InsertAfter(NodeAt(position), node);
		}

		public void InsertChild(CacheNode node, int position)
		{
			InsertAt(node, position);
		}

		private void InsertAfter(CacheNode target, CacheNode node)
		{
			childCount++;
			childCache = null;
			if (firstChild == null || lastChild == null || target == null)
			{
				// At the front.
				node.next = firstChild;
				node.previous = null;
				if (firstChild == null)
				{
					lastChild = node;
				}
				else
				{
					firstChild.previous = node;
				}
				firstChild = node;
				return;
			}
			CacheNode following = target.next;
			target.next = node;
			node.previous = target;
			node.next = following;
			if (following == null)
			{
				lastChild = node;
			}
			else
			{
				following.previous = node;
			}
		}

		public void Unlink(CacheNode node)
		{
			if (node.parent != this)
			{
				return;
			}
			childCount--;
			childCache = null;
			if (node.previous == null)
			{
				firstChild = node.next;
			}
			else
			{
				node.previous.next = node.next;
			}
			if (node.next == null)
			{
				lastChild = node.previous;
			}
			else
			{
				node.next.previous = node.previous;
			}
		}

		public void RemoveAt(int position)
		{
			CacheNode node = NodeAt(position);
			if (node != null)
			{
				Unlink(node);
			}
		}

		public void RemoveByName(string path)
		{
			CacheNode node = Locate(new StringResultCursor(path, "/"), false);
			if (node != null)
			{
				Unlink(node);
			}
		}

		public void ClearAll()
		{
			for (CacheNode child = firstChild; child != null; child = child.next)
			{
				child.parent = null;
			}
			firstChild = null;
			lastChild = null;
			childCache = null;
			childCount = 0;
		}

		/// <summary>
		/// Follows the steps of path from this element; with self, the first step names this
		/// element itself.
		/// </summary>
		public CacheNode Locate(StringResultCursor path, bool self)
		{
			CacheNode result = null;
			string step = path.ReadToken();
			if (step == ".")
			{
				result = this;
			}
			else if (step == "..")
			{
				result = parent;
			}
			else
			{
				string predicate = "";
				int pos = step.IndexOf('[');
				if (pos > -1)
				{
					int end = step.IndexOf(']', pos);
					predicate = step.Substring(pos + 1, end - pos - 1).Trim();
					step = step.Substring(0, pos).Trim();
				}
				pos = step.IndexOf(':');
				if (pos != -1)
				{
					// A prefixed step matches by namespace: "uri/" + local name.
					string uri = FindAttributeValue(step.Substring(0, pos).Trim());
					if (uri.Length == 0)
					{
						return null;
					}
					if (!uri.EndsWith("/"))
					{
						uri += "/";
					}
					step = uri + step.Substring(pos + 1).Trim();
				}
				if (self && step.Length > 0 && !Contains(step))
				{
					return null;
				}
				if (predicate.Length > 0 && (firstChild != null || self))
				{
					result = Select(step, predicate, self);
					if (result == null)
					{
						return null;
					}
				}
				else if (!self)
				{
					result = FindChild(step);
				}
			}
			if (self)
			{
				result = this;
			}
			if (path.Advance() && result != null)
			{
				return result.Locate(path, false);
			}
			return result;
		}

		/// <summary>
		/// The child named step that a predicate picks: a position, "@name=value" or "last()-n";
		/// with self, this element when it passes the predicate.
		/// </summary>
		private CacheNode Select(string step, string predicate, bool self)
		{
			CacheNode result;
			if (IsDigits(predicate))
			{
				int position = int.Parse(predicate);
				if (self || firstChild == null)
				{
					return position == 1 ? this : null;
				}
				if (position < 1 || position > childCount)
				{
					return null;
				}
				if (step.Length == 0)
				{
					return NodeAt(position - 1);
				}
				for (result = firstChild; result != null; result = result.next)
				{
					if (result.Contains(step) && --position == 0)
					{
						break;
					}
				}
				return result;
			}
			if (predicate.StartsWith("@"))
			{
				string name;
				string value = "";
				int equals = predicate.IndexOf('=', 1);
				if (equals > 1)
				{
					name = predicate.Substring(1, equals - 1).Trim();
					value = predicate.Substring(equals + 1).Trim().Trim('"', '\'');
				}
				else
				{
					name = predicate.Substring(1).Trim();
				}
				if (self)
				{
					return HasAttribute(name, value) ? this : null;
				}
				for (result = firstChild; result != null; result = result.next)
				{
					if (result.Contains(step) && result.HasAttribute(name, value))
					{
						break;
					}
				}
				return result;
			}
			if (predicate.StartsWith("last()"))
			{
				int back = 0;
				int minus = predicate.IndexOf('-');
				if (minus > -1)
				{
					string offset = predicate.Substring(minus + 1).Trim();
					if (!IsDigits(offset))
					{
						return null;
					}
					back = int.Parse(offset);
				}
				for (result = lastChild; result != null; result = result.previous)
				{
					if (result.Contains(step) && back-- == 0)
					{
						break;
					}
				}
				return result;
			}
			return null;
		}

		private static bool IsDigits(string value)
		{
			if (value.Length == 0)
			{
				return false;
			}
			foreach (char c in value)
			{
				if (!char.IsDigit(c))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Rc4RandomGenerator2's two indices into its permutation.
		/// </summary>
		internal sealed class IntBuffer
		{
			internal int[] Slots;
		}

		/// <summary>
		/// Pbkdf2Deriver's digest name and derived key.
		/// </summary>
		internal sealed class NamedBlob
		{
			internal string Name;
			internal byte[] Payload;
		}
	}
}
