/*
 * Holds connection switches, with caching and encryption on and retry off by default, plus a
 * nested record of host, port, credentials and a security flag.
 */
using Microsoft.VisualBasic;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ConnectionFlags
	{
		public bool UseCache = true;
		public bool UseEncryption = true;
		public bool AllowRetry = false;

		internal sealed class ConnectionEntry
		{
			internal int Port;
			internal string HostName;
			internal string UserName;
			internal string Password;
			internal bool IsSecure;
		}
	}
}
