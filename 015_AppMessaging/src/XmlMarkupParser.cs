/*
 * Parses XML-like markup incrementally. Text from AppendText, AppendChars, ReadFromStream or
 * ParseText is appended to CharBuffer, and Feed runs the ParseTo state machine from the current
 * position to the new end, so input may arrive in chunks split anywhere and each state resumes on
 * the next chunk. Integer offsets into CharBuffer, not copied strings, mark the pending raw token,
 * text run, name or value, and entity, and every handler reads its slice from those offsets.
 * Recognized pieces are reported through virtual On* methods that forward to an optional
 * IHtmlEventSink. With elementStackEnabled the parser also checks tag balance and resolves
 * namespace prefixes through a scope stack, and with buildDom it builds an XmlNode2 tree that
 * SelectXPathNode and EvaluateXPath navigate. Trailing text stays pending until FinishDocument,
 * ValidateEndOfInput or a later tag flushes it, so a parse should end with one of those calls.
 */
namespace App.Messaging {
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.IO;
  /// <summary>
  /// Settings inherited from AuthenticatorSettings are extended through ReadFeature, which handles
  /// this parser's named options and passes any other name on to the base class.
  /// </summary>
  internal class XmlMarkupParser : AuthenticatorSettings {
    public const int ReadChunkSize = 10000;
    /// <summary>
    /// Error codes carried by the CodedException instances thrown in this class; when an unknown
    /// prefix is tolerated, ReportError hands the same code to the sink instead of throwing.
    /// </summary>
    public const int UnbalancedElementError = 201;
    public const int InvalidIndexError = 202;
    public const int InvalidAttributeError = 203;
    public const int InvalidMarkupError = 204;
    public const int InvalidEndStateError = 205;
    public const int UnbalancedDocumentError = 206;
    public const int InvalidXPathError = 207;
    public const int IllegalStateError = 208;
    public const int NotSupportedError = 209;
    public const int DomUnavailableError = 210;
    /// <summary>
    /// Thrown by the attribute lookups when a name is not found and errorOnEmptyAttribute is set;
    /// otherwise they return an empty string.
    /// </summary>
    public const int AttributeMissingError = 107;
    public const int LargeDocumentLimit = 10201;
    /// <summary>
    /// FlushPending modes. FlushText reports the pending run as text, FlushAttribute reports it
    /// through OnAttributeValue, FlushTrailing reports it as text but sends trailing whitespace to
    /// OnAttributeValue unless preserveWhitespace is set, and FlushLine reports text up to trailing
    /// whitespace and leaves that whitespace pending.
    /// </summary>
    private const int FlushText = 0;
    protected internal const int TextNodeKind = 0;
    private const int FlushAttribute = 1;
    protected internal const int ElementNodeKind = 1;
    private const int FlushTrailing = 2;
    private const int FlushLine = 3;
    /// <summary>
    /// States for ParseTo. The values are not contiguous and only their identity matters;
    /// ResetState returns to StateText, and ValidateEndOfInput accepts only StateText and
    /// StateAfterMarkup as end states, so input that stops inside a tag, comment, declaration or
    /// entity is rejected there.
    /// </summary>
    private const int StateText = 0;
    private const int StateTagName = 1;
    private const int StateTagOpen = 2;
    private const int StateInTag = 3;
    private const int StateAttributeName = 4;
    private const int StateAfterAttributeName = 5;
    private const int StateBeforeAttributeValue = 6;
    private const int StateUnquotedValue = 7;
    private const int StateAfterMarkup = 8;
    private const int StateSingleQuotedValue = 11;
    private const int StateDoubleQuotedValue = 12;
    private const int StateEndTagStart = 13;
    private const int StateEndTagName = 29;
    private const int StateTextEntity = 14;
    private const int StateUnquotedEntity = 15;
    private const int StateSingleQuotedEntity = 16;
    private const int StateDoubleQuotedEntity = 17;
    private const int StateAfterEndTag = 18;
    private const int StateCommentStart = 19;
    private const int StateComment = 20;
    private const int StateCommentDash = 30;
    private const int StateCommentEnd = 31;
    private const int StateProcessingInstruction = 21;
    private const int StateMarkupDeclaration = 22;
    private const int StateDocType = 23;
    private const int StateMarkedSection = 24;
    private const int StateMarkedSectionKeyword = 25;
    private const int StateDocTypeSingleQuote = 26;
    private const int StateDocTypeDoubleQuote = 27;
    private const int StateDocTypeSubset = 28;
    /// <summary>
    /// Bit flags stored per character in the class tables. A character can carry several, so
    /// NameStartFlags sets both name bits: anything that may start a name may also continue it.
    /// </summary>
    private const byte CharWhitespace = 1;
    private const byte CharNameStart = 2;
    private const byte CharName = 4;
    private const byte NameStartFlags = CharNameStart | CharName;
    /// <summary>
    /// When stringProcessingMode equals this value, ResolveEntity decodes entities even if no DOM
    /// is being built.
    /// </summary>
    private const int DecodeEntitiesMode = 1;
    /// <summary>
    /// StartElement compares tag names to this case-insensitively; while inScript is set,
    /// ScanTagName does not open new start tags, so markup inside a script element stays text until
    /// the matching end tag clears the flag.
    /// </summary>
    private const string ScriptTag = "SCRIPT";
    private const string XmlnsPrefix = "xmlns";
    private const string UnbalancedTagMessage = "Unbalanced element tag: ";
    private const string MarkedSectionKeyword = "CD" + "ATA";
    /// <summary>
    /// Matches name=value pairs in a processing instruction: group 1 is the name and group 3 the
    /// value, which is either quoted, with the quote captured in group 2 and matched again at the
    /// end, or a run of word characters.
    /// </summary>
    private static PatternMatcher declarationPattern;
    /// <summary>
    /// Shared table with one entry per UTF-16 code unit. Each instance reads it through charFlags
    /// until a setter calls EnsureOwnCharFlags, which copies it, so additions made on one parser
    /// never reach other parsers.
    /// </summary>
    public static byte[] NameCharFlags;
    private int state;
    /// <summary>
    /// Interns tag and attribute names read from buffer slices; ResetState replaces it with an
    /// empty table for each document.
    /// </summary>
    private StringTable nameTable;
    private string tagName;
    private string attributeName;
    /// <summary>
    /// Holds the input text, and every offset field below indexes into it. With cacheContent off,
    /// CompactBuffer drops the consumed prefix before each append and shifts the offsets, so
    /// earlier slices are no longer available.
    /// </summary>
    protected internal StringBuilder CharBuffer;
    /// <summary>
    /// Enables tag balance checks through OpenElements and namespace resolution through
    /// namespaceScopes and elementInfos; SetBuildDom(true) turns it on.
    /// </summary>
    private bool elementStackEnabled;
    private bool buildDom;
    /// <summary>
    /// While true the whole input stays in CharBuffer. GetOpenTagText and GetElementContent return
    /// empty strings when it is false, because node offsets would no longer match a compacted
    /// buffer.
    /// </summary>
    private bool cacheContent = true;
    private bool htmlComments;
    /// <summary>
    /// Names of the currently open elements, innermost last; EndElement requires a closing name to
    /// equal the last entry.
    /// </summary>
    protected internal ObjectList OpenElements;
    private NamespaceScopeStack namespaceScopes;
    /// <summary>
    /// Namespace declarations collected while collectNamespaces is true, exposed through
    /// GetNamespaceAt, GetNamespaces and GetNamespaceCount.
    /// </summary>
    protected internal ObjectList NamespaceDeclarations;
    /// <summary>
    /// Attributes of the tag being read. ScanText gives it a fresh list at each '&lt;' unless
    /// callbackMode is set, so the list handed to a new XmlNode2 is not filled again by the next
    /// tag.
    /// </summary>
    protected internal ObjectList Attributes;
    private bool collectNamespaces = true;
    /// <summary>
    /// Path recorded by the last successful EvaluateXPath, as the node's own path when
    /// resolveXPathOnSet is true, otherwise as given.
    /// </summary>
    private string lastValue = "";
    protected internal bool resolveXPathOnSet = true;
    protected internal XmlNode2 DocumentRoot;
    protected internal XmlNode2 CurrentNode;
    private string extraNameStartChars;
    private string extraNameChars;
    /// <summary>
    /// One-entry cache for SelectXPathNode. It is reused only for a repeated absolute path, and
    /// lastXPath is cleared when input is appended, the tree is trimmed or a document ends, which
    /// invalidates it.
    /// </summary>
    private XmlNode2 lastXPathNode;
    private string lastXPath;
    private bool inScript;
    /// <summary>
    /// Collects an attribute value in pieces once an entity interrupts it; valueBuffered tells
    /// GetTextValue to return this buffer plus the remaining slice instead of a single slice.
    /// </summary>
    private TextBuffer2 valueBuffer = new TextBuffer2();
    private bool preserveWhitespace;
    private bool errorOnEmptyAttribute;
    /// <summary>
    /// Bit 1 tolerates unknown attribute prefixes and bit 2 unknown element prefixes. The default 3
    /// sets both, so unknown prefixes are reported through ReportError and resolve to an empty URI
    /// instead of throwing.
    /// </summary>
    private int parseOptions = 3;
    /// <summary>
    /// When true, ScanText flushes text at each newline through FlushLine, so long text is reported
    /// line by line.
    /// </summary>
    private bool preserveNewlines = true;
    /// <summary>
    /// When true, Feed and ParseText call the base member y after each chunk of input.
    /// </summary>
    private bool checkPendingException = true;
    /// <summary>
    /// Starts as the shared NameCharFlags table; EnsureOwnCharFlags swaps in a private copy before
    /// any change.
    /// </summary>
    private byte[] charFlags = NameCharFlags;
    private bool preservePrefixes = true;
    private string documentEncoding = "";
    private bool valueBuffered;
    /// <summary>
    /// ElementInfo for each open element while the element stack is on, pushed by StartElement and
    /// popped by a matching EndElement; RegisterNamespaceDeclaration fills in URIs for entries that
    /// still have none.
    /// </summary>
    private Stack<ElementInfo> elementInfos = new Stack<ElementInfo>();
    /// <summary>
    /// Index of the next unread character in CharBuffer. After Feed returns it equals the buffer
    /// length, which AppendText and AppendChars rely on when they pass position plus the appended
    /// length as the new end.
    /// </summary>
    private int position;
    /// <summary>
    /// rawStart to rawEnd spans the markup or text just consumed and is returned by GetTokenText;
    /// handlers set rawStart to rawEnd once a piece has been reported, and CompactBuffer may
    /// discard everything before rawStart.
    /// </summary>
    private int rawStart;
    private int rawEnd;
    /// <summary>
    /// textStart to textEnd is the pending character data; the range counts as empty whenever
    /// textStart is not below textEnd, and FlushPending reports it and then moves textStart to
    /// textEnd.
    /// </summary>
    private int textStart;
    private int textEnd;
    /// <summary>
    /// tokenStart to tokenEnd, end exclusive, is the current tag name, attribute name, attribute
    /// value, comment, declaration or end-tag name, depending on the state.
    /// </summary>
    private int tokenStart;
    private int tokenEnd;
    /// <summary>
    /// entityStart to entityEnd is the entity name between '&amp;' and its terminator, without
    /// either of them.
    /// </summary>
    private int entityStart;
    private int entityEnd;
    /// <summary>
    /// Index of the '&lt;' that opened the current tag, set in StateTagOpen; StartElement stores it
    /// in the new node and EndElement uses it as the end of the element's content.
    /// </summary>
    private int tagStart;
    private IHtmlEventSink eventSink;
    /// <summary>
    /// Mirrors SetAllowLeadingDigit; the digit bits themselves live in charFlags.
    /// </summary>
    private bool allowLeadingDigit;
    private bool entityExpansionDisabled;
    private bool entityEventDisabled;
    /// <summary>
    /// In callback mode attribute and declaration pairs go to OnProcessingInstruction instead of
    /// into Attributes, and ScanText keeps the same Attributes list across tags.
    /// </summary>
    private bool callbackMode;
    private int stringProcessingMode;

    /// <summary>
    /// Builds NameCharFlags once for all instances. The ranges follow the XML name character
    /// classes within the Basic Multilingual Plane, for example 65 to 90 is 'A' to 'Z' and 97 to
    /// 122 is 'a' to 'z'. Surrogate code units are left unflagged, so a character outside that
    /// plane ends a name.
    /// </summary>
    static XmlMarkupParser() {
      declarationPattern = new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
      // One entry per UTF-16 code unit, so any char value is a valid index.
      NameCharFlags = new byte[0x10000];
      NameCharFlags[' '] |= CharWhitespace;
      NameCharFlags['\t'] |= CharWhitespace;
      NameCharFlags['\n'] |= CharWhitespace;
      NameCharFlags['\r'] |= CharWhitespace;
      NameCharFlags['\f'] |= CharWhitespace;
      NameCharFlags[':'] |= NameStartFlags;
      NameCharFlags['_'] |= NameStartFlags;
      MarkRange(65, 90, NameStartFlags);
      MarkRange(97, 122, NameStartFlags);
      MarkRange(192, 214, NameStartFlags);
      MarkRange(216, 246, NameStartFlags);
      MarkRange(248, 767, NameStartFlags);
      MarkRange(880, 893, NameStartFlags);
      MarkRange(895, 8191, NameStartFlags);
      MarkRange(8204, 8205, NameStartFlags);
      MarkRange(8304, 8591, NameStartFlags);
      MarkRange(11264, 12271, NameStartFlags);
      MarkRange(12289, 55295, NameStartFlags);
      MarkRange(63744, 64975, NameStartFlags);
      MarkRange(65008, 65533, NameStartFlags);
      // These characters may continue a name but not start one; for example "a-1" is a name, while
      // "1a" is not unless SetAllowLeadingDigit adds the start bit to the digits.
      NameCharFlags['-'] |= CharName;
      NameCharFlags['.'] |= CharName;
      NameCharFlags[183] |= CharName;
      MarkRange(48, 57, CharName);
      MarkRange(768, 879, CharName);
      MarkRange(8255, 8256, CharName);
    }

    /// <summary>
    /// ORs the flags into each entry from first to last, both ends inclusive; existing bits are
    /// kept, so ranges may overlap.
    /// </summary>
    private static void MarkRange(int first, int last, byte flags) {
      for (int code = first; code <= last; code++) {
        NameCharFlags[code] |= flags;
      }
    }

    //Methods
    public XmlMarkupParser(Object sink, Object owner) : base (owner) {
      // An object that is not an IHtmlEventSink is ignored and no sink is attached; parsing still
      // works, but the On* methods then only return.
      if (sink is IHtmlEventSink) {
        eventSink = (IHtmlEventSink)sink;
      }
      // Initialize creates the lists before ResetState runs, because ResetState clears them.
      Initialize();
    }



    /// <summary>
    /// Releases the lists, name table, buffer and tree before the base class resets itself.
    /// </summary>
    public override void ResetBase(bool disposing) {
      OpenElements = null;
      namespaceScopes = null;
      Attributes = null;
      NamespaceDeclarations = null;
      nameTable = null;
      DocumentRoot = null;
      CurrentNode = null;
      CharBuffer = null;
      base.ResetBase(disposing);
    }
    /// <summary>
    /// Like the constructor, ignores objects that are not an IHtmlEventSink; in that case the
    /// previous sink stays attached.
    /// </summary>
    public void SetEventSink(Object sink) {
      if (sink is IHtmlEventSink) {
        eventSink = (IHtmlEventSink)sink;
      }
    }
    /// <summary>
    /// Handles one named option per call. A read request returns the current value as text, with
    /// bools as "True" or "False"; a write request applies the value and returns an empty string.
    /// HasXPath is answered only on writes, XContents and RawText only on reads, and any other
    /// name, or a request of the unhandled kind for those three, goes to the base class.
    /// </summary>
    protected internal override string ReadFeature(ConfigRequest request) {
      if (request.IsNamed("IgnoreBadAttributePrefixes")) {
        if (request.IsRead()) {
          return IsIgnoreBadAttributePrefixes().ToString();
        } else {
          SetIgnoreBadAttributePrefixes(request.GetBool());
        }
      } else if (request.IsNamed("IgnoreBadElementPrefixes")) {
        if (request.IsRead()) {
          return IsIgnoreBadElementPrefixes().ToString();
        } else {
          SetIgnoreBadElementPrefixes(request.GetBool());
        }
      } else if (request.IsNamed("CacheContent")) {
        if (request.IsRead()) {
          return IsCacheContent().ToString();
        } else {
          SetCacheContent(request.GetBool());
        }
      } else if (request.IsNamed("DisableEvalEntityEvent")) {
        if (request.IsRead()) {
          return IsEntityEventDisabled().ToString();
        } else {
          SetEntityEventDisabled(request.GetBool());
        }
      } else if (request.IsNamed("HTMLComments")) {
        if (request.IsRead()) {
          return this.htmlComments.ToString();
        } else {
        htmlComments = request.GetBool();
        }
      }
      else if (request.IsNamed("ResolveXPathOnSet")) {
        if (request.IsRead()) {
          return resolveXPathOnSet.ToString();
        } else {
          this.SetResolveXPathOnSet(request.GetBool());
        }
      } else if (request.IsNamed ("CustomNamespace")) {
        // There is no stored value to read back; a write registers a "prefix:uri" declaration.
        if (request.IsRead()) {
          return "";
        } else {
          this.RegisterNamespaceDeclaration(request.GetRawValue());
        }  
      } else if (request.IsNamed("PreserveWhitespace")) {
        if (request.IsRead()) {
          return preserveWhitespace.ToString();
        } else {
          this.SetPreserveWhitespace(request.GetBool());
        }  
      } else if (request.IsNamed("ErrorOnEmptyAttr")) {
        if (request.IsRead()) {
          return errorOnEmptyAttribute.ToString();
        } else {errorOnEmptyAttribute = request.GetBool();}
      } 
      else if (request.IsNamed("HasXPath") && !request.IsRead()) {
        return HasXPathMatch(request.GetRawValue()).ToString();
      }
      else if (request.IsNamed("CheckPendingException")) {
        if (request.IsRead()) {
          return checkPendingException.ToString();
        } else {
          checkPendingException = request.GetBool();
        }
      } else if (request.IsNamed("AllowLeadingDigit")) {
        if (request.IsRead()) {
          return IsAllowLeadingDigit().ToString();
        } else {
          SetAllowLeadingDigit(request.GetBool());
        }
      } else if (request.IsNamed("XContents") && request.IsRead()) {
        return GetElementContent();
      } else if (request.IsNamed("RawText") && request.IsRead()) {
        return GetTokenText();
      } else if (request.IsNamed("StringProcessingOptions")) {
        if (request.IsRead()) {
          return GetStringProcessingMode().ToString();
        } else {
          SetStringProcessingMode(request.GetInt());}
      } else {
        return base.ReadFeature(request);
      }
      return "";}
    protected internal bool IsPreserveWhitespace() {
      return preserveWhitespace;
    }
    protected internal void SetPreserveWhitespace(bool value) {
      this.preserveWhitespace = value;
    }
    protected internal bool IsEntityExpansionDisabled() {
      return entityExpansionDisabled;
    }
    protected internal void SetEntityExpansionDisabled(bool value) {
      entityExpansionDisabled = value;
    }
    protected internal bool IsPreservePrefixes() {
      return preservePrefixes;
    }
    protected internal void SetPreservePrefixes(bool value) {
      preservePrefixes = value;
    }
    protected internal bool IsEntityEventDisabled() {
      return entityEventDisabled;
    }
    protected internal void SetEntityEventDisabled(bool value) {
      entityEventDisabled = value;
    }
    protected internal bool IsCallbackMode() {
      return callbackMode;
    }
    protected internal void SetCallbackMode(bool value) {
      this.callbackMode = value;
    }
    protected internal int GetStringProcessingMode() {
      return stringProcessingMode;
    }
    protected internal void SetStringProcessingMode(int value) {
      this.stringProcessingMode = value;
    }



    /// <summary>
    /// Takes "prefix:uri" and splits at the first colon, so "a:urn:x" gives prefix "a" and URI
    /// "urn:x"; text with no colon is ignored. While elementInfos holds entries, the declaration is
    /// not placed in a scope; it only fills the URI of open entries with that prefix and an empty
    /// URI. With no open entries it is declared in the current scope for later lookups.
    /// </summary>
    public void RegisterNamespaceDeclaration(string declaration) {
      int colon = declaration.IndexOf(":");
      if (colon > - 1) {
        string prefix = StringUtil2.Substring(declaration, 0, colon);
        string uri = StringUtil2.Substring(declaration, colon + 1);
        XmlAttribute entry = new XmlAttribute(uri, prefix);
        if (collectNamespaces) {
          NamespaceDeclarations.Add(entry);
        }
        if (elementInfos.Count > 0) {
          System.Collections.IEnumerator enumerator = (elementInfos.GetEnumerator());
          while (enumerator.MoveNext()) {
            ElementInfo info = (ElementInfo)enumerator.Current;
            if (info.Prefix.Equals(prefix) && info.NamespaceUri.Equals("")) {
              info.NamespaceUri = uri;
            }
          }
        } else {
          namespaceScopes.Declare(entry);
        }
      }
    }
    public bool IsResolveXPathOnSet() {
      return this.resolveXPathOnSet;
    }
    public void SetResolveXPathOnSet(bool value) {
      this.resolveXPathOnSet = value;
    }
    public void NoOpText(string text) {
    }
    public void SetIgnoreBadAttributePrefixes(bool value) {
      // Bit 1 of parseOptions; the other bits are kept.
      parseOptions = value ? parseOptions | 1 : parseOptions & ~1;
    }
    public bool IsIgnoreBadAttributePrefixes() {
      return (parseOptions & 1) != 0;
    }
    public void SetIgnoreBadElementPrefixes(bool value) {
      // Bit 2 of parseOptions; the other bits are kept.
      parseOptions = value ? parseOptions | 2 : parseOptions & ~2;
    }
    public bool IsIgnoreBadElementPrefixes() {
      return (parseOptions & 2) != 0;
    }
    public void SetCollectNamespaces(bool value) {
      collectNamespaces = value;
    }



    /// <summary>
    /// Each of these getters returns a slice of CharBuffer between a start and an end-exclusive
    /// offset, so the result is meaningful only while the buffer still holds that range.
    /// </summary>
    public string GetTokenText() {
      return CharBuffer.ToString(rawStart, rawEnd - rawStart);
    }

    public string GetContentText() {
      return CharBuffer.ToString(textStart, textEnd - textStart);
    }

    public string GetNameText() {
      return CharBuffer.ToString(tokenStart, tokenEnd - tokenStart);
    }

    /// <summary>
    /// When an entity split the value, the slice after the last entity is appended to valueBuffer
    /// and the joined buffer is returned. Example: a="x&amp;amp;y" leaves "x" plus the entity in
    /// the buffer and the slice "y", giving "x&amp;y" when entities are decoded or "x&amp;amp;y"
    /// when not. An empty or inverted slice gives an empty string.
    /// </summary>
    public string GetTextValue() {
      if (valueBuffered) {
        if (tokenStart < tokenEnd) {
          valueBuffer.Append(CharBuffer.ToString(tokenStart, tokenEnd - tokenStart));
        }
        return this.valueBuffer.ToString();
      } else if (tokenEnd > tokenStart) {
        return CharBuffer.ToString(tokenStart, tokenEnd - tokenStart);
      } else {return "";}
    }

    public  string GetBufferSlice(int start, int end) {
      return CharBuffer.ToString(start, end - start);
    }
    private void Initialize() {
      OpenElements = new ObjectList();
      namespaceScopes = new NamespaceScopeStack();
      Attributes = new ObjectList();
      NamespaceDeclarations = new ObjectList();
      ResetState();
    }
    /// <summary>
    /// Returns to StateText with every offset at zero, an empty buffer and name table, no tree and
    /// empty lists, so the next input starts a new document; settings such as buildDom,
    /// cacheContent and charFlags are left as they are.
    /// </summary>
    private void ResetState() {
      state = 0;
      inScript = false;
      tagName = "";
      attributeName = "";
      position = 0;
      tagStart = 0;
      rawStart = 0;
      rawEnd = 0;
      textStart = 0;
      textEnd = 0;
      tokenStart = 0;
      tokenEnd = 0;
      entityStart = 0;
      entityEnd = 0;
      OpenElements.Clear();
      namespaceScopes.Reset();
      DocumentRoot = null;
      CurrentNode = null;
      Attributes.Clear();
      NamespaceDeclarations.Clear();
      nameTable = new StringTable();
      CharBuffer = new StringBuilder();
      k("utf-8");
    }
    internal int GetAttributeCount() {
      return Attributes.Size();
    }
    internal string GetAttributeName(int index) {
      return ((XmlAttribute2)(Attributes.Get(index))).GetLocalName();
    }
    internal string GetAttributeValue(int index) {
      return ((XmlAttribute2)(Attributes.Get(index))).GetRawValue();
    }
    /// <summary>
    /// Finds the first attribute whose local name equals the given name, comparing
    /// case-sensitively. A name that is not found returns an empty string, or throws
    /// AttributeMissingError when errorOnEmptyAttribute is set.
    /// </summary>
    internal string GetAttributeValueByName(string name) {
      int index;
      for (index = 0; index < Attributes.Size(); index++) {
        XmlAttribute2 attribute = (XmlAttribute2)(Attributes.Get(index));
        if (attribute.GetLocalName().Equals(name)) {
          return attribute.GetRawValue();
        }
      }
      if (errorOnEmptyAttribute) {
        throw new CodedException(AttributeMissingError, "Attribute does not exist.");
      } else {return "";}
    }
    /// <summary>
    /// With ignoreCase the same search compares names case-insensitively and follows the same rule
    /// when nothing matches.
    /// </summary>
    internal string GetAttributeValueMatch(string name, bool ignoreCase) {
      if (!ignoreCase) {
        return GetAttributeValueByName(name);
      } else {
        for (int index = 0; index < Attributes.Size(); index++) {
        XmlAttribute2 attribute = (XmlAttribute2)(Attributes.Get(index));
        if (StringUtil2.EqualsIgnoreCase(attribute.GetLocalName(), name)) {
          return attribute.GetRawValue();
        }
      }
        if (errorOnEmptyAttribute) {
          throw new CodedException(AttributeMissingError, "Attribute does not exist.");
        } else {return "";}
      }
    }
    /// <summary>
    /// Needs a built tree and a current node. With removeCurrent the current node is detached from
    /// its parent and the parent becomes current, or at the root CurrentNode becomes null; without
    /// it only the children are removed. The XPath cache is cleared because it may point into the
    /// changed tree.
    /// </summary>
    public void NavigateUp(bool removeCurrent) {
      if (!(buildDom && CurrentNode != null)) {
        throw new CodedException(DomUnavailableError, "BuildDOM must have been enabled when parsing the file");
      }
      if (removeCurrent) {
        if (CurrentNode.GetParent() != null) {
          XmlNode2 parent = CurrentNode.GetParent();
          parent.RemoveChild(CurrentNode);
          CurrentNode = parent;
        } else {
          CurrentNode = null;
        }
      } else {
        CurrentNode.ClearChildren();
      }
      lastXPathNode = null;
      lastXPath = "";
    }
    public string GetAttributeText(string name) {
      return this.GetAttributeValueByName(name);
    }
    public void CompleteParse() {
      ValidateEndOfInput(true);
    }
    public void WriteText(string text) {
      AppendText(text);
    }
    public void WriteChars(char[] chars, int offset, int count) {
      AppendChars(chars, offset, count);
    }
    /// <summary>
    /// Looks the attribute up on the current node, falling back to the root when none is current,
    /// and returns an empty string without a tree.
    /// </summary>
    public string GetXPathText(string name) {
      if (CurrentNode != null) {
        return CurrentNode.FindAttributeValue(name);
      } else if (DocumentRoot != null) {
          return this.DocumentRoot.FindAttributeValue(name);
        } else {return "";}
    }
    /// <summary>
    /// Reads the first bytes of the stream to choose documentEncoding. A UTF-8 byte order mark and
    /// the UTF-32 marks are consumed and nothing is fed. After a UTF-16 mark the next two bytes are
    /// content and kept; without a mark, "&lt;?" in 16-bit form selects UTF-16 and anything else
    /// UTF-8, and all four bytes are kept. The kept bytes plus those up to the first '&gt;' are
    /// decoded and fed through AppendText, so the reader that follows starts after them.
    /// </summary>
    private void DetectEncoding(ByteStream stream) {
      documentEncoding = "";
      bool hasBom = false;
      ByteBuffer4 header = new ByteBuffer4();
      int first = stream.ReadByte() & 255;
      int second = stream.ReadByte() & 255;
      int third = stream.ReadByte() & 255;
      if (first == 239 && second == 187 && third == 191) {
        documentEncoding = "UTF-8";
        return;
      }
      int fourth = stream.ReadByte() & 255;
      if (first == 0 && second == 0 && third == 254 && fourth == 255) {
        documentEncoding = "UTF-32BE";
      } else if (first == 255 && second == 254 && third == 0 && fourth == 0) {
          documentEncoding = "UTF-32LE";
        } else if (first == 254 && second == 255) {
            documentEncoding = "UTF-16BE";
            hasBom = true;
          } else if (first == 255 && second == 254) {
              documentEncoding = "UTF-16LE";
              hasBom = true;
            }
      if (!StringUtil2.IsNullOrEmpty(documentEncoding)) {
        if (!hasBom) {
          return;
        }
        // The two bytes after a UTF-16 mark are the first character and belong to the content.
        header.Append(new byte[] { (byte)(third), (byte)(fourth) });
      } else {
        // No mark: the bytes of "<?" in big- or little-endian UTF-16 select that encoding;
        // otherwise UTF-8 is assumed.
        if (first == 0 && second == 60 && third == 0 && fourth == 63) {
          documentEncoding = "UTF-16BE";
        } else if (first == 60 && second == 0 && third == 63 && fourth == 0) {
            documentEncoding = "UTF-16LE";
          } else {
            documentEncoding = "UTF-8";
          }
        header.Append(new byte[] { (byte)(first), (byte)(second), (byte)(third), (byte)(fourth) });
      }
      byte current;
      // Reads byte by byte until a byte equal to '>' has been read or no more bytes are available.
      do {
        current = (byte)(stream.ReadByte() & 255);
        header.AppendByte(current);
      } while (current != 62 && stream.Available() > 0);
      string declaration = StringUtil2.GetString(header.ToArray(), documentEncoding);
      // In UTF-16 the byte equal to '>' is only half of the character, so bytes are added until
      // the decoded text ends with '>'. Example: in UTF-16LE '>' is 62 followed by 0; the first
      // loop stops at 62, and this loop adds the 0.
      while ( !declaration.EndsWith (">") && stream.Available() > 0) {
        header.AppendByte((byte)(stream.ReadByte() & 255));
        declaration = StringUtil2.GetString(header.ToArray(), this.documentEncoding);
      }
      AppendText(declaration);
    }
    /// <summary>
    /// Detects the encoding, feeds the decoded first tag, then reads the rest of the same stream as
    /// text in 4096-character chunks through AppendChars. Only IOException is wrapped in a
    /// CodedException; other exceptions pass through unchanged.
    /// </summary>
    public void ReadFromStream(ByteStream stream) {
      try {
        DetectEncoding(stream);
        k(this.documentEncoding);
        System.IO.StreamReader reader = new System.IO.StreamReader((Stream)stream, System.Text.Encoding.GetEncoding(GetCharset()));
        char[] chunk = new char[4096];
        int count = 0;
        while ((count = reader.Read(chunk, 0, (chunk.Length))) > 0) {
          AppendChars(chunk, 0, count);
        }
      } catch (System.IO.IOException ex) {
        throw new CodedException(ex, 305, CodedException.GetMessage(ex));
      }
    }
    /// <summary>
    /// Parses a file by path, appending each chunk to CharBuffer and calling Feed itself. After the
    /// last chunk it makes the root current when a tree was built, but it does not end the
    /// document; callers still need FinishDocument or ValidateEndOfInput to flush trailing text and
    /// check balance. Once the reader exists it is closed even when parsing throws, and errors from
    /// closing are ignored.
    /// </summary>
    public void ParseText(string path) {
      System.IO.TextReader reader = null;
      lastXPath = "";
      try {
        ByteStream input = new FileContentStream(path);
        DetectEncoding(input);
        k(this.documentEncoding);
        reader = Platform.CreateReaderWithEncoding((ByteStream)(Stream)new BufferedInput((Stream)input), GetCharset());
        char[] chunk = new char[10000];
        int count = 0;
        while ((count = reader.Read(chunk, 0, (chunk.Length))) > 0) {
          if (cacheContent) {
            this.CharBuffer.Append(chunk, 0, count);
          } else {
            CompactBuffer();
            this.CharBuffer.Append(chunk, 0, count);
          }
          Feed(position + count);
          if (checkPendingException) {
            base.y();
          }
        }
        // Selecting "/" makes the root current, so attribute and child queries start there.
        if (DocumentRoot != null) {
          ValidateXPath("/");
        }
      } catch (IOException ex) {
        throw new CodedException(ex, 303, "Could not parse XML file: " + CodedException.GetMessage(ex));
      } finally {
          if (reader != null) {
            try {
              reader.Close();
            } catch (IOException) {
            }
          }
        }
    }
    public virtual void FlushDocument() {
      FinishDocument();
    }
    /// <summary>
    /// Both loaders hand this parser to a TreeFileReader, which performs the reading.
    /// </summary>
    public void LoadFromPath(string path) {
      {
        TreeFileReader fileReader = new TreeFileReader();
        fileReader.LoadFromFile(this, path);
      }
    }
    public void LoadFromInputStream(ByteStream stream) {
      {
        TreeFileReader fileReader = new TreeFileReader();
        fileReader.LoadFromStream(this, stream, false);
      }
    }
    public bool HasXPathNode(string xpath) {
      return HasXPathMatch(xpath);
    }
    /// <summary>
    /// Like HasXPathMatch it returns false for an empty path, "." or no tree, but a match also
    /// moves CurrentNode and the attribute lists through EvaluateXPath.
    /// </summary>
    public bool HasNodeAtPath(string xpath) {
      if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
        return false;
      }
      if (DocumentRoot == null) {
        return false;
      }
      return EvaluateXPath(xpath);
    }
    /// <summary>
    /// Requires a built tree; passes this parser and the path to TreeFileWriter.SaveToFile.
    /// </summary>
    public void ApplyXPath(string path) {
      if (!(buildDom && DocumentRoot != null)) {
        throw new CodedException(DomUnavailableError, "BuildDOM must have been enabled when parsing the file");
      }
      {
        TreeFileWriter fileWriter = new TreeFileWriter();
        fileWriter.SaveToFile(this, path);
      }
    }
    public void SetCacheContent(bool value) {
      this.cacheContent = value;
    }
    public bool IsCacheContent() {
      return this.cacheContent;
    }
    /// <summary>
    /// Returns Attributes when no node is current, otherwise the current node's namespaces list.
    /// </summary>
    public ObjectList GetAttributeList() {
      if (CurrentNode == null) {
        return Attributes;
      } else {return CurrentNode.namespaces;}
    }
    internal void AddAttribute(string prefix, string localName, string namespaceUri, string value) {
      {
        Attributes.Add(new XmlAttribute2(prefix, localName, namespaceUri, value));
      }
    }
    /// <summary>
    /// The index must lie between 0 and the current node's child count minus 1;
    /// ValidateElementIndex throws InvalidIndexError otherwise.
    /// </summary>
    public XmlNode2 GetElementAt(int index) {
      ValidateElementIndex(index);
      return CurrentNode.GetChildAt(index);
    }
    internal void ValidateElementIndex(int index) {
      if (index < 0 || index >= CurrentNode.GetChildCount()) {
        throw new CodedException(InvalidIndexError, "Invalid ElementIndex.");
      }
    }
    /// <summary>
    /// Returns a new empty list when no node is current, so callers can iterate without a null
    /// check.
    /// </summary>
    public ObjectList GetElementChildren() {
      if (CurrentNode == null) {
        return new ObjectList();
      } else {return CurrentNode.GetChildren();}
    }
    public int GetElementCount() {
      if (CurrentNode == null) {
        return 0;
      } else {return CurrentNode.GetChildCount();}
    }
    /// <summary>
    /// The index is checked against NamespaceDeclarations before the lookup and throws
    /// InvalidIndexError when out of range.
    /// </summary>
    public XmlAttribute GetNamespaceAt(int index) {
      ValidateNamespaceIndex(index);
      return (XmlAttribute)(NamespaceDeclarations.Get(index));
    }
    internal void ValidateNamespaceIndex(int index) {
      if (index < 0 || index >= NamespaceDeclarations.Size()) {
        throw new CodedException(InvalidIndexError, "Invalid NamespaceIndex.");
      }
    }
    public ObjectList GetNamespaces() {
      return NamespaceDeclarations;
    }
    public int GetNamespaceCount() {
      return NamespaceDeclarations.Size();
    }
    public string GetExtraNameStartChars() {
      {
        if (extraNameStartChars != null) {
          return extraNameStartChars;
        } else {return "";}
      }
    }
    /// <summary>
    /// Copies the shared table first, then gives each character both name bits, so it may start and
    /// continue names; a null or empty string changes nothing, and characters added earlier keep
    /// their bits.
    /// </summary>
    public void SetExtraNameStartChars(string chars) {
      {
        if (chars == null || chars.Length == 0) {
          return;
        }
        EnsureOwnCharFlags();
        for (int index = 0; index < chars.Length; index++) {
          charFlags[chars[index]] |= NameStartFlags;}
        extraNameStartChars = chars;
      }
    }
    public string GetExtraNameChars() {
      if (extraNameChars != null) {
        return extraNameChars;
      } else {return "";}
    }
    /// <summary>
    /// Copies the shared table before changing it; null or empty input returns at once without
    /// replacing the stored string.
    /// </summary>
    public void SetExtraNameChars(string chars) {
      {
        if (chars == null || chars.Length == 0) {
          return;
        }
        EnsureOwnCharFlags();
        for (int index = 0; index < chars.Length; index++) {
          charFlags[chars[index]] |= CharWhitespace;
        }
        extraNameChars = chars;
      }
    }
    public bool IsAllowLeadingDigit() {
      return allowLeadingDigit;
    }
    /// <summary>
    /// Turning it on copies the shared table and gives '0' to '9' the name-start bit, so a tag such
    /// as "&lt;1a&gt;" is opened instead of being read as text.
    /// </summary>
    public void SetAllowLeadingDigit(bool value) {
      if (value) {
        EnsureOwnCharFlags();
        for (int code = 48; code < 58; code++) {
          charFlags[code] |= CharNameStart;
        }
      }
      allowLeadingDigit = value;
    }
    public int GetParseOptions() {
      return parseOptions;
    }
    public void SetParseOptions(int value) {
      {
        parseOptions = value;
      }
    }
    public bool IsPreserveNewlines() {
      return this.preserveNewlines;
    }
    public void SetPreserveNewlines(bool value) {
      preserveNewlines = value;
    }
    public bool IsBuildDom() {
      return buildDom;
    }
    /// <summary>
    /// Turning the DOM on also enables the element stack and cacheContent, because nodes keep
    /// offsets into the full buffer; turning it off also turns cacheContent off but leaves the
    /// element stack as it was. Call SetCacheContent afterwards to override that choice.
    /// </summary>
    public void SetBuildDom(bool value) {
      buildDom = value;
      if (value) {
        elementStackEnabled = true;
        cacheContent = true;
        return;
      }
      cacheContent = false;
    }
    public bool IsElementStackEnabled() {
      return elementStackEnabled;
    }
    public void SetElementStackEnabled(bool value) {
      elementStackEnabled = value;
    }
    public int GetPosition() {
      return position;
    }
    public void WriteFragment(string text, bool requireDom) {
      {
        this.WriteFragmentWithFlush(text, requireDom, true);
      }
    }
    /// <summary>
    /// Parses a complete fragment with the DOM on. With finishFirst any earlier document is ended
    /// and reset; without it the text continues whatever is already in the buffer. The text is then
    /// parsed, checked for balance and end state, and "/" selects the root.
    /// </summary>
    public void WriteFragmentWithFlush(string text, bool requireDom, bool finishFirst) {
      if (finishFirst) {
        FinishDocument();
      }
      SetBuildDom(true);
      this.AppendText(text);
      this.ValidateEndOfInput(requireDom);
      ValidateXPath("/");
    }
    /// <summary>
    /// Clears the XPath cache, appends the text, after CompactBuffer when content is not cached,
    /// and parses up to the new end. Because Feed leaves position at the old buffer end, position
    /// plus the text length is the end of the buffer.
    /// </summary>
    public virtual void AppendText(string text) {
      lastXPath = "";
      if (cacheContent) {
        CharBuffer.Append(text);
      } else {
        CompactBuffer();
        CharBuffer.Append(text);
      }
      int length = text.Length;
      Feed(position + length);
    }
    /// <summary>
    /// Ignores a null array or a negative offset and clips count to the array: with 10 chars,
    /// offset 8 and count 5 only 2 are taken. Otherwise it works like AppendText.
    /// </summary>
    public virtual void AppendChars(char[] chars, int offset, int count) {
      {
        if (chars == null || offset < 0) {
          return;
        }
        lastXPath = "";
        if (offset + count > chars.Length) {
          count = chars.Length - offset;
        }
        if (cacheContent) {
          CharBuffer.Append(chars, offset, count);
        } else {
          CompactBuffer();
          CharBuffer.Append(chars, offset, count);
        }
        lastXPath = "";
        Feed(position + count);
      }
    }
    /// <summary>
    /// Reports pending text as text when flush is true; the parser state is kept.
    /// </summary>
    public void FlushIfNeeded(bool flush) {
      if (flush) {
        FlushPending(FlushText);
      }
    }

    /// <summary>
    /// Optionally reports pending text, then discards the document and all parser state.
    /// </summary>
    public void FlushAndReset(bool flush) {
      if (flush) {
        FlushPending(FlushText);
      }
      ResetState();
    }
    /// <summary>
    /// Ends the document without validation. textEnd only moves at '&lt;', '&amp;' or a newline, so
    /// when no range is pending in a text state it is extended to position to take in the tail,
    /// which is then reported as text. Example: after "&lt;a&gt;hi" the text "hi" is reported here.
    /// The parser, XPath cache, last value and pending error are then reset.
    /// </summary>
    public virtual void FinishDocument() {
      if (textStart >= textEnd) {
        if (state == StateAfterMarkup || state == StateText || state == StateTextEntity) {
          textEnd = position;
        }
      }
      FlushPending(FlushText);
      ResetState();
      lastValue = "";
      lastXPath = "";
      lastXPathNode = null;
      this.SetPendingError(null);
    }
    /// <summary>
    /// Ends the input with checks. Pending tail text is found as in FinishDocument but flushed with
    /// FlushTrailing, so trailing whitespace goes to OnAttributeValue. It then throws
    /// UnbalancedDocumentError if elements are still open, DomUnavailableError when requireDom is
    /// set and no element was built, and InvalidEndStateError when input stopped inside markup,
    /// such as after "&lt;a". State is not reset.
    /// </summary>
    internal void ValidateEndOfInput(bool requireDom) {
      rawEnd = position;
      if (textStart >= textEnd) {
        if (state == StateAfterMarkup || state == StateText || state == StateTextEntity) {
          textEnd = position;
        }
      }
      FlushPending(FlushTrailing);
      if (elementStackEnabled && OpenElements.Size() > 0) {
        throw new CodedException(UnbalancedDocumentError, "Document contains unbalanced elements.");
      }
      if (buildDom) {
        if (requireDom && CurrentNode == null) {
          throw new CodedException(DomUnavailableError, "DOM tree unavailable: no XML markup was found in input text.");
        }
      }
      if (state != StateText && state != StateAfterMarkup) {
        throw new CodedException(InvalidEndStateError, "Invalid end state for parser.");
      }
    }
    /// <summary>
    /// Slice from the node's index to its marker offset; empty without a current node or when
    /// content is not cached, since the offsets would not match a compacted buffer.
    /// </summary>
    public string GetOpenTagText() {
      if (CurrentNode == null || !cacheContent) {
        return "";
      } else {return GetBufferRange(CurrentNode.index, CurrentNode.marker);}
    }
    /// <summary>
    /// EndElement sets sourceLength to the '&lt;' of the closing tag, or to sourceOffset for a
    /// self-closing element, so this is the element's inner markup and is empty for "&lt;a/&gt;".
    /// </summary>
    public string GetElementContent() {
      if (CurrentNode == null || !cacheContent) {
        return "";
      } else {return GetBufferRange(CurrentNode.sourceOffset, CurrentNode.sourceLength);}
    }
    public string GetBufferRange(int start, int end) {
      return CharBuffer.ToString(start, end - start);
    }
    public string GetNodeText() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.GetFullName();}
    }
    public string GetNodePrefix() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.GetName();}
    }
    public string GetNodeLocalName() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.GetLocalName();}
    }
    public string GetNodeNamespaceUri() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.GetValue();}
    }
    public string GetParentPrefix() {
      if (CurrentNode == null || CurrentNode.GetParent() == null) {
        return "";
      } else {return CurrentNode.GetParent().GetName();}
    }
    public int GetNodeIndex() {
      if (CurrentNode == null) {
        return 0;
      } else {return CurrentNode.GetChildTotal();}
    }
    public string GetNodeId() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.GetPrefix();}
    }
    public string GetCurrentNodeName() {
      if (CurrentNode == null) {
        return "";
      } else {return CurrentNode.text.ToString();}
    }
    public string GetLastValue() {
      return lastValue;
    }
    public bool HasXPathMatch(string xpath) {
      if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
        return false;
      }
      if (DocumentRoot == null) {
        return false;
      }
      return (SelectXPathNode(xpath)) != null;
    }
    public XmlNode2 GetCurrentNode() {
      return CurrentNode;
    }
    /// <summary>
    /// Returns the cached node when the same absolute path is asked again; relative paths are
    /// recomputed because CurrentNode may have moved. A leading '/' starts from the root, otherwise
    /// from the current node, or the root when none is current. The remaining steps, split on '/',
    /// go to EvaluateSelector, and a path with no steps selects the starting node. The result, null
    /// included, is cached.
    /// </summary>
    public XmlNode2 SelectXPathNode(string xpath) {
      if (xpath.Equals(lastXPath) && lastXPath.StartsWith("/")) {
        return this.lastXPathNode;
      }
      lastXPath = xpath;
      bool absolute = false;
      if (xpath.StartsWith("/")) {
        absolute = true;
        xpath = StringUtil2.Substring(xpath, 1);
      }
      XmlNode2 node = (absolute || CurrentNode == null) ? DocumentRoot : CurrentNode;
      PathSplitter steps = new PathSplitter(xpath, "/");
      if (steps.HasMoreTokens() && node != null) {
        node = node.EvaluateSelector(steps, absolute);
      }
      lastXPathNode = node;
      return node;
    }
    /// <summary>
    /// Null, empty and "." are accepted without moving anything; any other path must select a node,
    /// which becomes current, or InvalidXPathError is thrown.
    /// </summary>
    public void ValidateXPath(string xpath) {
      if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
        return;
      }
      if (!EvaluateXPath(xpath)) {
        throw new CodedException(InvalidXPathError, "Invalid XPath.");
      }
    }
    /// <summary>
    /// Throws DomUnavailableError without a tree. On a match the node becomes current, Attributes
    /// and NamespaceDeclarations are pointed at that node's own lists so later queries read it, and
    /// lastValue records the path. Without a match the current node stays as it was and false is
    /// returned.
    /// </summary>
    public bool EvaluateXPath(string xpath) {
      if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
        return false;
      }
      if (DocumentRoot == null) {
        throw new CodedException(DomUnavailableError, "DOM tree unavailable (set BuildDOM to true and reparse).");
      }
      XmlNode2 node = SelectXPathNode(xpath);
      if (node != null) {
        CurrentNode = node;
        Attributes = CurrentNode.namespaces;
        NamespaceDeclarations = CurrentNode.attributes;
        if (resolveXPathOnSet) {
          xpath = node.GetPath();
        }
        lastValue = xpath;
      }
      return (node != null);
    }
    /// <summary>
    /// Clears target first, so it stays empty when the path does not match, the attribute is not
    /// found with errorOnEmptyAttribute set, or anything throws; all exceptions are swallowed. For
    /// an absolute path the second selection inside ValidateXPath is served from the cache.
    /// </summary>
    public void TrySetAttribute(string xpath, string name, ByteBuffer2 target) {
      try {
        target.Reset();
        if (HasXPathMatch(xpath)) {
          ValidateXPath(xpath);
          target.SetText(GetAttributeValueByName(name));
        }
      } catch (Exception) {
      }
    }
    /// <summary>
    /// Same pattern as TrySetAttribute, copying the current node's text into target.
    /// </summary>
    public void TrySetElementText(string xpath, ByteBuffer2 target) {
      try {
        target.Reset();
        if (HasXPathMatch(xpath)) {
          ValidateXPath(xpath);
          target.SetText(GetCurrentNodeName());
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// These tests read this parser's charFlags, so characters added through the setters are
    /// included.
    /// </summary>
    protected internal bool IsNameStartChar(char value) {
      return (charFlags[value] & CharNameStart) != 0;
    }

    protected internal bool IsExtendedNameChar(char value) {
      return (charFlags[value] & CharName) != 0;
    }

    protected internal bool IsDigitChar(char value) {
      return (charFlags[value] & CharNameStart) != 0;
    }

    /// <summary>
    /// Reports a resolved entity as its own text event, separate from the surrounding text, adds it
    /// to the current node's text and marks the range consumed. An empty result reports nothing and
    /// leaves the offsets alone.
    /// </summary>
    private void EmitEntityText(string text) {
      if (text.Length <= 0) {
        return;
      }
      OnText(text);
      if (buildDom && CurrentNode != null) {
        CurrentNode.text += text;
      }
      rawStart = rawEnd;
      textStart = textEnd;
    }
    /// <summary>
    /// Reports the pending text range in the given mode. With nothing pending, textStart moves to
    /// position except right after markup when whitespace is not preserved; there it stays put so
    /// StateAfterMarkup can later report the skipped whitespace. After reporting, rawStart and
    /// textStart move to their ends so the range counts as consumed; FlushLine returns early and
    /// instead keeps the trimmed whitespace pending.
    /// </summary>
    private void FlushPending(int mode) {
      if (textStart >= textEnd) {
        if (preserveWhitespace || state != StateAfterMarkup) {
          textStart = position;
        }
        return;
      }
      string text;
      int trimmedEnd;
      switch (mode) {
        case FlushText:
          text = GetContentText();
          OnText(text);
          if (buildDom && CurrentNode != null) {
            CurrentNode.text += text;
          }
          break;
        case FlushAttribute:
          this.OnAttributeValue(GetContentText());
          break;
        // Example: pending "abc  " gives OnText("abc") and then OnAttributeValue("  "); with
        // preserveWhitespace the whole run is text.
        case FlushTrailing:
          trimmedEnd = textEnd;
          if (!preserveWhitespace) {
            while (trimmedEnd > textStart && (charFlags[CharBuffer[trimmedEnd - 1]] & CharWhitespace) != 0) {
              trimmedEnd--;
            }
          }
          if (trimmedEnd > textStart) {
            text = CharBuffer.ToString(textStart, trimmedEnd - textStart);
            OnText(text);
            if (buildDom && CurrentNode != null) {
              CurrentNode.text += text;
            }
          }
          if (trimmedEnd < textEnd) {
            this.OnAttributeValue(CharBuffer.ToString(trimmedEnd, textEnd - trimmedEnd));
          }
          break;
        // Example: at the newline of "ab \n" OnText("ab") fires and " \n" stays pending, joining
        // the next line's text.
        case FlushLine:
          trimmedEnd = textEnd;
          while (trimmedEnd > textStart && (charFlags[CharBuffer[trimmedEnd - 1]] & CharWhitespace) != 0) {
            trimmedEnd--;
          }
          if (trimmedEnd > textStart) {
            text = CharBuffer.ToString(textStart, trimmedEnd - textStart);
            OnText(text);
            rawStart = rawEnd;
            if (buildDom && CurrentNode != null) {
              CurrentNode.text += text;
            }
          }
          textStart = trimmedEnd;
          return;
      }
      rawStart = rawEnd;
      textStart = textEnd;
    }
    /// <summary>
    /// Decodes only the five predefined names and numeric references, comparing exactly and
    /// case-sensitively. "#65" and "#x41" both give 'A'; an uppercase "X" goes to the decimal
    /// parser, fails, and like any unknown name leaves result empty so the caller keeps the
    /// reference as written.
    /// </summary>
    private void DecodeEntity(StringBuilder source, int start, int end, TextBuffer2 result) {
      int length = end - start;
      if (length == 2 && source[start] == 'l' && source[start + 1] == 't') {
        result.Append('<');
        return;
      }
      if (length == 2 && source[start] == 'g' && source[start + 1] == 't') {
        result.Append('>');
        return;
      }
      if (length == 3 && source[start] == 'a' && source[start + 1] == 'm' && source[start + 2] == 'p') {
        result.Append('&');
        return;
      }
      if (length == 4 && source[start] == 'a' && source[start + 1] == 'p' && source[start + 2] == 'o' && source[start + 3] == 's') {
        result.Append('\'');
        return;
      }
      if (length == 4 && source[start] == 'q' && source[start + 1] == 'u' && source[start + 2] == 'o' && source[start + 3] == 't') {
        result.Append('"');
        return;
      }
      if (length > 0 && source[start] == '#') {
        try {
          if (source[start + 1] == 'x') {
            result.Append((char)(StringUtil2.ParseHex(source.ToString(start + 2, end - (start + 2)))));
          } else {
            result.Append((char)(int.Parse(source.ToString(start + 1, end - (start + 1)))));
          }
        } catch (Exception) {
        }
      }
    }
    /// <summary>
    /// Decodes only when a DOM is built or stringProcessingMode asks for it. Otherwise, or when the
    /// name is unknown, the reference is rebuilt as written, with ';' only if it ended with one:
    /// "&amp;foo;" stays "&amp;foo;" and "&amp;foo " becomes "&amp;foo". Unless entity events are
    /// disabled the sink may then replace the result.
    /// </summary>
    private string ResolveEntity(char terminator) {
      TextBuffer2 result = new TextBuffer2(16);
      if (buildDom || stringProcessingMode == DecodeEntitiesMode) {
        this.DecodeEntity(CharBuffer, entityStart, entityEnd, result);
      }
      if (result.Length == 0) {
        string name = GetBufferSlice(entityStart, entityEnd);
        result.Append('&');
        result.Append(name);
        if (terminator == ';') {
          result.Append(terminator);
        }
      }
      if (!entityEventDisabled) {
        string name = GetBufferSlice(entityStart, entityEnd);
        OnEntityResolved(name, result);
      }
      return result.ToString();
    }
    /// <summary>
    /// Interns the tag name and, with the element stack on, pushes a namespace scope before any
    /// attribute is read, so xmlns attributes on this tag land in its own scope, and pushes the
    /// name for the balance check.
    /// </summary>
    private void OnTagName() {
      tagName = nameTable.Intern(CharBuffer, tokenStart, tokenEnd);
      tokenStart = position;
      attributeName = "";
      if (elementStackEnabled) {
        namespaceScopes.PushScope();
        OpenElements.Put(tagName);
      }
    }
    private void OnAttributeName() {
      attributeName = nameTable.Intern(CharBuffer, tokenStart, tokenEnd);
      tokenStart = position;
    }
    /// <summary>
    /// Finishes one attribute. An xmlns attribute becomes a namespace declaration: "xmlns:a"
    /// declares prefix "a", plain "xmlns" the empty prefix, and the value is the URI; attributes
    /// already read on this tag with that prefix get the URI, since a declaration may follow them.
    /// In callback mode ordinary attributes go to OnProcessingInstruction; otherwise an
    /// unresolvable prefix is caught and the attribute keeps an ElementInfo built from its raw
    /// name. Name, value start and buffering flag are then reset.
    /// </summary>
    private void CommitAttribute() {
      if (elementStackEnabled && attributeName.StartsWith(XmlnsPrefix)) {
        string prefix = "";
        int colon = attributeName.IndexOf(":");
        if (colon > 0) {
          prefix = StringUtil2.Substring(attributeName, colon + 1);
        }
        string uri = GetNameText();
        XmlAttribute declaration = new XmlAttribute(uri, prefix);
        if (collectNamespaces) {
          NamespaceDeclarations.Add(declaration);
        }
        namespaceScopes.Declare(declaration);
        for (int index = 0; index < Attributes.Size(); index++) {
          XmlAttribute2 attribute = (XmlAttribute2)(Attributes.Get(index));
          if (attribute != null && prefix.Equals(attribute.GetPrefix())) {
            attribute.SetValue(uri);
          }
        }
        OnNamespaceDeclared(prefix, uri);
      } else if (callbackMode) {
          OnProcessingInstruction(attributeName, GetTextValue());
        } else {
          ElementInfo info;
          try {
            info = CreateAttributeInfo(attributeName);
          } catch (CodedException) {
            info = new ElementInfo(attributeName);
          }
          AddAttribute(info.LocalName, info.NamespaceUri, info.Prefix, GetTextValue());
        }
      attributeName = "";
      tokenStart = position;
      valueBuffered = false;
    }
    /// <summary>
    /// A self-closing tag raises both the start and the end event, each with selfClosing true.
    /// </summary>
    private void OnEmptyElement() {
      StartElement(true);
      EndElement(true);
    }
    /// <summary>
    /// Opens an element. With the element stack on, the name is resolved to a prefix, local name
    /// and URI; with only the DOM on, the prefix is dropped unless preservePrefixes is set. The
    /// start event fires before the node is made, the new node's parent is the current node, and a
    /// node without a parent becomes DocumentRoot.
    /// </summary>
    private void StartElement(bool selfClosing) {
      if (tagName.Length == 6 && StringUtil2.EqualsIgnoreCase(ScriptTag, tagName)) {
        inScript = true;
      }
      if (buildDom || elementStackEnabled) {
        ElementInfo info;
        if (elementStackEnabled) {
          info = ResolveElementInfo(tagName, true);
        } else {
          info = new ElementInfo(preservePrefixes ? tagName : StripPrefix(tagName));
        }
        OnElementStart(info.NamespaceUri, info.LocalName, tagName, selfClosing);
        if (buildDom) {
          CurrentNode = new XmlNode2(CurrentNode, info, Attributes, NamespaceDeclarations, tagStart, position);
          if (CurrentNode.GetParent() == null) {
            DocumentRoot = CurrentNode;
          } else {
            CurrentNode.GetParent().AppendChild(CurrentNode);
          }
          // A cached lookup that found nothing is dropped, because the new node may now match it.
          if (lastXPathNode == null && lastXPath != null && lastXPath.Length > 0) {
            lastXPath = "";
          }
        }
      } else {
        OnElementStart("", preservePrefixes ? tagName : StripPrefix(tagName), tagName, selfClosing);
      }
      rawStart = rawEnd;
    }
    /// <summary>
    /// Closes an element. Pending text is flushed first so it belongs to this node. A self-closing
    /// element reuses tagName, while an end tag interns the name between tokenStart and tokenEnd.
    /// </summary>
    private void EndElement(bool selfClosing) {
      FlushPending(FlushText);
      string name = (selfClosing) ? tagName : nameTable.Intern(CharBuffer, tokenStart, tokenEnd);
      if (inScript && StringUtil2.EqualsIgnoreCase(name, ScriptTag)) {
        inScript = false;
      }
      if (buildDom || elementStackEnabled) {
        ElementInfo info;
        if (elementStackEnabled) {
          info = ResolveElementInfo(name, false);
        } else {
          info = new ElementInfo(preservePrefixes ? name : StripPrefix(name));
        }
        XmlNode2 parent;
        // marker records where the tag ends and sourceLength where the content ends.
        if (buildDom && CurrentNode != null) {
          CurrentNode.marker = position;
          if (selfClosing) {
            CurrentNode.sourceLength = CurrentNode.sourceOffset;
          } else {
            CurrentNode.sourceLength = tagStart;
          }
          // With preserveWhitespace, content made only of whitespace becomes the node text,
          // because whitespace directly before '<' is reported through OnAttributeValue and never
          // added to the node. Example: "<a>  </a>" gives text "  ".
          if (preserveWhitespace && CurrentNode.GetText().Length == 0 && CurrentNode.sourceLength > CurrentNode.sourceOffset) {
            bool allWhitespace = true;
            for (int index = CurrentNode.sourceOffset; allWhitespace && index < CurrentNode.sourceLength; index++) {
              if ((charFlags[CharBuffer[index]] & CharWhitespace) == 0) {
                allWhitespace = false;
              }
            }
            string content = GetBufferRange(CurrentNode.sourceOffset, CurrentNode.sourceLength);
            if (allWhitespace) {
              CurrentNode.SetText(content);
            }
          }
        }
        // The parent is read before the end event so the DOM can step up afterwards.
        parent = (CurrentNode == null) ? null : CurrentNode.GetParent();
        OnElementEnd(info.NamespaceUri, info.LocalName, name, selfClosing);
        // The root has no parent, so CurrentNode stays on the root after it closes, and a later
        // top-level element is attached as the root's child.
        if (buildDom && parent != null) {
          CurrentNode = parent;
        }
        // The end event and the DOM step happen before this check, so a mismatched end tag throws
        // after the sink has already seen it. On a match the name is popped, the sink hears the
        // end of each declaration in the innermost scope, and the scope is popped.
        if (elementStackEnabled) {
          if (OpenElements.IsEmpty() || !name.Equals(OpenElements.GetLast())) {
            throw new CodedException(UnbalancedElementError, UnbalancedTagMessage + name);
          }
          OpenElements.RemoveAt(OpenElements.Size() - 1);
          List<XmlAttribute> scope = namespaceScopes.GetInnermostScope();
          if (scope != null) {
            XmlAttribute declaration = null;
            for (int index = 0; index < scope.Count; index++) {
              declaration = scope[index];
              OnNamespaceEnd(declaration.GetValue());
            }
          }
          namespaceScopes.PopScope();
        }
      } else {
        OnElementEnd("", preservePrefixes ? name : StripPrefix(name), name, selfClosing);
      }
      tokenStart = position;
      rawStart = rawEnd;
    }
    /// <summary>
    /// Reports the text between "&lt;!--" and "--", for example "hi" from "&lt;!--hi--&gt;", after
    /// any pending text.
    /// </summary>
    private void EmitComment() {
      FlushPending(FlushText);
      this.OnComment(GetNameText());
      rawStart = rawEnd;
    }
    /// <summary>
    /// Handles "&lt;?...?&gt;": the text between the markers is reported through OnDocType. Pairs
    /// after the first space are matched by declarationPattern, and an encoding pair updates
    /// documentEncoding. Outside callback mode the pairs are placed in Attributes before OnDocType
    /// and cleared right after it.
    /// </summary>
    private void EmitDeclaration() {
      FlushPending(FlushText);
      string declaration;
      if (tokenStart < tokenEnd) {
        declaration = GetBufferSlice(tokenStart, tokenEnd);
      } else {
        declaration = "";
      }
      int space = declaration.IndexOf(" ");
      if (space > - 1) {
        string rest = StringUtil2.Substring(declaration, space + 1);
        MatchEnumerator match = declarationPattern.Match(rest);
        if (match.HasMatch()) {
          do {
            string name = match.GetGroupValue(1);
            string value = match.GetGroupValue(3);
            if (StringUtil2.EqualsIgnoreCase(name, "encoding")) {
              documentEncoding = value;
            }
            if (callbackMode) {
              OnProcessingInstruction(name, value);
            } else {
              Attributes.Add(new XmlAttribute2(name, "", "", value));
            }
          } while (match.MoveNext());
        }
      }
      OnDocType(declaration);
      if (!callbackMode) {
        Attributes.Clear();
      }
      rawStart = rawEnd;
      tokenStart = position;
    }
    /// <summary>
    /// Reports a "&lt;!...&gt;" declaration body, for example "DOCTYPE html" from "&lt;!DOCTYPE
    /// html&gt;", through OnWhitespace after any pending text.
    /// </summary>
    private void EmitDocType() {
      FlushPending(FlushText);
      OnWhitespace(GetNameText());
      rawStart = rawEnd;
    }
    /// <summary>
    /// Reports a "&lt;![keyword[content]]&gt;" section with its keyword trimmed;
    /// "&lt;![X[abc]]&gt;" gives keyword "X" and content "abc". The content is taken raw, with no
    /// entity decoding and no markup recognized inside it.
    /// </summary>
    private void EmitMarkedSection() {
      string keyword = GetNameText();
      string content = "";
      if (textEnd > textStart) {
        content = GetContentText();
      }
      OnDeclaration(keyword.Trim(), content);
      // Only the EVDEFEN-style keyword adds its content to the DOM node text. Other marked
      // sections are only reported.
      if (buildDom && keyword.Equals(MarkedSectionKeyword) && CurrentNode != null) {
        CurrentNode.text += content;
      }
      rawStart = rawEnd;
      textStart = position;
      tokenStart = position;
    }
    /// <summary>
    /// For a start tag, builds the info and pushes it. For an end tag, pops the top entry if its
    /// name matches; otherwise a fresh info is built and the stack is left alone, so EndElement
    /// reports the mismatch. An empty stack makes Peek throw, which becomes UnbalancedElementError.
    /// </summary>
    private ElementInfo ResolveElementInfo(string name, bool opening) {
      ElementInfo info = null;
      if (opening) {
        info = CreateElementInfo(name);
        elementInfos.Push(info);
      } else {
        try {
          info = elementInfos.Peek();
        } catch (Exception) {
          throw new CodedException(UnbalancedElementError, UnbalancedTagMessage + name);
        }
        if (info.Name.Equals(name)) {
          elementInfos.Pop();
        } else {
          info = CreateElementInfo(name);
        }
      }
      return info;
    }
    /// <summary>
    /// Splits at the first colon only when it is not the first character, so ":a" keeps an empty
    /// prefix; the prefix, empty for unprefixed names, is looked up in the current scopes.
    /// </summary>
    private ElementInfo CreateElementInfo(string name) {
      string qualifiedName = name;
      int colon = qualifiedName.IndexOf(':');
      string localName, prefix;
      if (colon > 0) {
        localName = StringUtil2.Substring(qualifiedName, colon + 1);
        prefix = StringUtil2.Substring(qualifiedName, 0, colon);
      } else {
        localName = qualifiedName;
        prefix = "";
      }
      string uri = LookupElementNamespace(prefix);
      return new ElementInfo(prefix, localName, uri, name);
    }
    /// <summary>
    /// An unknown prefix throws unless bit 2 of parseOptions is set; then it is reported through
    /// ReportError and the empty string is used as the URI.
    /// </summary>
    private string LookupElementNamespace(string prefix) {
      XmlAttribute declaration = namespaceScopes.Lookup(prefix);
      if (declaration == null) {
        string message = "Unknown element prefix (can't find namespace).";
        if (!IsIgnoreBadElementPrefixes()) {
          throw new CodedException(InvalidIndexError, message);
        } else {
          ReportError(InvalidIndexError, message);
          return "";
        }
      }
      return declaration.GetValue();
    }
    /// <summary>
    /// Unprefixed attributes get no namespace and skip the lookup. An unknown prefix throws unless
    /// bit 1 of parseOptions is set, in which case it is reported and resolves to an empty string.
    /// </summary>
    private string LookupAttributeNamespace(string prefix) {
      if (prefix == null || prefix.Length == 0) {
        return "";
      }
      XmlAttribute declaration = namespaceScopes.Lookup(prefix);
      if (declaration == null) {
        string message = "Unknown attribute prefix (can't find namespace).";
        if (!IsIgnoreBadAttributePrefixes()) {
          throw new CodedException(InvalidAttributeError, message);
        } else {
          ReportError(InvalidAttributeError, message);
          return "";
        }
      }
      return declaration.GetValue();
    }
    /// <summary>
    /// Removes the prefix up to the first colon; a leading colon or no colon keeps the name whole.
    /// </summary>
    private string StripPrefix(string name) {
      int colon = name.IndexOf(':');
      if (colon > 0) {
        return StringUtil2.Substring(name, colon + 1);
      }
      return name;
    }
    /// <summary>
    /// Drops consumed text from the front of CharBuffer. In the text state, pending text that began
    /// before rawStart must survive, so only the part before textStart goes; otherwise everything
    /// before rawStart goes. All offsets then move down by the removed length, clamped at zero.
    /// Example: rawStart 100 and position 150 become 0 and 50.
    /// </summary>
    private void CompactBuffer() {
      if (state == StateText && textStart < rawStart) {
        CharBuffer.Remove(0, textStart);
        rawStart = textStart;
      } else if (rawStart > 0) {
          CharBuffer.Remove(0, (rawStart < CharBuffer.Length)?rawStart:CharBuffer.Length);
        }
      if (rawStart > 0) {
        tokenStart = (tokenStart < rawStart) ? 0 : tokenStart - rawStart;
        tokenEnd = (tokenEnd < rawStart) ? 0 : tokenEnd - rawStart;
        textStart = (textStart < rawStart) ? 0 : textStart - rawStart;
        textEnd = (textEnd < rawStart) ? 0 : textEnd - rawStart;
        rawEnd = (rawEnd < rawStart) ? 0 : rawEnd - rawStart;
        position = (position < rawStart) ? 0 : position - rawStart;
        entityStart = (entityStart < rawStart) ? 0 : entityStart - rawStart;
        entityEnd = (entityEnd < rawStart) ? 0 : entityEnd - rawStart;
        rawStart = 0;
      }
    }
    /// <summary>
    /// The xml prefix is bound to its fixed namespace without a lookup; other prefixes go through
    /// LookupAttributeNamespace.
    /// </summary>
    private ElementInfo CreateAttributeInfo(string name) {
      string localName = name;
      string uri = "";
      string prefix = "";
      int colon = name.IndexOf(':');
      if (colon > 0) {
        prefix = StringUtil2.Substring(name, 0, colon);
        localName = StringUtil2.Substring(name, colon + 1);
      }
      if (prefix.Equals("xml")) {
        uri = "http://www.w3.org/XML/1998/namespace";
      } else {
        uri = LookupAttributeNamespace(prefix);
      }
      return new ElementInfo(prefix, localName, uri, name);
    }
    private void Feed(int end) {
      ParseTo(end);
      if (checkPendingException) {
        base.y();
      }
    }
    /// <summary>
    /// Returns false at the end of the appended input so a state loop can return and resume in the
    /// same state on the next chunk; ch is then only a placeholder.
    /// </summary>
    private bool TryReadChar(int end, out char ch) {
      if (position == end) {
        ch = '\0';
        return false;
      }
      ch = CharBuffer[position++];
      return true;
    }
    /// <summary>
    /// Scans character data. '&amp;' ends the text run before it and starts an entity, unless
    /// expansion is disabled, in which case it is ordinary text. '&lt;' ends the run, reports it
    /// with trailing whitespace split off, and starts a tag. With preserveNewlines, each newline
    /// reports the text read so far.
    /// </summary>
    private bool ScanText(char ch, int end) {
      while (true) {
        if (ch == '&' && !entityExpansionDisabled) {
          textEnd = position - 1;
          entityStart = position;
          state = StateTextEntity;
          return true;
        }
        if (ch == '<') {
          rawEnd = position - 1;
          textEnd = position - 1;
          tokenStart = position;
          FlushPending(FlushTrailing);
          state = StateTagOpen;
          if (!callbackMode) {
            Attributes = new ObjectList();
          }
          return true;
        }
        if (ch == '\n' && preserveNewlines) {
          rawEnd = position;
          textEnd = position;
          FlushPending(FlushLine);
        }
        if (!TryReadChar(end, out ch)) {
          return false;
        }
      }
    }
    /// <summary>
    /// Reads the name after '&lt;'. A '!' or '?' ending the name switches to declaration handling,
    /// and a '/' directly after '&lt;' to an end tag. Inside a script element a start tag is not
    /// opened: the parser goes back to text and rescans the last character. Otherwise the name is
    /// taken, '&gt;' opens the element at once, and any other character leads to attribute parsing.
    /// </summary>
    private bool ScanTagName(char ch, int end) {
      while ((charFlags[ch] & CharName) != 0) {
        if (!TryReadChar(end, out ch)) {
          return false;
        }
      }
      rawEnd = position;
      if (ch == '!') {
        tokenStart = position;
        FlushPending(FlushText);
        state = StateMarkupDeclaration;
        return true;
      }
      if (ch == '?') {
        tokenStart = position;
        FlushPending(FlushText);
        state = StateProcessingInstruction;
        return true;
      }
      if (ch == '/' && CharBuffer[position - 2] == '<') {
        state = StateEndTagStart;
        tokenStart = position;
        return true;
      }
      if (inScript) {
        textStart--;
        state = StateText;
        position--;
        return true;
      }
      tokenEnd = position - 1;
      OnTagName();
      if (ch == '>') {
        textStart = position;
        if (CharBuffer[position - 2] == '/') {
          OnEmptyElement();
        } else {
          StartElement(false);
        }
        state = StateAfterMarkup;
        return true;
      }
      state = StateInTag;
      return true;
    }
    /// <summary>
    /// Whitespace after an end-tag name is skipped by staying in StateEndTagName, and the first
    /// other character closes the element. '&gt;' finishes the tag and anything else moves to
    /// StateAfterEndTag, so "&lt;/a &gt;" closes cleanly while "&lt;/a x&gt;" does not.
    /// </summary>
    private void CloseEndTag(char ch) {
      if ((charFlags[ch] & CharWhitespace) != 0) {
        return;
      }
      rawEnd = position;
      EndElement(false);
      state = ch != '>' ? StateAfterEndTag : StateAfterMarkup;
    }
    /// <summary>
    /// Runs the state machine from position up to end. Each pass reads one character and hands it
    /// to the current state; inner loops consume runs, and each state returns as soon as input runs
    /// out, with its progress kept in fields, so a construct split across chunks continues on the
    /// next call. Some states step position back by one so the next pass rescans a character in the
    /// new state.
    /// </summary>
    private void ParseTo(int end) {
      while (true) {
        if (position == end) {
          return;
        }
        char ch = CharBuffer[position++];
        switch (state) {
          // After a tag, whitespace is skipped. When the next character is '<', or whitespace is
          // not preserved, the skipped run is reported through OnAttributeValue instead of as
          // text; with preserveWhitespace and other text following, it stays part of that text.
          case StateAfterMarkup:
            while ((charFlags[ch] & CharWhitespace) != 0) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            if (ch == '<' || !preserveWhitespace) {
              rawEnd = position - 1;
              textEnd = position - 1;
              tokenStart = position - 1;
              FlushPending(FlushAttribute);
            }
            state = StateText;
            if (!ScanText(ch, end)) {
              return;
            }
            break;
          case StateText:
            if (!ScanText(ch, end)) {
              return;
            }
            break;
          // Reads the entity name as name characters and '#'. Text before the '&' is flushed, and
          // the entity is resolved and reported as its own text event. Example: "a&lt;b" with
          // decoding gives OnText("a") and OnText("<"), and "b" joins the next run; a lone "&"
          // followed by a space resolves to "&".
          case StateTextEntity: {
            while ((charFlags[ch] & CharName) != 0 || ch == '#') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            entityEnd = position - 1;
            FlushPending(FlushText);
            string entityText = ResolveEntity(ch);
            textEnd = position;
            EmitEntityText(entityText);
            state = StateText;
            // Without a closing ';' the terminator belongs to the following text, so it is pushed
            // back and rescanned. textStart is moved back one to keep it in the next text range.
            // Example: "&amp x" resolves "amp" and rescans the space.
            if (ch != ';') {
              textStart--;
              position--;
            }
            break;
          }
          // Same entity handling inside an unquoted value. The literal slice before the entity is
          // buffered only when non-empty; it is empty when the value begins with '&', because
          // tokenStart then lies past tokenEnd.
          case StateUnquotedEntity: {
            while ((charFlags[ch] & CharName) != 0 || ch == '#') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            entityEnd = position - 1;
            string entityText = ResolveEntity(ch);
            if (tokenEnd > tokenStart) {
              valueBuffer.Append(GetBufferSlice(tokenStart, tokenEnd));
            }
            valueBuffer.Append(entityText);
            state = StateUnquotedValue;
            if (ch != ';') {
              position--;
            } else {
              tokenStart = position;
            }
            break;
          }
          // Inside a quoted value the literal slice and the resolved entity are buffered. The next
          // slice starts after the ';', or at the terminator when there is none, so that rescanned
          // character belongs to the following text.
          case StateSingleQuotedEntity: {
            while ((charFlags[ch] & CharName) != 0 || ch == '#') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            entityEnd = position - 1;
            string entityText = ResolveEntity(ch);
            valueBuffer.Append(GetBufferSlice(tokenStart, tokenEnd));
            valueBuffer.Append(entityText);
            tokenEnd = entityEnd;
            tokenStart = entityEnd;
            state = StateSingleQuotedValue;
            if (ch != ';') {
              position--;
            } else {
              tokenStart = position;
            }
            break;
          }
          // Same as the single-quoted case, for double quotes.
          case StateDoubleQuotedEntity: {
            while ((charFlags[ch] & CharName) != 0 || ch == '#') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            entityEnd = position - 1;
            string entityText = ResolveEntity(ch);
            valueBuffer.Append(GetBufferSlice(tokenStart, tokenEnd));
            valueBuffer.Append(entityText);
            tokenEnd = entityEnd;
            tokenStart = entityEnd;
            state = StateDoubleQuotedValue;
            if (ch != ';') {
              position--;
            } else {
              tokenStart = position;
            }
            break;
          }
          // Waits for "?>"; tokenEnd stops before the '?'.
          case StateProcessingInstruction:
            while (!(ch == '>' && CharBuffer[position - 2] == '?')) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            tokenEnd = position - 2;
            EmitDeclaration();
            state = StateAfterMarkup;
            break;
          // After "<!-", a second '-' starts the comment body; anything else is treated as a
          // declaration.
          case StateCommentStart:
            if (ch == '-') {
              tokenStart = position;
              state = StateComment;
            } else {
              state = StateDocType;
            }
            break;
          case StateComment:
            while (ch != '-') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            state = StateCommentDash;
            break;
          // A '-' after '-' ends the comment body, and tokenEnd points at the first dash so "--"
          // is excluded. A single '-' is part of the text, so "<!--a-b-->" gives "a-b".
          case StateCommentDash:
            if (ch == '-') {
              rawEnd = position + 1;
              tokenEnd = position - 2;
              EmitComment();
              state = StateCommentEnd;
            } else {
              state = StateComment;
            }
            break;
          // Only '>' may follow "--". With htmlComments, whitespace is skipped and another '-'
          // goes back to comment start; without it "<!--a--b-->" throws InvalidMarkupError.
          case StateCommentEnd:
            if (htmlComments) {
              if (ch == '-') {
                state = StateCommentStart;
                break;
              }
              if (Char.IsWhiteSpace(ch)) {
                break;
              }
            }
            if (ch != '>') {
              throw new CodedException(InvalidMarkupError, "Invalid XML: extra characters in comment declaration.");
            }
            textStart = position;
            state = StateAfterMarkup;
            break;
          // Reads the keyword after "<![" up to '['; "]>" instead ends a section that has no body.
          case StateMarkedSectionKeyword:
            while (true) {
              if (ch == '[') {
                state = StateMarkedSection;
                textStart = position;
                tokenEnd = position - 1;
                break;
              }
              if (ch == '>' && CharBuffer[position - 2] == ']') {
                rawEnd = position;
                tokenEnd = position - 2;
                EmitMarkedSection();
                state = StateText;
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          // Waits for "]]>"; textEnd stops before the first ']'.
          case StateMarkedSection:
            while (!(ch == '>' && CharBuffer[position - 2] == ']' && CharBuffer[position - 3] == ']')) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            rawEnd = position;
            textEnd = position - 3;
            EmitMarkedSection();
            state = StateText;
            break;
          // After "<!": '-' may begin a comment, '>' closes an empty declaration that is ignored,
          // '[' begins a marked section, and anything else a DOCTYPE-like declaration.
          case StateMarkupDeclaration:
            if (ch == '-') {
              state = StateCommentStart;
            } else if (ch == '>') {
              textStart = position;
              state = StateAfterMarkup;
            } else if (ch == '[') {
              tokenStart = position;
              state = StateMarkedSectionKeyword;
            } else {
              state = StateDocType;
            }
            break;
          // Scans to '>', but quoted strings and a bracketed internal subset are skipped in their
          // own states, so a '>' inside them does not end the declaration.
          case StateDocType:
            while (true) {
              if (ch == '>') {
                rawEnd = position;
                tokenEnd = position - 1;
                EmitDocType();
                state = StateAfterMarkup;
                break;
              }
              if (ch == '[') {
                state = StateDocTypeSubset;
                break;
              }
              if (ch == '"') {
                state = StateDocTypeDoubleQuote;
                break;
              }
              if (ch == '\'') {
                state = StateDocTypeSingleQuote;
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          case StateDocTypeSubset:
            while (ch != ']') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            state = StateDocType;
            break;
          case StateDocTypeSingleQuote:
            while (ch != '\'') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            state = StateDocType;
            break;
          case StateDocTypeDoubleQuote:
            while (ch != '"') {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            state = StateDocType;
            break;
          // ch is the character after '<', so tagStart is the index of '<'. A '<' not followed by
          // a name-start character, '/', '?' or '!' is plain text: "a < b" keeps "< b" as text,
          // and the character is rescanned in the text state.
          case StateTagOpen:
            tagStart = position - 2;
            if ((charFlags[ch] & CharNameStart) == 0 && ch != '/' && ch != '?' && ch != '!') {
              textStart = position - 2;
              state = StateText;
              position--;
              break;
            }
            state = StateTagName;
            if (!ScanTagName(ch, end)) {
              return;
            }
            break;
          case StateTagName:
            if (!ScanTagName(ch, end)) {
              return;
            }
            break;
          // Skips whitespace and '/' between attributes; '>' closes the start tag, as an empty
          // element when '/' came right before it, and any other character starts an attribute
          // name.
          case StateInTag:
            while ((charFlags[ch] & CharWhitespace) != 0 || ch == '/') {
              textStart = position;
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            if (ch == '>') {
              rawEnd = position;
              textStart = position;
              if (CharBuffer[position - 2] == '/') {
                OnEmptyElement();
              } else {
                StartElement(false);
              }
              state = StateAfterMarkup;
            } else {
              tokenStart = position - 1;
              state = StateAttributeName;
            }
            break;
          // A name ends at whitespace, '>', '=' or '/'. A name with no '=' is committed with an
          // empty value, as in "<input disabled>".
          case StateAttributeName:
            while (true) {
              bool isSpace = (charFlags[ch] & CharWhitespace) != 0;
              bool isEnd = ch == '>';
              bool isEquals = ch == '=';
              bool isSlash = ch == '/';
              if (isSpace | isEnd | isEquals | isSlash) {
                tokenEnd = position - 1;
                OnAttributeName();
                if (isSpace) {
                  state = StateAfterAttributeName;
                  tokenStart = position;
                } else if (isEquals) {
                  state = StateBeforeAttributeValue;
                } else {
                  tokenEnd = position - 1;
                  CommitAttribute();
                  if (isEnd) {
                    textStart = position;
                    if (CharBuffer[position - 2] == '/') {
                      OnEmptyElement();
                    } else {
                      StartElement(false);
                    }
                    state = StateAfterMarkup;
                  } else {
                    state = StateAfterAttributeName;
                  }
                }
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          // After a name and whitespace, '=' leads to the value, while '>' or another name commits
          // the previous attribute with an empty value.
          case StateAfterAttributeName:
            while ((charFlags[ch] & CharWhitespace) != 0) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            tokenStart = position - 1;
            if (ch == '=') {
              state = StateBeforeAttributeValue;
            } else if (ch == '>') {
              rawEnd = position;
              tokenEnd = position - 1;
              CommitAttribute();
              if (CharBuffer[position - 2] == '/') {
                OnEmptyElement();
              } else {
                StartElement(false);
              }
              state = StateAfterMarkup;
            } else {
              tokenEnd = position - 1;
              CommitAttribute();
              tokenStart = position - 1;
              state = StateAttributeName;
            }
            break;
          // A '>' with no value throws InvalidMarkupError when the element stack is on and
          // otherwise commits an empty value. A quote starts a quoted value after the quote, '&' a
          // buffered value that begins with an entity, and anything else an unquoted value.
          case StateBeforeAttributeValue:
            while ((charFlags[ch] & CharWhitespace) != 0) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            switch (ch) {
              case '>':
                if (elementStackEnabled) {
                  throw new CodedException(InvalidMarkupError, "Invalid XML markup.");
                }
                rawEnd = position;
                tokenEnd = position - 1;
                CommitAttribute();
                if (CharBuffer[position - 2] == '/') {
                  OnEmptyElement();
                } else {
                  StartElement(false);
                }
                state = StateAfterMarkup;
                break;
              case '\'':
                state = StateSingleQuotedValue;
                tokenStart = position;
                break;
              case '"':
                state = StateDoubleQuotedValue;
                tokenStart = position;
                break;
              case '&':
                state = StateUnquotedEntity;
                entityStart = position;
                valueBuffered = true;
                valueBuffer.SetLength(0);
                break;
              default:
                tokenStart = position - 1;
                state = StateUnquotedValue;
                break;
            }
            break;
          // An unquoted value ends at whitespace or '>'. A '/' right before '>' is not part of the
          // value and makes the element empty, so "<a b=c/>" gives b the value "c". '&' switches
          // to buffered entity handling.
          case StateUnquotedValue:
            while (true) {
              bool isEnd = ch == '>';
              if (ch == '&') {
                if (!valueBuffered) {
                  valueBuffered = true;
                  valueBuffer.SetLength(0);
                }
                tokenEnd = position - 1;
                state = StateUnquotedEntity;
                entityStart = position;
                break;
              }
              if ((charFlags[ch] & CharWhitespace) != 0 | isEnd) {
                tokenEnd = position - 1;
                bool selfClosing = CharBuffer[position - 2] == '/';
                if (isEnd && selfClosing) {
                  tokenEnd = position - 2;
                }
                rawEnd = position;
                CommitAttribute();
                if (isEnd) {
                  textStart = position;
                  if (selfClosing) {
                    OnEmptyElement();
                  } else {
                    StartElement(false);
                  }
                  state = StateAfterMarkup;
                } else {
                  state = StateInTag;
                }
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          // Only the matching quote ends a quoted value, so '<', '>' and the other quote are kept
          // as value text.
          case StateSingleQuotedValue:
            while (true) {
              if (ch == '&' && !entityExpansionDisabled) {
                if (!valueBuffered) {
                  valueBuffered = true;
                  valueBuffer.SetLength(0);
                }
                tokenEnd = position - 1;
                entityStart = position;
                state = StateSingleQuotedEntity;
                break;
              }
              if (ch == '\'') {
                tokenEnd = position - 1;
                CommitAttribute();
                state = StateInTag;
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          case StateDoubleQuotedValue:
            while (true) {
              if (ch == '"') {
                tokenEnd = position - 1;
                CommitAttribute();
                state = StateInTag;
                break;
              }
              if (ch == '&' && !entityExpansionDisabled) {
                if (!valueBuffered) {
                  valueBuffered = true;
                  valueBuffer.SetLength(0);
                }
                tokenEnd = position - 1;
                entityStart = position;
                state = StateDoubleQuotedEntity;
                break;
              }
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            break;
          // ch is the first character after "</"; one that cannot start a name sends the parser
          // back to text handling, as in "</ >".
          case StateEndTagStart:
            if (CharBuffer[position - 2] == '/' && (charFlags[ch] & CharNameStart) == 0) {
              textStart--;
              state = StateText;
              position--;
              break;
            }
            while ((charFlags[ch] & CharName) != 0) {
              if (!TryReadChar(end, out ch)) {
                return;
              }
            }
            state = StateEndTagName;
            tokenEnd = position - 1;
            CloseEndTag(ch);
            break;
          case StateEndTagName:
            CloseEndTag(ch);
            break;
          // Characters after an end-tag name other than whitespace: with the element stack on any
          // character here throws, otherwise input is skipped up to '>'.
          case StateAfterEndTag:
            if (elementStackEnabled) {
              throw new CodedException(InvalidMarkupError, "Invalid XML markup.");
            }
            if (ch == '>') {
              state = StateText;
            }
            break;
        }
      }
    }
    /// <summary>
    /// Copy on first write: the reference test detects the shared table, so the copy happens at
    /// most once per instance.
    /// </summary>
    private void EnsureOwnCharFlags() {
      if (charFlags == NameCharFlags) {
        charFlags = new byte[NameCharFlags.Length];
        ArrayUtil.Copy(NameCharFlags, 0, charFlags, 0, NameCharFlags.Length);
      }
    }

    /// <summary>
    /// Each event method forwards to the sink when one is attached and otherwise does nothing;
    /// subclasses can override them to receive events directly.
    /// </summary>
    public virtual void OnText(string text) {
        if (eventSink != null) eventSink.OnText(text);
    }
    public virtual void OnNamespaceDeclared(string prefix, string uri) {
      if (eventSink != null) eventSink.OnPrefixDeclared(prefix, uri);
    }
    public virtual void OnNamespaceEnd(string prefix) {
      if (eventSink != null) eventSink.OnPrefixEnd(prefix);
    }
    public virtual void OnAttributeValue(string text) {
      if (eventSink != null) eventSink.OnAttributeValue(text);
    }
    /// <summary>
    /// The sink receives the resolved text in a one-element array and may replace it; the element
    /// is copied back into value, which ResolveEntity then returns.
    /// </summary>
    public virtual void OnEntityResolved(string name, TextBuffer2 value) {
      if (eventSink != null) {
        string[] values = new string[] {value.ToString()};
        eventSink.OnEntityReference(name, values);
        value.SetLength(0);
        value.Append(values[0]);
      }
    }
    public virtual void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool selfClosing) {
      if (eventSink != null) eventSink.OnStartElement (namespaceUri, localName, qualifiedName, selfClosing);
    }
    public virtual void OnElementEnd(string namespaceUri, string localName, string qualifiedName, bool selfClosing) {
      if (eventSink != null) eventSink.OnEndElement (namespaceUri, localName, qualifiedName, selfClosing);
    }
    /// <summary>
    /// Does nothing here, so in callback mode attribute and declaration pairs are dropped unless a
    /// subclass overrides it.
    /// </summary>
    public virtual void OnProcessingInstruction(string name, string value) {
    }
    public virtual void OnDocType(string text) {
      if (eventSink != null) eventSink.OnDocType (text);
    }

    public virtual void OnComment(string text) {
      if (eventSink != null) eventSink.OnComment(text);
    }
    public virtual void OnDeclaration(string keyword, string content) {
      if (eventSink != null) eventSink.OnMarkupDeclaration (keyword, content);
    }
    public virtual void OnWhitespace(string text) {
      if (eventSink != null) eventSink.OnWhitespace(text);
    }
    /// <summary>
    /// Receives tolerated prefix errors from the namespace lookups; they are dropped when no sink
    /// is attached.
    /// </summary>
    public override void ReportError(int code, string message) {
      if (eventSink != null) eventSink.CC(code, message);
    }
  }
}
