/*
 * Reuses the octet-string encoding and changes only the tag to 22.
 */
namespace sm190j
{
	internal sealed class Asn1IA5String : Asn1OctetString
	{
		public Asn1IA5String()
		{
			dsl = 22;
		}
	}
}
