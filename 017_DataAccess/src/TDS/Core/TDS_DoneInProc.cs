/*
 * Immutable done-in-procedure token, type code 0xFF, recording the status, the current command and
 * the row count.
 */
namespace TDS.Core
{
	public sealed class TDS_DoneInProc : TDS_Token
	{
		public readonly int Status;
		public readonly int CurCmd;
		public readonly long DoneRowCount;

		public TDS_DoneInProc(int status, int curCmd, long rowCount) : base(0xFF)
		{
			Status = status;
			CurCmd = curCmd;
			DoneRowCount = rowCount;
		}
	}
}
