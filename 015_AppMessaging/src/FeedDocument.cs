/*
 * Holds one Atom feed or entry on top of an HTTP requester. Fetched or loaded bytes are parsed by
 * PrimaryDocument into a metadata object and an entry list, and replies to posted or put entries
 * are parsed by SecondaryDocument, which then supplies the current entry. The metadata root also
 * carries the entry nodes, and GetState rebuilds the feed text from it only when something is
 * flagged as modified. ParseContent and ParseFeed call Reinitialize first, and the constructor
 * calls it once. Transfer and status callbacks go to an owner that implements ParseListener.
 */
using System;
using System.IO;
using System.Text;

namespace App.Messaging {
internal sealed class FeedDocument:HttpRequester2 {
public override void Dispose(bool disposing)
{
	if (PrimaryDocument!=null) PrimaryDocument.Dispose();
	if (PrimaryDocument!=null) SecondaryDocument.Dispose();
	base.Dispose(disposing);
} // Dispose
/// <summary>
/// Starts over with empty metadata whose root also backs the entry list, so entries added later
/// become children of that root and BuildFeed writes them. Both parsers are flushed, set to build a
/// DOM and given the Atom namespace URI.
/// </summary>
public override void Reinitialize()
{
	metadata=new FeedMetadata();
	entryList=new EntryCollection(metadata.GetRoot());
	currentEntry=new FeedEntry();
	feedBytes=AuthenticatorSettings.EmptyBytes;
	namespaceList.Clear();
	PrimaryDocument.FlushDocument();
	PrimaryDocument.SetBuildDom(true);
	SecondaryDocument.FlushDocument();
	SecondaryDocument.SetBuildDom(true);
	PrimaryDocument.NoOpText("http://www.w3.org/2005/Atom");
	SecondaryDocument.NoOpText("http://www.w3.org/2005/Atom");
} // Reinitialize

public void LoadFromBytes(byte[] data)
{
	ParseContent(StringUtil2.CloneBytes(data));
} // LoadFromBytes

/// <summary>
/// Rebuilds only when the metadata or an entry is flagged as modified; if building throws a
/// CodedException, the returned bytes hold the error text instead of a feed.
/// </summary>
public byte[] GetState()
{
	if (IsModified())
	try { this.BuildFeed(); } 
	catch (CodedException ex) { feedBytes=ArticleFormatter.GetBytes(ex.GetText()); }
	return feedBytes;
} // GetState

bool IsModified()
{
	if (metadata.Modified) return true;
	for (int i=0; i < entryList.GetCount(); i++)
	if (((FeedEntry)entryList.GetItem(i)).Modified) return true;
	return false;
} // IsModified

void SetModified(bool modified)
{
	metadata.Modified=modified;
	for (int i=0; i < entryList.GetCount(); i++)
	((FeedEntry)entryList.GetItem(i)).Modified=modified;
} // SetModified

public ObjectList GetTimeout2(){return namespaceList;} // GetTimeout2
public int GetEncryptionAlgorithmName(){return namespaceList.GetCount();} // GetEncryptionAlgorithmName
public FeedMetadata GetParseFlags(){return metadata;} // GetParseFlags
public void SetMetadata(FeedMetadata value)
{
	metadata=value;
	metadata.Modified=true;
} // SetMetadata

public void UseProxyScheme(string value)
{
	mediaType=value;
} // UseProxyScheme
public string GetMediaType() {return mediaType;} // GetMediaType
protected internal void SendLine(string value) { SetContentType(value); } // SendLine
protected internal string GetLevel() {return GetContentType();} // GetLevel
public ObjectList GetAuthenticateAfterHeader() {return entryList;} // GetAuthenticateAfterHeader
public int IsFinished(){return entryList.GetCount();} // IsFinished
public void SetCollectionUri(string value)
{
	headerText=StringUtil2.Normalize(value);
} // SetCollectionUri
public string GetHashAlgorithm() {return headerText;} // GetHashAlgorithm
protected internal void SetBodyText(string value) { this.SetExtraHeaders(value); } // SetBodyText
protected internal string GetBodyText() {return GetExtraHeaders();} // GetBodyText
public string IsWrapped() {return slug;} // IsWrapped
public void SetSlug(string value) {slug=value;} // SetSlug
public FeedEntry ResetState() {return currentEntry;} // ResetState
public void SetCurrentEntry(FeedEntry entry) {currentEntry=entry;} // SetCurrentEntry

public string GetSourceFile() {return sourceFile;} // GetSourceFile
public void SetSourceFile(string path) { sourceFile=path; } // SetSourceFile

/// <summary>
/// Handles the MaxEntries setting: a read returns the value as text, and a write stores it and
/// returns an empty string. Other names go to the base class.
/// </summary>
protected internal override string GetContentText(ConfigRequest request)
{
	if (request.NameIs("MaxEntries"))
	{
		if (request.IsRead()) return maxEntries+"";
		maxEntries=request.GetIntValue();
	} else return base.GetContentText(request);
	return "";
} // GetContentText

/// <summary>
/// Stores the URI as the value and the prefix as the name, which is how EnsureAtomNamespace and
/// BuildFeed read declarations.
/// </summary>
public void AddNamespace(string prefix, string uri)
{
	namespaceList.Add(new XmlAttribute(uri,prefix));
} // AddNamespace

public void PostEntry(string url)
{
	ApplyHeaders();
	SetContentType(mediaType);
	SetPostData(AuthenticatorSettings.EmptyBytes);
	Delete(url);
} // PostEntry

/// <summary>
/// Starts from the stored header text and adds a Slug line only when a slug is set; slug "a1" adds
/// "Slug: a1\r\n".
/// </summary>
void ApplyHeaders()
{
	TextBuffer2 buffer=new TextBuffer2(headerText);
	if (slug.Length > 0) buffer.Append("Slug: "+slug+"\r\n");
	this.SetExtraHeaders(buffer.GetText());
} // ApplyHeaders

public string GetProperty(string path)
{
	// Gives the parser a root to navigate when nothing has been parsed, so queries run against the
	// metadata tree.
	if (PrimaryDocument.DocumentRoot==null) PrimaryDocument.DocumentRoot=metadata.GetRoot();
	if (path.StartsWith("/") && !path.StartsWith("/feed/") && !path.StartsWith("/entry/"))
		throw new CodedException(501,"Invalid property name");
	string attributeName="";
	if (path.IndexOf("@")>0)
	{
		int at=path.IndexOf("@");
		if (StringUtil2.Substring(path, at-1, at)=="[")
		{ if (path.IndexOf("@", at+1)>at)
			{
				at=path.IndexOf("@", at+1);
				attributeName=StringUtil2.Substring(path, at+1);
				path=StringUtil2.Substring(path, 0, at);
			} // if
		} // if 
		else
		{
			attributeName=StringUtil2.Substring(path, at+1);
			path=StringUtil2.Substring(path, 0, at);
		}
	} // if
	
	// Any navigation error becomes code 501.
	try { PrimaryDocument.ValidateXPath(path); }
	catch (System.Exception) { throw new CodedException(501,"Invalid property name"); }
	
	string value="";
	if (attributeName.Length > 0)
	{
		XmlAttribute2 attribute=this.FindAttribute(PrimaryDocument.Attributes, attributeName);
		if (attribute==null) 
			throw new CodedException(501,"Invalid property name");
		value=attribute.GetRawValue();
	} // if 
	else value=PrimaryDocument.GetCurrentNodeName();
	// Moves the parser back to the root so the next query starts from the top.
	PrimaryDocument.ValidateXPath("/");
	return value;
} // GetProperty

XmlAttribute2 FindAttribute(ObjectList attributes, string name)
{
	for (int i=0; i < attributes.GetCount(); i++)
	if (((XmlAttribute2)attributes.GetItem(i)).GetLocalName().Equals(name))
	return (XmlAttribute2)attributes.GetItem(i);
	return null;
} // FindAttribute

/// <summary>
/// Sends a GET, keeps the body, and parses it when a header in requestHeaders carries the Atom
/// content type.
/// </summary>
public void SetRecipientCertPath(string url)
{
	ApplyHeaders();
	SetContentType(mediaType);
	Get(url);
	feedBytes=this.GetResponseBody();
	for (int i=0; i < requestHeaders.GetCount(); i++)
	{
		CertificateEntry2 header=(CertificateEntry2)requestHeaders.GetItem(i);
		if (header!=null && StringUtil2.EqualsIgnoreCase(header.GetName(), "content-type") &&
		StringUtil2.EqualsIgnoreCase(header.GetValue(), "application/atom+xml"))
		ParseContent(this.GetResponseBody());
	} // for
} // SetRecipientCertPath

/// <summary>
/// Picks, in order, the explicit media type, then a type mapped from the lowercased extension of an
/// existing source file, so "photo.PNG" gives "image/png". With no source file set, it picks the
/// Atom type. An existing file with an extension not listed leaves the content type unchanged.
/// </summary>
void ApplyContentType()
{
	if (mediaType.Length > 0)	{ SetContentType(mediaType); return; }
	if (sourceFile.Length > 0 && new FileHandle(sourceFile).Exists())
	{
		string extension=StringUtil2.Substring(sourceFile, sourceFile.LastIndexOf('.')+1).ToLower();
		if (extension.Equals("htm")) { SetContentType("text/html"); return; }
		if (extension.Equals("txt")) { SetContentType("text/plain"); return; }
		if (extension.Equals("jpg")) { SetContentType("image/jpg"); return; }
		if (extension.Equals("gif")) { SetContentType("image/gif"); return; }
		if (extension.Equals("bmp")) { SetContentType("image/bmp"); return; }
		if (extension.Equals("png")) { SetContentType("image/png"); return; }
		if (extension.Equals("exe")) { SetContentType("application/stream"); return; }
	} // if
	else 
	{
		if (sourceFile.Length > 0) { SetContentType(mediaType); return; }
		SetContentType("application/atom+xml");
	} // else
} // ApplyContentType

/// <summary>
/// With a source file, the file must exist or code 303 is raised; it is uploaded by POST and the
/// file path is cleared afterwards. Without one, the current entry is written with a copy of the
/// namespace list and POSTed. The reply is parsed into SecondaryDocument and becomes both the new
/// current entry and the only item of the entry list.
/// </summary>
public void InsertEntry(string url)
{
	ApplyHeaders();
	ApplyContentType();
	if (sourceFile.Length > 0)
	{
		if (!new FileHandle(sourceFile).Exists()) throw new CodedException(303,"Cannot find file \""+sourceFile+"\".");
		((TransferConnection)this).SetSourceFilePath(sourceFile);
		SetPostData(AuthenticatorSettings.EmptyBytes);
		Post(url);
		((TransferConnection)this).SetSourceFilePath("");
	} // if 
	else {
	EnsureAtomNamespace();
	currentEntry.SetNamespaces((ObjectList)namespaceList.Clone());
	ByteBuffer4 buffer=new ByteBuffer4();
	currentEntry.WriteTo(buffer);
	SetPostData(buffer.ToArray());
	Post(url);
	SecondaryDocument.WriteText(ArticleFormatter.GetString(this.GetResponseBody()));
	currentEntry=new FeedEntry(SecondaryDocument.DocumentRoot, SecondaryDocument.DocumentRoot.GetParent(), -1, SecondaryDocument.GetElementContent());
	entryList.Clear();
	entryList.Add(new FeedEntry(SecondaryDocument.DocumentRoot, SecondaryDocument.DocumentRoot.GetParent(), -1, SecondaryDocument.GetElementContent()));
	} // else 
	// Both branches keep the raw response as the feed bytes.
	feedBytes=this.GetResponseBody();
} // InsertEntry

/// <summary>
/// Follows the same steps as InsertEntry but sends the request with PUT.
/// </summary>
public void SetTargetFile(string url)
{
	ApplyHeaders();
	ApplyContentType();
	if (sourceFile.Length > 0)
	{
		if (!new FileHandle(sourceFile).Exists()) throw new CodedException(303,"Cannot find file \""+sourceFile+"\".");
		((TransferConnection)this).SetSourceFilePath(sourceFile);
		SetPostData(AuthenticatorSettings.EmptyBytes);
		Put(url);
		((TransferConnection)this).SetSourceFilePath("");
	} // if 
	else {
	EnsureAtomNamespace();
	currentEntry.SetNamespaces((ObjectList)namespaceList.Clone());
	ByteBuffer4 buffer=new ByteBuffer4();
	currentEntry.WriteTo(buffer);
	SetPostData(buffer.ToArray());
	Put(url);
	SecondaryDocument.WriteText(ArticleFormatter.GetString(this.GetResponseBody()));
	currentEntry=new FeedEntry(SecondaryDocument.DocumentRoot, SecondaryDocument.DocumentRoot.GetParent(), -1, SecondaryDocument.GetElementContent());
	entryList.Clear();
	entryList.Add(new FeedEntry(SecondaryDocument.DocumentRoot, SecondaryDocument.DocumentRoot.GetParent(), -1, SecondaryDocument.GetElementContent()));
	} // else 
	feedBytes=this.GetResponseBody();
} // SetTargetFile

/// <summary>
/// An absolute path must start with /feed/ and loses that prefix, so "/feed/title" becomes "title";
/// a relative path goes to the metadata unchanged.
/// </summary>
public void SetProperty (string path, string value)
{
	if (path.StartsWith("/"))
	{
		if (!path.StartsWith("/feed/")) 
			throw new CodedException(501, "Invalid property name");
		path=StringUtil2.Substring(path, "/feed/".Length);
	}
	metadata.SetValue(path, value);
} // SetProperty

/// <summary>
/// BuildFeed clears the modified flags, so GetState then returns the freshly built bytes. An
/// IOException becomes code 304.
/// </summary>
public void SendCommand(string path)
{
	BuildFeed();
	try { ByteStream output=(ByteStream)(Stream)new BufferedOutput(new FileOutputStream(path)); output.WriteAll(GetState()); output.Finish(); }
	catch (System.IO.IOException) { throw new CodedException(304,"Can't write to file \""+path+"\"."); }
} // SendCommand

/// <summary>
/// Here the root must be a feed element. Position counts every child of the root, so an entry after
/// two other elements gets 2. Once maxEntries entries are kept, later ones are skipped while
/// counting goes on. Clearing the flags keeps GetState from rebuilding a feed that was just parsed.
/// </summary>
public void ParseFeed(string text)
{
	Reinitialize();
	SetModified(false);
	PrimaryDocument.ParseText(text);
	PrimaryDocument.ValidateXPath("/");
	namespaceList=PrimaryDocument.GetNamespaces();
	PrimaryDocument.ValidateXPath("/feed");
	metadata.SetRoot(PrimaryDocument.DocumentRoot); entryList=new EntryCollection(PrimaryDocument.DocumentRoot);
	XmlNode2 node=PrimaryDocument.DocumentRoot.GetFirstChild();
	int position=0;
	while (node!=null)
	{
		if (StringUtil2.EqualsIgnoreCase(EntryElement, node.GetName()))
		if (maxEntries==-1 || entryList.GetCount() < maxEntries)
		entryList.AddEntry(new FeedEntry(node, PrimaryDocument.DocumentRoot, position, ""));
		node=node.GetNextSibling(); position++;
	} // while
	SetModified(false);
} // ParseFeed

public void SetCallName(string url)
{
	ApplyHeaders();
	SetContentType(mediaType);
	Get(url);
	feedBytes=this.GetResponseBody();
	if (feedBytes!=null && feedBytes.Length != 0)
	ParseContent(feedBytes);
} // SetCallName

/// <summary>
/// Skips a leading UTF-8 byte order mark before decoding.
/// </summary>
protected internal void ParseContent(byte[] data)
{
	Reinitialize();
	feedBytes=data;
	if (ByteBuffer4.StartsWith(data, Utf8Bom)) ParseText(ArticleFormatter.GetString(data, Utf8Bom.Length, data.Length-Utf8Bom.Length));
	else ParseText(ArticleFormatter.GetString(data));
} // ParseContent

/// <summary>
/// A root that the parser reports as an entry becomes a one-item list at position 0, and the
/// metadata keeps the empty root from Reinitialize. Any other document must have a feed root, and
/// its entry children are collected as in ParseFeed.
/// </summary>
void ParseText(string text)
{
	SetModified(false);
	PrimaryDocument.WriteText(text);
	PrimaryDocument.ValidateXPath("/");
	namespaceList=PrimaryDocument.GetNamespaces();
	if (PrimaryDocument.GetNodePrefix().Equals(EntryElement))
	{
		PrimaryDocument.ValidateXPath("/entry");
		entryList=new EntryCollection(PrimaryDocument.DocumentRoot); entryList.AddEntry(new FeedEntry(PrimaryDocument.DocumentRoot, PrimaryDocument.DocumentRoot, 0, ""));
	} // if
	else {
	try { PrimaryDocument.ValidateXPath("/feed"); }
	catch (System.Exception) { throw new CodedException("Invalid feed: feed element not found."); }
	metadata.SetRoot(PrimaryDocument.DocumentRoot);
	entryList=new EntryCollection(PrimaryDocument.DocumentRoot);
	XmlNode2 node=PrimaryDocument.DocumentRoot.GetFirstChild();
	int position=0;
	while (node!=null)
	{
		if (StringUtil2.EqualsIgnoreCase(EntryElement, node.GetName()))
		if (maxEntries==-1 || entryList.GetCount() < maxEntries)
		entryList.AddEntry(new FeedEntry(node, PrimaryDocument.DocumentRoot, position, ""));
		node=node.GetNextSibling(); position++;
	} // while
	} // else
	SetModified(false);
} // ParseText

/// <summary>
/// Stops at the first declaration that has the Atom URI or the name "xmlns"; otherwise it adds a
/// default Atom declaration.
/// </summary>
void EnsureAtomNamespace()
{
	for (int i=0; i < namespaceList.GetCount(); i++)
	{
		XmlAttribute declaration=(XmlAttribute)namespaceList.ItemAt(i);
		if ("http://www.w3.org/2005/Atom".Equals(declaration.GetValue()) || XmlnsPrefix.Equals(declaration.GetName())) return;
	}
	namespaceList.Add(new XmlAttribute("http://www.w3.org/2005/Atom", XmlnsPrefix));
} // EnsureAtomNamespace

/// <summary>
/// Writes the XML declaration and a feed start tag with one xmlns attribute per declaration, then
/// the metadata tree with its entries, then the end tag. An empty or "xmlns" name gives a default
/// declaration, and any other name gives a prefixed one, so "m" writes xmlns:m="...".
/// </summary>
void BuildFeed()
{
	ByteBuffer4 buffer = new ByteBuffer4();
	buffer.AssignString("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<feed");
	EnsureAtomNamespace();
	for (int i=0; i < namespaceList.GetCount(); i++)
	{
		XmlAttribute declaration=(XmlAttribute)namespaceList.ItemAt(i);
		buffer.AppendString(" xmlns");
		if (declaration.GetName().Length > 0 && !declaration.GetName().Equals(XmlnsPrefix)) { buffer.AppendString(":"); buffer.AppendString(declaration.GetName()); }
		buffer.AppendString("=\"");
		buffer.AppendString(declaration.GetValue());
		buffer.AppendString("\"");
	} // for
	buffer.AppendString(">");
	metadata.WriteTo(buffer);
	buffer.AppendString("\r\n</feed>");
	feedBytes=buffer.ToArray();
	SetModified(false);
} // BuildFeed

/// <summary>
/// Each callback below forwards to the listener through its own Raise method and does nothing when
/// no listener is set.
/// </summary>
public override void OnBound(int code, string description)
{
	if (listener!=null) listener.RaiseOnStatus(code, description);
} // OnBound

public override void OnDeliverSm(string name, int code, string value, string extra)
{
	if (listener!=null) listener.RaiseOnHeader(name, code, value);
} // OnDeliverSm

public override void OnDisconnected(int code, string description)
{
	base.OnDisconnected(code, description);
	if (listener!=null) listener.RaiseOnData(code, description);
} // OnDisconnected

public override void OnProgressStep(int index)
{
	if (listener!=null) listener.RaiseOnCode(index);
} // OnProgressStep

public override void OnChunk(int index, long bytes, byte[] data)
{
	// The percent comes from the progress tracker held for this transfer index.
	if (listener!=null)
	listener.RaiseOnTransfer(index, bytes, progressTrackers[index].GetPercent(bytes), data);
} // OnChunk

public override void OnFinished(int index)
{
	if (listener!=null) listener.RaiseOnProgress(index);
} // OnFinished

public override void OnStatus(int code, string description)
{
	if (listener!=null) listener.RaiseOnError(code, description);
} // OnStatus

public override void NotifyHeader(string name, string value)
{
	if (listener!=null) listener.RaiseOnCookie(name, value);
} // NotifyHeader

public override void NotifyRedirect(string location, bool[] accept)
{
	if (listener!=null) listener.RaiseOnCertificate(location, accept);
} // NotifyRedirect

public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
{
	if (listener!=null) listener.RaiseOnComplete(name, value, expires, domain, path, secure);
} // NotifyCookie

public override void NotifyResponseStatus(string version, int code, string description)
{
	if (listener!=null) listener.RaiseOnDetail(version, code, description);
} // NotifyResponseStatus

public override void NotifyDebug(int level, string message, string detail)
{
	if (listener!=null) listener.RaiseOnRedirect(level, message, detail);
} // NotifyDebug

/// <summary>
/// The owner becomes the listener only when it implements ParseListener.
/// </summary>
public FeedDocument(object owner, object context):base(owner, context)
{
	if (owner is ParseListener)
	this.listener=(ParseListener)owner;
	this.SetTransferLimit(0);
	PrimaryDocument=new XmlMarkupParser(this, context);
	SecondaryDocument=new XmlMarkupParser(this, context);
	ArticleFormatter.SetDefaultEncoding("UTF-8");
	// A CodedException from the first Reinitialize is ignored.
	try { Reinitialize(); } catch (CodedException) { }
} // FeedDocument


EntryCollection entryList;
private ObjectList namespaceList=new ObjectList();
protected internal XmlMarkupParser PrimaryDocument;
protected internal XmlMarkupParser SecondaryDocument;
private FeedMetadata metadata=new FeedMetadata();
private FeedEntry currentEntry=new FeedEntry();
private byte[] feedBytes=AuthenticatorSettings.EmptyBytes;
private string sourceFile="";

private string slug="";

private string headerText="";

private string mediaType="";

private ParseListener listener;  

/// <summary>
/// A value of -1 means no limit on the entries ParseFeed and ParseText keep.
/// </summary>
private int maxEntries=-1;

/// <summary>
/// UTF-8 byte order mark.
/// </summary>
private static byte[] Utf8Bom={(byte)239, (byte)187, (byte)191};

private static string XmlnsPrefix="xmlns";

public const int InvalidPropertyCode=501;

private const string EntryElement="entry";

private const string AtomNamespace="http://www.w3.org/2005/Atom";
} // FeedDocument
} // App.Messaging
