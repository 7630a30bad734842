/*
 * Runs a command through an SSH shell channel and turns the XML text the command prints into a
 * list of SettingsStore entries that callers can step through. SetKeyFile requires the offline
 * state. ExecuteCore opens a connection if none is open, and ExecuteScript sends the encoded
 * command, then polls until isDone is set. ApplyRecord decodes incoming channel text into a
 * FileTransfer reader, and this class is that reader's IXmlpEvents sink: FireStartElement and
 * FireEndElement build entries into objects or record an error. Callers then move the cursor with
 * SetIndex and read the current entry, while connection events go to psEvents when it is set.
 */
using System;
using System.Security;
using System.Collections;

using nsoftware.IPWorksSSH;

namespace DataAccess {
	internal sealed class PsClientEventAdapter : MessageBuilder3, nsoftware.core.IXmlpEvents {
		/// <summary>
		/// Set only when the supplied events object implements IPsclientEvents; every forwarder
		/// checks it for null, so without it those events are dropped.
		/// </summary>
		private nsoftware.core.IPsclientEvents psEvents;

		/// <summary>
		/// A null or empty value means no shell is open; Refresh and GetStopRequested rely on this.
		/// </summary>
		private string shellId;
		/// <summary>
		/// Ends the polling loop in ExecuteScript. It is set by the end marker, a "P" end element,
		/// status code 99, HandleRecord or Refresh.
		/// </summary>
		private bool isDone;
		/// <summary>
		/// Non-null only while ExecuteScript runs; ExecuteCore clears it in finally, and
		/// ApplyRecord drops output text while it is null.
		/// </summary>
		private FileTransfer xmlReader;
		private ItemList objects;
		/// <summary>
		/// Cursor into objects; only SetIndex checks its range, and PumpWorker returns null once it
		/// is past the end.
		/// </summary>
		private int objectIndex;
		private string endpointPath;
		/// <summary>
		/// Passed to the encode and decode helpers for both the command text and the shell output.
		/// </summary>
		private string charset;
		private string shellOptions;
		/// <summary>
		/// In states 2 and 3, tells ApplyRecord to parse the next record as a status record rather
		/// than data.
		/// </summary>
		private bool expectsStatus;
		/// <summary>
		/// 1 is the only value EnsureOffline accepts; ApplyRecord routes records on 3, 2 and
		/// everything else.
		/// </summary>
		private int state;
		private bool pendingAbort;
		private EvdeFen.Functions.CURRENT_TIMESTAMP.cy context;

		/// <summary>
		/// Runs RegisterResourceResolver once, before the first instance is built.
		/// </summary>
		static PsClientEventAdapter() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Assigns the same defaults as ResetState and then calls it, which also closes any open
		/// streams.
		/// </summary>
		public PsClientEventAdapter(Object events, Object owner) : base(events, owner) {
			this.isDone = false;
			this.xmlReader = null;
			this.objects = new ItemList();
			this.objectIndex = 0;
			this.endpointPath = "";
			this.context.Ⴄ = ((string) (null));
			this.context.Ⴓ = false;
			this.charset = ("C:\\Windows\\system32\\cmd.exe");
			this.shellOptions = ("");
			base.Label9 = ("");
			this.context.Ⴈ = ("");
			this.context.Ⴃ = 0;
			this.state = 1;
			this.expectsStatus = false;
			this.context.Ⴐ = (0);
			this.context.Ⴀ = (0);
			this.context.Ⴜ = (0);
			this.pendingAbort = false;
			this.context.Ⴍ = ((SettingsStore) null);
			this.context.Ⴅ = ((ByteStream) null);
			this.context.Ⴗ = ((ByteStream) null);


			// If events lacks the interface, psEvents stays null and the event forwarders below do
			// nothing.
			if (events is nsoftware.core.IPsclientEvents) {
				this.psEvents = (nsoftware.core.IPsclientEvents) events;
			}

			this.ResetState();
		}

		/// <summary>
		/// Restores every default and drops collected results. An IOException from closing a stream
		/// is swallowed so the reset still completes, and both stream fields are nulled either way.
		/// </summary>
		private void ResetState() {
			this.shellId = null;
			this.context.Ⴄ = (string) (null);
			this.isDone = false;
			this.xmlReader = null;
			this.objects = new ItemList();
			this.objectIndex = 0;
			this.context.Ⴓ = false;
			this.endpointPath = ("");
			this.charset = ("C:\\Windows\\system32\\cmd.exe");
			this.shellOptions = ("");
			base.Label9 = ("");
			this.context.Ⴈ = ("");
			this.context.Ⴃ = 0;
			this.state = 1;
			this.expectsStatus = false;
			this.context.Ⴐ = (0);
			this.context.Ⴀ = (0);
			this.context.Ⴜ = (0);
			this.pendingAbort = false;
			this.context.Ⴍ = ((SettingsStore) null);
			if (this.context.Ⴅ != null) {
				try {
					this.context.Ⴅ.CloseStream();
				} catch (System.IO.IOException) {
				}
			}
			this.context.Ⴅ = null;
			if (this.context.Ⴗ != null) {
				try {
					this.context.Ⴗ.CloseStream();
				} catch (System.IO.IOException) {
				}
			}
			this.context.Ⴗ = null;
			this.SetStopRequested(true);
		}

		/// <summary>
		/// Replaces psEvents only when the new sinks implement the interface; otherwise the
		/// previous sink stays in place.
		/// </summary>
		public override void SetEventSinks(Object sinks) {
			if (sinks is nsoftware.core.IPsclientEvents) {
				this.psEvents = (nsoftware.core.IPsclientEvents) sinks;
			}
			base.SetEventSinks(sinks);

		}

		/// <summary>
		/// Getter and setter pair for charset, used by ReadValue for its second key.
		/// </summary>
		public string GetStatusDetail() {
			return this.charset;
		}

		public void GetValueLength(string value) {
			this.charset = value;
		}

		/// <summary>
		/// Number of collected entries, used by SetIndex as its exclusive upper bound.
		/// </summary>
		public int GetStatusText() {
			int count;

			count = this.objects.CountItems();
			return count;
		}

		/// <summary>
		/// Returns the entry under the cursor. With two entries and objectIndex 2, or after
		/// GetCounter empties the list, it returns null.
		/// </summary>
		public SettingsStore PumpWorker() {
			Object current;

			if ((!(this.objectIndex < this.objects.CountItems()))) {
				current = null;
			} else {
				current = ((SettingsStore) (this.objects.GetValueAt(this.objectIndex)));
			}
			return ((SettingsStore) (current));
		}

		public Hashtable GetKeepAlive() {
			Object result;
			Object current;

			current = this.PumpWorker();
			if (((SettingsStore) (current)) != null) {
				result = ((SettingsStore) (current)).ToHashtable();
			} else {
				result = null;
			}
			return ((Hashtable) (result));
		}

		/// <summary>
		/// With no current entry, this returns the literal "Name" and StopThreads returns "Type",
		/// whereas GetKeepAlive returns null.
		/// </summary>
		public string GetWorkerThread() {
			Object result;
			Object current;

			current = this.PumpWorker();
			if (((SettingsStore) (current)) != null) {
				result = ((SettingsStore) (current)).GetTitle();
			} else {
				result = "Name";
			}
			return ((string) (result));
		}

		public string StopThreads() {
			Object result;
			Object current;

			current = this.PumpWorker();
			if (((SettingsStore) (current)) != null) {
				result = ((SettingsStore) (current)).GetPath();
			} else {
				result = "Type";
			}
			return ((string) (result));
		}

		public int GetActive() {
			int index;

			index = this.objectIndex;
			return (index);
		}

		/// <summary>
		/// Valid range is 0 to count minus 1, so on an empty list every index throws 1501.
		/// </summary>
		public void SetIndex(int index) {
			if (index < 0 || (index >= this.GetStatusText())) {
				throw (new AppException(1501, "Position is out of range."));
			} else {
				this.objectIndex = index;
			}
		}

		/// <summary>
		/// Clears this adapter's state before the base state.
		/// </summary>
		public override void InitializeState() {
			this.ResetState();
			base.InitializeState();
		}

		/// <summary>
		/// Steps run in order: the optional endpoint prefix, a check that rejects port modes 1 and
		/// 4 with error 702 before any connect, the connection itself, then shell setup.
		/// </summary>
		public void Open(string host, int port) {
			if (this.endpointPath != null && this.endpointPath.Length > 0) {
				this.SetEndpoint(ResponseParser.DecodeStringFromTable(8, 851918692, '¥') + this.endpointPath);
			}
			int mode = this.GetPort();
			if (mode == 1) {
				throw (new AppException(702, nsoftware.IPWorks.ECertMgr.Ⴍ(port, 8, 675196333)));
			}
			if (mode == 4) {
				throw (new AppException(702, ReturnValueCommand.DecodeTableEntry(1079319894, 15, 6, 2L)));
			}
			this.Open3(host, port);
			// If shell setup fails, GetStopRequested tears the connection down before rethrowing,
			// so no half-open shell remains.
			try {
				this.context.Ⴄ = (string) (null);
				this.shellId = this.ႭႳႳ(MelmeTro.core.ConnectionOption.DecodeString(4, 1116072218, 8));
				this.Ⴅ(this.shellId, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 0, 675196408), 80, 24, false, "");
				this.ႣႼ(this.shellId, ReturnValueCommand.DecodeTableEntry(1079319952, 17, 4, 15L), "");
			} catch (AppException ex) {
				this.GetStopRequested();
				throw (ex);
			}
		}

		/// <summary>
		/// With no shell, it only flushes pending base work. Otherwise it sends byte 0x03 on the
		/// shell, ignores any failure, and sets isDone so the ExecuteScript loop exits at its next
		/// check.
		/// </summary>
		public override void Refresh()
		{
			if (this.shellId == null || this.shellId.Length <= 0)
			{
				base.FlushPending();
				return;
			}

            try
            {
                this.ႠႥ(this.shellId, new byte[] { 0x03 });
            }
            catch (Exception)
            {
                //Ignore
            }

			this.isDone = true;
		}

		/// <summary>
		/// Clears shellId after the base call, so Refresh and later runs see no shell.
		/// </summary>
		public void GetStopRequested() {
			this.ႨႳႥ();
			this.shellId = null;
			this.context.Ⴄ = (string) (null);
		}

		/// <summary>
		/// Empties results and rewinds the cursor. It is called before each run and, when the
		/// ReadValue flag is set, before each completed entry.
		/// </summary>
		public void GetCounter() {
			this.objects.Clear();
			this.objectIndex = 0;
		}

		/// <summary>
		/// Public entry point; throws 143 unless state is 1.
		/// </summary>
		public void SetKeyFile(string command) {
			this.EnsureOffline();
			this.ExecuteCore(command);
		}

		/// <summary>
		/// Opens a connection only when none is complete. The finally block always clears the
		/// reader and returns to state 1, and it closes the connection only if it was opened here,
		/// so a caller's own connection stays open.
		/// </summary>
		private void ExecuteCore(string command) {
			bool opened = false;

			if (!this.IsStateComplete()) {
				this.Open(base.GetActive(), base.GetStatusMessage());
				opened = true;
			}
			try {
				// Cleared first so the throw after cleanup reports only errors from this run.
				this.PendingError = null;
				this.ChangeState(1);
				this.ExecuteScript(command);
			} finally {
				this.xmlReader = null;
				this.ChangeState(1);
				if (opened) {
					this.GetStopRequested();
				}
			}
			// Errors recorded during parsing or record handling surface here, after cleanup has
			// finished.
			if (this.PendingError != null) {
				throw (this.PendingError);
			}
		}

		/// <summary>
		/// Returns the key of the named setting only when the current entry has that setting and it
		/// is not enabled; otherwise it returns a fixed decoded text.
		/// </summary>
		public string SetStateText(string name) {
			SettingsStore current = this.PumpWorker();
			if (current != null) {
				Setting setting = current.Find(name) as Setting;
				if (setting != null && !setting.GetIsEnabled()) {
					return setting.GetKey();
				}
			}
			return ResponseParser.DecodeStringAlternate(0, 333513042, '/');
		}

		/// <summary>
		/// Handles three configuration keys. A query without a separator reads the value; otherwise
		/// it assigns the value and returns a fixed acknowledgment string. Other keys go to the
		/// base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser query) {
			if (query.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991480325, '¾', 5))) {
				if (query.HasNoSeparator()) {
					return SubExpressionWrapper.ToText<object>(this.context.Ⴓ, '˽', 702) as string;
				}
				this.context.Ⴓ = query.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u008A');
			}
			if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(13, 1116042232, 2))) {
				if (query.HasNoSeparator()) {
					return this.GetStatusDetail();
				}
				this.GetValueLength(query.GetSourceValue());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u008A');
			}
			if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ParseFailureExecutor), 0, 1094155397))) {
				if (query.HasNoSeparator()) {
					return this.endpointPath;
				}
				this.endpointPath = query.GetSourceValue();
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u008A');
			}
			return base.ReadValue(query);
		}

		/// <summary>
		/// Leaving state 1 clears PendingError, while returning to 1 keeps it so ExecuteCore can
		/// still throw it.
		/// </summary>
		private void ChangeState(int value) {
			this.state = value;
			if (value != 1) {
				this.PendingError = null;
			}
		}

		private void EnsureOffline() {
			if (this.state == 1) {
				return;
			}
			throw (new AppException(143, "CONNECT: Must be in offline state to perform requested operation."));
		}

		/// <summary>
		/// Clears old results and creates a fresh reader. A null or empty command sends nothing and
		/// returns at once with an empty list.
		/// </summary>
		private void ExecuteScript(string command) {
			this.GetCounter();
			this.isDone = false;
			this.xmlReader = new FileTransfer(this, this);
			this.xmlReader.SetFlags(false);
			if (command != null && command.Length != 0) {
				// A decoded terminator is appended to the command before it is encoded with
				// charset.
				byte[] data = (byte[]) StringDecoder.EncodeWithCharset(command + ResponseParser.DecodeStringFromTable(6, 851940193, '\u0082'), this.charset);
				this.ႠႥ(this.shellId, data);
				do {
					this.ScheduleCheck();
					// Throws 1502 if the connection stops being complete, rather than polling
					// forever for isDone.
					if (!this.IsStateComplete()) {
						throw (new AppException(1502, "ExecuteImmediate: Cannot execute while in ႿႽႶႱႳႨ state."));
					}
				} while (!this.isDone);
			}
		}

		/// <summary>
		/// Handles an "S" element: starts a new store, titled from attribute "L". Attribute names
		/// are compared by exact, case-sensitive match.
		/// </summary>
		private void ParseStart(ItemList attributes) {
			this.context.Ⴍ = (new SettingsStore());
			for (int i = 0; i < attributes.CountItems(); i++) {
				ConnectionEntry3 entry = (ConnectionEntry3) attributes.GetValueAt(i);
				if (entry.GetCrLf() == "L") {
					this.context.Ⴍ.SetTitle(entry.GetOsMajorVersion());
				}
			}
		}

		/// <summary>
		/// Handles an "M" element: starts a new store, with title from "C" and path from "U".
		/// </summary>
		private void ParseMember(ItemList attributes) {
			this.context.Ⴍ = (new SettingsStore());
			for (int i = 0; i < attributes.CountItems(); i++) {
				ConnectionEntry3 entry = (ConnectionEntry3) attributes.GetValueAt(i);
				if (entry.GetCrLf() == "C") {
					this.context.Ⴍ.SetTitle(entry.GetOsMajorVersion());
				} else if (entry.GetCrLf() == "U") {
					this.context.Ⴍ.SetPath(entry.GetOsMajorVersion());
				}
			}
		}

		/// <summary>
		/// Handles a "CD" element: builds one Setting and registers it in the store started by the
		/// last "S" or "M" element, so such an element must come first.
		/// </summary>
		private void ParseProperty(ItemList attributes) {
			Setting setting = new Setting();
			for (int i = 0; i < attributes.CountItems(); i++) {
				ConnectionEntry3 entry = (ConnectionEntry3) attributes.GetValueAt(i);
				if (entry.GetCrLf() == "Name") {
					setting.SetName(entry.GetOsMajorVersion());
				} else if (entry.GetCrLf() == "Type") {
					setting.SetValue(entry.GetOsMajorVersion());
				} else if (entry.GetCrLf() == "Value") {
					// The setting is enabled only when this value equals a fixed decoded text,
					// ignoring case.
					bool enabled = StringDecoder.EqualsIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079452913, 29, 8, 2L), entry.GetOsMajorVersion());
					setting.SetIsEnabled(enabled);
				} else if (entry.GetCrLf() == "ComputerName") {
					setting.SetKey(entry.GetOsMajorVersion());
				}
			}
			this.context.Ⴍ.Register(setting);
		}

		/// <summary>
		/// Handles a "P" element: joins attributes "N" and "M", raises error 1503, and stores the
		/// same error so ExecuteCore throws it after cleanup.
		/// </summary>
		private void ParseError(ItemList attributes) {
			string name = "";
			string message = "";

			for (int i = 0; i < attributes.CountItems(); i++) {
				ConnectionEntry3 entry = (ConnectionEntry3) attributes.GetValueAt(i);
				if (entry.GetCrLf() == "N") {
					name = entry.GetOsMajorVersion();
				} else if (entry.GetCrLf() == "M") {
					message = entry.GetOsMajorVersion();
				}
			}
			string text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¾', 278957398), message, 'ģ', 329) as string;
			this.FireError(1503, text);
			this.PendingError = (new AppException(1503, text));
		}

		/// <summary>
		/// When the flag set through the first ReadValue key is true, the list is cleared before
		/// adding, so only the latest entry remains; the PSObject event then reports its title and
		/// path.
		/// </summary>
		private void CompleteObject(SettingsStore store) {
			if (this.context.Ⴓ) {
				this.GetCounter();
			}
			this.objects.Add(store);
			this.NotifyPSObject(store.GetTitle(), store.GetPath());
		}

		/// <summary>
		/// Answers only the first prompt, with an empty string.
		/// </summary>
		protected internal override void OnSshKeyboardInteractive(string user, string name, string instructions, string[] response, bool echo) {
			response[0] = "";
		}

		protected internal override void Log(string message) {
			if (this.psEvents != null) {
				this.psEvents.FireSSHStatus(message);
			}
		}

		protected internal override void OnSshServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {
			if (this.psEvents != null) {
				this.psEvents.FireSSHServerAuthentication(hostKey, fingerprint, keyAlgorithm, certSubject, certIssuer, status, accept);
			}
		}

		public override void OnConnected(int statusCode, string description) {
			if (this.psEvents != null) {
				this.psEvents.FireConnected(statusCode, description);
			}
		}

		/// <summary>
		/// The detail argument is not forwarded.
		/// </summary>
		public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail) {
			if (this.psEvents != null) {
				this.psEvents.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public override void OnDisconnected(int statusCode, string description) {
			if (this.psEvents != null) {
				this.psEvents.FireDisconnected(statusCode, description);
			}

			base.OnDisconnected(statusCode, description);

		}

		public override void FireError(int errorCode, string description) {
			if (this.psEvents != null) {
				this.psEvents.FireError(errorCode, description);
			}
		}

		/// <summary>
		/// Records that arrive after isDone are ignored. An IOException is stored as PendingError
		/// instead of propagating, and ExecuteCore throws it later.
		/// </summary>
		protected internal override void ApplyRecord(StreamBuffer record, ByteBuffer3 reader) {
			try {
				if (this.isDone) {
					return;
				}
				if (this.state == 3) {
					// A status record skips one Int32 and reads a code byte. Code 99 stores error
					// 1504 with the text that follows and ends the run; any other code optionally
					// reads three Int64 values and clears expectsStatus.
					if (this.expectsStatus) {
						reader.ReadInt32();
						int code = reader.ReadByte();
						if (code == 99) {
							this.PendingError = (new AppException(1504, "RESULT=" + reader.ReadText()));
							this.isDone = true;
						} else {
							if (reader.GetRemaining() > 0) {
								this.context.Ⴐ = reader.ReadInt64();
								this.context.Ⴀ = reader.ReadInt64();
								this.context.Ⴜ = reader.ReadInt64();
							}
							this.expectsStatus = false;
						}
					} else {
						byte[] chunk = (byte[]) reader.ReadPrefixedBytes();
						// Data records in state 3 go to a stream that must be set beforehand,
						// because ResetState leaves it null.
						this.context.Ⴅ.Write(chunk, 0, chunk.Length);
					}
				} else if (this.state == 2) {
					// In state 2 only status records are read, and data records are skipped.
					if (this.expectsStatus) {
						reader.ReadInt32();
						int code = reader.ReadByte();
						if (code == 99) {
							this.PendingError = (new AppException(1504, "RESULT=" + reader.ReadText()));
							this.isDone = true;
						} else {
							this.expectsStatus = false;
						}
					}
				} else {
					byte[] data = reader.ReadPrefixedBytes() as byte[];
					if (data != null && data.Length != 0) {
						// Each chunk is decoded and checked for the end marker on its own, so a
						// marker split across two records is not matched.
						string text = StringDecoder.DecodeWithCharset(data, this.charset) as string;
						if (text != null && this.xmlReader != null) {
							this.xmlReader.AppendText(text);
							if (StringMatcher3.Matches<string, string>(text, "%ENDDATACAP", 'ɉ', 'Ȩ')) {
								this.isDone = true;
							}
						}
					}
				}
			} catch (System.IO.IOException ex) {
				this.PendingError = (new AppException(ex));
			}
		}

		/// <summary>
		/// Any record handled here ends the wait and clears the status expectation.
		/// </summary>
		protected internal override void HandleRecord(StreamBuffer record) {
			this.expectsStatus = false;
			this.isDone = true;
		}

		public void NotifyPSObject(string name, string type) {
			if (this.psEvents != null) {
				this.psEvents.FirePSObject(name, type);
			}
		}

		/// <summary>
		/// Attributes come from the reader's active item; element names other than S, M, CD and P
		/// are ignored.
		/// </summary>
		public void FireStartElement(string namespaceUri, string element, string qualifiedName, bool isEmpty) {
			ItemList attributes = (ItemList) this.xmlReader.GetActiveItem();

			if (element == "S") {
				this.ParseStart(attributes);
			} else if (element == "M") {
				this.ParseMember(attributes);
			} else if (element == "CD") {
				this.ParseProperty(attributes);
			} else if (element == "P") {
				this.ParseError(attributes);
			}
		}

		/// <summary>
		/// Ending "S" or "M" stores the entry, and ending "P" finishes the run. "CD" needs nothing
		/// here because its setting is registered when the element starts.
		/// </summary>
		public void FireEndElement(string namespaceUri, string element, string qualifiedName, bool isEmpty) {
			if (element == "S" || element == "M") {
				this.CompleteObject(this.context.Ⴍ);
			} else if (element == "P") {
				this.isDone = true;
			}
		}

		/// <summary>
		/// The remaining callbacks have no effect; only element starts and ends build results.
		/// </summary>
		public void FireCharacters(string text) {
		}

		public void FireComment(string text) {
		}

		public void FireEndPrefixMapping(string prefix) {
		}

		public void FireEvalEntity(string entity, String[] value) {
		}

		public void FireIgnorableWhitespace(string text) {
		}

		public void FireMeta(string text) {
		}

		public void FirePI(string text) {
		}

		public void FireSpecialSection(string section, string text) {
		}

		public void FireStartPrefixMapping(string prefix, string uri) {
		}
	}
}
