/*
 * Holds one RSS document as raw bytes in content, plus a parsed model made of a channel, a list of
 * items and namespace declarations. Loading from a string, a file or LoadRss fills content, and
 * ParseContent rebuilds the model through XmlMarkupParser; a plain HTTP fetch or post only
 * replaces content. Property paths such as item[2]/title or channel/image/url are resolved by
 * SplitPropertyPath and ResolveElement for reads, writes and counts. Edits raise the modified flag
 * or an item's hasChanges, and only then does ToXmlString run BuildXml. Transport and parser
 * notifications are forwarded to the owner when it supplied an event handler.
 */
#pragma warning disable 1591
#define WHIDBEY


using System;
using System.IO;


using sm190b;
using sm190c;
namespace App.Messaging
{
/// <summary>
///   Parses and builds RSS feeds.
/// </summary>
  internal sealed class RssFeed : HttpRequester2, OutlineListener, IHtmlEventSink
{
    /// <summary>
    /// Error codes thrown in this class are 230 for an invalid version or Atom content, 232 for an
    /// index outside a list, and 233 for an unknown property or attribute name.
    /// </summary>
    public const int RssVersionErrorCode = 230;


    public const int AlternateErrorCode = 231;


    public const int IndexErrorCode = 232;


    public const int PropertyErrorCode = 233;


    private const int ErrorCodeBase = 230;

    /// <summary>
    /// Leading marker that ParseContent removes from the decoded text before it is parsed.
    /// </summary>
    private const string ContentPrefix = "ȹƇƑ";



    private const int StatusNone = 0;


    private const int StatusRead = 1;


    private const int StatusWritten = 2;



    public const int ValueNone = 0;


    public const int ValueSingle = 1;


    public const int ValueMulti = 2;


    public const int ValueRepeatable = 4;



    private const int VersionNone = 0;


    private const int Version091 = 1;


    private const int Version092 = 2;


    private const int Version20 = 3;



    /// <summary>
    /// Indexed by version number. BuildXml writes versionNames[version] as the version attribute,
    /// and ParseContent maps the attribute text back, so 0.92 gives 2 and 2.0 gives 3. Version 0
    /// writes no attribute.
    /// </summary>
    private static string[] versionNames = new string[] { "", "0.91", "0.92", "2.0" };

    private static int[] versionFlags = new int[]
    {
        0, 1, 2, 4
    };

    /// <summary>
    /// Channel field rules keyed by child path, filled by the static constructor.
    /// </summary>
    private static CloneableDictionary channelRules = new CloneableDictionary();
    private static CloneableDictionary channelExtensions = new CloneableDictionary();

    private static CloneableDictionary itemExtensions = new CloneableDictionary();
    /// <summary>
    /// Item field rules keyed by child path, filled by the static constructor.
    /// </summary>
    private static CloneableDictionary itemRules = new CloneableDictionary();

    static RssFeed()
    {

        Platform.SetValue
        (
            channelRules,
            "title",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "link",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "description",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "language",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "copyright",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "managingEditor",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "webMaster",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "pubDate",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "lastBuildDate",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "docs",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "ttl",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "generator",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "rating",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "skipHours",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "skipDays",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "category",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "cloud",
            new RssFieldRule(2, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "image/description",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "image/url",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "image/title",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "image/link",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "image/width",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "image/height",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            channelRules,
            "textInput/title",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "textInput/description",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "textInput/name",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            channelRules,
            "textInput/link",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            itemRules,
            "title",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            itemRules,
            "description",
            new RssFieldRule(1, 1)
        );

        Platform.SetValue
        (
            itemRules,
            "link",
            new RssFieldRule(1, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "author",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "comments",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "pubDate",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "source",
            new RssFieldRule(2, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "category",
            new RssFieldRule(2, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "guid",
            new RssFieldRule(4, 0)
        );

        Platform.SetValue
        (
            itemRules,
            "enclosure",
            new RssFieldRule(2, 0)
        );
    }


    private RssChannel channel = new RssChannel();


    private ObjectList namespaces = new ObjectList();


    private ObjectList items = new ObjectList();


    /// <summary>
    /// Upper limit on items kept while parsing: -1 keeps all and 0 keeps none. A change affects
    /// only the next parse, and items already loaded stay.
    /// </summary>
    private int maxItems = -1;


    /// <summary>
    /// When non-empty, BuildXml writes this in place of the default XML declaration. It is set
    /// through the XMLProlog request or built up by OnDocType during parsing.
    /// </summary>
    private string xmlProlog = "";


    /// <summary>
    /// Bytes of the last loaded, received or built document; ToXmlString decodes this.
    /// </summary>
    private byte[] content = AuthenticatorSettings.EmptyBytes;


    private int version;


    /// <summary>
    /// Raised by feed-level edits and cleared at the end of BuildXml and ParseContent. Item edits
    /// are tracked by each item's hasChanges instead.
    /// </summary>
    private bool modified;

    private XmlMarkupParser parser;

    private OpmlReader reader;


    /// <summary>
    /// When true, LoadRss rejects responses whose content type is the Atom type.
    /// </summary>
    private bool checkContentType = true;

    private myK events;

    /// <summary>
    /// SetValueFormat accepts only 0 or 1. BuildXml copies the value into each changed item's
    /// indent, and RssElement.WriteContent escapes only at indent 0. So 0 writes item text escaped
    /// and 1 writes it as stored.
    /// </summary>
    public int ValueFormat;

    public const int RawFormat = 0;


    public const int NumericFormat = 1;


    public RssFeed(object owner, object context) : base(owner, context)
    {
        // The owner becomes the event target only when it is a myK; otherwise notifications are
        // dropped.
        if (owner is myK)
        {
            events = (myK)owner;
        }

        this.SetTransferLimit(0L);
        parser = new XmlMarkupParser(this, context);
        ArticleFormatter.v("UTF-8");
        reader = new OpmlReader(this, context);
        // Any CodedException from the initial reset is discarded so construction still completes.
        try
        {
            Reinitialize();
        }
        catch (CodedException)
        {
        }
    }


    public override void Dispose(bool disposing)
    {
        // Disposes the parser and the reader before the base part.
        if (parser != null)
        {
            parser.Dispose();
        }

        if (reader != null)
        {
            reader.Dispose();
        }

        base.Dispose(disposing);
    }

    public void ParseString(string text)
    {
        // Replaces content with the text's bytes and parses them at once.
        content = StringUtil2.GetLatin1Bytes(text);
        ParseContent();
    }

    /// <summary>If RSS body text is set, this property contains the RSS body text.</summary>
    public string ToXmlString()
    {
        // Content is rebuilt only when HasPendingChanges reports an edit. If BuildXml throws a
        // CodedException, content is replaced by the error text, and that text is what gets
        // returned.
        if (this.HasPendingChanges())
        {
            try
            {
                this.BuildXml();
            }
            catch (CodedException error)
            {
                content = StringUtil2.GetLatin1Bytes(error.GetText());
            }
        }

        return ArticleFormatter.GetString(content);
    }

    private bool HasPendingChanges()
    {
        // True when the feed flag is set or any item has hasChanges set; items are checked in
        // order, stopping at the first set flag.
        if (modified)
        {
            return true;
        }

        for (int index = 0; index < items.Size(); index++)
        {
            if (((RssElement)GetItem(index)).hasChanges)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Specifies the which RSS format version this object will represent.</summary>
    public void SetVersion(int value)
    {
        // Accepted values are 0 to 3, the indexes of versionNames; 0 means no version attribute.
        if (value < 0 || value > 3)
        {
            throw new CodedException(230, "Invalid RSS version.");
        }

        version = value;
        modified = true;
    }

    /// <summary>Specifies the which RSS format version this object will represent.</summary>
    public int GetVersion()
    {
        return version;
    }

    public XmlAttribute GetNamespaceDeclaration(int index)
    {
        EnsureNamespaceAt(index);
        return (XmlAttribute)namespaces.Get(index);
    }

    internal void EnsureNamespaceAt(int index)
    {
        // Throws code 232 for an index outside the list and fills an empty slot with a new
        // XmlAttribute, so GetNamespaceDeclaration gets an object for any valid index.
        if (index < 0 || index >= namespaces.Size())
        {
            throw new CodedException(232, "Invalid array index.");
        }

        if (namespaces.Get(index) == null)
        {
            namespaces.Put(new XmlAttribute(), index);
        }
    }

    public ObjectList GetNamespaces()
    {
        return namespaces;
    }

    /// <summary>Returns the Channel object.</summary>
    public RssChannel GetChannel()
    {
        return this.channel;
    }

    public void SetChannel(RssChannel value)
    {
        // Replaces the channel without raising modified.
        this.channel = value;
    }

    public ObjectList GetItems()
    {
        return items;
    }

    public int GetItemCount()
    {
        return items.Size();
    }

    private void CheckItemIndex(int index)
    {
        if (index < 0 || index >= items.Size())
        {
            throw new CodedException(232, "Invalid array index.");
        }
    }

    private FeedItem GetItem(int index)
    {
        // Validates the index with code 232 before the cast.
        CheckItemIndex(index);
        return (FeedItem)items.Get(index);
    }

    /// <summary>Specifies the way the Value property is formated.</summary>
    public void SetValueFormat(int value)
    {
        // Anything other than 0 or 1 throws code 202 and leaves the current format unchanged.
        if (value == 0 || value == 1)
        {
            ValueFormat = value;
            return;
        }

        throw new CodedException(202, "Invalid value for ValueFormat.");
    }

    /// <summary>Specifies the way the Value property is formated.</summary>
    public int GetValueFormat()
    {
        return ValueFormat;
    }

    /// <summary>
    /// Handles named configuration requests. A read returns the value as text; a write applies it
    /// and returns an empty string. Names not handled here go to the base class.
    /// </summary>
    protected internal override string GetContentText(ConfigRequest request)
    {
        if (request.IsNamed("ValueFormat"))
        {
            if (request.IsRead())
            {
                return GetValueFormat() + "";
            }

            SetValueFormat(request.GetInt());

            return "";
        }

        if (request.IsNamed("GetPropertyCount"))
        {
            // Read-only. The request value is a property path, for example item[1]/category, and
            // the child count comes back as text.
            return CountProperty(request.GetValue());
        }

        if (request.IsNamed("MaxItems"))
        {
            if (request.IsRead())
            {
                return maxItems + "";
            }

            // A new limit does not trim items already loaded.
            maxItems = request.GetInt();

            return "";
        }

        if (request.IsNamed("XMLProlog"))
        {
            if (request.IsRead())
            {
                return xmlProlog;
            }

            xmlProlog = request.GetRawValue();
            // Marks the feed modified so the next ToXmlString rebuilds with the new prolog.
            modified = true;

            return "";
        }

        if (request.IsNamed("ItemAdditionalData"))
        {
            // Write-only. The raw value goes to the item at the request index, and an index
            // outside the list is ignored. A read of this name falls through to the base class.
            if (!request.IsRead())
            {
                int itemIndex = request.GetIndex();
                if (itemIndex >= 0 && itemIndex < items.Size())
                {
                    ((FeedItem)items.Get(itemIndex)).SetTrailer(request.GetRawValue());
                }

                return "";
            }
        }

        if (request.IsNamed("CheckContentType"))
        {
            if (request.IsRead())
            {
                return checkContentType.ToString() ?? "";
            }

            checkContentType = request.GetBool();

            return "";
        }

        return base.GetContentText(request);
    }

    private string CountProperty(string path)
    {
        // Counts the children named by the path under its element, so item[2]/category counts the
        // category children of the second item. The call goes through an RssElement reference, so
        // it reaches the counting CountChildren even for the channel.
        string[] parts = SplitPropertyPath(path);
        return ResolveElement(parts[0]).CountChildren(parts[1]);
    }

    private string[] SplitPropertyPath(string path)
    {
        // Splits a path into element, child and attribute parts. item[1]/enclosure@url gives
        // item[1], enclosure and url, while title gives channel, title and an empty attribute.
        // Only the first slash separates the element, so channel/image/url keeps image/url as the
        // child name.
        string[] parts = new string[3];
        int position = path.IndexOf("/");
        // With no slash, or a slash at position 0, the element is channel and the whole path,
        // including any leading slash, becomes the child part.
        if (position <= 0)
        {
            parts[0] = "channel";
            position = 0;
        }
        else if (position > 0)
        {
            parts[0] = StringUtil2.Substring(path, 0, position);
            path = StringUtil2.Substring(path, position + 1);
        }

        position = path.IndexOf("@");
        if (position < 0)
        {
            parts[1] = path;
            parts[2] = "";
        }
        else
        {
            parts[1] = StringUtil2.Substring(path, 0, position);
            parts[2] = StringUtil2.Substring(path, position + 1);
        }

        return parts;
    }

    public string SendLine(string path)
    {
        // Paths starting with image or textinput, in any case, get channel/ in front, because
        // their own first slash would otherwise be taken as the element separator. Throws code 233
        // when the child or the requested attribute does not exist.
        if (path.ToLower().StartsWith("image") || path.ToLower().StartsWith("textinput"))
        {
            path = "channel/" + path;
        }

        string[] parts = SplitPropertyPath(path);
        RssElement element = ResolveElement(parts[0]).FindChild(parts[1]);
        if (element == null)
        {
            throw new CodedException(233, "Invalid property name (" + path + ").");
        }

        if (parts[2].Length > 0)
        {
            string attributeValue = element.GetAttribute(parts[2]);
            if (attributeValue == null)
            {
                throw new CodedException(233, "Invalid attribute name (" + path + ").");
            }

            return attributeValue;
        }

        return element.GetValue();
    }

    public void SetProperty(string path, string value)
    {
        // Resolves the path as SendLine does. Unlike SetChildValue, it does not create a missing
        // child and throws code 233 instead; a missing attribute on an existing child is created
        // by SetAttribute.
        if (path.ToLower().StartsWith("image") || path.ToLower().StartsWith("textinput"))
        {
            path = "channel/" + path;
        }

        string[] parts = SplitPropertyPath(path);
        RssElement element = ResolveElement(parts[0]).FindChild(parts[1]);
        if (element == null)
        {
            throw new CodedException(233, "Invalid property name (" + path + ").");
        }

        if (parts[2].Length > 0)
        {
            element.SetAttribute(parts[2], value);
        }
        else
        {
            element.SetValue(value);
        }

        modified = true;
    }

    public void LoadXmlText(string url)
    {
        // Fetches url through the inherited Get and keeps the response body as content without
        // parsing it, so the model stays as it was until ParseContent runs.
        Get(url);
        content = StringUtil2.CloneBytes(this.GetResponseBody());
    }

    public void MergeXml(string url)
    {
        // Sends the current document, rebuilt first if edits are pending, through the inherited
        // Put. The response body is kept as content without being parsed.
        SetPostData(ArticleFormatter.GetBytes(this.ToXmlString()));
        base.Put(url);
        content = StringUtil2.CloneBytes(this.GetResponseBody());
    }

    public void LoadRss(string url)
    {
        LoadXmlText(url);
        // The content-type check runs after the body has been stored, so a rejected Atom response
        // still replaces content while the parsed model is left as it was.
        if (checkContentType && StringUtil2.EqualsIgnoreCase(GetResponseContentType(), "application/atom+xml"))
        {
            throw new CodedException(230, "Cannot parse Atom data.");
        }

        ParseContent();
    }

    public void PrependItem(string title)
    {
        InsertItem(0, title, "", "");
    }

    /// <summary>Allows you to manually add values to the RSS document.</summary>
    public void PrependItemDetailed(string title, string description, string link)
    {
        InsertItem(0, title, description, link);
    }

    public void InsertItem(int index, string title, string description, string link)
    {
        // An empty list accepts any non-negative index; otherwise the index must be below
        // ItemCount. For example, with 3 items indexes 0 to 2 pass and 3 throws code 202.
        if (index < 0 || GetItemCount() > 0 && index >= GetItemCount())
        {
            throw new CodedException(202, "Index must be between 0 and ItemCount.");
        }

        items.Insert(new FeedItem(title, description, link), index);
        modified = true;
    }

    public void RemoveItem(int index)
    {
        CheckItemIndex(index);
        items.RemoveAt(index);
    }

    public void AddNamespace(string prefix, string uri)
    {
        // Appends without checking for an existing prefix; SetNamespace updates an existing one
        // instead.
        namespaces.Add(new XmlAttribute(uri, prefix));
        modified = true;
    }

    internal int FindNamespaceIndex(string prefix)
    {
        for (int index = 0; index < namespaces.Size(); index++)
        {
            if (GetNamespaceDeclaration(index).GetName().Equals(prefix))
            {
                return index;
            }
        }

        return -1;
    }

    public void SetNamespace(string prefix, string uri)
    {
        // An empty prefix updates declaration 0 and throws code 232 when no declaration exists. A
        // known prefix is updated in place, and an unknown one is appended.
        if (prefix.Length == 0)
        {
            GetNamespaceDeclaration(0).SetValue(uri);
        }
        else
        {
            int index = 0;
            if ((index = FindNamespaceIndex(prefix)) >= 0)
            {
                GetNamespaceDeclaration(index).SetValue(uri);
            }
            else
            {
                AddNamespace(prefix, uri);
            }
        }

        modified = true;
    }

    public override void Reinitialize()
    {
        // Returns the feed to an empty state with version 3 and value format 0. The parser is
        // flushed and switched to building a document tree, which ParseContent reads through
        // DocumentRoot.
        this.channel.Reset();
        items.Clear();
        content = AuthenticatorSettings.EmptyBytes;
        version = 3;
        namespaces.Clear();
        parser.FlushDocument();
        parser.SetBuildDom(true);
        xmlProlog = "";
        modified = false;
        SetValueFormat(0);
        reader.GetIgnoreExtraChars();
    }

    public string ReadStorage(string path)
    {
        return reader.ReadText(path);
    }

    public void WriteStorage(string path)
    {
        reader.Load(path);
    }

    /// <summary>Loads an RSS document from fileName into RSSBody.</summary>
    public void LoadFromFile(string fileName)
    {
        // The file is read in 16384-byte chunks until a read returns 0 or less, and content is
        // replaced only after the whole file has been read. An IOException becomes code 305, and
        // errors while closing are ignored.
        ByteBuffer4 buffer = new ByteBuffer4();
        ByteStream input = null;
        try
        {
            input = new BufferedInput(new FileInputStream(fileName));
            byte[] chunk = new byte[16384];
            int count = 0;
            while ((count = input.ReadOrMinusOne(chunk, 0, chunk.Length)) > 0)
            {
                buffer.AppendRange(chunk, 0, count);
            }
        }
        catch (IOException)
        {
            throw new CodedException(305, "Can't read file \"" + fileName + "\".");
        }
        finally
        {
            if (input != null)
            {
                try
                {
                    input.Close();
                }
                catch (IOException)
                {
                }
            }
        }



        content = buffer.ToArray();
        ParseContent();
    }

    /// <summary>Saves RSS body to a fileName.</summary>
    public void SaveToFile(string fileName)
    {
        ByteStream output = null;
        try
        {
            // ToXmlString rebuilds the document first when edits are pending; a write failure
            // becomes code 304.
            output = new BufferedOutput(new FileOutputStream(fileName));
            output.WriteBytes(ArticleFormatter.GetBytes(this.ToXmlString()));
            return;
        }
        catch (IOException)
        {
            throw new CodedException(304, "Can't write to file \"" + fileName + "\".");
        }
        finally
        {
            if (output != null)
            {
                try
                {
                    output.Close();
                }
                catch (IOException)
                {
                }
            }
        }
    }

    private RssElement ResolveElement(string name)
    {
        // Maps an element name to the channel or to an item. item[n] is 1-based: for item[3] the
        // substring from position 5 up to the bracket is 3, and items.Get(2) is returned. Plain
        // item, or a missing closing bracket, throws code 232. Any other character after item, or
        // a name not starting with item, throws 233. Non-numeric text in the brackets makes
        // int.Parse throw FormatException.
        if (StringUtil2.EqualsIgnoreCase(name, "channel"))
        {
            return this.channel;
        }

        if (!name.ToLower().StartsWith("item"))
        {
            throw new CodedException(233, "Invalid property name (" + name + ").");
        }

        int position = -1;
        if (name.Length > 4)
        {
            if (name[4] != '[')
            {
                throw new CodedException(233, "Invalid property name (" + name + ").");
            }

            position = name.IndexOf("]", 4);
        }

        if (position > -1)
        {
            position = int.Parse(StringUtil2.Substring(name, 5, position)) - 1;
        }
        else
        {
            throw new CodedException(232, "Invalid array index.");
        }

        return (RssElement)items.Get(position);
    }

    private void BuildXml()
    {
        // Writes the prolog or the default declaration, the rss start tag with version and
        // namespace declarations, and then the channel's start tag and ordinary children. Image,
        // textInput and the items follow, and the channel end tag comes last so that all of them
        // sit inside the channel element.
        string versionAttribute = version != 0 ? "version=\"" + versionNames[version] + "\"" : "";

        // Fills the generator child with a fixed label only when it is empty.
        if (this.channel.GetGenerator().Equals("")) this.channel.CountChildren("IP*Works! Version 7.0 RSS Component");

        TextBuffer2 output = new TextBuffer2();

        if (xmlProlog != null && xmlProlog.Length > 0)
        {
            output.Append(xmlProlog);
            // A user-supplied prolog gets a trailing CRLF only when it lacks one.
            if (!xmlProlog.EndsWith("\r\n"))
                output.Append("\r\n");
        }
        else
            output.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");

        output.Append("<rss " + versionAttribute);
        for (int index = 0; index < namespaces.Size(); index++)
        {
            XmlAttribute declaration = GetNamespaceDeclaration(index);
            output.Append("");
            if (declaration.GetName().Length > 0)
            {
                output.Append(":");
                output.Append(declaration.GetName());
            }

            output.Append("=\"");
            output.Append(declaration.GetValue());
            output.Append("\"");
        }

        output.Append(">\r\n");
        this.channel.WriteStartTag(output);
        this.channel.WriteContent(output);
        this.channel.WriteImage(output);
        this.channel.WriteTextInput(output);
        for (int itemIndex = 0; itemIndex < items.Size(); itemIndex++)
        {
            // Changed items are written from the model with ValueFormat as their indent, which
            // also clears their hasChanges. Unchanged items emit the XML they stored.
            if (((RssElement)GetItem(itemIndex)).hasChanges)
            {
                ((RssElement)items.Get(itemIndex)).SetIndent(GetValueFormat());
                ((RssElement)items.Get(itemIndex)).WriteElement(output);
            }
            else
            {
                output.Append(GetItem(itemIndex).GetXml());
            }
        }

        this.channel.WriteEndTag(output);
        output.Append("");
        content = StringUtil2.GetLatin1Bytes(output.ToString());
        modified = false;
    }

    private void ParseContent()
    {
        // Before the model is reset, looks for an encoding declaration inside the XML declaration.
        // Afterwards it parses the text, reads the namespaces and version attribute, and walks the
        // document tree with ReadChildren.
        string text = ArticleFormatter.GetString(content);
        int prologStart = text.IndexOf("<?xml");
        int encodingStart = text.IndexOf("encoding=\"");
        // Skips the 10 characters of encoding=" so that encodingStart points at the name; a value
        // of -1 stays -1 when nothing is found. The name is used only when it starts before the
        // first > after <?xml.
        encodingStart = encodingStart > 0 ? encodingStart + 10 : encodingStart;
        if (prologStart >= 0 && encodingStart > 0 && encodingStart < text.IndexOf(">", prologStart))
        {
            // The text between the quotes, for example utf-8, is passed to ArticleFormatter, and
            // content is decoded again.
            string encoding = StringUtil2.Substring(text, encodingStart, text.IndexOf("\"", encodingStart));
            ArticleFormatter.v(encoding);
            text = ArticleFormatter.GetString(content);
        }

        // Reinitialize empties content, so the bytes are saved before it runs and restored
        // afterwards.
        byte[] saved = StringUtil2.CloneBytes(content);
        Reinitialize();
        content = saved;
        if (text != null && text.Length > 0)
        {
            if (text.StartsWith("ȹƇƑ"))
            {
                text = StringUtil2.Substring(text, "ȹƇƑ".Length);
            }

            parser.WriteText(text);
            // Version defaults to 3 and changes only when the version attribute text equals an
            // entry of versionNames.
            version = 3;
            parser.ValidateXPath("/");
            namespaces = parser.GetNamespaces();
            string versionText = parser.GetAttributeText("version");
            for (int index = 0; index < versionNames.Length; index++)
            {
                if (versionNames[index].Equals(versionText))
                {
                    version = index;
                }
            }

            // With a null parent, elements at this level other than channel, image, textInput and
            // item are built but not added anywhere.
            ReadChildren(null, parser.DocumentRoot);
        }

        modified = false;
    }

    /// <summary>
    /// Walks one level of the tree. channel is loaded into the feed's channel without its child
    /// markup and then walked. image and textInput are walked with the channel as parent, so their
    /// children become channel children named image/ and textInput/ plus the child name. An item
    /// becomes a FeedItem and is walked. Any other element stores its children's raw markup as its
    /// value and is not walked further.
    /// </summary>
    private void ReadChildren(RssElement parent, XmlNode2 node)
    {
        for (XmlNode2 child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
        {
            string name = child.GetName();
            RssElement element = null;
            if (StringUtil2.EqualsIgnoreCase(name, "channel"))
            {
                this.channel.ReadFrom(parser, child, false);
                ReadChildren(this.channel, child);
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "image"))
            {
                ReadChildren(this.channel, child);
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "textInput"))
            {
                ReadChildren(this.channel, child);
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "item"))
            {
                element = new FeedItem(parser, child, false);
                // With maxItems 2, a third item is still walked, but its object is not added to
                // items.
                if (maxItems == -1 || items.Size() < maxItems)
                {
                    items.Add(element);
                }

                ReadChildren(element, child);
            }
            else
            {
                element = new RssElement(parser, child, true);
                if (parent != null)
                {
                    parent.Add(element);
                }
            }
        }
    }

    public override void OnBound(int code, string description)
    {
        // Each override below passes its arguments on to the owner's handler when there is one;
        // otherwise the notification is dropped.
        if (events != null)
        {
            events.VR(code, description);
        }
    }

    public override void OnDeliverSm(string name, int code, string description, string extra)
    {
        if (events != null)
        {
            events.CG(name, code, description);
        }
    }

    public override void OnDisconnected(int code, string description)
    {
        if (events != null)
        {
            events.VD(code, description);
        }
    }

    public override void OnProgressStep(int step)
    {
        if (events != null)
        {
            events.Th(step);
        }
    }

    public override void OnChunk(int index, long position, byte[] data)
    {
        if (events != null)
        {
            events.DU(index, position, progressTrackers[index].j(position), data);
        }
    }

    public override void OnFinished(int code)
    {
        if (events != null)
        {
            events.TK(code);
        }
    }

    public override void OnStatus(int code, string description)
    {
        if (events != null)
        {
            events.Vn(code, description);
        }
    }

    public override void NotifyHeader(string field, string value)
    {
        if (events != null)
        {
            events.VC(field, value);
        }
    }

    public override void NotifyRedirect(string location, bool[] accept)
    {
        if (events != null)
        {
            events.Vm(location, accept);
        }
    }

    public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
        if (events != null)
        {
            events.RR(name, value, expires, domain, path, secure);
        }
    }

    public override void NotifyResponseStatus(string httpVersion, int statusCode, string description)
    {
        if (events != null)
        {
            events.Co(httpVersion, statusCode, description);
        }
    }

    public override void NotifyDebug(int level, string message, string detail)
    {
        if (events != null)
        {
            events.Ce(level, message, detail);
        }
    }

    public void NotifyUnknown(string name, string value)
    {
        if (events != null)
        {
            events.VI(name, value);
        }
    }

    public void NotifyElement(int kind, string name, string value, string prefix, string uri, string namespaceName, string localName, string qualifiedName, string attributes, string extra)
    {
        if (events != null)
        {
            events.R(kind, name, value, prefix, uri, namespaceName, localName, qualifiedName, attributes, extra);
        }
    }

    public void OnText(string text)
    {
    }

    public void OnPrefixEnd(string text)
    {
    }

    public void OnStartElement(string name, string publicId, string systemId, bool flag)
    {
    }

    public void OnAttributeValue(string text)
    {
    }

    public void OnEntityReference(string name, string[] values)
    {
    }

    public void OnComment(string text)
    {
    }

    public void OnWhitespace(string text)
    {
    }

    ///<summary>Fires to indicate any occurrences of processing instructions throughout the XML document.</summary>
    public void OnDocType(string instruction)
    {
        // Each processing instruction is appended to xmlProlog as <?instruction?> followed by a
        // CRLF, so BuildXml writes them back in place of the default declaration. Reinitialize
        // clears xmlProlog before each parse.
        xmlProlog = xmlProlog + "<?" + instruction + "?>\r\n";
    }

    public void OnPrefixDeclared(string name, string value)
    {
    }

    public void OnEndElement(string name, string publicId, string systemId, bool flag)
    {
    }

    public void OnMarkupDeclaration(string name, string value)
    {
    }
}
}
