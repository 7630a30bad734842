using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace App.Messaging {
	/*<summary>POP3 Session</summary>*/
	sealed class Pop3Session:TransferConnection {
		public const int ErrorProtocol=171;
		public const int ErrorConnection=172;
		public const int ErrorServerReply=173;
		public const int ErrorBusy=174;
		public const int TimeoutMilliseconds=10000;
		internal const int DefaultPort=110;
		internal const int SecurePort=995;
		const int ReceiveReply=0;
		const int ReceiveHeaders=1;
		const int ReceiveBody=2;
		const int ReceiveList=3;
		const int ReceiveUidl=4;
		const string HeaderTo="TO";
		const string HeaderCc="CC";
		internal const int ActionNone=0;
		internal const int ActionLogin=1;
		internal const int ActionQuit=2;
		internal const int ActionRetrieve=3;
		internal const int ActionDelete=4;
		internal const int ActionReset=5;
		internal const int ActionSendCommand=6;
		internal const int ActionList=7;
		internal const int ActionUidl=8;
		internal const int ActionStat=9;
		internal const int ActionListSize=10;
		internal const int ActionUidlOne=11;
		public const int FetchNone=0;
		public const int FetchHeaders=1;
		public const int FetchBody=2;
		public const int FetchFull=3;
		public const int FetchTop=4;
		public const int FetchUidl=5;
		public const int FetchStat=6;

		int currentAction;
		int receiveMode;
		int messageCount;
		long mailboxSize;
		int topLines;
		bool includeHeaders;
		long bodyBytesReceived;
		ByteBuffer4 messageBody;
		int messageSize;
		string uidl;
		bool lineStart;
		bool getMessageSize;
		bool allowTerminationOctetInBody;
		IPop3Listener listener;
		string apopTimestamp="";
		int messageIndex=1;
		string customCommand="";
		string user="";
		string password="";
		string authorizationIdentity="";
		bool autoDecodeHeaders=true;
		string lastHeaderName="";
		ObjectList headers=new ObjectList();
		int maxHeaders=-1;
		ObjectList recipients=new ObjectList();
		int lastHeaderIndex=-1;
		string lastRawHeaderValue="";
		string subject="";
		string fromAddress="";
		string date="";
		string cc="";
		string replyTo="";
		string toAddress="";
		string charset="";
		bool populateMessageText=true;

		/*<summary>Constructs a new Pop3Session.</summary>
		<param name="initArgs">An object implementing IPop3Listener, or other initialization arguments.</param>
		<param name="logger">The logger.</param>*/
		public Pop3Session(object initArgs, object logger):base(initArgs, logger) {
			if(initArgs is IPop3Listener) {
				listener=(IPop3Listener)initArgs;
			}
			UH(AuthenticatorSettings.CrLf);
			try {
				Ug(DefaultPort);
			}
			catch(CodedException) {
			}
			base.role=DefaultPort;
		}

		/*<summary>Sets the object to which events are sent.</summary>
		<param name="initArgs">The object implementing the needed event notification methods.</param>*/
		public override void AttachListener(object initArgs) {
			if(initArgs is IPop3Listener) {
				listener=(IPop3Listener)initArgs;
			}
			base.AttachListener(initArgs);
		}

		/*<summary>Sets the state of the connection.</summary>
		<param name="cntx">The new state.</param>*/
		public override void SetState(int cntx) {
			if(cntx==6) {
				cbk=true;
			}
			base.SetState(cntx);
		}

		/*<summary>Get or set a value of a property</summary>
		<param name="pxInfo">Info about the property value to retrieve or set.</param>*/
		protected internal override string GetContentText(ConfigRequest pxInfo) {
			if(pxInfo.IsNamed("MaxHeaders")) {
				if(pxInfo.IsRead()) {
					return maxHeaders+"";
				}
				maxHeaders=pxInfo.GetInt();
			}
			else if(pxInfo.IsNamed("IncludeHeaders")) {
				if(pxInfo.IsRead()) {
					return includeHeaders+"";
				}
				includeHeaders=pxInfo.GetBool();
			}
			else if(pxInfo.IsNamed("GetMessageSize")) {
				if(pxInfo.IsRead()) {
					return getMessageSize+"";
				}
				getMessageSize=pxInfo.GetBool();
			}
			else if(pxInfo.IsNamed("AuthorizationIdentity")) {
				if(pxInfo.IsRead()) {
					return authorizationIdentity+"";
				}
				authorizationIdentity=pxInfo.GetRawValue();
			}
			else if(pxInfo.IsNamed("AutoDecodeHeaders")) {
				if(pxInfo.IsRead()) {
					return GetServiceType()+"";
				}
				SetPendingComma(pxInfo.GetBool());
			}
			else if(pxInfo.IsNamed("PopulateMessageText")) {
				if(pxInfo.IsRead()) {
					return populateMessageText+"";
				}
				populateMessageText=pxInfo.GetBool();
			}
			else if(pxInfo.IsNamed("charset") || pxInfo.IsNamed("encoding")) {
				if(!pxInfo.IsRead()) {
					charset=pxInfo.GetValue();
				}
				return base.GetContentText(pxInfo);
			}
			else if(pxInfo.IsNamed("AllowTerminationOctetInBody")) {
				if(pxInfo.IsRead()) {
					return allowTerminationOctetInBody+"";
				}
				allowTerminationOctetInBody=pxInfo.GetBool();
			}
			else {
				return base.GetContentText(pxInfo);
			}
			return "";
		}

		/*<summary>Connects and authenticates with the POP server.</summary>*/
		public void IsOaepEnabled() {
			ExecuteAction3(ActionLogin);
		}

		/*<summary>Deletes the message at the current message index.</summary>*/
		public void GetState() {
			ExecuteAction3(ActionDelete);
		}

		/*<summary>Logs out and disconnects from the POP server.</summary>*/
		public void GetDestinationStream() {
			ExecuteAction3(ActionQuit);
		}

		/*<summary>Sends RSET to the server and clears the charset.</summary>*/
		public override void Reinitialize() {
			ExecuteAction3(ActionReset);
			charset="";
		}

		/*<summary>Resets the object to its initial state.</summary>*/
		public override void ResetSession() {
			lock(a) {
				base.ResetSession();
				receiveMode=ReceiveReply;
			}
		}

		/*<summary>Retrieves the message at the current message index.</summary>*/
		public void RetrieveMessage() {
			// When enabled, the expected size is set before retrieval so progress can be reported
			// against it.
			progressTrackers[1].w=getMessageSize ? GetMessageSizeTotal() : 0;
			ExecuteAction3(ActionRetrieve);
		}

		/*<summary>Retrieves only the headers of the message at the current message index.</summary>*/
		public void GetResponse() {
			// topLines is restored in finally so a failed header fetch does not leave the session
			// in headers-only mode.
			int id=topLines;
			topLines=-1;
			try {
				ExecuteAction3(ActionRetrieve);
			}
			finally {
				topLines=id;
			}
		}

		/*<summary>Lists the sizes of the messages in the mailbox.</summary>*/
		public void GetTimeout2() {
			ExecuteAction3(ActionList);
		}

		/*<summary>Lists the unique ids of the messages in the mailbox.</summary>*/
		public void ListUids() {
			ExecuteAction3(ActionUidl);
		}

		/*<summary>Encodes the given text.</summary>*/
		public string EncodeText(string decoded) {
			return CommandEncoder.y(decoded);
		}

		/*<summary>Sets the stream that receives the message data.</summary>
		<param name="action">The destination stream.</param>*/
		public void RunCommand(ByteStream action) {
			SetDestinationStream(action);
			if(destinationStream!=null) {
				targetFilePath="";
			}
		}

		/*<summary>Sends a command to the server and processes the response.</summary>*/
		void SendPopCommand(string cmd) {
			if(cmd!=null) {
				// Passwords and PLAIN credentials are masked before they reach the status event;
				// the real command is still sent.
				string shown=cmd.StartsWith("PASS ") ? "PASS ********" : cmd.StartsWith("AUTH PLAIN ") ? "AUTH PLAIN ********" : cmd;
				lock(a) {
					OnStatusText(0,shown);
				}
			}
			SendCommand(cmd,"\r\n");

			lock(a) {
				OnStatusText(1,received);
			}

			// Any reply not starting with "+" (both "+OK" and the "+ " continuation of AUTH) is
			// raised as ErrorProtocol.
			if(!received.StartsWith("+")) {
				throw new CodedException(ErrorProtocol,"POP protocol error. "+received+".");
			}
		}

		/*<summary>Re-examines the headers and updates the header fields.</summary>*/
		void UpdateHeaderFields() {
			for(int i=0;i<headers.Size();i++) {
				CertificateEntry2 vPopHeader=(CertificateEntry2)headers.Get(i);
				if(vPopHeader.NameEquals("subject")) {
					subject=vPopHeader.GetValue();
				}
				else if(vPopHeader.NameEquals("from")) {
					fromAddress=vPopHeader.GetValue();
				}
				else if(vPopHeader.NameEquals("date")) {
					date=vPopHeader.GetValue();
				}
				else if(vPopHeader.NameEquals("cc")) {
					cc=vPopHeader.GetValue();
				}
				else if(vPopHeader.NameEquals("reply-to")) {
					replyTo=vPopHeader.GetValue();
				}
				else if(vPopHeader.NameEquals("to")) {
					toAddress=vPopHeader.GetValue();
				}
			}
		}

		/*<summary>Resets the current message data.</summary>*/
		void ClearMessage() {
			lastHeaderName=subject=fromAddress=date=cc=replyTo=toAddress="";
			headers.Clear();
			messageBody=new ByteBuffer4();
		}

		/*<summary>Causes the internal thread to block until the command is complete.</summary>*/
		void WaitForCompletion() {
			lock(a) {
				SetUsePlatformClient(true);
				// Tc is called under the lock until the receive handler sets ReceiveReply; the
				// mode must be set before this call or the loop exits at once.
				while(receiveMode!=ReceiveReply) {
					Tc();
				}
			}
			SetUsePlatformClient(false);
		}

		/*<summary>Sends STAT command.</summary>*/
		void SendStat() {
			SendPopCommand("STAT");
			// STAT reply "+OK 3 1200": the count is read from offset 4 to the space after it (3),
			// the size from after that space (1200).
			int ind=received.IndexOf(' ',5);
			string num=StringUtil2.Substring(received,4,ind);
			messageCount=int.Parse(num);
			num=StringUtil2.Substring(received,ind+1);
			mailboxSize=long.Parse(num);
		}

		/*<summary>Resets the receive state and the text converter.</summary>*/
		internal void ResetState() {
			BeginReceive();
			ArticleFormatter.y();
			ArticleFormatter.v(charset);
		}

		/*<summary>Returns true if the object is not doing anything.</summary>*/
		public bool IsIdle() {
			return currentAction==0;
		}

		/*<summary>Performs a POP action.</summary>
		<param name="command">One of the available POP actions.</param>*/
		public void ExecuteAction3(int command) {
			this.PerformAction(command);
		}

		/*<summary>Performs a POP action.</summary>
		<param name="command">One of the available POP actions.</param>*/
		void PerformAction(int command) {
			if(command==ActionNone) {
				CloseSocketOverride();
				return;
			}

			lock(a) {
				// Only one action runs at a time; a second call while busy throws ErrorBusy
				// instead of queueing.
				if(currentAction!=0) {
					throw new CodedException(ErrorBusy,"Busy performing current action.");
				}
				ResetState();
				currentAction=command;
			}

			try {
				switch(command) {
				case ActionLogin: {
					if(!base.GetSourceAddress()) {
						ConnectToServer();
					}
					// state picks the sign-in method: 0 USER/PASS, 1 CRAM-MD5, 2 NTLM, 3 APOP, 4
					// PLAIN, 5 DIGEST-MD5, 6 GSSAPI.
					switch(state) {
					case 0: {
						SendPopCommand("USER "+user);
						SendPopCommand("PASS "+password);
						break;
					}
					case 1: {
						SendPopCommand("AUTH CRAM-MD5");
						// The challenge is the text after the first space of the "+ " continuation
						// reply.
						string challenge=StringUtil2.Substring(received,received.IndexOf(" ")+1);
						byte[] hashResponse=this.ComputeHmac(StringUtil2.GetLatin1Bytes(challenge),user,password);
						SendPopCommand(StringUtil2.ToLatin1String(hashResponse));
						break;
					}
					case 2: {
						SendPopCommand("AUTH NTLM");
						SendPopCommand(this.NotifyGroupEntry("NTLM",user,password,Gx(),""));
						// The second NTLM message is built from the server's challenge carried in
						// the previous reply.
						SendPopCommand(this.NotifyGroupEntry("NTLM",user,password,Gx(),StringUtil2.Substring(received,received.IndexOf(" ")+1)));
						break;
					}
					case 3: {
						SendPopCommand("APOP "+user+" "+GetApopDigest());
						break;
					}
					case 4: {
						BasicCredentialBuilder vPlain=new BasicCredentialBuilder();
						vPlain.SetSecurityLevel(1);
						SendPopCommand("AUTH PLAIN "+vPlain.BuildCredentials(user,password,authorizationIdentity));
						break;
					}
					case 5: {
						DigestCredentialBuilder pxDM=new DigestCredentialBuilder();
						pxDM.SetSecurityLevel(1);
						pxDM.SetDigestUri("pop/"+GetHostName());
						SendPopCommand("AUTH DIGEST-MD5");
						pxDM.ParseChallenge(StringUtil2.Substring(received,received.IndexOf(" ")+1));
						string dmResponse=pxDM.BuildCredentials(user,password,authorizationIdentity);
						SendPopCommand(dmResponse.Replace("\r\n",""));
						break;
					}
					case 6: {
						string target=OL();
						if(target==null || target.Length==0) {
							// With no service name set, the Kerberos target defaults to "POP3/"
							// plus the remote host.
							target="POP3/"+Gx();
						}
						SendPopCommand("AUTH GSSAPI");
						SendPopCommand(this.NotifyGroupEntry("Kerberos",user,password,target,""));
						SendPopCommand(this.j(StringUtil2.Substring(received,received.IndexOf(" ")+1),user));
						break;
					}
					}
					//STAT command.

					SendStat();
					break;
				}
				case ActionQuit: {
					//Disconnect from POP3 server.

					if(base.GetSourceAddress()) {
						try {
							lock(a) {
								OnStatusText(2,"Forcing disconnection from POP server.");
							}
							SendPopCommand("QUIT");
						}
						finally {
							this.Ud(false);
						}
					}
					break;
				}
				case ActionReset: {
					//Reset.

					SendPopCommand("RSET");
					break;
				}
				case ActionDelete: {
					//DELE command.

					SendPopCommand("DELE "+messageIndex);
					// STAT after DELE refreshes the message count and mailbox size.
					SendStat();
					break;
				}
				case ActionRetrieve: {
					//Reset current recipients.

					recipients.Clear();

					//Create RETR or TOP command.

					string command1;
					lock(a) {
						ClearMessage();
						// -1 is set only by GetResponse for headers only; 0 means the whole
						// message via RETR; a positive value asks TOP for that many body lines.
						switch(topLines) {
						case -1:
							//Headers only:
							command1="TOP "+messageIndex+" 0";
							break;
						case 0:
							command1="RETR "+messageIndex;
							break;
						default:
							command1="TOP "+messageIndex+" "+topLines;
							break;
						}
					}

					SendPopCommand(command1);
					// Set after the reply line is read so the +OK status line is not taken as a
					// header.
					receiveMode=ReceiveHeaders;
					bodyBytesReceived=0;

					if(includeHeaders) {
						if(targetFilePath.Length!=0) {
							try {
								OpenTargetFile(0);
							}
							catch(CodedException ex) {
								SetPendingError(ex);
								y(ex);
							}
						}
						OnProgressStep(1);
					}

					WaitForCompletion();
					UpdateHeaderFields();
					break;
				}
				case ActionList: {
					//LIST command.

					SendPopCommand("LIST");
					receiveMode=ReceiveList;
					WaitForCompletion();
					break;
				}
				case ActionUidl: {
					//UIDL command;

					SendPopCommand("UIDL");
					receiveMode=ReceiveUidl;
					WaitForCompletion();
					break;
				}
				case ActionSendCommand: {
					//Custom command.

					if(customCommand.Length>0) {
						SendPopCommand(customCommand);
					}
					break;
				}
				case ActionStat: {
					//STAT command.

					SendStat();
					break;
				}
				case ActionListSize: {
					//Single message size.

					SendPopCommand("LIST "+messageIndex);
					break;
				}
				case ActionUidlOne: {
					//Single message UIDL.

					SendPopCommand("UIDL "+messageIndex);
					break;
				}
				}
			}
			finally {
				// Cleanup always runs, clearing currentAction even on failure so the session does
				// not stay busy.
				lock(a) {
					try {
						if(o!=null) {
							if(o.v()==201) {
								try {
									A(false,true);
								}
								catch(CodedException) {
								}
							}
							y();
						}
					}
					finally {
						currentAction=0;
						Oa();
					}
				}
			}
		}

		internal override void ComputeMode() {
			em=3;
		}

		/*<summary>Connnect to the server and read the greeting.</summary>*/
		void ConnectToServer() {
			messageCount=0;
			mailboxSize=0;
			apopTimestamp=null;
			OnStatusText(2,"Connecting to mail server.");
			RH();
			ResetMessageState(1);
			bool ssl=false;
			int sslStartMode=OQ();
			// With no secure mode chosen and port 110, STLS is used to secure the plain
			// connection.
			if(sslStartMode==0 && base.GetMailboxSize()==DefaultPort) {
				//On the plain port the connection is secured with STLS.
				sslStartMode=2;
			}
			switch(sslStartMode) {
			case 0: {
				OZ();
				break;
			}
			case 2: {
				//Receive the greeting, then secure the connection.
				ReadGreeting();
				ssl=true;
				SendPopCommand("STLS");

				OZ();
				break;
			}
			case 1: {
				OZ();
				break;
			}
			}

			//Receive greeting.
			if(!ssl) {
				ReadGreeting();
			}
		}

		/*<summary>Reads the greeting from the POP server.</summary>*/
		void ReadGreeting() {
			SendPopCommand(null);

			// The APOP timestamp is the text from the first "<" in the greeting; without one, APOP
			// sign-in fails in GetApopDigest.
			int i=received.IndexOf("<");
			if(i>-1) {
				apopTimestamp=StringUtil2.Substring(received,i);
			}
		}

		/*<summary>Gets the digest response for use with APOP method.</summary>*/
		string GetApopDigest() {
			if(apopTimestamp==null) {
				throw new CodedException(Pop3Session.TimeoutMilliseconds,"APOP timestamp not found.");
			}
			return StringUtil2.Encode(8,StringUtil2.Encode(6,apopTimestamp+password));
		}

		/*<summary>Returns the current command being executed.</summary>*/
		public int GetMessageInSourceAddress() {
			return currentAction;
		}

		/*<summary>Determines whether or not to automatically decode headers.</summary>*/
		public void SetPendingComma(bool newVal) {
			autoDecodeHeaders=newVal;
		}

		/*<summary>Returns whether or not to automatically decode headers.</summary>*/
		public bool GetServiceType() {
			return autoDecodeHeaders;
		}

		/*<summary>Returns the recipient at specified zero-based index.</summary>*/
		public ObjectReference GetRecipient(int i) {
			EnsureRecipient(i);
			return (ObjectReference)recipients.Get(i);
		}

		/*<summary>Initializes recipient at the specified zero-based index.</summary>*/
		internal void EnsureRecipient(int i) {
			// A recipient slot may hold null; it is filled with an empty ObjectReference on first
			// access.
			if(i<0 || i>=recipients.Size()) {
				throw new CodedException(202,"Invalid MessageRecipientIndex.");
			}
			if(recipients.Get(i)==null) {
				recipients.Put(new ObjectReference(),i);
			}
		}

		/*<summary>Returns the recipient collection.</summary>*/
		public ObjectList GetRecipients2() {
			return recipients;
		}

		/*<summary>Returns the number of recipients.</summary>*/
		public int GetRecipientCount() {
			return recipients.Size();
		}

		/*<summary>Removes the recipient at the specified zero-based index.</summary>
		<param name="i">The recipient index to remove.</param>*/
		public void RemoveRecipient(int i) {
			if(i>=0) {
				recipients.SetCount(i);
			}
		}

		/*<summary>Returns value of RemoteHost property.</summary>*/
		public string GetHostName() {
			return Gx();
		}

		/*<summary>Sets value of RemoteHost property.</summary>*/
		public void SetHostName(string newValue) {
			SetIfModifiedSince(newValue);
		}

		/*<summary>Returns value of RemotePort property.</summary>*/
		public int GetPort2() {
			return base.GetMailboxSize();
		}

		/*<summary>Sets value of RemotePort property.</summary>*/
		public void SetPort4(int newValue) {
			Ug(newValue);
		}

		/*<summary>Returns value of User property.</summary>*/
		public string GetSourceAddress() {
			return user;
		}

		/*<summary>Sets value of User property.</summary>*/
		public void SetUserName(string newValue) {
			user=(newValue==null) ? "" : newValue;
		}

		/*<summary>Returns value of Password property.</summary>*/
		public string GetPassword() {
			return password;
		}

		/*<summary>Sets value of Password property.</summary>*/
		public void SetPassword(string newValue) {
			password=(newValue==null) ? "" : newValue;
		}

		/*<summary>Returns value of UIDL property.</summary>*/
		public string GetUidl() {
			if(!base.GetSourceAddress()) {
				return "";
			}
			// Cached per message index; ResetMessageState clears it.
			if(uidl==null) {
				try {
					PerformAction(ActionUidlOne);
					uidl=StringUtil2.Substring(received,received.IndexOf(' ',4)+1);
				}
				catch(Exception ex) {
					y(new CodedException(ex));
					return "";
				}
			}
			return uidl;
		}

		/*<summary>Returns value of MessageCount property.</summary>*/
		public int GetMessageCount() {
			return messageCount;
		}

		/*<summary>Returns value of MailboxSize property.</summary>*/
		public long GetMailboxSize() {
			try {
				PerformAction(ActionStat);
			}
			catch(Exception ex) {
				y(new CodedException(ex));
			}
			return mailboxSize;
		}

		/*<summary>Returns the current message index.</summary>*/
		public int GetCurrentMessageIndex() {
			return messageIndex;
		}

		/*<summary>Sets the message index.</summary>*/
		public void ResetMessageState(int index) {
			lock(a) {
				// Indices are 1-based on the POP3 side, so values below 1 become 1; cached
				// headers, body, size and UIDL are cleared so they reload for the new message.
				messageIndex=(index<1) ? 1 : index;

				//Force new headers and message size to download.
				headers.Clear();
				messageBody=null;
				messageSize=0;
				uidl=null;
			}
		}

		/*<summary>Returns value of MessageSize property.</summary>*/
		public int GetMessageSizeTotal() {
			if(!base.GetSourceAddress()) {
				return 0;
			}

			// A size of 0 means not fetched yet, so LIST is asked once per message index.
			if(messageSize==0) {
				try {
					PerformAction(ActionListSize);
					// Reply "+OK 2 512": the size is the text after the space that follows offset
					// 4.
					messageSize=int.Parse(StringUtil2.Substring(received,received.IndexOf(' ',4)+1));
				}
				catch(Exception ex) {
					y(new CodedException(ex));
				}
			}
			return messageSize;
		}

		/*<summary>Returns the number of body lines to retrieve.</summary>*/
		public int GetSourceTon() {
			return topLines;
		}

		/*<summary>Sets the number of body lines to retrieve.</summary>*/
		public void SetTopLines(int newValue) {
			// Negative values become 0, meaning retrieve the whole message; -1 is reserved for the
			// headers-only fetch.
			topLines=(newValue>0) ? newValue : 0;
		}

		/*<summary>Returns value of IncludeHeaders property.</summary>*/
		public bool GetSystemType() {
			return includeHeaders;
		}

		/*<summary>Sets value of IncludeHeaders property.</summary>*/
		public void SetIncludeHeaders(bool newValue) {
			includeHeaders=newValue;
		}

		/*<summary>Sends a custom command to the server.</summary>*/
		public void SendCustomCommand(string newCommand) {
			customCommand=(newCommand!=null) ? newCommand : "";
			PerformAction(ActionSendCommand);
		}

		/*<summary>Returns value of Headers property.</summary>*/
		public ObjectList GetHeaders() {
			lock(a) {
				return headers;
			}
		}

		/*<summary>Returns the message text.</summary>*/
		public string GetMessageBody() {
			lock(a) {
				if(messageBody==null) {
					return "";
				}
				try {
					return messageBody.GetEncodedString();
				}
				catch(CodedException) {
					return messageBody.ToRawString();
				}
			}
		}

		/*<summary>Returns value of MessageHeaders property.</summary>*/
		public string GetLastResponse() {
			string messageHeaders="";
			for(int i=0;i<headers.Size();i++) {
				if(((CertificateEntry2)headers.Get(i)).GetName().Length>0) {
					messageHeaders+=((CertificateEntry2)headers.Get(i)).GetName()+":";
				}
				messageHeaders+=" "+((CertificateEntry2)headers.Get(i)).GetValue()+"\r\n";
			}
			return messageHeaders;
		}

		/*<summary>Sets value of MessageHeaders property.</summary>*/
		public void ParseHeaderLines(string newValue) {
			HeaderParser.ParseInto(headers,newValue);
		}

		/*<summary>Sets the message text.</summary>
		<param name="newValue">The text of the message.</param>*/
		internal void AppendBody(byte[] newValue) {
			if(messageBody==null) {
				messageBody=new ByteBuffer4();
			}
			messageBody.AssignAll(newValue);
		}

		/*<summary>Returns the message body.</summary>*/
		public byte[] GetBodyBytes() {
			return messageBody!=null ? messageBody.ToArray() : AuthenticatorSettings.EmptyBytes;
		}

		/*<summary>Returns the message subject from the retrieved headers.</summary>*/
		public string GetMessageMode() {
			return subject;
		}

		/*<summary>Returns the message sender from the retrieved headers.</summary>*/
		public string GetSourceNpi() {
			return fromAddress;
		}

		/*<summary>Returns the message date from the retrieved headers.</summary>*/
		public string GetDate() {
			return date;
		}

		/*<summary>Returns the message Cc field from the retrieved headers.</summary>*/
		public string GetCc() {
			return cc;
		}

		/*<summary>Returns the message reply-to address from the retrieved headers.</summary>*/
		public string GetMessageInDestinationNpi() {
			return replyTo;
		}

		/*<summary>Returns the message recipient from the retrieved headers.</summary>*/
		public string GetTo() {
			return toAddress;
		}

		/*<summary>Sends the secure server information to the listener.</summary>
		<param name="remoteHost">The address of the secure host.</param>
		<param name="remotePort">The port of the secure host.</param>
		<param name="serverInfo">The information sent by the server.</param>
		<param name="sslSecurityParams">The security parameters.</param>*/
		public override void OnDeliverSm(string remoteHost,int remotePort,string serverInfo,string sslSecurityParams) {
			if (listener!=null) {
				listener.CC(remoteHost,remotePort,serverInfo);
			}
		}

		/*<summary>Fires an event sent when the client has connected to server.</summary>*/
		public override void OnBound(int statusCode,string description) {
			if(statusCode==0) {
				OnStatusText(2,"Connected.");
			}
			else {
				y(new CodedException(ErrorConnection,"Error communicating with server."));
			}
		}

		/*<summary>Fires an event sent when the connection with the server has closed.</summary>*/
		public override void OnDisconnected(int statusCode,string description) {
			if(statusCode==0) {
				OnStatusText(2,"Disconnected.");
			}
			else {
				y(new CodedException(ErrorConnection,"Error communicating with server."));
			}
		}

		/*<summary>Switches from the headers to the message body.</summary>*/
		void BeginBody() {
			if(!includeHeaders && targetFilePath.Length!=0) {
				try {
					OpenTargetFile(0);
				}
				catch(CodedException ex) {
					SetPendingError(ex);
					y(ex);
				}
			}

			//The body starts at the beginning of a line.
			lineStart=true;

			receiveMode=ReceiveBody;
			OnProgressStep(1);
			lastHeaderIndex=-1;
			lastRawHeaderValue="";
		}

		/*<summary>Handles incoming data from the socket.</summary>*/
		public override void ProcessBytes(byte[] rxBytes,bool rxComplete) {
			// A received line holding only "." while still in header mode means the server sent no
			// blank separator, as with TOP n 0 on some servers; switching to body mode here lets
			// the body branch below see the terminator and end the transfer.
			if (receiveMode==ReceiveHeaders & rxComplete && rxBytes.Length==1 && rxBytes[0]==46) {
				BeginBody();
			}
			switch(receiveMode) {
			case ReceiveReply: {
				//Handle control responses.

				base.ProcessBytes(rxBytes,rxComplete);
				break;
			}
			case ReceiveHeaders: {
				//Handle retrieved message headers.

				if(includeHeaders) {
					try {
						WriteChunkWithSuffix(rxBytes,rxComplete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
					}
					catch(CodedException ex) {
						SetPendingError(ex);
						y(ex);
					}
					if(messageBody!=null && populateMessageText) {
						messageBody.AppendOrAssign(rxBytes).Append(rxComplete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
					}
				}

				//An empty line ends the headers.
				if(rxComplete) {
					if(rxBytes.Length==0) {
						// The expected size from LIST includes header bytes, so each header line
						// and its line ending is subtracted to leave the body size; the guards
						// keep the total from going below zero.
						if(progressTrackers[1].w>=GetAddressRange().Length) {
							progressTrackers[1].w-=GetAddressRange().Length;
						}
						BeginBody();
					}
					else {
						if(progressTrackers[1].w>=rxBytes.Length+GetAddressRange().Length) {
							progressTrackers[1].w-=(rxBytes.Length+GetAddressRange().Length);
						}

						string headerLine=StringUtil2.ToLatin1String(rxBytes);
						string name=HeaderParser.ExtractName(headerLine);
						string val=HeaderParser.ExtractValue(headerLine);

						//Decode the value if automatic decoding is on:
						string originalVal=val;
						if(autoDecodeHeaders) {
							val=ArticleFormatter.j(val);
						}

						AddHeader(name,val,originalVal);

						if(name.Length>0) {
							if(StringUtil2.EqualsIgnoreCase(name,HeaderTo)) {
								AddressListParser.ReplaceEntries(recipients,val,0);
							}
							else if(StringUtil2.EqualsIgnoreCase(name,HeaderCc)) {
								AddressListParser.ReplaceEntries(recipients,val,1);
							}
						}
						else if(val.Length>0 && lastHeaderIndex>-1) {
							try {
								CertificateEntry2 header=(CertificateEntry2)headers.Get(lastHeaderIndex);
								if(StringUtil2.EqualsIgnoreCase(HeaderTo,header.GetName())) {
									AddressListParser.ReplaceEntries(recipients,header.GetValue(),0);
								}
								else if(StringUtil2.EqualsIgnoreCase(HeaderCc,header.GetName())) {
									AddressListParser.ReplaceEntries(recipients,header.GetValue(),1);
								}
							}
							catch(CodedException ex) {
								SetPendingError(ex);
								y(ex);
							}
						}

						if(name.Length>0) {
							lastHeaderName=name;
						}

						// lastHeaderName persists across continuation lines, so a folded
						// Content-Type value also reaches the formatter.
						if(StringUtil2.EqualsIgnoreCase(lastHeaderName,"Content-Type")) {
							ArticleFormatter.hn(val);
							if(messageBody!=null) {
								messageBody.SetEncoding(ArticleFormatter.GetEncodingName());
							}
						}
					}
				}
				break;
			}
			case ReceiveBody: {
				//Determine how much data should be given to message body.

				int bytesReceived=rxBytes.Length;
				// POP3 dot-stuffing: a line that begins with a period had one extra period added
				// by the server, so exactly one leading byte is dropped, and only at the start of
				// a line.
				if(lineStart && bytesReceived>0 && rxBytes[0]==46) {
					bytesReceived--;

					//A line holding only the period ends the message body.

					if(bytesReceived==0) {
						// A bare "." line ends the message unless both the option and the policy
						// allow it to be kept as body data; on ending, the waiting caller is woken
						// through PulseAll after receiveMode returns to ReceiveReply.
						if(!allowTerminationOctetInBody || !TerminationOctetPolicy.fz()) {
							CloseStreams();
							OnFinished(1);
							receiveMode=ReceiveReply;
							Platform.PulseAll(a);
							return;
						}
					}

					//We do not pass the server's periods along to the client.
					if(!allowTerminationOctetInBody || bytesReceived>0) {
						byte[] temp=rxBytes;
						rxBytes=new byte[bytesReceived];
						ArrayUtil.Copy(temp,1,rxBytes,0,bytesReceived);
					}
				}

				// Chunks may split a line, so only a chunk that completed a line makes the next
				// chunk a line start.
				lineStart=rxComplete;

				bodyBytesReceived+=bytesReceived;
				if(rxComplete) {
					// Counts the CRLF that the line reader stripped, so the progress total matches
					// the bytes on the wire.
					bodyBytesReceived+=2;
				}

				try {
					WriteChunkWithSuffix(rxBytes,rxComplete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
				}
				catch(CodedException ex) {
					SetPendingError(ex);
					y(ex);
				}
				if(messageBody!=null && populateMessageText) {
					messageBody.AppendOrAssign(rxBytes).Append(rxComplete ? AuthenticatorSettings.CrLf : AuthenticatorSettings.EmptyBytes);
				}

				//If CTE translation was set, decode first:
				if(ArticleFormatter.GetEncodingName().Length>0) {
					rxBytes=StringUtil2.GetLatin1Bytes(ArticleFormatter.GetString(rxBytes));
				}

				NotifyData(1,bodyBytesReceived,rxBytes,rxComplete);
				break;
			}
			case ReceiveList: {
				//Message List retrieval.

				string str=ArticleFormatter.GetString(rxBytes);
				// Each line is "index size"; the first line that does not parse, such as the
				// closing ".", returns to reply mode and releases WaitForCompletion.
				int ind=str.IndexOf(' ');
				try {
					int index=int.Parse(StringUtil2.Substring(str,0,ind));
					int size=int.Parse(StringUtil2.Substring(str,ind+1));
					NotifyListEntry(index,size);
				}
				catch(Exception) {
					receiveMode=ReceiveReply;
				}
				break;
			}
			case ReceiveUidl: {
				//UIDL retrieval.

				string str=ArticleFormatter.GetString(rxBytes);
				// Same layout as LIST, but the second field is the unique id; an unparsable line
				// ends the listing.
				int ind=str.IndexOf(' ');
				try {
					int index=int.Parse(StringUtil2.Substring(str,0,ind));
					string uidl=StringUtil2.Substring(str,ind+1);
					NotifyUidlEntry(index,uidl);
				}
				catch(Exception) {
					receiveMode=ReceiveReply;
				}
				break;
			}
			}
		}

		/*<summary>Fires an event that reports the progress of an operation.</summary>*/
		public override void OnProgressStep(int operationType) {
			if(listener!=null) {
				listener.mS(operationType);
			}
		}

		/*<summary>Fires an event that indicates that a chunk of the DataBlock has been transferred.</summary>*/
		public void NotifyData(int direction,long progress,byte[] dataBlock,bool miscFlag) {
			if(listener!=null) {
				listener.RR(direction,progress,progressTrackers[direction].j(progress),dataBlock,miscFlag);
			}
		}

		/*<summary>Fires an event that indicates that a chunk of the DataBlock has been transferred.</summary>*/
		public override void OnChunk(int direction,long progress,byte[] dataBlock) {
			if(listener!=null) {
				listener.RR(direction,progress,progressTrackers[direction].j(progress),dataBlock,false);
			}
		}

		/*<summary>Fires an event that indicates that the transfer of data is complete.</summary>*/
		public override void OnFinished(int direction) {
			if(listener!=null) {
				listener.mb(direction);
			}
		}

		/*<summary>Fires an event to indicate that a new section has been established in the data stream.</summary>*/
		public override void OnStatus(int direction,string section) {
			if(listener!=null) {
				listener.fD(direction,section);
			}
		}

		/*<summary>Fires an event that lists the emails in the mailbox.</summary>*/
		public void NotifyListEntry(int index,int size) {
			if(listener!=null) {
				listener.CI(index,"",size);
			}
		}

		/*<summary>Fires an event that lists the UIDL strings in the mailbox.</summary>*/
		public void NotifyUidlEntry(int index,string uidl) {
			if(listener!=null) {
				listener.CI(index,uidl,0);
			}
		}

		/*<summary>Fires an event that provides information about the protocol status.</summary>*/
		public override void OnStatusText(int statusType,string description) {
			if(listener!=null) {
				listener.fC(statusType,description);
			}
		}

		/*<summary>Stores a header line and fires an event with the header.</summary>*/
		public void AddHeader(string name,string fieldStr,string originalFieldStr) {
			if(name.Length==0) {
				// Continuations use <= while new headers use <, so a header at the limit can still
				// gain its folded lines while no further header is added.
				if(lastHeaderIndex>-1 && (maxHeaders==-1 || headers.Size()<=maxHeaders)) {
					CertificateEntry2 header=(CertificateEntry2)headers.GetLast();
					originalFieldStr=originalFieldStr.Trim();
					// Two adjacent encoded words are joined without the folding whitespace between
					// them, since that space is not part of the decoded text; any other
					// continuation goes through header.AppendValue instead.
					if(autoDecodeHeaders && lastRawHeaderValue.EndsWith("?=") && originalFieldStr.StartsWith("=?")) {
						header.SetValue(header.GetValue()+fieldStr);
					}
					else {
						header.AppendValue(fieldStr);
					}
				}
			}
			else {
				if(maxHeaders==-1 || headers.Size()<maxHeaders) {
					headers.Put(new CertificateEntry2(name,fieldStr));
					lastHeaderIndex=headers.Size()-1;
				}
				else {
					lastHeaderIndex=-1;
				}
			}

			// Kept raw, not decoded, so the next continuation can test whether this value ended an
			// encoded word.
			lastRawHeaderValue=originalFieldStr;

			if(listener!=null) {
				listener.fn(name,fieldStr);
			}
		}

		/*<summary>Bytes of the positive reply marker.</summary>*/
		protected internal static byte[] TopCommandBytes=StringUtil2.GetLatin1Bytes("+");
		/*<summary>Bytes of the STLS command.</summary>*/
		protected internal static byte[] StlsCommandBytes=StringUtil2.GetLatin1Bytes("STLS\r\n");
	}
}
