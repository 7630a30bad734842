namespace MelmeTro.core
{
	/// <summary>
	/// Log levels passed to the loggers, from 0, the most severe, upwards (as
	/// IDaemonLogger.LogSeverity).
	/// </summary>
	public static class LogLevel
	{
		public const int fatal = 0;
		public const int ERROR = 0;
		public const int Error = 0;
		public const int WARNING = 1;
		public const int INFO = 2;
		public const int Info = 2;
		public const int DEBUG = 3;
		public const int TRACE = 4;
	}
}
