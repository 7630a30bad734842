namespace MelmeTro.core
{
	/// <summary>
	/// The connection's logger: 015's FileLogger2 under 017's name, writing through the
	/// AsyncLogger whose key it is given and dropping levels above its verbosity.
	/// </summary>
	internal sealed class CoreLogger : App.Messaging.FileLogger2
	{
		public CoreLogger(string key, int verbosity) : base(key, verbosity)
		{
		}
	}
}
