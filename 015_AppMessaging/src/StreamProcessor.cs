/*
 * Holds a domain lookup client and a markup processing pipeline, with the types that support it.
 * WhoisClient.Lookup asks a registrar server for a referral host, then asks that host about the
 * domain and keeps the reply lines in its output buffer. StreamProcessor feeds input text, a file
 * or a stream into an XmlMarkupParser and writes output through XmlStreamWriter2, passing itself
 * to both. It forwards events to an optional IProcessorEvents sink and opens the output lazily on
 * the first write. TreeFileWriter and TreeFileReader save and load a parser's node tree in a
 * length-prefixed binary format that starts with a two-byte signature. XmlAttribute2 and
 * XmlDeclaration carry attribute and declaration data for both.
 */
using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
/// <summary>
/// Looks up domain registration records, following the registrar referral.
/// </summary>
internal sealed class WhoisClient : TransferConnection
{
	/// <summary>
	/// Thrown from Lookup's finally block when no referral host was found or supplied.
	/// </summary>
	public const int NoRegistrarError = 125;
	public const int BusyErrorCode = 531;

	private const int kDefaultHttpTimeout = 43;



	private const int kActionNone = 0;
	private const int kActionLookup = 1;
	

	/// <summary>
	/// Current action. It is kActionLookup while Lookup runs, and the server setters throw
	/// BusyErrorCode unless it is kActionNone.
	/// </summary>
	private int m_iAction;
	private string m_domainName = "";
	/// <summary>
	/// Referral host for the second query. When it is empty, Lookup first asks m_registrarServer
	/// for it; when a caller sets it through SetReferralServer, that first query is skipped.
	/// </summary>
	private string m_serverDelegate = "";
	/// <summary>
	/// First server asked. For whois.iana.org, compared without case, the query is the bare domain
	/// and the referral comes from a refer: line. For any other host the query is prefixed with
	/// "domain" and the referral comes from a Whois Server: line.
	/// </summary>
	private string m_registrarServer = "whois.internic.net";
	private IWhoisEvents m_whoisSink;
	private TextBuffer2 m_outputBuffer = new TextBuffer2();

	public WhoisClient(object target, object sinkTask) : base (target,sinkTask)
	{
		if(target is IWhoisEvents)            
			m_whoisSink = (IWhoisEvents)target;


		// Any CodedException from these default settings is swallowed, so construction does not
		// fail on them.
		try
		{
			SetTimeout(kDefaultHttpTimeout);
			SetSingleLineMode(true);
		}
		catch(CodedException)
		{
		}
	}
	
    /// <summary>
    /// Restores the default registrar and clears the referral host and the output; m_domainName
    /// keeps its last value.
    /// </summary>
    public override void Reinitialize()
	{
		m_iAction = kActionNone;
		m_serverDelegate = "";
		m_registrarServer = "whois.internic.net";
		m_outputBuffer = new TextBuffer2();
	}
		
	/// <summary>
	/// True while no lookup runs, including after a lookup that threw, because Lookup's finally
	/// block resets the action.
	/// </summary>
	public bool IsFinished()
	{
		return m_iAction == kActionNone;
	}



	/// <summary>
	/// Runs the two-step lookup synchronously. A null domain returns at once, and an empty one only
	/// closes the socket. The busy claim happens under the lock. The finally block closes the
	/// connection and releases the busy state, then throws NoRegistrarError if m_serverDelegate is
	/// still empty; that throw replaces any exception already propagating.
	/// </summary>
	public void Lookup(string domainName)
	{
		if (domainName == null)
			return;
		if (domainName.Length == 0)
		{
			CloseSocketOverride();
			return;
		}


		lock(a)
		{
			if(m_iAction != kActionNone)
			{
				throw new CodedException(BusyErrorCode,"Busy performing current action.");
			}

			BeginReceive();
			m_iAction = kActionLookup;
			m_domainName = domainName;
		}


		try
		{
			if (m_serverDelegate.Length == 0)
			{
				SetIfModifiedSince(m_registrarServer);
				lock(a)
				{
					ChangeConnection(true, true);
				}

				if (m_registrarServer.ToLower().Equals("whois.iana.org"))
					this.Write(StringUtil2.GetLatin1Bytes(domainName  + "\r\n"));
				else
					this.Write(StringUtil2.GetLatin1Bytes("domain " + domainName + "\r\n"));


				// Reads one line per pass until a line yields a non-empty referral host; lines
				// without the marker leave m_serverDelegate empty, and the loop reads on.
				while(true)
				{
					ReceiveUntilLine();

					// Scan to the place where 'Whois Server: ' occurs, then 
					// extract substring until the SP and store in m_serverDelegate

					int whoisServerBeginIndex = -1;
					if (m_registrarServer.ToLower().Equals("whois.iana.org"))
					{
						whoisServerBeginIndex = received.ToLower().IndexOf("refer:");
					}
					else
					{
						whoisServerBeginIndex = received.ToLower().IndexOf("whois server:");
					}


					int whoisServerEndIndex = 0;

					if ( whoisServerBeginIndex != -1) 
					{
						try
						{
							// Skipping the marker's length puts the index just past the colon, and
							// whitespace is then skipped. Running off the end of the line throws
							// inside the try, and the catch keeps the index where it stopped. For
							// "Whois Server:   whois.example.net", the begin index lands on the
							// first w of the host and the end index on the line's length or the
							// next space or tab.
							whoisServerBeginIndex += m_registrarServer.ToLower().Equals("whois.iana.org") ? "refer:".Length : "whois server:".Length;
							while (received[whoisServerBeginIndex] == ' ' ||
								received[whoisServerBeginIndex] == '\t') 
							{
								whoisServerBeginIndex++;
							}
						}
						catch(Exception)
						{}

						try
						{
							whoisServerEndIndex = whoisServerBeginIndex;
							while (received[whoisServerEndIndex] != ' ' &&
								received[whoisServerEndIndex] != '\t') 
							{
								whoisServerEndIndex++;
							}
						}
						catch(Exception)
						{}

						// Both indices go to StringUtil2.Substring; the end index is one past the
						// host's last character.
						m_serverDelegate = StringUtil2.Substring( received, whoisServerBeginIndex, whoisServerEndIndex );
					  
					}
					if (m_serverDelegate.Length > 0)
						break;
				}  // while


				lock(a) 
				{
					ChangeConnection(false, true);
				}
			}

			// The buffer is emptied so the response holds only this query's lines, each appended
			// with CRLF.
			m_outputBuffer.SetLength(0);
			SetIfModifiedSince(m_serverDelegate);

			Abort();
			this.Write(StringUtil2.GetLatin1Bytes(domainName  + "\r\n"));


			try
			{
				while (GetSourceAddress())
				{
					ReceiveUntilLine();
					m_outputBuffer.Append(received).Append("\r\n");
				}
			}
			catch(CodedException ie)
			{
				//  this exception is thrown when pipeline is aborted.
				if (ie.GetCode() != ErrorGeneral)
				{
					throw ie;
				}
			}
		}
		finally
		{
			lock(a) 
			{
				try
				{
					// This repeats the call made after the referral loop; its CodedException is
					// ignored so the busy state is still released.
					ChangeConnection(false, true);
				}
				catch (CodedException)
				{
				}

				m_iAction = kActionNone;
				FinishTimeout();
			}

			// Checked after the busy state is released, so the client can run another lookup after
			// this error.
			if (m_serverDelegate.Length == 0)
			{
				string errorString = "Can't find registrar server for domain. Please supply in the Server property.";
				throw new CodedException( NoRegistrarError, errorString);
			}
		}
	}

	/// <summary>
	/// Returns the reply text of the last lookup, each line ending in CRLF.
	/// </summary>
	public string GetResponse2() 
	{
		return m_outputBuffer.ToString();
	}

	public string GetLevel() 
	{
		return m_serverDelegate;
	}

	/// <summary>
	/// Setting a referral host makes the next Lookup skip the registrar query; null is stored as
	/// empty, which brings that query back. Throws BusyErrorCode during a lookup.
	/// </summary>
	public void SetReferralServer(string newHost) 
	{
		lock(a)
		{
			if(m_iAction != kActionNone)
			{
				throw new CodedException(BusyErrorCode,"Busy performing current action.");
			}

			m_serverDelegate = newHost == null ? "" : newHost;
		}
		
	}

	public string GetEncryptionAlgorithmName() 
	{
		return m_registrarServer;
	}

	/// <summary>
	/// Same busy rule as SetReferralServer; a null host is stored as empty.
	/// </summary>
	public void SetServer(string newHost) 
	{
		lock(a)
		{
			if(m_iAction != kActionNone)
			{
				throw new CodedException(BusyErrorCode,"Busy performing current action.");
			}

			m_registrarServer = newHost == null ? "" : newHost;
		}
	}

	public int GetHashAlgorithm() 
	{
		return GetMailboxSize();
	}

	public void SetTimeout(int newTimeout) 
	{
		SetRemotePort(newTimeout);
	}
	

	/// <summary>
	/// Each event is forwarded only when the constructor's target implemented IWhoisEvents.
	/// </summary>
	public override void OnBound(int code, string text) 
	{
		if (m_whoisSink != null)
			m_whoisSink.XV(code, text);
	}

	public override void OnDeliverSm(string source, int code, string text, string extra) 
	{
		if (m_whoisSink != null)
			m_whoisSink.mf(source, code, text);
	}

	public override void OnDisconnected(int code, string text) 
	{
		if (m_whoisSink != null)
			m_whoisSink.Xa(code, text);
	}

	public override void OnStatus(int code, string text)
	{
		if (m_whoisSink != null)
			m_whoisSink.Xl(code, text);
	}

}



/// <summary>
/// Runs input through the markup parser and writes the output.
/// </summary>
internal sealed class StreamProcessor : AuthenticatorSettings, IHtmlEventSink, IProcessorOptions
{
	/// <summary>
	/// Built with this object passed in, as is m_xmlWriter; most getters and property names below
	/// are answered by it.
	/// </summary>
	private XmlMarkupParser m_rewriter;
	private string m_sInputText = "";
	private System.Text.StringBuilder m_sInputBuffer = new StringBuilder();
	private string m_sInputFilePath = "";
	private string m_sOutputFile = "";
	private XmlStreamWriter2 m_xmlWriter;
	private XmlDeclaration m_xmlDecl = new XmlDeclaration();
	private bool m_bOverwrite = false;
	private bool m_bCloseCurrentInput = false;
	private bool m_bExpectContent = false;

	private ByteStream m_inputStream = null;
	private ByteStream m_outputStream = null;

	/// <summary>
	/// True once CheckAndOpenOutputStream has set up the writer and written the declaration.
	/// CloseOutput and ResetState clear it, so the next write sets up again.
	/// </summary>
	private bool m_wasStarted = false;

	/// <summary>
	/// This flag and the next say whether a caller's input stream is closed after ProcessInput
	/// reads it and whether the writer closes the output stream. Both default to true and are
	/// changed through GetProperty.
	/// </summary>
	private bool m_bCloseInputStreamAfterProcess = true;
	private bool m_bCloseOutputStreamAfterProcess = true;
	private bool m_bIncludeXMLDeclaration = true;

	private IProcessorEvents m_rewriteLifecycleSink;

	/// <summary>
	/// The parser and writer exist before ResetState runs, because it flushes and resets them; a
	/// CodedException from that first reset is swallowed.
	/// </summary>
	public StreamProcessor(object target, object sinkTask) : base(sinkTask)
	{
		if(target is IProcessorEvents)            
			m_rewriteLifecycleSink = (IProcessorEvents)target;

		m_rewriter = new XmlMarkupParser(this,sinkTask);
		m_xmlWriter = new XmlStreamWriter2(this,sinkTask);
		try 
		{
			ResetState();
		}
		catch(CodedException)
		{
		}
	} 

	public override void CloseResources(bool disposing)
	{
		m_rewriter.ResetBase(disposing);
		m_xmlWriter.ResetBase(disposing);

		base.CloseResources(disposing);
	}


	public bool IsInputProcessed()
	{
		return m_rewriter.IsBuildDom();
	}

	public void SetReady(bool html)
	{          
		m_rewriter.SetBuildDom(html);
	}


	public string GetInputText() 
	{
		return m_sInputText;
	}

	public void SetInputText(string newValue) 
	{
		m_sInputText = newValue;
	}

	/// <summary>
	/// Decodes the writer's buffer as UTF-8.
	/// </summary>
	public string GetOutputText() 
	{
		return StringUtil2.DecodeUtf8(m_xmlWriter.GetBuffer());
	}


	/// <summary>
	/// Replaces the buffer rather than appending to it.
	/// </summary>
	public void SetTextBuffer(string str) 
	{
		this.m_sInputBuffer = new StringBuilder();
		this.m_sInputBuffer.Append(str);
	}

	
	public string GetInputFile() 
	{
		return m_sInputFilePath;
	}

	public void SetInputFile(string newValue) 
	{
		m_sInputFilePath = newValue;
	}

	public string GetOutputFile() 
	{
		return m_sOutputFile;
	}

	public void SetOutputFile(string newValue) 
	{
		m_sOutputFile = newValue;
	}

	/// <summary>
	/// returns T if existing file will be overwritten
	/// </summary>
	public bool GetOverwrite() 
	{
		return m_bOverwrite;
	}

	public void SetOverwrite(bool newValue) 
	{
		m_bOverwrite = newValue;
	}

	public bool CanReadContent()
	{
		return m_rewriter.IsElementStackEnabled();
	}

	public void SetProcessingFlag(bool b)
	{
		m_rewriter.SetElementStackEnabled(b);
	}

	public ObjectList GetContentList() 
	{
		return m_rewriter.GetElementChildren();
	}

	/// <summary>
	/// Returns a new empty list on every call.
	/// </summary>
	public ObjectList GetEmptyList() 
	{
		return new ObjectList();
	}

	public string GetContentKey() 
	{
		return m_rewriter.GetNodePrefix();
	}

	/// <summary>
	/// Accepts only null or empty values; anything else throws CodedException 702. The other
	/// Validate methods follow the same rule.
	/// </summary>
	public void ValidateInputName(string newRules) 
	{ 
		if(!StringUtil2.IsNullOrEmpty(newRules))
		{
			throw new CodedException(702,"Not yet implemented.");
		}
	}

	public string GetPrefixSetting() 
	{
		return m_rewriter.GetParentPrefix();
	}

	public string GetPrefixFilter() 
	{
		return m_rewriter.GetLastValue();
	}

	public void SetPrefixSetting(string newValue) 
	{
		m_rewriter.ValidateXPath(newValue);
	}

	public string GetOutputSetting() 
	{
		return m_rewriter.GetOpenTagText();
	}

	public string GetSeparator() 
	{
		return m_rewriter.GetCurrentNodeName();
	}

	public void ValidateSetting(string newValue) 
	{
		if(!StringUtil2.IsNullOrEmpty(newValue))
		{
			throw new CodedException(702,"Not yet implemented.");
		}
	}

	public string GetExtraFlag() 
	{
		return m_rewriter.GetNodeNamespaceUri();
	}

	public void ValidateOptionName(string newValue) 
	{
		if(!StringUtil2.IsNullOrEmpty(newValue))
		{
			throw new CodedException(702,"Not yet implemented.");
		}
	}

	public string GetLeadingText() 
	{
		return m_rewriter.GetNodeId();
	}

	public void ValidateTextOption(string newValue) 
	{
		if(!StringUtil2.IsNullOrEmpty(newValue))
		{
			throw new CodedException(702,"Not yet implemented.");
		}
	}

	public ObjectList GetOptionList() 
	{
		return m_rewriter.GetNamespaces();
	}

	public ObjectList GetOptionValues() 
	{
		return m_rewriter.GetAttributeList();
	}

	public XmlDeclaration GetXmlDeclaration() 
	{
		return m_xmlDecl;
	}

	public void SetXmlDeclaration(XmlDeclaration newDecl) 
	{
		m_xmlDecl = newDecl;
	}

	/// <summary>
	/// Clears every input and output setting and resets the declaration to its defaults. It keeps
	/// m_inputStream, m_outputStream and the two close-after-process flags.
	/// </summary>
	public void ResetState() 
	{        
		m_sInputText = "";
		this.m_sInputBuffer = new StringBuilder();
		m_sInputFilePath = "";
		m_sOutputFile = "";
		m_xmlDecl.Reset();
		m_bOverwrite = false;
		m_bCloseCurrentInput = false;
		m_bExpectContent = false;
		m_wasStarted = false;
		m_bIncludeXMLDeclaration = true;



		m_rewriter.FlushDocument();
		m_xmlWriter.Reset();
	}




	/// <summary>
	/// Feeds the input to the parser. With a stream or file, the parser's document is flushed
	/// first. The text is then read with the ArticleFormatter encoding in 131072-character blocks,
	/// each passed to WriteText. Otherwise the whole input text is written in one call.
	/// </summary>
	public void ProcessInput() 
	{
		// Read from the input stream or the input file, if either is given.
		if((this.m_inputStream != null) || (base.g(this.m_sInputFilePath) > 0))
		{
			try 
			{
				m_rewriter.FlushDocument();
				
				// Under the same test as the outer condition, a file path wins over a set stream.
				// The stream field is replaced by a FileInputStream that is always closed
				// afterwards; a caller's stream is closed only if CloseInputStreamAfterProcess is
				// true.
				if (base.g(this.m_sInputFilePath) > 0)
				{
					m_inputStream = new FileInputStream(m_sInputFilePath);
					m_bCloseCurrentInput = true; 
				}
				else
				{
					m_bCloseCurrentInput = m_bCloseInputStreamAfterProcess;

				}
				System.IO.TextReader ISReader = Platform.CreateReaderWithEncoding(this.m_inputStream, ArticleFormatter.GetEncodingName());
				char[] charArray = new char[131072];
				int bytesRead = 0;
				
				while ((bytesRead = ISReader.Read(charArray, 0, charArray.Length)) > 0)
				{
                    string tempString = new string(charArray, 0, bytesRead);
					m_rewriter.WriteText(tempString);
                    
				}
			} 
			catch (System.IO.IOException ieerr) 
			{
				// An IOException becomes code 305 naming m_sInputFilePath, which is empty when the
				// data came from a stream.
				throw new CodedException(305,"Can't read file \"" + m_sInputFilePath + "\": " + CodedException.GetMessage(ieerr));
			} 
			finally 
			{
				// close input file
				if ((m_bCloseCurrentInput == true) && (m_inputStream != null)) 
				{
					try
					{
						m_inputStream.Close();
					}
					catch(System.IO.IOException)
					{

					}
					// Clearing the field after closing makes the next call fall back to the input
					// file or text instead of a closed stream.
					m_inputStream = null;
				}
			}
		}
		else
		{
			m_rewriter.WriteText(this.m_sInputText);
		}				
	}

	/// <summary>
	/// After CloseOutput, the next write opens the output again and writes the declaration again.
	/// </summary>
	public void CloseOutput() 
	{
		m_xmlWriter.CloseAll();
		m_wasStarted = false;
	}



	/// <summary>
	/// Every write method first opens the output through CheckAndOpenOutputStream, then passes its
	/// data to the writer.
	/// </summary>
	public void WriteAttribute(string value, string tag) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteStartElement(value, tag);
	}

	public void WriteEnd() 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteEndElement();
	}

	public void WriteElement(string tag, string value, string end) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteElementString(tag, value, end);           
	}

	public void WriteText(string tag) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteString(tag);
	}

	public void WriteComment(string tag) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteComment(tag);
	}

	public void WriteProcessingInstruction(string name, string value, string end) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteAttributeString(name, value, end);
	}

	public void WriteCData(string value) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteEvdeFen(value);
	}

	public void WriteEntity(string data) 
	{
		CheckAndOpenOutputStream();
		m_xmlWriter.WriteRaw(data);
	}

	public void WriteRaw(string data) 
	{
		throw new CodedException(702,"Not yet implemented.");
	}

	public void StartDocument() 
	{
		throw new CodedException(702,"Not yet implemented.");
	}

	public void WriteDocType(string data) 
	{
		throw new CodedException(702,"Not yet implemented.");
	}

	public void ProcessText(string path) 
	{
		m_rewriter.LoadFromPath(path);
	}

	public void SetTextProcessing(string xpath) 
	{
		m_rewriter.ApplyXPath(xpath);
	}

	public void SetInputStream(ByteStream stream) 
	{
		this.m_inputStream = stream;
	}

	public void SetOutputStream(ByteStream stream) 
	{
		m_outputStream = stream;
	}


	public bool IsValidName(string docType)
	{        
		return m_rewriter.HasXPathMatch(docType);
	}


	public bool IsBadPrefix(string docType)
	{        
		return m_rewriter.HasNodeAtPath(docType);
	}


	public string EscapeText(string filespace) 
	{
		return m_rewriter.GetAttributeText(filespace);
	}




	public void FlushContent()  
	{
		m_rewriter.CompleteParse();
	}


	
	/// <summary>
	/// property hook.
	/// </summary>
	/// <param name="pPropData">-supports get/put</param>
	/// <returns></returns>
	protected internal override string GetProperty(ConfigRequest pPropData) 
	{
		// Each name reads or writes one parser, writer or local setting. Reads return the value as
		// text, so a bool becomes True or False. Writes, and names with no read branch, fall
		// through to the final empty string; unknown names go to the base.
		if(pPropData.IsNamed("IgnoreBadAttributePrefixes"))
		{		
			if(pPropData.IsRead())
				return m_rewriter.IsIgnoreBadAttributePrefixes() + "";
			else
			{
				m_rewriter.SetIgnoreBadAttributePrefixes(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("IgnoreBadElementPrefixes"))
		{		
			if(pPropData.IsRead())
				return m_rewriter.IsIgnoreBadElementPrefixes() + "";
			else
			{
				m_rewriter.SetIgnoreBadElementPrefixes(pPropData.GetBool());
			}
		}

		else if(pPropData.IsNamed("CacheContent"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsCacheContent() + "";
			else
			{
				m_rewriter.SetCacheContent(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("HTMLComments"))
		{
			return m_rewriter.ReadFeature(pPropData);
		}
		else if(pPropData.IsNamed("ResolveXPathOnSet"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsResolveXPathOnSet() + "";
			else
			{
				m_rewriter.SetResolveXPathOnSet(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("CustomNamespace"))
		{
			if(pPropData.IsRead())
				return "";
			else
			{
				m_rewriter.RegisterNamespaceDeclaration(pPropData.GetRawValue());
			}
		}
		else if(pPropData.IsNamed("PreserveWhitespace"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsPreserveWhitespace() + "";
			else
			{
				m_rewriter.SetPreserveWhitespace(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("ErrorOnEmptyAttr"))
		{
			return m_rewriter.ReadFeature(pPropData);
		}
		else if(pPropData.IsNamed("HasXPath") && !pPropData.IsRead())
		{
			// HasXPath answers only on a write: the raw value is the path tested, and the result
			// comes back as True or False.
			return m_rewriter.HasXPathMatch(pPropData.GetRawValue()) + "";
		}
		else if(pPropData.IsNamed("CheckPendingException"))
		{
			return m_rewriter.ReadFeature(pPropData);  
		}
		else if(pPropData.IsNamed("AllowLeadingDigit"))
		{
			if(pPropData.IsRead()) 
				return m_rewriter.IsAllowLeadingDigit() + "";
			else
			{
				m_rewriter.SetAllowLeadingDigit(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("FlushOnEOL"))
		{
			if(pPropData.IsRead()) 
				return m_rewriter.IsPreserveNewlines() + "";
			else
			{
				m_rewriter.SetPreserveNewlines(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("XContents") && pPropData.IsRead())
		{
			return m_rewriter.GetElementContent();
		}
		
		else if(pPropData.IsNamed("CloseInputStreamAfterProcess"))
		{
			if(pPropData.IsRead())
				return m_bCloseInputStreamAfterProcess + "";
			else
			{
				m_bCloseInputStreamAfterProcess = pPropData.GetBool();
			}
		}
		else if(pPropData.IsNamed("CloseStream") || pPropData.IsNamed("CloseOutputStreamAfterProcess"))
		{
			if(pPropData.IsRead())
				return m_bCloseOutputStreamAfterProcess + "";
			else
			{
				m_bCloseOutputStreamAfterProcess = pPropData.GetBool();
			}
		}
		else if(pPropData.IsNamed("QuoteChar"))
		{
			if(pPropData.IsRead())
				return m_xmlWriter.GetQuoteChar() + "";
			else
			{
				// Only the first character of the raw value is kept; an empty value throws
				// IndexOutOfRangeException.
				m_xmlWriter.SetQuoteChar(pPropData.GetRawValue()[0]);
			}
		}
		else if(pPropData.IsNamed("EOL"))
		{
			if(pPropData.IsRead())
				return m_xmlWriter.GetNewLine()+ "";
			else
			{
				m_xmlWriter.SetNewLine(pPropData.GetRawValue());
			}
		}
		else if(pPropData.IsNamed("IncludeXMLDeclaration"))
		{
			if(pPropData.IsRead())
				return m_bIncludeXMLDeclaration + "";
			else
			{
				m_bIncludeXMLDeclaration = pPropData.GetBool();
			}
		}

		else if(pPropData.IsNamed("Indent"))
		{
			if(pPropData.IsRead())
				return m_xmlWriter.GetIndentString() + "";
			else
			{
				m_xmlWriter.SetIndentString(pPropData.GetRawValue());
			}
		}
		else if(pPropData.IsNamed("ExtraSpaceChars"))
		{
			if(pPropData.IsRead())
				return m_rewriter.GetExtraNameChars() + "";
			else
			{
				m_rewriter.SetExtraNameChars(pPropData.GetRawValue());
			}
		}
		else if(pPropData.IsNamed("ExtraNameChars"))
		{
			if(pPropData.IsRead())
				return m_rewriter.GetExtraNameStartChars() + "";
			else
			{
				m_rewriter.SetExtraNameStartChars(pPropData.GetRawValue());
			}
		}
	
		else if(pPropData.IsNamed("Offset"))
		{
			// Offset is read-only; a write is ignored and returns an empty string.
			if(pPropData.IsRead())
				return m_rewriter.GetPosition() + "";
		}
		else if(pPropData.IsNamed("IncludeElementPrefix"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsPreservePrefixes() + "";
			else
			{
				m_rewriter.SetPreservePrefixes(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("DisableEvalEntityEvent"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsEntityEventDisabled() + "";
			else
			{
				m_rewriter.SetEntityEventDisabled(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("FireAttributeEvent"))
		{
			if(pPropData.IsRead())
				return m_rewriter.IsCallbackMode() + "";
			else
			{
				m_rewriter.SetCallbackMode(pPropData.GetBool());
			}
		}
		else if(pPropData.IsNamed("StringProcessingOptions"))
		{
			if(pPropData.IsRead())
				return m_rewriter.GetStringProcessingMode() + "";
			else
			{
				m_rewriter.SetStringProcessingMode(pPropData.GetInt());
			}
		}
		else if(pPropData.IsNamed("RawText") && pPropData.IsRead())
		{
			return m_rewriter.GetTokenText();
		}
		else if(pPropData.IsNamed("RemoveElement") && pPropData.IsRead())
		{
			// These two names act on a read: RemoveElement calls NavigateUp(true) and
			// RemoveChildren calls NavigateUp(false), and both return an empty string.
			m_rewriter.NavigateUp(true);
		}
		else if(pPropData.IsNamed("RemoveChildren") && pPropData.IsRead())
		{
			m_rewriter.NavigateUp(false);
		}

		else
		{
			return base.GetProperty(pPropData);
		}


		return "";
	}
	


	/// <summary>
	/// Sets up the output once per run. It refuses an existing output file unless Overwrite is on,
	/// then hands the writer the path, a ByteStream2 around the output stream or null, and the
	/// close flag, and writes the declaration. Because m_wasStarted is set last, a throw here
	/// leaves it false, and the next write tries again.
	/// </summary>
	private void CheckAndOpenOutputStream() 
	{
		if(!m_wasStarted) 
		{
			if(base.g(m_sOutputFile) > 0) 
			{
				FileHandle fileCheck = new FileHandle(m_sOutputFile);
				if ((!m_bOverwrite) && fileCheck.Exists()) 
				{
					throw new CodedException(304,"OutputFile already exists and Overwrite is False.");

				}
			}

			m_xmlWriter.SetOutputPath(m_sOutputFile);
			m_xmlWriter.SetTargetStream(m_outputStream == null ? null : new ByteStream2(m_outputStream));
			m_xmlWriter.SetCloseStream(m_bCloseOutputStreamAfterProcess);


			// do the xml decl...
			if ((!m_xmlDecl.HasNoVersion()) && m_bIncludeXMLDeclaration)
			{ 
				// The declaration is written only when the version is non-empty and
				// IncludeXMLDeclaration is true; the writer gets whether an encoding is set, not
				// the encoding text.
				m_xmlWriter.WriteDeclaration(m_xmlDecl.GetVersion(), !StringUtil2.IsNullOrEmpty(m_xmlDecl.GetEncoding()), m_xmlDecl.GetStandalone());
			}

			m_wasStarted = true;
		}	
	}

	


	/// <summary>
	/// Each callback is forwarded when an IProcessorEvents sink was given to the constructor.
	/// ForwardWarning goes to OnRecoverableError and NotifyDocType to OnProcessorDocType.
	/// </summary>
	public void OnText(string name) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnText(name);
	}
	public void OnPrefixDeclared(string name, string value) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnPrefixDeclared(name, value);
	}
	public void OnPrefixEnd(string name) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnPrefixEnd(name);
	}
	public void OnAttributeValue(string text) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnAttributeValue(text);
	}
	public void OnEntityReference(string name, string[] values) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnEntityReference(name, values);
	}
	public void OnStartElement(string name, string tag, string value, bool flag) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnStartElement(name, tag, value, flag);
	}
	public void OnEndElement(string name, string tag, string value, bool flag) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnEndElement(name, tag, value, flag);
	}
	public void OnDocType(string comment) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnDocType(comment);
	}
	public void OnComment(string data) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnComment(data);
	}
	public void OnMarkupDeclaration(string name, string value) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnMarkupDeclaration(name, value);
	}
	public void OnWhitespace(string data) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnWhitespace(data);
	}
	public override void ForwardWarning(int code, string text) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnRecoverableError(code, text);
	}
	public void NotifyDocType(string docType) 
	{
		if (m_rewriteLifecycleSink != null)
			m_rewriteLifecycleSink.OnProcessorDocType(docType);
	}

}

/// <summary>
/// Attribute with name, value, prefix and raw value.
/// </summary>
internal sealed class XmlAttribute2 : CloneableBase
{
	internal string name;
	internal string value;
	internal string prefix;
	/// <summary>
	/// Raw value text, written out by ToString and TreeFileWriter; value is kept in its own field.
	/// </summary>
	internal string rawValue;

	public XmlAttribute2(string name, string value, string prefix, string rawValue)
	{
		this.name = name;
		this.value = value;
		this.prefix = prefix;
		this.rawValue = rawValue;
	}

	/// <summary>
	/// Every field starts empty, so the string methods below need no null checks for an attribute
	/// built this way.
	/// </summary>
	public XmlAttribute2()
	{
		name = "";
		value = "";
		prefix = "";
		rawValue = "";
	}

	public string GetLocalName()
	{
		return name;
	}

	public string GetValue()
	{
		return value;
	}

	public void SetValue(string newValue)
	{
		value = newValue;
	}

	public string GetPrefix()
	{
		return prefix;
	}

	public string GetRawValue()
	{
		return rawValue;
	}

	/// <summary>
	/// A name with a colon after its first character is compared with prefix:name; any other name
	/// is compared with the local name alone. For prefix x and name id, "x:id" and "id" match,
	/// while "y:id" and ":id" do not.
	/// </summary>
	public bool MatchesName(string fullName)
	{
		if (fullName.IndexOf(":") > 0)
		{
			return fullName.Equals(prefix + ":" + name);
		}
		else
		{
			return fullName.Equals(name);
		}
	}


	/// <summary>
	/// A string is matched as a name. Another XmlAttribute2 is equal when value and local name
	/// match, so prefix and raw value are ignored. Anything else uses the base comparison.
	/// </summary>
	public override bool Equals(object obj)
	{
		if(obj is string)
		{
			return MatchesName((string)obj);
		}
		else
 		if (obj is XmlAttribute2)
		{
			XmlAttribute2 cmp = (XmlAttribute2)obj;
			return (value.Equals(cmp.value) && name.Equals(cmp.name));
		}
		return base.Equals(obj);
	}
		
	/// <summary>
	/// The hash comes from the value and local name, the fields that Equals compares.
	/// </summary>
	public override int GetHashCode()
	{
		return (value == null ? 0 : value.GetHashCode()) ^ (name == null ? 0 : name.GetHashCode());
	}

	public override string ToString()
	{
		TextBuffer2 q = new TextBuffer2();
		if (prefix.Length > 0)
		{
			q.Append(prefix + ":");
		}
		// A single quote is used when the raw value holds a double quote: prefix x, name a and raw
		// value 1"2 give x:a='1"2'.
		char rv = rawValue.IndexOf("\"") >= 0 ? '\'' : '"';
		
		q.Append(name + "=" + rv + rawValue + rv);
		return q.ToString();
	}

	/// <summary>
	/// returns shallow clone
	/// </summary>
	public override object Clone()
	{
		return this.MemberwiseClone();
	}
}

/// <summary>
/// Writes parsed document trees to a binary file
/// </summary>
internal sealed class TreeFileWriter
{
	/// <summary>
	/// Every saved file starts with these two bytes; TreeFileReader.VerifySignature checks the same
	/// values, 7 and 2.
	/// </summary>
	public const byte SignatureByte1 = 7;
	public const byte SignatureByte2 = 2;

	/// <summary>
	/// Creates or truncates the file, writes the signature and then the tree from the parser's
	/// DocumentRoot. Any exception is rethrown as a CodedException. The stream is closed in every
	/// case, and an IOException on close is ignored.
	/// </summary>
	public void SaveToFile(XmlMarkupParser p, string fn)
	{
		ByteStream k = null;
		try
		{
			k = FileHandle.OpenByteStream(fn, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			WriteSignature(k);
			XmlNode2 rod = p.DocumentRoot;
			
			WriteNode(k, rod);								
		}
		catch(Exception e)
		{
			throw new CodedException(e);
		}
		finally
		{
			if(k != null)
			{
				try
				{
					k.Close();
				}
				catch(System.IO.IOException)
				{
				}
			}
		}
	}


	public void SaveToStream(XmlMarkupParser p, ByteStream sFile)
	{
	}


	private void WriteSignature(ByteStream InputWriter)
	{
		byte [] cb = { SignatureByte1, SignatureByte2 };
		InputWriter.Write(cb,0,cb.Length);
	}


	/// <summary>
	/// Writes one node depth first: tag, value and text strings, then the count and entries of its
	/// namespaces list as attributes, then the child count and each child. TreeFileReader reads the
	/// same order, so the count from GetChildTotal must equal the number of siblings walked here.
	/// </summary>
	private void WriteNode(ByteStream InputWriter, XmlNode2 rod)
	{		
		WriteString(InputWriter, rod.GetName()); // tag
		WriteString(InputWriter, rod.GetValue()); // text
		WriteString(InputWriter, rod.text.ToString());
		WriteInt(InputWriter, rod.namespaces.Size());

		// write attribs
		for(int i = 0; i < rod.namespaces.Size(); i ++)
		{
			XmlAttribute2 tempAttr = (XmlAttribute2) rod.namespaces.Get(i);
			WriteAttribute(InputWriter, tempAttr);
		}

		WriteInt(InputWriter, rod.GetChildTotal());
		XmlNode2 mychild = rod.GetFirstChild();
		while(mychild != null)
		{
			WriteNode(InputWriter, mychild);
			mychild = mychild.GetNextSibling();
		}	
	}


	private void WriteAttribute(ByteStream InputWriter, XmlAttribute2 info)
	{
		string prefix = info.GetPrefix();
		// A non-empty prefix is joined to the local name with a colon, which the reader splits
		// again at the first colon.
		if(prefix != null && prefix.Length > 0)
		{
			WriteString(InputWriter, prefix + ":" + info.GetLocalName());
		}
		else
		{
			WriteString(InputWriter, info.GetLocalName());
		}
		WriteString(InputWriter, info.GetValue());
		WriteString(InputWriter, info.GetRawValue());
	}


	private void WriteString(ByteStream InputWriter, string text)
	{
		// Null and empty strings both write length 0, so a null string is read back as empty.
		if(text == null || text.Length == 0)
		{
			WriteInt(InputWriter, 0);
			return;
		}

		// The prefix holds the byte count; the reader reads that many bytes.
		byte [] mab = StringUtil2.GetLatin1Bytes(text);
		WriteInt(InputWriter, mab.Length);
		InputWriter.Write(mab,0,mab.Length);
	}


	private void WriteInt(ByteStream InputWriter, int num)
	{
		// The reader takes these bytes back as IntegerSize bytes through StringUtil2.GetInt.
		byte [] s = StringUtil2.ToBigEndian(num);
		InputWriter.Write(s,0,s.Length);
	}


}


/// <summary>
/// Reads parsed document trees from a binary file
/// </summary>
internal sealed class TreeFileReader 
{
	internal const int IntegerSize = 4;

	/// <summary>
	/// Reused by every ReadInt call on this reader.
	/// </summary>
	private byte[] intBuffer = new byte[4];
	/// <summary>
	/// Prefix and namespace pairs registered while reading. Entries are only ever added, so they
	/// gather across loads with the same reader, and every node is built with this list.
	/// </summary>
	private ObjectList m_tribs = new ObjectList();

	/// <summary>
	/// Open errors are wrapped in CodedException. The stream then goes to LoadFromStream with close
	/// set, so it is closed after loading.
	/// </summary>
	public void LoadFromFile(XmlMarkupParser p, string fn)
	{
		ByteStream k = null;
		try
		{
			k = FileHandle.OpenByteStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read);
			
		}
		catch(Exception e)
		{
			throw new CodedException(e);
		}

        LoadFromStream(p,k,true);
    }

    /// <summary>
    /// The signature is checked before the parser is touched, so a bad file leaves the current
    /// document as it was. Only then is the document finished, DOM building switched on and the new
    /// root stored. Errors are wrapped in CodedException, and the stream is closed only when close
    /// is true.
    /// </summary>
    public void LoadFromStream(XmlMarkupParser p,ByteStream inStream,bool close)
    {
		try
		{
			VerifySignature(inStream);

			p.FinishDocument();
			p.SetBuildDom(true);
			p.DocumentRoot = this.ReadNode(inStream,p, null);
		}
		catch(Exception e)
		{
			throw new CodedException(e);
		}
		finally
		{
			if(close && inStream != null)
			{
				try
				{
					inStream.Close();
				}
				catch(System.IO.IOException)
				{
				}
			}
		}
	}
	

	private void VerifySignature(ByteStream InputReader)
	{
		byte [] xp = new byte[2];
		
		// A single read must return both bytes; a short file or a short read fails the check.
		bool bConfirm = (InputReader.ReadOrMinusOne(xp, 0, xp.Length) == xp.Length);
		if(bConfirm)
		{
			bConfirm =  xp[0] == 7 && xp[1] == 2;
		}	
		if(!bConfirm)
		{
			throw new CodedException(204,"Invalid signature found in file");
		}
	}


	/// <summary>
	/// Rebuilds the tree with two explicit stacks instead of recursion: nodes holds the open nodes,
	/// and counts holds how many children each still needs. For a root with leaf children A and B,
	/// the root is read with count 2. A is read with count 0, popped and appended to the root, and
	/// B likewise. The root's count then reaches 0, and with no parent left the root is returned.
	/// </summary>
	private XmlNode2 ReadNode(ByteStream InputReader, XmlMarkupParser p, XmlNode2 parent)
	{
		System.Collections.Generic.Stack<XmlNode2> nodes = new System.Collections.Generic.Stack<XmlNode2>();
		System.Collections.Generic.Stack<int> counts = new System.Collections.Generic.Stack<int>();

		nodes.Push(this.ReadNodeHeader(InputReader, p, parent));
		counts.Push(this.ReadCount(InputReader));

		while(true)
		{
			int left = counts.Pop();
			if(left > 0)
			{
				counts.Push(left - 1);
				// Each child is read as soon as its parent's count is lowered, matching the
				// writer's depth-first order.
				XmlNode2 child = this.ReadNodeHeader(InputReader, p, nodes.Peek());
				nodes.Push(child);
				counts.Push(this.ReadCount(InputReader));
			}
			else
			{
				XmlNode2 done = nodes.Pop();
				if(nodes.Count == 0)
				{
					return done;
				}
				nodes.Peek().AppendChild(done);
			}
		}
	}

	private XmlNode2 ReadNodeHeader(ByteStream InputReader, XmlMarkupParser p, XmlNode2 parent)
	{
		string tag = this.ReadString(InputReader);
		string text = this.ReadString(InputReader);
		ElementInfo tribute = this.CreateElementInfo(p, tag, text);

		// The third string is the node text, appended to the new node's text after construction.
		string argh = this.ReadString(InputReader);
		
		ObjectList wxa = this.ReadAttributes(InputReader, p);
		XmlNode2 op = new XmlNode2(parent, tribute, wxa, m_tribs, 0, 0);
		op.text += argh;
		return op;
	}

	private int ReadCount(ByteStream InputReader)
	{
		int count = this.ReadInt(InputReader);
		// A negative count stops the load with code 204.
		if(count < 0)
		{
			throw new CodedException(204,"Invalid count found in file");
		}
		return count;
	}

	private ObjectList ReadAttributes(ByteStream InputReader, XmlMarkupParser p)
	{
		int size =  this.ReadCount(InputReader);
		ObjectList tempAttrs = new ObjectList();
		for(int i = 0; i < size; i ++)
		{
			tempAttrs.Add(ReadAttribute(InputReader, p));
		}		
		return tempAttrs;
	}


	private XmlAttribute2 ReadAttribute(ByteStream InputReader, XmlMarkupParser p)
	{
		string tag = this.ReadString(InputReader);
		string text = this.ReadString(InputReader);
		ElementInfo tribute = this.CreateElementInfo(p, tag, text);
		string trd = this.ReadString(InputReader);
		return new XmlAttribute2(tribute.LocalName, tribute.NamespaceUri, tribute.Prefix, trd);
	}


	private string ReadString(ByteStream InputReader)
	{
		int blockSize = ReadInt(InputReader);
		if(blockSize == 0)
		{
			return "";
		}    
		if(blockSize < 0)
		{
			throw new CodedException(204,"Invalid string length found in file");
		}
		// The buffer is at most 8192 bytes, so a large length does not allocate it all at once;
		// 20000 bytes are read as 8192, 8192 and 3616. If the stream ends early, the string is
		// built from the bytes read so far.
		byte [] chunk = new byte[Math.Min(blockSize, 8192)];
		MemoryStream collected = new MemoryStream();
		int remaining = blockSize;
		while(remaining > 0)
		{
			int n = InputReader.ReadOrMinusOne(chunk, 0, Math.Min(remaining, chunk.Length));
			if(n <= 0)
			{
				break;
			}
			collected.Write(chunk, 0, n);
			remaining -= n;
		}
		byte [] buffer = collected.ToArray();
		return StringUtil2.ToLatin1String(buffer,0,buffer.Length);
	}


	private ElementInfo CreateElementInfo(XmlMarkupParser p, string fulltag, string fulltext)
	{
		string tag = fulltag;
		// Only a colon after the first character splits the name: "x:item" gives prefix x and tag
		// item, while ":item" keeps no prefix.
		int ix = fulltag.IndexOf(':');
		string pre = "";
		if(ix > 0)
		{                              
			pre = StringUtil2.Substring(fulltag, 0, ix);
			tag = StringUtil2.Substring(fulltag, ix+1);            
		}		
		RegisterNamespace(pre,fulltext);		

		return new ElementInfo(pre,tag,fulltext, fulltag);
	}



	/// <summary>
	/// Adds the pair only when no stored entry matches both name and value, so repeated prefixes do
	/// not grow the list.
	/// </summary>
	private void RegisterNamespace(string prefix, string uri)
	{
		for(int i = 0; i < m_tribs.Size(); i ++)
		{
			XmlAttribute trib = (XmlAttribute)m_tribs.Get(i);
			if(prefix.Equals(trib.GetName()) && uri.Equals(trib.GetValue()))
				return;
		}
		m_tribs.Add(new XmlAttribute(uri, prefix));
	}

	private int ReadInt(ByteStream InputReader)
	{
		int total = 0;
		// Loops until all IntegerSize bytes are in, since one read may return fewer; end of stream
		// throws 204.
		while(total < IntegerSize)
		{
			int n = InputReader.ReadOrMinusOne(intBuffer, total, IntegerSize - total);
			if(n <= 0)
			{
				throw new CodedException(204,"Unexpected end of file");
			}
			total += n;
		}
		return StringUtil2.GetInt(intBuffer, 0, IntegerSize);
	}    




}

/// <summary>
/// respresents xml document header
/// </summary>
internal sealed class XmlDeclaration : CloneableBase 
{
	/// <summary>
	/// Defaults are version 1.0, encoding utf-8 and standalone true; Reset restores them.
	/// </summary>
	private string m_version = "1.0";
	private string m_encoding =  "utf-8";
	private bool m_standalone = true;
	
	public XmlDeclaration() 
	{
	}

	public XmlDeclaration(string v, string e, bool s) 
	{
		m_version = v;
		m_encoding = e;
		m_standalone = s;
	}


	public void Reset() 
	{
		m_version = "1.0";
		m_encoding =  "utf-8";
		m_standalone = true;
	}


	public string GetVersion() 
	{
		return m_version;
	}

	/// <summary>
	/// Null becomes empty. An empty version makes HasNoVersion true, and StreamProcessor then
	/// writes no declaration.
	/// </summary>
	public void SetVersion(string newVal) 
	{
		m_version = newVal == null ? "" : newVal;
	}


	public string GetEncoding() 
	{
		return m_encoding;
	}

	public void SetEncoding(string newVal) 
	{
		m_encoding = newVal == null ? "" : newVal;
	}


	public bool GetStandalone() 
	{
		return m_standalone;
	}

	public void SetStandalone(bool newVal) 
	{
		m_standalone = newVal;
	}


	public bool HasNoVersion() 
	{
		return m_version.Length <= 0;
	}

	
    override public Object Clone()
    {
       return this.MemberwiseClone();
    }


}




}
