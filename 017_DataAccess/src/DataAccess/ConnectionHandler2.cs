using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace DataAccess
{
	internal class ConnectionHandler2 : DataChannelBase
	{
		private static bool DefaultSecure;
		internal static string[] Keywords;
		protected internal BufferReader Options;
		protected internal int Counter;
		protected internal long StartTicks;
		protected internal bool IsActive4;
		protected internal int PollInterval;
		protected internal int Threshold;
		protected internal long LastCheckTicks;
		protected internal Thread WorkerThread;
		private ItemList threadStack;
		protected internal bool StopRequested;
		private bool keepAlive;
		private bool connected;
		private FileInputStream logFile;
		protected internal ByteBuffer7 Channel;
		private RandomFillWriter.PathOptions settings;
		internal bool IsSecure3;
		internal bool IsCompressed;
		internal string Host;
		internal string UserName;
		internal string Password;
		internal bool UseSsl;
		internal string DatabaseName;
		internal string RemoteDirectory;
		internal int Port;
		internal bool AllowRedirect;
		internal bool IsVerbose;
		internal bool IgnoreErrors;
		internal bool EnableCache;
		internal bool UseBinaryMode;
		internal bool KeepOpen;
		internal bool ShowProgress;
		internal bool AllowOverwrite;
		internal bool IsRecursive;
		internal int RetryCount2;
		internal bool IsAsync;
		internal string SourcePath;
		internal string TargetPath;
		internal bool IsReadOnly;
		internal bool UseProxy;
		internal bool PreserveTimestamps;
		internal bool ShouldLog;
		internal bool IsEncrypted;
		internal string ContentType;
		internal bool EnableRetry;
		internal bool ForceOverwrite;
		internal bool SkipExisting;
		internal bool IsVerified;
		internal bool NotifyOnComplete;
		internal bool ShowHidden;
		internal string Label;
		internal string Comment3;
		internal bool IsDirty;
		internal string Tag4;

		internal ConnectionHandler2(object a) : base(a)
		{
			this.Options = null;
			Counter = 0;
			StartTicks = 0L;
			IsActive4 = false;
			PollInterval = 1000;
			Threshold = 0;
			LastCheckTicks = 0L;
			WorkerThread = null;
			threadStack = new ItemList();
			StopRequested = false;
			keepAlive = true;
			settings.IsEnabled = false;
			connected = true;
			settings.Location = ResponseParser.DecodeStringAlternate(2, 333513040, 'A');
			logFile = null;
			Channel = null;
			settings.Alias = ResponseParser.DecodeStringAlternate(4, 333513046, 'ù');
			settings.Label = ResponseParser.DecodeStringAlternate(4, 333513046, 'I');
			try
			{
				try
				{
					// The secure flag starts enabled when GetSyncContext returns a context; if
					// that call throws, DefaultSecure is used instead. The return skips the
					// fallback.
					OnSecureChanged(BufferedStreamWrapper.GetSyncContext(971, 914) != null);
					return;
				}
				catch (Exception)
				{
				}
				OnSecureChanged(DefaultSecure);
			}
			catch (AppException)
			{
			}
		}

		protected internal void SetKeepAlive(bool a)
		{
			keepAlive = a;
		}

		protected internal bool GetKeepAlive()
		{
			return keepAlive;
		}

		protected internal void SetStopRequested(bool a)
		{
			StopRequested = a;
		}

		protected internal bool GetStopRequested()
		{
			return StopRequested;
		}

		internal void PumpWorker()
		{
			if (keepAlive)
			{
				SwapWorkerThread(NetworkUtilities.GetCurrentThread());
			}
		}

		internal Thread GetWorkerThread()
		{
			return WorkerThread;
		}

		/// <summary>
		/// The thread being replaced is pushed onto threadStack so that StopThreads can restore it
		/// later; setting the same thread again pushes nothing.
		/// </summary>
		internal void SwapWorkerThread(Thread a)
		{
			if (WorkerThread != a)
			{
				threadStack.AppendItem(WorkerThread);
				WorkerThread = a;
			}
		}

		/// <summary>
		/// Pops the most recently replaced thread back into WorkerThread, or clears it when the
		/// stack is empty.
		/// </summary>
		internal void StopThreads()
		{
			if (threadStack.CountItems() > 0)
			{
				WorkerThread = (Thread)threadStack.GetItem(threadStack.CountItems() - 1);
				threadStack.RemoveIndex(threadStack.CountItems() - 1);
			}
			else
			{
				WorkerThread = null;
			}
		}

		public string GetStatusText()
		{
			return settings.Alias;
		}

		public void SetStatusText(string a)
		{
			settings.Alias = a;
		}

		public string GetStatusDetail()
		{
			return settings.Label;
		}

		public void SetStatusDetail(string a)
		{
			settings.Label = a;
		}

		/// <summary>
		/// Each keyword reads its setting when the query has no separator and otherwise writes it,
		/// returning the same fixed reply. Unknown keywords go to the base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser a)
		{
			object result;
			if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(12, 1, 675273933)))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(GetActive(), 'Š', 291);
				}
				else
				{
					SetActive(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991541580, 'o', 2)))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(GetKeepAlive(), 'Ǽ', 447);
				}
				else
				{
					SetKeepAlive(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('Ë', 3, 1485111998, typeof(QueryParser))))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(GetStopRequested(), 'Ε', 982);
				}
				else
				{
					SetStopRequested(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079389725, 4, 6, 3L)))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(PollInterval == 1, '˅', 646);
				}
				else
				{
					// This keyword is a boolean view of PollInterval: true sets 1 ms and false
					// sets 1000 ms, and reading it reports whether the interval is 1.
					PollInterval = a.ValidateTokens() ? 1 : 1000;
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991541589, 'Ý', 5)))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(SupportsSecure(), '͙', 794);
				}
				else
				{
					OnSecureChanged(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(StringResolver.DecodeString(6L, null, 994150536, 7)))
			{
				if (a.HasNoSeparator())
				{
					result = GetStatusMessage();
				}
				else
				{
					SetStatusMessage(a.GetSourceValue());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079389749, 0, 6, 3L)))
			{
				if (a.HasNoSeparator())
				{
					if (Channel == null)
						result = ResponseParser.DecodeStringAlternate(7, 333513045, 'j');
					else
						result = StringDecoder.DecodeDefault(Channel.ToArray());
				}
				else
				{
					// Only the one matching value, compared case-insensitively, creates a fresh
					// capture buffer; any other value discards it.
					if (StringDecoder.EqualsIgnoreCase(a.GetSourceText(), ResponseParser.DecodeStringAlternate(7, 333519855, '¦')))
						Channel = new ByteBuffer7();
					else
						Channel = null;
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('6', 5, 1485111980, typeof(NativeApi.SetValueDelegate))))
			{
				if (a.HasNoSeparator())
				{
					result = SubExpressionWrapper.ToText<object>(IsConnected4(), 'ϓ', 912);
				}
				else
				{
					SetConnected(a.ValidateTokens());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079389730, 18, 6, 1L)))
			{
				if (a.HasNoSeparator())
				{
					result = GetStatusText();
				}
				else
				{
					SetStatusText(a.GetSourceValue());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333540013, 'ë')))
			{
				if (a.HasNoSeparator())
				{
					result = GetStatusDetail();
				}
				else
				{
					SetStatusDetail(a.GetSourceValue());
					result = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
				}
			}
			else
			{
				result = base.ReadValue(a);
			}
			return result as string;
		}

		public virtual void SetActive(bool a)
		{
			IsActive4 = a;
		}

		public virtual bool GetActive()
		{
			return IsActive4;
		}

		public void SetStatusMessage(string a)
		{
			settings.Location = a;
		}

		public string GetStatusMessage()
		{
			return settings.Location;
		}

		public virtual void SetCounter(int a)
		{
			lock (Payload)
			{
				// The counter is capped at 2147483 so that Counter * PollInterval, which is at
				// most 2147483 * 1000, stays within int range in ScheduleCheck.
				if (a > 2147483)
					a = 2147483;
				Counter = a;
				// Called while Payload is locked, presumably to wake any thread waiting on it.
				NetworkUtilities.DisposeObject(Payload);
			}
		}

		public int GetCounter()
		{
			return Counter;
		}

		public void SetThreshold(int a)
		{
			Threshold = a;
			this.UpdateLastCheck();
		}

		public int GetThreshold()
		{
			return Threshold;
		}

		public bool IsConnected4()
		{
			return connected;
		}

		public void SetConnected(bool a)
		{
			connected = a;
		}

		internal void Shutdown()
		{
			lock (Payload)
			{
				if (StopRequested)
				{
					this.PumpWorker();
				}
				this.UpdateStartTicks();
				PendingError = null;
			}
		}

		internal virtual void UpdateStartTicks()
		{
			this.UpdateLastCheck();
			// A zero Counter means no deadline, and StartTicks stays 0 so ScheduleCheck falls back
			// to its fixed 100 ms.
			StartTicks = Counter == 0 ? 0L : TimeHelper.GetUnixTimeMilliseconds();
		}

		internal virtual void UpdateLastCheck()
		{
			// A zero Threshold leaves LastCheckTicks at 0, so the last-check time is not tracked.
			LastCheckTicks = Threshold == 0 ? 0L : TimeHelper.GetUnixTimeMilliseconds();
		}

		public virtual void Refresh()
		{
			this.FlushPending();
		}

		internal virtual void FlushPending()
		{
			lock (Payload)
			{
				this.ReportException(new AppException(301, TDS.Core.TDS_Token.DecodeCachedString(typeof(HashDigest), 8, 1094123763)));
				NetworkUtilities.DisposeObject(Payload);
			}
		}

		/// <summary>
		/// Builds a type name from the runtime version and reads a static property of that type;
		/// null is returned when either the type or the property is missing.
		/// </summary>
		private object GetDefaultSettings()
		{
			Version version = KeyVersionLoader.GetRuntimeVersion('Į', 361);
			object[] parts = new object[5];
			parts[0] = MelmeTro.Formatters.toitalic.DecodeString(991534299, 'B', 2);
			parts[1] = EvdeFen.Sql.TransformEventArgs.FormatVersionPart<Version>(version, 'ʀ', '˶');
			parts[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(GroupedValuesResultSet), 7, 1094158633);
			parts[3] = ArchiveResourceLoader.FormatVersionPart<Version>(version, 393, 447);
			parts[4] = ResponseParser.DecodeStringAlternate(6, 333540696, 'ø');
			string typeName = ArrayJoiner.JoinValues(parts, 'n', '\u0004');
			Type type = MelmeTro.Formatters.toutc.GetTypeByName<string>(typeName, 'ś', 275) as Type;
			if (type == null)
				return null;
			PropertyInfo property = MelmeTro.Formatters.rsubstring.GetStaticProperty<string, Type>(type, MelmeTro.Formatters.toitalic.DecodeString(991552915, '\u0004', 6), '¯', 'Ò') as PropertyInfo;
			if (property == null)
				return null;
			return property.GetValue(null, null);
		}

		private object TryGetDefaultSettings()
		{
			object a;
			try
			{
				a = this.GetDefaultSettings();
			}
			catch
			{
				a = null;
			}
			return a;
		}

		public override void OnDisposing(bool a)
		{
			// Pending work is flushed only for an explicit dispose, and only once.
			if (a && !IsDisposed)
			{
				this.FlushPending();
			}
		}

		public override void OnSecureChanged(bool a)
		{
			lock (Payload)
			{
				// Enabling takes effect only when no default settings object can be found; any
				// reflection failure counts as not found.
				settings.IsEnabled = a;
				if (a)
				{
					settings.IsEnabled = this.TryGetDefaultSettings() == null;
				}
			}
		}

		public override bool SupportsSecure()
		{
			return settings.IsEnabled;
		}

		public virtual void Tick(int a)
		{
			this.UpdateLastCheck();
			// While the handler is inactive, an armed start time is restarted on every tick.
			if (!IsActive4 && StartTicks != 0L)
			{
				this.UpdateStartTicks();
			}
		}

		public void Poll()
		{
			this.WaitForDelay(50);
		}

		internal void ScheduleCheck()
		{
			// When StartTicks is 0 the wait is a fixed 100 ms; otherwise it is the time left until
			// StartTicks + Counter * PollInterval, e.g. start 10000, Counter 3, PollInterval 1000,
			// now 12500 gives 500. Once that moment has passed the value goes negative and
			// WaitForDelay throws.
			int a = StartTicks == 0L ? 100 : (int)(StartTicks + Counter * PollInterval - TimeHelper.GetUnixTimeMilliseconds());
			this.WaitForDelay(a);
		}

		internal virtual void WaitForDelay(int a)
		{
			lock (Payload)
			{
				// A negative delay is rejected with error 201 rather than being treated as zero.
				if (a < 0)
				{
					throw new AppException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(Message2), 6, 1094166364));
				}
				this.ThrowPendingError();
				// Messages are pumped only when the secure flag is set and a message loop is
				// running, so waits on a UI thread keep handling messages.
				if (settings.IsEnabled && BufferEncoder.IsMessageLoopActive('\u008D', 209))
				{
					RasException.PumpMessages('Ϧ', 984);
				}
				if (a > 0)
				{
					// A single wait is capped at 20 ms, so a request of 500 returns after about 20
					// ms and callers must loop; pending errors are checked both before and after
					// the wait.
					NetworkUtilities.ApplySetting(Payload, a > 20 ? 20 : a);
				}
				this.ThrowPendingError();
			}
		}

		internal void OpenLog()
		{
			// Any earlier log is closed first, so at most one file stays open; an empty location
			// only closes the log.
			this.CloseLog();
			if (execmodel.ExistsExecutor.GetLength<string>(settings.Location, 'à', 'Ô') > 0)
			{
				try
				{
					logFile = new FileInputStream(settings.Location, true, FileShare.ReadWrite);
				}
				catch (IOException)
				{
					throw new AppException(303, ResponseParser.DecodeStringFromTable(8, 851946399, '\u000F'));
				}
			}
			if (Channel != null)
			{
				// Reopening the log also trims the capture buffer.
				Channel.Trim();
			}
		}

		internal void CloseLog()
		{
			if (logFile == null)
				return;
			try
			{
				try
				{
					logFile.Close();
				}
				catch (IOException)
				{
				}
			}
			finally
			{
				// The field is cleared even when Close throws, so a failed close never leaves a
				// stale handle behind.
				logFile = null;
			}
		}

		internal void WriteBytes(byte[] a)
		{
			if (logFile != null)
			{
				try
				{
					// Every write goes to the log file first and then to the capture buffer, so
					// both receive the same bytes.
					logFile.Write(a);
				}
				catch (IOException)
				{
					throw new AppException(304, ResponseParser.DecodeStringFromTable(4, 851946419, '¥'));
				}
			}
			if (Channel != null)
			{
				Channel.WriteBuffer(a);
			}
		}

		internal void WriteChunk(int a, byte[] b, int c, int d)
		{
			WriteEntry(a, b, c, d, ResponseParser.DecodeStringAlternate(1, 333513043, 'H'));
		}

		internal void WriteEntry(int a, byte[] b, int c, int d, string e)
		{
			// With neither the log file nor the capture buffer open, nothing is formatted at all.
			if (logFile == null && Channel == null)
				return;
			// An entry with no data bytes and an empty suffix string is skipped.
			if (d <= 0 && execmodel.ExistsExecutor.GetLength<string>(e, '-', '\u0019') <= 0)
				return;
			// Kinds 0 and 1 each write their own leading marker before the data; any other kind
			// writes only the data, the suffix and the trailing marker.
			switch (a)
			{
				case 0:
					this.WriteBytes(StringDecoder.GetBytes(StringResolver.DecodeString(0L, null, 994126693, 2)));
					this.WriteEncoded(StringDecoder.SliceBytes(b, c, d));
					this.WriteEncoded(StringDecoder.EncodeDefault(e));
					this.WriteBytes(StringDecoder.GetBytes(ResponseParser.DecodeStringFromTable(5, 851953293, '\u008E')));
					break;
				case 1:
					this.WriteBytes(StringDecoder.GetBytes(ResponseParser.DecodeStringFromTable(5, 851946345, '£')));
					this.WriteEncoded(StringDecoder.SliceBytes(b, c, d));
					this.WriteEncoded(StringDecoder.EncodeDefault(e));
					this.WriteBytes(StringDecoder.GetBytes(ResponseParser.DecodeStringFromTable(5, 851953293, '\u0097')));
					break;
				default:
					this.WriteEncoded(StringDecoder.SliceBytes(b, c, d));
					this.WriteEncoded(StringDecoder.EncodeDefault(e));
					this.WriteBytes(StringDecoder.GetBytes(ResponseParser.DecodeStringFromTable(5, 851953293, '\u008E')));
					break;
			}
		}

		internal void WriteEncoded(byte[] a)
		{
			// A one-byte buffer is reused so that each byte passed through unchanged costs no new
			// allocation.
			byte[] single = new byte[1];
			for (int c = 0; c < a.Length; c++)
			{
				char d = (char)a[c];
				// Bytes outside space..'z', other than CR and LF, are written as a prefix plus
				// three octal digits, e.g. 0xC8 (200) becomes digits 3, 1, 0.
				if (d != '\n' && d != '\r' && (d < ' ' || d > 'z'))
				{
					int e = a[c];
					object[] parts = new object[4];
					parts[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueLayout), 4, 1094167587);
					parts[1] = e >> 6 & 7;
					parts[2] = e >> 3 & 7;
					parts[3] = e & 7;
					string f = ArrayJoiner.JoinValues(parts, 'Ͱ', '̚');
					this.WriteBytes(StringDecoder.GetBytes(f));
					continue;
				}
				// These punctuation characters get an escape prefix written in front of them, and
				// then the byte itself is written unchanged.
				if (d == '\\' || d == '$' || d == '"' || d == '{' || d == '}' || d == '[' || d == ']')
				{
					this.WriteBytes(StringDecoder.GetBytes(TDS.Core.TDS_Token.DecodeCachedString(typeof(ForwardEntry), 6, 1094167585)));
				}
				single[0] = a[c];
				this.WriteBytes(single);
			}
		}

		static ConnectionHandler2()
		{
			QueryNormalizer2.RegisterResourceResolver();
			DefaultSecure = true;
			string[] a = new string[3];
			a[0] = ReturnValueCommand.DecodeTableEntry(1079389782, 26, 2, 10L);
			a[1] = MelmeTro.core.ConnectionOption.DecodeString(12, 1116041428, 5);
			a[2] = ReturnValueCommand.DecodeTableEntry(1079389789, 17, 0, 1L);
			Keywords = a;
		}
	}
}
