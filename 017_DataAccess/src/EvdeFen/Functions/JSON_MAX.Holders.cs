namespace EvdeFen.Functions
{
	internal partial class JSON_MAX
	{
		/// <summary>
		/// SslFilterHandler's state: the filter's phase, the MySQL session it writes to, the daemon
		/// that hears its errors and status, and the receiver of the decrypted bytes.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct SslFilterState
		{
			internal DataAccess.SslPhase Phase;

			internal DataAccess.MySqlSession Session;

			internal DataAccess.AbstractDaemon Daemon;

			internal MelmeTro.core.ITlsDecryptReceiver Receiver;
		}

		/// <summary>
		/// UserProxy's state: the user it hands every check to.
		/// </summary>
		internal sealed class UserProxyState
		{
			internal MelmeTro.core.UserInfoBase Target;
		}
	}
}
