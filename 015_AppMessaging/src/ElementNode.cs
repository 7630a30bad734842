namespace App.Messaging
{
	/// <summary>
	/// One element of the tree MarkupParser builds: its name, attribute and namespace lists, the
	/// text read inside it, the source offsets and line, the script builder made for it
	/// (ScriptBuilder) and the parser it came from (Parser). Children are kept as a linked list.
	/// </summary>
	internal sealed class ElementNode
	{
		private ElementNode parent;
		private ElementNode previous;
		private ElementNode next;
		private ElementNode firstChild;
		private ElementNode lastChild;
		private int childCount;
		private ObjectList3 childCache;
		private QualifiedName name;

		// attributes (AttributeNode) and namespace declarations (NamespaceEntry)
		internal ObjectList3 AttributeList;
		internal ObjectList3 NamespaceList;

		// the text inside the element
		internal TextBuilder TextContent = new TextBuilder();

		// raw offsets: start of the start tag, end of the element, start and end of the content
		internal int TagStart;
		internal int ElementEnd;
		internal int ContentStart;
		internal int ContentEnd;

		// line of the start tag
		internal int StartLine;

		// the script builder made for this element, and the parser (document) it came from
		internal object ScriptBuilder;
		internal MarkupParser Parser;

		public ElementNode(ElementNode parentNode, QualifiedName qualifiedName, ObjectList3 attributes, ObjectList3 namespaces, int tagStart, int contentStart, MarkupParser document, int line)
		{
			parent = parentNode;
			name = qualifiedName;
			AttributeList = attributes;
			NamespaceList = namespaces;
			TagStart = tagStart;
			ContentStart = contentStart;
			Parser = document;
			StartLine = line;
		}

		public ElementNode(ElementNode parentNode, string namespaceUri, string fullName, string prefix, string localName, ObjectList3 attributes, ObjectList3 namespaces, int tagStart, int contentStart, MarkupParser document, int line)
			: this(parentNode, new QualifiedName(prefix, localName, namespaceUri, fullName), attributes, namespaces, tagStart, contentStart, document, line)
		{
		}

		// ---- names ----

		public string GetFullName()
		{
			return name.FullName;
		}

		public string GetName()
		{
			return name.LocalName;
		}

		public string GetPrefix()
		{
			return name.Prefix;
		}

		public string GetNamespaceUri()
		{
			return name.NamespaceUri;
		}

		/// <summary>The path from the root: "/" and the qualified name of each element.</summary>
		public string GetPath()
		{
			string path = "";
			if (parent != null)
				path = parent.GetPath();
			return path + "/" + name.FullName;
		}

		/// <summary>Whether the name matches: empty and "*" match any element.</summary>
		public bool MatchesName(string elementName)
		{
			if (elementName.Length == 0 || elementName.Equals("*"))
				return true;
			return name.Matches(elementName);
		}

		// ---- text ----

		public string GetText()
		{
			return TextContent.ToString();
		}

		// ---- attributes and namespaces ----

		public ObjectList3 Attributes
		{
			get
			{
				return AttributeList;
			}
		}

		/// <summary>
		/// The namespace URI bound to a prefix, searched from this element up through its parents.
		/// Empty when no element declares it.
		/// </summary>
		public string LookupNamespace(string prefix)
		{
			if (NamespaceList != null)
			{
				for (int index = 0; index < NamespaceList.Size(); index++)
				{
					NamespaceEntry entry = (NamespaceEntry)NamespaceList.Get(index);
					if (entry.GetPrefix().Equals(prefix))
						return entry.GetUri();
				}
			}
			if (parent == null)
				return "";
			return parent.LookupNamespace(prefix);
		}

		private bool HasAttribute(string attributeName, string attributeValue)
		{
			string prefix = "";
			int colon = attributeName.IndexOf(':');
			if (colon >= 0)
			{
				prefix = attributeName.Substring(0, colon);
				attributeName = attributeName.Substring(colon + 1);
			}
			for (int index = 0; index < AttributeList.Size(); index++)
			{
				AttributeNode attribute = (AttributeNode)AttributeList.Get(index);
				if (prefix.Length > 0 && !attribute.LocalName.Equals(prefix))
					continue;
				if (attribute.GetPrefix().Equals(attributeName) && attribute.GetValue().Equals(attributeValue))
					return true;
			}
			return false;
		}

		// ---- the script side ----

		public object Handler
		{
			get
			{
				return ScriptBuilder;
			}
		}

		public object Statement
		{
			get
			{
				return ScriptBuilder;
			}
		}

		public int Line
		{
			get
			{
				return StartLine;
			}
		}

		public int LineNumber
		{
			get
			{
				return StartLine;
			}
		}

		public MarkupParser Document
		{
			get
			{
				return Parser;
			}
		}

		// ---- parent and children ----

		public ElementNode GetParent()
		{
			return parent;
		}

		public void SetParent(ElementNode parentNode)
		{
			parent = parentNode;
		}

		public int GetChildCount()
		{
			return childCount;
		}

		/// <summary>The children in order. The list is rebuilt after every change.</summary>
		public ObjectList3 GetChildren()
		{
			if (childCache == null)
			{
				childCache = new ObjectList3(childCount);
				for (ElementNode child = firstChild; child != null; child = child.next)
					childCache.Add(child);
			}
			return childCache;
		}

		/// <summary>The child at a zero-based position, null past the last child.</summary>
		public ElementNode GetChildAt(int position)
		{
			ElementNode child = firstChild;
			while (position-- > 0 && child != null)
				child = child.next;
			return child;
		}

		/// <summary>The first child whose name matches.</summary>
		public ElementNode FindChild(string childName)
		{
			for (ElementNode child = firstChild; child != null; child = child.next)
			{
				if (child.MatchesName(childName))
					return child;
			}
			return null;
		}

		/// <summary>Appends a child and makes this element its parent.</summary>
		public void AppendChild(ElementNode child)
		{
			child.parent = this;
			childCount++;
			if (lastChild == null)
			{
				firstChild = lastChild = child;
				child.previous = null;
				child.next = null;
			}
			else
			{
				lastChild.next = child;
				child.previous = lastChild;
				child.next = null;
				lastChild = child;
			}
			childCache = null;
		}

		/// <summary>Unlinks a child. An element with another parent is left alone.</summary>
		public void RemoveChild(ElementNode child)
		{
			if (child.parent != this)
				return;
			childCount--;
			ElementNode before = child.previous;
			ElementNode after = child.next;
			if (before == null)
				firstChild = after;
			else
				before.next = after;
			if (after == null)
				lastChild = before;
			else
				after.previous = before;
			child.previous = null;
			child.next = null;
			childCache = null;
		}

		// ---- paths ----

		/// <summary>
		/// Resolves the steps of a path. "." is this element and ".." its parent; a step is a name,
		/// with an optional prefix resolved through the namespaces in scope, and an optional
		/// predicate: [n] (the n-th child of that name), [@attr] or [@attr='value'], [last()] or
		/// [last()-n]. With self set, the first step must describe this element itself. Null when a
		/// step does not match.
		/// </summary>
		public ElementNode ResolvePath(PathTokenizer path, bool self)
		{
			ElementNode result = null;
			string step = path.NextToken();
			if (step.Equals("."))
			{
				result = this;
			}
			else if (step.Equals(".."))
			{
				result = parent;
			}
			else
			{
				string predicate = "";
				int start = step.IndexOf('[');
				if (start > -1)
				{
					int end = step.IndexOf(']', start);
					if (end < 0)
						end = step.Length;
					predicate = step.Substring(start + 1, end - start - 1).Trim();
					step = step.Substring(0, start).Trim();
				}
				int colon = step.IndexOf(':');
				if (colon != -1)
				{
					string uri = LookupNamespace(step.Substring(0, colon).Trim());
					if (uri.Length == 0)
						return null;
					if (!uri.EndsWith("/"))
						uri = uri + "/";
					step = uri + step.Substring(colon + 1).Trim();
				}
				if (self && step.Length > 0 && !MatchesName(step))
					return null;
				if (predicate.Length == 0)
				{
					if (!self)
					{
						result = firstChild;
						while (result != null && !result.MatchesName(step))
							result = result.next;
					}
				}
				else if (IsDigits(predicate))
				{
					int position = ParseDigits(predicate);
					if (self)
					{
						if (position != 1)
							return null;
					}
					else
					{
						if (position < 1 || position > childCount)
							return null;
						result = firstChild;
						while (result != null)
						{
							if (result.MatchesName(step) && --position == 0)
								break;
							result = result.next;
						}
					}
				}
				else if (predicate.StartsWith("@"))
				{
					string attributeName;
					string attributeValue = "";
					int equals = predicate.IndexOf('=', 1);
					if (equals <= 1)
					{
						attributeName = predicate.Substring(1).Trim();
					}
					else
					{
						attributeName = predicate.Substring(1, equals - 1).Trim();
						int first = equals + 1;
						int last = predicate.Length - 1;
						while (first < last && char.IsWhiteSpace(predicate[first]))
							first++;
						char quote = predicate[last];
						if (quote == '"' || quote == '\'')
						{
							while (first < last && predicate[first] == quote)
								first++;
							while (last >= first && predicate[last] == quote)
								last--;
						}
						attributeValue = predicate.Substring(first, last + 1 - first).Trim();
					}
					if (self)
					{
						if (!HasAttribute(attributeName, attributeValue))
							return null;
					}
					else
					{
						result = firstChild;
						while (result != null && !(result.MatchesName(step) && result.HasAttribute(attributeName, attributeValue)))
							result = result.next;
					}
				}
				else if (predicate.StartsWith("last()"))
				{
					int offset = 0;
					int dash = predicate.IndexOf('-');
					if (dash > -1)
					{
						string count = predicate.Substring(dash + 1).Trim();
						if (!IsDigits(count))
							return null;
						offset = ParseDigits(count);
					}
					result = lastChild;
					while (result != null)
					{
						if (result.MatchesName(step))
						{
							if (offset == 0)
								break;
							offset--;
						}
						result = result.previous;
					}
				}
				else
				{
					return null;
				}
			}
			if (self)
				result = this;
			if (path.HasMoreTokens() && result != null)
				return result.ResolvePath(path, false);
			return result;
		}

		private static bool IsDigits(string text)
		{
			if (text.Length == 0)
				return false;
			for (int index = 0; index < text.Length; index++)
			{
				if (text[index] < '0' || text[index] > '9')
					return false;
			}
			return true;
		}

		private static int ParseDigits(string text)
		{
			int value = 0;
			for (int index = 0; index < text.Length; index++)
				value = value * 10 + (text[index] - '0');
			return value;
		}
	}
}
