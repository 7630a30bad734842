/*
 * Parses one path step into an optional node name plus either a positive index or an attribute
 * name/value filter, and tests a NamespaceScope against it. Parse and its helpers return 0 on
 * success and 1 on failure. Parse calls Reset first, so fields from an earlier parse never carry
 * over.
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
attributeName.u();
attributeValue.u();
nodeName.u();
}
private void SubstringRange(ByteBuffer2 buffer, int start, int end) {
buffer.B(start, end);
}
private void SubstringFrom(ByteBuffer2 buffer, int start) {
buffer.wq(start);
}
/// <summary>
/// A leading @ is a bare attribute filter. A '[' followed later by ']' splits into a node name and
/// a predicate. No brackets at all gives a plain node name. Any other bracket layout, such as a
/// lone bracket or ']' before '[', returns 1.
/// </summary>
public int Parse(string step) {
Reset();
ByteBuffer2 text = new ByteBuffer2();
text.y(step);
if (text.wl("@")) {
return ParseAttribute(text.B());
}
int open = text.wC("[");
int close = text.wC("]");
if (open >= 0 && close > open) {
ByteBuffer2 predicate = new ByteBuffer2();
nodeName.y(step);
SubstringRange(nodeName, 0, open);
nodeName.O();
predicate.y(step);
SubstringRange(predicate, open + 1, close);
predicate.O();
SubstringFrom(text, close + 1);
text.O();
// Any text left after ']' fails the step and clears the node name.
if (text.w() > 0) {
nodeName.u();
return 1;
}
if (predicate.wl("@")) {
return ParseAttribute(predicate.B());
}
return ParseIndex(predicate.B());
}
if (open < 0 && close < 0) {
nodeName.y(step);
nodeName.O();
return 0;
}
return 1;
}
public bool HasIndex() {
return index > 0;
}
public bool HasAttributeFilter() {
return attributeName.w() > 0 && attributeValue.w() > 0;
}
public bool HasNodeName() {
return nodeName.w() > 0;
}
public string GetNodeName() {
return nodeName.B();
}
public int GetIndex() {
return index;
}
public bool MatchesAttribute(NamespaceScope scope) {
ByteBuffer2 value = new ByteBuffer2();
return scope.TryGetNamespaceIgnoringPrefix(attributeName.B(), value) && value.wd(attributeValue.B());
}
public bool MatchesNode(NamespaceScope scope) {
if (nodeName.wd(scope.GetElementName())) {
return true;
}
ByteBuffer2 name = new ByteBuffer2();
name.w(scope.GetElementName());
ByteBuffer2 suffix = new ByteBuffer2();
suffix.w(":");
suffix.w(nodeName.B());
if (suffix.w() < name.w() && name.wa(suffix.B())) {
return true;
}
return false;
}
private int ParseAttribute(string text) {
ByteBuffer2 buffer = new ByteBuffer2();
buffer.y(text);
if (buffer.wl("@")) {
// equals must be above 0, so "@=x" is rejected. The name range starts at 1 to skip the '@'. The
// value starts just after '='.
int equals = buffer.wM('=');
if (equals > 0) {
attributeName.y(buffer.B());
attributeValue.y(buffer.B());
SubstringRange(attributeName, 1, equals);
SubstringFrom(attributeValue, equals + 1);
attributeName.O();
attributeValue.O();
if (attributeValue.wl("\"") && attributeValue.wa("\"")) {
attributeValue.wO('"');
} else if (attributeValue.wl("'") && attributeValue.wa("'")) {
attributeValue.wO('\'');
}
return 0;
}
}
attributeName.u();
attributeValue.u();
return 1;
}
private int ParseIndex(string text) {
ByteBuffer2 buffer = new ByteBuffer2();
buffer.y(text);
// Only a positive value is kept. A result of 0 or less resets index to -1 and returns 1, in line
// with HasIndex's index > 0 rule.
index = buffer.g();
if (index > 0) {
return 0;
}
index = -1;
return 1;
}
}
}
