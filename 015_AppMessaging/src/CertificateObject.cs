namespace App.Messaging
{
	/// <summary>
	/// A public key; GetEncoded gives its X.509 SubjectPublicKeyInfo.
	/// </summary>
	internal interface CertificateObject : IKey
	{
	}
}
