/*
 * Hands out the shared service-administration executor through GetInstance and declares
 * ExecutorConfig, a plain holder of server, credential, SSL and retry settings.
 */
using DataAccess;

namespace MelmeTro.core
{
	public class WinAdminTaskExecutorFactory
	{
		/// <summary>
		/// Each call returns the instance that InternalWinAdminTaskExecutor.GetInstance creates
		/// once.
		/// </summary>
		public static MIRORELServer.IWinAdminTaskExecutor GetInstance()
		{
			return InternalWinAdminTaskExecutor.GetInstance();
		}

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
