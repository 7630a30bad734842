/*
 * Models an ASN.1 UTF8String (universal tag 12), writing i with v through writer.K.
 */
namespace sm190w
{
internal sealed class Asn1Utf8String : Wco
{

	public Asn1Utf8String()
	{
		v = 12;
	}

	public override void BP(WKP writer)
	{
		writer.K(i, this.v);
	}

}

}
