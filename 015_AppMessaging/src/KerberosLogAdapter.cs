/*
 * Forwards Kerberos client log output to an HttpRequester2 as entries tagged "Kerberos" and
 * prefixed "[Kerberos] ", dropping it when no requester was given; directional entries are always
 * written at level 3.
 */
namespace App.Messaging
{
	internal sealed class KerberosLogAdapter : KerberosClient
	{
		private HttpRequester2 requester;

		public KerberosLogAdapter(object host, object context, HttpRequester2 requester) : base(host, context)
		{
			this.requester = requester;
		}

		public override void LogMessage(int level, string message, string data)
		{
			if (requester != null)
			{
				requester.WriteLog(level, "[Kerberos] " + message, "Kerberos");
			}
		}

		public override void LogDirectional(int direction, string description)
		{
			if (requester != null)
			{
				requester.WriteLog(3, string.Concat("[Kerberos] Direction: ", direction, ", Description: ", description), "Kerberos");
			}
		}
	}
}
