/*
 * Sends W unchanged with tag 12 to encoder.j, the same path octet strings use.
 */
using System.Runtime.CompilerServices;

namespace sm190j
{
	internal sealed class Asn1Utf8String : aHk
	{
		public Asn1Utf8String()
		{
			dsl = 12;
		}
		public override void pz(aHQ encoder)
		{
			encoder.j(W, dsl);
		}
	}
}
