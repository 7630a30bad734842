/*
 * Builds and queries an in-memory XML element tree in which each node keeps doubly linked child
 * and sibling pointers, a child count and a lazily built child list. Element name data lives in a
 * shared or owned ElementInfo, which is copied on the first write. AppendChild, InsertChildAt,
 * RemoveChild and ClearChildren keep the links, the count and the cache consistent. SelectPath
 * splits an abbreviated XPath on "/" and walks the tree one step per token through
 * EvaluateSelector. Prefixed steps are resolved to a namespace through FindAttributeValue, and
 * XmlAttribute holds the name/value pairs that lookup scans.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Tree node whose children form a linked list from firstChild to lastChild. childCount and
	/// childCache must be updated whenever that list changes.
	/// </summary>
	internal sealed class XmlNode2 : CloneableBase
	{
		// 親ノード
		private XmlNode2 parent;

		// 同一Parent内の前ノード
		private XmlNode2 previous;

		// 同一Parent内の次ノード
		private XmlNode2 next;

		// Childrenの先頭ノード
		private XmlNode2 firstChild;

		// Childrenの末尾ノード
		private XmlNode2 lastChild;

		// Attributesのコレクション
		internal ObjectList attributes;

		// Namespaceのコレクション
		internal ObjectList namespaces;

		// Childrenのキャッシュ
		internal ObjectList childCache;

		// テキスト
		internal string text;

		internal int index;

		internal int marker;

		// 文書内の開始位置
		internal int sourceOffset;

		internal int sourceLength;

		// Childrenの数
		private int childCount;

		/// <summary>
		/// When false, data is shared with other nodes, so EnsureData copies it before any setter
		/// writes to it.
		/// </summary>
		private bool ownsData;
		private ElementInfo data;

		public XmlNode2()
		{
			attributes = new ObjectList();
			namespaces = new ObjectList();
			data = new ElementInfo();
			ownsData = true;
			text = "";
		}

		/// <summary>
		/// The ElementInfo arguments are passed in a different order (part3, part4, part1, part2)
		/// than the constructor receives them.
		/// </summary>
		public XmlNode2(XmlNode2 parentNode, string part1, string part2, string part3, string part4, ObjectList namespaceList, ObjectList attributeList, int nodeIndex, int offset)
		{
			parent = parentNode;
			data = new ElementInfo(part3, part4, part1, part2);
			ownsData = true;
			namespaces = namespaceList;
			attributes = attributeList;
			index = nodeIndex;
			sourceOffset = offset;
			text = "";
		}

		/// <summary>
		/// The given ElementInfo is stored without copying and marked as not owned, so several
		/// nodes can share one instance until one of them is modified.
		/// </summary>
		internal XmlNode2(XmlNode2 parentNode, ElementInfo elementInfo, ObjectList namespaceList, ObjectList attributeList, int nodeIndex, int offset)
		{
			parent = parentNode;
			data = elementInfo;
			ownsData = false;
			namespaces = namespaceList;
			attributes = attributeList;
			index = nodeIndex;
			sourceOffset = offset;
			text = "";
		}

		// 属性コレクションの取得
		public ObjectList GetAttributes()
		{
			return attributes;
		}

		// 名前空間コレクションの取得
		public ObjectList GetNamespaces()
		{
			return namespaces;
		}

		public string GetName()
		{
			// Element名取得
			return data.Name;
		}

		// 値の取得
		public string GetValue()
		{
			// Returns the NamespaceUri of the element data; SetValue writes the same property.
			return data.NamespaceUri;
		}

		// 値を設定
		public void SetValue(string value)
		{
			EnsureData().NamespaceUri = value;
		}

		public string GetPrefix()
		{
			// Prefixの取得
			return data.Prefix;
		}

		public void SetPrefix(string prefix)
		{
			// Prefixを設定
			EnsureData().SetPrefix(prefix);
		}

		public string GetFullName()
		{
			// 完全名の取得
			return data.GetQualifiedName();
		}

		// Local Nameの取得
		public string GetLocalName()
		{
			return data.LocalName;
		}

		// Local Nameを設定
		public void SetLocalName(string localName)
		{
			EnsureData().SetLocalName(localName);
		}

		/// <summary>
		/// Recurses up through the parents, so a child "b" under a root "a" yields "/a/b".
		/// </summary>
		public string GetPath()
		{
			string parentPath = "";
			if (parent != null)
				parentPath = parent.GetPath();
			return parentPath + "/" + GetName();
		}

		public int GetChildCount()
		{
			return childCount;
		}

		// 先頭の子ノードの取得
		public XmlNode2 GetFirstChild()
		{
			return firstChild;
		}

		// 末尾の子ノードの取得
		public XmlNode2 GetLastChild()
		{
			return lastChild;
		}

		// 次ノード取得
		public XmlNode2 GetNextSibling()
		{
			return next;
		}

		// 前ノード取得
		public XmlNode2 GetPreviousSibling()
		{
			return previous;
		}

		// 親ノード取得
		public XmlNode2 GetParent()
		{
			return parent;
		}

		/// <summary>
		/// Copy-on-write: a shared instance is replaced by a new ElementInfo built from it and
		/// marked owned. The result is returned for the caller to mutate.
		/// </summary>
		internal ElementInfo EnsureData()
		{
			if (data == null || !ownsData)
			{
				data = new ElementInfo(data);
				ownsData = true;
			}
			return data;
		}

		// Element名、名前空間設定
		public void SetData(string part1, string part2, string part3)
		{
			data = new ElementInfo(part1, part2, part3);
			ownsData = true;
		}

		public int GetChildTotal()
		{
			return childCount;
		}

		// Childrenをリストにして返す
		public ObjectList GetChildren()
		{
			// Built on first use with childCount as capacity. Every structural change sets
			// childCache back to null, so callers must not keep a returned list across edits.
			if (childCache == null)
			{
				childCache = new ObjectList(childCount);
				for (XmlNode2 child = firstChild; child != null; child = child.next)
				{
					childCache.Add(child);
				}
			}
			return childCache;
		}

		// 兄弟ノードの数を返す
		public int GetSiblingCount(string name)
		{
			// Returns the parent's total child count; the name argument is not used.
			if (parent != null)
				return parent.childCount;
			return 0;
		}

		// Prefix名に対応するNamespace名の取得
		public string FindAttributeValue(string key)
		{
			// A match on either the attribute name or its value returns that attribute's value. If
			// nothing matches, the search continues up the parent chain and ends with "" at the
			// root.
			for (int i = 0; i < attributes.Size(); i++)
			{
				XmlAttribute attribute = (XmlAttribute)attributes.Get(i);
				if (attribute.GetName().Equals(key) || attribute.GetValue().Equals(key))
					return attribute.GetValue();
			}
			// 見つからなければ上位ノードを検索
			if (parent == null)
				return "";
			return parent.FindAttributeValue(key);
		}

		// XPath形式の文字列を使ってノードを取得
		// Childrenのみをサーチ XPathでいう abbreviated syntax
		public XmlNode2 SelectPath(string path)
		{
			// ノード名による検索（index指定可能）
			return Select(new PathSplitter(path, "/"));
		}

		// PathSplitterを使ってノードを取得
		public XmlNode2 Select(PathSplitter path)
		{
			// ノード名による検索（index指定可能）
			return this.EvaluateSelector(path, false);
		}

		// PathSplitterを使ってノードを取得
		public XmlNode2 EvaluateSelector(PathSplitter path, bool self)
		{
			// ノード名による検索（index指定可能）
			XmlNode2 result = null;
			// Consumes one path token per call. Any remaining tokens are passed to the matched
			// node, so "a/b" finds child "a" and then its child "b".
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
				int pos = 0;
				int end = 0;
				string predicate = "";
				// Splits "name[pred]" into step "name" and predicate "pred". The text between the
				// brackets becomes the predicate.
				if ((pos = step.IndexOf("[")) > -1)
				{
					end = step.IndexOf("]", pos);
					predicate = StringUtil2.Substring(step, pos + 1, end).Trim();
					step = StringUtil2.Substring(step, 0, pos).Trim();
				}

				if ((pos = step.IndexOf(":")) != -1)
				{
					// A prefix such as "p:x" is replaced by the namespace found for "p", with a
					// "/" ensured at its end, giving "ns/x". An unresolved prefix ends the search
					// with null.
					string namespaceName = FindAttributeValue(StringUtil2.Substring(step, 0, pos).Trim());
					if (namespaceName.Length == 0)
					{
						return null;
					}
					if (!namespaceName.EndsWith("/"))
					{
						namespaceName += "/";
					}
					step = namespaceName + StringUtil2.Substring(step, pos + 1).Trim();
				}

				// In self mode this node itself must match the step, and predicates are tested
				// against this node instead of its children.
				if (self)
				{
					if (step.Length > 0 && !MatchesName(step))
						return null;
				}

				// Because | binds tighter than &&, this means a predicate exists and (there are
				// children or self is set).
				if (predicate.Length > 0 && firstChild != null | self)
				{
					if (IsDigits(predicate))
					{
						// [index]が指定されていた場合
						pos = ParseDigits(predicate);
						// A self-mode node without children only accepts [1].
						if (firstChild == null & self)
						{
							if (pos != 1)
								return null; // Document用
						}
						else
						{
							// Bounds are checked against the total child count, not the number of
							// matching children.
							if (pos < 1 || pos > childCount)
								return null;
							if (!self)
							{
								// [index]指定がnameの前にある場合とかあとにある場合で結果が違う
								// 現在はnameの前にあると仮定してnameの中での[index]にしている
								if (step.Length == 0)
								{
									result = (XmlNode2)GetChildren().Get(pos - 1);
								}
								else
								{
									// Counts down pos on each child whose name matches, so "b[2]"
									// returns the second "b" child. Running out of children leaves
									// result null.
									result = firstChild;
									for (; result != null; result = result.next)
									{
										if (result.MatchesName(step))
											pos--; // array count
										if (pos == 0)
											break;
									}
								}
							}
							else
							{
								if (pos != 1)
									return null; // Document用
							}
						}
					}
					else if (predicate.StartsWith("@"))
					{
						string attributeName = "";
						string attributeValue = "";
						// For "@id='x'", attributeName is "id" and the quotes are skipped from
						// both ends, giving value "x". Without "=", as in "@id", the value stays
						// "".
						if ((pos = predicate.IndexOf("=", 1)) > 1)
						{
							attributeName = StringUtil2.Substring(predicate, 1, pos).Trim();
							pos++;
							end = predicate.Length - 1;
							char quote = predicate[end];
							if (quote == '"' || quote == '\'')
							{
								while (predicate[pos] == quote)
									pos++;
								while (predicate[end] == quote)
									end--;
							}
							attributeValue = StringUtil2.Substring(predicate, pos, end + 1).Trim();
						}
						else
						{
							attributeName = StringUtil2.Substring(predicate, 1).Trim();
						}
						if (!self)
						{
							result = firstChild;
							for (; result != null; result = result.next)
							{
								if (result.MatchesName(step) && result.HasAttribute(attributeName, attributeValue))
									break;
							}
						}
						else
						{
							if (!HasAttribute(attributeName, attributeValue))
								return null;
						}
					}
					else if (predicate.StartsWith("last()"))
					{
						// [last()] , [last()-1] は対応する
						// [last()+1] なんてものには対応しない
						end = 0;
						// "last()-1" sets end to 1, so the backward scan skips one matching child
						// and returns the one before the last. An empty offset after "-" counts as
						// 0.
						if ((pos = predicate.IndexOf("-")) > -1)
						{
							string offset = StringUtil2.Substring(predicate, pos + 1).Trim();
							if (IsDigits(offset))
							{
								end = ParseDigits(offset);
							}
							else
							{
								return null;
							}
						}
						result = lastChild;
						for (; result != null; result = result.previous)
						{
							if (result.MatchesName(step))
							{
								if (end == 0)
									break;
								end--;
							}
						}
					}
					else
					{
						// Any other predicate form selects nothing.
						return null;
					}
				}
				else
				{
					// Without a predicate, the first child whose name matches is selected. An
					// empty step or "*" matches the first child.
					if (!self)
					{
						result = firstChild;
						for (; result != null; result = result.next)
						{
							if (result.MatchesName(step))
								break;
						}
					}
				}
			}
			if (self)
				result = this;
			if (path.HasMoreTokens() && result != null)
				return result.EvaluateSelector(path, false);
			else
				return result;
		}

		public bool MatchesName(string name)
		{
			// ノード名（名前空間を含む）またはワイルドカードによるノードのチェック
			if (name.Length == 0 || name.Equals("*"))
				return true;
			// Empty names and "*" act as wildcards; any other name is compared by
			// ElementInfo.Matches.
			return data.Matches(name);
		}

		// 数字のみで構成されているかのチェック
		private static bool IsDigits(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				if (!char.IsDigit(value[i]))
					return false;
			}
			return true;
		}

		// 数字列を整数に変換
		private static int ParseDigits(string value)
		{
			int result = 0;
			for (int i = 0; i < value.Length; i++)
			{
				// Accumulates decimal digits, so "12" gives 1*10+2 = 12.
				result = result * 10 + (value[i] - '0');
			}
			return result;
		}

		// 属性名と属性値による検索
		public bool HasAttribute(string attributeName, string attributeValue)
		{
			string prefix = "";
			// "p:name" is split so that only entries whose prefix equals "p" are compared. Without
			// a colon, every entry's prefix is accepted.
			int colon = attributeName.IndexOf(":");
			if (colon >= 0)
			{
				prefix = StringUtil2.Substring(attributeName, 0, colon);
				attributeName = StringUtil2.Substring(attributeName, colon + 1);
			}

			for (int i = 0; i < namespaces.Size(); i++)
			{
				XmlAttribute2 attribute = (XmlAttribute2)namespaces.Get(i);
				if (prefix.Length <= 0 || attribute.GetPrefix().Equals(prefix))
				{
					if (attribute.GetLocalName().Equals(attributeName) && attribute.GetRawValue().Equals(attributeValue))
					{
						return true;
					}
				}
			}
			return false;
		}

		// Elementの追加
		public void AppendChild(XmlNode2 node)
		{
			// Sets the parent before linking. InsertAfter itself does not set parent, so
			// InsertChildAt callers must set it themselves.
			node.parent = this;
			InsertAfter(lastChild, node);
		}

		// Childrenにノードを追加
		// 指定ノードの後に追加
		private void InsertAfter(XmlNode2 target, XmlNode2 node)
		{
			// The count is incremented first for both paths, including the prepend path that
			// returns early.
			childCount++;
			// A null target (an empty list or a position past the end) puts the node at the front,
			// not the end.
			if (firstChild == null || lastChild == null || target == null)
			{
				// Childrenの先頭に追加
				PrependChild(node);
				return;
			}
			XmlNode2 following = target.next;
			target.next = node;
			node.previous = target;
			node.next = following;
			if (following == null)
				lastChild = node;
			else
				following.previous = node;

			// Childrenのキャッシュクリア
			childCache = null;
		}

		// Childrenの先頭に一つのノードを追加
		// 外部から呼ばないこと
		private void PrependChild(XmlNode2 node)
		{
			if (firstChild == null)
			{
				// The first child resets both sibling links, so a node reused from another list
				// carries no stale pointers.
				firstChild = lastChild = node;
				node.next = null;
				node.previous = null;
			}
			else
			{
				node.next = firstChild;
				firstChild.previous = node;
				firstChild = node;
			}
			// Childrenのキャッシュクリア
			childCache = null;
		}

		// Childrenのノードを削除
		// 引数はChildrenノードのパス
		public void RemoveByPath(string path)
		{
			XmlNode2 node = SelectPath(path);
			if (node != null)
				RemoveChild(node);
		}

		// Childrenのノードを削除
		public void RemoveChild(XmlNode2 node)
		{
			// Only nodes whose parent field is this node are removed. The removed node keeps its
			// own parent and sibling references.
			if ((object)node.parent != (object)this)
				return;
			childCount--;
			XmlNode2 before = node.previous;
			XmlNode2 after = node.next;
			if (before == null)
				firstChild = after;
			else
				before.next = after;
			if (after == null)
				lastChild = before;
			else
				after.previous = before;
			// Childrenのキャッシュクリア
			childCache = null;
		}

		// Childrenの指定位置ノードを削除
		public void RemoveAt(int position)
		{
			XmlNode2 node = GetChildAt(position);
			if (node != null)
				RemoveChild(node);
			// Childrenのキャッシュクリア
			childCache = null;
		}

		// 名前に一致する子ノードを返す
		public XmlNode2 FindChild(string name)
		{
			for (XmlNode2 child = firstChild; child != null; child = child.next)
			{
				if (child.MatchesName(name))
					return child;
			}
			return null;
		}

		// 指定位置の子ノードを返す
		public XmlNode2 GetChildAt(int position)
		{
			XmlNode2 child = firstChild;
			// Steps position times, so 0 gives the first child and any position past the end gives
			// null.
			for (; position-- > 0 && child != null; child = child.next);
			return child;
		}

		// Childrenの指定位置ノードの後ろにノードを挿入
		public void InsertChildAt(XmlNode2 node, int position)
		{
			// Inserts after the child at position, so position 0 places the node second. A
			// position past the end prepends it instead.
			XmlNode2 target = GetChildAt(position);
			InsertAfter(target, node);
		}

		// Childrenの指定位置ノードの後ろ
		public void InsertChild(XmlNode2 node, int position)
		{
			InsertChildAt(node, position);
		}

		// Childrenの全消去
		public void ClearChildren()
		{
			// 全ノードのParentを切り離す
			for (XmlNode2 child = firstChild; child != null; child = child.next)
				child.parent = null;
			firstChild = null;
			lastChild = null;
			childCache = null;
			childCount = 0;
		}

		// テキスト取得
		public string GetText()
		{
			return text.ToString();
		}

		// テキスト設定
		public void SetText(string value)
		{
			text = value;
		}

		// Nodeの複製
		public override object Clone()
		{
			// MemberwiseClone makes a shallow copy: the clone shares its parent, sibling and child
			// references, its lists and its ElementInfo with the original.
			return this.MemberwiseClone();
		}
	}
	/// <summary>
	/// Name/value pair that FindAttributeValue scans, plus a boolean flag set and read by callers.
	/// </summary>
	internal sealed class XmlAttribute : CloneableBase
	{

		// XML属性名とその値を保持
		private string value;
		private string name;

		// 予約属性かどうかを保持
		private bool flagged;

		/// <summary>
		/// Passes "" for both the value and the name.
		/// </summary>
		public XmlAttribute() : this("", "")
		{
		}

		// 属性情報を設定
		// attributeValue 属性値
		// attributeName 属性名
		public XmlAttribute(string attributeValue, string attributeName)
		{
			// The constructor takes the value first and the name second.
			value = attributeValue;
			name = attributeName;
		}

		// 属性値を取得
		public string GetValue()
		{
			return value;
		}

		// XML属性名を取得
		public string GetName()
		{
			return name;
		}

		// 保持属性のチェック
		public bool IsFlagged()
		{
			return flagged;
		}

		// 属性値を設定
		public void SetValue(string attributeValue)
		{
			value = attributeValue;
		}

		// XML属性名を設定
		public void SetName(string attributeName)
		{
			name = attributeName;
		}

		// 保持属性設定
		public void SetFlagged(bool isFlagged)
		{
			flagged = isFlagged;
		}

		// Object.Equalsのオーバーライド
		public override bool Equals(object other)
		{
			// A string argument is compared with the attribute value in both branches; any other
			// object is handled by the base class.
			if (other is string)
			{
				// 属性値の比較
				string text = (string)other;
				if (text.IndexOf(":") > 0)
					return (name + ":" + text).Equals(name + ":" + value);
				return text.Equals(value);
			}
			return base.Equals(other);
		}

		// Object.GetHashCodeのオーバーライド
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// 属性の文字列表現
		public override string ToString()
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Append("");

			// For name "id" and value "x" this produces :id="x". The name "xmlns" yields just
			// ="x".
			if (!name.Equals("xmlns"))
				buffer.Append(":" + name);

			buffer.Append("=\"" + value + "\"");
			return buffer.ToString();
		}

		// オブジェクトの複写
		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		// 属性値の比較
		public bool MatchesValue(string other)
		{
			// Unlike Equals, this comparison uses StringUtil2.EqualsIgnoreCase.
			return StringUtil2.EqualsIgnoreCase(value, other);
		}
	}
}
