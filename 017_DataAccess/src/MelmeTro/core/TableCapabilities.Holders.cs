namespace MelmeTro.core
{
	public partial class TableCapabilities
	{
		/// <summary>
		/// LoginPacketHandler's state: the TDS daemon and the session's host.
		/// </summary>
		internal struct ColumnPair
		{
			internal global::DataAccess.DaemonService First;

			internal global::DataAccess.IDaemonHost Second;
		}
	}
}
