namespace DataAccess
{
	/// <summary>
	/// MySqlRemotingDSFactory, declared nowhere else, is only the outer type of the MySQL login
	/// state's holder: the session's name (its connection id), its daemon and its logger, which
	/// ClientSession2 keeps.
	/// </summary>
	internal partial class MySqlRemotingDSFactory
	{
		internal sealed class SessionContext
		{
			internal string Name;
			internal AbstractDaemon Daemon;
			internal MelmeTro.core.IDaemonLogger Logger;
		}
	}
}
