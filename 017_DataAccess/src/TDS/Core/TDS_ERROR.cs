/*
 * Immutable error token that passes 170 (0xAA) as its type code and carries the message number,
 * state and class bytes, message text, server and procedure names, and line number.
 */
#region


#endregion

namespace TDS.Core
{
	public class TDS_ERROR : TDS_Token
	{
		public readonly int Number;
		public readonly byte State;
		public readonly byte CClass;
		public readonly string RowMsgText;
		public readonly string RowServerName;
		public readonly string ProcName;
		public readonly int LineNumber;

		/// <summary>
		/// Arguments are stored as given, so null strings stay null and no range is checked.
		/// </summary>
		public TDS_ERROR(int number, byte state, byte cclass, string rowMsgText, string rowServerName, string procName, int lineNumber) : base(170)
		{
			Number = number;
			State = state;
			CClass = cclass;
			RowMsgText = rowMsgText;
			RowServerName = rowServerName;
			ProcName = procName;
			LineNumber = lineNumber;
		}
	}
}
