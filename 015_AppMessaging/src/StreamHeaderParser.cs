namespace App.Messaging {
    /// <summary>
    /// Feeds incoming text one character at a time and copies it into a buffer, so the raw XML of
    /// the stream header, each stanza and the stream close can be passed to the connection.
    /// </summary>
    internal sealed class StreamHeaderParser : XmlMarkupParser {// This callback handler is designed for those who want to operate on events
		// from the XML parser in order to handle a returned XMPP stream, perhaps
		// based on content. The events identify each XML tag and its attributes
		// and also get the XML between the open and close tags.
		private const string StreamsNamespace = "http://etherx.jabber.org/streams";
		private XmppConnection connection;
		private int depth;
		private TextBuffer2 buffer;
		/// <summary>
		/// The buffer is only created when an owner connection is given; with no owner nothing is
		/// kept and the element handlers do nothing.
		/// </summary>
		public StreamHeaderParser(XmppConnection owner, object sink) : base(null, sink){
			SetCacheContent(false);
            connection = owner;
			// this class won't do anything without a callback object, so we
			// don't want to use memory to save each XML tag
			if (owner != null) {
				buffer = new TextBuffer2();
			}
		}
		/// <summary>
		/// Each character goes to the base parser separately, and DoEvents runs after each one, so
		/// element events fire while the buffer holds exactly the text read so far.
		/// </summary>
		public override void AppendText(string text){
			if ((text == null) || (text.Length == 0)) {
				return;
			}
			for (int index = 0; index < text.Length; index++){
				// see if we should save
				char current = text[index];
				if (buffer != null) { 
					buffer.Append(current);
				}
				base.AppendText(StringUtil2.Substring(text,index,index+1));
				((AuthenticatorSettings)this).DoEvents();
			}
		}
		/// <summary>
		/// Depth and buffer are cleared here so that a fresh parse begins outside any element.
		/// </summary>
		public override void FinishDocument(){
			// this is called at the beginning of a Parse operation, so we'll reset variables
			depth=0;
            if (buffer != null) {
                buffer.SetLength(0);
            }
			base.FinishDocument();
		}
		/// <summary>
		/// Returns the text gathered since the last take and empties the buffer, so each callback
		/// gets only its own piece of XML.
		/// </summary>
		private string TakeBuffer(){
			string text = buffer.GetText();
			buffer.SetLength(0);
			return text;
		}
		/// <summary>
		/// This handles open tags.
		/// </summary>
		/// <param name="ns">Open XML namespace.</param>
		/// <param name="tag">Open XML tag.</param>
		/// <param name="prefix">Open XML prefix.</param>
		/// <param name="isRoot">True for the root element.</param>
		public override void OnElementStart(string ns, string tag, string prefix, bool isRoot){
            // counter tracks the nesting depth of the elements in this stream
            if (connection != null) {
                // the first element must be the open stream tag with the streams namespace
                if (depth == 0) {
                    if ((!(StringUtil2.EqualsIgnoreCase(tag, "stream")) || (!(StringUtil2.EqualsIgnoreCase(ns, StreamHeaderParser.StreamsNamespace))))) {
                        string message = "XML data is invalid: expected \"stream\" open tag " +
                            "but found \"" + tag + "\".";
                        ReportError(new CodedException(603, message));
                    }
                    connection.OnStreamOpened(this.TakeBuffer());
                }
                // Depth counts open elements: 1 means inside the stream root, 2 means inside a
                // stanza.
                depth++;
            }
		}
        /// <summary>
        /// This handles close tags.
        /// </summary>
        /// <param name="ns">Close XML namespace.</param>
        /// <param name="tag">Close XML tag.</param>
        /// <param name="prefix">Close XML prefix.</param>
        /// <param name="isRoot">True for the root element.</param>
        public override void OnElementEnd(string ns, string tag, string prefix, bool isRoot){
            if (connection != null) {
                // Depth drops before the test, so 0 here means the root itself just closed.
                depth--;
                // we check if the stream close is the root and has the proper namespace
                if (depth == 0) {
                    if ((!(StringUtil2.EqualsIgnoreCase(tag, "stream")) || (!(StringUtil2.EqualsIgnoreCase(ns, StreamHeaderParser.StreamsNamespace))))) {
                        string message = "XML data is invalid: expected \"stream\" close tag " +
                            "but found \"" + tag + "\".";
                        ReportError(new CodedException(603, message));
                    }
                    connection.OnStreamClosed(this.TakeBuffer());
                }
                // we don't want stanzas with deeper nesting to be identified as such
                else if (depth == 1) {
                    connection.OnStanza(this.TakeBuffer());
                }
            }
		}
	}
}
