/*
 * Stores bytes in W and passes them with tag 3 to the encoder's A method.
 */
using System.Runtime.CompilerServices;

namespace sm190j
{
	internal sealed class Asn1BitString : aHk
	{
		public Asn1BitString()
		{
			dsl = 3;
		}
		public Asn1BitString(byte[] data)
		{
			dsl = 3;
			W = data;
		}
		public override void pz(aHQ encoder)
		{
			encoder.A(W, dsl);
		}
	}
}
