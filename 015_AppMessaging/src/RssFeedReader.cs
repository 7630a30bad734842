/*
 * Turns RSS, Atom and JSON feed data into flat named attributes on script data records, and
 * provides the file, profile, formatting and logging services a script runs against. RssFeedReader
 * is fed text through ParseText or ParseBytes and acts as its own markup parser's handler.
 * WriteRowMarked fixes the feed type, item element name and name prefix from the first channel,
 * feed or entry name it receives. WriteRowFlagged looks at the parser's current node: an item is
 * flattened through ParseNode into the script's output record, handed to the script and then
 * cleared, while direct children of the container go into the meta record. FileServiceRouter
 * builds a LocalFileService for each call and forwards to it, and LocalFileService resolves every
 * path against the script context before touching the disk. ProfileStore reloads and rewrites
 * profile values on each request, and the formatter classes render items as HTML tables or single
 * values.
 */
using System;

namespace App.Messaging
{
    /// <summary>A namespace for a feed channel.</summary>
internal sealed class XmlNamespaceDecl
    {
    /// <summary>
    /// The prefix of the namespace.
    /// </summary>
    internal string Prefix = null;
    /// <summary>
    /// The full namespace value.
    /// </summary>
    internal string Declaration = null;
    /// <summary>
    /// The namespace URI.
    /// </summary>
    internal string Uri = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    public XmlNamespaceDecl()
    {

    }
      /// <summary>
      /// Create a new namespace using "namespace" value in the format "xmlns:foo=uri".
      /// </summary>
      /// <param name="value">The namespace value in the format "xmlns:foo=uri".</param>
      public XmlNamespaceDecl(string value)
      {
          // Parse clears all three fields before it reads anything, so a value that does not parse
          // leaves Prefix, Uri and Declaration all null.
          Parse(value);
      }
      /// <summary>
      /// Set the value of a namespace.
      /// </summary>
      /// <param name="prefix">The namespace prefix.</param>
      /// <param name="uri">The namespace URI.</param>
      /// <returns>The namespace value.</returns>
      public string Build(string prefix, string uri)
      {
          // Reset runs before validation, so a rejected call still clears whatever an earlier
          // Build or Parse stored.
          Reset();
          // A null or empty prefix or uri returns null and leaves every field null.
          if (prefix == null ||
              uri == null ||
              prefix.Equals("") ||
              uri.Equals(""))
              return null;
          Prefix = prefix;
          Uri = uri;
          // The built declaration always quotes the URI, so Build("foo", "abc") stores prefix foo,
          // uri abc and returns xmlns:foo="abc".
          Declaration = "xmlns:" + prefix + "=\"" + uri + "\"";
          return Declaration;

      }
      /// <summary>
      /// Reset all namespace fields so that the namespace can be reused.
      /// </summary>
      private void Reset()
      {
          Prefix = null;
          Uri = null;
          Declaration = null;
      }
      /// <summary>
      /// Set the value of a namespace.
      /// </summary>
      /// <param name="value">The namespace value in the format "xmlns:foo=uri".</param>
      public void Parse(string value)
      {
        Reset();
        // Null or empty input returns with every field null.
        if (value == null || value.Equals(""))
          return;
        int num = value.Length;

        // Only values longer than six characters that begin with the exact lower-case text xmlns:
        // are read; anything else leaves the fields null.
        if( num > 6 && StringHelper.Substring(value, 0, 6).Equals("xmlns:")){
          // flag is true while the prefix is being read and turns false at the first '='; from
          // then on every character goes to Uri.
          bool flag = true;
          for (int index = 6; index < num; index++){
            char ch = value[index];
            if (ch == '='){
              // When a quote follows the '=', the index steps over it and num drops by one so the
              // loop stops one character early and leaves out the closing quote. For
              // xmlns:foo="bar" (length 15) the '=' is at 9, the index moves to 10, num becomes
              // 14, and characters 11 to 13 give Uri bar.
              if(value[index+1] == '"'){ index++; num--;}
              flag = false;
            } else if(flag) {
              if (Prefix == null)
                Prefix = "";
              // Upper-case letters are lowered by adding 32 to their code, so xmlns:Foo=abc yields
              // prefix foo.
              if (ch >= 'A' && ch <= 'Z')
                Prefix += ((char)(ch+32)).ToString();
              else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
              {
                // Lower-case letters and digits are kept as they are. Any other character before
                // the '=' ends the scan while Uri is still null, and the check below then clears
                // everything.
                Prefix += ch;
              } else break;
            } else {
              if (Uri == null)
                Uri = "";
              Uri += ch;
            }
          }
          // Both parts must have been seen. If the prefix or the URI is missing, every field is
          // cleared, so no half-parsed result is left behind.
          if( Prefix == null || Uri == null) { Reset(); return;}
          // The declaration is rebuilt in quoted form whether or not the input had quotes, so
          // xmlns:foo=bar and xmlns:foo="bar" give the same Declaration.
          Declaration = "xmlns:" + Prefix + "=\"" + Uri + "\"";
        }
      }


    }
}

namespace App.Messaging
{
    /// <summary>
    /// Holds connection settings as open fields and has no behavior of its own.
    /// </summary>
    internal sealed class ConnectionOptions
    {
      internal string Host = null;
      internal string Path = null;
      internal string Query = null;
      internal bool Secure = false;

      internal string Scheme = null;
      internal string Token = null;
      internal int Port = -1;
      internal bool Realm = false;
      internal bool Persistent = false;
    }

}

namespace App.Messaging
{
    /// <summary>
    /// Wraps one mutable string, which starts as the empty string rather than null.
    /// </summary>
    internal sealed class TextBuffer
    {
      internal string Value = "";
    }

}

namespace App.Messaging
{
    /// <summary>
    /// Runs only when the response state's Accept value is exactly "debug". It then passes three
    /// records to HandleRoot in a fixed order: the input, output and meta records.
    /// </summary>
    internal sealed class DebugFlushHandler : IRowCommitter
    {
      /// <summary>
      /// In debug mode, flushes the input, internal and output data of the script.
      /// </summary>
      /// <param name="MesCurrentScript">The current script state</param>
      public void Commit(RequestContext MesCurrentScript)
      {
     
        string RunMode = MesCurrentScript.responseState.Accept;
        // Any other value, including null or a different case such as "Debug", returns without
        // touching the records.
        if( RunMode == null || !RunMode.Equals("debug") ) return;
 
        // The local names do not match the peek calls: Internal holds the output record and Output
        // holds the meta record.
        DataRecord Input  = MesCurrentScript.PeekInput();
        DataRecord Internal  = MesCurrentScript.PeekOutput();
        DataRecord Output  = MesCurrentScript.PeekMeta();
        // If HandleRoot throws the script error type, that error is swallowed, and the records
        // after the failing one are not handled.
        try{
          MesCurrentScript.HandleRoot((Input));
          MesCurrentScript.HandleRoot((Internal));
          MesCurrentScript.HandleRoot((Output));
        } catch(MirorelException) {}
       

      }
    }
}

namespace App.Messaging
{
    /// <summary>
    /// Information about a file or directory returned by the file service.
    /// </summary>
    internal sealed class FileEntry
    {
      /// <summary>
      /// The name of the file or directory.
      /// </summary>
      public string Name; 
      /// <summary>
      /// The full path of the file or directory.
      /// </summary>
      public string FullPath; 
      /// <summary>
      /// ListFiles sets this only for regular files, to the same length it stores in Size, so it
      /// stays 0 for directories and unknown entries.
      /// </summary>
      public long ByteCount;
      /// <summary>
      /// The size of the file in bytes.
      /// </summary>
      public long Size; 
      /// <summary>
      /// The type of the entry: file, dir or unknown.
      /// </summary>
      public string Kind;

      public string Category;
      /// <summary>
      /// The time the file was created.
      /// </summary>
      public string Created;
      /// <summary>
      /// The last time the file was accessed.
      /// </summary>
      public string Accessed;
      /// <summary>
      /// The last time the file was written.
      /// </summary>
      public string Modified;
      /// <summary>
      /// Attributes of the file.
      /// </summary>
      public string Attributes;
      public string Tag;
    }
}

namespace App.Messaging
{
    /// <summary>
    /// Combines the settings of one outgoing service request with state used during one script run.
    /// Clone copies only the request part.
    /// </summary>
    internal sealed class ServiceRequest
    {
        public string Url = null;
        public bool UseCache = false;
        public ISchemaLookup Credentials = null;
        public string Verb = null;
        public string ContentTypeHeader = null;
        public string Accept = null;
        public string Body = null;
        public byte[] RawBody = null;
        public bool UseTls = false;
        public bool KeepAlive = false;
        public string HostHeader = null;
        public string Referer = null;
        public bool AllowRedirects = false;
        public string Protocol = null;
        public bool Streaming = false;
        public bool Chunked = false;
        public string Encoding = null;
        public string UserAgent = null;
        public string Origin = null;
        public string Cookie = null;
        public string ProxyHeader = null;
        public string Charset = null;
        public string MimeType = null;
        public string Tag = null;
        public string Label = null;
        public string Note = null;
        public string Locale = null;
        public string Region = null;
        public string Timezone = null;
        public string Alias = null;

        public bool VerifyCertificate = false;

      /// <summary>
      /// The new request shares its strings, flags and the Credentials reference with the source.
      /// RawBody goes through CloneBytes, and headers, parameters and trailers are added into the
      /// new request's own fresh collections. The script-run fields declared after Retries are not
      /// copied and keep their defaults.
      /// </summary>
      public static ServiceRequest Clone(ServiceRequest MesOb)
      {
   
 
        ServiceRequest MesNewMessage = new ServiceRequest();   

        MesNewMessage.Url = MesOb.Url;
        MesNewMessage.UseCache = MesOb.UseCache;
        MesNewMessage.Credentials = MesOb.Credentials;
        MesNewMessage.Verb = MesOb.Verb;
        MesNewMessage.ContentTypeHeader = MesOb.ContentTypeHeader;
        MesNewMessage.Accept = MesOb.Accept;
        MesNewMessage.Body = MesOb.Body;
        MesNewMessage.RawBody = StringUtilities.CloneBytes(MesOb.RawBody);

        MesNewMessage.UseTls = MesOb.UseTls;
        MesNewMessage.KeepAlive = MesOb.KeepAlive;
        MesNewMessage.HostHeader = MesOb.HostHeader;
        MesNewMessage.Referer = MesOb.Referer;
        MesNewMessage.AllowRedirects = MesOb.AllowRedirects;

        MesNewMessage.Protocol = MesOb.Protocol;

        MesNewMessage.Streaming = MesOb.Streaming;
        MesNewMessage.Chunked = MesOb.Chunked;
        MesNewMessage.FollowRedirects = MesOb.FollowRedirects;

        MesNewMessage.Encoding = MesOb.Encoding;
        MesNewMessage.UserAgent = MesOb.UserAgent;
        MesNewMessage.Origin = MesOb.Origin;
        MesNewMessage.Cookie = MesOb.Cookie;
        MesNewMessage.ProxyHeader = MesOb.ProxyHeader;
        MesNewMessage.Charset = MesOb.Charset;
        MesNewMessage.MimeType = MesOb.MimeType;
        MesNewMessage.Tag = MesOb.Tag;
        MesNewMessage.Label = MesOb.Label;
        MesNewMessage.Note = MesOb.Note;
        MesNewMessage.Locale = MesOb.Locale;
        MesNewMessage.Region = MesOb.Region;
        MesNewMessage.Timezone = MesOb.Timezone;
        MesNewMessage.Alias = MesOb.Alias;

        MesNewMessage.VerifyCertificate = MesOb.VerifyCertificate;
        MesNewMessage.Retries = MesOb.Retries;

        int ind = 0;
        // Headers are read by index from 0 upward and pushed in that order, so the new stack
        // receives them in the same sequence that Get returns them.
        for(ind = 0; ind < MesOb.Headers.Count(); ind++)
          MesNewMessage.Headers.Push(MesOb.Headers.Get(ind));

        // Every key from the source map is copied with its value. Keys are handled as objects, so
        // non-string keys carry over too.
        IReadable MesKeys = MesOb.Parameters.GetKeys() ;
        while(MesKeys.HasValue()){
            object key = MesKeys.GetValueObject() ;
            MesNewMessage.Parameters.Put(key, MesOb.Parameters.Get(key)) ;
        }
     
        // Trailers are added in a single call after the headers and parameters.
        MesNewMessage.Trailers.AddAll(MesOb.Trailers);
        return MesNewMessage;
      }

      public ValueStack Headers = new ValueStack();
      public PropertyMap Parameters = new PropertyMap();
      public ObjectList3 Trailers = new ObjectList3();
      /// <summary>
      /// FollowRedirects starts as true while AllowRedirects starts as false. Clone copies both.
      /// </summary>
      public bool FollowRedirects = true;
      public int  Retries = -1;

      // state of one script run, and the other names the script elements read the fields under
      public ValueStack ScriptStack = new ValueStack();
      public PropertyMap Operations = new PropertyMap();
      public bool Internal = false;
      public bool Quiet = false;
      public bool TableLayout = false;
      public bool AddGuid = false;
      public string p = null;
      public string AppRoot = null;
      public string AppBin = null;
      public string e = null;
      public string RecordedContentType = null;
      public string ColumnWidth = null;
      public string UrlFragment = null;
      /// <summary>
      /// These lower-case properties return the same ScriptStack and Operations objects, not
      /// copies, so a change made through either name is seen through the other.
      /// </summary>
      public ValueStack scripts { get { return ScriptStack; } }
      public PropertyMap operations { get { return Operations; } }
    }
}

namespace App.Messaging
{
    /// <summary>
    /// This sax handler parses the feed 
    /// </summary>
    internal sealed class RssFeedReader : IStorageWriter
    {
      /// <summary>
      /// Values stored in feedType. It stays -1 until WriteRowMarked or ParseItem detects a format.
      /// </summary>
      private const int AtomFeed = 2;
      private const int RssFeed = 1;

      /// <summary>
      /// Names the element whose direct children WriteRowFlagged writes into the meta record:
      /// channel for RSS, feed for Atom, and empty for a bare Atom entry.
      /// </summary>
      private string containerName = null;
      /// <summary>
      /// WriteRowFlagged reads the output and meta records from this context and passes finished
      /// items to it.
      /// </summary>
      private RequestContext script = null;
      /// <summary>
      /// stopped, errorCode and itemCount compared with maxItems together gate all further work.
      /// Once the script breaks, an error is recorded or the item limit is reached, ParseText,
      /// ParseBytes and item handling return at once.
      /// </summary>
      private bool stopped = false;
      private string errorCode = null;
      private string errorMessage = null;

      /// <summary>
      /// Names the element treated as one feed item: item for RSS and entry for Atom. While it is
      /// null, the Equals test in WriteRowFlagged never matches, so no items are handled before a
      /// format is detected.
      /// </summary>
      private string itemElementName = null;
      private long itemCount = 0;

      private XmlNamespaceDecl namespaceDecl = new XmlNamespaceDecl();

      /// <summary>
      /// Filled by WriteKeyValue under the current root node name and emptied after each item.
      /// </summary>
      private PropertyMap evdefenValues = new PropertyMap();
      private MarkupParser parser = null;
      internal RssFeedReader(){
        script = null;
        // The reader registers itself as both handlers of its parser and turns on DOM building,
        // because WriteRowFlagged and WriteKeyValue read the parser's RootNode.
        this.parser = new MarkupParser(this, this);
        this.parser.SetBuildDom(true);
      }
      /// <summary>
      /// Constructor
      /// </summary>
      internal RssFeedReader(RequestContext MesSenScript){
        // Stores the context that WriteRowFlagged later uses to get the output and meta records
        // and to pass each item to the script.
        script = MesSenScript;
        this.parser = new MarkupParser(this, this);
        this.parser.SetBuildDom(true);
      }

      /// <summary>
      /// Added in front of top-level item children whose names have no namespace prefix. It becomes
      /// atom: once an Atom feed or entry is detected, so an RSS title becomes rss:title and an
      /// Atom one becomes atom:title.
      /// </summary>
      public string Prefix = "rss:";
      private int feedType = -1;
      /// <summary>
      /// Converts the bytes to text with ToText and feeds the text to the parser. Like ParseText,
      /// it does nothing once the item limit is reached, an error is recorded or the script has
      /// stopped.
      /// </summary>
      public void ParseBytes(byte[] MesUser_Data){
        try {
          // && binds tighter than ||, so the limit test only applies when maxItems is not -1. For
          // example, with maxItems 5 and itemCount 5 the call returns, and a recorded error
          // returns whatever the limit is.
          if(maxItems != (-1) && itemCount >= maxItems || this.errorCode != null || stopped){ return; }
          string feed_data = StringUtilities.ToText(MesUser_Data);
          this.parser.FeedChars(feed_data);
        } catch(MailException ex){
          // A parse failure is stored, not thrown. The message includes the parser's current line
          // number, and because errorCode is now set, later calls return early.
          this.errorCode = "mirorel:parse";
          this.errorMessage = "Could not parse the incoming feed, error on line :" + this.parser.LineNumber + " Error: " + MailException.GetMessage(ex);

        }
      }

      public void ParseText(string MesUser_Data){
        try {
          if(maxItems != (-1) && itemCount >= maxItems || this.errorCode != null || stopped){ return; }
          // Passes the text to the same parser as ParseBytes, so parser state, item count and
          // error state are shared between the two entry points.
          this.parser.FeedChars(MesUser_Data);
        } catch(MailException ex){
          this.errorCode = "mirorel:parse";
          this.errorMessage = "Could not parse the incoming feed, error on line :" + this.parser.LineNumber + " Error: " + MailException.GetMessage(ex);
        }
      }

    /// <summary>
    /// Flattens each direct child of item into MesAddVar with an empty parent type, so each child
    /// is named as a top-level element, using Prefix or its own qualified name.
    /// </summary>
    public void ProcessChildren(DataRecord MesAddVar, ElementNode item){

      ObjectList3 MesChildNodes = item.GetChildren();
        for (int MesCurrChildNodeInd = 0; MesCurrChildNodeInd < (MesChildNodes.Size()); MesCurrChildNodeInd++) {

            ElementNode MesCurrChildNode = (ElementNode) (MesChildNodes.Get(MesCurrChildNodeInd));
            ParseNode("", MesAddVar, MesCurrChildNode);
        }
    }
      /// <summary>
      /// Parses the markup of a single item with a separate parser and flattens its children into
      /// MesAddVar. A root named entry switches this reader to Atom mode, which also changes Prefix
      /// and feedType for every later call on the same reader.
      /// </summary>
      public void ParseItem(DataRecord MesAddVar, string MesUser_Data){


        try {
          // This second parser gets a null first handler and a plain object as its second. Only
          // the DOM it builds is used here.
          MarkupParser item_xml = new MarkupParser(null, new object());
          item_xml.SetBuildDom(true);
          item_xml.FeedChars(MesUser_Data);
          ElementNode item = item_xml.FindNode("/");

          if(item.GetFullName().Equals("entry")){
            feedType = AtomFeed;
            itemElementName = "entry";
            this.containerName = "";
            Prefix = "atom:";
          } 
          // Uses the shared prefix and feed type, so items parsed before and after an entry switch
          // can get differently prefixed names.
          ProcessChildren(MesAddVar, item);

        } catch(System.Exception){
          // Any exception from parsing or flattening the item is replaced by one feed-parser
          // error, and the original exception is not kept.
          throw new MirorelException("mirorel:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
        }
      }

      /// <summary>
      /// Writes one element and, recursively, its descendants into the record as flat attributes. A
      /// top-level element without a colon is named Prefix plus its local name, one with a colon
      /// keeps its full name, and a nested element is named after its parent, then an underscore,
      /// then its own local name. For example, in RSS an enclosure with a url attribute and a child
      /// a holding 1 gives rss:enclosure@url, rss:enclosure_a = 1 and rss:enclosure set to its
      /// text.
      /// </summary>
      private void ParseNode(string MesParentType, DataRecord MesCurrentScript, ElementNode MesCurrentNode){
        // If the script error type is thrown anywhere in this element, the rest of this element is
        // skipped quietly. The caller's loop still goes on to the next sibling.
        try {
          bool flag1 = true;

          string MesCurrentVarName = "";

          
          bool isEntryElement = true;
          bool isEntryPropertiesElement = true;
          string MesElementName = "";
          // The colon position is only used for top-level names. Nested names always use the local
          // name, so a namespace prefix on a child element is dropped.
          int ind = (MesCurrentNode.GetFullName()).IndexOf(':');
        
          if(MesParentType.Equals("")) {
            if(ind==(-1)){
              MesElementName = Prefix + MesCurrentNode.GetName();
            } else {
            
             MesElementName = (MesCurrentNode.GetFullName());

             string ns = StringHelper.Substring(MesElementName, 0, ind);

            // A prefixed top-level element registers its prefix and namespace URI on the record
            // through ResetAttr before any of its values are set.
            MesCurrentScript.ResetAttr(ns,MesCurrentNode.GetNamespaceUri());
            }
          }
          else MesElementName = MesParentType + MesCurrentNode.GetName();
         
          string MesCurrentVarValue = MesCurrentNode.TextContent.ToString();            

         
          // The trailing underscore separates the parent's name from each child's name in the
          // recursive calls below.
          MesCurrentVarName = MesElementName + "_";

          
          // In Atom mode, content_properties writes neither its own value nor its attributes. It
          // passes an empty parent type, so its children are named as top-level elements, for
          // example atom:name rather than atom:content_properties_name.
          if( feedType == AtomFeed && MesElementName.Equals("atom:content_properties")){
            isEntryElement = false; flag1 = false;
            MesCurrentVarName = "";
          }
          // This first pass only decides whether the element is skipped. In Atom mode,
          // atom:content with a type attribute exactly equal to application/xml, or any element
          // with a null attribute equal to true (both compared ignoring case), loses its own value
          // and attributes, but its children are still read.
          for (int MesCurrNodeAttI = 0; MesCurrNodeAttI < (MesCurrentNode.AttributeList.Size()); MesCurrNodeAttI++) {
            AttributeNode MesCurrNodeAtt = (AttributeNode) (MesCurrentNode.AttributeList.Get(MesCurrNodeAttI));
                string attName = MesCurrNodeAtt.LocalName;
                string attValue = MesCurrNodeAtt.Value;
              
                if(feedType == AtomFeed && MesElementName.Equals("atom:content") && 
                  attName.Equals("type") && 
                  attValue.Equals("application/xml")){
                    isEntryElement = false; flag1 = false;
                  }  else if(feedType == AtomFeed && StringHelper.EqualsIgnoreCase(attName, "null") && StringHelper.EqualsIgnoreCase(attValue, "true")) {
                     isEntryElement = false; flag1 = false;
                  }
          }

          // This second pass stores each attribute that has both a name and a value as
          // element@localname. It does not run when the first pass cleared flag1.
          for (int MesCurrNodeAttI = 0; flag1 && (MesCurrNodeAttI < MesCurrentNode.AttributeList.Size()); MesCurrNodeAttI++) {
            AttributeNode MesCurrNodeAtt = (AttributeNode) (MesCurrentNode.AttributeList.Get(MesCurrNodeAttI));
                string attName = MesCurrNodeAtt.LocalName;
                string attValue = MesCurrNodeAtt.Value;

                if(attName != null && attValue != null){
                
                  MesCurrentScript.SetAttr( MesElementName + "@" + attName, attValue); 

                }
          }

          

          // Children are handled before the element's own value is set, so descendants are always
          // written before their parent.
          ObjectList3 MesChildNodes = MesCurrentNode.GetChildren();
          if (((MesChildNodes.Size()) > 0) && isEntryPropertiesElement) {
            for (int MesCurrChildNodeInd = 0; MesCurrChildNodeInd < (MesChildNodes.Size()); MesCurrChildNodeInd++) {

              ElementNode MesCurrChildNode = (ElementNode) (MesChildNodes.Get(MesCurrChildNodeInd));
              ParseNode(MesCurrentVarName, MesCurrentScript, MesCurrChildNode);
            }
          } 

          if(isEntryElement){ 
              // The parent's value is its TextContent and is stored under the bare element name,
              // apart from the name@attr and name_child entries.
              MesCurrentScript.SetAttr(MesElementName, MesCurrentVarValue); 
          }
       
        } catch (MirorelException) {
  

        }         
      }

      /// <summary>
      /// Does nothing, and the text it is given is discarded, as in the next callback too.
      /// </summary>
      public void WriteTitle(string MesCommentData){
      }

      public void WriteHeader(string MesIgnorableWs){}


      /// <summary>
      /// Handles the parser's current node. An item element is flattened into the output record,
      /// passed to the script and cleared. An error-code or error-message node in the service
      /// namespace stores its text. A direct child of the container element is written into the
      /// meta record, with an element named info read by ParseInfo.
      /// </summary>
      public void WriteRowFlagged(string MesURI, string MesLocalName, string MesQName, bool MesReset){
        

        ElementNode MesCurrentNode = this.parser.RootNode;
        // Every item reuses the same output record, which is cleared after each one, so the script
        // has to use the item's values during HandleCurrent.
        DataRecord MesCurrentScript = script.PeekOutput();

        string MesNodeName = MesCurrentNode.GetName();
        string MesNodeNamespace = MesCurrentNode.GetNamespaceUri();    
        
        // The atom prefix is registered on the output record on every call, before it is known
        // whether the node is an item.
        MesCurrentScript.ResetAttr("atom", "http://www.w3.org/2005/Atom/");

        if(MesNodeName.Equals(itemElementName)) {
          // Items beyond maxItems, after an error, or after the script has broken out are dropped
          // without being counted.
          if(maxItems!=(-1) && itemCount >= maxItems ||this.errorCode != null || stopped){ return; }
          // The count goes up before the item is handed to the script, so an item whose script run
          // fails still counts toward maxItems.
          itemCount++;
          ObjectList3 MesChildNodes = MesCurrentNode.GetChildren();
          for (int MesCurrChildNodeInd = 0; MesCurrChildNodeInd < (MesChildNodes.Size()); MesCurrChildNodeInd++) {
           ElementNode MesCurrChildNode = (ElementNode) (MesChildNodes.Get(MesCurrChildNodeInd));
           ParseNode("", MesCurrentScript, MesCurrChildNode);
          }
          // EVDEFEN values collected by WriteKeyValue belong to one item and are dropped once the
          // item has been read.
          evdefenValues.Clear();
          try{
            // A break raised by the script sets stopped, and any other script error is stored in
            // errorCode and errorMessage. Either one makes every later item and parse call return
            // early.
            script.HandleCurrent(MesCurrentScript);
          } catch(BreakMisuseException) {
            this.stopped = true;
          } catch(MirorelException MesException) {
            this.errorCode = MesException.GetErrorCode();
            this.errorMessage = MesException.GetMessage();
          }
          try{
            // ClearAttr with "*" empties the output record after every handled item, even when the
            // script failed, and any error from clearing is ignored.
            MesCurrentScript.ClearAttr("*");
          } catch(MirorelException){}
        } else {            
          // Error nodes are matched by local name and namespace URI, both ignoring case. Their
          // text is stored and the node is not flattened.
          if (StringHelper.EqualsIgnoreCase(MesNodeName,"ecode") && StringHelper.EqualsIgnoreCase(MesNodeNamespace,"http://www.melmetro.com/ns?MirorelOps/v2/")){
            errorCode = MesCurrentNode.TextContent.ToString();
            return;
          } else if (StringHelper.EqualsIgnoreCase(MesNodeName, "emessage") && StringHelper.EqualsIgnoreCase(MesNodeNamespace, "http://www.melmetro.com/ns?MirorelOps/v2/")){
            errorMessage = MesCurrentNode.TextContent.ToString();
            return;
          }else if ( MesCurrentNode.GetParent() != null && MesCurrentNode.GetParent().GetName().Equals(this.containerName) ){
            DataRecord MesTmpData = script.PeekMeta();
            // An element whose full name is exactly info is read by ParseInfo instead of the
            // generic flattening.
            if (MesCurrentNode.GetFullName().Equals("info")){
               ParseInfo(MesTmpData, MesCurrentNode);
               return;
            } 
            
            ParseNode("", MesTmpData, MesCurrentNode);
          }
        }


      
      }

      private void ParseInfo(DataRecord mesMesTmpData, ElementNode mesitem){
        for (int MesCurrNodeAttI = 0; MesCurrNodeAttI < (mesitem.AttributeList.Size()); MesCurrNodeAttI++) {
            AttributeNode MesCurrNodeAtt = (AttributeNode) (mesitem.AttributeList.Get(MesCurrNodeAttI));
            string attName = MesCurrNodeAtt.LocalName;
            string attValue = MesCurrNodeAtt.Value;

            mesMesTmpData.SetAttr("info:operation@" + attName, attValue);
        }

        ObjectList3 MesChildNodes = mesitem.GetChildren();

        for (int MesCurrChildNodeInd = 0; MesCurrChildNodeInd < (MesChildNodes.Size()); MesCurrChildNodeInd++) {

              ElementNode MesCurrChildNode = (ElementNode) (MesChildNodes.Get(MesCurrChildNodeInd));
              // Child names are compared exactly, so other children, or these names in another
              // case, are ignored.
              if( MesCurrChildNode.GetName().Equals("input") || MesCurrChildNode.GetName().Equals("output") || MesCurrChildNode.GetName().Equals("attr")){
                // A new map for each child collects its five values before they are copied onto
                // the record.
                PropertyMap qry = new PropertyMap();
      
                string MesPrefix = "info:"+MesCurrChildNode.GetName();

                AddMetaValue("name", MesCurrChildNode.AttributeList, "", qry, MesPrefix);
                AddMetaValue("description", MesCurrChildNode.AttributeList, "", qry, MesPrefix);
                AddMetaValue("default", MesCurrChildNode.AttributeList, "", qry, MesPrefix);
                AddMetaValue("xs:type", MesCurrChildNode.AttributeList, "string", qry, MesPrefix);
                AddMetaValue("key", MesCurrChildNode.AttributeList, "false", qry, MesPrefix);

                IReadable MesKeys = qry.GetKeys() ;
                while(MesKeys.HasValue()){

                    string key = (string)MesKeys.GetValueObject() ;
                    string value = (string)qry.Get(key) ;
                    mesMesTmpData.SetAttr(key, value) ;
                }
              }
        }

      }
      /// <summary>
      /// Stores the value of the first attribute whose name equals MesAttName under prefix@name. If
      /// none matches, the loop runs to the end and the default is stored instead.
      /// </summary>
      private void AddMetaValue(string MesAttName, ObjectList3 attributes, string MesDefaultValue, PropertyMap MesMetaValues, string MesPrefix){
        AttributeNode attribute;
        int ind = 0;

        for(ind=0; ind < attributes.Size(); ind++){
          attribute = (AttributeNode)(attributes.Get(ind));
          if( attribute.GetName().Equals(MesAttName) ){
            MesMetaValues.Put(MesPrefix + "@" + MesAttName, attribute.GetValue());
            break;
          }
        }

        // ind reaches the list size only when no match broke out of the loop, so an empty
        // attribute list always gets the default.
        if( ind >= attributes.Size()) MesMetaValues.Put(MesPrefix + "@" + MesAttName, MesDefaultValue);

      }
      /// <summary>
      /// Does nothing with what it receives, like each of the following callbacks up to
      /// WriteKeyValue.
      /// </summary>
      public void WriteFooter(string MesPIX)  {}

      public void WriteNumbered(int MesStart, string MesUser_Data){}

      public void WriteList(string MesTarget, string[] MesData){}

      public void WriteNote(string MesUser_Data){}

      public void WriteCaption(string MesName){}

      public void WriteSummary(string MesName){}

      public void WriteKeyValue(string MesName, string MesReplacementText){
 

        
        // Only entity replacements named EVDEFEN are kept, under the name of the current root
        // node.
        if( MesName.Equals("EVDEFEN") ){
          evdefenValues.Put(this.parser.RootNode.GetName(), MesReplacementText);
        }
      }

      /// <summary>
      /// Detects the feed format from the first channel, feed or entry name this callback receives,
      /// compared exactly. Once feedType is set, later names never change it. channel selects RSS
      /// with item elements and keeps the rss: prefix; feed selects Atom with entry items and feed
      /// as container; a bare entry selects Atom with an empty container.
      /// </summary>
      public void WriteRowMarked(string MesURI, string MesLocalName, string MesQName, bool MesReset){

        if(this.feedType == (-1)){
          if(MesLocalName.Equals("channel")){
            feedType = RssFeed;
            itemElementName = "item";
            this.containerName = "channel";
          } else if(MesLocalName.Equals("feed")){
            feedType = AtomFeed;
            this.itemElementName = "entry";
            this.containerName = "feed";
            Prefix = "atom:";
          } else if(MesLocalName.Equals("entry")){
            feedType = AtomFeed;
            this.itemElementName = "entry";
            this.containerName = "";
            Prefix = "atom:";
          }
        }
      }

      public void WriteDivider(string MesTarget, string MesData){}

      /// <summary>
      /// Null until an error is recorded. It is set by a parse failure, by a script error during
      /// HandleCurrent, or by an error-code node found in the feed.
      /// </summary>
      public string GetErrorCode() { return this.errorCode; }

      public string GetErrorMessage(){ return errorMessage; }
      /// <summary>
      /// -1 means no limit. Any other value caps how many items are counted and passed to the
      /// script, and 0 drops every item because itemCount 0 is already &gt;= 0.
      /// </summary>
      private long maxItems = (-1);
      public void SetMaxItems(long element){ 
        maxItems = element;
      }
      public bool AcceptItems = true;

    }
}

namespace App.Messaging
{
    /// <summary>A file filter for directories.</summary>
internal sealed class DirectoryFilter : IMatcher
    {
      private string filter = "*";

      /// <summary>Only directory files are accepted.</summary>
      public DirectoryFilter(){}

      /// <summary>
      /// Only directory files matching the specified filter are accepted.
      /// </summary>
      /// <param name="aFilter">The file filter to accept.</param>
      public DirectoryFilter(string aFilter){
        filter = aFilter;
      }
      /// <summary>
      /// Tests whether or not the specified file should be included in a file list.
      /// </summary>
      /// <returns> <see langword="true" /> if the entry is a directory matching the filter; otherwise, <see langword="false" />.</returns>
      /// <param name="dir">The directory that holds the entry.</param>
      /// <param name="name">The name of the entry.</param>
      public bool Matches(CommandDetector dir, string name){     
        // Joins dir's path with name and accepts the entry only when it is a directory and
        // ContainsIgnoreCase finds the filter in the name.
        CommandDetector entry = new CommandDetector(dir.GetPath(), name);
        return entry.IsDirectory() && MirorelHelpers.ContainsIgnoreCase(name, filter); 
      }
    }
}

namespace App.Messaging
{
    /// <summary>A file filter for regular files.</summary>
internal sealed class FileFilter : IMatcher
    {
      /// <summary>
      /// The filter text is passed to ContainsIgnoreCase as it is.
      /// </summary>
      private string filter = "*";

      /// <summary>Only regular files are accepted.</summary>
      public FileFilter(){}

      /// <summary>
      /// Only regular files matching the specified filter are accepted.
      /// </summary>
      /// <param name="aFilter">The file filter to accept.</param>
      public FileFilter(string aFilter){
        filter = aFilter;
      }

      /// <summary>
      /// Tests whether or not the specified file should be included in a file list.
      /// </summary>
      /// <returns> <see langword="true" /> if the entry is a file matching the filter; otherwise, <see langword="false" />.</returns>
      /// <param name="dir">The directory that holds the entry.</param>
      /// <param name="name">The name of the entry.</param>
      public bool Matches(CommandDetector dir, string name){       
        // Joins dir's path with name and accepts the entry only when it is a regular file and
        // ContainsIgnoreCase finds the filter in the name.
        CommandDetector entry = new CommandDetector(dir.GetPath(), name);
        return entry.IsFile() && MirorelHelpers.ContainsIgnoreCase(name, filter); 
      }

    }
}

namespace App.Messaging
{
    /// <summary>
    /// Routes file operations to the file service that handles the path.
    /// </summary>
internal sealed class FileServiceRouter : IStorage, FileService
    {
      /// <summary>
      /// Passed to every LocalFileService that GetService creates, so every path is resolved
      /// against this script context.
      /// </summary>
      private RequestContext context;

      private const string SP = "SP";


      /// <summary>Open a file for reading.</summary>
      public const char ReadFlag = 'r';
      /// <summary>Open a file for writing.</summary>
      public const char WriteFlag = 'w';
      /// <summary>Open a file for appending.  Writes are only conducted at the EOF.</summary>
      public const char AppendFlag = '+';
      /// <summary>Force the creation of the parent folder if it does not exist.</summary>
      public const char CreateDirFlag = 'f';

      public FileServiceRouter(RequestContext PScript){
        context = PScript;
      }

      /// <summary>
      /// Each operation asks GetService for a service for the path and hands the call to it. A new
      /// LocalFileService is built on every call, so nothing is kept between calls.
      /// </summary>
      public System.IO.Stream OpenRead(string path, string mode, bool truncate)
      { return this.GetService(path).OpenRead(path, mode, truncate); }

      public System.IO.Stream OpenWrite(string path, string mode, bool truncate)
      { return this.GetService(path).OpenWrite(path, mode, truncate); }

      public void Move(string path, string target)
      { this.GetService(path).Move(path, target); }

      /// <summary>
      /// Operations that are not part of FileService are reached by casting the service to
      /// IStorage, which LocalFileService also implements.
      /// </summary>
      public void Write(string path, string target, string mode)
      { ((IStorage)(object) this.GetService(path)).Write(path, target, mode); }

      public void Delete(string path)
      { this.GetService(path).Delete(path); }

      public void Append(string path, string target, string mode)
      {
        IStorage source = (IStorage)(object) this.GetService(path);
        IStorage destination = (IStorage)(object) this.GetService(target);
        source.Append(path, target, mode); 
      }

      public void Rename(string path, string target)
      { ((IStorage)(object) this.GetService(path)).Rename(path, target); }
      public void CreateDirectory(string path)
      { this.GetService(path).CreateDirectory(path); }

      public void Copy(string path, string mode)
      { ((IStorage)(object) this.GetService(path)).Copy(path, mode); }

      public string GetFileName(string path)
      { return this.GetService(path).GetFileName(path); }

      public long GetFileSize(string path)
      { return this.GetService(path).GetFileSize(path); }

      /**
       * Return the file service for a given path.
       *
       * @param MesPath the string path to be operated on.
       * @return the file service object.
       */
      private FileService GetService(string MesPath){
        System.Uri MesURL = null;
        // A path that parses as an absolute URI with a non-file scheme is refused with
        // NotSupportedException. Relative paths, file URIs and strings that do not parse as URIs
        // all get a new LocalFileService.
        if (System.Uri.TryCreate(MesPath, System.UriKind.RelativeOrAbsolute, out MesURL)){
          if (MesURL.IsAbsoluteUri && !MesURL.IsFile){
            throw new System.NotSupportedException("URI scheme not supported by File Service");
          }
          else { return new LocalFileService(context);}
        }
        else{ return new LocalFileService(context);}
      }
      /// <summary>List the files in a directory on the filesystem.</summary>
      public FileEntry[] ListFiles(string path, string filter, string type)
      { return ((IStorage) (object) this.GetService(path)).ListFiles(path, filter, type); }

      public bool Exists(string path, string mode)
      { return ((IStorage) (object) this.GetService(path)).Exists(path, mode); }

      public string ReadText(string path, string mode)
      { return ((IStorage) (object) this.GetService(path)).ReadText(path, mode); }

      public string ReadAll(string path)
      { return ((IStorage) (object) this.GetService(path)).ReadAll(path); }
    }
}

namespace App.Messaging
{
    /// <summary>
    /// Specific file service for handling only local files.
    /// </summary>
internal sealed class LocalFileService : IStorage, FileService
    {
      internal RequestContext Context;

      public LocalFileService(RequestContext Script){
        Context = Script;
      }

     /// <summary>Open a specific file for reading or writing.</summary>
      private System.IO.Stream Open(string MesPath, string MesMode, bool MesTruncate){
        System.IO.FileAccess MesAccess = 0;
        System.IO.FileShare MesShare = System.IO.FileShare.None;
        System.IO.FileMode MesCreate = System.IO.FileMode.Open;
        if(MesMode.IndexOf(FileServiceRouter.ReadFlag) >= 0)
        {
          MesAccess |= System.IO.FileAccess.Read;
          MesShare |= System.IO.FileShare.Read;
        }
        if(MesMode.IndexOf(FileServiceRouter.WriteFlag) >= 0)
        {
          MesAccess |= System.IO.FileAccess.Write;
          MesCreate = System.IO.FileMode.OpenOrCreate;
        }
        if(MesMode.IndexOf(FileServiceRouter.AppendFlag) >= 0)
        {
          // When both w and + are present, append mode replaces open-or-create.
          MesCreate = System.IO.FileMode.Append;
        }
        if(MesMode.IndexOf(FileServiceRouter.CreateDirFlag) >= 0)
        {
          // The parent folder is taken from the resolved path and created first. A failure throws
          // from CreateDirectory, so the file is never opened.
          string MesDir = (new CommandDetector(this.ResolvePath(MesPath))).GetParent();
          CreateDirectory(MesDir);
        }
        System.IO.Stream MesFile = System.IO.File.Open(this.ResolvePath(MesPath), MesCreate, MesAccess, MesShare);
        // Truncation only happens when the mode contains w; a truncate request with a read-only
        // mode is ignored.
        if(MesTruncate && MesMode.IndexOf(FileServiceRouter.WriteFlag) >= 0)
        {
          MesFile.SetLength(0);
        }
        return (MesFile);
      }
      /// <summary>Move the file to a new name.</summary>
      public void Move(string path, string target){
        CommandDetector source = new CommandDetector(this.ResolvePath(path));
        // Both paths are resolved before the rename, and a false result from RenameTo is turned
        // into a script error.
        if(!source.RenameTo( new CommandDetector(this.ResolvePath(target)))){
          throw new MirorelException("file:FileService","The specified file could not be moved.");
        }
      }
      /// <summary>Delete the specified file.</summary>
      public void Delete(string path){

        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        // A false result from Delete is turned into a script error instead of being ignored.
        if(!file.Delete()){
          throw new MirorelException("file:FileService","The specified file could not be deleted.");
        }
      }
      /// <summary>Create a specific directory.</summary>
      public void CreateDirectory(string path){
        CommandDetector dir = new CommandDetector(this.ResolvePath(path));
        // A false result from CreateDirectories is turned into a script error.
        if(!dir.CreateDirectories()){
          throw new MirorelException("file:FileService","The specified directory could not be created.");
        }
      }
      /// <summary>Determine the name of the specified file.</summary>
      public string GetFileName(string path){
        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        return(file.GetName());
      }
      /// <summary>Determine the last modified time of a file.</summary>
      public long GetFileSize(string path){
        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        // A missing file throws a script error instead of returning a value.
        if(!file.Exists()){
          throw new MirorelException("file:FileService","The specified file does not exist.");
        }
        return(file.GetLastModified());
      }
      /// <summary>Copy a file to a new name and folder.</summary>
      public void Append(string path, string target, string mode){
        // Overwriting is allowed only when mode contains f. Otherwise File.Copy throws if the
        // target file already exists.
        bool overwrite = true;
        if(mode.IndexOf("f") < 0)
        {
          overwrite = false;
        }
        path = this.ResolvePath(path);
        target = this.ResolvePath(target);
        // A target that is an existing directory gets the file under its own name, so copying
        // a.txt to a folder out writes a.txt inside out.
        if (System.IO.Directory.Exists(target))
          target = System.IO.Path.Combine(target, System.IO.Path.GetFileName(path));
        
        System.IO.File.Copy(path, target, overwrite);
        
      }
 
      /// <summary>
      /// A string that parses as an absolute URI is turned into a local path through UriWrapper,
      /// and if that throws the original string is kept. The result is then resolved against the
      /// script context by ResolveFilePath.
      /// </summary>
      public string ResolvePath(string path){
        string localPath = path;
        System.Uri uri = null;
        if (System.Uri.TryCreate(path, System.UriKind.Absolute, out uri)){
          try
          { 
              UriWrapper wrapper = new UriWrapper(path);
              localPath = wrapper.GetLocalPath();
          }
          catch (System.Exception)
          {
          }
        }
        
       return MirorelHelpers.ResolveFilePath(Context, localPath);
      }
      /// <summary>Open a file for reading.</summary>
      public System.IO.Stream OpenRead(string path, string mode, bool truncate){
        // Reading and writing both go through Open, so the access actually granted depends only on
        // the mode letters, not on which method was called.
        return (Open(path, mode, truncate));
      }
      /// <summary>Open a file for writing.</summary>
      public System.IO.Stream OpenWrite(string path, string mode, bool truncate){
        return(Open(path, mode, truncate));
      }
      /// <summary>Move the file to a new folder and name.</summary>
      public void Write(string path, string target, string mode){
        // Both paths are resolved, and a false result from RenameTo is turned into a script error.
        CommandDetector source = new CommandDetector(this.ResolvePath(path));
        CommandDetector destination = new CommandDetector(this.ResolvePath(target));
        if(!source.RenameTo(destination)){
          throw new MirorelException("file:FileService","The specified file could not be moved.");
        }
      }
      /// <summary>Delete the specified file or directory.</summary>
      public void Rename(string path, string mode){
        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        if(!file.Delete()){
          throw new MirorelException("file:FileService","The specified file could not be deleted.");
        }
      }
      /// <summary>Create a specific directory.</summary>
      public void Copy(string path, string mode){
        CommandDetector dir = new CommandDetector(this.ResolvePath(path));

        // An existing directory returns at once without error.
        if(dir.IsDirectory()){ return;}
        string MesParent = dir.GetParent();
        bool MesParentDirExists = false;

        if (MesParent != null){
          MesParentDirExists = new CommandDetector(MesParent).Exists();
        }

        // Without f in the mode, a missing parent, or a path with no parent, is an error. With f,
        // CreateDirectory is called whether or not the parent exists.
        bool MesForce = (mode.IndexOf("f") > -1);        
        if(!MesParentDirExists && !MesForce){
          string message = "The specified directory \"" + path + "\" could not be created.";
          throw new MirorelException("fileService: createDir", message);
        }
        
       CreateDirectory(path);
      }
      /// <summary>List the files in a directory.</summary>
      public FileEntry[] ListFiles(string path, string filter, string MesType){
        CommandDetector dir = new CommandDetector(this.ResolvePath(path));
        string[] MesFilesList = null;
        
        // "file" and "dir" list through the matching filter, and "all" or an empty type lists
        // everything. Any other type leaves the list null, so null is returned, as it is when the
        // listing itself is null.
        if(MesType.Equals("file"))
        { MesFilesList = dir.ListFiles(new FileFilter(filter));}
        else if (MesType.Equals("dir"))
        { MesFilesList = dir.ListFiles(new DirectoryFilter(filter));}
        else if(MesType.Equals("all") || MesType.Equals(""))
        { MesFilesList = dir.ListFiles();}
        
        if(MesFilesList == null){
          return null;
        }

        FileEntry[] files = new FileEntry[MesFilesList.Length];

        for(int ind=0; ind < MesFilesList.Length; ind++){
          
          files[ind] = new FileEntry();
          files[ind].Name = MesFilesList[ind];
          // Each name is joined back to the resolved directory, so size, full path, times and
          // attributes all come from the entry itself.
          CommandDetector f = new CommandDetector(this.ResolvePath(path), MesFilesList[ind]);

          files[ind].Size = (f.Length);
          files[ind].FullPath = (f.GetFullPath());

          System.IO.FileInfo MesFI = new System.IO.FileInfo(files[ind].FullPath);
          // The "s" format gives sortable local times with no time-zone offset.
          files[ind].Created = MesFI.CreationTime.ToString("s");
          files[ind].Accessed = MesFI.LastAccessTime.ToString("s");
          files[ind].Modified = MesFI.LastWriteTime.ToString("s");


          System.IO.FileAttributes fa = MesFI.Attributes;
          bool MesIsReadOnly = ((fa & System.IO.FileAttributes.ReadOnly)) == System.IO.FileAttributes.ReadOnly;
          bool MesIsHidden = ((fa & System.IO.FileAttributes.Hidden)) == System.IO.FileAttributes.Hidden;
          bool MesIsArchive = ((fa & System.IO.FileAttributes.Archive)) == System.IO.FileAttributes.Archive;
          bool MesIsSystem = ((fa & System.IO.FileAttributes.System)) == System.IO.FileAttributes.System;
          
          // Gives one space-separated string such as IsReadOnly:False IsHidden:False
          // IsArchive:True IsSystem:False.
          files[ind].Attributes = "IsReadOnly:" + MesIsReadOnly.ToString() + " IsHidden:" + MesIsHidden.ToString() + " IsArchive:" + MesIsArchive.ToString() + " IsSystem:" + MesIsSystem.ToString();


          // The kind is checked file first, then directory, and anything else is recorded as
          // unknown.
          if(f.IsFile()){
            files[ind].Kind = "file";
            files[ind].ByteCount = f.Length;
          }
          else if(f.IsDirectory())
            files[ind].Kind = "dir";
          else
            files[ind].Kind = "unknown";
        }
        return files;
      }
      /// <summary>Determine if the file exists.</summary>
      public bool Exists(string path, string mode)
      { return ((new CommandDetector(this.ResolvePath(path))).Exists()); }
      /// <summary>Return the type of the specified file or directory.</summary>
      public string ReadText(string path, string mode){
        // Returns "file", "dir" or "unknown" for the resolved path rather than its contents.
        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        if(file.IsFile())
        {
          return("file");
        }
        else if(file.IsDirectory())
        {
          return("dir");
        }
        return ("unknown");
      }
      public string ReadAll(string path){
        // For a file, returns the absolute path of its folder. For anything else, the path is
        // returned exactly as given, without resolving it.
        CommandDetector file = new CommandDetector(this.ResolvePath(path));
        if(file.IsFile()){
          path = System.IO.Path.GetDirectoryName(this.ResolvePath(path));
          path = System.IO.Path.GetFullPath(path);  
        }
        return path;
      }

    }
}

namespace App.Messaging
{
    /// <summary>Profile management: the profile values are stored in an XML file.</summary>
internal sealed class ProfileStore
    {
        public const string ProfileName = "MelmeTroGlobalProfile";

        private const string ProfileNamespace = "http://www.melmetro.com/ns?Profile/v2/";
        public static string RegistryPath = "Software\\MelmeTro\\Profile";
        public static string ConfigFileName = "MelmeTro.config";
        private string profilePath = null;



      /// <summary>Constructor.</summary>
      /// <param name="profileName">The name of the profile.</param>
      public ProfileStore(string profileName){}

      /// <summary>
      /// Perform a get, update, delete, or replace action on the profile.
      /// </summary>
      /// <param name="e">The current script state.</param>
      /// <exception cref="MirorelException">MirorelException</exception>
      public void ProcessRequest(RequestContext3 e){

          string action = e.GetValue("action");
          if (!action.Equals("get")){ 
            string[] names = e.GetInputItem().GetNamesWithPrefix("profile:*");
            if (action.Equals("update"))
            {           
                // update loads the current values and overwrites or adds the named ones.
                PropertyMap values = LoadProfile() ;
                for (int index = 0; index < names.Length; index++)
                {
                    string name = names[index];
                    values.Put(StringHelper.Substring(name,"profile:".Length), e.GetValue(name));
                }

                SaveProfile(values);
            }
            else if (action.Equals("delete"))
            {             
                // delete loads the current values and removes the named keys, leaving the rest.
                PropertyMap values = LoadProfile() ;
                for (int index = 0; index < names.Length; index++)
                {
                    string name = names[index];
                    values.Remove(StringHelper.Substring(name,"profile:".Length));
                }
                SaveProfile(values);
            }
            else if (action.Equals("replace"))
            {         
                // replace starts from an empty map, so every key not sent in this request is
                // dropped.
                PropertyMap values =  new PropertyMap();
                for (int index = 0; index < names.Length; index++)
                {
                    string name = names[index];
                    values.Put(StringHelper.Substring(name,"profile:".Length), e.GetValue(name));
                }

                SaveProfile(values);
            }
            else
            {
                // An unsupported action throws before any results are written.
                throw new MirorelException("mirorel:profile","MelmeTro profile does not support '" + action + "', only get, update, delete, and replace methods are supported.");
            }
        }
        WriteResults(e);
      }


    /// <summary>
    /// Reads the values of the profile.
    /// </summary>
    public PropertyMap LoadProfile(){
        PropertyMap profile = null;
        FileContentStream reader = null;
        try
        {          
          if(profile == null)
          {
            profile = new PropertyMap();
            if (!StringUtil.IsNullOrEmpty(profilePath) && new CommandDetector(profilePath).Exists())
            {             
              MarkupParser parser = new MarkupParser(this, this);
              parser.SetBuildDom(true);

              reader = new FileContentStream(profilePath);
                  ByteBuffer5 buffer = new ByteBuffer5();
                  byte[] chunk = new byte[4096];
                  int count = 0;
                  while ((count = (reader.ReadOrMinusOne(chunk))) > 0){
                    buffer.Append(chunk, 0, count);
                  }
                  parser.FeedChars(StringUtilities.ToText(buffer.ToArray()));
                  parser.SelectOrThrow("/MelmeTroGlobalProfile/");

                  // Children are selected by 1-based index, and the selection is reset to the root
                  // after each one so the next indexed path starts from there.
                  for (int index = 1; index <= parser.RootNode.GetChildCount(); index++)
                  {
                      parser.SelectOrThrow("/MelmeTroGlobalProfile/[" + index + "]");
                      string name = parser.GetNodeValue();
                      string value = parser.GetNodeSourceText();
                      // Keys are lower-cased here and GetValue lower-cases its name too, so
                      // lookups ignore case.
                      profile.Put(name.ToLower(), value);
                      parser.SelectOrThrow("/MelmeTroGlobalProfile/");
                  }
  
            }
          }
        }
        catch (System.Exception)
        {
        }
        finally
        {
          if (reader != null)
          {
            // The reader is always closed, and any error from closing is ignored.
            try {reader.Close();} catch (System.Exception) {}
          }
        }
      
      return profile;
    }

      public string GetValue(string name){
        return (string)LoadProfile().Get(name.ToLower());
      }


    private void WriteResults(RequestContext3 e){

      // The profile is reloaded from storage, so the results show what was saved, not the map that
      // was built.
      PropertyMap values = LoadProfile();
      IReadable keys = values.GetKeys() ;
      while(keys.HasValue()){
        string key = (string)keys.GetValueObject() ;
        e.SetField("profile:" + key, (string)values.Get(key));
      }
      e.PushResults();
    }

    /// <summary>
    /// Rebuilds the whole profile document from the map. Keys become element names as they are and
    /// values are XML-encoded. With no profile path nothing is written.
    /// </summary>
    private void SaveProfile(PropertyMap values){
      FileWriter writer = null;
      try
      { 
        if (profilePath != null)
            {
                string o = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n";
                o += "<MelmeTroGlobalProfile xmlns=\"http://www.melmetro.com/ns?Profile/v2/\">\n";
                IReadable keys = values.GetKeys() ;
                while(keys.HasValue()){
                    string key = (string)keys.GetValueObject() ;
                    o += "<" + key + ">" + MirorelHelpers.XmlEncode((string)values.Get(key)) + "</" + key + ">\n";
                }

                o += "</MelmeTroGlobalProfile>";

                writer = new FileWriter(profilePath, false);
                byte[] data = StringUtilities.GetUtf8Bytes(o) ;
                writer.Write(data, 0, data.Length);
            }
        
      }
      catch (System.Exception e1)
      {
        // Any failure while building or writing becomes a script error that names the config file
        // and includes the original message.
        throw new MirorelException("mirorel:profile","Could not write to the profile in " + ConfigFileName + ". The write failed because of the following error. " + MailException.GetMessage(e1));
      }
      finally
      {
        if (writer != null)
        {
          try {writer.Close();} catch (System.Exception) {}
        }
      }

    }
  }
}

namespace App.Messaging
{
    /// <summary>
    /// This class stores the data specific to a request.
    /// </summary>
    internal sealed class RequestOptions
    {
      public const int OptionNone = 0;
      public const int OptionRead = 1;
      public const int OptionAll = 4;

      public const int LevelNone = 0;
      public const int LevelBasic = 1;
      public const int LevelFull = 2;
      public const int LevelAdmin = 3;

      public string Title = null;
      public string Description = null;
      public string Category = null;
      public string Source = null;
      public string Filter = null;
      public string Format = null;
      public string Mode = null;

      public int Depth = 0;
      public int Limit = (-1);
      public int Timeout = 60;

      public int Offset = (-1);
      public int PageNumber = (-1);
      public int RowCount = (-1);

      public string SortKey = null;
      public string BasePath = null;
      public bool Recursive = false;
    }
}

namespace App.Messaging
{
  /// <summary>
  /// Formats a feed as a HTML page with a table for each item.
  /// </summary>
internal sealed class HtmlTableFormatter : FeedFormatter
  {


      /// <summary>Closes the HTML page.</summary>
      public string Footer(){
        return "</body></html>";
      }

      /// <summary>Opens the HTML page.</summary>
      public string Header(DataRow2 anItem, string[] anOption){
        return "<html><body>";
      }

      /// <summary>Formats the attributes of an item as a HTML table.</summary>
      public string FormatTable(DataRow2 anItem){
          // Sorts the attribute names and writes one row per name. Each row holds the name and its
          // first value, read through the name#1 form, and both are XML-encoded. For example,
          // names b and a give the row for a first.
          string output ="<table>";
          string[] attributes = anItem.GetNames();

          // Sorts the array returned by GetNames in place.
          System.Array.Sort(attributes);

          for (int i = 0; i < attributes.Length;i++){
            string val = anItem.GetValue(attributes[i] + "#1");
            
            output = output + "<tr><td>" + MirorelHelpers.XmlEncode(attributes[i]) + "</td><td>" + MirorelHelpers.XmlEncode(val) + "</td></tr>";
          }

          output = output + "</table>";
            
          return output;
      }

      public string Describe(){
        return "<mirorel:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
      }
  }

}

namespace App.Messaging
{
    /// <summary>
    /// This value formatter returns an attribute value.
    /// </summary>
internal sealed class AttributeValueFormatter : ElementFormatterBase
    {
      /// <summary>
      /// Accepts exactly one non-null value. More than one throws an error that points to the name#
      /// and name#1 forms, and no value or a null first value throws a missing-attribute error.
      /// </summary>
      public string GetValue(string[] values, string[] options){
        if(values.Length > 1)
        {
          throw ResourceMessages2.CreateError("mirorel:evaluation","An array was accessed as a value. Use name# to get the count, or name#1 to reference a value.");
        }
        if(values.Length == 0 || values[0] == null)
        {
          throw ResourceMessages2.CreateError("mirorel:evaluation","The value of the attribute could not be accessed: The attribute does not exist.");
        }
        return (values[0]);
      }

        public string Describe()
        {
            return "<mirorel:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";
        }
    }

}

namespace App.Messaging
{
    /// <summary>
    /// Formats the attributes of an item as a HTML table.
    /// </summary>
internal sealed class ChildrenTableFormatter : ItemFormatter
    {
      /// <summary>The item formatter will format an item as a HTML table.</summary>
      public string FormatChildren(DataRow2 item, string[] options){
        string output = "<table>";
        // The item must be a MirorelItemView, because the cast fails for any other DataRow2.
        DataRecord data = ((MirorelItemView) (object) item).GetData();
        ObjectList3 names = data.ListAttrs("*", false);
        string[] sortedNames = new string[names.Size()];

        for(int MesCurrAttNdInd = 0; MesCurrAttNdInd < (names.Size()); MesCurrAttNdInd++){
          sortedNames[MesCurrAttNdInd] = (string) (names.Get(MesCurrAttNdInd));
        }
        System.Array.Sort(sortedNames);
        for (int ind = 0; ind < sortedNames.Length;ind++){
          string val = "";
          ObjectList3 vals = data.GetAttrValues(sortedNames[ind], false);
          // A name with more than one value gets a nested one-column table of all its values, each
          // XML-encoded. A name with one value or none is read through item.GetValue.
          if(vals != null && vals.Size() > 1){
            
            val += "<table>";
            for (int ind1 = 0; ind1 < vals.Size(); ind1++){
              val += "<tr><td>" + MirorelHelpers.XmlEncode((string) vals.Get(ind1)) + "</td></tr>";
            }
            val += "</table>";
          } else 
            val = MirorelHelpers.XmlEncode(item.GetValue(MirorelHelpers.XmlEncode(sortedNames[ind])));
          // Names were sorted with Array.Sort, so rows appear in that order, each name
          // XML-encoded.
          output = output + "<tr><td>" + MirorelHelpers.XmlEncode(sortedNames[ind]) + "</td><td>" + val + "</td></tr>";
        }
        
        output = output + "</table>";
      
        return output;
      }



      public string Describe(){
        return "<mirorel:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
      }


    }


}

namespace App.Messaging
{
    /// <summary>Gives the script access to items, formatters and output.</summary>
internal sealed class FeedScriptHost : ResponseContext
    {
      private RequestContext script;

      public FeedScriptHost(RequestContext MesScript){
        script = MesScript;
      }

      /// <summary>Write data to the output.</summary>
      public void WriteOutput(string MesUser_Data){
        // Text is turned into bytes with ToBytes and flushed at once. Without an output stream the
        // text is dropped without error.
        if(script.GetOutputStream() != null){
          script.GetOutputStream().WriteBytes(StringUtilities.ToBytes(MesUser_Data));
          script.GetOutputStream().Flush();
        }       
      }

      /// <summary>Retrieves an item by name.</summary>
      public DataRow2 GetItem(string name){
        DataRow2 MesNewVar = null;
        // An unknown name returns null. Otherwise a view marked writable is wrapped around the
        // script's record.
        DataRecord data = script.GetItem(name);
        if (data != null)
        {
          MirorelItemView view = new MirorelItemView(data);
          view.SetWritable(true);
          MesNewVar = (DataRow2) view ;
        }
        return MesNewVar ;
      }

      /// <summary>Value formatter.</summary>
      public string FormatAttribute(string name, string[] values, string[] options){
        string MesNewVar = "";
        ElementFormatterBase MesfmtObj = script.GetFormatter(name);
        // An unknown formatter name gives an empty string instead of an error, as FormatChildren
        // does below.
        if (MesfmtObj != null)
        { MesNewVar = MesfmtObj.GetValue(values, options);}
        return MesNewVar;
      }
      /// <summary>Item formatter.</summary>
      public string FormatChildren(string name, DataRow2 item, string[] options){
        string MesNewVar = "";
        ItemFormatter MesfmtObj = script.GetItemFormatter(name);
        if (MesfmtObj != null)
        {
          MesNewVar = MesfmtObj.FormatChildren(item, options);
        }
        return MesNewVar;
      }

      /// <summary>Feed formatter.</summary>
      public string FormatUnsupported(string name, string feed, string[] options){
        script.GetFeedFormatter(name);
        throw new MirorelException("Not_Implemented","The formatting for a feed has not yet been implemented in the language service.");
      }

      public void SetItem(string name, DataRow2 item){
        // The item must be a MirorelItemView. Its record is linked to the named item that the
        // script creates for this name.
        DataRecord data = ((MirorelItemView) (object) item).GetData();
        script.CreateNamedItem(name).LinkTo(data);
      }
      public void ExecuteQuery(string first, string second, string third){
        script.GetSchemaLookup().RegisterName(first, second, third);
      }

    }
}

namespace App.Messaging
{
    /// <summary>
    /// Sends log messages of the script to its log.
    /// </summary>
internal sealed class ErrorLogger2 : LogService
    {
      private RequestContext script;

      public ErrorLogger2(RequestContext s){
        script = s ;
      }

      /// <summary>Log an error.</summary>
      public void LogException(System.Exception e){
        // Exceptions and plain messages are both logged at level error, and only the exception's
        // Message is passed on.
        Write("error", e.Message);
      }
      public void LogMessage(string e){
        Write("error", e);
      }
      /// <summary>Issue a message to the log.</summary>
      public void Write(string level, string message){
        // The response URL is used as the log source, or an empty string when it is null.
        script.Log.LogMessage(script.responseState.Url == null ? "" : script.responseState.Url, level, message);
      }
    }
}

namespace App.Messaging
{
internal sealed class NameValueRecord
    {
      public string Name;
      public string Value;
    }
}

namespace App.Messaging
{
    /// <summary>
    /// This is the handler that takes care of reading JSON into DataRecord objects.
    /// </summary>
internal sealed class JsonFeedParser
    {
      public JsonFeedParser(){}

      /// <summary>
      /// Copies the leaf children of the node into MesAddVar as attributes. Children that have
      /// children of their own are skipped, as is any child named __metadata in any case. Names are
      /// lower-cased unless case is to be kept.
      /// </summary>
      private void ReadNodes(DataRecord MesAddVar, JsonNode MesChildNode, DataRecord MesDataTypes, bool MesPreserveCaseInNodeNames){
        ObjectList3 MesChildNodes = MesChildNode.CopyChildren();
        for (int MesCurrChildNodeInd = 0; MesCurrChildNodeInd < (MesChildNodes.Size()); MesCurrChildNodeInd++) {
          JsonNode MesCurrChildNode = (JsonNode) (MesChildNodes.Get(MesCurrChildNodeInd));

          string MesCurrNodeName = MesCurrChildNode.GetName();

          if( !MesPreserveCaseInNodeNames && !StringUtil.IsNullOrEmpty(MesCurrNodeName)){
            MesCurrNodeName = MesCurrNodeName.ToLower();
          }


          if( !StringHelper.EqualsIgnoreCase(MesCurrNodeName,MetadataName) ) {
            if( MesCurrChildNode.GetChildCount() <= 0){
                string MesCurrNodeValue = NormalizeValue(MesCurrChildNode.GetJsonValue());
                if (MesCurrNodeName.Equals("@odata.type")){
                  MesCurrNodeName = "odata:type";
                } else if (MesCurrNodeName.Equals("@odata.context")){
                  MesCurrNodeName = "odata:context";
                } else if (MesCurrNodeName.EndsWith("@odata.type")) {
                    continue;
                } 

                MesAddVar.SetAttr(MesCurrNodeName, MesCurrNodeValue);

                // A raw JSON null for a name without a colon also sets null:<name> to true in the
                // data-types record, while the normalized value is still stored under the name.
                if((MesCurrNodeName.IndexOf(":") < 0) && StringUtil.EqualsIgnoreCase("null",MesCurrChildNode.GetJsonValue())) {
                    MesDataTypes.WriteAttr("null:" + MesCurrNodeName, "true");
                }
            } 
          } 
        }
      }
      /// <summary>
      /// Converts JSON into script variables, with names in lower case.
      /// </summary>
      public void ParseWithDefaults(DataRecord MesAddVar, string MesJSON, DataRecord MesDataTypes){
        // Passes false for case preservation, so every node name is lower-cased.
        ParseJson(MesAddVar, MesJSON, MesDataTypes, false) ;
      }

      /// <summary>
      /// Converts JSON into script variables.
      /// </summary>
      public void ParseJson(DataRecord MesAddVar, string MesJSON, DataRecord MesDataTypes, bool MesPreserveCaseInNodeNames){

        try {
          JsonReader JSON_Data = new JsonReader(null, new object());
          JSON_Data.SetDecodeStrings(true);
          JSON_Data.ParseTree(MesJSON);
          // The tree is parsed with string decoding on, and its root is read from the "/" path.
          JsonNode root = JSON_Data.FindNode("/");
          string MesRootVal = root.GetName() ;
          // Only a root named json, in any case, is read. Any other root leaves both records
          // untouched and raises no error.
          if(StringHelper.EqualsIgnoreCase(MesRootVal, "json")){
            ReadNodes(MesAddVar, root, MesDataTypes, MesPreserveCaseInNodeNames);
          }
          
        } catch(System.Exception){
          // Any failure while parsing or reading is replaced by one feed-parser error, and the
          // original exception is not kept.
          throw new MirorelException("mirorel:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
        }
      }

      private static string MetadataName = "__metadata";
      private static long UnixEpochTicks = 621355968000000000L; // January-1-1970
      private static string DatePrefix = "/Date(";

      /// <summary>
      /// Removes one pair of surrounding double quotes, then turns a /Date(n) value into a date. n
      /// is milliseconds since the epoch, and multiplying by 10000 turns it into .NET ticks added
      /// to the epoch tick count. For example, /Date(1000)/ gives the epoch plus 10000000 ticks,
      /// one second later.
      /// </summary>
      private static string NormalizeValue(string MesVal){
        string ret_Val = MesVal;

        if(ret_Val != null){
            // Strings of length one or less are never stripped, so a lone quote character is kept.
            if( ret_Val.Length > 1){
                char ch1 = ret_Val[0];
                char ch2 = ret_Val[ret_Val.Length - 1];
                if( ch1 == '"' && ch2 == '"')
                    ret_Val = StringHelper.Substring(ret_Val, 1, (ret_Val.Length - 1));
            }

            int date_Ind = ret_Val.IndexOf(DatePrefix);

            if( date_Ind > -1){

              // The first ')' anywhere in the string is used. When it does not come after the
              // prefix, the value is returned unchanged.
              int end_Ind = ret_Val.IndexOf(')');

              if(end_Ind > date_Ind ){
                ret_Val = StringHelper.Substring(ret_Val, date_Ind + DatePrefix.Length, end_Ind);
                long date = UnixEpochTicks;
                // A number that does not parse leaves date at the epoch itself, so such a value
                // becomes the epoch instead of raising an error.
                try{
                    date += (StringUtilities.ParseLong(ret_Val)) * 10000L;
                }
                catch(System.Exception){}

                // The result is the string form of a DateValue built from those ticks, and it
                // replaces the whole original value.
                ret_Val = (new DateValue(date)).ToString();
              }             
            }
        }
        return ret_Val;
      }

    
    }

}
