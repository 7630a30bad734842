using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	/// The outer type of a holder; the factory itself is left out (README).
	/// </summary>
	internal partial class WinAdminTaskExecutorFactory
	{
		/// <summary>
		/// Plain holder of connection settings that SslEventForwarder keeps; all fields keep their
		/// defaults until assigned.
		/// </summary>
		internal sealed class ExecutorConfig
		{
			internal bool isEnabled;
			internal string serverName;
			internal string userName;
			internal string password;
			internal ConnectionDescriptor options;
			internal bool useSsl;
			internal bool isActive;
			internal int retryCount;
			internal string domain;
			internal string host;
			internal string description;

			internal ExecutorConfig()
			{
			}
		}
	}
}
