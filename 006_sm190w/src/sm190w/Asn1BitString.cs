/*
 * Models an ASN.1 BIT STRING (universal tag 3), optionally wrapping given bytes, written through
 * writer.W.
 */
namespace sm190w
{
internal class Asn1BitString : Wco
{

	public Asn1BitString()
	{
		v = 3;
	}
	public Asn1BitString(byte[] data)
	{
		v = 3;
		i = data;
	}

	public override void BP(WKP writer)
	{
		writer.W(i, this.v);
	}
}

}
