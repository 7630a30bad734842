/*
 * Models an ASN.1 INTEGER (universal tag 2), writing i with v through writer.K.
 */
namespace sm190w
{
internal class Asn1Integer : Wco
{

	public Asn1Integer()
	{
		v = 2;
	}

	public override void BP(WKP writer)
	{
		writer.K(i, this.v);
	}

}

}
