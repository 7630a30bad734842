/*
 * Tracks one partial match of a slash-separated path: the step it waits on, the element whose
 * children it scans, the child seen most recently, and running counts of the children seen. Each
 * child is fed to Advance in turn, and Matches then tests that child against a PathStep, using the
 * counts for positional predicates.
 */
namespace App.Messaging {
internal sealed class PathMatchState {
private ByteBuffer2 pendingName = new ByteBuffer2();
/// <summary>
/// Both counts are one-based after Advance: elementCount counts every child, and namedCount counts
/// only children whose name matches pendingName.
/// </summary>
private int elementCount = 0;
private int namedCount = 0;
private NamespaceScope firstNamespace = null;
private int stepIndex = -1;
private NamespaceScope currentNamespace = null;
public PathMatchState() {
Reset();
}
public void Reset() {
pendingName.Reset();
elementCount = 0;
namedCount = 0;
stepIndex = -1;
firstNamespace = null;
currentNamespace = null;
}
public int GetStepIndex() {
return stepIndex;
}
public NamespaceScope GetFirstNamespace() {
return firstNamespace;
}
public NamespaceScope GetCurrentNamespace() {
return currentNamespace;
}
public void SetStepIndex(int index) {
stepIndex = index;
}
public void SetFirstNamespace(NamespaceScope scope) {
firstNamespace = scope;
}
public void SetPendingName(string name) {
pendingName.SetText(name);
}
public void Advance(NamespaceScope scope) {
currentNamespace = scope;
elementCount++;
if (pendingName.CountBytes() > 0 && MatchesName(scope, pendingName.GetText())) {
namedCount++;
}
}
public bool Matches(NamespaceScope scope, PathStep step) {
// This is a reference comparison, so only the child passed to Advance most recently can match.
if (currentNamespace != scope) {
return false;
}
if (step.HasNodeName()) {
if (!MatchesName(scope, step.GetNodeName())) {
return false;
}
}
if (step.HasIndex()) {
if (!step.HasNodeName()) {
// Example: for step "item[2]" with pending name "item" and children "a", "item", "item", the third
// Advance leaves elementCount at 3 and namedCount at 2, so the step matches the third child.
if (elementCount != step.GetIndex()) {
return false;
}
} else {
if (namedCount != step.GetIndex()) {
return false;
}
}
}
if (step.HasAttributeFilter()) {
if (!step.MatchesAttribute(scope)) {
return false;
}
}
return true;
}
private bool MatchesName(NamespaceScope scope, string name) {
ByteBuffer2 expected = new ByteBuffer2();
expected.SetText(name);
if (expected.TextEquals(scope.GetElementName())) {
return true;
}
ByteBuffer2 actual = new ByteBuffer2();
actual.AppendString(scope.GetElementName());
ByteBuffer2 suffix = new ByteBuffer2();
suffix.AppendString(":");
suffix.AppendString(expected.GetText());
// The suffix must be strictly shorter, so at least one prefix character must come before the
// colon. "s:Body" matches "Body", ignoring case, but ":Body" does not.
if (suffix.CountBytes() < actual.CountBytes() && actual.EndsWithIgnoreCase(suffix.GetText())) {
return true;
}
return false;
}
}
}
