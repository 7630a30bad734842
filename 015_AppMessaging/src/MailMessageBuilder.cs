/*
 * Builds a MIME mail message from a plain-text body, an HTML body, inline images, linked resources
 * and attachments, then sends it through the base transfer class. HTML arrives by SetSourceHtml,
 * SetInputStream or SetSourceFilePath, and each of these reparses everything: the text is either
 * copied into htmlBody or fed to an XmlMarkupParser whose callbacks rebuild the HTML, derive plain
 * text and register cid references. Send goes through RunAction, which serializes actions with a
 * lock, composes with BuildMessage unless already composed, and always resets the composed flag,
 * temporary file and busy state afterwards.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>This class represents an SMTP message.</summary>
	internal sealed class MailMessageBuilder : HtmlParserBase, IHtmlEventSink
	{
		/// <summary>
		/// Zero while idle. RunAction sets it under the lock and resets it to zero in its finally
		/// block; a nonzero value makes a second Send throw code 166.
		/// </summary>
		private int currentAction;

		/// <summary>
		/// When true, BuildMessage copies each attachment's name into its file name just before
		/// placing it as a part.
		/// </summary>
		private bool overrideFilename;

		/// <summary>
		/// Decides in ParseSource whether source characters go through the markup parser (true) or
		/// are appended to htmlBody unchanged (false, the default).
		/// </summary>
		private bool parseHtml;

		/// <summary>
		/// True between PRE start and end tags; OnText then keeps whitespace in the text body
		/// instead of collapsing it.
		/// </summary>
		private bool inPre;

		/// <summary>
		/// Set only when BuildMessage finishes, so RunAction skips rebuilding; RunAction clears it
		/// after every send attempt.
		/// </summary>
		private bool composed;

		/// <summary>
		/// Created by BuildMessage when useTempFile is on, then deleted and set to null by
		/// RunAction after sending.
		/// </summary>
		protected internal FileHandle tempFile;

		/// <summary>
		/// Filled by SetTextBody or, while parsing HTML, by the parser callbacks; ParseSource
		/// empties it first.
		/// </summary>
		private TextBuffer2 textBody;

		private TextBuffer2 htmlBody;

		private ByteStream inputStream;

		private XmlMarkupParser parser;

		private HtmlParserSink sink;

		private bool useTempFile = true;

		/// <summary>
		/// Taken from a BASE element's HREF during parsing; CombineUrl prefixes it to later
		/// relative image and resource references and it also marks them remote when it contains
		/// "://".
		/// </summary>
		private string baseUrl = "";

		/// <summary>
		/// Images referenced by local IMG SRC or image BODY BACKGROUND values; each entry becomes
		/// one part following the body part.
		/// </summary>
		private ObjectList inlineImages = new ObjectList();

		/// <summary>
		/// Entries from local LINK HREF values and non-image BODY BACKGROUND values; each becomes a
		/// file part after the attachments.
		/// </summary>
		private ObjectList resources = new ObjectList();

		private ObjectList attachments = new ObjectList();

		/// <summary>
		/// Body text of the multipart object last written by BuildMessage; GetMessageText appends
		/// it to the base text, and it stays empty for plain-text-only messages.
		/// </summary>
		private string composedHeaders = "";

		private string currentDirectory = "";

		private string sourceFilePath = "";

		private string sourceHtml = "";

		private string tempFilePath = "";

		/// <summary>
		/// Passed to SetPartKind for both parts of the text/HTML alternative; exposed as the
		/// MessageTextEncoding property.
		/// </summary>
		private int textEncoding = 1;

		/// <summary>
		/// When nonempty, replaces the multipart/related or multipart/mixed type BuildMessage would
		/// otherwise choose for the outer message.
		/// </summary>
		private string outerContentType = "";

		/// <summary>
		/// The host becomes the callback sink only if it implements HtmlParserSink; otherwise the
		/// forwarding callbacks do nothing until SetHost supplies one.
		/// </summary>
		public MailMessageBuilder(object host, object context) : base(host, context)
		{
			if (host is HtmlParserSink)
			{
				sink = (HtmlParserSink)host;
			}
			Initialize();
		}

		/// <summary>Resets the state of the class before Compose is called again.</summary>
		public override void Reset()
		{
			Initialize();
		}

		/// <summary>
		/// Shared by the constructor and Reset. Lists and buffers are replaced with new objects
		/// rather than cleared, and a new parser is created with HTML comments enabled.
		/// </summary>
		private void Initialize()
		{
			currentAction = 0;
			useTempFile = true;
			overrideFilename = false;
			parseHtml = false;
			inPre = false;
			composed = false;
			baseUrl = "";
			inlineImages = new ObjectList();
			resources = new ObjectList();
			attachments = new ObjectList();
			tempFile = null;
			textBody = null;
			htmlBody = null;
			composedHeaders = "";
			currentDirectory = "";
			sourceFilePath = "";
			sourceHtml = "";
			tempFilePath = "";
			textEncoding = 1;
			outerContentType = "";
			inputStream = null;
			parser = null;
			textBody = new TextBuffer2();
			htmlBody = new TextBuffer2();
			parser = new XmlMarkupParser(this, ((AuthenticatorSettings)this).a);
			parser.L("HTMLComments=true");
		}

		/// <summary>Releases unmanaged system resources.</summary>
		public override void Dispose(bool disposing)
		{
			if (parser != null)
			{
				parser.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>Sets the object containing callback methods.</summary>
		public override void SetHost(object host)
		{
			if (host is HtmlParserSink)
			{
				sink = (HtmlParserSink)host;
			}
			base.SetHost(host);
		}

		/// <summary>Composes the message in MIME format and hands it on.</summary>
		/// <exception cref="Exception"> This event is thrown when there is an error, usually due to setting a property incorrectly.
		///  The exception contains information about why the exception was thrown.</exception>
		public override void Send()
		{
			// Action 1 is the only value that reaches RunAction's busy check, composition and
			// send.
			RunAction(1);
		}

		public void Cancel()
		{
			// Action 0 returns from RunAction before the lock, so it runs even while a send is in
			// progress and never changes currentAction.
			RunAction(0);
		}

		public int GetCurrentAction()
		{
			return currentAction;
		}

		public override string GetMessageText()
		{
			return base.GetMessageText() + composedHeaders;
		}

		/// <summary>Gets the path of the temporary file used while composing.</summary>
		public string GetTempFilePath()
		{
			return tempFilePath;
		}

		public void SetTempFilePath(string path)
		{
			tempFilePath = StringUtil2.Normalize(path);
		}

		public string GetOuterContentType()
		{
			return outerContentType;
		}

		public void SetOuterContentType(string contentType)
		{
			outerContentType = contentType;
		}

		/// <summary>Determines whether or not the message is composed using a temporary file.</summary>
		/// <remarks>
		/// <para>By default, the message is composed using a temporary file. Composing the message may require a significant amount
		/// of memory to construct and concatenate. Using a file eliminates the need for use of memory, but causes slower performance due to the file access.</para>
		/// </remarks>
		public bool GetUseTempFile()
		{
			return useTempFile;
		}

		public void SetUseTempFile(bool value)
		{
			useTempFile = value;
		}

		protected internal bool ShouldUseTempFile()
		{
			return useTempFile;
		}

		/// <summary>
		/// Writes the MIME structure to a temporary file or a memory stream and passes the result
		/// on. Three layouts exist: plain text only, a multipart/alternative of text and HTML, or
		/// an outer multipart with the body at index 0 followed by inline images, attachments and
		/// resources in that order.
		/// </summary>
		protected internal void BuildMessage()
		{
			ByteStream output = null;
			try
			{
				if (ShouldUseTempFile())
				{
					tempFile = FileHandle.FromPath(tempFilePath);
					try
					{
						output = new BufferedOutput(new FileOutputStream(tempFile));
					}
					catch (IOException)
					{
						// Only IOException is translated to code 306; other exceptions from
						// opening the file propagate unchanged.
						throw new CodedException(306, "Error creating temporary file.");
					}
				}
				else
				{
					output = new MemoryOutputStream();
				}
				MultipartMessage alternative = null;
				MultipartMessage message = new MultipartMessage(null, ((AuthenticatorSettings)this).a);
				// One body part plus one per extra item. For example, two inline images, one
				// attachment and no resources give num = 4: part 0 for the body and parts 1 to 3
				// for the rest.
				int num = 1 + inlineImages.Size() + attachments.Size() + resources.Size();
				// Without HTML or extra parts no MIME parts are built; only the text body and the
				// current message text are passed on.
				if (num == 1 && htmlBody.Length == 0)
				{
					Pq(textBody.ToString());
					Pu(GetMessageText());
				}
				else
				{
					message.L("MaxParts=" + num + 3);
					// The part list is cleared and refilled with exactly num empty parts so every
					// index set below exists before use.
					message.GetParts().Clear();
					for (int i = 0; i < num; i++)
					{
						message.GetParts().Add(new MimePart());
					}
					// With HTML, index 0 of the alternative holds the text and index 1 the HTML,
					// both labelled with the formatter's charset when it has one.
					if (htmlBody.Length > 0)
					{
						alternative = new MultipartMessage(null, ((AuthenticatorSettings)this).a);
						alternative.GetParts().Add(new MimePart());
						alternative.GetParts().Add(new MimePart());
						alternative.XX(((AuthenticatorSettings)this).O());
						alternative.SetContentType("multipart/alternative");
						alternative.SetPartBodyBytes(0, ArticleFormatter.GetBytes(textBody.ToString()));
						alternative.SetPartContentType(0, "text/plain");
						alternative.SetPartKind(0, textEncoding);
						alternative.SetPartBodyBytes(1, ArticleFormatter.GetBytes(htmlBody.ToString()));
						alternative.SetPartKind(1, textEncoding);
						alternative.SetPartContentType(1, "text/html");
						string text = ArticleFormatter.GetEncodingName();
						if (text.Length > 0)
						{
							alternative.SetPartContentEncoding(0, "charset=\"" + text + "\"");
							alternative.SetPartContentEncoding(1, "charset=\"" + text + "\"");
						}
						// When extra parts follow, the serialized alternative becomes part 0 of
						// the outer message; otherwise the alternative is the whole message and is
						// written to the output directly.
						if (num > 1)
						{
							alternative.WriteToBytes();
							message.SetPartBodyBytes(0, alternative.GetPartBytes());
							message.SetPartKind(0, 4);
							message.SetPartBodyText(0, alternative.GetBodyText());
						}
						else
						{
							alternative.WriteToStream(output);
							composedHeaders = alternative.GetBodyText();
							Pq("\r\nThis is a message encoded in MIME format.\r\n\r\n");
							// The cast reaches the TransferConnection member rather than this
							// class's SetSourceFilePath, which would reparse the HTML source; the
							// base then sends from the temporary file's absolute path.
							if (ShouldUseTempFile())
							{
								((TransferConnection)this).SetSourceFilePath(tempFile.GetAbsolutePath());
							}
						}
					}
					else if (num > 1)
					{
						// No HTML but extra parts: part 0 carries the plain text, with the
						// formatter's charset when one is set; a missing textBody gives empty
						// bytes.
						if (ArticleFormatter.GetEncodingName().Length != 0)
						{
							message.SetPartKind(0, 0);
							message.SetPartContentEncoding(0, "charset=\"" + ArticleFormatter.GetEncodingName() + "\"");
						}
						else
						{
							message.SetPartKind(0, 1);
						}
						message.SetPartContentType(0, "text/plain");
						message.SetPartBodyBytes(0, ((textBody != null) ? ArticleFormatter.GetBytes(textBody.ToString()) : AuthenticatorSettings.EmptyBytes));
					}
					else
					{
						Pq(textBody.ToString());
					}
					// An explicit outerContentType wins, then multipart/related when any inline
					// image exists, otherwise multipart/mixed.
					if (num > 1)
					{
						if (outerContentType.Length > 0)
						{
							message.SetContentType(outerContentType);
						}
						else if (inlineImages.Size() > 0)
						{
							message.SetContentType("multipart/related");
						}
						else
						{
							message.SetContentType("multipart/mixed");
						}
						// Each later part takes the next index from partIndex, so the order of the
						// three loops fixes the part order.
						int partIndex = 1;
						for (int j = 0; j < inlineImages.Size(); j++)
						{
							string text2 = GetInlineImage(j).p();
							text2 = ResolvePath(text2);
							byte[] array = GetInlineImage(j).F();
							// An image holding its own bytes is embedded from memory; otherwise
							// its path, resolved against currentDirectory, must exist or code 303
							// is thrown.
							if (array != null && array.Length != 0)
							{
								message.SetPartBodyBytes(partIndex, ((InlineImage)inlineImages.Get(j)).F());
								message.SetPartContentType(partIndex, "image/bmp");
							}
							else
							{
								EnsureFileExists(text2);
								message.SetPartFilePath(partIndex, text2);
							}
							string text3 = GetInlineImage(j).B();
							message.SetPartName(partIndex, "<" + text3 + ">");
							message.SetPartContentId(partIndex, "inline");
							partIndex++;
						}
						// Each AttachmentPart object is put into the part list as it is, replacing
						// the empty placeholder at that index.
						for (int k = 0; k < GetAttachmentCount(); k++)
						{
							ObjectList parts = message.GetParts();
							AttachmentPart attachment = (AttachmentPart)attachments.Get(k);
							if (overrideFilename)
							{
								attachment.SetFileName(attachment.GetName());
							}
							parts.Put(attachment, partIndex);
							partIndex++;
						}
						for (int index = 0; index < resources.Size(); index++)
						{
							// The content id is looked up with the stored, unresolved name because
							// the resource list is keyed on it; only afterwards is the path
							// resolved and checked for existence.
							string text4 = GetResourceFileName(index);
							string text5 = GetResourceContentId(index, text4);
							text4 = ResolvePath(text4);
							EnsureFileExists(text4);
							message.SetPartFilePath(partIndex, text4);
							message.SetPartName(partIndex, "<" + text5 + ">");
							message.SetPartKind(partIndex, 2);
							string text6 = "";
							// The extension starts at the last dot and the .css comparison is
							// case-sensitive, so "style.css" gets text/css while "STYLE.CSS" falls
							// back to the resource's stored content type.
							if (text4.LastIndexOf(".") >= 0)
							{
								text6 = StringUtil2.Substring(text4, text4.LastIndexOf("."));
							}
							if (text6.Equals(".css"))
							{
								message.SetPartKind(partIndex, 1);
								message.SetPartContentType(partIndex, "text/css");
							}
							else
							{
								message.SetPartKind(partIndex, 2);
								message.SetPartContentType(partIndex, GetResourceContentType(index));
							}
							partIndex++;
						}
						// composedHeaders keeps the outer message's body text for GetMessageText.
						message.WriteToStream(output);
						composedHeaders = message.GetBodyText();
						Pq("\r\nThis is a message encoded in MIME format.\r\n\r\n");
						if (ShouldUseTempFile())
						{
							((TransferConnection)this).SetSourceFilePath(tempFile.GetAbsolutePath());
						}
					}
				}
				// In memory mode the written bytes are converted with ToLatin1String and appended
				// to hM(); in file mode the base reads the temporary file instead.
				if (!ShouldUseTempFile())
				{
					Pq(hM() + StringUtil2.ToLatin1String(((MemoryOutputStream)output).ToArray()));
				}
				// Reached only if every step above succeeded; an exception leaves composed false
				// so the next Send rebuilds.
				composed = true;
			}
			finally
			{
				if (output != null)
				{
					try
					{
						// Close failures are ignored so they cannot replace an exception already
						// thrown from the try block.
						output.Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// The busy check and the assignment of currentAction share one lock, so two concurrent
		/// Send calls cannot both pass; any action other than 0 or 1 does nothing.
		/// </summary>
		private void RunAction(int action)
		{
			if (action == 0)
			{
				TV();
				return;
			}
			if (action != 1)
			{
				return;
			}
			lock (((AuthenticatorSettings)this).a)
			{
				if (currentAction != 0)
				{
					throw new CodedException(166, "Busy performing current action.");
				}
				hh();
				currentAction = action;
			}
			try
			{
				// A message already composed is sent as it is without rebuilding.
				if (!composed)
				{
					BuildMessage();
				}
				PW(3);
			}
			finally
			{
				// Cleanup runs whether sending succeeded or threw, leaving the builder idle,
				// uncomposed and without a temporary file for the next Send.
				composed = false;
				if (tempFile != null)
				{
					try
					{
						tempFile.Delete();
					}
					catch (Exception)
					{
						// A failed delete is wrapped as code 304 and passed to y instead of being
						// thrown from this finally block.
						y(new CodedException(304, "Could not delete temporary file \"" + tempFile.GetFileName() + "\"."));
					}
					tempFile = null;
				}
				lock (((AuthenticatorSettings)this).a)
				{
					currentAction = 0;
					Oa();
					((AuthenticatorSettings)this).y();
				}
			}
		}

		/// <summary>Resets all non-configuration parameters of this object to their initial values.</summary>
		protected internal override void ClearAll()
		{
			// Only attachments are cleared here; inline images and resources remain until the next
			// parse, and composedHeaders is emptied after the base clear.
			if (attachments != null)
			{
				attachments.Clear();
			}
			base.ClearAll();
			composedHeaders = "";
		}

		/// <summary>
		/// Reads return the value as a string; writes apply GetRawValue, GetBool or GetInt and
		/// return an empty string. Names not handled here go to the base class.
		/// </summary>
		protected internal override string AccessProperty(ConfigRequest request)
		{
			if (request.IsNamed("CurrentDirectory"))
			{
				if (request.IsRead())
				{
					return GetCurrentDirectory();
				}
				SetCurrentDirectory(request.GetRawValue());
			}
			else if (request.IsNamed("TempFilePath"))
			{
				if (request.IsRead())
				{
					return GetTempFilePath();
				}
				SetTempFilePath(request.GetRawValue());
			}
			else if (request.IsNamed("OuterMimeContentType"))
			{
				if (request.IsRead())
				{
					return GetOuterContentType();
				}
				SetOuterContentType(request.GetRawValue());
			}
			else if (request.IsNamed("OverrideFilename"))
			{
				if (request.IsRead())
				{
					return GetOverrideFilename().ToString() ?? "";
				}
				SetOverrideFilename(request.GetBool());
			}
			else if (request.IsNamed("AttachmentType"))
			{
				// AttachmentType and AttachmentEncoding use attachments.Get directly, without
				// EnsureAttachment, so no range check or placeholder creation happens for the
				// index.
				int num = request.GetIndex();
				if (request.IsRead())
				{
					return ((AttachmentPart)attachments.Get(num)).GetContentType();
				}
				((AttachmentPart)attachments.Get(num)).SetContentType(request.GetRawValue());
			}
			else if (request.IsNamed("MessageTextEncoding"))
			{
				if (request.IsRead())
				{
					return textEncoding + "";
				}
				textEncoding = request.GetInt();
			}
			else if (request.IsNamed("HTMLComments"))
			{
				// HTMLComments is handed to the parser for both reads and writes.
				return parser.ReadFeature(request);
			}
			else if (request.IsNamed("UseTempFile"))
			{
				if (request.IsRead())
				{
					return GetUseTempFile().ToString() ?? "";
				}
				SetUseTempFile(request.GetBool());
			}
			else
			{
				if (!request.IsNamed("AttachmentEncoding"))
				{
					return base.AccessProperty(request);
				}
				int num2 = request.GetIndex();
				if (request.IsRead())
				{
					return ((AttachmentPart)attachments.Get(num2)).GetEncodingIndex() + "";
				}
				((AttachmentPart)attachments.Get(num2)).SetEncodingIndex(request.GetInt());
			}
			return "";
		}

		public void SetInputStream(ByteStream stream)
		{
			// Storing the stream triggers an immediate reparse; a nonempty sourceHtml still takes
			// precedence over it there.
			inputStream = stream;
			ParseSource();
		}

		private void EnsureFileExists(string path)
		{
			if (!new FileHandle(path).Exists())
			{
				throw new CodedException(303, "File '" + path + "' does not exist.");
			}
		}

		/// <summary>Gets the list of attachments (excluding images and other content referenced by the HTML contents).</summary>
		public ObjectList GetAttachments()
		{
			return attachments;
		}

		/// <summary>
		/// Gets the attachment object at the index provided.
		/// </summary>
		/// <param name="index">An integer value representing the index of the attachment to retrieve.</param>
		/// <returns>The attachment at the specified index.</returns>
		public AttachmentPart GetAttachment(int index)
		{
			EnsureAttachment(index);
			return (AttachmentPart)attachments.Get(index);
		}

		/// <summary>
		/// Valid indexes run from 0 to Size() - 1; an empty slot in range is filled with a new
		/// AttachmentPart so GetAttachment never returns null.
		/// </summary>
		internal void EnsureAttachment(int index)
		{
			if (index < 0 || index >= attachments.Size())
			{
				throw new CodedException(202, "Invalid AttachmentIndex.");
			}
			if (attachments.Get(index) == null)
			{
				attachments.Put(new AttachmentPart(), index);
			}
		}

		/// <summary>
		/// Gets the number of attachments in the attachment list.
		/// </summary>
		/// <returns>An integer representing the number of attachments.</returns>
		public int GetAttachmentCount()
		{
			return attachments.Size();
		}

		private void SetAttachmentCount(int count)
		{
			// Negative counts are ignored and leave the list unchanged.
			if (count >= 0)
			{
				attachments.SetCount(count);
			}
		}

		/// <summary>
		/// When attaching a file, determines whether or not the attachment's name replaces its file name.
		/// </summary>
		public bool GetOverrideFilename()
		{
			return overrideFilename;
		}

		/// <summary>
		/// When attaching a file, determines whether or not the attachment's name replaces its file name.
		/// </summary>
		/// <param name="value">A bool representing the value of the OverrideFilename property.</param>
		public void SetOverrideFilename(bool value)
		{
			overrideFilename = value;
		}

		/// <summary>
		/// Attaches a file.
		/// </summary>
		/// <param name="fileName">A string representing the filename of an attachment.</param>
		public void AddAttachment(string fileName)
		{
			// Growing the count and then fetching the last index lets EnsureAttachment create the
			// new part. For example, with two attachments the count becomes 3 and index 2 receives
			// the file name.
			SetAttachmentCount(GetAttachmentCount() + 1);
			GetAttachment(GetAttachmentCount() - 1).SetFileName2(fileName);
		}

		private void ClearResources()
		{
			inlineImages.Clear();
			resources.Clear();
		}

		/// <summary>
		/// Rebuilds everything derived from the sources: image and resource lists and both bodies
		/// are emptied first, so a text body set earlier with SetTextBody is lost too. sourceHtml
		/// is read if nonempty, otherwise inputStream if set; sourceFilePath, if set, is read
		/// afterwards and its content follows. Any IOException becomes code 305.
		/// </summary>
		private void ParseSource()
		{
			ClearResources();
			textBody.SetLength(0);
			htmlBody.SetLength(0);
			inPre = false;
			baseUrl = "";
			parser.FinishDocument();
			parser.SetPreservePrefixes(((AuthenticatorSettings)this).GetCharset());
			try
			{
				if (sourceHtml.Length > 0 || inputStream != null)
				{
					TextReader textReader;
					if (sourceHtml.Length > 0)
					{
						textReader = new StringReader(sourceHtml);
					}
					else
					{
						// Stream and file input are decoded with the formatter's encoding name.
						textReader = Platform.CreateReaderWithEncoding(inputStream, ArticleFormatter.GetEncodingName());
					}
					int num;
					char[] array = new char[4096];
					// Input is read in 4096-character chunks and each chunk goes whole to the
					// parser or to htmlBody according to parseHtml.
					while ((num = textReader.Read(array, 0, array.Length)) > 0)
					{
						if (parseHtml)
						{
							parser.AppendChars(array, 0, num);
						}
						else
						{
							htmlBody.Append(array, 0, num);
						}
					}
				}
				if (sourceFilePath.Length > 0)
				{
					ByteStream fileStream = null;
					try
					{
						fileStream = new BufferedInput(new FileInputStream(sourceFilePath));
						TextReader textReader2 = Platform.CreateReaderWithEncoding(fileStream, ArticleFormatter.GetEncodingName());
						int num2;
						char[] array2 = new char[4096];
						while ((num2 = textReader2.Read(array2, 0, array2.Length)) > 0)
						{
							if (parseHtml)
							{
								parser.AppendChars(array2, 0, num2);
							}
							else
							{
								htmlBody.Append(array2, 0, num2);
							}
						}
					}
					finally
					{
						// Close errors on the source file are ignored so a read error is still the
						// one reported.
						try
						{
							if (fileStream != null)
							{
								fileStream.Close();
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (IOException)
			{
				throw new CodedException(305, "Cannot read file.");
			}
			// Called once after all input, even when no source was set.
			parser.ValidateEndOfInput(false);
		}

		/// <summary>Gets the image at the given index in the inline image list.</summary>
		/// <remarks>Inline images are the images embedded into the html content of the message.</remarks>
		public InlineImage GetInlineImage(int index)
		{
			EnsureInlineImage(index);
			return (InlineImage)inlineImages.Get(index);
		}

		internal void EnsureInlineImage(int index)
		{
			// Valid indexes run from 0 to Size() - 1; an empty slot in range gets a new
			// InlineImage.
			if (index < 0 || index >= inlineImages.Size())
			{
				throw new CodedException(202, "Inavlid ImageIndex.");
			}
			if (inlineImages.Get(index) == null)
			{
				inlineImages.Put(new InlineImage(), index);
			}
		}

		public ObjectList GetInlineImages()
		{
			return inlineImages;
		}

		/// <summary>
		/// Returns the HTML contents of the message.
		/// </summary>
		/// <returns>A string representing the HTML contents of the message.</returns>
		public string GetHtmlBody()
		{
			return htmlBody.ToString();
		}

		public void SetSourceHtml(string html)
		{
			sourceHtml = html;
			ParseSource();
		}

		public string GetCurrentDirectory()
		{
			return currentDirectory;
		}

		public void SetCurrentDirectory(string directory)
		{
			// An empty directory is stored as "." so ResolvePath always has a directory to combine
			// with.
			if (directory.Equals(""))
			{
				directory = ".";
			}
			currentDirectory = directory;
		}

		private string ResolvePath(string path)
		{
			// Rooted paths are returned after trimming; any other path is combined with
			// currentDirectory by FileHandle and made absolute.
			path = path.Trim();
			if (Path.IsPathRooted(path))
			{
				return path;
			}
			return new FileHandle(currentDirectory, path).GetAbsolutePath();
		}

		public string GetSourceFilePath()
		{
			return sourceFilePath;
		}

		public void SetSourceFilePath(string path)
		{
			// After parsing, currentDirectory becomes the file's folder with its trailing
			// separator, so relative images and resources are later resolved next to the HTML
			// file. For example, with separator "\" the path "C:\mail\page.htm" gives "C:\mail\";
			// a path without a separator gives an empty string, stored as ".".
			sourceFilePath = StringUtil2.Normalize(path);
			ParseSource();
			if (path.Length > 0)
			{
				SetCurrentDirectory(StringUtil2.Substring(path, 0, path.LastIndexOf(FileHandle.Separator) + 1));
			}
		}

		/// <summary>
		/// Letters and digits are kept and every other character is replaced by its decimal code.
		/// For example, "a.gif" becomes "a46gif" and "x y" becomes "x32y".
		/// </summary>
		private string MakeContentId(string value)
		{
			TextBuffer2 builder = new TextBuffer2();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (char.IsLetterOrDigit(c))
				{
					builder.Append(c);
				}
				else
				{
					builder.Append((object)(int)c);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Linear search comparing each item's x() value with fileName; returns the first matching
		/// index or -1.
		/// </summary>
		private int FindResource(string fileName, ObjectList list)
		{
			for (int i = 0; i < list.Size(); i++)
			{
				if (((ResourceItem)list.Get(i)).x().Equals(fileName))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Deduplicates references: the name is decoded first, a -1 or out-of-range index triggers
		/// a search by name, and only when nothing matches is a new entry added. Its type comes
		/// from the text after the first dot, so "photo.big.gif" yields ".big.gif" and
		/// application/binary. The same file referenced twice therefore gets one part and one
		/// content id, and resources are stored as InlineImage objects too.
		/// </summary>
		private string GetOrAddContentId(int index, ObjectList list, string fileName)
		{
			fileName = StringUtil2.Decode(3, fileName);
			if (index == -1 || index >= list.Size())
			{
				index = FindResource(fileName, list);
			}
			if (index == -1)
			{
				string text = ((fileName.IndexOf(".") >= 0) ? StringUtil2.Substring(fileName, fileName.IndexOf(".")) : "");
				if (StringUtil2.EqualsIgnoreCase(text, ".GIF"))
				{
					list.Add(new InlineImage(fileName, MakeContentId(fileName), "image/gif"));
				}
				else if (StringUtil2.EqualsIgnoreCase(text, ".JPG") || StringUtil2.EqualsIgnoreCase(text, ".JPEG"))
				{
					list.Add(new InlineImage(fileName, MakeContentId(fileName), "image/jpeg"));
				}
				else
				{
					list.Add(new InlineImage(fileName, MakeContentId(fileName), "application/binary"));
				}
				index = list.Size() - 1;
			}
			string text2 = ((InlineImage)list.Get(index)).B();
			// An existing entry without a content id gets one generated from the decoded name.
			if (text2 == null)
			{
				((InlineImage)list.Get(index)).H(text2 = MakeContentId(fileName));
			}
			return text2;
		}

		private string GetImageContentId(int index, string fileName)
		{
			return GetOrAddContentId(index, inlineImages, fileName);
		}

		private string GetResourceContentId(int index, string fileName)
		{
			return GetOrAddContentId(index, resources, fileName);
		}

		private string GetResourceFileName(int index)
		{
			return ((ResourceItem)resources.Get(index)).x();
		}

		private string GetResourceContentType(int index)
		{
			return ((ResourceItem)resources.Get(index)).F();
		}

		/// <summary>
		/// Returns the plain text contents of the message.
		/// </summary>
		/// <returns>A string representing the text of the message.</returns>
		public string GetTextBody()
		{
			return textBody.ToString();
		}

		public void SetTextBody(string text)
		{
			textBody.SetLength(0);
			if (text != null)
			{
				textBody.Append(text);
			}
		}

		/// <summary>
		/// Determines whether or not the source content is parsed as HTML.
		/// </summary>
		/// <returns>A bool representing whether the source content is parsed as HTML.</returns>
		public bool GetParseHtml()
		{
			return parseHtml;
		}

		/// <summary>
		/// Determines whether or not the source content is parsed as HTML.
		/// </summary>
		/// <param name="value">If set to true then the source content will be parsed as HTML.</param>
		public void SetParseHtml(bool value)
		{
			parseHtml = value;
		}

		/// <summary>
		/// Either empty argument returns the other; a relative value whose second character is ":"
		/// is returned unchanged. A leading slash cuts baseUrl back to its first slash, then a
		/// separator is inserted if missing. For example, "images" with "a.gif" gives
		/// "images/a.gif", and "site/dir" with "/a.gif" gives "site/a.gif".
		/// </summary>
		private static string CombineUrl(string baseUrl, string relative)
		{
			if (StringUtil2.IsNullOrEmpty(baseUrl))
			{
				return relative;
			}
			if (StringUtil2.IsNullOrEmpty(relative))
			{
				return baseUrl;
			}
			if (relative.Length > 1 && relative[1] == ':')
			{
				return relative;
			}
			if (relative.StartsWith("/") || relative.StartsWith("\\"))
			{
				int num = baseUrl.IndexOf("/");
				if (num < 0)
				{
					num = baseUrl.IndexOf("\\");
				}
				if (num >= 0)
				{
					baseUrl = StringUtil2.Substring(baseUrl, 0, num + 1);
				}
				relative = StringUtil2.Substring(relative, 1);
			}
			if (!baseUrl.EndsWith("/") && !baseUrl.EndsWith("\\"))
			{
				baseUrl += "/";
			}
			return baseUrl + relative;
		}

		/// <summary>
		/// Each callback override here forwards to the sink only when one was supplied; with no
		/// sink the event is dropped.
		/// </summary>
		public override void OnDeclaration(string prefix, int level, string message, string data)
		{
			if (sink != null)
			{
				sink.OnLogMessage(prefix, level, message);
			}
		}

		public override void OnNotice(int code, string description)
		{
			if (sink != null)
			{
				sink.OnError(code, description);
			}
		}

		public override void OnProgress(int value)
		{
			if (sink != null)
			{
				sink.OnStateChanged(value);
			}
		}

		public override void OnDataChunk(int index, long position, byte[] data)
		{
			// The chunk is stored before the sink check, so it is kept even without a sink; with a
			// sink, progressTrackers[index] must exist.
			dgg = data;
			if (sink != null)
			{
				sink.OnTransferProgress(index, position, progressTrackers[index].j(position));
			}
		}

		public override void OnStatus(int value)
		{
			if (sink != null)
			{
				sink.OnProgress(value);
			}
		}

		public override void OnMessage(int code, string text)
		{
			if (sink != null)
			{
				sink.OnWarning(code, text);
			}
		}

		/// <summary>
		/// Builds both bodies from parsed text. Markers 1 to 5 from OnEntityReference become the
		/// literal character in text and the escaped form in HTML; ordinary characters go to both;
		/// whitespace is copied to HTML but in text collapses to one space outside PRE. Starting
		/// from the last character already in textBody lets runs split across calls still collapse:
		/// "a \r\n b" adds "a b" to the text.
		/// </summary>
		public void OnText(string text)
		{
			bool lastWasSpace = false;
			if (textBody.Length > 0)
			{
				char c = textBody[textBody.Length - 1];
				if (c == ' ' || c == '\n')
				{
					lastWasSpace = true;
				}
			}
			foreach (char c2 in text)
			{
				switch (c2)
				{
				case '\t':
				case '\n':
				case '\r':
				case ' ':
					// Whitespace breaks out of the switch to the shared handling below; every
					// other case continues straight to the next character.
					break;
				case '\u0001':
					textBody.Append('<');
					lastWasSpace = false;
					htmlBody.Append("&lt;");
					continue;
				case '\u0002':
					textBody.Append('>');
					lastWasSpace = false;
					htmlBody.Append("&gt;");
					continue;
				case '\u0003':
					textBody.Append('&');
					lastWasSpace = false;
					htmlBody.Append("&amp;");
					continue;
				case '\u0004':
					textBody.Append(' ');
					lastWasSpace = true;
					htmlBody.Append("");
					continue;
				case '\u0005':
					textBody.Append('"');
					lastWasSpace = false;
					htmlBody.Append("&quot;");
					continue;
				default:
					textBody.Append(c2);
					lastWasSpace = false;
					htmlBody.Append(c2);
					continue;
				}
				htmlBody.Append(c2);
				if (inPre)
				{
					textBody.Append(c2);
				}
				else
				{
					if (lastWasSpace)
					{
						continue;
					}
					textBody.Append(' ');
				}
				lastWasSpace = true;
			}
		}

		public void OnPrefixDeclared(string name, string value)
		{
		}

		public void OnPrefixEnd(string text)
		{
		}

		/// <summary>
		/// A space is added to the text body unless it already ends in a space or newline; the
		/// value itself goes only into htmlBody.
		/// </summary>
		public void OnAttributeValue(string text)
		{
			if (textBody.Length > 0)
			{
				char c = textBody[textBody.Length - 1];
				if (c != ' ' && c != '\n')
				{
					textBody.Append(' ');
				}
			}
			htmlBody.Append(text);
		}

		/// <summary>
		/// Returns control characters 1 to 5 in result[0] for lt, gt, amp, nbsp and quot so OnText
		/// and OnStartElement can tell an escaped character from real markup; other entities leave
		/// result[0] unchanged.
		/// </summary>
		public void OnEntityReference(string entity, string[] result)
		{
			if (StringUtil2.EqualsIgnoreCase(entity, "lt"))
			{
				result[0] = "\u0001";
				return;
			}
			if (StringUtil2.EqualsIgnoreCase(entity, "gt"))
			{
				result[0] = "\u0002";
				return;
			}
			if (StringUtil2.EqualsIgnoreCase(entity, "amp"))
			{
				result[0] = "\u0003";
				return;
			}
			if (StringUtil2.EqualsIgnoreCase(entity, "nbsp"))
			{
				result[0] = "\u0004";
				return;
			}
			if (StringUtil2.EqualsIgnoreCase(entity, "quot"))
			{
				result[0] = "\u0005";
			}
		}

		public void OnStartElement(string prefix, string uri, string name, bool selfClosing)
		{
			htmlBody.Append("<").Append(name);
			bool isImage = StringUtil2.EqualsIgnoreCase(name, "IMG");
			bool isLink = StringUtil2.EqualsIgnoreCase(name, "LINK");
			bool isBody = StringUtil2.EqualsIgnoreCase(name, "BODY");
			bool isBase = StringUtil2.EqualsIgnoreCase(name, "BASE");
			if (StringUtil2.EqualsIgnoreCase(name, "PRE"))
			{
				inPre = true;
			}
			for (int i = 0; i < parser.Attributes.F(); i++)
			{
				XmlAttribute2 attribute = (XmlAttribute2)parser.Attributes.i(i);
				string text = attribute.GetLocalName();
				string text2 = attribute.GetRawValue();
				if (text2.ToLower().StartsWith("file:///"))
				{
					text2 = StringUtil2.Substring(text2, 8);
				}
				htmlBody.Append(" " + text);
				// An empty value keeps only the attribute name, with no "=" or quotes.
				if (text2.Length <= 0)
				{
					continue;
				}
				bool isRemote = text2.IndexOf("://") >= 0;
				if (!isRemote && !StringUtil2.IsNullOrEmpty(baseUrl) && !text2.StartsWith("data:"))
				{
					isRemote = baseUrl.IndexOf("://") >= 0;
				}
				// Single quotes are used when the value contains a double quote after its first
				// character.
				char c = ((text2.IndexOf("\"") > 0) ? '\'' : '"');
				htmlBody.Append("=" + c);
				if (isImage && !isRemote && StringUtil2.EqualsIgnoreCase(text, "SRC"))
				{
					if (text2.StartsWith("data:"))
					{
						htmlBody.Append(text2);
					}
					else
					{
						htmlBody.Append("cid:" + GetImageContentId(-1, CombineUrl(baseUrl, text2)));
					}
				}
				else if (isLink && !isRemote && StringUtil2.EqualsIgnoreCase(text, "HREF") && text2[0] != '/')
				{
					htmlBody.Append("cid:" + GetResourceContentId(-1, CombineUrl(baseUrl, text2)));
				}
				else if (isBody && !isRemote && StringUtil2.EqualsIgnoreCase(text, "BACKGROUND"))
				{
					if (IsImageFile(text2))
					{
						htmlBody.Append("cid:" + GetImageContentId(-1, CombineUrl(baseUrl, text2)));
					}
					else
					{
						htmlBody.Append("cid:" + GetResourceContentId(-1, CombineUrl(baseUrl, text2)));
					}
				}
				else if (isBase && StringUtil2.EqualsIgnoreCase(text, "HREF"))
				{
					baseUrl = text2;
					htmlBody.Append(text2);
				}
				else
				{
					char[] array = text2.ToCharArray();
					for (int j = 0; j < array.Length; j++)
					{
						switch (array[j])
						{
						case '\u0001':
							htmlBody.Append("&lt;");
							continue;
						case '\u0002':
							htmlBody.Append("&gt;");
							continue;
						case '\u0003':
							htmlBody.Append("&amp;");
							continue;
						case '\u0004':
							htmlBody.Append("");
							continue;
						case '\u0005':
							htmlBody.Append("&quot;");
							continue;
						}
						htmlBody.Append(array[j]);
					}
				}
				htmlBody.Append(c);
			}
			htmlBody.Append(">");
			// Block tags add line breaks to the text body: two for P, one for BR, lists, headings,
			// DIV and TR. Cells and list items also get a two-space indent, so LI, DT and DD get
			// both.
			if (StringUtil2.EqualsIgnoreCase(name, "P"))
			{
				textBody.Append("\r\n\r\n");
			}
			else if (StringUtil2.EqualsIgnoreCase(name, "BR") || StringUtil2.EqualsIgnoreCase(name, "LI") || StringUtil2.EqualsIgnoreCase(name, "DT") || StringUtil2.EqualsIgnoreCase(name, "DD") || StringUtil2.EqualsIgnoreCase(name, "UL") || StringUtil2.EqualsIgnoreCase(name, "H1") || StringUtil2.EqualsIgnoreCase(name, "H2") || StringUtil2.EqualsIgnoreCase(name, "H3") || StringUtil2.EqualsIgnoreCase(name, "H4") || StringUtil2.EqualsIgnoreCase(name, "H5") || StringUtil2.EqualsIgnoreCase(name, "H6") || StringUtil2.EqualsIgnoreCase(name, "H7") || StringUtil2.EqualsIgnoreCase(name, "H8") || StringUtil2.EqualsIgnoreCase(name, "H9") || StringUtil2.EqualsIgnoreCase(name, "DIV") || StringUtil2.EqualsIgnoreCase(name, "OL") || StringUtil2.EqualsIgnoreCase(name, "TR"))
			{
				textBody.Append("\r\n");
			}
			if (StringUtil2.EqualsIgnoreCase(name, "TD") || StringUtil2.EqualsIgnoreCase(name, "TH") || StringUtil2.EqualsIgnoreCase(name, "LI") || StringUtil2.EqualsIgnoreCase(name, "DT") || StringUtil2.EqualsIgnoreCase(name, "DD"))
			{
				textBody.Append("  ");
			}
		}

		public void OnEndElement(string prefix, string uri, string name, bool selfClosing)
		{
			if (StringUtil2.EqualsIgnoreCase(name, "PRE"))
			{
				inPre = false;
			}
			// Self-closing elements get no separate closing tag.
			if (!selfClosing)
			{
				htmlBody.Append("</" + name + ">");
			}
		}

		/// <summary>
		/// These markup callbacks write only to htmlBody and leave the text body unchanged.
		/// </summary>
		public void OnDocType(string text)
		{
			htmlBody.Append("<?" + text + ">");
		}

		public void OnComment(string text)
		{
			htmlBody.Append("<!--" + text + "-->");
		}

		public void OnMarkupDeclaration(string condition, string text)
		{
			// Conditions starting with "if" or equal to "endif" are written as "<![condition]>"
			// without the text; any other keeps its text inside "<![ condition [text]]>".
			if (condition.ToLower().StartsWith("if") || StringUtil2.EqualsIgnoreCase(condition, "endif"))
			{
				htmlBody.Append("<![" + condition + "]>");
			}
			else
			{
				htmlBody.Append("<![ " + condition + " [" + text + "]]>");
			}
		}

		public void OnWhitespace(string text)
		{
			htmlBody.Append("<!" + text + ">");
		}

		/// <summary>
		/// Trimmed, case-insensitive check for jpg, jpeg, bmp, png or gif endings; decides whether
		/// a BODY BACKGROUND is registered as an inline image or a resource.
		/// </summary>
		private bool IsImageFile(string path)
		{
			path = path.ToLower().Trim();
			if (!path.EndsWith(".jpg") && !path.EndsWith(".bmp") && !path.EndsWith(".png") && !path.EndsWith(".gif"))
			{
				return path.EndsWith(".jpeg");
			}
			return true;
		}
	}
}
