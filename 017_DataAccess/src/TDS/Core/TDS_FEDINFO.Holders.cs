namespace TDS.Core
{
	public partial class TDS_FEDINFO
	{
		/// <summary>
		/// TransferStream's MAC state: its Poly1305, the key bytes, two flags and the count of MAC
		/// bytes written.
		/// </summary>
		internal sealed class FedInfoState
		{
			internal DataAccess.Poly1305 Endpoint;

			internal DataAccess.ByteBuffer6 Binding;

			internal bool UseSsl;

			internal bool Retry;

			internal long Timeout;
		}
	}
}
