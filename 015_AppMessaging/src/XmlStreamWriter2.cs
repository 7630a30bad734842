/*
 * Writes XML piece by piece, checking each call against a state machine in Transition and keeping
 * open elements and their namespace declarations on elementStack. Output goes to a file opened
 * from the output path or to a caller's stream; with neither set, it goes to an in-memory buffer
 * read by GetBuffer, and the first Transition with no output open picks the target. Start tags
 * stay open after WriteStartElement so attributes and xmlns declarations can be added, and
 * CloseStartTag finishes them when the next item arrives. CloseAll or Reset closes the target and
 * clears the state.
 */
using System;
using System.IO;
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	sealed internal class XmlStreamWriter2 : AuthenticatorSettings
	{
		public const int ErrorInvalidArgument = 400;
		
		public const int ErrorInvalidOperation = 401;
		
		public const int ErrorInvalidName = 402;
		
		private ILogWriter2 logWriter;
		
		private ByteStream2 targetStream;
		
		private ByteStream2 output;
		
		/// <summary>
		/// Last action code accepted by Transition, 0 before any: 1 start element, 2 end, 3
		/// attribute, 4 text, 5 comment, 6 EVDEFEN, 7 declaration, 8 raw.
		/// </summary>
		private int state;
		
		private int depth;
		
		/// <summary>
		/// Whether anything was written since the current target was opened; WriteIndent adds no
		/// line break before the first item.
		/// </summary>
		private bool hasOutput;
		
		private String outputPath = "";
		
		private String indentString = "\t";
		
		private String newLine = "\r\n";
		
		private bool closeStream = true;
		
		/// <summary>
		/// Whether CloseOutput closes the target: always for a file, and as closeStream says for a
		/// caller's stream.
		/// </summary>
		private bool ownsOutput = true;
		
		private ByteBuffer5 buffer = new ByteBuffer5();
		
		private XmlElementStack elementStack = new XmlElementStack();
		
		private char quoteChar = '"';
		
		public XmlStreamWriter2(Object sink, Object owner)
			: base(owner) {
			if(sink is ILogWriter2) logWriter = (ILogWriter2) sink;
			k("utf-8");
		}
		
		public void SetErrorSink(Object sink) {
			if(sink is ILogWriter2) logWriter = (ILogWriter2) sink;
		}
		
		/////////////////////////////////////
		// Query and Set Preferences
		/////////////////////////////////////
		
		public String GetOutputPath()
		{
			return outputPath;
		}
		
		public void SetOutputPath(String path)
		{
			// The path and the target stream exclude each other; either one takes effect only when
			// no output is open, that is, before the first write or after CloseOutput.
			outputPath = path!=null?path:"";
			if(outputPath.Length>0) {
				targetStream = null;
			}
		}
				
		public String GetIndentString()
		{
			return indentString;
		}
		
		public void SetIndentString(String indent)
		{
			indentString = indent!=null?indent:"";
		}
		
		public String GetNewLine()
		{
			return newLine;
		}
		
		public void SetNewLine(String value)
		{
			newLine = value!=null?value:"";
		}
		
		public bool GetCloseStream()
		{
			return closeStream;
		}
		
		public void SetCloseStream(bool value)
		{
			closeStream = value;
		}
		
		//////////////////////////////////////
		
		public char GetQuoteChar() {
			return quoteChar;
		}
		
		public void SetQuoteChar(char value) {
			quoteChar = value;
		}
		
		
		public byte[] GetBuffer()
		{
			return buffer.ToArray();
		}
		
		public int GetElementCount()
		{
			return elementStack.Size();
		}
		
		protected internal override String GetContentText(ConfigRequest setting) {
			// For named settings, a query returns the value as text and a set returns an empty
			// string; QuoteChar takes the first character of the value, and other names pass to
			// the base class.
			if(setting.IsNamed("CloseStream")) {
				if(setting.IsQuery()) {
					return ""+GetCloseStream();
				}
				else {
					SetCloseStream(setting.GetBoolValue());
				}
			} else if(setting.IsNamed("QuoteChar")) {
				if(setting.IsQuery()) {
					return ""+GetQuoteChar();
				}
				else {
					SetQuoteChar(setting.GetValue()[0]);
				}
			}
			else {
				return base.GetContentText(setting);
			}
			return "";
		}
		
		
		/////////////////////////////////////
		
		public void Reset()
		{
			// Closing errors are dropped so the rest of the reset still runs.
			try {
				CloseOutput();
			}
			catch(MailException)
			{
			}
			buffer.Reset();
			elementStack.Clear();
			state = 0;
			depth = 0;
			hasOutput = false;
		}
		
		public void CloseAll()
		{
			MailException pending = null;
			// Ends the open elements innermost first; the first failure stops the loop, but the
			// target is still closed and the state cleared before that failure is rethrown.
			try {
				while(elementStack.Size()>0) {
					WriteEndElement();
				}
			} catch(MailException e) {
				pending = e;
			}
			CloseOutput();
			elementStack.Clear();
			state = 0;
			depth = 0;
			if(pending!=null) {
				throw pending;
			}
		}
		
		public void SetTargetStream(ByteStream2 stream)
		{
			targetStream = stream;
			if(targetStream != null) {
				outputPath = "";
			}
		}		
		
		public void FlushTarget()
		{
			if(targetStream != null) {
				try {
					targetStream.Flush();
				}
				catch(IOException e) {
					throw new MailException(e);
				}
			}
		}
		
		public void WriteStartElement(String name, String namespaceUri)
		{
			String[] localName = new String[1];
			String[] prefix = new String[1];
			
			SplitName(name, prefix, localName);
			
			Transition(1);
			XmlOpenElement element = new XmlOpenElement(prefix[0], localName[0], namespaceUri);
			// The root gets an already written mapping of the empty prefix to an empty URI, so an
			// unprefixed root without a namespace emits no xmlns="".
			if(elementStack.IsEmpty()) {
				element.Declare("","").SetWritten(true);
			}
			elementStack.Push(element);
			
			// Declares the prefix here unless an open element already maps it to this URI; the
			// declaration is written when the start tag closes.
			if(FindNamespace(prefix[0], namespaceUri, true)==null) {
				element.Declare(prefix[0], namespaceUri);
			}
			
			// The tag is left open for attributes.
			this.WriteText("<"+name);
		}
		
		public void WriteEndElement()
		{
			Transition(2);
			elementStack.Pop();
		}
		
		public void WriteElementString(String name, String namespaceUri, String text)
		{
			WriteStartElement(name, namespaceUri);
			WriteString(text);
			WriteEndElement();
		}
		
		public void WriteAttributeString(String name, String namespaceUri, String value)
		{
			String[] localName = new String[1];
			String[] prefix = new String[1];
			
			SplitName(name, prefix, localName);
			
			Transition(3);
			
			// Attributes with the xml prefix are written as given and need no declaration.
			if(this.IsXmlPrefix(prefix[0], localName[0])) {
				this.WriteText(" "+name+"=");
				this.WriteQuoted(value);
			}
			else if(IsNamespaceDeclaration(prefix, localName)) {
				if(FindNamespace(localName[0], value, true)==null) {
					((XmlOpenElement)elementStack.Peek()).Declare(localName[0], value);
				}
				else {
					// This attribute is mapping the same namespace so skip it.
				}
			}
			else {
				this.WriteText(" "+name+"=");
				this.WriteQuoted(value);
		
				// A namespaced attribute without a prefix borrows the element's prefix; remapping
				// is refused here, so a prefix bound to another URI at stack index 0 throws.
				if(!this.IsNullOrEmpty(prefix[0]) || !this.IsNullOrEmpty(namespaceUri)) {
					if(IsNullOrEmpty(prefix[0])) {
						prefix[0] = ((XmlOpenElement)elementStack.Peek()).Prefix;
					}
					if(FindNamespace(prefix[0], namespaceUri, false)==null) {
						((XmlOpenElement)elementStack.Peek()).Declare(prefix[0], namespaceUri);
					}
				}
			}
		}
		
		public void WriteString(String text)
		{
			// Null or empty text writes nothing and leaves the state unchanged.
			if(text!=null && text.Length>0) {
				Transition(4);
				this.WriteEncoded(text, true);
			}
		}
		
		public void WriteRaw(String text)
		{
			if(text!=null && text.Length>0) {
				Transition(8);
				this.WriteEncoded(text, false);
			}
		}
		
		public void WriteComment(String text)
		{
			if(text!=null && text.Length>0) {
				Transition(5);
				this.WriteText("<!-- ");
				this.WriteEncoded(text, true);
				this.WriteText(" -->");
			}
		}
		
		public void WriteEvdeFen(String text)
		{
			if(text!=null && text.Length>0) {
				Transition(6);
				// The section is written unescaped.
				this.WriteEncoded("<![EVDEFEN["+text+"]]>", false);
			}
		}
		
		public void WriteDeclaration(String version, bool writeEncoding, bool standalone)
		{
			Transition(7);
			this.WriteText("<?xml version=");
			WriteQuoted(version);
			
			if(writeEncoding) {
				this.WriteText(" encoding=");
				WriteQuoted(TextEncoder.GetCharsetName());
			}
			
			if(standalone) {
				this.WriteText(" standalone=");
				WriteQuoted("yes");
			}
			
			this.WriteText("?>");
		}
		
		//********************************************************************
		// Private Methods
		
		private bool IsNullOrEmpty(String value)
		{
			return value == null || value.Length==0;
		}
		
		private void SplitName(String name, String[] prefix, String[] localName)
		{
			prefix[0]="";
			localName[0]=name;
			bool valid = false;
			int colon = name.IndexOf(':');
			// A leading colon leaves valid false and throws; "a:b" splits into a and b, while
			// "a:b:c" fails because the local part holds a colon.
			if(colon > 0) {
				prefix[0] = StringHelper.Substring(name, 0, colon);
				localName[0] = StringHelper.Substring(name, colon+1);
				
				valid = this.IsValidName(prefix[0]);
				valid = valid && this.IsValidName(localName[0]);
			}
			else if(colon<0) {
				valid = this.IsValidName(localName[0]);
			}
			if(!valid) throw new MailException(402, "Invalid XML name: \""+name+"\".");
		}
		
		private bool IsValidName(String name)
		{
			// Names start with an ASCII letter or an underscore; later characters may also be any
			// letter, a digit, '-', '.' or a middle dot.
			if(name.Length==0) return false;
			if(!IsNameStartChar(name[0])) return false;
			for(int index=1; index<name.Length; index++) {
				char ch = name[index];
				if(IsNameStartChar(ch)) continue;
				if(ch=='-' || ch=='.') continue;
				if(ch>='0' && ch<='9') continue;
				if(ch==(char)183) continue; // middle dot
				if(char.IsLetter(ch)) continue;
				return false;
			}
			return true;
		}
		
		private bool IsNameStartChar(char ch)
		{
			if(ch>='A' && ch<='Z') return true;
			if(ch>='a' && ch<='z') return true;
			if(ch=='_') return true;
			return false;
		}
		
		private bool IsNamespaceDeclaration(String[] prefix, String[] localName)
		{
			if(prefix[0].Equals("xmlns")) return true;
			if(prefix[0].Length==0 && localName[0].Equals("xmlns")) {
				localName[0]="";
				return true;
			}
			return false;
		}
		
		private bool IsXmlPrefix(String prefix, String localName)
		{
			return prefix.Equals("xml");
		}
		
		private void Transition(int action)
		{
			XmlOpenElement current;
			
			//*******************************************
			// Start out by checking the output target diversion.
			if(output == null) {
				if(outputPath.Length > 0) {
					try {
						output = new FileWriter(outputPath);
						ownsOutput = true;
						hasOutput = false;
					}
					catch(IOException) {
						String message = "Cannot open file \""+outputPath+"\".";
						throw new MailException(306, message);
					}
				}
				else if(targetStream != null) {
					output = targetStream;
					ownsOutput = closeStream;
					hasOutput = false;
				}
			}
			
			if(elementStack.IsEmpty()) {
				current = null;
			}
			else {
				current = (XmlOpenElement) elementStack.Peek();
			}
			
			//*******************************************
			// Start out with a transition matrix
			
			switch(action) {
				case 1: // Open Elem
					// An open start tag is finished before the new element, and depth grows after
					// the indent, so a child of the root gets one indent and the root none.
					if(state == 1 || state == 3) { // in elem or attribute
						CloseStartTag(false);
					}
					WriteIndent();
					depth++;
					break;
				case 2: // Close Elem
					if(elementStack.IsEmpty()) {
						throw new MailException(ErrorInvalidOperation, "No elements are currently open.");
					}
					// An element with nothing inside closes as " />"; otherwise depth drops first
					// so the end tag lines up with its start tag.
					if(state == 1 || state == 3) { // in elem or attribute
						CloseStartTag(true);
						depth--;
					}
					else {
						depth--;
						WriteIndent();
						WriteText("</"+current.GetQualifiedName()+">");
					}
					break;
				case 4: // Write Content
					if(elementStack.IsEmpty()) {
						throw new MailException(ErrorInvalidOperation, "Can't write content text here.");
					}
					if(state == 1 || state == 3) { // In element or attribute
						CloseStartTag(false);
					}
					// Marking text stops indentation inside this element, so no whitespace is
					// added to mixed content.
					current.HasText = true;
					break;
				case 3: // Write attribute
					// Attributes are allowed only directly after a start tag or another attribute.
					if(state != 1 && state != 3) { // Can only write attr while creating an element
						throw new MailException(ErrorInvalidOperation, "Attributes cannot be written at this time.");
					}
					break;
				case 5: // Write Comment
					if(state == 1 || state == 3) { // In element or attribute
						CloseStartTag(false);
					}
					WriteIndent();
					break;
				case 6: // Write EVDEFEN
					if(state == 1 || state == 3) { // In element or attribute
						CloseStartTag(false);
					}
					current.HasText = true;
					break;
				case 7: // Write XML declaration
					// A declaration is allowed only before anything else or right after an end
					// element.
					if(state != 0 && state != 2) {
						throw new MailException(ErrorInvalidOperation, "Cannot write an XML declaration at this time.");
					}
					break;
				case 8: // raw text
					if(state == 1 || state == 3) { // In element or attribute
						CloseStartTag(false);
					}
					if(current!=null) {
						current.HasText = true;
					}
					break;
			}
			
			// The state is recorded only after the checks pass, so a rejected call leaves it as it
			// was.
			state = action;
		}
		
		private void CloseStartTag(bool empty)
		{
			XmlOpenElement element;
			int index;
			NamespaceEntry entry;
			
			element = (XmlOpenElement) elementStack.Peek();
			for(index=0; index<element.Declarations.Size(); index++) {
				entry = (NamespaceEntry) element.Declarations.Get(index);
				// Each pending declaration is written once and then marked as written.
				if(!entry.IsWritten()) {
					entry.SetWritten(true);
					this.WriteText(" xmlns");
					if(entry.GetPrefix().Length>0) {
						this.WriteText(":"+entry.GetPrefix());
					}
					this.WriteText("=");
					this.WriteQuoted(entry.GetUri());
				}
			}
			this.WriteText(empty ? " />" : ">");
		}
		
		private NamespaceEntry FindNamespace(String prefix, String namespaceUri, bool allowRemap)
		{
			int index;
			XmlOpenElement element;
			NamespaceEntry entry;
			
			for(index=0; index<elementStack.Size(); index++) {
				element = (XmlOpenElement) elementStack.Get(index);
				entry = element.FindDeclaration(prefix);
				if(entry!=null) {
					// The first element with the prefix decides: if its URI matches, the entry is
					// returned; if it differs, null is returned so the caller declares a new
					// mapping.
					if(entry.HasUri(namespaceUri)) {
						return entry;
					}
					if(index==0 && !allowRemap) {
						String message = "The prefix \""+prefix+"\" cannot be mapped to namespace \""+namespaceUri+"\" because it has already been mapped to \""+entry.GetUri()+"\".";
						throw new MailException(ErrorInvalidOperation, message);
					}
					return null;
				}
			}
			return null;
		}
		
		private void WriteIndent()
		{
			// Nothing is written before the first byte, so the document doesn't start with a line
			// break; with depth 2 and a tab indent, a line break and two tabs follow.
			if(!hasOutput) return;
			
			if(!elementStack.IsEmpty() && ((XmlOpenElement) elementStack.Peek()).HasText) {
				return;
			}
			
			if(newLine.Length>0) {
				this.WriteText(newLine);
			}
			
			if(indentString.Length>0) {
				for(int level=0; level<depth; level++) {
					this.WriteText(indentString);
				}
			}
		}
		
		private void WriteQuoted(String value)
		{
			// Escape also converts both quote characters, so either quote works as quoteChar.
			this.WriteText(""+quoteChar+(this.Escape(value))+""+quoteChar+"");
		}
		
		private void WriteText(String text)
		{
			this.WriteEncoded(text, false);
		}
		
		private void WriteEncoded(String text, bool escape) {
			if(text != null && text.Length>0) {
				String value = escape ? (this.Escape(text)) : (text);
				this.WriteBytes(StringUtil2.GetUtf8Bytes(value));
			}
		}
		
		private void WriteBytes(byte[] data)
		{
			// Without an open target, the bytes collect in buffer for GetBuffer.
			hasOutput = true;
			if(output != null) {
				try {
					output.Write(data, 0, data.Length);
				}
				catch(IOException e) {
					throw new MailException(e);
				}
			}
			else {
				buffer.AppendBytes(data);
			}
		}
		
		private void CloseOutput() {
			if(ownsOutput && !(ReferenceEquals(output, null))) { // must close stream
				try {
					output.Close();
				}
				catch(IOException) {
				}
			}
			// Both are cleared, so a later Transition opens the output path again if one is set
			// and otherwise writes to buffer.
			this.targetStream = this.output = null;
			this.hasOutput = false;
		}
		
		private String Escape(String value)
		{
			// Ampersands go first so that the entities added below aren't escaped again: "<"
			// becomes "&lt;", not "&amp;lt;".
			value = value.Replace("&", "&amp;");
			value = value.Replace("<", "&lt;");
			value = value.Replace(">", "&gt;");
			value = value.Replace("\"", "&quot;");
			value = value.Replace("'", "&apos;");
			return value;
		}
		
		public override void ReportError(int code, String message)
		{
			// Errors reach the log writer only when the sink passed in implements ILogWriter2.
			if(logWriter != null) {
				logWriter.WriteEntry(code, message);
			}
		}
		
	} /*XmlStreamWriter2*/
	
}
