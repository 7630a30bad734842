/*
 * Records one parsed XML element by its full path, its namespace prefix and its local name,
 * together with its text values, attributes and child records. While a repeat is open
 * (currentIndex >= 0), text and attributes go to the topmost XmlNodeCursor on currentValues
 * instead of, or as well as, the plain lists. repeatMode counts the AddRepeatChild calls since the
 * last BeginRepeat and decides which of the two happens. BeginRepeat pushes a cursor and EndRepeat
 * releases and pops one, so the two must be paired.
 */
using System;

namespace App.Messaging {
	internal class XmlElementPath {
		private String path = "";
		private String nameSpace = "";
		private String localName = "";
		private ItemList<String> values = new ItemList<String>();
		private ItemList<String> attributeNames = new ItemList<String>();
		private ItemList<String> attributeValues = new ItemList<String>();
		private ItemList2<XmlNodeCursor> currentValues = new ItemList2<XmlNodeCursor>();
		private int currentIndex = -1;
		private XmlElementPath parent;
		private ItemList2<XmlElementPath> children = new ItemList2<XmlElementPath>();
		private KeyValueMap<String, int> childrenCount = new KeyValueMap<String, int>();
		internal int repeatMode;

		public XmlElementPath(String path, String xpath) : this(path, xpath, null) { }

		/// <summary>
		/// xpath is split at its first ':' only when that colon is past the start, so "ns:item"
		/// gives ns and item, while ":item" stays whole as the local name.
		/// </summary>
		public XmlElementPath(String path, String xpath, String value) {
			this.path = path;
			int pos = xpath.IndexOf(':');
			if (pos > 0) {
				this.nameSpace = StringHelper.Substring(xpath, 0, pos);
				this.localName = StringHelper.Substring(xpath, pos + 1);
			}
			else {
				this.nameSpace = "";
				this.localName = xpath;
			}
			if (value != null) {
				values.Add(value);
			}
		}

		public XmlElementPath(String path, String nameSpace, String localName, String value) {
			this.path = path;
			this.nameSpace = nameSpace;
			this.localName = localName;
			if (value != null) {
				this.values.Add(value);
			}
		}

		public String GetName() {
			return path;
		}
		public void SetName(String path) {
			this.path = path;
		}
		public String GetLocalName() {
			return localName;
		}
		public void SetLocalName(String localName) {
			this.localName = localName;
		}
		public int GetValueCount() {
			return values.Size();
		}
		public ItemList<String> GetValues() {
			return values;
		}
		/// <summary>
		/// While repeating, the text always goes to the top cursor. It is also kept in values only
		/// when exactly one repeat child has been added since BeginRepeat; otherwise values is
		/// emptied and this text is not kept.
		/// </summary>
		public void AddValue(String value) {
			if (currentIndex >= 0) {
				currentValues.Get(currentIndex).SetText(value);

				if (repeatMode == 1) {
					values.Add(value);
					return;
				}
				else {
					ClearValues();
				}
			}
			else {
				values.Add(value);
			}
		}
		public void ClearValues() {
			values.Clear();
		}
		/// <summary>
		/// While repeating, this returns the ToString text of the bottom cursor, currentValues at
		/// 0, rather than a stored value.
		/// </summary>
		public String GetFirstValue() {
			if (currentIndex >= 0) {
				return currentValues.Get(0).ToString();
			}
			else {
				return values.Get(0);
			}
		}
		public ItemList<String> GetAttributeNames() {
			return attributeNames;
		}
		public ItemList<String> GetAttributeValues() {
			return attributeValues;
		}
		/// <summary>
		/// Follows the same rule as AddValue: the top cursor always receives the attribute, and the
		/// lists keep it only when repeatMode is 1, though they are not cleared otherwise.
		/// </summary>
		public void AddAttribute(String name, String value) {
			if (currentIndex >= 0) {
				currentValues.Get(currentIndex).AddAttribute(name, value);

				if (repeatMode == 1) {
					attributeNames.Add(name);
					attributeValues.Add(value);
				}
			}
			else {
				attributeNames.Add(name);
				attributeValues.Add(value);
			}
		}
		public void ClearAttributes() {
			attributeNames.Clear();
			attributeValues.Clear();
		}
		public XmlElementPath GetParent() {
			return parent;
		}
		public void SetParent(XmlElementPath parent) {
			this.parent = parent;
		}
		public ItemList2<XmlElementPath> GetChildren() {
			return children;
		}
		/// <summary>
		/// The child's path is recorded with a count of 0, so HasChild can find the child by its
		/// path.
		/// </summary>
		public void AddChild(XmlElementPath child) {
			children.Add(child);
			childrenCount.Put(child.GetName(), 0);
		}
		public bool HasChild(String childPath) {
			return childrenCount.ContainsKey(childPath);
		}
		public bool IsRepeated() {
			return currentIndex >= 0;
		}
		public void BeginRepeat(String name, bool showFormatting) {
			currentValues.Add(new XmlNodeCursor(name, showFormatting));
			currentIndex++;
			repeatMode = 0;
		}
		public void EndRepeat() {
			currentValues.Get(currentIndex).Release();
			currentValues.RemoveAt(currentIndex);
			currentIndex--;
		}
		public void AddRepeatChild(String content) {
			currentValues.Get(currentIndex).AddChild(content);
			repeatMode++;
		}
		public void MoveRepeatUp() {
			currentValues.Get(currentIndex).MoveUp();
		}
		/// <summary>
		/// Each child is reset recursively as well.
		/// </summary>
		public void Reset() {
			path = "";
			localName = "";
			values.Clear();
			ClearAttributes();
			currentValues.Clear();
			parent = null;
			childrenCount.Clear();
			foreach(XmlElementPath parsedBeanChild in children) {
				parsedBeanChild.Reset();
			}
		}
	}
}
