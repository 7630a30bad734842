/*
 * Abstract base for a database daemon built on a tunnel session: it holds connection settings, an
 * account model of databases and users, and two session tables keyed by id. Connection callbacks
 * from the base class are passed on to optional event, cloud-event and metrics sinks, and the
 * connect and disconnect callbacks also keep the proxy-session table current. The object stored in
 * _state.Value is the lock for the counting, disconnect and idle-sweep paths. Logger, events and
 * metrics are attached by setters after construction, and BlockIpAddress and CheckSessionIdle call
 * Logger directly, so a logger is expected before those run.
 */
using MySQL.Core;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Threading;
using TDS.Core;

namespace DataAccess
{
	internal abstract class AbstractDaemon : TunnelSession
	{
		/// <summary>
		/// Assigned false in the static constructor.
		/// </summary>
		public static readonly bool IsEnabled3;

		/// <summary>
		/// Model of databases, users and grants; every database and user method below goes through
		/// it.
		/// </summary>
		protected readonly LayeredDataModel Accounts;

		protected readonly DaemonProviderBase DataSourceFactory;

		protected IDaemonLogger Logger;

		protected IDaemonMetrics Metrics;

		protected IDaemonEvent Events;

		protected ICloudDaemonEvent CloudEvents;

		private readonly string _name;

		/// <summary>
		/// Idle limit in milliseconds, compared in CheckSessionIdle against differences of Unix
		/// millisecond timestamps; it starts at 0 until SetIdleTimeout.
		/// </summary>
		private long _connectionTimeout;

		private int _sslProtocols;

		/// <summary>
		/// Full sessions added by AddSession, removed by IsValidName and swept by CheckSessionIdle.
		/// </summary>
		private readonly JavaHashtable<string, SessionBase> _keepsession;

		/// <summary>
		/// ProxySession wrappers created on connect in ForwardUpdate and dropped on disconnect or
		/// when AddSession registers the same id.
		/// </summary>
		private readonly JavaHashtable<string, SessionBase> _iscsession;

		/// <summary>
		/// Index holds the value from SetStatus; Value holds the shared lock object.
		/// </summary>
		private FormSizing.ContextState _state;

		internal TDSVariables TdsVariables;

		protected AbstractDaemon(string daemonName, object cert, object datadir) : base(cert, datadir)
		{
			// Must exist before Index and Value are assigned further down.
			this._state = new FormSizing.ContextState();
			this.Accounts = new LayeredDataModel();
			this._connectionTimeout = (long)0;
			this.length = (long)0;
			this._state.Index = 0;
			base.packetCount = 0;
			this.retryCount = 0;
			this.hostName = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0013');
			this.userName = ResponseParser.DecodeStringFromTable(2, 851956682, 'Ð');
			// Value returned by ThrowPending until SetSslProtocols replaces it.
			this._sslProtocols = 4032;
			this.IpBlocker = null;
			this._keepsession = new JavaHashtable<string, SessionBase>();
			this._iscsession = new JavaHashtable<string, SessionBase>();
			// The lock used by every Monitor section in this class.
			object obj = new object();
			this._state.Value = obj;
			this._name = daemonName;
			this.DataSourceFactory = new DaemonDataSourceProvider();
		}

		public void SetLogger(IDaemonLogger logger)
		{
			this.Logger = logger;
		}

		public void SetEventHandler(IDaemonEvent ev)
		{
			this.Events = ev;
		}

		public IDaemonMetrics GetMetrics()
		{
			return this.Metrics;
		}

		public void SetMetrics(IDaemonMetrics metrics)
		{
			this.Metrics = metrics;
		}

		public void SetSSLCert(object certificate)
		{
			base.SetSSLCert((Certificate)certificate);
		}

		public void SetListeningPort(int port)
		{
			base.SetIndex(port);
		}

		public void SetMaxConnections(int maxConnections)
		{
			// Zero or negative values are ignored, leaving the base limit unchanged.
			if (maxConnections > 0)
			{
				base.SetBufferLimit(maxConnections);
			}
		}

		public void SetKeepAliveTime(int v)
		{
			this.SetWriteTimeout(v);
		}

		public void SetKeepAliveInterval(int v)
		{
			this.SetLinger(v);
		}

		public void SetKeepAlive(bool v)
		{
			this.SetNoDelay(v);
		}

		public void SetIdleTimeout(long connTimeout)
		{
			this._connectionTimeout = connTimeout;
		}

		public void SetSessionTimeout(long sessionTimeout)
		{
			this.length = sessionTimeout;
		}

		public void SetStatus(int idleTimeout)
		{
			this._state.Index = idleTimeout;
		}

		public void SetBufferLimit(int loginAttempts)
		{
			base.packetCount = loginAttempts;
		}

		public void SetBufferSize2(int v)
		{
			this.retryCount = v;
		}

		public void SetSslKeyFile(string v)
		{
			this.hostName = v;
		}

		public string OpenFile()
		{
			return this.userName;
		}

		public void SetSslCipherSuites(string cipherSuite)
		{
			this.userName = cipherSuite;
		}

		public int ThrowPending()
		{
			int num = this._sslProtocols;
			return num;
		}

		public void SetSslProtocols(int v)
		{
			this._sslProtocols = v;
		}

		public void DoEvents()
		{
			((ConnectionBuffer)this).GetCount();
		}

		public string GetName()
		{
			return this._name;
		}

		/// <summary>
		/// Counts the base RequestTable under the lock; this is the connection count sent to
		/// metrics on open and close.
		/// </summary>
		public int GetText()
		{
			int num;
			object syncobj = this._state.Value;
			Monitor.Enter(syncobj);
			try
			{
				num = this.RequestTable.Size();
			}
			finally
			{
				Monitor.Exit(syncobj);
			}
			return num;
		}

		/// <summary>
		/// Counts _keepsession under the lock; this is the session count sent to metrics.
		/// </summary>
		public int GetHost()
		{
			int num;
			object syncobj = this._state.Value;
			Monitor.Enter(syncobj);
			try
			{
				num = this._keepsession.Size();
			}
			finally
			{
				Monitor.Exit(syncobj);
			}
			return num;
		}

		public bool IsConnected(string sessionId)
		{
			// An unknown id yields null from the table and so false, not an exception.
			SocketSession session = (SocketSession)this.IsSecure2().Get(sessionId);
			if (session == null)
			{
				return false;
			}
			return session.IsOpen();
		}

		public void RegisterDSFactory(string provider, IDaemonDSFactory factory)
		{
			this.DataSourceFactory.RegisterFactory(provider, factory);
		}

		protected void SetCount(int cacheSize)
		{
			// As with SetMaxConnections, only positive sizes are applied.
			if (cacheSize > 0)
			{
				this.SetBufferSize(cacheSize);
			}
		}

		protected void SetIpBlockingEnabled(bool enable)
		{
			// Disabling drops the blocker, after which BlockIpAddress does nothing.
			this.IpBlocker = (!enable ? null : new IPBlocker());
		}

		public void BlockIpAddress(string ip)
		{
			// Logs only when a blocker exists and its Add returns true.
			if (this.IpBlocker != null && this.IpBlocker.Add(ip))
			{
				this.Logger.Log(1, "111", MySqlExceptions.LocalizedMessage("511", new object[] { ip }));
			}
		}

		public override void WriteRecord(string host, int port, string username, string dbname)
		{
			if (this.Events != null)
			{
				this.Events.FireConnectionStatus(host, port, username, dbname);
			}
		}

		public override void ForwardMessage(object client, string Issuer)
		{
			if (this.Events != null)
			{
				this.Events.FireSSLStatus(client, Issuer);
			}
		}

		public override void ForwardAuthenticate(object sender, byte[] connectionId, string host, string port, string peer, bool[] accept)
		{
			// Fills the single-element out array, so every authentication is accepted here.
			accept[0] = true;
		}

		protected internal override void ForwardOpen(string host, int port, bool[] accept)
		{
			// The cloud handler wins when set, and Events is not asked; with neither set, accept
			// keeps the value the caller passed in.
			if (this.CloudEvents != null)
			{
				this.CloudEvents.FireConnectionRequest(host, port, accept);
			}
			else if (this.Events != null)
			{
				this.Events.FireConnectionRequest(host, port, accept);
			}
		}

		protected internal override void ForwardUpdate(string host, int port, string id)
		{
			if (this.Metrics != null)
			{
				this.Metrics.ConnectionOpened(this._name, this.GetText());
			}
			if (this.Events != null)
			{
				this.Events.FireConnected(host, port, id);
			}
			// A proxy entry is made only when the request table holds a SocketSession under this
			// host key; it is stamped with the current time and stored under the same key.
			if (this.RequestTable.ContainsKey(host) && this.RequestTable.Get(host) is SocketSession)
			{
				ProxySession proxySession = new ProxySession((SocketSession)this.RequestTable.Get(host));
				proxySession.SetLastIdleTime(TimeHelper.GetUnixTimeMilliseconds());
				this._iscsession.Put(host, proxySession);
			}
		}

		protected internal override void ForwardRegister(string host, int port, string id)
		{
			// The whole disconnect runs under the lock, so the table removals and the metrics
			// count line up with GetText and GetHost readers; GetText re-enters the same monitor,
			// which Monitor allows on the owning thread.
			object syncobj = this._state.Value;
			Monitor.Enter(syncobj);
			try
			{
				if (this.Events != null)
				{
					this.Events.FireDisconnected(host, port, id);
				}
				if (this.RequestTable.ContainsKey(host))
				{
					this.RequestTable.Remove(host);
				}
				if (this.Metrics != null)
				{
					// Called after removal, so the reported count no longer includes this
					// connection.
					this.Metrics.ConnectionClosed(this._name, this.GetText());
				}
				if (this._iscsession.ContainsKey(host))
				{
					this._iscsession.Remove(host);
				}
			}
			finally
			{
				Monitor.Exit(syncobj);
			}
		}

		protected internal override void ForwardRequest(string host, int status, string description)
		{
			if (this.Events != null)
			{
				this.Events.FireError(host, status, description);
			}
		}

		public void CheckSessionIdle()
		{
			// One timestamp serves the whole sweep. Example: now 10000, last idle 4000, timeout
			// 5000 gives 6000 > 5000, so the session is closed.
			long currentTimeMillisecond = TimeHelper.GetUnixTimeMilliseconds();
			JavaArrayList<string> strs = new JavaArrayList<string>();
			object syncobj = this._state.Value;
			Monitor.Enter(syncobj);
			try
			{
				// Phase one only collects expired ids under the lock; the sessions are closed
				// later, outside it.
				JavaEnumeration enumerator = (JavaEnumeration)this._keepsession.Keys();
				while (enumerator.HasMoreElements())
				{
					string nextElement = (string)enumerator.NextElement();
					SessionBase sessionBase = (SessionBase)this._keepsession.Get(nextElement);
					// Busy sessions are skipped however long they have been idle.
					if (sessionBase != null && sessionBase.GetSessionStatus() != SessionStatus.Busy && currentTimeMillisecond - sessionBase.GetLastIdleTime() > this._connectionTimeout)
					{
						strs.Add(nextElement);
					}
				}
			}
			finally
			{
				Monitor.Exit(syncobj);
			}
			foreach (string current in strs)
			{
				SessionBase session = null;
				syncobj = this._state.Value;
				Monitor.Enter(syncobj);
				try
				{
					// Fetched again because the session may have been removed between the two
					// phases; continue leaves the try block and the finally still releases the
					// lock.
					session = this._keepsession.Get(current) as SessionBase;
					if (session == null)
					{
						continue;
					}
					object[] details = new object[] { session.GetUserName(), nsoftware.IPWorks.ECertMgr.DecodeString(11, 0, 675265718), session.GetRemoteHost(), ResponseParser.DecodeStringAlternate(8, 333517654, 'u'), session.GetRemotePort() };
					this.Logger.Log(1, current, MySqlExceptions.LocalizedMessage("100", new object[] { ArrayJoiner.JoinValues(details, 'Ƹ', 'ǒ') }));
				}
				finally
				{
					Monitor.Exit(syncobj);
				}
				// Close runs after the lock is released.
				session.Close();
			}
		}

		public SessionBase IsValidName(string sessionId)
		{
			// Removes the session and returns it; metrics are reported whether or not anything was
			// removed.
			object obj = this._keepsession.Remove(sessionId);
			if (this.Metrics != null)
			{
				this.Metrics.SessionClosed(this._name, this.GetHost());
			}
			return (SessionBase)obj;
		}

		public void AddSession(string sessioinId, SessionBase session)
		{
			// When a full session is registered under an id, its proxy entry is removed.
			if (this._iscsession.ContainsKey(sessioinId))
			{
				this._iscsession.Remove(sessioinId);
			}
			this._keepsession.Put(sessioinId, session);
			if (this.Metrics != null)
			{
				this.Metrics.SessionOpened(this._name, this.GetHost());
			}
		}

		public DaemonConnectionInfo GetConnectionInfo(string sessionId)
		{
			// A null or empty id returns null. The full session is preferred, and the request
			// table is the fallback, with "N/A" as the database.
			if (sessionId != null && sessionId.Length != 0)
			{
				SessionBase session = this.GetSession(sessionId);
				if (session != null)
				{
					return new DaemonConnectionInfo(session.GetRemoteHost(), session.GetRemotePort(), session.GetSelectedDatabase());
				}
				if (this.RequestTable.ContainsKey(sessionId))
				{
					SocketSession socketSession = (SocketSession)this.RequestTable.Get(sessionId);
					return new DaemonConnectionInfo(socketSession.GetText2(), socketSession.GetCursor(), "N/A");
				}
			}
			return null;
		}

		public SessionBase GetSession(string sessionId)
		{
			object obj = this._keepsession.Get(sessionId);
			return (SessionBase)obj;
		}

		public SessionBase GetUserSession(string sessionId)
		{
			return this._iscsession.Get(sessionId) as SessionBase;
		}

		public DbInfoBase GetDatabaseInfo(string dbname)
		{
			return (DbInfoBase)this.Accounts.GetDatabase(dbname);
		}

		public void GrantAccess(string dbname, string username, Privileges privs)
		{
			// A null database name grants at the global level through the two-argument overload.
			if (dbname != null)
			{
				this.Accounts.Grant(dbname, username, privs);
			}
			else
			{
				this.Accounts.Grant(username, privs);
			}
		}

		public void Grant(string objectname, string username, int privs)
		{
			if (objectname != null)
			{
				this.Accounts.Grant(objectname, username, privs);
			}
			else
			{
				this.Accounts.Grant(username, privs);
			}
		}

		public void AddDatabase(string dbname, string owner, string workspaceprovider)
		{
			// Null or empty names are rejected, and names already in Accounts are rejected with
			// message "750".
			if (dbname == null || dbname.Length == 0)
			{
				throw new ProtocolException(MySqlExceptions.LocalizedMessage(DaemonDataSourceFactory.ResolveName('=', 4, 1485163840, typeof(execmodel.BaseValue.NegatedIntArithmeticOperation)), new object[0]));
			}
			if (this.GetDatabaseInfo(dbname) != null)
			{
				throw new ProtocolException(MySqlExceptions.LocalizedMessage("750", new object[] { dbname }));
			}
			MySqlDbInfo database = new MySqlDbInfo(dbname, workspaceprovider, owner);
			// Daemons that are not DaemonSession mark the new database as TDS.
			if (!(this is DaemonSession))
			{
				database.SetDaemonType(DaemonType.TDS);
			}
			DaemonDataSource dataSource = (DaemonDataSource)this.DataSourceFactory.CreateDataSource(database);
			// If the factory returns no data source, the database is not added to Accounts and no
			// error is raised.
			if (dataSource != null)
			{
				database.SetDataSource(dataSource);
				this.Accounts.AddDatabase(database);
			}
			// Builds a data source for a fixed database in Accounts; if that source is a binder,
			// the new source is registered with it under dbname.
			DaemonDataSource defaultSource = (DaemonDataSource)this.DataSourceFactory.CreateDataSource(this.Accounts.GetDatabase(TDS_Token.DecodeCachedString(typeof(Subsystem.Descriptor), 0, 1094169705)));
			if (defaultSource is IDataSourceBinder && dataSource != null)
			{
				((IDataSourceBinder)defaultSource).Register(dbname, dataSource);
			}
		}

		public void AddUser(string username, string password)
		{
			object obj = new PasswordCodec((byte[])null);
			// Only the codec-transformed password is passed to the user objects.
			string encoded = ((CipherBase2)obj).Transform(password);
			UserInfoBase user;
			// "root" in any letter case becomes an UnrestrictedUser, which takes no user name.
			if (!Utilities.EqualIgnoreCase("root", username))
			{
				user = new CredentialUser(username, encoded);
			}
			else
			{
				user = new UnrestrictedUser(encoded);
			}
			this.Accounts.AddUser(user);
		}

		static AbstractDaemon()
		{
			// Runs once for the type, before first use.
			QueryNormalizer2.RegisterResourceResolver();
			AbstractDaemon.IsEnabled3 = false;
		}
	}
}
