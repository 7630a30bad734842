/*
 * Models one Atom entry as a tree of XmlNode2 elements under root. Short paths address the tree:
 * '/' separates child elements and '@' names an attribute on the last one, as in author/name or
 * link@href. ReadPath reads such a path, SetPathValue creates missing elements and writes it, and
 * an empty value goes to RemovePath, which also prunes elements left empty. Text constructs carry
 * a type attribute kept in step by SetTypeAttribute. GetXml caches the serialized entry and
 * rebuilds it only after a change sets IsDirty; ResetCachedState replaces the tree from XML text.
 */
using System;

namespace App.Messaging
{
	internal class FeedEntry : CloneableBase
	{
		public const string AtomNamespace = "http://www.w3.org/2005/Atom/";

		protected internal const int ContentTypeText = 0;

		protected internal const int ContentTypeHtml = 1;

		protected internal const int ContentTypeXhtml = 2;

		protected internal const int ContentTypeXml = 3;

		public const string AuthorEmail = "author/email";

		public const string AuthorName = "author/name";

		public const string AuthorUri = "author/uri";

		public const string CategoryLabel = "category@label";

		public const string CategoryScheme = "category@scheme";

		public const string CategoryTerm = "category@term";

		public const string Content = "content";

		public const string ContentTypePath = "content@type";

		public const string ContributorEmail = "contributor/email";

		public const string ContributorName = "contributor/name";

		public const string ContributorUri = "contributor/uri";

		public const string Copyright = "copyright";

		public const string Created = "created";

		public const string Id = "id";

		public const string Issued = "issued";

		public const string LinkHref = "link@href";

		public const string LinkHrefLang = "link@hreflang";

		public const string LinkLength = "link@length";

		public const string LinkRel = "link@rel";

		public const string LinkTitle = "link@title";

		public const string LinkType = "link@type";

		public const string Modified = "modified";

		public const string Published = "published";

		public const string Rights = "rights";

		public const string RightsTypePath = "rights@type";

		public const string Source = "source";

		public const string Summary = "summary";

		public const string SummaryTypePath = "summary@type";

		public const string Title = "title";

		public const string TitleTypePath = "title@type";

		public const string Updated = "updated";

		/// <summary>
		/// Fallback type code for content, used while the tree has no content@type attribute; the
		/// next three fields do the same for rights, summary and title.
		/// </summary>
		private int contentType;

		private int rightsType;

		private int summaryType;

		private int titleType;

		/// <summary>
		/// Element named entry that holds the entry's children; the constructor makes a new empty
		/// one when given null.
		/// </summary>
		protected internal XmlNode2 root;

		/// <summary>
		/// Enclosing element; null marks a standalone entry, for which WriteXml writes an XML
		/// declaration.
		/// </summary>
		private XmlNode2 parent;

		/// <summary>
		/// Position of this entry in parent, or -1 when it is not inserted; ResetCachedState
		/// inserts its new tree there.
		/// </summary>
		public int Index = -1;

		/// <summary>
		/// True while the cached xml may not match the tree; setters set it and GetXml clears it.
		/// </summary>
		public bool IsDirty = true;

		private string xml = "";

		/// <summary>
		/// Namespace declarations that WriteXml puts on the entry element.
		/// </summary>
		private ObjectList namespaceAttributes = new ObjectList();

		public FeedEntry(string title)
			: this(title, "", "")
		{
		}

		public FeedEntry(string title, string content)
			: this(title, content, "")
		{
		}

		/// <summary>
		/// Each setter removes its path when given an empty string, so FeedEntry("t") creates only
		/// a title element, with type="text" taken from the default titleType of 0.
		/// </summary>
		public FeedEntry(string title, string content, string linkHref)
			: this((XmlNode2)null, (XmlNode2)null, -1, "")
		{
			SetTitle(title);
			SetContent(content);
			SetLinkHref(linkHref);
		}

		public FeedEntry()
			: this((XmlNode2)null, (XmlNode2)null, -1, "")
		{
		}

		/// <summary>
		/// Non-empty xml is taken as the current serialized form, so IsDirty starts false and
		/// GetXml returns that text until something changes.
		/// </summary>
		public FeedEntry(XmlNode2 root, XmlNode2 parent, int index, string xml)
		{
			if (root == null)
			{
				root = new XmlNode2(parent, "", "entry", "", "entry", new ObjectList(), new ObjectList(), -1, -1);
			}
			this.root = root;
			this.parent = parent;
			Index = index;
			if (xml.Length > 0)
			{
				IsDirty = false;
			}
			this.xml = xml;
		}

		public XmlNode2 GetRoot()
		{
			return root;
		}

		public XmlNode2 GetLinks()
		{
			return parent;
		}

		public void SetParent(XmlNode2 parent)
		{
			this.parent = parent;
		}

		public void SetNamespaces(ObjectList namespaces)
		{
			namespaceAttributes = namespaces;
		}

		/// <summary>
		/// Matches on local name only, ignoring any prefix, and returns null when absent; a node's
		/// attributes are held in its namespaces list.
		/// </summary>
		protected internal XmlAttribute2 FindAttribute(ObjectList attributes, string name)
		{
			for (int i = 0; i < attributes.Size(); i++)
			{
				if (((XmlAttribute2)attributes.Get(i)).GetLocalName().Equals(name))
				{
					return (XmlAttribute2)attributes.Get(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Expects a path of the form element@attribute, as every caller passes. Returns -1 when
		/// the element or attribute is missing, otherwise the parsed code, with unrecognized values
		/// as 0.
		/// </summary>
		public int GetTypeValue(string path)
		{
			XmlNode2 node = root;
			string attributeName = "";
			attributeName = StringUtil2.Substring(path, path.IndexOf("@") + 1);
			path = StringUtil2.Substring(path, 0, path.IndexOf("@"));
			node = node.FindChild(path);
			if (node == null || FindAttribute(node.namespaces, attributeName) == null)
			{
				return -1;
			}
			return ParseType(FindAttribute(node.namespaces, attributeName).GetRawValue());
		}

		/// <summary>
		/// Walks one child per segment and takes the attribute name from any segment with '@' after
		/// its first character. A missing element or attribute gives "". Example: link@href returns
		/// the href value of the link child, while author/name returns the text of name under
		/// author.
		/// </summary>
		public string ReadPath(string path)
		{
			string[] segments = StringUtil2.Split(path, "/");
			XmlNode2 node = root;
			string attributeName = "";
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = segments[i];
				if (segment.IndexOf("@") > 0)
				{
					attributeName = StringUtil2.Substring(segment, segment.IndexOf("@") + 1);
					segment = StringUtil2.Substring(segment, 0, segment.IndexOf("@"));
				}
				node = node.FindChild(segment);
				if (node == null)
				{
					return "";
				}
			}
			if (attributeName.Length > 0)
			{
				if (FindAttribute(node.namespaces, attributeName) == null)
				{
					return "";
				}
				return FindAttribute(node.namespaces, attributeName).GetRawValue();
			}
			return node.GetText();
		}

		public string IsAtom()
		{
			return ReadPath("author/email");
		}

		public string GetAuthorName()
		{
			return ReadPath(FeedEntry.AuthorName);
		}

		/// <summary>
		/// Reads author/uri, not the title; the entry title comes from GetEntryTitle.
		/// </summary>
		public string GetTitle()
		{
			return ReadPath("author/uri");
		}

		public string GetETag()
		{
			return ReadPath("category@label");
		}

		public string GetCategoryScheme()
		{
			return ReadPath("category@scheme");
		}

		public string GetCategoryTerm()
		{
			return ReadPath(CategoryTerm);
		}

		public string GetContent()
		{
			return ReadPath("content");
		}

		/// <summary>
		/// A type attribute in the tree wins over the stored contentType, so parsed XML reports its
		/// own type.
		/// </summary>
		public int GetContentType()
		{
			int type = GetTypeValue("content@type");
			if (type != -1)
			{
				return type;
			}
			return contentType;
		}

		public string GetContributorEmail()
		{
			return ReadPath(ContributorEmail);
		}

		public string GetProperties()
		{
			return ReadPath("contributor/name");
		}

		public string GetContributorUri()
		{
			return ReadPath("contributor/uri");
		}

		public string GetIdentity()
		{
			return ReadPath(FeedEntry.Copyright);
		}

		public string GetCreated()
		{
			return ReadPath(FeedEntry.Created);
		}

		public string GetId()
		{
			return ReadPath(FeedEntry.Id);
		}

		public string GetIssued()
		{
			return ReadPath("issued");
		}

		public string GetLinkHref()
		{
			return ReadPath(LinkHref);
		}

		public string GetLinkHrefLang()
		{
			return ReadPath(FeedEntry.LinkHrefLang);
		}

		public string GetLinkLength()
		{
			return ReadPath("link@length");
		}

		public string GetLinkRel()
		{
			return ReadPath(LinkRel);
		}

		public string GetLinkTitle()
		{
			return ReadPath("link@title");
		}

		public string GetLinkType()
		{
			return ReadPath("link@type");
		}

		public string GetModified()
		{
			return ReadPath("modified");
		}

		public string GetPublished()
		{
			return ReadPath(FeedEntry.Published);
		}

		public string GetRights()
		{
			return ReadPath("rights");
		}

		public int GetRightsType()
		{
			int type = GetTypeValue(RightsTypePath);
			if (type != -1)
			{
				return type;
			}
			return rightsType;
		}

		public string GetSource()
		{
			return ReadPath(Source);
		}

		public string GetSummary()
		{
			return ReadPath(Summary);
		}

		public int GetSummaryType()
		{
			int type = GetTypeValue(SummaryTypePath);
			if (type != -1)
			{
				return type;
			}
			return summaryType;
		}

		public string GetEntryTitle()
		{
			return ReadPath(Title);
		}

		public int GetTitleType()
		{
			int type = GetTypeValue(TitleTypePath);
			if (type != -1)
			{
				return type;
			}
			return titleType;
		}

		public string GetUpdated()
		{
			return ReadPath(Updated);
		}

		public void GetProperty(string value)
		{
			SetPathValue("author/email", value);
		}

		public void SetAuthorName(string value)
		{
			SetPathValue(FeedEntry.AuthorName, value);
		}

		public void SetAuthorUri(string value)
		{
			SetPathValue("author/uri", value);
		}

		public void SetCategoryLabel(string value)
		{
			SetPathValue("category@label", value);
		}

		public void SetCategoryScheme(string value)
		{
			SetPathValue("category@scheme", value);
		}

		public void SetCategoryTerm(string value)
		{
			SetPathValue(CategoryTerm, value);
		}

		/// <summary>
		/// The type is written after the text, taken from an existing attribute or else the stored
		/// field; an empty value removes the content element and writes no type. Example:
		/// SetContentType(1) before any content only stores 1, and a later SetContent("x") writes
		/// type="html".
		/// </summary>
		public void SetContent(string value)
		{
			SetPathValue("content", value);
			SetTypeAttribute("content@type", GetContentType(), value.Length == 0);
		}

		/// <summary>
		/// Stores the code, but updates the attribute only if the content element already exists.
		/// </summary>
		public void SetContentType(int type)
		{
			contentType = type;
			SetTypeAttribute("content@type", type, false);
		}

		public void SetContributorEmail(string value)
		{
			SetPathValue(ContributorEmail, value);
		}

		public void DetectMetadataLevel(string value)
		{
			SetPathValue("contributor/name", value);
		}

		public void SetContributorUri(string value)
		{
			SetPathValue("contributor/uri", value);
		}

		public void SetCopyright(string value)
		{
			SetPathValue(FeedEntry.Copyright, value);
		}

		public void SetCreated(string value)
		{
			SetPathValue(FeedEntry.Created, value);
		}

		public void SetId(string value)
		{
			SetPathValue(FeedEntry.Id, value);
		}

		public void SetIssued(string value)
		{
			SetPathValue("issued", value);
		}

		public void SetLinkHref(string value)
		{
			SetPathValue(LinkHref, value);
		}

		public void SetLinkHrefLang(string value)
		{
			SetPathValue(FeedEntry.LinkHrefLang, value);
		}

		public void SetLinkLength(string value)
		{
			SetPathValue("link@length", value);
		}

		public void SetLinkRel(string value)
		{
			SetPathValue(LinkRel, value);
		}

		public void SetLinkTitle(string value)
		{
			SetPathValue("link@title", value);
		}

		public void SetLinkType(string value)
		{
			SetPathValue("link@type", value);
		}

		public void SetModified(string value)
		{
			SetPathValue("modified", value);
		}

		public void SetPublished(string value)
		{
			SetPathValue(FeedEntry.Published, value);
		}

		public void SetRights(string value)
		{
			SetPathValue("rights", value);
			SetTypeAttribute(RightsTypePath, GetRightsType(), value.Length == 0);
		}

		public void SetRightsType(int type)
		{
			rightsType = type;
			SetTypeAttribute(RightsTypePath, type, false);
		}

		public void SetSource(string value)
		{
			SetPathValue(Source, value);
		}

		public void SetSummary(string value)
		{
			SetPathValue(Summary, value);
			SetTypeAttribute(SummaryTypePath, GetSummaryType(), value.Length == 0);
		}

		public void SetSummaryType(int type)
		{
			summaryType = type;
			SetTypeAttribute(SummaryTypePath, type, false);
		}

		public void SetTitle(string value)
		{
			SetPathValue(Title, value);
			SetTypeAttribute(TitleTypePath, GetTitleType(), value.Length == 0);
		}

		public void SetTitleType(int type)
		{
			titleType = type;
			SetTypeAttribute(TitleTypePath, type, false);
		}

		public void SetUpdated(string value)
		{
			SetPathValue(Updated, value);
		}

		/// <summary>
		/// Splits element@attribute and, when remove is set, calls RemoveByPath on the element
		/// first. The attribute is written only when the element then exists, and codes outside 0
		/// to 3 map to an empty value. IsDirty is set only when something is written.
		/// </summary>
		private void SetTypeAttribute(string path, int type, bool remove)
		{
			XmlNode2 node = root;
			string attributeName = "";
			attributeName = StringUtil2.Substring(path, path.IndexOf("@") + 1);
			path = StringUtil2.Substring(path, 0, path.IndexOf("@"));
			if (remove)
			{
				root.RemoveByPath(path);
			}
			if (node.FindChild(path) != null)
			{
				node = node.FindChild(path);
			}
			else
			{
				return;
			}
			XmlAttribute2 attribute = null;
			attribute = FindAttribute(node.namespaces, attributeName);
			if (attribute == null)
			{
				attribute = new XmlAttribute2(attributeName, "", "", TypeToString(type));
				node.namespaces.Add(attribute);
			}
			else
			{
				attribute.rawValue = TypeToString(type);
			}
			IsDirty = true;
		}

		/// <summary>
		/// An empty value deletes the path instead. Otherwise missing elements are created in the
		/// Atom namespace one segment at a time, and the value goes to the attribute named after
		/// '@' or to the last element's text. Example: on an empty entry, author/name creates
		/// author, then name under it, and sets the text.
		/// </summary>
		public void SetPathValue(string path, string value)
		{
			if (value.Length == 0)
			{
				RemovePath(path);
				return;
			}
			string[] segments = StringUtil2.Split(path, "/");
			XmlNode2 node = root;
			string attributeName = "";
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = segments[i];
				if (segment.IndexOf("@") > 0)
				{
					attributeName = StringUtil2.Substring(segment, segment.IndexOf("@") + 1);
					segment = StringUtil2.Substring(segment, 0, segment.IndexOf("@"));
				}
				if (node.FindChild(segment) != null)
				{
					node = node.FindChild(segment);
					continue;
				}
				XmlNode2 child = new XmlNode2();
				child.SetData("", segment, FeedEntry.AtomNamespace);
				node.AppendChild(child);
				node = node.FindChild(segment);
			}
			if (attributeName.Length > 0)
			{
				XmlAttribute2 attribute = null;
				attribute = FindAttribute(node.namespaces, attributeName);
				if (attribute == null)
				{
					attribute = new XmlAttribute2(attributeName, "", "", value);
					node.namespaces.Add(attribute);
				}
				else
				{
					attribute.rawValue = value;
				}
			}
			else
			{
				node.SetText(value);
			}
			IsDirty = true;
		}

		/// <summary>
		/// Leaves the tree unchanged if any element or the named attribute is missing. After
		/// removing the attribute, it climbs at most one level per segment, deleting each element
		/// that has no children and no attributes other than type. Example: removing link@href from
		/// a link that also has rel keeps link. Removing author/name deletes name, then author if
		/// name was its only child.
		/// </summary>
		private void RemovePath(string path)
		{
			string[] segments = StringUtil2.Split(path, "/");
			XmlNode2 node = root;
			string attributeName = "";
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = segments[i];
				if (segment.IndexOf("@") > 0)
				{
					attributeName = StringUtil2.Substring(segment, segment.IndexOf("@") + 1);
					segment = StringUtil2.Substring(segment, 0, segment.IndexOf("@"));
				}
				if (node.FindChild(segment) != null)
				{
					node = node.FindChild(segment);
					continue;
				}
				return;
			}
			if (attributeName.Length > 0)
			{
				XmlAttribute2 attribute = null;
				attribute = FindAttribute(node.namespaces, attributeName);
				if (attribute == null)
				{
					return;
				}
				node.namespaces.Remove(attribute);
			}
			for (int i = segments.Length - 1; i >= 0; i--)
			{
				if (node.GetChildCount() != 0 || (node.namespaces.Size() != 0 && !HasOnlyTypeAttributes(node.namespaces)))
				{
					break;
				}
				XmlNode2 child = node;
				node = node.GetParent();
				node.RemoveChild(child);
			}
			IsDirty = true;
		}

		/// <summary>
		/// True for an empty list as well, since only a name other than type clears the result.
		/// </summary>
		private bool HasOnlyTypeAttributes(ObjectList attributes)
		{
			bool result = true;
			for (int i = 0; i < attributes.Size(); i++)
			{
				if (!((XmlAttribute2)attributes.ElementAt(i)).GetLocalName().Equals("type"))
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns "" for an entry with no child elements, even when cached xml exists. Otherwise
		/// the text is rebuilt when dirty or empty, and the cache is returned.
		/// </summary>
		public string GetXml()
		{
			if (root == null || root.GetChildCount() == 0)
			{
				return "";
			}
			if (IsDirty || xml == null || xml.Length <= 0)
			{
				ByteBuffer4 buffer = new ByteBuffer4();
				WriteXml(buffer);
				xml = buffer.GetEncodedString();
			}
			IsDirty = false;
			return xml;
		}

		/// <summary>
		/// Parses xml into a new tree in the Atom namespace and inserts it into parent at Index
		/// when Index is set. The new tree then becomes root, with xml as the clean cache.
		/// </summary>
		public virtual void ResetCachedState(string xml)
		{
			XmlMarkupParser parser = new XmlMarkupParser(this, new object());
			parser.NoOpText(FeedEntry.AtomNamespace);
			parser.WriteFragmentWithFlush(xml, true, false);
			if (Index > -1)
			{
				parent.InsertChildAt(parser.DocumentRoot, Index);
			}
			root = parser.DocumentRoot;
			this.xml = xml;
			IsDirty = false;
		}

		/// <summary>
		/// A standalone entry gets an XML declaration and no indent; an entry inside parent is
		/// indented one tab. Each namespace attribute becomes xmlns, or xmlns:name when its name is
		/// neither empty nor xmlns.
		/// </summary>
		public void WriteXml(ByteBuffer4 buffer)
		{
			string indent = "";
			if (parent == null)
			{
				buffer.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			}
			else
			{
				indent = "\t";
			}
			buffer.AppendString("\r\n" + indent + "<entry");
			for (int i = 0; i < namespaceAttributes.Size(); i++)
			{
				XmlAttribute attribute = (XmlAttribute)namespaceAttributes.ElementAt(i);
				buffer.AppendString(" xmlns");
				if (attribute.GetName().Length > 0 && !attribute.GetName().Equals("xmlns"))
				{
					buffer.AppendString(":");
					buffer.AppendString(attribute.GetName());
				}
				buffer.AppendString("=\"");
				buffer.AppendString(attribute.GetValue());
				buffer.AppendString("\"");
			}
			buffer.AppendString(">");
			this.WriteChildren(root, buffer, indent + "\t");
			buffer.AppendString("\r\n" + indent + "</entry>");
		}

		/// <summary>
		/// Writes each child on its own indented line. A child with no children and no text gets a
		/// self-closing tag. Children are written recursively, with the closing tag on a new line;
		/// otherwise the text follows inline. A child with both children and text gets only its
		/// children written. Attribute values are escaped, quotes included.
		/// </summary>
		private void WriteChildren(XmlNode2 node, ByteBuffer4 buffer, string indent)
		{
			for (int i = 0; i < node.GetChildCount(); i++)
			{
				XmlNode2 child = node.GetChildAt(i);
				buffer.AppendString("\r\n" + indent + "<" + child.GetName());
				for (int j = 0; j < child.namespaces.Size(); j++)
				{
					XmlAttribute2 attribute = (XmlAttribute2)child.namespaces.Get(j);
					string name = ((attribute.GetPrefix().Length <= 0) ? attribute.GetLocalName() : (attribute.GetPrefix() + ":" + attribute.GetLocalName()));
					buffer.AppendString(" " + name + "=\"" + Escape(attribute.GetRawValue(), escapeQuotes: true) + "\"");
				}
				if (child.GetChildCount() == 0 && child.GetText().Length == 0)
				{
					buffer.AppendString("/>");
					continue;
				}
				buffer.AppendString(">");
				if (child.GetChildCount() > 0)
				{
					this.WriteChildren(child, buffer, indent + "\t");
					buffer.AppendString("\r\n" + indent + "</" + child.GetName() + ">");
				}
				else if (child.GetText().Length > 0)
				{
					this.WriteText(child, buffer);
					buffer.AppendString("</" + child.GetName() + ">");
				}
			}
		}

		/// <summary>
		/// Without a type attribute, or for application/xml, text is written unchanged. text, html
		/// and unrecognized type values are escaped, quotes left as they are. xhtml is wrapped in
		/// an XHTML div unless "div" appears before the first '&gt;'. Example: &lt;p&gt;x&lt;/p&gt;
		/// is wrapped, &lt;div&gt;x&lt;/div&gt; is not.
		/// </summary>
		private void WriteText(XmlNode2 node, ByteBuffer4 buffer)
		{
			if (FindAttribute(node.namespaces, "type") == null)
			{
				buffer.AppendString(node.GetText());
				return;
			}
			string typeName = FindAttribute(node.namespaces, "type").GetRawValue();
			int type = ParseType(typeName);
			switch (type)
			{
			case 0:
			case 1:
				buffer.AppendString(Escape(node.GetText(), escapeQuotes: false));
				break;
			case 2:
			{
				string text = node.GetText();
				if (text.IndexOf("div") < 0 || text.IndexOf(">") < text.IndexOf("div"))
				{
					text = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + text + "</div>";
				}
				buffer.AppendString(text);
				break;
			}
			default:
				buffer.AppendString(node.GetText());
				break;
			}
		}

		/// <summary>
		/// Replaces &lt;, &gt; and &amp; always, and double quotes only when escapeQuotes is set;
		/// other characters pass through unchanged.
		/// </summary>
		private static string Escape(string text, bool escapeQuotes)
		{
			TextBuffer2 builder = new TextBuffer2();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
				case '<':
					builder.Append("&lt;");
					continue;
				case '>':
					builder.Append("&gt;");
					continue;
				case '&':
					builder.Append("&amp;");
					continue;
				case '"':
					if (escapeQuotes)
					{
						builder.Append("&quot;");
						continue;
					}
					break;
				}
				builder.Append(c);
			}
			return builder.ToText();
		}

		private string TypeToString(int type)
		{
			switch (type)
			{
			case 0:
				return "text";
			case 1:
				return "html";
			case 2:
				return "xhtml";
			case 3:
				return "application/xml";
			default:
				return "";
			}
		}

		/// <summary>
		/// Matches names without regard to letter case; anything else, including text, gives 0.
		/// </summary>
		private int ParseType(string type)
		{
			if (StringUtil2.EqualsIgnoreCase(type, "html"))
			{
				return 1;
			}
			if (StringUtil2.EqualsIgnoreCase(type, "xhtml"))
			{
				return 2;
			}
			if (StringUtil2.EqualsIgnoreCase(type, "application/xml"))
			{
				return 3;
			}
			return 0;
		}

		/// <summary>
		/// MemberwiseClone is shallow: the clone shares root, parent and namespaceAttributes with
		/// this entry, so tree edits on one show in the other.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
