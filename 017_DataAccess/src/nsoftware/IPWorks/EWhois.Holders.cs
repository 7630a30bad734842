namespace nsoftware.IPWorks
{
	internal partial class EWhois
	{
		/// <summary>
		/// SocketSession's context: the listener it forwards its events to and its pending bytes.
		/// </summary>
		internal sealed class SocketSessionContext
		{
			internal DataAccess.SecureSession Listener;
			internal byte[] Pending;
		}
	}
}
