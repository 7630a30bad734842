/*
 * Immutable extended error token, type code 0xE5, bundling the fields of one server message:
 * packet length, message number, state, class, SQL state string, status, transaction state, text,
 * server and procedure names, and line number.
 */
namespace TDS.Core
{
	public sealed class TDS_EedToken : TDS_Token
	{
		public readonly int packetLen;
		public readonly long msgNumber;
		public readonly int state;
		public readonly int cls;
		public readonly string sqlState;
		public readonly int status;
		public readonly int transState;
		public readonly string msg;
		public readonly string serverName;
		public readonly string procName;
		public readonly int lineNum;

		/// <summary>
		/// Each of the eleven arguments is assigned to the readonly field of the same name; nothing
		/// is validated, so nulls and out-of-range numbers pass through unchanged.
		/// </summary>
		public TDS_EedToken(int packetLen, long msgNumber, int state, int cls, string sqlState, int status, int transState, string msg, string serverName, string procName, int lineNum) : base(0xE5)
		{
			this.packetLen = packetLen;
			this.msgNumber = msgNumber;
			this.state = state;
			this.cls = cls;
			this.sqlState = sqlState;
			this.status = status;
			this.transState = transState;
			this.msg = msg;
			this.serverName = serverName;
			this.procName = procName;
			this.lineNum = lineNum;
		}
	}
}
