/*
 * Wraps a ChannelStream connection whose settings live partly in a shared ConnectionSettings
 * object and partly in private fields, and routes sink objects to two event interfaces. The
 * constructor and InitializeState both reset state through InitializeDefaults. RunReconnectLoop
 * makes at most one attempt per call: it is gated by an in-progress flag, the attempt limit from
 * GetMaxRetries and a millisecond deadline. It then calls ConnectCore, which raises OnKeyExchange
 * with attempt numbers so a handler can cancel, and calls ႠႼ(true) between two
 * QueryParser3.Release calls on Payload.
 */
using System;
using nsoftware.core;
namespace DataAccess
{
	internal partial class MessageBuilder3 : ChannelStream
	{
		private static byte[] DefaultKey;
		private bool connected;
		private string headerValue;
		private string userName;
		private string hostName;
		private ConnectionDescriptor connection;
		private bool agentForwarding;
		private string cursorName;
		private bool isEnabled;
		private bool isReadOnly;
		private int bufferSize;
		private int retryCount;
		private int columnCount;
		private string logFile;
		/// <summary>
		/// Unix time in milliseconds, not ticks. RunReconnectLoop does nothing until the clock
		/// passes it.
		/// </summary>
		private long deadlineTicks;
		/// <summary>
		/// Counts consecutive failed attempts. It resets to 0 on success or when an AppException
		/// with code 301 is caught.
		/// </summary>
		private int reconnectCount;
		/// <summary>
		/// Read only by the retry check in RunReconnectLoop. While it is false, the
		/// exhausted-retries error 1037 is not raised.
		/// </summary>
		private bool isDisposed;
		private ISshclientEvents clientEvents;
		/// <summary>
		/// Holds several values the getters expose under other names; for example, GetMaxRetries
		/// reads TimeoutSeconds and GetPort reads RetryCount.
		/// </summary>
		private AttributeCollector.ConnectionSettings context;
		internal string Label9;
		internal int ServerPort;
		internal int WindowSize;

		/// <summary>
		/// Sinks are taken from a only when it implements ISshclientEvents or ISSHEvents.
		/// InitializeDefaults then overwrites almost every field set here. logFile is the
		/// exception, so InitializeState leaves it unchanged.
		/// </summary>
		public MessageBuilder3(object a, object b)
			: base(a, null, b)
		{
			context = new AttributeCollector.ConnectionSettings();
			context.Options = null;
			connected = false;
			context.ServerName = ResponseParser.DecodeStringAlternate(4, 333513046, 'C');
			headerValue = ResponseParser.DecodeStringAlternate(6, 333513044, '4');
			context.DatabaseName = ResponseParser.DecodeStringAlternate(5, 333513047, 'N');
			userName = ResponseParser.DecodeStringAlternate(4, 333513046, 'B');
			hostName = ResponseParser.DecodeStringAlternate(1, 333513043, 'ä');
			connection = null;
			context.SchemaName = ResponseParser.DecodeStringAlternate(1, 333513043, 'V');
			context.RetryCount = 2;
			context.IsEnabled = true;
			agentForwarding = true;
			cursorName = null;
			isEnabled = true;
			isReadOnly = false;
			bufferSize = 0;
			retryCount = 0;
			context.TimeoutSeconds = 0;
			columnCount = 5;
			logFile = ResponseParser.DecodeStringAlternate(1, 333513043, 'z');
			deadlineTicks = 0L;
			reconnectCount = 0;
			isDisposed = false;
			context.UseCache = false;
			context.Label = ReturnValueCommand.DecodeTableEntry(1079319503, 16, 0, 3L);
			context.EventSink = null;
			clientEvents = null;
			if (a is ISshclientEvents)
			{
				clientEvents = (ISshclientEvents)a;
			}
			if (a is ISSHEvents)
			{
				context.EventSink = (ISSHEvents)a;
			}
			InitializeDefaults();
		}

		private void InitializeDefaults()
		{
			context.Options = null;
			connected = false;
			context.ServerName = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0088');
			headerValue = ResponseParser.DecodeStringAlternate(1, 333513043, '>');
			context.DatabaseName = ResponseParser.DecodeStringAlternate(6, 333513044, 'Ü');
			userName = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ï');
			hostName = ResponseParser.DecodeStringAlternate(2, 333513040, '§');
			connection = null;
			context.SchemaName = ResponseParser.DecodeStringAlternate(7, 333513045, 'ì');
			context.RetryCount = 2;
			context.IsEnabled = true;
			agentForwarding = true;
			cursorName = null;
			isEnabled = true;
			isReadOnly = false;
			bufferSize = 0;
			retryCount = 0;
			context.TimeoutSeconds = 0;
			columnCount = 5;
			deadlineTicks = 0L;
			reconnectCount = 0;
			isDisposed = false;
			context.UseCache = false;
			context.Label = ReturnValueCommand.DecodeTableEntry(1079319501, 22, 2, 11L);
			// The endpoint and MinimumBits are set only here, so each reset restores them too.
			SetEndpoint(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675238516));
			MinimumBits = 1024;
		}

		/// <summary>
		/// A sink is replaced only for the interfaces a implements; a non-matching interface keeps
		/// its previous sink.
		/// </summary>
		public override void SetEventSinks(object a)
		{
			if (a is ISshclientEvents)
			{
				clientEvents = (ISshclientEvents)a;
			}
			if (a is ISSHEvents)
			{
				context.EventSink = (ISSHEvents)a;
			}
			base.SetEventSinks(a);
		}

		public override void ClearEventSinks()
		{
			clientEvents = null;
			context.EventSink = null;
			base.ClearEventSinks();
		}

		public bool IsOpen5()
		{
			return IsDirty2;
		}

		public int GetRetryCount3()
		{
			return retryCount;
		}

		/// <summary>
		/// The limit on attempts. A value of 0 or below means no limit, and ConnectCore then
		/// reports remaining as -1.
		/// </summary>
		public int GetMaxRetries()
		{
			return context.TimeoutSeconds;
		}

		/// <summary>
		/// Returns columnCount (default 5), the number of seconds RunReconnectLoop waits between
		/// attempts.
		/// </summary>
		public int GetTimeoutSeconds()
		{
			return columnCount;
		}

		public ConnectionDescriptor GetSshKey()
		{
			return context.Options;
		}

		public bool IsConnected10()
		{
			return connected;
		}

		public string GetUserName9()
		{
			return userName;
		}

		public string GetKeyFile()
		{
			return hostName;
		}

		public int GetPort()
		{
			return context.RetryCount;
		}

		public int GetBufferSize4()
		{
			return bufferSize;
		}

		public string GetHostName()
		{
			return headerValue;
		}

		public void SetRetryCount5(int a)
		{
			retryCount = a;
		}

		public void SetSshKey(ConnectionDescriptor a)
		{
			context.Options = a;
		}

		public void SetStatusBit(bool a)
		{
			connected = a;
		}

		public void GetValueLength(string a)
		{
			userName = a;
		}

		public void SetKeyFile(string a)
		{
			hostName = a;
		}

		public void SetFlags(int a)
		{
			context.RetryCount = a;
		}

		public void SetBufferSize6(int a)
		{
			bufferSize = a;
		}

		/// <summary>
		/// Stores a, then rebuilds the list from ႣႭႭ(). A fixed entry comes first when a is
		/// non-empty, followed by every current entry except those equal, ignoring case, to a
		/// second fixed string. The result is passed to ႨႳႨ.
		/// </summary>
		public void ParseNumber(string a)
		{
			headerValue = a;
			// Assumes ႣႭႭ() returns a string array; any other type throws InvalidCastException
			// here.
			string[] current = (string[])(object)this.ႣႭႭ();
			ItemList list = new ItemList();
			if (!StringDecoder.IsNullOrEmpty(a))
			{
				MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(list, StringResolver.DecodeString(14L, null, 994111819, 5), 831, 782);
			}
			for (int i = 0; i < current.Length; i++)
			{
				string item = current[i];
				if (!StringDecoder.EqualsIgnoreCase(item, StringResolver.DecodeString(11L, null, 994111816, 6)))
				{
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(list, current[i], 928, 913);
				}
			}
			string[] result = new string[list.CountItems()];
			for (int i = 0; i < list.CountItems(); i++)
			{
				result[i] = (string)list.GetValueAt(i);
			}
			ႨႳႨ(result);
		}

		public void SetServerName(string a)
		{
			logFile = a;
		}

		/// <summary>
		/// An empty or null logFile falls back to one of two constants, chosen by
		/// DataChannelBase.CachedValue.
		/// </summary>
		public string GetLogFile()
		{
			if (!StringDecoder.IsNullOrEmpty(logFile))
			{
				return logFile;
			}
			if (DataChannelBase.CachedValue)
			{
				return ReturnValueCommand.DecodeTableEntry(1079458861, 17, 0, 15L);
			}
			return ResponseParser.DecodeStringAlternate(6, 333546371, 'u');
		}

		public override void InitializeState()
		{
			base.InitializeState();
			InitializeDefaults();
		}

		protected internal virtual void OnConnected2()
		{
		}

		protected internal virtual void OnErrorOccurred(int a, string b, int c, int d)
		{
		}

		protected internal virtual void ConnectCore()
		{
			// The same ႭႤႤ() check after ႠႼ(true) decides whether the attempt counts as success.
			if (this.ႭႤႤ())
			{
				return;
			}
			bool[] cancel = new bool[1];
			int remaining;
			// With a limit of 3 and reconnectCount 1, this is attempt 2 and remaining is 3 - 1 - 1
			// = 1.
			if (GetMaxRetries() > 0)
			{
				remaining = GetMaxRetries() - reconnectCount - 1;
			}
			else
			{
				remaining = -1;
			}
			OnKeyExchange(ႠႰ(), this.ႠႳ(), reconnectCount + 1, remaining, GetMaxRetries(), GetTimeoutSeconds(), 0, 0, cancel);
			// A handler that sets cancel[0] skips the attempt without changing reconnectCount.
			if (cancel[0])
			{
				isDisposed = false;
				return;
			}
			object syncRoot = Payload;
			QueryParser3.Release<object>(syncRoot, 362, 334);
			try
			{
				try
				{
					this.ႠႼ(true);
					if (this.ႭႤႤ())
					{
						reconnectCount = 0;
						this.OnConnected2();
					}
				}
				catch (Exception ex)
				{
					// Error events fire only when ႭႤႤ() is false. The exception is always rethrown
					// as an AppException, so RunReconnectLoop's catch sees every failure.
					if (!this.ႭႤႤ())
					{
						FireError(AppException.GetErrorCode(ex), AppException.GetMessage(ex));
						this.OnErrorOccurred(AppException.GetErrorCode(ex), AppException.GetMessage(ex), reconnectCount + 1, remaining);
					}
					throw new AppException(ex);
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 1011, 982);
			}
		}

		protected internal virtual void RunReconnectLoop()
		{
			// UseCache serves as an in-progress flag. It is set for the attempt and cleared in
			// finally, so a nested call returns at once.
			if (context.UseCache)
			{
				return;
			}
			// With a limit of 3 and reconnectCount 3, no further attempt is made.
			if (GetMaxRetries() > 0 && reconnectCount >= GetMaxRetries())
			{
				return;
			}
			if (TimeHelper.GetUnixTimeMilliseconds() < deadlineTicks)
			{
				return;
			}
			try
			{
				try
				{
					context.UseCache = true;
					this.ConnectCore();
					if (this.ႭႤႤ())
					{
						reconnectCount = 0;
					}
				}
				catch (Exception ex)
				{
					reconnectCount++;
					AppException appException = ex as AppException;
					if (appException != null && appException.GetCode() == 301)
					{
						isDisposed = false;
						reconnectCount = 0;
					}
				}
			}
			finally
			{
				// canRetry is false only when isDisposed is true, the limit is positive and the
				// counter has reached it.
				bool canRetry = !isDisposed || GetMaxRetries() <= 0 || reconnectCount < GetMaxRetries();
				if (!canRetry)
				{
					isDisposed = false;
					if (!this.ႭႤႤ())
					{
						FireError(1037, MelmeTro.core.ConnectionOption.DecodeString(9, 1116074736, 4));
					}
				}
				// Runs after every attempt, whether it succeeds or fails. With the default
				// columnCount of 5, the next attempt is allowed 5000 ms later.
				deadlineTicks = TimeHelper.GetUnixTimeMilliseconds() + columnCount * 1000;
				context.UseCache = false;
			}
		}
	}
}
