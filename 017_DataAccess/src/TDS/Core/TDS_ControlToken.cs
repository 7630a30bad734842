/*
 * Immutable token, type code 0xAE, holding a packet length and an array of format strings.
 */
#region


#endregion

namespace TDS.Core
{
	public sealed class TDS_ControlToken : TDS_Token
	{
		public readonly int packetLen;
		public readonly string[] fmts;

		public TDS_ControlToken(int packetLen, string[] fmts) : base(0xAE)
		{
			this.packetLen = packetLen;
			this.fmts = fmts;
		}
	}
}
