/*
 * Holds one element's numeric id, a snapshot of the prefixes and URIs in scope taken from a
 * NamespaceScope, and a duplicate-free list of namespace names marked as used. LoadFrom fills the
 * snapshot and TryGetUri resolves a prefix against it. The used list is kept separately through
 * the add, remove, contains and copy calls.
 */
using System;
namespace App.Messaging {
internal sealed class ElementScope {
/// <summary>
/// Minus one marks an element with no id assigned, and Reset restores it.
/// </summary>
private int elementId = -1;
private StringList namespaces = new StringList();
private StringList uris = new StringList();
private StringList usedNamespaces = new StringList();
public ElementScope() {
Reset();
}
public void Reset() {
usedNamespaces.Clear();
elementId = -1;
namespaces.Clear();
uris.Clear();
}
public int GetElementId() {
return elementId;
}
public void SetElementId(int id) {
elementId = id;
}
/// <summary>
/// Prefixes are appended as they are, duplicates included, while URIs are added only when the list
/// does not already hold them.
/// </summary>
public void LoadFrom(NamespaceScope scope) {
scope.CopyNamespaces(namespaces);
scope.MergeUrisInto(uris);
}
public bool TryGetUri(string prefix, ByteBuffer2 uri) {
return NamespaceScope.TryLookupNamespace(namespaces, uris, prefix, uri);
}
public bool ContainsUsedNamespace(string name) {
ByteBuffer2 text = new ByteBuffer2();
text.SetText(name);
for (int index = 0; index < usedNamespaces.Size(); index++) {
if (text.TextEquals(usedNamespaces.Get(index))) {
return true;
}
}
return false;
}
public int GetUsedCount() {
return usedNamespaces.Size();
}
/// <summary>
/// Checking first keeps each name at most once, so GetUsedCount counts distinct names.
/// </summary>
public void AddUsedNamespace(string name) {
if (!ContainsUsedNamespace(name)) {
usedNamespaces.Append(name);
}
}
public void RemoveUsedNamespace(string name) {
ByteBuffer2 text = new ByteBuffer2();
text.SetText(name);
for (int index = usedNamespaces.Size() - 1; index >= 0; index--) {
if (text.TextEquals(usedNamespaces.Get(index))) {
usedNamespaces.RemoveAt(index);
return;
}
}
}
/// <summary>
/// The target is cleared first, so afterwards it holds exactly the used names in the order they
/// were added.
/// </summary>
public void CopyUsedNamespacesTo(StringList target) {
target.Clear();
for (int index = 0; index < usedNamespaces.Size(); index++) {
target.Append(usedNamespaces.Get(index));
}
}
public override String ToString() {
ByteBuffer2 text = new ByteBuffer2();
text.SetText("XmlElementId:");
text.AppendString(elementId + "");
text.AppendString(" UsedNS:");
text.AppendString(usedNamespaces.ToString());
text.AppendString(" EleNS:");
text.AppendString(namespaces.ToString());
return text.ToString();
}
}
}
