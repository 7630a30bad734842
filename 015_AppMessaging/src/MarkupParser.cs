/*
 * Parses XML-style markup one character at a time and reports what it finds to an IStorageWriter
 * handler, optionally building an ElementNode tree that can then be navigated by path. Text enters
 * through FeedChars, FeedBuffer, ReadFromStream or ReadFromPath; each character passes through
 * AppendChar, which records raw and captured copies and the position, and then into ProcessChar, a
 * state machine over the State constants that collects text in shared buffers and calls the End,
 * Open and Close helpers when a construct completes. Those helpers resolve names against a stack
 * of namespace scopes, check tag balance against a stack of open element names, and fire the On
 * methods, each of which forwards to one handler method. A typical run is Reset, feed all input,
 * then CloseParser (through CompleteParse or ParseWithOptions) to flush trailing text and check
 * the end state; after that, SelectNode and the GetNode accessors read the selected node.
 */
using System.Collections;

namespace App.Messaging
{

    /// <summary>
    /// Encoding, pending errors, error reporting and unknown settings come from the IParserOptions
    /// base, which receives the options object in the constructor.
    /// </summary>
    internal sealed class MarkupParser : IParserOptions
    {
        public const int ReadBufferSize = 10000;
        /// <summary>
        /// Codes carried by the MailException instances thrown below, so callers can tell the
        /// failures apart.
        /// </summary>
        public const int ErrUnbalancedTag = 201;
        public const int ErrInvalidIndex = 202;
        public const int ErrUnknownAttrPrefix = 203;
        public const int ErrInvalidMarkup = 204;
        public const int ErrInvalidEndState = 205;
        public const int ErrUnclosedElements = 206;
        public const int ErrInvalidXPath = 207;
        public const int ErrEntityInvalid = 208;
        public const int ErrSchemaMismatch = 209;
        public const int ErrDomUnavailable = 210;
        public const int ErrAttributeMissing = 107;
        public const int ErrorCodeOffset = 10201;

        // states
        private const int StateData = 0;
        /// <summary>
        /// ProcessChar only compares these values for equality in its switch, so the gaps in the
        /// numbering and the order of the values have no effect on parsing.
        /// </summary>
        private const int StateElementName = 1;
        private const int StateTagOpen = 2;
        private const int StateInTag = 3;
        private const int StateAttributeName = 4;
        private const int StateAfterAttributeName = 5;
        private const int StateBeforeAttributeValue = 6;
        private const int StateUnquotedValue = 7;
        private const int StateDone = 8;
        private const int StateAposValue = 11;
        private const int StateQuotedValue = 12;
        private const int StateEndTagName = 13;
        private const int StateAfterEndTagName = 29;
        private const int StateDataEntity = 14;
        private const int StateUnquotedEntity = 15;
        private const int StateAposEntity = 16;
        private const int StateQuotedEntity = 17;
        private const int StateUnknownData = 18;
        private const int StateCommentStart = 19;
        private const int StateComment = 20;
        private const int StateCommentDash = 30;
        private const int StateCommentEnd = 31;
        private const int StateProcessingInstruction = 21;
        private const int StateMarkupDeclaration = 22;
        private const int StateDoctype = 23;
        private const int StateEvdefen = 24;
        private const int StateEvdefenStart = 25;
        private const int StateDoctypeApos = 26;
        private const int StateDoctypeQuote = 27;
        private const int StateDoctypeBracket = 28;

        // members

        private NamespaceEntry emptyNamespace = new NamespaceEntry("", "");
        /// <summary>
        /// Cache of resolved QualifiedName objects. Keys are the qualified name as written, or that
        /// name plus ":" plus the namespace URI once a URI is known (see GetOrAddName). ResetState
        /// does not clear it, so entries live across parses.
        /// </summary>
        protected internal PropertyMap QualifiedNames = new PropertyMap();
        /// <summary>
        /// Current ProcessChar state. ResetState sets StateData, and CloseParser accepts only
        /// StateData or StateDone as a valid place to stop.
        /// </summary>
        private int state;
        /// <summary>
        /// lastChar and prevChar are the two characters before the one being processed. Endings
        /// such as "/&gt;", "?&gt;", "--&gt;" and "]]&gt;" are recognised by testing them when the
        /// final character arrives.
        /// </summary>
        private char lastChar;
        private char prevChar;
        private bool recordNamespaces = true;
        /// <summary>
        /// Path of the selected node as stored by SelectNode, either the path the caller gave or
        /// the node's own path when resolveXPathOnSet is true.
        /// </summary>
        private string currentXPath = "";
        private bool resolveXPathOnSet = true;
        /// <summary>
        /// Extra characters accepted as name starts, appended by AddNameStartChars and tested in
        /// IsNameStartChar.
        /// </summary>
        private string nameStartChars = "";
        private string nameChars = "";
        /// <summary>
        /// Bit flags: bit 1 reports rather than throws on unknown attribute prefixes, bit 2 does
        /// the same for element prefixes. The default 3 sets both, so unknown prefixes are reported
        /// through ReportError and resolve to an empty URI.
        /// </summary>
        private int parseOptions = 3;
        /// <summary>
        /// When true, a newline in text triggers Flush(3), so text is handed to the handler line by
        /// line instead of only when markup starts.
        /// </summary>
        private bool keepNewlines = true;
        /// <summary>
        /// When true, ThrowPendingError runs after every character in ProcessChar and after each
        /// chunk in ReadFromPath.
        /// </summary>
        private bool checkPendingException = true;
        /// <summary>
        /// Text gathered between tags. It also holds the body of a bracketed "&lt;![...[" section,
        /// which is why the '!' branch flushes it before that section starts.
        /// </summary>
        private TextBuilder data;
        private TextBuilder entity;
        /// <summary>
        /// Scratch buffer reused for element names, attribute names and values, comment text and
        /// declaration text. Every End and Close helper clears it when done, and the next construct
        /// starts from an empty buffer.
        /// </summary>
        private TextBuilder token;
        /// <summary>
        /// Replacement text for the last entity, either its decoded character or the original
        /// "&amp;name;" text, possibly changed by the handler in OnEntity.
        /// </summary>
        private TextBuilder entityValue;
        /// <summary>
        /// Non-null only while capturing; AppendChar copies every incoming character into it.
        /// </summary>
        private TextBuilder captureBuffer;
        /// <summary>
        /// Copy of every character fed while content caching is on. Node offsets (TagStart,
        /// ContentStart, ContentEnd, ElementEnd) are character positions in this buffer, so
        /// GetRawMarkup and GetRawContent depend on caching being on from the start of the parse.
        /// </summary>
        protected internal TextBuilder RawBuffer;
        private string elementName;
        private string attributeName;
        /// <summary>
        /// Turns on the open-element stack, xmlns handling in EndAttribute, namespace-aware name
        /// resolution and the stricter markup errors. SetBuildDom(true) also turns it on.
        /// </summary>
        private bool checkBalance;
        private bool buildDom;
        private bool htmlComments;
        /// <summary>
        /// Stack of open element names, pushed in StartElement and popped in CloseElement, used
        /// only while checkBalance is true.
        /// </summary>
        protected internal ObjectList3 openElements;
        /// <summary>
        /// Stack with one entry per open element. An entry stays null until that element declares a
        /// namespace, then becomes a list of its NamespaceEntry objects.
        /// </summary>
        protected internal ObjectList3 namespaceScopes;
        /// <summary>
        /// Incremented on every '\n' fed through AppendChar and given to each new ElementNode.
        /// </summary>
        internal int LineNumber = 1;
        internal int SourceOffset;
        private IStorageWriter handler;
        protected internal ObjectList3 Namespaces;
        protected internal ObjectList3 Attributes;
        /// <summary>
        /// While parsing with buildDom, the innermost open node being built: OpenElement makes a
        /// child of it and CloseElement moves back to the parent. Once the outermost element closes
        /// it has no parent, so it stays on that top node.
        /// </summary>
        protected internal ElementNode RootNode;
        /// <summary>
        /// Node chosen by SelectNode; the attribute, namespace and GetNode accessors read from it,
        /// and relative paths in FindNode start here.
        /// </summary>
        protected internal ElementNode currentNode;
        internal int SourceLength;
        /// <summary>
        /// Entry used for the empty prefix. CloseElement recomputes it from the remaining scopes,
        /// falling back to emptyNamespace.
        /// </summary>
        private NamespaceEntry defaultNamespace;
        /// <summary>
        /// Set when a SCRIPT element opens, case-insensitively. While set, a '&lt;' followed by a
        /// name that is not an end tag is kept as text.
        /// </summary>
        private bool inScript;
        private bool preserveWhitespace;
        private bool errorOnEmptyAttr;
        // the script's file name and directory, as the elements read them
        internal string FileName = "string-data";
        internal string Directory = "";
        /// <summary>
        /// When non-empty, only tag names starting with one of these strings are treated as markup
        /// (see HasRequiredPrefix).
        /// </summary>
        private ItemList2<string> ignoredPrefixes = new ItemList2<string>();
        /// <summary>
        /// Number of characters fed since the last reset. AppendChar increments it before
        /// ProcessChar, so inside ProcessChar the current character's index is CharPosition - 1.
        /// </summary>
        internal int CharPosition;
        /// <summary>
        /// Index of the '&lt;' that started the current tag, used as the node's TagStart and as
        /// ContentEnd when its end tag closes it.
        /// </summary>
        private int tagStart;

        // public methods

        public MarkupParser( object writer, object options ) : base( options )
        {
            if ( writer is IStorageWriter )
                handler = ( IStorageWriter)writer;
            Initialize();
        }

        /// <summary>
        /// A writer of any other type is ignored, and the previous handler stays in place.
        /// </summary>
        public void SetHandler( object writer )
        {
            if ( writer is IStorageWriter )
                handler = (IStorageWriter)writer;
        }
        /// <summary>
        /// Gets or sets one named option. A read returns the current value as text; a write applies
        /// the value and returns "". Names not handled here go to the base class. HasXPath is only
        /// answered on a write, where it returns whether the given path exists; a read of HasXPath
        /// falls through to the base.
        /// </summary>
        protected internal override string GetSettingValue( ConfigParser setting )
        {
            if ( setting.IsNamed( "IgnoreBadAttributePrefixes" ) )
            {
                if (setting.IsRead())
                    return GetIgnoreBadAttributePrefixes().ToString() ?? "";
                SetIgnoreBadAttributePrefixes(  setting.GetBool() );
            }
            else if ( setting.IsNamed( "IgnoreBadElementPrefixes" ) )
            {
                if ( setting.IsRead() )
                    return GetIgnoreBadElementPrefixes().ToString() ?? "";
                SetIgnoreBadElementPrefixes(  setting.GetBool() );
            }
            else if ( setting.IsNamed( "CacheContent" ) )
            {
                if ( setting.IsRead() )
                    return IsCacheContent().ToString() ?? "";
                SetCacheContent( setting.GetBool() );
            }
            else if ( setting.IsNamed( "HTMLComments" ) )
            {
                if ( setting.IsRead() )
                    return htmlComments.ToString() ?? "";
                htmlComments = setting.GetBool();
            }
            else if ( setting.IsNamed("ResolveXPathOnSet") )
            {
                if ( setting.IsRead() )
                    return resolveXPathOnSet.ToString() ?? "";
                resolveXPathOnSet = setting.GetBool();
            }
            else if ( setting.IsNamed( "CustomNamespace" ) )
            {
                if ( setting.IsRead() )
                    return "";
                // The raw value uses the AddNamespace form "prefix:uri".
                AddNamespace( setting.GetRawValue() );
            }
            else if ( setting.IsNamed("PreserveWhitespace") )
            {
                if (setting.IsRead())
                    return preserveWhitespace.ToString() ?? "";
                preserveWhitespace = setting.GetBool();
            }
            else if ( setting.IsNamed("ErrorOnEmptyAttr") )
            {
                if ( setting.IsRead() )
                    return errorOnEmptyAttr.ToString() ?? "";
                errorOnEmptyAttr = setting.GetBool();
            }
            else if ( setting.IsNamed( "HasXPath" ) && !setting.IsRead())
            {
                return NodeExists( setting.GetRawValue() ).ToString() ?? "";
            }
            else if ( setting.IsNamed( "CheckPendingException" ) )
            {
                if ( setting.IsRead() )
                    return checkPendingException.ToString() ?? "";
                checkPendingException = setting.GetBool();
            }
            else
                return base.GetSettingValue( setting );

            // Every handled write ends here with an empty result.
            return "";
        }

        public bool HasRawCache()
        {
            return RawBuffer != null;
        }

        /// <summary>
        /// Unlike SetCacheContent, enabling keeps an existing buffer and its contents; disabling
        /// drops it.
        /// </summary>
        public void SetRawCache( bool enable )
        {
            if ( enable && RawBuffer == null )
                RawBuffer = new TextBuilder();
            else if ( !enable )
                RawBuffer = null;
        }

        protected internal bool PreservesWhitespace()
        {
            return preserveWhitespace;
        }

        protected internal void SetPreserveWhitespace( bool value )
        {
            preserveWhitespace = value;
        }

        /// <summary>
        /// Declares a namespace from text of the form "prefix:uri", split at the first colon, so
        /// "ns:urn:a:b" gives prefix "ns" and URI "urn:a:b". Text without a colon is ignored.
        /// </summary>
        public void AddNamespace(string declaration)
        {
            int colon = declaration.IndexOf(":");
            if (colon > -1)
            {
                string prefix = StringHelper.Substring(declaration, 0, colon);
                string uri = StringHelper.Substring(declaration, colon + 1);
                NamespaceEntry ns = new NamespaceEntry(uri, prefix);
                if (recordNamespaces)
                    Namespaces.Add(ns);
                // Once names have been cached, existing QualifiedName entries with this prefix and
                // no URI get the URI in place, and the namespace is not added to a scope.
                if (PlatformUtils.GetCount(QualifiedNames) > 0)
                {
                    IEnumerator keys = PlatformUtils.GetDictionaryEnumerator(QualifiedNames);
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        QualifiedName name = (QualifiedName)PlatformUtils.GetEntry(QualifiedNames, key);
                        if (name.Prefix.Equals(prefix) && name.NamespaceUri.Equals(""))
                            name.NamespaceUri = uri;
                    }
                }
                else
                {
                    // With an empty cache the namespace goes into the top scope. An empty stack
                    // first gets a base entry, so later FindNamespace calls find it below every
                    // element scope.
                    if (namespaceScopes.Size() == 0)
                        namespaceScopes.Add(null);
                    int top = namespaceScopes.Size() - 1;
                    ObjectList3 scope = (ObjectList3)namespaceScopes.Get(top);
                    if (scope == null)
                    {
                        scope = new ObjectList3();
                        namespaceScopes.SetAt(scope, top);
                    }
                    scope.Add(ns);
                }
            }
        }

        public bool GetResolveXPathOnSet()
        {
            return resolveXPathOnSet;
        }

        public void SetResolveXPathOnSet(bool value)
        {
            resolveXPathOnSet = value;
        }

        /// <summary>
        /// Sets the URI on whichever entry defaultNamespace refers to at the moment, rather than
        /// replacing the entry.
        /// </summary>
        public void SetDefaultNamespace( string uri )
        {
            defaultNamespace.SetUri( uri );
        }

        public void SetIgnoreBadAttributePrefixes( bool value )
        {
            // Sets or clears bit 1 of parseOptions; for example, from 3 a false gives 2, and from
            // 2 a true gives 3 again.
            parseOptions = value ? parseOptions | 1 : parseOptions & ~1;
        }

        public bool GetIgnoreBadAttributePrefixes()
        {
            return ( ( parseOptions & 1 ) != 0 );
        }

        public void SetIgnoreBadElementPrefixes( bool value )
        {
            parseOptions = value ? parseOptions | 2 : parseOptions & ~2;
        }

        public bool GetIgnoreBadElementPrefixes()
        {
            return ( ( parseOptions & 2 ) != 0 );
        }

        public bool IsCapturing()
        {
            return captureBuffer != null;
        }

        /// <summary>
        /// Turning capture on always starts a new empty buffer, dropping anything captured before.
        /// </summary>
        public void SetCapturing( bool value )
        {
            captureBuffer = value ? new TextBuilder() : null;
        }

        /// <summary>
        /// Returns the text captured since the last call and empties the buffer. In the data or
        /// done state a trailing '&lt;' belongs to a tag that has only just begun, so it is held
        /// back and left in the buffer: captured "abc&lt;" returns "abc" and keeps "&lt;" for the
        /// next call.
        /// </summary>
        public string StopCapture()
        {
            string text = captureBuffer.ToString();
            int length = LengthOf( text );
            captureBuffer.SetLength( 0 );
            if ( state == StateDone || state == StateData )
                if ( length >= 1 && text[length - 1] == '<' )
                {
                    text = StringHelper.Substring( text, 0, length - 1 );
                    captureBuffer.Append( '<' );
                }
            return text;
        }

        public void SetRecordNamespaces( bool value )
        {
            recordNamespaces = value;
        }

        /// <summary>
        /// Creates the buffers and lists once; ResetState then only empties them.
        /// </summary>
        private void Initialize()
        {
            this.data = new TextBuilder();
            entity = new TextBuilder(16);
            token = new TextBuilder( 16 );
            this.entityValue = new TextBuilder( 16 );
            openElements = new ObjectList3();
            namespaceScopes = new ObjectList3();
            Attributes = new ObjectList3();
            Namespaces = new ObjectList3();
            ResetState();
        }

        /// <summary>
        /// Returns the state machine to its start. Options, the name cache, the handler, the
        /// selected XPath and the allocation of the raw and capture buffers are kept; those two
        /// buffers are only emptied. The encoding goes back to utf-8, so a declaration from an
        /// earlier document does not carry over.
        /// </summary>
        private void ResetState()
        {
            state = StateData;
            lastChar = ' ';
            prevChar = ' ';
            inScript = false;
            this.data.SetLength( 0 );
            entity.SetLength( 0 );
            token.SetLength( 0 );
            this.entityValue.SetLength( 0 );
            this.elementName = "";
            attributeName = "";
            CharPosition = 0;
            tagStart = 0;
            openElements.Clear();
            namespaceScopes.Clear();
            RootNode = null;
            currentNode = null;
            Attributes.Clear();
            Namespaces.Clear();
            defaultNamespace = emptyNamespace;
            if ( RawBuffer != null )
                RawBuffer.SetLength( 0 );
            if ( captureBuffer != null )
                captureBuffer.SetLength( 0 );
            SetEncoding( "utf-8" );
        }

        internal int GetAttributeCount()
        {
            return Attributes.Size();
        }

        internal string GetAttributeName( int index )
        {
            return ( (AttributeNode)Attributes.Get( index ) ).GetName();
        }

        internal string GetAttributeValue( int index )
        {
            return ( (AttributeNode)Attributes.Get( index ) ).GetValue();
        }

        /// <summary>
        /// Linear search of the current attribute list; the first attribute whose name matches
        /// wins. A missing attribute gives "" unless errorOnEmptyAttr is set, in which case it
        /// throws.
        /// </summary>
        internal string FindAttributeValue( string name )
        {
            for ( int i = 0; i < Attributes.Size(); i++ )
            {
                AttributeNode attribute = (AttributeNode)Attributes.Get( i );
                if ( attribute.GetName().Equals( name ) )
                    return attribute.GetValue();
            }
            if ( errorOnEmptyAttr )
                throw new MailException( ErrAttributeMissing, "Attribute does not exist." );
            return "";
        }

        public string GetAttribute( string name )
        {
            return FindAttributeValue( name );
        }

        /// <summary>
        /// Passes true, so when buildDom is on and no element was found, closing throws.
        /// </summary>
        public void CompleteParse()
        {
            CloseParser( true );
        }

        public void FeedText( string text )
        {
            FeedChars( text );
        }

        /// <summary>
        /// Despite its name, resolves the given value as a namespace prefix through LookupNamespace
        /// on the selected node, or on the top node when nothing is selected.
        /// </summary>
        public string GetElementAttribute( string name )
        {
            if ( currentNode != null )
                return currentNode.LookupNamespace( name );
            if ( RootNode != null )
                return RootNode.LookupNamespace( name );
            return "";
        }

        /// <summary>
        /// The reader's encoding comes from GetEncoding() once, when the reader is created. Input
        /// is decoded and fed in chunks of up to 4096 characters; IOException is rethrown as
        /// MailException.
        /// </summary>
        public void ReadFromStream( ByteStream2 stream )
        {
            try
            {
                System.IO.StreamReader reader = new System.IO.StreamReader( stream, System.Text.Encoding.GetEncoding( GetEncoding() ) );
                char[] buffer = new char[4096];
                int count = 0;
                while ( ( count = reader.Read( buffer, 0, buffer.Length ) ) > 0 )
                    FeedBuffer( buffer, 0, count );
            }
            catch ( System.IO.IOException ex )
            {
                throw new MailException( ex, 305, MailException.GetMessage( ex ) );
            }
        }

        /// <summary>
        /// Reads the file in chunks of up to 10000 characters. It does not call CloseParser, so
        /// trailing text is not flushed and the end state is not checked here. If a tree was built,
        /// the top node is selected afterwards.
        /// </summary>
        public void ReadFromPath( string path )
        {
            System.IO.TextReader reader = null;
            try
            {
                reader = PlatformUtils.CreateReader( new FileContentStream( path ) );
                char[] buffer = new char[10000];
                int count = 0;
                while ( ( count = reader.Read( buffer, 0, buffer.Length ) ) > 0 )
                {
                    for ( int i = 0; i < count; i++ )
                        AppendChar( buffer[i] );
                    // Checked once per chunk in addition to the per-character check inside
                    // ProcessChar.
                    if ( checkPendingException )
                        ThrowPendingError();
                }
                if ( RootNode != null )
                    SelectOrThrow( "/" );
            }
            catch ( System.IO.IOException ex )
            {
                throw new MailException( ex, 303, "Could not parse XML file: " + MailException.GetMessage( ex ) );
            }
            finally
            {
                // Errors on close are swallowed so they cannot replace an exception already thrown
                // from the read loop.
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        public void Reset()
        {
            ResetParser();
        }

        public void LoadExternalEntity( string path )
        {
            ExternalEntityLoader loader = new ExternalEntityLoader();
            loader.y( this, path );
        }

        public bool HasNode( string path )
        {
            return NodeExists( path );
        }

        /// <summary>
        /// Requires a tree from an earlier parse with buildDom on; otherwise it throws before the
        /// builder is created.
        /// </summary>
        public void LoadDom( string path )
        {
            if ( !buildDom || RootNode == null )
                throw new MailException( ErrDomUnavailable, "BuildDOM must have been enabled when parsing the file" );
            DomBuilder builder = new DomBuilder();
            builder.y( this, path );
        }

        /// <summary>
        /// Unlike SetRawCache, true always replaces the buffer, so earlier cached text is lost.
        /// </summary>
        public void SetCacheContent( bool value )
        {
            RawBuffer = value ? new TextBuilder( 65536 ) : null;
        }

        public bool IsCacheContent()
        {
            return RawBuffer != null;
        }

        /// <summary>
        /// With no node selected this is the parser's own pending attribute list, which holds the
        /// attributes of the tag being read or of an XML declaration while its handler call runs.
        /// </summary>
        public ObjectList3 GetAttributeList()
        {
            if ( currentNode == null )
                return Attributes;
            return currentNode.AttributeList;
        }

        public string GetAttributeNameAt( int index )
        {
            return ( (AttributeNode)GetAttributeList().Get( index ) ).GetName();
        }

        public string GetAttributeValueAt( int index )
        {
            return ( (AttributeNode)GetAttributeList().Get( index ) ).GetValue();
        }

        internal void AddAttribute( string name, string uri, string prefix, string value )
        {
            Attributes.Add(new AttributeNode(name, uri, prefix, value));
        }

        /// <summary>
        /// The index must lie in the range from 0 to the selected node's child count minus 1;
        /// CheckNodeIndex throws ErrInvalidIndex otherwise.
        /// </summary>
        public ElementNode GetNodeAt( int index )
        {
            CheckNodeIndex( index );
            return currentNode.GetChildAt( index );
        }

        internal void CheckNodeIndex( int index )
        {
            if ( index < 0 || index >= currentNode.GetChildCount() )
                throw new MailException( ErrInvalidIndex, "Invalid ElementIndex." );
        }

        /// <summary>
        /// Returns a new empty list when no node is selected, so callers can iterate without a null
        /// check.
        /// </summary>
        public ObjectList3 GetChildNodes()
        {
            if ( currentNode == null )
                return new ObjectList3();
            return currentNode.GetChildren();
        }

        public int GetNodeCount()
        {
            if ( currentNode == null )
                return 0;
            return currentNode.GetChildCount();
        }

        public NamespaceEntry GetNamespaceAt( int index )
        {
            CheckNamespaceIndex( index );
            return (NamespaceEntry)Namespaces.Get( index );
        }

        internal void CheckNamespaceIndex( int index )
        {
            if ( index < 0 || index >= Namespaces.Size() )
                throw new MailException( ErrInvalidIndex, "Invalid NamespaceIndex." );
        }

        public ObjectList3 GetNamespaces()
        {
            return Namespaces;
        }

        public int GetNamespaceCount()
        {
            return Namespaces.Size();
        }

        public string GetNameStartChars()
        {
            return nameStartChars;
        }

        /// <summary>
        /// Null is ignored. Characters are only ever appended; nothing here removes them.
        /// </summary>
        public void AddNameStartChars( string chars )
        {
            if ( chars == null )
                return;
            nameStartChars += chars;
        }

        public string GetNameChars()
        {
            return nameChars;
        }

        public void AddNameChars( string chars )
        {
            if ( chars == null )
                return;
            nameChars += chars;
        }

        public int GetParseOptions()
        {
            return parseOptions;
        }

        /// <summary>
        /// Replaces all option bits at once, unlike the two Set methods that change one bit.
        /// </summary>
        public void SetParseOptions( int options )
        {
            parseOptions = options;
        }

        public bool GetKeepNewlines()
        {
            return keepNewlines;
        }

        public void SetKeepNewlines( bool value )
        {
            keepNewlines = value;
        }

        public bool GetBuildDom()
        {
            return buildDom;
        }

        /// <summary>
        /// Building a tree needs the balance stack and namespace resolution, so true also turns on
        /// balance checking; false leaves balance checking as it was.
        /// </summary>
        public void SetBuildDom( bool value )
        {
            buildDom = value;
            if ( value )
                checkBalance = true;
        }

        public bool GetBalanceCheck()
        {
            return checkBalance;
        }

        public void SetBalanceCheck( bool value )
        {
            checkBalance = value;
        }

        public int GetCharPosition()
        {
            return CharPosition;
        }

        /// <summary>
        /// Always resets first, so a fragment never continues an earlier parse.
        /// </summary>
        public void ParseFragment( string text, bool requireDom )
        {
            ParseWithOptions( text, requireDom, true );
        }

        /// <summary>
        /// Forces tree building on, feeds all text, closes with the caller's requireDom rule and
        /// then selects the top node. When there is no tree at that point, SelectNode throws
        /// ErrDomUnavailable.
        /// </summary>
        public void ParseWithOptions( string text, bool requireDom, bool reset )
        {
            if ( reset )
                ResetParser();
            SetBuildDom( true );
            FeedChars( text );
            CloseParser( requireDom );
            SelectOrThrow( "/" );
        }

        public void FeedChars( string text )
        {
            for ( int length = text.Length, i = 0; i < length; i++ )
                AppendChar( text[i] );
        }

        /// <summary>
        /// A null buffer or a negative offset is ignored, and count is clamped to the end of the
        /// array: offset 8 with count 5 on a 10-element array feeds only the characters at 8 and 9.
        /// </summary>
        public void FeedBuffer( char[] buffer, int offset, int count )
        {
            if (buffer == null || offset < 0)
                return;
            if (offset + count > buffer.Length)
                count = buffer.Length - offset;
            for (int i = offset; i < count + offset; i++)
                AppendChar( buffer[i] );
        }

        /// <summary>
        /// Flush(0) hands all pending text to the handler as one text event, including trailing
        /// whitespace.
        /// </summary>
        public void FlushIfRequested( bool flush )
        {
            if ( flush )
                Flush( 0 );
        }

        /// <summary>
        /// Differs from ResetParser in that flushing is optional and the XPath and pending error
        /// are kept.
        /// </summary>
        public void FlushAndReset( bool flush )
        {
            if ( flush )
                Flush( 0 );
            ResetState();  // reset state
        }

        /// <summary>
        /// Pending text is flushed first so the handler does not lose it, then state, selection
        /// path and pending error are cleared.
        /// </summary>
        public void ResetParser()
        {
            Flush( 0 );
            ResetState();  // reset state
            currentXPath = "";  // reset XPath
            base.SetPendingError( null );
        }

        /// <summary>
        /// Order matters: text after the last tag is flushed first, with trailing whitespace split
        /// off, so the handler sees it before any error is thrown. Then come the unclosed-elements
        /// check, the missing-tree check and the end-state check, which fails for input that stops
        /// inside a tag, comment or declaration.
        /// </summary>
        internal void CloseParser( bool requireDom )
        {
            Flush( 2 );
            if ( checkBalance && openElements.Size() > 0 )
                throw new MailException( ErrUnclosedElements, "Document contains unbalanced elements." );
            if ( buildDom && requireDom && RootNode == null )
                throw new MailException( ErrDomUnavailable, "DOM tree unavailable: no XML markup was found in input text." );
            if ( state != StateData && state != StateDone )
                throw new MailException( ErrInvalidEndState, "Invalid end state for parser." );
        }

        /// <summary>
        /// Needs both a selected node and content caching; otherwise the result is empty.
        /// </summary>
        public string GetRawMarkup()
        {
            if ( currentNode == null || RawBuffer == null )
                return "";
            return SliceRaw( currentNode.TagStart, currentNode.ElementEnd );
        }

        /// <summary>
        /// For "&lt;a&gt;x&lt;/a&gt;" cached from the start, ContentStart is 3 (after '&gt;') and
        /// ContentEnd is 4 (the '&lt;' of the end tag), which bracket the "x".
        /// </summary>
        public string GetRawContent()
        {
            if ( currentNode == null || RawBuffer == null )
                return "";
            return SliceRaw( currentNode.ContentStart, currentNode.ContentEnd );
        }

        public string SliceRaw( int start, int end )
        {
            return StringHelper.Substring( RawBuffer, start, end );
        }

        public string GetNodeName()
        {
            if ( currentNode == null )
                return "";
            return currentNode.GetFullName();
        }

        /// <summary>
        /// Returns the selected node's full qualified name, the same value as GetNodeName.
        /// </summary>
        public string GetNodeValue()
        {
            if ( currentNode == null )
                return "";
            return currentNode.GetFullName();
        }

        /// <summary>
        /// Returns the name from the node's GetName, or empty when nothing is selected.
        /// </summary>
        public string GetNodeBaseUri()
        {
            if ( currentNode == null )
                return "";
            return currentNode.GetName();
        }

        /// <summary>
        /// Returns the selected node's namespace URI.
        /// </summary>
        public string GetNodeTextContent()
        {
            if ( currentNode == null )
                return "";
            return currentNode.GetNamespaceUri();
        }

        public string GetParentNodeValue()
        {
            if ( currentNode == null || currentNode.GetParent() == null )
                return "";
            return currentNode.GetParent().GetFullName();
        }

        public int GetNodeChildCount()
        {
            if ( currentNode == null )
                return 0;
            return currentNode.GetChildCount();
        }

        /// <summary>
        /// Returns the selected node's prefix.
        /// </summary>
        public string GetNodeInfo()
        {
            if ( currentNode == null )
                return "";
            return currentNode.GetPrefix();
        }

        /// <summary>
        /// Returns the text Flush and EndEvdefen appended to this node while it was the innermost
        /// open node during parsing.
        /// </summary>
        public string GetNodeSourceText()
        {
            if ( currentNode == null )
                return "";
            return currentNode.TextContent.ToString();
        }

        public string GetCurrentXPath()
        {
            return currentXPath;
        }

        /// <summary>
        /// Null, empty and "." never count as existing, and without a tree nothing exists. It does
        /// not change the selection.
        /// </summary>
        public bool NodeExists( string path )
        {
            if ( path == null || path.Equals( "" ) || path.Equals( "." ) )
                return false;
            if ( RootNode == null )
                return false;
            return ( FindNode( path ) != null );
        }

        /// <summary>
        /// A leading '/' makes the path absolute from the top node; otherwise the search starts at
        /// the selected node, or at the top node when nothing is selected. The rest is split on '/'
        /// for ResolvePath. A path with no segments, such as "/", returns the starting node itself.
        /// </summary>
        public ElementNode FindNode( string path )
        {
            bool absolute = false;
            if ( path.StartsWith( "/" ) )
            {
                absolute = true;
                path = StringHelper.Substring( path, 1 );
            }
            ElementNode start = null;
            if ( absolute || currentNode == null )
                start = RootNode;
            else
                start = currentNode;
            PathTokenizer tokens = new PathTokenizer( path, "/" );
            if ( tokens.HasMoreTokens() && start != null )
                start = start.ResolvePath( tokens, absolute );
            return start;
        }

        /// <summary>
        /// Null, empty and "." leave the selection as it is; any other path that does not resolve
        /// throws ErrInvalidXPath.
        /// </summary>
        public void SelectOrThrow( string path )
        {
            if ( path == null || path.Equals( "" ) || path.Equals( "." ) )
                return;
            if ( !SelectNode( path ) )
                throw new MailException( ErrInvalidXPath, "Invalid XPath." );
        }

        /// <summary>
        /// Unlike NodeExists, a missing tree throws here.
        /// </summary>
        public bool SelectNode( string path )
        {
            if ( path == null || path.Equals( "" ) || path.Equals( "." ) )
                return false;
            if ( RootNode == null )
                throw new MailException( ErrDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse)." );
            ElementNode node = FindNode( path );
            if ( node != null )
            {
                currentNode = node;
                // The parser's attribute and namespace lists are pointed at the node's own lists,
                // so the index-based getters read that node from now on.
                Attributes = currentNode.AttributeList;
                Namespaces = currentNode.NamespaceList;
                if (resolveXPathOnSet)
                    path = node.GetPath();
                currentXPath = path;
            }
            return ( node != null );
        }

        public void AddIgnoredPrefix( string prefix )
        {
            ignoredPrefixes.Add( prefix );
        }

        /// <summary>
        /// Moves the selection to the path as a side effect. Every exception, including a missing
        /// attribute with errorOnEmptyAttr set, is swallowed and gives "".
        /// </summary>
        public string SelectAttributeValue( string path, string name )
        {
            try
            {
                if ( NodeExists( path ) )
                {
                    SelectOrThrow( path );
                    return FindAttributeValue( name );
                }
            }
            catch ( System.Exception )
            {
            }
            return "";
        }

        /// <summary>
        /// Like SelectAttributeValue, it moves the selection and gives "" on any failure.
        /// </summary>
        public string SelectNodeText( string path )
        {
            try
            {
                if ( NodeExists( path ) )
                {
                    SelectOrThrow( path );
                    return GetNodeSourceText();
                }
            }
            catch ( System.Exception )
            {
            }
            return "";
        }

        protected internal bool IsWhitespace( char c )
        {
            return ( c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f' || nameChars.IndexOf( c ) != -1 );
        }

        /// <summary>
        /// Name characters are every name-start character plus '-', '.', the digits and a few
        /// further code point ranges.
        /// </summary>
        protected internal bool IsNameChar( char c )
        {
            // Characters added through AddNameStartChars are taken in by IsNameStartChar.
            return ( IsNameStartChar( c ) || c == '-' || c == '.' || ( c >= '0' && c <= '9' ) || c == 183 || ( c >= 768 && c <= 879 ) || ( c >= 8255 && c <= 8256 ) );
        }

        /// <summary>
        /// Accepts ':', ASCII letters, '_', a set of higher code point ranges, and any character
        /// added through AddNameStartChars.
        /// </summary>
        protected internal bool IsNameStartChar( char c )
        {
            return ( c == ':' || ( c >= 'A' && c <= 'Z' ) || c == '_' || ( c >= 'a' && c <= 'z' ) || ( c >= 192 && c <= 214 ) || ( c >= 216 && c <= 246 ) || ( c >= 248 && c <= 767 ) || ( c >= 880 && c <= 893 ) || ( c >= 895 && c <= 8191 ) || ( c >= 8204 && c <= 8205 ) || ( c >= 8304 && c <= 8591 ) || ( c >= 11264 && c <= 12271 ) || ( c >= 12289 && c <= 55295 ) || ( c >= 63744 && c <= 64975 ) || ( c >= 65008 && c <= 65533 ) || nameStartChars.IndexOf( c ) != -1 );
        }

        // private methods

        private bool HasRequiredPrefix( TextBuilder text )
        {
            // With no configured prefixes every name is accepted. Otherwise a name must start with
            // one of them: with the list holding "x:", "<x:a>" is an element while "<b>" is put
            // back into the text as "<b>".
            if ( ignoredPrefixes != null && ignoredPrefixes.Size() > 0 )
            {
                string value = text.ToString();
                foreach ( string prefix in ignoredPrefixes )
                    if ( value.StartsWith( prefix ) )
                        return true;
                return false;
            }
            return true;
        }

        private void AppendDataChar( char c )
        {
            this.data.Append( c );
        }

        private void AppendDataText( string text )
        {
            this.data.Append( text );
        }

        /// <summary>
        /// Hands the pending text buffer to the handler and, when a tree is being built, appends
        /// text to the innermost open node. Mode 0 sends everything as text, mode 1 everything as
        /// whitespace, mode 2 text with trailing whitespace sent separately, and mode 3 text while
        /// keeping trailing whitespace pending. An empty buffer is a no-op in every mode.
        /// </summary>
        private void Flush( int mode )
        {
            if ( this.data.Length == 0 )
                return;
            switch ( mode )
            {
                case 0:  // data
                    {
                        string text = this.data.ToString();
                        OnText( text );
                        if (buildDom && RootNode != null)
                            RootNode.TextContent.Append( text );
                        break;
                    }
                case 1:  // whitespace
                    OnWhitespace( this.data.ToString() );
                    break;
                // Scans back from the end for the last non-whitespace character. For "ab  " the
                // scan stops at 'b' with end 2, giving text "ab" and whitespace "  "; for
                // all-whitespace data end reaches 0 and only a whitespace event fires.
                case 2:  // data and trailing whitespace
                    {
                        int end = this.data.Length;
                        while ( end > 0 )
                        {
                            if ( !IsWhitespace( this.data[--end] ) )
                            {
                                ++end;
                                break;
                            }
                        }
                        // With preserveWhitespace on, trailing whitespace stays part of the text
                        // event.
                        if ( preserveWhitespace )
                            end = this.data.Length;
                        if ( end > 0 )
                        {
                            string text = StringHelper.Substring( this.data, 0, end );
                            OnText( text );
                            if ( buildDom && RootNode != null )
                                RootNode.TextContent.Append( text );
                        }
                        if ( end < this.data.Length )
                            OnWhitespace( StringHelper.Substring( this.data, end ) );
                        break;
                    }
                // For "ab\n", "ab" is sent as text and "\n" is kept as the new pending buffer, so
                // it can join following text or be split off later as whitespace.
                case 3:  // data, keeping trailing whitespace
                    {
                        int end = this.data.Length;
                        while ( end > 0 )
                        {
                            if ( !IsWhitespace( this.data[--end] ) )
                            {
                                ++end;
                                break;
                            }
                        }
                        if ( end > 0 )
                        {
                            string text = StringHelper.Substring( this.data, 0, end );
                            OnText( text );
                            if ( buildDom && RootNode != null )
                                RootNode.TextContent.Append( text );
                        }
                        // A new builder replaces the old one, and the return skips the clearing
                        // below so that the kept whitespace survives.
                        this.data = new TextBuilder( StringHelper.Substring( this.data, end ) );
                        return;  // don't clear data
                    }
            }
            this.data.SetLength( 0 );
        }

        /// <summary>
        /// Turns the collected entity name into replacement text in entityValue and fires OnEntity.
        /// The caller appends entityValue to text or to the attribute value it is building.
        /// </summary>
        private void ProcessEntity( char terminator )
        {
            // Pending text is sent before the entity event so the handler sees text and entity in
            // their order in the input.
            Flush( 0 );  // add preserved characters
            this.entityValue.SetLength( 0 );
            string name = entity.ToString();
            // Entities are decoded only while building a tree. Without buildDom every entity is
            // left in its written form.
            if ( buildDom )
            {
                if ( name.Equals( "lt" ) )
                    this.entityValue.Append( '<' );
                else if ( name.Equals( "gt" ) )
                    this.entityValue.Append( '>' );
                else if ( name.Equals( "amp" ) )
                    this.entityValue.Append( '&' );
                else if ( name.Equals( "apos" ) )
                    this.entityValue.Append( '\'' );
                else if ( name.Equals( "quot" ) )
                    this.entityValue.Append( '"' );
                else if ( name.StartsWith( "#" ) )
                {
                    try
                    {
                        char value;
                        // "#x" introduces a hex code and "#" alone a decimal one: "#x3C" and "#60"
                        // both give '<'. A parse error is swallowed and leaves entityValue empty,
                        // which falls back to the original text below.
                        if ( name.StartsWith( "#x" ) )
                            value = (char)StringUtilities.ParseHex( StringUtilities.SliceFrom( name, 2 ) );
                        else
                            value = (char)int.Parse( StringUtilities.SliceFrom( name, 1 ) );
                        this.entityValue.Append( value );
                    }
                    catch ( System.Exception )
                    {
                    }
                }
            }
            // Unknown or undecoded entities are rebuilt as written. The ';' is added back only if
            // it ended the entity: "&foo;" gives "&foo;", while "&foo " gives "&foo" and the space
            // is processed afterwards by the caller.
            if ( this.entityValue.Length == 0 )
            {
                this.entityValue.Append( '&' );
                this.entityValue.Append( name );
                if ( terminator == ';' )
                    this.entityValue.Append( terminator );
            }
            OnEntity( name, this.entityValue ); // fire entity
            entity.SetLength( 0 );  // clear entity data
        }

        /// <summary>
        /// Runs when a tag name ends: pending text is flushed, the name moves from token to
        /// elementName, and a namespace scope is pushed before any attribute can declare a
        /// namespace into it.
        /// </summary>
        private void StartElement()
        {
            Flush( 0 );
            this.elementName = token.ToString();
            token.SetLength( 0 );
            attributeName = "";
            PushNamespaceScope();  // push new namespace set
            if ( checkBalance )
                openElements.Append( this.elementName );  // push element name
        }

        private void EndAttributeName()
        {
            attributeName = token.ToString();
            token.SetLength( 0 );
        }

        /// <summary>
        /// Finishes one attribute using attributeName and the value in token. With balance checking
        /// on, names starting with "xmlns" become namespace declarations in the current scope
        /// instead of attributes. Both buffers are cleared afterwards, ready for the next
        /// attribute.
        /// </summary>
        private void EndAttribute()
        {
            if ( checkBalance && attributeName.StartsWith( "xmlns" ) )
            {
                string prefix = "";
                int colon = attributeName.IndexOf( ':' );
                // The prefix is the text after the colon, so "xmlns:p" declares "p" and a bare
                // "xmlns" declares the empty prefix.
                if ( colon > 0 )
                    prefix = StringHelper.Substring(attributeName, colon + 1);
                string uri = token.ToString();
                NamespaceEntry ns = new NamespaceEntry( uri, prefix );
                if ( prefix.Equals( "xmlns" ) )
                    defaultNamespace = ns;
                if ( recordNamespaces )
                    Namespaces.Add( ns );
                AddScopedNamespace( ns );
                OnNamespaceDeclaration( prefix, uri );
            }
            else
            {
                // A name whose prefix cannot be resolved is still stored as an attribute, with the
                // name parsed without a namespace.
                QualifiedName name = null;
                try
                {
                    name = ResolveAttributeName( attributeName );
                }
                catch (MailException)
                {
                    name = new QualifiedName(attributeName);
                }
                AddAttribute( name.LocalName, name.NamespaceUri, name.Prefix, token.ToString() );
            }
            attributeName = "";
            token.SetLength( 0 );
        }

        /// <summary>
        /// Token must get the name before OpenElement runs, because OpenElement clears elementName
        /// and CloseElement reads the name from token.
        /// </summary>
        private void CloseEmptyElement()
        {
            token.SetLength( 0 );
            token.Append( elementName );
            OpenElement( SelfClosing );
            CloseElement( SelfClosing ); // close element
        }

        /// <summary>
        /// Names are resolved against the namespace scopes only when balance checking is on;
        /// otherwise they are parsed without lookup. When building a tree, a node for the new
        /// element is created under the current one, recording tagStart and the position after
        /// '&gt;' as its start offsets.
        /// </summary>
        private void OpenElement( bool selfClosing )
        {
            QualifiedName name = null;
            if ( checkBalance )
                name = ResolveElementName( this.elementName );
            else
                name = new QualifiedName( this.elementName );
            if ( elementName.Length == 6 && StringHelper.EqualsIgnoreCase( elementName, "SCRIPT" ) )
                inScript = true;
            OnElementOpened( name.NamespaceUri, name.LocalName, this.elementName, selfClosing );
            if ( buildDom )
                this.RootNode = new ElementNode( RootNode, name, Attributes, Namespaces, tagStart, CharPosition, this, LineNumber );
            // The new node keeps the list that was filled while reading the tag; the parser then
            // starts an empty list for the next tag.
            this.Attributes = new ObjectList3();
            elementName = "";
        }

        /// <summary>
        /// Reports the end of an element. Node ranges are set before moving up to the parent:
        /// ElementEnd is the position after '&gt;', and ContentEnd is the start of the end tag, or the
        /// content start for a self-closing element.
        /// </summary>
        private void CloseElement( bool selfClosing )
        {
            Flush( 0 );
            string text = token.ToString();
            QualifiedName name = null;
            if ( checkBalance )
                name = ResolveElementName( text );
            else
                name = new QualifiedName( text );
            // A self-closing SCRIPT element opens and closes at once, so inScript is set and
            // cleared straight away and no text is treated as script.
            if ( inScript && StringHelper.EqualsIgnoreCase( text, "SCRIPT" ) )
                inScript = false;
            OnElementClosed( name.NamespaceUri, name.LocalName, text, selfClosing );
            if ( buildDom && RootNode != null )
            {
                RootNode.ElementEnd = CharPosition;
                if ( selfClosing )
                    RootNode.ContentEnd = RootNode.ContentStart;
                else
                    RootNode.ContentEnd = tagStart;
                // Linking the node to its parent only on close means a node becomes visible in the
                // tree after its whole content has been read.
                if ( RootNode.GetParent() != null )
                {
                    RootNode.GetParent().AppendChild( RootNode );
                    this.RootNode = RootNode.GetParent();
                }
            }
            // The end-tag name must equal the last open name exactly: for "<a><b></a>" the stack
            // top is "b", so "a" throws. The handler's close event has already fired by then.
            if ( checkBalance )
            {
                if ( openElements.IsEmpty() || !text.Equals( openElements.GetLast() ) )
                    throw new MailException( ErrUnbalancedTag, "Unbalanced element tag: " + text );
                openElements.SetSize( openElements.Size() - 1 );
                // Every namespace declared on the closing element gets an end event before its
                // scope is popped.
                ObjectList3 scope = (ObjectList3)namespaceScopes.Get( namespaceScopes.Size() - 1 );
                if ( scope != null )
                    for ( int i = 0; i < scope.Size(); i++ )
                    {
                        NamespaceEntry ns = (NamespaceEntry)scope.Get( i );
                        OnNamespaceEnd( ns.GetUri() );
                    }
            }
            PopNamespaceScope();  // pop namespace set
            // If no outer scope declares the empty prefix, defaultNamespace is reset to the empty
            // entry here.
            defaultNamespace = FindNamespace( "" ) ?? emptyNamespace;
            token.SetLength( 0 );
        }

        private void EndComment()
        {
            Flush( 0 );
            OnComment( token.ToString() );  // comment
            token.SetLength( 0 );
        }

        /// <summary>
        /// Handles "&lt;?...?&gt;", with token holding the text after "&lt;?" minus the final '?'.
        /// Text after the first space is read as name=value pairs; an encoding pair changes the
        /// parser's encoding. The pairs sit in the attribute list only while OnXmlDeclaration runs
        /// and are cleared afterwards.
        /// </summary>
        private void EndXmlDeclaration()
        {
            Flush( 0 );
            string text = token.ToString();

            // If starts with 'xml ', parse attributes like a tag.
            int space = text.IndexOf(' ');
            if ( space > -1 )
            {
                string rest = StringHelper.Substring(text, space + 1);
                RegexMatchCursor match = DeclarationAttributePattern.Matches( rest );
                if ( match.HasAnyMatch() )
                {
                    do
                    {
                        string name = match.GetGroupValue( 1 );
                        string value = match.GetGroupValue( 3 );
                        // can change encoding when reading from stream (recursive parse)
                        if ( StringHelper.EqualsIgnoreCase(name, "encoding") )
                            SetEncoding( value );
                        Attributes.Add( new AttributeNode( name, "", "", value ) );
                    } while ( match.MoveNext() );
                }
            }

            OnXmlDeclaration( text );
            Attributes.Clear();
            token.SetLength( 0 );
        }

        /// <summary>
        /// Sends the whole "&lt;!...&gt;" text after '!', including any bracketed part, to the
        /// handler as one declaration.
        /// </summary>
        private void EndDoctype()
        {
            Flush( 0 );
            OnDeclaration( token.ToString() );  // DOCTYPE
            token.SetLength( 0 );
        }

        /// <summary>
        /// The handler gets the trimmed bracket keyword and the body. Only sections whose keyword
        /// is exactly "EVDEFEN" add their body to the current node's text.
        /// </summary>
        private void EndEvdefen()
        {
            OnEvdefen( token.ToString().Trim(), data.ToString() );  // EVDEFEN
            if ( buildDom && token.ToString().Equals( "EVDEFEN" ) && RootNode != null )
                RootNode.TextContent.Append( this.data );
            // The section body was collected in the text buffer, so that buffer is cleared here
            // rather than flushed as text.
            token.SetLength( 0 );
            data.SetLength( 0 );
        }

        /// <summary>
        /// A cached name is checked against the current scopes again, because the same prefix can
        /// map to another URI in another part of the document; a different URI gives or creates the
        /// entry under the URI key. An uncached name is split at its first colon.
        /// </summary>
        private QualifiedName ResolveElementName( string fullName )
        {
            QualifiedName name = LookupName( fullName );
            if ( name != null )
            {
                string uri = GetElementNamespace( name.Prefix );
                if ( uri != name.NamespaceUri )
                    name = GetOrAddName( fullName, name.Prefix, name.LocalName, uri );
            }
            else
            {
                // Without a colon the index is -1, so the local name is the whole text and the
                // prefix is empty; ":a" gives local name "a" with an empty prefix.
                string text = fullName;
                int colon = text.IndexOf( ':' );
                string local = StringHelper.Substring(text, colon + 1);
                string prefix = "";
                if ( colon > 0 )
                    prefix = StringHelper.Substring( text, 0, colon );
                string uri = GetElementNamespace( prefix );
                name = GetOrAddName( fullName, prefix, local, uri );
            }
            return name;
        }

        /// <summary>
        /// An unresolved prefix is reported and gives "" when bit 2 of parseOptions is set;
        /// otherwise it is thrown.
        /// </summary>
        private string GetElementNamespace( string prefix )
        {
            NamespaceEntry ns = FindNamespace( prefix );
            if ( ns == null )
            {
                MailException error = new MailException( ErrInvalidIndex, "Unknown element prefix (can't find namespace)." );
                if ( GetIgnoreBadElementPrefixes() )
                {
                    ReportError( error );
                    return "";
                }
                throw error;
            }
            return ns.GetUri();
        }

        /// <summary>
        /// Unprefixed attributes never get a namespace. An unknown prefix is reported and gives ""
        /// when bit 1 of parseOptions is set; otherwise it is thrown.
        /// </summary>
        private string GetAttributeNamespace( string prefix )
        {
            if ( prefix == null || prefix.Length == 0 )
                return "";
            NamespaceEntry ns = FindNamespace( prefix );
            if ( ns == null )
            {
                MailException error = new MailException( ErrUnknownAttrPrefix, "Unknown attribute prefix (can't find namespace)." );
                if ( GetIgnoreBadAttributePrefixes() )
                {
                    ReportError( error );
                    return "";
                }
                throw error;
            }
            return ns.GetUri();
        }

        private QualifiedName LookupName( string fullName )
        {
            return (QualifiedName)PlatformUtils.GetEntry( QualifiedNames, fullName );
        }

        /// <summary>
        /// Names with a URI are stored under the name plus ":" plus URI and also under the plain
        /// name. For "p:item" in "urn:x" the keys are "p:item:urn:x" and "p:item", so the next
        /// LookupName finds it, and a later URI for the same name overwrites the plain key.
        /// </summary>
        internal QualifiedName GetOrAddName( string fullName, string prefix, string local, string uri )
        {
            string key = fullName;
            if ( uri != null && uri.Length > 0 )
                key = key + ":" + uri;
            QualifiedName name = (QualifiedName)PlatformUtils.GetEntry( QualifiedNames, key );
            if ( name == null )
            {
                name = new QualifiedName( prefix, local, uri, fullName );
                PlatformUtils.SetEntry( QualifiedNames, key, name );
                // cache prefixed name too when the key includes the namespace
                if ( uri != null && uri.Length > 0 )
                    PlatformUtils.SetEntry( QualifiedNames, fullName, name );
            }
            return name;
        }

        /// <summary>
        /// An empty stack is left alone, so extra end tags without balance checking do not fail
        /// here.
        /// </summary>
        private void PopNamespaceScope()
        {
            if ( namespaceScopes.Size() > 0 )
                namespaceScopes.SetSize( namespaceScopes.Size() - 1 );  // pop stack
        }

        private void PushNamespaceScope()
        {
            namespaceScopes.Add( null );  // push new element in stack
        }

        /// <summary>
        /// Precondition: a scope has been pushed by StartElement, which is true for every attribute
        /// of a tag being read.
        /// </summary>
        private void AddScopedNamespace( NamespaceEntry ns )
        {
            int top = namespaceScopes.Size() - 1;  // top-most element
            ObjectList3 scope = (ObjectList3)namespaceScopes.Get( top );
            if ( scope == null )
            {
                scope = new ObjectList3();
                namespaceScopes.SetAt( scope, top );
            }
            scope.Add( ns );
        }

        /// <summary>
        /// Searches from the innermost scope outward, and within a scope the first declaration
        /// wins, so an inner redeclaration of a prefix hides the outer one. Null is treated as the
        /// empty prefix.
        /// </summary>
        private NamespaceEntry FindNamespace( string prefix )
        {
            prefix = (prefix == null) ? "" : prefix;
            for ( int i = namespaceScopes.Size() - 1; i >= 0; i-- )
            {
                ObjectList3 scope = (ObjectList3)namespaceScopes.Get( i );
                if ( scope != null )
                    for ( int j = 0; j < scope.Size(); j++ )
                    {
                        NamespaceEntry ns = (NamespaceEntry)scope.Get( j );
                        if ( prefix.Equals( ns.GetPrefix() ) )
                            return ns;
                    }
            }
            return null;
        }

        /// <summary>
        /// Same cache check as ResolveElementName, but an unprefixed attribute gets no namespace,
        /// and the "xml" prefix is bound to its fixed namespace without a declaration.
        /// </summary>
        private QualifiedName ResolveAttributeName( string fullName )
        {
            QualifiedName name = LookupName( fullName );
            if ( name != null )
            {
                string uri = GetAttributeNamespace( name.Prefix );
                if ( uri != name.NamespaceUri )
                    name = GetOrAddName( fullName, name.Prefix, name.LocalName, uri );
            }
            else
            {
                string local = fullName;
                string uri = "";
                string prefix = "";
                int colon = fullName.IndexOf( ':' );
                if ( colon > 0 )
                {
                    prefix = StringHelper.Substring( fullName, 0, colon );
                    if ( prefix.Equals( "xml" ) )
                        uri = "http://www.w3.org/XML/1998/namespace";
                    local = StringHelper.Substring( fullName, colon + 1 );
                }
                if ( uri.Length == 0 )
                    uri = GetAttributeNamespace( prefix );
                name = GetOrAddName( fullName, prefix, local, uri );
            }
            return name;
        }

        /// <summary>
        /// Every input path goes through here, so raw caching, capture, line counting and the
        /// position counter stay in step with ProcessChar.
        /// </summary>
        protected internal void AppendChar( char c )
        {
            if ( RawBuffer != null )
                RawBuffer.Append( c );  // save this for later
            if ( captureBuffer != null )
                captureBuffer.Append( c );
            if ( c == '\n' )
                ++LineNumber;
            ++CharPosition;  // total chars read
            ProcessChar( c );
        }

        /// <summary>
        /// Handles one character for the current state. Where a character ends one construct and
        /// also starts the next, the state is changed and the character is handed over again,
        /// either through goto or by calling ProcessChar recursively.
        /// </summary>
        private void ProcessChar( char c )
        {
            switch ( state )
            {
                // Whitespace after a tag is held back. A non-whitespace character sends it as a
                // whitespace event if it is '<' or whitespace is not preserved; otherwise it stays
                // and joins the text.
                case StateDone:  // element done
                    if ( IsWhitespace( c ) )
                    {
                        AppendDataChar( c );
                        break;
                    }
                    if ( c == '<' || !preserveWhitespace )
                        Flush( 1 );  // write preserved whitespace
                    state = StateData;
                    goto case StateData;
                case StateData:  // data
                    switch ( c )
                    {
                        case '&':
                            entity.SetLength( 0 );
                            state = StateDataEntity;
                            break;
                        case '<':
                            // The '<' was already counted, so its index is CharPosition - 1.
                            // Pending text is flushed with trailing whitespace split off before
                            // the tag starts.
                            tagStart = ( CharPosition - 1 );  // record index before '<'
                            Flush( 2 );
                            token.SetLength( 0 );
                            state = StateTagOpen;
                            break;
                        // With keepNewlines, each line's text goes out at its newline, and the
                        // newline itself stays pending as trailing whitespace.
                        case '\n':
                            AppendDataChar( c );
                            if ( keepNewlines )
                                Flush( 3 );  // write data, leaving trailing whitespace
                            break;
                        default:
                            AppendDataChar( c );
                            break;
                    }
                    break;
                case StateTagOpen:  // start element
                    // Recomputed because the '<' is now two characters back; the value is the same
                    // as the one set in StateData.
                    tagStart = ( CharPosition - 2 );
                    // A '<' not followed by a name start, '/', '?' or '!' is plain text: in "a <
                    // b" the '<' goes back into the text and the space is processed as data.
                    if ( !IsNameStartChar( c ) && c != '/' && c != '?' && c != '!' )
                    {
                        AppendDataChar( '<' );
                        state = StateData;
                        ProcessChar( c );
                        return;
                    }
                    state = StateElementName;
                    goto case StateElementName;
                case StateElementName:  // element name
                    if ( IsNameChar( c ) )
                    {
                        token.Append( c );
                        break;
                    }
                    // "<!" starts a comment, bracketed section or declaration. Text is flushed
                    // here because the section body is gathered in the same buffer.
                    if ( c == '!' )
                    {
                        token.SetLength( 0 );
                        Flush( 0 );
                        state = StateMarkupDeclaration;  // a comment, EVDEFEN or DOCTYPE
                        break;
                    }
                    if ( c == '?' )
                    {
                        token.SetLength( 0 );
                        Flush( 0 );
                        state = StateProcessingInstruction;  // XML declaration
                        break;
                    }
                    // "</" starts an end tag only when '/' comes straight after '<'; a '/' later
                    // in the name ends the name instead.
                    if ( c == '/' && lastChar == '<' )
                    {
                        state = StateEndTagName;  // end tag
                        break;
                    }
                    // Inside a script, "<b" in "if(a<b)" is put back as text and ')' is processed
                    // as data, so comparisons in script are not read as tags.
                    if ( inScript )
                    {
                        AppendDataChar( '<' );
                        AppendDataText( token.ToString() );
                        state = StateData;
                        ProcessChar( c );
                        return;
                    }
                    if ( !HasRequiredPrefix( token ) )  // check for required data prefix
                    {
                        AppendDataChar( '<' );
                        AppendDataText( token.ToString() );
                        state = StateData;
                        ProcessChar( c );
                        return;
                    }
                    // The name is complete; a '>' closes the tag at once, and anything else moves
                    // on to attributes.
                    StartElement();
                    if ( c == '>' )
                    {
                        // For "<br/>" the '/' ended the name and then '>' arrives with lastChar
                        // '/', so the element opens and closes at once.
                        if ( lastChar == '/' )
                            CloseEmptyElement();
                        else
                            OpenElement( NotSelfClosing );
                        state = StateDone;  // element done
                    }
                    else
                        state = StateInTag;  // element content
                    break;
                case StateInTag:  // element content
                    // A '/' is skipped but still becomes lastChar, which is how a following '>'
                    // knows the tag is self-closing.
                    if ( IsWhitespace( c ) || c == '/' )
                        break;
                    if ( c == '>' )
                    {
                        if ( lastChar == '/' )
                            CloseEmptyElement();
                        else
                            OpenElement( NotSelfClosing );
                        state = StateDone;  // element done
                        break;
                    }
                    token.Append( c );
                    state = StateAttributeName;
                    break;
                case StateAttributeName:  // element attribute name
                    // Whitespace leaves the value pending, since "b = 1" is still one attribute.
                    // '=' goes on to the value, and '>' or '/' finishes a value-less attribute.
                    if ( IsWhitespace( c ) || c == '>' || c == '=' || c == '/' )
                    {
                        EndAttributeName();
                        if ( IsWhitespace( c ) )
                        {
                            state = StateAfterAttributeName;  // attribute value pending
                            break;
                        }
                        if ( c != '=' )
                            EndAttribute();  // process key only
                        if ( c == '>' )
                        {
                            if ( lastChar == '/' )
                                CloseEmptyElement();
                            else
                                OpenElement( NotSelfClosing );
                            state = StateDone;  // element done
                            break;
                        }
                        state = c == '=' ? StateBeforeAttributeValue : StateAfterAttributeName;
                        break;
                    }
                    token.Append( c );
                    break;
                // Another name after a bare name finishes the first one with an empty value: in
                // "<a b c='1'>", b gets "" and c starts with this character.
                case StateAfterAttributeName:  // element attribute (start value)
                    if ( IsWhitespace( c ) )
                        break;
                    if ( c == '=' )
                    {
                        state = StateBeforeAttributeValue;  // attribute value
                        break;
                    }
                    if ( c == '>' )
                    {
                        EndAttribute();  // process key only
                        if ( lastChar == '/' )
                            CloseEmptyElement();
                        else
                            OpenElement( NotSelfClosing );
                        state = StateDone;  // element done
                        break;
                    }
                    EndAttribute();
                    token.Append( c );
                    state = StateAttributeName;  // next attribute name
                    break;
                case StateBeforeAttributeValue:  // element attribute value
                    if ( IsWhitespace( c ) )
                        break;
                    switch ( c )
                    {
                        case '>':
                            // "<a b=>" is rejected with balance checking on; otherwise b gets an
                            // empty value and the tag closes.
                            if ( checkBalance )
                                throw new MailException( ErrInvalidMarkup, "Invalid XML markup." );
                            EndAttribute();
                            if ( lastChar == '/' )
                                CloseEmptyElement();
                            else
                                OpenElement( NotSelfClosing );
                            state = StateDone;  // element done
                            break;
                        case '\'':
                            state = StateAposValue;  // end value (apos)
                            break;
                        case '"':
                            state = StateQuotedValue;  // end value (quotes)
                            break;
                        case '&':
                            entity.SetLength( 0 );
                            state = StateUnquotedEntity;  // entity
                            break;
                        default:
                            token.Append( c );
                            state = StateUnquotedValue;  // element value content
                            break;
                    }
                    break;
                case StateUnquotedValue:  // unquoted attribute value
                    if ( c == '&' )
                    {
                        entity.SetLength( 0 );
                        state = StateUnquotedEntity;  // entity
                        break;
                    }
                    if ( IsWhitespace( c ) || c == '>' )
                    {
                        // For "<a b=c/>" the '/' was appended to the value; it is dropped so b
                        // gets "c" and the tag self-closes.
                        if ( c == '>' && lastChar == '/' )
                            token.SetLength( token.Length - 1 );
                        EndAttribute();
                        if ( c == '>' )
                        {
                            if ( lastChar == '/' )
                                CloseEmptyElement();
                            else
                                OpenElement( NotSelfClosing );
                            state = StateDone;  // element done
                        }
                        else
                            state = StateInTag;  // element content
                        break;
                    }
                    token.Append( c );
                    break;
                case StateAposValue:  // attribute value (apos)
                    switch ( c )
                    {
                        case '&':
                            entity.SetLength( 0 );
                            state = StateAposEntity;  // entity
                            break;
                        case '\'':
                            EndAttribute();
                            state = StateInTag;  // element content
                            break;
                        default:
                            token.Append( c );
                            break;
                    }
                    break;
                case StateQuotedValue:  // attribute value (quotes)
                    switch ( c )
                    {
                        case '"':
                            EndAttribute();
                            state = StateInTag; // element content
                            break;
                        case '&':
                            entity.SetLength( 0 );
                            state = StateQuotedEntity;  // entity
                            break;
                        default:
                            token.Append( c );
                            break;
                    }
                    break;
                // "</" followed by a non-name-start character is put back as text, and the
                // character is processed again as data.
                case StateEndTagName:  // end tag name
                    if ( lastChar == '/' && !IsNameStartChar( c ) )
                    {
                        AppendDataText( "</" );
                        state = StateData;
                        ProcessChar( c );
                        break;
                    }
                    if ( IsNameChar( c ) )
                    {
                        token.Append( c );
                        break;
                    }
                    // The name ends at the first non-name character, which is processed again in
                    // the next state.
                    state = StateAfterEndTagName;
                    ProcessChar( c );
                    break;
                case StateAfterEndTagName:  // end element
                    if ( IsWhitespace( c ) )
                        break;
                    if ( !HasRequiredPrefix( token ) )  // check for required data prefix
                    {
                        AppendDataText( "</" );
                        AppendDataText( token.ToString() );
                        state = StateData;
                        ProcessChar( c );
                        return;
                    }
                    CloseElement( NotSelfClosing );  // close element
                    // Anything other than whitespace or '>' after the end-tag name, as in "</a
                    // x>", leads to StateUnknownData.
                    state = c == '>' ? StateDone : StateUnknownData;  // element done, or unknown data
                    break;
                // Tolerated only without balance checking, and then skipped up to the next '>'.
                case StateUnknownData:  // unknown data after end tag
                    if ( checkBalance )
                        throw new MailException( ErrInvalidMarkup, "Invalid XML markup." );
                    if ( c == '>' )
                        state = StateData;
                    break;
                // Name characters and '#' build the entity name; any other character ends it.
                case StateDataEntity:  // entity (element data)
                    if ( IsNameChar( c ) || c == '#' )
                    {
                        entity.Append( c );  // collect all entity data
                        break;
                    }
                    // While capturing, entities in text are not decoded. The '&', the name and a
                    // closing ';' go back into the text.
                    if ( IsCapturing() )
                    {
                        AppendDataChar( '&' );
                        AppendDataText( entity.ToString() );
                        if ( c == ';' )
                            AppendDataChar( c );
                        entity.SetLength( 0 );
                    }
                    else
                    {
                        ProcessEntity( c );  // process
                        AppendDataText( this.entityValue.ToString() );
                    }
                    // A ';' is consumed as the terminator. Any other character ended the entity
                    // and is processed again as data, so "&lt " yields the entity and then a
                    // space.
                    state = StateData;  // element data
                    if ( c == ';' )
                        break;
                    ProcessChar( c );
                    return;
                // Same as the data case, but the result goes into the attribute value being built
                // in token.
                case StateUnquotedEntity:  // entity (unquoted attribute value)
                    if ( IsNameChar( c ) || c == '#' )
                    {
                        entity.Append( c );  // collect all entity data
                        break;
                    }
                    ProcessEntity( c );  // process
                    token.Append( entityValue.ToString() );
                    state = StateUnquotedValue;  // element value content
                    if ( c == ';' )
                        break;
                    ProcessChar( c );
                    return;
                case StateAposEntity:  // entity (element attribute, apos)
                    if ( IsNameChar( c ) || c == '#' )
                    {
                        entity.Append( c );  // collect all entity data
                        break;
                    }
                    // While capturing, the entity is kept in its written form in the value instead
                    // of being decoded.
                    if ( IsCapturing() )
                    {
                        token.Append( '&' );
                        token.Append( entity.ToString() );
                        token.Append( c );
                        entity.SetLength( 0 );
                    }
                    else
                    {
                        ProcessEntity( c ); // process
                        token.Append( entityValue.ToString() );
                    }
                    state = StateAposValue; // element attribute value (apos)
                    if ( c == ';' )
                        break;
                    ProcessChar( c );
                    return;
                case StateQuotedEntity:  // entity (element attribute, quotes)
                    if ( IsNameChar( c ) || c == '#' )
                    {
                        entity.Append( c );  // collect all entity data
                        break;
                    }
                    // Entities in double-quoted values are always processed, capturing or not.
                    ProcessEntity( c ); // process
                    token.Append( entityValue.ToString() );
                    state = StateQuotedValue;  // element attribute value (quotes)
                    if ( c == ';' )
                        break;
                    ProcessChar( c );
                    return;
                // Any "<?...?>" is handled as a declaration. On "?>" the '?' already in token is
                // removed before the text is handed over.
                case StateProcessingInstruction:  // XML declaration
                    if ( c == '>' && lastChar == '?' )
                    {
                        if ( token.Length > 0 )
                            token.SetLength( token.Length - 1 );
                        EndXmlDeclaration();
                        state = StateDone;
                        break;
                    }
                    token.Append( c );
                    break;
                // "<!-" must be followed by another '-' to open a comment; otherwise the text is
                // read as a declaration like DOCTYPE.
                case StateCommentStart:  // start comment
                    if ( c == '-' )
                    {
                        token.SetLength( 0 );
                        state = StateComment;
                        break;
                    }
                    state = StateDoctype;
                    token.Append( c );
                    break;
                case StateComment:  // comment body
                    if ( c == '-' )
                    {
                        state = StateCommentDash;
                        break;
                    }
                    token.Append( c );
                    break;
                // A single '-' inside a comment is kept: for "a-b", '-' is held, and when 'b'
                // arrives both go back into the text.
                case StateCommentDash:  // start end-comment
                    if ( c == '-' )
                    {
                        // While capturing, the comment event waits until the closing '>' has been
                        // captured as well.
                        if ( !IsCapturing() )
                            EndComment();
                        state = StateCommentEnd;  // end-comment (must end with --)
                        break;
                    }
                    token.Append( lastChar );
                    token.Append( c );
                    state = StateComment;  // back to comment body
                    break;
                // With HTML comments, "--" may be followed by whitespace or by "-" starting
                // another comment; otherwise only '>' may follow "--", and anything else throws.
                case StateCommentEnd:  // end comment
                    if ( htmlComments )
                    {
                        if ( c == '-' )
                        {
                            state = StateCommentStart;
                            break;
                        }
                        if ( char.IsWhiteSpace( c ) )
                            break;
                    }
                    if ( c != '>' )
                        throw new MailException( ErrInvalidMarkup, "Invalid XML: extra characters in comment declaration." );
                    if ( IsCapturing() )
                        EndComment();
                    state = StateDone;  // tag done
                    break;
                // Collects the keyword between "<![" and the next '['; a keyword ending in "]>"
                // with no body ends the section at once after dropping that ']'.
                case StateEvdefenStart:  // start EVDEFEN
                    if ( c == '[' )
                    {
                        state = StateEvdefen;
                        break;
                    }
                    if ( c == '>' && lastChar == ']' )
                    {
                        token.SetLength( token.Length - 1 );
                        EndEvdefen();
                        state = StateData;  // data
                        break;
                    }
                    token.Append( c );
                    break;
                // For "<![EVDEFEN[abc]]>" the body gathers "abc]]" and the final '>' drops the two
                // ']' before the section is handed over.
                case StateEvdefen:  // EVDEFEN body
                    if ( c == '>' && lastChar == ']' && prevChar == ']' )
                    {
                        this.data.SetLength( this.data.Length - 2 );
                        EndEvdefen();
                        state = StateData;  // data
                        break;
                    }
                    this.data.Append( c );
                    break;
                // After "<!": '[' starts a bracketed section, '-' a possible comment, and '>' ends
                // an empty declaration; anything else starts a declaration.
                case StateMarkupDeclaration:  // start comment, EVDEFEN or DOCTYPE
                    if ( c == '[' )
                    {
                        state = StateEvdefenStart;  // start EVDEFEN
                        break;
                    }
                    if ( c == '-' )
                    {
                        token.Append( c );
                        state = StateCommentStart;  // start comment
                        break;
                    }
                    if ( c == '>' )
                    {
                        state = StateDone;  // tag done
                        break;
                    }
                    state = StateDoctype;
                    token.Append( c );
                    break;
                // A '>' ends the declaration only outside brackets and quotes: in "<!DOCTYPE a
                // [<!ENTITY x 'y'>]>", the inner '>' sits in the bracket state and is kept.
                case StateDoctype:  // require ending doctype tag
                    if ( c == '>' )
                    {
                        state = StateDone;  // tag done
                        EndDoctype();
                        break;
                    }
                    if ( c == '[' )
                        state = StateDoctypeBracket;
                    else if ( c == '"' )
                        state = StateDoctypeQuote;
                    else if ( c == '\'' )
                        state = StateDoctypeApos;
                    token.Append( c );
                    break;
                case StateDoctypeBracket:  // bracketed section
                    if ( c == ']' )
                        state = StateDoctype;
                    token.Append( c );
                    break;
                case StateDoctypeApos:  // apostrophe string
                    if ( c == '\'' )
                        state = StateDoctype;
                    token.Append( c );
                    break;
                case StateDoctypeQuote:  // quoted string
                    if ( c == '"' )
                        state = StateDoctype;
                    token.Append( c );
                    break;
                default: //no processing
                    break;
            }

            // Both history characters must be updated after the switch. States such as the end of
            // a comment or of a EVDEFEN section test the characters before c, so updating them
            // earlier would make "]]>" and "/>" impossible to detect.
            this.prevChar = this.lastChar;
            this.lastChar = c;

            // Runs after every character, so an error reported while handling a character is
            // raised before the next one is read.
            if ( checkPendingException )
                ThrowPendingError();  // send back any pending events
        }

        /// <summary>
        /// Each On method forwards one kind of event to its handler method and does nothing without
        /// a handler.
        /// </summary>
        public void OnText( string text )
        {
            if ( this.handler != null )
                this.handler.WriteTitle( text );
        }

        public void OnNamespaceDeclaration( string prefix, string uri )
        {
            if ( this.handler != null )
                this.handler.WriteDivider( prefix, uri );
        }

        public void OnNamespaceEnd( string uri )
        {
            if ( this.handler != null )
                this.handler.WriteFooter( uri );
        }

        public void OnWhitespace( string text )
        {
            if ( this.handler != null )
                this.handler.WriteNote( text );
        }

        /// <summary>
        /// The handler receives the value in a one-element array and may replace it. The buffer is
        /// then rewritten with whatever the array holds, and that is the text callers append.
        /// </summary>
        public void OnEntity( string name, TextBuilder value )
        {
            if ( this.handler != null )
            {
                string[] values = new string[]  // allow modifications
                {
                    value.ToString()
                };
                this.handler.WriteList(name, values);
                value.SetLength( 0 );
                value.Append( values[0] );
            }
        }

        public void OnElementOpened( string uri, string localName, string qualifiedName, bool selfClosing )
        {
            if ( this.handler != null )
                this.handler.WriteRowMarked( uri, localName, qualifiedName, selfClosing );
        }

        public void OnElementClosed( string uri, string localName, string qualifiedName, bool selfClosing )
        {
            if ( this.handler != null )
                this.handler.WriteRowFlagged( uri, localName, qualifiedName, selfClosing );
        }

        public void OnXmlDeclaration( string text )
        {
            if ( this.handler != null )
                this.handler.WriteSummary( text );
        }

        public void OnComment( string text )
        {
            if ( this.handler != null )
                this.handler.WriteHeader( text );
        }

        public void OnEvdefen( string name, string text )
        {
            if ( this.handler != null )
                this.handler.WriteKeyValue( name, text );
        }

        public void OnDeclaration( string text )
        {
            if ( this.handler != null )
                this.handler.WriteCaption( text );
        }

        public override void OnError( int code, string message )
        {
            if ( this.handler != null )
                this.handler.WriteNumbered( code, message );
        }

        public void ReleaseResources()
        {
        }

        /// <summary>
        /// Named arguments for OpenElement and CloseElement, so call sites show whether the element
        /// closed itself.
        /// </summary>
        private static bool SelfClosing = true;
        private static bool NotSelfClosing = false;
        /// <summary>
        /// Matches name=value pairs in an XML declaration: group 1 is the name, group 2 an optional
        /// opening quote, and group 3 the value. The lookbehinds take everything up to the matching
        /// quote when one opened the value, and only word characters otherwise.
        /// </summary>
        private static RegexPattern DeclarationAttributePattern = new RegexPattern( "(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?" );
    }
}
