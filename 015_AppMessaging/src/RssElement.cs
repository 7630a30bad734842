/*
 * Represents an XML element as a name, a text value, a list of attributes and, through the
 * ObjectList it inherits, a list of child RssElement objects. An element is filled from a parsed
 * node by ReadFrom or built by name. It is read and updated through slash and '@' paths via
 * FindChild, GetChildValue and SetChildValue. WriteElement serialises it as start tag, content and
 * end tag, in that order. Elements whose names start with image/ or textinput/ write nothing
 * themselves, because RssChannel emits those blocks in WriteImage and WriteTextInput.
 */
using System;

namespace App.Messaging
{
  internal class RssElement : ObjectList
{
    /// <summary>
    /// Set by SetChildValue and cleared by WriteElement and Reset; RssFeed reads it to decide
    /// whether an item is rebuilt from the model or emitted from the XML it stored.
    /// </summary>
    internal bool hasChanges;


    public const int NodeKindText = 0;


    public const int NodeKindAttribute = 1;


    /// <summary>
    /// Passed down to every child in WriteContent; a value of 0 makes WriteContent escape the
    /// element's text, and any other value writes it as stored. RssFeed sets it on items from its
    /// ValueFormat.
    /// </summary>
    public int indentLevel;

    private string elementName = "";


    private string elementValue = "";

    /// <summary>
    /// Attributes held as XmlAttribute2 objects and looked up by local name. ReadFrom replaces this
    /// with the parsed node's namespaces list, so the element and the node then share one list.
    /// </summary>
    internal ObjectList attributeList = new ObjectList();

    internal ObjectList childList = new ObjectList();

    public RssElement(string name, string value)
    {
        elementName = name;
        elementValue = value;
    }

    public RssElement(XmlMarkupParser parser, XmlNode2 node, bool includeChildren)
    {
        ReadFrom(parser, node, includeChildren);
    }

    /// <summary>
    /// Loads name, attributes and value from a parsed node. With includeChildren the value becomes
    /// the node's own text followed by the raw source markup of each child, taken from the parser's
    /// buffer, so nested elements survive only as text. Without it only the node's text is kept,
    /// and the caller handles the children.
    /// </summary>
    protected internal void ReadFrom(XmlMarkupParser parser, XmlNode2 node, bool includeChildren)
    {
        elementName = node.GetName();
        XmlNode2 parent = node.GetParent();
        // Children of image and textinput (matched case-insensitively) get a prefixed name such as
        // image/url. RssChannel's accessors and the skip test in the writers rely on that form.
        if (parent != null && parent.GetName().ToLower().Equals("image"))
        {
            elementName = "image/" + elementName;
        }
        else if (parent != null && parent.GetName().ToLower().Equals("textinput"))
        {
            elementName = "textInput/" + elementName;
        }

        attributeList = node.namespaces;
        XmlNode2 source = node;
        // When children are included, the buffer is sized from the span between the node's marker
        // and index; otherwise 16 is only a starting capacity.
        int capacity = 16;
        if (includeChildren)
        {
            capacity = source.marker - source.index;
        }

        TextBuffer2 buffer = new TextBuffer2(capacity);
        buffer.Append(source.text.ToString());
        if (includeChildren)
        {
            for (XmlNode2 child = source.GetFirstChild(); child != null; child = child.GetNextSibling())
            {
                buffer.Append(parser.GetBufferRange(child.sourceOffset, child.sourceLength));
            }
        }

        elementValue = buffer.ToString();
    }

    /// <summary>
    /// Counts direct children whose name equals childName exactly and returns the count as text,
    /// for example 2 for two category children. RssFeed's GetPropertyCount request uses this form.
    /// </summary>
    public string CountChildren(string childName)
    {
        int count = 0;
        for (int index = 0; index < Size(); index++)
        {
            if (GetChild(index).GetName().Equals(childName))
            {
                count++;
            }
        }

        return count + "";
    }

    /// <summary>
    /// The path is split at '@': category@domain reads the domain attribute of the matching
    /// category child, while title reads that child's value. A missing child yields an empty
    /// string, but a missing attribute yields null from GetAttribute.
    /// </summary>
    public string GetChildValue(string path)
    {
        string[] parts = StringUtil2.SplitNonEmpty(path, "@");
        RssElement child = FindChild(parts[0]);
        if (child == null)
        {
            return "";
        }

        if (parts.Length > 1)
        {
            return child.GetAttribute(parts[1]);
        }

        return child.GetValue();
    }

    /// <summary>
    /// Resolves the path like GetChildValue, but when FindChild finds nothing it creates a child
    /// named by the part before '@'. It then sets that child's value or attribute. Only this
    /// element's hasChanges is raised, not the child's.
    /// </summary>
    public void SetChildValue(string path, string value)
    {
        string[] parts = StringUtil2.SplitNonEmpty(path, "@");
        RssElement child = FindChild(parts[0]);
        if (child == null)
        {
            child = new RssElement(parts[0], "");
            Add(child);
        }

        if (parts.Length > 1)
        {
            child.SetAttribute(parts[1], value);
        }
        else
        {
            child.SetValue(value);
        }

        hasChanges = true;
    }

    public string GetName()
    {
        return elementName;
    }

    public string GetValue()
    {
        return elementValue;
    }

    public void SetValue(string value)
    {
        elementValue = value;
    }

    /// <summary>
    /// Returns null, not an empty string, when no attribute has this local name; RssFeed.SendLine
    /// relies on that to report an invalid attribute.
    /// </summary>
    public string GetAttribute(string attributeName)
    {
        XmlAttribute2 attribute = this.FindAttribute(attributeName);
        if (attribute == null)
        {
            return null;
        }

        return attribute.value;
    }

    /// <summary>
    /// Linear search by local name that returns the first match, so when names are duplicated the
    /// later attributes are never found.
    /// </summary>
    private XmlAttribute2 FindAttribute(string attributeName)
    {
        for (int index = 0; index < attributeList.Size(); index++)
        {
            if (((XmlAttribute2)attributeList.Get(index)).GetLocalName().Equals(attributeName))
            {
                return (XmlAttribute2)attributeList.Get(index);
            }
        }

        return null;
    }

    /// <summary>
    /// When no attribute matches, a new one is added with only its name set. An existing attribute
    /// keeps its prefix and only its value changes.
    /// </summary>
    public void SetAttribute(string attributeName, string attributeValue)
    {
        XmlAttribute2 attribute = this.FindAttribute(attributeName);
        if (attribute == null)
        {
            attributeList.Add((attribute = new XmlAttribute2()));
            attribute.name = attributeName;
        }
        attribute.value = attributeValue;
    }

    public RssElement GetChild(int index)
    {
        return (RssElement)Get(index);
    }

    /// <summary>
    /// Returns the first child whose name equals name. Failing that, a bracketed path picks a child
    /// by offset. With children title, category, category and the name category[1], index 1 is the
    /// first child whose name is a prefix of the path, so the child at 1 + 1 = 2, the second
    /// category, is returned. category[0] returns the first one. Returns null when neither way
    /// matches.
    /// </summary>
    public RssElement FindChild(string name)
    {
        for (int index = 0; index < Size(); index++)
        {
            RssElement child = GetChild(index);
            if (child.GetName().Equals(name))
            {
                return child;
            }
            else if (name.StartsWith(child.GetName()) && name.EndsWith("]"))
            {
                // The text between '[' and the final character is parsed with int.Parse, which
                // throws FormatException when it is not a number.
                return GetChild(index + int.Parse(StringUtil2.Substring(name, name.IndexOf("[") + 1, name.Length - 1)));
            }
        }

        return null;
    }

    /// <summary>
    /// Writes the opening of the tag and the attributes. It ends with '&gt;' when there is inline
    /// text, '&gt;' plus CRLF when only children follow, or a self-closing '/&gt;' plus CRLF when
    /// there is neither. WriteEndTag applies the same HasContent test to match.
    /// </summary>
    public void WriteStartTag(TextBuffer2 output)
    {
        // Image and textInput fields are written by RssChannel.WriteImage and WriteTextInput, so
        // the generic writers skip them. The image test is case-sensitive; the textinput test is
        // not.
        if (elementName.StartsWith("image/") || elementName.ToLower().StartsWith("textinput/"))
        {
            return;
        }

        output.Append("<" + elementName);
        WriteAttributes(output);
        if (this.HasContent())
        {
            output.Append(elementValue.Length > 0 ? ">" : ">\r\n");
        }
        else
        {
            output.Append("/>\r\n");
        }
    }

    /// <summary>
    /// An element with children but an empty value still counts as having content.
    /// </summary>
    public bool HasContent()
    {
        return elementValue.Length > 0 || Size() > 0;
    }

    /// <summary>
    /// Each attribute is written as a space, an optional prefix with ':', and then name="value".
    /// The value is escaped for attribute use, so double quotes become &amp;quot;.
    /// </summary>
    public void WriteAttributes(TextBuffer2 output)
    {
        for (int index = 0; index < attributeList.Size(); index++)
        {
            XmlAttribute2 attribute = (XmlAttribute2)attributeList.Get(index);
            output.Append(" ");
            if (attribute.prefix.Length > 0)
            {
                output.Append(attribute.prefix + ":");
            }

            output.Append(attribute.name + "=\"" + Escape(attribute.value, true) + "\"");
        }
    }

    /// <summary>
    /// Writes the closing tag and CRLF only when HasContent is true; otherwise WriteStartTag has
    /// already closed the element with the self-closing form.
    /// </summary>
    public void WriteEndTag(TextBuffer2 output)
    {
        if (elementName.StartsWith("image/") || elementName.ToLower().StartsWith("textinput/"))
        {
            return;
        }

        if (this.HasContent())
        {
            output.Append("</" + elementName + ">\r\n");
        }
    }

    /// <summary>
    /// Returns only the value and the serialised children, without this element's own tags.
    /// </summary>
    public string ToXmlString()
    {
        TextBuffer2 output = new TextBuffer2();
        this.WriteContent(output);
        return output.ToString();
    }

    /// <summary>
    /// The value is escaped only at indent 0. Each child is then given this element's indent before
    /// being written in full, so the setting on the outermost element applies to the whole subtree.
    /// </summary>
    public virtual void WriteContent(TextBuffer2 output)
    {
        if (elementName.StartsWith("image/") || elementName.ToLower().StartsWith("textinput/"))
        {
            return;
        }

        if (HasContent())
        {
            output.Append(indentLevel == 0 ? Escape(elementValue, false) : elementValue);
            for (int index = 0; index < Size(); index++)
            {
                GetChild(index).SetIndent(indentLevel);
                GetChild(index).WriteElement(output);
            }
        }
    }

    public int GetIndent()
    {
        return indentLevel;
    }

    public void SetIndent(int value)
    {
        indentLevel = value;
    }

    /// <summary>
    /// Replaces &lt;, &gt; and &amp; with entities, and double quotes only when inAttribute is
    /// true. Every other character, including whitespace and apostrophes, is copied unchanged. For
    /// example, a&lt;b &amp; "c" in text content becomes a&amp;lt;b &amp;amp; "c".
    /// </summary>
    private static string Escape(string text, bool inAttribute)
    {
        TextBuffer2 output = new TextBuffer2();
        for (int index = 0; index < text.Length; index++)
        {
            char current = text[index];
            switch (current)
            {
                case '<':
                    output.Append("&lt;");
                    continue;
                case '>':
                    output.Append("&gt;");
                    continue;
                case '&':
                    output.Append("&amp;");
                    continue;
                case '"':
                    if (inAttribute)
                    {
                        output.Append("&quot;");
                    }
                    else
                    {
                        output.Append(current);
                    }

                    continue;
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    output.Append(current);
                    continue;
            }

            output.Append(current);
        }

        return output.ToString();
    }

    /// <summary>
    /// The three parts are written in order and only then is hasChanges cleared, so an exception
    /// while writing leaves the element marked as changed.
    /// </summary>
    public void WriteElement(TextBuffer2 output)
    {
        WriteStartTag(output);
        WriteContent(output);
        WriteEndTag(output);
        hasChanges = false;
    }

    /// <summary>
    /// Empties the children, attributes and value. The name is cleared only for item elements, so a
    /// reset channel keeps its name. RssChannel.Reset calls this and then adds its default
    /// children.
    /// </summary>
    public virtual void Reset()
    {
        Clear();
        attributeList.Clear();
        childList.Clear();
        if (elementName.Equals("item"))
        {
            elementName = "";
        }

        elementValue = "";
        hasChanges = false;
    }

    public override object Clone()
    {
        return base.Clone();
    }
}

  /// <summary>
  /// The channel element, always created with the name channel. Its getters and setters map to
  /// child paths through GetChildValue and SetChildValue. Image and textInput fields use the slash
  /// names that ReadFrom gives to nested children.
  /// </summary>
  internal sealed class RssChannel : RssElement
{
    private const string CategoryKey = "category";


    private const string CategoryDomainKey = "category@domain";


    private const string CopyrightKey = "copyright";


    private const string DescriptionKey = "description";


    private const string DocsKey = "docs";


    private const string GeneratorKey = "generator";


    private const string ImageDescriptionKey = "image/description";


    private const string ImageHeightKey = "image/height";


    private const string ImageLinkKey = "image/link";


    private const string ImageTitleKey = "image/title";


    private const string ImageUrlKey = "image/url";


    private const string ImageWidthKey = "image/width";


    private const string LanguageKey = "language";


    private const string LastBuildDateKey = "lastBuildDate";


    private const string LinkKey = "link";


    private const string ManagingEditorKey = "managingEditor";


    private const string PubDateKey = "pubDate";


    private const string SkipDaysKey = "skipDays";


    private const string SkipHoursKey = "skipHours";


    private const string TextInputDescriptionKey = "textInput/description";


    private const string TextInputLinkKey = "textInput/link";


    private const string TextInputNameKey = "textInput/name";


    private const string TextInputTitleKey = "textInput/title";


    private const string TitleKey = "title";


    private const string TtlKey = "ttl";


    private const string WebMasterKey = "webMaster";

    public RssChannel() : this("", "")
    {
    }

    /// <summary>
    /// Reset runs first because it clears the children and hasChanges. The flag is raised again
    /// after it, and the title and description children are then added.
    /// </summary>
    public RssChannel(string title, string description)
        : base("channel", "")
    {
        Reset();
        hasChanges = true;
        SetTitle(title);
        SetDescription(description);
    }

    /// <summary>
    /// After the base reset, the generator child is set to a fixed component label and docs to a
    /// fixed address, so every reset channel starts with these two children. The call named
    /// CountChildren resolves to this class's void overload, which is the generator setter.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        CountChildren("IP*Works! Version 8.0 RSS Component");
        SetDocs("http://backend.userland.com/rss2");
    }

    public string GetCategory()
    {
        return GetChildValue("category");
    }

    public string GetCategoryDomain()
    {
        return GetChildValue("category@domain");
    }

    public string GetCopyright()
    {
        return GetChildValue("copyright");
    }

    /// <summary>
    /// Returns the description child value. It hides RssElement.ToXmlString, so calls through an
    /// RssElement reference still get the serialised content.
    /// </summary>
    public string ToXmlString()
    {
        return GetChildValue("description");
    }

    /// <summary>
    /// Returns the docs child value. RssElement code such as WriteStartTag and WriteEndTag still
    /// calls the inherited HasContent.
    /// </summary>
    public string HasContent()
    {
        return GetChildValue("docs");
    }

    public string GetGenerator()
    {
        return GetChildValue("generator");
    }

    /// <summary>
    /// Returns the image/description child value and hides the inherited GetName. RssElement
    /// members and calls through RssElement references still see the element's own name.
    /// </summary>
    public string GetName()
    {
        return GetChildValue("image/description");
    }

    public string GetImageHeight()
    {
        return GetChildValue("image/height");
    }

    public string GetImageLink()
    {
        return GetChildValue("image/link");
    }

    public string GetImageTitle()
    {
        return GetChildValue("image/title");
    }

    public string GetImageUrl()
    {
        return GetChildValue("image/url");
    }

    /// <summary>
    /// Returns the image/width child value as text, hiding the inherited GetIndent that returns an
    /// int.
    /// </summary>
    public string GetIndent()
    {
        return GetChildValue("image/width");
    }

    public string GetLanguage()
    {
        return GetChildValue("language");
    }

    public string GetLastBuildDate()
    {
        return GetChildValue("lastBuildDate");
    }

    public string GetLink()
    {
        return GetChildValue("link");
    }

    public string GetManagingEditor()
    {
        return GetChildValue("managingEditor");
    }

    public string GetPubDate()
    {
        return GetChildValue("pubDate");
    }

    public string GetSkipDays()
    {
        return GetChildValue("skipDays");
    }

    public string GetSkipHours()
    {
        return GetChildValue("skipHours");
    }

    public string GetTextInputDescription()
    {
        return GetChildValue("textInput/description");
    }

    public string GetTextInputLink()
    {
        return GetChildValue("textInput/link");
    }

    public string GetTextInputName()
    {
        return GetChildValue("textInput/name");
    }

    public string GetTextInputTitle()
    {
        return GetChildValue("textInput/title");
    }

    public string GetTitle()
    {
        return GetChildValue("title");
    }

    public string GetTtl()
    {
        return GetChildValue("ttl");
    }

    public string GetWebMaster()
    {
        return GetChildValue("webMaster");
    }

    public void SetCategory(string value)
    {
        SetChildValue("category", value);
    }

    public void SetCategoryDomain(string value)
    {
        SetChildValue("category@domain", value);
    }

    public void SetCopyright(string value)
    {
        SetChildValue("copyright", value);
    }

    public void SetDescription(string value)
    {
        SetChildValue("description", value);
    }

    public void SetDocs(string value)
    {
        SetChildValue("docs", value);
    }

    /// <summary>
    /// Sets the generator child. It hides RssElement.CountChildren, so on an RssChannel-typed
    /// reference this call writes instead of counting. RssFeed.CountProperty goes through an
    /// RssElement reference and still counts.
    /// </summary>
    public void CountChildren(string value)
    {
        SetChildValue("generator", value);
    }

    public void SetImageDescription(string value)
    {
        SetChildValue("image/description", value);
    }

    public void SetImageHeight(string value)
    {
        SetChildValue("image/height", value);
    }

    public void SetImageLink(string value)
    {
        SetChildValue("image/link", value);
    }

    public void SetImageTitle(string value)
    {
        SetChildValue("image/title", value);
    }

    public void SetImageUrl(string value)
    {
        SetChildValue("image/url", value);
    }

    public void SetImageWidth(string value)
    {
        SetChildValue("image/width", value);
    }

    public void SetLanguage(string value)
    {
        SetChildValue("language", value);
    }

    public void SetLastBuildDate(string value)
    {
        SetChildValue("lastBuildDate", value);
    }

    public void SetLink(string value)
    {
        SetChildValue("link", value);
    }

    public void SetManagingEditor(string value)
    {
        SetChildValue("managingEditor", value);
    }

    public void SetPubDate(string value)
    {
        SetChildValue("pubDate", value);
    }

    public void SetSkipDays(string value)
    {
        SetChildValue("skipDays", value);
    }

    public void SetSkipHours(string value)
    {
        SetChildValue("skipHours", value);
    }

    public void SetTextInputDescription(string value)
    {
        SetChildValue("textInput/description", value);
    }

    public void SetTextInputLink(string value)
    {
        SetChildValue("textInput/link", value);
    }

    public void SetTextInputName(string value)
    {
        SetChildValue("textInput/name", value);
    }

    public void SetTextInputTitle(string value)
    {
        SetChildValue("textInput/title", value);
    }

    public void SetTitle(string value)
    {
        SetChildValue("title", value);
    }

    public void SetTtl(string value)
    {
        SetChildValue("ttl", value);
    }

    public void SetWebMaster(string value)
    {
        SetChildValue("webMaster", value);
    }

    /// <summary>
    /// Writes an image block only when title, url and link are all non-empty, and adds description,
    /// height and width when they are present. Values are written as stored. GetName and GetIndent
    /// here are this class's versions, which read image/description and image/width.
    /// </summary>
    public void WriteImage(TextBuffer2 output)
    {
        if (GetImageTitle().Length == 0 || GetImageUrl().Length == 0 || GetImageLink().Length == 0)
        {
            return;
        }

        output.Append("<image>\r\n<title>" + GetImageTitle() + "</title>\r\n");
        output.Append("<url>" + GetImageUrl() + "</url>\r\n");
        output.Append("<link>" + GetImageLink() + "</link>\r\n");
        if (GetName().Length > 0)
        {
            output.Append("<description>" + GetName() + "</description>\r\n");
        }

        if (GetImageHeight().Length > 0)
        {
            output.Append("<height>" + GetImageHeight() + "</height>\r\n");
        }

        if (GetIndent().Length > 0)
        {
            output.Append("<width>" + GetIndent() + "</width>\r\n");
        }

        output.Append("</image>\r\n");
    }

    /// <summary>
    /// Writes the text input block only when all four fields are non-empty, under the lowercase tag
    /// textinput, with values written as stored.
    /// </summary>
    public void WriteTextInput(TextBuffer2 output)
    {
        if (GetTextInputDescription().Length == 0 || GetTextInputLink().Length == 0 || GetTextInputName().Length == 0 || GetTextInputTitle().Length == 0)
        {
            return;
        }

        output.Append("<textinput>\r\n<description>" + GetTextInputDescription() + "</description>\r\n");
        output.Append("<link>" + GetTextInputLink() + "</link>\r\n");
        output.Append("<name>" + GetTextInputName() + "</name>\r\n");
        output.Append("<title>" + GetTextInputTitle() + "</title>\r\n</textinput>\r\n");
    }

    /// <summary>
    /// Builds a fresh channel, removes the children its constructor added, and then copies each
    /// child. Children that implement ICloneable are cloned; the rest are shared. The copy's name
    /// and attributes are those of a new channel, and its constructor sets hasChanges.
    /// </summary>
    public override object Clone()
    {
        RssChannel copy = new RssChannel();
        copy.Clear();
        for (int index = 0; index < Size(); index++)
        {
            if (Get(index) is ICloneable)
            {
                copy.Add(((RssElement)Get(index)).Clone());
            }
            else
            {
                copy.Add(Get(index));
            }
        }

        return copy;
    }
}
}
