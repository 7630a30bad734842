/*
 * Models an ASN.1 UTCTime (tag 23); BM rebuilds Value from i through WcG.Nl, and BP writes
 * WcG.No(Value).
 */
namespace sm190w
{
internal sealed class Asn1UtcTime : Wco
{

	internal string Value = "";

	public Asn1UtcTime()
	{
		v = 23;
		t(false);
	}

	public override void BP(WKP writer)
	{
		writer.K(WcG.No(Value), this.v);
	}

	protected internal override void BM()
	{
		Value = WcG.Nl(i);
		v = P;
	}

}

}
