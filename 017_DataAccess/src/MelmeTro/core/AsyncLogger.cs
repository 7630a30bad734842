namespace MelmeTro.core
{
	/// <summary>
	/// The shared log writer of a log location (a file, STDOUT:// or SINKEVENT://): 015's Logger
	/// under the names 017 calls. The connection's CoreLogger writes to it by its key.
	/// </summary>
	internal sealed class AsyncLogger
	{
		private readonly App.Messaging.Logger log;

		private AsyncLogger(App.Messaging.Logger log)
		{
			this.log = log;
		}

		/// <summary>
		/// The writer of the location, created on first use with the verbosity and maximum file
		/// size; 015's writer keeps no count of files, so the last setting is not used.
		/// </summary>
		public static AsyncLogger Instance(string location, int verbosity, string maxFileSize, int maxFileCount)
		{
			return new AsyncLogger(App.Messaging.Logger.GetOrCreate(location, verbosity, maxFileSize));
		}

		public static AsyncLogger Instance(string location)
		{
			return new AsyncLogger(App.Messaging.Logger.Get(location));
		}

		/// <summary>
		/// 1 for a file, 2 for the console (STDOUT://), 3 for the log sink (SINKEVENT://).
		/// </summary>
		public static int GetOutPutMode(string location)
		{
			return App.Messaging.Logger.GetKind(location);
		}

		public void SetLogSinkEvent(App.Messaging.IWaitable sink)
		{
			log.SetSink(sink);
		}

		public void SetPrefix(string prefix)
		{
			log.SetTag(prefix);
		}

		public string GetKey()
		{
			return log.GetKey();
		}

		public void Log(int level, string message)
		{
			log.Log(level, message);
		}

		public void Log(int level, string format, string[] args)
		{
			log.LogFormat(level, format, args);
		}
	}
}
