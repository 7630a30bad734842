/*
 * Immutable informational message token that passes 171 (0xAB) as its type code and holds the
 * message number, state and class bytes, text, server and procedure names, and line number.
 */
#region


#endregion

namespace TDS.Core
{
	public class TDS_INFO : TDS_Token
	{
		public readonly long Number;
		public readonly byte State;
		public readonly byte CClass;
		public readonly string MsgText;
		public readonly string ServerName;
		public readonly string ProcName;
		public readonly long LineNumber;

		/// <summary>
		/// Unlike in TDS_ERROR, the number and line number here are long rather than int.
		/// </summary>
		public TDS_INFO(long number, byte state, byte cclass, string msgText, string serverName, string procName, long lineNumber) : base(171)
		{
			Number = number;
			State = state;
			CClass = cclass;
			MsgText = msgText;
			ServerName = serverName;
			ProcName = procName;
			LineNumber = lineNumber;
		}
	}
}
