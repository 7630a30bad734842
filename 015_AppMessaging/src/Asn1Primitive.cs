namespace App.Messaging
{
	/// <summary>
	/// An INTEGER kept as its raw content octets, for values too large for an int (RSA and DSA key
	/// parts).
	/// </summary>
	internal class Asn1Primitive : AlgorithmParams
	{
		public Asn1Primitive()
		{
			tagNumber = 2;
		}
	}
}
