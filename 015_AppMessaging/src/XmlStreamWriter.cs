/*
 * Feeds XML text into the base parser and writes each parse event's token text out. ProcessSource
 * picks the input in this order: an input stream with bytes available, an unconsumed
 * ReferenceSource, the file at inputPath, the file at documentPath, then pendingText. Input chunks
 * go through WriteBuffer, which appends them to the parser and finishes the document on the last
 * chunk; CopySource can mirror the raw input to a file. The On* callbacks turn parser events into
 * numbered Dispatch calls. WriteOutput routes each token to the output stream, or else to the
 * ReferenceSource plus an output file or the capturedOutput buffer, and tells any listener.
 */
using System;
using System.IO;

namespace App.Messaging
{
	internal class XmlStreamWriter : XmlAlgorithmMapper
	{
		public XmlStreamWriter(object owner, object context)
			: base(owner, context)
		{
			this.inputPath = new ByteBuffer2();
			documentPath = new ByteBuffer2();
			outputFilePath = new ByteBuffer2();
			this.pendingText = new ByteBuffer2();
			capturedOutput = new ByteBuffer2();
			try
			{
				// FlushDocument is virtual, so a derived override runs here before the derived
				// constructor body. A CodedException from the reset is swallowed.
				FlushDocument();
			}
			catch (CodedException)
			{
			}
		}

		public void SetInputStream(ByteStream stream)
		{
			InputStream = stream;
		}

		public void SetOutputStream(ByteStream stream)
		{
			OutputStream = stream;
		}

		private void ProcessStream(ByteStream stream)
		{
			int count = 0;
			try
			{
				// Decodes with the encoding named by GetEncodingName. Each chunk of up to 4096
				// chars is mirrored, then parsed. A final empty call to both closes the mirror
				// file and finishes the document. An IOException becomes code 305.
				StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(this.GetEncodingName()));
				char[] buffer = new char[4096];
				while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					this.CopySource(new string(buffer, 0, count), false);
					this.WriteBuffer(buffer, count, false);
				}
				CopySource("", true);
				this.WriteBuffer(buffer, 0, true);
			}
			catch (IOException ex)
			{
				throw new CodedException(ex, 305, CodedException.GetMessage(ex));
			}
		}

		public string GetDocumentPath()
		{
			return this.documentPath.GetString();
		}

		public string GetOutputFilePath()
		{
			return this.outputFilePath.GetString();
		}

		public string GetPendingText()
		{
			return this.pendingText.GetString();
		}

		public string GetCapturedOutput()
		{
			return this.capturedOutput.GetString();
		}

		public string GetInputPath()
		{
			return this.inputPath.GetString();
		}

		public int GetLevel()
		{
			return this.level;
		}

		public bool IsEnabled()
		{
			return this.enabled;
		}

		public bool IsCaptureOutput()
		{
			return this.captureOutput;
		}

		public bool IsFileWriteEnabled()
		{
			return this.fileWriteEnabled;
		}

		public bool IsOverwrite()
		{
			return this.overwrite;
		}

		public long GetCharsWritten()
		{
			return this.charsWritten;
		}

		public void SetDocumentPath(string path)
		{
			this.documentPath.Set(path);
		}

		/// <summary>
		/// Sets the file path that WriteOutput uses when no OutputStream is set.
		/// </summary>
		public void GetReferenceKindIndex(string path)
		{
			this.outputFilePath.Set(path);
		}

		/// <summary>
		/// Sets pendingText, which ProcessSource uses as its last-resort input.
		/// </summary>
		public void MapEncryptionUriToName(string text)
		{
			this.pendingText.Set(text);
		}

		public void RegisterNamespaceDeclaration(string text)
		{
			this.capturedOutput.Set(text);
		}

		public void SetInputPath(string path)
		{
			this.inputPath.Set(path);
		}

		public void SetLevel(int value)
		{
			this.level = value;
		}

		public void SetEnabled(bool value)
		{
			this.enabled = value;
		}

		public void SetCaptureOutput(bool value)
		{
			this.captureOutput = value;
		}

		public void SetFileWriteEnabled(bool value)
		{
			this.fileWriteEnabled = value;
		}

		public void SetPreserveWhitespace(bool value)
		{
			this.overwrite = value;
		}

		public void SetListener(XmlEventListener value)
		{
			this.listener = value;
		}

		/// <summary>
		/// Feeds one caller-supplied chunk by mirroring it and then parsing it. Pass isLast true on
		/// the final chunk, which may be empty, so the mirror file closes and the document
		/// finishes.
		/// </summary>
		public void WriteString(string text, bool isLast)
		{
			this.CopySource(text, isLast);
			this.WriteText(text, base.GetLength(text), isLast);
		}

		public void ProcessSource()
		{
			if (this.InputStream != null)
			{
				// If Available throws, the value stays -1. An unreadable stream, or one with zero
				// bytes available, falls through to the other sources.
				int available = -1;
				try
				{
					available = this.InputStream.Available();
				}
				catch (IOException)
				{
				}
				if (available > 0)
				{
					this.ProcessStream(this.InputStream);
					return;
				}
			}
			ReferenceSource source = GetTracer();
			if (source != null && source.HasInput() && !source.IsInputConsumed())
			{
				ProcessReferenceSource();
				return;
			}
			if (this.inputPath.Length() > 0)
			{
				ProcessFile(this.inputPath.GetString());
				return;
			}
			if (this.documentPath.Length() > 0)
			{
				ProcessFile(this.documentPath.GetString());
				return;
			}
			if (this.pendingText.Length() > 0)
			{
				// pendingText is parsed in one call as the last chunk. When no source applies,
				// nothing is parsed and FinishDocument2 is not reached.
				this.WriteText(this.pendingText.GetString(), this.pendingText.Length(), true);
			}
		}

		public void CopySettingsFrom(XmlStreamWriter other)
		{
			this.SetInputStream(other.InputStream);
			this.SetInputPath(other.GetInputPath());
			this.SetDocumentPath(other.GetDocumentPath());
			this.MapEncryptionUriToName(other.GetPendingText());
		}

		public override void FlushDocument()
		{
			base.FlushDocument();
			// Resets the per-document state: level to -1, output enabled, capture off, char count
			// zero, listener and Tracer cleared. Paths, pendingText, capturedOutput and the
			// streams are kept.
			this.SetEntityExpansionDisabled(true);
			base.SetPreserveWhitespace(true);
			this.level = -1;
			this.enabled = true;
			this.captureOutput = false;
			this.charsWritten = 0L;
			this.listener = null;
			this.Tracer = null;
		}

		private void WriteText(string text, int length, bool isLast)
		{
			// length is the number of chars passed on; callers give GetLength(text), or 0 for the
			// final empty chunk.
			this.WriteBuffer(text.ToCharArray(), length, isLast);
		}

		private void ProcessFile(string path)
		{
			int count = 0;
			TextReader reader = null;
			try
			{
				// Reads in chunks of up to 10000 chars and checks for cancellation after each
				// chunk. Unlike the stream path, nothing is mirrored through CopySource. An
				// IOException becomes code 303, and close errors in the finally block are ignored.
				reader = Platform.CreateReaderWithEncoding((ByteStream)(Stream)new BufferedInput(new FileInputStream(path)), this.GetEncodingName());
				char[] buffer = new char[10000];
				while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					this.WriteBuffer(buffer, count, false);
					((AuthenticatorSettings)this).CheckCancelled();
				}
				this.WriteBuffer(buffer, 0, true);
			}
			catch (IOException ex)
			{
				throw new CodedException(ex, 303, "Could not parse XML file: " + CodedException.GetMessage(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		private void ProcessReferenceSource()
		{
			ReferenceSource source = this.GetTracer();
			if (source == null)
			{
				return;
			}
			// The loop ends only once Transfer sets state[0]. Each pass clears the input text
			// first, so a pass that yields nothing feeds an empty chunk.
			bool[] state = new bool[2];
			state[0] = false;
			while (!state[0])
			{
				source.SetInputText("");
				source.Transfer(-1, 1, state);
				string text = source.GetInputText();
				this.CopySource(text, false);
				this.WriteText(text, base.GetLength(text), false);
			}
			// The source is marked consumed so a later ProcessSource skips it. The empty final
			// chunk closes the mirror and finishes the document.
			source.SetInputConsumed(true);
			this.CopySource("", true);
			this.WriteText("", 0, true);
		}

		private void CopySource(string text, bool isLast)
		{
			// Mirroring happens only when fileWriteEnabled is set or inputPath is non-empty. The
			// file is inputPath if set, else documentPath; it opens on the first chunk and closes
			// on isLast. When there is no usable path, the text accumulates in pendingText
			// instead.
			if (this.fileWriteEnabled || this.inputPath.Length() > 0)
			{
				string path = this.inputPath.Length() > 0 ? this.inputPath.GetString() : this.documentPath.GetString();
				if (base.GetLength(path) > 0)
				{
					try
					{
						if (this.sourceCopy == null)
						{
							this.sourceCopy = new FileOutputStream(path);
						}
						this.sourceCopy.WriteBytes(StringUtil2.GetLatin1Bytes(text));
						this.sourceCopy.FlushOutput();
						if (isLast && this.sourceCopy != null)
						{
							try
							{
								this.sourceCopy.CloseStream();
							}
							catch (Exception)
							{
							}
							this.sourceCopy = null;
						}
					}
					catch (Exception ex)
					{
						// On failure the stream is closed and dropped so the next call reopens the
						// file, and StatusCode607 is raised.
						try
						{
							this.sourceCopy.CloseStream();
						}
						catch (Exception)
						{
						}
						this.sourceCopy = null;
						throw new CodedException(XmlAlgorithmMapper.StatusCode607, this.FormatWithTwoArgs("Failed to write XML to file \"{0}\": {1}.", path, CodedException.GetMessage(ex)));
					}
				}
				else
				{
					this.pendingText.Append(text);
				}
			}
		}

		public override void OnText(string text)
		{
			this.Dispatch(0, GetTokenText(), text, null, null);
		}

		/// <summary>
		/// Namespace, entity and error callbacks have empty bodies, so they dispatch nothing.
		/// </summary>
		public override void OnNamespaceDeclared(string prefix, string uri)
		{
		}

		public override void OnNamespaceEnd(string prefix)
		{
		}

		public override void OnAttributeValue(string value)
		{
			this.Dispatch(4, GetTokenText(), value, null, null);
		}

		public override void OnEntityResolved(string name, TextBuffer2 value)
		{
		}

		public override void OnElementStart(string value, string name, string qualifiedName, bool isEmpty)
		{
			this.Dispatch(1, GetTokenText(), value, name, qualifiedName);
		}

		public override void OnElementEnd(string value, string name, string qualifiedName, bool isEmpty)
		{
			this.Dispatch(2, GetTokenText(), value, name, qualifiedName);
		}

		public override void OnDocType(string text)
		{
			this.Dispatch(5, GetTokenText(), text, null, null);
		}

		public override void OnComment(string text)
		{
			this.Dispatch(3, GetTokenText(), text, null, null);
		}

		public override void OnDeclaration(string name, string value)
		{
			this.Dispatch(6, GetTokenText(), name, value, null);
		}

		public override void OnWhitespace(string text)
		{
			this.Dispatch(7, GetTokenText(), text, null, null);
		}

		public override void ReportError(int code, string message)
		{
		}

		/// <summary>
		/// Event codes are 0 text, 1 element start, 2 element end, 3 comment, 4 attribute value, 5
		/// doctype, 6 declaration and 7 whitespace. Here every event goes to DispatchBase, while
		/// subclasses may override this to filter.
		/// </summary>
		protected internal virtual void Dispatch(int eventType, string token, string text, string name, string extra)
		{
			this.DispatchBase(eventType, token, text, name, extra);
		}

		protected internal virtual void DispatchBase(int eventType, string token, string text, string name, string extra)
		{
			this.ForwardEvent(eventType, token);
		}

		protected internal virtual void WriteBuffer(char[] buffer, int length, bool isLast)
		{
			int offset = 0;
			// A leading U+FEFF is dropped only while charsWritten is 0, meaning on the first chunk
			// of a document. For example, a 5-char first chunk starting with U+FEFF appends 4
			// chars from offset 1.
			if (this.charsWritten == 0L && length > 0 && buffer[0] == '\ufeff')
			{
				offset++;
				length--;
			}
			this.charsWritten = this.charsWritten + (long)length;
			this.AppendChars(buffer, offset, length);
			if (isLast)
			{
				this.FinishDocument2();
			}
		}

		protected internal virtual void ForwardEvent(int eventType, string token)
		{
			this.WriteOutput(token);
		}

		protected internal virtual void FinishDocument2()
		{
			// The parse is completed first, since it may still emit tokens through WriteOutput.
			// Then the output file is closed, a final Transfer with state[0] true is sent, output
			// is deactivated, and the listener gets the level.
			this.CompleteParse();
			this.CloseFileSink();
			ReferenceSource source = GetTracer();
			if (source != null && source.HasOutput() && source.IsOutputActive())
			{
				bool[] state = new bool[2];
				state[0] = true;
				source.SetOutputText("");
				source.Transfer(-1, 2, state);
				source.SetOutputActive(false);
			}
			if (this.listener != null)
			{
				this.listener.OnDocumentFinished(this.level);
			}
		}

		protected internal void CloseFileSink()
		{
			if (this.outputFile != null)
			{
				try
				{
					this.outputFile.CloseStream();
				}
				catch (Exception)
				{
				}
				this.outputFile = null;
			}
			// The count is reset so the next document's BOM check applies again.
			this.charsWritten = 0L;
		}

		protected internal void WriteOutput(string text)
		{
			// When output is disabled nothing is written, yet the listener still receives the
			// text. An OutputStream takes precedence: text goes only there, plus capturedOutput
			// when captureOutput is set.
			if (this.enabled)
			{
				if (this.OutputStream != null)
				{
					try
					{
						this.OutputStream.WriteBytes(StringUtil2.GetLatin1Bytes(text));
						this.OutputStream.FlushOutput();
					}
					catch (Exception ex)
					{
						throw new CodedException(XmlAlgorithmMapper.StatusCode607, this.FormatWithArg("Failed to write XML to output stream \"{0}\".", CodedException.GetMessage(ex)));
					}
					if (this.captureOutput)
					{
						this.capturedOutput.Append(text);
					}
					return;
				}
				else
				{
					ReferenceSource source = this.GetTracer();
					if (source != null && source.HasOutput() && source.IsOutputActive())
					{
						bool[] state = new bool[2];
						state[0] = false;
						source.SetOutputText(text);
						source.Transfer(-1, 2, state);
					}
					if (this.outputFilePath.Length() > 0)
					{
						// The overwrite check runs only before the file is first opened. After
						// that, later tokens keep appending to the open file; an existing file
						// with overwrite false raises code 111.
						if (this.outputFile == null && !IsOverwrite() && new FileHandle(this.outputFilePath.GetString()).Exists())
						{
							throw new CodedException(111, "OutputFile already exists and Overwrite is False.");
						}
						try
						{
							if (this.outputFile == null)
							{
								this.outputFile = new FileOutputStream(this.outputFilePath.GetString());
							}
							this.outputFile.WriteBytes(StringUtil2.GetLatin1Bytes(text));
							this.outputFile.FlushOutput();
						}
						catch (Exception ex)
						{
							// The file is closed and the count reset before throwing, so a later
							// write reopens the file.
							CloseFileSink();
							throw new CodedException(XmlAlgorithmMapper.StatusCode607, this.FormatWithTwoArgs("Failed to write XML to file \"{0}\": {1}.", this.outputFilePath.GetString(), CodedException.GetMessage(ex)));
						}
						if (this.captureOutput)
						{
							this.capturedOutput.Append(text);
						}
					}
					else
					{
						// With neither a stream nor an output path, every token is collected in
						// capturedOutput whatever captureOutput says.
						this.capturedOutput.Append(text);
					}
				}
			}
			if (this.listener != null)
			{
				this.listener.OnOutput(this.level, text);
			}
		}

		private ByteBuffer2 documentPath;

		private ByteBuffer2 inputPath;

		private ByteBuffer2 outputFilePath;

		private ByteBuffer2 pendingText;

		private ByteBuffer2 capturedOutput;

		protected internal ByteStream InputStream;

		protected internal ByteStream OutputStream;

		private int level;

		private bool enabled;

		private bool captureOutput;

		private bool fileWriteEnabled;

		private bool overwrite;

		/// <summary>
		/// Counts chars appended since the last CloseFileSink; it drives the BOM check in
		/// WriteBuffer.
		/// </summary>
		private long charsWritten;

		private XmlEventListener listener;

		/// <summary>
		/// Stays open from the first token written to file until CloseFileSink.
		/// </summary>
		private ByteStream outputFile;

		/// <summary>
		/// Holds the mirror of the raw input, open between the first and last CopySource chunks.
		/// </summary>
		private ByteStream sourceCopy;
	}
}
