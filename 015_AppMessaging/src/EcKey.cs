namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve public key.
	/// </summary>
	internal interface EcKey : CertificateObject, mhd
	{
		EcCurve GetPublicPoint();
	}
}
