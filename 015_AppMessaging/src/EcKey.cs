namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve public key.
	/// </summary>
	internal interface EcKey : CertificateObject, IEcKey
	{
		EcCurve GetPublicPoint();
	}
}
