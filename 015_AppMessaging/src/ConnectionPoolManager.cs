/*
 * Keeps per-endpoint pools of reusable connections, turns error responses into rule matches and
 * message text, gathers response bytes from request events, and names the option keys.
 * ConnectionPoolManager is a process-wide singleton that maps a key from BuildPoolKey to a
 * ConnectionBucket, creating buckets on demand. Each bucket holds a queue of idle connections and
 * a semaphore with one permit per queued item. A timer asks every bucket to evict stale
 * connections every two seconds. ErrorResponseParser picks a JSON or XML reader from the content
 * type and walks paths from an HttpRequestConfig, and ResponseHandler buffers the data handed to
 * it while a runner executes.
 */
using System;
using System.Threading;

namespace App.Messaging
{
	internal class ConnectionPoolManager
	{
		/// <summary>
		/// Timer period and first delay for idle cleanup, in milliseconds.
		/// </summary>
		private static readonly int UNIT;

		/// <summary>
		/// Per-bucket cap on the total number of live pooled connections, passed to each new
		/// ConnectionBucket.
		/// </summary>
		private static readonly int MAX_IDLE_COUNT;

		/// <summary>
		/// Idle lifetime in milliseconds given to every bucket; 180000 is three minutes.
		/// </summary>
		private static long DEFAULT_EXPIRATION;

		private static ConnectionPoolManager HC_POOL_FARM;

		private static object poolInitSyncObj;

		private static Timer farmTimer;

		private static int seed;

		/// <summary>
		/// Creating the singleton here binds the cleanup timer to that first instance's
		/// CleanupIdle, so the sweep starts 2000 ms after first use of the type and repeats every
		/// 2000 ms.
		/// </summary>
		static ConnectionPoolManager()
		{
			UNIT = 2000;
			MAX_IDLE_COUNT = 1000;
			DEFAULT_EXPIRATION = 180000L;
			poolInitSyncObj = new object();
			seed = 0;
			farmTimer = new Timer(new TimerCallback(GetInstance().CleanupIdle), null, UNIT, UNIT);
		}

		/// <summary>
		/// The first null check skips the lock once the instance exists; the second, inside the
		/// lock, keeps two racing callers from each building an instance.
		/// </summary>
		public static ConnectionPoolManager GetInstance()
		{
			if ((HC_POOL_FARM == null))
			{
				lock (poolInitSyncObj)
				{
					if ((HC_POOL_FARM == null))
					{
						HC_POOL_FARM = new ConnectionPoolManager();
					}
				}
			}

			return HC_POOL_FARM;
		}

		/// <summary>
		/// Clears the cached singleton under the same lock GetInstance uses, so the next
		/// GetInstance call builds a fresh, empty manager.
		/// </summary>
		public static void ResetInstance()
		{
			lock (poolInitSyncObj)
			{
				HC_POOL_FARM = null;
			}
		}

		/// <summary>
		/// Guards the key-to-bucket map for both lookups and the timer's cleanup sweep, so a sweep
		/// never runs while a bucket is being added.
		/// </summary>
		private readonly Object objLock = new object();

		private KeyValueMap<string, ConnectionBucket> httpClientPool = new KeyValueMap<string, ConnectionBucket>();

		private ConnectionPoolManager()
		{
		}

		public static string BuildPoolKey(string urls, string authType, string cookies, string redirect)
		{
			TextBuilder connKey = new TextBuilder();
			connKey.Append("U>");
			var url = new Uri(urls);
			connKey.Append(url.Scheme).Append("://").Append(url.Host).Append(":").Append((object)url.Port);
			if ((authType != null) && (authType.Length > 0))
			{
				connKey.Append("&A>").Append(authType);
			}

			if ((cookies != null) && (cookies.Length > 0))
			{
				connKey.Append("&C>").Append(cookies.GetHashCode().ToString());
			}

			if ((redirect != null) && (redirect.Length > 0))
			{
				connKey.Append("&CS>").Append((object)redirect.GetHashCode());
			}

			return connKey.ToString();
		}

		/// <summary>
		/// Atomic counter shared by every bucket, so connection ids are unique across the process;
		/// the first id handed out is 1.
		/// </summary>
		public static int NextConnectionId()
		{
			return Interlocked.Increment(ref seed);
		}

		/// <summary>
		/// When the flag is true the connection comes from the keyed bucket and may be null if none
		/// can be borrowed. Otherwise a new connection is built with a null first argument and the
		/// next id. Any connection obtained is reset before it is returned.
		/// </summary>
		public PooledConnection3 Acquire(string connectionKey, bool alwaysNew)
		{
			PooledConnection3 conn;
			if (alwaysNew)
			{
				conn = GetHttpClientPool(connectionKey).Borrow();
			}
			else
			{
				conn = new PooledConnection3(null, NextConnectionId());
			}

			if (conn != null)
			{
				conn.ResetConnection();
			}

			return conn;
		}

		/// <summary>
		/// Connections without a key are closed instead of pooled; keyed ones go back to their
		/// bucket, which may still expire them.
		/// </summary>
		public void ReturnConnection(PooledConnection3 conn)
		{
			var connectionPoolKey = conn.GetConnectionKey();
			if ((connectionPoolKey == null) || (connectionPoolKey.Length == 0))
			{
				conn.CloseConnection();
				return;
			}

			GetHttpClientPool(connectionPoolKey).Return(conn);
		}

		/// <summary>
		/// Same key rule as ReturnConnection, but a keyed connection is expired through its bucket,
		/// which lowers that bucket's total count.
		/// </summary>
		public void Invalidate(PooledConnection3 conn)
		{
			String connectionPoolKey = conn.GetConnectionKey();
			if (connectionPoolKey == null || connectionPoolKey.Length == 0)
			{
				conn.CloseConnection();
				return;
			}

			GetHttpClientPool(connectionPoolKey).Discard(conn);
		}

		/// <summary>
		/// Looking up a key that has no bucket yet creates an empty one, so both counts read "0"
		/// for it.
		/// </summary>
		public KeyValueMap<string, string> GetStats(string poolName)
		{
			KeyValueMap<string, string> statistics = new KeyValueMap<string, string>();
			ConnectionBucket pool = GetHttpClientPool(poolName);
			statistics.Put("idlecount", StringUtil.IntToString(pool.GetIdleCount()));
			statistics.Put("totalcount", StringUtil.IntToString(pool.GetTotalCount()));
			return statistics;
		}

		/// <summary>
		/// Buckets are created lazily on first use of a key and stay in the map for the manager's
		/// lifetime.
		/// </summary>
		private ConnectionBucket GetHttpClientPool(string connectionKey)
		{
			lock (objLock)
			{
				if (httpClientPool.ContainsKey(connectionKey))
				{
					return (httpClientPool.Get(connectionKey));
				}

				ConnectionBucket pool = new ConnectionBucket(connectionKey, DEFAULT_EXPIRATION, MAX_IDLE_COUNT);
				httpClientPool.Put(connectionKey, pool);
				return pool;
			}
		}

		/// <summary>
		/// Timer callback; the argument is the timer state and is ignored. Every bucket is swept
		/// while the map lock is held.
		/// </summary>
		public void CleanupIdle(object sender)
		{
			lock (objLock)
			{
				if (httpClientPool.Count == 0)
				{
					return;
				}

				foreach (ConnectionBucket pool in httpClientPool.Values)
				{
					pool.EvictIdle();
				}
			}
		}
	}

	/// <summary>
	/// One pool for a single key. The idle connections sit in a FIFO queue, and the semaphore
	/// carries one permit per queued connection. allCount counts every live connection the bucket
	/// created, whether idle or lent out, and CreateConnection keeps it at or below maxIdle.
	/// </summary>
	internal sealed class ConnectionBucket
	{
		private string poolName;

		private long idleTimeout;

		private int maxIdle;

		private int connectTimeout;

		private int idlecount;

		private int allCount;

		/// <summary>
		/// Starts with no permits and allows at most maxIdle of them. Since allCount is capped at
		/// maxIdle, the number of queued connections also stays within that limit.
		/// </summary>
		private Semaphore counter;

		private readonly System.Collections.Generic.Queue<PooledConnection3> httpconnections = new System.Collections.Generic.Queue<PooledConnection3>();

		public ConnectionBucket(string poolName, long timeoutMillis, int maxIdleCount)
		{
			this.poolName = poolName;
			this.idleTimeout = timeoutMillis;
			this.maxIdle = maxIdleCount;
			idlecount = 0;
			allCount = 0;
			counter = new Semaphore(0, maxIdleCount);
			// Milliseconds Borrow waits for an idle connection before it tries to create one.
			connectTimeout = 1000;
		}

		public string GetKey()
		{
			return poolName;
		}

		/// <summary>
		/// The order of steps is: create a connection when none is idle and there is room;
		/// otherwise wait up to connectTimeout for an idle one. A dead connection is expired and
		/// dropped, and creating is tried once more if the total is still under the cap. Null means
		/// the cap was reached and nothing came free in time.
		/// </summary>
		public PooledConnection3 Borrow()
		{
			PooledConnection3 conn = null;
			if (idlecount == 0 && (allCount < maxIdle))
			{
				conn = CreateConnection();
			}

			if (conn == null)
			{
				conn = WaitForIdle(connectTimeout);
			}

			if ((conn != null) && !conn.IsAlive())
			{
				Expire(conn);
				conn = null;
			}

			if ((conn == null) && (allCount < maxIdle))
			{
				conn = CreateConnection();
			}

			return conn;
		}

		public void Return(PooledConnection3 httpClient)
		{
			Return(httpClient, true);
		}

		public void Discard(PooledConnection3 httpClient)
		{
			Expire(httpClient);
		}

		/// <summary>
		/// Checks only as many connections as were idle when the sweep began, taking each with a 1
		/// ms wait so the sweep never blocks for long. A connection is expired if it is no longer
		/// alive or if the value from GetTransferredBytes is below the current time in
		/// milliseconds. Others are requeued through Return(conn, false), which passes -1 to
		/// ResetTransfer. Exceptions are swallowed so one bad connection does not stop the sweep.
		/// </summary>
		public void EvictIdle()
		{
			int count = idlecount;
			for (int i = 0; i < count; i++)
			{
				if (idlecount > 0)
				{
					try
					{
						var conn = WaitForIdle(1);
						if (conn != null)
						{
							if (conn.GetTransferredBytes() < Clock.CurrentTimeMillis() || !conn.IsAlive())
							{
								Expire(conn);
							}
							else
							{
								Return(conn, false);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		public int GetIdleCount()
		{
			return idlecount;
		}

		public int GetTotalCount()
		{
			return allCount;
		}

		/// <summary>
		/// A true flag sets the value given to ResetTransfer to now plus idleTimeout; false passes
		/// -1. Dead connections are expired before the key check.
		/// </summary>
		private void Return(PooledConnection3 httpClient, bool resetIdleTimeout)
		{
			String key = httpClient.GetConnectionInfo();
			long deadline = resetIdleTimeout ? (Clock.CurrentTimeMillis()) + (idleTimeout) : (-1L);
			httpClient.ResetTransfer(deadline);
			if (!httpClient.IsAlive())
			{
				Expire(httpClient);
				return;
			}

			var bl = true;
			try
			{
				// The connection's own info is turned back into a host key, and the bucket's name
				// must start with it. So a connection built for another host, or one whose info
				// does not parse as a URI, is expired rather than queued.
				String connKey = ConnectionPoolManager.BuildPoolKey(key, null, null, null);
				if (!StringUtil.StartsWith(poolName, connKey, true))
				{
					bl = false;
				}
			}
			catch (Exception)
			{
				bl = false;
			}

			if (bl == false)
			{
				Expire(httpClient);
				return;
			}

			// The key is set, the connection queued, the count raised and the permit released
			// together under the queue lock, so a waiter that gets the permit always finds an item
			// to dequeue.
			lock (httpconnections)
			{
				httpClient.SetConnectionKey(key);
				httpconnections.Enqueue(httpClient);
				Interlocked.Increment(ref idlecount);
				counter.Release();
			}
		}

		/// <summary>
		/// A timeout of zero or less waits in 20 ms slices until a permit arrives. A positive
		/// timeout waits up to that long per attempt until the deadline passes. With 1000 ms, one
		/// WaitOne(1000) that fails pushes the clock past the deadline and null comes back.
		/// </summary>
		private PooledConnection3 WaitForIdle(int connectTimeout)
		{
			var acquired = false;
			PooledConnection3 httpClient = null;
			long connectDeadline = connectTimeout + (Clock.CurrentTimeMillis());
			while ((connectTimeout <= 0) || ((connectTimeout > 0) && (connectDeadline > Clock.CurrentTimeMillis())))
			{
				try
				{
					if (connectTimeout <= 0)
					{
						acquired = counter.WaitOne(20);
					}
					else
					{
						acquired = counter.WaitOne(connectTimeout);
					}

					if (acquired)
					{
						break;
					}
				}
				catch (ThreadInterruptedException)
				{
				}
			}

			// Holding a permit guarantees the queue is not empty, so Dequeue cannot run dry here.
			if (acquired)
			{
				lock (httpconnections)
				{
					Interlocked.Decrement(ref idlecount);
					httpClient = httpconnections.Dequeue();
				}
			}

			return httpClient;
		}

		private void Expire(PooledConnection3 httpClient)
		{
			Interlocked.Decrement(ref allCount);
			httpClient.CloseConnection();
		}

		/// <summary>
		/// Raising the count first and undoing it on overflow keeps the cap under concurrent
		/// callers. With maxIdle 1000 and 1000 live connections, the increment reaches 1001, is
		/// rolled back, and null is returned.
		/// </summary>
		private PooledConnection3 CreateConnection()
		{
			if (Interlocked.Increment(ref allCount) > maxIdle)
			{
				Interlocked.Decrement(ref allCount);
				return null;
			}
			return new PooledConnection3(GetKey(), ConnectionPoolManager.NextConnectionId());
		}
	}

	/// <summary>
	/// Turns an error response body into an optional retry rule match plus readable text collected
	/// in dumpBuf. The parser is chosen once, in the constructor.
	/// </summary>
	internal class ErrorResponseParser
	{
		protected internal ItemList2<string> PlatformErrorPaths;

		protected internal ItemList2<string> ErrorMessagePaths;

		protected internal ItemList2<ValidationException> ErrorRules;

		private XmlNavigator2 xmlParser;

		private JsonReader2 jsonParser;

		private string leadingText;

		private bool useFullElementPath;

		private string charset = "utf-8";

		private TextBuilder dumpBuf = new TextBuilder();

		/// <summary>
		/// Messages already written to dumpBuf. It persists across ParseResponse calls on one
		/// instance, so a repeated message is written once.
		/// </summary>
		internal ItemList2<string> SeenMessages = new ItemList2<string>();

		/// <summary>
		/// A charset parameter in the content type replaces the utf-8 default; for example
		/// "text/xml;charset=utf-16" selects the XML reader with utf-16. "json" is tested before
		/// "xml", and both tests are case-sensitive. If neither matches, no parser is set and
		/// ParseResponse returns null.
		/// </summary>
		public ErrorResponseParser(string contentType, HttpRequestConfig optionConfig)
		{
			if (!StringUtil.IsNullOrEmpty(contentType))
			{
				string[] vals = StringUtil.SplitNonEmpty(contentType, true, ";");
				string ds = null;
				for (int i = 0; i < vals.Length; i++)
				{
					if (vals[i].StartsWith("charset", StringComparison.Ordinal))
					{
						String[] s = StringUtil.SplitNonEmpty(vals[i], true, "=");
						if (s.Length == 2)
						{
							ds = s[1];
						}
					}
				}

				if (!StringUtil.IsNullOrEmpty(ds))
				{
					charset = ds;
				}

				if (contentType.IndexOf("json", StringComparison.Ordinal) > -1)
				{
					jsonParser = new JsonReader2();
					jsonParser.SetBuildDom(true);
					jsonParser.Config("CacheContent=False");
					jsonParser.Config("Charset=" + charset);
				}
				else if (contentType.IndexOf("xml", StringComparison.Ordinal) > -1)
				{
					xmlParser = new XmlNavigator2();
					xmlParser.SetBuildDom(true);
					xmlParser.SetConfig("CacheContent=False");
					xmlParser.SetConfig("Charset=" + charset);
				}
			}

			LoadOptions(optionConfig);
		}

		public string GetErrorText()
		{
			return dumpBuf.ToString();
		}

		/// <summary>
		/// Decodes the bytes with the chosen charset, parses them, then runs the rule and path
		/// walks. Any exception, or a content type with no parser, yields null.
		/// </summary>
		public ValidationException ParseResponse(byte[] buffc)
		{
			try
			{
				string dataAsString = (StringUtil.GetString(buffc, charset));
				if (jsonParser != null)
				{
					jsonParser.Parse((dataAsString));
				}
				else if (xmlParser != null)
				{
					xmlParser.Parse((dataAsString));
				}
				else
				{
					return null;
				}

				return GetErrorCode();
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Maps five HTTP status codes to fixed errors; any other code returns null.
		/// </summary>
		public ValidationException GetStatusError(int httpErrorCode)
		{
			ValidationException error = null;
			if (httpErrorCode == 429)
			{
				error = new ValidationException("429", "Too many requests");
			}
			else if (httpErrorCode == 502)
			{
				error = new ValidationException("502", "Bad Gateway");
			}
			else if (httpErrorCode == 503)
			{
				error = new ValidationException("503", "Service Unavailable");
			}
			else if (httpErrorCode == 504)
			{
				error = new ValidationException("504", "Gateway Timeout");
			}
			else if (httpErrorCode == 524)
			{
				error = new ValidationException("524", "A Timeout Occurred");
			}

			return error;
		}

		private ValidationException GetErrorCode()
		{
			if (jsonParser != null)
			{
				return ParseJsonError();
			}

			if (xmlParser != null)
			{
				return ParseXmlError();
			}

			return null;
		}

		/// <summary>
		/// Returns the first rule, in list order, whose path exists and whose value matches.
		/// "CONTAINS" (compared without case) means substring match, and any other operator means
		/// exact equality. The text buffer is then built whether or not a rule matched.
		/// </summary>
		private ValidationException ParseJsonError()
		{
			ValidationException error = null;
			for (int i = 0; i < ErrorRules.Size(); i++)
			{
				ValidationException err = ErrorRules.Get(i);
				if (jsonParser.HasPath(err.GetValue()))
				{
					jsonParser.MoveTo(err.GetValue());
					String tagValue = StringUtil.UnquoteToken(jsonParser.GetValue(), true);
					if (StringUtil.EqualsIgnoreCase(err.GetOperator(), "CONTAINS"))
					{
						if (!tagValue.Contains(err.GetSubject()))
						{
							continue;
						}

						error = err;
						break;
					}

					if (tagValue.Equals(err.GetSubject()))
					{
						error = err;
						break;
					}
				}
			}

			for (int i = 0; i < PlatformErrorPaths.Size(); i++)
			{
				String xpath = PlatformErrorPaths.Get(i);
				if (jsonParser.HasPath(xpath))
				{
					jsonParser.MoveTo(xpath);
					// No text is taken for value type 5, so such a node adds nothing to the
					// buffer.
					String boxedData = jsonParser.GetValueType() == 5 ? null : StringUtil.UnquoteToken(jsonParser.GetValue(), true);
					if (!StringUtil.IsNullOrEmpty(boxedData))
					{
						// Each code found is put at the front, so if paths A then B give E1 then
						// E2, the buffer starts "[E2] [E1] ". leadingText ends up holding the last
						// one found.
						if (dumpBuf.Length > 0)
						{
							dumpBuf.Insert(0, "[" + boxedData + "] ");
						}
						else
						{
							dumpBuf.Append("[" + boxedData + "] ");
						}

						leadingText = boxedData;
					}
				}
			}

			for (int i = 0; i < ErrorMessagePaths.Size(); i++)
			{
				String xpath = ErrorMessagePaths.Get(i);
				if (jsonParser.HasPath(xpath))
				{
					jsonParser.MoveTo(xpath);
					String res = StringUtil.UnquoteToken(jsonParser.GetValue(), true);
					// An empty value means a container node, so text is pulled from its children:
					// the first non-empty leaf, or all leaves when SetCollectAll(true) was called.
					if (StringUtil.IsNullOrEmpty(res))
					{
						res = useFullElementPath ? getFullNodeContent(jsonParser) : getNodeContent(jsonParser);
					}

					if ((!StringUtil.IsNullOrEmpty(res) && !SeenMessages.Contains(res)))
					{
						// A full stop and space are added unless the message already ends with
						// ".", so messages read as sentences when joined.
						dumpBuf.Append(res + (res.EndsWith(".") ? " " : ". "));
						SeenMessages.Add(res);
					}
				}
			}

			return error;
		}

		/// <summary>
		/// Depth-first search over 1-based child paths "path/[i]" for the first non-empty leaf
		/// value. The reader is moved back to the starting path before returning, so the caller's
		/// position is kept.
		/// </summary>
		private static string getNodeContent(JsonReader2 jsonParser)
		{
			String ans = null;
			String path = jsonParser.GetCurrentPath();
			for (int i = 0; i < jsonParser.GetChildCount(); i++)
			{
				jsonParser.MoveTo(path + "/[" + (i + 1) + "]");
				if (!StringUtil.IsNullOrEmpty(jsonParser.GetValue()))
				{
					ans = jsonParser.GetValue();
				}
				else
				{
					ans = getNodeContent(jsonParser);
				}

				if (!StringUtil.IsNullOrEmpty(ans))
				{
					break;
				}
			}

			jsonParser.MoveTo(path);
			return ans;
		}

		/// <summary>
		/// Collects every leaf value below the current node, each followed by a space, in document
		/// order, and restores the reader position at the end.
		/// </summary>
		private static string getFullNodeContent(JsonReader2 jsonParser)
		{
			TextBuilder buff = new TextBuilder();
			String path = jsonParser.GetCurrentPath();
			int count = jsonParser.GetChildCount();
			for (int i = 0; i < count; i++)
			{
				jsonParser.MoveTo(path + "/[" + (i + 1) + "]");
				if (!StringUtil.IsNullOrEmpty(jsonParser.GetValue()))
				{
					buff.Append(jsonParser.GetValue()).Append(" ");
				}
				else
				{
					buff.Append(getFullNodeContent(jsonParser));
				}
			}

			jsonParser.MoveTo(path);
			return buff.ToString();
		}

		private ValidationException ParseXmlError()
		{
			ValidationException error = null;
			for (int i = 0; i < ErrorRules.Size(); i++)
			{
				ValidationException err = ErrorRules.Get(i);
				if (xmlParser.HasPath(err.GetValue()))
				{
					xmlParser.MoveTo(err.GetValue());
					String tagValue = StringUtil.UnquoteToken(xmlParser.GetText(), true);
					if (StringUtil.EqualsIgnoreCase(err.GetOperator(), "CONTAINS"))
					{
						if (!tagValue.Contains(err.GetSubject()))
						{
							continue;
						}

						error = err;
						break;
					}

					if (tagValue.Equals(err.GetSubject()))
					{
						error = err;
						break;
					}
				}
			}

			for (int i = 0; i < PlatformErrorPaths.Size(); i++)
			{
				String xpath = PlatformErrorPaths.Get(i);
				String xp = xpath;
				String staggedPath = null;
				// A path with '@' before its last character names an attribute:
				// "/error/detail@code" reads attribute "code" of "/error/detail". A trailing '@'
				// leaves the whole string as the element path.
				if (xpath.IndexOf('@') > -1 && xpath.IndexOf('@') < xpath.Length - 1)
				{
					xp = StringHelper.Substring(xpath, 0, xpath.IndexOf('@'));
					staggedPath = StringHelper.Substring(xpath, (xpath.IndexOf('@') + 1));
				}

				if (xmlParser.HasPath(xp))
				{
					xmlParser.MoveTo(xp);
					var boxedData = "";
					if (staggedPath != null)
					{
						boxedData = StringUtil.XmlDecode(xmlParser.GetAttribute(staggedPath));
					}
					else
					{
						boxedData = StringUtil.XmlDecode(xmlParser.GetText());
					}

					if (!StringUtil.IsNullOrEmpty(boxedData))
					{
						if (dumpBuf.Length > 0)
						{
							dumpBuf.Insert(0, "[" + boxedData + "] ");
						}
						else
						{
							dumpBuf.Append("[" + boxedData + "] ");
						}

						leadingText = boxedData;
					}
				}
			}

			for (int i = 0; i < ErrorMessagePaths.Size(); i++)
			{
				String xpath = ErrorMessagePaths.Get(i);
				// The full path, '@' included, must exist before the element part is checked and
				// read.
				if (xmlParser.HasPath(xpath))
				{
					String xp = xpath;
					String staggedPath = null;
					if (xpath.IndexOf('@') > -1 && xpath.IndexOf('@') < xpath.Length - 1)
					{
						xp = StringHelper.Substring(xpath, 0, xpath.IndexOf('@'));
						staggedPath = StringHelper.Substring(xpath, (xpath.IndexOf('@') + 1));
					}

					if (xmlParser.HasPath(xp))
					{
						xmlParser.MoveTo(xp);
						var res = "";
						if (staggedPath != null)
						{
							res = StringUtil.XmlDecode(xmlParser.GetAttribute(staggedPath));
						}
						else
						{
							res = StringUtil.XmlDecode(xmlParser.GetText());
						}

						if ((!StringUtil.IsNullOrEmpty(res) && !SeenMessages.Contains(res)))
						{
							dumpBuf.Append(res + (res.EndsWith(".") ? " " : ". "));
							SeenMessages.Add(res);
						}
					}
				}
			}

			return error;
		}

		/// <summary>
		/// The three lists come straight from the config; the walks above index into them with no
		/// null checks.
		/// </summary>
		private void LoadOptions(HttpRequestConfig optionConfig)
		{
			PlatformErrorPaths = optionConfig.GetErrorCodePaths();
			ErrorMessagePaths = optionConfig.GetErrorMessagePaths();
			ErrorRules = optionConfig.GetErrorRetryRules();
		}

		public void SetCollectAll(bool useFullElementPath)
		{
			this.useFullElementPath = useFullElementPath;
		}

		protected internal static readonly string DefaultErrorCode = "500";
	}

	/// <summary>
	/// Collects the body bytes passed to OnDataReceived while a runner executes, then hands them
	/// back as text or bytes. Every other event is ignored.
	/// </summary>
	internal class ResponseHandler : ResponseBase, IHttpEventSink
	{
		protected internal MirorelException Failure;

		/// <summary>
		/// Accumulates across requests until Reset is called.
		/// </summary>
		protected internal ByteBuffer Buffer = new ByteBuffer();

		public ResponseHandler()
		{
		}

		public string SendRequest(HttpRequestRunner doc, string url)
		{
			return SendRequestWithBody(doc, url, null);
		}

		/// <summary>
		/// The handler is registered only while Execute runs, so data events from later use of the
		/// runner do not reach this buffer.
		/// </summary>
		public string SendRequestWithBody(HttpRequestRunner doc, string url, string encoding)
		{
			doc.SetEventListener(this);
			doc.Execute(url);
			doc.SetEventListener(null);
			return GetOrSetText(encoding);
		}

		public byte[] SendRequestForBytes(HttpRequestRunner doc, string url)
		{
			doc.SetEventListener(this);
			doc.Execute(url);
			doc.SetEventListener(null);
			return GetBytes();
		}

		public string Post(HttpRequestRunner doc)
		{
			return SendRequestWithBody(doc, "POST", null);
		}

		public string PostWithBody(HttpRequestRunner doc, string encoding)
		{
			return SendRequestWithBody(doc, "POST", encoding);
		}

		public string Get(HttpRequestRunner doc)
		{
			return SendRequestWithBody(doc, "GET", null);
		}

		public string GetWithBody(HttpRequestRunner doc, string encoding)
		{
			return SendRequestWithBody(doc, "GET", encoding);
		}

		public void Reset()
		{
			Buffer.Reset();
		}

		public string GetText()
		{
			return GetOrSetText(null);
		}

		/// <summary>
		/// With no encoding the buffer's TakeLastChar result is returned. Otherwise the given
		/// encoding is set on the buffer before it is decoded.
		/// </summary>
		public string GetOrSetText(string encoding)
		{
			if (StringUtil.IsNullOrEmpty(encoding))
				return Buffer.TakeLastChar();

			Buffer.SetEncoding(encoding);
			return Buffer.GetString2();
		}

		public byte[] GetBytes()
		{
			return Buffer.ToArray();
		}

		public void OnStatusReceived(int lv, string msg)
		{
		}

		public void OnConnectionLog(string file, int size, string res)
		{
		}

		public void OnSending(int msgId, string buff)
		{
		}

		public void OnRequestComplete(int index)
		{
		}

		public void OnErrorStatus(int msgId, string buff)
		{
		}

		public void OnHeaderReceived(string file, string mime)
		{
		}

		public void OnAuthLog(int lv, string msg, string spy)
		{
		}

		public void OnRedirect(string name, bool[] mime)
		{
		}

		public void OnCookieSet(string file, string date, string size, string time, string linkToFile, bool dir)
		{
		}

		public void OnContentReceived(byte[] bytes, string filename, string name, string mime, bool[] _in)
		{
		}

		public void OnMessage(string reason)
		{
		}

		public void OnRequestStarted(int found)
		{
		}

		public void OnResponseStatus(string path, int size, string outfile)
		{
		}

		/// <summary>
		/// Only events with code 1 are buffered. After the first append failure the exception is
		/// kept in Failure and later data is ignored.
		/// </summary>
		public virtual void OnDataReceived(int errCode, long byteRead, int offset, byte[] data)
		{
			if (errCode == 1 && Failure == null)
			{
				try
				{
					Buffer.Append(data);
				}
				catch (MirorelException e)
				{
					Failure = e;
				}
			}
		}
	}

	/// <summary>
	/// String keys for HTTP request options. Most are lowercase, but some keys are mixed case and
	/// are used exactly as written.
	/// </summary>
	internal class HttpOptionNames
	{
		/* http object define */
		public const string ConnectionPoolKey = "connectionpoolkey";

		public const string UrlOption = "url";

		public const string UserOption = "user";

		public const string PasswordOption = "password";

		public const string AuthSchemeOption = "authscheme";

		public const string CharsetOption = "charset";

		public const string UseHttpKeepAlive = "usehttpkeepalive";

		public const string HidingRequest = "hidingrequest";

		public const string HidingResponse = "hidingreponse";

		public const string RetryOnCommonError = "retryoncommonerror";

		public const string EncodingSensitivePostData = "encodingsensitivepostdata";

		public const string TransferDataLimit = "TransferDataLimit";

		public const string LocalFile = "localfile";

		public const string AttachFile = "attachfile";

		public const string KerberosSpnOption = "kerberosspn";

		public const string KerberosRealmOption = "kerberosrealm";

		public const string KerberosKdcOption = "kerberoskdc";

		public const string KerberosToken = "kerberostoken";

		public const string KerberosKeytabFile = "kerberosKeytabFile";

		public const string EncoderRequestData = "encoderrequestdata";

		public const string HeaderName = "header:name";

		public const string HeaderValue = "header:value";

		/* errorCode option */
		public const string ErrorMessageEncoding = "errormessageencoding";

		public const string ErrorCodePath = "errorcodepath";

		public const string ErrorMessagePath = "errormessagepath";

		public const string PlatformErrors = "platformerrors";

		// retry option
		public const string RetryStatusCodes = "retrystatuscodes";

		public const string ErrorRetryPath = "errorretrypath";

		public const string ErrorRetryValue = "errorretryvalue";

		public const string RetryMatch = "retrymatch";

		public const string ErrorMaxReqRetries = "errormaxreqretries";

		public const string ErrorRetryWaitTime = "errorretrywaittime";

		public const string HttpTestFile = "__httptestfile";

		public const string GenHttpTestFile = "__genhttptestfile";

		public const string GenHttpTestFileParams = "__genhttptestfileparams";

		/* filetag option */
		public const string RecordToFile = "recordtofile";

		/* filetag option for security */
		public const string UseInternalSecurityApi = "UseInternalSecurityAPI";

		public const string UseManagedSecurityApi = "UseManagedSecurityAPI";

		public const string UsePlatformHttp = "UsePlatformHTTP";

		public const string SslEnabledProtocols = "SSLEnabledProtocols";

		public const string PreAuthenticate = "PreAuthenticate";

		public const string PostDataAfterNegotiate = "PostDataAfterNegotiate";

		public const string Referer = "referer";

		public const string Accept = "accept";

		public const string ContentTypeOption = "contenttype";

		public const string AuthenticationOption = "authentication";

		public const string FollowRedirectsOption = "followredirects";

		public const string HttpVersionOption = "httpverions";

		public const string ContentEncoding = "contentencoding";

		public const string IfModifiedSinceOption = "ifmodifiedsince";

		public const string HttpInBufferSize = "HttpInBufferSize";

		internal static char[] Delimiters;

		public HttpOptionNames()
		{
		}
	}
}
