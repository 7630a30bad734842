/*
 * Passes W with tag 2 to encoder.q, while the string types here use j.
 */
using System.Runtime.CompilerServices;

namespace sm190j
{
	internal class Asn1Integer : aHk
	{
		public Asn1Integer()
		{
			dsl = 2;
		}
		public override void pz(aHQ encoder)
		{
			encoder.q(W, dsl);
		}
	}
}
