/*
 * Keeps a list of entry objects in step with the "entry" child nodes of an XML node, so that each
 * insert, add, removal or clear changes both. A list position becomes a child position by adding
 * the index of the first "entry" child, so the entries are expected to sit together.
 */
using System;

namespace App.Messaging {
internal sealed class EntryCollection:ObjectList,System.ICloneable {
/// <summary>
/// Returns the position of the first "entry" child, or 0 when there is none; children title, id,
/// entry give 2.
/// </summary>
int FirstEntryIndex()
{
	int index=0;
	int count=Document.GetChildCount();
	for (; index < count; index++)
	if (Document.GetChildAt(index).GetName().Equals("entry")) break;
	if (index!=count) return index;
	return 0;
} // FirstEntryIndex

public void SetDocument(XmlNode2 document)
{
	this.Document=document;
} // SetDocument

internal override void InsertEntry(int index, object entry)
{
	int first=FirstEntryIndex();
	Document.InsertChild(((FeedEntry)entry).GetRoot(), first+index);
	base.InsertEntry(index, entry);
} // InsertEntry

public override int Add(object entry)
{
	Document.AppendChild(((FeedEntry)entry).GetRoot());
	return base.Add(entry);
} // Add

/// <summary>
/// Adds to the list only, for entries whose nodes already sit in the document.
/// </summary>
public void AddEntry(object entry)
{
	base.Add(entry);
} // AddEntry

public override void Clear()
{
	while (Document.FindChild("entry")!=null)
	Document.RemoveByPath("entry");
	base.Clear();
} // Clear

internal override bool RemoveEntry(object entry)
{
	Document.RemoveChild(((FeedEntry)entry).GetRoot());
	return base.RemoveEntry(entry);
} // RemoveEntry

internal override void RemoveAt(int index)
{
	int first=FirstEntryIndex();
	Document.RemoveAt(first+index);
	base.RemoveAt(index);
} // RemoveAt

internal override void InsertEntryAt(object entry, int index)
{
	int first=FirstEntryIndex();
	Document.InsertChild(((FeedEntry)entry).GetRoot(), first+index);
	base.InsertEntryAt(entry, index);
} // InsertEntryAt


internal EntryCollection(XmlNode2 document)
{
	Document=document;
} // EntryCollection

internal XmlNode2 Document;

}
} // App.Messaging
