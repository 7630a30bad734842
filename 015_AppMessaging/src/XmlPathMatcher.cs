/*
 * Decides whether an element, given as its NamespaceScope, is selected by a path expression.
 * ParsePath picks one of four modes: all elements for an empty path or "/", an attribute test for
 * a path starting with "@", a bare element name, or a sequence of slash-separated steps. In path
 * mode a stack of PathMatchState is shared by AdvanceMatches and IsMatch. A match below the root
 * needs AdvanceMatches(parent, element) before IsMatch(element), because a state only matches the
 * child last passed to its Advance.
 */
using System;
namespace App.Messaging {
internal sealed class XmlPathMatcher {
private const int ModeAttribute = 0;
private const int ModeNode = 1;
private const int ModePath = 2;
private const int ModeAll = 3;
private int mode = ModeAttribute;
private ByteBuffer2 sourcePath = new ByteBuffer2();
private PathStep step = new PathStep();
private ObjectList steps = new ObjectList();
private ObjectList states = new ObjectList();
public XmlPathMatcher() {
Reset();
}
public void Reset() {
mode = ModeAttribute;
sourcePath.Reset();
step.Reset();
steps.Clear();
states.Clear();
}
public String GetSourcePath() {
return sourcePath.GetText();
}
public int ParsePath(String path) {
Reset();
ByteBuffer2 text = new ByteBuffer2();
text.SetText(path);
text.Trim();
sourcePath.SetText(path);
int result = 0;
if (text.CountBytes() == 0 || text.TextEquals("/")) {
mode = ModeAll;
} else if (text.StartsWith("@")) {
result = step.Parse(path);
if (result == 0) {
mode = ModeAttribute;
}
} else if (text.StartsWith("/")) {
ByteBuffer2 token = new ByteBuffer2();
QueryStringTokenizer tokenizer = new QueryStringTokenizer();
tokenizer.Reset(path, "/");
while (tokenizer.HasMoreTokens()) {
token.SetText(tokenizer.NextToken());
token.Trim();
// Empty tokens are skipped, so "/a/" gives the same single step as "/a".
if (token.CountBytes() > 0) {
PathStep pathStep = new PathStep();
result = pathStep.Parse(token.GetText());
// The first bad step ends parsing with its code, and the mode is not switched to path.
if (result != 0) {
return result;
}
steps.Add(pathStep);
}
}
if (result == 0) {
mode = ModePath;
}
} else {
result = step.Parse(path);
// A bare name may not carry a predicate, so "item[2]" here is rejected with 1.
if (step.HasAttributeFilter() || step.HasIndex()) {
result = 1;
}
if (result == 0) {
mode = ModeNode;
}
}
return result;
}
public bool IsMatch(NamespaceScope scope) {
if (mode == ModeAll) {
return true;
} else if (mode == ModeAttribute) {
return step.MatchesAttribute(scope);
} else if (mode == ModeNode) {
return step.MatchesNode(scope);
} else if (mode == ModePath) {
if (states.Size() == 0) {
return false;
}
PathMatchState state = (PathMatchState)states.GetLast();
if (state.GetCurrentNamespace() == null) {
// A state not yet advanced matches only when its step index is past the last step. For example,
// root "doc" consumes the single step of "/doc" and reaches index 1.
if (state.GetStepIndex() >= steps.Size()) {
return true;
}
} else {
PathStep current = (PathStep)steps.Get(state.GetStepIndex());
if (state.Matches(scope, current)) {
if (state.GetStepIndex() == steps.Size() - 1) {
return true;
}
// When a step matches but is not the last, a state for the next step is pushed with this element
// as the parent whose children it scans, and IsMatch itself still returns false.
PathMatchState next = new PathMatchState();
next.SetFirstNamespace(scope);
next.SetStepIndex(state.GetStepIndex() + 1);
if (steps.Size() > state.GetStepIndex() + 1) {
PathStep nextStep = (PathStep)steps.Get(state.GetStepIndex() + 1);
next.SetPendingName(nextStep.GetNodeName());
}
states.Add(next);
}
}
} else {
return false;
}
return false;
}
public void AdvanceMatches(NamespaceScope parent, NamespaceScope child) {
if (mode != ModePath) {
return;
}
if (parent == null) {
// A null parent marks the root. Earlier states are dropped, and the root is tested against the
// first step.
states.Clear();
PathMatchState state = new PathMatchState();
state.SetFirstNamespace(child);
PathStep first = (PathStep)steps.Get(0);
bool matched = false;
// A first step with a predicate is not consumed by the root and stays at index 0. Otherwise the
// root must match that step by name, or no state is added and nothing matches in path mode.
if (first.HasAttributeFilter() || first.HasIndex()) {
state.SetStepIndex(0);
matched = true;
} else if (first.MatchesNode(child)) {
state.SetStepIndex(1);
matched = true;
}
if (steps.Size() > 1) {
PathStep second = (PathStep)steps.Get(1);
state.SetPendingName(second.GetNodeName());
}
if (matched) {
states.Add(state);
}
} else {
for (int index = 0; index < states.Size(); index++) {
PathMatchState current = (PathMatchState)states.Get(index);
if (current.GetFirstNamespace() == parent) {
current.Advance(child);
// Advancing a parent's state drops every state pushed after it, which belonged to the subtree of
// an earlier sibling.
for (int removeIndex = states.Size() - 1; removeIndex > index; removeIndex--) {
states.RemoveAt(removeIndex);
}
}
}
}
}
}
}
