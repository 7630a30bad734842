/*
 * Holds one MIME body part: its header fields, parsed from header text or set through setters, and
 * a body from a byte array, a file path kept in SourceText, or a ByteStream. Setting a file name
 * or path while no content type is set looks the extension up in the static MimeTypes table for a
 * type and transfer encoding. Raw bytes with neither are sniffed instead. When IsDataReady is
 * false and an owning MultipartMessage exists, GetData and GetSourceText ask the owner for the
 * body once and then detach it. Headers caches the header list that BuildHeaders assembles from
 * the fields.
 */
namespace App.Messaging {
	class MimePart : CloneableBase {
		/// <summary>
		/// Order matters: EncodingIndex indexes this array, so 1 is quoted-printable, 2 is base64
		/// and 5 is uuencode.
		/// </summary>
		static string[] EncodingNames = { "7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode" };
		static char[] InvalidFileNameChars = { '\\', '/', '"', ':', '?', '*', '<', '>', '|' };
		/// <summary>
		/// Maps a lowercase extension to a content type and a transfer encoding name; text types
		/// use quoted-printable and the rest use base64.
		/// </summary>
		static CloneableDictionary MimeTypes = new CloneableDictionary();
		protected internal ByteStream ContentSource;
		protected internal ByteStream ContentDestination;
		MultipartMessage owner;
		bool encoded;
		static MimePart() {
			Platform.SetValue(MimeTypes, "avi", new string[] { "video/avi", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "bmp", new string[] { "image/bmp", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "com", new string[] { "application/octet-stream", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "css", new string[] { "text/css", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "doc", new string[] { "application/msword", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "exe", new string[] { "application/octet-stream", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "gif", new string[] { "image/gif", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "htm", new string[] { "text/html", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "html", new string[] { "text/html", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "jpg", new string[] { "image/jpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "jpeg", new string[] { "image/jpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mid", new string[] { "audio/midi", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "midi", new string[] { "audio/midi", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mjpg", new string[] { "video/x-motion-jpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mov", new string[] { "video/quicktime", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mp2", new string[] { "audio/mpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mp3", new string[] { "audio/mpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mpeg", new string[] { "video/mpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "mpg", new string[] { "video/mpeg", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "pdf", new string[] { "application/pdf", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "png", new string[] { "image/png", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "ppt", new string[] { "application/mspowerpoint", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "sgm", new string[] { "text/sgml", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "sgml", new string[] { "text/sgml", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "swf", new string[] { "application/x-shockwave-flash", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "tar", new string[] { "application/x-tar", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "tif", new string[] { "image/tiff", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "tiff", new string[] { "image/tiff", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "txt", new string[] { "text/plain", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "wav", new string[] { "audio/wav", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "wma", new string[] { "audio/x-ms-wma", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "wmv", new string[] { "video/x-ms-wmv", EncodingNames[2] });
			Platform.SetValue(MimeTypes, "xml", new string[] { "text/xml", EncodingNames[1] });
			Platform.SetValue(MimeTypes, "zip", new string[] { "application/x-compressed", EncodingNames[2] });
		}
		protected internal ObjectList Headers = new ObjectList();
		/// <summary>
		/// Headers kept aside by ApplyHeadersFiltered, which BuildHeaders appends after the
		/// generated ones.
		/// </summary>
		protected internal ObjectList IgnoredHeaders = new ObjectList();
		internal protected string ContentType = "";
		internal protected string ContentTypeParams = "";
		internal protected string ContentId = "";
		internal protected string ContentDisposition = "";
		internal protected string DispositionParams = "";
		internal protected string TransferEncoding = "";
		internal protected string FileName = "";
		internal protected string Name = "";
		internal protected string SourceText = "";
		internal protected string Boundary = "";
		internal protected string Charset = "";
		/// <summary>
		/// SetData stores an empty array in place of null.
		/// </summary>
		public byte[] Data = EmptyArrays.Bytes;
		/// <summary>
		/// -1 means no known encoding; SetEncodingIndex may also store an out-of-range value.
		/// </summary>
		public int EncodingIndex = -1;
		/// <summary>
		/// False means the body is fetched from the owner on the first GetData or GetSourceText
		/// call.
		/// </summary>
		protected internal bool IsDataReady = true;
		public long DataPosition = -1;
		public long DataLength = -1;
		/// <summary>
		/// The string is taken as a file path, not as body text; see SetSourceText.
		/// </summary>
		public MimePart(string text) {
			this.SetText(text);
		}
		public MimePart(ByteStream source) {
			this.SetContentSource(source);
		}
		public MimePart(ByteStream source, string transferEncoding) {
			if (transferEncoding.Length > 0) {
				this.SetTransferEncoding(transferEncoding);
			}
			this.SetContentSource(source);
		}
		public MimePart(byte[] data)
			: this("", -1, data) {
		}
		public MimePart(string headerText, byte[] data)
			: this(headerText, -1, data) {
		}
		/// <summary>
		/// text/plain is set first so the header text can replace it and SetData skips sniffing. An
		/// encodingIndex of -1 clears any transfer encoding the header text named.
		/// </summary>
		public MimePart(string headerText, int encodingIndex, byte[] data) {
			this.SetContentType("text/plain");
			this.LoadHeaderText(headerText);
			this.SetEncodingIndex(encodingIndex);
			this.SetData(data);
		}
		public MimePart()
			: this(true, (MultipartMessage)null) {
		}
		/// <summary>
		/// A part with an owner copies the owner's encoded flag and charset, and can defer loading
		/// its body.
		/// </summary>
		public MimePart(bool dataReady, MultipartMessage message) {
			this.IsDataReady = dataReady;
			this.owner = message;
			if (message != null) {
				this.SetEncoded(message.ResetState());
				this.Charset = message.GetCharset();
			}
		}
		public bool IsEncoded() {
			return this.encoded;
		}
		public void SetEncoded(bool value) {
			this.encoded = value;
		}
		public string GetBoundary() {
			return this.Boundary;
		}
		public void SetBoundary(string value) {
			this.Boundary = value != null ? value : "";
		}
		public void SetContentDisposition(string value) {
			// separator > 0 means a leading ';' keeps the whole string as the disposition.
			// 'attachment; filename=a.txt' gives 'attachment' and parses the rest.
			int separator = value.IndexOf(";");
			if (separator > 0) {
				this.ContentDisposition = StringUtil2.Substring(value, 0, separator);
				this.ParseDispositionParams(StringUtil2.Substring(value, separator + 1));
			}
			else {
				this.ContentDisposition = value;
			}
		}
		public string GetContentDisposition() {
			return this.ContentDisposition;
		}
		/// <summary>
		/// filename and name go to their own fields and are left out of DispositionParams; other
		/// parameters are rejoined with '; '. Fields not mentioned keep their old values.
		/// </summary>
		public void ParseDispositionParams(string text) {
			this.DispositionParams = "";
			ObjectList parameters = ContentTypeParam.ParseList(text);
			for (int index = 0; index < parameters.Size(); index++) {
				ContentTypeParam parameter = (ContentTypeParam)parameters.Get(index);
				if (parameter.HasName("filename")) {
					this.FileName = HeaderParser.Unfold(parameter.GetValue());
					this.FileName = this.SanitizeIfRequired(this.FileName);
				}
				else if (parameter.HasName("name")) {
					this.Name = HeaderParser.Unfold(parameter.GetValue());
				}
				else {
					if (this.DispositionParams.Length > 0) {
						this.DispositionParams += "; ";
					}
					this.DispositionParams += parameter.ToString();
				}
			}
		}
		/// <summary>
		/// Sanitizes only when an owner exists and asks for it; once EnsureLoaded detaches the
		/// owner, names pass through unchanged.
		/// </summary>
		string SanitizeIfRequired(string fileName) {
			if (this.owner == null || !this.owner.GetSanitizeFilename()) {
				return fileName;
			}
			return MimePart.SanitizeFileName(fileName);
		}
		/// <summary>
		/// Replaces control characters U+0000 to U+001F and each InvalidFileNameChars entry with
		/// '_', keeping the length: 'a:b?.txt' becomes 'a_b_.txt'.
		/// </summary>
		public static string SanitizeFileName(string fileName) {
			TextBuffer2 buffer = new TextBuffer2(fileName);
			for (int index = 0; index < buffer.Length; index++) {
				char current = buffer[index];
				bool invalid = false;
				if (current >= '\0' && current <= '\u001f') {
					invalid = true;
				}
				if (!invalid) {
					for (int charIndex = 0; charIndex < MimePart.InvalidFileNameChars.Length; charIndex++) {
						if (MimePart.InvalidFileNameChars[charIndex] == current) {
							invalid = true;
							break;
						}
					}
				}
				if (invalid) {
					buffer[index] = '_';
				}
			}
			return buffer.ToString();
		}
		public string GetDispositionValue() {
			return this.BuildDispositionValue();
		}
		public void SetContentId(string value) {
			this.ContentId = value;
		}
		public string GetContentId() {
			return this.ContentId;
		}
		public virtual void SetContentType(string value) {
			int separator = value.IndexOf(";");
			if (separator > 0) {
				this.ContentType = StringUtil2.Substring(value, 0, separator);
				this.ParseContentTypeParams(StringUtil2.Substring(value, separator + 1));
			}
			else {
				this.ContentType = value;
			}
		}
		public string GetContentType() {
			return this.ContentType;
		}
		public string GetContentTypeValue() {
			return this.BuildContentTypeValue();
		}
		/// <summary>
		/// Resets ContentTypeParams and Charset but not Name or Boundary. charset stays in
		/// ContentTypeParams and is also copied to Charset, so 'charset=utf-8; name=x.txt' leaves
		/// Charset 'utf-8' and Name 'x.txt'.
		/// </summary>
		public void ParseContentTypeParams(string text) {
			this.ContentTypeParams = "";
			this.Charset = "";
			ObjectList parameters = ContentTypeParam.ParseList(text);
			for (int index = 0; index < parameters.Size(); index++) {
				ContentTypeParam parameter = (ContentTypeParam)parameters.Get(index);
				if (parameter.HasName("name")) {
					this.Name = HeaderParser.Unfold(parameter.GetValue());
				}
				else if (parameter.HasName("boundary")) {
					this.Boundary = parameter.GetValue();
				}
				else {
					if (this.ContentTypeParams.Length > 0) {
						this.ContentTypeParams += "; ";
					}
					this.ContentTypeParams += parameter.ToString();
					if (parameter.HasName("charset")) {
						this.Charset = parameter.GetValue();
					}
				}
			}
		}
		/// <summary>
		/// An out-of-range index is stored as given but leaves TransferEncoding empty: 7 gives
		/// EncodingIndex 7 and ''.
		/// </summary>
		public void SetEncodingIndex(int index) {
			this.EncodingIndex = index;
			this.TransferEncoding = (index >= 0 && index < MimePart.EncodingNames.Length) ? MimePart.EncodingNames[index] : "";
		}
		public int GetEncodingIndex() {
			return this.EncodingIndex;
		}
		/// <summary>
		/// Both uuencode aliases map to 5. Other names match EncodingNames case-insensitively, and
		/// unknown names are kept as text with index -1.
		/// </summary>
		public void SetTransferEncoding(string value) {
			this.TransferEncoding = value;
			this.EncodingIndex = -1;
			if (StringUtil2.EqualsIgnoreCase("x-uuencode", value) || StringUtil2.EqualsIgnoreCase("x-uue", value)) {
				this.EncodingIndex = 5;
			}
			else {
				for (int index = 0; index < MimePart.EncodingNames.Length; index++) {
					if (StringUtil2.EqualsIgnoreCase(MimePart.EncodingNames[index], value)) {
						this.EncodingIndex = index;
						return;
					}
				}
			}
		}
		public string GetTransferEncoding() {
			return this.TransferEncoding;
		}
		public virtual void SetFileName(string fileName) {
			this.ApplyFileName(fileName);
		}
		/// <summary>
		/// Looks up the type only when none is set and the name has a dot. 'Report.PDF' gives
		/// 'pdf', application/pdf and base64, while an unlisted extension gives
		/// application/octet-stream and leaves the encoding untouched. Failures during the lookup
		/// are ignored, and DispositionParams is cleared in every case.
		/// </summary>
		void ApplyFileName(string fileName) {
			this.FileName = fileName;
			int dotIndex = fileName.LastIndexOf('.');
			if (this.ContentType.Length == 0 && dotIndex > -1) {
				try {
					string extension = StringUtil2.Substring(fileName, dotIndex + 1).ToLower();
					string[] mimeType;
					if ((mimeType = (string[])Platform.GetValue((System.Collections.IDictionary)MimePart.MimeTypes, (object)extension)) != null) {
						this.SetContentType(mimeType[0]);
						this.SetTransferEncoding(mimeType[1]);
					}
					else {
						this.SetContentType("application/octet-stream");
					}
				}
				catch (System.Exception) {
				}
			}
			this.DispositionParams = "";
		}
		public virtual string GetFileName() {
			return this.FileName;
		}
		public virtual void SetName(string value) {
			this.Name = value;
		}
		public string GetName() {
			return this.Name;
		}
		public void LoadHeaders(ObjectList headers) {
			this.ApplyHeaders(headers, true);
		}
		public void ApplyHeaders(ObjectList headers, bool apply) {
			this.ApplyHeadersFiltered(headers, apply, false);
		}
		/// <summary>
		/// Both lists are rebuilt from the input, and apply=false stores the headers without
		/// updating fields. keep starts true and no branch sets it false, so every header,
		/// MIME-Version included, goes to Headers.
		/// </summary>
		public void ApplyHeadersFiltered(ObjectList headers, bool apply, bool keepMimeVersion) {
			this.IgnoredHeaders.Clear();
			this.Headers.Clear();
			for (int index = 0; index < headers.Size(); index++) {
				CertificateEntry2 header = (CertificateEntry2)headers.Get(index);
				bool keep = true;
				if (header.NameEquals("Content-Type")) {
					if (apply) {
						this.SetContentType(header.GetValue());
					}
				}
				else if (header.NameEquals("Content-ID")) {
					if (apply) {
						this.SetContentId(header.GetValue());
					}
				}
				else if (header.NameEquals("Content-Disposition")) {
					if (apply) {
						this.SetContentDisposition(header.GetValue());
					}
				}
				else if (header.NameEquals("Content-Transfer-Encoding")) {
					if (apply) {
						this.SetTransferEncoding(header.GetValue());
					}
				}
				else if (!header.NameEquals("MIME-Version") || keepMimeVersion) {
					keep = true;
				}
				if (keep) {
					this.Headers.Add(header);
				}
				else {
					this.IgnoredHeaders.Put((object)header);
				}
			}
		}
		/// <summary>
		/// Headers acts as a cache: BuildHeaders runs only while it is empty, so after LoadHeaders,
		/// later setter calls don't change the returned list.
		/// </summary>
		public ObjectList GetHeaders() {
			if (this.Headers.Size() == 0) {
				this.BuildHeaders();
			}
			return this.Headers;
		}
		public void LoadHeaderText(string text) {
			ObjectList headers = new ObjectList();
			HeaderParser.ParseInto(headers, text);
			this.LoadHeaders(headers);
		}
		public string GetHeaderText() {
			return HeaderParser.FormatHeaders(this.GetHeaders());
		}
		public void SetText(string text) {
			this.SetSourceText(text, false);
		}
		/// <summary>
		/// A non-null path replaces any byte body and clears its type and encoding. With force, or
		/// when neither is set, the part becomes a base64 attachment named after the file.
		/// ApplyFileName may then replace the type and encoding from the extension, e.g.
		/// quoted-printable for .txt. A null path clears only SourceText.
		/// </summary>
		public void SetSourceText(string path, bool force) {
			if (path == null) {
				this.SourceText = "";
				return;
			}
			this.SourceText = path;
			if (this.Data.Length != 0) {
				this.Data = EmptyArrays.Bytes;
				this.TransferEncoding = "";
				this.ContentType = "";
			}
			if (force || (this.TransferEncoding.Length == 0 && this.ContentType.Length == 0)) {
				string fileName = new FileHandle(path).GetFileName();
				this.SetEncodingIndex(2);
				this.SetName(fileName);
				this.SetContentDisposition("attachment");
				this.ApplyFileName(fileName);
			}
		}
		public string GetSourceText() {
			this.EnsureLoaded(true);
			return this.SourceText;
		}
		public void SetDataSlice(byte[] data, int offset, int length) {
			this.SetData(StringUtil2.CopyRange(data, offset, length));
		}
		public void SetData(byte[] data) {
			this.Data = ((data != null) ? data : EmptyArrays.Bytes);
			// Moving from a file source to bytes clears the file-derived name, disposition, file
			// name, type and encoding so that they are sniffed again below.
			if (this.SourceText.Length != 0) {
				this.SetName("");
				this.SetContentDisposition("");
				this.SetFileName("");
				this.TransferEncoding = "";
				this.ContentType = "";
			}
			if (this.TransferEncoding.Length == 0 && this.ContentType.Length == 0) {
				bool highBytes = false;
				bool binary = false;
				// Scans from the end. A control byte other than CR, LF or TAB marks the data as
				// binary and stops the scan; a byte above '~' marks high bytes. 'Hello\r\n' gives
				// base64 text/plain, Latin-1 'café' gives quoted-printable text/plain, and a NUL
				// byte gives base64 application/octet-stream.
				for (int index = this.Data.Length - 1; index >= 0; index--) {
					char current = (char)this.Data[index];
					if (current < ' ' && current != '\r' && current != '\n' && current != '\t') {
						highBytes = false;
						binary = true;
						break;
					}
					if (current > '~') {
						highBytes = true;
					}
				}
				this.SetEncodingIndex(highBytes ? 1 : 2);
				this.ContentType = (binary ? "application/octet-stream" : "text/plain");
			}
			this.IsDataReady = true;
		}
		public byte[] GetData() {
			this.EnsureLoaded(false);
			return this.Data;
		}
		/// <summary>
		/// Runs once. It asks owner.WritePart to supply the body, takes an empty Charset from the
		/// owner, and then drops the owner, which also ends owner-based boundary quoting and file
		/// name sanitizing. DataPosition and DataLength then cover the whole of Data.
		/// </summary>
		void EnsureLoaded(bool asText) {
			if (!this.IsDataReady && this.owner != null) {
				this.owner.WritePart(this, asText);
				this.IsDataReady = true;
				if (StringUtil2.IsNullOrEmpty(this.Charset)) {
					this.Charset = this.owner.GetCharset();
				}
				this.owner = null;
				this.DataPosition = 0L;
				this.DataLength = this.Data.Length;
			}
		}
		/// <summary>
		/// Before loading, returns the stored DataLength, which is -1 by default. Afterwards a
		/// stream's Available() wins (0 if it throws), then the file's size, then the byte count,
		/// then a positive DataLength.
		/// </summary>
		public int GetDataLength() {
			if (!this.IsDataReady) {
				return (int)this.DataLength;
			}
			int length;
			if (this.ContentSource != null) {
				try {
					length = this.ContentSource.Available();
				}
				catch (System.Exception) {
					length = 0;
				}
			}
			else {
				if (this.SourceText.Length > 0) {
					return (int)new FileHandle(this.SourceText).Length;
				}
				if (this.Data != null && this.Data.Length != 0) {
					return this.Data.Length;
				}
				if (this.DataLength > 0L) {
					return (int)this.DataLength;
				}
				return 0;
			}
			return length;
		}
		/// <summary>
		/// Defaults to base64 when no transfer encoding is set.
		/// </summary>
		public void SetContentSource(ByteStream source) {
			this.ContentSource = source;
			if (this.TransferEncoding.Length == 0) {
				this.SetEncodingIndex(2);
			}
		}
		/// <summary>
		/// Writes the loaded byte body, not ContentSource, and reports an I/O failure as
		/// CodedException 304.
		/// </summary>
		public void WriteTo(ByteStream destination) {
			this.ContentDestination = destination;
			try {
				destination.WriteBytes(this.GetData());
			}
			catch (System.IO.IOException exception) {
				throw new CodedException(304, "Cannot write to file: " + CodedException.GetMessage(exception));
			}
		}
		/// <summary>
		/// Joins boundary, then name, then the other parameters with '; '. The boundary goes
		/// unquoted only when the owner asks: Boundary 'b1' and Name 'x.txt' give boundary="b1";
		/// name="x.txt", followed by the stored parameters.
		/// </summary>
		protected internal virtual string BuildContentTypeValue() {
			TextBuffer2 builder = new TextBuffer2();
			if (this.Boundary.Length > 0) {
				if (this.owner != null && this.owner.GetDontQuoteBoundary()) {
					builder.Append("boundary=" + this.Boundary);
				}
				else {
					builder.Append("boundary=\"" + this.Boundary + "\"");
				}
			}
			if (this.Name.Length > 0) {
				if (builder.Length > 0) {
					builder.Append("; ");
				}
				builder.Append("name=\"" + this.Name + "\"");
			}
			if (this.ContentTypeParams.Length > 0) {
				if (builder.Length > 0) {
					builder.Append("; ");
				}
				builder.Append(this.ContentTypeParams);
			}
			return builder.ToString();
		}
		protected internal virtual string BuildDispositionValue() {
			string name = this.Name;
			string fileName = this.FileName;
			TextBuffer2 builder = new TextBuffer2();
			if (name.Length > 0) {
				builder.Append("name=\"" + name + "\"");
			}
			if (fileName.Length > 0) {
				if (builder.Length > 0) {
					builder.Append("; ");
				}
				builder.Append("filename=\"" + fileName + "\"");
			}
			if (this.DispositionParams.Length > 0) {
				if (builder.Length > 0) {
					builder.Append("; ");
				}
				builder.Append(this.DispositionParams);
			}
			return builder.ToString();
		}
		/// <summary>
		/// Order is Content-Id, Content-Disposition, Content-Type, Content-Transfer-Encoding, then
		/// IgnoredHeaders. Each field header is left out when its value is empty, and its parameter
		/// string is appended after '; ' only when non-empty.
		/// </summary>
		protected internal virtual void BuildHeaders() {
			this.Headers.Clear();
			string contentId = this.GetContentId();
			if (contentId.Length > 0) {
				this.Headers.Put((object)new CertificateEntry2("Content-Id", contentId));
			}
			string disposition = this.GetContentDisposition();
			if (disposition.Length > 0) {
				string dispositionValue = this.GetDispositionValue();
				if (dispositionValue.Length > 0) {
					disposition = disposition + "; " + dispositionValue;
				}
				this.Headers.Put((object)new CertificateEntry2("Content-Disposition", disposition));
			}
			string contentType = this.GetContentType();
			if (contentType.Length > 0) {
				string contentTypeValue = this.GetContentTypeValue();
				if (contentTypeValue.Length > 0) {
					contentType = contentType + "; " + contentTypeValue;
				}
				this.Headers.Put((object)new CertificateEntry2("Content-Type", contentType));
			}
			string transferEncoding = this.GetTransferEncoding();
			if (transferEncoding.Length > 0) {
				this.Headers.Put((object)new CertificateEntry2("Content-Transfer-Encoding", transferEncoding));
			}
			for (int index = 0; index < this.IgnoredHeaders.Size(); index++) {
				CertificateEntry2 header = (CertificateEntry2)this.IgnoredHeaders.Get(index);
				this.Headers.Put((object)header);
			}
		}
		public ByteStream GetContentSource() {
			return this.ContentSource;
		}
		public ByteStream GetContentDestination() {
			return this.ContentDestination;
		}
		/// <summary>
		/// MemberwiseClone is shallow: the copy shares Headers, IgnoredHeaders, Data and the
		/// streams with the original.
		/// </summary>
		public override object Clone() {
			return base.MemberwiseClone();
		}
		/// <summary>
		/// With no Charset and the encoded flag set, returns the non-empty body converted by
		/// StringUtil2.ToLatin1String instead.
		/// </summary>
		public override string GetEncodingName() {
			if (StringUtil2.IsNullOrEmpty(this.Charset) && this.IsEncoded()) {
				byte[] data = this.GetData();
				if (data != null && data.Length != 0) {
					return StringUtil2.ToLatin1String(data);
				}
			}
			return this.Charset;
		}
	}
}
