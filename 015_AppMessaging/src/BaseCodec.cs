/*
 * Holds the runtime settings used around a codec's I/O: timeouts, a stack of master threads, GUI
 * and event flags, thread culture names, and a recorder. Configuration keys reach these fields
 * through GetContentText, which hands unknown keys to the base class. BeginOperation restarts the
 * timers and clears pendingError. OnActivity then restarts them on traffic, while WaitForTimeout
 * and UpdateConnections wait on syncRoot in slices of at most 20 until time runs out. Recording
 * writes expect and send script lines to a file, an in-memory buffer, or both, once OpenRecording
 * has prepared them.
 */
using System;
using System.Threading;

namespace App.Messaging
{
	internal class BaseCodec : AuthenticatorSettings
	{
		internal const int RecordReceived = 0;

		internal const int RecordSent = 1;

		internal const int RecordInfo = 2;

		internal const int LevelNone = 0;

		internal const int LevelInfo = 1;

		internal const int LevelVerbose = 2;

		/// <summary>
		/// Fallback for guiAvailable, used when reading SynchronizationContext.Current throws in
		/// the constructor.
		/// </summary>
		private static bool defaultGuiAvailable = true;

		protected internal MessageBuffer messageBuffer;

		/// <summary>
		/// Overall timeout, counted in timeoutUnit steps; 0 disables it, and WaitForTimeout then
		/// passes 100 per call.
		/// </summary>
		protected internal int timeout;

		/// <summary>
		/// Clock reading when the overall timeout was last started, or 0 when timeout is 0.
		/// </summary>
		protected internal long timeoutStart;

		/// <summary>
		/// When true, OnActivity does not restart the overall timeout, so it runs only from
		/// BeginOperation.
		/// </summary>
		protected internal bool absoluteTimeout;

		protected internal int idleTimeout;

		/// <summary>
		/// Start of the idle period, or 0 when idleTimeout is 0; ResetIdleTimer restarts it on
		/// every activity.
		/// </summary>
		protected internal long idleStart;

		protected internal Thread masterThread;

		/// <summary>
		/// Earlier master threads saved by SetMasterThread and restored last-in, first-out by
		/// GetParseFlags.
		/// </summary>
		private ObjectList threadStack = new ObjectList();

		protected internal bool synchronizeEvents;

		private bool useMasterThread = true;

		private bool guiAvailable;

		private bool useCustomEventQueue = true;

		private string recordFile = "";

		private FileOutputStream recordStream;

		/// <summary>
		/// In-memory copy of recorded data; null unless RecordToString has been set to "on".
		/// </summary>
		protected internal ByteBuffer4 recordBuffer;

		private string threadCulture = "";

		private string threadUICulture = "";

		/// <summary>
		/// Multiplier for timeout in WaitForTimeout: 1000 by default, 1 after TimeoutInMilliseconds
		/// is set to true.
		/// </summary>
		protected internal int timeoutUnit = 1000;

		/// <summary>
		/// Labels indexed by RecordReceived, RecordSent and RecordInfo.
		/// </summary>
		internal static string[] RecordLabels = new string[3] { "CLIENT", "SERVER", "INFO" };

		/// <summary>
		/// Sets guiAvailable from whether the calling thread has a SynchronizationContext. If that
		/// check throws, the inner catch falls through to defaultGuiAvailable, and the outer catch
		/// swallows a CodedException from either call.
		/// </summary>
		internal BaseCodec(object owner)
			: base(owner)
		{
			try
			{
				try
				{
					SetGuiAvailable(SynchronizationContext.Current != null);
					return;
				}
				catch (Exception)
				{
				}
				SetGuiAvailable(defaultGuiAvailable);
			}
			catch (CodedException)
			{
			}
		}

		protected internal void SetPendingComma(bool value)
		{
			useMasterThread = value;
		}

		protected internal bool GetEncryptionAlgorithmName()
		{
			return useMasterThread;
		}

		protected internal void SetCacheContent(bool value)
		{
			synchronizeEvents = value;
		}

		protected internal bool IsWrapped()
		{
			return synchronizeEvents;
		}

		/// <summary>
		/// Makes the current thread the master thread only when useMasterThread is set;
		/// BeginOperation calls this when synchronizeEvents is on.
		/// </summary>
		internal void GetDecryptedKeyName()
		{
			if (useMasterThread)
			{
				SetMasterThread(Platform.CurrentThread());
			}
		}

		internal Thread ResetState()
		{
			return masterThread;
		}

		/// <summary>
		/// Pushes the previous master thread, even a null one, before replacing it; passing the
		/// thread already in place pushes nothing. Example: with master A, SetMasterThread(B)
		/// leaves stack [A] and master B.
		/// </summary>
		internal void SetMasterThread(Thread thread)
		{
			if (masterThread != thread)
			{
				threadStack.AddElement(masterThread);
				masterThread = thread;
			}
		}

		/// <summary>
		/// Pops the last saved master thread back into place, or sets null when the stack is empty.
		/// Continuing the example, the first call restores A with an empty stack and a second call
		/// sets null.
		/// </summary>
		internal void GetParseFlags()
		{
			if (threadStack.Size() > 0)
			{
				masterThread = (Thread)threadStack.Get(threadStack.Size() - 1);
				threadStack.RemoveElementAt(threadStack.Size() - 1);
			}
			else
			{
				masterThread = null;
			}
		}

		public string GetLevel()
		{
			return threadCulture;
		}

		public void SetRecipientCertPath(string value)
		{
			threadCulture = value;
		}

		public string IsOaepEnabled()
		{
			return threadUICulture;
		}

		public void ReadText(string value)
		{
			threadUICulture = value;
		}

		/// <summary>
		/// A get returns the current value as text, with bools as True or False. A set applies the
		/// value and returns an empty string. Any other key goes to the base class. AbsoluteTimeout
		/// maps to absoluteTimeout through GetHashAlgorithm and SetReusePiSslSession.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest request)
		{
			if (request.Matches("AbsoluteTimeout"))
			{
				if (request.IsGet())
				{
					return GetHashAlgorithm().ToString() ?? "";
				}
				SetReusePiSslSession(request.GetBool());
			}
			else if (request.Matches("UseMasterThread"))
			{
				if (request.IsGet())
				{
					return GetEncryptionAlgorithmName().ToString() ?? "";
				}
				SetPendingComma(request.GetBool());
			}
			else if (request.Matches("SynchronizeEvents"))
			{
				if (request.IsGet())
				{
					return IsWrapped().ToString() ?? "";
				}
				SetCacheContent(request.GetBool());
			}
			else if (request.Matches("TimeoutInMilliseconds"))
			{
				if (request.IsGet())
				{
					// Reports True only while timeoutUnit is 1.
					return (timeoutUnit == 1).ToString() ?? "";
				}
				timeoutUnit = (request.GetBool() ? 1 : 1000);
			}
			else if (request.Matches("GuiAvailable"))
			{
				if (request.IsGet())
				{
					return IsGuiAvailable().ToString() ?? "";
				}
				SetGuiAvailable(request.GetBool());
			}
			else if (request.Matches("RecordToFile"))
			{
				if (request.IsGet())
				{
					return GetPort();
				}
				ReadPcapFile(request.GetString());
			}
			else if (request.Matches("RecordToString"))
			{
				if (request.IsGet())
				{
					if (recordBuffer != null)
					{
						return StringUtil2.ToLatin1String(recordBuffer.ToArray());
					}
					return "";
				}
				// "on", in any letter case, always starts a fresh empty buffer; any other value
				// discards it.
				if (StringUtil2.EqualsIgnoreCase(request.GetRawString(), "on"))
				{
					recordBuffer = new ByteBuffer4();
				}
				else
				{
					recordBuffer = null;
				}
			}
			else if (request.Matches("UseCustomAWTEventQueue"))
			{
				if (request.IsGet())
				{
					return GetContentKeyAlias().ToString() ?? "";
				}
				SetIgnoreExtraChars(request.GetBool());
			}
			else if (request.Matches("ThreadCulture"))
			{
				if (request.IsGet())
				{
					return GetLevel();
				}
				SetRecipientCertPath(request.GetString());
			}
			else
			{
				if (!request.Matches("ThreadUICulture"))
				{
					return base.GetContentText(request);
				}
				if (request.IsGet())
				{
					return IsOaepEnabled();
				}
				ReadText(request.GetString());
			}
			return "";
		}

		public virtual void SetReusePiSslSession(bool value)
		{
			absoluteTimeout = value;
		}

		public virtual bool GetHashAlgorithm()
		{
			return absoluteTimeout;
		}

		public void ReadPcapFile(string path)
		{
			recordFile = path;
		}

		public string GetPort()
		{
			return recordFile;
		}

		/// <summary>
		/// Changes the overall timeout under syncRoot and wakes every thread waiting on it;
		/// timeoutStart is left as it was.
		/// </summary>
		public virtual void OnLock(int value)
		{
			lock (syncRoot)
			{
				timeout = value;
				Platform.PulseAll(syncRoot);
			}
		}

		public int IsFinished()
		{
			return timeout;
		}

		/// <summary>
		/// Changing the idle timeout restarts the idle period at once.
		/// </summary>
		public void ExecuteAction(int value)
		{
			idleTimeout = value;
			ResetIdleTimer();
		}

		public int GetIgnoreExtraChars()
		{
			return idleTimeout;
		}

		public bool GetContentKeyAlias()
		{
			return useCustomEventQueue;
		}

		public void SetIgnoreExtraChars(bool value)
		{
			useCustomEventQueue = value;
		}

		/// <summary>
		/// Under syncRoot, binds the master thread when events are synchronized, restarts both
		/// timers, and clears any error left by the previous operation.
		/// </summary>
		internal void BeginOperation()
		{
			lock (syncRoot)
			{
				if (synchronizeEvents)
				{
					GetDecryptedKeyName();
				}
				ResetTimeout();
				pendingError = null;
			}
		}

		internal virtual void ResetTimeout()
		{
			ResetIdleTimer();
			// A timeout of 0 leaves timeoutStart at 0, which WaitForTimeout and OnActivity read as
			// no running timeout.
			timeoutStart = ((timeout != 0) ? ArrayUtil.CurrentTimeMillis() : 0);
		}

		internal virtual void ResetIdleTimer()
		{
			idleStart = ((idleTimeout != 0) ? ArrayUtil.CurrentTimeMillis() : 0);
		}

		public virtual void ResetSession()
		{
			CloseSocketOverride();
		}

		/// <summary>
		/// Stores a coded 301 error and wakes all waiters on syncRoot, after which
		/// UpdateConnections runs CheckPendingError again.
		/// </summary>
		internal virtual void CloseSocketOverride()
		{
			lock (syncRoot)
			{
				SetPendingError(new CodedException(301, "Interrupted."));
				Platform.PulseAll(syncRoot);
			}
		}

		/// <summary>
		/// Interrupts waiting work only on an explicit dispose that has not already happened.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				CloseSocketOverride();
			}
		}

		public override void SetGuiAvailable(bool value)
		{
			lock (syncRoot)
			{
				guiAvailable = value;
			}
		}

		public override bool IsGuiAvailable()
		{
			return guiAvailable;
		}

		/// <summary>
		/// Each activity restarts the idle timer. When the timeout is not absolute and is running,
		/// the overall timeout slides forward as well.
		/// </summary>
		public virtual void OnActivity(int count)
		{
			ResetIdleTimer();
			if (!absoluteTimeout && timeoutStart != 0L)
			{
				ResetTimeout();
			}
		}

		public void DoEvents()
		{
			UpdateConnections(50);
		}

		/// <summary>
		/// Time left is timeoutStart + timeout * timeoutUnit − now. Example: timeout 5 with unit
		/// 1000, started 3000 ago, gives 2000. Past the deadline the value turns negative, and
		/// UpdateConnections throws 201. With no timeout running, 100 is passed.
		/// </summary>
		internal void WaitForTimeout()
		{
			int wait = ((timeoutStart == 0L) ? 100 : ((int)(timeoutStart + timeout * timeoutUnit - ArrayUtil.CurrentTimeMillis())));
			UpdateConnections(wait);
		}

		/// <summary>
		/// A negative wait throws a 201 timeout before any check. A wait of 0 only checks the
		/// pending error. Longer waits block on syncRoot for at most 20, with the pending error
		/// checked before and after.
		/// </summary>
		internal virtual void UpdateConnections(int wait)
		{
			lock (syncRoot)
			{
				if (wait < 0)
				{
					CodedException ex = new CodedException(201, "Timeout.");

					throw ex;
				}
				base.CheckPendingError();
				if (wait > 0)
				{
					Platform.WaitFor(syncRoot, (wait > 20) ? 20 : wait);
				}
				base.CheckPendingError();
			}
		}

		/// <summary>
		/// Closes any earlier stream, opens recordFile with ReadWrite sharing when a path is set,
		/// and empties the in-memory buffer; an IOException while opening becomes a coded 303
		/// error.
		/// </summary>
		internal void OpenRecording()
		{
			CloseRecording();
			if (recordFile.Length > 0)
			{
				try
				{
					recordStream = new FileOutputStream(recordFile, true, System.IO.FileShare.ReadWrite);
				}
				catch (System.IO.IOException)
				{
					CodedException ex = new CodedException(303, "Error opening file to record.");

					throw ex;
				}
			}
			if (recordBuffer != null)
			{
				recordBuffer.Reset();
			}
		}

		/// <summary>
		/// Close errors are ignored, and the field is cleared in every case.
		/// </summary>
		internal void CloseRecording()
		{
			if (recordStream == null)
			{
				return;
			}
			try
			{
				recordStream.Close();
			}
			catch (System.IO.IOException)
			{
			}
			finally
			{
				recordStream = null;
			}
		}

		/// <summary>
		/// Sends the same bytes to each active sink; a file write failure becomes a coded 304 error
		/// before the buffer is appended.
		/// </summary>
		internal void WriteRecord(byte[] data)
		{
			if (recordStream != null)
			{
				try
				{
					recordStream.Write(data);
				}
				catch (System.IO.IOException)
				{
					CodedException ex = new CodedException(304, "Error writing recorded data to file.");

					throw ex;
				}
			}
			if (recordBuffer != null)
			{
				recordBuffer.Append(data);
			}
		}

		internal void SendRawPdu(int kind, byte[] data)
		{
			Record(kind, data, 0, data.Length);
		}

		internal void Record(int kind, byte[] data, int offset, int length)
		{
			Record(kind, data, offset, length, "");
		}

		/// <summary>
		/// Does nothing without a sink, or when both the data range and text are empty. Received
		/// data becomes an expect -exact line and sent data a send -nonewline line; RecordInfo and
		/// any other kind write nothing. Example: received "OK" gives CRLF, expect -exact "OK",
		/// CRLF.
		/// </summary>
		internal void Record(int kind, byte[] data, int offset, int length, string text)
		{
			if (recordStream == null && recordBuffer == null || (length <= 0 && text.Length <= 0))
			{
				return;
			}
			switch (kind)
			{
			case 0:
				WriteRecord(StringUtil2.GetAsciiBytes("\r\nexpect -exact \""));
				WriteEscaped(StringUtil2.CopyOfRange(data, offset, length));
				WriteEscaped(StringUtil2.GetLatin1Bytes(text));
				WriteRecord(StringUtil2.GetAsciiBytes("\"\r\n"));
				break;
			case 1:
				WriteRecord(StringUtil2.GetAsciiBytes("\r\nsend -nonewline \""));
				WriteEscaped(StringUtil2.CopyOfRange(data, offset, length));
				WriteEscaped(StringUtil2.GetLatin1Bytes(text));
				WriteRecord(StringUtil2.GetAsciiBytes("\"\r\n"));
				break;
			}
		}

		/// <summary>
		/// Escapes one byte at a time for a quoted script string. CR and LF pass through unchanged.
		/// Other bytes below space or above 'z' become a backslash and three octal digits.
		/// Backslash, $, double quote and square brackets get a backslash prefix. Example: byte 27
		/// gives \033 and byte 200 gives \310.
		/// </summary>
		internal void WriteEscaped(byte[] data)
		{
			byte[] array = new byte[1];
			for (int i = 0; i < data.Length; i++)
			{
				char c = (char)data[i];
				switch (c)
				{
				case '\n':
				case '\r':
					break;
				default:
					if (c < ' ' || c > 'z')
					{
						int num = data[i];
						string text = "\\" + (num >> 6 & 7) + (num >> 3 & 7) + (num & 7);
						WriteRecord(StringUtil2.GetAsciiBytes(text));
						continue;
					}
					break;
				}
				if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
				{
					WriteRecord(StringUtil2.GetAsciiBytes("\\"));
				}
				array[0] = data[i];
				WriteRecord(array);
			}
		}
	}

	/// <summary>
	/// Pairs a code with a completion flag; BaseCodec keeps one in messageBuffer.
	/// </summary>
	internal sealed class MessageBuffer
	{
		internal int code;

		internal bool completed;

		internal MessageBuffer(int code)
		{
			this.code = code;
		}
	}
}
