namespace MelmeTro.core
{
	/// <summary>
	/// Log levels of the engine's connection and daemon loggers: lower levels are written at lower
	/// verbosity (errors at 0, a metadata call's result at 1, its start at 2).
	/// </summary>
	public static class LogLevels
	{
		public const int logERROR = 0;
		public const int INFO = 1;
		public const int DEBUG = 2;
	}
}
