namespace App.Messaging
{
	/// <summary>
	/// A DSA public key.
	/// </summary>
	internal interface DsaKey2 : CertificateObject
	{
		BigNumber2 GetY();

		DsaParameterSet GetParameters();
	}
}
