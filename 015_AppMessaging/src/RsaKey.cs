namespace App.Messaging
{
	/// <summary>
	/// An RSA public key.
	/// </summary>
	internal interface RsaKey : CertificateObject
	{
		BigNumber2 GetModulus();

		BigNumber2 GetPublicExponent();
	}
}
