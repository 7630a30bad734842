/*
 * Splits written bytes across a numbered series of size-capped files, reads such a series back as
 * one stream, and drives a news-server client over a line-based command protocol.
 * RollingFileWriter and RollingFileReader both replace the first run of '?' in a path with a
 * zero-padded counter and move to the next file on their own: the writer when the byte limit is
 * reached, the reader when the current file has nothing left. NntpClient keeps article, group and
 * search settings in fields and runs one action at a time through DoAction. Each action sends
 * commands through ExecuteCommand and then pumps incoming lines through ReadResponseLines, while
 * ProcessBytes parses each line according to parseState until a terminating line sets it back to
 * 0. Parsed headers, group entries and overview entries go into lists capped by configurable
 * limits and are also passed to an attached listener.
 */
using System;
using System.IO;
namespace App.Messaging {
	/// <summary>
	/// Output stream that starts a new numbered file whenever the bytes written to the current one
	/// reach maxFileSize; a maxFileSize of zero or less writes everything to the single literal
	/// path.
	/// </summary>
	internal sealed class RollingFileWriter : ByteStream {
		/// <summary>
		/// Stream for the file currently being written; it is replaced on each rollover, and Flush
		/// and Close act only on it.
		/// </summary>
		internal ByteStream Inner;
		private bool overwrite;
		private long maxFileSize;
		/// <summary>
		/// Bytes written to the current file; reset to zero each time a file is opened, so it never
		/// exceeds maxFileSize once the limit is positive.
		/// </summary>
		private long currentSize;
		/// <summary>
		/// Counter substituted into the next file name; it starts at 0 and grows by one only when a
		/// '?' run is actually substituted.
		/// </summary>
		private int fileIndex;
		private string fileName = "";
		public RollingFileWriter(string path, long maxSize, bool overwriteExisting) {
			maxFileSize = maxSize;
			fileName = path;
			overwrite = overwriteExisting;
			this.OpenNextFile(path);
		}
		/// <summary>
		/// Always receives the original template path, because fileName never changes, so the '?'
		/// run is there again for every rollover.
		/// </summary>
		private void OpenNextFile(string path) {
			try {
				if (Inner != null) {
					Inner.Close();
				}
			}
			catch (IOException) {
				throw new CodedException(304, "Error closing file \"" + path + "\".");
			}
			// Reset before the new file is opened so that the size check in Write counts only this
			// file's bytes.
			currentSize = 0;
			// IndexOf must be greater than zero, so a '?' in the very first position does not
			// start substitution; a template is also ignored when no size limit is set.
			if (maxFileSize > 0 && path.IndexOf("?") > 0) {
				int start = path.IndexOf("?");
				int width = 0;
				for (int p = start; p < path.Length; p++) {
					if (path[p] != '?') {
						break;
					}
					width++;
				}
				// Left-pads the counter with zeros up to the width of the '?' run, for example
				// index 7 in "log???.txt" gives "log007.txt"; an index with more digits than the
				// run, such as 1234, is inserted unpadded as "log1234.txt".
				string number = fileIndex + "";
				for (; width > number.Length; number = "0" + number) {
				}
				path = StringUtil2.Substring(path, 0, start) + number + StringUtil2.Substring(path, start + width);
				fileIndex++;
			}
			// The existence check runs on the substituted name, so with Overwrite off the write
			// stops at the first numbered file that is already on disk.
			bool exists = new FileHandle(path).Exists();
			if (!overwrite & exists) {
				throw new CodedException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
			}
			try {
				Inner = new BufferedOutput(new FileOutputStream(path));
			}
			catch (IOException) {
				throw new CodedException(3, "Cannot create file \"" + path + "\".");
			}
		}
		public override void Write(string text) {
			this.Write(StringUtil2.GetDefaultEncoding().GetBytes(text));
		}
		public override void Write(long value) {
			this.Write((int)value);
		}
		public override void Write(char value) {
			this.Write((int)value);
		}
		public override void Write(byte[] buffer) {
			Write(buffer, 0, buffer.Length);
		}
		/// <summary>
		/// Splits the request at file boundaries: with maxFileSize 100, currentSize 90 and count
		/// 25, ten bytes finish the current file, the writer rolls over, and the other fifteen
		/// start the next one.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count) {
			if (buffer == null) {
				throw new NullReferenceException();
			}
			// Rejects ranges outside the buffer; the final test catches an offset plus count that
			// overflows to a negative int.
			if ((offset < 0) || ((offset > buffer.Length) || ((count < 0) || ((offset + count > buffer.Length) || (offset + count < 0))))) {
				throw new Exception();
			}
			if (count == 0) {
				return;
			}
			do {
				// Without a limit the whole count goes out in one pass; with a limit the chunk is
				// the smaller of the request and the room left in the current file.
				int chunk = count;
				if (maxFileSize > 0) {
					chunk = (int)System.Math.Min(count, maxFileSize - currentSize);
				}
				Inner.Write(buffer, offset, chunk);
				offset += chunk;
				count -= chunk;
				currentSize += chunk;
				// The next file is opened as soon as the limit is met, even when no more bytes
				// follow, so a write that exactly fills a file also opens its successor.
				if (maxFileSize > 0 && currentSize >= maxFileSize) {
					this.OpenNextFile(fileName);
				}
			} while (count > 0);
		}
		public override void Flush() {
			Inner.Flush();
		}
		public override void Close() {
			Inner.Close();
		}
		/// <summary>
		/// Single-byte writes check the limit before writing instead of after, so a file already at
		/// its limit from the array path is not written past.
		/// </summary>
		public override void Write(int value) {
			if (maxFileSize > 0 && currentSize >= maxFileSize) {
				this.OpenNextFile(fileName);
			}
			try {
				Inner.Write(value);
			}
			catch (IOException) {
				throw new CodedException(3, "Cannot create file \"" + fileName + "\".");
			}
			currentSize++;
		}
		/// <summary>
		/// Returns the number the next file would use, which equals the number of files opened
		/// through substitution so far.
		/// </summary>
		public int GetFileIndex() {
			return fileIndex;
		}
	}

	/// <summary>
	/// Input stream that reads a numbered file series as one sequence, moving to the next index
	/// whenever the current file reports no available bytes and stopping when the next file cannot
	/// be opened.
	/// </summary>
	internal sealed class RollingFileReader : ByteStream {
		private ByteStream inner;
		/// <summary>
		/// True only while the path has a '?' run and the last open succeeded; cleared when the
		/// series ends, which stops further rollovers.
		/// </summary>
		private bool rolling;
		private int fileIndex;
		private string fileName = "";
		public RollingFileReader(string path) {
			fileName = path;
			OpenNextFile(path);
		}
		/// <summary>
		/// Uses the same substitution as the writer, but the counter starts at 0 and rises one per
		/// file opened.
		/// </summary>
		private void OpenNextFile(string path) {
			try {
				if (inner != null) {
					inner.Close();
				}
			}
			catch (IOException) {
				throw new CodedException(304, "Error closing file \"" + path + "\".");
			}
			if (path.IndexOf("?") > 0) {
				rolling = true;
				int start = path.IndexOf("?");
				int width = 0;
				for (int n = start; n < path.Length; n++) {
					if (path[n] != '?') {
						break;
					}
					width++;
				}
				string number = fileIndex + "";
				for (; width > number.Length; number = "0" + number) {
				}
				path = StringUtil2.Substring(path, 0, start) + number + StringUtil2.Substring(path, start + width);
				fileIndex++;
			}
			// Because fileIndex is raised before this check, the does-not-exist error fires only
			// for a path without a '?' run.
			bool exists = new FileHandle(path).Exists();
			if (fileIndex == 0 && !exists) {
				throw new CodedException(4, "File \"" + path + "\" does not exist.");
			}
			try {
				inner = new BufferedInput(new FileInputStream(path));
			}
			catch (IOException) {
				// A failed open after the first file marks the end of the series: inner becomes
				// null so reads return -1, and the counter is stepped back to the last index that
				// was tried.
				if (fileIndex > 0) {
					inner = null;
					rolling = false;
					fileIndex--;
				}
				else {
					throw new CodedException(4, "Cannot open file \"" + path + "\" for reading.");
				}
			}
		}
		/// <summary>
		/// Available may itself roll to the next file, so the extra check here moves past files
		/// that turn out to be empty.
		/// </summary>
		public override int ReadByte() {
			if (rolling && Available() == 0) {
				OpenNextFile(fileName);
			}
			if (inner != null) {
				return inner.ReadByte();
			}
			return -1;
		}
		public override int Read(byte[] buffer) {
			return this.Read(buffer, 0, buffer.Length);
		}
		/// <summary>
		/// Reads one byte at a time through ReadByte so a single call can span a file boundary;
		/// returns -1 only when not even the first byte is available, otherwise the bytes read
		/// before the end or an IOException.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			if (buffer == null) {
				throw new NullReferenceException();
			}
			if ((offset < 0) || ((offset > buffer.Length) || ((count < 0) || ((offset + count > buffer.Length) || (offset + count < 0))))) {
				throw new Exception();
			}
			if (count == 0) {
				return 0;
			}
			int value = ReadByte();
			if (value == -1) {
				return -1;
			}
			buffer[offset] = (byte)value;
			int read = 1;
			try {
				for (; read < count; read++) {
					value = ReadByte();
					if (value == -1) {
						break;
					}
					if (buffer != null) {
						buffer[offset + read] = (byte)value;
					}
				}
			}
			catch (IOException) {
			}
			return read;
		}
		public override long Seek(long position) {
			return inner.Seek(position);
		}
		/// <summary>
		/// When the current file is exhausted the next one is opened before its count is reported,
		/// so a zero result means the series is finished or the current file is empty.
		/// </summary>
		public override int Available() {
			if (rolling && inner.Available() == 0) {
				OpenNextFile(fileName);
			}
			if (inner != null) {
				return inner.Available();
			}
			return 0;
		}
		public override void Close() {
			if (inner != null) {
				inner.Close();
			}
		}
		/// <summary>
		/// Reports on the current file only, not on whether more numbered files follow.
		/// </summary>
		public override bool AtEnd() {
			return inner.AtEnd();
		}
		public int GetFileIndex() {
			return fileIndex;
		}
	}

	/// <summary>
	/// Client for a news server: the public action methods all end in DoAction, replies are judged
	/// by ExecuteCommand, and multi-line responses are parsed line by line in ProcessBytes
	/// according to parseState.
	/// </summary>
	internal sealed class NntpClient : TransferConnection {
		public const int ProtocolError = 181;
		public const int CommunicationError = 182;
		public const int ServerResponseError = 183;
		public const int MissingSender = 184;
		public const int MissingSubject = 185;
		public const int MissingNewsgroup = 186;
		public const int Busy = 187;
		/// <summary>
		/// Action codes accepted by DoAction; action 0 closes the socket instead of running a
		/// command.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionConnect = 1;
		private const int ActionDisconnect = 2;
		private const int ActionListGroups = 3;
		private const int ActionNewGroups = 4;
		private const int ActionOverview = 5;
		private const int ActionArticle = 6;
		private const int ActionHead = 7;
		private const int ActionBody = 8;
		private const int ActionPost = 9;
		private const int ActionReset = 10;
		private const int ActionSearch = 11;
		private const int ActionCommand = 12;
		private const int ActionGroup = 13;
		/// <summary>
		/// Values for parseState, telling ProcessBytes how to treat the next incoming line; 0 hands
		/// lines to the base class and also ends ReadResponseLines' wait.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateHeaders = 1;
		private const int StateBodyStart = 2;
		private const int StateBody = 3;
		private const int StateGroupList = 4;
		private const int StateOverview = 5;
		private const int StateSearch = 6;
		private const int DefaultPort = 119;
		private const int SslPort = 563;
		/// <summary>
		/// Body bytes counted in the current response, including two for each line ending, passed
		/// to ReportData for progress.
		/// </summary>
		private int bytesReceived;
		private int currentAction;
		private int parseState;
		private long maxBodyLines;
		private long firstArticle;
		private long lastArticle;
		private long articleCount;
		private long lineCount;
		private TextBuffer2 headerText;
		private ByteBuffer4 body;
		/// <summary>
		/// True when the next body chunk starts a new line; only then is a leading '.' treated as
		/// dot-stuffing or as the terminator.
		/// </summary>
		private bool atLineStart;
		private INntpEventSink listener;
		private int maxLineLength = 80;
		private string fromAddress = "";
		private string replyTo = "";
		private string subject = "";
		private string newsgroups = "";
		private string references = "";
		private string organization = "";
		private string extraHeaders = "";
		private string rawCommand = "";
		private string userName = "";
		private string password = "";
		private string currentGroup = "";
		private string articleId = "";
		/// <summary>
		/// Name of the most recent named header, so a continuation line with an empty name is added
		/// to the same field.
		/// </summary>
		private string lastHeaderName = "";
		/// <summary>
		/// Sent verbatim after NEWGROUPS by action 4.
		/// </summary>
		private string newGroupsDate = "000101 000000";
		private string overviewRange = "-";
		private string searchHeader = "";
		private string searchRange = "";
		private string searchPattern = "";
		/// <summary>
		/// Collects the pieces of one list line until a complete line has arrived, then is reset.
		/// </summary>
		private ByteBuffer4 listLine = new ByteBuffer4();
		private string dateHeader = "";
		private string messageId = "";
		private ObjectList headers = new ObjectList();
		private ObjectList articleInfos = new ObjectList();
		private ObjectList groupInfos = new ObjectList();
		/// <summary>
		/// Caps on the stored header, overview and group lists; -1 means unlimited and 0 means
		/// store nothing, while the listener is still notified for every entry.
		/// </summary>
		private int headerLimit = -1;
		private int articleInfoLimit = -1;
		private int groupInfoLimit = -1;
		/// <summary>
		/// Picks up the owner as listener when it implements the event interface; errors from the
		/// base setup calls are swallowed so construction always finishes.
		/// </summary>
		public NntpClient(object owner, object context) : 
				base(owner, context) {
			if (owner is INntpEventSink) {
				listener = (INntpEventSink)owner;
			}
			try {
				OnLockWrite(5000);
				SetRemotePort(DefaultPort);
			}
			catch (CodedException) {
			}
			this.ResetFields();
		}
		public override void Reinitialize() {
			this.ResetFields();
		}
		/// <summary>
		/// Returns every setting and result to its starting value, including fresh result lists, so
		/// lists handed out earlier are no longer updated.
		/// </summary>
		private void ResetFields() {
			bytesReceived = 0;
			currentAction = 0;
			parseState = 0;
			maxBodyLines = 0;
			maxLineLength = 80;
			firstArticle = 0;
			lastArticle = 0;
			articleCount = 0;
			this.lineCount = 0;
			fromAddress = "";
			replyTo = "";
			subject = "";
			newsgroups = "";
			references = "";
			organization = "";
			this.extraHeaders = "";
			rawCommand = "";
			headerText = null;
			body = null;
			userName = "";
			password = "";
			currentGroup = "";
			articleId = "";
			lastHeaderName = "";
			this.newGroupsDate = "000101 000000";
			overviewRange = "-";
			searchHeader = "";
			searchRange = "";
			searchPattern = "";
			listLine = new ByteBuffer4();
			atLineStart = false;
			this.dateHeader = "";
			messageId = "";
			headers = new ObjectList();
			articleInfos = new ObjectList();
			groupInfos = new ObjectList();
			headerLimit = -1;
			articleInfoLimit = -1;
			groupInfoLimit = -1;
			base.role = DefaultPort;
			SetEndOfLine(AuthenticatorSettings.CrLf);
			ClearArticle();
		}
		public override void AttachListener(object owner) {
			if (owner is INntpEventSink) {
				listener = (INntpEventSink)owner;
			}
			base.AttachListener(owner);
		}
		/// <summary>
		/// Handles four named settings: a query returns the value as text, a set stores the integer
		/// and returns an empty string, and any other name goes to the base class.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest request) {
			if (request.Matches("MaxHeaderLength")) {
				if (request.IsQuery()) {
					return GetMaxLineLength() + "";
				}
				SetMaxLineLength(request.GetInt());
			}
			else if (request.Matches("ArticleInfoLimit")) {
				if (request.IsQuery()) {
					return articleInfoLimit + "";
				}
				articleInfoLimit = request.GetInt();
			}
			else if (request.Matches("GroupInfoLimit")) {
				if (request.IsQuery()) {
					return groupInfoLimit + "";
				}
				groupInfoLimit = request.GetInt();
			}
			else if (request.Matches("HeaderLimit")) {
				if (request.IsQuery()) {
					return headerLimit + "";
				}
				headerLimit = request.GetInt();
			}
			else {
				return base.GetContentText(request);
			}
			return "";
		}
		/// <summary>
		/// Each of these methods only runs one action code through DoAction: 1 connect, 2
		/// disconnect, 6 ARTICLE, 8 BODY, 7 HEAD, 5 XOVER, 11 XPAT, 3 LIST, 4 NEWGROUPS, 9 post, 10
		/// clear the article fields.
		/// </summary>
		public void GetLevel() {
			EncodeGsm7Char(1);
		}
		public void Disconnect() {
			EncodeGsm7Char(2);
		}
		public void GetState() {
			EncodeGsm7Char(6);
		}
		public void IsOaepEnabled() {
			EncodeGsm7Char(8);
		}
		public void IsFinished() {
			EncodeGsm7Char(7);
		}
		public void GetOverview() {
			EncodeGsm7Char(5);
		}
		public void GetContentKeyAlias() {
			EncodeGsm7Char(11);
		}
		public void ListGroups() {
			EncodeGsm7Char(3);
		}
		public void GetText() {
			EncodeGsm7Char(4);
		}
		public string EncodeHeader(string value) {
			return CommandEncoder.Encode(value);
		}
		public void Post() {
			EncodeGsm7Char(9);
		}
		public void GetHashAlgorithm() {
			EncodeGsm7Char(10);
		}
		/// <summary>
		/// Clearing targetFilePath keeps ProcessBytes from opening a target file when the article
		/// headers end.
		/// </summary>
		public void PostStream(ByteStream stream) {
			SetDestinationStream(stream);
			if (base.destinationStream != null) {
				base.targetFilePath = "";
			}
		}
		/// <summary>
		/// Sends one command and reads reply lines until a final one arrives: a first digit of 2 or
		/// 3 returns, 1 keeps reading, and anything else or an empty line throws error 181, for
		/// example "480 ..." throws while "211 ..." returns.
		/// </summary>
		private void ExecuteCommand(string command) {
			if (command != null) {
				// CR and LF are removed so the command goes out as a single line; the trace at
				// level 0 masks the password after AUTHINFO PASS.
				command = command.Replace("\r", "").Replace("\n", "");
				this.OnStatusText(0, command.StartsWith("AUTHINFO PASS ", StringComparison.Ordinal) ? "AUTHINFO PASS ****" : command);
			}
			this.SendCommand(command, "\r\n");
			bool failed = false;
			while (true) {
				this.OnStatusText(1, base.received);
				int length = base.received.Length;
				// A '-' in the fourth position marks a continuation line such as "200-..."; it is
				// not judged, and the loop reads the next line.
				if ((length <= 3) || (base.received[3] != '-')) {
					if (length > 0) {
						switch (base.received[0]) {
						case '1':
							break;

						case '2':
						case '3':
							return;

						default:
							failed = true;
							break;
						}
					}
					else {
						failed = true;
					}
				}
				if (failed) {
					throw new CodedException(181, "NNTP protocol error. " + base.received + ".");
				}
				this.ReceiveUntilLine();
			}
		}
		/// <summary>
		/// Clears only the list the new state fills (headers for 1, groups for 4, overview entries
		/// for 5), then pumps events until ProcessBytes returns parseState to 0 on the terminating
		/// line; losing the connection first throws.
		/// </summary>
		private void ReadResponseLines(int state) {
			switch (state) {
			case 1:
			headers.Clear();
			break;

			case 4:
			groupInfos.Clear();
			break;

			case 5:
			articleInfos.Clear();
			break;
			}
			parseState = state;
			bytesReceived = 0;
			listLine.Reset();
			SetUsePlatformClient(true);
			while (this.parseState != 0) {
				if (!this.GetSourceAddress()) {
					throw new CodedException(ConnectionClosedCode, "Connection closed.");
				}
				this.DoEvents();
			}
			this.SetUsePlatformClient(false);
		}
		/// <summary>
		/// Blanks the article, search and source-file fields; articleId and currentGroup are kept
		/// so the next request can reuse them.
		/// </summary>
		private void ClearArticle() {
			this.fromAddress = this.replyTo = this.dateHeader = this.messageId = this.subject = this.newsgroups = this.references = this.organization = this.extraHeaders = this.sourceFilePath = this.rawCommand = this.searchHeader = this.searchRange = this.searchPattern = this.lastHeaderName = "";
			this.headerText = null;
			this.body = null;
			this.lineCount = 0;
		}
		/// <summary>
		/// Does nothing when GetSourceAddress reports true; otherwise it opens the connection,
		/// checks the first reply, and sends AUTHINFO USER and PASS only for non-empty credentials.
		/// </summary>
		private void ConnectToServer() {
			if (!this.GetSourceAddress()) {
				this.OnStatusText(2, "Connecting to news server.");
				this.OpenConnection();
				try {
					this.ExecuteCommand(null);
					if (this.userName.Length > 0) {
						this.ExecuteCommand("AUTHINFO USER " + this.userName);
					}
					if (this.password.Length > 0) {
						this.ExecuteCommand("AUTHINFO PASS " + this.password);
					}
				}
				catch (CodedException ex) {
					// Any failure during login disconnects, ignoring errors from that, and
					// rethrows the original exception so its code reaches the caller.
					try {
						this.DisconnectFromServer();
					}
					catch (CodedException) {
					}
					throw ex;
				}
			}
		}
		/// <summary>
		/// SetConnected(false) runs in finally, so the client counts as disconnected even when QUIT
		/// fails.
		/// </summary>
		private void DisconnectFromServer() {
			if (this.GetSourceAddress()) {
				try {
					this.OnStatusText(2, "Forcing disconnection from NNTP server.");
					this.ExecuteCommand("QUIT");
				}
				finally {
					this.SetConnected(false);
				}
			}
		}
		/// <summary>
		/// Needs From, Subject and a target group; Newsgroups wins over CurrentGroup when both are
		/// set.
		/// </summary>
		private void PostArticle() {
			if (this.fromAddress.Length == 0) {
				throw new CodedException(184, "Please specify a sender (From).");
			}
			if (this.subject.Length == 0) {
				throw new CodedException(185, "Please specify a subject (Subject).");
			}
			if (this.newsgroups.Length == 0 & this.currentGroup.Length == 0) {
				throw new CodedException(186, "Please specify at least a newsgroup to post to (CurrentGroup or Newsgroups).");
			}
			string groups = this.newsgroups.Length > 0 ? this.newsgroups : this.currentGroup;
			// POST must get a 2xx or 3xx reply from ExecuteCommand before any header is sent.
			this.ExecuteCommand("POST");
			TextBuffer2 text = new TextBuffer2();
			text.Append(ArticleFormatter.EncodeWithLanguage("From: ", this.fromAddress, this.maxLineLength) + "\r\n");
			text.Append(ArticleFormatter.EncodeWithLanguage("Subject: ", this.subject, this.maxLineLength) + "\r\n");
			text.Append(ArticleFormatter.EncodeHeader("Newsgroups: " + groups, this.maxLineLength) + "\r\n");
			if (ArticleFormatter.GetLanguage().Length > 0) {
				int index = this.extraHeaders.ToLower().IndexOf("content-type:");
				// A Content-Type header is added only when extraHeaders has none at the start of a
				// line; with "X-A: 1\r\nContent-Type: ..." the match is at 8 and the CR LF ends at
				// 8, so none is added, while a match at 0 also adds none.
				if (index == -1 | (index > 0 && this.extraHeaders.LastIndexOf("\r\n", index) + 2 != index)) {
					text.Append(ArticleFormatter.EncodeHeader("Content-Type: text/plain; charset=" + ArticleFormatter.GetLanguage(), this.maxLineLength) + "\r\n");
				}
			}
			if (this.replyTo.Length > 0) {
				text.Append(ArticleFormatter.EncodeWithLanguage("Reply-To: ", this.replyTo, this.maxLineLength) + "\r\n");
			}
			if (this.references.Length > 0) {
				text.Append(ArticleFormatter.EncodeHeader("References: " + this.references, this.maxLineLength) + "\r\n");
			}
			if (this.organization.Length > 0) {
				text.Append(ArticleFormatter.EncodeWithLanguage("Organization: ", this.organization, this.maxLineLength) + "\r\n");
			}
			if (this.extraHeaders.Length > 0) {
				text.Append(this.extraHeaders);
			}
			// The empty line separates the headers from the body.
			text.Append("\r\n");
			this.SendLine(text.ToText());
			// Progress covers the in-memory body plus any source file; when both are empty, no
			// transfer events fire.
			long remaining = this.GetRemainingLength();
			long total = remaining;
			if (this.body != null) {
				total += body.GetLength();
			}
			if (total != 0) {
				this.progressTrackers[0].TotalLength = total;
				base.bytesTransferred = 0;
				this.OnProgressStep(0);
				if (body != null) {
					// The body is dot-stuffed before sending so none of its lines can end the
					// article early.
					this.SendBuffer(MimeCodec.DotStuff(body).ToArray(), 2);
				}
				if (remaining != 0) {
					this.ReadFileData(this.sourceFilePath, 2, 1, false);
				}
				this.OnFinished(0);
			}
			// The CR LF puts the "." terminator on its own line even when the data did not end
			// with one.
			this.SendBytes(AuthenticatorSettings.CrLf);
			this.ExecuteCommand(".");
		}
		/// <summary>
		/// Builds the XPAT arguments from the fields in the order header, pattern, range.
		/// </summary>
		private void SearchGroup() {
			string query = this.searchHeader + " " + this.searchPattern + " " + searchRange;
			this.ExecuteCommand("XPAT " + query);
		}
		/// <summary>
		/// Parses a GROUP reply of the form "211 1234 3000 4233 name" into count 1234, first 3000
		/// and last 4233, skipping the reply code.
		/// </summary>
		private void SelectGroup() {
			try {
				this.ExecuteCommand("GROUP " + this.currentGroup);
				SplitReader reader = new SplitReader(base.received, " ");
				reader.NextToken();
				this.articleCount = long.Parse(reader.NextToken());
				this.firstArticle = long.Parse(reader.NextToken());
				this.lastArticle = long.Parse(reader.NextToken());
			}
			catch (FormatException) {
				// On any failure currentGroup is cleared, so it holds only a group the server
				// accepted.
				this.currentGroup = "";
				throw new CodedException(181, "NNTP protocol error.");
			}
			catch (CodedException ex) {
				this.currentGroup = "";
				throw ex;
			}
		}
		/// <summary>
		/// Text buffers are created only when bufferMode is non-zero; otherwise headerText and body
		/// stay null and ProcessBytes only forwards the data.
		/// </summary>
		private void PrepareArticle() {
			this.ClearArticle();
			if (this.bufferMode != 0) {
				this.headerText = new TextBuffer2();
				this.body = new ByteBuffer4();
			}
		}
		/// <summary>
		/// Reads a LIST line of the form "name last first flag"; "comp.x 3000 1 y" gives first 1,
		/// last 3000 and posting allowed, since only Y in either case counts.
		/// </summary>
		private void ParseGroupLine(string line) {
			SplitReader reader = new SplitReader(line, " ");
			string group = reader.NextToken();
			string lastText = reader.NextToken();
			string firstText = reader.NextToken();
			bool canPost = StringUtil2.EqualsIgnoreCase(reader.NextToken(), "Y");
			long first = 0;
			long last = 0;
			// A number that fails to parse leaves it and any later number at 0, but the entry is
			// still added.
			try {
				first = long.Parse(firstText);
				last = long.Parse(lastText);
			}
			catch (FormatException) {
			}
			this.AddGroupInfo(group, first, last, canPost);
		}
		/// <summary>
		/// Splits an overview line on tabs into number, subject, from, date, message id,
		/// references, size and line count; whatever follows goes in unchanged as the remaining
		/// fields.
		/// </summary>
		private void ParseOverviewLine(string line) {
			SplitReader reader = new SplitReader(line, "\t");
			long number = 0;
			long size = 0;
			long lines = 0;
			string numberText = reader.NextToken();
			string articleSubject = ArticleFormatter.DecodeHeader(reader.NextToken());
			string articleFrom = ArticleFormatter.DecodeHeader(reader.NextToken());
			string articleDate = reader.NextToken();
			string articleMessageId = reader.NextToken();
			string articleReferences = reader.NextToken();
			string sizeText = reader.NextToken();
			string linesText = reader.NextToken();
			try {
				number = long.Parse(numberText);
				size = long.Parse(sizeText);
				lines = long.Parse(linesText);
			}
			catch (FormatException) {
			}
			this.AddArticleInfo(number, articleSubject, articleFrom, articleDate, articleMessageId, articleReferences, size, lines, reader.Remainder());
		}
		/// <summary>
		/// Each search result line yields an article number and text for the listener; any parse
		/// error is wrapped as a CodedException.
		/// </summary>
		private void ParseSearchLine(string line) {
			try {
				PathSplitter splitter = new PathSplitter(line);
				long number = long.Parse(splitter.NextToken());
				this.RaiseXhdrLine(number, splitter.NextToken());
			}
			catch (Exception ex) {
				throw new CodedException(ex);
			}
		}
		/// <summary>
		/// Runs before every action in DoAction.
		/// </summary>
		internal void Shutdown() {
			this.BeginReceive();
			ArticleFormatter.Reset();
		}
		public bool IsIdle() {
			return this.currentAction == 0;
		}
		public void EncodeGsm7Char(int action) {
			this.DoAction(action);
		}
		/// <summary>
		/// Runs one action at a time; a second call while currentAction is set throws Busy, except
		/// action 0, which closes the socket at once.
		/// </summary>
		private void DoAction(int action) {
			if (action == 0) {
				this.CloseSocketOverride();
				return;
			}
			if (this.currentAction != 0) {
				throw new CodedException(187, "Busy performing current action.");
			}
			this.Shutdown();
			// Auto-connecting happens before currentAction is set and outside the try, so a
			// connection failure here is thrown to the caller instead of being stored through
			// SetLastError.
			if (!this.GetSourceAddress() & action != 1 & action != 2) {
				this.ConnectToServer();
			}
			this.currentAction = action;
			try {
				switch (action) {
				case 1:
				this.ConnectToServer();
				break;

				case 2:
				this.DisconnectFromServer();
				break;

				case 3:
				this.ExecuteCommand("LIST");
				this.ReadResponseLines(4);
				break;

				case 4:
				this.ExecuteCommand("NEWGROUPS " + this.newGroupsDate);
				this.ReadResponseLines(4);
				break;

				case 5:
				// When ArticleFormatter is in mode 1, overview and body fetches set the
				// ISO-2022-JP charset first.
				if (ArticleFormatter.GetMode() == 1) {
					ArticleFormatter.SetCharsetName("ISO-2022-JP");
				}
				this.ExecuteCommand("XOVER " + this.overviewRange);
				this.ReadResponseLines(5);
				break;

				case 6:
				this.PrepareArticle();
				this.ExecuteCommand("ARTICLE " + this.articleId);
				this.ReadResponseLines(1);
				break;

				case 7:
				this.PrepareArticle();
				this.ExecuteCommand("HEAD " + this.articleId);
				this.ReadResponseLines(1);
				break;

				case 8:
				this.PrepareArticle();
				if (ArticleFormatter.GetMode() == 1) {
					ArticleFormatter.SetCharsetName("ISO-2022-JP");
				}
				this.ExecuteCommand("BODY " + this.articleId);
				this.ReadResponseLines(2);
				break;

				case 10:
				this.ClearArticle();
				break;

				case 9:
				this.PostArticle();
				break;

				case 11:
				this.SearchGroup();
				this.ReadResponseLines(6);
				break;

				case 13:
				this.SelectGroup();
				break;

				case 12:
				if (this.rawCommand.Length > 0) {
					this.ExecuteCommand(this.rawCommand);
				}
				break;
				}
			}
			catch (CodedException ex) {
				// Errors from the action are stored instead of thrown, so callers check LastError
				// after the call.
				this.SetLastError(ex);
			}
			finally {
				// Error code 201 also marks the client disconnected; currentAction is cleared in
				// the inner finally whatever happens.
				try {
					if (((AuthenticatorSettings)this).LastError != null) {
						if (((AuthenticatorSettings)this).LastError.GetCode() == 201) {
							this.SetConnected(false);
						}
						((AuthenticatorSettings)this).GetLevel();
					}
				}
				finally {
					this.currentAction = 0;
				}
			}
		}
		public int GetCurrentAction() {
			return this.currentAction;
		}
		public string GetLastResponse3() {
			return this.GetLastReply();
		}
		public void ReadPcapFile(string value) {
			try {
				this.SetIfModifiedSince(value);
			}
			catch (CodedException ex) {
				throw ex;
			}
		}
		public int GetTimeout() {
			return this.GetMailboxSize();
		}
		public void SetTimeout(int value) {
			try {
				this.SetRemotePort(value);
			}
			catch (CodedException ex) {
				throw ex;
			}
		}
		public string GetUserName() {
			return this.userName;
		}
		public void SetUserName(string value) {
			this.userName = value != null ? value : "";
		}
		public string GetPassword() {
			return this.password;
		}
		public void SetPassword(string value) {
			this.password = value != null ? value : "";
		}
		public string GetFrom() {
			return this.fromAddress;
		}
		public void ReadText(string value) {
			this.fromAddress = StringUtil2.Sanitize(value);
		}
		public string GetReplyTo() {
			return this.replyTo;
		}
		public void SetCallName(string value) {
			this.replyTo = value != null ? value : "";
		}
		public string GetSubject() {
			return this.subject;
		}
		public void SetSubject(string value) {
			this.subject = StringUtil2.Sanitize(value);
		}
		public string GetNewsgroups() {
			return this.newsgroups;
		}
		public void SetNewsgroups(string value) {
			this.newsgroups = value != null ? value : "";
		}
		public string GetReferences() {
			return this.references;
		}
		public void SetReferences(string value) {
			this.references = StringUtil2.Sanitize(value);
		}
		public string GetOrganization() {
			return this.organization;
		}
		public void SetOrganization(string value) {
			this.organization = value != null ? value : "";
		}
		public string GetExtraHeaders() {
			return this.extraHeaders;
		}
		public void SetExtraHeaders(string value) {
			this.extraHeaders = StringUtil2.NormalizeHeaders(value);
		}
		public string GetHeaderText() {
			if (this.headerText != null) {
				return this.headerText.ToText();
			}
			return "";
		}
		public string GetBodyText() {
			if (this.body == null) {
				return "";
			}
			return this.body.GetEncodedString();
		}
		internal void SetHeaderText(string value) {
			this.headerText = new TextBuffer2(value);
		}
		internal string ReadHeaderText() {
			return this.GetHeaderText();
		}
		internal void SetBodyBytes(byte[] value) {
			this.body = new ByteBuffer4().AssignAll(value);
		}
		internal byte[] GetBodyBytes() {
			if (this.body != null) {
				return this.body.ToArray();
			}
			return AuthenticatorSettings.EmptyBytes;
		}
		public void SetBody(string value) {
			if (value == null) {
				this.body = null;
				return;
			}
			this.body = new ByteBuffer4().Append(ArticleFormatter.GetBytes(value));
			this.body.SetEncoding(ArticleFormatter.GetLanguage());
		}
		public string GetDate2() {
			return this.newGroupsDate;
		}
		public void SetDate(string value) {
			this.newGroupsDate = value != null ? value : "";
		}
		public string GetCurrentGroup() {
			return this.currentGroup;
		}
		/// <summary>
		/// Setting a non-empty group sends GROUP at once, so this setter can fail or block like any
		/// action.
		/// </summary>
		public void SetCurrentGroup(string value) {
			this.currentGroup = value != null ? value : "";
			if (this.currentGroup.Length > 0) {
				this.DoAction(13);
			}
		}
		public long GetFirstArticle() {
			if (this.firstArticle > long.MaxValue) {
				return -1;
			}
			return this.firstArticle;
		}
		public long GetLastArticle() {
			if (this.lastArticle > long.MaxValue) {
				return -1;
			}
			return this.lastArticle;
		}
		public long GetGroupCount() {
			if (this.articleCount > long.MaxValue) {
				return -1;
			}
			return this.articleCount;
		}
		public string GetArticleId() {
			return this.articleId;
		}
		public void SetArticleId(string value) {
			if (value == null) {
				value = "";
			}
			if (value.Equals(this.articleId)) {
				return;
			}
			this.articleId = value;
		}
		public string GetOverviewRange() {
			return this.overviewRange;
		}
		public void SetOverviewRange(string value) {
			this.overviewRange = value != null ? value : "";
		}
		public int GetMaxLineLength() {
			return this.maxLineLength;
		}
		/// <summary>
		/// Negative lengths become 0.
		/// </summary>
		public void SetMaxLineLength(int value) {
			this.maxLineLength = value > 0 ? value : 0;
		}
		/// <summary>
		/// Sends the command immediately through action 12; an empty value sends nothing but still
		/// connects if needed.
		/// </summary>
		public void SetRawCommand(string value) {
			this.rawCommand = value != null ? value : "";
			this.DoAction(12);
		}
		public long GetByteLimit() {
			return this.maxBodyLines;
		}
		/// <summary>
		/// Compared with the body line count in ProcessBytes, so it caps how many body lines are
		/// kept in memory, 0 meaning no cap.
		/// </summary>
		public void SetByteLimit(long value) {
			this.maxBodyLines = value;
		}
		public string GetSearchHeader() {
			return this.searchHeader;
		}
		public void SetSearchHeader(string value) {
			this.searchHeader = value == null ? "" : value;
		}
		public string GetSearchRange() {
			return this.searchRange;
		}
		public void SetSearchRange(string value) {
			this.searchRange = value != null ? value : "";
		}
		public string GetSearchPattern() {
			return this.searchPattern;
		}
		public void SetSearchPattern(string value) {
			this.searchPattern = value != null ? value : "";
		}
		public string GetDateHeader() {
			return this.dateHeader;
		}
		public string GetMessageId() {
			return this.messageId;
		}
		public ObjectList GetHeaders() {
			return this.headers;
		}
		public int GetHeaderCount() {
			return this.headers.GetSize();
		}
		public CertificateEntry2 GetHeader(int index) {
			this.CheckHeaderIndex(index);
			return (CertificateEntry2)this.headers.GetAt(index);
		}
		internal void CheckHeaderIndex(int index) {
			if (index < 0 | index >= this.headers.GetSize()) {
				throw new CodedException(202, "Invalid HeaderIndex.");
			}
		}
		public ObjectList GetArticleInfos() {
			return this.articleInfos;
		}
		public int GetArticleInfoCount() {
			return this.articleInfos.GetSize();
		}
		public FileRecord GetArticleInfo(int index) {
			this.EnsureArticleInfo(index);
			return (FileRecord)this.articleInfos.GetAt(index);
		}
		/// <summary>
		/// An empty slot in the list is filled with a blank record so the caller always gets an
		/// object; indexes outside the list throw 202.
		/// </summary>
		internal void EnsureArticleInfo(int index) {
			if (index < 0 | index >= this.articleInfos.GetSize()) {
				throw new CodedException(202, "Invalid ArticleInfoIndex.");
			}
			if (this.articleInfos.GetAt(index) == null) {
				this.articleInfos.Put(new FileRecord(), index);
			}
		}
		public ObjectList GetGroupInfos() {
			return this.groupInfos;
		}
		public int GetGroupInfoCount() {
			return this.groupInfos.GetSize();
		}
		public GroupInfo GetGroupInfo(int index) {
			this.EnsureGroupInfo(index);
			return (GroupInfo)this.groupInfos.GetAt(index);
		}
		internal void EnsureGroupInfo(int index) {
			if (index < 0 | index >= this.groupInfos.GetSize()) {
				throw new CodedException(202, "Invalid GroupInfoIndex.");
			}
			if (this.groupInfos.GetAt(index) == null) {
				this.groupInfos.Put(new GroupInfo(), index);
			}
		}
		public override void OnDeliverSm(string eventName, int code, string description, string detail) {
			if (this.listener != null) {
				this.listener.FireConnectionStatus(eventName, code, description);
			}
		}
		/// <summary>
		/// Code 0 is only traced; any other code is reported as communication error 182.
		/// </summary>
		public override void OnBound(int code, string description) {
			if (code == 0) {
				this.OnStatusText(2, "Connected.");
				return;
			}
			this.ReportError(new CodedException(182, "Error communicating with server."));
		}
		public override void OnDisconnected(int code, string description) {
			if (code == 0) {
				this.OnStatusText(2, "Disconnected.");
				return;
			}
			this.ReportError(new CodedException(182, "Error communicating with server."));
		}
		/// <summary>
		/// Routes each received line, whole or partial as given by complete, by parseState: 1
		/// article headers, 2 the first body line, 3 later body lines, 4 to 6 list lines, and 0 to
		/// the base class.
		/// </summary>
		public override void ProcessBytes(byte[] line, bool complete) {
			int state = this.parseState;
			switch (state) {
			case 0:
				base.ProcessBytes(line, complete);
				break;

			case 1:
				if (complete) {
					// An empty line ends the headers: the target file is opened if a path is set,
					// and the body starts at a line boundary.
					if (line.Length == 0) {
						if (base.targetFilePath.Length != 0) {
							try {
								this.OpenTargetFile(0);
							}
							catch (CodedException ex) {
								this.SetLastError(ex);
								this.ReportError(ex);
							}
						}
						this.atLineStart = true;
						this.parseState = 2;
					}
					else if (line.Length == 1 && line[0] == 46) {
						this.parseState = 0;
					}
					else {
						string rawLine = StringUtil2.ToLatin1String(line);
						string name = HeaderParser.ExtractName(rawLine);
						string value = HeaderParser.ExtractValue(rawLine);
						this.AddHeader(name, value);
						// A continuation line has an empty name, so lastHeaderName keeps pointing
						// at the field it continues.
						if (name.Length > 0) {
							this.lastHeaderName = name;
						}
						if (this.headerText != null) {
							if (name.Length > 0) {
								this.headerText.Append(name).Append(":");
							}
							this.headerText.Append(" ").Append(value).Append("\r\n");
						}
						// Content-Type sets the charset for decoding the body; Subject, From and
						// Reply-To values are decoded before being stored, while headerText keeps
						// the raw value.
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "Content-Type")) {
							ArticleFormatter.ApplyContentTypeCharset(value);
							if (this.body != null) {
								this.body.SetEncoding(ArticleFormatter.GetCharsetName());
							}
						}
						else {
							if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "Subject") || (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "From") || StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "Reply-To"))) {
								value = ArticleFormatter.DecodeHeader(value);
							}
						}
						// Values are appended rather than assigned so continuation lines extend
						// the same field.
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "from")) {
							this.fromAddress += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "reply-to")) {
							this.replyTo += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "newsgroups")) {
							this.newsgroups += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "references")) {
							this.references += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "organization")) {
							this.organization += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "subject")) {
							this.subject += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "message-id")) {
							this.messageId += value;
							break;
						}
						if (StringUtil2.EqualsIgnoreCase(this.lastHeaderName, "date")) {
							this.dateHeader += value;
							break;
						}
					}
				}
				break;

			// The first body line fires the transfer start and resets the line count, then gets
			// the same handling as state 3; an empty first line writes nothing.
			case 2:
				this.OnProgressStep(1);
				this.parseState = 3;
				this.lineCount = 0;
				if (line.Length != 0) {
					if (this.atLineStart && line.Length != 0 && line[0] == 46) {
						if (line.Length == 1) {
							this.CloseStreams();
							this.OnFinished(1);
							this.parseState = 0;
							break;
						}
						line = StringUtil2.CopyRange(line, 1, line.Length - 1);
					}
					this.atLineStart = complete;
					try {
						this.WriteChunkWithSuffix(line, complete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
					}
					catch (CodedException ex) {
						this.SetLastError(ex);
						this.ReportError(ex);
					}
					if (complete) {
						this.lineCount++;
					}
					if (this.body != null) {
						if (this.maxBodyLines == 0 | this.lineCount <= this.maxBodyLines) {
							this.body.AppendOrAssign(line);
							if (complete) {
								this.body.Append(AuthenticatorSettings.CrLf);
							}
						}
					}
					this.bytesReceived += line.Length + (complete ? 2 : 0);
					this.ReportData(1, this.bytesReceived, line, complete);
				}
				break;

			case 3:
				// At a line start a lone '.' ends the body, and any other leading dot is stripped,
				// so "..abc" becomes ".abc".
				if (this.atLineStart && line.Length != 0 && line[0] == 46) {
					if (line.Length == 1) {
						this.CloseStreams();
						this.OnFinished(1);
						this.parseState = 0;
						break;
					}
					line = StringUtil2.CopyRange(line, 1, line.Length - 1);
				}
				// A partial chunk leaves atLineStart false, so a '.' that begins its continuation
				// is kept as data.
				this.atLineStart = complete;
				try {
					this.WriteChunkWithSuffix(line, complete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
				}
				catch (CodedException ex) {
					this.SetLastError(ex);
					this.ReportError(ex);
				}
				if (complete) {
					this.lineCount++;
				}
				if (this.body != null) {
					// The line count has already been raised, so with a cap of 3 the first three
					// complete lines are kept and the rest are only forwarded.
					if (this.maxBodyLines == 0 | this.lineCount <= this.maxBodyLines) {
						this.body.AppendOrAssign(line);
						if (complete) {
							this.body.Append(AuthenticatorSettings.CrLf);
						}
					}
				}
				// Two bytes are added for each completed line to count the CR LF stripped from it;
				// a complete "hello" adds 7.
				this.bytesReceived += line.Length + (complete ? 2 : 0);
				this.ReportData(1, this.bytesReceived, line, complete);
				break;

			// List states gather pieces in listLine; an accumulated line that is empty or just '.'
			// ends the list.
			default:
				this.listLine.AppendOrAssign(line);
				if (this.listLine.GetLength() == 0 | (this.listLine.GetLength() == 1 && this.listLine.GetBuffer()[0] == 46)) {
					this.parseState = 0;
					break;
				}
				// Only complete lines are parsed; a parse error is reported but the list keeps
				// going, and listLine is reset for the next line.
				if (complete) {
					try {
						state = this.parseState;
						switch (state) {
						case 4:
							this.ParseGroupLine(this.listLine.ToRawString());
							break;

						case 5:
							this.ParseOverviewLine(this.listLine.ToRawString());
							break;

						case 6:
							this.ParseSearchLine(this.listLine.ToRawString());
							break;
						}
					}
					catch (CodedException ex) {
						this.ReportError(ex);
					}
					this.listLine.Reset();
				}
				break;
			}
		}
		public override void OnProgressStep(int index) {
			if (this.listener != null) {
				this.listener.FireStartTransfer(index);
			}
		}
		public override void OnFinished(int index) {
			if (this.listener != null) {
				this.listener.FireEndTransfer(index);
			}
		}
		/// <summary>
		/// Percent comes from the progress tracker at the same index as the transfer.
		/// </summary>
		public void ReportData(int index, int count, byte[] data, bool complete) {
			if (this.listener != null) {
				this.listener.FireTransfer(index, count, this.progressTrackers[index].GetPercent(count), data, complete);
			}
		}
		public override void OnChunk(int index, long count, byte[] data) {
			if (this.listener != null) {
				this.listener.FireTransfer(index, count, this.progressTrackers[index].GetPercent(count), data, false);
			}
		}
		public override void OnStatus(int code, string description) {
			if (this.listener != null) {
				this.listener.FireStatus(code, description);
			}
		}
		/// <summary>
		/// A nameless continuation is appended to the last stored header, even once the list has
		/// reached the limit (size ≤ limit); a new header is stored only while the list is below
		/// the limit. The listener hears every header either way.
		/// </summary>
		public void AddHeader(string name, string value) {
			if (name.Length == 0 && this.headerLimit != 0 && (this.headerLimit == -1 | this.headers.GetSize() <= this.headerLimit)) {
				((CertificateEntry2)this.headers.GetLast()).AppendValue(value);
			}
			else if (this.headerLimit == -1 | this.headers.GetSize() < this.headerLimit) {
				this.headers.Put(new CertificateEntry2(name, value));
			}
			if (this.listener != null) {
				this.listener.FireHeader(name, value);
			}
		}
		/// <summary>
		/// With limit -1 every group is stored; otherwise storing stops at the limit, while the
		/// listener still gets every line.
		/// </summary>
		public void AddGroupInfo(string group, long first, long last, bool canPost) {
			if (this.groupInfoLimit == -1 | this.groupInfos.GetSize() < this.groupInfoLimit) {
				GroupInfo info = new GroupInfo(group, first, last, canPost);
				this.groupInfos.Put(info);
			}
			if (this.listener != null) {
				this.listener.FireGroupList(group, first, last, canPost);
			}
		}
		/// <summary>
		/// Same limit rule as the group list, applied to overview entries.
		/// </summary>
		public void AddArticleInfo(long number, string articleSubject, string articleFrom, string articleDate, string articleMessageId, string articleReferences, long size, long lines, string otherHeaders) {
			if (this.articleInfoLimit == -1 | this.articleInfos.GetSize() < this.articleInfoLimit) {
				FileRecord info = new FileRecord(number, articleSubject, articleFrom, articleDate, articleMessageId, articleReferences, size, lines, otherHeaders);
				this.articleInfos.Put(info);
			}
			if (this.listener != null) {
				this.listener.FireGroupOverview(number, articleSubject, articleFrom, articleDate, articleMessageId, articleReferences, size, lines, otherHeaders);
			}
		}
		public void RaiseXhdrLine(long number, string text) {
			if (this.listener != null) {
				this.listener.FireGroupSearch(number, text);
			}
		}
		public override void OnStatusText(int level, string text) {
			if (this.listener != null) {
				this.listener.FireTrace(level, text);
			}
		}
	}
}
