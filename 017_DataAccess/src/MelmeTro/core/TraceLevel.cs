namespace MelmeTro.core
{
	/// <summary>
	/// The levels the gateway's commands and result sets log at, on the daemon loggers' scale
	/// (LogLevel): errors at 0, normal messages at 2, verbose ones at 3.
	/// </summary>
	public static class TraceLevel
	{
		public const int Error = 0;
		public const int Normal = 2;
		public const int Verbose = 3;
	}
}
