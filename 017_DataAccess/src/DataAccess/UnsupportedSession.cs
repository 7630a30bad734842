/*
 * Implements ISessionHost as a host that cannot be used. The constructor always throws
 * MIRORELException, so no instance comes from it. GetSessionInfo returns null, and Attach and
 * Reset also throw.
 */
namespace DataAccess
{
	internal sealed class UnsupportedSession : ISessionHost
	{
		public UnsupportedSession(string name, string value)
		{
			// The constructor throws before doing anything else, so callers never get an object
			// back from it.
			throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings12), 6, 1094126469), DaemonDataSourceFactory.ResolveName('¶', 0, 1485111389, typeof(PartNode)));
		}

		public PageNode GetSessionInfo()
		{
			return null;
		}

		public void Attach(FeedContext context)
		{
			throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(LoggingStream), 8, 1094126475), DaemonDataSourceFactory.ResolveName('ä', 2, 1485111391, typeof(Envelope)));
		}

		public void Reset()
		{
			throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDSTableNameHelper), 1, 1094126466), DaemonDataSourceFactory.ResolveName('(', 6, 1485111387, typeof(CredentialUser)));
		}

		static UnsupportedSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
