/*
 * Holds Atom feed metadata as an XML node tree rooted at a "feed" node, addressed by path strings.
 * Steps separated by "/" name child elements, and "name@attr" names an attribute of the last step.
 * GetValue walks existing nodes, SetValue creates missing ones, and an empty value removes the
 * target and prunes ancestors left empty. Title, subtitle, rights and content carry a type
 * attribute mirrored in int fields. WriteTo writes the tree with non-entry children before entry
 * children, escaping text by its type. Attributes live in each node's namespaces list.
 */
using System;

namespace App.Messaging {
internal sealed class FeedMetadata:CloneableBase {
private const string EntryElement="entry";
/// <summary>
/// Type codes that ParseType and TypeName convert to and from "text", "html" and "xhtml".
/// </summary>
private const int TypeText=0;
private const int TypeHtml=1;
private const int TypeXhtml=2;
/// <summary>
/// Paths for the getters and setters: "author/email" is the email child of the author child, and
/// "link@href" is the href attribute of the first link.
/// </summary>
public const string AuthorEmailPath="author/email";
public const string AuthorNamePath="author/name";
public const string AuthorUriPath="author/uri";
public const string CategoryLabelPath="category@label";
public const string CategorySchemePath="category@scheme";
public const string CategoryTermPath="category@term";
public const string ContentTypePath="content@type";

public const string ContributorEmailPath="contributor/email";
public const string ContributorNamePath="contributor/name";
public const string ContributorUriPath="contributor/uri";
public const string GeneratorPath="generator";
public const string IconPath="icon";
public const string IdPath="id";
public const string LinkHrefPath="link@href";
public const string LinkHreflangPath="link@hreflang";
public const string LinkLengthPath="link@length";
public const string LinkRelPath="link@rel";
public const string LinkTitlePath="link@title";
public const string LinkTypePath="link@type";
public const string LogoPath="logo";

public const string RightsPath="rights";
public const string RightsTypePath="rights@type";
public const string SubtitlePath="subtitle";

public const string SubtitleTypePath="subtitle@type";
public const string TitlePath="title";
public const string TitleTypePath="title@type";
public const string UpdatedPath="updated";

/// <summary>
/// Type last set through a Set...Type method, returned when the element has no type attribute.
/// </summary>
private int contentTypeValue;

private int rightsTypeValue;

private int subtitleTypeValue;

private int titleTypeValue;

private XmlNode2 root;

/// <summary>
/// Nothing in this class sets this flag; FeedDocument reads and writes it.
/// </summary>
public bool Modified;

/// <summary>
/// A new tree is a lone "feed" node, which SetRoot replaces with a parsed document root.
/// </summary>
public FeedMetadata()
{
	this.root=new XmlNode2();
	this.root.SetLocalName("feed");
} // FeedMetadata
public void SetRoot(XmlNode2 node) {this.root=node;} // SetRoot
public XmlNode2 GetRoot() {return root;} // GetRoot
protected internal XmlAttribute2 FindAttribute(ObjectList attributes, string name)
{
	for (int i=0; i < attributes.GetCount(); i++)
	if (((XmlAttribute2)attributes.GetItem(i)).GetLocalName().Equals(name))
	return (XmlAttribute2)attributes.GetItem(i);
	return null;
} // FindAttribute

/// <summary>
/// Splits at "@", so "title@type" gives child "title" and attribute "type". Returns -1 when the
/// child or attribute is missing, and otherwise the parsed type code. Only the first child with
/// that name is checked.
/// </summary>
int GetTypeAttribute(string path)
{
	XmlNode2 node=this.root;
	string attributeName="";
	attributeName=StringUtil2.Substring(path, path.IndexOf("@")+1);
	path=StringUtil2.Substring(path, 0,	path.IndexOf("@"));
	node=node.FindChild(path);
	if (node==null || this.FindAttribute(node.namespaces, attributeName)==null)
	return -1;
	return this.ParseType(this.FindAttribute(node.namespaces, attributeName).GetRawValue());
} // GetTypeAttribute

/// <summary>
/// Returns "" as soon as a step or the named attribute is missing. Otherwise it returns the
/// attribute's raw value or the last node's text, so "author/name" reads the text of root, then
/// author, then name.
/// </summary>
protected internal string GetValue(string path)
{
	string[] steps=StringUtil2.Split(path, "/");
	XmlNode2 node=this.root;
	string attributeName="";
	for (int i=0; i < steps.Length; i++)
	{
		string step=steps[i];
		int at=step.IndexOf("@");
		if (at > 0)
		{
			// An "@" right after "[" opens a predicate such as [@rel='x']. The attribute name then
			// comes from the next "@", and the step is resolved through EvaluateSelector.
			if (StringUtil2.Substring(step, at-1, at)=="[")
			{
				if (step.IndexOf("@", at+1) > at)
				{
					at=step.IndexOf("@", at+1);
					attributeName=StringUtil2.Substring(step, at+1);
					step=StringUtil2.Substring(step, 0, at);
					PathSplitter splitter=new PathSplitter(step, "/");
					if (splitter.HasMoreTokens() && node!=null)
					node=node.EvaluateSelector(splitter, false);
				} // if
			} // if
			else
			{
				attributeName=StringUtil2.Substring(step, at+1);
				step=StringUtil2.Substring(step, 0, at);
				node=node.FindChild(step);
			}
		} // if
		else node=node.FindChild(step);
		if (node==null)
		return "";
	} // for
	if (attributeName.Length > 0)
	{
		if (this.FindAttribute(node.namespaces, attributeName)==null)
		return "";
		return this.FindAttribute(node.namespaces, attributeName).GetRawValue();
	} // if
	return node.GetText();
} // GetValue
public string GetAuthorEmail() {return this.GetValue(FeedMetadata.AuthorEmailPath);} // GetAuthorEmail
public string GetAuthorName() {return this.GetValue(FeedMetadata.AuthorNamePath);} // GetAuthorName
public string GetAuthorUri() {return this.GetValue(FeedMetadata.AuthorUriPath);} // GetAuthorUri
public string GetCategoryLabel() {return this.GetValue(FeedMetadata.CategoryLabelPath);} // GetCategoryLabel
public string GetCategoryScheme() {return this.GetValue(FeedMetadata.CategorySchemePath);} // GetCategoryScheme
public string GetCategoryTerm() {return this.GetValue(FeedMetadata.CategoryTermPath);} // GetCategoryTerm
/// <summary>
/// The type attribute on the element wins, and the stored field is the fallback.
/// </summary>
public int GetContentType()
{
	int type=GetTypeAttribute(FeedMetadata.ContentTypePath);
	if (type!=-1) return type;
	return contentTypeValue;
} // GetContentType
public string GetContributorEmail() {return this.GetValue(FeedMetadata.ContributorEmailPath);} // GetContributorEmail
public string GetContributorName() {return this.GetValue(FeedMetadata.ContributorNamePath);} // GetContributorName
public string GetContributorUri() {return this.GetValue(FeedMetadata.ContributorUriPath);} // GetContributorUri
public string GetGenerator() {return this.GetValue(FeedMetadata.GeneratorPath);} // GetGenerator
public string GetIcon() {return this.GetValue(FeedMetadata.IconPath);} // GetIcon
public string GetId() {return this.GetValue(FeedMetadata.IdPath);} // GetId
public string GetLinkHref() {return this.GetValue(FeedMetadata.LinkHrefPath);} // GetLinkHref
public string GetLinkHreflang() {return this.GetValue(FeedMetadata.LinkHreflangPath);} // GetLinkHreflang
public string GetLinkLength() {return this.GetValue(FeedMetadata.LinkLengthPath);} // GetLinkLength
public string GetLinkRel() {return this.GetValue(FeedMetadata.LinkRelPath);} // GetLinkRel
public string GetLinkTitle() {return this.GetValue(FeedMetadata.LinkTitlePath);} // GetLinkTitle
public string GetLinkType() {return this.GetValue(FeedMetadata.LinkTypePath);} // GetLinkType
public string GetLogo() {return this.GetValue(FeedMetadata.LogoPath);} // GetLogo
public string GetRights() {return this.GetValue(FeedMetadata.RightsPath);} // GetRights
public int GetRightsType()
{
	int type=GetTypeAttribute(FeedMetadata.RightsTypePath);
	if (type!=-1) return type;
	return rightsTypeValue;
} // GetRightsType
public string GetSubtitle() {return this.GetValue(FeedMetadata.SubtitlePath);} // GetSubtitle
public int GetSubtitleType()
{
	int type=GetTypeAttribute(FeedMetadata.SubtitleTypePath);
	if (type!=-1) return type;
	return subtitleTypeValue;
} // GetSubtitleType
public string GetTitle() {return this.GetValue(FeedMetadata.TitlePath);} // GetTitle
public int GetTitleType()
{
	int type=GetTypeAttribute(FeedMetadata.TitleTypePath);
	if (type!=-1) return type;
	return titleTypeValue;
} // GetTitleType
public string GetUpdated() {return this.GetValue(FeedMetadata.UpdatedPath);} // GetUpdated
public void SetAuthorEmail(string value) {SetValue(FeedMetadata.AuthorEmailPath, value);} // SetAuthorEmail
public void SetAuthorName(string value) {SetValue(FeedMetadata.AuthorNamePath, value);} // SetAuthorName
public void SetAuthorUri(string value) {SetValue(FeedMetadata.AuthorUriPath, value);} // SetAuthorUri
public void SetCategoryLabel(string value) {SetValue(FeedMetadata.CategoryLabelPath, value);} // SetCategoryLabel
public void SetCategoryScheme(string value) {SetValue(FeedMetadata.CategorySchemePath, value);} // SetCategoryScheme
public void SetCategoryTerm(string value) {SetValue(FeedMetadata.CategoryTermPath, value);} // SetCategoryTerm
/// <summary>
/// Writes the type onto an existing content element only; when the element is absent, only the
/// field changes.
/// </summary>
public void SetContentType(int type)
{
	contentTypeValue=type;
	SetTypeAttribute(FeedMetadata.ContentTypePath, type, false);
} // SetContentType
public void SetContributorEmail(string value) {SetValue(FeedMetadata.ContributorEmailPath, value);} // SetContributorEmail
public void SetContributorName(string value) {SetValue(FeedMetadata.ContributorNamePath, value);} // SetContributorName
public void SetContributorUri(string value) {SetValue(FeedMetadata.ContributorUriPath, value);} // SetContributorUri
public void SetGenerator(string value) {SetValue(FeedMetadata.GeneratorPath, value);} // SetGenerator
public void SetIcon(string value) {SetValue(FeedMetadata.IconPath, value);} // SetIcon
public void SetId(string value) {SetValue(FeedMetadata.IdPath, value);} // SetId
public void SetLinkHref(string value) {SetValue(FeedMetadata.LinkHrefPath, value);} // SetLinkHref
public void SetLinkHreflang(string value) {SetValue(FeedMetadata.LinkHreflangPath, value);} // SetLinkHreflang
public void SetLinkLength(string value) {SetValue(FeedMetadata.LinkLengthPath, value);} // SetLinkLength
public void SetLinkRel(string value) {SetValue(FeedMetadata.LinkRelPath, value);} // SetLinkRel
public void SetLinkTitle(string value) {SetValue(FeedMetadata.LinkTitlePath, value);} // SetLinkTitle
public void SetLinkType(string value) {SetValue(FeedMetadata.LinkTypePath, value);} // SetLinkType
public void SetLogo(string value) {SetValue(FeedMetadata.LogoPath, value);} // SetLogo
/// <summary>
/// Rewrites the type attribute with the current type once the value changes. Clearing the value
/// passes remove, so RemoveByPath drops the element too, since RemoveValue keeps a node that still
/// has attributes.
/// </summary>
public void SetRights(string value)
{
	SetValue(FeedMetadata.RightsPath, value);
	SetTypeAttribute(FeedMetadata.RightsTypePath, GetRightsType(), value.Length==0);
} // SetRights
public void SetRightsType(int type)
{
	rightsTypeValue=type;
	SetTypeAttribute(FeedMetadata.RightsTypePath, type, false);
} // SetRightsType
public void SetSubtitle(string value)
{
	SetValue(FeedMetadata.SubtitlePath, value);
	SetTypeAttribute(FeedMetadata.SubtitleTypePath, GetSubtitleType(), value.Length==0);
} // SetSubtitle
public void SetSubtitleType(int type)
{
	subtitleTypeValue=type;
	SetTypeAttribute(FeedMetadata.SubtitleTypePath, type, false);
} // SetSubtitleType
public void SetTitle(string value)
{
	SetValue(FeedMetadata.TitlePath, value);
	SetTypeAttribute(FeedMetadata.TitleTypePath, GetTitleType(), value.Length==0);
} // SetTitle
public void SetTitleType(int type)
{
	titleTypeValue=type;
	SetTypeAttribute(FeedMetadata.TitleTypePath, type, false);
} // SetTitleType
public void SetUpdated(string value) {SetValue(FeedMetadata.UpdatedPath, value);} // SetUpdated
/// <summary>
/// Returns without change when the element is absent. Otherwise it sets or adds the attribute named
/// after "@" with the type's name, so type 1 writes "html" and an unknown type writes "".
/// </summary>
void SetTypeAttribute(string path, int type, bool remove)
{
	XmlNode2 node=this.root;
	string attributeName="";
	attributeName=StringUtil2.Substring(path, path.IndexOf("@")+1);
	path=StringUtil2.Substring(path, 0,	path.IndexOf("@"));
	if (remove && this.root.FindChild(path)!=null)
	this.root.RemoveByPath(path);
	if (node.FindChild(path)!=null)
	node=node.FindChild(path);
	else return;
	XmlAttribute2 attribute=null;
	attribute=this.FindAttribute(node.namespaces, attributeName);
	if (attribute==null) { attribute=new XmlAttribute2(attributeName, "", "", TypeName(type)); node.namespaces.Add(attribute); }
	else attribute.rawValue=TypeName(type);
} // SetTypeAttribute
/// <summary>
/// Only the attribute name from the last step that has one is applied. Missing plain steps are
/// appended in the Atom namespace, so "author/name" on an empty root creates author, then name, and
/// sets its text.
/// </summary>
public void SetValue(string path, string value)
{
	if (value.Length==0)
	{
		RemoveValue(path); return;
	}
	string[] steps=StringUtil2.Split(path, "/");
	XmlNode2 node=this.root;
	string attributeName="";
	for (int i=0; i < steps.Length; i++)
	{
		string step=steps[i];
		if (step.IndexOf("@")>0)
		{
			attributeName=StringUtil2.Substring(step, step.IndexOf("@")+1);
			step=StringUtil2.Substring(step, 0,	step.IndexOf("@"));
		}
		// FindOrCreateChild runs twice, but for an indexed step the first call already creates the
		// nodes, so the second finds them and adds none.
		if (FindOrCreateChild(step, node)!=null)
		node=FindOrCreateChild(step, node);
		else {
		XmlNode2 child=new XmlNode2();
		child.SetData("", step, "http://www.w3.org/2005/Atom/");
		node.AppendChild(child);
		node=node.FindChild(step); } // else
	} // for
	if (attributeName.Length > 0)
	{
		XmlAttribute2 attribute=null;
		attribute=this.FindAttribute(node.namespaces, attributeName);
		if (attribute==null) { attribute=new XmlAttribute2(attributeName, "", "", value); node.namespaces.Add(attribute); }
		else attribute.rawValue=value;
	} // if
	else node.SetText(value);
} // SetValue
/// <summary>
/// Returns quietly when a step or the attribute is missing. It then prunes up to one node per step
/// upward, stopping at the first node that still has children or attributes. Removing "author/name"
/// where author has no other child removes name and then author; text is not checked.
/// </summary>
void RemoveValue(string path)
{
	string[] steps=StringUtil2.Split(path, "/");
	XmlNode2 node=this.root;
	string attributeName="";
	for (int i=0; i < steps.Length; i++)
	{
		string step=steps[i];
		if (step.IndexOf("@")>0)
		{
			attributeName=StringUtil2.Substring(step, step.IndexOf("@")+1);
			step=StringUtil2.Substring(step, 0,	step.IndexOf("@"));
		}
		if (node.FindChild(step)!=null)
		node=node.FindChild(step);
		else return;
	} // for
	if (attributeName.Length > 0)
	{
		XmlAttribute2 attribute=null;
		attribute=this.FindAttribute(node.namespaces, attributeName);
		if (attribute==null) return;
		node.namespaces.Remove(attribute);
	} // if
	for (int i=steps.Length-1; i >= 0; i--)
	{
		if (node.GetChildCount()!=0 || node.namespaces.GetCount()!=0)
		break;
		XmlNode2 empty=node;
		node=node.GetParent();
		node.RemoveChild(empty);
	} // for
} // RemoveValue

/// <summary>
/// A step like "link[2]" picks the second child named link, counting from 1. If fewer exist,
/// siblings are appended until there are enough and the last one is returned, so with one link
/// present one is added. int.Parse throws on a non-number between the brackets. Without brackets it
/// returns the first child of that name, or null.
/// </summary>
XmlNode2 FindOrCreateChild(string step, XmlNode2 parent)
{
	if (step.IndexOf("[") > -1)
	{
		string name=StringUtil2.Substring(step, 0, step.IndexOf("["));
		int position=1;
		int wanted=int.Parse(StringUtil2.Substring(step, step.IndexOf("[")+1, step.Length-1));
		bool found=false;
		for (int i=0; i < parent.GetChildCount(); i++)
		{
			XmlNode2 child=parent.GetChildAt(i);
			if (child.MatchesName(name))
			{
				if (position==wanted)
				{
					found=true;
					parent=child;
					break;
				}
				position++;
			} // if
		} // for
		if (!found)
		{
			XmlNode2 created=null;
			for (; position <= wanted; position++)
			{
				created=new XmlNode2();
				created.SetData("", name, "");
				parent.AppendChild(created);
			} // for
			parent=created;
		} // if
	} // if
	else parent=parent.FindChild(step);
	return parent;
} // FindOrCreateChild

/// <summary>
/// Two passes over the root put elements other than entries before entries in the output, whatever
/// their order in the tree.
/// </summary>
public void WriteTo(ByteBuffer4 buffer)
{
	WriteNodes(this.root, buffer, "\t", false);
	WriteNodes(this.root, buffer, "\t", true);
} // WriteTo

void WriteNodes(XmlNode2 parent, ByteBuffer4 buffer, string indent, bool entriesOnly)
{
	for (int i=0; i < parent.GetChildCount(); i++)
	{
		XmlNode2 child=parent.GetChildAt(i);
		// The entry filter applies only to the root's direct children; deeper levels are written
		// whole.
		if (parent!=this.root || entriesOnly ||
		!StringUtil2.EqualsIgnoreCase(EntryElement, child.GetName()))
		if (parent!=this.root || !entriesOnly ||
		StringUtil2.EqualsIgnoreCase(EntryElement, child.GetName()))
		{
			buffer.AppendString("\r\n"+indent+"<"+child.GetName());
			for (int j=0; j < child.namespaces.GetCount(); j++)
			{
				XmlAttribute2 attribute=(XmlAttribute2)child.namespaces.GetItem(j);
				string name=attribute.GetPrefix().Length > 0 ? attribute.GetPrefix()+":"+attribute.GetLocalName() : attribute.GetLocalName();
				buffer.AppendString(" "+name+"=\""+Escape(attribute.GetRawValue(), true)+"\"");
			} // for
			// A node with neither children nor text becomes a self-closing tag.
			if (child.GetChildCount()==0 && child.GetText().Length==0)
			buffer.AppendString("/>");
			else {
			buffer.AppendString(">");
			if (child.GetChildCount() > 0)
			{
				WriteNodes(child, buffer, indent+"\t", entriesOnly);
				buffer.AppendString("\r\n"+indent+"</"+child.GetName()+">");
			} // if
			else if (child.GetText().Length > 0)
			{
				WriteContent(child, buffer);
				buffer.AppendString("</"+child.GetName()+">");
			} // else if
			}
		} // if 
	} // for
} // WriteNodes

/// <summary>
/// Text without a type attribute is written as is. Text and html have &lt;, &gt; and &amp; escaped.
/// Xhtml is kept only when its first "div" comes before its first "&gt;", so
/// "&lt;div&gt;hi&lt;/div&gt;" stays while "&lt;p&gt;div&lt;/p&gt;" or text with no "&gt;" is
/// wrapped in an XHTML div.
/// </summary>
void WriteContent(XmlNode2 node, ByteBuffer4 buffer)
{
	if (this.FindAttribute(node.namespaces, "type")==null)
	{
		buffer.AppendString(node.GetText());
		return;
	} // if
	string typeText=this.FindAttribute(node.namespaces, "type").GetRawValue();
	int type=this.ParseType(typeText);
	switch (type)
	{
		case TypeText:
		case TypeHtml:
			buffer.AppendString(Escape(node.GetText(), false));
			break;
		case TypeXhtml:
			string text=node.GetText();
			if (text.IndexOf("div") < 0 || text.IndexOf(">") < text.IndexOf("div"))
				text="<div xmlns=\"http://www.w3.org/1999/xhtml\">"+text+"</div>";
			buffer.AppendString(text);
			break;
		default:
			buffer.AppendString(node.GetText());
			break;
	}
} // WriteContent

/// <summary>
/// Quotes are escaped only when escapeQuotes is set, so a&lt;b becomes a&amp;lt;b.
/// </summary>
static string Escape(string text, bool escapeQuotes)
{
	TextBuffer2 buffer=new TextBuffer2();
	for (int i=0; i < text.Length; i++)
	{
		char character=text[i];
		switch (character)
		{
			case '<': buffer.Append("&lt;"); break;
			case '>': buffer.Append("&gt;"); break;
			case '&': buffer.Append("&amp;"); break;
			case '"':
			if (escapeQuotes) buffer.Append("&quot;"); else buffer.Append(character); break;
			default:
				buffer.Append(character); break;
		}
	} // for
	return buffer.GetText();
} // Escape

string TypeName(int type)
{
	switch (type)
	{
		case TypeText: return "text";
		case TypeHtml: return "html";
		case TypeXhtml: return "xhtml";
		default: return "";
	}
} // TypeName

/// <summary>
/// The comparison ignores case, and any other value, empty included, counts as text.
/// </summary>
int ParseType(string type)
{
	if (StringUtil2.EqualsIgnoreCase(type, "html")) return TypeHtml;
	if (StringUtil2.EqualsIgnoreCase(type, "xhtml")) return TypeXhtml;
	return TypeText;
} // ParseType

public override object Clone()
{
	// MemberwiseClone is shallow, so the clone shares the same root node tree.
	return MemberwiseClone();
} // Clone
}
} // App.Messaging
