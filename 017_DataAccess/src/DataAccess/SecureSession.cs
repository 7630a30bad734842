/*
 * Accepts incoming sockets for a listening server, admits or rejects each one by a cap on tracked
 * sessions and a host allow-list, and gives each admitted socket its own session. Each session
 * takes its settings from this listener and runs on a thread-pool work item. Live sessions are
 * kept in RequestTable under a text key made from the socket. Items collects the keys that
 * UpdateSession saw with code zero. Session events reach the owner through eventSink or Owner2,
 * but only when the owner implements the matching interface. Locking on CurrentValue guards the
 * table and the cap, and Shutdown waits until every tracked session has left the table.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;

namespace DataAccess
{
	internal class SecureSession : SocketConnectionBase
	{
		/// <summary>
		/// Owner2 and eventSink are set only here, so Reset keeps them. state must be created
		/// before InitializeDefaults runs, because that method writes its fields. A
		/// ProtocolException from SetState(3) is swallowed, so construction still succeeds for an
		/// IPayloadSender owner.
		/// </summary>
		public SecureSession(object owner, object context) : base(owner, context)
		{
			state = new ParameterDescriptionBuilder.ScanState();
			// BufferLimit caps how many sessions RequestTable may hold before new sockets are
			// refused (see Authenticate and ProcessSocket).
			BufferLimit = 100000;
			state.IsComplete = false;
			AuthenticateClients = false;
			Owner2 = null;
			ReadBuffer = new EntryCache2();
			sessionMode = 1024;
			RequestTable = new MelmeTro.core.j2cs.JavaHashtable();
			Items = new MelmeTro.core.j2cs.JavaVector();
			state.Data = (byte[])DeferredResult.EmptyBytes;
			state.IsEncoded = false;
			state.Offset = 0;
			state.Length = 0;
			state.Size = 2048;
			sessionCount = 0;
			allowedHosts = ResponseParser.DecodeStringFromTable(2, 851956682, '¹');
			eventSink = null;
			if (owner is IPayloadSenderExtended)
			{
				eventSink = (IPayloadSenderExtended)owner;
			}
			// Assigns most of the values above a second time and also applies the socket-level
			// defaults, which the constructor body does not set.
			InitializeDefaults();
			if (owner is IPayloadSender)
			{
				Owner2 = (IPayloadSender)owner;
				this.SetVisible(false);
				try
				{
					this.SetState(3);
				}
				catch (ProtocolException)
				{
				}
			}
		}

		/// <summary>
		/// Reset leaves allowedHosts, sessionCount and the owner references alone. It swaps
		/// RequestTable and Items for empty ones, so keys tracked before the call can no longer be
		/// found by FindSession.
		/// </summary>
		public override void Reset()
		{
			InitializeDefaults();
		}

		private void InitializeDefaults()
		{
			BufferLimit = 100000;
			state.IsComplete = false;
			AuthenticateClients = false;
			ReadBuffer = new EntryCache2();
			sessionMode = 1024;
			RequestTable = new MelmeTro.core.j2cs.JavaHashtable();
			Items = new MelmeTro.core.j2cs.JavaVector();
			state.Data = (byte[])DeferredResult.EmptyBytes;
			state.IsEncoded = false;
			state.Offset = 0;
			state.Length = 0;
			state.Size = 2048;
			this.SetPosition(0);
			// The timeout and buffer size are changed only when the OS major version is 6 or
			// higher; otherwise the base class values stay.
			if (ProtocolDefaults.GetOsMajorVersion() >= 6)
			{
				this.SetTimeoutMs(65536);
				this.SetBufferSize(16384);
			}
			base.IsDisposed2 = false;
			base.IsListener = true;
		}

		/// <summary>
		/// Shutdown runs only on an explicit dispose of an object not yet disposed; the base
		/// cleanup always runs afterwards.
		/// </summary>
		public override void DisposeManaged(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				Shutdown();
			}
			base.DisposeManaged(disposing);
		}

		/// <summary>
		/// Throws the ProtocolException from FindSession when the key is not tracked.
		/// </summary>
		public void CloseSession(object key)
		{
			this.FindSession(key).Disconnect(false);
		}

		/// <summary>
		/// state.IsComplete acts as a busy flag under the CurrentValue lock, so a second concurrent
		/// call returns at once instead of closing sessions twice. The finally block clears the
		/// flag, so Shutdown can run again later.
		/// </summary>
		public virtual void Shutdown()
		{
			lock (CurrentValue)
			{
				if (state.IsComplete)
				{
					return;
				}
				state.IsComplete = true;
				try
				{
					Connect(false);
				}
				catch (ProtocolException)
				{
				}
			}
			// The waiting runs outside the lock, because sessions call UpdateSession and
			// RegisterSession, which touch the same table.
			try
			{
				// Spins until Items holds at least as many keys as RequestTable, which means every
				// tracked session has reported code zero through UpdateSession.
				while (Items.Size() < NetworkHelper.GetCount((IDictionary)RequestTable))
				{
					((ConnectionBuffer)this).UpdateTimeout();
				}
				// Iterates over a copy, because sessions remove their own keys from RequestTable
				// while this loop runs. The ContainsKeyOf check skips any session that left after
				// the copy was taken.
				MelmeTro.core.j2cs.JavaHashtable snapshot = (MelmeTro.core.j2cs.JavaHashtable)nsoftware.IPWorks.DefaultEXMLwEvents.CloneTable<Hashtable>(RequestTable, 61, 65);
				IEnumerator keys = (IEnumerator)NetworkHelper.GetKeyEnumerator((IDictionary)snapshot);
				while (keys.MoveNext())
				{
					object key = keys.Current;
					if (ShellChannel.ContainsKeyOf<Hashtable, object>(RequestTable, key, 512, 530))
					{
						this.FindSession(key).Load(false, false);
					}
				}
				// Blocks until each session has removed itself; Items is then cleared for the next
				// run.
				while (NetworkHelper.GetCount((IDictionary)RequestTable) > 0)
				{
					((ConnectionBuffer)this).UpdateTimeout();
				}
				NextMonthRange2.ClearList<ArrayList>(Items, '̕', 868);
			}
			finally
			{
				state.IsComplete = false;
			}
		}

		public override void SetSSLAuthenticateClients(bool value)
		{
			AuthenticateClients = value;
		}

		/// <summary>
		/// Returns the flag that SetSSLAuthenticateClients stores; ProcessSocket passes it to every
		/// new session.
		/// </summary>
		public override bool IsCertValid()
		{
			return AuthenticateClients;
		}

		/// <summary>
		/// Each branch matches one setting name. A query returns the current value as text, and any
		/// other call applies the value and falls through to the shared return at the end. The
		/// first name goes through the locked BufferLimit accessors, and the second and third names
		/// both map to state.Size. Names that match no branch go to the base class.
		/// </summary>
		protected internal override string ReadSettingValue(MelmeTro.core.ConfigSetting setting)
		{
			if (setting.Matches(DaemonDataSourceFactory.ResolveName('x', 5, 1485171898, typeof(ResourceLoader2))))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(GetTransportLimit(), 'ɚ', 537);
				}
				SetBufferLimit(setting.GetValueAsInteger());
			}
			else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079442771, 24, 5, 11L)) || setting.Matches(MelmeTro.core.MIMEPart.DecodeString(null, 5, '´', 278922372)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(StartSession(), 'ͬ', 815);
				}
				SetLimit(setting.GetValueAsInteger());
			}
			else if (setting.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ScriptManager), 2, 1094129446)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(sessionMode, '6', 117);
				}
				sessionMode = setting.GetValueAsInteger();
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991511849, 'ß', 1)))
			{
				if (setting.IsQuery())
				{
					// With no certificate name set, a fixed fallback text is returned instead of
					// null.
					return GetCertName() ?? ResponseParser.DecodeStringAlternate(6, 333513044, '\u001D');
				}
				this.SetCertName(setting.GetValue());
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991511844, '\u0001', 2)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(GetCertPort(), 'ȕ', 598);
				}
				this.SetCertPort(setting.GetValueAsInteger());
			}
			else if (setting.Matches(MelmeTro.core.ConnectionOption.DecodeString(8, 1116023319, 1)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(GetCertFlags(), 'Ο', 988);
				}
				this.SetCertFlags(setting.GetValueAsInteger());
			}
			else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079442756, 14, 2, 2L)))
			{
				if (setting.IsQuery())
				{
					return this.GetPassphrase();
				}
				this.SetPassphrase(setting.GetValueAsString());
			}
			else if (setting.Matches(ResponseParser.DecodeStringAlternate(7, 333547325, 'j')))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(GetCertLimit(), '˸', 699);
				}
				this.SetCertLimit(setting.GetValueAsInteger());
			}
			else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(11, 1, 675233162)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(HasCertChain(), '̔', 855);
				}
				this.SetVisible(setting.GetValueAsBoolean());
			}
			else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(15, 0, 675265049)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(IsAvailable(), 'þ', 189);
				}
				this.SetNoDelay(setting.GetValueAsBoolean());
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991511881, 'e', 3)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(this.IsEndOfStream(), 'ĺ', 377);
				}
				this.SetAutoFlush(setting.GetValueAsBoolean());
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991511873, 'è', 4)))
			{
				if (setting.IsQuery())
				{
					return (string)SubExpressionWrapper.ToText<object>(IsAuthorized(), '̣', 864);
				}
				SetIndex2(setting.GetValueAsInteger());
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991511917, '0', 3)))
			{
				if (setting.IsQuery())
				{
					return IsReady();
				}
				SetHostName(setting.GetValue());
			}
			else
			{
				return base.ReadSettingValue(setting);
			}
			// Every successful assignment returns this same fixed text.
			return ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
		}

		/// <summary>
		/// Returns state.Data, which starts as the shared EmptyBytes array; ProcessSocket hands it
		/// to each session through SetBuffer.
		/// </summary>
		public byte[] GetHostName()
		{
			return state.Data;
		}

		public bool GetShiftJisFlag()
		{
			return state.IsEncoded;
		}

		public string IsReady()
		{
			return allowedHosts;
		}

		public void SetHostName(string hosts)
		{
			allowedHosts = hosts;
		}

		public int GetUserName3()
		{
			return state.Offset;
		}

		/// <summary>
		/// Besides storing the value, this turns the transport on for a positive value and off for
		/// zero or a negative one.
		/// </summary>
		public virtual void SetStatus(int value)
		{
			state.Offset = value;
			transport.SetEnabled(value > 0);
		}

		public int IsAuthorized()
		{
			return state.Length;
		}

		public void SetIndex2(int value)
		{
			state.Length = value;
		}

		public int IsClosed2()
		{
			return sessionCount;
		}

		/// <summary>
		/// sessionCount reaches each new session through SetCount2; Wait only waits on sessions
		/// whose count is above zero.
		/// </summary>
		public virtual void SetTimeout3(int value)
		{
			sessionCount = value;
		}

		public int StartSession()
		{
			return state.Size;
		}

		public void SetLimit(int value)
		{
			state.Size = value;
		}

		/// <summary>
		/// True while fewer sessions are tracked than the cap. For example, with the default limit
		/// of 100000, 99999 tracked sessions gives true and 100000 gives false.
		/// </summary>
		protected internal override bool Authenticate()
		{
			return nsoftware.IPWorks.DefaultECertMgrEvents.CalculateEntryCount<Hashtable>(RequestTable, 81, 47) < this.BufferLimit;
		}

		/// <summary>
		/// The one-element array lets the ForwardOpen handler overwrite the decision made from the
		/// cap and the allow-list, either way. A rejected socket returns false before any session
		/// or key is created.
		/// </summary>
		protected internal override bool ProcessSocket(Socket socket)
		{
			bool[] accept = new bool[1];
			accept[0] = nsoftware.IPWorks.DefaultECertMgrEvents.CalculateEntryCount<Hashtable>(RequestTable, 821, 843) < this.BufferLimit;
			accept[0] = accept[0] && this.IsAllowedHost(NetworkHelper.GetAddressLabel(socket));
			ForwardOpen(NetworkHelper.GetAddressLabel(socket), NetworkHelper.GetEndpointPort(socket), accept);
			if (!accept[0])
			{
				return accept[0];
			}
			// The key is the socket's id as text. It is the handle that every later call such as
			// FindSession, UpdateSession or CloseSession uses.
			string key = (string)SubExpressionWrapper.ToText<object>(TDS.Core.TDS_SspiToken.GetSocketId<object>(socket, 656, 'ʽ'), 'ˊ', 649);
			// The session inherits this listener's socket, culture, SSL and certificate settings.
			// Where one setter is called twice, the later call decides the final value.
			BufferedDataStream session = this.CreateSession(socket, key);
			session.SetConnected(false);
			session.SetPosition(GetUserName3());
			session.SetCount3(IsAuthorized());
			session.SetBuffer(GetHostName());
			session.SetClosed(GetShiftJisFlag());
			session.SetTimeout(StartSession());
			session.SetAutoFlush(this.IsEndOfStream());
			session.SetKeepAlive3(IsConnected2());
			session.SetLinger(this.GetStatus2());
			session.SetWriteTimeout(this.GetFlags2());
			session.SetNoDelay(IsAvailable());
			session.SetBufferSize(this.ReadInt32());
			session.SetTimeoutMs(this.GetLength());
			session.SetConnected2(((BufferedDataStream)this).GetValue2());
			session.SetPosition(this.GetPosition());
			session.SetCount(((DeferredResult)this).GetCount());
			session.SetLabel(((DeferredResult)this).GetText());
			session.SetTag(((ConnectionBuffer)this).GetValue2());
			session.SetName(((ConnectionBuffer)this).GetShiftJisFlag());
			session.SetTransportFlag(IsTransportReady());
			((DeferredResult)session).SetSealed(IsSealed);
			session.SetCertName(GetCertName());
			session.SetCertPort(GetCertPort());
			session.SetPassphrase(this.GetPassphrase());
			session.SetCertFlags(GetCertFlags());
			session.SetLabel3(this.GetException());
			session.SetPrivateKey(GetCount());
			session.SetCertLimit(GetCertLimit());
			session.SetSecure(base.IsSecure2());
			session.SetState(((BufferedDataStream)this).IsActive());
			session.SetCertName(GetCertName());
			session.SetVisible(false);
			session.SetSSLCert(this.GetSSLCert());
			session.SetSSLAuthenticateClients(IsCertValid());
			session.CopyFrom(this);
			session.SetPaused(this.IsPaused());
			session.Mode = sessionMode;
			session.SetCount2(IsClosed2());
			// The session is put in the table before its work item is queued, so FindSession and
			// the event callbacks can find it as soon as processing starts.
			NetworkHelper.SetValue(RequestTable, key, session);
			ResponseParser.QueueWorkItem<object, WaitCallback>(new WaitCallback(ProcessRequest), session, 462, 430);
			return accept[0];
		}

		/// <summary>
		/// An unknown culture name, or any other failure while setting the thread culture, is
		/// ignored so the session still runs. When both names are set, the second one is applied
		/// last. The cast assumes CreateSession returned a SocketSession.
		/// </summary>
		protected internal virtual void ProcessRequest(object request)
		{
			try
			{
				if (!ByteConverter.IsNullOrEmptyText(((ConnectionBuffer)this).GetShiftJisFlag()))
				{
					BigNumber3.SetThreadCulture<CultureInfo, Thread>(EvdeFen.Sql.SqlConditionNot.GetCurrentThread(808, 882), new CultureInfo(((ConnectionBuffer)this).GetShiftJisFlag()), 651, 752);
				}
				if (!ByteConverter.IsNullOrEmptyText(((ConnectionBuffer)this).GetValue2()))
				{
					BigNumber3.SetThreadCulture<CultureInfo, Thread>(EvdeFen.Sql.SqlConditionNot.GetCurrentThread(733, 647), new CultureInfo(((ConnectionBuffer)this).GetValue2()), 37, 89);
				}
			}
			catch
			{
			}
			SocketSession session = (SocketSession)request;
			object syncRoot = ((DeferredResult)session).GetValue2();
			// Load runs under the session's own sync object, not under the listener's CurrentValue
			// lock.
			lock (syncRoot)
			{
				session.Load(true, false);
			}
		}

		/// <summary>
		/// Every session shares CurrentValue as its lock and ReadBuffer as its proxy, so overrides
		/// should keep both links.
		/// </summary>
		protected internal virtual BufferedDataStream CreateSession(Socket socket, string key)
		{
			SocketSession session = new SocketSession(this, socket, CurrentValue, key);
			session.SetProxy(ReadBuffer);
			return session;
		}

		/// <summary>
		/// The lock keeps the cap consistent with the count checks made in other threads.
		/// </summary>
		public void SetBufferLimit(int limit)
		{
			lock (CurrentValue)
			{
				this.BufferLimit = limit;
			}
		}

		public int GetTransportLimit()
		{
			int result;
			lock (CurrentValue)
			{
				result = this.BufferLimit;
			}
			return result;
		}

		public MelmeTro.core.j2cs.JavaHashtable IsSecure2()
		{
			return RequestTable;
		}

		/// <summary>
		/// Only the lookup is locked. A missing key, or a key stored with a null value, throws
		/// ProtocolException 126.
		/// </summary>
		protected internal BufferedDataStream FindSession(object key)
		{
			object session = null;
			lock (CurrentValue)
			{
				session = NetworkHelper.GetValue((IDictionary)RequestTable, key);
			}
			if (session == null)
			{
				throw new ProtocolException(126, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.xml_extract), 4, 1094133764));
			}
			return (BufferedDataStream)session;
		}

		public bool IsValidName(string name)
		{
			// A name containing one specific text is never treated as resolvable.
			if (EvdeFen.Functions.ACOS.Contains<string, string>(name, ResponseParser.DecodeStringFromTable(4, 851956690, '½'), 'ɗ', 547))
			{
				return false;
			}
			for (int i = 0; i < name.Length; i++)
			{
				if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, i, 'ʞ', 752) >= 'a' && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, i, 'Φ', 968) <= 'z')
				{
					return true;
				}
				if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, i, 'ν', 979) >= 'A' && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, i, 'Ă', 364) <= 'Z')
				{
					return true;
				}
				if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(name, i, 'i', 7) == '-')
				{
					return true;
				}
			}
			return false;
		}

		public bool IsAllowedHost(string address)
		{
			// A null list, or either of the two special values (the second compared after
			// normalizing), admits every address without checking the list.
			if (allowedHosts == null
				|| SmpSessionTable.KeysEqual<string, string>(allowedHosts, ResponseParser.DecodeStringFromTable(7, 851956687, ';'), '˩', 'ʇ')
				|| SmpSessionTable.KeysEqual<string, string>(EvdeFen.Functions.UPPER.Normalize<string>(allowedHosts, 93, 29), ResponseParser.DecodeStringAlternate(5, 333513047, '\u0099'), 'ˌ', 'ʢ'))
			{
				return true;
			}
			// Each entry is normalized, then tried first as a pattern against the address text. An
			// entry that looks like a host name is then resolved, and each resulting address is
			// compared exactly. The method returns false only when no entry matches in either way.
			string[] hosts = (string[])ByteConverter.SplitTextSimple(allowedHosts, nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675265674));
			for (int i = 0; i < hosts.Length; i++)
			{
				string host = EvdeFen.Functions.UPPER.Normalize<string>(hosts[i], 727, 663);
				if (PatternMatcher.IsPatternMatch(address, host))
				{
					return true;
				}
				if (this.IsValidName(host))
				{
					string[] addresses = (string[])NetworkHelper.ResolveAddresses(host);
					for (int j = 0; j < addresses.Length; j++)
					{
						if (SmpSessionTable.KeysEqual<string, string>(ValueConverter.GetValueOr<object>(addresses[j], 520, 'ȿ'), address, '˫', 'ʅ'))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Without an eventSink, the accept flag keeps the value computed in ProcessSocket.
		/// </summary>
		protected internal virtual void ForwardOpen(string address, int port, bool[] accept)
		{
			if (eventSink != null)
			{
				eventSink.SendFlagged(address, port, accept);
			}
		}

		/// <summary>
		/// Unknown keys are ignored. Code zero adds the key to Items, which counts toward the first
		/// wait in Shutdown. Any other code removes the session from the table after the event is
		/// forwarded.
		/// </summary>
		public void UpdateSession(object key, int code, string description)
		{
			if (!ShellChannel.ContainsKeyOf<Hashtable, object>(RequestTable, key, 347, 329))
			{
				return;
			}
			if (code == 0)
			{
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(Items, key, 912, 929);
			}
			ForwardUpdate((string)key, code, description);
			if (code != 0 && ShellChannel.ContainsKeyOf<Hashtable, object>(RequestTable, key, 259, 273))
			{
				RequestTable.Remove(key);
			}
		}

		protected internal virtual void ForwardUpdate(string key, int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.SendIndexed(key, code, description);
			}
		}

		public void HandleData(object key, byte[] data, bool endOfLine)
		{
			this.ForwardData((string)key, data, endOfLine);
		}

		protected internal virtual void ForwardData(string key, byte[] data, bool endOfLine)
		{
			if (eventSink != null)
			{
				eventSink.SendBytesFlag(key, data, endOfLine);
			}
		}

		/// <summary>
		/// The event is forwarded before the key is dropped from Items and RequestTable under the
		/// lock. A key that is not tracked raises no event.
		/// </summary>
		public void RegisterSession(object key, int code, string description)
		{
			if (!ShellChannel.ContainsKeyOf<Hashtable, object>(RequestTable, key, 606, 588))
			{
				return;
			}
			this.ForwardRegister((string)key, code, description);
			lock (CurrentValue)
			{
				if (JavaVectorQuery.ContainsItem<object, ArrayList>(Items, key, 239, 171))
				{
					ValueExtractor.RemoveItemAndCount<ArrayList, object>(Items, key, '\u038B', 959);
				}
				RequestTable.Remove(key);
			}
		}

		protected internal virtual void ForwardRegister(string key, int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.SendCoded(key, code, description);
			}
		}

		public void HandleKey(object key)
		{
			this.ForwardKey((string)key);
		}

		public virtual void ForwardKey(string key)
		{
			if (eventSink != null)
			{
				eventSink.SendSimple(key);
			}
		}

		public void HandleRequest(object key, int code, string description)
		{
			this.ForwardRequest((string)key, code, description);
		}

		/// <summary>
		/// The text sent combines the key, a fixed separator text and the description.
		/// </summary>
		protected internal virtual void ForwardRequest(string key, int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.SendTagged(key, code, ConditionNormalizer2.ConcatOrReplace<string, string, string>(key, MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0097', 278957393), description, 'ċ', 353));
			}
		}

		/// <summary>
		/// Errors that belong to no session are reported through the same event, with a key built
		/// from the error code.
		/// </summary>
		public override void OnError(int code, string description)
		{
			this.ForwardRequest(MelmeTro.core.ConnectionOption.DecodeString(code, 1116023728, 0), code, description);
		}

		public virtual void ForwardMessage(object key, string message)
		{
			if (Owner2 != null)
			{
				Owner2.SendPair((string)key, message);
			}
		}

		/// <summary>
		/// The accept array lets the owner's handler approve or deny the request. Without Owner2 it
		/// keeps whatever the caller put in it.
		/// </summary>
		public virtual void ForwardAuthenticate(object key, byte[] data, string user, string password, string method, bool[] accept)
		{
			if (Owner2 != null)
			{
				Owner2.SendPayload((string)key, data, user, password, method, accept);
			}
		}

		/// <summary>
		/// Waits on this listener first, then on every session from a copy of the table whose
		/// GetCount2 is above zero; sessions with zero are skipped.
		/// </summary>
		internal override void Wait(int timeout)
		{
			base.Wait(timeout);
			MelmeTro.core.j2cs.JavaHashtable snapshot = (MelmeTro.core.j2cs.JavaHashtable)nsoftware.IPWorks.DefaultEXMLwEvents.CloneTable<Hashtable>(RequestTable, 229, 153);
			IEnumerator keys = (IEnumerator)NetworkHelper.GetKeyEnumerator((IDictionary)snapshot);
			while (keys.MoveNext())
			{
				object key = keys.Current;
				BufferedDataStream session = (BufferedDataStream)NetworkHelper.GetValue((IDictionary)snapshot, key);
				if (session != null && session.GetCount2() > 0)
				{
					session.Wait(timeout);
				}
			}
		}

		/// <summary>
		/// Registers the resource resolver once per process, before the first instance is built.
		/// </summary>
		static SecureSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal int BufferLimit;

		protected internal bool AuthenticateClients;

		protected internal IPayloadSender Owner2;

		protected internal EntryCache2 ReadBuffer;

		private int sessionMode;

		/// <summary>
		/// Maps each socket key to its session; reads and writes in FindSession, RegisterSession
		/// and the cap setters go through the CurrentValue lock.
		/// </summary>
		public MelmeTro.core.j2cs.JavaHashtable RequestTable;

		public MelmeTro.core.j2cs.JavaVector Items;

		private int sessionCount;

		/// <summary>
		/// A list of address patterns or host names in one string; null or a special value admits
		/// any address.
		/// </summary>
		private string allowedHosts;

		private IPayloadSenderExtended eventSink;

		private ParameterDescriptionBuilder.ScanState state;
	}
}
