/*
 * Records the namespace declarations of one element: its name, a depth, an enabled flag, and two
 * pairs of parallel prefix/URI lists, a main pair and an extra pair. Lookups scan a key list and
 * return the value at the same position, so both lists of a pair must grow together, as
 * AddNamespace and AddExtraNamespace do. The copy and merge methods push this scope's contents
 * into lists owned by the caller, as ElementScope.LoadFrom does.
 */
using System;
namespace App.Messaging {
internal sealed class NamespaceScope {
private bool enabled = false;
/// <summary>
/// Minus one means no depth has been assigned yet.
/// </summary>
private int depth = -1;
private StringList prefixes = new StringList();
private StringList uris = new StringList();
private StringList extraPrefixes = new StringList();
private StringList extraUris = new StringList();
private ByteBuffer2 elementName = new ByteBuffer2();
public NamespaceScope() {
Reset();
}
public void Reset() {
prefixes.Clear();
uris.Clear();
extraPrefixes.Clear();
extraUris.Clear();
elementName.Reset();
this.enabled = false;
this.depth = -1;
}
public string GetElementName() {
return elementName.GetText();
}
public void SetElementName(string name) {
elementName.SetText(name);
}
public bool IsEnabled() {
return enabled;
}
public void SetEnabled(bool value) {
enabled = value;
}
public void AddNamespace(string prefix, string uri) {
prefixes.Append(prefix);
uris.Append(uri);
}
public void AddExtraNamespace(string prefix, string uri) {
extraPrefixes.Append(prefix);
extraUris.Append(uri);
}
public bool TryGetNamespace(string prefix, ByteBuffer2 uri) {
return TryLookupNamespace(prefixes, uris, prefix, uri);
}
/// <summary>
/// The scan stops at the first equal key, so with duplicate prefixes the earliest one added wins.
/// The result is written only on a hit and is left untouched otherwise.
/// </summary>
public static bool TryLookupNamespace(StringList keys, StringList values, string key, ByteBuffer2 result) {
ByteBuffer2 keyText = new ByteBuffer2();
keyText.SetText(key);
for (int index = 0; index < keys.Size(); index++) {
if (keyText.TextEquals(keys.Get(index))) {
result.SetText(values.Get(index));
return true;
}
}
return false;
}
public bool TryGetExtraNamespace(string prefix, ByteBuffer2 uri) {
ByteBuffer2 prefixText = new ByteBuffer2();
prefixText.SetText(prefix);
for (int index = 0; index < extraPrefixes.Size(); index++) {
if (prefixText.TextEquals(extraPrefixes.Get(index))) {
uri.SetText(extraUris.Get(index));
return true;
}
}
return false;
}
/// <summary>
/// Only the text after the first colon is compared on both sides, so "a:id" finds a stored "b:id",
/// while names without a colon compare whole. The first extra entry whose local part matches
/// supplies the URI.
/// </summary>
public bool TryGetNamespaceIgnoringPrefix(string name, ByteBuffer2 uri) {
ByteBuffer2 localName = new ByteBuffer2();
ByteBuffer2 candidate = new ByteBuffer2();
localName.SetText(name);
int colon = localName.IndexOf(":");
if (colon >= 0) {
localName.RemoveHead(colon + 1);
}
for (int index = 0; index < extraPrefixes.Size(); index++) {
candidate.SetText(extraPrefixes.Get(index));
colon = candidate.IndexOf(":");
if (colon >= 0) {
candidate.RemoveHead(colon + 1);
}
if (localName.TextEquals(candidate.GetText())) {
uri.SetText(extraUris.Get(index));
return true;
}
}
return false;
}
public int GetDepth() {
return this.depth;
}
public void SetDepth(int value) {
this.depth = value;
}
public void CopyNamespaces(StringList target) {
CopyNamespacesFiltered(target, false);
}
public void MergeUrisInto(StringList target) {
for (int index = 0; index < uris.Size(); index++) {
if (target.IndexOf(uris.Get(index)) == -1) {
target.Append(uris.Get(index));
}
}
}
/// <summary>
/// With skipExisting false every prefix is appended, duplicates included. With true only prefixes
/// absent from the target are added. The target is never cleared.
/// </summary>
public void CopyNamespacesFiltered(StringList target, bool skipExisting) {
for (int index = 0; index < prefixes.Size(); index++) {
if (!skipExisting || target.IndexOf(prefixes.Get(index)) == -1) {
target.Append(prefixes.Get(index));
}
}
}
public void CopyExtraNamespaces(StringList target) {
for (int index = 0; index < extraPrefixes.Size(); index++) {
target.Append(extraPrefixes.Get(index));
}
}
public override String ToString() {
ByteBuffer2 text = new ByteBuffer2();
text.SetText(elementName.ToString());
text.AppendString(": ");
text.AppendString(prefixes.ToString());
return text.ToString();
}
}
}
