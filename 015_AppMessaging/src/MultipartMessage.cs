/*
 * Parses a multipart MIME message from a file, a byte array or a seekable stream into a list of
 * parts, decodes single part bodies on demand, and writes the parts back out as one multipart
 * message. MultipartMessage keeps a root part whose Data holds the input or output (a file name or
 * message bytes), the part list and the options. RunAction allows only one operation at a time and
 * hands it to ParseMessage or WriteMessage. ParseMessage runs a BoundaryScanner over a
 * ProgressReportingStream and records only the offset and length of each part body. WritePart
 * later reopens the source that lastAction names and reads that range through an
 * OffsetLimitedStream. Both directions share one codec whose Input and Output are set for each
 * call and cleared afterwards.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// MIME reads an MIME message from a source and stores the parts in an array. It can also write an MIME message to a destination.
	/// </summary>
	internal sealed class MultipartMessage : BaseCodec
	{
		/// <summary>
		/// A sink that is not a PartEventSink is dropped, so header and progress notifications
		/// become no-ops. syncRoot goes to the base class and is the lock used by PerformAction and
		/// ProgressReportingStream.
		/// </summary>
		public MultipartMessage(object sink, object syncRoot) : base(syncRoot)
		{
			if (sink is PartEventSink)
			{
				eventSink = (PartEventSink)sink;
			}
			InitializeDefaults();
		}
		
		/// <summary>
		/// Restores every option to its default and builds a new root part, so any parsed parts and
		/// root data are lost. alternateCharsetNames, mimeCodec and the event sink are not touched
		/// and survive a reset.
		/// </summary>
		private void InitializeDefaults()
		{
			codec = new Base64Codec(null, new object());
			
			currentAction = 0;
			lastAction = 0;
			
			boundaryPrefix = "boundary";
			maxParts = 100;
			
			dontQuoteBoundary = false;
			this.includeHeaders = false;
			this.allowBlankLine = false;
			
			headerData = AuthenticatorSettings.EmptyBytes;
			sourceData = AuthenticatorSettings.EmptyBytes;
			totalSize = 0;
			progressPercent = 0;
			
			dontFoldHeaders = false;
			ignoreInvalidQp = false;
			
			writeLeadingCrlf = true;
			tempFilePath = "";
			
			parts = new ObjectList();
			
			inputStream = null;
			outputStream = null;
			
			requireVersionHeader = false;
			this.autoJapaneseCharset = false;
			this.allowMissingBoundary = false;
			this.sanitizeFilename = false;
			// Created last because CreatePart hands this instance to the new MimePart.
			rootPart = CreatePart();
		}
		
				/// <summary>
		/// Resets all state and input and output to their default values.
		/// </summary>
		public void GetParseFlags()
		{
			// Unlike ResetParser, this does not go through the busy check in PerformAction, so it
			// also runs while an action is in progress.
			InitializeDefaults();
		}
		
				/// <summary>
		/// Sets whether header lines are written without folding.
		/// </summary>
		public void SetFoldHeaders(bool value)
		{
			dontFoldHeaders = value;
		}
		
		/// <summary>
		/// Returns whether header lines are written without folding.
		/// </summary>
		public bool GetFoldHeaders()
		{
			return dontFoldHeaders;
		}
		
				/// <summary>
				/// Returns the autoJapaneseCharset flag; the "AutoJapaneseCharset" read in
				/// GetContentText goes through this method.
				/// </summary>
				public bool ResetState()
		{
			return autoJapaneseCharset;
		}
		
				public void SetAutoJapaneseCharset(bool value)
		{
			autoJapaneseCharset = value;
		}
		
			/// <summary>
		/// Returns whether or not to allow a missing boundary line after the last part
		/// </summary>
		public bool IsOaepEnabled()
		{
			// ParseMessage checks this when a part body reaches the end of input without a
			// boundary: true keeps the partial part and ends the parse, false throws 282.
			return allowMissingBoundary;
		}
		
				public void SetAllowMissingBoundary(bool value)
		{
			allowMissingBoundary = value;
		}
		
			public bool GetSanitizeFilename()
		{
			return sanitizeFilename;
		}
		
		public void SetSanitizeFilename(bool value)
		{
			sanitizeFilename = value;
		}
		
		/// <summary>
		/// Named configuration gateway. A read request returns the current value as text; a write
		/// applies the value and falls through to return "". "FoldHeaders" is the inverse of
		/// "DontFoldHeaders": writing true stores dontFoldHeaders = false. Any unknown name, or a
		/// write to the read-only "BodyOffset", is passed to the base class.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest request)
		{
			if (request.IsNamed("TempFilePath"))
			{
				if (request.IsRead())
				{
					return GetTempFilePath();
				}
				else
				{
					// A TempFilePath write goes through ReadText, so the path is normalized before
					// it is stored.
					ReadText(request.GetRawValue());
				}
			}
			else if (request.IsNamed("MaxParts"))
			{
				if (request.IsRead())
				{
					// IsWrapped returns maxParts, so this reads the part limit.
					return "" + IsWrapped();
				}
				else
				{
					SetMaxParts(request.GetInt());
				}
			}
			else if (request.IsNamed("IncludeHeaders"))
			{
				if (request.IsRead())
				{
					return "" + includeHeaders;
				}
				else
				{
					includeHeaders = request.GetBool();
				}
			}
			else if (request.IsNamed("RequireVersionHeader"))
			{
				if (request.IsRead())
				{
					return "" + requireVersionHeader;
				}
				else
				{
					requireVersionHeader = request.GetBool();
				}
			}
			else if (request.IsNamed("DontFoldHeaders"))
			{
				if (request.IsRead())
				{
					return "" + GetFoldHeaders();
				}
				else
				{
					SetFoldHeaders(request.GetBool());
				}
			}
			else if (request.IsNamed("FoldHeaders"))
			{
				if (request.IsRead())
				{
					// Inverted so that FoldHeaders=true means dontFoldHeaders is false.
					return "" + (!GetFoldHeaders());
				}
				else
				{
					SetFoldHeaders(!request.GetBool());
				}
			}
			else if (request.IsNamed("DontQuoteBoundary"))
			{
				if (request.IsRead())
				{
					return "" + GetDontQuoteBoundary();
				}
				else
				{
					SetDontQuoteBoundary(request.GetBool());
				}
			}
			else if (request.IsNamed("AllowBlankLineBeforeHeaders"))
			{
				if (request.IsRead())
				{
					return "" + GetAllowBlankLine();
				}
				else
				{
					SetAllowBlankLine(request.GetBool());
				}
			}
			else if (request.IsNamed("IgnoreInvalidQPEncoding"))
			{
				if (request.IsRead())
				{
					return "" + ignoreInvalidQp;
				}
				else
				{
					ignoreInvalidQp = request.GetBool();
				}
			}
			else if (request.IsNamed("AutoJapaneseCharset"))
			{
				if (request.IsRead())
				{
					return "" + ResetState();
				}
				else
				{
					SetAutoJapaneseCharset(request.GetBool());
				}
			}
			else if (request.IsNamed("AllowMissingBoundary"))
			{
				if (request.IsRead())
				{
					return "" + IsOaepEnabled();
				}
				else
				{
					SetAllowMissingBoundary(request.GetBool());
				}
			}
			else if (request.IsNamed("SanitizeFilename"))
			{
				if (request.IsRead())
				{
					return "" + GetSanitizeFilename();
				}
				else
				{
					SetSanitizeFilename(request.GetBool());
				}
			}
			else if (request.IsNamed("AlternateCharsetNames"))
			{
				if (request.IsRead())
				{
					return alternateCharsetNames;
				}
				else
				{
					alternateCharsetNames = request.GetValue();
				}
			}
			else if (request.IsNamed("BodyOffset") && request.IsRead())
			{
				// BodyOffset is the byte offset where the root body starts, just after the
				// top-level headers, as recorded by ParseMessage.
				if (rootPart == null)
				{
					return "";
				}
				
				return "" + rootPart.DataPosition;
			}
			else
			{
				return base.GetContentText(request);
			}
			
			// Reached after any write branch, which has no value to report.
			return "";
		}
		
				/// <summary>
				/// A value of -1 means no limit, both here and in the ParseMessage loop. A smaller
				/// limit truncates the existing list at once: with 5 parts, SetMaxParts(3) keeps
				/// parts 0 to 2.
				/// </summary>
				public void SetMaxParts(int value)
		{
			maxParts = value;
			if (parts.Size() > value && value != -1)
			{
				parts.SetCount(value);
			}
		}
		
		public int IsWrapped()
		{
			return maxParts;
		}
		
				/// <summary>
				/// Clears the part list and replaces the root part, which discards its headers and
				/// Data. The parse actions save both into sourceData and headerData before calling
				/// this.
				/// </summary>
				public void GetHashAlgorithm()
		{
			parts.Clear();
			rootPart = CreatePart();
		}
		
		/// <summary>
		/// Action 1 treats the root part's Data as a file name and parses that file.
		/// </summary>
		public void ParseFromFile()
		{
			RunAction(1);
		}
		
				/// <summary>
				/// Action 2 parses the root part's Data as the raw message bytes.
				/// </summary>
				public void GetEncryptionAlgorithmName()
		{
			RunAction(2);
		}
		
						/// <summary>
						/// The stream must be seekable because ParseMessage rewinds it after
						/// scanning and WritePart seeks to part offsets in it. The same code 290 is
						/// raised when CanSeek itself throws an IOException.
						/// </summary>
						public void ParseFromStream(ByteStream stream)
		{
			try
			{
				if (!stream.CanSeek)
				{
					throw new CodedException(290, "InputStream must have seeking enabled.");
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex, 290, "InputStream must have seeking enabled.");
			}
			
			inputStream = stream;
			// The stream is kept in inputStream for WritePart. PerformAction does not close it for
			// action 6.
			RunAction(6);
		}
		
		public void WriteToFile()
		{
			// Action 3 writes to the file whose name is the root part's Data, read as Latin-1.
			RunAction(3);
		}
		
				public void WriteToBytes()
		{
			// Action 4 puts the written message bytes into the root part's Data, replacing what
			// was there.
			RunAction(4);
		}
		
						public void WriteToStream(ByteStream stream)
		{
			outputStream = stream;
			// PerformAction closes outFile in its finally block, so the caller's stream is closed
			// once writing ends.
			RunAction(7);
		}
		
				public void ResetParser()
		{
			// Action 5 clears the parts and the root part under the busy check but keeps all
			// options.
			RunAction(5);
		}
		
				public void ReadText(string path)
		{
			// The stored path is used by WritePart when it decodes a part to a temporary file.
			tempFilePath = StringUtil2.Normalize(path);
		}
		
				public string GetTempFilePath()
		{
			return tempFilePath;
		}
		
				public int GetCurrentAction()
		{
			// Nonzero only while PerformAction is running an action; its finally block resets it
			// to 0.
			return currentAction;
		}
		
				public string GetBoundary()
		{
			// An empty boundary makes ParseMessage treat the body as one part and makes
			// BuildHeaderText generate a boundary when writing.
			return rootPart.GetBoundary();
		}
		
			/// <summary>
		/// Boundary sets the boundary of the MIME message.
		/// </summary>
		public void SetBoundary(string value)
		{
			this.rootPart.SetBoundary(value);
		}
		
				public string GetContentType()
		{
			return this.rootPart.GetContentType();
		}
		
			/// <summary>
		/// ContentType sets the content type of the entire MIME message.
		/// </summary>
		public void SetContentType(string value)
		{
			// Calling Equals on value means a null value throws NullReferenceException. An equal
			// value skips SetContentType on the root part.
			if (value.Equals(this.rootPart.GetContentType()))
			{
				return;
			}
			
			this.rootPart.SetContentType(value);
		}
		
				public string GetContentEncoding()
		{
			return this.rootPart.GetContentTypeValue();
		}
		
				public void SetContentEncoding(string value)
		{
			// As in SetContentType, null throws and an equal value is skipped.
			if (value.Equals(this.rootPart.GetContentTypeValue()))
			{
				return;
			}
			
			this.rootPart.ParseContentTypeParams(value);
		}
		
		/// <summary>
		/// After a file or byte parse (lastAction 1 or 2) the root part's Data still holds the file
		/// name or source bytes. WritePart is therefore run to decode the root's own body range
		/// into Data. In any other state Data is returned unchanged.
		/// </summary>
		public byte[] GetPartBytes()
		{
			if (lastAction != 2 && lastAction != 1)
			{
				return this.rootPart.Data;
			}
			
			try
			{
				WritePart(this.rootPart, false);
				return this.rootPart.Data;
			}
			catch (CodedException)
			{
			}
			
			return AuthenticatorSettings.EmptyBytes;
		}
		
				public void SetPartBytesRange(byte[] data, int offset, int length)
		{
			// Copies the slice first, so later changes to the caller's array do not reach the root
			// part.
			SetPartBytes(StringUtil2.CopyRange(data, offset, length));
		}
		
		public void SetPartBytes(byte[] data)
		{
			// A null value is stored as an empty array, so later readers of Data never see null.
			this.rootPart.Data = data ?? AuthenticatorSettings.EmptyBytes;
		}
		
						public void SetPartBodyRange(int index, byte[] data, int offset, int length)
		{
			// Copies the slice and stores it as the body of part index; GetPart validates the
			// index.
			SetPartBodyBytes(index, StringUtil2.CopyRange(data, offset, length));
		}
		
				public ObjectList GetHeaders()
		{
			return this.rootPart.GetHeaders();
		}
		
						public void SetHeaders(ObjectList headers)
		{
			this.rootPart.LoadHeaders(headers);
		}
		
			public string GetBodyText()
		{
			return this.rootPart.GetHeaderText();
		}
		
				/// <summary>
				/// The parse actions turn this header text into headerData. When it is not empty,
				/// ParseMessage uses it as the root headers and does not read headers from the
				/// input, which is then taken to start at the body.
				/// </summary>
				public void SetBodyText(string value)
		{
			this.rootPart.LoadHeaderText(value);
		}
		
		public bool GetDontQuoteBoundary()
		{
			return dontQuoteBoundary;
		}
		
				public void SetDontQuoteBoundary(bool value)
		{
			dontQuoteBoundary = value;
		}
		
				public bool GetAllowBlankLine()
		{
			return this.allowBlankLine;
		}
		
				public void SetAllowBlankLine(bool value)
		{
			this.allowBlankLine = value;
		}
		
				public ObjectList GetParts()
		{
			return parts;
		}
		
				public MimePart GetPart(int index)
		{
			// Every per-index accessor below goes through this check, so a bad index raises 202
			// and never an out-of-range exception from the list.
			if (index < 0 || index >= parts.Size())
			{
				throw new CodedException(202, "MIMEPart index was outside the bounds of the array.");
			}
			
			return (MimePart)parts.Get(index);
		}
		
				public string GetPartName(int index)
		{
			return this.GetPart(index).GetContentId();
		}
		
				public void SetPartName(int index, string value)
		{
			this.GetPart(index).SetContentId(value);
		}
		
				public string GetPartContentType(int index)
		{
			return this.GetPart(index).GetContentType();
		}
		
				public void SetPartContentType(int index, string value)
		{
			this.GetPart(index).SetContentType(value);
		}
		
				public string GetPartContentEncoding(int index)
		{
			return this.GetPart(index).GetContentTypeValue();
		}
		
				public void SetPartContentEncoding(int index, string value)
		{
			this.GetPart(index).ParseContentTypeParams(value);
		}
		
				public string GetPartContentId(int index)
		{
			return this.GetPart(index).GetContentDisposition();
		}
		
				public void SetPartContentId(int index, string value)
		{
			this.GetPart(index).SetContentDisposition(value);
		}
		
				public string GetPartContentDisposition(int index)
		{
			return this.GetPart(index).GetDispositionValue();
		}
		
				public void SetPartContentDisposition(int index, string value)
		{
			this.GetPart(index).ParseDispositionParams(value);
		}
		
		public int GetPartKind(int index)
		{
			return this.GetPart(index).GetEncodingIndex();
		}
		
				public void SetPartKind(int index, int value)
		{
			this.GetPart(index).SetEncodingIndex(value);
		}
		
				/// <summary>
				/// Decodes one part's body range from the source of the last parse into memory or a
				/// temporary file. The source depends on lastAction: 1 reopens the file named by
				/// sourceData, 2 reads sourceData as bytes, 6 reuses the caller's stream.
				/// OffsetLimitedStream seeks to DataPosition and limits reading to DataLength
				/// bytes.
				/// </summary>
				public void WritePart(MimePart part, bool toTempFile)
		{
			ByteStream workStream = null;
			int workStreamBasePos = 0;
			
			try
			{
				// Passed as closeStream to OffsetLimitedStream. It is cleared for the caller's
				// stream so that closing the codec input does not close that stream.
				bool oFlag = true;
				switch (this.lastAction)
				{
					case 1:
						try
						{
							string filenameStr;
							// The file name was stored as bytes; it is decoded with the codec's
							// charset when one is set, otherwise as Latin-1, the same way
							// PerformAction decoded it.
							if (mimeCodec.GetFullCharset().Length > 0)
							{
								filenameStr = StringUtil2.GetString(this.sourceData, mimeCodec.GetFullCharset());
							}
							else
							{
								filenameStr = StringUtil2.ToLatin1String(this.sourceData);
							}
							
							workStream = new BufferedInput(new FileInputStream(filenameStr));
						}
						catch (System.IO.IOException)
						{
							throw new CodedException(303, "Could not open file \"" + StringUtil2.ToLatin1String(this.rootPart.Data) + "\".");
						}
						
						break;
					case 2:
						workStream = new MemoryByteInputStream(this.sourceData);
						break;
					case 6:
						workStream = this.inputStream;
						try
						{
							// Records Available() before reading. The finally block seeks by the
							// change, which is negative after reading: with 1000 available before
							// and 700 after, it seeks by -300 and the stream is back where it
							// started.
							workStreamBasePos = this.inputStream.Available();
						}
						catch (System.IO.IOException)
						{
						}
						
						oFlag = false;
						break;
				}
				
				this.codec.Input = new OffsetLimitedStream(workStream, (long)part.DataPosition, (long)part.DataLength, oFlag);
				
				FileHandle outFile = null;
				if (toTempFile)
				{
					try
					{
						outFile = FileHandle.FromPath(this.tempFilePath);
						this.codec.Output = new BufferedOutput(new FileOutputStream(outFile));
					}
					catch (System.IO.IOException)
					{
						throw new CodedException(306, "Could not create temporary file.");
					}
				}
				else
				{
					this.codec.Output = new MemoryOutputStream();
				}
				
				try
				{
					// Encoding index 1 is decoded as quoted-printable, 2 as base64 and 5 as
					// uuencode. Any other index is copied unchanged.
					switch (part.GetEncodingIndex())
					{
						case 1:
							codec.DecodeQuotedPrintableStream(this.ignoreInvalidQp);
							break;
						case 2:
							codec.DecodeBase64Stream();
							break;
						case 5:
							codec.DecodeUuStream();
							// Only the uudecode path flushes the codec output explicitly.
							codec.FlushOutput();
							break;
						default:
							/// Do a straight copy
							int numBytes;
							byte[] copyBuffer = new byte[65536];
							while ((numBytes = this.codec.Input.Read(copyBuffer)) > 0)
							{
								this.codec.Output.Write(copyBuffer, 0, numBytes);
							}
							
							break;
					}
				}
				catch (System.IO.IOException)
				{
					throw new CodedException(304, "Could not write to file.");
				}
				
				if (toTempFile)
				{
					// Temporary file output stores the file's absolute path as the part's source
					// text, so GetPartFilePath later returns it. Memory output replaces the part's
					// Data.
					part.SetText(outFile.GetAbsolutePath());
				}
				else
				{
					part.Data = ((MemoryOutputStream)this.codec.Output).ToArray();
				}
			}
			finally
			{
				// The caller's stream (action 6) is left open here; the seek below restores its
				// position.
				if (this.codec.Input != null && 6 != this.lastAction)
				{
					try
					{
						this.codec.Input.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				
				if (this.codec.Output != null)
				{
					try
					{
						this.codec.Output.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				
				if (6 == this.lastAction && this.inputStream != null)
				{
					try
					{
						this.inputStream.Seek(this.inputStream.Available() - workStreamBasePos);
					}
					catch (System.IO.IOException)
					{
					}
				}
				
				// Clearing Input and Output leaves the shared codec ready for the next WritePart
				// or WritePartBody call.
				this.codec.Input = null;
				this.codec.Output = null;
			}
		}
				
				public string GetPartFilePath(int index)
		{
			return this.GetPart(index).GetSourceText();
		}
		
				public void SetPartFilePath(int index, string value)
		{
			this.GetPart(index).SetText(value);
		}
		
				public byte[] GetPartRawBytes(int index)
		{
			MimePart p = this.GetPart(index);
			// Slices the root part's Data directly, so the result is the undecoded body only when
			// Data holds the message bytes, as after a byte parse. With DataPosition 120 and
			// DataLength 40 it returns bytes 120 to 159.
			return StringUtil2.CopyRange(this.rootPart.Data, (int)p.DataPosition, (int)p.DataLength);
		}
		
				public byte[] GetPartBytesAt(int index)
		{
			return this.GetPart(index).GetData();
		}
		
				public void SetPartBodyBytes(int index, byte[] data)
		{
			this.GetPart(index).SetData(data);
		}
		
				public string GetPartDescription(int index)
		{
			return this.GetPart(index).GetFileName();
		}
		
				public void SetPartDescription(int index, string value)
		{
			this.GetPart(index).SetFileName(value);
		}
		
				public string GetPartCharset(int index)
		{
			return this.GetPart(index).GetName();
		}
		
				public void SetPartCharset(int index, string value)
		{
			this.GetPart(index).SetName(value);
		}
		
				public string GetPartBodyText(int index)
		{
			return this.GetPart(index).GetHeaderText();
		}
		
				public void SetPartBodyText(int index, string value)
		{
			this.GetPart(index).LoadHeaderText(value);
		}
		
				public int GetPartSize(int index)
		{
			// WriteMessage adds these sizes to set the progress share of each part.
			return this.GetPart(index).GetDataLength();
		}
		
				public int GetPartCount()
		{
			return parts.Size();
		}
		
				public void RemovePartAt(int index)
		{
			if (index < 0 && index >= maxParts)
			{
				throw new CodedException(InvalidPartIndexError, "Invalid PartIdx index.");
			}
			
			// SetCount(index) truncates the list to index entries, so the part at index and every
			// part after it are removed: with 5 parts, index 2 leaves parts 0 and 1.
			parts.SetCount(index);
		}
		
		/// <summary>
		/// Splits the input into the root headers, the root body and then each part's headers and
		/// body range. Only positions are kept; no body bytes are stored. length is the total input
		/// size and is used for progress and for the single-part case.
		/// </summary>
		internal void ParseMessage(ByteStream stream, long length)
		{
			// The scanner starts with the header separator as its boundary, so the first read
			// stops at the end of the root headers.
			BoundaryScanner scanner = new BoundaryScanner(new ProgressReportingStream(stream, length, 0, 100, this, base.a), AuthenticatorSettings.HeaderSeparator);
			if (this.headerData.Length == 0)
			{
				ByteBuffer4 sb = new ByteBuffer4();
				sb.AssignAll(scanner.ReadAllBytes());
				// Adds a CRLF so the last header line is terminated before ReadPartHeaders parses
				// the block.
				sb.Append(AuthenticatorSettings.CrLf);
				this.headerData = sb.ToArray();
			}
			
			ReadPartHeaders(this.rootPart);
			
			if (requireVersionHeader)
			{
				ObjectList origHeaderCopy = rootPart.GetHeaders();
				string mimeVersionSoFar = "";
				
				for (int vn = 0; vn < origHeaderCopy.Size(); ++vn)
				{
					CertificateEntry2 field = (CertificateEntry2)origHeaderCopy.Get(vn);
					if (field.NameEquals("MIME-Version"))
					{
						mimeVersionSoFar = field.GetValue();
						// Parenthesized comments are removed before the compare, so "1.0
						// (generated)" passes. A missing header leaves "" and fails with 281.
						mimeVersionSoFar = PatternMatcher.ReplaceMatch(mimeVersionSoFar, "(\\([^\\)]*\\))", "").Trim();
						break;
					}
				}
				
				if (!(mimeVersionSoFar.Equals("1.0")))
				{
					throw new CodedException(281, "Unknown MIME Version.");
				}
			}
			
			// The scanner now stands just past the header separator, so this is the first byte of
			// the root body.
			rootPart.DataPosition = scanner.GetPosition();
			if (this.GetBoundary().Length == 0)
			{
				// Without a boundary the rest of the input is one part: a length of 1000 and a
				// body start of 200 give 800 bytes, and the root itself is added as the only part.
				this.rootPart.DataLength = length - this.rootPart.DataPosition;
				this.parts.Add(this.rootPart);
			}
			else
			{
				// With terminator checking on, a boundary match counts only when a hyphen, CR, LF,
				// space or tab follows it. This keeps "--abc" from matching inside "--abcdef".
				scanner.SetCheckTerminator(true);
				scanner.SetBoundary(StringUtil2.GetLatin1Bytes("--" + GetBoundary()));
				// Consumes the preamble up to the first boundary; the decoded text is not used.
				scanner.ReadAllText(mimeCodec);
				
				// The position is now just past "--" plus the boundary, so that marker's length is
				// subtracted. With boundary "abc", a body start of 10 and a marker ending at 55,
				// DataLength = 55 - 10 - 5 = 40.
				this.rootPart.DataLength = scanner.GetPosition() - this.rootPart.DataPosition - (this.GetBoundary().Length + 2);
				
				string boundary = "--" + GetBoundary();
				// The extra 2 covers the CRLF before each delimiter, which belongs to the
				// delimiter and not to the body: "--abc" gives 7 bytes, the length of "\r\n--abc".
				int boundarySize = boundary.Length + 2;
				
				while (maxParts == -1 || parts.Size() < maxParts)
				{
					scanner.SetCheckTerminator(false);
					scanner.SetBoundary(AuthenticatorSettings.HeaderSeparator);
					// Reads from just past the boundary marker to the next blank line: the rest of
					// the boundary line (a CRLF, or "--" for the closing delimiter) followed by
					// the part's header lines.
					byte[] skipped = scanner.ReadAllBytes();
					
					// When blank lines before headers are allowed and the first read is empty, the
					// next block is read. A CRLF is put in front of it when it looks like headers
					// so the CRLF-stripping branch below treats it like a normal block.
					if (skipped.Length == 0 && GetAllowBlankLine())
					{
						skipped = scanner.ReadAllBytes();
						
						if (skipped.Length != 0 && !ByteBuffer4.StartsWith(skipped, StringUtil2.GetLatin1Bytes("--")) && !ByteBuffer4.StartsWith(skipped, AuthenticatorSettings.CrLf))
						{
							ByteBuffer4 sb = new ByteBuffer4(AuthenticatorSettings.CrLf);
							sb.Append(skipped);
							skipped = sb.ToArray();
						}
					}
					
					// "--" right after the boundary is the closing delimiter, so parsing ends.
					if (ByteBuffer4.StartsWith(skipped, StringUtil2.GetLatin1Bytes("--")))
					{
						break;
					}
					
					MimePart p = CreateNewPart();
					// Drops the CRLF that ends the boundary line; the rest is the header block,
					// closed with a CRLF. A block without that leading CRLF gives the part no
					// headers.
					if (ByteBuffer4.StartsWith(skipped, AuthenticatorSettings.CrLf))
					{
						ByteBuffer4 sb = new ByteBuffer4();
						sb.Assign(skipped, 2, skipped.Length - 2);
						sb.Append(AuthenticatorSettings.CrLf);
						this.headerData = sb.ToArray();
					}
					else
					{
						headerData = AuthenticatorSettings.EmptyBytes;
					}
					
					ReadPartHeaders(p);
					p.DataPosition = scanner.GetPosition();
					scanner.SetCheckTerminator(true);
					scanner.SetBoundary(StringUtil2.GetLatin1Bytes(boundary));
					// ReachedFinalBoundary drains up to the next boundary and returns false when
					// the input ends first.
					if (!scanner.ReachedFinalBoundary())
					{
						if (IsOaepEnabled())
						{
							// Without a closing boundary there is nothing to subtract, so the body
							// runs to the end of the input.
							p.DataLength = scanner.GetPosition() - p.DataPosition;
							AddPart(p);
							break;
						}
						else
						{
							throw new CodedException(282, "No MIME-boundary found.");
						}
					}
					
					// boundarySize removes the trailing "\r\n--" plus the boundary from the body
					// length.
					p.DataLength = scanner.GetPosition() - p.DataPosition - boundarySize;
					AddPart(p);
				}
			}
			
			try
			{
				// Moves the stream back by every byte the scanner pulled. A caller's stream
				// (action 6) is left open and is sought again later by WritePart.
				stream.Seek(-scanner.GetTotalRead());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex);
			}
		}
		
				protected internal MimePart CreatePart()
		{
			return new MimePart(false, this);
		}
		
				protected internal MimePart CreateNewPart()
		{
			return new MimePart(false, this);
		}
		
		internal void SetBoundaryPrefix(string prefix)
		{
						boundaryPrefix = prefix;
		}
		
		private string BuildHeaderText(MimePart part)
		{
			if (ReferenceEquals(part, this.rootPart) && GetBoundary().Length == 0)
			{
				// A root part without a boundary gets one made from boundaryPrefix and a value
				// from the shared Random, so writing always has a delimiter.
				SetBoundary(boundaryPrefix + StringUtil2.ToLatin1String(StringUtil2.Encode(1, StringUtil2.ToBigEndian(MultipartMessage.random.Next()))));
			}
			
			if (ReferenceEquals(part, this.rootPart) && part.GetContentType().Equals(""))
			{
				// An empty root content type defaults to multipart/mixed.
				part.SetContentType("multipart/mixed");
			}
			
			TextBuffer2 outStr = new TextBuffer2();
			
			ObjectList hdrs = part.GetHeaders();
			if (ReferenceEquals(part,this.rootPart))
			{
				ObjectList tmpHdrs = part.GetHeaders();
				if (!HeaderParser.ContainsHeader(tmpHdrs, "MIME-Version"))
				{
					// Puts a MIME-Version 1.0 entry first in the list from GetHeaders when no such
					// header is present.
					tmpHdrs.Insert(new CertificateEntry2("MIME-Version","1.0"),0);
				}
			}
			
			for (int i = 0; i < hdrs.Size(); i++)
			{
				CertificateEntry2 hdr = (CertificateEntry2)hdrs.Get(i);
				string hdrStr = hdr.GetName() + ": ";
				// Folding uses the codec's encoder with a width of 70. With dontFoldHeaders the
				// name and raw value are written on one line. Every header ends in CRLF; the blank
				// line after the block is left to the caller.
				if (!this.dontFoldHeaders)
				{
					outStr.Append(mimeCodec.EncodeWithLanguage(hdrStr, hdr.GetValue(), 70));
				}
				else
				{
					outStr.Append(hdrStr + hdr.GetValue());
				}
				
				outStr.Append("\r\n");
			}
			
			return outStr.ToString();
		}
		
		/// <summary>
		/// Decodes headerData to text, parses it into header entries and decodes each value through
		/// the codec. It then reports every header to the event sink before the part takes them.
		/// </summary>
		private void ReadPartHeaders(MimePart part)
		{
			string charset = mimeCodec.DecodeBytes(this.headerData);
			ObjectList headers = new ObjectList();
			HeaderParser.ParseInto(headers, charset);
			for (int i = 0; i < headers.Size(); i++)
			{
				CertificateEntry2 hdrCopy = (CertificateEntry2)headers.Get(i);
				hdrCopy.SetValue(mimeCodec.DecodeHeader(hdrCopy.GetValue()));
			}
			
			// parts.Size() is the index this part will have, because AddPart runs after this
			// method; the root part is reported as -1.
			int bodyNum = this.parts.Size();
			if (ReferenceEquals(part, this.rootPart))
			{
				bodyNum = -1;
			}
			
			for (int i = 0; i < headers.Size(); i++)
			{
				CertificateEntry2 checkHeader = (CertificateEntry2)headers.Get(i);
				NotifyPartHeader(bodyNum, checkHeader.GetName(), StringUtil2.GetLatin1Bytes(checkHeader.GetValue()));
			}
			
			part.ApplyHeadersFiltered(headers, true, ReferenceEquals(part,this.rootPart));
			
			// alternateCharsetNames holds ";"-separated "from:to" pairs matched without regard to
			// case. With "x-sjis:shift_jis" a part charset of "X-SJIS" becomes "shift_jis". The
			// loop keeps checking with the replaced charset, so "a:b;b:c" takes "a" on to "c".
			if (alternateCharsetNames.Length > 0 && part.Charset.Length > 0 && alternateCharsetNames.ToLower().Contains(part.Charset.ToLower() + ":"))
			{
				string[] st2 = StringUtil2.Split(alternateCharsetNames, ";", true);
				
				for (int i = 0; i < st2.Length; i++)
				{
					if (st2[i].ToLower().StartsWith(part.Charset.ToLower() + ":"))
					{
						part.Charset = st2[i].Substring(part.Charset.Length + 1);
					}
				}
			}
		}

		private void WritePartAt(ByteStream stream, int index)
		{
			WritePartBody(stream, this.GetPart(index));
		}

		/// <summary>
		/// Writes one part body to stream, encoded to the part's encoding. The source is the part's
		/// content stream if it has one, else the file named by its source text, else its Data.
		/// </summary>
		private void WritePartBody(ByteStream stream, MimePart part)
		{
			try
			{
				ByteStream workStream;
				
				if (part.GetContentSource() != null)
				{
					workStream = part.GetContentSource();
				}
				else if (part.GetSourceText().Length > 0)
				{
					try
					{
						workStream = new BufferedInput(new FileInputStream(part.GetSourceText()));
					}
					catch (System.IO.IOException)
					{
						throw new CodedException(4, "Could not open file \"" + part.GetSourceText() + "\" for read.");
					}
				}
				else
				{
					workStream = new MemoryByteInputStream(part.Data);
				}
				
				int psize = part.GetDataLength();
				// Each part gets a share of the progress range in proportion to its size: with
				// totalSize 1001 and a 500-byte part, the share is 49 percent, starting at the
				// running progressPercent.
				int totpct = (int)((psize * 100) / this.totalSize);
				
				this.codec.Input = new ProgressReportingStream(workStream, psize, this.progressPercent, this.progressPercent + totpct, this, base.a);
				this.codec.Output = stream;
				this.progressPercent += totpct;
				try
				{
					int codeType = part.GetEncodingIndex();
					// Index 1 is encoded as quoted-printable and 2 as base64. Every other index,
					// including 5, is copied unchanged.
					switch (codeType)
					{
						case 1:
							codec.EncodeQuotedPrintableStream();
							break;
						case 2:
							codec.EncodeBase64Stream();
							break;
						default:
							int numBytes;
							byte[] copyBuffer = new byte[20000];
							while ((numBytes = codec.Input.Read(copyBuffer)) > 0)
							{
								codec.Output.Write(copyBuffer, 0, numBytes);
							}
							
							break;
					}
					
					return;
				}
				catch (System.IO.IOException)
				{
					throw new CodedException(304, "Could not write to file.");
				}
			}
			finally
			{
				// The part's input is closed here, including a content stream it supplied. The
				// output stream belongs to WriteMessage's caller and stays open.
				if (codec.Input != null)
				{
					try
					{
						codec.Input.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				
				codec.Input = null;
				codec.Output = null;
			}
		}
		
				internal void SetWriteLeadingCrlf(bool value)
		{
			this.writeLeadingCrlf = value;
		}
		
				private static void WriteBytes(ByteStream stream, byte[] data)
		{
			WriteBytesRange(stream, data, 0, data.Length);
		}
		
				private static void WriteBytesRange(ByteStream stream, byte[] data, int offset, int length)
		{
			try
			{
				stream.Write(data, offset, length);
			}
			catch (System.Exception e)
			{
				// Any exception from the underlying write is rethrown as code 304.
				throw new CodedException(e, 304, "Could not write to file.");
			}
		}
		
				/// <summary>
				/// Writes [root headers] CRLF "--b", then for each part CRLF, headers, CRLF, body,
				/// CRLF, "--b", and finally "--\r\n". BuildHeaderText runs for the root even when
				/// headers are not written, because that call creates a missing boundary.
				/// </summary>
				private void WriteMessage(ByteStream stream)
		{
			string hdrstring = BuildHeaderText(this.rootPart);
			if (includeHeaders)
			{
				WriteBytes(stream, StringUtil2.GetLatin1Bytes(hdrstring));
			}
			
			// With no parts nothing is written after the optional root headers.
			if (this.parts.Size() > 0)
			{
				if (this.writeLeadingCrlf)
				{
					WriteBytes(stream, AuthenticatorSettings.CrLf);
				}
				
				byte[] boundaryStr = StringUtil2.GetLatin1Bytes("--" + GetBoundary());

				WriteBytes(stream, boundaryStr);
				this.progressPercent = 0;
				
				// Starts at 1 so the division in WritePartBody cannot be by zero when every part
				// is empty.
				this.totalSize = 1;
				for (int i = 0; i < this.parts.Size(); ++i)
				{
					this.totalSize += GetPartSize(i);
				}
				
				for (int i = 0; i < this.parts.Size(); i++)
				{
					MimePart p = this.GetPart(i);
					WriteBytes(stream, AuthenticatorSettings.CrLf);
					WriteBytes(stream, StringUtil2.GetLatin1Bytes(BuildHeaderText(p)));
					WriteBytes(stream, AuthenticatorSettings.CrLf);
					
					WritePartAt(stream, i);
					
					WriteBytes(stream, AuthenticatorSettings.CrLf);
					WriteBytes(stream, boundaryStr);
				}
				
				WriteBytes(stream, StringUtil2.GetLatin1Bytes("--\r\n"));
			}
		}
		
				public bool IsIdle()
		{
			return this.currentAction == 0;
		}
		
				public void RunAction(int action)
		{
			PerformAction(action);
		}
		
				private void PerformAction(int action)
		{
			// Only the check-and-set of currentAction is locked; the action runs outside the lock.
			// A second caller gets BusyError and is not blocked.
			lock (base.a)
			{
				if (this.currentAction != 0)
				{
					throw new CodedException(BusyError, "Busy performing current action.");
				}
				
				this.currentAction = action;
			}
			
			ByteStream inFile = null;
			ByteStream outFile = null;
			
			try
			{
				switch (action)
				{
					case 1:
						//// Load file
						
						//// keep the source data, the reset replaces the root part
						this.sourceData = this.rootPart.Data;
						
						string fnam;
						
						if (mimeCodec.GetFullCharset().Length > 0)
						{
							this.headerData = StringUtil2.GetBytes(GetBodyText(), mimeCodec.GetFullCharset());
							fnam = StringUtil2.GetString(this.sourceData, mimeCodec.GetFullCharset());
						}
						else
						{
							this.headerData = StringUtil2.GetLatin1Bytes(GetBodyText());
							fnam = StringUtil2.ToLatin1String(this.sourceData);
						}
						
						inFile = new BufferedInput(new FileInputStream(fnam));
						
						this.GetHashAlgorithm();
						this.rootPart.Data = this.sourceData;
						
						// The file length serves as the message length for progress and for the
						// single-part case.
						ParseMessage(inFile, new FileHandle(fnam).Length);
						break;
					
					case 2:
						//// load bytes
						
						//// keep the source data, the reset replaces the root part
						this.sourceData = this.rootPart.Data;
						
						if (mimeCodec.GetFullCharset().Length > 0)
						{
							this.headerData = StringUtil2.GetBytes(GetBodyText(), mimeCodec.GetFullCharset());
						}
						else
						{
							this.headerData = StringUtil2.GetLatin1Bytes(GetBodyText());
						}
						
						inFile = new MemoryByteInputStream(this.rootPart.Data);
						
						this.GetHashAlgorithm();
						this.rootPart.Data = this.sourceData;
						
						ParseMessage(inFile, this.sourceData.Length);
						break;
					
					case 6:
						//// load stream
						
						//// keep the source data, the reset replaces the root part
						this.sourceData = this.rootPart.Data;
						
						if (mimeCodec.GetFullCharset().Length > 0)
						{
							this.headerData = StringUtil2.GetBytes(GetBodyText(), mimeCodec.GetFullCharset());
						}
						else
						{
							this.headerData = StringUtil2.GetLatin1Bytes(GetBodyText());
						}
						
						inFile = this.inputStream;
						
						this.GetHashAlgorithm();
						this.rootPart.Data = this.sourceData;
						
						// Available() on the caller's stream serves as the message length.
						ParseMessage(inFile, inFile.Available());
						break;
					
					case 3:
						outFile = new BufferedOutput(new FileOutputStream(StringUtil2.ToLatin1String(this.rootPart.Data)));
			
						WriteMessage(outFile);
						break;
					
					case 4:
						outFile = new MemoryOutputStream();
			
						WriteMessage(outFile);
						this.rootPart.Data = ((MemoryOutputStream)outFile).ToArray();
						break;
					
					case 7:
						outFile = this.outputStream;
			
						WriteMessage(outFile);
						break;
					
					case 5:
						GetHashAlgorithm();
						break;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(303, "Could not open file.");
			}
			finally
			{
				// The caller's input stream (action 6) is left open so WritePart can read part
				// bodies from it later. outFile is closed for every write action, including a
				// caller-supplied stream.
				if (inFile != null && 6 != action)
				{
					try
					{
						inFile.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				
				if (outFile != null)
				{
					try
					{
						outFile.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}

				inFile = null;
				outFile = null;
				
				// Set even when the action failed, so GetPartBytes and WritePart pick the source
				// of the most recent attempt.
				this.lastAction = action;
				this.currentAction = 0;
			}
		}

		public void NotifyPartHeader(int partIndex, string name, byte[] value)
		{
			if (eventSink != null)
			{
				eventSink.OnPart(partIndex, name, value);
			}
		}
		
				public void NotifyProgress(int percent)
		{
			if (eventSink != null)
			{
				eventSink.OnProgress(percent);
			}
		}

		public void AddPart(MimePart part)
		{
			parts.Add(part);
		}
		
		/// <summary>
		/// Shared by all instances; BuildHeaderText draws from it for generated boundaries.
		/// </summary>
		private static System.Random random = new Random();
		private Base64Codec codec;
		/// <summary>
		/// currentAction is nonzero while an action runs; lastAction is the action that most
		/// recently finished and tells WritePart which source to reopen.
		/// </summary>
		private int currentAction, lastAction;
		private string boundaryPrefix = "boundary";
		/// <summary>
		/// -1 means unlimited.
		/// </summary>
		private int maxParts = 100;
		private bool dontQuoteBoundary, includeHeaders, allowBlankLine;
		/// <summary>
		/// headerData is the header block that ReadPartHeaders parses next. sourceData is the root
		/// Data saved before a parse, used to reopen the input.
		/// </summary>
		private byte[] headerData = AuthenticatorSettings.EmptyBytes, sourceData = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Sum of part sizes plus 1, used in WritePartBody to split the progress range.
		/// </summary>
		private long totalSize;
		private int progressPercent;
		private bool dontFoldHeaders, ignoreInvalidQp;
		private bool writeLeadingCrlf = true;
		private string tempFilePath = "";
		private ObjectList parts = new ObjectList();
		private MimePart rootPart;
		private ByteStream inputStream, outputStream;
		private PartEventSink eventSink;
		private MimeCodec mimeCodec = new MimeCodec();
		private bool requireVersionHeader, autoJapaneseCharset, allowMissingBoundary, sanitizeFilename;
		private string alternateCharsetNames = "";
				public const int WriteToFileAction = 3;
		
				public const int WriteToBytesAction = 4;
		
				public const int ResetAction = 5;
		
				public const int ParseFromStreamAction = 6;
		
				public const int InvalidPartIndexError = 0x0118;
		
				public const int UnknownMimeVersionError = 0x0119;
		
				public const int MissingBoundaryError = 0x011A;
		
				public const int ParseFailureError = 0x011B;
		
				public const int BusyError = 0x011C;
		
				public const int WriteFailureError = 0x011E;
		
				public const int ReadFailureError = 0x011F;
		
				public const int TempFileError = 0x0121;
		
				public const int StreamSeekingError = 0x0122;
		
				/// <summary>
				/// These values equal the action numbers that PerformAction switches on.
				/// </summary>
				protected internal const int OperationNone = 0x0000;
		
				protected internal const int OperationParseFromFile = 0x0001;
		
				protected internal const int OperationParseFromBytes = 0x0002;
		
				protected internal const int OperationWriteToFile = 0x0003;
		
				protected internal const int OperationWriteToBytes = 0x0004;
		
				protected internal const int OperationReset = 0x0005;
		
				protected internal const int OperationParseFromStream = 0x0006;
		
				protected internal const int OperationWriteToStream = 0x0007;
		
				private const int MaxLineLength = 0x4C;
		
				public const int StateIdle = 0x0000;
		
				public const int StateFileLoaded = 0x0001;
		
				public const int StateBytesLoaded = 0x0002;
		
				public const int StateWritten = 0x0003;
		
				public const int StateSaved = 0x0004;
		
				public const int StateCleared = 0x0005;
		
				private const int DirectionIn = 1;
		
				private const int DirectionOut = 2;
		
				private const int SourceFile = 1;
		
				private const int SourceMemory = 2;
	}
	/// <summary>
	/// ProgressReportingStream wraps an input stream and reports read progress to its message.
	/// </summary>
	internal sealed class ProgressReportingStream : ByteStream
	{
		/// <summary>
		/// reportInterval is the number of bytes per percent point: a length of 1000 over 0 to 100
		/// reports about every 10 bytes. An empty range falls back to 1,000,000 bytes.
		/// </summary>
		internal ProgressReportingStream(ByteStream stream, long length, int fromPercent, int toPercent, MultipartMessage message, object lockObject)
		{
			source = stream;
			totalLength = length;
			startPercent = fromPercent;
			endPercent = toPercent;
			owner = message;
			syncRoot = lockObject;
			reportInterval = (toPercent > fromPercent) ? totalLength / (toPercent - fromPercent) : (long)1000000;
		}
		
		/// <summary>
		/// Reports only once more than reportInterval bytes have been read since the last report.
		/// The percent is scaled into the range: 250 of 1000 bytes over 0 to 100 reports 25.
		/// </summary>
		private void ReportProgress(int count)
		{
			bytesRead += count;
			
			if (bytesRead - lastReported > reportInterval)
			{
				lock (syncRoot)
				{
					// A zero total length gives no report, avoiding a division by zero.
					if (totalLength != 0)
					{
						owner.NotifyProgress(startPercent + (int)((bytesRead * (endPercent - startPercent)) / totalLength));
					}
					
					lastReported = bytesRead;
				}
			}
		}
		
				public override int ReadByte()
		{
			int r = source.ReadByte();
			ReportProgress(1);
			return r;
		}
		
				public override int Read(byte[] buffer)
		{
			int r;
			
			r = source.Read(buffer);
			ReportProgress(r);
			
			return r;
		}
		
				public override int Read(byte[] buffer, int offset, int count)
		{
			int r = source.Read(buffer, offset, count);
			ReportProgress(r);
			return r;
		}
		
				public override long Seek(long offset)
		{
			long r = source.Seek(offset);
			// The seek offset is added to the count, so a later report reflects the new position.
			bytesRead += offset;
			return r;
		}
		
				public override void Close()
		{
			source.Close();
		}
		
		private ByteStream source;
		private long totalLength;
		private int startPercent, endPercent;
		private long bytesRead, lastReported, reportInterval;
		private object syncRoot;
		private MultipartMessage owner;
	}
	
	/// <summary>
	/// MIMEInputStream is an Inputstream class used to create substreams of an InputStream by finding blocks that are separated by a boundary.
	/// </summary>
	internal sealed class BoundaryScanner : ByteStream
	{
		/// <summary>
		/// Buffers the source and returns data in blocks separated by the current boundary. Read
		/// returns -2 when it reaches a boundary (the marker is consumed) and -1 at end of input.
		/// </summary>
		internal BoundaryScanner(ByteStream stream, byte[] initialBoundary)
		{
			source = stream;
			this.boundary = initialBoundary;
		}
		
		private void FindBoundary()
		{
			// refillMark is the point past which a boundary could straddle the buffer end: with
			// bufferEnd 20000 and a 7-byte boundary it is 19994. Reaching it triggers a refill
			// before the scan goes on.
			this.refillMark = this.bufferEnd - this.boundary.Length + 1;
			
			int start = this.position;
			while (true)
			{
				start = ByteBuffer4.SearchForward(buffer, this.boundary, start, this.bufferEnd);
				
				// A match that ends at the buffer end cannot have its next byte checked, so it is
				// accepted as is.
				if (!this.checkTerminator || start == -1 || start + this.boundary.Length >= buffer.Length)
				{
					break;
				}
				
				byte fc = this.buffer[start + this.boundary.Length];
				if (fc == 45 || fc == 13 || fc == 10 || fc == 32 || fc == 9)
				{
					break;
				}
				
				start += this.boundary.Length;
			}
			
			if (start != -1)
			{
				this.boundaryPos = start;
			}
			else
			{
				// One past the data, so position can never equal it and no boundary is reported.
				this.boundaryPos = this.bufferEnd + 1;
			}
		}
		
				public void SetCheckTerminator(bool value)
		{
			this.checkTerminator = value;
		}
		
				internal void SetBoundary(byte[] value)
		{
			// The boundary can change in the middle of a stream; found marks whether the new
			// boundary has been reached.
			this.found = false;
			this.boundary = value;
			// Refills when fewer bytes than the boundary length remain, so the first search sees a
			// whole candidate.
			if (this.position + value.Length > this.bufferEnd)
			{
				FillBuffer();
			}
			
			FindBoundary();
		}
		
				private void FillBuffer()
		{
			// Moves the unread bytes to the front of the buffer, then fills the rest from the
			// source. refillMark is shifted by the same amount.
			int n = this.bufferEnd - this.position;
			ArrayUtil.Copy(this.buffer, this.position, this.buffer, 0, n);
			
			this.refillMark -= this.position;
			this.position = 0;
			
			try
			{
				int read = this.source.Read(this.buffer, n, this.bufferSize - n);
				
				// A source result of -1 marks the end of input and counts as 0 bytes.
				if ((this.moreInput = !(read == -1)) == false)
				{
					read = 0;
				}
				
				this.bufferEnd = n + read;
				this.totalRead += read;
			}
			catch (System.IO.IOException ex)
			{
				// The exception is kept and thrown by the next ReadByte or Read.
				this.ioError = ex;
			}
		}
		
				private void GrowBuffer(int size)
		{
			int n = this.bufferEnd - this.position;
			byte[] tmp = this.buffer;
			// Replaces the buffer with one of the requested size and keeps the unread bytes at its
			// front.
			this.buffer = new byte[this.bufferSize = size];
			
			ArrayUtil.Copy(tmp, this.position, this.buffer, 0, n);
			this.position = 0;
			
			try
			{
				int read = this.source.Read(this.buffer, n, size - n);
				
				if ((this.moreInput = !(read == -1)) == false)
				{
					read = 0;
				}
				
				this.bufferEnd = n + read;
				this.totalRead += read;
			}
			catch (System.IO.IOException ex)
			{
				this.ioError = ex;
			}
		}
		
				public override int ReadByte()
		{
			if (this.ioError != null)
			{
				throw this.ioError;
			}
			
			if (this.moreInput == false)
			{
				if (this.position >= this.bufferEnd)
				{
					return -1;
				}
				
				return this.buffer[this.position++];
			}
			
			// At a boundary it skips the marker, searches for the next match and returns -2 in
			// place of a byte.
			if (this.position == this.boundaryPos)
			{
				this.position += this.boundary.Length;
				FindBoundary();
				this.found = true;
				return -2;
			}
			
			// At refillMark it refills, searches again and retries the read.
			if (this.position == this.refillMark)
			{
				FillBuffer();
				FindBoundary();
				return ReadByte();
			}
			
			return this.buffer[this.position++];
		}
		
				public bool IsBoundaryFound()
		{
			return this.found;
		}
		
				public override int Read(byte[] target, int offset, int count)
		{
			if (this.ioError != null)
			{
				throw this.ioError;
			}
			
			if (this.moreInput == false)
			{
				int n = ((count < this.bufferEnd - this.position) ? count : (this.bufferEnd - this.position));
				
				if (n == 0)
				{
					return -1;
				}
				
				ArrayUtil.Copy(this.buffer, this.position, target, offset, n);
				
				this.position += n;
				
				return n;
			}
			
			if (this.position == this.boundaryPos)
			{
				this.position += this.boundary.Length;
				FindBoundary();
				this.found = true;
				return -2;
			}
			
			// When the request would run into the boundary, only the bytes before it are returned;
			// the next call returns -2.
			if (this.position + count >= this.boundaryPos && this.boundaryPos < this.bufferEnd)
			{
				int n = this.boundaryPos - this.position;
				ArrayUtil.Copy(this.buffer, this.position, target, offset, n);
				
				this.position = this.boundaryPos;
				
				return n;
			}
			
			// A request that cannot fit with room for a boundary after it grows the buffer to
			// count plus the boundary length.
			if (this.position + count + this.boundary.Length > this.bufferEnd)
			{
				GrowBuffer(count + this.boundary.Length);
				FindBoundary();
				return Read(target, offset, count);
			}
			
			if (this.position + count > this.refillMark)
			{
				FillBuffer();
				FindBoundary();
				return Read(target, offset, count);
			}
			
			ArrayUtil.Copy(this.buffer, this.position, target, offset, count);
			this.position += count;
			return count;
		}
		
				/// <summary>
				/// Reads until Read returns a negative value, either a boundary or the end, and
				/// decodes the bytes through the given codec.
				/// </summary>
				internal string ReadAllText(MimeCodec codec)
		{
			byte[] bt = new byte[DefaultBufferSize];
			
			ByteBuffer4 tmp = new ByteBuffer4();
			
			try
			{
				int l;
				while ((l = Read(bt)) >= 0)
				{
					tmp.AppendRange(bt, 0, l);
				}
				
				return codec.DecodeBytes(tmp.ToArray());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex);
			}
		}
		
				internal byte[] ReadAllBytes()
		{
			byte[] bt = new byte[DefaultBufferSize];
			
			ByteBuffer4 tmp = new ByteBuffer4();
			
			try
			{
				int l;
				while ((l = Read(bt)) >= 0)
				{
					tmp.AppendRange(bt, 0, l);
				}
				
				return tmp.ToArray();
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex);
			}
		}
		
				internal long GetPosition()
		{
			// Absolute offset of the next unread byte: totalRead minus the bytes still buffered.
			// With totalRead 20000, bufferEnd 20000 and position 150 it is 150.
			return this.totalRead - (this.bufferEnd - this.position);
		}
		
				internal long GetTotalRead()
		{
			return this.totalRead;
		}
		
		/// <summary>
		/// Drains until Read returns a negative value. It returns true only when that value was -2,
		/// meaning a boundary was reached, and false at end of input.
		/// </summary>
		internal bool ReachedFinalBoundary()
		{
			byte[] tempbuf = new byte[DefaultBufferSize];
			
			int r;
			try
			{
				int l;
				while (true)
				{
					l = Read(tempbuf);
					r = l;
					
					if (l < 0)
					{
						break;
					}
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(305, "Could not read file.");
			}
			
			return r == -2;
		}
		
				public override void Close()
		{
			this.source.Close();
		}
		
		private ByteStream source;
		private byte[] boundary;
		private const int DefaultBufferSize = 20000;
		private int totalRead, position, refillMark, bufferEnd;
		internal System.IO.IOException ioError;
		private byte[] buffer = new byte[DefaultBufferSize];
		private bool found, checkTerminator, moreInput = true;
		/// <summary>
		/// boundaryPos starts past the buffer so nothing matches before the first FindBoundary.
		/// </summary>
		private int bufferSize = DefaultBufferSize, boundaryPos = DefaultBufferSize + 1;
	}
	/// <summary>
	/// OffsetLimitedStream reads a limited number of bytes of an input stream, starting at a given offset.
	/// </summary>
	internal sealed class OffsetLimitedStream : ByteStream
	{
		internal OffsetLimitedStream(ByteStream stream, long offset, long length) : this(stream, offset, length, true)
		{
		}
		
		/// <summary>
		/// A failed or short seek is stored and thrown on the first read, so construction does not
		/// throw.
		/// </summary>
		internal OffsetLimitedStream(ByteStream stream, long offset, long length, bool closeStream)
		{
			this.inner = stream;
			try
			{
				if (stream.Seek(offset) != offset)
				{
					this.error = new System.IO.IOException();
				}
			}
			catch (System.IO.IOException ex)
			{
				this.error = ex;
			}
			
			this.remaining = length;
			this.closeInner = closeStream;
		}
		
		/// <summary>
		/// Does not seek; reading starts at the stream's current position and the inner stream is
		/// closed with this one.
		/// </summary>
		internal OffsetLimitedStream(ByteStream stream, long length)
		{
			this.inner = stream;
			this.remaining = length;
		}
		
				public override int Read(byte[] target, int offset, int count)
		{
			// Clamps count to the room left in target, then reads byte by byte. It returns 0 when
			// nothing remains, which ends the copy loops in WritePart.
			if (offset + count > target.Length)
			{
				count = target.Length - offset;
			}
			
			int n;
			for (n = 0; n < count; n++)
			{
				int o;
				if ((o = ReadByte()) == -1)
				{
					break;
				}
				
				target[offset++] = (byte)o;
			}
			
			return n;
		}
		
				public override int ReadByte()
		{
			if (this.error != null)
			{
				throw this.error;
			}
			
			// A remaining count of -1 means no limit.
			if (this.remaining == -1)
			{
				return this.inner.ReadByte();
			}
			
			if (this.remaining > 0)
			{
				this.remaining -= 1;
				return this.inner.ReadByte();
			}
			
			return -1;
		}
		
				public override void Close()
		{
			// WritePart passes false for a caller's stream so that stream stays open.
			if (this.closeInner)
			{
				this.inner.Close();
			}
		}
		
		private ByteStream inner;
		private long remaining;
		private System.IO.IOException error;
		private bool closeInner = true;
	}
}
