/*
 * Builds a tree of XmlElementPath records from parse events and classifies each element path as
 * Absent, Single or Repeated. PushElement opens an element under the currently open one
 * (lastParsedBean), and AddAttribute attaches attributes to it and its ancestors. AddText records
 * the element's text and closes it by moving back to its parent. xpathHits, the state per path, is
 * shared by a builder and every child made with AddChild, while parsedBeansCount and the record
 * lists belong to one builder. A path seen again becomes Repeated, and its record is switched into
 * repeat mode with an XmlNodeCursor.
 */
using System;

namespace App.Messaging {
	internal class XmlTreeBuilder {
		private XmlTreeBuilder parent;
		private XmlElementPath rootParsedBean;
		private XmlElementPath lastParsedBean;
		private bool includeContent = true;
		private ItemList2<XmlTreeBuilder> childNodes = new ItemList2<XmlTreeBuilder>();
		private String xpath = "";
		/// <summary>
		/// Shared with every builder made through AddChild, so the state recorded for a path in one
		/// builder is seen in all of them.
		/// </summary>
		private KeyValueMap<String, int> xpathHits = new KeyValueMap<String, int>();
		private KeyValueMap<String, int> parsedBeansCount = new KeyValueMap<String, int>();
		private ItemList2<XmlElementPath> parsedBeans = new ItemList2<XmlElementPath>();
		public static readonly int Absent = 0;
		public static readonly int Single = 1;
		public static readonly int Repeated = 2;

		public XmlTreeBuilder(bool includeContent) : this(includeContent, null) { }
		private XmlTreeBuilder(bool includeContent, KeyValueMap<String, int> xpathHits) {
			this.includeContent = includeContent;

			if (xpathHits != null) {
				this.xpathHits = xpathHits;
			}
		}
		public void SetEncodeOutput(bool includeContent) {
			this.includeContent = includeContent;
		}
		public XmlTreeBuilder GetParent() {
			return parent;
		}

		public void SetParent(XmlTreeBuilder parent) {
			this.parent = parent;
		}

		/// <summary>
		/// The child shares xpathHits and the content flag; its root record is built from
		/// localParent and from xpath split at ':'.
		/// </summary>
		public XmlTreeBuilder AddChild(String localParent, String xpath) {
			XmlTreeBuilder child = new XmlTreeBuilder(includeContent, xpathHits);
			child.rootParsedBean = new XmlElementPath(localParent, xpath);
			child.SetName(localParent);
			child.SetParent(this);
			childNodes.Add(child);

			return child;
		}

		public ItemList2<XmlTreeBuilder> GetChildren() {
			return childNodes;
		}

		public String GetName() {
			return xpath;
		}

		public void SetName(String xpath) {
			this.xpath = xpath;
		}

		public KeyValueMap<String, int> GetIndexes() {
			return xpathHits;
		}

		/// <summary>
		/// -1 means the path has never been pushed in this shared map.
		/// </summary>
		public int GetIndex(String xpath) {
			if (xpathHits.ContainsKey(xpath)) {
				return xpathHits.Get(xpath);
			}
			else {
				return -1;
			}
		}

		public int GetElementCount() {
			return parsedBeans.Size();
		}

		public XmlElementPath GetRootElement() {
			return rootParsedBean;
		}

		public ItemList2<XmlElementPath> GetElements() {
			return parsedBeans;
		}

		public XmlElementPath GetElementAt(int index) {
			return parsedBeans.Get(index);
		}

		/// <summary>
		/// A path not yet in parsedBeansCount only records its shared state here. A path known with
		/// count Absent becomes Repeated once a record with that path is found, and that record is
		/// switched into repeat mode. A path known with a higher count becomes Repeated when
		/// nothing is open or the open element already has this path as a child.
		/// </summary>
		public void PushElement(String elementPath, String name) {
			int currentState = -1;

			if (xpathHits.ContainsKey(elementPath)) {
				currentState = xpathHits.Get(elementPath);
			}
			else {
				currentState = Absent;
				xpathHits.Put(elementPath, Absent);
			}

			if (parsedBeansCount.ContainsKey(elementPath) && currentState <= parsedBeansCount.Get(elementPath)) {
				if (parsedBeansCount.Get(elementPath) == Absent) {
					if (containsParsedBean(parsedBeans, elementPath)) {
						XmlTreeBuilder parent = GetParent();
						if (parent != null) {
							// The result is ignored; the call is made so a matching record in the
							// parent builder is also switched into repeat mode.
							containsParsedBean(parent.GetElements(), elementPath);
						}

						currentState = Repeated;
						xpathHits.Put(elementPath, Repeated);
						parsedBeansCount.Put(elementPath, Repeated);
					}
				}
				else if (lastParsedBean == null || lastParsedBean.HasChild(elementPath)) {
					currentState = Repeated;
					xpathHits.Put(elementPath, Repeated);
					parsedBeansCount.Put(elementPath, Repeated);
				}
			}
			else {
				parsedBeansCount.Put(elementPath, currentState);
			}

			// The open element is receiving a child, so if its path is still counted Absent it is
			// promoted to Single.
			if (lastParsedBean != null && parsedBeansCount.ContainsKey(lastParsedBean.GetName()) && parsedBeansCount.Get(lastParsedBean.GetName()) == Absent) {
				xpathHits.Put(lastParsedBean.GetName(), Single);
				parsedBeansCount.Put(lastParsedBean.GetName(), Single);
			}

			XmlElementPath parsedBean = new XmlElementPath(elementPath, name);

			if (currentState == Repeated) {
				parsedBean.BeginRepeat(elementPath, this.includeContent);
				parsedBean.AddRepeatChild(name);
			}

			if (lastParsedBean == null) {
				parsedBeans.Add(parsedBean);
				lastParsedBean = parsedBean;
				return;
			}

			lastParsedBean.AddChild(parsedBean);
			parsedBean.SetParent(lastParsedBean);

			// The first child puts the open element into repeat mode: its cursor starts with its
			// own local name, and its attributes are copied out, cleared and added back so they
			// reach the cursor. Because repeatMode is 1 at that point, AddAttribute also restores
			// them to the lists.
			if (!lastParsedBean.IsRepeated()) {
				lastParsedBean.BeginRepeat(lastParsedBean.GetName(), this.includeContent);
				lastParsedBean.AddRepeatChild(lastParsedBean.GetLocalName());
				String[] names = (String[])lastParsedBean.GetAttributeNames().ToArray().Clone();
				String[] values = (String[])lastParsedBean.GetAttributeValues().ToArray().Clone();
				lastParsedBean.ClearAttributes();
				for (int i = 0; i < names.Length; i++) {
					lastParsedBean.AddAttribute(names[i], values[i]);
				}
			}

			lastParsedBean.AddRepeatChild(name);

			// Every ancestor's cursor also receives the new child's name.
			for (XmlElementPath parent = lastParsedBean.GetParent(); parent != null; parent = parent.GetParent()) {
				parent.AddRepeatChild(name);
			}

			lastParsedBean = parsedBean;
		}

		/// <summary>
		/// With nothing open, the attribute goes to the root record if there is one; otherwise it
		/// goes to the open element and every ancestor.
		/// </summary>
		public void AddAttribute(String qName, String value) {
			if (lastParsedBean == null) {
				if (rootParsedBean != null) {
					rootParsedBean.AddAttribute(qName, value);
				}
			}
			else {
				lastParsedBean.AddAttribute(qName, value);
				for (XmlElementPath parent = lastParsedBean.GetParent(); parent != null; parent = parent.GetParent()) {
					parent.AddAttribute(qName, value);
				}
			}
		}
		/// <summary>
		/// Also closes the open element: its text is added to it and to every ancestor, each
		/// ancestor's cursor moves up, and the parent becomes the open element. For example, after
		/// PushElement for a and then b, AddText("b", "x") leaves a open.
		/// </summary>
		public void AddText(String localname, String characters) {
			if (lastParsedBean == null) {
				return;
			}

			lastParsedBean.AddValue(characters);

			for (XmlElementPath parent = lastParsedBean.GetParent(); parent != null; parent = parent.GetParent()) {
				parent.AddValue(characters);
				parent.MoveRepeatUp();
			}

			lastParsedBean = lastParsedBean.GetParent();
		}
		/// <summary>
		/// Keeps xpathHits, which other builders share; ClearAll clears it as well.
		/// </summary>
		public void Reset() {
			parent = null;
			parsedBeansCount.Clear();
			lastParsedBean = null;

			foreach(XmlTreeBuilder child in childNodes) {
				child.Reset();
			}

			childNodes.Clear();

			foreach(XmlElementPath parsedBean in parsedBeans) {
				parsedBean.Reset();
			}

			parsedBeans.Clear();
		}
		public void ClearAll() {
			Reset();
			xpathHits.Clear();
		}
		/// <summary>
		/// Searches from the newest element back, descending into an element whose path is an
		/// ancestor of the one sought.
		/// </summary>
		private bool containsParsedBean(ItemList2<XmlElementPath> beans, String elementPath) {
			for (int i = beans.Size() - 1; i >= 0; i--) {
				XmlElementPath bean = beans.Get(i);

				// On a match, the record's first value is saved, a repeat is opened, and the local
				// name and that value go into the cursor. The attributes are replayed as in
				// PushElement, and then the cursor moves up.
				if (bean.GetName().Equals(elementPath)) {
					String firstValue = bean.GetFirstValue();
					bean.BeginRepeat(elementPath, this.includeContent);
					bean.AddRepeatChild(bean.GetLocalName());
					bean.AddValue(firstValue);
					String[] names = (String[])bean.GetAttributeNames().ToArray().Clone();
					String[] values = (String[])bean.GetAttributeValues().ToArray().Clone();
					bean.ClearAttributes();
					for (int j = 0; j < names.Length; j++) {
						bean.AddAttribute(names[j], values[j]);
					}
					bean.MoveRepeatUp();
					return true;
				}

				// A record whose path is an ancestor of the one sought ends the search in this
				// list; the result then comes from that record's children alone.
				if (elementPath.StartsWith(bean.GetName() + "/")) {
					return containsParsedBean(bean.GetChildren(), elementPath);
				}
			}

			return false;
		}
	}
}
