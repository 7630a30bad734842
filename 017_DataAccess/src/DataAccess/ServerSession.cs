/*
 * Runs a listening server: each accepted socket gets its own session object, stored in the
 * Sessions Hashtable under a string connection key and run on a thread-pool thread. A connection
 * passes three gates in turn: the connection limit, the host filter, and an accept flag that an
 * event handler may change. Server settings are copied onto each new session. Sessions report back
 * through RemoveSession, DisconnectSession, HandleDataIn, HandleError and the other Handle/On
 * methods, which forward to whichever event interfaces the constructor's events object implements.
 * Sessions, PendingItems and ConnectionLimit are mostly guarded by locking Payload, and
 * CloseAllSessions stops listening and then waits until the session table is empty.
 */
namespace DataAccess
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Net.Sockets;
	using System.Threading;

	internal class ServerSession : SocketConnection
	{
		/// <summary>
		/// Upper bound on Sessions.Count enforced by TryConnect. It defaults to 100000 and is read
		/// and written under the Payload lock through GetConnectionLimit and FormatNumber.
		/// </summary>
		protected internal int ConnectionLimit;
		protected internal bool Listening2;
		protected internal nsoftware.core.ISSLServerEvents SslServerEvents;
		protected internal NodeWalker Buffer;
		private int defaultBufferSize;
		/// <summary>
		/// Maps the key built in TryConfigureSocket to the ProtocolSession2 made by CreateSession.
		/// Lookups by connection id go through GetSession.
		/// </summary>
		public Hashtable Sessions;
		/// <summary>
		/// Keys of sessions that reported code 0 to RemoveSession. CloseAllSessions waits until
		/// this list is as long as the session table before flushing.
		/// </summary>
		public ItemList PendingItems;
		private int state;
		private string hostFilter;
		/// <summary>
		/// Holds the Closing guard, the per-session defaults (buffer, enabled flag, timeout, retry
		/// count) and the event sink used by the On* methods.
		/// </summary>
		private Sha256Variant.WorkState workState;
		internal ItemList ConnectionList;
		internal int MaxClients;
		internal nsoftware.core.ISshdaemonEvents DaemonEvents;
		internal bool Enabled;

		public ServerSession(object events, object owner) : base(events, owner)
		{
			ConnectionLimit = 100000;
			workState.Closing = false;
			Listening2 = false;
			SslServerEvents = null;
			Buffer = new NodeWalker();
			defaultBufferSize = 1024;
			Sessions = new Hashtable();
			PendingItems = new ItemList();
			workState.Buffer = (byte[])DataChannelBase.EmptyBytes;
			workState.Enabled = false;
			workState.Timeout = 0;
			workState.RetryCount = 0;
			base.Attempts = 2048;
			state = 0;
			hostFilter = ResponseParser.DecodeStringFromTable(2, 851956682, '>');
			workState.Events = null;
			// The events object may implement this interface, the SSL one, both or neither. If
			// neither, every On* method here is a no-op.
			if (events is nsoftware.core.IIpdaemonEvents)
			{
				workState.Events = (nsoftware.core.IIpdaemonEvents)events;
			}
			InitializeDefaults();
			// With SSL server events present, mode 3 is applied. An AppException from ApplyMode is
			// swallowed, so construction still succeeds.
			if (events is nsoftware.core.ISSLServerEvents)
			{
				SslServerEvents = (nsoftware.core.ISSLServerEvents)events;
				SetBusy(false);
				try
				{
					ApplyMode(3);
				}
				catch (AppException)
				{
				}
			}
		}

		public override void InitializeState()
		{
			InitializeDefaults();
		}

		/// <summary>
		/// Resets the listener settings and empties both collections. It does not touch state,
		/// hostFilter or the event references, so those survive InitializeState.
		/// </summary>
		private void InitializeDefaults()
		{
			ConnectionLimit = 100000;
			workState.Closing = false;
			Listening2 = false;
			Buffer = new NodeWalker();
			defaultBufferSize = 1024;
			Sessions = new Hashtable();
			PendingItems = new ItemList();
			workState.Buffer = (byte[])DataChannelBase.EmptyBytes;
			workState.Enabled = false;
			workState.Timeout = 0;
			workState.RetryCount = 0;
			base.Attempts = 2048;
			SetCounter(0);
			// The two larger socket sizes are set only when the OS major version is 6 or higher.
			// Otherwise the base values stay.
			if (TextFormatSettings.GetOsMajorVersion() >= 6)
			{
				SetLimit2(65536);
				SetMaxSize(16384);
			}
			base.Listening = false;
			Reconnecting = true;
		}

		/// <summary>
		/// Sessions are closed only on an explicit dispose, and only once, before the base class
		/// disposes its own resources.
		/// </summary>
		public override void OnDisposing(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				CloseAllSessions();
			}
			base.OnDisposing(disposing);
		}

		public void SetSessionText(object session, string text)
		{
			GetSession(session).OpenFromString(text);
		}

		public void SetSessionBytes(object session, byte[] data)
		{
			GetSession(session).WriteBytes3(data);
		}

		public void WriteSessionText(object session, string text)
		{
			// Appends a fixed suffix to the text before converting it to bytes, unlike
			// SetSessionText, which passes the string unchanged.
			GetSession(session).WriteBytes3(StringUtil.ToBytes(text + DaemonDataSourceFactory.ResolveName('\u00A0', 5, 1485138187, typeof(MelmeTro.core.Events.ႭႠ))));
		}

		public void DisableSession(object session)
		{
			GetSession(session).Connect(false);
		}

		public void ParseNumber(string session)
		{
			GetSession(session).FlushPending();
		}

		public void CloseAllConnections()
		{
			CloseAllSessions();
		}

		/// <summary>
		/// Taking the Closing flag under the lock makes a second or concurrent call return at once.
		/// Connect3(false) then stops accepting before the sessions are torn down.
		/// </summary>
		public virtual void CloseAllSessions()
		{
			lock (Payload)
			{
				if (workState.Closing) return;
				workState.Closing = true;
				try
				{
					Connect3(false);
				}
				catch (AppException)
				{
				}
			}

			try
			{
				// Busy-waits via ScheduleCheck until at least as many sessions have reported code
				// 0 as there are sessions left.
				while (PendingItems.CountItems() < NetworkUtilities.GetDictionaryCount(Sessions))
				{
					ScheduleCheck();
				}
				// Iterates a clone because FlushResults can remove entries from Sessions. The
				// ContainsKey check skips sessions that left meanwhile.
				Hashtable snapshot = (Hashtable)Sessions.Clone();
				IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(snapshot);
				while (keys.MoveNext())
				{
					object key = keys.Current;
					if (Sessions.ContainsKey(key))
					{
						GetSession(key).FlushResults(false, false);
					}
				}
				// Blocks until every session has been removed by DisconnectSession or
				// RemoveSession. The finally clears Closing even if a flush throws.
				while (NetworkUtilities.GetDictionaryCount(Sessions) > 0)
				{
					ScheduleCheck();
				}
				PendingItems.Clear();
			}
			finally
			{
				workState.Closing = false;
			}
		}

		/// <summary>
		/// Closes the session, passing that session's own counter value as the argument.
		/// </summary>
		public void SetStateValue(object session)
		{
			ProtocolSession2 target = GetSession(session);
			target.CloseWithRetry(((ConnectionHandler2)target).GetCounter());
		}

		public override void SetEnabledFlag(bool value)
		{
			Listening2 = value;
		}

		public override bool IsEnabledFlag()
		{
			return Listening2;
		}

		/// <summary>
		/// Each branch matches one setting name. When the query has no separator, the branch
		/// returns the current value as text; otherwise it parses and stores the new value and
		/// returns a fixed result string. For example, a bare connection-limit query returns
		/// "100000" on a new instance. Names that match no branch fall through to the base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser parser)
		{
			if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('\u009B', 7, 1485171896, typeof(execmodel.MetaDataHandler))))
			{
				if (parser.HasNoSeparator())
				{
					return GetConnectionLimit().ToString();
				}
				FormatNumber(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079442772, 10, 2, 1L)) || parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Î', 278922369)))
			{
				if (parser.HasNoSeparator())
				{
					return GetBufferSize2().ToString();
				}
				SetBufferSize3(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(IParameterSet), 8, 1094129452)))
			{
				if (parser.HasNoSeparator())
				{
					return defaultBufferSize.ToString();
				}
				defaultBufferSize = parser.GetCharCount();
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511849, '\u0016', 1)))
			{
				if (parser.HasNoSeparator())
				{
					return GetName() ?? ResponseParser.DecodeStringAlternate(8, 333513050, 'â');
				}
				SetName(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511844, '¬', 2)))
			{
				if (parser.HasNoSeparator())
				{
					return GetSize().ToString();
				}
				SetSize(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(11, 1116023312, 6)))
			{
				if (parser.HasNoSeparator())
				{
					return GetOffset().ToString();
				}
				SetOffset(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079442756, 16, 2, 10L)))
			{
				if (parser.HasNoSeparator())
				{
					return GetUserName();
				}
				SetUserName2(parser.GetSourceValue());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333547327, 'Ù')))
			{
				if (parser.HasNoSeparator())
				{
					return GetLimit().ToString();
				}
				SetLimit(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(9, 2, 675233161)))
			{
				if (parser.HasNoSeparator())
				{
					return IsLocked().ToString();
				}
				SetBusy(parser.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 4, 675265053)))
			{
				if (parser.HasNoSeparator())
				{
					return IsAuthenticated().ToString();
				}
				SetKeepAlive2(parser.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511880, '»', 2)))
			{
				if (parser.HasNoSeparator())
				{
					return IsTransferring().ToString();
				}
				SetNoDelay(parser.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511874, '}', 7)))
			{
				if (parser.HasNoSeparator())
				{
					return GetRetryCount2().ToString();
				}
				SetRetryCount4(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511919, '\u0017', 1)))
			{
				if (parser.HasNoSeparator())
				{
					return GetServerName3();
				}
				SetCommandText(parser.GetSourceText());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.arraymin), 2, 1094146890)))
			{
				if (parser.HasNoSeparator())
				{
					return GetState().ToString();
				}
				SetState(parser.GetCharCount());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
			}
			// This per-session setting needs an alias naming a connection. An empty alias falls
			// through to the base, and an unknown alias makes GetSession throw.
			if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991504924, '®', 8)))
			{
				if (!StringDecoder.IsNullOrEmpty(parser.GetAlias()))
				{
					SshChannel channel = (SshChannel)GetSession(parser.GetAlias());
					if (parser.HasNoSeparator())
					{
						return channel.GetThreshold().ToString();
					}
					channel.SetThreshold(parser.GetCharCount());
					return ResponseParser.DecodeStringAlternate(3, 333513041, '¬');
				}
			}
			return base.ReadValue(parser);
		}

		public byte[] GetBuffer2()
		{
			return workState.Buffer;
		}

		public void SetBuffer(byte[] value)
		{
			workState.Buffer = value;
		}

		public bool GetEnabled()
		{
			return workState.Enabled;
		}

		public void SetStreamFlag(bool value)
		{
			workState.Enabled = value;
		}

		public string GetServerName3()
		{
			return hostFilter;
		}

		public void SetCommandText(string value)
		{
			hostFilter = value;
		}

		public int GetTimeout()
		{
			return workState.Timeout;
		}

		/// <summary>
		/// A positive timeout enables the transport's timeout. Zero or a negative value disables
		/// it.
		/// </summary>
		public virtual void SetTimeout(int timeout)
		{
			workState.Timeout = timeout;
			transport.SetTimeoutEnabled(timeout > 0);
		}

		public int GetRetryCount2()
		{
			return workState.RetryCount;
		}

		public void SetRetryCount4(int value)
		{
			workState.RetryCount = value;
		}

		public int GetState()
		{
			return state;
		}

		public virtual void SetState(int value)
		{
			state = value;
		}

		/// <summary>
		/// The buffer size read and written through ReadValue is stored in base.Attempts, which
		/// defaults to 2048.
		/// </summary>
		public int GetBufferSize2()
		{
			return base.Attempts;
		}

		public void SetBufferSize3(int value)
		{
			base.Attempts = value;
		}

		/// <summary>
		/// Read without the lock. With the default limit, accepting stops once 100000 sessions
		/// exist.
		/// </summary>
		protected internal override bool TryConnect()
		{
			return Sessions.Count < ConnectionLimit;
		}

		/// <summary>
		/// Only starting the listener is checked: a missing mode throws AppException 282, and the
		/// user name is validated against the active state. Stopping always goes straight to the
		/// base.
		/// </summary>
		public override void Connect3(bool connect)
		{
			if (connect && !ThrowPendingError())
			{
				if (GetMode() == null)
				{
					throw new AppException(282, StringResolver.DecodeString(9L, null, 994137355, 1) as string);
				}
				ProtocolSession2.ValidateUserName(((DataChannelBase)this).IsActive(), GetUserName());
			}

			base.Connect3(connect);
		}

		/// <summary>
		/// The accept flag starts as the host-filter result, and the event handler can flip it
		/// either way. A rejected socket returns false before any session is created.
		/// </summary>
		protected internal override bool TryConfigureSocket(Socket socket)
		{
			bool[] accept = new bool[] { MatchesFilter(NetworkUtilities.GetSocketEndpointAddress(socket)) };

			OnConnectionRequest(NetworkUtilities.GetSocketEndpointAddress(socket), NetworkUtilities.GetSocketPortValue(socket), accept);
			if (!accept[0])
			{
				return accept[0];
			}

			// This key is the connection id used by Sessions, GetSession and every event.
			string key = TDS.Core.TDS_SspiToken.GetSocketKey<object>(socket, 957, 'ΐ').ToString();
			ProtocolSession2 session = CreateSession(socket, key);
			session.SetKeepAlive4(false);
			session.SetCounter(GetTimeout());
			session.SetFlags(GetRetryCount2());
			session.SetPayload(GetBuffer2());
			session.SetHandshakeState(GetEnabled());
			session.SetTimeout2(GetBufferSize2());
			session.SetNoDelay(IsTransferring());
			session.SetCompression(IsReadyToSend());
			session.SetWindowSize(GetWindowSize());
			session.SetRetryCount(GetRetryCount());
			session.SetKeepAlive2(IsAuthenticated());
			session.SetMaxSize(GetMaxSize());
			session.SetLimit2(GetLimit2());
			session.SetActive4(IsActive5());
			session.SetPosition(GetPosition5());
			session.SetCodePage(((DataChannelBase)this).GetPosition());
			session.SetServerName(GetServerName());
			session.SetStatusText(((ConnectionHandler2)this).GetStatusText());
			session.SetStatusDetail(((ConnectionHandler2)this).GetStatusDetail());
			session.SetStreamFlag(((ProtocolSession2)this).StopThreads());
			((DataChannelBase)session).SetFlags(Flags);
			session.SetFormattedName(ReadTarget());
			session.SetSize(GetSize());
			session.SetUserName2(GetUserName());
			session.SetOffset(GetOffset());
			session.SetServerAddress(GetCounter());
			session.SetDisplayText(GetDisplayText());
			session.SetUserName(GetUserName2());
			session.SetLocalName(GetLocalName());
			session.SetLimit(GetLimit());
			session.SetPooled(CloseLog());
			session.ApplyMode(GetMode2());
			session.SetFormattedName(ReadTarget());
			session.SetBusy(false);
			session.SetMode2(GetMode());
			session.SetEnabledFlag(IsEnabledFlag());
			session.CopyFlagsFrom(this);
			session.SetLocked(IsFlagSet());
			session.DefaultBufferSize = defaultBufferSize;
			session.SetThreshold(GetState());
			session.SetDirty(IsInitialized());
			session.SetReady(((ProtocolSession2)this).GetStopRequested());
			session.SetBufferReady(IsBufferReady());

			// The session is stored before the worker is queued, so callbacks from the worker can
			// find it through GetSession.
			NetworkUtilities.SetDictionaryValue(Sessions, key, session);
			ThreadPool.QueueUserWorkItem(new WaitCallback(RunSessionWorker), session);

			return accept[0];
		}

		/// <summary>
		/// Applies the server's culture names to the pool thread. An invalid culture name is
		/// ignored by the empty catch, so the session still runs.
		/// </summary>
		protected internal virtual void RunSessionWorker(object item)
		{
			try
			{
				if (!StringDecoder.IsNullOrEmpty(((ConnectionHandler2)this).GetStatusDetail())) Thread.CurrentThread.CurrentCulture = new CultureInfo(((ConnectionHandler2)this).GetStatusDetail());
				if (!StringDecoder.IsNullOrEmpty(((ConnectionHandler2)this).GetStatusText())) Thread.CurrentThread.CurrentUICulture = new CultureInfo(((ConnectionHandler2)this).GetStatusText());
			}
			catch
			{
			}

			SshChannel channel = (SshChannel)item;
			// FlushResults(true, false) runs while holding the session's payload lock.
			lock (((DataChannelBase)channel).GetPayload())
			{
				channel.FlushResults(true, false);
			}
		}

		/// <summary>
		/// Every channel receives the server's Payload and the shared Buffer handler, so channels
		/// and the server lock the same object.
		/// </summary>
		protected internal virtual ProtocolSession2 CreateSession(Socket socket, string key)
		{
			SshChannel channel = new SshChannel(this, socket, Payload, key);
			channel.SetHandler(Buffer);
			return channel;
		}

		public void FormatNumber(int limit)
		{
			lock (Payload)
			{
				ConnectionLimit = limit;
			}
		}

		public int GetConnectionLimit()
		{
			lock (Payload)
			{
				return ConnectionLimit;
			}
		}

		public Hashtable GetSessions()
		{
			return Sessions;
		}

		/// <summary>
		/// Looks up the key under the lock and never returns null: a missing key throws
		/// AppException 126.
		/// </summary>
		protected internal ProtocolSession2 GetSession(object key)
		{
			object found = null;

			lock (Payload)
			{
				found = NetworkUtilities.GetDictionaryValue(Sessions, key);
			}
			if (found == null)
			{
				throw new AppException(126, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ReNameColumnAction), 3, 1094133763));
			}
			return (ProtocolSession2)found;
		}

		public bool IsValidHost(string host)
		{
			if (EvdeFen.Functions.ACOS.Contains<string, string>(host, ResponseParser.DecodeStringFromTable(2, 851956692, '%'), 'ί', 987))
			{
				return false;
			}

			for (int index = 0; index < host.Length; index++)
			{
				if ((host[index] >= 'a' && host[index] <= 'z')
					|| (host[index] >= 'A' && host[index] <= 'Z')
					|| host[index] == '-')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A null filter rejects every address, and either of two fixed values accepts every
		/// address. Otherwise each list entry is uppercased and wildcard-matched against the
		/// address. Entries that pass IsValidHost are also resolved, and any resolved address equal
		/// to the address accepts it.
		/// </summary>
		public bool MatchesFilter(string address)
		{
			if (hostFilter == null)
			{
				return false;
			}
			if (hostFilter == ResponseParser.DecodeStringFromTable(5, 851956685, '¿') || hostFilter.ToUpper() == ResponseParser.DecodeStringAlternate(3, 333513041, '~'))
			{
				return true;
			}

			string[] entries = (string[])StringDecoder.SplitStringSimple(hostFilter, nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675265673));
			for (int i = 0; i < entries.Length; i++)
			{
				string entry = entries[i].ToUpper();
				if (WildcardMatcher.MatchPattern(address, entry))
				{
					return true;
				}
				if (IsValidHost(entry))
				{
					string[] resolved = (string[])NetworkUtilities.ResolveAddresses(entry);
					for (int j = 0; j < resolved.Length; j++)
					{
						if (resolved[j] == address)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		protected internal virtual void OnConnectionRequest(string address, int port, bool[] accept)
		{
			if (workState.Events != null)
			{
				workState.Events.FireConnectionRequest(address, port, accept);
			}
		}

		/// <summary>
		/// Unknown keys are ignored. Code 0 keeps the session and records it in PendingItems. A
		/// nonzero code removes it, but only after the event fires, so the handler can still look
		/// it up.
		/// </summary>
		public void RemoveSession(object session, int code, string description)
		{
			if (!Sessions.ContainsKey(session)) return;
			if (code == 0)
			{
				PendingItems.Add(session);
			}
			OnConnected((string)session, code, description);
			if (code != 0 && Sessions.ContainsKey(session))
			{
				Sessions.Remove(session);
			}
		}

		protected internal virtual void OnConnected(string connectionId, int code, string description)
		{
			if (workState.Events != null)
			{
				workState.Events.FireConnected(connectionId, code, description);
			}
		}

		public void HandleDataIn(object session, byte[] data, bool endOfLine)
		{
			OnDataIn((string)session, data, endOfLine);
		}

		protected internal virtual void OnDataIn(string connectionId, byte[] data, bool endOfLine)
		{
			if (workState.Events != null)
			{
				workState.Events.FireDataIn(connectionId, data, endOfLine);
			}
		}

		/// <summary>
		/// The event fires before removal so handlers still see the session. The removal itself
		/// happens under the Payload lock.
		/// </summary>
		public void DisconnectSession(object session, int code, string description)
		{
			if (!Sessions.ContainsKey(session)) return;
			OnDisconnected((string)session, code, description);
			lock (Payload)
			{
				if (PendingItems.Contains(session))
				{
					PendingItems.ContainsItem(session);
				}
				Sessions.Remove(session);
			}
		}

		protected internal virtual void OnDisconnected(string connectionId, int code, string description)
		{
			if (workState.Events != null)
			{
				workState.Events.FireDisconnected(connectionId, code, description);
			}
		}

		public void HandleReadyToSend(object session)
		{
			OnReadyToSend((string)session);
		}

		public virtual void OnReadyToSend(string connectionId)
		{
			if (workState.Events != null)
			{
				workState.Events.FireReadyToSend(connectionId);
			}
		}

		public void HandleError(object session, int code, string description)
		{
			this.OnError((string)session, code, description);
		}

		protected internal virtual void OnError(string connectionId, int code, string description)
		{
			if (workState.Events != null)
			{
				// Prefixes the description with the connection id and a fixed separator.
				workState.Events.FireError(connectionId, code, connectionId + MelmeTro.core.MIMEPart.DecodeString(null, 4, '\\', 278957398) + description);
			}
		}

		public override void FireError(int code, string description)
		{
			// Derives the connection id string from the error code.
			OnError(MelmeTro.core.ConnectionOption.DecodeString(code, 1116023729, 1), code, description);
		}

		public virtual void OnSslStatus(object session, string message)
		{
			if (this.SslServerEvents != null)
			{
				this.SslServerEvents.FireSSLStatus((string)session, message);
			}
		}

		public virtual void OnClientAuthentication(object session, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (this.SslServerEvents != null)
			{
				this.SslServerEvents.FireSSLClientAuthentication((string)session, certEncoded, certSubject, certIssuer, status, accept);
			}
		}

		/// <summary>
		/// After the base wait, each session in a snapshot with a positive threshold waits too.
		/// Sessions with a threshold of 0 or less are skipped.
		/// </summary>
		internal override void WaitForDelay(int delay)
		{
			base.WaitForDelay(delay);
			Hashtable snapshot = (Hashtable)Sessions.Clone();
			IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(snapshot);
			while (keys.MoveNext())
			{
				object key = keys.Current;
				ProtocolSession2 session = (ProtocolSession2)NetworkUtilities.GetDictionaryValue(snapshot, key);
				if (session != null && session.GetThreshold() > 0)
				{
					session.WaitForDelay(delay);
				}
			}
		}

		/// <summary>
		/// Registers the resource resolver once, before the type is first used.
		/// </summary>
		static ServerSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
