namespace App.Messaging
{
	/// <summary>
	/// The content of an id-cct-PKIResponse (1.3.6.1.5.5.7.12.3), kept as the raw SEQUENCE.
	/// </summary>
	internal sealed class Asn1AuthenticatedContent : AlgorithmParams
	{
		public Asn1AuthenticatedContent()
		{
			Tag = 48;
		}
	}
}
