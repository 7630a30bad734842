/*
 * Parses and evaluates one path step: a bare element name, an attribute test "@name=value", or a
 * name followed by one bracketed predicate holding either such a test or a positive index. Parse
 * and its helpers return 0 on success and 1 on rejection. The parsed parts are read through the
 * Has and Get methods and applied to a NamespaceScope by MatchesNode and MatchesAttribute.
 */
namespace App.Messaging {
internal sealed class PathStep {
private int index = -1;
private ByteBuffer2 attributeName = new ByteBuffer2();
private ByteBuffer2 attributeValue = new ByteBuffer2();
private ByteBuffer2 nodeName = new ByteBuffer2();
public PathStep() {
Reset();
}
public void Reset() {
index = -1;
attributeName.Reset();
attributeValue.Reset();
nodeName.Reset();
}
private void SubstringRange(ByteBuffer2 buffer, int start, int end) {
buffer.KeepRange(start, end);
}
private void SubstringFrom(ByteBuffer2 buffer, int start) {
buffer.RemoveHead(start);
}
public int Parse(string step) {
Reset();
ByteBuffer2 text = new ByteBuffer2();
text.SetText(step);
if (text.StartsWith("@")) {
return ParseAttribute(text.GetText());
}
int open = text.IndexOf("[");
int close = text.IndexOf("]");
// Example: "book[@lang='en']" gives node name "book" and predicate "@lang='en'", while "[2]"
// leaves the node name empty and sets index 2.
if (open >= 0 && close > open) {
ByteBuffer2 predicate = new ByteBuffer2();
nodeName.SetText(step);
SubstringRange(nodeName, 0, open);
nodeName.Trim();
predicate.SetText(step);
SubstringRange(predicate, open + 1, close);
predicate.Trim();
SubstringFrom(text, close + 1);
text.Trim();
// Any text after the closing bracket, as in "a[1]b", rejects the whole step and clears the node
// name.
if (text.CountBytes() > 0) {
nodeName.Reset();
return 1;
}
if (predicate.StartsWith("@")) {
return ParseAttribute(predicate.GetText());
}
return ParseIndex(predicate.GetText());
}
if (open < 0 && close < 0) {
nodeName.SetText(step);
nodeName.Trim();
return 0;
}
return 1;
}
public bool HasIndex() {
return index > 0;
}
public bool HasAttributeFilter() {
// Both parts must be non-empty, so "@x=" parses with code 0 yet yields no filter.
return attributeName.CountBytes() > 0 && attributeValue.CountBytes() > 0;
}
public bool HasNodeName() {
return nodeName.CountBytes() > 0;
}
public string GetNodeName() {
return nodeName.GetText();
}
public int GetIndex() {
return index;
}
public bool MatchesAttribute(NamespaceScope scope) {
ByteBuffer2 value = new ByteBuffer2();
// The attribute name is looked up among the scope's extra pairs by the part after any colon, and
// the URI stored there must equal the expected value.
return scope.TryGetNamespaceIgnoringPrefix(attributeName.GetText(), value) && value.TextEquals(attributeValue.GetText());
}
public bool MatchesNode(NamespaceScope scope) {
if (nodeName.TextEquals(scope.GetElementName())) {
return true;
}
ByteBuffer2 name = new ByteBuffer2();
name.AppendString(scope.GetElementName());
ByteBuffer2 suffix = new ByteBuffer2();
suffix.AppendString(":");
suffix.AppendString(nodeName.GetText());
if (suffix.CountBytes() < name.CountBytes() && name.EndsWithIgnoreCase(suffix.GetText())) {
return true;
}
return false;
}
private int ParseAttribute(string text) {
ByteBuffer2 buffer = new ByteBuffer2();
buffer.SetText(text);
if (buffer.StartsWith("@")) {
int equals = buffer.IndexOf('=');
if (equals > 0) {
attributeName.SetText(buffer.GetText());
attributeValue.SetText(buffer.GetText());
SubstringRange(attributeName, 1, equals);
SubstringFrom(attributeValue, equals + 1);
attributeName.Trim();
attributeValue.Trim();
// Only matching double or single quotes around the value are stripped, so mismatched quotes stay
// in the value.
if (attributeValue.StartsWith("\"") && attributeValue.EndsWithIgnoreCase("\"")) {
attributeValue.Unquote('"');
} else if (attributeValue.StartsWith("'") && attributeValue.EndsWithIgnoreCase("'")) {
attributeValue.Unquote('\'');
}
return 0;
}
}
attributeName.Reset();
attributeValue.Reset();
return 1;
}
private int ParseIndex(string text) {
ByteBuffer2 buffer = new ByteBuffer2();
buffer.SetText(text);
index = buffer.ParseInt();
// A zero or negative number is rejected, and the index goes back to minus one.
if (index > 0) {
return 0;
}
index = -1;
return 1;
}
}
}
