namespace App.Messaging
{
	/// <summary>
	/// An RSA private key.
	/// </summary>
	internal interface RsaPrivateKeyStructure : IPrivateKey
	{
		BigNumber2 GetModulus();

		BigNumber2 GetPrivateExponent();
	}
}
