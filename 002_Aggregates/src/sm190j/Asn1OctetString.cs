/*
 * Sends raw bytes W with tag 4 to encoder.j; IA5String inherits this and only changes dsl.
 */
using System.Runtime.CompilerServices;

namespace sm190j
{
	internal class Asn1OctetString : aHk
	{
		public Asn1OctetString()
		{
			dsl = 4;
		}
		public Asn1OctetString(byte[] data)
		{
			dsl = 4;
			W = data;
		}
		public override void pz(aHQ encoder)
		{
			encoder.j(W, dsl);
		}
	}
}
