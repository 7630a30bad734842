namespace TDS.Core
{
	/// <summary>
	/// The DONE token (0xFD) that ends a statement's response: status flags, the current command
	/// and the row count. DoneProcToken is its twin for a procedure.
	/// </summary>
	public sealed class TDS_DONE : TDS_Token
	{
		public readonly int Status;
		public readonly int CurCmd;
		public readonly long DoneRowCount;

		public TDS_DONE(int status, int curCmd, long rowCount) : base(TDSProtocol.PACKET_DATA_TOKEN_DONE)
		{
			Status = status;
			CurCmd = curCmd;
			DoneRowCount = rowCount;
		}
	}
}
