/*
 * Immutable token carrying a packet length and a list of capabilities, handing type code 0xE2 to
 * its TDS_Token base.
 */
#region

using MelmeTro.core.j2cs;

#endregion

namespace TDS.Core
{
	public sealed class TDS_CapabilityToken : TDS_Token
	{
		public readonly int packetLen;
		public readonly JavaArrayList<TDS_Capability> values;

		public TDS_CapabilityToken(int packetLen, JavaArrayList<TDS_Capability> values) : base(0xE2)
		{
			this.packetLen = packetLen;
			this.values = values;
		}
	}
}
