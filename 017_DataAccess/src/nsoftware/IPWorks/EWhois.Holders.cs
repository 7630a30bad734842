namespace nsoftware.IPWorks
{
	internal partial class EWhois
	{
		/// <summary>
		/// SocketSession's context: the listener it forwards its events to and its pending bytes.
		/// </summary>
		internal sealed class Ⴅ
		{
			internal DataAccess.SecureSession Ⴃ;
			internal byte[] fkj;
		}
	}
}
