/*
 * Keeps the value as text and turns it into bytes only when encoding.
 */
using System.Runtime.CompilerServices;

namespace sm190j
{
	internal sealed class Asn1UtcTime : aHk
	{
		internal string text = "";
		public Asn1UtcTime()
		{
			dsl = 23;
			c(false);
		}
		public override void pz(aHQ encoder)
		{
			encoder.j(aoB.nO(this.text), dsl);
		}
		protected internal override void nG()
		{
			text = aoB.nn(W);
			// dsl is replaced by O here, so the 23 set in the constructor may not survive.
			dsl = O;
		}
	}
}
