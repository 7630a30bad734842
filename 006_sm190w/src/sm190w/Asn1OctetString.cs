/*
 * Byte-array holders whose BP passes the data i and the number v to the writer's K.
 */
namespace sm190w
{
internal class Asn1OctetString : Wco
{

	public Asn1OctetString()
	{
		v = 4;
	}
	public Asn1OctetString(byte[] data)
	{
		v = 4;
		i = data;
	}

	public override void BP(WKP writer)
	{
		writer.K(i, this.v);
	}
}
internal sealed class Asn1IA5String : Asn1OctetString
{

	public Asn1IA5String()
	{
		// Replaces the 4 set by the base constructor, which runs first.
		v = 22;
	}
}

}
